// Stand-in for the Unity engine (UnityEngine): Input, set per frame by StandIn.Host.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Keyboard, mouse and touch state of the current frame.</summary>
    public static class Input
    {
        const int Mouse0 = 323;
        internal static HashSet<int> Held = new HashSet<int>(), Down = new HashSet<int>();
        internal static Touch[] Touches = new Touch[0];

        public static bool GetKey(KeyCode key) => Held.Contains((int)key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains((int)key);
        public static bool GetMouseButton(int button) => Held.Contains(Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => Down.Contains(Mouse0 + button);
        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        public static Touch[] touches => Touches.ToArray();

        /// <summary>Starts a frame: keys and buttons held now but not in the previous frame are Down.</summary>
        internal static void NextFrame(HashSet<int> heldNow)
        {
            Down = new HashSet<int>(heldNow.Except(Held));
            Held = new HashSet<int>(heldNow);
        }
    }

    /// <summary>One finger on a touch screen.</summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>What a touch did this frame.</summary>
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
}
