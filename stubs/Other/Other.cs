// Stand-in for Unity's smaller packages and services: Analytics, Remote Settings, Post Processing v2, Standard Assets' Blur, SpriteAtlas, and namespaces the scripts import but do not use.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Remote config read from the file the host names (StandIn.Host.RemoteSettingsFile, one "key=value" a line); a missing key, or no file named, gives the default.</summary>
    public static class RemoteSettings
    {
        public static float GetFloat(string key, float defaultValue)
        {
            string file = StandIn.Host.RemoteSettingsFile;
            string line = file == null ? null : File.ReadLines(file).FirstOrDefault(l => l.Split('=')[0].Trim() == key);
            return line != null && float.TryParse(line.Substring(line.IndexOf('=') + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : defaultValue;
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    /// <summary>Nothing is sent: each custom event is logged with its data.</summary>
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log($"Analytics event {customEventName}: {string.Join(", ", (eventData ?? new Dictionary<string, object>()).Select(p => p.Key + "=" + p.Value))}");
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult FlushEvents() => AnalyticsResult.Ok;
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject { }

    /// <summary>Holds the profile; no effect is rendered.</summary>
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile { get; set; }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    using UnityEngine;

    /// <summary>The blur image effect; nothing is drawn.</summary>
    public class Blur : MonoBehaviour
    {
        public Material material;

        /// <summary>Would blur src into dst; the stand-in leaves dst as it is.</summary>
        public static void RenderWithParams(RenderTexture source, RenderTexture destination, Material material, float iterations, float spread) { }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object { }
}

// The scripts import these namespaces and use nothing from them. A namespace exists for another
// assembly only through the types under it, so each gets an internal marker in a sub-namespace and
// stays empty itself (types in it could capture the scripts' own names).
namespace Sirenix.OdinInspector.Declared { internal static class Marker { } }
namespace Anima2D.Declared { internal static class Marker { } }
namespace Priority_Queue.Declared { internal static class Marker { } }
namespace Yarn.Unity.Declared { internal static class Marker { } }
namespace UnityEngine.Audio.Declared { internal static class Marker { } }
