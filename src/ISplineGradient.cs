/*
 * Spline gradient settings: offset, angle, scale, start and end colors, and an on/off flag.
 */
using UnityEngine;

public interface ISplineGradient
{
    Vector2 Offset { get; set; }

    float Angle { get; set; }

    float Scale { get; set; }

    Color StartColor { get; set; }

    Color EndColor { get; set; }

    bool IsEnabled { get; set; }
}
