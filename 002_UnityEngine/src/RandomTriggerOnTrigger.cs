using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// When the ListenTrigger parameter is raised, sets one trigger picked at random
/// from TriggerNames and resets the listened trigger.
/// </summary>
public class RandomTriggerOnTrigger : StateMachineBehaviour
{
    public string ListenTrigger = "";
    public List<string> TriggerNames = new List<string>();


    bool HasTriggered;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        HasTriggered = false;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // GetBool reads whether the listened trigger is currently set.
        if (!animator.GetBool(ListenTrigger)) return;

        if (TriggerNames.Count > 0 && !HasTriggered)
        {
            animator.SetTrigger(TriggerNames.RandomFrom());
            // Resetting the listened trigger consumes it, and HasTriggered limits the reaction to
            // one random pick per state entry.
            animator.ResetTrigger(ListenTrigger);
            HasTriggered = true;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
