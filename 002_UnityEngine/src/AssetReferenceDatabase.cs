/*
 * Keeps a label-to-AssetReference map that survives Unity serialization, and starts Addressables
 * loads by label or all at once while counting loads in flight. Unity calls OnBeforeSerialize to
 * flatten AssetMap into SerializedAssets and OnAfterDeserialize to rebuild AssetMap from that
 * list, so the dictionary persists only through the list. Each load raises NumberOfAssetsLoading
 * and a Completed handler lowers it again. The generic subclass fixes the asset type for callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

[Serializable]
public class AssetReferenceDatabase : ISerializationCallbackReceiver
{
	[Serializable]
	protected struct AssetReferenceInfo
	{
		public string AssetTag;
		public AssetReference AssetRef;

		public AssetReferenceInfo(string tag, AssetReference assetRef)
		{
			AssetTag = tag;
			AssetRef = assetRef;
		}
	}

	public class ProcessObjectInfo
	{
		public string AssetPath;
		public string Label = string.Empty;
		public AssetReference AssetRef;

		public ProcessObjectInfo(AssetReference assetRef)
		{
			AssetRef = assetRef;
		}
	}

	public List<string> FoldersToInclude = new List<string>();
	public bool AreAssetsLoading => NumberOfAssetsLoading > 0;
	public int NumberOfAssetsLoading { get; protected set; } = 0;

	public int Count
	{
		get
		{
			return AssetMap.Count;
		}
	}

	/// <summary>
	/// Live lookup used by every query and load; it is not serialized itself and is rebuilt from
	/// SerializedAssets after each deserialization.
	/// </summary>
	protected Dictionary<string, AssetReferenceObject> AssetMap = new Dictionary<string, AssetReferenceObject>();
	[SerializeField, HideInInspector] protected List<AssetReferenceInfo> SerializedAssets = new List<AssetReferenceInfo>();

	public virtual void ClearDatabase()
	{
		NumberOfAssetsLoading = 0;
		AssetMap.Clear();
		SerializedAssets.Clear();
	}

	public AssetReference GetAsset(string label)
	{
		AssetReferenceObject asset = null;
		AssetMap.TryGetValue(label, out asset);
		return asset;
	}

	public string[] AssetLabels
	{
		get 
		{
			return System.Linq.Enumerable.ToArray(AssetMap.Keys);
		}
	}

	public AssetReference[] GetAllAssets()
	{
		return System.Linq.Enumerable.ToArray(AssetMap.Values);
	}

	/// <summary>
	/// Searches SerializedAssets rather than AssetMap, matching by RuntimeKey, so it sees only
	/// entries present at the last serialize or deserialize; returns null when none match.
	/// </summary>
	public string GetTagForAsset(AssetReference assetToFind)
	{
		foreach(var info in SerializedAssets)
		{
			if(object.Equals(info.AssetRef.RuntimeKey, assetToFind.RuntimeKey))
			{
				return info.AssetTag;
			}
		}
		return null;
	}

	public bool HasAsset(string label)
	{
		return AssetMap.ContainsKey(label);
	}

	public virtual void OnAfterDeserialize()
	{
		AssetMap.Clear();
		foreach(var info in SerializedAssets)
		{
			// A tag that appears twice keeps the last entry in the list. The cast throws if a
			// RuntimeKey is not a string.
			AssetMap[info.AssetTag] = new AssetReferenceObject((string)info.AssetRef.RuntimeKey);
		}
	}

	public virtual void OnBeforeSerialize()
	{
		// A fresh list sized to the map replaces the old one, so entries removed from AssetMap
		// drop out of the serialized data.
		SerializedAssets = new List<AssetReferenceInfo>(AssetMap.Count);
		foreach(var pair in AssetMap)
		{
			SerializedAssets.Add(new AssetReferenceInfo(pair.Key, pair.Value));
		}
	}

	public AsyncOperationHandle<T> LoadAssetRef<T>(AssetReference assetRef, Action<AsyncOperationHandle<T>> onComplete = null) where T : UnityEngine.Object
	{
		++NumberOfAssetsLoading;
		var asset = assetRef.LoadWithDependencies<T>();
		// Completed fires for failed loads too, so the counter drops either way.
		asset.Completed += (o) => { --NumberOfAssetsLoading; };
		if(onComplete != null)
		{
			asset.Completed += onComplete;
		}
		return asset;
	}

	public virtual AsyncOperationHandle<T> LoadAsset<T>(string label, System.Action<AsyncOperationHandle<T>> onComplete = null) where T: UnityEngine.Object
	{
		AssetReference assetRef = GetAsset(label);
		// An unknown label returns a default handle: no load starts, the counter is unchanged and
		// onComplete is never called.
		return assetRef == null ? default : LoadAssetRef(assetRef, onComplete);
	}

	public virtual AsyncOperationHandle<T>[] LoadAllAssets<T>() where T : UnityEngine.Object
	{
		AssetReference[] assetRefs = GetAllAssets();
		AsyncOperationHandle<T>[] results = new AsyncOperationHandle<T>[assetRefs.Length];
		// Raised by the whole count up front and lowered by one per completed handle, so with
		// three assets it reads 3 until the first finishes.
		NumberOfAssetsLoading += results.Length;
		for(int i = 0; i < results.Length; ++i)
		{
			results[i] = assetRefs[i].LoadWithDependencies<T>();
			results[i].Completed += (o) => { --NumberOfAssetsLoading; };
		}
		return results;
	}

	public virtual IEnumerator LoadAllAssetsRoutine<T>(Action<AsyncOperationHandle<T>[]> callback) where T: UnityEngine.Object
	{
		var assetReferenceObjectHandles = LoadAllAssets<T>();
		foreach(var handle in assetReferenceObjectHandles)
		{
			// Yielding each handle in turn makes the coroutine wait for all of them before the
			// callback runs.
			yield return handle;
		}
		callback?.Invoke(assetReferenceObjectHandles);
	}

	public virtual void ReloadDatabase()
	{

	}

	public virtual bool OnProcessObject(ProcessObjectInfo objectInfo)
	{
		return true;
	}
}

[Serializable]
public class AssetReferenceDatabase<T> : AssetReferenceDatabase where T : UnityEngine.Object
{
	public virtual AsyncOperationHandle<T> LoadAsset(string label, Action<AsyncOperationHandle<T>> onComplete = null)
	{
		return LoadAsset<T>(label, onComplete);
	}
	
	public virtual AsyncOperationHandle<T>[] LoadAllAssets(Action<AsyncOperationHandle<T>> onObjectLoaded = null)
	{
		var handles = LoadAllAssets<T>();
		if(onObjectLoaded != null)
		{
			foreach(var handle in handles)
			{
				handle.Completed += onObjectLoaded;
			}
		}
		return handles;
	}

    public virtual IEnumerator LoadAllAssetsRoutine(Action<AsyncOperationHandle<T>[]> callback)
    {
		return LoadAllAssetsRoutine<T>(callback);
    }
}
