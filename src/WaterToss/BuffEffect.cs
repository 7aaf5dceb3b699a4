/*
 * Holds one shared BuffEffect per BuffEffectType, built on demand by Get and kept in a static
 * dictionary. Each instance maps its type to a default amount and to a localization key.
 * GetDescription combines the two through Model.Localization.Format. BuffEffectBuffer.Add and
 * Remove use GetDefaultValue when they are given no explicit amount. Every switch here keys on the
 * instance's own BuffEffectType, and None or any unlisted type gives 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WaterToss
{
	#region Class BuffEffect
	public class BuffEffect
	{
		#region Constants

		/// <summary>
		/// These are the default amounts per buff type. GetDefaultValue returns them, and
		/// BuffEffectBuffer adds them to its totals when no explicit value is passed.
		/// </summary>
		public const float GoldDoubleProbabilityValue = 5.0f;
		public const float StageTimeLimitValue = 0.5f;
		public const float StageRetryTimeBonusValue = 0.5f;
		public const float AirplaneSpeedValue = 10.0f;
		public const float MagnetDurationValue = 0.5f;
		public const float ClockDurationValue = 1.0f;
		public const float VortexDurationValue = 0.5f;
		public const float CollectionDropProbabilityValue = 5f;
		public const float BonusGameMultiplierValue = 5.0f;

		/// <summary>
		/// This is the only int constant; GetDefaultValue returns it as the float 50f.
		/// </summary>
		public const int BonusGameGoldValue = 50;

		public const float PowerSaveStageTimeLimitValue = 5f;

		#endregion

		private string _hashKey;
		private BuffEffectType _value;

		/// <summary>
		/// Create by g_BuffEffectBuffer
		/// </summary>
		private BuffEffect(BuffEffectType value)
		{
			BuffEffectType = value;
		}

		#region get / set

		public BuffEffectType BuffEffectType
		{
			get { return _value; }
			private set { _value = value; }
		}
		#endregion

		/// <summary>
		/// Entries are never removed, so each type keeps the same BuffEffect instance for the life
		/// of the process.
		/// </summary>
		private static Dictionary< BuffEffectType, BuffEffect > Buffs = new Dictionary< BuffEffectType, BuffEffect >();
		public static BuffEffect Get(BuffEffectType type)
		{
			if( Buffs.ContainsKey( type ) )
			{
				return Buffs[ type ];
			}
			else
			{
				BuffEffect _buff = new BuffEffect( type );
				Buffs[ type ] = _buff;
				return _buff;
			}
		}

		#region GetDefaultValue
		public float GetDefaultValue()
		{
			switch (BuffEffectType)
			{
			case BuffEffectType.AirplaneSpeed:
				return AirplaneSpeedValue;
			case BuffEffectType.BonusGameGold:
				return BonusGameGoldValue;
			case BuffEffectType.BonusGameMultiplier:
				return BonusGameMultiplierValue;
			case BuffEffectType.ClockDuration:
				return ClockDurationValue;
			case BuffEffectType.CollectionDropProbability:
				return CollectionDropProbabilityValue;
			case BuffEffectType.GoldDoubleProbability:
				return GoldDoubleProbabilityValue;
			case BuffEffectType.MagnetDuration:
				return MagnetDurationValue;
			case BuffEffectType.StageRetryTimeBonus:
				return StageRetryTimeBonusValue;
			case BuffEffectType.StageTimeLimit:
				return StageTimeLimitValue;
			case BuffEffectType.VortexDuration:
				return VortexDurationValue;
			default:
				return 0f;
			}
		}
		#endregion

		#region GetDescription

		public string GetDescription(float value = 0)
		{
			var hashKey = GetHashKey(BuffEffectType);
			// A value of 0 means "use the default", so an explicit 0 cannot be shown:
			// GetDescription(0) on MagnetDuration formats 0.5.
			var val = value == 0 ? GetDefaultValue() : value;

			// None returns an empty string before any formatting; its hash key would be 0.
			if( BuffEffectType == BuffEffectType.None )
			{
				return string.Empty;
			}

			return Model.Localization.Format(hashKey, val);
		}

		#endregion

		#region GetDefaultValue
		/// <summary>
		/// The switch reads this instance's BuffEffectType, not the type argument, so the result
		/// always equals GetDefaultValue().
		/// </summary>
		public float GetDefaultValue(BuffEffectType type)
		{
			switch (BuffEffectType)
			{
			case BuffEffectType.AirplaneSpeed:
				return AirplaneSpeedValue;
			case BuffEffectType.BonusGameGold:
				return BonusGameGoldValue;
			case BuffEffectType.BonusGameMultiplier:
				return BonusGameMultiplierValue;
			case BuffEffectType.ClockDuration:
				return ClockDurationValue;
			case BuffEffectType.CollectionDropProbability:
				return CollectionDropProbabilityValue;
			case BuffEffectType.GoldDoubleProbability:
				return GoldDoubleProbabilityValue;
			case BuffEffectType.MagnetDuration:
				return MagnetDurationValue;
			case BuffEffectType.StageRetryTimeBonus:
				return StageRetryTimeBonusValue;
			case BuffEffectType.StageTimeLimit:
				return StageTimeLimitValue;
			case BuffEffectType.VortexDuration:
				return VortexDurationValue;
			default:
				return 0f;
			}
		}
		#endregion

		#region GetHashKey
		/// <summary>
		/// These are the keys passed to Model.Localization.Format. As in the overload above, the
		/// switch reads this instance's type and ignores the argument. BuffEffectBuffer.GetHashKey
		/// returns different keys for the same types.
		/// </summary>
		public uint GetHashKey(BuffEffectType buffEffectType)
		{
			switch( BuffEffectType )
			{
			case BuffEffectType.AirplaneSpeed: return 2033293349u;
			case BuffEffectType.BonusGameGold: return 4134167488u;
			case BuffEffectType.BonusGameMultiplier: return 842421607u;
			case BuffEffectType.ClockDuration: return 2949314762u;
			case BuffEffectType.CollectionDropProbability: return 2915619865u;
			case BuffEffectType.GoldDoubleProbability: return 2506974710u;
			case BuffEffectType.MagnetDuration: return 717738335u;
			case BuffEffectType.StageRetryTimeBonus: return 376626022u;
			case BuffEffectType.StageTimeLimit: return 1421974719u;
			case BuffEffectType.VortexDuration: return 3999420676u;
			default: return 0;
			}
		}
		#endregion
	}
	#endregion
}
