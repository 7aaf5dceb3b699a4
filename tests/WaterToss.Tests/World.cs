using System;
using System.IO;
using System.Threading;
using Xunit;
using UnityEngine;

namespace WaterToss.Tests
{
    /// <summary>
    /// Starts the engine stand-in afresh, as the player does, on the game's own views or on a view
    /// written for a test; keeps saves in a folder of their own.
    /// </summary>
    static class World
    {
        /// <summary>Loads a view given as text (the view format of Assets/Scenes) and runs its first frame.</summary>
        public static void StartView(string view)
        {
            string root = Path.Combine(Path.GetTempPath(), "watertoss-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Assets", "Scenes"));
            Directory.CreateDirectory(Path.Combine(root, "src"));
            File.WriteAllText(Path.Combine(root, "Assets", "Scenes", "Test.txt"), view);
            Start("Test", root);
        }

        /// <summary>Starts the game from its boot view, Assets/Scenes/Main.txt.</summary>
        public static void StartGame(string data = null)
        {
            Start("Main", null, data);
        }

        static void Start(string scene, string root, string data = null)
        {
            Environment.SetEnvironmentVariable("WATERTOSS_QUIET_LOG", Environment.GetEnvironmentVariable("TEST_LOG") == null ? "1" : "0");
            Environment.SetEnvironmentVariable("WATERTOSS_ROOT", root);
            EngineLoop.Reset();
            Application.persistentDataPath = data ?? NewDataFolder();
            EngineLoop.LoadFirstScene(scene);
            EngineLoop.Frame();
        }

        public static string NewDataFolder()
        {
            string data = Path.Combine(Path.GetTempPath(), "watertoss-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            return data;
        }

        public static void Frames(int n)
        {
            EngineLoop.Frames(n);
        }

        /// <summary>Runs frames until done holds (cloud answers come on a worker thread and a later frame), then asserts it.</summary>
        public static void Until(Func<bool> done, int frames = 3000)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                EngineLoop.Frames(1);
                Thread.Sleep(1);
            }
            Assert.True(done());
        }

        /// <summary>Runs until the title's last step opens the map, after its downloads and loading (a test that
        /// switched modes before then would be switched back to the map).</summary>
        public static void UntilMap()
        {
            var mode = Melvezo.GameSystem.FindModule<ModeController>();
            Until(() => (ModeController.State)mode.state == ModeController.State.Map, 3600);
            // A fresh start's one-time introduction opens on the idle map with Nana: its OK closes it, she bows out.
            if (Melvezo.GameSystem.FindModule<IntroduceUIController>() == null) return;
            Until(() => Melvezo.UIELayerManager.GetVisible("IntroduceUI") && !Melvezo.UIELayerManager.GetVisible("InputBlock"), 600);
            Click("UIRoot/IntroduceUI_Panel/ParentObject/Introduce_Window/Ok_Button");
            Until(() => !Melvezo.UIELayerManager.GetVisible("IntroduceUI") && !Melvezo.UIELayerManager.GetVisible("Nana"), 300);
        }

        /// <summary>The player's commands, as a person types them.</summary>
        public static void Click(string path) { EngineLoop.Commands["click"](path); }

        public static void Type(string path, string text) { EngineLoop.Commands["type"](path + " " + text); }

        public static void Touch(string path, int frames) { EngineLoop.Commands["touch"](path + " " + frames); }
    }
}
