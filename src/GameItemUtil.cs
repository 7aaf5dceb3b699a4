using UnityEngine;

/// <summary>
/// Input helpers for items that follow the finger.
/// </summary>
public static class GameItemUtil
{
    /// <summary> Rays reach the touch colliders up to this far from the camera. </summary>
    const float RAY_DISTANCE = 50.0f;

    /// <summary>
    /// The touch still held on the screen (pressed on a widget), or null when the finger is up.
    /// </summary>
    public static UICamera.MouseOrTouch GetInput()
    {
        UICamera.MouseOrTouch touch = UICamera.currentTouch;
        return (touch != null && touch.pressed != null) ? touch : null;
    }

    /// <summary>
    /// Casts the ray against the touch colliders (layer TouchInput) only.
    /// </summary>
    public static bool Raycast(Ray ray, out RaycastHit hit)
    {
        return Physics.Raycast(ray, out hit, RAY_DISTANCE, 1 << LayerMask.NameToLayer("TouchInput"));
    }
}
