/*
 * Holds gradient settings and writes them onto a given ISplineGradient when AssignGradient is
 * called.
 */
using UnityEngine;

public class RageGroupGradientData : ScriptableObject
{
    public float gradientTime = 0;
    public Color gradientStart = Color.black;
    public Color gradientEnd = Color.blue;
    public Vector2 gradientDirection = Vector2.zero;
    public float gradientScale = 1;
    public bool gradientWrapMode = true;

    public void AssignGradient(ISplineGradient dependency)
    {
        // Fields map to differently named targets: gradientTime sets Angle, gradientDirection sets
        // Offset, and gradientWrapMode sets IsEnabled.
        dependency.Angle = gradientTime;
        dependency.EndColor = gradientEnd;
        dependency.Offset = gradientDirection;
        dependency.Scale = gradientScale;
        dependency.StartColor = gradientStart;
        dependency.IsEnabled = gradientWrapMode;
    }
}
