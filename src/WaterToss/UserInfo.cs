/*
 * Holds the player's local account state (their own Me record, the pool of known persons, friends,
 * friend stage records, mails, flags and an attendance count) and moves it to and from a JSON save
 * through Deserialize and Serialize. Deserialize reads the User section first. It sets myMe and
 * MyId, rebuilds OtherPersons as the pool of known people, fills Friends from the player's friend
 * ids, then reads the loose flags and the agreement time, and finally recomputes ActiveFriends.
 * Server data arrives through SerializePersons and SerializeMails, which rebuild OtherPersons,
 * Friends and Mails from Parse objects. RefreshActiveFriends derives the active list from Friends,
 * dropping ignored Facebook or Twitter friends, and dispatches a change message and a save request
 * whenever membership changes.
 */
using Melvezo;
using Newtonsoft.Json;
using Parse;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WaterToss
{
    /**
	 * 雑多な情報
	 * @features 1.0
	 */
	public class UserInfo
	{
		/**
		 * Facebook Connect した MYPage 領域に存在するか
		 * @features 1.0
		 */
		public bool IsMyPage = false;
        /**
         * 参加中のイベントに参加しているか
         * @features 1.0
         */
        public bool IsParticipatingMyEvent = false;
        /**
         * Wakeupイベントのブーストが存在するか
         * @features 1.0
         */
        public bool IsWakeUpBoost = false;
		/**
		 * ジェムイベント有効か
		 * @features 1.0
		 */
		public bool IsGemEvent = false;
		/**
		 * デバイス ID
		 * @features 1.0
		 */
		public string DeviceId = String.Empty;
		/**
		 * デバイス文字列
		 * @features 1.0
		 */
		public string DeviceString;
		/**
		 * 自分のID
		 * @features 1.4
		 */
		public string MyId = String.Empty;
		/**
		 * 規約に同意した日時
		 */
		public DateTime AgreementSignedTime = DateTime.MinValue;
		/**
		 * レビューイベントが有効かどうか
		 * @features 1.2
		 */
		public bool HasReviewEvent = false;

        /**
		 * 自分の情報を保持しているか
		 * @features 1.0
		 */
        public bool HasMyUserInfo = false;

        /**
         * ユーザー名の入力をすでに要求しているか
         * @features 1.2
         */
        public bool RequestedNickName = false;

        /**
         * SNSログインのダイアログを今後出さないように設定したか 
         * @features 1.2
         */
        public bool DontShowSnsLogin = false;

        /**
         * ログイン日数データ
         * @feature 1.4
         */
        public int Attendance = 0;

        /**
         * このログインで新しい出席スタンプが付いたか
         */
        public bool isUpdateStamp = false;

        /**
		 * 自分の情報
		 * @features 1.0
		 */
        private Me myMe;
        /**
         * SNS連携切断通知を済ませたか
         * @features 1.1
         */
        public bool SNSDisconnectAnnounced = false;
        /**
         * 参加イベントの域
         * @feature 1.1
         */
        public enum Participate
        {
            /**
             * 紹介者
             * @feature 1.1
             */
            Referrer,
        }

		/// <summary>
		/// Setting this only replaces myMe; MyId, OtherPersons, Friends and the active list are
		/// left as they were.
		/// </summary>
		public Me MyMe {
			get{ return myMe; }
			set { myMe = value; }
		}

		/**
		 * 自分の情報がない場合の名前
		 */
		public string MyNameNull {
			get {
				// The text comes entirely from the localized entry, since no format arguments are
				// passed.
				return Model.Localization.Format(3732683797u, new object[0]);
			}
		}
   
		/**
		 * 自分の名前
		 * @features 1.0
		 */
		public string MyNameToString {
			get {
				// Falls back to the localized placeholder whenever no Me is loaded, for example
				// after Clear or before any save or server data has been read.
				if(MyMe == null) 
				{
					return MyNameNull;
				}
				return MyMe.DisplayName;
			}
		}

        /// <summary>
        /// Keyed by person id. Every value is taken from OtherPersons, through FindPerson or
        /// AddOrUpdatePerson, so a person updated in place there is updated here too.
        /// </summary>
        public Dictionary<String, Person> Friends = new Dictionary<string, Person>();
		/// <summary>
		/// Maps a stage number to the records read for that stage; records whose id equals MyId are
		/// left out when saving.
		/// </summary>
		public Dictionary<int, List<StageConciseRecord>> RecordsSet = new Dictionary<int, List<StageConciseRecord>>();
        /**
		 * アクティブな友達
		 * @features 1.0
		 */
        private List<Person> activeFriends = new List<Person>();
        /**
         * アクティブな友達
         * @features 1.0
         */
        public List<Person> ActiveFriends {
            get {
                // Returns the live list rather than a copy; RefreshActiveFriends clears and
                // refills this same instance, so a held reference sees each refresh.
                return activeFriends;
            }
        }

        /**
         * 保存対象の相手（保存時に使う）
         */
        private List<Person> selectedPersons = new List<Person>();

        /**
         * 友達データを送った日
         */
		public Dictionary<String, DateTime> WelsaRaShareSentTimes = new Dictionary<string, DateTime>();

		/**
		 * 友達
		 */
		public Dictionary<string, Person> OtherPersons = new Dictionary<string, Person>();

        /**
         * Mail list
         */
        public List<global::Mail> Mails = new List<global::Mail>();

        /**
         * メール数
         */
        public int MailCount { 
            get {
                return Mails.Count;
            }
        }

        /**
         * 参加中イベント
         * @features 1.1
         */
        public Dictionary<Person, int> ParticipatingEvents = new Dictionary<Person, int>();

        /**
         * 所持イベント
         * @features 1.2
         */
        public EventInfo MyEvents = new EventInfo();

        /**
         * Facebook友だち
         */
        public List<string> FacebookFriends = new List<string>();

        /**
         * Twitter Friends
         */
        public List<string> TwitterFriends = new List<string>();

        /**
         * 招待元のID一覧
         */
        public List<string> InvitedFromIdList = new List<string>();
  
        /**
		 * 初期化
		 */
		public void Initialize ()
		{
			// Device id and string are made first; InitializePersons then resets OtherPersons to
			// the single Person.Nana entry, dropping anything held before.
			DeviceId = Helper.MakeDeviceId ();
			DeviceString = Helper.MakeDeviceString ();
            InitializePersons ();
		}

		/**
		 * デシリアライズ
		 * @features 1.0
		 */
		public void Deserialize ( JsonTextReader reader )
		{            
			// When the User section is missing, Me, friends, the person pool, stage records and
			// event info keep whatever they held, and only the sections after it are read.
			if ( reader.FindProperty ( "User", true ) ) 
			{
                // Order matters: DeserializeUserInfo sets myMe and MyId before
                // DeserializeFriendList, which adds myMe to OtherPersons and fills Friends from
                // myMe.friendIds.
                DeserializeUserInfo ( reader );
                DeserializeFriendList ( reader );
                DeserializeFriendStageRecordList ( reader );
                DeserializeEventInfoes ( reader );
			}
		
			DeserializeOtherInfoes ( reader );
			if ( reader.FindProperty ( "AgreementSignedTime", true ) ) 
			{
				string _Time = null;
				reader.FindObject ( "Time", out _Time );
				if ( !_Time.IsNullOrEmpty () )
				{
					// The time is stored as the decimal text of DateTime.ToBinary, so FromBinary
					// restores ticks and kind; text that is not a valid Int64 makes Parse throw.
					AgreementSignedTime = DateTime.FromBinary ( System.Int64.Parse ( _Time ) );
				}
			}
		
            RefreshActiveFriends ( false );
		}

		/**
		 * シリアライズ
		 * @features 1.0
		 */
		public void Serialize ( JsonTextWriter writer )
		{
            // Writes the sections Deserialize looks for: Me, persons, stage records, event info
            // and the loose flags inside User, then the agreement time as its own object holding
            // ToBinary text.
            writer.WriteStartObject ( "User" );
            SerializeUserInfo ( writer );
            SerializeFriendsList ( writer );
            SerializeFriendStageRecords ( writer );
            SerializeEventInfoes ( writer );
            SerializeOtherInfoes ( writer );
            writer.WriteEndObject ();
            writer.WriteStartObject ( "AgreementSignedTime" );
            writer.WriteKeyValue ( "Time", AgreementSignedTime.ToBinary().ToString() );
            writer.WriteEndObject ();
		}

		/**
		 * 消去
		 * @features 1.0
		 */
		public void Clear ()
		{
			// Resets the player and friend data; device id, MyId, mails, Twitter friends, the
			// invite list and share times are not touched, and OtherPersons returns to the single
			// built-in entry.
			HasMyUserInfo = false;
			myMe = null;
			Friends.Clear ();
            RecordsSet.Clear ();
            ParticipatingEvents.Clear ();
            InitializePersons ();

            // The active list is emptied directly rather than through RefreshActiveFriends, so no
            // ActiveFriendsChanged message or save request is dispatched here.
            activeFriends.Clear ();
            FacebookFriends.Clear ();
		}

        public DateTime GetHeartSentTime ( string _UserId )
        {
            // DateTime.MinValue is the "never sent" value, returned when there is no Me, no map,
            // or no entry for the id.
            if ( myMe == null ) {
                return DateTime.MinValue;
            }
            if ( myMe.heartSentTimeById == null ) {
                return DateTime.MinValue;
            }
            if ( !myMe.heartSentTimeById.ContainsKey ( _UserId ) ) {
                return DateTime.MinValue;
            }
            return myMe.heartSentTimeById[_UserId];
        }

		public DateTime GetWelsaRaShareSentTime ( string _UserId ) 
		{
			// Uses the same MinValue convention as GetHeartSentTime for ids with no recorded time.
			if ( !WelsaRaShareSentTimes.ContainsKey ( _UserId ) )
			{
				return DateTime.MinValue;
			}
			return WelsaRaShareSentTimes[_UserId];
		}

		/**
		 * 友だちを ID から探す
		 * @features 1.0
		 */
		public Person FindFriend ( string _Id )
		{
			return Friends.GetOrDefault ( _Id );
		}

        public bool IsFacebookFriend(string _Id)
        {
            return FacebookFriends.Contains(_Id);
        }
        
        public bool IsTwitterFriend(string _Id)
        {
            return TwitterFriends.Contains(_Id);
        }

        /// <summary>
        /// Sent by RefreshActiveFriends. Add holds persons now active that were not active before,
        /// and Del holds persons that were active before and are no longer; both are found with
        /// List.Contains.
        /// </summary>
        public class ActiveFriendsChanged :  MessageBase
        {
            public List<Person> Add;
            public List<Person> Del;
        }

        /**
         * プレイヤと OtherPersons に対して、Parse API で取得した Person データを挿入または適用する
         * @features 1.0
         */
        public Person AddOrUpdatePerson(ParseObject _PersonParsedData, bool _Friend)
        {
            // The Parse object's Id field is the lookup key. An existing Person is updated in
            // place, so references already held in Friends and activeFriends see the new data.
            string id = _PersonParsedData.GetOrDefault<string>("Id");
            Person person = OtherPersons.GetOrDefault(id);
            if(person == null)
            {
                person = Person.From(_PersonParsedData);
                // New persons enter OtherPersons whether or not they are friends.
                OtherPersons.Add(person.Id, person);
            } else {
                person.UpdateFrom(_PersonParsedData);
            }
            if(_Friend) {
                // With _Friend false, Friends is neither added to nor removed from.
                Friends.AddOrUpdate(person.Id, person);
            }
            return person;
        }

        
        /// <summary>
        /// Holds no data; MyEvents is an empty instance, and the EventInfoes section is written
        /// empty.
        /// </summary>
        public class EventInfo 
		{
			
		}

        /**
         * Idからプレイヤを探す
         * @features 1.0
         */
        public Person FindPerson(string _Id)
        {
            return OtherPersons.GetOrDefault(_Id);
        }
        
        /**
         * 参加を有効にできるかどうか
         * @features 1.1
         */
        public bool CanEnableParticipates(Participate _P)
        {
            // Both branches return false, so the result is false for every Participate value.
            if(_P == Participate.Referrer) {
                return false;
            }
            return false;
        }
        
        /**
         * フレンド一覧の再スキャンと更新を行う
         */
        public void RefreshActiveFriends ( bool _SendMessage = true )
        {
            // Without the player's own data there is no ignoredFriendIds to filter with, so
            // the active list is left as it was.
            if ( myMe == null ) {
                return;
            }
            // A copy of the previous list is kept because activeFriends itself is cleared and
            // refilled in place, and the diff below needs the old members.
            var oldActiveFriends = new List<Person>();
            oldActiveFriends.AddRange(activeFriends);
            activeFriends.Clear();
            // The new list follows the enumeration order of Friends.
            foreach ( var kvp in Friends ) {
                var friend = kvp.Value;
                // Facebook or Twitter friends listed in ignoredFriendIds are left out;
                // friends from neither list are always active.
                if(IsFacebookFriend(friend.Id)) {
                    if(myMe.ignoredFriendIds.Contains(friend.Id)) {
                        continue;
                    }
                } else if (IsTwitterFriend(friend.Id)) {
                    if(myMe.ignoredFriendIds.Contains(friend.Id)) {
                        continue;
                    }
                }
                activeFriends.Add ( kvp.Value );
            }

            // Example: an old list [A, B] and a new list [B, C] give Add [C] and Del [A]. A pure
            // reordering gives two empty lists, so nothing is dispatched and no save is requested.
            List<Person> add = new List<Person>();
            List<Person> del = new List<Person>();
            foreach(var currentFriend in activeFriends)
            {
                if(!oldActiveFriends.Contains(currentFriend))
                {
                    add.Add(currentFriend);
                }
            }
            foreach(var lastFriend in oldActiveFriends)
            {
                if(!activeFriends.Contains(lastFriend))
                {
                    del.Add(lastFriend);
                }
            }
            if(0 < add.Count || 0 < del.Count) {
                
                GameSystem.Dispatch(new ActiveFriendsChanged() {
                    Add = add,
                    Del = del,
                }, null );
                GameSystem.Dispatch ( new StorageController.RequestSave () );
            }
        }

		/**
		 * Persons からフレンドリストの復元を行う
		 * @feature 1.1
		 */
		public void SerializePersons ( List<ParseObject> _PersonsList )
		{
            /**
             * Friendsから削除されている人がいるならば、削除する処理
             */
            RemoveUnrelatedPersons(_PersonsList);

            /**
             * _PersonsList にある人達を全部OtherPersonsに追加
             */
            for(int i=0; i<_PersonsList.Count; i++) {
                // RemoveUnrelatedPersons has already pruned OtherPersons to ids found in the list,
                // apart from the keys it skips. _Friend is false because Friends is rebuilt from
                // the id lists below.
                AddOrUpdatePerson(_PersonsList[i], false);
            }

            /**
             * 自分の持っているフレンドリストから更新する
             */
            Friends.Clear();
            // Friends is rebuilt in priority order. Ids from MyMe.friendIds go in with Add;
            // Facebook, Twitter and invite ids go in only through AddIfNotExist, so an id found in
            // several lists appears once. MyMe has to be set before this method runs, because it
            // is read here without a null check.
            for(int i=0; i<MyMe.friendIds.Count; i++) {
                string id = MyMe.friendIds[i];
                Person person = FindPerson(id);
                if(person == null) {
                    // An id with no Person in OtherPersons is logged and skipped, and the rebuild
                    // carries on.
                    UnityEngine.Debug.LogError("UserInfo.SerializePersons(): No such Person: " + id);
                    continue;
                }
                Friends.Add(person.Id, person);
            }
            for(int i=0; i<FacebookFriends.Count; i++) {
                string id = FacebookFriends[i];
                Person person = FindPerson(id);
                if(person == null) {
                    UnityEngine.Debug.LogError("UserInfo.SerializePersons(): No such Person: " + id);
                    continue;
                }
                Friends.AddIfNotExist(person.Id, person);
            }

            for(int i=0; i<TwitterFriends.Count; i++) {
                string id = TwitterFriends[i];
                Person person = FindPerson(id);
                if(person == null) {
                    UnityEngine.Debug.LogError("UserInfo.SerializePersons(): No such Person: " + id);
                    continue;
                }
                Friends.AddIfNotExist(person.Id, person);
            }

            // Persons who invited the player also become friends when they are known in the pool.
            for(int i=0; i<InvitedFromIdList.Count; i++) {
                string id = InvitedFromIdList[i];
                Person person = FindPerson(id);
                if(person == null) {
                    UnityEngine.Debug.LogError("UserInfo.SerializePersons(): No such Person: " + id);
                    continue;
                }
                Friends.AddIfNotExist(person.Id, person);
            }

            // Called with the default argument, so a change in membership dispatches
            // ActiveFriendsChanged and a save request.
            RefreshActiveFriends();
        }
        
        /**
         * Mails からメール一覧の情報を把握しなおす
         * @feature 1.1
         */
        public void SerializeMails(List<ParseObject> _MailsList)
        {
            // A null list leaves Mails as it was; an empty list clears it.
            if(_MailsList == null) {
                return;
            }
            Mails.Clear();
            for(int i=0; i<_MailsList.Count; i++) {
                Mails.Add(Mail.From(_MailsList[i]));
            }
        }
        
        /**
         * AttendanceInfo の情報を Attendance から取り出す
         * @feature 1.4
         */
        public AttendanceInfo GetCurrentAttendatance()
        {
            // Attendance is a 1-based day count. 0 maps to the first entry, n to index n-1, and
            // any n at or above the entry count to the last entry. With 7 entries, 3 gives index 2
            // and 9 gives the last entry. An empty Attendances list makes First or Last throw.
            var infoes = Model.ServerInfo.Attendances;
            if(Attendance == 0) {
                return infoes.First();
            } else if(Attendance >= infoes.Count) {
                return infoes.Last();
            } else {
                return infoes[Attendance - 1];
            }
        }
        
        /**
         * 記録してある自分のIDが現在のサーバーのものと違っている場合に真
         * @feature 1.4
         */
        public bool IsChangedServer()
        {
            // An empty MyId means no id has been recorded, so no change is reported. Otherwise the
            // id's first character is checked against the prefix expected for the active locale:
            // the Japan check excludes the others, and a locale matching none of the checks
            // returns false.
            if(MyId.IsNullOrEmpty()) {
                return false;
            }
            if(LocaleConfig.IsJapan) {
                if(!MyId.StartsWith("1")) {
                    return true;
                }
            } else {
                if(LocaleConfig.IsUSLocale && !MyId.StartsWith("3")) {
                    return true;
                }
                if(LocaleConfig.IsKRLocale && !MyId.StartsWith("4")) {
                    return true;
                }
                if(LocaleConfig.IsTwLocale && !MyId.StartsWith("5")) {
                    return true;
                }
            }
            return false;
        }

        /**
         * 相手リストを初期化
         */
        private void InitializePersons ()
        {
            // The pool restarts with the Person.Nana entry, so it holds one entry after every
            // reset.
            OtherPersons.Clear ();           
            var dmy = Person.Nana ();
            OtherPersons.Add ( dmy.Id, dmy );
        }

        /**
		 * 自分の記録の読み込み
		 * @features 1.0
		 */
        private void DeserializeUserInfo(JsonTextReader _Reader) 
        {
            if ( _Reader.FindProperty ( "UserData", false ) ) {
                // MyId is copied from the loaded Me so that checks against MyId, such as the skips
                // in saving and pruning, work from the same value.
                myMe = Me.Deserialize ( _Reader );
                MyId = myMe.Id;
            }
        }

        /**
		 * フレンドリストの読み込み
		 * @features 1.0
		 */
        private void DeserializeFriendList(JsonTextReader _Reader) 
        {
            // Resets OtherPersons before reading, so persons loaded earlier are discarded; Friends
            // is not cleared here and only gains or updates entries.
            InitializePersons ();
			if ( _Reader.FindProperty ( "Persons", false ) ) 
			{
				int count = 0;
				// The stored Count drives the loop, so it has to equal the number of Person
				// objects written in the array.
				_Reader.FindObject ( "Count", out count );
				if(_Reader.FindProperty("Person", true)) {
					for(var i=0; i<count; ++i) {
						var person = Person.Deserialize( _Reader );
						// Entries that come back null or have no id are dropped.
						if ( person != null && !person.Id.IsNullOrEmpty() ) {
							//ここで一時的にOtherPersonsに追加
							OtherPersons.AddOrUpdate ( person.Id, person );
						}
					}
				}
			}
            if ( myMe != null ) {
                // The player joins the pool under their own id, which is why SerializeFriendsList
                // skips MyId when writing persons back.
                OtherPersons.Add ( myMe.Id, myMe );
                for ( var i=0; i<myMe.friendIds.Count; i++ ) { 
                    string id = myMe.friendIds[i];
                    Person person = FindPerson(id);
                    // Friend ids with no saved Person are skipped silently here, while
                    // SerializePersons logs them.
                    if ( person != null )
                    {
                        Friends.AddOrUpdate ( person.Id, person );
                    }
                }
            }
        }

        /**
         * フレンドのステージ記録の読み込み
         * @feature 1.0
         */
        private void DeserializeFriendStageRecordList ( JsonTextReader _Reader )
        {
            if( _Reader.FindProperty ( "AllStageRecords", false ) ) 
			{
                //ステージ数
                RecordsSet.Clear ();
                int count_Stage = 0;
                // The outer Count is the number of stages, and each stage carries its own record
                // Count. Both drive the reads, so a count that disagrees with its array shifts
                // every read after it.
                _Reader.FindObject ( "Count", out count_Stage );
                if(_Reader.FindProperty("StageRecords", true)) {
                    for(var i = 0; i < count_Stage; ++i) {
                        int stage = 0;
                        int record_count = 0;
                        var recordSet = new List<StageConciseRecord>();
                        _Reader.FindObject ( "Stage", out stage );
                        _Reader.FindObject ( "Count", out record_count );
                        if(_Reader.FindProperty("Records", true)) {
                            for(var j = 0; j < record_count; ++j) {
                                var record = new StageConciseRecord();
                                _Reader.FindObject("Id", out record.recordId );
                                _Reader.FindObject("Stage", out record.stage);
                                _Reader.FindObject("Time", out record.time);
                                recordSet.Add( record );
                                // The same list object is stored for the stage after each record,
                                // so its final entry holds every record read; a stage whose Count
                                // is 0 gets no entry at all.
                                RecordsSet.AddOrUpdate( stage, recordSet);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The EventInfoes section is located, but nothing is read from it.
        /// </summary>
        private void DeserializeEventInfoes(JsonTextReader _Reader)
        {
            if ( _Reader.FindProperty ( "EventInfoes", false ) ) {
            }
        }

        private void DeserializeOtherInfoes ( JsonTextReader _Reader )
		{
            // These keys match those written by SerializeOtherInfoes one for one.
            _Reader.FindObject ( "HasReviewEvent", out HasReviewEvent );
            _Reader.FindObject ( "HasUserInfo", out HasMyUserInfo );
            _Reader.FindObject ( "NickNameRequested", out RequestedNickName );
            _Reader.FindObject ( "DontShowSnsLogin", out DontShowSnsLogin );
            _Reader.FindObject ( "Attendance", out Attendance );
            _Reader.FindObject ( "SNSDisconnectAnnounced", out SNSDisconnectAnnounced );
            
            //Welsara playercontact
            if ( LocaleConfig.IsTwLocale ) {
                // Share times are read only under the Tw locale, the same condition under which
                // SerializeOtherInfoes writes them.
                if( _Reader.FindProperty ( "WelsaRaShareSentTimes", true ) )
                {
                    var count = 0;
                    _Reader.FindObject ( "Count", out count );
                    if(_Reader.FindProperty("SentTime", true)) {
                        for(var i = 0; i < count; ++i) {
                            string id;
                            string datetime;
                            var time = DateTime.MinValue;
                            _Reader.FindObject ( "Id", out id );
                            _Reader.FindObject ( "Time", out datetime );
                            if(!string.IsNullOrEmpty(datetime)) {
                                // An empty time string leaves MinValue, the same value
                                // GetWelsaRaShareSentTime returns for an unknown id.
                                time = DateTime.FromBinary(System.Int64.Parse(datetime));
                            }
                        // Add throws on a duplicate id, and also if this runs twice without the
                        // dictionary being cleared, since Clear does not empty
                        // WelsaRaShareSentTimes.
                        WelsaRaShareSentTimes.Add ( id, time );
                        }
                    }
                }
            }
		}

		/**
		 * 自分の記録の保存
		 * @features 1.0
		 */
		private void SerializeUserInfo ( JsonTextWriter _Writer )
		{
            // With no Me, nothing is written for it, and a later load leaves myMe as it was.
            if ( myMe != null ) {
                myMe.Serialize ( _Writer );
            }
		}

        /**
		 * フレンドリストの記録の保存
		 * @features 1.0
		 */
        private void SerializeFriendsList( JsonTextWriter _Writer )
        {
            _Writer.WriteStartObject("Persons");
            
            // selectedPersons is reused between saves, so it is cleared first to keep earlier
            // entries out of the count.
            selectedPersons.Clear();
            foreach(var kvp in OtherPersons) {
                
                // The player is skipped because DeserializeFriendList re-adds myMe itself; the
                // fixed id and empty keys are skipped as well.
                if(kvp.Key == MyId) {
                    continue;
                }
                
                if(kvp.Key == "321654987") {
                    continue;
                }
                
                if(kvp.Key.IsNullOrEmpty ()) {
                    continue;
                }
                
                selectedPersons.Add(kvp.Value);
            }
            
            // Count is written before the array and equals the number of objects in it, which
            // DeserializeFriendList relies on to know how many to read.
            _Writer.WriteKeyValue("Count", selectedPersons.Count);
            _Writer.WriteStartArray("Person");
            for(var i = 0; i < selectedPersons.Count; ++i) {
                var person = selectedPersons[i];
                _Writer.WriteStartObject();
                person.Serialize(_Writer);
                _Writer.WriteEndObject();
            }
            _Writer.WriteEndArray();
            _Writer.WriteEndObject();
        }

        /**
		 * フレンドのステージ記録の保存
		 * @features 1.0
		 */
        private void SerializeFriendStageRecords( JsonTextWriter _Writer )
        {
            _Writer.WriteStartObject ( "AllStageRecords" );
            // Count is the number of stages in RecordsSet, read back as the number of stages to
            // read.
            _Writer.WriteKeyValue ( "Count", RecordsSet.Count );
            _Writer.WriteStartArray ( "StageRecords" );
            _Writer.WriteStartObject ( );
            foreach ( var recordSet in RecordsSet ) {
                _Writer.WriteKeyValue ( "Stage", recordSet.Key );
                // Count leaves out the player's own record, which is skipped below, so the reader
                // reads exactly the records written.
                _Writer.WriteKeyValue ( "Count", recordSet.Value.Count ( record => record.recordId != Model.UserInfo.MyId ) );
                _Writer.WriteStartArray ( "Records" );
                //プレイヤーだけは新しいの入れる
                for(var i = 0; i < recordSet.Value.Count; ++i) {
                    var record = recordSet.Value[i];
                    if ( record.recordId == Model.UserInfo.MyId ) {
                        continue;
                    }
                    _Writer.WriteStartObject ( );
                    _Writer.WriteKeyValue ( "Id", record.recordId );
                    _Writer.WriteKeyValue ( "Stage", record.stage );
                    _Writer.WriteKeyValue ( "Time", record.time );
                    _Writer.WriteEndObject ();
                }
                _Writer.WriteEndArray ( );
            }
            _Writer.WriteEndObject ();
            _Writer.WriteEndArray ();
            _Writer.WriteEndObject ();
        }

        private void SerializeEventInfoes(JsonTextWriter _Writer)
        {
            // Written empty so that the section Deserialize looks for is present.
            _Writer.WriteStartObject ( "EventInfoes" );
            _Writer.WriteEndObject ();
        }
        
        /**
         * その他情報の保存
         * @features 1.0
         */
        private void SerializeOtherInfoes ( JsonTextWriter _Writer )
		{
            _Writer.WriteKeyValue ( "HasReviewEvent", HasReviewEvent );
            _Writer.WriteKeyValue ( "HasUserInfo", HasMyUserInfo );
            _Writer.WriteKeyValue ( "NickNameRequested", RequestedNickName );
            _Writer.WriteKeyValue ( "DontShowSnsLogin", DontShowSnsLogin );
            _Writer.WriteKeyValue ( "Attendance", Attendance );
            _Writer.WriteKeyValue ( "SNSDisconnectAnnounced", SNSDisconnectAnnounced );
            
            if ( LocaleConfig.IsTwLocale ) {
                // Entries are taken in dictionary enumeration order through ElementAt, and each
                // time is written as ToBinary text, the form the reader parses back with
                // FromBinary.
                _Writer.WriteStartObject ( "WelsaRaShareSentTimes" );
                _Writer.WriteKeyValue( "Count", WelsaRaShareSentTimes.Count );
                _Writer.WriteStartArray("SentTime");
                for(var i = 0; i < WelsaRaShareSentTimes.Count; ++i) {
                    var kvp = WelsaRaShareSentTimes.ElementAt( i );
                    _Writer.WriteStartObject();
                    _Writer.WriteKeyValue ( "Id", kvp.Key );
                    _Writer.WriteKeyValue ( "Time", kvp.Value.ToBinary().ToString() );
                    _Writer.WriteEndObject ();
                }
                _Writer.WriteEndArray();
                _Writer.WriteEndObject();
            }
		}
        
        /**
         * フレンドリストの中に存在していない人が含まれている場合に、削除する処理
         */
        void RemoveUnrelatedPersons( List<ParseObject> _PersonsList )
        {
            // Ids are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws. The player's id and the fixed id are always kept; every
            // other key that matches no non-null object's Id is removed. Example: a pool {A, B,
            // me} with the list [B] leaves {B, me}.
            var removeIds = new List<string>();
            foreach(var kvp in OtherPersons) {
                if(kvp.Key == MyId) {
                    continue;
                }
                if(kvp.Key == "321654987") {
                    continue;
                }
                ParseObject findObject = null;
                for(int i=0; i<_PersonsList.Count; i++) {
                    ParseObject obj = _PersonsList[i];
                    // Null entries in the list are passed over and never match a key.
                    if(obj == null) {
                        continue;
                    }
                    if(kvp.Key == obj.GetOrDefault<string>("Id")) {
                        findObject = obj;
                        break;
                    }
                }
                if(findObject == null) {
                    // 削除すべきリストに登録
                    removeIds.Add(kvp.Key);
                }
            }
            // 削除すべきリストから Person を削除
            for(int i=0; i<removeIds.Count; i++) {
                OtherPersons.Remove(removeIds[i]);
            }
        }
	}
}
