namespace WaterToss
{
	using UnityEngine;
	using System;
	using System.Linq;
	using System.Collections.Generic;
    using System.Collections.ObjectModel;

	using Newtonsoft.Json;

	using Melvezo;

	// ================================================================================

	// 게임 진행 정보
	public class GameInfo
	{
		/// <summary>
		/// Upper cap used by the Heart setter; the cap rises to the current heart count when that
		/// is already higher.
		/// </summary>
		public const	int		HEART_MAX		= 29;
        /// <summary>
        /// Heart count that Clear resets to. Several methods below compare with a literal 5 rather
        /// than this constant.
        /// </summary>
        public const    int     LIMIT_HEART     = 5;
        /// <summary>
        /// Minutes per heart recharge, used by TimeToNextHeart and UpdateHeartCount.
        /// </summary>
        public const    int     HEART_CHARGE_TIME_MIN = 15;
        /// <summary>
        /// Value handed to the Heart setter by the debug "Heart24" option in Deserialize; the
        /// setter's cap turns it into HEART_MAX unless heart is already higher.
        /// </summary>
        private const   int     MAX_HEART_COUNT = 100;

        /// <summary>
        /// Backing count for Heart. Deserialize and UpdateHeartCount write it directly, which skips
        /// the setter's cap and its HeartChanged message.
        /// </summary>
        private int                     heart = 0;      // 하트
        public  int                     gem = 0;        // 젬
        public  int                     Unlocked_FishPass = 0;
        public	StageRecord				localRecord = null;
        public  bool                    isCheat = false;
        /// <summary>
        /// Written through the Gold property so that GoldChanged fires; ForceSyncToServer and Clear
        /// write it directly and dispatch nothing.
        /// </summary>
        private int                     gold = 0;
        private int                     mileage = 0;
        /// <summary>
        /// Running total of mileage ever gained: the Mileage setter adds every increase and ignores
        /// decreases. It is exposed as AccMileage.
        /// </summary>
        private int                     usedMileage = 0;
        /// <summary>
        /// The read-only views below wrap the private collections declared further down, so they
        /// always show the current contents without copying them.
        /// </summary>
        private ReadOnlyDictionary<int, ItemInfo>           dictReadOnlyItemInfo = null;
        private ReadOnlyDictionary<int, AchievementInfo>    dictReadOnlyAchievementInfo = null;
        private ReadOnlyDictionary<int, CollectionInfo>     dictReadOnlyCollectionInfo = null;
        private ReadOnlyDictionary<int, CollectionSetInfo>  dictReadOnlyCollectionSetInfo = null;
        private ReadOnlyDictionary<int, CostumeInfo>        dictReadOnlyCostumeInfo = null;
        private ReadOnlyDictionary<int, StageRecord>        dictReadOnlyClearRecordInfo = null;
        private ReadOnlyDictionary<int, bool>               dictReadOnlyPassedTicket = null;
        private ReadOnlyCollection<StageRecord>             readOnlyLocalRecords = null;
        private ReadOnlyCollection<int>                     readOnlyClearedSideStages = null;
        /// <summary>
        /// Counter of achievement changes not yet synced. UpdateAchievements raises it, while
        /// SyncedAchievements and DeserializeUnsyncedAchievements pull it back to 0 or 1.
        /// ClearStageCount returns it.
        /// </summary>
        private int                             unsyncedAchievementsCount = 0;
        private int                             recentlyClearedStage = 0;
        private int                             sharkFeedingCount = 0;
        /// <summary>
        /// Set to UtcNow in the constructor and in Clear; Deserialize replaces it only when the
        /// save holds a value.
        /// </summary>
        private DateTime                        firstPlayTime;
        /// <summary>
        /// Reference point of the heart timer. It stays DateTime.MinValue until set, and
        /// TimeToNextHeart treats any gap over 15 minutes as invalid and resets it to now.
        /// </summary>
        private DateTime                        lastPlayTime;
        /// <summary>
        /// Times at which hearts were recharged. The list is kept sorted oldest first, so the Heart
        /// setter can trim it from the front until it holds no more entries than there are hearts.
        /// </summary>
        private List<DateTime>                  listHeartChargeTimes = new List<DateTime>();
        /// <summary>
        /// Tracks how many times the current NextStage has been started. SetupStage updates it, and
        /// it becomes replayCount for stages that have no clear record.
        /// </summary>
        public  StageTryInfo                    stageTryInfo = new StageTryInfo();
        public  int                             ViewedCollectionLv = 0;

        /// <summary>
        /// Message types dispatched when the matching value changes; they carry no data.
        /// </summary>
        public class HeartCreated : MessageBase { }
		public class HeartChanged : MessageBase { }
		public class MileageChanged : MessageBase { }
        public class UsedMileageChanged : MessageBase { }
        public class GoldChanged : MessageBase { }
        public class CollectionUpdated : MessageBase { }
        public class CostumeUpdated : MessageBase { }

        /// <summary>
        /// Private stores behind the read-only views above. Replacing one of them with a new
        /// instance breaks the link to its wrapper unless the wrapper is rebuilt, as
        /// AddPassedTicket does for tickets.
        /// </summary>
        private Dictionary<int, ItemInfo>               dictItemInfo = new Dictionary<int, ItemInfo>();
        private Dictionary<int, AchievementInfo>        dictAchievementInfo = new Dictionary<int, AchievementInfo>();
        private Dictionary<int, CollectionInfo>         dictCollectionInfo = new Dictionary<int, CollectionInfo>();
        private Dictionary<int, CollectionSetInfo>      dictCollectionSetInfo = new Dictionary<int, CollectionSetInfo>();
        private Dictionary<int, CostumeInfo>            dictCostumeInfo = new Dictionary<int, CostumeInfo>();
        private Dictionary<int, StageRecord>            dictClearRecordInfo = new Dictionary<int, StageRecord>();
        private Dictionary<int, bool>                   dictPassedStageTicket = new Dictionary<int, bool>();
        /// <summary>
        /// Records of started or cleared main stages not yet sent to a server, oldest first;
        /// SyncedRecords removes entries from the front.
        /// </summary>
        private List<StageRecord>                       listLocalRecords = new List<StageRecord>();

        /// <summary>
        /// Side stage numbers already cleared, kept in ascending order by the code that adds them;
        /// IsPlayableStage stops its scan early and depends on that order.
        /// </summary>
        private List<int>                               clearedSideStages = new List<int>();

        /// <summary>
        /// Starts at -1 until assigned. Any cap through this value while it is still -1 drives
        /// NextStage down to its floor of 1.
        /// </summary>
        private int                                     maximumPlayableStageCount = -1;

        /// <summary>
        /// Immutable once built: a count change stores a new ItemInfo through AddOrUpdate.
        /// </summary>
        public class ItemInfo
        {
            public ItemInfo(int count)
            {
                this.Count = count;
            }

            private int count;

            public int Count
            {
                get
                {
                    return this.count;
                }
                private set
                {
                    this.count = value;
                }
            }
        }

        public class AchievementInfo { }

        /// <summary>
        /// Holds an int count under the name IsAcquired. UpdateCollectionsFromParse treats a larger
        /// value as newer, and GetCollectionsCount counts entries above 0.
        /// </summary>
        public class CollectionInfo
        {
            public CollectionInfo(int count)
            {
                this.IsAcquired = count;
            }

            private int count;

            public int IsAcquired
            {
                get
                {
                    return this.count;
                }
                private set
                {
                    this.count = value;
                }
            }
        }

        /// <summary>
        /// Number of a set's collections the player owns; the set is complete when this equals the
        /// set's collection list length.
        /// </summary>
        public class CollectionSetInfo
        {
            public CollectionSetInfo(int completeCount)
            {
                this.CompleteCount = completeCount;
            }

            private int completeCount;

            public int CompleteCount
            {
                get
                {
                    return this.completeCount;
                }
                private set
                {
                    this.completeCount = value;
                }
            }
        }

        public class CostumeInfo
        {
            /// <summary>
            /// The numeric order matters: UpdateCostumesFromParse replaces a state only with a
            /// higher one, so a state never moves back from Acquired.
            /// </summary>
            public enum CostumeState
            {
                Unknown = 0,
                Known = 1,
                Acquired = 2,
            }

            public CostumeInfo(CostumeState state)
            {
                this.State = state;
            }

            private CostumeState costumeState;

            public CostumeState State
            {
                get
                {
                    return this.costumeState;
                }
                private set
                {
                    this.costumeState = value;
                }
            }
        }

        /// <summary>
        /// Plain mutable pair, read and written directly by SetupStage and by the FirstClearInfo
        /// save section.
        /// </summary>
        public class StageTryInfo
        {
            public int stageNumber;
            public int tryCount;
        }
		
		// ------------------------------------------------------------------------

		public GameInfo()
		{
            // Progress starts at stage 1. The wrappers are built once over the private collections
            // and then follow their contents.
            this.NextStage = 1;

            this.dictReadOnlyItemInfo = new ReadOnlyDictionary<int, ItemInfo>(this.dictItemInfo);
            this.dictReadOnlyAchievementInfo = new ReadOnlyDictionary<int, AchievementInfo>(this.dictAchievementInfo);
            this.dictReadOnlyCollectionInfo = new ReadOnlyDictionary<int, CollectionInfo>(this.dictCollectionInfo);
            this.dictReadOnlyCollectionSetInfo = new ReadOnlyDictionary<int, CollectionSetInfo>(this.dictCollectionSetInfo);
            this.dictReadOnlyCostumeInfo = new ReadOnlyDictionary<int, CostumeInfo>(this.dictCostumeInfo);
            this.dictReadOnlyClearRecordInfo = new ReadOnlyDictionary<int, StageRecord>(this.dictClearRecordInfo);
            this.dictReadOnlyPassedTicket = new ReadOnlyDictionary<int, bool>(this.dictPassedStageTicket);
            this.readOnlyLocalRecords = this.listLocalRecords.AsReadOnly();
            this.readOnlyClearedSideStages = this.clearedSideStages.AsReadOnly();

            this.FirstPlayTime = DateTime.UtcNow;
		}

		// ------------------------------------------------------------------------
		
		public	int NextStage
		{
			// Never below 1, because the setter clamps every assignment, including the -1 cap from
			// an unset MaximumPlayableStageCount.
			get
			{
                return nextStage;
            }
			private set
			{
                this.nextStage = Math.Max(value, 1);
            }
        }

		/// <summary>
		/// First main stage not yet cleared; IsClearedStage treats every main stage below it as
		/// cleared.
		/// </summary>
		private int nextStage = 0;

		public	int RecentlyClearedStage
		{
			get
			{
				return this.recentlyClearedStage;
			}
			private set
			{
				this.recentlyClearedStage = value;
			}
		}

