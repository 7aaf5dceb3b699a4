/*
 * Derives key points of a CapsuleCollider along its axis. The tips (top and bottom) lie half the
 * height from the center. The centers of the two end hemispheres (begin and end) lie half the
 * height minus the radius from the center. Each point is available in local space or, through the
 * collider's Transform, in world space.
 */
using UnityEngine;

namespace Melvezo
{
    public static class CapsuleColliderExtMethod
    {
        public static Vector3 GetDirection(this CapsuleCollider capsuleCollider)
        {
            // Unity stores the axis as 0, 1 or 2 for X, Y, Z; axis 0 gives Vector3.left, so for an
            // X capsule the top lies toward local -X, and any other value gives zero, collapsing
            // every point onto the center.
            switch (capsuleCollider.direction)
            {
                case 0:
                    return Vector3.left;
                case 1:
                    return Vector3.up;
                case 2:
                    return Vector3.forward;
                default:
                    return Vector3.zero;
            }
        }

        public static Vector3 GetTopPoint(this CapsuleCollider capsuleCollider)
        {
            // Height 2, radius 0.5, zero center, Y axis: top is (0,1,0) and bottom is (0,-1,0).
            return capsuleCollider.center + capsuleCollider.GetDirection() * capsuleCollider.height * 0.5f;
        }

        public static Vector3 GetBottomPoint(this CapsuleCollider capsuleCollider)
        {
            return capsuleCollider.center - capsuleCollider.GetDirection() * (capsuleCollider.height * 0.5f);
        }

        public static Vector3 GetGlobalTopPoint(this CapsuleCollider capsuleCollider)
        {
            // TransformPoint applies the collider's position, rotation and scale, so the point
            // follows the object in the scene.
            return capsuleCollider.transform.TransformPoint(capsuleCollider.GetTopPoint());
        }

        public static Vector3 GetGlobalBottomPoint(this CapsuleCollider capsuleCollider)
        {
            return capsuleCollider.transform.TransformPoint(capsuleCollider.GetBottomPoint());
        }

        public static Vector3 GetBeginPoint(this CapsuleCollider capsuleCollider)
        {
            // The same capsule gives (0,0.5,0); if height is under twice the radius the factor
            // goes negative and begin and end swap sides.
            return capsuleCollider.center + capsuleCollider.GetDirection() * (capsuleCollider.height * 0.5f - capsuleCollider.radius);
        }

        public static Vector3 GetEndPoint(this CapsuleCollider capsuleCollider)
        {
            return capsuleCollider.center - capsuleCollider.GetDirection() * (capsuleCollider.height * 0.5f - capsuleCollider.radius);
        }

        public static Vector3 GetGlobalBeginPoint(this CapsuleCollider capsuleCollider)
        {
            return capsuleCollider.transform.TransformPoint(capsuleCollider.GetBeginPoint());
        }

        public static Vector3 GetGlobalEndPoint(this CapsuleCollider capsuleCollider)
        {
            return capsuleCollider.transform.TransformPoint(capsuleCollider.GetEndPoint());
        }
    }
} // namespace Melvezo
