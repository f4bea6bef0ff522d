/*
 * Extension helpers that move, scale, fade and recolor game objects and their child sprites. The
 * position and scale eases run as coroutines on an ObjectActions component that is added if
 * missing. Each ease gives EventRoutine.Create a callback for "LineStarted", and once that
 * callback runs the ease snaps to its target. FadeSpriteWithAnimator follows an Animator
 * transition frame by frame. GetFade and GetColorShift only build ActionGroup actions for a caller
 * to run, and change nothing at once.
 */
using System.Collections;
using ActionSystem;
using UnityEngine;

namespace Animations
{
    public static class ProgrammedAnimations
    {
        #region LerpToPosition

        /// <summary>
        /// Fraction of the remaining gap covered per second of smoothed frame time. At 60 fps each
        /// frame moves about 3/60 = 5% of the distance that is left, so the ease slows as it nears
        /// the target.
        /// </summary>
        private const float LERP_SPEED = 3f;

        /// <summary>
        /// Returns at once; the movement happens over later frames in the coroutine hosted by the
        /// object's ObjectActions component.
        /// </summary>
        public static void LerpToPosition(this GameObject obj, Vector3 pos) =>
            obj.GetOrAddComponent<ObjectActions>().StartCoroutine(LerpToPositionRoutine(obj, pos));

        public static void LerpToScale(this GameObject obj, Vector3 scale) =>
            obj.GetOrAddComponent<ObjectActions>().StartCoroutine(LerpToScaleRoutine(obj, scale));

        static IEnumerator LerpToPositionRoutine(GameObject obj, Vector3 pos)
        {
            bool instant = false;
            // The lambda captures the local flag, so the callback ending the loop only affects
            // this one routine.
            EventRoutine.Create(Game.GameSession, (Events)"LineStarted", () => { instant = true; }, false, true);
            // Unity's Vector3 inequality is approximate, so the loop ends once the position is
            // very close. The bool test on obj also ends it if the object is destroyed mid-ease.
            while (obj && obj.transform.position != pos && instant == false)
            {
                obj.transform.position = Vector3.Lerp(obj.transform.position, pos, Time.smoothDeltaTime * LERP_SPEED);
                yield return null;
            }

            if (obj)
            {
                // Snaps exactly to the target, covering both the approximate finish and an early
                // exit through the flag.
                obj.transform.position = pos;
            }
        }

        static IEnumerator LerpToScaleRoutine(GameObject obj, Vector3 scale)
        {
            bool instant = false;
            EventRoutine.Create(Game.GameSession, (Events)"LineStarted", () => { instant = true; }, false, true);
            while (obj && obj.transform.localScale != scale && instant == false)
            {
                obj.transform.localScale =
                    Vector3.Lerp(obj.transform.localScale, scale, Time.smoothDeltaTime * LERP_SPEED);
                yield return null;
            }

            if (obj)
            {
                obj.transform.localScale = scale;
            }
        }

        #endregion

        #region Fading

        public static IEnumerator FadeSpriteWithAnimator(SpriteRenderer spriteToFade, Animator animatorToFollow,
            float targetAlpha,
            ActionSystem.Curve curve = new ActionSystem.Curve(), System.Action callback = null)
        {
            // The start alpha is captured once, so the curve always interpolates from the starting
            // alpha rather than from the current one.
            float prevAlpha = spriteToFade.color.a;
            float prevTime = 0f;
            // Ends only when alpha exactly equals the target, which the reset branch below
            // guarantees once the transition finishes.
            while (spriteToFade && spriteToFade.color.a != targetAlpha)
            {
                if (!animatorToFollow)
                {
                    // If the animator is gone, the fade stops and leaves the alpha wherever it
                    // was.
                    yield break;
                }

                AnimatorTransitionInfo animationTransitionInfo = animatorToFollow.GetAnimatorTransitionInfo(0);
                
                float sample = curve.Sample(animationTransitionInfo.normalizedTime,
                    prevAlpha, targetAlpha, 1f);
                // A finished transition reads 0 again, so a drop in its progress ends the fade at
                // the target.
                if (animationTransitionInfo.normalizedTime < prevTime)
                {
                    sample = targetAlpha;
                }
                prevTime = animationTransitionInfo.normalizedTime;

                Color newColor = spriteToFade.color;
                newColor.a = sample;
                spriteToFade.color = newColor;
                yield return null;
            }

            yield break;
        }

        /// <summary>
        /// Appends to the given group, or to a new one when none is passed. obj must carry an
        /// ICharacter component, which builds the actual fade.
        /// </summary>
        public static ActionGroup GetFade(GameObject obj, float target, float duration,
            ActionSystem.Curve curve = new ActionSystem.Curve(), ActionGroup grp = null)
        {
            if (grp == null)
            {
                grp = new ActionGroup();
            }

            grp.AddAction(obj.GetComponent<ICharacter>().GetFade(target, duration, curve));

            return grp;
        }

        public static ActionGroup GetColorShift(GameObject obj, Color target, float duration,
            ActionSystem.Curve curve = new ActionSystem.Curve(), ActionGroup grp = null)
        {
            if (grp == null)
            {
                grp = new ActionGroup();
            }

            // Adds one color property action per child SpriteRenderer, all into the same group,
            // each with the same target, duration and curve.
            foreach (SpriteRenderer rend in obj.GetComponentsInChildren<SpriteRenderer>())
            {
                ActionSystem.Action.Property(grp, rend.GetProperty(o => o.color), target, duration, curve: curve);
            }

            return grp;
        }

        #endregion

        #region Colors

        /// <summary>
        /// Assigns the color immediately, alpha included, to every SpriteRenderer on obj and its
        /// children.
        /// </summary>
        public static void SetColorAll(this GameObject obj, Color color)
        {
            foreach (SpriteRenderer rend in obj.GetComponentsInChildren<SpriteRenderer>())
            {
                rend.color = color;
            }
        }

        public static void SetFlipxAll(this GameObject obj, bool value)
        {
            foreach (SpriteRenderer rend in obj.GetComponentsInChildren<SpriteRenderer>())
            {
                rend.flipX = value;
            }
        }

        /// <summary>
        /// Assigns the whole color, alpha included, to each SpriteRenderer found in children, just
        /// as SetColorAll does.
        /// </summary>
        public static void SetRGBAll(this GameObject obj, Color color)
        {
            foreach (SpriteRenderer rend in obj.GetComponentsInChildren<SpriteRenderer>())
            {
                rend.color = color;
            }
        }

        #endregion
    }
}
