// Stand-in for the Unity engine (UnityEngine): Debug logging, through the host's log.
using StandIn;

namespace UnityEngine
{
    /// <summary>Writes to the host's log (kept in Host.Logs and printed), warnings and errors marked as such.</summary>
    public static class Debug
    {
#if DEBUG
        public static bool isDebugBuild => true;
#else
        public static bool isDebugBuild => false;
#endif

        static string Text(object message) => message?.ToString() ?? "Null";

        public static void Log(object message) => Host.Log(Text(message));
        public static void LogWarning(object message) => Host.Log("Warning: " + Text(message));
        public static void LogError(object message) => Host.Log("Error: " + Text(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    }
}
