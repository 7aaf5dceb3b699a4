/*
 * Grants achievements when game events show that their conditions are met, and builds the
 * condition and progress texts shown for each achievement. The handlers run late on map display,
 * stage end, pinball clean-up, collection gain, vehicle arrival, mileage change and friend change,
 * and each calls the Update checks for the affected achievement types. Each check walks one type's
 * achievement list from Model.Data, skips ids already in the player's achievement dictionary, and
 * compares a threshold read from the string param array with the current player state. Each entry
 * that passes goes to GainAchievements, which applies rewards, queues dialogs and bumps
 * needUpdate. Update then refreshes, saves and syncs once, however many achievements were granted.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using WaterToss;
using static WaterToss.GameData;
using UnityEngine;
using static WaterToss.GameInfo;

/// <summary>
/// A module whose Handler-attributed methods receive messages dispatched through GameSystem. Its
/// static text methods share the cached map lookup with the instance checks.
/// </summary>
public class AchievementController : Module
{
	#region Locals

	/// <summary>
	/// Cached lookup shared by every instance and by the static methods. It is filled on first
	/// access through the MapController property.
	/// </summary>
	static MapController s_mapController;
	/// <summary>
	/// Set after the first visible map show, so the full CheckAll pass runs once per controller
	/// instance.
	/// </summary>
	private bool isCheckDone;
	/// <summary>
	/// Count of changes since the last flush. Any value above zero makes Update refresh, save and
	/// sync once and then reset it to zero, so several gains in one frame cost a single save.
	/// </summary>
	private int needUpdate;
	
	#endregion


	#region Initializing

	public AchievementController()
	{

	}

	/// <summary>
	/// Looks the module up lazily and keeps it. If the lookup returns null, the next access tries
	/// again. GetAchievementRate checks for null, but the Update checks index into it directly.
	/// </summary>
	private static MapController MapController
	{
		get
		{
			if (s_mapController == null)
			{
				s_mapController = GameSystem.FindModule<MapController>();
			}

			return s_mapController;
		}
	}


	public override void OnRegistered()
	{
	}

	public override void Update()
	{
		// The achievement refresh runs before the save and sync requests are dispatched. Gains
		// made after the counter is reset wait for a later Update.
		if (0 < needUpdate)
		{
			Model.GameInfo.UpdateAchievements();
			GameSystem.Dispatch(new StorageController.RequestSave());
			GameSystem.Dispatch(new SyncController.RequestSync());
			needUpdate = 0;
		}
	}

	#endregion


	#region Public Methods

	/// <summary>
	/// Messages for a hidden layer are ignored, so the checks run only when the map actually
	/// becomes visible.
	/// </summary>
	[Handler("Map", HandlerPriority.VeryLate)]
	void Handler_Map(UIELayerManager.Showed showed)
	{
		if (false == showed.isVisible)
		{
			return;
		}

		// The full pass over the achievement types runs only on the first visible show. Later
		// shows recheck only the defaults, plus stage arrival while NextStage is still 1.
		if (false == isCheckDone)
		{
			CheckAll();
			isCheckDone = true;
		}

		// may not need.
		UpdateDefault();

		// initial achievement does not exist. stage arrived count update will be needed.
		if (1 == Model.GameInfo.NextStage)
		{
			UpdateStageArrived();
		}
	}

	/// <summary>
	/// Only try-clear mode counts, and a stage id unknown to the map ends the handler before any
	/// check runs. The threshold checks after the clear block also run on failed attempts.
	/// </summary>
	[Handler(HandlerPriority.VeryLate)]
	void Handler_WaterTossController(WaterTossController.StageFinished data)
	{
		if (!data.isTryClearMode)
		{
			return;
		}

		MapController.Stage stage = MapController.GetStage(Model.StageInfo.stageId);
		if (stage == null)
		{
			return;
		}

		// On a clear, a one-off StageCleared achievement with no id is built only for its rewards.
		// GainAchievements applies its costume unlock but, because the id is zero, records nothing
		// and leaves needUpdate alone.
		if (data.clear)
		{
			Achievement achievement = new Achievement()
			{
				type = AchievementType.StageCleared,
			};
			City city = Model.Data.FindCity(Model.StageInfo.stageId);
			if (null != city)
			{
				// Major cities queue a stamp dialog carrying the stage id ahead of any reward
				// dialog from GainAchievements.
				if (city.isMajorCity)
				{
					IdleMessageController.Enqueue(new AchievementUnlocked()
					{
						achievement = achievement,
						rewardType = RewardType.Stamp,
						achievedNumber = Model.StageInfo.stageId
					});
				}

				// The costume is offered only when the city has one and the player has no entry
				// for it in any state. This matches the check GainAchievements makes before adding
				// it as Known.
				if (0 != city.costumeId && !Model.GameInfo.DictReadyonlyCostumeInfo.ContainsKey(city.costumeId))
				{
					achievement.costumeUnlock = city.costumeId;
				}
			}

			GainAchievements(achievement);
		}

		// Only the finished stage's region is rechecked for clear rate and stars. The star total
		// across all regions is checked last.
		UpdateStampType();
		UpdateStageCleared();
		UpdateRegionClear(stage.Region);
		UpdateRegionStar(stage.Region);
		UpdateStar();
	}

	[Handler(HandlerPriority.VeryLate)]
	void Handler_WaterTossController(WaterTossController.StageCleanUp data)
	{
		// needUpdate is bumped even when no shark achievement is gained, so every pinball clean-up
		// leads to a refresh, save and sync.
		if (Model.StageInfo.type == WaterTank.SimulationType.Pinball)
		{
			UpdateFeedingShark();
			needUpdate++;
		}
	}

	[Handler(HandlerPriority.VeryLate)]
	void Handler_WaterTank(WaterTank.CollectionAchieved data)
	{
		// Each new collection queues a dialog with the collection id and forces a flush. It then
		// rechecks set completion, the collection count and the multi-set achievements.
		IdleMessageController.Enqueue(new AchievementUnlocked()
		{
			achievement = new Achievement()
			{
				type = AchievementType.CollectionAchieved,
			},
			rewardType = RewardType.Collection,
			achievedNumber = data.collection.id
		});
		needUpdate++;
		
		UpdateCollectionRelated();
	}

	[Handler(HandlerPriority.VeryLate)]
	private void Handler_MapVehicle(MapVehicle.Arrived data)
	{
		// Rechecks every StageArrived threshold against the stages now playable.
		UpdateStageArrived();
	}

	[Handler(HandlerPriority.VeryLate)]
	void Handler_GameInfo(GameInfo.UsedMileageChanged message)
	{
		// Rechecks mileage thresholds whenever the used mileage changes.
		UpdateUsedMileage();
	}

	[Handler(HandlerPriority.VeryLate)]
	void Handler_UserInfo(UserInfo.ActiveFriendsChanged message)
	{
		// Rechecks friend-count thresholds whenever the active friend list changes.
		UpdateFriend();
	}

	/// <summary>
	/// Returns an empty string for ids missing from the achievement table.
	/// </summary>
	public static string GetConditionText(int achievementId)
	{
		Achievement achievement;
		if (Model.Data.achievementTable.TryGetValue(achievementId, out achievement))
		{
			return GetConditionText(achievement);
		}

		return string.Empty;
	}

	/// <summary>
	/// Builds a localized text from the type and its params. Null input and types without a case
	/// (item rewards aside) give an empty string. Each case reads params by position, so a table
	/// row must hold as many entries as its case reads.
	/// </summary>
	public static string GetConditionText(Achievement achievement)
	{
		string conditionText = string.Empty;

		if (null == achievement)
		{
			return conditionText;
		}

		switch (achievement.type)
		{
			case AchievementType.Default:
				conditionText = Model.Localization.Format(789395487u);
				break;

			case AchievementType.FeedingShark:
				var sharkFeedingCount = Convert.ToInt32(achievement.param[0]);
				conditionText = Model.Localization.Format(3871992445u,
					sharkFeedingCount);
				break;

			// param[0] is a region id and param[1] the clear threshold. An unknown region leaves
			// the name key empty but still formats the count.
			case AchievementType.RegionClear:
				string regionNameKey = string.Empty;
				Region region;
				if (Model.Data.regionTable.TryGetValue(Convert.ToInt32(achievement.param[0]),
					out region))
				{
					regionNameKey = region.name;
				}

				var count = Convert.ToInt32(achievement.param[1]);
				conditionText = Model.Localization.Format(3911876834u,
					regionNameKey, count);
				break;

			case AchievementType.RegionStar:
				string regionKey = string.Empty;
				Region getRegion;
				if (Model.Data.regionTable.TryGetValue(Convert.ToInt32(achievement.param[0]),
					out getRegion))
				{
					regionKey = getRegion.name;
				}

				var starCount = Convert.ToInt32(achievement.param[1]);
				conditionText = Model.Localization.Format(639798273u,
					regionKey, starCount);
				break;

			// A main stage not reached yet (NextStage at or below the target) shows a fixed text
			// with no names. Side stages show names regardless; a side city's name fills both
			// slots, while a main city shows its number and its name.
			case AchievementType.StageArrived:
				int stageNum = Convert.ToInt32(achievement.param[0]);
				string stageNickname = string.Empty;
				string stageName = string.Empty;
				var city = Model.Data.FindCity(stageNum);
				if (null != city)
				{
					stageNickname = city.name;

					var sideCity = city as SideCity;
					if (null != sideCity)
					{
						stageName = sideCity.name;
					}
					else
					{
						stageName = stageNum.ToString();
					}
				}

				if (!Model.Data.IsSideStageNumber(stageNum) &&
						Model.GameInfo.NextStage <= stageNum)
				{
					conditionText = Model.Localization.Format(2362818155u);
				}
				else
				{
					conditionText = Model.Localization.Format(3443989822u,
						stageName, stageNickname);
				}

				break;

			// param[0] is incremented before use. A param of 4 displays and compares stage 5: with
			// NextStage 5 the fixed text is shown, and with NextStage 6 the number and the city
			// name are shown.
			case AchievementType.StageCleared:
				int stageClearNum = Convert.ToInt32(achievement.param[0]);
				stageClearNum++;
				string stageClearNickname = string.Empty;
				var clearedCity = Model.Data.FindCity(stageClearNum);
				if (null != clearedCity)
				{
					stageClearNickname = clearedCity.name;
				}

				if (Model.GameInfo.NextStage <= stageClearNum)
				{
					conditionText = Model.Localization.Format(2362818155u);
				}
				else
				{
					conditionText = Model.Localization.Format(3443989822u,
						stageClearNum, stageClearNickname);
				}

				break;

			case AchievementType.CollectionType:
				var typeCount = Convert.ToInt32(achievement.param[0]);
				conditionText = Model.Localization.Format(1383653215u,
					typeCount);
				break;

			// Names of the listed sets found in the table are joined with commas in param order.
			// Blank, zero and unknown ids are skipped.
			case AchievementType.CollectionSet:
				string collectionSetNames = string.Empty;
				for (int i = 0; i < achievement.param.Length; i++)
				{
					if (String.IsNullOrEmpty(achievement.param[i]))
					{
						continue;
					}

					var setId = Convert.ToInt32(achievement.param[i]);
					if (0 == setId)
					{
						continue;
					}

					CollectionSet collectionSet;
					if (Model.Data.collectionSetTable.TryGetValue(setId, out collectionSet))
					{
						if (String.IsNullOrEmpty(collectionSetNames))
						{
							collectionSetNames = collectionSet.name;
						}
						else
						{
							collectionSetNames += ", " + collectionSet.name;
						}
					}
				}
				conditionText = Model.Localization.Format(3966581665u,
					collectionSetNames);
				break;

			case AchievementType.Star:
				var star = Convert.ToInt32(achievement.param[0]);
				conditionText = Model.Localization.Format(345250902u, star);
				break;

			case AchievementType.MileageUsed:
				var totalMileage = Convert.ToInt32(achievement.param[0]);
				conditionText = Model.Localization.Format(121280733u,
					totalMileage);
				break;

			case AchievementType.Friend:
				var friendCount = Convert.ToInt32(achievement.param[0]);
				conditionText = Model.Localization.Format(1076323494u,
					friendCount);
				break;

			case AchievementType.StampType:
				var stampType = Convert.ToInt32(achievement.param[0]);
				conditionText = Model.Localization.Format(3082489873u,
					stampType);
				break;
		}

		return conditionText;
	}

	/// <summary>
	/// Unknown ids give empty text and zero progress.
	/// </summary>
	public static void GetAchievementRate(int achievementId, out string rateText, out int progress)
	{
		Achievement achievement;
		if (Model.Data.achievementTable.TryGetValue(achievementId, out achievement))
		{
			GetAchievementRate(achievement, out rateText, out progress);
		}
		else
		{
			rateText = string.Empty;
			progress = 0;
		}
	}

	/// <summary>
	/// progress is an integer percentage truncated by division and not capped, so a friend target
	/// of 10 with 12 friends yields 120. An achievement already recorded reports 100 with a fixed
	/// text before its type is examined. A missing MapController, missing region or unhandled type
	/// leaves the defaults.
	/// </summary>
	public static void GetAchievementRate(Achievement achievement, out string rateText, out int progress)
	{
		rateText = string.Empty;
		progress = 0;
		
		if (achievement == null)
		{
			return;
		}

		var mapCtrl = MapController;
		if (mapCtrl == null)
		{
			return;
		}
		
		AchievementInfo achievementInfo;
		if (Model.GameInfo.DictReadOnlyAchievementInfo.TryGetValue(achievement.id, out achievementInfo))
		{
			rateText = Model.Localization.Format(2360936772u);
			progress = 100;
			return;
		}

		switch (achievement.type)
		{
			case AchievementType.FeedingShark:
				rateText = Model.Localization.Format(2011360966u,
					Model.GameInfo.SharkFeedingCount);
				break;

			// Percentage of the region's stages cleared: 7 of 9 gives 77. A region with no stages
			// gives 0.
			case AchievementType.RegionClear:
				int regionId = Convert.ToInt32(achievement.param[0]);
				var targetRegion = mapCtrl.RegionListProp.Find((MapController.Region region) =>
				{
					return region.Core.id == regionId;
				});
				if (null == targetRegion)
				{
					return;
				}

				progress = 0 < targetRegion.StageCount
					? (targetRegion.ClearStageCount*100)/targetRegion.StageCount
					: 0;
				rateText = Model.Localization.Format(4017450361u,
					progress);
				break;

			// Progress is stars gained over the region's GoalStep rather than the param threshold,
			// while the text shows the raw star count.
			case AchievementType.RegionStar:
				int regionId2 = Convert.ToInt32(achievement.param[0]);
				var targetRegion2 = mapCtrl.RegionListProp.Find((MapController.Region region) =>
				{
					return region.Core.id == regionId2;
				});
				if (null == targetRegion2)
				{
					return;
				}

				progress = 0 < targetRegion2.GoalStep
					? (targetRegion2.GainedStar*100)/targetRegion2.GoalStep
					: 0;
				rateText = Model.Localization.Format(3138831204u,
					targetRegion2.GainedStar);
				break;

			case AchievementType.StageArrived:
				// The reached stage is the next stage minus one, floored at 1. A next stage of 6
				// gives stage 5.
				int stageNum = Mathf.Max(1, Model.GameInfo.NextStage - 1);
				// For a target not reached yet, the code divides by the target minus one: a target
				// of 10 with NextStage 6 gives stage 5, and 500/9 = 55. Once the target is reached
				// it divides by the target itself. The reached stage's city must exist, or the
				// defaults are returned.
				int stageNum2 = Convert.ToInt32(achievement.param[0]);
				var city = Model.Data.FindCity(stageNum);
				if (city == null)
				{
					return;
				}
				if (Model.GameInfo.NextStage <= stageNum2)
				{
					progress = 0 < stageNum2 - 1
						? (stageNum*100)/(stageNum2 - 1)
						: 0;
				}
				else
				{
					progress = 0 < stageNum2
						? (stageNum*100)/stageNum2
						: 0;
				}
				rateText = Model.Localization.Format(982628453u,
					stageNum, city.name);
				break;

			// Owned collection count over the param target, so 6 of 8 gives 75. The text shows the
			// owned count.
			case AchievementType.CollectionType:
				int typeCount = Convert.ToInt32(achievement.param[0]);

				progress = 0 < typeCount
					? (Model.GameInfo.DictReadOnlyCollectionInfo.Count*100)/typeCount
					: 0;
				rateText = Model.Localization.Format(2011360966u,
					Model.GameInfo.DictReadOnlyCollectionInfo.Count);
				break;

			case AchievementType.CollectionSet:
				// 수집세트를 구성하는 collection의 총 수
				List<int> collectionIdTable = new List<int>();
				// Ids are gathered across every listed set without duplicates, so a collection
				// shared by two sets counts once in both totals.
				for (int i = 0; i < achievement.param.Length; i++)
				{
					if (String.IsNullOrEmpty(achievement.param[i]))
					{
						continue;
					}

					var collectionSetId = Convert.ToInt32(achievement.param[i]);
					if (0 == collectionSetId)
					{
						continue;
					}

					CollectionSet collectionSet;
					if (!Model.Data.collectionSetTable.TryGetValue(collectionSetId, out collectionSet))
					{
						continue;
					}

					for (int j = 0; j < collectionSet.collectionList.Count; j++)
					{
						collectionIdTable.AddIfNotExist(collectionSet.collectionList[j].id);
					}
				}
				// 수집하고 있는 세트에 해당하는 collection의 수
				// 세트의 collection 수 대비 수집한 collection 수
				int collectionNumInSet = collectionIdTable.Count;
				int ownedCollectionNumInSet = 0;
				for (int i = 0; i < collectionIdTable.Count; i++)
				{
					if (Model.GameInfo.DictReadOnlyCollectionInfo.ContainsKey(collectionIdTable[i]))
					{
						ownedCollectionNumInSet++;
					}
				}
				progress = 0 < collectionNumInSet
					? (ownedCollectionNumInSet*100)/collectionNumInSet
					: 0;
				rateText = Model.Localization.Format(2910761863u,
					progress);
				break;

			// Sums stars over all regions, the same total that UpdateStar compares with its
			// thresholds.
			case AchievementType.Star:
				int starCount = Convert.ToInt32(achievement.param[0]);
				int nowStarCount = 0;
				for (int i = 0; i < mapCtrl.RegionListProp.Count; i++)
				{
					MapController.Region region = MapController.RegionListProp[i];
					nowStarCount += region.GainedStar;
				}
				progress = 0 < starCount
					? (nowStarCount*100)/starCount
					: 0;
				rateText = Model.Localization.Format(3138831204u,
					nowStarCount);
				break;

			// Both the progress and the text read MileageEarned, the value UpdateUsedMileage
			// compares with the threshold.
			case AchievementType.MileageUsed:
				int usedMileageStandard = Convert.ToInt32(achievement.param[0]);
				int usedMileage = Model.GameInfo.MileageEarned;

				progress = 0 < usedMileageStandard
					? (usedMileage*100)/usedMileageStandard
					: 0;
				rateText = Model.Localization.Format(4160645887u,
					usedMileage);
				break;

			case AchievementType.Friend:
				int friendStandard = Convert.ToInt32(achievement.param[0]);
				int friendCount = Model.UserInfo.ActiveFriends.Count;

				progress = 0 < friendStandard
					? (friendCount*100)/friendStandard
					: 0;
				rateText = Model.Localization.Format(3236577625u,
					friendCount);
				break;

			// Stamp count over the param target, with the owned stamp count shown in the text.
			case AchievementType.StampType:
				int stampTypeStandard = Convert.ToInt32(achievement.param[0]);
				int myStampCount = Model.GameInfo.GetStampCount();

				progress = 0 < stampTypeStandard
					? (myStampCount*100)/stampTypeStandard
					: 0;
				rateText = Model.Localization.Format(2011360966u,
					myStampCount);
				break;
		}
	}
	#endregion


	#region Private Methods

	/// <summary>
	/// Runs every threshold check except shark feeding, which only the pinball clean-up handler
	/// triggers.
	/// </summary>
	public void CheckAll()
	{
		UpdateDefault();
		UpdateRegionClear();
		UpdateRegionStar();
		UpdateCollectionRelated();
		UpdateStar();
		UpdateUsedMileage();
		UpdateFriend();
		UpdateStampType();
		UpdateStageArrived();
		UpdateStageCleared();
	}

	/// <summary>
	/// Default achievements have no condition. Any not yet recorded is granted with stampNotNeeded
	/// set, so its rewards apply with no dialogs.
	/// </summary>
	void UpdateDefault()
	{
		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.Default];
		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			GainAchievements(achievement, true);
		}
	}

	void UpdateRegionClear()
	{
		for (int i = 0; i < MapController.RegionListProp.Count; i++)
		{
			MapController.Region region = MapController.RegionListProp[i];
			UpdateRegionClear(region);
		}
	}

	/// <summary>
	/// The clear rate is an integer percent: a region with 3 of 4 stages cleared gives 75, which
	/// passes a param[1] of 75 but not 80. Only achievements whose param[0] matches this region's
	/// id are considered.
	/// </summary>
	private void UpdateRegionClear(MapController.Region region)
	{
		if (region == null)
		{
			return;
		}

		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.RegionClear];
		var rate = 0 < region.StageCount
			? (100*region.ClearStageCount)/region.StageCount
			: 0;
		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			if (Convert.ToInt32(achievement.param[0]) != region.Core.id)
			{
				continue;
			}

			if (rate < Convert.ToInt32(achievement.param[1]))
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	void UpdateRegionStar()
	{
		for (int i = 0; i < MapController.RegionListProp.Count; i++)
		{
			MapController.Region region = MapController.RegionListProp[i];
			UpdateRegionStar(region);
		}
	}

	/// <summary>
	/// Compares the region's raw star count, not a percentage, with param[1] for achievements whose
	/// param[0] matches this region.
	/// </summary>
	private void UpdateRegionStar(MapController.Region region)
	{
		if (region == null)
		{
			return;
		}

		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.RegionStar];
		var rate = region.GainedStar;
		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			if (Convert.ToInt32(achievement.param[0]) != region.Core.id)
			{
				continue;
			}

			if (rate < Convert.ToInt32(achievement.param[1]))
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	void UpdateCollectionRelated()
	{
		UpdateCollectionSetAchieved();
		UpdateCollectionType();
		UpdateCollectionSet();
	}

	/// <summary>
	/// A set the player has info for is complete when its CompleteCount equals the set's collection
	/// count. The achievement id is a fixed base plus the set id, so set 7 maps to 1000207. It is
	/// written straight into the achievement dictionary, bypassing GainAchievements, so no reward
	/// applies and only the CollectionSetAchieved message is queued.
	/// </summary>
	void UpdateCollectionSetAchieved()
	{
		foreach (KeyValuePair<int, CollectionSetInfo> pair in Model.GameInfo.DictReadOnlyCollectionSetInfo)
		{
			int collectionSetId = pair.Key;
			CollectionSetInfo collectionSetInfo = pair.Value;
			int achievementId = 1000200 + collectionSetId;
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievementId))
			{
				// already gained
				continue;
			}

			CollectionSet collectionSet;
			if (!Model.Data.collectionSetTable.TryGetValue(collectionSetId, out collectionSet))
			{
				continue;
			}

			if (collectionSet.collectionList.Count != collectionSetInfo.CompleteCount)
			{
				continue;
			}

			IdleMessageController.Enqueue(new CollectionSetAchieved()
			{
				collectionSet = collectionSet
			});

			Model.GameInfo.AddOrUpdate(achievementId, new AchievementInfo());

			this.needUpdate++;
		}
	}

	/// <summary>
	/// Grants each CollectionType achievement whose target is at or below the number of collections
	/// owned.
	/// </summary>
	void UpdateCollectionType()
	{
		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.CollectionType];
		int count = Model.GameInfo.DictReadOnlyCollectionInfo.Count;
		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			int condition = Convert.ToInt32(achievement.param[0]);
			if (condition > count)
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	/// <summary>
	/// Granted only when every listed set exists in the player's set info and is complete. Blank,
	/// zero and unknown set ids are ignored, so a row that lists no valid set passes.
	/// </summary>
	void UpdateCollectionSet()
	{
		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.CollectionSet];
		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			bool condition = true;
			for (int j = 0; j < achievement.param.Length; j++)
			{
				if (String.IsNullOrEmpty(achievement.param[j]))
				{
					continue;
				}

				var collectionSetId = Convert.ToInt32(achievement.param[j]);
				if (0 == collectionSetId)
				{
					continue;
				}

				CollectionSet collectionSet;
				if (!Model.Data.collectionSetTable.TryGetValue(collectionSetId, out collectionSet))
				{
					continue;
				}

				CollectionSetInfo collectionSetInfo;
				if (!Model.GameInfo.DictReadOnlyCollectionSetInfo.TryGetValue(collectionSetId, out collectionSetInfo) ||
					(collectionSet.collectionList.Count != collectionSetInfo.CompleteCount))
				{
					condition = false;
					break;
				}
			}

			if (!condition)
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	/// <summary>
	/// Star total over all regions: regions with 12 and 9 stars give 21, which passes any Star
	/// target up to 21.
	/// </summary>
	void UpdateStar()
	{
		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.Star];

		int star = 0;
		for (int i = 0; i < MapController.RegionListProp.Count; i++)
		{
			MapController.Region region = MapController.RegionListProp[i];
			star += region.GainedStar;
		}

		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			if (star < Convert.ToInt32(achievement.param[0]))
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	void UpdateUsedMileage()
	{
		// Grants each MileageUsed achievement whose param[0] is at or below MileageEarned.
		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.MileageUsed];

		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			if (Model.GameInfo.MileageEarned < Convert.ToInt32(achievement.param[0]))
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	void UpdateFriend()
	{
		// Grants each Friend achievement whose param[0] is at or below the active friend count.
		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.Friend];

		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			if (Model.UserInfo.ActiveFriends.Count < Convert.ToInt32(achievement.param[0]))
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	void UpdateStampType()
	{
		// The stamp count is read once before the loop and compared with each param[0].
		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.StampType];
		int stampCount = Model.GameInfo.GetStampCount();
		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			var condition = Convert.ToInt32(achievement.param[0]);
			if (stampCount < condition)
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	void UpdateStageArrived()
	{
		// Arrival counts as soon as GameInfo reports the param[0] stage as playable.
		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.StageArrived];
		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			if (!Model.GameInfo.IsPlayableStage(Convert.ToInt32(achievement.param[0])))
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	void UpdateStageCleared()
	{
		// Grants each StageCleared achievement whose param[0] stage GameInfo reports as cleared.
		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.StageCleared];
		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			if (!Model.GameInfo.IsClearedStage(Convert.ToInt32(achievement.param[0])))
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	void UpdateFeedingShark()
	{
		// Granted when the feeding count reaches param[0]. The calling handler flushes whether or
		// not anything is gained here.
		List<Achievement> achievementList = Model.Data.achievementTable_byType[AchievementType.FeedingShark];
		int totalCatchCount = Model.GameInfo.SharkFeedingCount;
		for (int i = 0; i < achievementList.Count; i++)
		{
			Achievement achievement = achievementList[i];
			if (Model.GameInfo.DictReadOnlyAchievementInfo.ContainsKey(achievement.id))
			{
				// already gained
				continue;
			}

			int standardCount = Convert.ToInt32(achievement.param[0]);
			if (totalCatchCount < standardCount)
			{
				continue;
			}

			GainAchievements(achievement);
		}
	}

	/// <summary>
	/// Applies each reward field that is set, in the order costume, costume unlock, item and
	/// mileage, then records the id. stampNotNeeded suppresses every dialog and the immediate
	/// UpdateAchievements calls, but not the rewards themselves.
	/// </summary>
	private void GainAchievements(Achievement achievement, bool stampNotNeeded = false)
	{
		// A costume already Acquired only logs an error and is left unchanged. A missing or Known
		// costume is set to Acquired.
		if (achievement.costume != 0)
		{
			CostumeInfo costumeInfo;
			if (Model.GameInfo.DictReadyonlyCostumeInfo.TryGetValue(achievement.costume, out costumeInfo) &&
				costumeInfo.State == CostumeInfo.CostumeState.Acquired)
			{
				Debug.LogError(string.Format("AchievementController.GainAchievements() : costume {0} already exists. achievement id = {1}",
					achievement.costume, achievement.id));
			}
			// costumeInfo is null when the lookup above missed, so this also covers costumes with
			// no entry at all.
			if(costumeInfo == null || costumeInfo.State == CostumeInfo.CostumeState.Known)
			{ 
				// reward change from unlock to acquire
				Model.GameInfo.AddOrUpdate(achievement.costume,
					new CostumeInfo(CostumeInfo.CostumeState.Acquired));
				if (!stampNotNeeded)
				{
					var dialog = new AchievementUnlocked()
					{
						achievement = achievement,
						rewardType = RewardType.Nana,
						achievedNumber = achievement.costume
					};
					IdleMessageController.Enqueue(dialog);

					Model.GameInfo.UpdateAchievements();
				}
			}
		}

		// The unlock adds a Known entry only when there is no entry at all. An Acquired entry logs
		// an error, and a Known one is left as it is.
		if (achievement.costumeUnlock != 0)
		{
			if (Model.GameInfo.DictReadyonlyCostumeInfo.TryGetValue(achievement.costumeUnlock, out var costumeInfo))
			{
				if (costumeInfo.State == CostumeInfo.CostumeState.Acquired)
				{
					Debug.LogError(string.Format("AchievementController.GainAchievements() : costume {0} already exists. achievement id = {1}",
						achievement.costumeUnlock, achievement.id));
				}
			}
			else
			{
				Model.GameInfo.AddOrUpdate(achievement.costumeUnlock,
					new CostumeInfo(CostumeInfo.CostumeState.Known));
				if (!stampNotNeeded)
				{
					var dialog = new AchievementUnlocked()
					{
						achievement = achievement,
						rewardType = RewardType.NanaUnlock,
						achievedNumber = achievement.costumeUnlock
					};
					IdleMessageController.Enqueue(dialog);

					Model.GameInfo.UpdateAchievements();
				}
			}
		}

		// Item rewards need both an item id and a positive count. The count adds to any stock, so
		// 3 owned plus 2 gives 5, and the entry is replaced with a new ItemInfo.
		if (achievement.item != 0 && 0 < achievement.itemNum)
		{
			ItemInfo itemInfo;
			if (Model.GameInfo.DictionaryReadOnlyItemInfo.TryGetValue(achievement.item, out itemInfo))
			{
				itemInfo = new ItemInfo(itemInfo.Count + achievement.itemNum);
			}
			else
			{
				itemInfo = new ItemInfo(achievement.itemNum);
			}
			Model.GameInfo.AddOrUpdate(achievement.item, itemInfo);
			Item item;
			if(Model.Data.itemTable.TryGetValue(achievement.item, out item))
			{
				Model.GameInfo.UnlockItem(item);
			}


			// The item dialog leaves rewardType at its default value and carries the item id.
			if(!stampNotNeeded)
			{
				var dialog = new AchievementUnlocked()
				{
					achievement = achievement,
					achievedNumber = achievement.item
				};
				IdleMessageController.Enqueue(dialog);
			}
		}

		// Any nonzero value is added to the balance, and its dialog carries no achieved number.
		if (achievement.mileage != 0)
		{
			Model.GameInfo.Mileage += achievement.mileage;

			if (!stampNotNeeded)
			{
				var dialog = new AchievementUnlocked()
				{
					achievement = achievement,
					rewardType = RewardType.Mileage
				};

				IdleMessageController.Enqueue(dialog);
			}
		}

		// Transient achievements with id zero, such as the stage-clear one built in the
		// StageFinished handler, are never recorded and never bump needUpdate. A nonzero id bumps
		// needUpdate even when it was already present.
		if (achievement.id != 0)
		{
			// record got achievement
			AchievementInfo achi;
			if (!Model.GameInfo.DictReadOnlyAchievementInfo.TryGetValue(achievement.id, out achi))
			{
				Model.GameInfo.AddOrUpdate(achievement.id,
					new AchievementInfo());
			}

			needUpdate++;
		}
	}
	#endregion


	#region EventClasses

	/// <summary>
	/// Queued for the idle dialog. achievedNumber holds the stage, collection, costume or item id
	/// depending on the reward, and it stays zero for mileage.
	/// </summary>
	public class AchievementUnlocked : MessageBase
	{
		public Achievement achievement;
		public RewardType rewardType;
		public int achievedNumber;
	}

	/// <summary>
	/// Queued when every collection of a set is owned, carrying the set itself.
	/// </summary>
	public class CollectionSetAchieved : MessageBase
	{
		public CollectionSet collectionSet;
	}
	#endregion
}
