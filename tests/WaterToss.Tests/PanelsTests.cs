using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace WaterToss.Tests
{
    public class PanelsTests
    {
        readonly ITestOutputHelper output;
        public PanelsTests(ITestOutputHelper output) { this.output = output; }
        static void Click(string p) { EngineLoop.Commands["click"](p); }

        [Fact]
        public void Probe()
        {
            var log = new List<string>();
            World.StartGame();
            EngineLoop.Logged += (c, st, t) => { if (t != LogType.Log) log.Add(t + " " + c + (t == LogType.Exception ? "\n" + st : "")); };
            var loading = GameSystem.FindModule<LoadingController>();
            loading.StartLoad();
            int i = 0;
            for (; i < 3600 && GameSystem.FindModule<SettingUIController>() == null; i++) World.Frames(1);
            GameSystem.FindModule<ModeController>().Switch(ModeController.State.Map);
            World.Frames(60);
            foreach (var b in new[] { "Shop", "Collection", "TravelDiary", "Setting" })
            {
                log.Add("--- " + b);
                Click("UIRoot/Map_Panel/" + b + "_Button");
                World.Frames(90);
                log.Add(b + " visible " + UIELayerManager.GetVisible(b + "UI"));
                EngineLoop.Commands["screen"]("");
                Click("UIRoot/" + b + "UI_Panel/Window/Exit_Button");
                World.Frames(90);
                log.Add(b + " visible " + UIELayerManager.GetVisible(b + "UI"));
            }
            foreach (var l in log.Where(x => !x.Contains("Uri") && !x.Contains("FindComponentOf")).Take(120)) output.WriteLine(l);
        }
    }
}
