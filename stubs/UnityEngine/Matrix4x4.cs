// Stand-in for UnityEngine.Matrix4x4: a 4x4 float matrix, element mRC at row R, column C (the game reads it from binary data).
namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
    }
}
