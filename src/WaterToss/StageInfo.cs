/*
 * Tracks the state of one stage play. Setup derives time limits and star thresholds from city data
 * and buffs, Update advances the countdown, and ClearPointStats resets the point counters. Changes
 * are announced through GameSystem.Dispatch with the message classes declared at the end: the
 * warning at 30 seconds left, time running out, and the start and end of the time-expansion
 * animation. Update does nothing once the clear animation has played or time is over.
 */
using UnityEngine;
using Melvezo;
using Newtonsoft.Json;

namespace WaterToss {
	public class StageInfo
	{
		#region Information

		public int						stageId;
		public WaterTank.SimulationType	type;
		public float					maxTime;
		public float					greatTime;
		public float					perfectTime;
		public float					remainTime;
		public string					backgroundTheme;
		public int						starPerfect;
		public bool						fillMode;
		public bool						isClearAnimationPlayed;
		public bool						isTimeOvered;
		public bool						isAD;
		public bool						isActivedStageReplay;
		public bool						isTimeWarning;
		public bool						isRewardAdExpendTime;
		public bool						isReplayUsed;
		public bool						newRec;
		public bool						isItemUsedInThisEpisode;
		public int						nearlyPlayCount;
		public int						addPoint;
		/// <summary>The points of the last settled stage (in Pinball its raw gold), kept past ClearPointStats.</summary>
		public int						tempPoint;
		public int						harvestedPoint;
		public int						consecutiveInGarbbageCount;
		public float					mileageRatioIncreaseTimeBonus;
		public int						mileageBonusByConsecutiveInGarbageCount;
		public Vector2					tossableParaboraSpeedAmongAngle;
		public float					tossableHorizontalSpeed;

		#endregion Information

		// Initialize
		public StageInfo()
		{
		}

		public bool	isFillMode
		{
			// True when a timed stage has run its clock down to exactly zero.
			get { return this.maxTime > 0f && remainTime == 0f; }
		}

		public int achievedStar
		{
			get
			{
				int result = 0;
				// Stars come from elapsed time. For example, maxTime 60 with 40 left gives
				// overTime 20, which earns 3 stars if greatTime is 25. Reaching greatTime but
				// staying under perfectTime gives 2, and anything slower gives 1.
				if (this.overTime < this.greatTime) {
					result = 3;
				}
				else if (this.overTime < this.perfectTime) {
					result = 2;
				}
				else {
					result = 1;
				}
				return result;
			}
		}

		/// <summary>
		/// Items can be used only while the stage runs: not cleared and not timed out.
		/// </summary>
		public bool CanItemUse
		{
			get { return !this.isClearAnimationPlayed && !this.isTimeOvered; }
		}

		public float overTime
		{
			get { return this.maxTime - this.remainTime;}
		}

		public bool isTimeExpandAnimation
		{
			get { return this._isTimeExpandAnimation;}
			set {
				// Messages fire only on a real change, so setting the same value twice sends
				// nothing.
				if (this._isTimeExpandAnimation != value) {
					this._isTimeExpandAnimation = value;
					if (this._isTimeExpandAnimation) { // started
						GameSystem.Dispatch(new TimeExpandingStarted());
					}
					else { // finished
						GameSystem.Dispatch(new TimeExpandingFinished());
					}
				}
			}
		}

		bool _isTimeExpandAnimation;

		public void Update(float deltaTime)
		{
			if (this.isClearAnimationPlayed || this.isTimeOvered) {
				return;
			}
			// Only the Biceps simulation counts down, and the clock pauses while the
			// time-expansion animation runs.
			if (type == WaterTank.SimulationType.Biceps) {
				if (this.remainTime > 0 && this.isTimeExpandAnimation == false) {
					this.remainTime -= deltaTime;
					if (this.remainTime <= 0) {
						// remainTime is held just above zero while TimeOvering is dispatched. If
						// the time-expansion animation is running afterwards, the stage is not
						// marked as timed out and the clock stays positive.
						this.remainTime = 0.001f;
						GameSystem.Dispatch(new TimeOvering());
						if (this.isTimeExpandAnimation == false) {
							this.remainTime = 0;
							this.isTimeOvered = true;
							GameSystem.Dispatch(new TimeOvered());
						}
					}
					else if (this.remainTime <= 30 && this.isTimeWarning == false) {
						this.isTimeWarning = true;
						GameSystem.Dispatch(new TimeWarning());
					}
				}
			}
		}

