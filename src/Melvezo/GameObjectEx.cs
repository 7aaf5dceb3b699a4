using System.Text;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Finds scene objects by a path of names: the first name is a root object (or, when no root has
    /// it, any object), each next one a direct child or, failing that, any descendant of that name.
    /// </summary>
    public static class GameObjectEx
    {
        public static GameObject Find(string root, string child, bool includeInactive = true)
        {
            var found = Find(new[] { root, child });
            return found != null && (includeInactive || found.activeInHierarchy) ? found : null;
        }

        public static GameObject Find(params string[] path)
        {
            Transform current = null;
            foreach (var t in Resources.FindObjectsOfTypeAll<Transform>())
            {
                if (t.name == path[0] && (current == null || t.parent == null))
                    current = t;
            }
            for (int i = 1; current != null && i < path.Length; ++i)
                current = current.Find(path[i]) ?? current.FindChildByName(path[i]);
            return current == null ? null : current.gameObject;
        }

        public static T FindComponent<T>(string root, string child, bool includeInactive = true) where T : Component
        {
            var go = Find(root, child, includeInactive);
            return go == null ? null : go.GetComponent<T>();
        }

        public static T FindComponent<T>(params string[] path) where T : Component
        {
            var go = Find(path);
            return go == null ? null : go.GetComponent<T>();
        }
    }

    /// <summary>
    /// Child lookups on a GameObject.
    /// </summary>
    public static class UnityExtension
    {
        public static GameObject CreateChild(this GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        public static GameObject FindChildByName(this GameObject parent, string name, bool includeInactive = true)
        {
            var found = parent.transform.FindChildByName(name, includeInactive);
            return found == null ? null : found.gameObject;
        }

        public static GameObject GetChildByName(this GameObject parent, string name)
        {
            return parent.FindChildByName(name);
        }

        public static T FindChildComponent<T>(this GameObject parent, string name, bool includeInactive = true) where T : Component
        {
            return parent.transform.FindChildComponent<T>(name, includeInactive);
        }
    }

    /// <summary>
    /// Child lookups and attachment on a Transform; searches go depth first through all descendants.
    /// Inactive children are found whatever bool the caller passes, as Unity's child lookups find them:
    /// the callers look up objects that they hide and show themselves.
    /// </summary>
    public static class TransformExtMethod
    {
        public static void AttachChild(this Transform parent, Transform child, bool worldPositionStays = true)
        {
            child.SetParent(parent, worldPositionStays);
        }

        public static Transform FindChildByName(this Transform parent, string name, bool includeInactive = true)
        {
            return FindChild(parent, c => c.name == name);
        }

        public static Transform FindChildByNamePrefix(this Transform parent, string prefix, bool includeInactive = true)
        {
            return FindChild(parent, c => c.name.StartsWith(prefix));
        }

        public static T FindChildComponent<T>(this Transform parent, string name, bool includeInactive = true) where T : Component
        {
            var child = parent.FindChildByName(name, includeInactive);
            return child == null ? null : child.GetComponent<T>();
        }

        public static string GetFullName(this Transform transform)
        {
            var builder = new StringBuilder(transform.name);
            for (var t = transform.parent; t != null; t = t.parent)
                builder.Insert(0, t.name + "/");
            return builder.ToString();
        }

        static Transform FindChild(Transform parent, System.Func<Transform, bool> match)
        {
            for (int i = 0; i < parent.childCount; ++i)
            {
                var child = parent.GetChild(i);
                if (match(child))
                    return child;
                var found = FindChild(child, match);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
