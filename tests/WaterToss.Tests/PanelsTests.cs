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
        class Heard : Module
        {
            public readonly List<MessageBase> all = new List<MessageBase>();
            [Handler] void A(PurchaseItemUIController.FinishPurchaseItemPopup m) { all.Add(m); }
            [Handler] void B(PurchaseItemUIController.FinishPurchaseHeartPopup m) { all.Add(m); }
            [Handler] void C(PurchaseItemUIController.FinishPurchaseCashPopup m) { all.Add(m); }
            [Handler] void D(PopupController.NotLoggedIn m) { all.Add(m); }
            public List<T> Of<T>() { return all.OfType<T>().ToList(); }
        }

        static Heard heard;

        /// <summary>A fresh player on a fresh server; the game's scenes loaded and the map shown.</summary>
        static void ToMap(bool logIn = true)
        {
            CloudFunctions.Reset();
            GoogleIAB.Reset();
            Model.GameInfo.Clear();
            Model.UserInfo = new UserInfo();
            Model.ServerInfo = new ServerInfo();
            Model.ShopInfo.itemInfoMap.Clear();
            World.StartGame();
            heard = new Heard();
            GameSystem.RegisterModule(heard);
            if (logIn)
            {
                GameSystem.Dispatch(new LoginController.RequestLogin());
                Until(() => GameSystem.FindModule<LoginController>().IsLoggedIn);
            }
            GameSystem.FindModule<LoadingController>().StartLoad();
            Until(() => GameSystem.FindModule<SettingUIController>() != null);
            GameSystem.FindModule<ModeController>().Switch(ModeController.State.Map);
            World.Frames(60);
        }

        /// <summary>Cloud and billing answers come on a later frame: runs frames until done.</summary>
        static void Until(Func<bool> done, int frames = 600)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                World.Frames(1);
                Thread.Sleep(1);
            }
            Assert.True(done());
        }

        static void Click(string path) { EngineLoop.Commands["click"](path); World.Frames(30); }
        static void Type(string path, string text) { EngineLoop.Commands["type"](path + " " + text); }
        static bool Shown(string layer) { return UIELayerManager.GetVisible(layer); }
        static GameObject Find(string path) { return GameObject.Find(path); }
        static string Text(string path) { return Find(path).GetComponent<UILabel>().text; }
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
            GameSystem.Dispatch(new PurchaseItemUIController.RequestOpen { shopItemInfo = Model.ShopInfo.itemInfoMap[itemId] });
            World.Frames(60);
        }

        const string Popup = "UIRoot/PurchaseItemUI_Panel/Window/";

        /// <summary>The panel's exit button; its slide-out ends with the layer hidden.</summary>
        static void Close(string layer)
        {
            Click("UIRoot/" + layer + "_Panel/Window/Exit_Button");
            Until(() => !Shown(layer));
        }

        [Fact]
        public void J42_the_map_heart_button_opens_the_heart_and_the_purchase_ends_in_the_servers_answer()
        {
            ToMap();
            Shop(("heart", "heart", "cash", 1f, 0, null));
            int gems = Model.GameInfo.gem;

            Click("UIRoot/Map_Panel/HeartBuy_Button");
            Assert.True(Shown("PurchaseItemUI"));
            Assert.Equal("heart name", Text(Popup + "ItemTitle_Label"));
            Click(Popup + "Purchase_Button");
            Until(() => heard.Of<PurchaseItemUIController.FinishPurchaseHeartPopup>().Count > 0);

            // The server stand-in keeps no cash, so it refuses (-1): the heart popup reports it.
            var result = heard.Of<PurchaseItemUIController.FinishPurchaseHeartPopup>().Single();
            Assert.False(result.success);
            Assert.True(result.full);
            Assert.Equal(gems, Model.GameInfo.gem);
        }

        [Fact]
        public void J43_the_shop_fills_its_three_tabs_from_the_catalogue_and_shows_the_default_banner()
        {
            ToMap();
            Shop(("pack1", "magnet", "cash", 30f, 1, null), ("pack2", "vortex", "cash", 40f, 1, null),
                 ("gem10", "cash", "google", 0.99f, 0, "gem_10"), ("clock", "clock", "mileage", 500f, 2, null));
            Model.GameInfo.gem = 1234;

            Click("UIRoot/Map_Panel/Shop_Button");
            World.Frames(60);

            const string shop = "UIRoot/ShopUI_Panel/Window/";
            Assert.True(Shown("ShopUI"));
            Assert.Equal(2, Find(shop + "PremiumContents/Premium_Panel/Premium_Grid").transform.childCount);
            Assert.Equal("1,234", Text(shop + "MyGemCount_Label"));
            Assert.Equal("DefaultBanner_EN", Find(shop + "Banner_Texture").GetComponent<UITexture>().mainTexture.name);
            // The first tab is the one shown once the panel has slid in.
            Assert.NotNull(Find(shop + "PremiumContents"));
            Assert.Null(Find(shop + "CashContents"));

            Close("ShopUI");
        }

        [Fact]
        public void J44_a_gem_item_bought_from_its_shop_cell_is_refused_by_the_server_and_the_gems_stay()
        {
            ToMap();
            Shop(("pack1", "magnet", "cash", 30f, 1, null));
            Model.GameInfo.gem = 100;
            Click("UIRoot/Map_Panel/Shop_Button");
            World.Frames(60);

            Click("UIRoot/ShopUI_Panel/Window/PremiumContents/Premium_Panel/Premium_Grid/0001/Buy_Button");
            Assert.True(Shown("PurchaseItemUI"));
            Click(Popup + "Purchase_Button");
            Until(() => heard.Of<PurchaseItemUIController.FinishPurchaseItemPopup>().Count > 0);

            var result = heard.Of<PurchaseItemUIController.FinishPurchaseItemPopup>().Single();
            Assert.False(result.success);
            Assert.Equal("pack1", result.message);
            Assert.Equal(100, Model.GameInfo.gem);
        }

        [Fact]
        public void J45_gems_for_money_go_to_google_billing_which_answers_unpaid_and_the_popup_reports_the_failure()
        {
            ToMap();
            Shop(("gem10", "cash", "google", 0.99f, 0, "gem_10"));
            World.Frames(30);
            OpenPurchase("gem10");

            Click(Popup + "Purchase_Button");
            Until(() => heard.Of<PurchaseItemUIController.FinishPurchaseCashPopup>().Count > 0);

            var result = heard.Of<PurchaseItemUIController.FinishPurchaseCashPopup>().Single();
            Assert.False(result.success);
            Assert.Equal("gem10", result.productId);
            Assert.Empty(GoogleIAB.Owned);
        }

        [Fact]
        public void Purchase_popup_checks_login_currency_and_costume_before_a_purchase()
        {
            ToMap(logIn: false);
            Shop(("pack1", "magnet", "cash", 1200f, 1, null), ("clock", "clock", "mileage", 500f, 2, null), ("9", "costume", "cash", 50f, 1, null));

            // Logged out: the button is off and the reason is shown.
            OpenPurchase("pack1");
            Assert.False(Find(Popup + "Purchase_Button").GetComponent<UIEButtonForm>().isTurnOff);
            Assert.Equal(Key(708657833), Text(Popup + "FailedReason_Label"));
            Close("PurchaseItemUI");

            GameSystem.Dispatch(new LoginController.RequestLogin());
            Until(() => GameSystem.FindModule<LoginController>().IsLoggedIn);
            Shop(("pack1", "magnet", "cash", 1200f, 1, null), ("clock", "clock", "mileage", 500f, 2, null), ("9", "costume", "cash", 50f, 1, null));

            // Gems: the gem sign and the grouped price. Mileage: the mileage unit, no gem sign.
            OpenPurchase("pack1");
            Assert.True(Find(Popup + "Purchase_Button").GetComponent<UIEButtonForm>().isTurnOff);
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
    }
}
