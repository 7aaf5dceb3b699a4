// Stand-in for the Unity player loop: the static world (objects, behaviours, coroutines) and the frame in Unity's order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The engine's world and frame. Frame(): Time advances (1/60 s, or 1/captureFramerate); fixed steps
    /// (rigidbodies, FixedUpdate on started behaviours, trigger messages, WaitForFixedUpdate); Start for enabled behaviours
    /// not yet started; Update; async operations and coroutines (yield null, WaitForSeconds, waits on
    /// coroutines/AsyncOperation/WWW); LateUpdate; particle systems; WaitForEndOfFrame; deferred Destroy;
    /// this frame's input is cleared. Behaviours run in creation order; an exception from a message is
    /// logged with Debug.LogException and the frame goes on.
    /// </summary>
    public static partial class EngineLoop
    {
        internal static int suspendAwake, buildingAsset;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> asyncOps = new List<AsyncOperation>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<WeakReference<Object>> assets = new List<WeakReference<Object>>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static bool inFrame, quitRequested;
        static string foundRoot;

        /// <summary>
        /// Player commands by name (the argument is the rest of the line); the player dispatches stdin lines to these.
        /// Filled at first use with every static void M(string) marked [EngineLoop.Command("name")] in the game
        /// assembly; entries may also be added directly.
        /// </summary>
        public static readonly Dictionary<string, Action<string>> Commands = FindCommands();

        /// <summary>Marks a static void M(string args) as the player command NAME.</summary>
        [AttributeUsage(AttributeTargets.Method)]
        public sealed class CommandAttribute : Attribute
        {
            public readonly string Name;
            public CommandAttribute(string name) { Name = name; }
        }

        static Dictionary<string, Action<string>> FindCommands()
        {
            var d = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var t in typeof(EngineLoop).Assembly.GetTypes())
                foreach (var m in t.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    var a = (CommandAttribute)Attribute.GetCustomAttribute(m, typeof(CommandAttribute));
                    if (a != null) d[a.Name] = (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), m);
                }
            return d;
        }

        /// <summary>Sees every log message (as Application.RegisterLogCallback's one handler does), for the player and tests.</summary>
        public static Application.LogCallback Logged;

        public static bool IsQuitting { get; private set; }
        public static bool HasQuit { get; private set; }

        /// <summary>Folder holding Assets/ and src/: WATERTOSS_ROOT, else the first such folder up from the current directory, then from the program's.</summary>
        public static string ProjectRoot
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("WATERTOSS_ROOT");
                if (!string.IsNullOrEmpty(env)) return env;
                if (foundRoot == null)
                    foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    {
                        for (var d = new DirectoryInfo(start); d != null && foundRoot == null; d = d.Parent)
                            if (Directory.Exists(Path.Combine(d.FullName, "Assets")) && Directory.Exists(Path.Combine(d.FullName, "src"))) foundRoot = d.FullName;
                        if (foundRoot != null) break;
                    }
                return foundRoot ?? Directory.GetCurrentDirectory();
            }
        }

        public static void LoadFirstScene(string name) { Application.LoadLevel(name); }
        public static void Frames(int n) { for (int i = 0; i < n && !HasQuit; i++) Frame(); }

        public static void Frame()
        {
            if (HasQuit) return;
            inFrame = true;
            try
            {
                Time.Advance();
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.gameTime + 1e-5f)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.inFixed = true;
                    try
                    {
                        Rigidbody.Step(Components<Rigidbody>(), Time.fixedDeltaTime);
                        Each("FixedUpdate");
                        Physics.Triggers();
                        Resume(1);
                    }
                    finally { Time.inFixed = false; }
                }
                // Start runs only after this frame's fixed steps, so a behaviour enabled since the
                // last frame gets no FixedUpdate until the next frame; Unity's documented order
                // calls Start before the first FixedUpdate.
                for (int i = 0; i < behaviours.Count; i++)
                {
                    var mb = behaviours[i];
                    if (mb.live && !mb.started) { mb.started = true; Messages.Send(mb, "Start"); }
                }
                Each("Update");
                foreach (var op in asyncOps.ToArray()) if (op.Step()) asyncOps.Remove(op);
                Resume(0);
                Each("LateUpdate");
                foreach (var ps in Components<ParticleSystem>()) ps.Advance(Time.deltaTime);
                Resume(2);
                var due = pendingDestroy.Where(p => p.Value <= Time.time).ToList();
                pendingDestroy.RemoveAll(p => p.Value <= Time.time);
                foreach (var p in due) DestroyNow(p.Key);
                Input.EndFrame();
            }
            finally { inFrame = false; }
            if (quitRequested) DoQuit();
        }

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationPause(paused), then OnApplicationFocus(!paused).</summary>
        public static void Pause(bool paused)
        {
            foreach (var mb in behaviours.ToArray()) if (mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Messages.Send(mb, "OnApplicationPause", paused);
            foreach (var mb in behaviours.ToArray()) if (mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Messages.Send(mb, "OnApplicationFocus", !paused);
        }

        /// <summary>Destroys the whole world and resets Time, Input, the log callback, loaded resources and the level, for a fresh start in the same process.</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            objects.Clear(); components.Clear(); behaviours.Clear(); coroutines.Clear(); asyncOps.Clear(); assets.Clear(); pendingDestroy.Clear();
            suspendAwake = buildingAsset = 0;
            inFrame = quitRequested = false; IsQuitting = HasQuit = false;
            Time.Reset(); Input.Reset(); Screen.Reset(); Resources.Reset();
            Application.logCallback = null; Logged = null; Application.loadedLevelName = ""; Application.OpenedURLs.Clear(); AndroidJavaObject.Calls.Clear();
            foundRoot = null;
        }

        internal static void RequestQuit() { quitRequested = true; if (!inFrame) DoQuit(); }
        static void DoQuit()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            foreach (var mb in behaviours.ToArray()) if (mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Messages.Send(mb, "OnApplicationQuit");
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            HasQuit = true;
        }

        static void Each(string message)
        {
            // Behaviours get each message in creation order here; Unity's script execution order
            // settings are not applied.
            foreach (var mb in behaviours.ToArray()) if (mb.live && mb.started && !mb.destroyed) Messages.Send(mb, message);
        }

        static void Resume(int phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.Stop(); continue; }
                if (co.Ready(phase)) co.Advance();
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static IEnumerable<T> Components<T>() where T : Component
        {
            return components.OfType<T>().Where(c => !c.destroyed && c.go.activeInHierarchy).ToArray();
        }

        // ---- the world ----

        internal static void RegisterAsset(Object o) { assets.Add(new WeakReference<Object>(o)); if (assets.Count % 512 == 0) assets.RemoveAll(w => { Object x; return !w.TryGetTarget(out x) || x.destroyed; }); }
        internal static void Register(GameObject go) { if (go.isAsset) RegisterAsset(go); else objects.Add(go); }
        internal static void Register(Component c)
        {
            if (c.go.isAsset) { RegisterAsset(c); return; }
            components.Add(c);
            if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
        }
        internal static IEnumerable<GameObject> SceneObjects() { return objects.ToArray(); }

        internal static IEnumerable<Object> FindLoaded(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (var go in objects) if (type.IsInstanceOfType(go) && !go.destroyed && (includeInactive || go.activeInHierarchy)) found.Add(go);
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed && (includeInactive || c.go.activeInHierarchy)) found.Add(c);
            foreach (var w in assets)
            {
                Object o;
                if (w.TryGetTarget(out o) && !o.destroyed && type.IsInstanceOfType(o) && (includeInactive || !(o is GameObject || o is Component))) found.Add(o);
            }
            return found;
        }

        /// <summary>The object became active in the hierarchy: Awake (first time) and OnEnable, object by object, top down.</summary>
        internal static void Activate(GameObject root)
        {
            if (suspendAwake > 0) return;
            foreach (var go in root.Tree(false).ToList())
                foreach (var c in go.components.ToArray())
                    if (go.activeInHierarchy) Wake(c);
        }
        internal static void Wake(Component c)
        {
            if (c.destroyed) return;
            var ps = c as ParticleSystem;
            if (ps != null) ps.Activated();
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            if (!mb.awoken) { mb.awoken = true; Messages.Send(mb, "Awake"); }
            Refresh(mb);
        }
        internal static void Deactivate(GameObject root)
        {
            foreach (var go in root.Tree(true).ToList())
                foreach (var c in go.components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb == null) continue;
                    foreach (var co in coroutines) if (co.owner == mb) co.Stop();
                    Refresh(mb);
                }
        }
        /// <summary>Sends OnEnable/OnDisable when the behaviour's live state (awake, enabled, active) changes.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            bool should = mb.awoken && mb.enabled && !mb.destroyed && mb.go.activeInHierarchy && suspendAwake == 0;
            if (should == mb.live) return;
            mb.live = should;
            Messages.Send(mb, should ? "OnEnable" : "OnDisable");
        }

        internal static void ScheduleDestroy(Object o, float delay) { pendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + Math.Max(0f, delay))); }

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.destroyed) return;
            var go = o as GameObject;
            if (go != null)
            {
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                var tree = go.Tree(true).ToList();
                foreach (var g in tree) foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) Silence(mb, true);
                foreach (var g in tree) foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) if (mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy");
                foreach (var g in tree)
                {
                    foreach (var c in g.components) Forget(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                return;
            }
            var comp = o as Component;
            if (comp == null) { o.destroyed = true; return; }
            if (comp is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            var b = comp as MonoBehaviour;
            if (b != null) { Silence(b, true); if (b.awoken) Messages.Send(b, "OnDestroy"); }
            comp.go.components.Remove(comp);
            Forget(comp);
        }
        static void Silence(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines) foreach (var co in coroutines) if (co.owner == mb) co.Stop();
            if (mb.live) { mb.live = false; Messages.Send(mb, "OnDisable"); }
        }
        static void Forget(Component c)
        {
            c.destroyed = true;
            components.Remove(c);
            var mb = c as MonoBehaviour;
            if (mb != null) behaviours.Remove(mb);
        }

        /// <summary>Application.LoadLevel: destroys every root object not marked DontDestroyOnLoad.</summary>
        internal static void DestroyScene()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList()) DestroyNow(go);
        }
    }
}
