/*
 * On state entry, clears every Trigger-type parameter on the animator by hash, so earlier triggers
 * do not carry into this state.
 */
using UnityEngine;

public class ResetTriggers : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (AnimatorControllerParameter animatorControllerParameter in animator.parameters)
        {
            if (animatorControllerParameter.type == AnimatorControllerParameterType.Trigger)
            {
                animator.ResetTrigger(animatorControllerParameter.nameHash);
            }
        }
    }

}
