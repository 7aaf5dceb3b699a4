using UnityEngine;

/// <summary>
/// Input helpers for items that follow the finger.
/// </summary>
public static class GameItemUtil
{
    /// <summary> Rays reach the touch colliders up to this far from the camera. </summary>
    const float RAY_DISTANCE = 50.0f;

    /// <summary>
    /// The finger (or the mouse button) held on the screen now, or null when none is.
    /// </summary>
    public static UICamera.MouseOrTouch GetInput()
    {
        if (0 < Input.touchCount)
        {
            return UICamera.GetTouch(Input.GetTouch(0).fingerId);
        }
        if (Input.GetMouseButton(0))
        {
            return UICamera.GetMouse(0);
        }
        return null;
    }

    /// <summary>
    /// Casts the ray against the touch colliders (layer TouchInput) only.
    /// </summary>
    public static bool Raycast(Ray ray, out RaycastHit hit)
    {
        return Physics.Raycast(ray, out hit, RAY_DISTANCE, 1 << LayerMask.NameToLayer("TouchInput"));
    }
}
