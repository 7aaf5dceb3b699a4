/*
 * Drives the screens around the map in the booted game by clicking, typing and dispatching
 * messages. It then checks panels, labels, Model state and what the server and billing layers
 * answered. Each test begins with ToMap, which resets server, billing and model state, boots the
 * game, registers a new Heard module and logs in unless asked not to, so heard holds only the
 * current test's messages. Click, Close, Answer, Shop and OpenPurchase wrap the common steps. Text
 * and Key let assertions compare labels with localized strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Melvezo;
using Parse;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    /// <summary>
    /// The screens around the map through the booted game: the map HUD opens them, the player clicks
    /// and types in them, the server and billing stand-ins answer; then the rules these jobs rest on.
    /// </summary>
    public class PanelsTests
    {
        /// <summary>
        /// Collects every message of the listed types in arrival order. Of&lt;T&gt; filters them by
        /// type so that a test can count one kind among all that arrived; the one-letter handler
        /// names only tell the handlers apart.
        /// </summary>
        class Heard : Module
        {
            public readonly List<MessageBase> all = new List<MessageBase>();
            [Handler] void A(PurchaseItemUIController.FinishPurchaseItemPopup m) { all.Add(m); }
            [Handler] void B(PurchaseItemUIController.FinishPurchaseHeartPopup m) { all.Add(m); }
            [Handler] void C(PurchaseItemUIController.FinishPurchaseCashPopup m) { all.Add(m); }
            [Handler] void E(WelsaRaController.OpenCalsariaShop m) { all.Add(m); }
            [Handler] void F(WelsaRaController.OpenCalsariaWebShop m) { all.Add(m); }
            [Handler] void G(SettingUIController.InvalidCoupon m) { all.Add(m); }
            [Handler] void H(ReviewEventController.AskReviewEventPopup m) { all.Add(m); }
            [Handler] void I(ReviewEventController.SuccessEventPopup m) { all.Add(m); }
            [Handler] void J(ReviewEventController.DuplicatedRewardPopup m) { all.Add(m); }
            [Handler] void K(CollectionInfoUIController.CostumeSelectionChanged m) { all.Add(m); }
            [Handler] void L(AccountDropUIController.WrongInputtedPopup m) { all.Add(m); }
            [Handler] void M(AccountDropUIController.AccountDroppedPopup m) { all.Add(m); }
            [Handler] void N(ParseController.CashPurchased m) { all.Add(m); }
            public List<T> Of<T>() { return all.OfType<T>().ToList(); }
        }

        /// <summary>
        /// Static so that the helpers and the tests share it; each ToMap call replaces it with a
        /// new instance.
        /// </summary>
        static Heard heard;

        /// <summary>A fresh player (on a fresh server unless newServer is false); the game's scenes loaded and the map shown.</summary>
        static void ToMap(bool logIn = true, bool newServer = true)
        {
            // Without newServer the server keeps its state, which the transfer test needs to
            // restore a code issued before the second boot.
            if (newServer) CloudFunctions.Reset();
            GoogleIAB.Reset();
            // Billing and every part of Model the panels read are reset, so nothing carries over
            // from an earlier test in the process. GameInfo.Clear does not reset everything, which
            // is why the collection book test builds a new GameInfo.
            Model.GameInfo.Clear();
            Model.UserInfo = new UserInfo();
            Model.ServerInfo = new ServerInfo();
            Model.ShopInfo.itemInfoMap.Clear();
            Model.OptionInfo = new OptionInfo();
            Model.IAPInfo = new IAPInfo();
            World.StartGame();
            World.UntilMap();
            heard = new Heard();
            GameSystem.RegisterModule(heard);
            var login = GameSystem.FindModule<LoginController>();
            // Logs in only when asked and not already logged in, running frames until the login
            // completes; the 60 frames after that let the map finish responding.
            if (logIn && !login.IsLoggedIn)
            {
                GameSystem.Dispatch(new LoginController.RequestLogin());
                World.Until(() => login.IsLoggedIn);
            }
            World.Frames(60);
        }


        /// <summary>
        /// Each click is followed by 30 frames, so what the click starts has time to run before the
        /// next step.
        /// </summary>
        static void Click(string path) { World.Click(path); World.Frames(30); }
        /// <summary>
        /// A layer is named without its _Panel suffix: layer "ShopUI" is the panel at
        /// "UIRoot/ShopUI_Panel", as Close builds it.
        /// </summary>
        static bool Shown(string layer) { return UIELayerManager.GetVisible(layer); }
        static GameObject Find(string path) { return GameObject.Find(path); }
        /// <summary>
        /// Throws when the object is not found or has no UILabel; GameObject.Find returns null for
        /// missing or inactive objects.
        /// </summary>
        static string Text(string path) { return Find(path).GetComponent<UILabel>().text; }
        /// <summary>
        /// Formats a localization key with arguments, so that expected texts follow the active
        /// language.
        /// </summary>
        static string Key(uint key, params object[] args) { return Model.Localization.Format(key, args); }

        /// <summary>The shop's catalogue as the server sends it (ItemInfoes rows).</summary>
        static void Shop(params (string id, string type, string purchase, float price, int category, string storeId)[] items)
        {
            var rows = new List<ParseObject>();
            foreach (var it in items)
            {
                var row = new ParseObject("ItemInfo");
                row["Id"] = it.id; row["Type"] = it.type; row["Purchase"] = it.purchase; row["Price"] = it.price;
                row["Category"] = it.category; row["StoreId"] = it.storeId; row["Currency"] = "USD"; row["AddCount"] = 1;
                row["Name"] = it.id + " name"; row["ImageKey"] = it.id;
                rows.Add(row);
            }
            Model.ShopInfo.SetShopInfoFromParse(rows);
            World.Frames(2);
        }

        static void OpenPurchase(string itemId)
        {
            // Opens the purchase popup by message rather than from the shop. The map lookup throws
            // if neither Shop nor the server listed the id.
            GameSystem.Dispatch(new PurchaseItemUIController.RequestOpen { shopItemInfo = Model.ShopInfo.itemInfoMap[itemId] });
            World.Frames(60);
        }

        /// <summary>
        /// Path prefix of the purchase popup's window, shared by the purchase tests.
        /// </summary>
        const string Popup = "UIRoot/PurchaseItemUI_Panel/Window/";

        /// <summary>The panel's exit button; its slide-out ends with the layer hidden.</summary>
        static void Close(string layer)
        {
            Click("UIRoot/" + layer + "_Panel/Window/Exit_Button");
            World.Until(() => !Shown(layer));
        }

        /// <summary>Answers the open popup with its yes (or ok) button, or its no button.</summary>
        static void Answer(bool yes)
        {
            // Waits for the Popup layer, then 30 more frames, and clicks the first window and
            // button pair that exists. For yes the order is Popup_Window's Yes then Ok, then
            // Modal_Window's Yes then Ok, then AskReviewEvent_Window's. Only active buttons are
            // found.
            World.Until(() => Shown("Popup"));
            World.Frames(30);
            foreach (string window in new[] { "Popup_Window", "Modal_Window", "AskReviewEvent_Window" })
                foreach (string button in yes ? new[] { "Yes_Button", "Ok_Button" } : new[] { "No_Button" })
                {
                    string path = "UIRoot/Popup_Panel/" + window + "/" + button;
                    if (Find(path) != null) { Click(path); World.Frames(60); return; }
                }
            // Reached only when none of the paths exists, so a popup without these buttons fails
            // the test.
            Assert.Fail("no popup button to answer");
        }

        [Fact]
        public void The_map_heart_button_opens_the_heart_and_the_purchase_ends_in_the_servers_answer()
        {
            // The new player's first login of the day brought the day's gems and the server's catalogue.
            ToMap();
            var heart = Model.ShopInfo.FindByType("heart");
            int gems = Model.GameInfo.gem;
            // The HUD offers hearts when fewer than two are left.
            Model.GameInfo.Heart = 1;
            // The heart count is set directly, so HeartChanged is dispatched for the HUD to pick
            // up the new count.
            GameSystem.Dispatch(new GameInfo.HeartChanged());
            World.Frames(10);

            Click("UIRoot/Map_Panel/HeartBuy_Button");
            Assert.True(Shown("PurchaseItemUI"));
            // The popup opened from the HUD shows the catalogue's heart entry by name.
            Assert.Equal(heart.name, Text(Popup + "ItemTitle_Label"));
            Click(Popup + "Purchase_Button");
            // Waits for the purchase result to arrive as a FinishPurchaseHeartPopup.
            World.Until(() => heard.Of<PurchaseItemUIController.FinishPurchaseHeartPopup>().Count > 0);

            // The server charges the heart's price in gems; the hearts are full again.
            Assert.True(heard.Of<PurchaseItemUIController.FinishPurchaseHeartPopup>().Single().success);
            Assert.Equal(gems - (int)heart.price, Model.GameInfo.gem);
            Assert.Equal(5, Model.GameInfo.Heart);
        }

        [Fact]
        public void The_shop_fills_its_three_tabs_from_the_catalogue_switches_them_and_shows_the_default_banner()
        {
            ToMap();
            // A four-digit balance shows the grouping in MyGemCount_Label: 1234 becomes "1,234".
            // Item 101 held is the unlimited magnet behind the ∞ mark.
            Model.GameInfo.gem = 1234;
            Model.GameInfo.AddOrUpdate(101, new GameInfo.ItemInfo(1));

            Click("UIRoot/Map_Panel/Shop_Button");
            // Sixty frames for the panel to slide in before its grids are counted.
            World.Frames(60);

            const string shop = "UIRoot/ShopUI_Panel/Window/";
            Assert.True(Shown("ShopUI"));
            // The server's catalogue: ten gem entries (items, the heart, a costume), and the permit the premium tab adds.
            Assert.Equal(11, Find(shop + "PremiumContents/Premium_Panel/Premium_Grid").transform.childCount);
            // The unlimited magnet is held: the magnets' cell is marked with ∞ and cannot be bought.
            Assert.False(Find(shop + "PremiumContents/Premium_Panel/Premium_Grid/0002/Buy_Button").GetComponent<UIButton>().isEnabled);
            Assert.Equal("∞", Text(shop + "PremiumContents/Premium_Panel/Premium_Grid/0002/Buy_Button/SoldOut_Label"));
            Assert.Equal("1,234", Text(shop + "MyGemCount_Label"));
            // The banner is checked by texture name: the default English texture.
            Assert.Equal("DefaultBanner_EN", Find(shop + "Banner_Texture").GetComponent<UITexture>().mainTexture.name);
            // The first tab is the one shown once the panel has slid in.
            Assert.NotNull(Find(shop + "PremiumContents"));
            // Null means the cash tab's contents are inactive or absent; GameObject.Find skips
            // inactive objects.
            Assert.Null(Find(shop + "CashContents"));
            // A tab shows its contents and hides the others'.
            Click(shop + "Toggle3_Mileage");
            Assert.Null(Find(shop + "PremiumContents"));
            // The mileage tab lists two entries.
            Assert.Equal(2, Find(shop + "MileageContents/Mileage_Panel/Mileage_Grid").transform.childCount);

            // Close waits until the layer hides, so the second open starts from a closed panel.
            Close("ShopUI");
            // Opened again, the pooled cells go to other items: only the magnets' cells, marked ∞ and sold out, hide their price.
            Click("UIRoot/Map_Panel/Shop_Button");
            World.Frames(60);
            foreach (Transform cell in Find(shop + "PremiumContents/Premium_Panel/Premium_Grid").transform)
                Assert.Equal(cell.name != "0002" && cell.name != "0007", cell.GetComponent<UIShopListCustomCell>().Price_Label.gameObject.activeSelf);
            Close("ShopUI");
        }

        [Fact]
        public void A_gem_item_bought_from_its_shop_cell_is_charged_and_arrives_and_one_the_gems_do_not_cover_is_refused()
        {
            ToMap();
            // The magnet's table entry is found through its server name, so counts are compared on
            // the same item the shop sells.
            var magnet = Model.Data.itemTable[Model.Data.ItemServerNameToId("magnet")];
            int gems = Model.GameInfo.gem, magnets = Model.GameInfo.GetItemCount(magnet);
            Click("UIRoot/Map_Panel/Shop_Button");
            World.Frames(60);
            const string grid = "UIRoot/ShopUI_Panel/Window/PremiumContents/Premium_Panel/Premium_Grid/";

            // The second cell: magnets for gems.
            Click(grid + "0002/Buy_Button");
            Assert.True(Shown("PurchaseItemUI"));
            Click(Popup + "Purchase_Button");
            World.Until(() => heard.Of<PurchaseItemUIController.FinishPurchaseItemPopup>().Count > 0);
            Assert.True(heard.Of<PurchaseItemUIController.FinishPurchaseItemPopup>().Single().success);
            // Gems drop by the entry's price and magnets rise by its bundleCount; for example, 100
            // gems and a price of 30 leave 70.
            var bought = Model.ShopInfo.itemInfoMap["magnet"];
            Assert.Equal(gems - (int)bought.price, Model.GameInfo.gem);
            Assert.Equal(magnets + bought.bundleCount, Model.GameInfo.GetItemCount(magnet));
            // The success popup is dismissed before the next purchase.
            Answer(true);

            // The seventh: the unlimited magnet, dearer than the gems left: refused as too little to pay.
            gems = Model.GameInfo.gem;
            Click(grid + "0007/Buy_Button");
            Click(Popup + "Purchase_Button");
            // Count > 1 waits for the second answer, and Last takes it. The success, illegal and
            // message fields mark the refusal, and the balance is unchanged.
            World.Until(() => heard.Of<PurchaseItemUIController.FinishPurchaseItemPopup>().Count > 1);
            var refused = heard.Of<PurchaseItemUIController.FinishPurchaseItemPopup>().Last();
            Assert.False(refused.success);
            Assert.True(refused.illegal);
            Assert.Equal("magnet_unlimit", refused.message);
            Assert.Equal(gems, Model.GameInfo.gem);
        }

        [Fact]
        public void A_gem_pack_bought_in_the_cash_tab_goes_to_billing_and_fails_unpaid_and_when_the_server_refuses_the_paid_receipt()
        {
            ToMap();
            int gems = Model.GameInfo.gem;
            Click("UIRoot/Map_Panel/Shop_Button");
            World.Frames(60);
            Click("UIRoot/ShopUI_Panel/Window/Toggle2_Cash");
            // Runs twice: billing unpaid, then paid. Each run must still end in a failed
            // FinishPurchaseCashPopup for gem_100, with no waiting indicator left and no gems
            // added.
            foreach (bool paid in new[] { false, true })
            {
                GoogleIAB.SetPaidForTest(paid);
                Click("UIRoot/ShopUI_Panel/Window/CashContents/Cash_Panel/Cash_Grid/0001/Buy_Button");
                Click(Popup + "Purchase_Button");
                // Counts build up over the loop, so the paid run waits for the second message.
                World.Until(() => heard.Of<PurchaseItemUIController.FinishPurchaseCashPopup>().Count == (paid ? 2 : 1));
                var failed = heard.Of<PurchaseItemUIController.FinishPurchaseCashPopup>().Last();
                Assert.Equal((false, PurchaseCode.Failed, "gem_100"), (failed.success, failed.purchaseCode, failed.productId));
                Assert.Null(Find("UIRoot/SystemMessage_Panel/WaitingIndicator_Marker"));
                Assert.Equal(gems, Model.GameInfo.gem);
                // Each run answers the failure popup and closes the purchase panel, so the next
                // run starts from the cash tab again.
                Answer(true);
                Close("PurchaseItemUI");
            }
            // The paid receipt reached the server, whose PurchaseCash refused it (-2).
            var refused = heard.Of<ParseController.CashPurchased>().Single();
            // The refused receipt is the one billing holds as owned, compared by its raw JSON.
            Assert.Equal((-2, GoogleIAB.Owned.Single().originalJson), (refused.errCode, refused.receiptData));
            // Billing is reset here too, leaving no owned purchase after this test.
            GoogleIAB.Reset();
        }

        [Fact]
        public void A_permit_bought_at_the_ticket_gate_lets_the_player_past_free_at_the_first_gate_and_for_gems_at_a_later_one()
        {
            ToMap();
            int gems = Model.GameInfo.gem;
            var prices = new List<int>();
            // Gates 8 and 14 in turn: records for every stage up to the gate, and the next stage
            // set just past it.
            foreach (int gate in new[] { 8, 14 })
            {
                // The stages up to the gate cleared and synced: the server knows where the player stands.
                for (int i = 1; i <= gate; i++)
                    Model.GameInfo.AddOrUpdate(i, new StageRecord { recordId = Model.UserInfo.MyId, stage = i, time = 10f, star = 3 }, false);
                Model.GameInfo.ForceSetNextStage(gate + 1);
                GameSystem.Dispatch(new WaterTossController.StageClearRecord());
                // The records count as synced once ReadOnlyLocalRecords is empty, which Until
                // waits for.
                World.Until(() => Model.GameInfo.ReadOnlyLocalRecords.Count == 0);
                var now = DateTime.UtcNow;
                // A successful permit answer for the gate, with join and publish times of now and
                // no friends, brings up the ticket panel.
                GameSystem.Dispatch(new ParseController.StagePermitted { success = true, stageIndex = gate, joinTime = now, publishTime = now, friendIds = new List<object>() });
                World.Until(() => Shown("NeedTicketUI"));
                World.Frames(60);
                // The price is read as the shop shows it, before buying, and compared after the
                // loop with what the server charged.
                int price = Model.ShopInfo.GetPermitPrice(gate);
                prices.Add(price);

                Click("UIRoot/NeedTicketUI_Panel/Window/Buy_Button");
                Click(Popup + "Purchase_Button");
                World.Until(() => !Shown("NeedTicketUI"));
                Assert.True(heard.Of<PurchaseItemUIController.FinishPurchaseItemPopup>().Last().success);
                // The balance falls by exactly that price, and gems carries the new balance to the
                // next gate.
                Assert.Equal(gems - price, Model.GameInfo.gem);
                gems = Model.GameInfo.gem;
            }
            // The shown price is what the server charged: nothing at the first gate, at the second the permit's
            // 10 gems and one more for the gate past the first.
            Assert.Equal(new[] { 0, 11 }, prices);
        }

        [Fact]
        public void Purchase_popup_checks_login_currency_and_costume_before_a_purchase()
        {
            // Starts logged out. Shop then sets three rows: a cash magnet pack at 1200, a mileage
            // clock at 500 and a cash costume with id 9.
            ToMap(logIn: false);
            Shop(("pack1", "magnet", "cash", 1200f, 1, null), ("clock", "clock", "mileage", 500f, 2, null), ("9", "costume", "cash", 50f, 1, null));

            // Logged out: the button is off and the reason is shown.
            OpenPurchase("pack1");
            // isTurnOff reads false while purchase is not allowed and true once it is, as the
            // later opens show.
            Assert.False(Find(Popup + "Purchase_Button").GetComponent<UIEButtonForm>().isTurnOff);
            Assert.Equal(Key(708657833), Text(Popup + "FailedReason_Label"));
            Close("PurchaseItemUI");

            GameSystem.Dispatch(new LoginController.RequestLogin());
            World.Until(() => GameSystem.FindModule<LoginController>().IsLoggedIn);
            // The login brings the server's catalogue, so the three rows are set again after it.
            Shop(("pack1", "magnet", "cash", 1200f, 1, null), ("clock", "clock", "mileage", 500f, 2, null), ("9", "costume", "cash", 50f, 1, null));

            // Gems: the gem sign and the grouped price. Mileage: the mileage unit, no gem sign.
            OpenPurchase("pack1");
            Assert.True(Find(Popup + "Purchase_Button").GetComponent<UIEButtonForm>().isTurnOff);
            // The cash pack's 1200 shows grouped as "1,200" beside the gem sprite. The mileage
            // clock shows 500 followed by the localized mileage unit, without the sprite.
            Assert.Equal("1,200", Text(Popup + "Purchase_Button/Purchase_MoveObject/PurchasePrice_Label"));
            Assert.NotNull(Find(Popup + "Purchase_Button/Purchase_MoveObject/Purchase_Gem_Sprite"));
            Close("PurchaseItemUI");
            OpenPurchase("clock");
            Assert.Equal("500" + Key(2331905640), Text(Popup + "Purchase_Button/Purchase_MoveObject/PurchasePrice_Label"));
            Assert.Null(Find(Popup + "Purchase_Button/Purchase_MoveObject/Purchase_Gem_Sprite"));
            Close("PurchaseItemUI");

            // A costume the player has not unlocked cannot be bought.
            OpenPurchase("9");
            Assert.False(Find(Popup + "Purchase_Button").GetComponent<UIEButtonForm>().isTurnOff);
        }

        [Fact]
        public void The_cash_shop_offered_after_a_refused_purchase_holds_the_portal_cells_which_open_the_calsaria_shops()
        {
            ToMap();
            // The locale flag is static. finally restores its old value, so later tests see it
            // unchanged even when a step fails.
            bool calsaria = LocaleConfig.IsUseCalsariaPayment;
            LocaleConfig.IsUseCalsariaPayment = true;
            try
            {
                Click("UIRoot/Map_Panel/Shop_Button");
                World.Frames(60);
                // The unlimited magnet, dearer than a new player's gems.
                Click("UIRoot/ShopUI_Panel/Window/PremiumContents/Premium_Panel/Premium_Grid/0007/Buy_Button");
                Click(Popup + "Purchase_Button");
                // The server refuses for want of gems; the popup offers the cash shop.
                World.Until(() => Find("UIRoot/Popup_Panel/Popup_Window/Ok_OpenCashShop_Button") != null);
                World.Frames(30);
                Click("UIRoot/Popup_Panel/Popup_Window/Ok_OpenCashShop_Button");
                World.Frames(60);
                const string cash = "UIRoot/ShopUI_Panel/Window/CashContents/Cash_Panel/Cash_Grid";
                // Every cash cell's calsaria button is clicked. Across them exactly one
                // OpenCalsariaShop and one OpenCalsariaWebShop must arrive.
                foreach (Transform cell in Find(cash).transform)
                    Click(cash + "/" + cell.name + "/Buy_Calsaria_Button");
            }
            finally { LocaleConfig.IsUseCalsariaPayment = calsaria; }

            Assert.Single(heard.Of<WelsaRaController.OpenCalsariaShop>());
            Assert.Single(heard.Of<WelsaRaController.OpenCalsariaWebShop>());
        }

        [Fact]
        public void Registering_a_coupon_reports_it_invalid()
        {
            ToMap();
            Click("UIRoot/Map_Panel/Setting_Button");
            World.Frames(60);

            // With no code typed, the register button gives one InvalidCoupon message.
            Click("UIRoot/SettingUI_Panel/Window/Toggle1_Game/Coupon/RegisterCoupon_Button");

            Assert.Single(heard.Of<SettingUIController.InvalidCoupon>());
        }

        [Fact]
        public void The_review_event_opens_the_store_page_and_rewards_once()
        {
            ToMap();
            int gems = Model.GameInfo.gem;

            // The event is requested and its ask popup answered yes. Success brings the server's
            // 10-gem reward.
            GameSystem.Dispatch(new ReviewEventController.RequestReviewEvent());
            Answer(true);
            World.Until(() => heard.Of<ReviewEventController.SuccessEventPopup>().Count > 0);
            // The server's reward for the event (EventRewards.json).
            Assert.Equal(gems + 10, Model.GameInfo.gem);
            // A second request must not reward again: only one success popup is allowed by the
            // end.
            GameSystem.Dispatch(new ReviewEventController.RequestReviewEvent());
            World.Frames(30);
            // Taking part again: the server's -1 (already taken) is no second reward.
            Cloud.ParticipateEvent.CallAsync("Review").Response.ResponseMessageId = "Review";
            World.Until(() => heard.Of<ReviewEventController.DuplicatedRewardPopup>().Count > 0);
            Assert.Single(heard.Of<ReviewEventController.SuccessEventPopup>());

            // The store page was opened, exactly one ask popup came, and the user is marked as
            // having taken part.
            Assert.Contains(LocaleConfig.GOOGLE_PLAY_URL, Application.OpenedURLs);
            Assert.Single(heard.Of<ReviewEventController.AskReviewEventPopup>());
            Assert.True(Model.UserInfo.HasReviewEvent);
        }

        [Fact]
        public void Clearing_a_stage_unlocks_its_achievement_once_with_its_reward()
        {
            ToMap();
            // The first StageCleared achievement; its first parameter is the stage number it
            // requires.
            var achievement = Model.Data.achievementTable_byType[GameData.AchievementType.StageCleared][0];
            int stage = System.Convert.ToInt32(achievement.param[0]);
            int before = Model.GameInfo.GetItemCount(Model.Data.itemTable[achievement.item]);

            // The same stage is finished as cleared twice. The item count rising by itemNum only
            // once shows that the reward is paid once.
            for (int i = 0; i < 2; i++)
            {
                // The next stage is set past it and the stage id set to it, so the finished
                // message counts as that stage's clear.
                Model.GameInfo.ForceSetNextStage(stage + 1);
                Model.StageInfo.stageId = stage;
                GameSystem.Dispatch(new WaterTossController.StageFinished { clear = true, isTryClearMode = true });
                World.Frames(10);
            }

            Assert.True(Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id));
            Assert.Equal(before + achievement.itemNum, Model.GameInfo.GetItemCount(Model.Data.itemTable[achievement.item]));
        }

        [Fact]
        public void The_collection_book_shows_costume_rows_collection_sets_and_stamps_only_for_side_stages()
        {
            // A new GameInfo: Clear keeps the side stages that an earlier test cleared.
            Model.GameInfo = new GameInfo();
            ToMap(false);
            // Next stage set past the last city, then RefreshStageActiveStatus makes the map show
            // all main stages as open.
            Model.GameInfo.ForceSetNextStage(Model.Data.cityTable.Count + 1);
            var map = GameSystem.FindModule<MapController>();
            map.RefreshStageActiveStatus();
            // The airplane flies to the last stage; the player takes the rewards shown and closes the start that
            // its arrival opens.
            const string ok = "UIRoot/Popup_Panel/GetPopup_Window/Get_Ok_Button";
            // Each frame clicks a reward popup's ok if one is up, and stops once stage selection
            // shows, within 1800 frames.
            World.Until(() => { if (Find(ok) != null) Click(ok); return Shown("SelectStageUI"); }, 1800);
            World.Frames(40);
            Click("UIRoot/SelectStageUI_Panel/Window/Exit_Button");

            // The side start stage's marker, dragged to the middle of the screen and tapped; its stage started, held
            // upright and pumped to a clear; back on the map.
            int side = Model.Data.GetFirstSideStageNumber();
            // The map is scrolled until the side marker is mid-screen so that the touch lands on
            // it.
            MapTests.DragToMiddle(map.GetStageTransform(side));
            World.Touch("MapRoot/Stages/Stage" + side, 2);
            World.Until(() => Shown("SelectStageUI"), 600);
            World.Frames(40);
            Click("UIRoot/SelectStageUI_Panel/Window/Start_Button");
            // Waits for the side stage to be current with the gameplay UI layer shown.
            World.Until(() => Model.StageInfo.stageId == side && Shown("UI"), 600);
            // Tilt is reset to upright, as Play does in the gameplay tests.
            Model.Gyro = new Gyro();
            Input.SetAcceleration(new Vector3(0f, -1f, 0f));
            World.Touch("3DRoot/WaterRingTossButton", 40);
            World.Until(() => Shown("StageClearUI"), 900);
            World.Frames(60);
            Click("UIRoot/StageClear_Panel/Window/NextStage_Button");
            World.Until(() => Shown("Map"), 600);

            Click("UIRoot/Map_Panel/Collection_Button");
            World.Frames(60);
            const string book = "UIRoot/CollectionUI_Panel/Window/";
            // Costume rows are counted before the tab switch, since the switch hides the costume
            // contents.
            int rows = Find(book + "NanaContents/Nana_Grid").transform.childCount;
            Click(book + "Toggle2_Collection");
            // A tab shows its contents and hides the others'.
            Assert.Null(Find(book + "NanaContents"));
            int sets = Find(book + "CollectionContents/Collection_Grid").transform.childCount;
            Click(book + "Toggle3_Stamp");
            var stamps = Find(book + "StampContents/Stamp_Panel/Stamp_Grid").transform;

            // Costumes sit three to a row, so the row count is the costume count divided by three,
            // rounded up: 7 costumes give (7 + 2) / 3 = 3.
            Assert.Equal((Model.Data.costumeTable.Count + 2) / 3, rows);
            Assert.True(sets > 0);
            // Every main city is cleared, but only the cleared side city has a stamp.
            Assert.Equal(1, stamps.childCount);
            // The one stamp belongs to the side city, labeled S.1.
            Assert.Equal("S.1", stamps.GetChild(0).GetComponent<UIStampCell>().CityNumber_Label.text);
        }

        [Fact]
        public void An_acquired_costume_is_worn_from_its_details_and_taken_off_again()
        {
            ToMap();
            var nana = Model.Data.costumeTable.Values.First();
            // The first costume in the table is marked as acquired.
            Model.GameInfo.AddOrUpdate(nana.id, new GameInfo.CostumeInfo(GameInfo.CostumeInfo.CostumeState.Acquired));
            const string info = "UIRoot/CollectionInfoUI_Panel/Window/Nana/";

            GameSystem.Dispatch(new CollectionInfoUIController.RequestCollectionInfoUI { CollectionType = CollectionInfoUIController.CollectionType.Costume, Nana = nana });
            World.Frames(60);
            // The first click wears the costume, setting SelectedCostumeId to its id. The second
            // click takes it off again, back to 0, and each click sends one
            // CostumeSelectionChanged.
            Click(info + "Nana_Costume_Button");
            int worn = Model.OptionInfo.SelectedCostumeId;
            Click(info + "Nana_Costume_Button");

            Assert.Equal(nana.id, worn);
            Assert.Equal(0, Model.OptionInfo.SelectedCostumeId);
            Assert.Equal(2, heard.Of<CollectionInfoUIController.CostumeSelectionChanged>().Count);
            Assert.Equal(nana.name, Text(info + "Nana_Name_Label"));
        }

        [Fact]
        public void Costume_details_allow_wearing_only_an_acquired_costume()
        {
            ToMap();
            var known = Model.Data.costumeTable.Values.First();
            // Known but not acquired: the click must change nothing and send no selection message.
            Model.GameInfo.AddOrUpdate(known.id, new GameInfo.CostumeInfo(GameInfo.CostumeInfo.CostumeState.Known));

            GameSystem.Dispatch(new CollectionInfoUIController.RequestCollectionInfoUI { CollectionType = CollectionInfoUIController.CollectionType.Costume, Nana = known });
            World.Frames(60);
            Click("UIRoot/CollectionInfoUI_Panel/Window/Nana/Nana_Costume_Button");

            Assert.Equal(0, Model.OptionInfo.SelectedCostumeId);
            Assert.Empty(heard.Of<CollectionInfoUIController.CostumeSelectionChanged>());
        }

        [Fact]
        public void The_travel_diary_shows_the_days_effect_and_the_players_report()
        {
            ToMap();
            DayEffect.Instance.Set(DayEffectType.GoldIncreased);
            // A nine-digit id shows grouped by thousands: "123,456,789".
            Model.UserInfo.MyId = "123456789";

            Click("UIRoot/Map_Panel/TravelDiary_Button");
            World.Frames(60);

            const string diary = "UIRoot/TravelDiaryUI_Panel/Window/";
            Assert.Equal(DayEffect.Instance.GetTitle(), Text(diary + "ScheduleContents/DailyEffect_Label"));
            Assert.Equal("123,456,789", Text(diary + "ReportContents/FriendCode_Label"));
            // A new player holds none of the collection table's entries.
            Assert.Equal("0/" + Model.Data.collectionTable.Count, Text(diary + "ReportContents/Collection_Label"));
            // The day effect is a shared instance, so it is set back to None before the test ends.
            DayEffect.Instance.Set(DayEffectType.None);
        }

        [Fact]
        public void A_login_that_stamps_a_new_day_animates_the_stamp_and_opens_the_daily_reward()
        {
            // A new player's first login: the server's attendance table (AttendanceTable.json), day 1 stamped.
            ToMap();

            Click("UIRoot/Map_Panel/TravelDiary_Button");
            World.Until(() => Shown("DailyRewardUI"));
            World.Frames(120);

            // The calendar holds the 28 days' rewards and the one stamp; day 1 gives 30 gems.
            Assert.Equal(29, Find("UIRoot/TravelDiaryUI_Panel/Window/ScheduleContents/RewardTables").transform.childCount);
            // The description is a localized template filled with another localized string and the
            // count 30.
            Assert.Equal(Key(2475396270, Key(1548969), 30), Text("UIRoot/DailyRewardUI_Panel/PopupWindow/Description_Label"));
            Click("UIRoot/DailyRewardUI_Panel/PopupWindow/Ok_Button");
            World.Until(() => !Shown("DailyRewardUI"));
        }

        [Fact]
        public void Nana_comes_on_for_a_cleared_stage_and_leaves_when_the_map_shows()
        {
            ToMap();
            var nana = GameObject.Find("NanaRoot").GetComponent<NanaController>();
            // A stage picked on the map: she walks in wearing the costume the player owns (a new player's first).
            World.Touch("MapRoot/Stages/Stage001", 2);
            World.Until(() => Shown("Nana"), 600);
            Assert.Equal(Model.Data.costumeTable[Model.GameInfo.DictReadyonlyCostumeInfo.Keys.Single()].resourceName, nana.costumeName);
            World.Until(() => Find("UIRoot/SelectStageUI_Panel/Window/Exit_Button") != null, 600);
            World.Frames(40);
            Click("UIRoot/SelectStageUI_Panel/Window/Exit_Button");
            World.Until(() => !Shown("Nana"));

            // A cleared finish brings her back in the Clear pose. Both are read before the map
            // layer is hidden and shown again, which sends her off.
            GameSystem.Dispatch(new WaterTossController.StageFinished { clear = true });
            World.Frames(10);
            bool shown = Shown("Nana");
            var pose = nana.pose;
            UIELayerManager.SetVisible("Map", false);
            UIELayerManager.SetVisible("Map", true);
            World.Until(() => !Shown("Nana"));

            Assert.True(shown);
            Assert.Equal(NanaController.Pose.Clear, pose);
        }

        [Fact]
        public void A_costume_rewards_nana_scene_ends_on_its_own_then_plays_the_stage_picked_meanwhile()
        {
            ToMap();
            var nana = GameObject.Find("NanaRoot").GetComponent<NanaController>();
            var achievement = Model.Data.achievementTable.Values.First(a => a.costume > 0);
            // Unlocking an achievement with a Nana reward plays her costume-change scene, with the
            // get popup over it.
            GameSystem.Dispatch(new AchievementController.AchievementUnlocked { achievement = achievement, rewardType = GameData.RewardType.Nana, achievedNumber = achievement.costume });
            World.Until(() => Shown("Nana") && Find("UIRoot/Popup_Panel/GetPopup_Window/Get_Ok_Button") != null);
            World.Frames(30);
            // A stage picked during the scene does not cut it short: the pose stays ChangeCostume.
            GameSystem.Dispatch(new MapUIController.StageSelected { m_stage_num = 1 });
            Assert.Equal(NanaController.Pose.ChangeCostume, nana.pose);

            // The popup is still open: the scene ends by its time, and the stage's walk-in follows.
            World.Until(() => nana.pose == NanaController.Pose.Walk, 600);
        }

        [Fact]
        public void Settings_mute_the_music_save_the_option_on_close_and_open_the_terms_page_from_their_tab()
        {
            ToMap();
            Click("UIRoot/Map_Panel/Setting_Button");
            World.Frames(60);
            const string game = "UIRoot/SettingUI_Panel/Window/Toggle1_Game/";

            // Unchecking BGM mutes the map music group at once. The value is read before the tab
            // switch, which hides the checkbox.
            Click(game + "BGM_Checkbox");
            bool muted = GameObject.Find("MasterAudio/BGM_Map").GetComponent<MasterAudioGroup>().isMuted;
            // The ETC tab shows its buttons in place of the game options.
            Click("UIRoot/SettingUI_Panel/Window/Toggle4_ETC/Toggle");
            Assert.Null(Find(game + "BGM_Checkbox"));
            Click("UIRoot/SettingUI_Panel/Window/Toggle4_ETC/Terms_Button");
            // Closing saves the options. The 90 frames let the save finish before the raw stored
            // content is searched for the BGM entry.
            Close("SettingUI");
            World.Frames(90);

            Assert.True(muted);
            Assert.False(Model.OptionInfo.Bgm);
            Assert.Contains("\"BGM\": false", Model.Storage.GetRawContent());
            Assert.Contains(Key(4237212252u), Application.OpenedURLs);
        }

        /// <summary>
        /// Loads the account panels, waits for their controller to register, then sets the given
        /// layer visible directly instead of going through a map button.
        /// </summary>
        static void OpenAccountPanel(string layer)
        {
            GameSystem.FindModule<LoadingController>().LoadAccountPanel();
            World.Until(() => GameSystem.FindModule<AccountDropUIController>() != null);
            World.Frames(5);
            UIELayerManager.SetVisible(layer, true);
            World.Frames(60);
        }

        [Fact]
        public void The_account_is_deleted_only_after_the_confirm_word()
        {
            ToMap();
            // Saved first, so there is stored content whose removal the final assertion can see.
            GameSystem.Dispatch(new StorageController.RequestSave { saveNow = true });
            OpenAccountPanel("AccountDropUI");
            const string drop = "UIRoot/AccountDropUI_Panel/Window/";

            // A wrong word is refused with one WrongInputtedPopup, answered before retrying. The
            // localized confirm word then drops the account, and the stored content becomes null.
            World.Type(drop + "Text_Input", "delete me");
            Click(drop + "Drop_Button");
            Answer(true);
            World.Type(drop + "Text_Input", Key(0x1A1A2C));
            Click(drop + "Drop_Button");
            World.Until(() => heard.Of<AccountDropUIController.AccountDroppedPopup>().Count > 0);

            Assert.Single(heard.Of<AccountDropUIController.WrongInputtedPopup>());
            Assert.Null(Model.Storage.GetRawContent());
        }

        [Fact]
        public void A_transfer_code_asked_for_with_a_password_restores_the_account_with_that_password()
        {
            ToMap();
            OpenAccountPanel("AccountTransferUI");
            const string request = "UIRoot/AccountTransferUI_Panel/Window/RequestContents/";
            const string restore = "UIRoot/AccountTransferUI_Panel/Window/RestoreContents/";

            // The code is requested with a six-digit password and read once the label is
            // non-empty.
            World.Type(request + "Request_Password_Input", "123456");
            Click(request + "Request_Button");
            World.Until(() => Find(request + "Code_Label") != null && Text(request + "Code_Label").Length > 0);
            string code = Text(request + "Code_Label");
            // The restore tab takes a code of exactly ten characters.
            Assert.Equal(10, code.Length);
            // A request ends the panel's work on this device (its exit quits): the code is taken on another one.
            ToMap(newServer: false);
            OpenAccountPanel("AccountTransferUI");
            Click("UIRoot/AccountTransferUI_Panel/Window/Toggle2_Restore");
            // The request button is inactive while the restore tab shows.
            Assert.Null(Find(request + "Request_Button"));
            World.Type(restore + "Code_Input", code);
            World.Type(restore + "Password_Input", "123456");
            Click(restore + "Restore_Button");
            World.Until(() => Find(restore + "Complete_Label") != null);

            // On completion the exit button's label changes to the localized text checked here.
            Assert.Equal(Key(1018095496), Text(restore + "Restore_Exit_Button/Restore_Exit_Button_Label"));
        }
    }
}