		/// <summary>
		/// Zero means no side stage has been reached yet; GetNextSideStage then falls back to the
		/// first side stage in the data table.
		/// </summary>
		private int nextSideStage = 0;

        /// <summary>
        /// Reading Heart also drops recharge times that lie after the current time, for example
        /// after the device clock was set back, so Serialize and the heart timer never see future
        /// entries.
        /// </summary>
        public int Heart
        {
            get
            {
                DateTime now = DateTime.UtcNow;
				for (int i = this.listHeartChargeTimes.Count - 1; 0 <= i; i--)
				{
					if (this.listHeartChargeTimes[i] > now)
					{
						this.listHeartChargeTimes.RemoveAt(i);
					}
				}

                return this.heart;
            }
			set
			{
                // Caps the new value at the larger of the current count and HEART_MAX. With heart
                // 5, setting 100 stores 29; with heart 40, setting 100 stores 40.
                this.heart = Mathf.Min(
                    value, Mathf.Max(this.heart, HEART_MAX));

                // Removes the oldest recharge times first so the list never holds more entries
                // than hearts; with 2 hearts and 4 times, the two oldest go.
                while (this.heart < this.listHeartChargeTimes.Count)
                {
                    this.listHeartChargeTimes.RemoveAt(0);
                }
                GameSystem.Dispatch(new HeartChanged());
			}
		}

        /// <summary>
        /// Increases are added to usedMileage and decreases are not. For example, going from 0 to
        /// 500 raises usedMileage to 500, and then spending down to 200 leaves it at 500. Setting
        /// the same value returns early with no message.
        /// </summary>
        public int Mileage
        {
            get
            {
                return this.mileage;
            }
            set
            {
                if (this.mileage == value)
                {
                    return;
                }

                var prev = this.mileage;
                this.mileage = value;
                GameSystem.Dispatch(new MileageChanged());
                if (prev < this.mileage)
                {
                    this.usedMileage += this.mileage - prev;
                }
                else
                {
                    // Only a decrease dispatches UsedMileageChanged, even though usedMileage
                    // itself does not change on that path.
                    GameSystem.Dispatch(new UsedMileageChanged());
                }
                return;
            }
        }

        public int AccMileage
        {
            get
            {
                return this.usedMileage;
            }
        }

        /// <summary>
        /// The private setter dispatches GoldChanged only when the value actually changes.
        /// </summary>
        public int Gold
        {
            get
            {
                return this.gold;
            }
            private set
            {
                if (this.gold != value)
                {
                    this.gold = value;
                    GameSystem.Dispatch(new GoldChanged());
                }
                return;
            }
        }

        /// <summary>
        /// Accumulated mileage minus current mileage: with 500 gained in all and 200 left, this
        /// returns 300.
        /// </summary>
        public int MileageEarned
        {
            get
            {
                return this.usedMileage - this.mileage;
            }
        }

        public int SharkFeedingCount
        {
            get
            {
                return this.sharkFeedingCount;
            }
            private set
            {
                this.sharkFeedingCount = value;
            }
        }

        /// <summary>
        /// The accessors below only hand out the wrappers built in the constructor. The ticket
        /// wrapper is the exception: AddPassedTicket replaces it, so a reference taken earlier
        /// keeps showing the old tickets.
        /// </summary>
        public ReadOnlyDictionary<int, ItemInfo> DictionaryReadOnlyItemInfo
        {
            get
            {
                return this.dictReadOnlyItemInfo;
            }
        }

        public ReadOnlyDictionary<int, AchievementInfo> DictReadOnlyAchievementInfo
        {
            get
            {
                return this.dictReadOnlyAchievementInfo;
            }
        }

        public ReadOnlyDictionary<int, CollectionInfo> DictReadOnlyCollectionInfo
        {
            get
            {
                return this.dictReadOnlyCollectionInfo;
            }
        }

        public ReadOnlyDictionary<int, CollectionSetInfo> DictReadOnlyCollectionSetInfo
        {
            get
            {
                return this.dictReadOnlyCollectionSetInfo;
            }
        }

        public ReadOnlyDictionary<int, CostumeInfo> DictReadyonlyCostumeInfo
        {
            get
            {
                return this.dictReadOnlyCostumeInfo;
            }
        }

        public ReadOnlyDictionary<int, StageRecord> DictReadOnlyClearRecordInfo
        {
            get
            {
                return this.dictReadOnlyClearRecordInfo;
            }
        }

        public ReadOnlyCollection<StageRecord> ReadOnlyLocalRecords
        {
            get
            {
                return this.readOnlyLocalRecords;
            }
        }

        public ReadOnlyDictionary<int, bool> DictReadyonlyPassedTicket
        {
            get
            {
                return this.dictReadOnlyPassedTicket;
            }
        }

        public ReadOnlyCollection<int> ReadyonlyClearedSideStages
        {
            get
            {
                return this.readOnlyClearedSideStages;
            }
        }

        public DateTime FirstPlayTime
        {
            get
            {
                return this.firstPlayTime;
            }
            private set
            {
                this.firstPlayTime = value;
            }
        }

        public DateTime LastPlayTime
        {
            get
            {
                return this.lastPlayTime;
            }
            private set
            {
                this.lastPlayTime = value;
            }
        }

        /// <summary>
        /// Remaining wait for the next heart, or zero once there are 5 or more. Reading Heart first
        /// also prunes future recharge times.
        /// </summary>
        public TimeSpan TimeToNextHeart
        {
            get
            {
                if ( this.Heart >= 5 )
                {
                    return TimeSpan.Zero;
                } 
                else
                {
                    // 마지막 하트충전시간 정보가 올바르지 않다면 (ex. 현재시간을 역행한다면) 마지막 하트충전시간을 현재 시간으로 교체
                    TimeSpan timeSpentFromLastHeartCharge = DateTime.UtcNow - LastPlayTime;
                    // A negative gap comes from a clock moved back, and a gap over 15 minutes
                    // includes the first call, when LastPlayTime is still DateTime.MinValue. Both
                    // restart the timer at now, so the result is a full 15 minutes.
                    if ( timeSpentFromLastHeartCharge.Ticks < 0 || timeSpentFromLastHeartCharge.TotalMinutes > HEART_CHARGE_TIME_MIN)
                    {
                        LastPlayTime = DateTime.UtcNow;
                        timeSpentFromLastHeartCharge = DateTime.UtcNow - LastPlayTime;
                    }

                    // With LastPlayTime 6 minutes ago this returns 9 minutes. This getter does not
                    // grant hearts; UpdateHeartCount does.
                    TimeSpan time = TimeSpan.FromMinutes( HEART_CHARGE_TIME_MIN ) - timeSpentFromLastHeartCharge;
                    return time;
                }
            }
        }

        /// <summary>
        /// Setting the cap also pulls NextStage down to it. NextStage 12 with a cap of 10 becomes
        /// 10, and a cap of -1 becomes 1 through the NextStage floor.
        /// </summary>
        public int MaximumPlayableStageCount
        {
            get
            {
                return this.maximumPlayableStageCount;
            }
            set
            {
                this.maximumPlayableStageCount = value;
                NextStage = UnityEngine.Mathf.Min(NextStage, MaximumPlayableStageCount);
            }
        }

        /// <summary>
        /// Returns the unsynced achievement counter, not a count of cleared stages.
        /// </summary>
        public int ClearStageCount
        {
            get
            {
                return this.unsyncedAchievementsCount;
            }
        }

        /// <summary>
        /// Resets progress, currencies and owned content to a fresh-player state without
        /// dispatching any change messages. Cleared side stages, nextSideStage, stageTryInfo, the
        /// unsynced achievement counter, isCheat, LastPlayTime and the stage cap are left as they
        /// are.
        /// </summary>
        public void Clear()
        {
            this.dictItemInfo.Clear();
            this.dictAchievementInfo.Clear();
            this.dictCollectionInfo.Clear();
            this.dictCollectionSetInfo.Clear();
            this.dictCostumeInfo.Clear();
            this.dictClearRecordInfo.Clear();
            this.listLocalRecords.Clear();
            this.dictPassedStageTicket.Clear();

            this.FirstPlayTime = DateTime.UtcNow;
            this.gold = 0;
            this.mileage = 0;
            this.usedMileage = 0;
            this.gem = 0;
            // A reset player starts with LIMIT_HEART hearts and no recharge history.
            this.heart = LIMIT_HEART;
            this.listHeartChargeTimes.Clear();
            this.NextStage = 1;
            this.RecentlyClearedStage = 0;
            this.sharkFeedingCount = 0;
            this.Unlocked_FishPass = 0;
        }

        /// <summary>
        /// Goes through the Gold and Mileage properties, so change messages fire and any mileage
        /// increase is added to the accumulated total.
        /// </summary>
        public void SyncToServer(int gem, int gold, int mileage)
        {
            this.gem = gem;
            this.Gold = gold;
            this.Mileage = mileage;
        }

        /// <summary>
        /// Writes the backing fields directly: no messages are sent, and the accumulated mileage is
        /// taken from the caller instead of being derived.
        /// </summary>
        public void ForceSyncToServer(int gem, int gold, int mileage, int usedMileage)
        {
            this.gem = gem;
            this.gold = gold;
            this.mileage = mileage;
            this.usedMileage = usedMileage;
        }

        /// <summary>
        /// Drops the first count records, which are the oldest, once they have been sent.
        /// List.RemoveRange throws if count is more than GetCountLocalRecord returns.
        /// </summary>
        public void SyncedRecords(int count)
        {
            this.listLocalRecords.RemoveRange(0, count);
        }

        /// <summary>
        /// A count of 1 becomes 0, and anything higher becomes 1, so an achievement change counted
        /// after the one just synced still shows as unsynced. A count of 0 is left alone.
        /// </summary>
        public void SyncedAchievements()
        {
            if ( unsyncedAchievementsCount == 1 )
            {
                unsyncedAchievementsCount = 0;
            }
            else if ( unsyncedAchievementsCount > 1 )
            {
                unsyncedAchievementsCount = 1;
            }
        }

        public void UnsyncedAchievements()
        {
            unsyncedAchievementsCount = 1;
        }

        /// <summary>
        /// Removes clear records from beginRecord's stage upward and drops beginRecord and every
        /// later entry from the unsynced list.
        /// </summary>
        public void RemoveClearRecordsWhenCheated(StageRecord beginRecord)
        {
            int stageNumber = beginRecord.stage;

            // ToList takes a snapshot so entries can be removed from the dictionary while looping.
            foreach (var pair in this.dictClearRecordInfo.ToList())
            {
                if (pair.Key >= stageNumber)
                {
                    this.dictClearRecordInfo.Remove(pair.Key);
                }
            }

            // Progress goes back to the first stage whose record was removed; a side stage number
            // is above every main stage, so it leaves progress as it was. This writes to
            // Model.GameInfo rather than to this instance.
            Model.GameInfo.NextStage = System.Math.Min(stageNumber, Model.GameInfo.NextStage);

            // If beginRecord is not in the unsynced list, the clear records and progress have
            // still been rolled back and only the list trimming is skipped.
            int indexOf = this.listLocalRecords.IndexOf(beginRecord);
            if (indexOf == -1)
                return;
            this.listLocalRecords.RemoveRange(indexOf, this.listLocalRecords.Count - indexOf);
        }

