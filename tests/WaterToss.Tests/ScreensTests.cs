/*
 * Boots the game through World and drives the screens the way a player would. Each test resets the
 * saved game info and the cloud functions, starts the game and waits for map mode. It then clicks
 * named UIRoot paths or dispatches messages, and reads back the ModeController state, layer
 * visibility, labels and Model values. The helpers must run in order: ToMap first, since it
 * registers the Heard recorder; then Select to open a ticket, Start to play it, and ClearStage to
 * finish it. Waits are either fixed frame counts or Until, which polls with a frame cap, so a slow
 * screen ends in a failed assertion rather than a hang.
 */
using WaterToss.View;
using System.Collections.Generic;
using Melvezo;
using Parse;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    /// <summary>
    /// The screens around play through the game's own joins: the booted game, its views, the
    /// player's clicks; one test a job, then the rules the screens rest on.
    /// </summary>
    public class ScreensTests
    {
        /// <summary>
        /// Module registered with GameSystem that records messages for the assertions. ToMap
        /// registers it only after the map has opened, so it hears what the test itself causes, not
        /// what boot sends.
        /// </summary>
        class Heard : Module
        {
            public readonly List<PopupController.ClosedPopupMessage> closedHere = new List<PopupController.ClosedPopupMessage>();
            public readonly List<PopupController.ClosedPopupMessage> closedAnywhere = new List<PopupController.ClosedPopupMessage>();
            public readonly List<string> idle = new List<string>();
            public int canceled;
            /// <summary>
            /// The "ScreensTests/Ask" filter limits this handler to replies for dispatches made
            /// with that same string, while Anywhere takes every closed-popup reply. The rules test
            /// below relies on the two lists to tell a filtered reply from one sent elsewhere.
            /// </summary>
            [Handler("ScreensTests/Ask")] void Here(PopupController.ClosedPopupMessage m) { closedHere.Add(m); }
            [Handler] void Anywhere(PopupController.ClosedPopupMessage m) { closedAnywhere.Add(m); }
            [Handler] void Canceled(SelectStageUIController.SelectionCanceled m) { canceled++; }
            /// <summary>
            /// Only Note is ever enqueued on the idle queue in these tests, so this list shows
            /// exactly when that queue releases it.
            /// </summary>
            [Handler] void Queued(Note m) { idle.Add(m.text); }
        }

        /// <summary>
        /// Declared here, so no game handler knows it and Heard.Queued is its only receiver.
        /// </summary>
        class Note : MessageBase { public string text; }

        /// <summary>
        /// Read fresh on every call, so a lambda such as () =&gt; Mode == State.Game sees the
        /// change as frames advance.
        /// </summary>
        static ModeController.State Mode
        {
            get { return (ModeController.State)GameSystem.FindModule<ModeController>().state; }
        }


        /// <summary>
        /// Layer names drop the _Panel suffix that the scene paths carry, e.g. "SelectStageUI" for
        /// UIRoot/SelectStageUI_Panel.
        /// </summary>
        static bool Shown(string layer)
        {
            return UIELayerManager.GetVisible(layer);
        }

        /// <summary>
        /// Checks done before each step and stops at the first true or after the frame limit. It
        /// returns nothing, so a timeout shows only in the assertion that follows. A condition that
        /// never holds with the default 3000 runs 3000 frames plus at least about three seconds of
        /// sleeps.
        /// </summary>
        static void Until(System.Func<bool> done, int frames = 3000)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                World.Frames(1);
                // Yields the test thread briefly each frame so work on other threads, such as the
                // login or HTTP tasks, can progress.
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>Starts the game and waits for the map.</summary>
        static Heard ToMap()
        {
            // A fresh save and server state for every test, so nothing an earlier test left
            // (hearts, cleared stages) changes the outcome.
            Model.GameInfo.Clear();
            CloudFunctions.Reset();
            World.StartGame();
            World.UntilMap();
            // Ten more frames pass after the map opens before the recorder joins, so startup
            // messages are not counted.
            World.Frames(10);
            var heard = new Heard();
            GameSystem.RegisterModule(heard);
            return heard;
        }

        static void Select(int stage)
        {
            // Dispatches the ticket message directly, then waits up to 600 frames for its Start
            // button. When the ticket has no Start button, as with zero hearts, the wait simply
            // runs out. The extra 40 frames pass before anything is clicked.
            GameSystem.Dispatch(new SelectStageUIController.SelectStage { stageNumber = stage });
            Until(() => GameObject.Find("UIRoot/SelectStageUI_Panel/Window/Start_Button") != null, 600);
            World.Frames(40);
        }

        static void Start(int stage)
        {
            // Fixes the test input's acceleration to straight down before play, so every run of a
            // stage starts from the same tilt reading.
            Input.SetAcceleration(new Vector3(0f, -1f, 0f));
            Select(stage);
            World.Click("UIRoot/SelectStageUI_Panel/Window/Start_Button");
            // Waits on the stage id as well as the mode, because after Retry the mode is still
            // Game while the ticket is open. Mode alone would end the wait too early.
            Until(() => Mode == ModeController.State.Game && Model.StageInfo.stageId == stage, 600);
            World.Frames(10);
        }

        static void ClearStage()
        {
            // Sends the engine's "touch" command at the pump button with the argument 30. The wait
            // ends on isClearAnimationPlayed, which is why a second clear must first see that flag
            // reset.
            EngineLoop.Commands["touch"]("3DRoot/WaterRingTossButton 30");
            Until(() => Model.StageInfo.isClearAnimationPlayed, 1200);
        }

        /// <summary>
        /// GameObject.Find returns only active objects, so a hidden star counts as missing and the
        /// result is 0 to 3.
        /// </summary>
        static int Stars(string window)
        {
            int n = 0;
            foreach (string star in new[] { "Star1", "Star2", "Star3" })
                if (GameObject.Find(window + "/" + star) != null) n++;
            return n;
        }

        /// <summary>
        /// Counts children whose own active flag is set, whatever the parent's state. The path must
        /// exist, since the Find result is used without a null check.
        /// </summary>
        static int ActiveChildren(string path)
        {
            int n = 0;
            foreach (Transform t in GameObject.Find(path).transform)
                if (t.gameObject.activeSelf) n++;
            return n;
        }

        /// <summary>Whether the clear overlay's animation ends on its first-clear heart.</summary>
        static bool FirstClearHeartShows()
        {
            Until(() => Shown("StageClearUI"), 2400);
            World.Frames(120);
            return GameObjectEx.Find("UIRoot", "InGameClearUI_Panel", "FirstClear_Heart_Objects").activeSelf;
        }

        /// <summary>Whether a shown tutorial balloon carries this text.</summary>
        static bool Balloon(string text)
        {
            // Only active balloons with a Text child count, and the match is exact, so a hidden
            // balloon with the same text gives false.
            foreach (Transform t in GameObject.Find("UIRoot/TutorialUI_Panel/Center_Anchor/TutorialPoints").transform)
                if (t.gameObject.activeSelf && t.Find("Text") != null && t.Find("Text").GetComponent<UILabel>().text == text) return true;
            return false;
        }

        [Fact]
        public void The_title_loads_the_screens_and_opens_the_map()
        {
            ToMap();

            Assert.Equal(ModeController.State.Map, Mode);
            Assert.False(Shown("GameStartUI"));
            Assert.NotNull(GameSystem.FindModule<SelectStageUIController>());
            Assert.NotNull(GameSystem.FindModule<UIController>());
            Assert.NotNull(GameSystem.FindModule<PopupController>());
        }

        [Fact]
        public void A_picked_stage_opens_its_ticket_and_start_spends_a_heart_and_plays_it()
        {
            ToMap();
            int hearts = Model.GameInfo.Heart;

            Select(1);
            Assert.True(Shown("SelectStageUI"));
            // Checked against MapController's name for stage 1 rather than a fixed string.
            Assert.Equal(MapController.GetStageName(1), GameObject.Find("UIRoot/SelectStageUI_Panel/Window/StageTitle_Label").GetComponent<UILabel>().text);

            World.Click("UIRoot/SelectStageUI_Panel/Window/Start_Button");
            Until(() => Mode == ModeController.State.Game, 600);

            // Exactly one heart per start, e.g. 5 before and 4 after.
            Assert.Equal(hearts - 1, Model.GameInfo.Heart);
            Assert.Equal(1, Model.StageInfo.stageId);
            Assert.True(Shown("UI"));
        }

        [Fact]
        public void Exit_closes_the_ticket_and_cancels_the_selection()
        {
            var heard = ToMap();
            Select(1);

            World.Click("UIRoot/SelectStageUI_Panel/Window/Exit_Button");
            World.Frames(60);

            Assert.False(Shown("SelectStageUI"));
            Assert.Equal(1, heard.canceled);
            Assert.Equal(ModeController.State.Map, Mode);
        }

        [Fact]
        public void The_pause_window_takes_the_player_back_to_the_map()
        {
            ToMap();
            Start(1);

            World.Click("UIRoot/UI_Panel/Pause_Button");
            World.Frames(40);
            Assert.True(GameObject.Find("UIRoot/UI_Panel/PauseWindow") != null);

            World.Click("UIRoot/UI_Panel/PauseWindow/BackToMap_Button");
            World.Frames(60);

            Assert.Equal(ModeController.State.Map, Mode);
            Assert.False(Shown("UI"));
        }

        [Fact]
        public void The_first_stage_shows_the_pump_guide_until_the_pump_is_pushed()
        {
            ToMap();
            Start(1);
            // The guide text is fetched through localization by id, so the match holds in
            // whichever language is active.
            string pumpGuide = Model.Localization.Format(3423741609u);
            Assert.True(Balloon(pumpGuide));

            // No frames run between the touch and the check, so the balloon has to go inactive
            // during the command's own handling.
            EngineLoop.Commands["touch"]("3DRoot/WaterRingTossButton 10");

            Assert.False(Balloon(pumpGuide));
        }

        [Fact]
        public void A_cleared_stage_shows_the_clear_overlay_then_the_result_and_retry_reopens_the_ticket()
        {
            ToMap();
            Start(1);
            ClearStage();
            Assert.True(Shown("InGameClearUI"));

            Until(() => Shown("StageClearUI"), 2400);
            World.Frames(60);
            // Stars counts only active stars, so it must equal the stage's achievedStar.
            Assert.Equal(Model.StageInfo.achievedStar, Stars("UIRoot/StageClear_Panel/Window"));
            // One clear of a fresh save gives exactly one active record row.
            Assert.Equal(1, ActiveChildren("UIRoot/StageClear_Panel/Window/StageRecordList_ScrollView/StageRecordList_Grid"));

            World.Click("UIRoot/StageClear_Panel/Window/Retry_Button");
            World.Frames(60);

            Assert.False(Shown("StageClearUI"));
            Assert.True(Shown("SelectStageUI"));
            Assert.Equal(ModeController.State.Game, Mode);
        }

        [Fact]
        public void A_failed_stage_shows_the_limit_time_and_goes_back_to_the_map()
        {
            ToMap();
            Start(1);
            // Half a second left makes the stage time out within a few frames instead of waiting
            // out the whole limit.
            Model.StageInfo.remainTime = 0.5f;
            Until(() => Shown("StageFailedUI"), 600);
            World.Frames(60);

            // maxTime is shown as two-digit minutes and seconds, with fractions dropped by the int
            // casts: 90.5 gives "01m 30s".
            Assert.Equal(string.Format("{0:00}m {1:00}s", (int)(Model.StageInfo.maxTime / 60), (int)(Model.StageInfo.maxTime % 60)), GameObject.Find("UIRoot/StageFailed_Panel/Window/LimitedTime_Label").GetComponent<UILabel>().text);
            // The timed-out stage is over: its pause window no longer opens.
            World.Click("UIRoot/UI_Panel/Pause_Button");
            World.Frames(30);
            Assert.Null(GameObject.Find("UIRoot/UI_Panel/PauseWindow"));

            World.Click("UIRoot/StageFailed_Panel/Window/GoToMap_Button");
            World.Frames(60);

            Assert.Equal(ModeController.State.Map, Mode);
        }

        [Fact]
        public void The_pinball_ticket_starts_the_bonus_stage_and_its_result_returns_to_the_map()
        {
            ToMap();
            // Scans stage numbers from 1 for the first city whose simulation type is Pinball, so
            // the test does not depend on where the bonus stage sits in the data.
            int pinball = 1;
            while (Model.Data.FindCity(pinball).simulationType != WaterTank.SimulationType.Pinball) pinball++;
            GameSystem.Dispatch(new SelectPinballUIController.SelectStage { StageNo = pinball });
            Until(() => GameObject.Find("UIRoot/SelectPinballUI_Panel/Window/Start_Button") != null, 600);
            World.Frames(40);

            World.Click("UIRoot/SelectPinballUI_Panel/Window/Start_Button");
            Until(() => Mode == ModeController.State.Game && Model.StageInfo.stageId == pinball, 600);
            Assert.Equal(WaterTank.SimulationType.Pinball, Model.StageInfo.type);

            // The round's gold is settled with the clear and shown on the result screen.
            Model.StageInfo.harvestedPoint = 40;
            GameSystem.FindModule<WaterTossController>().ForceClearStage();
            Until(() => Shown("PinballClearUI"), 900);
            World.Frames(60);
            // The check is at least 40 rather than equal, which leaves room for gold the round
            // held before the harvest.
            Assert.True(Model.StageInfo.tempPoint >= 40);
            Assert.Equal(Helper.CommaString(Model.StageInfo.tempPoint), GameObject.Find("UIRoot/PinballClearUI_Panel/Window/MyGold/MyGold_Label").GetComponent<UILabel>().text);

            World.Click("UIRoot/PinballClearUI_Panel/Window/NextStage_Button");
            World.Frames(60);
            Assert.Equal(ModeController.State.Map, Mode);
        }

        [Fact]
        public void The_introduce_popup_opens_once_on_the_idle_map_and_ok_removes_it()
        {
            // Unlike ToMap, this does not wait for the map or register Heard. The popup comes up
            // on its own, so the only wait is up to 3600 frames for its layer.
            Model.GameInfo.Clear();
            CloudFunctions.Reset();
            World.StartGame();
            Until(() => Shown("IntroduceUI"), 3600);
            World.Frames(40);

            World.Click("UIRoot/IntroduceUI_Panel/ParentObject/Introduce_Window/Ok_Button");
            World.Frames(40);

            Assert.False(Shown("IntroduceUI"));
            // OK must remove the popup's content, not just hide the layer: the ParentObject lookup
            // must come back null.
            Assert.Null(GameObjectEx.Find("UIRoot", "IntroduceUI_Panel", "ParentObject"));
        }

        [Fact]
        public void A_popup_answers_the_callers_filter_with_the_players_choice()
        {
            var heard = ToMap();

            // The second argument is the reply filter, the same string Heard.Here listens on.
            GameSystem.Dispatch(new PopupController.ExitGamePopup(), "ScreensTests/Ask");
            Until(() => GameObject.Find("UIRoot/Popup_Panel/Popup_Window/No_Button") != null, 120);
            World.Frames(40);
            World.Click("UIRoot/Popup_Panel/Popup_Window/No_Button");
            World.Frames(40);

            Assert.Single(heard.closedHere);
            // No leaves m_isClose false; the rules test below shows Yes setting it true.
            Assert.False(heard.closedHere[0].m_isClose);
            Assert.False(Shown("Popup"));
        }

        [Fact]
        public void The_waiting_indicator_swallows_escape_while_it_shows()
        {
            ToMap();

            // While the indicator shows, Escape must open nothing. After it is hidden, the same
            // key opens the popup, which proves the key reached the game both times.
            GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator { mShowIndicator = true });
            Input.SimulateKey(KeyCode.Escape);
            World.Frames(5);

            Assert.True(GameObject.Find("UIRoot/SystemMessage_Panel/WaitingIndicator_Marker") != null);
            Assert.False(Shown("Popup"));

            GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator { mShowIndicator = false });
            Input.SimulateKey(KeyCode.Escape);
            World.Frames(5);
            Assert.True(Shown("Popup"));
        }

        [Fact]
        public void The_debug_menu_goes_back_to_the_map()
        {
            ToMap();
            Start(1);

            // The debug menu is made visible by setting its layer directly. B37_Button must then
            // hide it and return to the map.
            UIELayerManager.SetVisible("MainMenu", true);
            World.Frames(2);
            World.Click("UIRoot/MainMenu_Panel/LT_Marker/Debug/B37_Button");
            World.Frames(60);

            Assert.False(Shown("MainMenu"));
            Assert.Equal(ModeController.State.Map, Mode);
        }

        // ---- rules ----

        [Fact]
        public void Popup_replies_reach_the_callers_filter_only()
        {
            var heard = ToMap();

            // Dispatched under a filter Heard does not listen on, so only the unfiltered handler
            // may hear the Yes.
            GameSystem.Dispatch(new PopupController.ExitGamePopup(), "SomeoneElse/Ask");
            World.Frames(40);
            World.Click("UIRoot/Popup_Panel/Popup_Window/Yes_Button");
            World.Frames(40);

            Assert.Empty(heard.closedHere);
            Assert.Single(heard.closedAnywhere);
            Assert.True(heard.closedAnywhere[0].m_isClose);
        }

        [Fact]
        public void The_idle_queue_holds_messages_while_a_popup_shows_and_releases_them_on_the_idle_map()
        {
            var heard = ToMap();
            GameSystem.Dispatch(new PopupController.ExitGamePopup(), "ScreensTests/Ask");
            World.Frames(40);

            // Enqueued while the popup is up. After 120 frames it still has not arrived, and it
            // comes out only once No closes the popup.
            IdleMessageController.Enqueue(new Note { text = "later" });
            World.Frames(120);
            Assert.Empty(heard.idle);

            World.Click("UIRoot/Popup_Panel/Popup_Window/No_Button");
            World.Frames(120);
            Assert.Equal(new[] { "later" }, heard.idle);
        }

        [Fact]
        public void The_loading_bar_never_goes_back_and_is_full_when_the_map_opens()
        {
            // Skips ToMap, so there is no reset of save or server, and the loading bar is sampled
            // from the first frame of the title.
            World.StartGame();
            var bar = GameObject.Find("UIRoot/GameStartUI_Panel/LoadingObjects/ProgressBar").GetComponent<UISlider>();
            float last = 0f;
            bool backwards = false;
            // Samples once per frame until map mode or 3000 frames. backwards latches on the first
            // drop, e.g. 0.6 then 0.5. The null check uses Unity's equality, so the loop also
            // stops once the bar's object is destroyed, and the last reading before that must be
            // exactly 1.
            for (int i = 0; i < 3000 && Mode != ModeController.State.Map; i++)
            {
                World.Frames(1);
                System.Threading.Thread.Sleep(1);
                if (bar == null) break;
                backwards |= bar.value < last;
                last = bar.value;
            }

            Assert.False(backwards);
            Assert.Equal(1f, last);
            Assert.Equal(ModeController.State.Map, Mode);
        }

        [Fact]
        public void Without_a_heart_the_ticket_offers_to_buy_one_and_start_does_nothing()
        {
            ToMap();
            // Hearts are zeroed before the ticket opens, so the ticket is built for a player with
            // none.
            Model.GameInfo.Heart = 0;
            Select(1);

            Assert.Null(GameObject.Find("UIRoot/SelectStageUI_Panel/Window/Start_Button"));
            Assert.NotNull(GameObject.Find("UIRoot/SelectStageUI_Panel/Window/BuyHeart_Button"));

            // The Start button is gone, so its click is dispatched as a message under the button's
            // filter instead. Mode and hearts must stay unchanged.
            GameSystem.Dispatch(new UIEEventDispatcher.Clicked(), "SelectStageUI_Panel/Start_Button");
            World.Frames(120);
            Assert.Equal(ModeController.State.Map, Mode);
            Assert.Equal(0, Model.GameInfo.Heart);
        }

        [Fact]
        public void Only_the_first_clear_of_a_stage_earns_the_first_clear_heart()
        {
            ToMap();
            Start(1);
            ClearStage();
            Assert.True(FirstClearHeartShows());
            World.Frames(60);

            World.Click("UIRoot/StageClear_Panel/Window/Retry_Button");
            World.Frames(60);
            World.Click("UIRoot/SelectStageUI_Panel/Window/Start_Button");
            // Waits for the clear flag to reset and the tank's tokens to be back before clearing
            // again. Otherwise ClearStage would return at once on the flag left by the first
            // clear.
            Until(() => !Model.StageInfo.isClearAnimationPlayed && Model.WaterTank.tokenInfos.Count > 0, 600);
            ClearStage();

            Assert.True(Shown("InGameClearUI"));
            // The second clear still shows the overlay, but its sequence must end without the
            // first-clear heart.
            Assert.False(FirstClearHeartShows());
        }
    }
}
