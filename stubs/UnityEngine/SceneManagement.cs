// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes built by builders registered with StandIn.Host.
using System.Linq;
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>A loaded scene (the objects whose root belongs to it).</summary>
    internal sealed class SceneInfo
    {
        internal readonly string Name;
        internal static SceneInfo Active = new SceneInfo("Untitled"), Building, DontDestroy = new SceneInfo("DontDestroyOnLoad");

        internal SceneInfo(string name) => Name = name;

        /// <summary>Only an untitled active scene and the DontDestroyOnLoad scene remain.</summary>
        internal static void Reset()
        {
            DontDestroy = new SceneInfo("DontDestroyOnLoad");
            Active = new SceneInfo("Untitled");
            Building = null;
        }
    }

    /// <summary>A handle to a scene.</summary>
    public struct Scene
    {
        readonly SceneInfo info;
        internal Scene(SceneInfo info) => this.info = info;
        public string name => info?.Name;
    }

    /// <summary>Single replaces the loaded scenes; Additive adds one.</summary>
    public enum LoadSceneMode { Single, Additive }

    /// <summary>Loads scenes through the builders registered with StandIn.Host.RegisterScene.</summary>
    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(SceneInfo.Active);

        /// <summary>Loads now outside a frame; inside a frame, at the end of it (Unity loads on the next frame).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Host.InFrame) Host.AtEndOfFrame(() => Load(sceneName, mode));
            else Load(sceneName, mode);
        }

        internal static void Load(string sceneName, LoadSceneMode mode)
        {
            if (!Host.Scenes.TryGetValue(sceneName, out System.Action build))
            {
                Host.Log($"Scene '{sceneName}' couldn't be loaded because it has not been registered with Host.RegisterScene.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject g in Object.LiveOf(typeof(GameObject)).Cast<GameObject>()
                    .Where(g => g.transform.parent == null && g.IsLive && g.sceneInfo != SceneInfo.DontDestroy).ToList())
                    LifeCycle.DestroyNow(g);
            }
            var scene = new SceneInfo(sceneName);
            if (mode == LoadSceneMode.Single) SceneInfo.Active = scene;
            SceneInfo.Building = scene;
            try
            {
                build();
            }
            finally
            {
                SceneInfo.Building = null;
            }
            LifeCycle.FlushPending();
            sceneLoaded?.Invoke(new Scene(scene), mode);
        }

        internal static void Reset() => sceneLoaded = null;
    }
}
