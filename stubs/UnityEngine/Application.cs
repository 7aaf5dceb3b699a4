// Stand-in for UnityEngine.Application, AsyncOperation and the platform enums: a player on this machine posing as an Android device.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static LogCallback logCallback;
        static string dataDir;

        /// <summary>URLs passed to OpenURL, in order (the player prints them).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static string loadedLevelName { get; internal set; } = "";
        public static string dataPath { get { return Path.Combine(EngineLoop.ProjectRoot, "Assets"); } }

        /// <summary>WATERTOSS_DATA, else LocalApplicationData/WaterToss; created on first use. Tests may set it.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataDir == null)
                {
                    string env = Environment.GetEnvironmentVariable("WATERTOSS_DATA");
                    dataDir = !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WaterToss");
                }
                Directory.CreateDirectory(dataDir);
                return dataDir;
            }
            set { dataDir = value; }
        }

        /// <summary>As in Unity 4, one handler: registering replaces the previous one (null removes it).</summary>
        public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
        public static void OpenURL(string url) { OpenedURLs.Add(url); Console.WriteLine("OpenURL: " + url); }
        public static void Quit() { EngineLoop.RequestQuit(); }
        public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 0); }
        public static void CaptureScreenshot(string filename, int superSize)
        {
            string path = Path.Combine(persistentDataPath, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[0]);
        }

        public static void LoadLevel(string name) { Scenes.Load(name, false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Scenes.LoadAsync(name); }
    }

    /// <summary>A background operation; level loads raise progress over a couple of frames, then build the view.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        internal Action onComplete;
        internal int steps;
        bool done;
        public bool isDone { get { return done; } }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal AsyncOperation(int steps, Action onComplete)
        {
            this.steps = steps; this.onComplete = onComplete;
            if (steps <= 0) Finish(); else EngineLoop.asyncOps.Add(this);
        }
        internal void Finish() { done = true; progress = 1f; var a = onComplete; onComplete = null; if (a != null) a(); }

        /// <summary>One frame's worth of work: progress rises to 0.9, then completes once activation is allowed.</summary>
        internal bool Step()
        {
            if (steps > 0) { steps--; progress = Math.Min(0.9f, progress + 0.45f); return false; }
            if (!allowSceneActivation) return false;
            Finish();
            return true;
        }
    }
}
