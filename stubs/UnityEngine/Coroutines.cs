// Stand-in for the Unity engine (UnityEngine): coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    /// <summary>Base of the objects a coroutine can yield to wait.</summary>
    public class YieldInstruction { }

    /// <summary>A running coroutine; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal float WaitUntilTime;
        internal int WaitFrame;
        internal bool Done, YieldedAtEnd;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }
    }

    /// <summary>Waits the given seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    /// <summary>Resumes after LateUpdate of the frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A background operation; coroutines yielding it wait until isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>Set by the stand-in that runs the operation.</summary>
        public bool isDone { get; internal set; }
    }

    /// <summary>Runs every coroutine: after Update, and (for WaitForEndOfFrame) after LateUpdate.</summary>
    internal static class Coroutines
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();
        static readonly object NextFrame = new object();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Running.Add(co);
            Step(co, false);
            return co;
        }

        internal static void Stop(Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in Running.Where(which).ToList())
            {
                co.Done = true;
                Running.Remove(co);
            }
        }

        /// <summary>Resumes the coroutines whose wait is over; endOfFrame is the phase after LateUpdate.</summary>
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine co in Running.ToList())
            {
                if (co.Done) continue;
                if (co.Owner == null || !co.Owner.gameObject.activeInHierarchy) Stop(c => c == co);
                else if ((co.Waiting is WaitForEndOfFrame) == endOfFrame) Step(co, endOfFrame);
            }
        }

        /// <summary>
        /// An AsyncOperation counts as finished only through isDone, the one member this stub gives
        /// it; Unity's AsyncOperation also has progress, priority, allowSceneActivation and a
        /// completed event.
        /// </summary>
        static bool Ready(Coroutine co, bool endOfFrame) => co.Waiting switch
        {
            null => true,
            WaitForEndOfFrame => endOfFrame && (Time.frameCount > co.WaitFrame || !co.YieldedAtEnd),
            WaitForSeconds => Time.time >= co.WaitUntilTime && Time.frameCount > co.WaitFrame,
            Coroutine inner => inner.Done,
            AsyncOperation op => op.isDone,
            _ => Time.frameCount > co.WaitFrame,
        };

        static void Step(Coroutine co, bool endOfFrame)
        {
            while (!co.Done)
            {
                if (!Ready(co, endOfFrame)) return;
                co.Waiting = null;
                IEnumerator top = co.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Host.LogException(e);
                    Stop(c => c == co);
                    return;
                }
                if (!more)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count > 0) continue;
                    Stop(c => c == co);
                    foreach (Coroutine waiting in Running.Where(c => c.Waiting == co).ToList())
                        Step(waiting, endOfFrame);
                    return;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.Stack.Push(nested);
                    continue;
                }
                co.Waiting = y ?? NextFrame;
                co.WaitFrame = Time.frameCount;
                co.YieldedAtEnd = endOfFrame;
                if (y is WaitForSeconds w) co.WaitUntilTime = Time.time + w.Seconds;
            }
        }
    }
}
