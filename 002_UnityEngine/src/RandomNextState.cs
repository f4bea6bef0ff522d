using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This can be set on a state that should only last some number of loops between
/// MinNumberOfLoops (inclusive) and MaxNumberOfLoops (exclusive), after which one of
/// the listed triggers is picked at random.
/// </summary>
public class RandomNextState : StateMachineBehaviour
{
    float Delay;
    int TriggerIndex = -1;
    bool HasExited;
    public bool AffectedByConditional = true;

    public List<string> TriggerNames = new List<string>();

    public float DelayPercentage = 0.75f;
    public int MinNumberOfLoops = 3;
    public int MaxNumberOfLoops = 5;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The integer Random.Range excludes its maximum: Min 3 and Max 5 give 3 or 4 loops, so a 2
        // s clip waits 6 or 8 s.
        Delay = UnityEngine.Random.Range(MinNumberOfLoops, MaxNumberOfLoops) * stateInfo.length;
        TriggerIndex = -1;
        HasExited = false;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Delay -= UnityEngine.Time.deltaTime;

        // The delay keeps counting down while "AutoChange" is false, so the trigger can follow as
        // soon as it turns true.
        if (!animator.GetBool("AutoChange") && AffectedByConditional) return;

        if (Delay <= 0)
        {
            // The trigger is picked once per entry and kept until the next entry.
            if (stateInfo.normalizedTime >= DelayPercentage && TriggerNames.Count > 0 && TriggerIndex == -1)
            {
                TriggerIndex = UnityEngine.Random.Range(0, TriggerNames.Count);
            }

            // The chosen trigger is set again on every update until OnStateExit runs.
            if (TriggerIndex != -1 && !HasExited)
            {
                animator.SetTrigger(TriggerNames[TriggerIndex]);
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        HasExited = true;
    }
}
