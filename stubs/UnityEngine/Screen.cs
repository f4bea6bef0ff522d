// Stand-in for the Unity engine (UnityEngine): Screen, Cursor and SystemInfo (values stored or read from this machine).
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>The game window: a 1920x1080 window unless the host or the game changes it.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; }
    }

    public enum CursorLockMode { None }

    public enum CursorMode { Auto }

    /// <summary>The mouse cursor; SetCursor is recorded in Host.CursorTexture/CursorHotspot.</summary>
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            StandIn.Host.CursorTexture = texture;
            StandIn.Host.CursorHotspot = hotspot;
        }
    }

    /// <summary>This machine's description; graphics are Unity's answers for the null (no-graphics) device.</summary>
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName))).ToLowerInvariant();
        /// <summary>Memory in megabytes.</summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        public static string graphicsDeviceName => "Null Device";
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static string graphicsDeviceVendor => "Unity Technologies";
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
}

namespace StandIn
{
    public static partial class Host
    {
        /// <summary>The texture and hotspot of the last Cursor.SetCursor.</summary>
        public static UnityEngine.Texture2D CursorTexture { get; internal set; }
        public static UnityEngine.Vector2 CursorHotspot { get; internal set; }
    }
}