        /// <summary>
        /// Drops every unsynced record and marks the player; nothing here clears isCheat again.
        /// </summary>
        public void FoundCheatRecord()
        {
            this.listLocalRecords.Clear();
            this.isCheat = true;
        }

        public void ClearAllUnsyncedRecords()
        {
            this.listLocalRecords.Clear();
        }

        /// <summary>
        /// Only raises progress: with NextStage 5, a server value of 7 moves it to 8 (within the
        /// stage cap), while a value of 3 changes nothing.
        /// </summary>
        public void RestoreStageFromParse(int stageNumber)
        {
            if ( NextStage < stageNumber + 1 )
            {
                ForceSetNextStage(stageNumber + 1);
                // The map refresh is skipped when no MapController module is running; progress is
                // still updated.
                MapController mapController = GameSystem.FindModule<MapController>();
                if (mapController != null)
                {
                    mapController.UpdateAllRegions();
                    mapController.RefreshStageActiveStatus();
                }
            }
        }

        /// <summary>
        /// Only the keys matter: each one is parsed as an int and added if missing, and the values
        /// are ignored. A key that is not numeric makes Convert.ToInt32 throw.
        /// </summary>
        public void UpdateAchievementsFromParse(Dictionary<string, object> dict)
        {
            foreach (var pair in dict)
            { 
                var		key = System.Convert.ToInt32(pair.Key);
                if (!this.DictReadOnlyAchievementInfo.ContainsKey(key))
                {
                    var info = new AchievementInfo();
                    this.AddOrUpdate(key, info);
                }
            }
        }

