// Stand-in for the Unity engine (UnityEngine): Application (paths and platform from StandIn.Host; OpenURL and Quit recorded only).
using System;
using System.IO;
using StandIn;

namespace UnityEngine
{
    /// <summary>The running player.</summary>
    public static class Application
    {
        /// <summary>Host.PersistentDataPath, created if missing.</summary>
        public static string persistentDataPath => Directory.CreateDirectory(Host.PersistentDataPath).FullName;
        public static string dataPath => Host.DataPath;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string companyName => "DefaultCompany";
        public static string productName => "DefaultProduct";

        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>Recorded in Host.OpenedUrls and logged; nothing is opened.</summary>
        public static void OpenURL(string url)
        {
            Host.OpenedUrls.Add(url);
            Host.Log("Application.OpenURL: " + url);
        }

        /// <summary>Sets Host.QuitCalled and logs; the process keeps running.</summary>
        public static void Quit()
        {
            Host.QuitCalled = true;
            Host.Log("Application.Quit");
        }
    }

    /// <summary>The platforms a player runs on.</summary>
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }
}
