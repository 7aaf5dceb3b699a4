using UnityEngine;

public class RageGroupGradientData : ScriptableObject
{
    public float gradientTime = 0;
    public Color gradientStart = Color.black;
    public Color gradientEnd = Color.blue;
    public Vector2 gradientDirection = Vector2.zero;
    public float gradientScale = 1;
    public bool gradientWrapMode = true;

    /// <summary>
    /// Writes every stored gradient value onto the given shape, replacing its custom gradient
    /// settings.
    /// </summary>
    public void AssignGradient(ISplineGradient dependency)
    {
        dependency.gradientCustomValues = gradientTime;
        dependency.gradientCustomEndColor = gradientEnd;
        dependency.gradientCustomDirection = gradientDirection;
        dependency.gradientCustomScale = gradientScale;
        dependency.gradientCustomStartColor = gradientStart;
        dependency.gradientCustomWrapMode = gradientWrapMode;
    }
}
