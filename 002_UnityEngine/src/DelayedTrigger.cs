/*
 * Animator state behaviour that, once a delay counted from state entry runs out, sets one trigger
 * picked from TriggerNames, at most once per entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class DelayedTrigger : StateMachineBehaviour
{
    public Vector2 DelayRange = new Vector2(1.0f, 2.0f);
    public bool AfterAnimation = true;
    public bool RandomRange = false;

    public float DelayTime { get => DelayRange.x; set => DelayRange.x = value; }

    public List<string> TriggerNames = new List<string>();

    float Delay = 0;
    bool HasTriggered;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Example: clip length 1.5, AfterAnimation on, RandomRange off, DelayRange (1, 2) gives
        // 1.5 + 1 = 2.5 seconds.
        Delay = AfterAnimation ? stateInfo.length : 0;
        Delay += RandomRange ? UnityEngine.Random.Range(DelayRange.x, DelayRange.y) : DelayTime;
        HasTriggered = false;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Delay -= UnityEngine.Time.deltaTime;

        // An empty TriggerNames list never fires, and HasTriggered blocks repeats until the next
        // OnStateEnter.
        if (Delay <= 0 && TriggerNames.Count > 0 && !HasTriggered)
        {
            animator.SetTrigger(TriggerNames.RandomFrom());
            HasTriggered = true;
        }
    }
}
