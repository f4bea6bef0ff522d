// Stand-in for the Unity engine (UnityEngine): Animator as a parameter and layer store, and StateMachineBehaviour.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    /// <summary>A parameter of the animator: its name and type.</summary>
    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    /// <summary>The state a layer is in; the stand-in has one clip-less state per layer (length 1 s, as Unity gives such a state).</summary>
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(float length, float normalizedTime) { this.length = length; this.normalizedTime = normalizedTime; shortNameHash = 0; }
        public int shortNameHash { get; }
        public float length { get; }
        /// <summary>Time in the state in loops of its length.</summary>
        public float normalizedTime { get; }
    }

    /// <summary>A transition in progress; the stand-in never transitions, so it reads as none (all zero).</summary>
    public struct AnimatorTransitionInfo
    {
        public float normalizedTime { get; }
    }

    /// <summary>
    /// Keeps the parameters and layer weights the scripts set; no state machine runs. A parameter exists from its first Set
    /// (with that type), an unknown one reads as 0/false, and "Base Layer" is the only layer.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, AnimatorControllerParameter> parameterInfo = new Dictionary<int, AnimatorControllerParameter>();
        readonly Dictionary<int, float> values = new Dictionary<int, float>();
        readonly List<string> layers = new List<string> { "Base Layer" };
        readonly List<float> layerWeights = new List<float> { 1f };
        float stateEntered;

        /// <summary>Unity's hash of a name (CRC-32 of its text).</summary>
        public static int StringToHash(string name) => (int)Crc32.Of(System.Text.Encoding.UTF8.GetBytes(name ?? ""));

        public AnimatorControllerParameter[] parameters => parameterInfo.Values.ToArray();

        void OnEnable() => stateEntered = Time.time;

        void Set(string name, AnimatorControllerParameterType type, float value)
        {
            int id = StringToHash(name);
            if (!parameterInfo.ContainsKey(id)) parameterInfo[id] = new AnimatorControllerParameter { name = name, type = type };
            values[id] = value;
        }

        float Get(string name) => values.TryGetValue(StringToHash(name), out float v) ? v : 0f;

        public void SetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 1f);
        public void ResetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 0f);
        public void ResetTrigger(int id) { if (values.ContainsKey(id)) values[id] = 0f; }
        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        public bool GetBool(string name) => Get(name) != 0f;
        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value);
        public float GetFloat(string name) => Get(name);
        public void SetInteger(string name, int value) => Set(name, AnimatorControllerParameterType.Int, value);
        public int GetInteger(string name) => (int)Get(name);

        /// <summary>Index of the named layer, -1 if there is none.</summary>
        public int GetLayerIndex(string layerName) => layers.IndexOf(layerName);
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => layerWeights[layerIndex];

        /// <summary>The layer's state, entered when the animator was last enabled.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(1f, Time.time - stateEntered);
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;
    }

    /// <summary>A script on an animator state; the host calls its callbacks.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
