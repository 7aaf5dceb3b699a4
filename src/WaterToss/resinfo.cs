/*
 * Maps game values to sprite or texture names used by the UI: attendance rewards, mail entries and
 * day effects. Each mapping falls back to a fixed name for cases it does not handle, so callers
 * always get a string.
 */
using Melvezo;
using System;
using UnityEngine;

namespace WaterToss
{
	public class ResInfo
	{
		public const string HeartIcon = "Icon_Heart";

		public const string Ticket = "ticket";

		public const string Letter = "letter";

		public const string Gift = "gift";

		public const string Gem1 = "gem1";

		public const string Gem2 = "gem2";

		public const string Mileage = "mileage";

		public const string MileageItemIcon = "ItemIcon_Mileage";

		public const string Magnet = "magnet";

		public const string Vortex = "vortex";

		public const string Clock = "clock";

		public const string Star = "star";

		public const string BlueStaff = "blue_staff";

		public const string DayEffectThreeStarExtended = "Icon_DayEffect_3StarExtended";

		public const string DayEffectBonusStage = "Icon_DayEffect_BonusStage";

		public const string DayEffectGoldRate = "Icon_DayEffect_GoldRate";

		public const string DayEffectRareDrop = "Icon_DayEffect_RareDrop";

		public Texture NotFoundTexture()
		{
			return Repository.Find<Texture>("NotFound");
		}

		/// <summary>
		/// Types not listed return the literal string "null", not a null reference.
		/// </summary>
		public string GetSpriteName(AttendanceInfo attendance)
		{
			AttendanceType type = attendance.Type;
			switch (type)
			{
			case AttendanceType.Mileage:
				return "ItemIcon_Mileage";
			case AttendanceType.Gem:
				// Fewer than 5 gems use the small icon: a count of 3 gives "gem1", a count of 10
				// gives "gem2".
				return (attendance.Count < 5) ? "gem1" : "gem2";
			case AttendanceType.Magnet:
				return "magnet";
			case AttendanceType.Vortex:
				return "vortex";
			case AttendanceType.Clock:
				return "clock";
			case AttendanceType.Gold:
				return "star";
			case AttendanceType.BlueStaff:
				return "blue_staff";
			default:
				return "null";
			}
		}

		/// <summary>
		/// Kind 0 or less is a letter and kind 2 or more is a gift; mail is read only when kind is
		/// 1.
		/// </summary>
		public string GetSpriteName(int kind, MessageMail mail)
		{
			if (kind <= 0)
			{
				return "letter";
			}
			if (kind >= 2)
			{
				return "gift";
			}
			// The first positive reward field in this order picks the icon, so a mail with both
			// cash and gold shows "gem1".
			if (mail.cash > 0)
			{
				return "gem1";
			}
			if (mail.mileage > 0)
			{
				// Mail mileage uses "mileage", while attendance mileage uses "ItemIcon_Mileage".
				return "mileage";
			}
			if (mail.magnet > 0)
			{
				return "magnet";
			}
			if (mail.vortex > 0)
			{
				return "vortex";
			}
			if (mail.clock > 0)
			{
				return "clock";
			}
			if (mail.gold > 0)
			{
				return "star";
			}
			if (mail.bstaff > 0)
			{
				return "blue_staff";
			}
			return "null";
		}

		public string GetSpriteName(DayEffectType dayEffect)
		{
			switch (dayEffect)
			{
			case DayEffectType.ThreeStarTimeReduced:
				return "Icon_DayEffect_3StarExtended";
			case DayEffectType.PinballStageOpen:
				return "Icon_DayEffect_BonusStage";
			case DayEffectType.GoldIncreased:
				return "Icon_DayEffect_GoldRate";
			case DayEffectType.CollectionDroprateIncreased:
				return "Icon_DayEffect_RareDrop";
			default:
				// Unlisted effects get a question-mark icon name that is not among the constants
				// above.
				return "Etc_QuestionIcon";
			}
		}
	}
}
