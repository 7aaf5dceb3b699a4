// Stand-in for UnityEngine.Screen, SleepTimeout, SystemInfo and Profiler: a 1280x720 screen on this machine, memory figures from the GC.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static partial class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
        internal static void Reset() { width = 1280; height = 720; sleepTimeout = SleepTimeout.SystemSetting; }
    }

    public static partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static partial class SystemInfo
    {
        public static string deviceModel { get { return "WaterToss Player (" + RuntimeInformation.OSArchitecture + ")"; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static bool supportsVibration { get { return false; } }
        /// <summary>Stable per machine, user and save folder (persistentDataPath): a hash of the three, so two save folders are two devices.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var sha = SHA1.Create())
                    return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName + "/" + Application.persistentDataPath))).ToLowerInvariant();
            }
        }
    }

    public static partial class Profiler
    {
        public static uint GetMonoHeapSize() { return Clamp(GC.GetGCMemoryInfo().HeapSizeBytes); }
        public static uint GetMonoUsedSize() { return Clamp(GC.GetTotalMemory(false)); }
        public static uint GetTotalAllocatedMemory() { return Clamp(GC.GetTotalMemory(false)); }
        public static uint GetTotalReservedMemory() { return Clamp(Environment.WorkingSet); }
        /// <summary>
        /// Only a Texture counts here, as width × height × 4 bytes (a 256 × 256 texture gives
        /// 262144), and every other object gives 0, while Unity's Profiler reports the native
        /// memory of any object.
        /// </summary>
        public static int GetRuntimeMemorySize(Object o)
        {
            var t = o as Texture;
            return t != null ? t.width * t.height * 4 : 0;
        }
        static uint Clamp(long v) { return (uint)Math.Min(v, uint.MaxValue); }
    }
}
