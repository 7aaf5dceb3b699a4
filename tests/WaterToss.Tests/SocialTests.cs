using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Melvezo;
using Parse;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    /// <summary>
    /// The social jobs through the booted game and the player's clicks: friends, hearts and permits,
    /// the mailbox, SNS links and sharing, against the server stand-in (another player is made on it
    /// directly, as a second device would).
    /// </summary>
    public class SocialTests
    {
        class Heard : Module
        {
            public readonly List<MessageBase> popups = new List<MessageBase>();
            public readonly List<SNSController.Linked> linked = new List<SNSController.Linked>();
            public readonly List<WelsaRaController.LoginFinished> portalLogins = new List<WelsaRaController.LoginFinished>();
            public readonly List<Person.ProfileLoaded> profiles = new List<Person.ProfileLoaded>();
            public int completed;

            [Handler] void Popup(PopupController.OpenedPopupMessage m) { popups.Add(m.m_popupMsg); }
            [Handler] void Linked(SNSController.Linked m) { linked.Add(m); }
            [Handler] void PortalLogin(WelsaRaController.LoginFinished m) { portalLogins.Add(m); }
            [Handler] void Profile(Person.ProfileLoaded m) { profiles.Add(m); }
            [Handler] void Completed(DelayedRequestController.CompletedAll m) { completed++; }
        }

        static Heard heard;

        /// <summary>A fresh server and save, the game booted and logged in.</summary>
        static void Start()
        {
            CloudFunctions.Reset();
            Model.GameInfo.Clear();
            Model.UserInfo = new UserInfo();
            Model.ServerInfo = new ServerInfo();
            World.StartGame();
            heard = new Heard();
            GameSystem.RegisterModule(heard);
            // The title loads the game's scenes (the social panels with them), then opens the map, as
            // its last step does.
            Until(() => GameSystem.FindModule<LoadingController>().IsLoadedStages, 3600);
            GameSystem.FindModule<ModeController>().Switch(ModeController.State.Map);
            GameSystem.Dispatch(new LoginController.RequestLogin());
            Until(() => GameSystem.FindModule<LoginController>().IsLoggedIn);
        }

        /// <summary>Logged in and named, so no name prompt stands in front of the other popups.</summary>
        static void StartNamed()
        {
            Start();
            GameSystem.Dispatch(new ParseController.RequestQueryChangeNickname { nickname = "Bea" });
            Until(() => Model.UserInfo.MyMe.Name == "Bea");
        }

        static void Until(Func<bool> done, int frames = 600)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                World.Frames(1);
                Thread.Sleep(1);
            }
            Assert.True(done());
        }

        static void Click(string path) { EngineLoop.Commands["click"](path); }

        static void Type(string path, string text) { EngineLoop.Commands["type"](path + " " + text); }

        static T Popup<T>() where T : MessageBase
        {
            Until(() => heard.popups.OfType<T>().Any());
            return heard.popups.OfType<T>().Last();
        }

        /// <summary>Another player on the server, named; the stand-in's session is back on ours after.</summary>
        static string OtherPlayer(string name)
        {
            var user = (ParseUser)CloudFunctions.Call("RegisterUser", new Dictionary<string, object> { ["DeviceId"] = name, ["Password"] = name })["Result"];
            CloudFunctions.Call("ChangeNickname", new Dictionary<string, object> { ["Nickname"] = name });
            Back();
            return (string)user["Id"];
        }

        /// <summary>A call made on the server as the other player.</summary>
        static Dictionary<string, object> As(string name, string function, Dictionary<string, object> p)
        {
            CloudFunctions.Call("PreLogin", new Dictionary<string, object> { ["DeviceId"] = name, ["Password"] = name });
            var reply = CloudFunctions.Call(function, p);
            Back();
            return reply;
        }

        static void Back()
        {
            string device = Model.UserInfo.DeviceId;
            CloudFunctions.Call("PreLogin", new Dictionary<string, object> { ["DeviceId"] = device, ["Password"] = device });
        }

        const string SendTicket = "UIRoot/SendTicketUI_Panel/";
        const string Friend = "UIRoot/FriendUI_Panel/";
        const string Mailbox = "UIRoot/TicketUI_Panel/";

        static void OpenSendTicket()
        {
            GameSystem.Dispatch(new SendTicketUIController.OpenSendTicketUI());
            Until(() => UIELayerManager.GetVisible("SendTicketUI"));
            World.Frames(60);
        }

        /// <summary>From the send-ticket list to the friend list, and a friend added there by code.</summary>
        static void AddFriend(string code)
        {
            OpenSendTicket();
            Click(SendTicket + "AddFriend_Button");
            Until(() => UIELayerManager.GetVisible("FriendUI"));
            World.Frames(60);
            Type(Friend + "SearchFriend_Input", code);
            Click(Friend + "AddFriend_Button");
            Until(() => Model.UserInfo.FindFriend(code) != null);
        }

        static string Cell(string grid, int row, string child)
        {
            return grid + "/" + row.ToString("0000") + "/" + child;
        }

        static string Label(string path)
        {
            return GameObject.Find(path).GetComponent<UILabel>().text;
        }

        /// <summary>The row of the list whose name label reads name.</summary>
        static int Row(string grid, string name)
        {
            Transform g = GameObject.Find(grid).transform;
            for (int i = 0; i < g.childCount; i++)
            {
                var label = g.GetChild(i).Find("Name_Label");
                if (label != null && label.gameObject.activeInHierarchy && label.GetComponent<UILabel>().text == name)
                    return int.Parse(g.GetChild(i).name);
            }
            return -1;
        }

        const string FriendGrid = Friend + "FriendList_ScrollView/FriendList_Grid";
        const string SendTicketGrid = SendTicket + "SendTicketList_ScrollView/SendTicketList_Grid";
        const string MailGrid = Mailbox + "TicketList_ScrollView/TicketList_Grid";

        static void RemoveFromList(string name)
        {
            Click(Cell(FriendGrid, Row(FriendGrid, name), "RemoveFriend_Button"));
            Popup<FriendUIController.AskRemoveFriendPopup>();
            World.Frames(30);
            Click("UIRoot/Popup_Panel/Popup_Window/Yes_Button");
            Until(() => Row(FriendGrid, name) < 0);
        }

        /// <summary>Back from the friend list to the send-ticket list, and that closed (its requests go out).</summary>
        static void CloseFriendPanels()
        {
            Click(Friend + "TicketCount_Button");
            Until(() => UIELayerManager.GetVisible("SendTicketUI") && !UIELayerManager.GetVisible("FriendUI"));
            World.Frames(60);
            Click(SendTicket + "Exit_Button");
            Until(() => heard.completed > 0);
        }

        [Fact]
        public void J49_removal_waits_in_the_batch_until_the_panel_closes_and_a_facebook_friend_is_ignored_instead()
        {
            StartNamed();
            string ann = OtherPlayer("Ann"), cid = OtherPlayer("Cid");
            AddFriend(ann);
            Type(Friend + "SearchFriend_Input", cid);
            Click(Friend + "AddFriend_Button");
            Until(() => Model.UserInfo.FindFriend(cid) != null);
            Model.UserInfo.FacebookFriends.Add(cid);
            World.Frames(5);

            RemoveFromList("Ann");
            RemoveFromList("Cid");

            // Out of the list at once, but nothing has gone to the server yet.
            Assert.Contains(ann, Model.UserInfo.MyMe.friendIds);
            Assert.Empty(Model.UserInfo.MyMe.ignoredFriendIds);

            CloseFriendPanels();

            Assert.DoesNotContain(ann, Model.UserInfo.MyMe.friendIds);
            Assert.Contains(cid, Model.UserInfo.MyMe.friendIds);
            Assert.Equal(new[] { cid }, Model.UserInfo.MyMe.ignoredFriendIds);
            Assert.DoesNotContain(Model.UserInfo.ActiveFriends, p => p.Id == cid);

            // The list opened again a while later refreshes the persons from the server.
            Model.ServerInfo.LastRefreshStatusTime = DateTime.MinValue;
            OpenSendTicket();
            Until(() => !Model.UserInfo.ActiveFriends.Any(p => p.Id == ann));
        }

        [Fact]
        public void J49_a_friend_waiting_for_removal_is_kept_when_added_again()
        {
            StartNamed();
            string ann = OtherPlayer("Ann");
            AddFriend(ann);
            World.Frames(5);
            RemoveFromList("Ann");

            Type(Friend + "SearchFriend_Input", ann);
            Click(Friend + "AddFriend_Button");
            World.Frames(5);
            CloseFriendPanels();

            Assert.Contains(ann, Model.UserInfo.MyMe.friendIds);
            Assert.Contains(Model.UserInfo.ActiveFriends, p => p.Id == ann);
        }

        [Fact]
        public void J50_a_heart_sent_from_the_list_reaches_the_friend_when_the_list_closes()
        {
            StartNamed();
            string ann = OtherPlayer("Ann");
            AddFriend(ann);
            Click(Friend + "TicketCount_Button");
            Until(() => UIELayerManager.GetVisible("SendTicketUI"));
            World.Frames(60);

            Click(Cell(SendTicketGrid, Row(SendTicketGrid, "Ann"), "SendTicket_Button"));
            Assert.Contains(GameSystem.FindModule<DelayedRequestController>().RelatedHearts, p => p.Id == ann);
            Assert.True(GameObject.Find(Cell(SendTicketGrid, Row(SendTicketGrid, "Ann"), "Stamp_Sprite")) != null);
            Click(SendTicket + "Exit_Button");
            Until(() => heard.completed > 0);

            Assert.True(Model.UserInfo.GetHeartSentTime(ann) > DateTime.UtcNow.AddMinutes(-1));
            var mails = (System.Collections.IList)As("Ann", "QueryStatusEx", new Dictionary<string, object>())["Mails"];
            Assert.Equal(1, mails.Count);
            Assert.Equal("heart", ((ParseObject)mails[0])["Type"]);
        }

        [Theory]
        [InlineData(100, 1340)]
        [InlineData(1439, 1)]
        [InlineData(1440, 0)]
        public void J50_a_heart_to_the_same_friend_waits_a_day(int minutesAgo, int minutesLeft)
        {
            StartNamed();
            string ann = OtherPlayer("Ann");
            AddFriend(ann);
            Click(Friend + "TicketCount_Button");
            Until(() => UIELayerManager.GetVisible("SendTicketUI"));
            World.Frames(60);
            // As if the status refresh brought a heart sent from another device while the list is open.
            Model.UserInfo.MyMe.heartSentTimeById[ann] = DateTime.UtcNow.AddMinutes(-minutesAgo).AddSeconds(-1);

            Click(Cell(SendTicketGrid, Row(SendTicketGrid, "Ann"), "SendTicket_Button"));

            bool queued = GameSystem.FindModule<DelayedRequestController>().RelatedHearts.Any(p => p.Id == ann);
            Assert.Equal(minutesLeft == 0, queued);
            if (minutesLeft > 0)
                Assert.Equal(minutesLeft, Popup<SendTicketUIController.IsNotValidGiveTimePopup>().restTime);
        }

        /// <summary>Waits for the popup of that message and presses its Yes or No (the modal window for YesNo popups).</summary>
        static void Answer<T>(bool yes, string window = "Popup_Window") where T : MessageBase
        {
            Popup<T>();
            World.Frames(30);
            Click("UIRoot/Popup_Panel/" + window + "/" + (yes ? "Yes_Button" : "No_Button"));
            World.Frames(30);
        }

        /// <summary>The mailbox opened from the map a little while after the last status refresh (a manual
        /// refresh may run, the periodic one not yet), its mails in.</summary>
        static void OpenMailbox(int mails)
        {
            Model.ServerInfo.LastRefreshStatusTime = DateTime.UtcNow.AddSeconds(-Model.ServerInfo.ManualRefreshInterval - 1);
            GameSystem.Dispatch(new SlidingPanelUIController.OpenPanel { panelName = "TicketUI" });
            Until(() => Model.UserInfo.MailCount == mails && GameObject.Find(MailGrid) != null && GameObject.Find(MailGrid).transform.childCount == mails);
            World.Frames(30);
        }

        static Dictionary<string, object> Ids(params string[] ids)
        {
            return new Dictionary<string, object> { ["Ids"] = ids.Cast<object>().ToList() };
        }

        [Fact]
        public void J51_taking_a_heart_from_a_stranger_answers_with_friendship_and_empties_the_mailbox()
        {
            StartNamed();
            string ann = OtherPlayer("Ann");
            As("Ann", "SendHearts", Ids(Model.UserInfo.MyId));
            OpenMailbox(1);

            Assert.Equal("HeartMail", Model.UserInfo.Mails[0].GetType().Name);
            Click(Mailbox + "TakeAll_Button");
            Click(Mailbox + "Accept_Button");
            Assert.Equal(1, Popup<MailUIController.IsTakeMessagesPopup>().takeCount);
            Answer<MailUIController.IsTakeMessagesPopup>(true);
            Assert.Equal("Ann", Popup<MailUIController.TicketAutoResponsePopup>().message);
            Answer<MailUIController.TicketAutoResponsePopup>(true, "Modal_Window");

            Until(() => Model.UserInfo.MailCount == 0 && !UIELayerManager.GetVisible("TicketUI"));
            Assert.Contains(ann, Model.UserInfo.MyMe.friendIds);
            Assert.Equal(0, ((System.Collections.IList)CloudFunctions.Call("QueryStatusEx", new Dictionary<string, object>())["Mails"]).Count);
        }

        [Fact]
        public void J51_a_friends_mail_is_taken_without_asking_and_a_declined_stranger_is_ignored()
        {
            StartNamed();
            string ann = OtherPlayer("Ann"), bob = OtherPlayer("Bob");
            AddFriend(bob);
            Click(Friend + "Exit_Button");
            Until(() => !UIELayerManager.GetVisible("FriendUI"));
            As("Ann", "SendHearts", Ids(Model.UserInfo.MyId));
            As("Bob", "SendHearts", Ids(Model.UserInfo.MyId));
            OpenMailbox(2);

            Click(Mailbox + "TakeAll_Button");
            Click(Mailbox + "Accept_Button");
            Answer<MailUIController.IsTakeMessagesPopup>(true);
            Answer<MailUIController.TicketAutoResponsePopup>(false, "Modal_Window");

            Until(() => Model.UserInfo.MailCount == 0);
            Assert.Single(heard.popups.OfType<MailUIController.TicketAutoResponsePopup>());
            Assert.Equal(new[] { ann }, Model.UserInfo.MyMe.ignoredFriendIds);
            Assert.DoesNotContain(ann, Model.UserInfo.MyMe.friendIds);
        }

        [Fact]
        public void J49_a_friend_added_by_code_joins_the_friend_list()
        {
            Start();
            string code = OtherPlayer("Ann");

            AddFriend(code);
            World.Frames(5);

            Assert.Contains(Model.UserInfo.ActiveFriends, p => p.Id == code);
            Assert.Equal("Ann", Label(Cell(Friend + "FriendList_ScrollView/FriendList_Grid", 0, "Name_Label")));
            Assert.Equal(string.Empty, GameObject.Find(Friend + "SearchFriend_Input").GetComponent<UIInput>().value);
        }
    }
}
