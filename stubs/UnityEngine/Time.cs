// Stand-in for UnityEngine.Time: game time advancing a fixed 1/60 s a frame (repeatable runs), real clock for realtimeSinceStartup.
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class Time
    {
        internal static float frameDelta, gameTime, fixedTime, levelLoadTime;
        internal static bool inFixed;
        static int captureRate;
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float deltaTime { get { return inFixed ? fixedDeltaTime : frameDelta; } }
        public static float time { get { return inFixed ? fixedTime : gameTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int captureFramerate { get { return captureRate; } set { captureRate = value < 0 ? 0 : value; } }

        internal static void Reset()
        {
            frameDelta = gameTime = fixedTime = levelLoadTime = 0f; inFixed = false; captureRate = 0;
            fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0;
        }

        internal static void Advance()
        {
            frameCount++;
            // Each frame counts as a fixed 1/60 s, scaled, whatever the real time, while Unity
            // measures the real frame time when no capture rate is set.
            frameDelta = (captureRate > 0 ? 1f / captureRate : 1f / 60f) * timeScale;
            gameTime += frameDelta;
        }
    }
}
