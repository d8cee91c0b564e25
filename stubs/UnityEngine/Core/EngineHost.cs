// Plain stand-in for the Unity player loop. EngineHost is the host-side API (a name Unity does not
// use): it advances frames, sends the engine's messages, loads registered scenes and prefabs, feeds
// input, and offers hooks that the other stand-ins run on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives a frame loop by hand. Each Frame advances time and input, performs a requested scene
    /// load, and calls Start on newly awoken behaviours. It then runs as many FixedUpdate passes as
    /// the accumulated time allows, followed by Update, LateUpdate and the hooks, and last performs
    /// queued destroys. Engine messages are found by reflection on each component type and cached
    /// per name and argument count, and exceptions they throw are recorded in Errors rather than
    /// stopping the frame. Components that define Start, Update, FixedUpdate or LateUpdate are
    /// tracked for the per-frame passes, while Awake, OnEnable, OnDisable and OnDestroy follow the
    /// activation and destruction of object trees. Scenes are registered build actions: loading one
    /// destroys the active scene's roots, builds the new scene with messages held back, then
    /// activates its roots.
    /// </summary>
    internal class SceneData
    {
        public string name;
        public readonly List<Transform> roots = new List<Transform>();
    }

    public static partial class EngineHost
    {
        /// <summary>Unscaled seconds per frame; one fixed step per frame at time scale 1.</summary>
        public static float FrameStep = 0.02f;
        public static bool LogToConsole;
        public static bool QuitRequested;
        public static readonly List<string> Errors = new List<string>();
        public static readonly List<string> Logs = new List<string>();
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string ResourcesDirectory = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static event Action FixedUpdateHook;
        internal static event Action<float> PhysicsHook;
        internal static event Action UpdateHook;
        internal static event Action LateUpdateHook;
        internal static event Action RenderHook;
        internal static event Action ResetHook;

        internal static bool AssetMode;
        static int quiet;
        static readonly List<Object> objects = new List<Object>();
        static readonly List<Component> behaviours = new List<Component>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> delayedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>();
        internal static SceneData activeScene = new SceneData { name = "" };
        static SceneData dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
        static string pendingLoad;
        static readonly List<AsyncOperation> asyncLoads = new List<AsyncOperation>();
        static float fixedAccumulator;
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly string[] loopMessages = { "Start", "Update", "FixedUpdate", "LateUpdate" };

        // ---- host-side API ----

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        public static void RegisterResource(string path, Object obj) { resources[path] = obj; }

        /// <summary>Builds a prefab: its objects get no messages and belong to no scene.</summary>
        public static GameObject Prefab(string path, Func<GameObject> build)
        {
            AssetMode = true;
            try
            {
                var go = build();
                RegisterResource(path, go);
                return go;
            }
            finally { AssetMode = false; }
        }

        /// <summary>Loads a scene at once (the first scene, before any frame).</summary>
        public static void LoadScene(string name) { PerformLoad(name); }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameStep - 1e-4);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        public static void Frame()
        {
            Time.BeginFrame(FrameStep);
            Input.BeginFrame();
            ProcessLoads();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (Time.timeScale > 0f && fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixed();
                try
                {
                    Broadcast("FixedUpdate");
                    Raise(FixedUpdateHook);
                    if (PhysicsHook != null)
                        foreach (Action<float> h in PhysicsHook.GetInvocationList()) Guard(() => h(Time.fixedDeltaTime), "physics");
                }
                finally { Time.EndFixed(); }
            }
            RunStarts();
            Broadcast("Update");
            Raise(UpdateHook);
            Broadcast("LateUpdate");
            Raise(LateUpdateHook);
            Raise(RenderHook);
            FlushDestroy();
        }

        /// <summary>Destroys every object and clears all engine state, like a fresh player.</summary>
        public static void Reset()
        {
            foreach (var s in new[] { activeScene, dontDestroyScene })
                foreach (var root in s.roots.ToArray()) DestroyNow(root.gameObject);
            foreach (var o in objects.ToArray()) if (!o.destroyed) o.RaiseDestroyed();
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            scenes.Clear();
            resources.Clear();
            loadedAssets.Clear();
            activeScene = new SceneData { name = "" };
            dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
            pendingLoad = null;
            asyncLoads.Clear();
            fixedAccumulator = 0f;
            AssetMode = false;
            quiet = 0;
            Time.Reset();
            Input.Reset();
            AudioListener.volume = 1f;
            Errors.Clear();
            Logs.Clear();
            QuitRequested = false;
            Raise(ResetHook);
        }

        // ---- messages ----

        static MethodInfo Method(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (var t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && !x.IsAbstract && !x.ContainsGenericParameters && x.GetParameters().Length == argCount);
            return methods[key] = m;
        }

        internal static void Call(Component c, string message, params object[] args)
        {
            var m = Method(c.GetType(), message, args.Length);
            if (m == null) return;
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { ReportException(e.InnerException ?? e, c.GetType().Name + "." + message); }
        }

        /// <summary>Sends an engine callback to the enabled behaviours of one object.</summary>
        internal static void Send(GameObject go, string message, params object[] args)
        {
            foreach (var c in go.components.ToArray())
                if (c.Receiving) Call(c, message, args);
        }

        // Only behaviours receiving when the pass begins get its message, as in Unity: one enabled
        // during the pass gets it from the next frame on, one disabled during it no more.
        static void Broadcast(string message)
        {
            foreach (var c in behaviours.Where(b => b.started && b.Receiving).ToArray())
                if (c.Receiving) Call(c, message);
        }

        static void RunStarts()
        {
            foreach (var c in behaviours.ToArray())
            {
                if (c.started || !c.awoken || !c.Receiving) continue;
                c.started = true;
                Call(c, "Start");
            }
        }

        static void Raise(Action hook)
        {
            if (hook == null) return;
            foreach (Action h in hook.GetInvocationList()) Guard(h, h.Method.DeclaringType.Name);
        }

        static void Guard(Action action, string where)
        {
            try { action(); }
            catch (Exception e) { ReportException(e, where); }
        }

        internal static void ReportException(Exception e, string where)
        {
            var text = where + ": " + e;
            Errors.Add(text);
            Console.Error.WriteLine("Exception in " + text);
        }

        internal static void Log(string kind, string message)
        {
            Logs.Add(kind + ": " + message);
            if (LogToConsole || kind == "Exception") Console.Error.WriteLine(kind + ": " + message);
        }

        // ---- objects and lifecycle ----

        internal static void Register(Object o)
        {
            objects.Add(o);
            var c = o as Component;
            if (c != null && loopMessages.Any(m => Method(c.GetType(), m, 0) != null)) behaviours.Add(c);
        }

        internal static IEnumerable<T> Live<T>() where T : Object
        {
            foreach (var o in objects.ToArray())
            {
                var t = o as T;
                if (t == null || o.destroyed) continue;
                var go = o as GameObject ?? (o as Component)?.gameObject;
                if (go == null || go.IsLive) yield return t;
            }
        }

        internal static void Quiet(Action action)
        {
            quiet++;
            try { action(); }
            finally { quiet--; }
        }

        internal static void ComponentAdded(Component c)
        {
            if (quiet == 0 && c.gameObject.IsLive && c.gameObject.activeInHierarchy) Activate(c);
        }

        internal static void ActivateTree(GameObject go)
        {
            if (go.activeInHierarchy) ActiveChanged(go, true);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (quiet > 0 || !go.IsLive) return;
            foreach (var g in Tree(go, true))
                foreach (var c in g.components.ToArray())
                {
                    if (nowActive) Activate(c);
                    else if (c.awoken && Enabled(c)) Call(c, "OnDisable");
                }
        }

        /// <summary>The object and the descendants whose own active flag is set.</summary>
        static IEnumerable<GameObject> Tree(GameObject go, bool activeOnly)
        {
            yield return go;
            foreach (Transform child in go.transform)
                if (!activeOnly || child.gameObject.activeSelf)
                    foreach (var g in Tree(child.gameObject, activeOnly)) yield return g;
        }

        static bool Enabled(Component c)
        {
            var b = c as Behaviour;
            return b == null || b.enabled;
        }

        static void Activate(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
                if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            }
            if (Enabled(c)) Call(c, "OnEnable");
        }

        internal static Component ReplaceTransform(GameObject go, Type type)
        {
            var old = go.transform;
            if (type.IsInstanceOfType(old)) return old;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = go;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            var siblings = old.m_Parent != null ? old.m_Parent.children : go.sceneData?.roots;
            if (siblings != null)
            {
                int i = siblings.IndexOf(old);
                if (i >= 0) siblings[i] = t;
            }
            t.m_Parent = old.m_Parent;
            t.localPosition = old.m_LocalPosition;
            t.children.AddRange(old.children);
            foreach (var child in t.children) child.m_Parent = t;
            go.components[0] = t;
            old.RaiseDestroyed();
            ComponentAdded(t);
            return t;
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!Object.IsAlive(obj)) return;
            if (delay > 0f) delayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void FlushDestroy()
        {
            foreach (var d in delayedDestroy.ToArray())
                if (d.Value <= Time.time)
                {
                    delayedDestroy.Remove(d);
                    pendingDestroy.Add(d.Key);
                }
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(o => o.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            var go = obj as GameObject;
            var c = obj as Component;
            if (go != null)
            {
                var tree = Tree(go, false).ToList();
                if (go.IsLive)
                {
                    foreach (var g in tree)
                        if (g.activeInHierarchy)
                            foreach (var comp in g.components.ToArray())
                                if (comp.awoken && Enabled(comp)) Call(comp, "OnDisable");
                    foreach (var g in tree)
                        foreach (var comp in g.components.ToArray())
                            if (comp.awoken) Call(comp, "OnDestroy");
                }
                go.transform.Detach();
                foreach (var g in tree)
                {
                    foreach (var comp in g.components.ToArray()) comp.RaiseDestroyed();
                    g.RaiseDestroyed();
                }
            }
            else if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (c != null)
            {
                if (c.gameObject.IsLive && c.awoken)
                {
                    if (c.gameObject.activeInHierarchy && Enabled(c)) Call(c, "OnDisable");
                    Call(c, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.RaiseDestroyed();
            }
            else obj.RaiseDestroyed();
        }

        // ---- scenes ----

        internal static void AddRoot(GameObject go, SceneData scene = null)
        {
            if (go.isAsset) return;
            var s = scene ?? activeScene;
            s.roots.Add(go.transform);
            go.sceneData = s;
        }

        internal static void RemoveRoot(GameObject go)
        {
            if (go.sceneData != null) go.sceneData.roots.Remove(go.transform);
        }

        internal static List<Transform> RootTransforms(GameObject go)
        {
            return go.sceneData != null && go.sceneData.roots.Contains(go.transform) ? go.sceneData.roots : new List<Transform> { go.transform };
        }

        internal static void MoveToDontDestroy(GameObject go)
        {
            if (go.isAsset || go.sceneData == dontDestroyScene) return;
            RemoveRoot(go);
            AddRoot(go, dontDestroyScene);
        }

        internal static void RequestLoad(string name) { pendingLoad = name; }

        internal static AsyncOperation RequestLoadAsync(string name)
        {
            var op = new AsyncOperation { sceneName = name };
            asyncLoads.Add(op);
            return op;
        }

        static void ProcessLoads()
        {
            if (pendingLoad != null)
            {
                var name = pendingLoad;
                pendingLoad = null;
                PerformLoad(name);
                return;
            }
            if (asyncLoads.Count == 0) return;
            var op = asyncLoads[0];
            // Unlike Unity, where progress follows real loading work, progress here only climbs by
            // 0.3 per frame up to a cap of 0.9. A load then runs on the first later frame that
            // finds allowSceneActivation set, and only the oldest queued load moves forward each
            // frame.
            if (op.progress < 0.9f) op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
            else if (op.allowSceneActivation)
            {
                asyncLoads.RemoveAt(0);
                PerformLoad(op.sceneName);
                op.Finish();
            }
        }

        static void PerformLoad(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var root in activeScene.roots.ToArray()) DestroyNow(root.gameObject);
            FlushDestroy();
            activeScene = new SceneData { name = name };
            Quiet(build);
            foreach (var root in activeScene.roots.ToArray()) ActivateTree(root.gameObject);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name { get { return data?.name; } }

        public GameObject[] GetRootGameObjects()
        {
            return data == null ? new GameObject[0] : data.roots.Where(t => t != null).Select(t => t.gameObject).ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(EngineHost.activeScene); }

        public static void LoadScene(string sceneName) { EngineHost.RequestLoad(sceneName); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return EngineHost.RequestLoadAsync(sceneName); }
    }
}
