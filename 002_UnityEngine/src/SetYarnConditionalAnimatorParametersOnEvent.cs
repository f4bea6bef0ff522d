/*
 * When its event fires, this OnEvent subclass runs the base handling and then checks each
 * AnimationComparison in list order. Each one evaluates a Yarn variable through YarnComparison. On
 * a true result it applies that entry's layer weights and then its parameters to this object's
 * Animator, so later matching entries overwrite earlier ones. AnimatorLayerWeight finds a layer by
 * name and sets its weight.
 */
using System.Collections.Generic;
using System;
using UnityEngine.Events;
using UnityEngine;
using System.Linq.Expressions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Audio;

//An animation function to set the animator based on a yarn boolean result.
[RequireComponent(typeof(Animator))]
public class SetYarnConditionalAnimatorParametersOnEvent : OnEvent
{
    [Serializable]
    public class AnimationComparison
    {
        public string variableName;
        public Yarn.Value value = new Yarn.Value(true);
        public YarnComparison.ComparisonType comparison = YarnComparison.ComparisonType.EqualTo;
        public bool useDefaultIfNotFound = true;
        public List<AnimatorLayerWeight> layersToSet;
        public List<AnimatorParameter> parametersToSet;

        public void Invoke(Animator animator)
        {
            YarnComparison compare = new(value, comparison, variableName);
            bool result = compare.Evaluate(useDefaultIfNotFound);

            if (result)
            {
                // Layer weights are set before parameters; on a false result neither list is
                // touched.
                layersToSet.ForEach(i => i.SetWeight(animator));
                parametersToSet.ForEach(i => i.SetParameter(animator));
            }
        }
    }

    public List<AnimationComparison> comparisons;

    public override void OnEventFunc(EventData data)
    {
        base.OnEventFunc(data);

        Animator animator = GetComponent<Animator>();
        // With no Animator present, the comparisons are not evaluated at all.
        if (animator == null) return;

        foreach (AnimationComparison animationComparison in comparisons)
        {
            animationComparison.Invoke(animator);
        }
    }

}

[Serializable]
public struct AnimatorLayerWeight
{
    public string layerName;
    public float layerWeight;

    public void SetWeight(Animator animator)
    {
        int index = animator.GetLayerIndex(layerName);

        // GetLayerIndex returns -1 for an unknown name, so a misspelled layer is skipped without
        // error.
        if (index != -1)
        {
            animator.SetLayerWeight(index, layerWeight);
        }
    }
}
