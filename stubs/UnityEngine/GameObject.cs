// Stand-in for UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable), lookup, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset;
        [NonSerialized] bool active = true;
        [NonSerialized] Transform trans;

        public int layer;
        public bool isStatic;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            isAsset = EngineLoop.buildingAsset > 0;
            trans = new Transform();
            Attach(trans);
            EngineLoop.Register(this);
        }

        public Transform transform { get { return trans; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is taken as a tag here, with null or empty becoming Untagged, while Unity
        /// accepts only tags defined in the project and rejects any other.
        /// </summary>
        public string tag { get { return tagName; } set { tagName = string.IsNullOrEmpty(value) ? "Untagged" : value; } }
        public bool CompareTag(string t) { return tagName == t; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !isAsset && !destroyed && (trans.parent == null || trans.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was && !activeInHierarchy) EngineLoop.Deactivate(this);
            else if (!was && activeInHierarchy) EngineLoop.Activate(this);
        }

        internal void SetActiveRaw(bool value) { active = value; }

        void Attach(Component c) { c.go = this; components.Add(c); EngineLoop.Register(c); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return trans;
            // A component the engine added along with another (below) is handed out once instead of a second one.
            foreach (var x in components) if (x.companion && x.GetType() == type) { x.companion = false; return x; }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            // As Unity's required components: particle systems and text meshes come with their renderer.
            Type needs = c is ParticleSystem ? typeof(Renderer) : c is TextMesh ? typeof(MeshRenderer) : null;
            if (needs != null && GetComponent(needs) == null) { var r = (Component)Activator.CreateInstance(needs, true); r.companion = true; Attach(r); }
            if (EngineLoop.suspendAwake == 0 && activeInHierarchy) EngineLoop.Wake(c);
            return c;
        }

        static bool Live(Component c) { return (object)c != null && !c.destroyed; }

        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && Live(c)) return c; return null; }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type) { foreach (var c in components) if (Live(c) && (c.GetType().Name == type || c.GetType().FullName == type)) return c; return null; }
        public T[] GetComponents<T>() { return components.Where(c => c is T && Live(c)).Cast<T>().ToArray(); }

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in trans.children.ToArray())
                foreach (var g in child.gameObject.Tree(includeInactive)) yield return g;
        }
        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            return Tree(includeInactive).SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c) && Live(c));
        }
        public Component GetComponentInChildren(Type type) { return InChildren(type, false).FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public T GetComponentInParent<T>()
        {
            for (var t = trans; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent(typeof(T)); if (c != null) return (T)(object)c; }
            return default(T);
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        bool Deliver(string methodName, object value)
        {
            bool any = false;
            if (!activeInHierarchy) return false;
            foreach (var c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || !Live(mb)) continue;
                MethodInfo m = Messages.Find(mb.GetType(), methodName);
                if (m == null) continue;
                any = true;
                Messages.Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            return any;
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (var g in EngineLoop.SceneObjects())
            {
                if (g.name != parts[0] || !g.activeInHierarchy || (rooted && g.trans.parent != null)) continue;
                Transform t = g.trans;
                for (int i = 1; i < parts.Length && t != null; i++) t = t.children.FirstOrDefault(c => c.name == parts[i] && c.gameObject.activeInHierarchy);
                if (t != null) return t.gameObject;
            }
            return null;
        }
    }
}
