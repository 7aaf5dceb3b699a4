/*
 * Tests the UI layer flow against a world described in text: a boot scene with a layer manager and
 * an input-block layer, then a shop panel scene loaded under UIRoot. ShopScreen is registered only
 * after that scene has loaded, so the UIRoot/Shop_Panel paths it injects already exist. It writes
 * each layer message and click it receives into a log that the tests compare. Tests advance time
 * with World.Frames and observe the world through the screen and click commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    class ShopScreen : SlidingPanelUIController
    {
        /// <summary>
        /// Entries are added in the order messages arrive, and the first test asserts that exact
        /// sequence.
        /// </summary>
        public readonly List<string> log = new List<string>();
        [SceneInjection("UIRoot", "Shop_Panel", "Window")] GameObject window;
        [SceneInjection("UIRoot", "Shop_Panel", "Background_Sprite")] UISprite background;

        public override void OnRegistered()
        {
            base.OnRegistered();
            // Runs after base.OnRegistered and uses the injected window and background. "Shop"
            // matches the layer id in ShopScene.
            InitSlidingPanel("Shop", window, background);
        }

        [Handler("Shop")] void Showing(UIELayerManager.Showing m) { log.Add("showing " + m.isVisible); }

        [Handler("Shop")] void Showed(UIELayerManager.Showed m)
        {
            log.Add("showed " + m.isVisible);
            // Only a layer becoming visible starts the inner tween. Hiding logs the message and
            // does nothing else.
            if (m.isVisible) BeginPanelInnerTween();
        }

        [Handler("Shop_Panel/Buy_Button")] void Buy(UIEEventDispatcher.Clicked m)
        {
            // The clicked dispatcher is read from m.Property, so a click on
            // UIRoot/Shop_Panel/Buy_Button logs "buy from Buy_Button".
            log.Add("buy from " + ((UIEEventDispatcher)m.Property).name);
        }
    }

    public class UITests
    {
        /// <summary>
        /// The InputBlock layer's hierarchyOrder of 85 is above the Shop layer's 20.
        /// </summary>
        const string Boot =
            "Main : Melvezo.InitialExecution\n" +
            "UIRoot : UIRoot, Melvezo.UIELayerManager\n" +
            "-UIRoot/InputBlock_Panel : UIPanel, Melvezo.UIELayer(id=InputBlock; hierarchyOrder=85)\n";

        // A UI scene loaded later, as LoadingController loads the UIPanel_* scenes: its panel goes to UIRoot.
        const string ShopScene =
            "UIPanel_Shop : LoadedEntity(HandOver=true; TargetPath=UIRoot; Dispatch=false)\n" +
            "-UIPanel_Shop/Shop_Panel : UIPanel, Melvezo.UIELayer(id=Shop; hierarchyOrder=20)\n" +
            "UIPanel_Shop/Shop_Panel/Background_Sprite : UISprite, BoxCollider, Melvezo.UIEEventDispatcher(id=SlidingPanel/Background_Input; addParentId=false)\n" +
            "UIPanel_Shop/Shop_Panel/Window\n" +
            "UIPanel_Shop/Shop_Panel/Window/Title_Label : UILabel(text=Shop)\n" +
            "UIPanel_Shop/Shop_Panel/Buy_Button : UISprite, BoxCollider, Melvezo.UIEEventDispatcher\n";

        static void LoadShopScene()
        {
            World.StartView(Boot);
            // Saves the scene text under Assets/Scenes so that the loader can find it by the name
            // "UIPanel_Shop".
            File.WriteAllText(Path.Combine(EngineLoop.ProjectRoot, "Assets", "Scenes", "UIPanel_Shop.txt"), ShopScene);
            var loader = new SceneLoadModule();
            GameSystem.RegisterModule(loader);
            loader.Load("UIPanel_Shop");
            // Gives the loader five frames to run before a test uses the panel.
            World.Frames(5);
        }

        static ShopScreen Start()
        {
            LoadShopScene();
            var shop = new ShopScreen();
            GameSystem.RegisterModule(shop);
            return shop;
        }

        static string Screen()
        {
            var text = new StringWriter();
            TextWriter console = Console.Out;
            // Screen output goes to Console.Out, so it is captured by swapping the writer. The
            // finally block restores the console even if the command throws.
            Console.SetOut(text);
            try { EngineLoop.Commands["screen"](""); }
            finally { Console.SetOut(console); }
            return text.ToString();
        }

        [Fact]
        public void A_layer_is_shown_and_hidden_through_the_layer_manager_which_tells_its_screen_each_change_once()
        {
            var shop = Start();

            UIELayerManager.SetVisible("Shop", true);
            // A second show on a layer that is already visible adds nothing to the log: only one
            // showing/showed pair is expected for it.
            UIELayerManager.SetVisible("Shop", true);
            Assert.Contains("panel UIRoot/Shop_Panel", Screen());
            Assert.Contains("label Title_Label: Shop", Screen());

            UIELayerManager.SetVisible("Shop", false);
            Assert.DoesNotContain("Shop_Panel", Screen());
            Assert.Equal(new[] { "showing True", "showed True", "showing False", "showed False" }, shop.log);
        }

        [Fact]
        public void A_click_on_a_panel_button_reaches_the_handler_of_its_path()
        {
            var shop = Start();
            UIELayerManager.SetVisible("Shop", true);
            World.Frames(1);

            EngineLoop.Commands["click"]("UIRoot/Shop_Panel/Buy_Button");

            Assert.Contains("buy from Buy_Button", shop.log);
        }

        static IEnumerator Pop(GameObject target, List<string> log)
        {
            // The chore resumes, and logs "popped", only when the 0.5 tween finishes.
            yield return WaitFor.Tweenning(TweenMaker.PopInner(target, 0.5f));
            log.Add("popped");
        }

        [Fact]
        public void A_tween_runs_over_game_time_and_its_end_resumes_the_chore_waiting_for_it()
        {
            LoadShopScene();
            UIELayerManager.SetVisible("Shop", true);
            GameObject window = GameObjectEx.Find("UIRoot", "Shop_Panel/Window");
            var log = new List<string>();

            Chore.Execute(Pop, window, log);
            // After 15 frames the tween must still be running. After 30 more, 45 in all, it has
            // ended, with scale y at 1 to two decimals.
            World.Frames(15);
            Assert.Empty(log);
            World.Frames(30);

            Assert.Equal(new[] { "popped" }, log);
            Assert.Equal(1f, window.transform.localScale.y, 2);
        }

        [Fact]
        public void A_sliding_panel_slides_in_when_opened_and_its_layer_goes_when_the_backdrop_is_clicked()
        {
            var shop = Start();
            Transform window = GameObjectEx.Find("UIRoot", "Shop_Panel/Window").transform;

            GameSystem.Dispatch(new SlidingPanelUIController.OpenPanel { panelName = "Shop" });
            // The input block goes up as soon as the panel opens, and it must be gone once the
            // slide reaches localPosition zero.
            Assert.True(UIELayerManager.GetVisible("InputBlock"));
            World.Frames(60);
            Assert.Equal(Vector3.zero, window.localPosition);
            Assert.False(UIELayerManager.GetVisible("InputBlock"));

            // Clicking the backdrop closes the Shop layer, leaves the input block hidden and moves
            // the window out to y 1500.
            EngineLoop.Commands["click"]("UIRoot/Shop_Panel/Background_Sprite");
            World.Frames(60);

            Assert.False(UIELayerManager.GetVisible("Shop"));
            Assert.False(UIELayerManager.GetVisible("InputBlock"));
            Assert.Equal(1500f, window.localPosition.y);
        }
    }
}
