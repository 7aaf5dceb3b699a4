/*
 * Builds the game's static data tables from a JSON text resource so the rest of the game can look
 * rows up by id, stage number or type. Load parses the resource and turns each section's rows into
 * row objects through their constructors, which read every column as a string. It drops rows whose
 * exception locale matches the configured locale and fills the public tables. PostLoad then links
 * collections to their sets, sorts the city lists and attaches achievement and shop-sale rewards
 * to costumes. The stage query methods read cityTable, sideCityTable and the side start/end pairs,
 * so Load must run first.
 */
namespace WaterToss
{
	using Melvezo;
	using static Localization;
	using MiniJSON;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class GameData
	{
		public enum RewardType
		{
			Item,
			Collection,
			Nana,
			NanaUnlock,
			Stamp,
			Mileage,
			Cash,
		};

		public enum MessageType
		{
			Heart,
			Ticket,
			Share,
		};

		public enum AchievementType
		{
			Default,
			RegionClear,
			RegionStar,
			CollectionType,
			CollectionSet,
			Star,
			MileageUsed,
			Friend,
			StampType,
			StageArrived,
			FeedingShark,
			StageCleared,
			CollectionAchieved,
			CollectionSetAchieved,
		};

		public enum ShopSaleType
		{
			None,
			Mileage,
			PremiumPeriod,
		};

		public enum GameCenterLeaderboardType			
		{
			TotalStars,
			TotalThreeStarClearedStages,
			NumberOfClearedStages,
		};

		public enum GameCenterAchievementType
		{
			Costume,
			Stamp,
			ThreeStar,
			UseItem,
			AddFriend,
			InviteFriend, 
			GetMileage,
			Attendance,
		};

		public enum CostumeClassType
		{
			General,
			Rare,
			Premium,
		};

		/// <summary>
		/// One achievement row. The table constructor needs every listed column to be present; a
		/// missing key makes the Dictionary indexer throw, and an unknown achievement name makes
		/// Enum.Parse throw.
		/// </summary>
		public class Achievement
		{
			public AchievementType type;

			public int id;

			/// <summary>
			/// Always six slots, filled by the constructor from columns param1 through param6 in
			/// order.
			/// </summary>
			public string[] param = new string[6];

			public int costume;

			public int costumeUnlock;

			public int item;

			public int itemNum;

			public int mileage;

			public string exceptionLocale;

			public Achievement()
			{
			}

			/// <summary>
			/// Columns are cast with (string), so a JSON number or bool in any column would throw
			/// InvalidCastException here instead of being converted.
			/// </summary>
			public Achievement(Dictionary<string, object> table)
			{
				type = (AchievementType)Enum.Parse(typeof(AchievementType), (string)table["achievement"]);
				id = ToInt32(table["id"]);

				for (int i = 0; i < param.Length; ++i) {
					param[i] = (string)table["param" + (i + 1)];
				}

				costume = ToInt32(table["costume"]);
				costumeUnlock = ToInt32(table["costume_unlock"]);
				item = ToInt32(table["item"]);
				itemNum = ToInt32(table["item_num"]);
				mileage = ToInt32(table["mileage"]);
				exceptionLocale = (string)table["exception_locale"];
			}
		};

		public class Item
		{
			public int id;

			public string name;

			public string serverName;

			public string spriteName;

			public Item(Dictionary<string, object> table)
			{
				id = ToInt32(table["id"]);
				name = Model.Localization.Format(Tag.Table, (string)table["name"]);
				serverName = (string)table["name_for_server"];
				spriteName = (string)table["sprite_name"];
			}

			/// <summary>
			/// Case-sensitive substring test on the server name, so a server name such as
			/// "item_unlimit_x" counts as infinite and "Unlimit" does not.
			/// </summary>
			public bool isInfinity
			{
				get
				{
					return serverName.Contains("unlimit");
				}
			}
		};

		public class Collection
		{
			public int id;

			public string name;

			public string spriteName;

			public string description;

			public int dropStageBegin;

			public int dropStageEnd;

			public int dropLevel;

			public string exceptionLocale;

			/// <summary>
			/// Up to four set memberships; a 0 (also what a blank column becomes) means no set and
			/// is skipped when PostLoad links sets.
			/// </summary>
			public int[] setIds = new int[4];

			public Collection(Dictionary<string, object> table)
			{
				id = ToInt32(table["id"]);
				name = Model.Localization.Format(Tag.Table, (string)table["name"]);
				spriteName = (string)table["sprite_name"];
				description = (string)table["description"];
				exceptionLocale = (string)table["exception_locale"];
				dropStageBegin = ToInt32(table["drop_begin"]);
				dropStageEnd = ToInt32(table["drop_end"]);
				dropLevel = ToInt32(table["drop_level"]);
				setIds[0] = ToInt32(table["set_id1"]);
				setIds[1] = ToInt32(table["set_id2"]);
				setIds[2] = ToInt32(table["set_id3"]);
				setIds[3] = ToInt32(table["set_id4"]);
			}
		};

		public class CollectionSet
		{
			public int id;

			public string name;

			public int difficulty;

			public int sortIndex;

			public string exceptionLocale;

			public BuffEffectType effectType;

			/// <summary>
			/// Left empty by the constructor; PostLoad adds every collection whose setIds name this
			/// set.
			/// </summary>
			public List<Collection> collectionList = new List<Collection>();

			public CollectionSet(Dictionary<string, object> table)
			{
				id = ToInt32(table["id"]);
				name = Model.Localization.Format(Tag.Table, (string)table["name"]);
				difficulty = ToInt32(table["difficulty"]);
				sortIndex = ToInt32(table["sort_index"]);
				exceptionLocale = (string)table["exception_locale"];

				// A blank set_effect leaves effectType at the enum's default value; any other text
				// must be an exact BuffEffectType name.
				string rawEffect = (string)table["set_effect"];
				if (!string.IsNullOrEmpty(rawEffect)) {
					effectType = (BuffEffectType)Enum.Parse(typeof(BuffEffectType), rawEffect);
				}
			}
		};
		public class Nana
		{
			public int id;

			public string name;

			public string resourceName;

			/// <summary>
			/// Six effect slots read from effect1..effect6; HasEffect only checks slot 0, so a
			/// costume counts as having an effect only when its first slot is set.
			/// </summary>
			public BuffEffectType[] effects = new BuffEffectType[6];

			/// <summary>
			/// Parallel to effects: effectParams[i] belongs to effects[i], and a blank column gives
			/// 0.
			/// </summary>
			public float[] effectParams = new float[6];

			public int sortIndex;

			public string exceptionLocale;

			public CostumeClassType classType;

			public Achievement achievementReward;

			public ShopSale shopSale;

			public Nana(Dictionary<string, object> table)
			{
				id = ToInt32(table["id"]);
				name = Model.Localization.Format(Tag.Table, (string)table["name"]);
				resourceName = (string)table["resource_name"];
				sortIndex = ToInt32(table["sort_index"]);
				exceptionLocale = (string)table["exception_locale"];

				// A blank class column falls back to General; otherwise the text must parse
				// exactly as a CostumeClassType name.
				string strClass = (string)table["class"];
				if (strClass.IsNullOrEmpty()) {
					classType = CostumeClassType.General;
				} else {
					classType = (CostumeClassType)Enum.Parse(typeof(CostumeClassType), strClass);
				}

                string key;

				for (int i = 0; i < effects.Length; ++i) {
					key = "effect" + (i + 1);
					string strEffect = (string)table[key];
					if (strEffect.IsNullOrEmpty()) {
						effects[i] = BuffEffectType.None;
					} else {
						effects[i] = (BuffEffectType)Enum.Parse(typeof(BuffEffectType), strEffect);
					}
				}

				// Keys here are "effect1_param" to "effect6_param", a different pattern from the
				// effect names in the loop above.
				for (int i = 0; i < effectParams.Length; ++i) {
					key = string.Format("effect{0}_param", i + 1);
					string rawValue = (string)table[key];
					if (rawValue.IsNullOrEmpty()) {
						effectParams[i] = 0;
					} else {
						effectParams[i] = ToSingle(rawValue);
					}
				}
			}
		};

		public class City
		{
			public int stageNumber;

			public int costumeId;

			public string name;

			/// <summary>
			/// Default only until the constructor runs, because SetDefault or SetPinball always
			/// overwrites it.
			/// </summary>
			public string baseName = DefaultBaseName; //!< resource name.

			public float waterLevel = DefaultWaterLevel;

			public WaterTank.SimulationType simulationType;

			/// <summary> major city 여부. 이 국가의 시작 스테이지. </summary>
			public bool isMajorCity;

			/// <summary> 이 도시에 도착하면 기차표 포인트를 획득한다. </summary>
			public bool hasTicketPointCity;

			public bool canIntroduceFriendStage;

			public string countryName; //! 국가명.

			public string trivia;

			public string tutorialDescription;

            public int tutorialImage;	//!< 튜토리얼에 보여줄 이미지 번호

			public string glassScratchImageName;

			public int rank3Limit; //!< 별3개 획득 한계 점수

			public int timeLimit; //!< 제한 시간

			public int unlimitedItemId; //!< 스테이지 시작 시 장착된 무한 아이템.

			public Vector2 tutorialFocusPosition;

			public int minPerfectStarCount;

			public int fGarbbageCount;

			public float tossableHorizontalSpeed;

			public Vector2 tossableParaboraSpeedAmongAngle;

			public float tutorialFocusTime;

			/// <summary>
			/// Stage 1 never has a costume. Example: stageNumber 1, costumeId 7, major city gives
			/// false, while stageNumber 12 with the same values gives true.
			/// </summary>
			public bool hasCostume
			{
				get
				{
                    return 1 < stageNumber &&
						costumeId != 0 &&
						isMajorCity;
				}
			}

			public City(Dictionary<string, object> table)
			{
				// stageNumber decides ordering and lookup later: PostLoad sorts by it, and
				// FindCity indexes main cities by it.
				stageNumber = ToInt32(table["stageNum"]);
				costumeId = ToInt32(table["costumeId"]);
				name = Model.Localization.Format(Tag.Table, (string)table["name"]);
				// Flag columns count as true when they hold any non-empty text, so "0" or "false"
				// also set the flag.
				isMajorCity = !string.IsNullOrEmpty((string)table["majorCity"]);
				hasTicketPointCity = !string.IsNullOrEmpty((string)table["ticketPoint"]);
				canIntroduceFriendStage = !string.IsNullOrEmpty((string)table["introduceFriend"]);
				countryName = Model.Localization.Format(Tag.Table, (string)table["countryName"]);
				trivia = Model.Localization.Format(Tag.Table, (string)table["trivia"]);
				tutorialDescription = Model.Localization.Format(Tag.Table, (string)table["tutorialDesc"]);
				tutorialImage = ToInt32(table["tutorialImage"]);
				glassScratchImageName = (string)table["glassScratchImageName"];
				rank3Limit = ToInt32(table["rank3Limit"]);
				timeLimit = ToInt32(table["timeLimit"]);
				unlimitedItemId = ToInt32(table["unlimitedItemId"]);
				tutorialFocusPosition = ParseVector2((string)table["tutorialFocusPoint"]);
				tutorialFocusTime = ToSingle(table["tutorialFocusPointTime"]);
				minPerfectStarCount = ToInt32(table["minPerfectStarCount"]);
				fGarbbageCount = ToInt32(table["garbageCount"]);
				tossableHorizontalSpeed = ToSingle(table["tossableHorizontalSpeed"]);
				// Parsed as "x,y" by ParseVector2, like tutorialFocusPoint.
				tossableParaboraSpeedAmongAngle = ParseVector2((string)table["tossableParaboraSpeed"]);

				// Only the exact text "Pinball" picks the pinball defaults; any other value,
				// including blank, uses the default simulation.
				if ((string)table["simulationType"] == "Pinball") {
					SetPinball(table);
				} else {
					SetDefault(table);
				}
			}

			/// <summary>
			/// A blank waterLevel column becomes 0 through ToSingle and is replaced with 0.96. Only
			/// an empty baseName string gets "StageBase001"; a null value is stored as it is.
			/// </summary>
			private void SetDefault(Dictionary<string, object> table)
			{
				simulationType = WaterTank.SimulationType.Default;
				string baseName = (string)table["baseName"];
				float waterLevel = ToSingle(table["waterLevel"]);

				if (baseName == string.Empty) {
					baseName = DefaultBaseName;
				}
				this.baseName = baseName;

				if (waterLevel == 0.0f) {
					waterLevel = DefaultWaterLevel;
				}
				this.waterLevel = waterLevel;
			}

			/// <summary>
			/// Same as SetDefault but with the pinball fallbacks: "PinballStageBase001" and a water
			/// level of 1.0.
			/// </summary>
			private void SetPinball(Dictionary<string, object> table)
			{
				simulationType = WaterTank.SimulationType.Pinball;
				string baseName = (string)table["baseName"];
				float waterLevel = ToSingle(table["waterLevel"]);

				if (baseName == string.Empty) {
					baseName = DefaultPinballBaseName;
				}
				this.baseName = baseName;

				if (waterLevel == 0.0f) {
					waterLevel = DefaultPinballWaterLevel;
				}
				this.waterLevel = waterLevel;
			}

			/// <summary>
			/// Example: "1.5,2" gives (1.5, 2), and a blank value gives (0, 0). Text without a
			/// comma has no split[1] and throws. Convert.ToSingle parses with the current culture.
			/// </summary>
			private Vector2 ParseVector2(string value)
			{
				if (string.IsNullOrEmpty(value)) {
					return new Vector2();
				}

				string[] split = value.Split(new[] {','});

				float x = ToSingle(split[0]);
				float y = ToSingle(split[1]);
				
				return new Vector2(x, y);
			}
		};

		public class SideCity : City
		{
			public bool isSideStart; //!< 사이드 스테이지의 시작. 월드맵에서 바로 이동할 수 있게 클릭 링크를 걸어줘야 함.
			public bool isSideEnd; //!< 사이드 스테이지의 마지막. 월드맵에서 이곳은 보여지지 않음. isSideStart로 전환해줌.
			public string stageLabel;

			/// <summary>
			/// The base City constructor runs first, so side-city rows must also carry every City
			/// column.
			/// </summary>
			public SideCity(Dictionary<string, object> table): base(table) {
				// Like the City flags, any non-empty text marks a row as the start or end of a
				// side chain.
				isSideStart = !string.IsNullOrEmpty((string)table["isSideStart"]);
				isSideEnd = !string.IsNullOrEmpty((string)table["isSideEnd"]);
				stageLabel = (string)table["stageLabel"];
			}
		};
 
		public class Region
		{
			public int id;

			public string name;

			public int stageFrom;

			public int stageTo;

			public Region(Dictionary<string, object> table)
			{
				id = ToInt32(table["id"]);
				name = Model.Localization.Format(Tag.Table, (string)table["name"]);
				stageFrom = ToInt32(table["stageFrom"]);
				stageTo = ToInt32(table["stageTo"]);
			}
		};

		public class ShopSale
		{
			public ShopSaleType type;

			public int id;

			public int costume;

			public string exceptionLocale;

			public ShopSale(Dictionary<string, object> table)
			{
				// Enum.Parse returns object, so the value is unboxed to int and cast back to
				// ShopSaleType; an unknown name throws.
				type = (ShopSaleType)(int)Enum.Parse(typeof(ShopSaleType), (string)table["type"]);
				id = ToInt32(table["id"]);
				costume = ToInt32(table["costume"]);
				exceptionLocale = (string)table["exception_locale"];
			}
		};

		public class GameCenterLeaderboard
		{
			public GameCenterLeaderboardType leaderboard;

			public int id;

			public string gameCenterId;

			public GameCenterLeaderboard(Dictionary<string, object> table)
			{
				leaderboard = (GameCenterLeaderboardType)Enum.Parse(typeof(GameCenterLeaderboardType), (string)table["leaderboard"]);
				id = ToInt32(table["id"]);
				// The 'as' cast yields null for a missing-type or non-string value instead of
				// throwing.
				gameCenterId = table["game_center_id"] as string;
			}
		};

		public class GameCenterAchievement
		{
			public GameCenterAchievementType type;

			public int id;

			public string gameCenterId;

			public int valueParam;

			public GameCenterAchievement(Dictionary<string, object> table)
			{
				type = (GameCenterAchievementType)Enum.Parse(typeof(GameCenterAchievementType), (string)table["achievement"]);
				id = ToInt32(table["id"]);
				gameCenterId = table["game_center_id"] as string;
				valueParam = ToInt32(table["param"]);
			}
		};

		/// <summary>
		/// Fallbacks used by SetDefault and SetPinball when a city row leaves baseName or
		/// waterLevel blank.
		/// </summary>
		private const string DefaultBaseName = "StageBase001";

		private const string DefaultPinballBaseName = "PinballStageBase001";

		private const float DefaultWaterLevel = 0.96f;

		private const float DefaultPinballWaterLevel = 1.0f;

		public const int MaxLife = 3;

		public const int MaxLifeTime = 3;

		/// <summary>
		/// Any stage number at or above this is treated as a side stage by IsSideStageNumber,
		/// FindCity and GetStageLabel.
		/// </summary>
		public const int SideStageStartIndex = 5000;

		public const int ReviewPopupStageId = 18;

		public const int DailyRewardId = 1;

		public const int DailyRewardNanaId = 5;

		public const int TutorialStageId = 1;

		public const int DailyRewardResetTime = 4;
		public const int DailyRewardResetTimeMinute = 5;

		public const int SharkCountToReviewPopup = 3;

		public const int FirstStageNumber = 1;

		/// <summary>
		/// Reward ids are offsets from this base: mileage is 1000100 and ticket is 1000200.
		/// </summary>
		private const int RewardIdStartNumber = 1000000;
		
		public const int RewardIdMileage = RewardIdStartNumber + 100;
		
		public const int RewardIdTicket = RewardIdStartNumber + 200;
		
		private const int RewardIdTicketFactor = RewardIdStartNumber + 300;

		/// <summary>
		/// 튜토리얼 가이드
		/// </summary>
		public const int TutorialGuideStageId = 42; 

		public Item magnet;

		public Item vortex;

		public Item timeBonus;

		public Item pointBonus;

		public Item blueStaff;

		public Item heart;

		/// <summary>
		/// Comparison delegates created on the first PostLoad and reused on later reloads.
		/// </summary>
		private static Comparison<City> SortCityComparison1;

		private static Comparison<SideCity> SortCityComparison2;

		/// <summary>
		/// Keyed by achievement id; a duplicate id in the file makes Dictionary.Add throw and stops
		/// Load.
		/// </summary>
		public Dictionary<int, Achievement> achievementTable = new Dictionary<int, Achievement>();

		/// <summary>
		/// After Load it has one key for every AchievementType value, and the list may be empty, so
		/// indexing by any type does not throw.
		/// </summary>
		public Dictionary<AchievementType, List<Achievement>> achievementTable_byType =
			new Dictionary<AchievementType, List<Achievement>>();

		public Dictionary<int, Item> itemTable = new Dictionary<int, Item>();

		public Dictionary<int, Collection> collectionTable = new Dictionary<int, Collection>();

		public Dictionary<int, CollectionSet> collectionSetTable = new Dictionary<int, CollectionSet>();

		/// <summary>
		/// Costume rows of type Nana keyed by id. PostLoad sets each row's achievementReward and
		/// shopSale.
		/// </summary>
		public Dictionary<int, Nana> costumeTable = new Dictionary<int, Nana>();

		/// <summary>
		/// After PostLoad it is sorted by stageNumber. FindCity reads position number-1, which
		/// matches only when main stage numbers run 1..N with no gaps.
		/// </summary>
		public List<City> cityTable = new List<City>();

		/// <summary>
		/// Filled only when the SideStage config flag is on, and sorted by stageNumber in PostLoad.
		/// </summary>
		public List<SideCity> sideCityTable = new List<SideCity>();

		/// <summary>
		/// 사이드 스테이지 시작과 끝으로 구성된 1차원 배열의 2차원 배열
		/// </summary>
		public List<int[]> sideCityTable_StartEndPairs = new List<int[]>();

		public Dictionary<int, Region> regionTable = new Dictionary<int, Region>();

		public Dictionary<int, ShopSale> shopSaleTable = new Dictionary<int, ShopSale>();

		public Dictionary<int, GameCenterLeaderboard> gameCenterLeaderboardTable = new Dictionary<int, GameCenterLeaderboard>();

		public Dictionary<int, GameCenterAchievement> gameCenterAchievementTable = new Dictionary<int, GameCenterAchievement>();

		/// <summary>
		/// Has keys only on the US locale on iPhone or Android; elsewhere it stays empty, so
		/// indexing it by type throws.
		/// </summary>
		public Dictionary<GameCenterAchievementType, List<GameCenterAchievement>> gameCenterAchievementTable_byType =
			new Dictionary<GameCenterAchievementType, List<GameCenterAchievement>>();

		public GameData()
		{
		}

		/// <summary>
		/// Reads the locale first because it decides which rows are dropped. A missing or empty
		/// resource logs and returns before anything is cleared, so the previously loaded tables
		/// stay in use.
		/// </summary>
		public void Load()
		{
			string locale = GameSystem.Config["Locale"];

			TextAsset textAsset = Resources.Load("WaterTossTable_retail") as TextAsset;
			if (!IsLoaded(textAsset)) {
				Debug.Log("Data Load Failed. Please Check Game Data Table.");
				return;
			}

			string textData = textAsset.text;

			// reload를 대비하기 위해서라도, 먼저 정리해준다.
			achievementTable.Clear();
			achievementTable_byType.Clear();
			itemTable.Clear();
			collectionTable.Clear();
			collectionSetTable.Clear();
			costumeTable.Clear();
			cityTable.Clear();
			sideCityTable.Clear();
			sideCityTable_StartEndPairs.Clear();
			regionTable.Clear();
			shopSaleTable.Clear();
			gameCenterLeaderboardTable.Clear();
			gameCenterAchievementTable.Clear();
			gameCenterAchievementTable_byType.Clear();

			// The top level of the JSON must be an object. Each section below must be an array of
			// objects; the foreach casts each row to a dictionary.
			Dictionary<string, object> dict = Json.Deserialize(textData) as Dictionary<string, object>;

			List<object> achievements = dict["achievements"] as List<object>;
			foreach (Dictionary<string, object> tableRow in achievements) {
				var dataInstance = new Achievement(tableRow);
				// Drops rows meant to be hidden in this locale before they reach the table, so
				// lookups by id for them fail.
				if (IsExceptionLocale(locale, dataInstance.exceptionLocale)) {
					continue;
				}
				achievementTable.Add(dataInstance.id, dataInstance);
			}

			// Grouping runs after filtering, so locale-excluded achievements are absent from the
			// per-type lists as well.
			var achievements_enum = achievementTable.Values.ToList();
			foreach (AchievementType type in Enum.GetValues(typeof(AchievementType))) {
				var currentType = type;
				achievementTable_byType.Add(currentType, achievements_enum.FindAll(a => a.type == currentType));
			}

			// Items, cities, side cities and regions are not filtered by locale.
			List<object> item = dict["item"] as List<object>;
			foreach (Dictionary<string, object> tableRow in item) {
				var dataInstance = new Item(tableRow);
				itemTable.Add(dataInstance.id, dataInstance);
			}

			List<object> collection = dict["collection"] as List<object>;
			foreach (Dictionary<string, object> tableRow in collection) {
				var dataInstance = new Collection(tableRow);
				if (IsExceptionLocale(locale, dataInstance.exceptionLocale)) {
					continue;
				}
				collectionTable.Add(dataInstance.id, dataInstance);
			}

			List<object> collectionSet = dict["collectionSet"] as List<object>;
			foreach (Dictionary<string, object> tableRow in collectionSet) {
				var dataInstance = new CollectionSet(tableRow);
				if (IsExceptionLocale(locale, dataInstance.exceptionLocale)) {
					continue;
				}
				collectionSetTable.Add(dataInstance.id, dataInstance);
			}

			List<object> costume = dict["nana"] as List<object>;
			foreach (Dictionary<string, object> tableRow in costume) {
				var dataInstance = new Nana(tableRow);
				if (IsExceptionLocale(locale, dataInstance.exceptionLocale)) {
					continue;
				}
				costumeTable.Add(dataInstance.id, dataInstance);
			}

			// Kept in file order here; the side-chain pairing below also relies on file order,
			// because sorting happens only later in PostLoad.
			List<object> city = dict["city"] as List<object>;
			foreach (Dictionary<string, object> tableRow in city) {
				var dataInstance = new City(tableRow);
				cityTable.Add(dataInstance);
			}

			// With the flag off, side numbers still count as side stages, but FindCity and
			// GetStageLabel find no rows for them.
			if (GameSystem.Config.GetBool("SideStage")) {
				List<object> sideCity = dict["sideCity"] as List<object>;
				foreach (Dictionary<string, object> tableRow in sideCity) {
					var dataInstance = new SideCity(tableRow);
					sideCityTable.Add(dataInstance);

					// A start row opens a pair with its end set to 0, and an end row closes the
					// most recent pair. Example: rows 5001 (start), 5002, 5003 (end) give [5001,
					// 5003]. A row marked both start and end only opens a pair, and an end row
					// before any start makes Last throw.
					if (dataInstance.isSideStart) {
						int[] startEndPair = new int[2];
						startEndPair[0] = dataInstance.stageNumber;
						sideCityTable_StartEndPairs.Add(startEndPair);
					} else if (dataInstance.isSideEnd) {
						int[] startEndPair = sideCityTable_StartEndPairs.Last<int[]>();
						startEndPair[1] = dataInstance.stageNumber;
					}
				}
			}


			List<object> region = dict["region"] as List<object>;
			foreach (Dictionary<string, object> tableRow in region) {
				var dataInstance = new Region(tableRow);
				regionTable.Add(dataInstance.id, dataInstance);
			}

			List<object> shopSale = dict["shopSale"] as List<object>;
			foreach (Dictionary<string, object> tableRow in shopSale) {
				var dataInstance = new ShopSale(tableRow);
				if (IsExceptionLocale(locale, dataInstance.exceptionLocale)) {
					continue;
				}
				shopSaleTable.Add(dataInstance.id, dataInstance);
			}

			// Game Center leaderboards and achievements are loaded only for the "US" locale on
			// iPhone or Android players.
			if (locale == "US") {
				if (Application.platform == RuntimePlatform.IPhonePlayer ||
				    Application.platform == RuntimePlatform.Android)
				{
					List<object> gameCenterLeaderboards = dict["gameCenterLeaderboards"] as List<object>;
					foreach (Dictionary<string, object> tableRow in gameCenterLeaderboards) {
						var dataInstance = new GameCenterLeaderboard(tableRow);
						gameCenterLeaderboardTable.Add(dataInstance.id, dataInstance);
					}

					List<object> gameCenterAchievements = dict["gameCenterAchievements"] as List<object>;
					foreach (Dictionary<string, object> tableRow in gameCenterAchievements) {
						var dataInstance = new GameCenterAchievement(tableRow);
						gameCenterAchievementTable.Add(dataInstance.id, dataInstance);
					}

					var gameCenterAchievements_enum = gameCenterAchievementTable.Values.ToList();
					foreach (GameCenterAchievementType type in Enum.GetValues(typeof(GameCenterAchievementType))) {
						var currentType = type;
						gameCenterAchievementTable_byType.Add(currentType,
							gameCenterAchievements_enum.FindAll(a => a.type == currentType));
					}
				}
			}

			// Runs after all tables are filled, because it links rows across tables.
			PostLoad();
		}

		/// <summary>
		/// Side stages are found by a linear search on stageNumber. Main stages are found by
		/// position, e.g. 3 gives cityTable[2]. Zero, negative or too-large numbers return null.
		/// </summary>
		public City FindCity(int stageNumber)
		{
			int number = stageNumber;
			if (IsSideStageNumber(number)) {
				return sideCityTable.Find(x => x.stageNumber == number);
			}
			if (number > 0 && number <= cityTable.Count) {
				return cityTable[number - 1];
			}
			return null;
		}

		/// <summary>
		/// Counts ticket-point cities among main stages 1..stageNumber, clamped to the table size.
		/// Example: with points at stages 2 and 5, stageNumber 4 gives 1 and stageNumber 9 gives 2;
		/// zero or less gives 0.
		/// </summary>
		public int GetTicketPointCount(int stageNumber)
		{
			stageNumber = Math.Min(stageNumber, cityTable.Count);
			int ticketPointCount = 0;
			for (int stage = 1; stage <= stageNumber; ++stage) {
				if (cityTable[stage - 1].hasTicketPointCity) {
					++ticketPointCount;
				}
			}
			return ticketPointCount;
		}

		public bool IsIntroducingFriendStage(int stageNumber)
		{
			City city = FindCity(stageNumber);
			if (city == null) {
				return false;
			}

			return city.canIntroduceFriendStage;
		}

		public bool IsReviewPopupStage(int stageNumber)
		{
			return stageNumber == ReviewPopupStageId;
		}

		public string ItemIdToServerName(int id)
		{
			Item item;
			if (itemTable.TryGetValue(id, out item)) {
				return item.serverName;
			}
			return string.Empty;
		}

		public int ItemServerNameToId(string serverName)
		{
			foreach (var iterator in itemTable) {
				if (iterator.Value.serverName == serverName) {
					return iterator.Key;
				}
			}

			return -1;
		}

		public bool IsSideStageNumber(int stageNumber)
		{
			return (stageNumber >= SideStageStartIndex);
		}

		/// <summary>
		/// 사이드 스테이지이고 마지막 스테이지이거나 사이드가 아니고 게임에서 가장 마지막 스테이지인경우 true
		/// </summary>
		/// <param name="stageNumber"></param>
		/// <returns></returns>
		public bool IsLastStage(int stageNumber)
		{
			// A side stage is last only when it is the recorded end of its pair. For main stages
			// the result comes from Model.GameInfo's NextStage and MaximumPlayableStageCount, not
			// from stageNumber.
			if (IsSideStageNumber(stageNumber)) {
				int[] startAndEndIndices = GetStartAndEndIndices(stageNumber);
				if (startAndEndIndices == null) {
					return false;
				}

				if (startAndEndIndices[1] != stageNumber) {
					return false;
				}

				return true;
			} else {
				return Model.GameInfo.NextStage < Model.GameInfo.MaximumPlayableStageCount - 1;
			}

		}

		/// <summary>
		/// 사이드 스테이지의 시작과 끝으로 구성된 2차원 배열 중 stageNumber에 해당하는 1차원 배열
		/// </summary>
		/// <param name="stageNumber"></param>
		/// <returns></returns>
		public int[] GetStartAndEndIndices(int stageNumber)
		{
			// Returns the stored array itself, so writing to it changes the table. Example: 5002
			// falls in [5001, 5003] and returns that pair. A pair that never got an end keeps 0
			// there and matches nothing.
			if (!IsSideStageNumber(stageNumber)) {
				return null;
			}

			for (int i = 0; i < sideCityTable_StartEndPairs.Count; ++i) {
				int[] startEndPair = sideCityTable_StartEndPairs[i];
				if (stageNumber >= startEndPair[0] && stageNumber <= startEndPair[1]) {
					return startEndPair;
				}
			}

			return null;
		}

		/// <summary>
		/// Side stages show their stageLabel text, and main stages show their number, e.g. "12".
		/// Unknown stages give an empty string.
		/// </summary>
		public string GetStageLabel(int stageNumber)
		{
			var city = FindCity(stageNumber);
			if (city == null) {
				return string.Empty;
			}

			if (IsSideStageNumber(stageNumber)) {
				var sideCity = city as SideCity;
				if (sideCity != null) {
					return sideCity.stageLabel;
				}
			}
			return city.stageNumber.ToString();
		}

		/// <summary>
		/// Unknown costume ids give false rather than throwing, and only the first effect slot is
		/// checked.
		/// </summary>
		public bool HasEffect(int costumeId)
		{
			if (!costumeTable.ContainsKey(costumeId)) {
				return false;
			}
			return costumeTable[costumeId].effects[0] != BuffEffectType.None;
		}

		public bool IsPumpGuideStage(int stageId)
		{
			if (stageId == TutorialStageId) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stages 1 to 5 inclusive show the trap guide, 4 to 5 the gold guide, and 1 to 3 block
		/// gold.
		/// </summary>
		public bool IsTrapGuideStage(int stageId)
		{
			if (stageId >= 1 && stageId <= 5) {
				return true;
			}
			return false;
		}

		public bool IsGoldGuideStage(int stageId)
		{
			if (stageId >= 4 && stageId <= 5) {
				return true;
			}
			return false;
		}

		public bool IsBlockGoldStage(int stageId)
		{
			if (stageId >= 1 && stageId <= 3) {
				return true; 
			}
			return false;
		}

		public bool IsTiltGuideStage(int stageId)
		{
			return (stageId == TutorialStageId);
		}

		public bool IsTapGuideStage(int stageId)
		{
			return stageId == TutorialGuideStageId;
		}

		/// <summary>
		/// True when the fish pass is unlocked or more than one ticket point lies before this
		/// stage. With exactly one, the previous stage must not be that point. Example: for stage
		/// 10 with the only point at stage 4 it is true, and with the point at stage 9 it is false.
		/// </summary>
		public bool IsCanSouthEastAsiaStage(int cityStageNumber)
		{
			if (Model.GameInfo.Unlocked_FishPass > 0 || GetTicketPointCount(cityStageNumber - 1) > 1) {
				return true;
			} 
			if (GetTicketPointCount(cityStageNumber - 1) == 1 && !FindCity(cityStageNumber - 1).hasTicketPointCity) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// First side chain in file order, or 0 when side stages are off or none start a chain.
		/// </summary>
		public int GetFirstSideStageNumber()
		{
			if (sideCityTable_StartEndPairs.Count > 0) {
				return sideCityTable_StartEndPairs[0][0];
			}
			return 0;
		}

		/// <summary>
		/// Treats a null asset, null text or empty text all as a failed load.
		/// </summary>
		private bool IsLoaded(TextAsset textAsset)
		{
			if (textAsset == null) {
				return false;
			}

			if (textAsset.text == null) {
				return false;
			}

			if (textAsset.text.Length <= 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Blank values become 0. Unparsable text is logged and rethrown, which aborts Load after
		/// the tables were cleared, leaving them partly filled.
		/// </summary>
		private static int ToInt32(object value)
		{
			string text = (string)value;
			if (string.IsNullOrEmpty(text)) {
				return 0;
			}

			try {
				return Convert.ToInt32(text);
			} catch {
				Debug.LogError(string.Format("WaterTossData.GameData.ToInt32() : parse exception : str '{0}'", text));
				throw;
			}
		}

		/// <summary>
		/// Same contract as ToInt32 for floats, parsed with the current culture.
		/// </summary>
		private static float ToSingle(object value)
		{
			string text = (string)value;
			if (string.IsNullOrEmpty(text)) {
				return 0f;
			}

			try {
				return Convert.ToSingle(text);
			} catch {
				Debug.LogError(string.Format("WaterTossData.GameData.ToSingle() : parse exception : str '{0}'", text));
				throw;
			}
		}

		/// <summary>
		/// Requires item ids 1 to 6 to exist; a missing one makes the indexer throw and stops the
		/// remaining linking.
		/// </summary>
		private void PostLoad()
		{
			magnet = itemTable[1];
			vortex = itemTable[2];
			timeBonus = itemTable[3];
			pointBonus = itemTable[4];
			blueStaff = itemTable[5];
			heart = itemTable[6];

			// A collection can join up to four sets. A set id missing from collectionSetTable, for
			// example because its set was dropped for this locale, is logged and skipped.
			foreach (var collectionPair in collectionTable) {
				for (int i = 0; i < collectionPair.Value.setIds.Length; ++i) {
					int setId = collectionPair.Value.setIds[i];
					if (setId == 0) {
						continue;
					}

					CollectionSet existSet;
					if (collectionSetTable.TryGetValue(setId, out existSet)) {
						existSet.collectionList.Add(collectionPair.Value);
					} else {
						Debug.LogError(string.Format("WaterToss.GameData.PostLoad() : invalid collection set id : collection {0}({1}), set id {2}",
							collectionPair.Key, collectionPair.Value.name, setId));
					}
				}
			}

			// Ascending stageNumber by subtraction. List.Sort is not stable, so rows with equal
			// stage numbers may end up in any order.
			cityTable.Sort(SortCityComparison1 ?? (SortCityComparison1 = delegate(City a, City b) { return a.stageNumber - b.stageNumber; }));
			sideCityTable.Sort(SortCityComparison2 ?? (SortCityComparison2 = delegate(SideCity a, SideCity b) { return a.stageNumber - b.stageNumber; }));

			#region PostLoadCheck

			// Each costume gets at most one achievement reward. When two achievements name the
			// same costume, the one enumerated first keeps it and the other is logged.
			foreach (var achievementPair in achievementTable) {
				Achievement a = achievementPair.Value;
				if (a.costume == 0) {
					continue;
				}

				Nana n;
				if (!costumeTable.TryGetValue(a.costume, out n)) {
					Debug.LogError(string.Format("GameData.PostLoad() : invalid reward costume id {0}. achievement id = {1}",
						a.costume, a.id));
					continue;
				}

				if (n.achievementReward != null) {
					Debug.LogError(string.Format("GameData.PostLoad() : multiple costume reward detected: achievement id = {0}, {1}",
						a.id, n.achievementReward.id));
					continue;
				}
				n.achievementReward = a;
			}

			// A costume that already has an achievement reward, or another shop sale, keeps that
			// and the new sale is logged instead. A sale whose costume id is unknown is logged and
			// skipped.
			foreach (var pair in shopSaleTable) {
				ShopSale s = pair.Value;

				Nana n;
				if (!costumeTable.TryGetValue(s.costume, out n)) {
					Debug.LogError(string.Format("GameData.PostLoad() : invalid reward costume id {0}. shopSale id = {1}",
						s.costume, s.id));
					continue;
				}

				if (n.shopSale != null) {
					Debug.LogError(string.Format("GameData.PostLoad() : multiple costume reward detected: shopSale id = {0}, {1}",
						s.id, n.shopSale.id));
					continue;
				}

				if (n.achievementReward != null) {
					Debug.LogError(string.Format("GameData.PostLoad() : multiple costume reward detected: dailyReward id = {0}, achievement id = {1}",
						s.id, n.achievementReward.id));
					continue;
				}

				n.shopSale = s;
			}

			#endregion
		}

		/// <summary>
		/// 문자열이 해당된 로컬이면 true
		/// </summary>
		/// <param name="locale"></param>
		/// <param name="exceptionLocale"></param>
		/// <returns></returns>
		private bool IsExceptionLocale(string locale, string exceptionLocale)
		{
			// Substring test: exceptionLocale "US,JP" with locale "US" is true, so that row is
			// skipped.
			return exceptionLocale.Contains(locale);
		}
	};
}
