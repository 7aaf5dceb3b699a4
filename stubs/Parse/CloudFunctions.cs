// Stand-in for the game's Parse cloud code (the server is not rebuilt): answers each function that
// src/Cloud/Call.cs calls from the request and from a store of what the players sent before, kept in
// memory or, when the setting WATERTOSS_SERVER names a file, in that file between runs (CloudStore.cs).
// Replies carry "Code" (0 or more: success; below 0: the game-logic refusals the client tells apart).
// What only the server holds comes from plain data files beside it: the shop catalogue (ShopItems.json),
// the attendance rewards (AttendanceTable.json) and the events' rewards (EventRewards.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Parse
{
    public static partial class CloudFunctions
    {
        sealed class Player
        {
            public readonly ParseUser User = new ParseUser();   // the row the client reads (Me/Person fields)
            public string Password, Session;
            public long Gold, Mileage;                          // summed from the records the player sent
            public long Gems;                                   // the client's "Cash": bought, or given as rewards
            public readonly HashSet<DateTime> LoginDays = new HashSet<DateTime>();
            public readonly Dictionary<string, object> Items = new Dictionary<string, object>();
            public readonly Dictionary<string, object> Sent = new Dictionary<string, object>();   // achievements, invites, reports...
            public readonly Dictionary<long, ParseObject> Clears = new Dictionary<long, ParseObject>();
            public readonly List<ParseObject> Mails = new List<ParseObject>();   // hearts and permit requests sent to this player
            public readonly List<string> Permitters = new List<string>();        // who answered this player's permit requests
            public string Id { get { return (string)User["Id"]; } }
            public string Get(string key) { object v; return User.fields.TryGetValue(key, out v) ? v as string : null; }
            public List<object> List(string key) { return (List<object>)User[key]; }
        }

        static readonly List<Player> players = new List<Player>();
        static readonly Dictionary<string, (Player player, string password)> transfers = new Dictionary<string, (Player, string)>();
        static Player current;   // the signed-in player of this client (Parse's session)

        /// <summary>
        /// A service state the server answers every call with instead of running it (a reply carrying
        /// only ServiceErrorCode): -100 maintenance, -110 this client is kicked. 0: none. Set by a test, or by
        /// the setting WATERTOSS_SERVER_SERVICE_ERROR for a run.
        /// </summary>
        public static int ServiceError = int.TryParse(Environment.GetEnvironmentVariable("WATERTOSS_SERVER_SERVICE_ERROR"), out var e) ? e : 0;

        /// <summary>Runs one cloud function; an unknown name fails as Parse's "Invalid function".</summary>
        public static Dictionary<string, object> Call(string name, Dictionary<string, object> p)
        {
            Func<Dictionary<string, object>, Dictionary<string, object>> function;
            if (!Table.TryGetValue(name, out function))
                throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\"");
            if (ServiceError != 0) return new Dictionary<string, object> { ["ServiceErrorCode"] = ServiceError };
            return Lasting(() => function(p));
        }

        /// <summary>The player a session token was given for becomes this client's player; answers its row.</summary>
        internal static ParseUser Become(string session)
        {
            var me = session == null ? null : Lasting(() => players.Find(o => o.Session == session));
            if (me == null) throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token");
            current = me;
            return me.User;
        }

        /// <summary>Forgets every player and record (a fresh server).</summary>
        public static void Reset()
        {
            players.Clear(); transfers.Clear(); current = null; ServiceError = 0;
        }

        static readonly Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>>> Table =
            new Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>>>
        {
            ["IsOnline"] = p => Reply(0),
            ["ReportCrash"] = p => Reply(0),
            ["RegisterUser"] = p =>
            {
                // A device that already has an account gets -1 and that account's session token.
                var known = Holder("DeviceId", Str(p, "DeviceId"));
                if (known != null) { current = known; return Reply(-1, "Result", known.Session); }
                var me = new Player { Password = Str(p, "Password"), Session = Guid.NewGuid().ToString("N") };
                me.User.ObjectId = Guid.NewGuid().ToString("N").Substring(0, 10);
                me.User.CreatedAt = DateTime.UtcNow;
                me.User["Id"] = NewCode();
                Keep(p, me, "DeviceId", "EulaTime", "Version", "Device", "Referer", "CalsariaId", "CalsariaAccessToken", "CalsariaDeviceId");
                me.User["Friends"] = new List<object>();
                me.User["IgnoredFriends"] = new List<object>();
                me.User["HeartSentTime"] = new Dictionary<string, object>();
                me.User["MaxStage"] = new Dictionary<string, object> { ["Stage"] = 0L };
                players.Add(me);
                current = me;
                return Reply(0, "Result", me.User);
            },
            ["PreLogin"] = p =>
            {
                string calsaria = Str(p, "CalsariaId");
                var me = string.IsNullOrEmpty(calsaria) ? Holder("DeviceId", Str(p, "DeviceId")) : Holder("CalsariaId", calsaria);
                if (me == null || me.Password != Str(p, "Password")) return Reply(-1);
                current = me;
                return Reply(0, "Result", me.Session);
            },
            ["LoginEx"] = p =>
            {
                var me = Caller(p);
                var now = DateTime.UtcNow;
                // -3: a client older than the oldest version served (the setting WATERTOSS_SERVER_MIN_VERSION; unset: any).
                string oldest = Environment.GetEnvironmentVariable("WATERTOSS_SERVER_MIN_VERSION");
                if (Version.TryParse(oldest, out var min) && Version.TryParse(Str(p, "Version"), out var version) && version < min)
                    return Reply(-3, "Result", now, "Message", "Version " + oldest + " or later is needed.");
                bool firstToday = me.LoginDays.Add(now.Date);
                int combo = 0;
                while (me.LoginDays.Contains(now.Date.AddDays(-combo))) combo++;
                // The login day's place in the attendance cycle; the first login of a day is given that day's reward.
                var attendances = Data<List<Dictionary<string, object>>>("AttendanceTable.json");
                int attendance = (me.LoginDays.Count - 1) % attendances.Count + 1;
                if (firstToday) Give(me, Str(attendances[attendance - 1], "reward"), Num(attendances[attendance - 1], "count"));
                bool deviceChanged = me.Get("DeviceId") != Str(p, "DeviceId");
                Keep(p, me, "DeviceId", "Version", "Heart", "GMTModifier", "Language", "Device");
                me.User["DailyCombo"] = (long)combo;
                me.User["AccPlayDay"] = (long)me.LoginDays.Count;
                var catalogue = Data<List<Dictionary<string, object>>>("ShopItems.json").Select(row =>
                {
                    var item = new ParseObject("ItemInfo");
                    foreach (var kv in row) item[kv.Key] = kv.Value;
                    return (object)item;
                }).ToList();
                return Reply(0, "Result", now, "NowTime", now, "AccPlayDay", me.LoginDays.Count, "DailyCombo", combo,
                    "DailyLogin", firstToday, "Attendance", attendance, "AttendanceTable", attendances, "AccMileage", me.Mileage,
                    "Cash", me.Gems, "Mileage", me.Mileage, "Gold", me.Gold, "Items", me.Items, "HeartSentTime", me.User["HeartSentTime"],
                    // The day's effect goes round the kinds the client knows, one a weekday.
                    "DayEffect", (int)now.DayOfWeek % 4 + 1,
                    "ItemInfoes", catalogue, "EventInfoes", new List<object>(), "DeviceChanged", deviceChanged);
            },
            ["ChangeNickname"] = p =>
            {
                var me = Caller(p);
                string name = Str(p, "Nickname");
                // -1: the name is taken by another player (unless the client asks to skip the check).
                if (!Equals(p.GetValueOrDefault("SkipCheck"), true) && Holder("Name", name, me) != null) return Reply(-1);
                me.User["Name"] = name;
                return Reply(0, "Name", name);
            },
            ["UploadAchievement"] = p =>
            {
                var me = Caller(p);
                foreach (var key in new[] { "Achievement", "Collection", "Costume", "Misc" })
                {
                    var sent = p.GetValueOrDefault(key) as Dictionary<string, object>;
                    if (sent == null) continue;
                    if (!(me.Sent.GetValueOrDefault(key) is Dictionary<string, object> kept)) me.Sent[key] = kept = new Dictionary<string, object>();
                    foreach (var kv in sent)
                    {
                        // A newly reached achievement's mileage reward (the game table's) is credited here.
                        if (key == "Achievement" && !kept.ContainsKey(kv.Key) && int.TryParse(kv.Key, out int id)
                            && WaterToss.Model.Data.achievementTable.TryGetValue(id, out var achievement))
                        {
                            me.Mileage += achievement.mileage;
                            // And its item reward, which the client adds to its own count.
                            if (achievement.itemNum > 0) Give(me, WaterToss.Model.Data.ItemIdToServerName(achievement.item), achievement.itemNum);
                        }
                        kept[kv.Key] = kv.Value;
                    }
                }
                return Reply(0, "Mileage", me.Mileage, "RewardItems", new Dictionary<string, object>());
            },
            ["DropOutAccount"] = p =>
            {
                var me = Caller(p);
                players.Remove(me);
                foreach (var o in players) { o.List("Friends").Remove(me.Id); o.List("IgnoredFriends").Remove(me.Id); }
                current = null;
                return Reply(0);
            },
            ["RequestAccountTransfer"] = p =>
            {
                var me = Caller(p);
                // The game's restore tab takes exactly ten characters.
                string code = NewCode() + Random.Shared.Next(10);
                transfers[code] = (me, Str(p, "Password"));
                return Reply(0, "TransferCode", code);
            },
            ["ReceiveAccountTransfer"] = p =>
            {
                // -1: no such code, a wrong password, or the account is gone.
                (Player player, string password) t;
                if (!transfers.TryGetValue(Str(p, "TransferCode") ?? "", out t) || t.password != Str(p, "Password") || !players.Contains(t.player))
                    return Reply(-1);
                transfers.Remove(Str(p, "TransferCode"));
                string device = Str(p, "DeviceId");
                if (!string.IsNullOrEmpty(device))
                {
                    foreach (var o in players) if (o.Get("DeviceId") == device) o.User["DeviceId"] = null;
                    t.player.User["DeviceId"] = device;
                }
                current = t.player;
                return Reply(0);
            },
            ["RegisterNpsn"] = p => { Keep(p, Caller(p), "Npsn"); return Reply(0); },
            ["RegisterCalsariaId"] = p => { Keep(p, Caller(p), "CalsariaId", "CalsariaAccessToken", "CalsariaDeviceId"); return Reply(0); },
            ["BindCalsariaGuestToSns"] = p =>
            {
                var me = Caller(p);
                string sns = Str(p, "CalsariaSnsId");
                // 1: the portal account already belongs to another player.
                if (Holder("CalsariaId", sns, me) != null) return Reply(1);
                me.User["CalsariaId"] = sns;
                Keep(p, me, "CalsariaAccessToken", "CalsariaDeviceId", "CalsariaSnsType");
                return Reply(0);
            },
            // The server keeps no portal points for a player here: none.
            ["RefreshCalsariaPoint"] = p => { Caller(p); return Reply(0, "CalsariaPoint", 0L, "Gem", 0L); },
            ["InviteWelsaraFriends"] = p =>
            {
                var me = Caller(p);
                if (!(me.Sent.GetValueOrDefault("Invited") is List<object> invited)) me.Sent["Invited"] = invited = new List<object>();
                AddNew(invited, ListOf(p, "WelsaraFriendIds"));
                return Reply(0);
            },
            ["RecordStageClears"] = p =>
            {
                var me = Caller(p);
                var now = DateTime.UtcNow;
                var records = ListOf(p, "Records").OfType<Dictionary<string, object>>().ToList();
                foreach (var r in records)
                {
                    long stage = Num(r, "Stage");
                    me.Gold += Num(r, "Gold");
                    me.Mileage += Num(r, "Mileage");
                    // The items used in the try are spent; an unlimited item is not.
                    foreach (var used in r.GetValueOrDefault("UsedItems") as Dictionary<string, object> ?? new Dictionary<string, object>())
                        if (!used.Key.Contains("unlimit")) me.Items[used.Key] = Math.Max(0, Num(me.Items, used.Key) - Convert.ToInt64(used.Value));
                    // A try that did not clear (no star) is no clear record.
                    if (Num(r, "Star") <= 0) continue;
                    ParseObject clear;
                    if (!me.Clears.TryGetValue(stage, out clear))
                    {
                        clear = new ParseObject("StageClear") { ObjectId = Guid.NewGuid().ToString("N").Substring(0, 10), CreatedAt = now };
                        clear["Id"] = me.Id;
                        clear["Stage"] = stage;
                        clear["FirstClearTime"] = r.GetValueOrDefault("Timestamp") as DateTime? ?? now;
                        me.Clears[stage] = clear;
                    }
                    // A stage keeps its best clear: the most stars and the shortest time.
                    if (!clear.fields.ContainsKey("Star") || Num(r, "Star") > Num(clear.fields, "Star")) clear["Star"] = Num(r, "Star");
                    if (!clear.fields.ContainsKey("Time") || Convert.ToDouble(r.GetValueOrDefault("Time")) < Convert.ToDouble(clear["Time"]))
                        clear["Time"] = r.GetValueOrDefault("Time");
                }
                me.User["MaxStage"] = new Dictionary<string, object> { ["Stage"] = me.Clears.Keys.DefaultIfEmpty(0L).Max() };
                return Reply(0, "Gold", me.Gold, "Mileage", me.Mileage, "Items", me.Items, "AcceptCount", records.Count);
            },
            ["QueryStageClear"] = p => Reply(0, "StageClears", Caller(p).Clears.Values.ToList()),
            ["QueryFriendsStageClear"] = p =>
            {
                Caller(p);
                var ids = ListOf(p, "Ids");
                long stage = Num(p, "Stage");
                return Reply(0, "StageClears", players.Where(o => ids.Contains(o.Id) && o.Clears.ContainsKey(stage)).Select(o => o.Clears[stage]).ToList());
            },
            ["AddFriend"] = p =>
            {
                var me = Caller(p);
                // The pin is the friend code, the player's Id; -1: no other player has it.
                var friend = Holder("Id", Str(p, "Pin"), me);
                if (friend == null) return Reply(-1);
                AddNew(me.List("Friends"), new List<object> { friend.Id });
                return Reply(0, "Result", me.List("Friends"), "Friend", Card(friend));
            },
            ["AddFriends"] = p =>
            {
                var me = Caller(p);
                AddNew(me.List("Friends"), ListOf(p, "Ids").Where(id => players.Any(o => o != me && Equals(o.Id, id))));
                return Reply(0, "Friends", me.List("Friends"));
            },
            ["RemoveFriends"] = p =>
            {
                var me = Caller(p);
                var ids = ListOf(p, "Ids");
                var removed = ids.Where(id => me.List("Friends").Remove(id)).ToList();
                return Reply(0, "FriendIds", me.List("Friends"), "RemovedIds", removed, "InvalidIds", ids.Except(removed).ToList());
            },
            ["AddIgnoredFriends"] = p =>
            {
                var me = Caller(p);
                AddNew(me.List("IgnoredFriends"), ListOf(p, "Ids"));
                return Reply(0, "IgnoredFriends", me.List("IgnoredFriends"));
            },
            ["RemoveIgnoredFriends"] = p =>
            {
                var me = Caller(p);
                foreach (var id in ListOf(p, "Ids")) me.List("IgnoredFriends").Remove(id);
                return Reply(0, "IgnoredFriends", me.List("IgnoredFriends"));
            },
            ["Dev_AddManyFriends"] = p =>
            {
                var me = Caller(p);
                AddNew(me.List("Friends"), players.Where(o => o != me).Select(o => (object)o.Id));
                return Reply(0, "Friends", me.List("Friends"));
            },
            ["QueryStatusEx"] = p =>
            {
                // The persons the client shows: the friends it names, the player's own friends and the senders of its mails.
                var me = Caller(p);
                var ids = ListOf(p, "FriendKeys").Concat(me.List("Friends")).Concat(me.Mails.Select(m => m["Sender"])).ToList();
                return Reply(0, "Persons", players.Where(o => o != me && ids.Contains(o.Id)).Select(o => (object)Card(o)).ToList(), "Mails", me.Mails.ToList());
            },
            ["SendHearts"] = p =>
            {
                var me = Caller(p);
                var now = DateTime.UtcNow;
                var users = ListOf(p, "Ids").Where(id => players.Any(o => o != me && Equals(o.Id, id))).ToList();
                foreach (var id in users)
                {
                    Send("heart", me, players.Find(o => Equals(o.Id, id)), null);
                    ((Dictionary<string, object>)me.User["HeartSentTime"])[(string)id] = now;
                }
                return Reply(0, "Users", users, "Anonymous", new List<object>(), "NotExists", ListOf(p, "Ids").Except(users).ToList(), "Timestamp", now);
            },
            ["RequestPermits"] = p =>
            {
                // Sent to at most MaxCount players; the rest, and ids of no player, come back as not sent.
                var me = Caller(p);
                var sent = ListOf(p, "Ids").Where(id => players.Any(o => o != me && Equals(o.Id, id))).Take((int)Num(p, "MaxCount")).ToList();
                long stage = Num((Dictionary<string, object>)me.User["MaxStage"], "Stage") + 1;
                foreach (var id in sent)
                    Send("permitRequest", me, players.Find(o => Equals(o.Id, id)), new Dictionary<string, object> { ["Stage"] = stage });
                return Reply(0, "NotSendList", ListOf(p, "Ids").Except(sent).ToList());
            },
            ["UseMessages"] = p =>
            {
                // Used mails are gone; a used permit request makes the user one of its sender's permitters.
                var me = Caller(p);
                var ids = ListOf(p, "MessageIds");
                foreach (var mail in me.Mails.Where(m => ids.Contains(m.ObjectId)).ToList())
                {
                    me.Mails.Remove(mail);
                    var sender = Holder("Id", (string)mail["Sender"], me);
                    if ((string)mail["Type"] == "permitRequest" && sender != null && !sender.Permitters.Contains(me.Id)) sender.Permitters.Add(me.Id);
                }
                return Reply(0, "Cash", me.Gems, "Gold", me.Gold, "Mileage", me.Mileage, "Items", me.Items);
            },
            ["QueryStagePermitted"] = p =>
            {
                // The players who answered this player's permit requests, since it first asked.
                var me = Caller(p);
                var now = DateTime.UtcNow;
                if (!me.Sent.ContainsKey("PermitJoinTime")) me.Sent["PermitJoinTime"] = now;
                return Reply(0, "Users", players.Where(o => me.Permitters.Contains(o.Id)).Select(o => (object)Card(o)).ToList(),
                    "FriendIds", new List<object>(), "JoinTime", me.Sent["PermitJoinTime"], "PublishTime", now);
            },
            // No receipt can be verified here: -2, the purchase failed.
            ["PurchaseCash"] = p => Reply(-2),
            ["PurchaseItem"] = p =>
            {
                // Charges the catalogue entry's price in its currency (gems: "cash", or mileage) and grants it;
                // -1: too little to pay; -2: no such entry, or one sold through the store.
                var me = Caller(p);
                var entry = Data<List<Dictionary<string, object>>>("ShopItems.json").Find(o => Str(o, "Id") == Str(p, "ItemId"));
                if (entry == null || Str(entry, "Purchase") != "cash" && Str(entry, "Purchase") != "mileage") return Reply(-2);
                string type = Str(entry, "Type");
                long price = Num(entry, "Price");
                // A permit (the pass of the ticket gate the player stands at) costs one more for each gate past
                // the first (the first is free), at most 20.
                int gates = WaterToss.Model.Data.GetTicketPointCount((int)Num((Dictionary<string, object>)me.User["MaxStage"], "Stage"));
                if (type == "permit") price = gates == 1 ? 0 : Math.Min(price + gates - 1, 20);
                bool mileage = Str(entry, "Purchase") == "mileage";
                if ((mileage ? me.Mileage : me.Gems) < price) return Reply(-1);
                if (mileage) me.Mileage -= price; else me.Gems -= price;
                if (type == "heart") me.User["Heart"] = Math.Max(5L, Num(me.User.fields, "Heart"));
                else Give(me, type, Num(entry, "AddCount"));
                return Reply(0, "Cash", me.Gems, "Gold", me.Gold, "Mileage", me.Mileage, "Items", me.Items);
            },
            ["QuerySnsUsers"] = p =>
            {
                var me = Caller(p);
                var fb = ListOf(p, "FacebookIds"); var tw = ListOf(p, "TwitterIds"); var ws = ListOf(p, "WelsaraIds");
                return Reply(0, "Users", players.Where(o => o != me && (fb.Contains(o.Get("FacebookId")) || tw.Contains(o.Get("TwitterId")) || ws.Contains(o.Get("CalsariaId"))))
                    .Select(o => (object)Card(o)).ToList());
            },
            ["IntroduceFriends"] = p => { Caller(p); return Reply(0); },
            ["ParticipateEvent"] = p =>
            {
                // Each event once a player, for its reward in gems; -1: already taken part.
                var me = Caller(p);
                if (!(me.Sent.GetValueOrDefault("Events") is List<object> events)) me.Sent["Events"] = events = new List<object>();
                if (events.Contains(Str(p, "EventId"))) return Reply(-1);
                events.Add(Str(p, "EventId"));
                long amount = Data<Dictionary<string, long>>("EventRewards.json").GetValueOrDefault(Str(p, "EventId"));
                me.Gems += amount;
                return Reply(0, "Amount", amount);
            },
            ["LinkFacebook"] = p => Link(p, "FacebookId", false),
            ["ForceLinkFacebook"] = p => Link(p, "FacebookId", true),
            ["LinkTwitter"] = p => Link(p, "TwitterId", false),
            ["ForceLinkTwitter"] = p => Link(p, "TwitterId", true),
        };

        /// <summary>Links an SNS id to the caller; -1 when another player holds it, unless forced (then it moves).</summary>
        static Dictionary<string, object> Link(Dictionary<string, object> p, string key, bool force)
        {
            var me = Caller(p);
            string id = Str(p, key);
            var other = Holder(key, id, me);
            if (other != null && !force) return Reply(-1);
            if (other != null) other.User.fields.Remove(key);
            me.User[key] = id;
            return Reply(0, "TotalMileage", me.Mileage);
        }

        /// <summary>Gives a player count of a reward or item by its server name: gems ("cash"), mileage, gold or a stage item.</summary>
        static void Give(Player me, string name, long count)
        {
            if (name == "cash") me.Gems += count;
            else if (name == "mileage") me.Mileage += count;
            else if (name == "gold") me.Gold += count;
            else if (WaterToss.Model.Data.ItemServerNameToId(name) != -1) me.Items[name] = Num(me.Items, name) + count;
        }

        /// <summary>One of the server's data files, which the build puts beside the assembly.</summary>
        static T Data<T>(string file)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file)));
        }

        /// <summary>What other players see of a player (the row AddFriend and the person lists carry).</summary>
        static ParseUser Card(Player o)
        {
            var card = new ParseUser { ObjectId = o.User.ObjectId, CreatedAt = o.User.CreatedAt };
            foreach (var key in new[] { "Id", "Name", "MaxStage", "FacebookId", "TwitterId", "CalsariaId" })
                if (o.User.fields.ContainsKey(key)) card[key] = o.User[key];
            return card;
        }

        static void Send(string type, Player sender, Player receiver, Dictionary<string, object> content)
        {
            var mail = new ParseObject("Mail") { ObjectId = Guid.NewGuid().ToString("N").Substring(0, 10), CreatedAt = DateTime.UtcNow };
            mail["Type"] = type;
            mail["Sender"] = sender.Id;
            mail["Receiver"] = receiver.Id;
            if (content != null) mail["Content"] = content;
            receiver.Mails.Add(mail);
        }

        static Player Caller(Dictionary<string, object> p)
        {
            if (current == null || !players.Contains(current)) current = Holder("DeviceId", Str(p, "DeviceId"));
            if (current == null) throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "No player is signed in");
            return current;
        }

        /// <summary>The player (other than except) whose field key holds value; none for an empty value.</summary>
        static Player Holder(string key, string value, Player except = null)
        {
            return string.IsNullOrEmpty(value) ? null : players.Find(o => o != except && o.Get(key) == value);
        }

        static Dictionary<string, object> Reply(int code, params object[] pairs)
        {
            var reply = new Dictionary<string, object> { ["Code"] = code };
            for (int i = 0; i < pairs.Length; i += 2) reply[(string)pairs[i]] = pairs[i + 1];
            return reply;
        }

        static void Keep(Dictionary<string, object> p, Player me, params string[] keys)
        {
            foreach (var key in keys) if (p.ContainsKey(key)) me.User[key] = p[key];
        }

        static void AddNew(List<object> list, IEnumerable<object> items)
        {
            foreach (var item in items) if (!list.Contains(item)) list.Add(item);
        }

        static string Str(Dictionary<string, object> p, string key) { return p.GetValueOrDefault(key) as string; }
        static long Num(Dictionary<string, object> p, string key) { return Convert.ToInt64(p.GetValueOrDefault(key) ?? 0L); }
        static List<object> ListOf(Dictionary<string, object> p, string key) { return p.GetValueOrDefault(key) as List<object> ?? new List<object>(); }

        /// <summary>
        /// A new nine-digit code (player Id / friend code, transfer code), unused so far; it begins with 3,
        /// the digit of this (US) server that the client checks its id against.
        /// </summary>
        static string NewCode()
        {
            string code;
            do code = Random.Shared.Next(300000000, 400000000).ToString();
            while (code == Person.NanaId || players.Any(o => o.Id == code) || transfers.ContainsKey(code));
            return code;
        }
    }
}
