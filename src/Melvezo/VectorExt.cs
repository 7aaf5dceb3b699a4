using System;
using UnityEngine;

namespace Melvezo
{
    public static class Vector2ExtMethod
    {
        /// <summary>
        /// Per-axis box test, inclusive at the bounds, unlike the distance test in the Vector3
        /// version.
        /// </summary>
        public static bool Approximately(this Vector2 a, Vector2 b, float _Error)
        {
            Vector2 _ErrorVec = a - b;

            return -_Error <= _ErrorVec.x && _ErrorVec.x <= _Error && -_Error <= _ErrorVec.y && _ErrorVec.y <= _Error;
        }

        // rotate 90 degree clockwise
        public static Vector2 Perpendicular(this Vector2 v)

        {
            // Same result as RotateCW90: (1, 0) becomes (0, -1).
            return new Vector2(v.y, -v.x);
        }

        public static Vector2 RotateCCW90(this Vector2 v)
        {
            // Counter-clockwise in a y-up frame: (1, 0) becomes (0, 1).
            return new Vector2(-v.y, v.x);
        }

        public static Vector2 RotateCW90(this Vector2 v)
        {
            return new Vector2(v.y, -v.x);
        }

        // 각도를 입력받아 회전된 값을 반환(각도)
        public static Vector2 Rotate(this Vector2 v, float angle)
        {
            // Angle is in degrees; a positive angle turns counter-clockwise, so (1, 0) rotated by
            // 90 gives about (0, 1).
            float angleInRadians = angle * Mathf.Deg2Rad;

            float sin = Mathf.Sin(angleInRadians);
            float cos = Mathf.Cos(angleInRadians);

            Vector2 result;
            result.x = v.x * cos + v.y * -sin;
            result.y = v.x * sin + v.y * cos;

            return result;
        }
    }

    public static class Vector3ExtMethod
    {
        public static bool Approximately(this Vector3 a, Vector3 b, float _Error)
        {
            Vector3 _ErrorVec = a - b;

            // Compares squared distance with squared error to avoid a square root; inclusive at
            // the bound.
            return _ErrorVec.x * _ErrorVec.x + _ErrorVec.y * _ErrorVec.y + _ErrorVec.z * _ErrorVec.z <= _Error * _Error;
        }

        public static bool IsValid(this Vector3 aVector)
        {
            return aVector.x.IsValid() && aVector.y.IsValid() && aVector.z.IsValid();
        }

        // Vector3 Extensions
        /// <summary>
        /// Return A Vector3 where the x value is replaced
        /// </summary>
        /// <param name="v">V.</param>
        /// <param name="x">The x coordinate.</param>
        public static Vector3 OverrideX(this Vector3 v, float x)
        {
            return new Vector3(x, v.y, v.z);
        }

        /// <summary>
        /// Return A Vector3 where the y value is replaced
        /// </summary>
        /// <param name="v">V.</param>
        /// <param name="y">The y coordinate.</param>
        public static Vector3 OverrideY(this Vector3 v, float y)
        {
            return new Vector3(v.x, y, v.z);
        }

        /// <summary>
        /// Return A Vector3 where the z value is replaced
        /// </summary>
        /// <param name="v">V.</param>
        /// <param name="z">The z coordinate.</param>
        public static Vector3 OverrideZ(this Vector3 v, float z)
        {
            return new Vector3(v.x, v.y, z);
        }

        /// <summary>
        /// Determines whether this instance is in range the specified localPos range.
        /// 유닛들 끼리의 distance 체크(범람이 일어나지 않게 한다)
        /// </summary>
        /// <returns><c>true</c> if this instance is in range the specified localPos range; otherwise, <c>false</c>.</returns>
        /// <param name="localPos">Local position.</param>
        /// <param name="range">Range.</param>
        public static bool IsInRange(this Vector3 localPos, Vector3 basePos, float range)
        {
            // Strict: a point exactly range away is out of range.
            return Vector3.SqrMagnitude(localPos - basePos) < range * range;
        }
        
        #region XZVector
        public static float XZVectorDot(this Vector3 lhs, Vector3 rhs)
        {
            return lhs.x * rhs.x + lhs.z * rhs.z;
        }
        
        public static float XZVectorCross(this Vector3 lhs, Vector3 rhs)
        {
            // Equals minus the y of Vector3.Cross; positive when rhs lies counter-clockwise from
            // lhs, seen with x right and z up.
            return lhs.x * rhs.z - lhs.z * rhs.x;     
        }
        
        public static Vector3 XZVectorRotateLeft(this Vector3 v)
        {
            // Quarter turn counter-clockwise in XZ seen from above: (1,0,0) becomes (0,0,1); y is
            // dropped.
            return new Vector3(-v.z, 0f, v.x);
        }

        public static Vector3 XZVectorRotateRight(this Vector3 v)
        {
            // Opposite quarter turn: (1,0,0) becomes (0,0,-1).
            return new Vector3(v.z, 0f, -v.x);
        }
        
        public static Vector3 XZVectorRotate(this Vector3 v, float rad)
        {
            // Angle is in radians, unlike the Vector2 Rotate; y is zeroed.
            float sin = Mathf.Sin(rad);
            float cos = Mathf.Cos(rad);
            
            return new Vector3(v.x * cos - v.z * sin, 0f, v.x * sin + v.z * cos);
        }
        
        public static Vector3 XZVectorTangentNear(this Vector3 v, Vector3 target)
        {
            // Picks the perpendicular on the target's side; a non-negative cross turns left, so a
            // colinear target turns left.
            return (XZVectorCross(v, target) >= 0f) ? XZVectorRotateLeft(v) : XZVectorRotateRight(v);
        }
        
        public static Vector3 XZVectorRotateNear(this Vector3 v, float rad, Vector3 target)
        {
            // Rotates toward the target's side by rad; colinear targets count as positive.
            float angle = (XZVectorCross(v, target) >= 0f) ? rad : -rad;
            return XZVectorRotate(v, angle);           
        }
        #endregion
    }

    public static class Vector4Ex
    {
        public static Vector4 FromVector3(Vector3 v, float w)
        {
            return new Vector4(v.x, v.y, v.z, w);
        }
    }
}
