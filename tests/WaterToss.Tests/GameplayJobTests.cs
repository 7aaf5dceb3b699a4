/*
 * Plays real stages of the booted game end to end and checks the outcomes through the messages
 * that a listening module records and through the shared Model. Play boots the game, registers a
 * new Finished module, resets tilt to upright, loads the stage through LoadingController,
 * dispatches StartStage and returns the module. The tests then touch the pump button, set the
 * clock, press item buttons, click pause or press keys, and advance frames. Assertions read
 * StageInfo for time and stage, WaterTank for the tokens and GameInfo for items and collections.
 */
using WaterToss.View;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    /// <summary>
    /// The gameplay jobs through the game's own joins: the booted game, its stage packs and
    /// controllers, the player's touches, keys and clicks.
    /// </summary>
    public class GameplayJobTests
    {
        /// <summary>
        /// Counts StageStarted, keeps every StageFinished and the gold of each
        /// PinballSpentHalfGold, and notes how many StageFinished messages had arrived when
        /// StageCleanUp came. That field starts at -1, so a test can wait for the clean-up itself.
        /// </summary>
        class Finished : Module
        {
            public readonly List<WaterTossController.StageFinished> finished = new List<WaterTossController.StageFinished>();
            public readonly List<int> halves = new List<int>();
            public int started;
            [Handler] void Started(WaterTossController.StageStarted m) { started++; }
            [Handler] void Done(WaterTossController.StageFinished m) { finished.Add(m); }
            [Handler] void Half(WaterTank.PinballSpentHalfGold m) { halves.Add(m.gold); }
            public int finishedAtCleanUp = -1;
            [Handler] void CleanUp(WaterTossController.StageCleanUp m) { finishedAtCleanUp = finished.Count; }
        }

        static Finished Play(int stage)
        {
            World.StartGame();
            World.UntilMap();
            var finished = new Finished();
            // Registered after the boot, so it hears only the messages of the stage started here.
            GameSystem.RegisterModule(finished);
            // Held upright; the tilt filters are static: no earlier game's readings in them.
            Model.Gyro = new Gyro();
            Input.SetAcceleration(new Vector3(0f, -1f, 0f));
            // Loading and starting are separate steps. LoadStage is followed by ten frames, then
            // StartStage names the same stage with an empty item list, and two more frames let the
            // start take effect.
            GameSystem.FindModule<LoadingController>().LoadStage(stage);
            World.Frames(10);
            GameSystem.Dispatch(new SelectStageUIController.StartStage { stageNumber = stage, items = new List<GameItemType>() });
            World.Frames(2);
            return finished;
        }


        /// <summary>
        /// First token in the tank; in stage 1 it is the ring, the only token there, as the
        /// starting test checks.
        /// </summary>
        static Transform Ring()
        {
            return Model.WaterTank.tokenInfos[0].token.transform;
        }

        [Fact]
        public void Starting_a_stage_clones_its_template_into_the_tank_and_enters_the_game()
        {
            // Stage 1 must give exactly one started message, put the mode controller in Game,
            // record stage 1 and leave a single token.
            var heard = Play(1);

            Assert.Equal(1, heard.started);
            Assert.Equal(ModeController.State.Game, (ModeController.State)GameSystem.FindModule<ModeController>().state);
            Assert.Equal(1, Model.StageInfo.stageId);
            Assert.Single(Model.WaterTank.tokenInfos);
            // The stage's clone is the last child under StageRoot, and its name is checked by
            // prefix only.
            Assert.StartsWith("Stage001", GameObject.Find("3DRoot/StageRoot").transform.GetChild(GameObject.Find("3DRoot/StageRoot").transform.childCount - 1).name);
        }

        [Fact]
        public void Pumping_carries_the_ring_onto_the_pole_and_the_stage_clears()
        {
            var heard = Play(1);

            // Holds the pump button for 30 frames, then allows 400 frames for the ring to land.
            // Exactly one finished message must come, marked clear, with the clear animation
            // flagged as played.
            World.Touch("3DRoot/WaterRingTossButton", 30);
            World.Frames(400);

            Assert.Single(heard.finished);
            Assert.True(heard.finished[0].clear);
            Assert.True(Model.StageInfo.isClearAnimationPlayed);
        }

        [Fact]
        public void Time_running_out_fails_the_stage()
        {
            var heard = Play(1);

            // Setting the remaining time straight to half a second lets 60 frames run the clock
            // out; the one finished message then carries clear as false.
            Model.StageInfo.remainTime = 0.5f;
            World.Frames(60);

            Assert.Single(heard.finished);
            Assert.False(heard.finished[0].clear);
        }

        [Fact]
        public void A_stages_dropped_collection_rides_on_its_gold_and_is_kept_when_harvested()
        {
            // Cleared first so that collection 1 is not owned, which is what makes stage 4 drop
            // it.
            Model.GameInfo.Clear();
            Play(4);
            // Stage 4 drops collection 1 (its only drop while not owned) on its gold.
            var gold = Model.WaterTank.tokenInfos.Single(i => i.token.effect == WaterToken.EffectType.Collection);
            Assert.Equal(1, gold.token.collectionID);

            // The first Pocket token under 3DRoot is the target. Both the body position and the
            // transform are set, so the physics body and the rendered token agree at the pocket.
            var pocket = GameObject.Find("3DRoot").GetComponentsInChildren<WaterToken>().First(t => t.kind == WaterToken.Kind.Pocket);
            gold.body.position = pocket.transform.position;
            gold.token.transform.position = pocket.transform.position;
            World.Frames(10);

            // IsAcquired is an int here: 1 once the harvest is recorded.
            Assert.Equal(1, Model.GameInfo.DictReadOnlyCollectionInfo[1].IsAcquired);
        }

        [Fact]
        public void A_pinball_stage_clears_when_every_ball_has_left_the_table()
        {
            var heard = Play(12);
            // Stage 12 runs the pinball simulation rather than the ring toss.
            Assert.Equal(WaterTank.SimulationType.Pinball, Model.WaterTank.mode);

            // Held upright the balls drop past the multipliers, the outer ones into the pockets;
            // tilted left, the others roll past the shark into the left pocket.
            World.Frames(1200);
            // After 1200 upright frames, an x of -1 tilts the table left for 900 more.
            Input.SetAcceleration(new Vector3(-1f, -1f, 0f));
            World.Frames(900);

            // Until allows up to 600 more frames for the clean-up; finishedAtCleanUp stays -1
            // until it comes.
            World.Until(() => heard.finishedAtCleanUp >= 0, 600);

            Assert.Empty(Model.WaterTank.tokenInfos);
            // At least one ball spent half its gold on the way out.
            Assert.NotEmpty(heard.halves);
            Assert.Single(heard.finished);
            Assert.True(heard.finished[0].clear);
            // The result screen (the clean-up) comes after the clear's finished message, held back 5 s.
            Assert.Equal(1, heard.finishedAtCleanUp);
        }

        [Fact]
        public void A_stages_own_unlimited_magnet_is_not_spent()
        {
            Play(10);
            // Stage 10's city names item 101 as its unlimited item, and item 1 is the magnet whose
            // count is checked.
            Assert.Equal(101, Model.Data.FindCity(10).unlimitedItemId);
            GameData.Item magnet = Model.Data.itemTable[1];
            // An unlimited item unlocks under its base item, as the item's button looks it up.
            Model.GameInfo.UnlockItem(Model.Data.itemTable[101]);
            Assert.True(Model.GameInfo.IsItemUnlocked(magnet));
            // One magnet in stock; the refresh message lets the item's button pick up the count
            // before it is pressed.
            Model.GameInfo.UnlockItem(magnet);
            Model.GameInfo.AddOrUpdate(magnet.id, new GameInfo.ItemInfo(1));
            GameSystem.Dispatch(new UIController.RefreshGameItem { item_id = magnet.id });

            // The press is dispatched as a UI event keyed by the button's path. After 60 frames
            // the stock must still be 1.
            GameSystem.Dispatch(new UIEEventDispatcher.Pressed { isDown = true }, "UI_Panel/Item_Magnet_Button");
            World.Frames(60);

            Assert.Equal(1, Model.GameInfo.GetItemCount(magnet));
        }

        [Fact]
        public void The_time_bonus_holds_the_clock_for_its_gauge_then_it_runs_again()
        {
            Play(1);
            GameData.Item bonus = Model.Data.timeBonus;
            Model.GameInfo.UnlockItem(bonus);
            Model.GameInfo.AddOrUpdate(bonus.id, new GameInfo.ItemInfo(2));
            // Bought in the stage: the purchase refreshes the item's button.
            GameSystem.Dispatch(new UIController.RefreshGameItem { item_id = bonus.id });

            GameSystem.Dispatch(new UIEEventDispatcher.Pressed { isDown = true }, "UI_Panel/Item_TimeBonus_Button");
            // remainTime is read right after the press. It must not move over the next 300 frames,
            // and one of the two bonuses must be spent.
            float held = Model.StageInfo.remainTime;
            World.Frames(300);

            Assert.Equal(1, Model.GameInfo.GetItemCount(bonus));
            Assert.Equal(held, Model.StageInfo.remainTime);

            // After 600 more frames the bonus has ended and the clock has counted down below the
            // held value.
            World.Frames(600);
            Assert.True(Model.StageInfo.remainTime < held);
        }

        [Fact]
        public void The_pause_window_stops_the_tokens_and_continue_resumes_them()
        {
            Play(1);
            World.Touch("3DRoot/WaterRingTossButton", 20);

            // Clicks Pause through the engine loop's command table, by the button's UI path.
            EngineLoop.Commands["click"]("UIRoot/UI_Panel/Pause_Button");
            World.Frames(30);
            // Sampled 30 frames after the click so that the pause has taken hold. Sixty frames
            // later the ring has not moved and its body is kinematic.
            Vector3 paused = Ring().position;
            World.Frames(60);
            Assert.Equal(paused, Ring().position);
            Assert.True(Model.WaterTank.tokenInfos[0].body.isKinematic);

            // Closing the pause window with is_resume set lets the tokens run again, so the ring
            // moves.
            GameSystem.Dispatch(new UIController.ClosedPauseWindow { is_resume = true });
            World.Frames(60);
            Assert.NotEqual(paused, Ring().position);
        }

        [Fact]
        public void The_pump_hole_hint_shows_while_a_gold_piece_runs_out_of_life()
        {
            Play(6);
            // Stage 6 has a gold piece. The hint object is looked up once and its active flag is
            // read twice: still off after 600 frames.
            GameObject hint = GameObjectEx.Find("UIRoot", "Tutorial_PumpHole");
            World.Frames(600);
            Assert.False(hint.activeSelf);

            // The gold piece lasts 30 s: with less than 5 s left the hint comes up.
            World.Frames(1000);

            Assert.True(hint.activeSelf);
        }

        [Fact]
        public void A_ring_rising_into_the_tilt_guides_area_shows_the_tilt_guide()
        {
            Play(1);
            // The guide text is taken from the localization table so the check holds in any
            // language. A balloon counts as showing it when a label named Text carries that
            // string.
            string tiltGuide = Model.Localization.Format(233192756u);
            Transform balloons = GameObject.Find("UIRoot/TutorialUI_Panel/Center_Anchor/TutorialPoints").transform;
            System.Func<bool> shown = () => balloons.GetComponentsInChildren<UILabel>().Any(l => l.name == "Text" && l.text == tiltGuide);
            Assert.False(shown());

            World.Touch("3DRoot/WaterRingTossButton", 40);

            // The test has no other assertion, so it rests on Until waiting at most 120 frames for
            // the guide after 40 frames of pumping.
            World.Until(shown, 120);
        }

        [Fact]
        public void F8_puts_the_tank_back_as_the_stage_began()
        {
            // The command list is static: games booted before in this process left theirs in it.
            DebugSystem.devCommandManager.commands.Clear();
            Play(1);
            // Start position sampled right after the stage starts. The NotEqual check proves the
            // touch moved the ring, so the final equality means something.
            Vector3 start = Ring().position;
            World.Touch("3DRoot/WaterRingTossButton", 20);
            Assert.NotEqual(start, Ring().position);

            // One frame after F8 the ring must be back at exactly its starting position.
            Input.SimulateKey(KeyCode.F8);
            World.Frames(1);

            Assert.Equal(start, Ring().position);
        }
    }
}
