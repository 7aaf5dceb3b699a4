// Stand-in for UnityEngine.Resources: loads from Assets/Resources (text/JSON/bytes, view files as prefabs, JSON into ScriptableObjects) and makes blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Load(name[, type]) looks for Assets/Resources/NAME.txt|.json|.bytes (and .png for textures):
    /// TextAsset ← the file's bytes; GameObject (or a component type) ← NAME.txt in the view format, built as
    /// an inactive-free prefab outside the scene (Instantiate it); ScriptableObject ← JSON populated into
    /// CreateInstance (UnityEngine.Object fields given as a resource name); any other asset type ← a blank
    /// placeholder named NAME; a component type without a file ← a placeholder prefab carrying it.
    /// An untyped Load of a .txt file gives a prefab when the file's first line is a comment starting
    /// with "# view", else a TextAsset. Loads are cached until UnloadAsset/UnloadUnusedAssets.
    /// </summary>
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            string key = path + "|" + type.FullName;
            Object o;
            if (cache.TryGetValue(key, out o) && o) return o;
            o = Make(path, type);
            if (o != null) { if (o.name == "") o.name = Path.GetFileName(path); cache[key] = o; }
            return o;
        }

        static string FileOf(string path, params string[] exts)
        {
            string dir = Path.Combine(EngineLoop.ProjectRoot, "Assets", "Resources");
            foreach (var e in exts) { string f = Path.Combine(dir, path + e); if (File.Exists(f)) return f; }
            return null;
        }

        static Object Make(string path, Type type)
        {
            string txt = FileOf(path, ".txt"), data = FileOf(path, ".json", ".bytes", ".txt");
            bool untyped = type == typeof(Object);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || (untyped && txt != null && IsView(txt)))
            {
                GameObject prefab = txt != null ? Views.BuildPrefab(txt) : null;
                if (prefab == null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    EngineLoop.buildingAsset++;
                    try { prefab = new GameObject(Path.GetFileName(path)); prefab.AddComponent(type); }
                    finally { EngineLoop.buildingAsset--; }
                }
                return prefab == null || type == typeof(GameObject) || untyped ? (Object)prefab : prefab.GetComponent(type);
            }
            if (untyped || type == typeof(TextAsset))
                return data == null ? null : new TextAsset { data = File.ReadAllBytes(data) };
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (data == null) return null;
                var so = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(File.ReadAllText(data), so, JsonSettings);
                return so;
            }
            if (type.IsAbstract) type = type == typeof(Texture) ? typeof(Texture2D) : null;
            if (type == null) return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            string png = typeof(Texture2D).IsAssignableFrom(type) ? FileOf(path, ".png", ".jpg") : null;
            if (png != null) ((Texture2D)asset).LoadImage(File.ReadAllBytes(png));
            return asset;
        }

        static bool IsView(string file)
        {
            using (var r = new StreamReader(file)) { string first = r.ReadLine(); return first != null && first.TrimStart().StartsWith("# view", StringComparison.OrdinalIgnoreCase); }
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return EngineLoop.FindLoaded(typeof(T), true).Cast<T>().ToArray(); }
        /// <summary>Editor-only in Unity: the player always gets null.</summary>
        public static Object LoadAssetAtPath(string assetPath, Type type) { return null; }
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var k in cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToList()) cache.Remove(k);
        }
        public static AsyncOperation UnloadUnusedAssets() { cache.Clear(); return new AsyncOperation(0, null); }
        internal static void Reset() { cache.Clear(); }

        /// <summary>JSON for ScriptableObjects: public and [SerializeField] fields; an Object field is named by resource.</summary>
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ContractResolver = new FieldResolver(),
            Converters = { new ObjectRefConverter() },
        };

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = base.GetSerializableMembers(objectType);
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.IsDefined(typeof(SerializeField), true) && !list.Contains(f)) list.Add(f);
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo && member.IsDefined(typeof(SerializeField), true)) { p.Readable = true; p.Writable = true; }
                return p;
            }
        }

        class ObjectRefConverter : JsonConverter
        {
            public override bool CanConvert(Type t) { return typeof(Object).IsAssignableFrom(t); }
            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer s)
            {
                if (reader.TokenType == JsonToken.String) return Load((string)reader.Value, t);
                reader.Skip();
                return null;
            }
            public override bool CanWrite { get { return false; } }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer s) { throw new NotSupportedException(); }
        }
    }
}
