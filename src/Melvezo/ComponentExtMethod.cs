/*
 * Walks up the Transform hierarchy, one parent per recursive call, and returns the nearest
 * ancestor's component of type T, skipping the starting object itself; null when the root is
 * passed without a match.
 */
using UnityEngine;

namespace Melvezo
{
    public static class ComponentExtMethod
    {
        public static T FindParentComponent<T>(this Component comp) where T : Component
        {
            Transform parent = comp.transform.parent;

            if (parent == null)
                return null;

            T component = parent.GetComponent<T>();
            if (component != null)
                return component;

            return parent.FindParentComponent<T>();
        }
    }
}