		public void Setup(int stageId, GameData.City cityGameData, bool isReplay, bool isBonusStage)
		{
			this.stageId					= stageId;
			this.type						= cityGameData.simulationType;
			if (isBonusStage == false) {
				this.maxTime				= cityGameData.timeLimit;
				this.maxTime				+= BuffEffectBuffer.g_BuffEffectBuffer.StageTimeLimitValue;
			}
			else {
				// Bonus stages add to the maxTime already held rather than to the city's
				// timeLimit.
				this.maxTime				+= 3;
				this.maxTime				+= BuffEffectBuffer.g_BuffEffectBuffer.StageRetryTimeBonusValue;
			}

			this.greatTime					= cityGameData.rank3Limit;
			// perfectTime is set halfway between maxTime and the city's rank-3 limit, before the
			// day effect adjusts greatTime and before the Pinball override. For example, maxTime
			// 60 and rank3Limit 20 give 40.
			this.perfectTime				= (this.maxTime + this.greatTime) * 0.5f;
			this.greatTime += DayEffect.Instance.ReduceThreeStarTime;

			if (type == WaterTank.SimulationType.Pinball) {
				// Pinball always gets 45 seconds, replacing any buff or bonus time added above.
				this.maxTime	= 45f;
			}

			this.remainTime					= this.maxTime;
			this.backgroundTheme			= cityGameData.baseName;
			this.starPerfect				= cityGameData.minPerfectStarCount;
			this.fillMode					= false;
			this.isAD						= false;
			this.isActivedStageReplay		= false;
			this._isTimeExpandAnimation		= false;
			this.nearlyPlayCount			= 2;
			this.isTimeOvered				= false;
			this.isTimeWarning				= false;
			this.isReplayUsed				= false;
			this.isClearAnimationPlayed		= false;
			this.isItemUsedInThisEpisode	= false;
			this.consecutiveInGarbbageCount	= cityGameData.fGarbbageCount;

			LoginController.QueryLoggedIn query = new LoginController.QueryLoggedIn ();
			GameSystem.Dispatch(query);
			// The reward-ad time extension is enabled only when the login query succeeds and
			// reports a logged-in user.
			this.isRewardAdExpendTime	= query.Success && query.IsLoggedIn;
			this.mileageRatioIncreaseTimeBonus = 1f;
			this.harvestedPoint = 0;
			this.tossableParaboraSpeedAmongAngle = cityGameData.tossableParaboraSpeedAmongAngle;
			this.tossableHorizontalSpeed = cityGameData.tossableHorizontalSpeed;
			this.ClearPointStats();
			GameSystem.Dispatch(new Setted());
		}

		public void ClearPointStats()
		{
			this.addPoint = 0;
			this.mileageBonusByConsecutiveInGarbageCount = 0;
		}

		public int ConvertPointToMileage(int point)
		{
			// Mileage is the point total scaled by a ratio that Setup resets to 1, then rounded;
			// for example, ratio 1.5 and 8 points give 12.
			return Mathf.RoundToInt(this.mileageRatioIncreaseTimeBonus * point);
		}

		#region MessageClass

		public class Setted: MessageBase {}

		public class TimeWarning : MessageBase {}

		public class TimeExpandingStarted : MessageBase {}

		public class TimeExpandingFinished : MessageBase {}

		public class TimeOvering : MessageBase {}

		public class TimeOvered : MessageBase {}

		public class HarvestedPointChanged : MessageBase
		{
			public int point;
		}

		#endregion MessageClass
	}
} // ~WaterToss
