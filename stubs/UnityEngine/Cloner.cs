// Stand-in for Unity's Instantiate: clones a GameObject hierarchy (or an asset), copying what Unity serializes and remapping inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies, like Unity's serializer: for game types, public or [SerializeField] instance fields (not readonly,
    /// not [NonSerialized]) plus the backing fields of public get/set auto-properties; for engine types
    /// (namespace UnityEngine), every field not marked [NonSerialized]. Values copied: primitives, strings,
    /// enums, structs, UnityEngine.Object references (remapped to the clone when they point inside the cloned
    /// hierarchy), arrays and List&lt;T&gt; of those, and [Serializable] game classes (deep, 7 levels).
    /// Other fields keep what the clone's constructor gave them.
    /// </summary>
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Tuple<Vector3, Quaternion> placement)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return CloneAsset(original);
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            EngineLoop.suspendAwake++;
            try
            {
                root = CloneTree(src, null, map);
                root.name = src.name + "(Clone)";
                root.transform.localPosition = placement != null ? placement.Item1 : src.transform.position;
                root.transform.localRotation = placement != null ? placement.Item2 : src.transform.rotation;
                foreach (var kv in map)
                    if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map, 0);
            }
            finally { EngineLoop.suspendAwake--; }
            if (root.activeInHierarchy) EngineLoop.Activate(root);
            return original is Component ? map[original] : root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, isStatic = src.isStatic, tag = src.tag };
            go.SetActiveRaw(src.activeSelf);
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.ToArray())
                if (!(c is Transform) && !c.destroyed) map[c] = go.AddComponent(c.GetType());
            foreach (var child in src.transform.children.ToArray()) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static Object CloneAsset(Object original)
        {
            var m = original as Material;
            Object copy = m != null ? new Material(m) : (Object)Activator.CreateInstance(original.GetType(), true);
            if (m == null) CopyFields(original, copy, null, 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Namespace == "UnityEngine";
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsLiteral || (!engine && !Serialized(t, f))) continue;
                    object v;
                    if (TryCopy(f.GetValue(src), f.FieldType, map, depth, out v)) f.SetValue(dst, v);
                }
            }
        }

        static bool Serialized(Type t, FieldInfo f)
        {
            if (f.IsInitOnly) return false;
            if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) return true;
            // Public get/set auto-properties are copied through their backing fields here; Unity's
            // serializer skips them unless the field carries SerializeField.
            if (!f.Name.StartsWith("<") || !f.Name.EndsWith(">k__BackingField")) return false;
            var p = t.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1), Fields);
            return p != null && p.GetSetMethod() != null && p.GetGetMethod() != null;
        }

        static bool TryCopy(object v, Type ft, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = v;
            if (!Copyable(ft)) return false;
            Object o = v as Object, m;
            if (o != null && map != null && map.TryGetValue(o, out m)) result = m;
            // A null array, list or [Serializable] class field stays null in the clone here;
            // Unity's serializer gives such a field an empty or default-built value.
            if (v == null || ft.IsValueType || ft == typeof(string) || o != null) return true;
            if (ft.IsArray)
            {
                Type et = ft.GetElementType();
                var a = (Array)v; var copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { object e; TryCopy(a.GetValue(i), et, map, depth, out e); copy.SetValue(e, i); }
                result = copy; return true;
            }
            if (ft.IsGenericType)
            {
                Type et = ft.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(ft);
                foreach (var item in (IList)v) { object e; TryCopy(item, et, map, depth, out e); list.Add(e); }
                result = list; return true;
            }
            // Unity's serializer goes to a depth of 10 before stopping, three levels deeper than
            // here.
            if (depth >= 7) return false;
            object obj = ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(ft, true) : RuntimeHelpers.GetUninitializedObject(ft);
            CopyFields(v, obj, map, depth + 1);
            result = obj;
            return true;
        }

        static bool Copyable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Copyable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Copyable(t.GetGenericArguments()[0]);
            // Interface-typed and abstract-typed fields are never copied here, even under
            // [SerializeReference], which Unity's serializer copies with their concrete type.
            return t.IsClass && !t.IsAbstract && t.Assembly == typeof(Object).Assembly && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(t);
        }
    }
}
