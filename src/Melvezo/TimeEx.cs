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

        /// <summary>
        /// Game time: the clock of chores' sleeps and of reserved dispatches.
        /// </summary>
        public static float now
        {
            get { return Time.time; }
        }
    }
} // namespace Melvezo
