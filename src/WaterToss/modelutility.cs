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
			// Stays "???" when the condition is null or carries neither an achievement reward nor a handled shop sale
			// type.
			conditionText = "???";
			if (condition == null)
			{
				return;
			}
			if (condition.achievementReward != null)
			{
				conditionText = AchievementController.GetConditionText(condition.achievementReward);
			}
			else if (condition.shopSale != null)
			{
				switch (condition.shopSale.type)
				{
				case GameData.ShopSaleType.Mileage:
					conditionText = Model.Localization.Format(4024710780u, new object[0]);
					break;
				case GameData.ShopSaleType.PremiumPeriod:
					conditionText = Model.Localization.Format(2062443334u, new object[0]);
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
			// An acquired costume reports 100 even when the condition has no achievement reward to measure.
			if (costume.State == GameInfo.CostumeInfo.CostumeState.Acquired)
			{
				rateText = Model.Localization.Format(2360936772u, new object[0]);
				rate = 100;
				return;
			}
			if (condition.achievementReward != null)
			{
				AchievementController.GetAchievementRate(condition.achievementReward, out rateText, out rate);
			}
		}
	}
}
