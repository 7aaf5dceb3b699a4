// Stand-in additions the NGUI stand-in needs from the engine: the unscaled frame delta (for tweens that ignore timeScale).
namespace UnityEngine
{
    public static partial class Time
    {
        // The frame's step before timeScale: 1/60 s, or 1/captureFramerate.
        internal static float unscaledDeltaTime { get { return captureRate > 0 ? 1f / captureRate : 1f / 60f; } }
    }
}
