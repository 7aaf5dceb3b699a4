// Stand-in for UnityEngine.RaycastHit: what a physics ray cast hit (point, surface normal, distance, collider).
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider != null ? collider.transform : null;
    }
}
