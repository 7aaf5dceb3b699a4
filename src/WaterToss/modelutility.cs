using Melvezo;

namespace WaterToss
{
	/// <summary>
	/// Turns a costume unlock condition into display text and a progress percentage for the costume
	/// screen.
	/// </summary>
	public class ModelUtility
	{
		public static void BuildCondition(GameData.Nana condition, out string conditionText)
		{
			// Stays "???" when the condition is null or carries neither fmn nor a handled fmo sale
			// type.
			conditionText = "???";
			if (condition == null)
			{
				return;
			}
			if (condition.fmn != null)
			{
				conditionText = AchievementController.GetConditionText(condition.fmn);
			}
			else if (condition.fmo != null)
			{
				switch (condition.fmo.fne)
				{
				case GameData.ShopSaleType.Mileage:
					conditionText = Model.fob.Format(4024710780u, new object[0]);
					break;
				case GameData.ShopSaleType.PremiumPeriod:
					conditionText = Model.fob.Format(2062443334u, new object[0]);
					break;
				}
			}
		}

		public static void BuildAchievementRate(GameData.Nana condition, GameInfo.CostumeInfo costume, out string rateText, out int rate)
		{
			rateText = string.Empty;
			rate = 0;
			if (condition == null || costume == null)
			{
				return;
			}
			// An acquired costume reports 100 even when the condition has no fmn to measure.
			if (costume.ࢹ == GameInfo.CostumeInfo.CostumeState.Acquired)
			{
				rateText = Model.fob.Format(2360936772u, new object[0]);
				rate = 100;
				return;
			}
			if (condition.fmn != null)
			{
				AchievementController.GetAchievementRate(condition.fmn, out rateText, out rate);
			}
		}
	}
}
