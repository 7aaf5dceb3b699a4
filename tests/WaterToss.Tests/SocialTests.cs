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
            // The social panels come with UIPanel_Friend and UIPanel_Setting, which the loading loads.
            Until(() => GameSystem.FindModule<SendTicketUIController>() != null && GameSystem.FindModule<SNSUIController>() != null);
            GameSystem.Dispatch(new LoginController.RequestLogin());
            Until(() => GameSystem.FindModule<LoginController>().IsLoggedIn);
        }

        static void Until(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++)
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
