/*
 * Records the transform the first time the state is entered as the layer's current state, and
 * restores it on every later entry. Position and rotation are world space, while scale is local.
 */
using UnityEngine;

public class ResetTransform : StateMachineBehaviour
{
    Vector3 InitialPosition;
    Quaternion InitialRotation;
    Vector3 InitialScale;

    bool Initialized = false;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!Initialized)
        {
            // Nothing is captured unless the layer's current state hash matches this state's, so a
            // later entry retries.
            if (animator.GetCurrentAnimatorStateInfo(layerIndex).shortNameHash == stateInfo.shortNameHash)
            {
                Initialized = true;
                InitialPosition = animator.transform.position;
                InitialRotation = animator.transform.rotation;
                InitialScale = animator.transform.localScale;
            }
        }
        else
        {
            animator.transform.position = InitialPosition;
            animator.transform.rotation = InitialRotation;
            animator.transform.localScale = InitialScale;
        }
    }

}