        /// <summary>
        /// Merges server counts so they only go up. Local 1 with server 2 becomes 2, and local 2
        /// with server 0 stays 2.
        /// </summary>
        public void UpdateCollectionsFromParse(Dictionary<string, object> dict)
        {
            foreach (var pair in dict)
            {
                var     key = System.Convert.ToInt32(pair.Key);
                var     value = System.Convert.ToInt32(pair.Value);

                if (false == this.DictReadOnlyCollectionInfo.ContainsKey(key))
                {
                    var info = new CollectionInfo(value);
                    // Each store goes through AddOrUpdate, which recounts the sets this collection
                    // belongs to and dispatches CollectionUpdated once per key.
                    this.AddOrUpdate(key, info);
                }
                else
                {
                    var info = this.DictReadOnlyCollectionInfo[key];
                    bool isLowerVersion = (info.IsAcquired < value);
                    if (isLowerVersion)
                    {
                        var newInfo = new CollectionInfo(value);
                        this.AddOrUpdate(key, newInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Merges server costume states, keeping the higher of the local and server state for each
        /// key.
        /// </summary>
        public void UpdateCostumesFromParse(Dictionary<string, object> dict)
        {
            foreach (var pair in dict)
            {
                var     key = System.Convert.ToInt32(pair.Key);
                // Enum.Parse accepts either a member name such as "Acquired" or its number as
                // text; any other text throws.
                CostumeInfo.CostumeState state = (CostumeInfo.CostumeState)System.Enum.Parse(typeof(CostumeInfo.CostumeState), System.Convert.ToString(pair.Value));

                if (false == this.DictReadyonlyCostumeInfo.ContainsKey(key))
                {
                    var info = new CostumeInfo(state);
                    this.AddOrUpdate(key, info);
                }
                else
                {
                    var info = this.DictReadyonlyCostumeInfo[key];
                    bool isLowerVersion = (info.State < state);
                    if (isLowerVersion)
                    {
                        var newInfo = new CostumeInfo(state);
                        this.AddOrUpdate(key, newInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Only the "SharkCount" key is read, and it replaces the local count on Model.GameInfo
        /// instead of being added to it. Other keys are ignored.
        /// </summary>
        public void RestoreMiscsFromParse(Dictionary<string, object> dict)
        {
            foreach (var pair in dict)
            {
                string      key = System.Convert.ToString(pair.Key);

                if (key == "SharkCount")
                {
                    var		value = System.Convert.ToInt32(pair.Value);
                    Model.GameInfo.ForceSetSharkCount(value);
                }
            }
        }

        /// <summary>
        /// A "Review" key only ever sets the flag to true; a missing key leaves it as it was.
        /// </summary>
        public void CheckEventFromParse(List<object> keys)
        {
            foreach (var key in keys)
            {
                var		value = System.Convert.ToString(key);

                if (value == "Review")
                {
                    Model.UserInfo.HasReviewEvent = true;
                }
            }
        }

        /// <summary>
        /// Adds server counts to the local ones: local 3 with server 2 becomes 5, and an item with
        /// no local entry takes the server value. Names the data table does not recognise map to -1
        /// and are skipped.
        /// </summary>
        public void AddItemsFromParse(Dictionary<string, object> dict)
        {
            foreach (var pair in dict)
            {
                int itemId = Model.Data.ItemServerNameToId(pair.Key);
                if (itemId == -1)
                {
                    continue;
                }

				int		count = 0;
                if (Model.GameInfo.DictionaryReadOnlyItemInfo.ContainsKey(itemId))
                {
                    var		value = System.Convert.ToInt32(pair.Value);
                    count = Model.GameInfo.DictionaryReadOnlyItemInfo[itemId].Count + value;
                    var info = new ItemInfo(count);
                    Model.GameInfo.AddOrUpdate(itemId, info);
                }
                else
                {
                    var		value = System.Convert.ToInt32(pair.Value);
                    var info = new ItemInfo(value);
                    Model.GameInfo.AddOrUpdate(itemId, info);
                }
            }
        }

        /// <summary>
        /// Replaces local counts with server counts, minus any uses already recorded for the stage
        /// in progress.
        /// </summary>
        public void SetItemsFromParse(Dictionary<string, object> dict)
        {
            foreach (var pair in dict)
            {
                int		itemId = Model.Data.ItemServerNameToId(pair.Key);
                if (itemId == -1)
                {
                    continue;
                }

                var		value = System.Convert.ToInt32(pair.Value);
                // During a game, a server count of 5 with 2 recorded uses for this item stores 3.
                // Outside a game the server value is kept as it is.
                value = GetEffectiveItemCount(value, itemId, pair.Key);
                var		info = new ItemInfo(value);
                Model.GameInfo.AddOrUpdate(itemId, info);
            }
        }

        /// <summary>
        /// Keeps the lower of the server and local counts. Server 3 with local 5 stores 3, and an
        /// item with no local entry counts as 0, so it is stored as 0.
        /// </summary>
        public void SetMinItemsFromParse(Dictionary<string, object> dict)
        {
            foreach (var pair in dict)
            {
                int itemId = Model.Data.ItemServerNameToId(pair.Key);
                if (itemId == -1)
                {
                    continue;
                }

                int value = System.Convert.ToInt32(pair.Value);
                int localCount = 0;
                if (Model.GameInfo.DictionaryReadOnlyItemInfo.ContainsKey(itemId))
                {
                    localCount = Model.GameInfo.DictionaryReadOnlyItemInfo[itemId].Count;
                }
                int minCount = Mathf.Min(value, localCount);
                var info = new ItemInfo(minCount);
                Model.GameInfo.AddOrUpdate(itemId, info);
            }
        }

        /// <summary>
        /// Empties the recharge history, which the heart trimming and the save depend on; nothing
        /// here changes the heart count or the timer.
        /// </summary>
        public void ResetHeartChargeTimes_Dangerous()
        {
            this.listHeartChargeTimes.Clear();
        }

        /// <summary>
        /// Returns the side stage stored after the last first clear, or the start of the first side
        /// city range when none is stored, or -1 when the data has no side cities.
        /// </summary>
        public int GetNextSideStage()
        {
            int sideStage = this.nextSideStage;
            if (sideStage == 0)
            {
                if (Model.Data.sideCityTable_StartEndPairs.Count > 0)
                {
                    sideStage = Model.Data.sideCityTable_StartEndPairs[0][0];
                }
                else
                {
                    sideStage = -1;
                }
            }
            return sideStage;
        }

        /// <summary>
        /// Side stages are looked up in the cleared side stage list. Main stages count as cleared
        /// when they are below NextStage: with NextStage 7, stage 6 is cleared and stage 7 is not.
        /// </summary>
        public bool IsClearedStage(int stageNumber)
        {
            if (Model.Data.IsSideStageNumber(stageNumber))
            {
                return Model.GameInfo.ReadyonlyClearedSideStages.Contains(stageNumber);
            }
            else
            {
                return stageNumber < this.NextStage;
            }
        }

        /// <summary>
        /// Loads the "GameInfo" section written by Serialize. Scalar fields go straight into
        /// backing fields, skipping the property rules and messages except where a property is
        /// used. Because JsonTextReader only moves forward, the sections are read in the order
        /// Serialize writes them.
        /// </summary>
        public void			Deserialize(JsonTextReader json)
		{
			int			value = 0;

			if (JsonTextReaderExtMethod.FindProperty(json, "GameInfo"))
			{
                // Each value is reset to 0 before a read, so a missing key loads as 0 rather than
                // as the previous field's value.
                value = 0;
				JsonTextReaderExtMethod.FindObject(json, "NextStage", out value);
				this.NextStage = value;

                value = 0;
                JsonTextReaderExtMethod.FindObject(json, "NextSideStage", out value);
                this.nextSideStage = value;

                value = 0;
				JsonTextReaderExtMethod.FindObject(json, "HeartCount", out value);
                this.heart = value;

                value = 0;
                JsonTextReaderExtMethod.FindObject(json, "Mileage", out value);
                this.mileage = value;

                value = 0;
                JsonTextReaderExtMethod.FindObject(json, "AccMileage", out value);
                this.usedMileage = value;

                value = 0;
                JsonTextReaderExtMethod.FindObject(json, "Gold", out value);
                this.gold = value;

                value = 0;
                JsonTextReaderExtMethod.FindObject(json, "Gem", out value);
                this.gem = value;

                // "Mileage" is read a second time to match the second "Mileage" key that Serialize
                // writes after "Gem".
                value = 0;
                JsonTextReaderExtMethod.FindObject(json, "Mileage", out value);
                this.mileage = value;

                // Times are stored as the text of DateTime.ToBinary and restored with FromBinary,
                // which keeps the DateTimeKind. An empty value keeps the current time, and text
                // that is not a number makes long.Parse throw.
                string      time_string = string.Empty;
                time_string = string.Empty;
                JsonTextReaderExtMethod.FindObject(json, "FirstPlayTime", out time_string);
                if (false == time_string.IsNullOrEmpty())
                {
                    this.FirstPlayTime = DateTime.FromBinary(long.Parse(time_string));
                }

                time_string = string.Empty;
                JsonTextReaderExtMethod.FindObject(json, "LastPlayTime", out time_string);
                if (false == time_string.IsNullOrEmpty())
                {
                    this.LastPlayTime = DateTime.FromBinary(long.Parse(time_string));
                }

                value = 0;
                JsonTextReaderExtMethod.FindObject(json, "RecentlyClearedStage", out value);
                this.RecentlyClearedStage = value;

                value = 0;
                JsonTextReaderExtMethod.FindObject(json, "SharkFeedingCount", out value);
                this.SharkFeedingCount = value;

                // With both debug options on, hearts go through the setter, so the result is
                // HEART_MAX unless the saved count is already higher.
                if (GameSystem.Config.GetBool("DebugMenu") && GameSystem.Config.GetBool("Heart24"))
                {
                    this.Heart = MAX_HEART_COUNT;
                }

                // The sub-sections follow Serialize's write order; reordering either side would
                // make the forward-only reader miss sections.
                DeserializeHeartChangeTimes(json);
                DeserializeClearRecords(json);
                DeserializeUnsyncedRecords(json);
				DeserializeItems(json);
				DeserializeAchievements(json);
				DeserializeCollections(json);
				DeserializeCostumes(json);
                DeserializePassedTickets(json);
		        DeserializeFirstClearInfo(json);
                DeserializeUnsyncedAchievements(json);
                DeserializeClearedSideStages(json);
            }
        }

        /// <summary>
        /// Loads best clear records into dictClearRecordInfo, keyed by stage number.
        /// </summary>
        private void DeserializeClearRecords(JsonTextReader json)
        {
			if (JsonTextReaderExtMethod.FindProperty(json, "ClearRecords"))
			{
                int			count = 0;
                JsonTextReaderExtMethod.FindObject(json, "Count", out count);

				if (JsonTextReaderExtMethod.FindProperty(json, "Record"))
				{
					for (var i = 0; i < count; ++i)
					{
						var		record = new StageRecord();
						JsonTextReaderExtMethod.FindObject(json, "Id", out record.recordId);
                        // Every loaded clear record is rewritten to the current user's id,
                        // whatever id was saved.
                        if (record.recordId != Model.UserInfo.MyId)
                        {
                            record.recordId = Model.UserInfo.MyId;
                        }
                        JsonTextReaderExtMethod.FindObject(json, "Number", out record.stage);
						JsonTextReaderExtMethod.FindObject(json, "Time", out record.time);
                        JsonTextReaderExtMethod.FindObject(json, "Star", out record.star);
                        JsonTextReaderExtMethod.FindObject(json, "EarnedGold", out record.EarnedGold);
                        JsonTextReaderExtMethod.FindObject(json, "EarnedMileage", out record.EarnedMileage);

                        var			time_binary = DateTime.MinValue;
						var			time_string = string.Empty;

						time_string = string.Empty;
						JsonTextReaderExtMethod.FindObject(json, "Timestamp", out time_string);
						if ( false == string.IsNullOrEmpty( time_string ) )
						{
							time_binary = DateTime.FromBinary(long.Parse(time_string));
						}
						record.lastPlayTime = time_binary;

                        time_binary = DateTime.MinValue;
                        time_string = string.Empty;
                        JsonTextReaderExtMethod.FindObject(json, "FirstClearTime", out time_string);
                        if ( false == string.IsNullOrEmpty( time_string ) )
                        {
                            time_binary = DateTime.FromBinary(long.Parse(time_string));
                        }
                        record.firstClearTm = time_binary;

                        JsonTextReaderExtMethod.FindObject(json, "TryCount", out record.replayCount);
                        record.usedItems = new Dictionary<string, int>();
			            if (JsonTextReaderExtMethod.FindProperty(json, "UsedItems"))
			            {
                            int	usedItemsCount = 0;
			                JsonTextReaderExtMethod.FindObject(json, "Count", out usedItemsCount);
                               			            
                            if (JsonTextReaderExtMethod.FindProperty(json, "UsedItem"))
                            {
                                for (var j = 0; j < usedItemsCount; j++)
                                {
                                    string itemId = string.Empty;
                                    int usedItemCount = 0;
                                    JsonTextReaderExtMethod.FindObject(json, "Id", out itemId);
                                    JsonTextReaderExtMethod.FindObject(json, "Count", out usedItemCount);
                                    record.usedItems.AddIfNotExist(itemId, usedItemCount);
                                }
                            }
                        }

                        // The stage check comes only after every field of the entry, including its
                        // used items, has been read, so the reader is positioned at the next entry
                        // when an entry is skipped.
                        if (record.stage <= 0)
                        {
                            Debug.Log( "Deserialize - ClearRecord Stage 0 Error - " + record.stage );
                            continue;
                        }

						this.dictClearRecordInfo.AddOrUpdate(record.stage, record);
					}
				}
			}
        }

        /// <summary>
        /// Rebuilds the recharge history from a flat array of binary time strings.
        /// </summary>
        private void DeserializeHeartChangeTimes(JsonTextReader json)
        {
            if (JsonTextReaderExtMethod.FindProperty(json, "HeartChargeTimes"))
            {
                this.listHeartChargeTimes.Clear();

                int count = 0;
                JsonTextReaderExtMethod.FindObject(json, "Count", out count);

                if (JsonTextReaderExtMethod.FindProperty(json, "Time"))
                {
                    for (int i = 0; i < count; ++i)
                    {
                        // Null entries and entries that are not strings are skipped, and each
                        // still uses up one of the count iterations.
                        if (json.Read() && json.Value == null)
                        {
                            continue;
                        }

                        string value = json.Value as string;
                        if (value.IsNullOrEmpty())
                        {
                            continue;
                        }

                        this.listHeartChargeTimes.Add(DateTime.FromBinary(long.Parse(value)));
                    }

                    // 다음 json의 시작 위치로 이동한다. (나에게 할당된 "]" 부분을 건너뛴다.)
                    json.Read();
                }

                // Sorted oldest first, as the Heart setter expects when it trims from the front.
                this.listHeartChargeTimes.Sort((x, y) => x.CompareTo(y));
            }
        }

        /// <summary>
        /// Replaces every item count with the saved ones.
        /// </summary>
        private void DeserializeItems(JsonTextReader json)
		{
			if (JsonTextReaderExtMethod.FindProperty(json, "Items"))
			{
                this.dictItemInfo.Clear();

                int count = 0;
				JsonTextReaderExtMethod.FindObject(json, "Count", out count);

				if (JsonTextReaderExtMethod.FindProperty(json, "Item"))
				{
					for (int i = 0; i < count; ++i)
					{
						int id = 0;
						JsonTextReaderExtMethod.FindObject(json, "Id", out id);

                        int c = 0;
                        JsonTextReaderExtMethod.FindObject(json, "Count", out c);

                        // Both fields are read before the id check so that a skipped entry still
                        // moves the reader past its data. Dictionary.Add throws if an id appears
                        // twice.
                        if (id == 0)
                        {
                            continue;
                        }

						this.dictItemInfo.Add(System.Convert.ToInt32(id), new ItemInfo(c));
					}
				}				
			}
		}

		/// <summary>
		/// Loads achievement ids from a flat array of numbers; null and 0 entries are skipped.
		/// </summary>
		private void DeserializeAchievements(JsonTextReader json)
		{
			if (JsonTextReaderExtMethod.FindProperty(json, "Achievements"))
			{
				int count = 0;
				JsonTextReaderExtMethod.FindObject(json, "Count", out count);

				if (JsonTextReaderExtMethod.FindProperty(json, "Achievement"))
				{
					for (int i = 0; i < count; ++i)
					{
						if (json.Read() && json.Value == null)
						{
							continue;
						}

						int value = System.Convert.ToInt32(json.Value);
						if (value == 0)
						{
							continue;
						}

						// The dictionary is not cleared first, so Dictionary.Add throws on an id
						// that is already present.
						this.dictAchievementInfo.Add(value, new AchievementInfo());
					}

					// 다음 json의 시작 위치로 이동한다. (나에게 할당된 "]" 부분을 건너뛴다.)
					json.Read();
				}
			}
		}

        /// <summary>
        /// Loads collection counts, then rebuilds the per-set owned counts from the collection set
        /// table.
        /// </summary>
        private void DeserializeCollections(JsonTextReader json)
        {
            if (JsonTextReaderExtMethod.FindProperty(json, "Collections"))
            {
                int count = 0;
                JsonTextReaderExtMethod.FindObject(json, "Count", out count);

                if (JsonTextReaderExtMethod.FindProperty(json, "Collection"))
                {
                    for (int i = 0; i < count; ++i)
                    {
                        int id;
                        id = 0;
                        JsonTextReaderExtMethod.FindObject(json, "Id", out id);

                        int c = 0;
                        JsonTextReaderExtMethod.FindObject(json, "Count", out c);

                        if (id == 0)
                        {
                            continue;
                        }

                        this.dictCollectionInfo.Add(System.Convert.ToInt32(id), new CollectionInfo(c));
                    }
                }

                // A set is counted by how many of its collection ids have an entry at all,
                // whatever the stored count. For a set of 4 with 3 owned, CollectionSetInfo(3) is
                // stored and no buff is added; with all 4 owned the set's buff effect is also
                // added.
                foreach (var setKeyValue in Model.Data.collectionSetTable)
                {
                    GameData.CollectionSet setInfo = setKeyValue.Value;
                    int setValue = 0;
                    for (int i = 0; i < setInfo.collectionList.Count; ++i)
                    {
                        if (this.dictCollectionInfo.ContainsKey(setInfo.collectionList[i].id) == false)
                        {
                            continue;
                        }
                        ++setValue;
                    }

                    if (0 < setValue)
                    {
                        this.dictCollectionSetInfo.Add(setKeyValue.Key, new CollectionSetInfo(setValue));
                        if (setInfo.collectionList.Count == setValue)
                            BuffEffectBuffer.g_BuffEffectBuffer.Add(setInfo.effectType, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Loads costume states through AddOrUpdate, so acquired costumes add their buff effects
        /// and CostumeUpdated is dispatched for each one.
        /// </summary>
        private void DeserializeCostumes(JsonTextReader json)
        {
            if (JsonTextReaderExtMethod.FindProperty(json, "Costumes"))
            {
                int count = 0;
                JsonTextReaderExtMethod.FindObject(json, "Count", out count);

                if (JsonTextReaderExtMethod.FindProperty(json, "Costume"))
                {
                    for (int i = 0; i < count; ++i)
                    {
                        int id = 0;
                        JsonTextReaderExtMethod.FindObject(json, "Id", out id);

                        int state = 0;
                        JsonTextReaderExtMethod.FindObject(json, "State", out state);

                        if (id == 0)
                        {
                            continue;
                        }

                        int keyValue = System.Convert.ToInt32(id);
                        // The saved int is cast to CostumeState without a range check.
                        this.AddOrUpdate(keyValue, new CostumeInfo((CostumeInfo.CostumeState)state));
                    }
                }
            }
        }

        /// <summary>
        /// Loads passed tickets as stage number to flag pairs; Dictionary.Add throws on a repeated
        /// stage.
        /// </summary>
        private void DeserializePassedTickets(JsonTextReader json)
        {
            if (JsonTextReaderExtMethod.FindProperty(json, "PassedTickets"))
            {
                int count = 0;
                JsonTextReaderExtMethod.FindObject(json, "Count", out count);

                if (JsonTextReaderExtMethod.FindProperty(json, "Ticket"))
                {
                    for (int i = 0; i < count; ++i)
                    { 
                        int stageNumber = 0;
                        JsonTextReaderExtMethod.FindObject(json, "Stage", out stageNumber);
                        bool isPassed = true;
                        JsonTextReaderExtMethod.FindObject(json, "Passed", out isPassed);
                        
                        this.dictPassedStageTicket.Add(stageNumber, isPassed);
                    }
                }
            }
        }

        /// <summary>
        /// Loads records still waiting for a sync. Unlike clear records, the saved id is kept as it
        /// is.
        /// </summary>
        private void DeserializeUnsyncedRecords(JsonTextReader json)
        {
            if (JsonTextReaderExtMethod.FindProperty(json, "UnsyncedRecords"))
            {
                int count = 0;
                JsonTextReaderExtMethod.FindObject(json, "Count", out count);

                if (JsonTextReaderExtMethod.FindProperty(json, "Record"))
                {
                    for (int i = 0; i < count; ++i)
                    {
                        var record = new StageRecord();
                        JsonTextReaderExtMethod.FindObject(json, "Id", out record.recordId);
                        JsonTextReaderExtMethod.FindObject(json, "Number", out record.stage);
                        JsonTextReaderExtMethod.FindObject(json, "Time", out record.time);
                        JsonTextReaderExtMethod.FindObject(json, "Star", out record.star);
                        JsonTextReaderExtMethod.FindObject(json, "EarnedGold", out record.EarnedGold);
                        JsonTextReaderExtMethod.FindObject(json, "EarnedMileage", out record.EarnedMileage);

                        var time_binary = DateTime.MinValue;
                        var time_string = string.Empty;

                        time_string = string.Empty;
                        JsonTextReaderExtMethod.FindObject(json, "Timestamp", out time_string);
                        if (false == string.IsNullOrEmpty(time_string))
                        {
                            time_binary = DateTime.FromBinary(long.Parse(time_string));
                        }
                        record.lastPlayTime = time_binary;

                        time_binary = DateTime.MinValue;
                        time_string = string.Empty;
                        JsonTextReaderExtMethod.FindObject(json, "FirstClearTime", out time_string);
                        if (false == string.IsNullOrEmpty(time_string))
                        {
                            time_binary = DateTime.FromBinary(long.Parse(time_string));
                        }
                        record.firstClearTm = time_binary;

                        JsonTextReaderExtMethod.FindObject(json, "TryCount", out record.replayCount);
                        record.usedItems = new Dictionary<string, int>();

                        if (JsonTextReaderExtMethod.FindProperty(json, "UsedItems"))
                        {
                            int usedItemsCount = 0;
                            JsonTextReaderExtMethod.FindObject(json, "Count", out usedItemsCount);
                            
                            if (JsonTextReaderExtMethod.FindProperty(json, "UsedItem"))
                            {
                                for (int j = 0; j < usedItemsCount; j++)
                                {
                                    string itemId = string.Empty;
                                    int usedItemCount = 0;
                                    JsonTextReaderExtMethod.FindObject(json, "Id", out itemId);
                                    JsonTextReaderExtMethod.FindObject(json, "Count", out usedItemCount);
                                    record.usedItems.AddIfNotExist(itemId, usedItemCount);
                                }
                            }
                        }

                        if (record.stage <= 0)
                        {
                            Debug.Log("Deserialize - UnsyncedRecords Stage 0 Error - " + record.stage);
                            continue;
                        }

                        // Entries are appended in file order, which Serialize writes oldest first.
                        this.listLocalRecords.AddIfNotExist(record);
                    }
                }
            }
        }

        /// <summary>
        /// The counter is saved under the key "TryCount" and is capped at 1 on load, so any number
        /// of pending changes loads as a single pending sync.
        /// </summary>
        private void DeserializeUnsyncedAchievements(JsonTextReader json)
        {
            if ( JsonTextReaderExtMethod.FindProperty( json, "UnsyncedAchievements" ) )
            {
                JsonTextReaderExtMethod.FindObject( json, "TryCount", out unsyncedAchievementsCount );
                if ( unsyncedAchievementsCount > 1 )
                {
                    unsyncedAchievementsCount = 1;
                }
            }
        }

        /// <summary>
        /// Restores the attempt counter for the current next stage that SetupStage keeps.
        /// </summary>
        private void DeserializeFirstClearInfo(JsonTextReader json)
        {
            if ( JsonTextReaderExtMethod.FindProperty( json, "FirstClearInfo" ) )
            {
                JsonTextReaderExtMethod.FindObject( json, "StageNumber", out stageTryInfo.stageNumber );
                JsonTextReaderExtMethod.FindObject( json, "TryCount", out stageTryInfo.tryCount );
            }
        }

        /// <summary>
        /// Replaces the cleared side stage list from a flat number array. It is not sorted on load;
        /// it stays in order because Serialize writes the list in its sorted order.
        /// </summary>
        private void DeserializeClearedSideStages(JsonTextReader json)
        {
            if (JsonTextReaderExtMethod.FindProperty(json, "ClearedSideStages"))
            {
                // Cleared before reading, so a save that contains this section fully defines the
                // list.
                clearedSideStages.Clear();

                int count = 0;
                JsonTextReaderExtMethod.FindObject(json, "Count", out count);

                if (JsonTextReaderExtMethod.FindProperty(json, "ClearedStage"))
                {
                    for (int i = 0; i < count; ++i)
                    {
                        json.Read();

                        if (json.Value == null)
                        {
                            continue;
                        }

                        int value = System.Convert.ToInt32(json.Value);
                        if (value == 0)
                        {
                            continue;
                        }

                        clearedSideStages.AddIfNotExist(value);
                   }

                    // 다음 json의 시작 위치로 이동한다. (나에게 할당된 "]" 부분을 건너뛴다.)
                    json.Read();
                }
            }
        }

        // ------------------------------------------------------------------------

        public void			Serialize(JsonTextWriter json)
		{
            // Everything is written inside one "GameInfo" object, closed by the last
            // WriteEndObject. The key order must stay in step with Deserialize.
            JsonTextWriterExtMethod.WriteStartObject(json, "GameInfo");

            JsonTextWriterExtMethod.WriteKeyValue(json, "NextStage", this.NextStage);
            JsonTextWriterExtMethod.WriteKeyValue(json, "NextSideStage", this.nextSideStage);
            // Reading Heart here prunes future recharge times before the count is written.
            JsonTextWriterExtMethod.WriteKeyValue(json, "HeartCount", this.Heart);
            JsonTextWriterExtMethod.WriteKeyValue(json, "Mileage", this.Mileage);
            JsonTextWriterExtMethod.WriteKeyValue(json, "AccMileage", this.AccMileage);
            JsonTextWriterExtMethod.WriteKeyValue(json, "Gold", this.Gold);
            JsonTextWriterExtMethod.WriteKeyValue(json, "Gem", this.gem);
            JsonTextWriterExtMethod.WriteKeyValue(json, "Mileage", this.Mileage);
            JsonTextWriterExtMethod.WriteKeyValue(json, "FirstPlayTime", this.FirstPlayTime.ToBinary().ToString());
            JsonTextWriterExtMethod.WriteKeyValue(json, "LastPlayTime", this.LastPlayTime.ToBinary().ToString());
            JsonTextWriterExtMethod.WriteKeyValue(json, "RecentlyClearedStage", this.RecentlyClearedStage);
            JsonTextWriterExtMethod.WriteKeyValue(json, "SharkFeedingCount", this.SharkFeedingCount);

            // Each recharge time is written as the text of its binary form, matching the
            // long.Parse in DeserializeHeartChangeTimes.
            JsonTextWriterExtMethod.WriteStartObject(json, "HeartChargeTimes");

            JsonTextWriterExtMethod.WriteKeyValue(json, "Count", this.listHeartChargeTimes.Count);
            JsonTextWriterExtMethod.WriteStartArray(json, "Time");

            for (int i = 0; i < this.listHeartChargeTimes.Count; ++i)
            {
                DateTime value = this.listHeartChargeTimes[i];
                json.WriteValue(value.ToBinary().ToString());
            }

            json.WriteEndArray();
            json.WriteEndObject();
            
            // Each record object holds its fields plus a nested "UsedItems" object with a count
            // and an array of id and count pairs, the same layout DeserializeClearRecords reads.
            JsonTextWriterExtMethod.WriteStartObject(json, "ClearRecords");
			JsonTextWriterExtMethod.WriteKeyValue(json, "Count", this.DictReadOnlyClearRecordInfo.Count);
			JsonTextWriterExtMethod.WriteStartArray(json, "Record");
			foreach (var item in this.DictReadOnlyClearRecordInfo)
			{
				json.WriteStartObject();

				StageRecord value = item.Value;
				JsonTextWriterExtMethod.WriteKeyValue(json, "Id", value.recordId);
				JsonTextWriterExtMethod.WriteKeyValue(json, "Number", value.stage);
				JsonTextWriterExtMethod.WriteKeyValue(json, "Time", value.time);
                JsonTextWriterExtMethod.WriteKeyValue(json, "Star", value.star);
				JsonTextWriterExtMethod.WriteKeyValue(json, "EarnedGold", value.EarnedGold);
                JsonTextWriterExtMethod.WriteKeyValue(json, "EarnedMileage", value.EarnedMileage);
                JsonTextWriterExtMethod.WriteKeyValue(json, "Timestamp", value.lastPlayTime.ToBinary().ToString());
                JsonTextWriterExtMethod.WriteKeyValue(json, "FirstClearTime", value.firstClearTm.ToBinary().ToString());
                JsonTextWriterExtMethod.WriteKeyValue(json, "TryCount", value.replayCount);
                JsonTextWriterExtMethod.WriteStartObject(json, "UsedItems");
                JsonTextWriterExtMethod.WriteKeyValue(json, "Count", value.usedItems.Count);
                JsonTextWriterExtMethod.WriteStartArray(json, "UsedItem");
                for (int i = 0; i < value.usedItems.Count; ++i)
                {
                    var pair = value.usedItems.ElementAt(i);
                    json.WriteStartObject();
                    JsonTextWriterExtMethod.WriteKeyValue(json, "Id", pair.Key);
                    JsonTextWriterExtMethod.WriteKeyValue(json, "Count", pair.Value);                                    
                    json.WriteEndObject();
                }
                json.WriteEndArray();
                json.WriteEndObject();

                json.WriteEndObject();
			}
			json.WriteEndArray();
			json.WriteEndObject();           
                                        
            // Same record layout as the clear records, so both sections share the same reading
            // code path.
            JsonTextWriterExtMethod.WriteStartObject(json, "UnsyncedRecords");
            JsonTextWriterExtMethod.WriteKeyValue(json, "Count", this.ReadOnlyLocalRecords.Count);
            JsonTextWriterExtMethod.WriteStartArray(json, "Record");
            foreach (var value in this.ReadOnlyLocalRecords)
            {
                json.WriteStartObject();
                JsonTextWriterExtMethod.WriteKeyValue(json, "Id", value.recordId);
                JsonTextWriterExtMethod.WriteKeyValue(json, "Number", value.stage);
                JsonTextWriterExtMethod.WriteKeyValue(json, "Time", value.time);
                JsonTextWriterExtMethod.WriteKeyValue(json, "Star", value.star);
                JsonTextWriterExtMethod.WriteKeyValue(json, "EarnedGold", value.EarnedGold);
                JsonTextWriterExtMethod.WriteKeyValue(json, "EarnedMileage", value.EarnedMileage);
                JsonTextWriterExtMethod.WriteKeyValue(json, "Timestamp", value.lastPlayTime.ToBinary().ToString());
                JsonTextWriterExtMethod.WriteKeyValue(json, "FirstClearTime", value.firstClearTm.ToBinary().ToString());
                JsonTextWriterExtMethod.WriteKeyValue(json, "TryCount", value.replayCount);
                JsonTextWriterExtMethod.WriteStartObject(json, "UsedItems");
                JsonTextWriterExtMethod.WriteKeyValue(json, "Count", value.usedItems.Count);
                JsonTextWriterExtMethod.WriteStartArray(json, "UsedItem");
                for (int i = 0; i < value.usedItems.Count; ++i)
                {
                    var pair = value.usedItems.ElementAt(i);
                    json.WriteStartObject();
                    JsonTextWriterExtMethod.WriteKeyValue(json, "Id", pair.Key);
                    JsonTextWriterExtMethod.WriteKeyValue(json, "Count", pair.Value);                                    
                    json.WriteEndObject();
                }
                json.WriteEndArray();
                json.WriteEndObject();                                
                json.WriteEndObject();
            }
            json.WriteEndArray();
            json.WriteEndObject();
            								
			// Every section writes its "Count" before its array, because the readers use that
			// count to know how many entries to take.
			JsonTextWriterExtMethod.WriteStartObject(json, "Items");
			JsonTextWriterExtMethod.WriteKeyValue(json, "Count", this.DictionaryReadOnlyItemInfo.Count);
			JsonTextWriterExtMethod.WriteStartArray(json, "Item");
			for (var i = 0; i < this.DictionaryReadOnlyItemInfo.Count; ++i)
			{
				var pair = this.DictionaryReadOnlyItemInfo.ElementAt(i);
				json.WriteStartObject();
				JsonTextWriterExtMethod.WriteKeyValue(json, "Id", pair.Key);
				JsonTextWriterExtMethod.WriteKeyValue(json, "Count", pair.Value.Count);
				json.WriteEndObject();
			}
			json.WriteEndArray();
			json.WriteEndObject();

			JsonTextWriterExtMethod.WriteStartObject(json, "Achievements");
			JsonTextWriterExtMethod.WriteKeyValue(json, "Count", this.DictReadOnlyAchievementInfo.Count);
			JsonTextWriterExtMethod.WriteStartArray(json, "Achievement");
			for (var i = 0; i < this.DictReadOnlyAchievementInfo.Count; ++i)
			{
				var pair = this.DictReadOnlyAchievementInfo.ElementAt(i);
				// Achievements are written as bare ids with no object around them, which is what
				// DeserializeAchievements reads.
				json.WriteValue(pair.Key);
			}
			json.WriteEndArray();
			json.WriteEndObject();

            JsonTextWriterExtMethod.WriteStartObject(json, "Collections");
            JsonTextWriterExtMethod.WriteKeyValue(json, "Count", this.DictReadOnlyCollectionInfo.Count);
            JsonTextWriterExtMethod.WriteStartArray(json, "Collection");
            for (var i = 0; i < this.DictReadOnlyCollectionInfo.Count; ++i)
            {
                var pair = this.DictReadOnlyCollectionInfo.ElementAt(i);
                json.WriteStartObject();
                JsonTextWriterExtMethod.WriteKeyValue(json, "Id", pair.Key);
                JsonTextWriterExtMethod.WriteKeyValue(json, "Count", pair.Value.IsAcquired);
                json.WriteEndObject();
            }
            json.WriteEndArray();
            json.WriteEndObject();

            JsonTextWriterExtMethod.WriteStartObject(json, "Costumes");
            JsonTextWriterExtMethod.WriteKeyValue(json, "Count", this.DictReadyonlyCostumeInfo.Count);
            JsonTextWriterExtMethod.WriteStartArray(json, "Costume");
            for (var i = 0; i < this.DictReadyonlyCostumeInfo.Count; ++i)
            {
                var pair = this.DictReadyonlyCostumeInfo.ElementAt(i);
                json.WriteStartObject();
                JsonTextWriterExtMethod.WriteKeyValue(json, "Id", pair.Key);
                JsonTextWriterExtMethod.WriteKeyValue(json, "State", (int)pair.Value.State);
                json.WriteEndObject();
            }
            json.WriteEndArray();
            json.WriteEndObject();

            JsonTextWriterExtMethod.WriteStartObject(json, "PassedTickets");
            JsonTextWriterExtMethod.WriteKeyValue(json, "Count", this.DictReadyonlyPassedTicket.Count);
            JsonTextWriterExtMethod.WriteStartArray(json, "Ticket");
            for (var i = 0; i < this.DictReadyonlyPassedTicket.Count; ++i)
            {
                var pair = this.DictReadyonlyPassedTicket.ElementAt(i);
                json.WriteStartObject();
                JsonTextWriterExtMethod.WriteKeyValue(json, "Stage", pair.Key);
                JsonTextWriterExtMethod.WriteKeyValue(json, "Passed", pair.Value);
                json.WriteEndObject();
            }
            json.WriteEndArray();
            json.WriteEndObject();

            // Stored as an object with two fields so that DeserializeFirstClearInfo can find them
            // by name.
            JsonTextWriterExtMethod.WriteStartObject(json, "FirstClearInfo");
            JsonTextWriterExtMethod.WriteKeyValue(json, "StageNumber", this.stageTryInfo.stageNumber);
            JsonTextWriterExtMethod.WriteKeyValue(json, "TryCount", this.stageTryInfo.tryCount);
            json.WriteEndObject();
            
            JsonTextWriterExtMethod.WriteStartObject(json, "UnsyncedAchievements");
            JsonTextWriterExtMethod.WriteKeyValue(json, "TryCount", this.unsyncedAchievementsCount);
            json.WriteEndObject();
                                    
            JsonTextWriterExtMethod.WriteStartObject(json, "ClearedSideStages");
            JsonTextWriterExtMethod.WriteKeyValue(json, "Count", this.clearedSideStages.Count);
            JsonTextWriterExtMethod.WriteStartArray(json, "ClearedStage");
            for ( int i =0; i < this.clearedSideStages.Count; ++i )
            {
                json.WriteValue(this.clearedSideStages[i]);
            }
            json.WriteEndArray();
            json.WriteEndObject();
            
            // Closes the "GameInfo" object opened at the start.
            json.WriteEndObject();
        }

        /// <summary>
        /// Starts a play of stageNumber. It updates the attempt counter, creates a fresh
        /// localRecord, queues main stage records for syncing and requests an immediate save.
        /// </summary>
        public void SetupStage(int stageNumber)
        {
            // Only attempts at the current next stage are counted. With NextStage 8 and
            // stageTryInfo {8, 2}, the count becomes 3; with {7, 4}, it restarts as {8, 1}.
            if ( stageNumber == this.NextStage )
            {
                if ( this.stageTryInfo.stageNumber != stageNumber )
                {
                    this.stageTryInfo.stageNumber = NextStage;
                    this.stageTryInfo.tryCount = 0;
                }
                ++this.stageTryInfo.tryCount;
            }

            localRecord = new StageRecord();
            localRecord.recordId = Model.UserInfo.MyId;
            localRecord.stage = stageNumber;
            // The time starts at 999 until SetStageClear stores the real time.
            localRecord.time = 999.0f;
            localRecord.lastPlayTime = System.DateTime.UtcNow;
            localRecord.usedItems.Clear();
            localRecord.firstClearTm = System.DateTime.UtcNow;

            StageRecord checkRecord = null;
            // A stage that already has a clear record keeps that record's replay count; otherwise
            // the attempt counter is used.
            if (Model.GameInfo.DictReadOnlyClearRecordInfo.TryGetValue(stageNumber, out checkRecord))
            {
                localRecord.replayCount = checkRecord.replayCount;
            }
            else
            {
                localRecord.replayCount = this.stageTryInfo.tryCount;
            }

            // Only main stages enter the unsynced list. Because localRecord is the same object,
            // later changes from SetStageClear and UpdatePointStats show up in the queued entry.
            if (!Model.Data.IsSideStageNumber(stageNumber))
            {
                this.listLocalRecords.Add(localRecord);
            }

            // saveNow asks the storage controller for an immediate save.
            GameSystem.Dispatch<StorageController.RequestSave>(new StorageController.RequestSave() { saveNow = true });
        }

        /// <summary>
        /// Records a clear of stageNumber. It reports whether this is the first clear and whether
        /// the time beats the stored one, advances progress, merges the best record and gives a
        /// heart on a first clear. SetupStage must have run first, because the new record is
        /// localRecord.
        /// </summary>
        public void			SetStageClear(int stageNumber, float time, int star, out bool isFirstClear, out bool isNewRecord)
		{
            RecentlyClearedStage = stageNumber;

            // The first-clear check must run before UpdateClearStage, which advances NextStage or
            // marks the side stage cleared and would make the check return false.
            isFirstClear = IsFirstClear(stageNumber); ;
            UpdateClearStage(stageNumber);

            // The record is localRecord itself, not a copy, so the values set here also change the
            // entry queued for syncing.
            StageRecord record = localRecord;
            record.stage = stageNumber;
            record.time = time;
            record.star = star;
            record.EarnedGold = 0;
            record.EarnedMileage = 0;
            record.firstClearTm = System.DateTime.UtcNow;
            record.usedItems = localRecord.usedItems;

            // An existing record keeps the best time and the most stars: stored 30s and 2 stars
            // with a new 25s and 1 star gives 25s and 2 stars and a new record. The used items are
            // always replaced.
            var prevRecord = this.dictClearRecordInfo.GetOrDefault(stageNumber);
            if (prevRecord != null)
            {
                var prevTime = prevRecord.time;
                isNewRecord = (time < prevTime);
                prevRecord.time = Math.Min(time, prevTime);
                prevRecord.star = Math.Max(prevRecord.star, star);
                prevRecord.usedItems = localRecord.usedItems;
            }
            else
            {
                this.dictClearRecordInfo.Add(stageNumber, record);
                isNewRecord = true;
            }

            // A first clear gives one heart, but only up to 5: 4 becomes 5, and 5 or more gets
            // nothing.
            if ( isFirstClear == true && Heart < 5 )
            {
                Heart = Math.Min( Heart + 1, 5 );
            }

            // Pinball plays never report a new record, though the stored record has already been
            // updated above.
            if ( Model.StageInfo.type == WaterTank.SimulationType.Pinball )
                isNewRecord = false;
        }

        /// <summary>
        /// Grants one heart for each full 15 minutes since LastPlayTime, up to 5. At 5 or more
        /// hearts it restarts the timer at now instead.
        /// </summary>
        public void UpdateHeartCount()
        {
            TimeSpan timeSpentFromLastHeartCharge = DateTime.UtcNow - LastPlayTime;
            if (Heart < 5)
            {
                bool heartCharged = false;

                TimeSpan chargeTime = TimeSpan.FromMinutes( HEART_CHARGE_TIME_MIN );
                // Elapsed time must be strictly greater than 15 minutes. With heart 2 and 40
                // minutes elapsed, two hearts are added, LastPlayTime moves forward 30 minutes,
                // and the other 10 minutes count toward the next heart.
                while ( timeSpentFromLastHeartCharge > chargeTime && Heart < 5 )
                {
                    timeSpentFromLastHeartCharge = timeSpentFromLastHeartCharge.Subtract( chargeTime );
                    // LastPlayTime moves by whole charge periods rather than jumping to now, so
                    // partial progress is kept; each step's time goes into the recharge history.
                    this.lastPlayTime = this.lastPlayTime + chargeTime;
                    listHeartChargeTimes.Add(lastPlayTime);
                    ++heart;
                    GameSystem.Dispatch(new HeartCreated());
                    heartCharged = true;
                }

                // After the loop adds hearts directly, the count goes back through the Heart
                // setter, which applies the cap, trims the history and dispatches HeartChanged
                // once.
                if (heartCharged)
                {
                    listHeartChargeTimes.Sort((x, y) => x.CompareTo(y));
                    Heart = heart;
                }
            }
            else
            {
                // With full hearts the timer stays at now, so the wait starts only when a heart is
                // spent.
                this.LastPlayTime = System.DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Returns false and changes nothing when no heart is left; otherwise it decrements through
        /// the setter, which trims the oldest recharge time if needed and dispatches HeartChanged.
        /// </summary>
        public bool SpendHeart()
        {
            if (Heart <= 0)
                return false;

            Heart--;
            return true;
        }

        /// <summary>
        /// Applies a finished play's result points and pet food, and stores the earned gold and
        /// mileage on localRecord, which SetupStage must have created.
        /// </summary>
        public	void		UpdatePointStats(WaterTank.SimulationType gameMode, int resultPoint, int gainedPetfood, bool isFirstClear)
		{
			int gold = (gameMode == WaterTank.SimulationType.Classic ? resultPoint : 0);
			int mileage = (gameMode == WaterTank.SimulationType.Pinball ? resultPoint : 0);

            // Classic results go to gold through the Gold property; Pinball results go to mileage
            // through the Mileage property, which also adds them to the accumulated total.
            if (gameMode == WaterTank.SimulationType.Classic)
            {
                this.Gold += gold;
            }
            else
            {
                this.Gold = 0;
                this.Mileage += mileage;
            }

            this.SharkFeedingCount += gainedPetfood;

            // These overwrite the zeros SetStageClear put on the same record.
            this.localRecord.EarnedGold = gold;
            this.localRecord.EarnedMileage = mileage;
            return;
        }

		// ------------------------------------------------------------------------

        public int GetStampCount()
        {
            // Counts costume-bearing cities up to the last cleared main stage. The early break
            // assumes cityTable is ordered by stage number: with NextStage 11, the cities up to
            // stage 10 are checked.
            var recentClearedStage = this.NextStage - 1;
            var stampCount = 0;
            for (int i = 0; i < Model.Data.cityTable.Count; ++i)
            {
                var cityData = Model.Data.cityTable[i];
                if (cityData.stageNumber > recentClearedStage)
                {
                    break;
                }
                if (cityData.hasCostume)
                {
                    ++stampCount;
                }
            }
            return stampCount;
        }

        /// <summary>
        /// Total number of costume-bearing cities in the data table, the upper bound for
        /// GetStampCount.
        /// </summary>
        public int GetMaxStampCount()
        {
            var max = Model.Data.cityTable.FindAll(x => x.hasCostume).Count;
            return max;
        }

        /// <summary>
        /// Counts collections with a stored count above 0; entries with 0 are ignored.
        /// </summary>
        public int GetCollectionsCount()
        {
            return this.DictReadOnlyCollectionInfo.Values.Count(item => item.IsAcquired > 0);
        }

        public int GetMaxCollectionCount()
        {
            return Model.Data.collectionTable.Count;
        }

        /// <summary>
        /// Counts complete sets only. Set ids missing from the data table are skipped.
        /// </summary>
        public int GetCollectionSetCount()
        {
            int count = 0;
            foreach (var item in this.DictReadOnlyCollectionSetInfo)
            {
                GameData.CollectionSet infoSet;
                if (!Model.Data.collectionSetTable.TryGetValue(item.Key, out infoSet))
                    continue;

                if (infoSet.collectionList.Count == item.Value.CompleteCount)
                    count++;
            }
            return count;
        }

        public int GetMaxCollectionSetCount()
        {
            return Model.Data.collectionSetTable.Count;
        }

        public int GetCostumeCount()
        {
            return DictReadyonlyCostumeInfo.Values.Count(item => item.State == CostumeInfo.CostumeState.Acquired);
        }

        public int GetMaxCostumeCount()
        {
            return Model.Data.costumeTable.Count;
        }

        // ------------------------------------------------------------------------

        public void AddOrUpdate(int keyValue, ItemInfo itemValue)
        {
            // Stores an item count with no message and no buff side effects, unlike the collection
            // and costume overloads.
            if (this.dictItemInfo.ContainsKey(keyValue))
            {
                this.dictItemInfo[keyValue] = itemValue;
            }
            else
            {
                this.dictItemInfo.Add(keyValue, itemValue);
            }
        }

        public void AddOrUpdate(int keyValue, AchievementInfo itemValue)
        {
            if (this.dictAchievementInfo.ContainsKey(keyValue))
            {
                this.dictAchievementInfo[keyValue] = itemValue;
            }
            else
            {
                this.dictAchievementInfo.Add(keyValue, itemValue);
            }
        }

        /// <summary>
        /// Stores a collection count, then recounts every set the collection belongs to and
        /// dispatches CollectionUpdated.
        /// </summary>
        public void AddOrUpdate(int keyValue, CollectionInfo itemValue)
        {
            if (this.dictCollectionInfo.ContainsKey(keyValue))
            {
                this.dictCollectionInfo[keyValue] = itemValue;
            }
            else
            {
                this.dictCollectionInfo.Add(keyValue, itemValue);
            }

            // Collections missing from the data table are stored without any set update.
            GameData.Collection collectionInfo;
            if (Model.Data.collectionTable.TryGetValue(keyValue, out collectionInfo))
            {
                int setCount = collectionInfo.setIds.Length;
                for (int i = 0; i < setCount; ++i)
                {
                    int setId = collectionInfo.setIds[i];
                    if (setId == 0)
                        continue;
                    GameData.CollectionSet setInfo;
                    if (!Model.Data.collectionSetTable.TryGetValue(setId, out setInfo))
                        continue;

                    CollectionSetInfo prevSetInfo;
                    // Sets that are already complete are skipped, so the completion buff is added
                    // only once for each set.
                    if (this.dictCollectionSetInfo.TryGetValue(setId, out prevSetInfo))
                    {
                        if (prevSetInfo.CompleteCount == setInfo.collectionList.Count)
                            continue;
                    }
                    // As in DeserializeCollections, a member counts once it has an entry, whatever
                    // its stored count.
                    int setValue = 0;
                    for (int j = 0; j < setInfo.collectionList.Count; ++j)
                    {
                        if (this.dictCollectionInfo.ContainsKey(setInfo.collectionList[j].id) == false)
                        {
                            continue;
                        }
                        ++setValue;
                    }

                    if (0 < setValue)
                    {
                        // When the recount reaches the set size, the set's buff effect is added
                        // with a parameter of 0.
                        this.dictCollectionSetInfo.AddOrUpdate( setId, new CollectionSetInfo(setValue) );
                        if (setInfo.collectionList.Count == setValue)
                            BuffEffectBuffer.g_BuffEffectBuffer.Add(setInfo.effectType, 0);
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("GameInfo.AddOrUpdate() : logic error: count is zero");
                    }
                }
            }

            GameSystem.Dispatch(new CollectionUpdated());
        }

        /// <summary>
        /// Stores a costume state and, when it is Acquired and the data table lists effects for it,
        /// adds each effect other than None with its matching parameter. CostumeUpdated is
        /// dispatched either way.
        /// </summary>
        public void AddOrUpdate(int keyValue, CostumeInfo itemValue)
        {
            if (this.dictCostumeInfo.ContainsKey(keyValue))
            {
                this.dictCostumeInfo[keyValue] = itemValue;
            }
            else
            {
                this.dictCostumeInfo.Add(keyValue, itemValue);
            }

            // The effects are added again every time an Acquired state is stored for the same key.
            if ( itemValue.State == CostumeInfo.CostumeState.Acquired && Model.Data.HasEffect(keyValue) == true )
            {
                for ( int i = 0; i < Model.Data.costumeTable[keyValue].effects.Length; ++i )
                {
                    BuffEffectType type = Model.Data.costumeTable[keyValue].effects[i];
                    float value = Model.Data.costumeTable[keyValue].effectParams[i];
                    if ( type != BuffEffectType.None )
                    {
                        BuffEffectBuffer.g_BuffEffectBuffer.Add( type, value );
                    }
                }
            }

            GameSystem.Dispatch(new CostumeUpdated());
        }

        /// <summary>
        /// Stores a clear record received from elsewhere and, unless told not to, also queues it as
        /// unsynced.
        /// </summary>
        public void AddOrUpdate(int keyValue, StageRecord itemValue, bool excludeFromLocalRecords)
        {
            // A side stage clear is also added to the cleared side stage list, which is kept
            // sorted as IsPlayableStage needs.
            if (Model.Data.IsSideStageNumber( keyValue ))
            {
                if (this.clearedSideStages.AddIfNotExist(keyValue))
                {
                    this.clearedSideStages.Sort((x, y) => x - y);
                }
            }

            // An existing record for the stage is replaced whole, not merged as in SetStageClear.
            if (this.dictClearRecordInfo.ContainsKey(keyValue))
            {
                this.dictClearRecordInfo[keyValue] = itemValue;
            }
            else
            {
                this.dictClearRecordInfo.Add(keyValue, itemValue);
            }

            if (!excludeFromLocalRecords)
            {
                this.listLocalRecords.Add(itemValue);
            }
        }

        // ------------------------------------------------------------------------

        public void			ForceSetNextStage(int value)
		{
			// Caps the value at maximumPlayableStageCount, so that count must be set first: while
			// it is still -1, any value ends up as 1.
			this.NextStage = UnityEngine.Mathf.Min(value, this.maximumPlayableStageCount);
		}

        /// <summary>
        /// Replaces the count outright, unlike UpdatePointStats, which adds to it.
        /// </summary>
        public void ForceSetSharkCount(int count)
        {
            this.SharkFeedingCount = count;
        }

        /// <summary>
        /// Builds a new dictionary and a new wrapper rather than adding in place, so a wrapper
        /// obtained earlier from DictReadyonlyPassedTicket keeps showing the old tickets. Adding a
        /// stage twice keeps one entry.
        /// </summary>
        public void AddPassedTicket(int stageNumber)
        {
            var newDict = new Dictionary<int, bool>(this.dictPassedStageTicket);
            newDict.AddIfNotExist(stageNumber, true);
            this.dictPassedStageTicket = newDict;
            this.dictReadOnlyPassedTicket = new ReadOnlyDictionary<int, bool>(newDict);
        }

        // items

        public bool IsItemUnlocked(GameData.Item item)
        {
            if (item == null)
                return false;
            // Unlimited items are checked under their base id, which is 100 lower. For example,
            // ids 5 and 105 both look up achievement key 1000105.
            int id = item.id;
            if (item.isInfinity)
                id -= 100;
            return dictAchievementInfo.ContainsKey(1000100 + id);
        }

        public void UnlockItem(GameData.Item item)
        {
            if (item == null)
                return;

            // Unlimited items are unlocked under their base id, as IsItemUnlocked looks them up.
            int id = 1000100 + item.id - (item.isInfinity ? 100 : 0);
            // Uses the same key arithmetic as IsItemUnlocked; an already unlocked item is left as
            // it is.
            if (!dictAchievementInfo.ContainsKey(id))
                dictAchievementInfo.Add(id, new AchievementInfo());
        }

        /// <summary>
        /// Returns the stored count, or 0 when the item or its entry is missing; uses recorded for
        /// the current play are not subtracted here.
        /// </summary>
        public int GetItemCount(GameData.Item information)
        {
            if (information == null)
                return 0;

            ItemInfo item;
            if (dictItemInfo.TryGetValue(information.id, out item))
            {
                return item.Count;
            }
            return 0;
        }

        /// <summary>
        /// Uses one of an item during the current play. The stored count must be above 0, and the
        /// use is recorded on localRecord under the item's server name.
        /// </summary>
        public void DecreaseItemCount(GameData.Item information)
        {
            if (information == null)
                return;

            ItemInfo item;
            if (dictItemInfo.TryGetValue(information.id, out item) && 0 < item.Count)
            {
                // Unlimited items keep their stored count but still have their use recorded, so
                // GetEffectiveItemCount still subtracts those uses during a game.
                if (!information.isInfinity)
                {
                    AddOrUpdate(information.id, new ItemInfo(item.Count - 1));
                }

                if (this.localRecord.usedItems.ContainsKey(information.serverName))
                {
                    this.localRecord.usedItems[information.serverName]++;
                }
                else
                {
                    this.localRecord.usedItems.Add(information.serverName, 1);
                }
            }
            else
            {
                Debug.LogWarning("GameInfo.DecreaseItemCount() : invalid item count. name = " + information.name);
            }
        }

        /// <summary>
        /// Returns the item itself when it is already unlimited, or the unlimited version 100 ids
        /// higher when the player has an entry for it, whatever that entry's count. For id 5 it
        /// checks id 105.
        /// </summary>
        public GameData.Item GetUnlimitedItem(GameData.Item item)
        {
            if (item == null)
                return null;
            if (item.isInfinity)
                return item;

            int id = item.id + 100;
            if (dictItemInfo.ContainsKey(id))
                return Model.Data.itemTable[id];

            return null;
        }

        /// <summary>
        /// Fills in missing clear records for main stages 1 up to NextStage - 1 with placeholder
        /// values; stages that already have a record are left alone. The new records are not queued
        /// as unsynced.
        /// </summary>
        public void ForceGenerateClearRecord()
        {
            for (int i = 1; i < NextStage; ++i)
            {
                StageRecord record = this.dictClearRecordInfo.GetOrDefault(i);
                if (record != null)
                    continue;

                record = new StageRecord();
                record.recordId = Model.UserInfo.MyId;
                record.stage = i;
                // Placeholder values: 99 seconds, 1 star and one play.
                record.time = 99f;
                record.star = 1;
                record.firstClearTm = DateTime.UtcNow;
                record.replayCount = 1;
                record.EarnedGold = 0;
                record.EarnedMileage = 0;
                record.usedItems = new Dictionary<string, int>();

                this.dictClearRecordInfo.Add(i, record);
            }
        }

        public int GetCountLocalRecord()
        {
            return this.listLocalRecords.Count;
        }

        /// <summary>
        /// Rewrites the owner id of every clear record in place; the records in the unsynced list
        /// are not changed here.
        /// </summary>
        public void UpdateClearRecordsId()
        {
            foreach (var item in dictClearRecordInfo)
            {
                item.Value.recordId = Model.UserInfo.MyId;
            }
        }

        /// <summary>
        /// Marks one more achievement change as pending; see SyncedAchievements for how syncs count
        /// it down.
        /// </summary>
        public void UpdateAchievements()
        {
            ++this.unsyncedAchievementsCount;
        }

        /// <summary>
        /// A side stage is playable when it is the first side stage and the main progress allows
        /// it, or when the side stage numbered one lower has been cleared. Otherwise the main stage
        /// rules below are applied.
        /// </summary>
        public bool IsPlayableStage(int stageNumber)
        {
            if (Model.Data.IsSideStageNumber(stageNumber))
            {
                if ( Model.Data.IsCanSouthEastAsiaStage(NextStage) && Model.Data.GetFirstSideStageNumber() == stageNumber)
                {
                    return true;
                }

                // The scan relies on the list being sorted ascending and stops at the first
                // cleared stage above the one asked about.
                foreach (var clearedStage in this.clearedSideStages)
                {
                    if (clearedStage > stageNumber)
                    {
                        break;
                    }

                    if (clearedStage == stageNumber - 1)
                    {
                        return true;
                    }
                }
            }

            // If the last cleared main stage is a ticket city whose ticket is not passed, play
            // stops there. With NextStage 11 and an unpassed ticket at city 10, stage 10 is
            // playable and stage 11 is not. Otherwise NextStage itself is also playable.
            var passedCityStage = this.NextStage - 1;
            var city = Model.Data.FindCity(passedCityStage);
            if ( city != null && city.hasTicketPointCity == true && !Model.GameInfo.DictReadyonlyPassedTicket.ContainsKey( passedCityStage ) )
            {
                return stageNumber <= passedCityStage;
            }

            return stageNumber <= this.NextStage;
        }

        /// <summary>
        /// Stored count, or 0 if there is none, minus the uses recorded in the current game.
        /// </summary>
        public int GetEffectiveItemCount(GameData.Item information)
        {
            int count = 0;
            if (!this.DictionaryReadOnlyItemInfo.ContainsKey(information.id))
            {
                count = 0;
            }
            else
            {
                count = this.DictionaryReadOnlyItemInfo[information.id].Count;
            }

            return GetEffectiveItemCount(count, information.id, information.serverName);
        }

        /// <summary>
        /// Only while ModeController is in its Game state, uses recorded on localRecord are
        /// subtracted: stored 5 with 2 used gives 3. Outside a game, or without the module, the
        /// count is returned unchanged.
        /// </summary>
        public int GetEffectiveItemCount(int itemCount, int itemId, string stringKey)
        {
            ModeController modeController = GameSystem.FindModule<ModeController>();
            if (modeController != null && modeController.state.Equals(ModeController.State.Game))
            {
                Dictionary<string, int> usedItems = Model.GameInfo.localRecord.usedItems;
                if (usedItems.ContainsKey(stringKey))
                {
                    int usedItemCount = usedItems[stringKey];
                    itemCount -= usedItemCount;
                }
            }

            return itemCount;
        }

        // ------------------------------------------------------------------------

        private void UpdateClearStage(int stageNumber)
        {
            // A side stage is added to the sorted list on its first clear only; then the following
            // side stage becomes nextSideStage if a city exists for that number.
            if (Model.Data.IsSideStageNumber(stageNumber))
            {
                if (this.clearedSideStages.AddIfNotExist(stageNumber))
                {
                    this.clearedSideStages.Sort((x, y) => x - y);

                    if (Model.Data.FindCity(stageNumber + 1) != null)
                    {
                        this.nextSideStage = stageNumber + 1;
                    }
                }
            }
            else
            {
                // Main progress only moves forward and is not capped by MaximumPlayableStageCount
                // here. With NextStage 8, clearing 5 leaves it at 8, and clearing 8 makes it 9.
                this.NextStage = Math.Max(this.NextStage, stageNumber + 1);
            }
        }

        /// <summary>
        /// Must run before UpdateClearStage. A side stage is a first clear when it is not yet in
        /// the cleared list, and a main stage is a first clear when it is at or beyond NextStage.
        /// </summary>
        private bool IsFirstClear(int stageNumber)
        {
            if (Model.Data.IsSideStageNumber(stageNumber))
            {
                return !Model.GameInfo.clearedSideStages.Contains(stageNumber);
            }
            else
            {
                return (this.NextStage <= stageNumber);
            }
        }
    }
}
