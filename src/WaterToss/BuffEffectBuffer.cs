/*
 * Keeps running totals of active buffs: for every BuffEffectType, a count of Add calls not yet
 * removed and a summed effect value. Add and Remove change both together. They take the amount
 * from the caller or, when it is 0, from BuffEffect's default. The read-only properties return the
 * summed value for one type, and GetAllDescription renders all of them as localized text. Callers
 * reach the shared totals through the lazily created g_BuffEffectBuffer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WaterToss
{
	#region Class BuffEffectBuffer
	public class BuffEffectBuffer
	{
		#region Constructor

		private static BuffEffectBuffer _instance = null;
		private Dictionary<BuffEffectType, int> _buffCountTable = new Dictionary<BuffEffectType, int>();
		private Dictionary<BuffEffectType, float> _buffEffectTable = new Dictionary<BuffEffectType, float>();

		/// <summary>
		/// Seeding every enum value with 0 lets Add, Remove and the properties index both tables
		/// without a missing-key exception.
		/// </summary>
		public BuffEffectBuffer()
		{
			foreach (BuffEffectType type in Enum.GetValues(typeof(BuffEffectType)))
			{
				_buffCountTable.Add(type, 0);
			}

			foreach (BuffEffectType type in Enum.GetValues(typeof(BuffEffectType)))
			{
				_buffEffectTable.Add(type, 0f);
			}
		}

		#endregion
		
		#region get, set			

		/// <summary>
		/// The instance is created on first access. The constructor is public, so any other
		/// instance would keep its own separate totals.
		/// </summary>
		public static BuffEffectBuffer g_BuffEffectBuffer
		{
			get
			{
				if (_instance == null)
				{
					_instance = new BuffEffectBuffer();
				}
				return _instance;
			}
		}

		public float StageTimeLimitValue
		{
			get { return _buffEffectTable[BuffEffectType.StageTimeLimit]; }
		}
		public float MagnetDurationValue
		{
			get { return _buffEffectTable[BuffEffectType.MagnetDuration]; }
		}

		public float VortexDurationValue
		{
			get { return _buffEffectTable[BuffEffectType.VortexDuration]; }
		}
		public float ClockDurationValue
		{
			get { return _buffEffectTable[BuffEffectType.ClockDuration]; }
		}
		public float GoldDoubleProbabilityValue
		{
			get { return _buffEffectTable[BuffEffectType.GoldDoubleProbability]; }
		}
		public float AirplaneSpeedValue
		{
			get { return _buffEffectTable[BuffEffectType.AirplaneSpeed]; }
		}
		public float BonusGameMultiplierValue
		{
			get { return _buffEffectTable[BuffEffectType.BonusGameMultiplier]; }
		}
		public float StageRetryTimeBonusValue
		{
			get { return _buffEffectTable[BuffEffectType.StageRetryTimeBonus]; }
		}
		public int BonusGameGoldValue
		{
			// The cast truncates toward zero, so a total of 49.9 reads as 49.
			get { return (int)_buffEffectTable[BuffEffectType.BonusGameGold]; }
		}
		public float CollectionDropProbabilityValue
		{
			get { return _buffEffectTable[BuffEffectType.CollectionDropProbability]; }
		}
		#endregion

		#region Add
		public void Add(BuffEffectType buffEffectType, float inValue = 0f)
		{
			if( buffEffectType == BuffEffectType.None )
			{
				return;
			}
			_buffCountTable[buffEffectType]++;

			// Passing 0 adds the default amount, so an explicit zero amount cannot be added.
			if (inValue == 0f)
			{
				_buffEffectTable[buffEffectType] += BuffEffect.Get(buffEffectType).GetDefaultValue();
			}
			else
			{
				_buffEffectTable[buffEffectType] += inValue;
			}
		}
		#endregion

		#region Remove
		public void Remove(BuffEffectType buffEffectType, float inValue = 0f)
		{
			if( buffEffectType == BuffEffectType.None )
			{
				return;
			}

			// A type with no outstanding Add is logged and left unchanged, so counts never go
			// below zero.
			if (_buffCountTable[buffEffectType] == 0)
			{
				UnityEngine.Debug.LogError("BuffEffectBuffer.Remove : buff count is zero.");
				return;
			}
			_buffCountTable[buffEffectType]--;

			// The amount must match the one given to Add, or the total drifts: Add(MagnetDuration,
			// 2f) followed by Remove(MagnetDuration) subtracts the 0.5 default and leaves 1.5.
			if (inValue == 0f)
			{
				_buffEffectTable[buffEffectType] -= BuffEffect.Get(buffEffectType).GetDefaultValue();
			}
			else
			{
				_buffEffectTable[buffEffectType] -= inValue;
			}
		}
		#endregion

		public string GetAllDescription()
		{
			var stringBuilder = new StringBuilder();
			var index = 0;
			// Every type that has a key is written, including those whose total is 0. Only None
			// and unlisted types, whose key is 0, are skipped.
			foreach (KeyValuePair<BuffEffectType, float> kvp in _buffEffectTable)
			{
				var hashKey = GetHashKey(kvp.Key);

				//  02/04/2016  기본 효과를 설명에서 제외하게 처리.
				if (hashKey == 0)
				{
					continue;
				}

				var description = Model.Localization.Format(hashKey, kvp.Value);
				
				// index counts written lines, not visited entries, so a skipped first entry adds
				// no leading newline.
				if (index != 0)
				{
					stringBuilder.Append("\n");
				}
				stringBuilder.Append(description);
				index++;
			}
			return stringBuilder.ToString();
		}

		#region GetHashKey
		/// <summary>
		/// Unlike BuffEffect.GetHashKey, this switches on its argument, and it returns different
		/// keys.
		/// </summary>
		public uint GetHashKey(BuffEffectType type)
		{
			switch( type )
			{
			case BuffEffectType.AirplaneSpeed: return 2031581362u;
			case BuffEffectType.BonusGameGold: return 4030163379u;
			case BuffEffectType.BonusGameMultiplier: return 1434416575u;
			case BuffEffectType.ClockDuration: return 814492395u;
			case BuffEffectType.CollectionDropProbability: return 3404850472u;
			case BuffEffectType.GoldDoubleProbability: return 1165886228u;
			case BuffEffectType.MagnetDuration: return 3183950137u;
			case BuffEffectType.StageRetryTimeBonus: return 339314767u;
			case BuffEffectType.StageTimeLimit: return 1051742666u;
			case BuffEffectType.VortexDuration: return 1648375607u;
			default: return 0;
			}
		}
		#endregion
	}
	#endregion
}
