/*
 * Holds serializable settings for one group element: a spline adapter reference, weight, material
 * slot, three gradient colors, placement transforms and begin and end point lengths. It also keeps
 * an optional array of cached points. The constructor sets every field, so a new element starts
 * with zero weight and scale, black colors, an identity rotation and begin and end lengths of 0.1.
 */
using System;
using UnityEngine;

[Serializable]
public class RageGroupElement : ScriptableObject
{
    public RageSplineAdapter splineExtension;
    public float weight;
    public int materialIndex;
    public Color gradientStart;
    public Color gradientMid;
    public Color gradientEnd;
    public Vector3 offsetPosition;
    /// <summary>
    /// Stays null until filled; each entry pairs a point position with its forward and right
    /// direction vectors.
    /// </summary>
    public RageGroupPointCache[] preCalculatedPointCache;
    public Vector3 localOffset;
    public Quaternion localRotations;
    public Vector3 scale;
    public Vector2 randomOffsetRange;
    public float beginPointDistance;
    public float beginPointLength;
    public Vector2 beginPointRandomLength;
    public float endPointDistance;
    public float endPointLength;

    public RageGroupElement()
    {
        splineExtension = null;
        weight = 0;
        materialIndex = 0;
        gradientStart = gradientMid = gradientEnd = Color.black;
        offsetPosition = Vector3.zero;
        preCalculatedPointCache = null;
        localOffset = Vector3.zero;
        localRotations = Quaternion.identity;
        scale = Vector3.zero;
        randomOffsetRange = Vector2.zero;
        beginPointDistance = 0;
        beginPointLength = 0.1f;
        beginPointRandomLength = Vector2.zero;
        endPointDistance = 0;
        endPointLength = 0.1f;
    }
}

[Serializable]
public class RageGroupPointCache
{
    public Vector3 position,
        forward,
        right;

    public RageGroupPointCache()
    {
        position = forward = right = Vector3.zero;
    }
}
