// Stand-in for the Unity engine (UnityEngine): TextAsset.
namespace UnityEngine
{
    /// <summary>A text file asset.</summary>
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }
}
