// Stand-in for Unity's scene and prefab files: builds GameObjects from the plain view files (format below) and loads levels.
//
// View format (Assets/Scenes/NAME.txt for levels, Assets/Resources/NAME.txt for prefabs), one object a line:
//   # comment                      (blank lines and lines starting with # are skipped)
//   PATH [: Component, Component(field=value; field=value), ...]
// - PATH: object names joined by '/', from the view's root ("UIRoot/Panel/Title_Label"); a parent's line
//   comes before its children's (a missing parent is created, with an error). A leading '-' makes the
//   object inactive ("-UIRoot/Popup"). Two lines with the same PATH make two objects (references find the first).
// - Components: C# type names (short, or full "Ns.Outer.Inner" when the short one is ambiguous), looked up
//   among the Component types of the loaded assemblies. "Transform(...)" sets the object's own transform.
//   The pseudo-component GameObject(layer=NAME_OR_NUMBER; tag=X) sets layer and tag.
// - field=value sets a field (any access level, inherited) or a property with a setter, after every object
//   of the view exists. Values: numbers (1, -2.5, 3f), true/false, enum member names (A|B for flags),
//   strings (bare, or "quoted" with \" and \\ escapes when they hold ; , ) or spaces at the ends),
//   vectors/colors/rects as (x,y[,z[,w]]) given to the type's float (or byte) constructor, null,
//   @PATH = the GameObject at PATH of the same view (or, for a component-typed field, that object's
//   component of the field's type), a bare name for an asset-typed field (Texture, Font, Material, UIAtlas...)
//   = Resources.Load(name, fieldType) (TYPE:NAME for another asset type, e.g. Material:Path00_Mat in a List<Object>),
//   [a, b, c] for arrays and List<T>, and JSON for any other type.
// - Levels: all objects are built, then Awake/OnEnable run object by object in line order (Start comes
//   with the next frame). Prefabs are built outside the scene and never woken; Instantiate clones them.
// - A Resources file loaded without a type is a prefab when its first line starts with "# view".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    internal static class Views
    {
        static Dictionary<string, List<Type>> types;
        static int scannedAssemblies;

        internal static GameObject BuildPrefab(string file)
        {
            EngineLoop.buildingAsset++;
            try { return Build(file).FirstOrDefault(); }
            finally { EngineLoop.buildingAsset--; }
        }

        /// <summary>Builds every object of a view file and returns its roots (woken when in the scene).</summary>
        internal static List<GameObject> Build(string file)
        {
            var byPath = new Dictionary<string, GameObject>();
            var roots = new List<GameObject>();
            var assignments = new List<Action>();
            string where = Path.GetFileName(file);
            EngineLoop.suspendAwake++;
            try
            {
                int lineNo = 0;
                foreach (string raw in File.ReadAllLines(file))
                {
                    lineNo++;
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    string at = where + ":" + lineNo;
                    int colon = line.IndexOf(':');
                    string path = (colon < 0 ? line : line.Substring(0, colon)).Trim();
                    bool inactive = path.StartsWith("-");
                    path = path.TrimStart('-').Trim().Trim('/');
                    GameObject go = Make(path, byPath, roots, at);
                    if (inactive) go.SetActiveRaw(false);
                    if (colon >= 0)
                        foreach (string spec in SplitTop(line.Substring(colon + 1), ','))
                            AddComponent(go, spec.Trim(), byPath, assignments, at);
                }
                foreach (var a in assignments) a();
            }
            finally { EngineLoop.suspendAwake--; }
            foreach (var r in roots) if (r.activeInHierarchy) EngineLoop.Activate(r);
            return roots;
        }

        static GameObject Make(string path, Dictionary<string, GameObject> byPath, List<GameObject> roots, string at)
        {
            int slash = path.LastIndexOf('/');
            GameObject parent = null;
            if (slash >= 0)
            {
                string parentPath = path.Substring(0, slash);
                if (!byPath.TryGetValue(parentPath, out parent))
                {
                    Debug.LogError(at + ": parent '" + parentPath + "' is not declared before its child");
                    parent = Make(parentPath, byPath, roots, at);
                }
            }
            var go = new GameObject(path.Substring(slash + 1));
            if (parent != null) go.transform.SetParent(parent.transform, false); else roots.Add(go);
            if (!byPath.ContainsKey(path)) byPath[path] = go;
            return go;
        }

        static void AddComponent(GameObject go, string spec, Dictionary<string, GameObject> byPath, List<Action> assignments, string at)
        {
            if (spec.Length == 0) return;
            int paren = spec.IndexOf('(');
            string typeName = (paren < 0 ? spec : spec.Substring(0, paren)).Trim();
            string args = paren < 0 ? "" : spec.Substring(paren + 1, spec.LastIndexOf(')') - paren - 1);
            object target;
            if (typeName == "GameObject") target = go;
            else if (typeName == "Transform") target = go.transform;
            else
            {
                Type t = ResolveType(typeName, at);
                if (t == null) return;
                try { target = go.AddComponent(t); }
                catch (Exception e) { Debug.LogError(at + ": can't add " + typeName + ": " + (e.InnerException ?? e).Message); return; }
            }
            foreach (string assignment in SplitTop(args, ';'))
            {
                int eq = assignment.IndexOf('=');
                if (eq < 0) { if (assignment.Trim().Length > 0) Debug.LogError(at + ": expected field=value, got '" + assignment.Trim() + "'"); continue; }
                string field = assignment.Substring(0, eq).Trim(), value = assignment.Substring(eq + 1).Trim();
                assignments.Add(() => Assign(target, field, value, byPath, at));
            }
        }

        static Type ResolveType(string name, string at)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (types == null || scannedAssemblies != assemblies.Length)
            {
                types = new Dictionary<string, List<Type>>();
                scannedAssemblies = assemblies.Length;
                foreach (var asm in assemblies)
                {
                    Type[] all;
                    try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                    foreach (var t in all)
                        if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                            foreach (var key in new[] { t.Name, t.FullName.Replace('+', '.') })
                            {
                                List<Type> l;
                                if (!types.TryGetValue(key, out l)) types[key] = l = new List<Type>();
                                if (!l.Contains(t)) l.Add(t);
                            }
                }
            }
            List<Type> found;
            if (!types.TryGetValue(name, out found)) { Debug.LogError(at + ": no component type named " + name); return null; }
            if (found.Count > 1) { Debug.LogError(at + ": component name " + name + " is ambiguous: " + string.Join(", ", found.Select(t => t.FullName))); return null; }
            return found[0];
        }

        static void Assign(object target, string member, string raw, Dictionary<string, GameObject> byPath, string at)
        {
            var go = target as GameObject;
            try
            {
                if (go != null)
                {
                    if (member == "layer") { int n; go.layer = int.TryParse(raw, out n) ? n : LayerMask.NameToLayer(Unquote(raw)); }
                    else if (member == "tag") go.tag = Unquote(raw);
                    else Debug.LogError(at + ": GameObject takes layer and tag only, not " + member);
                    return;
                }
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                for (Type t = target.GetType(); t != null; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(member, flags | BindingFlags.DeclaredOnly);
                    if (f != null) { f.SetValue(target, Value(raw, f.FieldType, byPath, at)); return; }
                    PropertyInfo p = t.GetProperty(member, flags | BindingFlags.DeclaredOnly);
                    if (p != null && p.CanWrite) { p.SetValue(target, Value(raw, p.PropertyType, byPath, at)); return; }
                }
                Debug.LogError(at + ": " + target.GetType().Name + " has no field or settable property " + member);
            }
            catch (Exception e) { Debug.LogError(at + ": can't set " + member + " = " + raw + ": " + (e.InnerException ?? e).Message); }
        }

        static object Value(string raw, Type t, Dictionary<string, GameObject> byPath, string at)
        {
            raw = raw.Trim();
            if (raw == "null") return null;
            if (raw.StartsWith("@"))
            {
                GameObject go;
                if (!byPath.TryGetValue(raw.Substring(1).Trim('/'), out go)) throw new ArgumentException("no object " + raw + " in this view");
                if (t.IsAssignableFrom(typeof(GameObject))) return go;
                object c = go.GetComponent(t);
                if (c == null) throw new ArgumentException(raw + " has no " + t.Name);
                return c;
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                string inner = raw.StartsWith("[") && raw.EndsWith("]") ? raw.Substring(1, raw.Length - 2) : raw;
                var items = SplitTop(inner, ',').Where(s => s.Trim().Length > 0).Select(s => Value(s, et, byPath, at)).ToList();
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var i in items) list.Add(i);
                return list;
            }
            if (t == typeof(string)) return Unquote(raw);
            if (t.IsEnum) return Enum.Parse(t, Unquote(raw).Replace('|', ','), true);
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(raw.TrimEnd('f', 'F'), t, CultureInfo.InvariantCulture);
            if (t.IsValueType && raw.StartsWith("("))
            {
                string[] parts = SplitTop(raw.Substring(1, raw.Length - 2), ',').Select(s => s.Trim().TrimEnd('f', 'F')).ToArray();
                foreach (var ctor in t.GetConstructors())
                {
                    var ps = ctor.GetParameters();
                    if (ps.Length == parts.Length && ps.All(p => p.ParameterType.IsPrimitive))
                        return ctor.Invoke(ps.Select((p, i) => Convert.ChangeType(parts[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
                }
                throw new ArgumentException(t.Name + " has no constructor taking " + parts.Length + " numbers");
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                // TYPE:NAME loads an asset of that type where the field holds any Object (e.g. "Material:Path00_Mat").
                var typed = System.Text.RegularExpressions.Regex.Match(Unquote(raw), @"^(\w+):(.+)$");
                Type at2 = typed.Success ? typeof(Object).Assembly.GetTypes().FirstOrDefault(x => x.Name == typed.Groups[1].Value && t.IsAssignableFrom(x)) : null;
                return at2 != null ? Resources.Load(typed.Groups[2].Value, at2) : Resources.Load(Unquote(raw), t);
            }
            return JsonConvert.DeserializeObject(raw, t, Resources.JsonSettings);
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            if (s.Length < 2 || s[0] != '"' || s[s.Length - 1] != '"') return s;
            var b = new StringBuilder();
            for (int i = 1; i < s.Length - 1; i++) { if (s[i] == '\\' && i + 1 < s.Length - 1) i++; b.Append(s[i]); }
            return b.ToString();
        }

        /// <summary>Splits at sep outside quotes and (), [], {} nesting.</summary>
        internal static List<string> SplitTop(string s, char sep)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (quoted) { if (c == '\\') i++; else if (c == '"') quoted = false; continue; }
                if (c == '"') quoted = true;
                else if (c == '(' || c == '[' || c == '{') depth++;
                else if (c == ')' || c == ']' || c == '}') depth--;
                else if (c == sep && depth == 0) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(s.Substring(start));
            return parts;
        }
    }

    /// <summary>Level loading for Application.LoadLevel*: Assets/Scenes/NAME.txt.</summary>
    internal static class Scenes
    {
        internal static void Load(string name, bool additive)
        {
            string file = Path.Combine(EngineLoop.ProjectRoot, "Assets", "Scenes", name + ".txt");
            if (!File.Exists(file))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (!additive)
            {
                EngineLoop.DestroyScene();
                Application.loadedLevelName = name;
                Time.levelLoadTime = Time.gameTime;
            }
            Views.Build(file);
        }

        internal static AsyncOperation LoadAsync(string name) { return new AsyncOperation(2, () => Load(name, true)); }
    }
}
