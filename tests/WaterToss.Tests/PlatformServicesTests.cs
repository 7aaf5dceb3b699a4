/*
 * Tests that start the game in a simulated world and check what the platform services recorded.
 * Each test starts the game, dispatches messages through GameSystem and advances frames or pauses
 * the engine loop. It then asserts on registered modules, on the call logs of the analytics and
 * push services, on purchase messages, on scheduled notifications and on opened URLs. The purchase
 * tests share two static lists that StartWithShop clears and fills through handlers, so each of
 * those tests must call it first. Billing ownership outlives a start, so tests that pay call
 * GoogleIAB.Reset at their end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.adjust.sdk;
using Melvezo;
using Parse;
using UnityEngine;
using WaterToss;
using Xunit;

namespace WaterToss.Tests
{
    public class PlatformServicesTests
    {
        /// <summary>
        /// Holds every Purchased message of the current test. The list is static and shared by the
        /// whole class, so only the clearing in StartWithShop keeps one test's messages out of the
        /// next.
        /// </summary>
        static readonly List<IAPController.Purchased> purchased = new List<IAPController.Purchased>();
        static readonly List<IAPController.PurchaseResponse> responses = new List<IAPController.PurchaseResponse>();

        /// <summary>A start on a fresh device whose shop lists one gem pack sold on Google Play; billing is set up.</summary>
        static void StartWithShop()
        {
            // Clears billing state left by an earlier test before the new start, so no owned item
            // or paid mode carries over.
            GoogleIAB.Reset();
            // A fresh IAPInfo starts with no kept receipt records, which the purchase tests count.
            Model.IAPInfo = new IAPInfo();
            World.StartGame();
            purchased.Clear();
            responses.Clear();
            // Registered after StartGame, so the handlers attach to the instance that this start
            // created.
            GameSystem.s_instance.RegisterHandler<IAPController.Purchased>(m => purchased.Add(m), null, HandlerPriority.Initial);
            GameSystem.s_instance.RegisterHandler<IAPController.PurchaseResponse>(m => responses.Add(m), null, HandlerPriority.Initial);
            bool ready = false;
            // The flag turns true only when an Initialized message reports success.
            GameSystem.s_instance.RegisterHandler<IAPController.Initialized>(m => ready = m.is_succeededd, null, HandlerPriority.Initial);

            var gems = new ParseObject("ShopItem");
            gems["Id"] = "gem_100";
            gems["StoreId"] = "gem_100";
            // "google" marks the item as sold through Google Play; Id and StoreId are the same, so
            // the item can be looked up by either.
            gems["Purchase"] = "google";
            gems["Price"] = 0.99f;
            gems["Currency"] = "USD";
            Model.ShopInfo.SetShopInfoFromParse(new List<ParseObject> { gems });
            // Waits for billing to be ready, so that no purchase is requested before the store is
            // set up.
            World.Until(() => ready);
        }

        /// <summary>
        /// The product is passed as the item code; three frames give the request and its answers
        /// time to arrive before the caller asserts.
        /// </summary>
        static void Buy(string product)
        {
            GameSystem.Dispatch(new IAPController.PurchaseRequest { item_code = product });
            World.Frames(3);
        }

        [Fact]
        public void A_start_registers_the_platform_modules_and_reports_the_launch()
        {
            // These logs are static and grow with every start, so they are emptied before this
            // start.
            Adjust.Tracked.Clear();
            GoogleAnalytics.Tracked.Clear();
            Omniata.Tracked.Clear();
            GCM.Registered.Clear();
            World.StartGame();

            Assert.NotNull(GameSystem.FindModule<IAPController>());
            Assert.NotNull(GameSystem.FindModule<LocalPushController>());
            Assert.NotNull(GameSystem.FindModule<PushNotificationController>());
            Assert.Null(GameSystem.FindModule<GameCenterController>());   // iOS only
            Assert.Equal(new[] { LocaleConfig.GCM_SENDER_ID }, GCM.Registered);
            // The session must be started with the tracking id before the launch event is logged.
            Assert.Equal(new[] { "StartSession " + LocaleConfig.GA_TRACKING_ID, "LogEvent Game/Launch US 0" }, GoogleAnalytics.Tracked);
            Assert.Equal("TrackLoad", Omniata.Tracked.Last());
            // Adjust is started once, the launch reported with the Google Play token of an Android build.
            Assert.True(GameObject.Find("Code/Adjust").activeSelf);
            // The first call starts Adjust with the token and the background flag; the second
            // reports the launch event.
            Assert.Equal("appDidLaunch " + LocaleConfig.adjustToken + " Production Info sendInBackground=True", Adjust.Tracked[0]);
            Assert.Equal("trackEvent ADJUST_EVENT_TOKEN_GOOGLE {user=" + Model.UserInfo.MyId + ", api_key=" + LocaleConfig.adjustApiKey + "}", Adjust.Tracked[1]);
        }

        [Fact]
        public void A_south_east_asian_start_reports_the_launch_to_apps_flyer()
        {
            AppsFlyer.Tracked.Clear();
            // A new UserInfo has no player id, so this start counts as a first launch.
            Model.UserInfo = new UserInfo();   // a first launch: no player id from an earlier start
            // The locale TW chooses AppsFlyer, and no Adjust module is registered.
            ServicesWorld.StartGame(null, "Locale", "TW");

            Assert.NotNull(GameSystem.FindModule<AppsFlyerController>());
            Assert.Null(GameSystem.FindModule<AdjustController>());
            // The calls must appear in exactly this order, and the strings are compared exactly,
            // including the trailing space of the last one.
            Assert.Equal(new[] { "setAppsFlyerKey APPSFLYER_DEV_KEY", "setAppID APPSFLYER_APP_ID", "trackAppLaunch", "trackEvent GooglePlay " }, AppsFlyer.Tracked);
        }

        [Fact]
        public void Buying_gems_on_the_unpaid_store_fails_and_adds_no_gems()
        {
            StartWithShop();
            int gems = Model.GameInfo.gem;

            // Paid mode is not set, so the store fails the purchase.
            Buy("gem_100");

            var result = Assert.Single(purchased);
            Assert.False(result.purchase_succeed);
            Assert.Equal(PurchaseCode.Failed, result.result);
            Assert.Equal("gem_100", result.productId);
            // A failed store purchase sends no receipt, keeps no record and grants no gems.
            Assert.Empty(responses);
            Assert.Empty(Model.IAPInfo.IAPRecords);
            Assert.Equal(gems, Model.GameInfo.gem);
            Assert.DoesNotContain(Adjust.Tracked, t => t.StartsWith("trackRevenue"));
        }

        [Fact]
        public void A_paid_receipt_is_kept_until_consumed_and_sent_again_when_the_store_says_already_owned()
        {
            StartWithShop();
            // In paid mode the store completes purchases and returns a receipt.
            GoogleIAB.SetPaidForTest(true);

            Buy("gem_100");
            // The receipt is also kept as an IAP record until the server accepts it.
            string receipt = Assert.Single(responses).receit;
            Assert.True(responses[0].purchase_request_ok);
            Assert.Equal(receipt, Assert.Single(Model.IAPInfo.IAPRecords).originalJson);

            // The receipt was not accepted yet: buying again finds it owned and sends the kept one.
            Buy("gem_100");
            Assert.Equal(2, responses.Count);
            Assert.Equal(receipt, responses[1].receit);
            // Nothing counts as purchased yet, because the server has not answered.
            Assert.Empty(purchased);

            // The server answers "already verified" (-1): the purchase is consumed and the record dropped.
            GameSystem.Dispatch(new ParseController.CashPurchased { success = false, errCode = -1, itemId = "gem_100", receiptData = receipt });
            World.Frames(3);
            var done = Assert.Single(purchased);
            Assert.True(done.purchase_succeed);
            Assert.Equal(PurchaseCode.DuplicateReceipt, done.result);
            Assert.Empty(Model.IAPInfo.IAPRecords);
            Assert.Empty(GoogleIAB.Owned);
            // Resets the paid mode, so it cannot leak into other tests.
            GoogleIAB.Reset();
        }

        [Fact]
        public void A_rejected_receipt_is_not_consumed()
        {
            StartWithShop();
            GoogleIAB.SetPaidForTest(true);
            Buy("gem_100");
            string receipt = responses[0].receit;

            // The error code -2 is a rejection; unlike -1, it leaves the receipt unconsumed.
            GameSystem.Dispatch(new ParseController.CashPurchased { success = false, errCode = -2, itemId = "gem_100", receiptData = receipt });
            World.Frames(3);

            var failed = Assert.Single(purchased);
            Assert.Equal(PurchaseCode.Failed, failed.result);
            // Reported by the product's store id, which the purchase popup looks the item up by.
            Assert.Equal("gem_100", failed.productId);
            // The record and the store ownership are both kept, so the receipt can be sent again.
            Assert.Single(Model.IAPInfo.IAPRecords);
            Assert.Single(GoogleIAB.Owned);
            GoogleIAB.Reset();
        }

        [Fact]
        public void Heart_reminder_waits_for_every_missing_heart_and_is_sent_only_while_paused()
        {
            ELANNotification.Scheduled.Clear();
            World.StartGame();
            // Worked example: two hearts against the five of a full set leaves three missing. The
            // first arrives after TimeToNextHeart and each of the other two after 15 minutes, so
            // 30 minutes are added.
            Model.GameInfo.Heart = 2;
            // The next heart, then 15 minutes for each of the two more missing.
            double expected = (Model.GameInfo.TimeToNextHeart + TimeSpan.FromMinutes(30)).TotalSeconds;
            // Nothing is scheduled while the game runs; only pausing schedules a reminder.
            Assert.Empty(ELANNotification.Scheduled);

            EngineLoop.Pause(true);
            var sent = Assert.Single(ELANNotification.Scheduled);
            Assert.Equal((int)LocalPushController.PushType.Heart, sent.id);
            Assert.Equal(LocaleConfig.GAME_NAME, sent.title);
            // The range allows for the seconds that pass between working out the expected time and
            // pausing.
            Assert.InRange(sent.seconds, expected - 2, expected + 1);

            EngineLoop.Pause(false);
            // Resuming takes back the scheduled reminder.
            Assert.Empty(ELANNotification.Scheduled);

            // Full hearts drop the reminder.
            Model.GameInfo.Heart = 5;
            EngineLoop.Pause(true);
            Assert.Empty(ELANNotification.Scheduled);
        }

        [Fact]
        public void Ticket_reminder_comes_when_the_ticket_is_ready_less_a_cooltime_per_friend_who_gave_one()
        {
            ELANNotification.Scheduled.Clear();
            World.StartGame();
            var permit = new ParseObject("ShopItem");
            permit["Id"] = "permit";
            permit["Price"] = 5f;
            Model.ShopInfo.SetShopInfoFromParse(new List<ParseObject> { permit });
            DateTime now = DateTime.Now;

            // Ready three 10-minute cooltimes after the wait began 5 minutes ago (current: the join
            // time; dateget: the server's now), 25 minutes left; one friend's ticket takes a cooltime off: 15 minutes.
            GameSystem.Dispatch(new NeedTicketUIController.OpenNeedTicketUI
            {
                stageno = 15, current = now.AddMinutes(-5), dateget = now, tickettime = TimeSpan.FromMinutes(10),
                permitpersons = new List<object> { "friend" },
            });
            EngineLoop.Pause(true);
            var sent = Assert.Single(ELANNotification.Scheduled);
            Assert.Equal((int)LocalPushController.PushType.Ticket, sent.id);
            Assert.InRange(sent.seconds, 15 * 60 - 2, 15 * 60 + 1);
            EngineLoop.Pause(false);

            // Passing the stage drops it.
            GameSystem.Dispatch(new NeedTicketUIController.Permitted());
            EngineLoop.Pause(true);
            Assert.Empty(ELANNotification.Scheduled);
        }

        [Fact]
        public void The_settings_facebook_page_button_opens_the_page_by_its_url_on_the_US_android_build()
        {
            World.StartGame();
            World.UntilMap();
            World.Click("UIRoot/Map_Panel/Setting_Button");
            // Sixty frames give the settings panel time to open before anything inside it is
            // clicked.
            World.Frames(60);

            // The ETC toggle is clicked before the Facebook button under it.
            World.Click("UIRoot/SettingUI_Panel/Window/Toggle4_ETC/Toggle");
            World.Click("UIRoot/SettingUI_Panel/Window/Toggle4_ETC/GoToFacebook_Button");

            // The button's URL must be the last one opened.
            Assert.Equal(LocaleConfig.BT_APPSETTING__FACEBOOK_API_SHARE_URL, Application.OpenedURLs.Last());
        }

        [Fact]
        public void Game_center_buttons_show_nothing_while_nobody_is_signed_in()
        {
            World.StartGame();
            bool logged = false;
            GameSystem.s_instance.RegisterHandler<GameCenterController.GameCenterLogged>(m => logged = true, null, HandlerPriority.Initial);
            var screens = new List<string>();
            // Collects every log line starting with "Social:" for the assertion below.
            EngineLoop.Logged += (text, trace, type) => { if (text.StartsWith("Social:")) screens.Add(text); };
            // As WaterTossExecution registers it on iOS.
            GameSystem.RegisterModule(new GameCenterController());

            GameSystem.Dispatch(new SettingUIController.PressedGCAchievement());
            GameSystem.Dispatch(new SettingUIController.PressedGCLeaderboard());
            World.Frames(2);

            // With nobody signed in, neither button raises a login message or writes a Social log
            // line.
            Assert.False(logged);
            Assert.Empty(screens);
        }
    }
}
