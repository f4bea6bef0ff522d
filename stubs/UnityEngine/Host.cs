// Stand-in for the Unity engine: StandIn.Host, the entry the start and the tests use to run frames and feed input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>Runs the engine: start, frames, input, scenes, prefabs, and what the game logged or asked for.</summary>
    public static partial class Host
    {
        internal static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly List<Action> endOfFrame = new List<Action>();
        static readonly HashSet<int> pressed = new HashSet<int>();
        internal static bool InFrame;

        /// <summary>Mouse position seen by Input from the next frame on.</summary>
        public static Vector3 MousePosition { get; set; }
        /// <summary>Scroll delta for the next frame only.</summary>
        public static Vector2 MouseScroll { get; set; }
        /// <summary>Touches for the next frame only.</summary>
        public static List<Touch> Touches { get; } = new List<Touch>();
        /// <summary>Folder behind Application.persistentDataPath.</summary>
        public static string PersistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "standin-persistent");
        /// <summary>Folder behind Application.dataPath.</summary>
        public static string DataPath { get; set; } = AppContext.BaseDirectory;
        /// <summary>The key/value file RemoteSettings reads (one "key=value" a line); null: every value is the default.</summary>
        public static string RemoteSettingsFile { get; set; }
        /// <summary>Every line logged (Debug, exceptions in game callbacks, engine messages).</summary>
        public static List<string> Logs { get; } = new List<string>();
        /// <summary>Exceptions thrown by life-cycle methods and coroutines (also logged).</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();
        /// <summary>URLs passed to Application.OpenURL.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();
        /// <summary>Whether Application.Quit was called.</summary>
        public static bool QuitCalled { get; internal set; }

        /// <summary>Destroys every object; empties the scenes and their builders, the assets (and Assets.Folder), Time, Input and the logs.</summary>
        public static void Reset()
        {
            for (int pass = 0; pass < 3 && Object.Live.Count > 0; pass++)
                foreach (Object o in Object.LiveOf(typeof(Object)).Where(o => o is GameObject g ? g.transform.parent == null : o is not Component))
                    LifeCycle.DestroyNow(o);
            foreach (Object o in Object.Live.Values) o.destroyed = true;
            Object.Live.Clear();
            Coroutines.Running.Clear();
            LifeCycle.Pending.Clear();
            destroyQueue.Clear();
            endOfFrame.Clear();
            SceneInfo.Reset();
            SceneManager.Reset();
            Scenes.Clear();
            Assets.Clear();
            Time.Reset();
            pressed.Clear();
            Input.NextFrame(pressed);
            Input.NextFrame(pressed);
            MousePosition = Vector3.zero;
            MouseScroll = Vector2.zero;
            Touches.Clear();
            Logs.Clear();
            Exceptions.Clear();
            OpenedUrls.Clear();
            QuitCalled = false;
            InFrame = false;
        }

        /// <summary>Runs the BeforeSceneLoad [RuntimeInitializeOnLoadMethod] methods, loads the first scene, then the AfterSceneLoad ones.</summary>
        public static void Start(string firstScene = null)
        {
            ILookup<RuntimeInitializeLoadType, MethodInfo> inits = GameAssemblies().SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                .ToLookup(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType);
            foreach (MethodInfo m in inits[RuntimeInitializeLoadType.BeforeSceneLoad]) Call(m);
            if (firstScene != null) SceneManager.Load(firstScene, LoadSceneMode.Single);
            foreach (MethodInfo m in inits[RuntimeInitializeLoadType.AfterSceneLoad]) Call(m);
        }

        static void Call(MethodInfo m)
        {
            try { m.Invoke(null, null); }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        /// <summary>The stand-in's assembly and the loaded ones built against it (the game's referenced ones are loaded first).</summary>
        internal static List<Assembly> GameAssemblies()
        {
            Assembly stubs = typeof(Host).Assembly;
            var assemblies = new HashSet<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach (AssemblyName n in assemblies.ToList().SelectMany(a => a.GetReferencedAssemblies()))
                if (!n.Name.StartsWith("System") && !n.Name.StartsWith("Microsoft") && !n.Name.StartsWith("xunit"))
                    try { assemblies.Add(Assembly.Load(n)); } catch (IOException) { }
            return assemblies.Where(a => a == stubs || a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name)).ToList();
        }

        /// <summary>Registers the code that builds a scene; SceneManager.LoadScene runs it.</summary>
        public static void RegisterScene(string name, Action build) => Scenes[name] = build;

        /// <summary>A GameObject that is an asset: no scene, no life cycle, not found by Find; Instantiate gives live copies.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name) { isAsset = true, sceneInfo = null };

        /// <summary>Runs one frame: Time, Input, pending Start, Update, coroutines, LateUpdate, OnRenderImage, end-of-frame coroutines, deferred Destroy.</summary>
        public static void Frame(float deltaTime = 1 / 60f)
        {
            InFrame = true;
            try
            {
                Time.Advance(deltaTime);
                Input.NextFrame(pressed);
                pressed.Clear();
                Input.mousePosition = MousePosition;
                Input.mouseScrollDelta = MouseScroll;
                MouseScroll = Vector2.zero;
                Input.Touches = Touches.ToArray();
                Touches.Clear();
                for (List<Component> starting; (starting = Components(c => !c.started)).Count > 0;)
                    foreach (Component c in starting.Where(c => c.isOn && !c.started))
                    {
                        c.started = true;
                        LifeCycle.Invoke(c, "Start");
                    }
                Run("Update");
                Coroutines.Tick(false);
                Run("LateUpdate");
                Render();
                Coroutines.Tick(true);
                for (List<Object> due; (due = destroyQueue.Where(d => d.time <= Time.time).Select(d => d.obj).ToList()).Count > 0;)
                {
                    destroyQueue.RemoveAll(d => due.Contains(d.obj));
                    due.ForEach(LifeCycle.DestroyNow);
                }
            }
            finally
            {
                InFrame = false;
            }
            List<Action> actions = endOfFrame.ToList();
            endOfFrame.Clear();
            actions.ForEach(a => a());
        }

        public static void Frames(int count, float deltaTime = 1 / 60f)
        {
            for (int i = 0; i < count; i++) Frame(deltaTime);
        }

        /// <summary>Runs frames of deltaTime until the given (unscaled) seconds have passed.</summary>
        public static void RunFor(float seconds, float deltaTime = 1 / 60f)
        {
            for (float t = 0; t < seconds - 1e-6f; t += deltaTime) Frame(deltaTime);
        }

        static List<Component> Components(Func<Component, bool> which) => Object.LiveOf(typeof(Component)).Cast<Component>()
            .Where(c => c.isOn && which(c)).OrderBy(c => LifeCycle.Order(c.GetType())).ToList();

        static void Run(string method)
        {
            foreach (Component c in Components(c => c.started && LifeCycle.Method(c.GetType(), method) != null))
                if (c.isOn) LifeCycle.Invoke(c, method);
        }

        /// <summary>
        /// The built-in pipeline's image effects: each enabled camera sends OnRenderImage(source, destination) to its
        /// enabled components, with plain render textures of the screen size; nothing is drawn.
        /// </summary>
        static void Render()
        {
            foreach (Camera camera in Object.FindObjectsOfType<Camera>().Where(c => c.isOn))
            {
                var source = new RenderTexture(Screen.width, Screen.height, 24);
                var destination = new RenderTexture(Screen.width, Screen.height, 24);
                foreach (Component c in camera.GetComponents<Component>().Where(c => c.isOn && c.started))
                    Send(c, "OnRenderImage", new[] { typeof(RenderTexture), typeof(RenderTexture) }, source, destination);
                LifeCycle.DestroyNow(source);
                LifeCycle.DestroyNow(destination);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj != null) destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void AtEndOfFrame(Action action) => endOfFrame.Add(action);

        /// <summary>Key down on the next frame, released on the one after.</summary>
        public static void PressKey(KeyCode key) => pressed.Add((int)key);

        /// <summary>
        /// The physics engine's part: sends a trigger message (OnTriggerEnter2D, OnTriggerStay2D or
        /// OnTriggerExit2D) with the other collider to the components of target that have it.
        /// </summary>
        public static void Trigger(GameObject target, string message, Collider2D other)
        {
            foreach (Component c in target.GetComponents<Component>())
                Send(c, message, new[] { typeof(Collider2D) }, other);
        }

        /// <summary>Calls the component's method of that name and parameter types, if it has one; an exception is logged.</summary>
        static void Send(Component c, string message, Type[] types, params object[] args)
        {
            MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, types);
            try
            {
                m?.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        /// <summary>Records and prints a log line.</summary>
        public static void Log(string line)
        {
            Logs.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Records an exception from game code, as the engine logs it and carries on.</summary>
        public static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Log(e.ToString());
        }
    }
}
