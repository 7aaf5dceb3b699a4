using UnityEngine;

/// <summary>
/// Hooks between the device's tilt and the 3D scene: the gravity the tank uses, and the collider
/// under the water surface that keeps the air blobs in the water.
/// </summary>
public static class UCHook
{
    /// <summary>
    /// The tilt's gravity plus the sudden part of each motion reading (reading minus its filtered
    /// value), so a shake of the device kicks the water. Readings that are all still (the editor)
    /// leave the gravity as it is.
    /// </summary>
    public static Vector3 AdjustPhysicsGravity(Vector3 gravity, Vector3 gyroDelta, Vector3 gyroDeltaFilter, Vector3 gyroDeltaRot, Vector3 gyroDeltaRotFilter, Vector3 accel, Vector3 accelFilter)
    {
        return gravity + (gyroDelta - gyroDeltaFilter) + (gyroDeltaRot - gyroDeltaRotFilter) + (accel - accelFilter);
    }

    /// <summary>
    /// A tilted tank lets the water run over the surface collider: tilted far, it is taken away;
    /// tilted some, it is flattened to half its height.
    /// </summary>
    public static void AdjustWaterSurfaceCollider(Transform surface, bool touchingWaterMuch, bool touchingWater)
    {
        if (surface == null)
        { return; }

        surface.gameObject.SetActive(!touchingWaterMuch);
        Vector3 scale = surface.localScale;
        scale.y = touchingWater ? 0.5f : 1.0f;
        surface.localScale = scale;
    }
}
