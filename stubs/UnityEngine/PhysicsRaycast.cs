// Stand-in for UnityEngine.Physics.Raycast: the nearest collider whose world bounds a ray enters.
namespace UnityEngine
{
    public static partial class Physics
    {
        /// <summary>The nearest enabled collider on an active object of the mask whose world bounds the ray enters within distance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            float best = float.PositiveInfinity;
            Collider nearest = null;
            Vector3 normal = Vector3.zero;
            foreach (var c in EngineLoop.Components<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float t; Vector3 n;
                if (Enter(c.bounds, ray, out t, out n) && t <= distance && t < best) { best = t; nearest = c; normal = n; }
            }
            if (nearest == null) return false;
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * best, normal = normal, distance = best, collider = nearest };
            return true;
        }
    }
}
