using UnityEngine;

namespace Melvezo
{
    public static class TimeEx
    {
        public static float currentTime
        {
            // Reports 0 until game time starts advancing, then real time since startup.
            get { return (Time.time == 0 ? 0f : Time.realtimeSinceStartup); }
        }
    }
} // namespace Melvezo
