/*
 * Sends named events from animator state callbacks. On enter, on every update and on exit, each
 * EventInfo in the matching list is dispatched in list order. Each one sends its EventName with
 * null data to the animator's GameObject, to the game session, or to both, as set by its Target.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This creates an event for the animator object itself, and optionally also for the
/// whole game. This lets your script respond to events generically.
/// </summary>
public class DispatchEvents : StateMachineBehaviour
{
    [System.Serializable]
    public struct EventInfo
    {
        [System.Serializable]
        public enum EventTarget { AnimatorObject, GameSession, Both }
        public EventTarget Target;
        public string EventName;

        public void Dispatch(Animator animator)
        {
            // Both passes this check and the next, so the animator's object receives the event
            // before the session does.
            if (Target == EventTarget.AnimatorObject || Target == EventTarget.Both)
            {
                EventSystem.DispatchEvent(animator.gameObject, EventName, null);
            }

            if (Target == EventTarget.GameSession || Target == EventTarget.Both)
            {
                EventSystem.DispatchEvent(Game.GameSession, EventName, null);
            }
        }
    }
    public List<EventInfo> OnStateEnterEvents = new List<EventInfo>();
    public List<EventInfo> OnStateUpdateEvents = new List<EventInfo>();
    public List<EventInfo> OnStateExitEvents = new List<EventInfo>();


    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (EventInfo eventInfo in OnStateEnterEvents)
        {
            eventInfo.Dispatch(animator);
        }
    }

    /// <summary>
    /// This list is dispatched on every update call while the state is active, not once.
    /// </summary>
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (EventInfo eventInfo in OnStateUpdateEvents)
        {
            eventInfo.Dispatch(animator);
        }
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (EventInfo eventInfo in OnStateExitEvents)
        {
            eventInfo.Dispatch(animator);
        }
    }
}
