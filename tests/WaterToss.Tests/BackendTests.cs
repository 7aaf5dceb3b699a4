/*
 * Drives the booted game's backend jobs against the in-process CloudFunctions server and checks
 * the messages and model state that come back. Start clears the server and boots a save in a new
 * folder; Restart boots again on the same folder with the save file deleted while the server keeps
 * its data, so anything found after a second login came from the server. After each boot a new
 * Heard module is registered and collects the messages the tests wait on. OtherPlayer moves the
 * server session to another player and Back returns it to the game's own device, so any call made
 * between them acts as that other player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Melvezo;
using Parse;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    /// <summary>
    /// The backend jobs through the booted game against the server stand-in: log in, sync, records,
    /// status polling, crash reports, service errors, the delayed friend requests.
    /// </summary>
    public class BackendTests
    {
        /// <summary>
        /// Records what arrives so tests can wait on it and check order: full messages where fields
        /// are checked, and only the call's name for responses whose order matters.
        /// </summary>
        class Heard : Module
        {
            /// <summary>
            /// Names of answered calls in arrival order; LogIn empties it, so only calls made after
            /// the login remain.
            /// </summary>
            public readonly List<string> calls = new List<string>();
            public readonly List<LoginController.LoginFinished> logins = new List<LoginController.LoginFinished>();
            public readonly List<SyncController.SyncResponse> syncs = new List<SyncController.SyncResponse>();
            public readonly List<MessageBase> serviceErrors = new List<MessageBase>();
            public readonly List<Cloud.ReportCrash.Request> reports = new List<Cloud.ReportCrash.Request>();
            public readonly List<ParseController.GetStageRecords> stageRecords = new List<ParseController.GetStageRecords>();
            /// <summary>
            /// Ids carried by the last answered SendHearts request; null until one is answered.
            /// </summary>
            public List<string> heartsSentTo;
            /// <summary>
            /// Number of CompletedAll messages, which ends the wait in the delayed-request test.
            /// </summary>
            public int completed;

            [Handler] void Login(LoginController.LoginFinished m) { logins.Add(m); }
            [Handler] void Sync(SyncController.SyncResponse m) { syncs.Add(m); }
            [Handler] void Maintenance(Cloud.Call.ServiceErrorMaintenance m) { serviceErrors.Add(m); }
            [Handler] void Kicked(Cloud.Call.ServiceErrorKicked m) { serviceErrors.Add(m); }
            [Handler] void Unknown(Cloud.Call.ServiceErrorUnknown m) { serviceErrors.Add(m); }
            /// <summary>
            /// Keeps the request behind each response, since its Type and Content are what the
            /// crash-report test checks.
            /// </summary>
            [Handler] void Report(Cloud.ReportCrash.Response m) { reports.Add(m.Request); }
            [Handler] void Records(ParseController.GetStageRecords m) { stageRecords.Add(m); }
            [Handler] void Achievements(Cloud.UploadAchievement.Response m) { calls.Add("UploadAchievement"); }
            [Handler] void Clears(Cloud.RecordStageClears.Response m) { calls.Add("RecordStageClears"); }
            [Handler] void Removed(Cloud.RemoveFriends.Response m) { calls.Add("RemoveFriends"); }
            [Handler] void Hearts(Cloud.SendHearts.Response m) { calls.Add("SendHearts"); heartsSentTo = m.Request.IdsToSend; }
            [Handler] void Completed(DelayedRequestController.CompletedAll m) { completed++; }
        }

        /// <summary>
        /// The Heard of the current boot; each Restart replaces it, so lists gathered before a
        /// restart are gone.
        /// </summary>
        static Heard heard;

        /// <summary>A fresh process: an empty server, an empty save, the game booted.</summary>
        static void Start()
        {
            // Emptying the server first means the first login of each test makes a new account, as
            // the login-button test asserts.
            CloudFunctions.Reset();
            // A new folder gives this boot a save of its own.
            Restart(World.NewDataFolder());
        }

        /// <summary>The game started again on this device (its save folder, unless another is given) with the save deleted; the server keeps what it has.</summary>
        static void Restart(string data = null)
        {
            // Without an argument the current persistentDataPath is reused, so the same save
            // folder, and the same account, is booted again.
            data = data ?? Application.persistentDataPath;
            // With the save file gone, local records start empty and any record seen after the
            // next login must have come from the server.
            File.Delete(Path.Combine(data, "WaterTossStorage.json"));
            // New model objects drop what the previous boot left in memory; otherwise old state
            // could pass for data the server sent.
            Model.GameInfo = new GameInfo();
            Model.UserInfo = new UserInfo();
            Model.ServerInfo = new ServerInfo();
            World.StartGame(data);
            // Registered after StartGame, so the new Heard hears only messages of this boot.
            heard = new Heard();
            GameSystem.RegisterModule(heard);
        }

        /// <summary>A fresh process, on to the map (the title and loading screens pass by themselves).</summary>
        static void StartOnMap()
        {
            Start();
            // UntilMap runs frames until the map shows, then 60 more frames pass before the test
            // acts.
            World.UntilMap();
            World.Frames(60);
        }


        /// <summary>
        /// Dispatches a login request, runs frames until a LoginFinished arrives and returns the
        /// latest one; Success is not checked, so tests expecting a failed login use it too.
        /// </summary>
        static LoginController.LoginFinished LogIn()
        {
            GameSystem.Dispatch(new LoginController.RequestLogin());
            World.Until(() => heard.logins.Count > 0);
            // What the tests look for comes after the login's own calls.
            heard.calls.Clear();
            // Sync answers caused by the login are dropped as well, so a wait on heard.syncs sees
            // only the test's own sync.
            heard.syncs.Clear();
            return heard.logins.Last();
        }

        /// <summary>Another player on the server (the stand-in's session moves to it until Back()).</summary>
        static ParseUser OtherPlayer(string device)
        {
            // The device string is both device id and password, the same pair Back gives PreLogin;
            // the returned ParseUser is read by its "Id".
            return (ParseUser)CloudFunctions.Call("RegisterUser", new Dictionary<string, object> { ["DeviceId"] = device, ["Password"] = device })["Result"];
        }

        static void Back()
        {
            // PreLogin with the game's own device id as both fields moves the server session back
            // to the game's player.
            string device = Model.UserInfo.DeviceId;
            CloudFunctions.Call("PreLogin", new Dictionary<string, object> { ["DeviceId"] = device, ["Password"] = device });
        }

        static StageRecord Record(int stage)
        {
            // A 3-star, 12.5-second clear of the given stage under the current player's id; tests
            // compare synced star and time against these values.
            return new StageRecord { recordId = Model.UserInfo.MyId, stage = stage, time = 12.5f, star = 3 };
        }

        [Fact]
        public void The_maps_login_button_registers_the_device_and_logs_the_player_in()
        {
            StartOnMap();
            // A stage cleared before the first login.
            Model.GameInfo.AddOrUpdate(1, new StageRecord { stage = 1, star = 3, time = 9f }, true);

            // The click command presses the button by its path in the UI hierarchy.
            EngineLoop.Commands["click"]("UIRoot/Map_Panel/Login_Button");
            World.Until(() => heard.logins.Count > 0);
            var finished = heard.logins.Single();

            Assert.True(finished.Success);
            // Both flags are set because this device has never logged in and the server was empty.
            Assert.True(finished.firstLogged);
            Assert.True(finished.IsNewAccount);
            Assert.True(GameSystem.FindModule<LoginController>().IsLoggedIn);
            Assert.False(string.IsNullOrEmpty(Model.UserInfo.MyId));
            Assert.Equal(Model.UserInfo.MyId, Model.UserInfo.MyMe.Id);
            // The player's own records now carry the player's id (the stage ranking names them).
            Assert.Equal(Model.UserInfo.MyId, Model.GameInfo.DictReadOnlyClearRecordInfo[1].recordId);
        }

        [Fact]
        public void A_cleared_stage_is_synced_and_its_record_comes_back_to_a_fresh_save()
        {
            Start();
            LogIn();
            Model.GameInfo.AddOrUpdate(1, Record(1), false);
            // Side stages cleared out of order: the third, then the first.
            Model.GameInfo.AddOrUpdate(5003, Record(5003), false);
            Model.GameInfo.AddOrUpdate(5001, Record(5001), false);

            // StageClearRecord sets off the sync; the wait ignores any sync answer that did not
            // upload.
            GameSystem.Dispatch(new WaterTossController.StageClearRecord());
            World.Until(() => heard.syncs.Any(s => s.Uploaded));

            Assert.True(heard.syncs.Last().Success);
            // After a successful upload no local record is left pending.
            Assert.Empty(Model.GameInfo.ReadOnlyLocalRecords);
            string id = Model.UserInfo.MyId;

            // Same device, save deleted, server kept: the only place the records can come from is
            // the server.
            Restart();
            Assert.Empty(Model.GameInfo.DictReadOnlyClearRecordInfo);
            var finished = LogIn();

            Assert.True(finished.Success);
            // Not a new account: the login found the account made before the restart, with the
            // same id.
            Assert.False(finished.IsNewAccount);
            Assert.Equal(id, Model.UserInfo.MyMe.Id);
            Assert.Equal(3, Model.GameInfo.DictReadOnlyClearRecordInfo[1].star);
            Assert.Equal(12.5f, Model.GameInfo.DictReadOnlyClearRecordInfo[1].time);
            // The first side stage's clear opens the second, whatever order the records came back in.
            Assert.True(Model.GameInfo.IsPlayableStage(5002));
        }

        [Fact]
        public void A_friends_stage_records_are_fetched_and_kept_per_stage()
        {
            Start();
            LogIn();
            // Registering the friend moves the session to it, so the RecordStageClears below is
            // stored as the friend's stage 4 clear.
            string friend = (string)OtherPlayer("friend-device")["Id"];
            CloudFunctions.Call("RecordStageClears", new Dictionary<string, object>
            {
                ["Records"] = new List<object> { new Dictionary<string, object> { ["Stage"] = 4L, ["Time"] = 9.5, ["Star"] = 2L } }
            });
            Back();

            // Asks for stage 4 clears of this one friend; the answer arrives as a GetStageRecords
            // message and fills RecordsSet[4].
            Cloud.QueryFriendsStageClear.CallAsync(4, new List<string> { friend });
            World.Until(() => heard.stageRecords.Count > 0);

            Assert.True(heard.stageRecords[0].success);
            Assert.Equal(4, heard.stageRecords[0].stageIndex);
            var record = Model.UserInfo.RecordsSet[4].Single();
            Assert.Equal(friend, record.recordId);
            Assert.Equal(9.5f, record.time);
        }

        [Fact]
        public void While_the_map_shows_the_status_poll_brings_in_the_mail_other_players_sent()
        {
            StartOnMap();
            LogIn();
            string me = Model.UserInfo.MyId;
            // Waits for the first status poll after login, after which CanRefreshStatus stays
            // false until the interval passes.
            World.Until(() => !Model.ServerInfo.CanRefreshStatus());
            OtherPlayer("friend-device");
            // Sent as the friend, the heart becomes mail for the game's player on the server.
            CloudFunctions.Call("SendHearts", new Dictionary<string, object> { ["Ids"] = new List<object> { me } });
            Back();

            // The poll interval passes.
            Model.ServerInfo.LastRefreshStatusTime = DateTime.MinValue;
            World.Until(() => Model.UserInfo.Mails.Count > 0);

            Assert.IsType<HeartMail>(Model.UserInfo.Mails.Single());
            // The poll that brought the mail starts a new interval.
            Assert.False(Model.ServerInfo.CanRefreshStatus());
        }

        [Fact]
        public void Each_distinct_exception_is_reported_once()
        {
            Start();

            // Two identical exceptions and one different one: the expected result is one report
            // for each distinct exception.
            Debug.LogException(new InvalidOperationException("boom"));
            Debug.LogException(new InvalidOperationException("boom"));
            Debug.LogException(new ArgumentException("other"));
            World.Until(() => heard.reports.Any(r => r.Content.Contains("boom")) && heard.reports.Any(r => r.Content.Contains("other")));
            // Ten more frames after both kinds arrived give a duplicate report time to show up
            // before the counts are checked.
            World.Frames(10);

            Assert.Single(heard.reports, r => r.Type == "StackTrace" && r.Content.Contains("boom"));
            Assert.Single(heard.reports, r => r.Type == "StackTrace" && r.Content.Contains("other"));
        }

        [Theory]
        [InlineData(-100, typeof(Cloud.Call.ServiceErrorMaintenance))]
        [InlineData(-110, typeof(Cloud.Call.ServiceErrorKicked))]
        [InlineData(-7, typeof(Cloud.Call.ServiceErrorUnknown))]
        public void A_service_error_fails_the_response_and_sends_its_own_message(int code, Type message)
        {
            Start();
            // Start's reset comes first, so this code is the one the following calls fail with.
            CloudFunctions.ServiceError = code;

            // The response object is taken at once and read after the wait; it is expected to end
            // with isError set and response -1.
            var response = Cloud.IsOnline.CallAsync().Response;
            World.Until(() => heard.serviceErrors.Count > 0);

            Assert.True(response.isError);
            Assert.Equal(-1, response.response);
            // Every error message heard must be of the type paired with the code: -100
            // maintenance, -110 kicked, -7 unknown.
            Assert.All(heard.serviceErrors, e => Assert.IsType(message, e));
        }

        [Fact]
        public void A_kicked_player_loses_the_unsynced_records_and_the_game_quits_after_the_popup()
        {
            Start();
            LogIn();
            // A record that was never synced, which the kicked error is expected to discard.
            Model.GameInfo.AddOrUpdate(1, Record(1), false);
            CloudFunctions.ServiceError = -110;

            Cloud.IsOnline.CallAsync();
            World.Until(() => heard.serviceErrors.Count > 0);
            // Two more frames pass before the local records are checked.
            World.Frames(2);
            Assert.Empty(Model.GameInfo.ReadOnlyLocalRecords);

            // Closing the popup with id ServiceErrorKicked quits the game; the quit is checked
            // with no frames between, so it happens inside the dispatch.
            GameSystem.Dispatch(new PopupController.ClosedPopupMessage(), "ServiceErrorKicked");
            Assert.True(EngineLoop.HasQuit);
        }

        [Fact]
        public void Maintenance_during_a_login_fails_it_and_the_game_quits_after_the_popup()
        {
            Start();
            CloudFunctions.ServiceError = -100;

            var finished = LogIn();

            Assert.False(finished.Success);
            // The failed login leaves the controller in state None.
            Assert.Equal(LoginController.Login.None, GameSystem.FindModule<LoginController>().state);
            GameSystem.Dispatch(new PopupController.ClosedPopupMessage(), "LoginController/ServerMaintenanced");
            Assert.True(EngineLoop.HasQuit);
        }

        [Fact]
        public void A_client_older_than_the_server_serves_is_refused_and_the_update_popup_sends_the_player_to_the_store()
        {
            StartOnMap();
            // A minimum version of 1.0.1 makes the login fail; the finally removes it even if the
            // assert throws, so later tests run without one.
            Environment.SetEnvironmentVariable("WATERTOSS_SERVER_MIN_VERSION", "1.0.1");
            try { Assert.False(LogIn().Success); }
            finally { Environment.SetEnvironmentVariable("WATERTOSS_SERVER_MIN_VERSION", null); }

            // Waits for the popup layer, then 30 frames before the label text is read.
            World.Until(() => UIELayerManager.GetVisible("Popup"));
            World.Frames(30);
            Assert.Equal(Model.Localization.Format(4214721040u), GameObject.Find("UIRoot/Popup_Panel/Popup_Window/Description_Label").GetComponent<UILabel>().text);
            // Pressing OK should quit the game and open the store address, which the Application
            // class keeps in OpenedURLs.
            World.Click("UIRoot/Popup_Panel/Popup_Window/Ok_Button");
            World.Until(() => EngineLoop.HasQuit);
            Assert.Contains(LocaleConfig.GOOGLE_PLAY_URL, Application.OpenedURLs);
        }

        [Fact]
        public void The_days_attendance_reward_is_credited_once_a_day_and_items_used_in_a_synced_try_are_spent()
        {
            Start();
            LogIn();
            // The first login of the day gives attendance day 1, with 30 gems.
            Assert.Equal(1, Model.UserInfo.Attendance);
            Assert.Equal(30, Model.GameInfo.gem);

            // Three magnets bought; one used in a try that is synced.
            CloudFunctions.Call("PurchaseItem", new Dictionary<string, object> { ["ItemId"] = "magnet" });
            var used = Record(1);
            used.usedItems["magnet"] = 1;
            Model.GameInfo.AddOrUpdate(1, used, false);
            GameSystem.Dispatch(new WaterTossController.StageClearRecord());
            World.Until(() => heard.syncs.Any(s => s.Uploaded));

            // The same day's next login: no second reward; the gems and items as the server keeps them.
            Restart();
            // A same-day login after Restart: the save is gone but the server still has the day's
            // attendance.
            heard.logins.Clear();
            LogIn();
            Assert.Equal(1, Model.UserInfo.Attendance);
            // No new stamp: the day's reward was already credited.
            Assert.False(Model.UserInfo.isUpdateStamp);
            // 30 gems less the purchase gives 20; three magnets less the one used in the synced
            // try gives 2.
            Assert.Equal(20, Model.GameInfo.gem);
            Assert.Equal(2, Model.GameInfo.GetItemCount(Model.Data.itemTable[Model.Data.ItemServerNameToId("magnet")]));
        }

        [Fact]
        public void The_sync_sends_achievements_before_records_and_a_failed_sync_keeps_the_records()
        {
            Start();
            LogIn();
            Model.GameInfo.UnsyncedAchievements();
            Model.GameInfo.AddOrUpdate(1, Record(1), false);

            GameSystem.Dispatch(new SyncController.RequestSync(), "Test");
            World.Until(() => heard.syncs.Count > 0);

            // Achievements are uploaded before stage clears; LogIn emptied calls, so only this
            // sync's calls are listed.
            Assert.Equal(new[] { "UploadAchievement", "RecordStageClears" }, heard.calls);
            Assert.True(heard.syncs[0].Success);

            Model.GameInfo.AddOrUpdate(2, Record(2), false);
            // With -7 the next sync fails with Failed, and the stage 2 record stays local while
            // stage 1 was already uploaded.
            CloudFunctions.ServiceError = -7;
            GameSystem.Dispatch(new SyncController.RequestSync(), "Test");
            World.Until(() => heard.syncs.Count > 1);

            Assert.False(heard.syncs[1].Success);
            Assert.Equal(SyncController.SyncError.Failed, heard.syncs[1].Error);
            Assert.Equal(2, Model.GameInfo.ReadOnlyLocalRecords.Single().stage);
        }

        [Fact]
        public void Delayed_friend_requests_go_out_as_one_call_a_step_in_the_chain_order()
        {
            Start();
            LogIn();
            // Each registration moves the server session to that player, so Back follows before
            // the requests are queued.
            var b = Model.UserInfo.AddOrUpdatePerson(OtherPlayer("device-b"), false);
            var c = Model.UserInfo.AddOrUpdatePerson(OtherPlayer("device-c"), false);
            Back();
            var delayed = GameSystem.FindModule<DelayedRequestController>();
            // Two hearts queue up with one friend request for b; they should go out as one chain:
            // RemoveFriends first, then a single SendHearts with both ids in the order added.
            delayed.AddHearts(b);
            delayed.AddHearts(c);
            delayed.AddFriend(b.Id);

            GameSystem.Dispatch(new DelayedRequestController.RequestRelatedFriends());
            World.Until(() => heard.completed > 0);

            Assert.Equal(new[] { "RemoveFriends", "SendHearts" }, heard.calls);
            Assert.Equal(new[] { b.Id, c.Id }, heard.heartsSentTo);
            // Sent hearts leave the queue and c's send time is stamped on the player's own person.
            Assert.Empty(delayed.RelatedHearts);
            Assert.True(Model.UserInfo.MyMe.heartSentTimeById.ContainsKey(c.Id));
        }

        [Fact]
        public void With_a_server_file_each_call_reads_what_an_earlier_run_wrote_as_the_values_its_functions_cast_to()
        {
            // The file sits in a new folder so no earlier data is read; the finally unsets the
            // variable and resets, so later tests get an in-memory server.
            Environment.SetEnvironmentVariable("WATERTOSS_SERVER", Path.Combine(World.NewDataFolder(), "server.json"));
            try
            {
                // Each Reset below ends a run: the next call has only what the file holds.
                CloudFunctions.Reset();
                // Registering a and then b leaves the session on b, so the calls below act as b.
                string a = (string)OtherPlayer("device-a")["Id"];
                string b = (string)OtherPlayer("device-b")["Id"];
                CloudFunctions.Call("RecordStageClears", new Dictionary<string, object>
                {
                    ["Records"] = new List<object> { new Dictionary<string, object> { ["Stage"] = 1L, ["Time"] = 9.5, ["Star"] = 2L, ["Gold"] = 10L } }
                });
                CloudFunctions.Call("AddFriend", new Dictionary<string, object> { ["Pin"] = a });
                CloudFunctions.Call("SendHearts", new Dictionary<string, object> { ["Ids"] = new List<object> { a } });
                // Requested as b; the code and its password are used by device-c in the third run.
                string code = (string)CloudFunctions.Call("RequestAccountTransfer", new Dictionary<string, object> { ["Password"] = "123456" })["TransferCode"];

                CloudFunctions.Reset();
                // Code 0 marks a successful PreLogin as a, using only what the file kept.
                Assert.Equal(0, CloudFunctions.Call("PreLogin", new Dictionary<string, object> { ["DeviceId"] = "device-a", ["Password"] = "device-a" })["Code"]);
                // b's heart to a survived the reset, with its Type read back as the string
                // "heart".
                var mail = (ParseObject)((List<ParseObject>)CloudFunctions.Call("QueryStatusEx", new Dictionary<string, object>())["Mails"]).Single();
                Assert.Equal("heart", mail["Type"]);
                CloudFunctions.Call("UseMessages", new Dictionary<string, object> { ["MessageIds"] = new List<object> { mail.ObjectId } });

                CloudFunctions.Reset();
                CloudFunctions.Call("PreLogin", new Dictionary<string, object> { ["DeviceId"] = "device-b", ["Password"] = "device-b" });
                // Gold reads back as a long and each HeartSentTime entry as a DateTime, the types
                // the server functions cast to.
                var login = CloudFunctions.Call("LoginEx", new Dictionary<string, object> { ["DeviceId"] = "device-b" });
                Assert.Equal(10L, login["Gold"]);
                Assert.IsType<DateTime>(((Dictionary<string, object>)login["HeartSentTime"])[a]);
                // A better clear compares with the kept one's star and time.
                CloudFunctions.Call("RecordStageClears", new Dictionary<string, object>
                {
                    ["Records"] = new List<object> { new Dictionary<string, object> { ["Stage"] = 1L, ["Time"] = 8.0, ["Star"] = 3L } }
                });
                // One clear for stage 1 remains, holding the better star 3 and time 8.0, with
                // FirstClearTime still a DateTime.
                var clear = ((List<ParseObject>)CloudFunctions.Call("QueryStageClear", new Dictionary<string, object>())["StageClears"]).Single();
                Assert.Equal(1L, clear["Stage"]);
                Assert.Equal(3L, clear["Star"]);
                Assert.Equal(8.0, clear["Time"]);
                Assert.IsType<DateTime>(clear["FirstClearTime"]);
                // b asks a for permits; MaxCount is a long like the other numbers passed in.
                CloudFunctions.Call("RequestPermits", new Dictionary<string, object> { ["Ids"] = new List<object> { a }, ["MaxCount"] = 3L });

                CloudFunctions.Reset();
                // The heart was used; the permit request asks for the stage after the sender's best.
                mail = ((List<ParseObject>)CloudFunctions.Call("QueryStatusEx", new Dictionary<string, object> { ["DeviceId"] = "device-a" })["Mails"]).Single();
                Assert.Equal("permitRequest", mail["Type"]);
                Assert.Equal(2L, ((Dictionary<string, object>)mail["Content"])["Stage"]);
                // Code 0 means device-c took over the account behind the code.
                Assert.Equal(0, CloudFunctions.Call("ReceiveAccountTransfer", new Dictionary<string, object>
                {
                    ["TransferCode"] = code, ["Password"] = "123456", ["DeviceId"] = "device-c"
                })["Code"]);
                CloudFunctions.Reset();
                // The code's player now answers to the device that took it.
                clear = ((List<ParseObject>)CloudFunctions.Call("QueryStageClear", new Dictionary<string, object> { ["DeviceId"] = "device-c" })["StageClears"]).Single();
                // The clear belongs to b, the player the session was on when the code was
                // requested.
                Assert.Equal(b, clear["Id"]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WATERTOSS_SERVER", null);
                CloudFunctions.Reset();
            }
        }
    }
}
