/*
 * Keeps scripted colour and alpha applied while a state is active. On enter it subscribes to the
 * animator's "ChangeColor" and "ChangeAlpha" events and to the session's LateUpdate. The event
 * handlers store the latest value for each Animator, and each LateUpdate writes the stored values
 * to that animator's ICharacter. Exit unsubscribes and removes that animator's entries.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// This can be set on an animation state to keep colour and alpha values sent through the
/// "ChangeColor" and "ChangeAlpha" events applied to the character every LateUpdate
/// while the state is active.
/// </summary>
public class ScriptColorOverride : StateMachineBehaviour
{
    /// <summary>
    /// Keyed by the Animator carried in the event, so a newer event for the same animator replaces
    /// the stored value.
    /// </summary>
    Dictionary<Animator, Color> ColorMap = new Dictionary<Animator, Color>();
    Dictionary<Animator, float> AlphaMap = new Dictionary<Animator, float>();

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        EventSystem.Connect(animator.gameObject, "ChangeColor", OnChangeColor);
        EventSystem.Connect(animator.gameObject, "ChangeAlpha", OnChangeAlpha);
        EventSystem.Connect(Game.GameSession, Events.LateUpdate, OnLateUpdate);
    }

    private void OnChangeAlpha(EventData obj)
    {
        var evt = obj as EventData<Animator, float>;
        AlphaMap[evt.Value] = evt.Value2;
    }

    private void OnLateUpdate(EventData obj)
    {
        // Colour is applied before alpha, so a stored alpha replaces the alpha part of a stored
        // colour.
        foreach (var kvp in ColorMap)
        {
            kvp.Key.gameObject.GetComponent<ICharacter>().Color = kvp.Value;
        }
        foreach (var kvp in AlphaMap)
        {
            kvp.Key.gameObject.GetComponent<ICharacter>().Alpha = kvp.Value;
        }
    }

    private void OnChangeColor(EventData obj)
    {
        var evt = obj as EventData<Animator, Color>;
        ColorMap[evt.Value] = evt.Value2;
    }


    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        EventSystem.Disconnect(animator.gameObject, "ChangeAlpha", OnChangeAlpha);
        EventSystem.Disconnect(animator.gameObject, "ChangeColor", OnChangeColor);
        EventSystem.Disconnect(Game.GameSession, Events.LateUpdate, OnLateUpdate);
        // Once removed, values are not reapplied on a later entry until new events arrive.
        ColorMap.Remove(animator);
        AlphaMap.Remove(animator);
    }
}
