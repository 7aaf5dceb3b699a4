/*
 * Drives the game's social features end to end: each test resets the CloudFunctions server and the
 * model, boots the game, and then acts through UI clicks, dispatched messages or direct server
 * calls. A private Heard module records the popups and results the game dispatches, and the
 * helpers poll those lists and the scene through World.Until. Other players are registered on the
 * same server, and each server call made on their behalf is followed by Back, which logs the
 * session in again with this device's id. Many social requests are held in a batch and reach the
 * server only when their panel closes, and the assertions check that timing.
 */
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
        /// <summary>
        /// Collects the messages these tests wait for. Each handler only appends to a list or bumps
        /// a counter, so a test can poll for a message after it has been dispatched and read its
        /// fields.
        /// </summary>
        class Heard : Module
        {
            public readonly List<MessageBase> popups = new List<MessageBase>();
            public readonly List<SNSController.Linked> linked = new List<SNSController.Linked>();
            public readonly List<WelsaRaController.LoginFinished> portalLogins = new List<WelsaRaController.LoginFinished>();
            public readonly List<Person.ProfileLoaded> profiles = new List<Person.ProfileLoaded>();
            /// <summary>
            /// Counts DelayedRequestController.CompletedAll messages, meaning a batch of held
            /// requests has finished. A test that closes panels a second time resets it to zero
            /// first.
            /// </summary>
            public int completed;

            [Handler] void Popup(PopupController.OpenedPopupMessage m) { popups.Add(m.m_popupMsg); }
            [Handler] void Linked(SNSController.Linked m) { linked.Add(m); }
            [Handler] void PortalLogin(WelsaRaController.LoginFinished m) { portalLogins.Add(m); }
            [Handler] void Profile(Person.ProfileLoaded m) { profiles.Add(m); }
            [Handler] void Completed(DelayedRequestController.CompletedAll m) { completed++; }
        }

        /// <summary>
        /// Start replaces this with a new module, so each test sees only its own messages.
        /// </summary>
        static Heard heard;

        /// <summary>A fresh server and save, the game booted and logged in.</summary>
        static void Start()
        {
            // The server, saved game info and user and server models are emptied before the game
            // starts, so no friends, mails or name carry over from the previous test.
            CloudFunctions.Reset();
            Model.GameInfo.Clear();
            Model.UserInfo = new UserInfo();
            Model.ServerInfo = new ServerInfo();
            World.StartGame();
            heard = new Heard();
            // It is registered before the map and login waits, so popups and results raised during
            // boot are recorded too.
            GameSystem.RegisterModule(heard);
            // The title loads the game's scenes (the social panels with them), then opens the map as
            // its last step.
            World.UntilMap();
            // The login is requested only after the map is open, and Start returns only once the
            // LoginController reports it is logged in.
            GameSystem.Dispatch(new LoginController.RequestLogin());
            World.Until(() => GameSystem.FindModule<LoginController>().IsLoggedIn);
        }

        /// <summary>Logged in and named, so no name prompt stands in front of the other popups.</summary>
        static void StartNamed()
        {
            Start();
            // The rename goes through the game's own request, and the wait ends when the model
            // holds the new name.
            GameSystem.Dispatch(new ParseController.RequestQueryChangeNickname { nickname = "Bea" });
            World.Until(() => Model.UserInfo.MyMe.Name == "Bea");
        }




        /// <summary>
        /// Waits until any popup of type T has been recorded, then returns the latest. If an
        /// earlier popup of the same type is already in the list, the wait ends at once, so a
        /// second call only sees a new popup after one has been dispatched.
        /// </summary>
        static T Popup<T>() where T : MessageBase
        {
            World.Until(() => heard.popups.OfType<T>().Any());
            return heard.popups.OfType<T>().Last();
        }

        /// <summary>Another player on the server, named; the stand-in's session is back on ours after.</summary>
        static string OtherPlayer(string name)
        {
            // RegisterUser makes a player whose device id and password are both the given name,
            // and switches the server session to that player. The following ChangeNickname
            // therefore names the new player, not us.
            var user = (ParseUser)CloudFunctions.Call("RegisterUser", new Dictionary<string, object> { ["DeviceId"] = name, ["Password"] = name })["Result"];
            CloudFunctions.Call("ChangeNickname", new Dictionary<string, object> { ["Nickname"] = name });
            // The session has to return to our own player before the test continues, or later
            // server calls would run as the other player.
            Back();
            // The returned Id serves as the friend code typed into the search field.
            return (string)user["Id"];
        }

        /// <summary>A call made on the server as the other player.</summary>
        static Dictionary<string, object> As(string name, string function, Dictionary<string, object> p)
        {
            // Logs in with the name as both device id and password, which only works for a player
            // made earlier by OtherPlayer with that name.
            CloudFunctions.Call("PreLogin", new Dictionary<string, object> { ["DeviceId"] = name, ["Password"] = name });
            var reply = CloudFunctions.Call(function, p);
            Back();
            return reply;
        }

        static void Back()
        {
            // Our player is logged in again with its device id as both id and password, matching
            // how the game's own account is keyed.
            string device = Model.UserInfo.DeviceId;
            CloudFunctions.Call("PreLogin", new Dictionary<string, object> { ["DeviceId"] = device, ["Password"] = device });
        }

        const string SendTicket = "UIRoot/SendTicketUI_Panel/";
        const string Friend = "UIRoot/FriendUI_Panel/";
        const string Mailbox = "UIRoot/TicketUI_Panel/";

        static void OpenSendTicket()
        {
            World.Click("UIRoot/Map_Panel/Friend_Button");
            World.Until(() => UIELayerManager.GetVisible("SendTicketUI"));
            World.Frames(60);
        }

        /// <summary>From the send-ticket list to the friend list, and a friend added there by code.</summary>
        static void AddFriend(string code)
        {
            OpenSendTicket();
            World.Click(SendTicket + "AddFriend_Button");
            World.Until(() => UIELayerManager.GetVisible("FriendUI"));
            World.Frames(60);
            World.Type(Friend + "SearchFriend_Input", code);
            World.Click(Friend + "AddFriend_Button");
            World.Until(() => Model.UserInfo.FindFriend(code) != null);
        }

        /// <summary>
        /// Builds a list cell's path, with the row number zero-padded to four digits. For example,
        /// grid G, row 3 and child "Name_Label" give "G/0003/Name_Label".
        /// </summary>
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
            // Scans the grid's children for an active Name_Label with the given text and returns
            // that child's name as a number. A label on a hidden cell is skipped, and -1 means no
            // visible row carries the name.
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

        /// <summary>
        /// Presses the row's remove button, confirms the question popup, and waits until the name
        /// is gone from the visible list. The server is not asked yet.
        /// </summary>
        static void RemoveFromList(string name)
        {
            World.Click(Cell(FriendGrid, Row(FriendGrid, name), "RemoveFriend_Button"));
            Popup<FriendUIController.AskRemoveFriendPopup>();
            World.Frames(30);
            World.Click("UIRoot/Popup_Panel/Popup_Window/Yes_Button");
            World.Until(() => Row(FriendGrid, name) < 0);
        }

        /// <summary>Back from the friend list to the send-ticket list, and that closed (its requests go out).</summary>
        static void CloseFriendPanels()
        {
            // The ticket-count button leads back from the friend list to the send-ticket list. Its
            // Exit_Button then closes that list, and the held requests are sent, which the
            // completed counter shows.
            World.Click(Friend + "TicketCount_Button");
            World.Until(() => UIELayerManager.GetVisible("SendTicketUI") && !UIELayerManager.GetVisible("FriendUI"));
            World.Frames(60);
            World.Click(SendTicket + "Exit_Button");
            World.Until(() => heard.completed > 0);
        }

        [Fact]
        public void Removal_waits_in_the_batch_until_the_panel_closes_and_a_facebook_friend_is_ignored_instead()
        {
            StartNamed();
            // Two other players are made, and both are added as friends from the same friend list.
            string ann = OtherPlayer("Ann"), cid = OtherPlayer("Cid");
            AddFriend(ann);
            World.Type(Friend + "SearchFriend_Input", cid);
            World.Click(Friend + "AddFriend_Button");
            World.Until(() => Model.UserInfo.FindFriend(cid) != null);
            // Marking the second player as a Facebook friend changes how the later removal is
            // handled.
            Model.UserInfo.FacebookFriends.Add(cid);
            World.Frames(5);

            // Both rows are removed in the open panel, so both removals wait in the same batch.
            RemoveFromList("Ann");
            RemoveFromList("Cid");

            // Out of the list at once, but nothing has gone to the server yet.
            Assert.Contains(ann, Model.UserInfo.MyMe.friendIds);
            Assert.Empty(Model.UserInfo.MyMe.ignoredFriendIds);

            // Only closing the panels sends the batch.
            CloseFriendPanels();

            // The ordinary friend leaves friendIds. The Facebook friend stays in friendIds but is
            // added to ignoredFriendIds, and neither remains among the active friends.
            Assert.DoesNotContain(ann, Model.UserInfo.MyMe.friendIds);
            Assert.Contains(cid, Model.UserInfo.MyMe.friendIds);
            Assert.Equal(new[] { cid }, Model.UserInfo.MyMe.ignoredFriendIds);
            Assert.DoesNotContain(Model.UserInfo.ActiveFriends, p => p.Id == cid);
            Assert.Null(Model.UserInfo.FindFriend(ann));
            Assert.DoesNotContain(Model.UserInfo.ActiveFriends, p => p.Id == ann);
        }

        [Fact]
        public void A_friend_waiting_for_removal_is_kept_when_added_again()
        {
            StartNamed();
            string ann = OtherPlayer("Ann");
            AddFriend(ann);
            World.Frames(5);
            RemoveFromList("Ann");

            // Adding the same code back while the removal is still waiting in the batch must
            // cancel it.
            World.Type(Friend + "SearchFriend_Input", ann);
            World.Click(Friend + "AddFriend_Button");
            World.Frames(5);
            CloseFriendPanels();

            // After the batch goes out, the friend is still listed on the player and among the
            // active friends.
            Assert.Contains(ann, Model.UserInfo.MyMe.friendIds);
            Assert.Contains(Model.UserInfo.ActiveFriends, p => p.Id == ann);
        }

        [Fact]
        public void A_heart_sent_from_the_list_reaches_the_friend_when_the_list_closes()
        {
            StartNamed();
            string ann = OtherPlayer("Ann");
            AddFriend(ann);
            // The ticket-count button returns to the send-ticket list, where hearts are sent.
            World.Click(Friend + "TicketCount_Button");
            World.Until(() => UIELayerManager.GetVisible("SendTicketUI"));
            World.Frames(60);

            // The click only queues the heart in the DelayedRequestController and stamps the row.
            // Nothing has been sent yet.
            World.Click(Cell(SendTicketGrid, Row(SendTicketGrid, "Ann"), "SendTicket_Button"));
            Assert.Contains(GameSystem.FindModule<DelayedRequestController>().RelatedHearts, p => p.Id == ann);
            Assert.True(GameObject.Find(Cell(SendTicketGrid, Row(SendTicketGrid, "Ann"), "Stamp_Sprite")) != null);
            World.Click(SendTicket + "Exit_Button");
            World.Until(() => heard.completed > 0);

            // After the list closes, the send time is recorded within the last minute, and the
            // other player's mailbox holds exactly one mail of type "heart".
            Assert.True(Model.UserInfo.GetHeartSentTime(ann) > DateTime.UtcNow.AddMinutes(-1));
            var mails = (System.Collections.IList)As("Ann", "QueryStatusEx", new Dictionary<string, object>())["Mails"];
            Assert.Equal(1, mails.Count);
            Assert.Equal("heart", ((ParseObject)mails[0])["Type"]);
        }

        [Fact]
        public void A_ticket_request_from_the_list_reaches_the_friend_when_the_list_closes()
        {
            StartNamed();
            string ann = OtherPlayer("Ann");
            AddFriend(ann);
            // The first closing already bumped the completed counter, so it is set back to zero to
            // make the next wait meaningful.
            CloseFriendPanels();
            World.Until(() => !UIELayerManager.GetVisible("SendTicketUI"));
            heard.completed = 0;
            // What the ticket gate sends to ask friends for a pass.
            GameSystem.Dispatch(new SendTicketUIController.OpenSendTicketUI { type = SendTicketUIController.Type.Permits, PermitedUIDcodeList = new List<object>() });
            World.Until(() => UIELayerManager.GetVisible("SendTicketUI"));
            World.Frames(60);

            // The request button queues a permit request, which goes out when Exit_Button closes
            // the list.
            World.Click(Cell(SendTicketGrid, Row(SendTicketGrid, "Ann"), "RequestTicket_Button"));
            World.Click(SendTicket + "Exit_Button");
            World.Until(() => heard.completed > 0);

            // The other player's mailbox holds exactly one mail, of type "permitRequest".
            var mails = (System.Collections.IList)As("Ann", "QueryStatusEx", new Dictionary<string, object>())["Mails"];
            Assert.Equal(1, mails.Count);
            Assert.Equal("permitRequest", ((ParseObject)mails[0])["Type"]);
        }

        [Fact]
        public void A_friends_answer_to_a_permit_request_fills_a_slot_of_the_ticket_gate()
        {
            Start();
            string ann = OtherPlayer("Ann");
            AddFriend(ann);
            CloseFriendPanels();
            // At the gate after stage 8, with the server's permit item; Ann is asked and answers.
            Model.GameInfo.ForceSetNextStage(9);
            var permit = new ParseObject("ShopItem");
            permit["Id"] = ShopInfo.ITEM_TICKET;
            permit["Price"] = 5f;
            Model.ShopInfo.SetShopInfoFromParse(new List<ParseObject> { permit });
            // The request is made on the server as our player, since the session was switched
            // back. The other player then reads the first mail and uses it, which records the
            // answer.
            CloudFunctions.Call("RequestPermits", new Dictionary<string, object> { ["Ids"] = new List<object> { ann }, ["MaxCount"] = 3L });
            var mail = (ParseObject)((System.Collections.IList)As("Ann", "QueryStatusEx", new Dictionary<string, object>())["Mails"])[0];
            As("Ann", "UseMessages", new Dictionary<string, object> { ["MessageIds"] = new List<object> { mail.ObjectId } });

            // Querying the stage's permits opens the gate, and its first permit slot should show
            // the answering friend's name.
            GameSystem.Dispatch(new ParseController.QueryStagePermit { stageIndex = 8 });
            World.Until(() => UIELayerManager.GetVisible("NeedTicketUI"));
            World.Frames(90);

            Assert.Equal("Ann", Label("UIRoot/NeedTicketUI_Panel/Window/DescriptionPermit_1st_Id_Label"));
        }

        /// <summary>
        /// The heart's send time is set to minutesAgo minutes and one more second in the past. With
        /// 100, 1440 − 100 = 1340 minutes remain. With 1439, 1 minute remains. With 1440, the day
        /// is over and the heart is queued instead of refused.
        /// </summary>
        [Theory]
        [InlineData(100, 1340)]
        [InlineData(1439, 1)]
        [InlineData(1440, 0)]
        public void A_heart_to_the_same_friend_waits_a_day(int minutesAgo, int minutesLeft)
        {
            StartNamed();
            string ann = OtherPlayer("Ann");
            AddFriend(ann);
            World.Click(Friend + "TicketCount_Button");
            World.Until(() => UIELayerManager.GetVisible("SendTicketUI"));
            World.Frames(60);
            // As if the status refresh brought a heart sent from another device while the list is open.
            Model.UserInfo.MyMe.heartSentTimeById[ann] = DateTime.UtcNow.AddMinutes(-minutesAgo).AddSeconds(-1);

            World.Click(Cell(SendTicketGrid, Row(SendTicketGrid, "Ann"), "SendTicket_Button"));

            // A heart counts as sent only if it landed in the held batch. When time remains, the
            // refusal popup must report that rest time in minutes.
            bool queued = GameSystem.FindModule<DelayedRequestController>().RelatedHearts.Any(p => p.Id == ann);
            Assert.Equal(minutesLeft == 0, queued);
            if (minutesLeft > 0)
                Assert.Equal(minutesLeft, Popup<SendTicketUIController.IsNotValidGiveTimePopup>().restTime);
        }

        /// <summary>Waits for the popup of that message and presses its Yes or No (the modal window for YesNo popups).</summary>
        static void Answer<T>(bool yes, string window = "Popup_Window") where T : MessageBase
        {
            // Waits for the popup, gives it frames to show, then clicks Yes or No in the named
            // window. The trailing frames let the answer take effect before the caller goes on.
            Popup<T>();
            World.Frames(30);
            World.Click("UIRoot/Popup_Panel/" + window + "/" + (yes ? "Yes_Button" : "No_Button"));
            World.Frames(30);
        }

        /// <summary>The mailbox opened from the map a little while after the last status refresh (a manual
        /// refresh may run, the periodic one not yet), its mails in.</summary>
        static void OpenMailbox(int mails)
        {
            // The last refresh is set one second further back than ManualRefreshInterval. For
            // example, with an interval of 60 it is 61 seconds ago, so opening the mailbox may
            // refresh and fetch the mails.
            Model.ServerInfo.LastRefreshStatusTime = DateTime.UtcNow.AddSeconds(-Model.ServerInfo.ManualRefreshInterval - 1);
            // What the map's mail button sends (it shows once the HUD sees mail).
            GameSystem.Dispatch(new SlidingPanelUIController.OpenPanel { panelName = "TicketUI" });
            // The wait needs both the model's mail count and one grid row per mail.
            World.Until(() => Model.UserInfo.MailCount == mails && GameObject.Find(MailGrid) != null && GameObject.Find(MailGrid).transform.childCount == mails);
            World.Frames(30);
        }

        static Dictionary<string, object> Ids(params string[] ids)
        {
            // Server parameters take a List<object>, so the id strings are cast element by
            // element.
            return new Dictionary<string, object> { ["Ids"] = ids.Cast<object>().ToList() };
        }

        [Fact]
        public void Taking_a_heart_from_a_stranger_answers_with_friendship_and_empties_the_mailbox()
        {
            StartNamed();
            string ann = OtherPlayer("Ann");
            // The other player sends a heart to our id, which leaves one mail in our mailbox on
            // the server.
            As("Ann", "SendHearts", Ids(Model.UserInfo.MyId));
            OpenMailbox(1);

            Assert.Equal("HeartMail", Model.UserInfo.Mails[0].GetType().Name);
            // TakeAll selects every mail, and Accept asks to take them. The confirmation reports
            // how many mails will be taken.
            World.Click(Mailbox + "TakeAll_Button");
            World.Click(Mailbox + "Accept_Button");
            Assert.Equal(1, Popup<MailUIController.IsTakeMessagesPopup>().takeCount);
            Answer<MailUIController.IsTakeMessagesPopup>(true);
            // The sender is not a friend, so taking the heart asks whether to answer with
            // friendship. The popup names the sender, and it is answered in Modal_Window.
            Assert.Equal("Ann", Popup<MailUIController.TicketAutoResponsePopup>().message);
            Answer<MailUIController.TicketAutoResponsePopup>(true, "Modal_Window");

            World.Until(() => Model.UserInfo.MailCount == 0 && !UIELayerManager.GetVisible("TicketUI"));
            Assert.Contains(ann, Model.UserInfo.MyMe.friendIds);
            // This query runs as our player, and it shows the server mailbox is empty too.
            Assert.Equal(0, ((System.Collections.IList)CloudFunctions.Call("QueryStatusEx", new Dictionary<string, object>())["Mails"]).Count);
        }

        [Fact]
        public void A_friends_mail_is_taken_without_asking_and_a_declined_stranger_is_ignored()
        {
            StartNamed();
            string ann = OtherPlayer("Ann"), bob = OtherPlayer("Bob");
            // Only the second player becomes a friend. The friend panel is closed with its own
            // Exit_Button, without waiting for a batch.
            AddFriend(bob);
            World.Click(Friend + "Exit_Button");
            World.Until(() => !UIELayerManager.GetVisible("FriendUI"));
            As("Ann", "SendHearts", Ids(Model.UserInfo.MyId));
            As("Bob", "SendHearts", Ids(Model.UserInfo.MyId));
            OpenMailbox(2);

            World.Click(Mailbox + "TakeAll_Button");
            World.Click(Mailbox + "Accept_Button");
            Answer<MailUIController.IsTakeMessagesPopup>(true);
            // Declining the auto-response for the stranger puts them on the ignore list.
            Answer<MailUIController.TicketAutoResponsePopup>(false, "Modal_Window");

            World.Until(() => Model.UserInfo.MailCount == 0);
            // Only one auto-response popup appeared, so the friend's mail was taken without one.
            Assert.Single(heard.popups.OfType<MailUIController.TicketAutoResponsePopup>());
            Assert.Equal(new[] { ann }, Model.UserInfo.MyMe.ignoredFriendIds);
            Assert.DoesNotContain(ann, Model.UserInfo.MyMe.friendIds);
        }

        [Fact]
        public void A_player_without_a_name_is_asked_for_one_when_the_list_opens()
        {
            Start();
            // With no name set, opening the send-ticket list brings up the name prompt.
            OpenSendTicket();

            Popup<SendTicketUIController.SetMyNamePopup>();
            World.Frames(30);
            World.Type("UIRoot/Popup_Panel/Input_Window/Text_Input", "Nina");
            World.Click("UIRoot/Popup_Panel/Input_Window/Input_Ok_Button");
            // The prompt takes the typed name, and the wait ends once the model holds it and no
            // popup layer is visible.
            World.Until(() => Model.UserInfo.MyMe.Name == "Nina" && !UIELayerManager.GetVisible("Popup"));

            // The list's nickname field shows the new name.
            Assert.Equal("Nina", GameObject.Find(SendTicket + "ChangeNickname_Input").GetComponent<UIInput>().value);
            // A name given (not the prompt's close button) closes the list too.
            World.Until(() => !UIELayerManager.GetVisible("SendTicketUI"), 300);
        }

        [Fact]
        public void A_nickname_with_a_hash_comes_back_as_typed_and_stays_at_the_next_start()
        {
            StartNamed();
            // The save path is kept so the second start can use the same save.
            string data = Application.persistentDataPath;
            OpenSendTicket();
            World.Click(SendTicket + "AddFriend_Button");
            World.Until(() => UIELayerManager.GetVisible("FriendUI"));
            World.Frames(60);

            // A name of blanks alone is refused: the waiting mark goes and the name stays.
            var field = GameObject.Find(Friend + "ChangeNickname_Input").GetComponent<UIInput>();
            // Submitting a name of blanks must not start a request, so no waiting indicator shows
            // and the field returns to the current name.
            field.value = "  ";
            field.Submit();
            World.Frames(10);
            Assert.Null(GameObject.Find("UIRoot/SystemMessage_Panel/WaitingIndicator_Marker"));
            Assert.Equal("Bea", field.value);

            // Typing into the nickname field sends the change, and the wait ends once the model's
            // name differs from the old one.
            World.Type(Friend + "ChangeNickname_Input", "Nana#1");
            World.Until(() => Model.UserInfo.MyMe.Name != "Bea");
            World.Frames(5);

            // The name with the hash comes back as typed, in both the model and the field.
            Assert.Equal("Nana#1", Model.UserInfo.MyMe.DisplayName);
            Assert.Equal("Nana#1", GameObject.Find(Friend + "ChangeNickname_Input").GetComponent<UIInput>().value);
            // The travel diary names a player linked to Facebook.
            Model.UserInfo.MyMe.FacebookId = "100";
            World.Click(Friend + "Exit_Button");
            World.Until(() => !UIELayerManager.GetVisible("FriendUI"));
            World.Click("UIRoot/Map_Panel/TravelDiary_Button");
            World.Until(() => UIELayerManager.GetVisible("TravelDiaryUI"));
            World.Frames(60);
            Assert.Equal("Nana#1", Label("UIRoot/TravelDiaryUI_Panel/Window/ReportContents/Name_Label"));

            // The next start on the same save and server (the model emptied as in a new process): the
            // map, and the name after the login.
            Model.GameInfo.Clear();
            Model.UserInfo = new UserInfo();
            Model.ServerInfo = new ServerInfo();
            // The game starts again on the saved path, and the name is checked once the map opens
            // and again after the login.
            World.StartGame(data);
            World.UntilMap();
            Assert.Equal("Nana#1", Model.UserInfo.MyMe.DisplayName);
            GameSystem.Dispatch(new LoginController.RequestLogin());
            World.Until(() => GameSystem.FindModule<LoginController>().IsLoggedIn);
            Assert.Equal("Nana#1", Model.UserInfo.MyMe.DisplayName);
        }

        const string SNS = "UIRoot/SNSUI_Panel/Window/";

        /// <summary>
        /// Opens the SNS panel, then waits 60 frames before any of its buttons is clicked.
        /// </summary>
        static void OpenSNS()
        {
            // What the map's SNS button sends.
            GameSystem.Dispatch(new SlidingPanelUIController.OpenPanel { panelName = "SNSUI" });
            World.Until(() => UIELayerManager.GetVisible("SNSUI"));
            World.Frames(60);
        }

        /// <summary>
        /// Waits for the Linked result of that service and checks it failed. The row's indicator
        /// must be inactive and its button enabled again, so the player can retry.
        /// </summary>
        static void AssertLinkFailed(SNSController.SNS sns, string row)
        {
            World.Until(() => heard.linked.Any(l => l.snsType == sns));
            World.Frames(5);
            Assert.False(heard.linked.Single(l => l.snsType == sns).success);
            // The indicator is reached through transform.Find from the panel, because
            // GameObject.Find returns only active objects and the indicator is expected to be
            // inactive.
            Assert.False(GameObject.Find("UIRoot/SNSUI_Panel").transform.Find("Window/2_SNSs/" + row + "_Indicator").gameObject.activeSelf);
            Assert.True(GameObject.Find(SNS + "2_SNSs/" + row + "_Button").GetComponent<UIButton>().isEnabled);
        }

        [Fact]
        public void Linking_facebook_ends_not_signed_in_and_the_panel_offers_it_again()
        {
            Start();
            OpenSNS();

            // Pressing the Facebook button starts a link that fails.
            World.Click(SNS + "2_SNSs/Facebook_Button");

            AssertLinkFailed(SNSController.SNS.Facebook, "Facebook");
            // After the failure, the failed-login popup appears, Facebook is neither logged nor
            // linked, and the button label shows the localized text of that id.
            Popup<MapHudController.FailedFBLoginPopup>();
            Assert.False(Model.SNSInfo.FacebookLogged);
            Assert.False(GameSystem.FindModule<FBController>().isLinked);
            Assert.Equal(Model.Localization.Format(514939985u), Label(SNS + "2_SNSs/Facebook_Label"));
        }

        /// <summary>
        /// Percent-encodes with Uri.EscapeDataString, which the signature check below uses for
        /// keys, values, the URL and the secret.
        /// </summary>
        static string Encode(string s) { return Uri.EscapeDataString(s); }

        [Fact]
        public void Linking_twitter_signs_the_request_token_call_and_fails_when_the_server_refuses()
        {
            // Binding a listener to port 0 obtains a free port from the system. The port is
            // released and then handed to the HttpListener.
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            int free = ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            var server = new HttpListener();
            server.Prefixes.Add("http://localhost:" + free + "/");
            server.Start();
            string method = null, path = null, authorization = null;
            // Only one request is served. Its method, path and Authorization header are kept, and
            // a 401 answers it so the link fails.
            var answered = server.GetContextAsync().ContinueWith(t =>
            {
                method = t.Result.Request.HttpMethod;
                path = t.Result.Request.Url.AbsolutePath;
                authorization = t.Result.Request.Headers["Authorization"];
                t.Result.Response.StatusCode = 401;
                t.Result.Response.Close();
            });
            // The listener is stopped in finally, so it is released even if an assertion in the
            // block fails.
            try
            {
                Start();
                // The Twitter API base is pointed at the local listener after the game starts,
                // before the button is pressed.
                GameSystem.Config.Set("TwitterApi", "http://localhost:" + free);
                OpenSNS();

                World.Click(SNS + "2_SNSs/Twitter_Button");
                AssertLinkFailed(SNSController.SNS.Twitter, "Twitter");
                // The wait ensures the continuation has stored the request's fields before they
                // are read below.
                Assert.True(answered.Wait(1000));
            }
            finally { server.Stop(); }

            Assert.False(Model.SNSInfo.TwitterLogged);
            // The game asked for a request token with a POST.
            Assert.Equal("POST", method);
            Assert.Equal("/oauth/request_token", path);
            // The signature of this request, worked out by RFC 5849 from its own parameters.
            var header = authorization.Substring("OAuth ".Length).Split(", ")
                .ToDictionary(kv => kv.Substring(0, kv.IndexOf('=')), kv => Uri.UnescapeDataString(kv.Substring(kv.IndexOf('=') + 2).TrimEnd('"')));
            // Each header entry such as oauth_nonce="abc" was split at '=', skipping '="' and
            // trimming the closing quote, and then unescaped. Here the consumer key, the callback
            // and the signature method are checked.
            Assert.Equal(LocaleConfig.TWITTER_CLIENT_ID, header["oauth_consumer_key"]);
            Assert.Equal("ringtosstwitteroauth://" + LocaleConfig.CallbackPath, header["oauth_callback"]);
            Assert.Equal("HMAC-SHA1", header["oauth_signature_method"]);
            // The signature is recomputed from the sent parameters without oauth_signature. The
            // keys are sorted ordinally, and each key and value is encoded and joined as key=value
            // with '&'.
            string parameters = string.Join("&", header.Where(kv => kv.Key != "oauth_signature").OrderBy(kv => kv.Key, StringComparer.Ordinal)
                .Select(kv => Encode(kv.Key) + "=" + Encode(kv.Value)));
            // The base string is the method, the encoded full URL and the encoded parameter
            // string, joined by '&'.
            string baseString = "POST&" + Encode("http://localhost:" + free + "/oauth/request_token") + "&" + Encode(parameters);
            // The key is the encoded client secret followed by '&' and an empty token secret. The
            // Base64 of the HMAC-SHA1 over the base string must equal the sent signature.
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(LocaleConfig.TWITTER_CLIENT_SECRET) + "&")))
                Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))), header["oauth_signature"]);
        }

        [Fact]
        public void Dont_ask_again_keeps_the_choice_and_closes_the_sns_panel()
        {
            Start();
            OpenSNS();

            // The don't-show-again button asks for confirmation. Yes stores the choice in the user
            // model and closes the panel.
            World.Click(SNS + "AskDontShowAgain_Button");
            Answer<SNSUIController.AskDontShowAgain>(true);

            World.Until(() => !UIELayerManager.GetVisible("SNSUI"));
            Assert.True(Model.UserInfo.DontShowSnsLogin);
        }

        [Fact]
        public void Share_hands_the_share_text_to_the_android_share_sheet()
        {
            StartNamed();
            OpenSendTicket();
            // The recorded Android calls are cleared after the list opens, so only calls made by
            // the Share click remain.
            AndroidJavaObject.Calls.Clear();

            World.Click(SendTicket + "Share_Button");

            string text, url;
            // The expected text and URL come from the same helper, and the call must pass a
            // localized title, the URL and the text.
            Helper.GetShareMessage(out text, out url);
            Assert.Contains("com.cyletix.melvezo.ringtoss.NativeCall.Share(" + Model.Localization.Format(3125318454u) + ", " + url + ", " + text + ")", AndroidJavaObject.Calls);
        }

        /// <summary>The portal's controller of the SEA build, joined to the running game as that build registers it.</summary>
        static WelsaRaController Portal()
        {
            // The controller is registered on the running game system, so the game's messages
            // reach it.
            var portal = new WelsaRaController();
            GameSystem.RegisterModule(portal);
            return portal;
        }

        [Fact]
        public void A_portal_guest_login_goes_to_the_portal_sdk_and_a_cancel_there_fails_the_login()
        {
            Start();
            AndroidJavaObject.Calls.Clear();
            var portal = Portal();

            // A guest login calls the Android activity's guest login and leaves the controller in
            // the Logging state. No LoginFinished has been dispatched yet.
            portal.WelsaRaLogin(WelsaRaConstants.Provider.Guest);
            World.Frames(30);

            Assert.Contains("com.cyletix.melvezo.ringtoss.RingtossUnityActivity.welsaRaGuestLogin()", AndroidJavaObject.Calls);
            Assert.Equal(WelsaRaController.Login.Logging, portal._isLogin);
            Assert.Empty(heard.portalLogins);

            // The SDK answers through the listener object, as UnitySendMessage does: the player cancelled.
            GameObject.Find("WelsaRaListener").SendMessage("OnGuestLogged", "{\"Success\":false,\"ErrorCode\":2002}");

            // SendMessage runs the listener's handler at once, so the failed LoginFinished and the
            // NotYet state can be asserted without waiting frames. The reported error is
            // GUEST_LOGIN.
            Assert.False(heard.portalLogins.Single().Success);
            Assert.Equal(WelsaRaConstants.LoginErrorCode.GUEST_LOGIN, heard.portalLogins.Single().Err);
            Assert.Equal(WelsaRaController.Login.NotYet, portal._isLogin);
            Assert.False(Model.SNSInfo.WelsaRaLogged);
        }

        /// <summary>
        /// The SEA build's first start on a fresh server, up to its login window (after the language
        /// choice); then beforeLogin, and a guest login that the portal answers with the account id
        /// through its listener, as UnitySendMessage does. Runs until the map opens.
        /// </summary>
        static void PortalGuestLogin(string id, Action beforeLogin)
        {
            CloudFunctions.Reset();
            Model.GameInfo.Clear();
            Model.UserInfo = new UserInfo();
            Model.ServerInfo = new ServerInfo();
            // The game starts with localization inactive and the locale arguments shown. The waits
            // below expect the language selection on the title.
            Model.Localization.Active = false;
            ServicesWorld.StartGame(null, "Locale", "TW");
            AndroidJavaObject.Calls.Clear();

            const string title = "UIRoot/GameStartUI_Panel/";
            // The first start may take longer, so this wait allows up to 600 frames.
            World.Until(() => GameObject.Find(title + "LanguageSelection/LanguageButtons/Button_EN") != null, 600);
            World.Click(title + "LanguageSelection/LanguageButtons/Button_EN");
            World.Until(() => GameObject.Find(title + "Bottom_Anchor/Login_Window(Clone)/Guest_Button") != null);
            // beforeLogin runs once the login window is present, before the guest button is
            // pressed.
            beforeLogin();
            World.Click(title + "Bottom_Anchor/Login_Window(Clone)/Guest_Button");
            // The guest button must have reached the portal SDK's guest login on the Android side.
            Assert.Contains("com.cyletix.melvezo.ringtoss.RingtossUnityActivity.welsaRaGuestLogin()", AndroidJavaObject.Calls);

            var listener = GameObject.Find("WelsaRaListener");
            // The listener receives the guest login, then the user info for the same id, and the
            // map is reached after that.
            listener.SendMessage("OnGuestLogged", "{\"Success\":true,\"Id\":\"" + id + "\"}");
            listener.SendMessage("OnUserInfoLoaded", "{\"Success\":true,\"IsBinding\":false,\"Id\":\"" + id + "\",\"Nickname\":\"\",\"ImageUrl\":\"\",\"Provider\":4}");
            World.UntilMap();
        }

        /// <summary>Logged in to the game server, whose account holds the portal id: another player finds it by that id.</summary>
        static void AssertLoggedInWithPortalId(string id)
        {
            // Both the game login and the portal login are done, and the model holds the portal
            // id.
            Assert.True(GameSystem.FindModule<LoginController>().IsLoggedIn);
            Assert.True(GameSystem.FindModule<WelsaRaController>().IsLogin);
            Assert.Equal(id, Model.UserInfo.MyMe.WelsaRaId);
            // A new player searches by the portal id on the server and must find exactly our
            // account.
            OtherPlayer("Ann");
            var found = (List<object>)As("Ann", "QuerySnsUsers", new Dictionary<string, object> { ["WelsaraIds"] = new List<object> { id } })["Users"];
            Assert.Equal(Model.UserInfo.MyId, (string)((ParseUser)Assert.Single(found))["Id"]);
        }

        [Fact]
        public void A_portal_guest_login_reaches_the_map_logged_in_to_the_game_server_with_the_portal_id()
        {
            // The guest login runs with nothing set up beforehand.
            PortalGuestLogin("G1001", () => { });

            AssertLoggedInWithPortalId("G1001");
        }

        [Fact]
        public void The_devices_earlier_game_account_is_tied_to_the_portal_id()
        {
            // The server already holds an account of this device, made without the portal.
            string earlier = null;
            // The device's account is registered on the server inside beforeLogin, before the
            // guest login, so it exists when the game logs in.
            PortalGuestLogin("G1002", () =>
            {
                string device = Model.UserInfo.DeviceId;
                var user = (ParseUser)CloudFunctions.Call("RegisterUser", new Dictionary<string, object> { ["DeviceId"] = device, ["Password"] = device })["Result"];
                earlier = (string)user["Id"];
            });

            // The game must log in to that earlier account rather than make a new one, and the
            // portal id must be tied to it.
            Assert.Equal(earlier, Model.UserInfo.MyId);
            AssertLoggedInWithPortalId("G1002");
        }

        [Fact]
        public void A_profile_picture_falls_back_to_a_default_when_none_can_be_had()
        {
            StartNamed();
            string ann = OtherPlayer("Ann");
            AddFriend(ann);
            // The friend's Person object comes from the model, and it has no image URL yet.
            Person friend = Model.UserInfo.FindFriend(ann);

            // No image: a cat picked by the id.
            Assert.StartsWith("Cat_", friend.GetProfileTexture().name);

            // An image on a host that cannot be reached: the download fails and the same default comes.
            string cat = friend.GetProfileTexture().name;
            // Setting a URL on an unreachable host starts a download. Until it ends, no texture is
            // returned.
            friend.UpdateImageUrl("https://graph.facebook.com/" + ann + "/picture");
            Assert.Null(friend.GetProfileTexture());
            // The ProfileLoaded message for this friend ends the wait. The fallback must be the
            // same cat texture chosen from the id before.
            World.Until(() => heard.profiles.Any(p => p.Profile == friend));
            Assert.Equal(cat, friend.GetProfileTexture().name);
        }

        [Fact]
        public void The_portal_developer_commands_drive_the_portal_sdk()
        {
            Start();
            Portal();
            // The locale flag is set only while the developer controller registers, and finally
            // clears it so it does not leak into other tests.
            LocaleConfig.IsTwLocale = true;
            try { GameSystem.RegisterModule(new BrarotecDevController()); }
            finally { LocaleConfig.IsTwLocale = false; }
            AndroidJavaObject.Calls.Clear();

            // Each command is run by name through the developer command manager.
            DebugSystem.devCommandManager.Execute("WelsaRa_Login");
            DebugSystem.devCommandManager.Execute("WelsaRa_SendGameToSession");
            DebugSystem.devCommandManager.Execute("WelsaRa_OpenMShop");

            // The login and session commands reach the Android activity with their arguments, and
            // the shop command opens a URL.
            Assert.Contains("com.cyletix.melvezo.ringtoss.RingtossUnityActivity.welsaRaLogin()", AndroidJavaObject.Calls);
            Assert.Contains("com.cyletix.melvezo.ringtoss.RingtossUnityActivity.welsaRaSendGameToSession(RingToss World Tour, Test Message)", AndroidJavaObject.Calls);
            // The portal starts in its test mode (WelsaRaController.Init), so the test shop opens.
            Assert.Equal("http://testmshop.example", Application.OpenedURLs.Last());
        }

        [Fact]
        public void A_friend_added_by_code_joins_the_friend_list()
        {
            Start();
            // The new player's id serves as the friend code.
            string code = OtherPlayer("Ann");

            AddFriend(code);
            World.Frames(5);

            Assert.Contains(Model.UserInfo.ActiveFriends, p => p.Id == code);
            // The added friend fills the first row of the friend list, and the search field is
            // cleared after the add.
            Assert.Equal("Ann", Label(Cell(Friend + "FriendList_ScrollView/FriendList_Grid", 0, "Name_Label")));
            Assert.Equal(string.Empty, GameObject.Find(Friend + "SearchFriend_Input").GetComponent<UIInput>().value);
        }
    }
}
