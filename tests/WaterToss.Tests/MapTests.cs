/*
 * Drives the booted game's world map the way a player does. StartOnMap boots to the map and can
 * move the open stage forward. The helpers drag the map screen, let a vehicle fly until it arrives
 * and answer the permit query, while the tests tap markers and click HUD and gate buttons. The
 * static map and heard are replaced by StartOnMap and read by the helpers, so StartOnMap must come
 * first. Later tests call the map's counting methods on records set through Records, and the last
 * test loads stage packs from scene files it writes to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melvezo;
using WaterToss.View;
using Parse;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    /// <summary>
    /// The world map through the game's own joins: the booted game loads the map scenes, the player
    /// drags, taps stage markers and HUD buttons; then the rules the map's jobs rest on.
    /// </summary>
    public class MapTests
    {
        class Heard : Module
        {
            /// <summary>
            /// Every selection, panel, vehicle and stage-loaded message, in arrival order; Of picks
            /// one kind out, keeping that order.
            /// </summary>
            public readonly List<MessageBase> all = new List<MessageBase>();
            [Handler] void A(SelectStageUIController.SelectStage m) { all.Add(m); }
            [Handler] void B(SlidingPanelUIController.OpenPanel m) { all.Add(m); }
            [Handler] void C(MapVehicle.Started m) { all.Add(m); }
            [Handler] void D(MapVehicle.Arrived m) { all.Add(m); }
            [Handler] void E(LoadingController.StageLoaded m) { all.Add(m); }
            public List<T> Of<T>() { return all.OfType<T>().ToList(); }
        }

        /// <summary>
        /// Shared by the helpers. StartOnMap replaces both, and the stage-pack test sets heard
        /// itself.
        /// </summary>
        static MapController map;
        static Heard heard;

        // From the start the title loads the game's scenes (LoadingController.StartLoad) and opens
        // the map once all are in (its last step); the map
        // takes taps 0.5 s after it shows. A later open stage is then set as a cleared stage leaves
        // it, and the map refreshes its markers as it does when it shows again.
        static void StartOnMap(int nextStage = 1)
        {
            // Cleared first, so records left by earlier tests in the process do not carry over.
            Model.GameInfo.Clear();
            World.StartGame();
            World.UntilMap();
            map = GameSystem.FindModule<MapController>();
            heard = new Heard();
            GameSystem.RegisterModule(heard);
            // These 60 frames outlast the delay before the map takes taps.
            World.Frames(60);
            if (nextStage > 1)
            {
                Model.GameInfo.ForceSetNextStage(nextStage);
                map.RefreshStageActiveStatus();
            }
        }

        static void Records(params int[] stars)
        {
            for (int i = 0; i < stars.Length; i++)
                Model.GameInfo.AddOrUpdate(i + 1, new StageRecord { stage = i + 1, star = stars[i] }, true);
            map.UpdateAllRegions();
        }

        // A finger on the map's screen collider that drags by delta and lifts.
        static void Drag(Vector2 delta)
        {
            GameObject screen = GameObject.Find("UIRoot/Map_Panel/Screen_Collider");
            // The current touch is set before the notifications, so the handlers find the screen
            // collider as both the current and the pressed object.
            UICamera.currentTouch = new UICamera.MouseOrTouch { pos = new Vector2(5f, 5f), current = screen, pressed = screen };
            UICamera.Notify(screen, "OnPress", true);
            UICamera.Notify(screen, "OnDrag", delta);
            UICamera.Notify(screen, "OnPress", false);
        }

        // A drag that brings a map marker to the middle of the screen (the map moves about a fifth of a drag).
        internal static void DragToMiddle(Transform marker)
        {
            Vector3 at = UnityEngine.Camera.main.WorldToScreenPoint(marker.position);
            // Example: a marker 100 px left of the screen's middle produces a drag of 480 px to
            // the right.
            Drag(new Vector2(Screen.width / 2f - at.x, Screen.height / 2f - at.y) * 4.8f);
            World.Frames(60);
        }

        // Frames until the vehicle has arrived (at most 15 s), with its x each frame and the frame
        // its start was heard.
        static List<float> Fly(MapVehicle vehicle, out int started)
        {
            var xs = new List<float>();
            started = -1;
            // Stops at the first frame whose Arrived message is in heard, or after 900 frames.
            // started is the index in xs of the frame where a Started message was first seen, or
            // -1 if none was.
            for (int i = 0; i < 900 && heard.Of<MapVehicle.Arrived>().Count == 0; i++)
            {
                World.Frames(1);
                xs.Add(vehicle.transform.localPosition.x);
                if (started < 0 && heard.Of<MapVehicle.Started>().Count > 0) started = i;
            }
            return xs;
        }

        /// <summary>
        /// The map camera; its local x is where the map is looking.
        /// </summary>
        static Transform Camera { get { return GameObject.Find("MapRoot/tk2dCamera").transform; } }
        /// <summary>
        /// A stage marker's local position, the reference the tests compare the camera and the
        /// vehicles against.
        /// </summary>
        static Vector3 StagePos(int n) { return map.GetStageTransform(n).localPosition; }

        // The server's answer to the permit query; its shop (empty in the stand-in) sells the permit.
        static void Permit(int stage, double hoursWaited)
        {
            // A ShopItem with the ticket's id and a price of 5 is given to the shop before the
            // permit arrives.
            var permit = new ParseObject("ShopItem");
            permit["Id"] = ShopInfo.ITEM_TICKET;
            permit["Price"] = 5f;
            Model.ShopInfo.SetShopInfoFromParse(new List<ParseObject> { permit });
            var now = DateTime.UtcNow;
            // joinTime lies hoursWaited hours before publishTime, which sets how long the gate
            // counts as waited. The 90 frames let the gate window come up.
            GameSystem.Dispatch(new ParseController.StagePermitted { success = true, stageIndex = stage, joinTime = now.AddHours(-hoursWaited), publishTime = now, friendIds = new List<object>() });
            World.Frames(90);
        }

        static GameObject Gate(string widget)
        {
            return GameObject.Find("UIRoot/NeedTicketUI_Panel/Window").transform.Find(widget).gameObject;
        }

        static Color SlotColor(string ordinal)
        {
            // A pass slot's state shows only as the colour of its description label, so the ticket
            // tests compare colours.
            return Gate("DescriptionPermit_" + ordinal + "_Label").GetComponent<UILabel>().color;
        }

        [Fact]
        public void The_start_loads_the_map_scenes_one_after_another_and_each_registers_its_modules()
        {
            StartOnMap();

            var loading = GameSystem.FindModule<LoadingController>();
            // All three scene groups are loaded, and each one has brought its modules along.
            Assert.True(loading.IsLoadedMapRoot && loading.IsLoadedInGameUI && loading.IsLoadedStages);
            Assert.NotNull(GameSystem.FindModule<MapHudController>());
            Assert.NotNull(GameSystem.FindModule<NeedTicketUIController>());
            Assert.NotNull(GameSystem.FindModule<MapInfoController>());
            // 21 stage markers, and stage 1's pack is loaded.
            Assert.Equal(21, map.GetStageCount());
            Assert.True(loading.IsStageLoaded(1));
        }

        [Fact]
        public void Dragging_moves_the_map_and_where_am_i_brings_it_back_to_the_current_stage()
        {
            StartOnMap();

            Drag(new Vector2(-300f, 0f));
            World.Frames(60);
            // Dragging left moves the camera more than 0.3 to the right of stage 1.
            Assert.True(Camera.localPosition.x > StagePos(1).x + 0.3f);

            World.Click("UIRoot/Map_Panel/WhereAmI_Button");
            World.Frames(60);
            Assert.Equal(StagePos(1).x, Camera.localPosition.x, 2);

            UICamera.Notify(GameObject.Find("UIRoot/Map_Panel/Screen_Collider"), "OnScroll", 0.1f);
            // One scroll step of 0.1 leaves the zoom at 0.55.
            Assert.Equal(0.55f, map.zoom, 3);
        }

        [Fact]
        public void A_tap_on_a_reached_stage_marker_opens_its_stage_ui_and_a_locked_one_does_not()
        {
            StartOnMap();

            // Stage 1 is reached at the start, so tapping it selects it; stage 2 is still locked
            // and its marker inactive.
            World.Touch("MapRoot/Stages/Stage001", 2);
            World.Frames(120);

            Assert.Equal(1, heard.Of<SelectStageUIController.SelectStage>().Single().stageNumber);
            Assert.False(GameObject.Find("MapRoot/Stages").transform.Find("Stage002").gameObject.activeSelf);
        }

        [Fact]
        public void The_airplane_flies_along_the_path_to_the_open_stage_and_arrives_there()
        {
            // Stage 3 is set as the open stage, so the airplane leaves stage 1 for it.
            StartOnMap(3);
            var airplane = map.AirplaneVehicle;

            int started;
            List<float> xs = Fly(airplane, out started);

            Assert.Equal(3, heard.Of<MapVehicle.Started>().Single().ToStage);
            Assert.Equal(3, heard.Of<MapVehicle.Arrived>().Single().ToStage);
            // Some frame finds the airplane between stage 1 and stage 3, more than 1 from each,
            // and it ends at stage 3's x plus its Offset.
            Assert.Contains(xs, x => x > StagePos(1).x + 1f && x < StagePos(3).x - 1f);
            Assert.Equal(StagePos(3).x + airplane.Offset.x, airplane.transform.localPosition.x, 3);
        }

        [Fact]
        public void A_first_clear_of_the_open_stage_holds_the_map_until_the_airplane_sets_off_for_the_next()
        {
            StartOnMap();
            // Stage 1 played (the map hidden) and cleared for the first time: stage 2 opens; back to the map.
            UIELayerManager.SetVisible("Map", false);
            Model.GameInfo.AddOrUpdate(1, new StageRecord { stage = 1, star = 3 }, true);
            Model.GameInfo.ForceSetNextStage(2);
            Model.StageInfo.stageId = 1;
            // A cleared, new-record finish of stage 1 while the map is hidden is what the map
            // picks up when it shows again.
            GameSystem.Dispatch(new WaterTossController.StageFinished { clear = true, new_record = true });
            UIELayerManager.SetVisible("Map", true);
            World.Frames(60);
            var mapUI = GameSystem.FindModule<MapUIController>();
            // Right after showing, the map is locked while the first-clear sequence runs.
            Assert.True(mapUI.IsLockedMap);

            // The airplane's move comes from the idle queue, which runs while the map is held.
            int started;
            Fly(map.AirplaneVehicle, out started);

            Assert.Equal(2, heard.Of<MapVehicle.Started>().Single().ToStage);
            // Once the airplane has set off for stage 2, the map unlocks within 120 frames.
            World.Until(() => !mapUI.IsLockedMap, 120);
        }

        [Fact]
        public void At_a_boarding_point_three_passes_let_the_player_continue_past_the_ticket_gate()
        {
            // With stage 9 open, the airplane flies to stage 8's ticket point, and stage 9 stays
            // unplayable until the gate is passed.
            StartOnMap(9);
            int started;
            Fly(map.AirplaneVehicle, out started);
            Assert.False(Model.GameInfo.IsPlayableStage(9));

            // Twenty-five hours of waiting grant all three passes, so the gate window shows with a
            // Continue button to press.
            Permit(8, 25);
            Assert.True(UIELayerManager.GetVisible("NeedTicketUI"));
            World.Click("UIRoot/NeedTicketUI_Panel/Window/Continue_Button");
            World.Frames(120);

            // Continuing records stage 8's ticket as passed, makes stage 9 playable and hides the
            // gate.
            Assert.True(Model.GameInfo.DictReadyonlyPassedTicket.ContainsKey(8));
            Assert.True(Model.GameInfo.IsPlayableStage(9));
            Assert.False(UIELayerManager.GetVisible("NeedTicketUI"));
        }

        [Fact]
        public void The_hud_buttons_open_their_panels()
        {
            StartOnMap();

            World.Click("UIRoot/Map_Panel/Shop_Button");
            World.Click("UIRoot/Map_Panel/Setting_Button");
            World.Click("UIRoot/Map_Panel/Collection_Button");

            // Each button sends OpenPanel with its panel name, in click order.
            Assert.Equal(new[] { "ShopUI", "SettingUI", "CollectionUI" }, heard.Of<SlidingPanelUIController.OpenPanel>().Select(m => m.panelName));
            // The friends' button stays off until the player has logged in.
            Assert.False(GameObject.Find("UIRoot/Map_Panel/Friend_Button").GetComponent<UIButton>().isEnabled);
        }

        [Fact]
        public void A_cleared_stage_gets_its_star_marker_and_moving_the_map_brings_clouds()
        {
            StartOnMap(2);

            Model.GameInfo.AddOrUpdate(1, new StageRecord { stage = 1, star = 3 }, true);
            Model.StageInfo.stageId = 1;
            GameSystem.Dispatch(new WaterTossController.StageFinished { clear = true, new_record = true });
            // The cleared stage 1 gets a single star marker carrying its three stars.
            var stars = GameObject.Find("MapRoot/Stars").GetComponentsInChildren<UIMapStarInfoObject>();
            Assert.Equal(3, stars.Single().StarCount);

            Drag(new Vector2(-400f, 0f));
            World.Frames(30);
            // A drag of -400 followed by 30 frames brings at least one cloud under the cloud
            // layer.
            Assert.True(GameObject.Find("MapRoot/CloudLayer").transform.childCount > 0);
        }

        [Fact]
        public void A_stage_marker_writes_the_stage_asset_it_was_built_from()
        {
            StartOnMap();

            // Stage 8's marker setup writes its data back: the number, that it has a ticket point,
            // and the ticket's offset and tail angle.
            MapStageAsset.Data data = map.GetStageTransform(8).GetComponent<MapStageSetup>().ToMapStageAsset();

            Assert.Equal(8, data.number);
            Assert.True(data.hasTicketPoint);
            Assert.Equal(new Vector3(1.2f, 0.8f, 0f), data.TicketData.PositionOffset);
            Assert.Equal(new Vector3(-0.2f, 0f, 0f), data.TicketData.AngleTail);
        }

        [Fact]
        public void Area_info_counts_the_area_around_a_stage_and_the_nearest_stage_names_its_region()
        {
            StartOnMap(4);
            // Stages 1 to 3 hold 3, 2 and 1 stars.
            Records(3, 2, 1);

            int total, clear, gained, max;
            map.GetAreaInfoFromStage(2, out total, out clear, out gained, out max);
            // The area around stage 2 counts 8 stages, 3 of them cleared, with 3 + 2 + 1 = 6 stars
            // gained out of 8 × 3 = 24.
            Assert.Equal(new[] { 8, 3, 6, 24 }, new[] { total, clear, gained, max });

            int nearest; string area, info;
            // With the camera 0.1 from stage 2, stage 2 counts as nearest, and the info ends with
            // the area's star tally.
            map.SetCameraPos(StagePos(2) + new Vector3(0.1f, 0f, 0f));
            Assert.True(map.GetNearestAreaInfo(out nearest, out area, out info));
            Assert.Equal(2, nearest);
            Assert.EndsWith("\u2605 6/24", info);

            map.SetCameraPos(StagePos(2) + new Vector3(1.2f, 0f, 0f));
            // At 1.2 away no stage is near enough, so the nearest number is -1.
            Assert.Equal(-1, map.GetNearestStageNumber());

            Model.GameInfo.AddPassedTicket(8);
            Model.GameInfo.ForceSetNextStage(9);
            // With stage 8's ticket passed and stage 9 open, three stars on all eight stages of
            // the area give the perfect-clear text.
            Records(3, 3, 3, 3, 3, 3, 3, 3);
            map.SetCameraPos(StagePos(5));
            map.GetNearestAreaInfo(out nearest, out area, out info);
            Assert.Equal("\u2605 PERFECT CLEAR \u2605", info);
        }

        [Fact]
        public void A_start_after_the_pinball_stage_is_cleared_prepares_the_whole_map_with_its_label_hidden()
        {
            StartOnMap(13);
            // The save is written at once, so the second start reads it from persistentDataPath
            // after GameInfo is cleared.
            GameSystem.Dispatch(new StorageController.RequestSave { saveNow = true });
            Model.GameInfo.Clear();
            World.StartGame(Application.persistentDataPath);
            World.UntilMap();
            map = GameSystem.FindModule<MapController>();

            Transform label = map.GetStageTransform(12).Find("PinballStageLabel");
            // Stage 12's pinball label shows its disabled part, and the whole map is prepared, the
            // airplane included.
            Assert.False(label.Find("Enabled").gameObject.activeSelf);
            Assert.True(label.Find("Disabled").gameObject.activeSelf);
            Assert.NotNull(map.AirplaneVehicle);
        }

        [Fact]
        public void Pinball_bonus_grows_with_the_stars_above_one_a_cleared_stage_since_the_last_pinball()
        {
            StartOnMap(12);
            // Stages 1 to 10 hold three stars each.
            Records(3, 3, 3, 3, 3, 3, 3, 3, 3, 3);

            int range, stars; float ratio;
            map.GetPinballBonusMultiplier(12, out range, out stars, out ratio);

            // For stage 12 the bonus covers a range of 33, with 30 stars and a ratio of 1.83.
            // Stage 11 gets a ratio of 1, meaning no bonus.
            Assert.Equal(33, range);
            Assert.Equal(30, stars);
            Assert.Equal(1.83f, ratio, 3);
            map.GetPinballBonusMultiplier(11, out range, out stars, out ratio);
            Assert.Equal(1f, ratio);
        }

        [Fact]
        public void Vehicle_holds_then_follows_the_curve_between_the_stops_and_lands_on_the_ticket_point()
        {
            StartOnMap(9);
            var airplane = map.AirplaneVehicle;
            // The airplane starts at stage 1's marker plus its Offset.
            float start = StagePos(1).x + airplane.Offset.x;

            int started;
            List<float> xs = Fly(airplane, out started);

            // The trip holds still for its first 0.8 s (48 frames), then eases along the curve.
            int moved = xs.FindIndex(x => Mathf.Abs(x - start) > 0.001f);
            // Frames are counted from the one in which the start was heard.
            Assert.InRange(moved - started, 48, 60);
            // Part of the trip passes more than 5 away from both ends.
            Assert.Contains(xs, x => x > start + 5f && x < StagePos(8).x - 5f);
            Vector3 ticket = StagePos(8) + map.GetStageTransform(8).Find("TicketPoint").localPosition;
            Assert.True(heard.Of<MapVehicle.Arrived>().Single().HasTicketPoint);
            // Because stage 8 has a ticket point, the airplane lands on that point rather than on
            // the stage marker.
            Assert.Equal(ticket.x + airplane.Offset.x, airplane.transform.localPosition.x, 3);
        }

        [Fact]
        public void Ticket_gate_grants_one_pass_per_ticket_time_waited_and_counts_down_the_next()
        {
            StartOnMap(9);
            // The colours of a granted pass and of a waiting one.
            Color granted = ColorEx.FromInt(82, 126, 132), waiting = ColorEx.FromInt(222, 194, 100);

            Permit(8, 20);
            // Twenty hours grant two of the three passes. With a slot still waiting, Continue is
            // hidden and Buy is offered. Across the tests, 5 hours give no pass, 20 give two and
            // 25 give all three.
            Assert.Equal(new[] { granted, granted, waiting }, new[] { SlotColor("1st"), SlotColor("2nd"), SlotColor("3rd") });
            Assert.False(Gate("Continue_Button").activeSelf);
            Assert.True(Gate("Buy_Button").activeSelf);

            // Leaves the gate, then asks again with only 5 hours waited.
            World.Click("UIRoot/NeedTicketUI_Panel/Window/Exit_Button");
            World.Frames(120);
            Permit(8, 5);
            Assert.Equal(new[] { waiting, waiting, waiting }, new[] { SlotColor("1st"), SlotColor("2nd"), SlotColor("3rd") });
        }

        [Fact]
        public void Once_the_side_start_stage_is_cleared_the_balloon_flies_to_the_next_side_stage_which_plays()
        {
            // Past the first boarding point the balloon waits at the side start stage. (A new GameInfo: Clear
            // keeps the side stages that an earlier test cleared.)
            Model.GameInfo = new GameInfo();
            StartOnMap(10);
            int side = Model.Data.GetFirstSideStageNumber();
            var mode = GameSystem.FindModule<ModeController>();
            Func<int> selected = () => heard.Of<SelectStageUIController.SelectStage>().Select(m => m.stageNumber).LastOrDefault();
            // The player takes the rewards shown and closes a main stage's start that the airplane's arrival opens
            // (20 s, yielding to the worker threads).
            Action settle = () =>
            {
                // Runs 1200 frames with a 1 ms sleep each. Every 60th frame it takes a shown
                // reward popup, or closes the start window of a stage numbered below side.
                for (int i = 1; i <= 1200; i++)
                {
                    World.Frames(1);
                    System.Threading.Thread.Sleep(1);
                    if (i % 60 > 0) continue;
                    if (UIELayerManager.GetVisible("Popup")) World.Click("UIRoot/Popup_Panel/GetPopup_Window/Get_Ok_Button");
                    else if (UIELayerManager.GetVisible("SelectStageUI") && selected() < side) World.Click("UIRoot/SelectStageUI_Panel/Window/Exit_Button");
                }
            };
            // A side stage's start opens and, started, its ring-toss stage plays.
            Action<int> play = stage =>
            {
                // Waits for this stage's start window, lets it settle for 40 frames, presses
                // Start, then waits for game mode on this stage.
                World.Until(() => UIELayerManager.GetVisible("SelectStageUI") && selected() == stage, 600);
                World.Frames(40);
                World.Click("UIRoot/SelectStageUI_Panel/Window/Start_Button");
                World.Until(() => (ModeController.State)mode.state == ModeController.State.Game && Model.StageInfo.stageId == stage, 600);
                // Side stages play as the Default type, with tokens in the tank.
                Assert.Equal(WaterTank.SimulationType.Default, Model.StageInfo.type);
                Assert.NotEmpty(Model.WaterTank.tokenInfos);
            };
            settle();
            // After settling, the balloon sits at the side start stage's x plus its Offset.
            Assert.Equal(StagePos(side).x + map.BalloonVehicle.Offset.x, map.BalloonVehicle.transform.localPosition.x, 3);

            // The player drags the side start stage's marker to the middle of the screen and taps it: its start
            // opens; played to a clear.
            DragToMiddle(map.GetStageTransform(side));
            World.Touch("MapRoot/Stages/Stage" + side, 2);
            play(side);
            // The gyro and the upright tilt are reset before pumping, as in the gameplay tests,
            // because its filters are static.
            Model.Gyro = new Gyro();
            Input.SetAcceleration(new Vector3(0f, -1f, 0f));
            World.Touch("3DRoot/WaterRingTossButton", 40);
            World.Until(() => UIELayerManager.GetVisible("StageClearUI"), 900);
            World.Frames(60);
            // Cleared so that the balloon's Arrived message below is the only one heard.
            heard.all.Clear();
            World.Click("UIRoot/StageClear_Panel/Window/NextStage_Button");

            // Back on the map the balloon flies on; its arrival opens the next side stage.
            settle();
            int started;
            Fly(map.BalloonVehicle, out started);
            // The Arrived message names the balloon and the next side stage.
            Assert.Equal(MapVehicle.VehicleType.Balloon, heard.Of<MapVehicle.Arrived>().Single().VehicleType);
            Assert.Equal(side + 1, heard.Of<MapVehicle.Arrived>().Single().ToStage);
            play(side + 1);
        }

        [Fact]
        public void Stage_packs_load_on_demand_and_at_most_two_stay_loaded()
        {
            // A bare view holding a camera and the stage root that the packs are handed over to.
            World.StartView("Main : Melvezo.InitialExecution\n3DRoot\n3DRoot/Main Camera : Camera\n3DRoot/StageRoot\n");
            string scenes = Path.Combine(Environment.GetEnvironmentVariable("WATERTOSS_ROOT"), "Assets", "Scenes");
            for (int pack = 1; pack <= 3; pack++)
            {
                string name = string.Format("StagePack{0:D3}", pack);
                // Pack n holds stages n × 20 − 19 and n × 20, so pack 2 writes Stage021 and
                // Stage040.
                File.WriteAllText(Path.Combine(scenes, name + ".txt"), string.Format(
                    "{0} : LoadedEntity(HandOver=true; TargetPath=3DRoot/StageRoot)\n{0}/Stage{1:D3}\n{0}/Stage{2:D3}\n", name, pack * 20 - 19, pack * 20));
            }
            GameSystem.Config.Add("LoadStagesScene", "true");
            // A SceneLoadModule is registered only when an earlier test has left none.
            if (GameSystem.FindModule<SceneLoadModule>() == null) GameSystem.RegisterModule(new SceneLoadModule());
            var loading = new LoadingController();
            GameSystem.RegisterModule(loading);
            Transform root = GameObject.Find("3DRoot/StageRoot").transform;
            heard = new Heard();
            GameSystem.RegisterModule(heard);

            // Returns false because stage 1 is not loaded yet; its pack starts loading.
            Assert.False(loading.LoadStage(1));
            // A stage of the same pack asked for while it loads is told when the pack is in.
            Assert.False(loading.LoadStage(2));
            World.Frames(5);
            // Both requests are answered once pack 1 is in, and that pack also holds stage 20.
            Assert.Equal(new[] { 1, 2 }, heard.Of<LoadingController.StageLoaded>().Select(m => m.StageNumber));
            Assert.True(loading.IsStageLoaded(20));
            loading.LoadStage(21);
            World.Frames(5);
            loading.LoadStage(41);
            World.Frames(5);

            // Loading pack 3 drops pack 1, the first one loaded.
            Assert.False(loading.IsStageLoaded(1));
            Assert.True(loading.IsStageLoaded(40) && loading.IsStageLoaded(60));
            // Only the stages of packs 2 and 3 remain under the stage root.
            Assert.Equal(new[] { "Stage021", "Stage040", "Stage041", "Stage060" }, Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).name).OrderBy(n => n));
        }
    }
}
