/*
 * One spline control point: a read-only Index plus settable position, tangents, normal, up, scale
 * and smooth flag.
 */
using UnityEngine;

public interface ISplinePoint
{
    int Index { get; }

    Vector3 Position { get; set; }

    Vector3 InTangent { get; set; }

    Vector3 OutTangent { get; set; }

    Vector3 Normal { get; set; }

    Vector3 Up { get; set; }

    Vector3 Scale { get; set; }

    bool IsSmooth { get; set; }
}
