// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement): loads through StandIn.Assets, completing at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>The shared state behind copies of a handle.</summary>
    internal sealed class Operation<T>
    {
        internal string Name;
        internal T Result;
        internal AsyncOperationStatus Status;
        internal bool Done;
        internal Action<AsyncOperationHandle<T>> Completed;

        internal void Complete(T result, bool succeeded)
        {
            Result = result;
            Status = succeeded ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            Done = true;
            Delegate[] callbacks = Completed?.GetInvocationList() ?? new Delegate[0];
            Completed = null;
            foreach (Action<AsyncOperationHandle<T>> callback in callbacks)
            {
                try { callback(new AsyncOperationHandle<T>(this)); }
                catch (Exception e) { StandIn.Host.LogException(e); }
            }
        }
    }

    /// <summary>The untyped handle; the scripts only name it.</summary>
    public struct AsyncOperationHandle { }

    /// <summary>
    /// A load in progress. A default handle is invalid (and counts as done). Completed is raised once
    /// the load ends, or at once when added after that. Yielding a handle in a coroutine waits for it.
    /// </summary>
    public struct AsyncOperationHandle<T> : IEnumerator
    {
        readonly Operation<T> op;

        internal AsyncOperationHandle(Operation<T> op) => this.op = op;

        public bool IsValid() => op != null;
        public bool IsDone => op == null || op.Done;
        public AsyncOperationStatus Status => op?.Status ?? AsyncOperationStatus.None;
        public T Result => op == null ? default : op.Result;
        public string DebugName => op?.Name;

        public event Action<AsyncOperationHandle<T>> Completed
        {
            add
            {
                if (op.Done) value(this);
                else op.Completed += value;
            }
            remove => op.Completed -= value;
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders.Declared
{
    /// <summary>Only makes the namespace above exist: the scripts import it and use nothing from it.</summary>
    internal static class Marker { }
}

namespace UnityEngine.AddressableAssets
{
    /// <summary>A serialized reference to an addressable asset by its GUID.</summary>
    [Serializable]
    public class AssetReference
    {
        [SerializeField] protected internal string m_AssetGUID = "";

        public AssetReference() { }
        public AssetReference(string guid) => m_AssetGUID = guid;

        /// <summary>The GUID string.</summary>
        public virtual object RuntimeKey => m_AssetGUID ?? "";

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => Addressables.LoadAssetAsync<TObject>(RuntimeKey);
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }

    /// <summary>
    /// Loads by key (an address, a GUID or an AssetReference) from StandIn.Assets. The work happens at
    /// the end of the current (or, between frames, the next) frame; a key that finds nothing completes
    /// Failed and logs an error.
    /// </summary>
    public static class Addressables
    {
        public enum MergeMode { Union = 1 }

        static AsyncOperationHandle<T> Start<T>(object key, Func<(T result, bool ok)> work)
        {
            var op = new Operation<T> { Name = KeyString(key) };
            StandIn.Host.AtEndOfFrame(() =>
            {
                var (result, ok) = work();
                if (!ok) Debug.LogError($"InvalidKeyException: No Location found for Key={op.Name}, Type={typeof(T).Name}");
                op.Complete(result, ok);
            });
            return new AsyncOperationHandle<T>(op);
        }

        static string KeyString(object key) => key is AssetReference r ? (string)r.RuntimeKey : key?.ToString();

        static T Find<T>(object key) => StandIn.Assets.Load(KeyString(key), typeof(T)) is T t ? t : default;

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
            => Start(key, () => { TObject t = Find<TObject>(key); return (t, t != null); });

        /// <summary>Loads every key (an address, GUID or label); the callback gets each asset. Union: each asset once.</summary>
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IEnumerable keys, Action<TObject> callback, MergeMode mode)
        {
            var list = keys.Cast<object>().ToList();
            return Start<IList<TObject>>(string.Join(", ", list.Select(KeyString)), () =>
            {
                var found = new List<TObject>();
                foreach (object key in list)
                {
                    TObject t = Find<TObject>(key);
                    IEnumerable<TObject> assets = t != null ? new[] { t } : StandIn.Assets.WithLabel(KeyString(key)).OfType<TObject>();
                    foreach (TObject a in assets.Where(a => !found.Contains(a)))
                    {
                        found.Add(a);
                        callback?.Invoke(a);
                    }
                }
                return (found, found.Count > 0);
            });
        }

        /// <summary>Loads the prefab and puts a copy of it in the scene.</summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key)
            => Start(key, () => { GameObject prefab = Find<GameObject>(key); return (prefab ? Object.Instantiate(prefab) : null, prefab != null); });
    }
}
