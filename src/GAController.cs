using UnityEngine;
using Melvezo;
using WaterToss;

/// <summary>
/// Reports the launch, paid purchases and added friends to Google Analytics under the locale's
/// tracking id.
/// </summary>
public class GAController : Module
{
	public GAController()
	{
	}

	public override void OnRegistered()
	{
		GoogleAnalytics.StartSession(LocaleConfig.GA_TRACKING_ID);
		GoogleAnalytics.LogEvent("Game", "Launch", LocaleConfig.Locale, 0);
	}

	#region Handler

	[Handler]
	public void Handler_IAPController_Purchased(IAPController.Purchased message)
	{
		// Only a new paid purchase counts; a duplicate receipt was reported when it was first paid.
		if (message.purchase_succeed && message.result == PurchaseCode.Success)
		{
			GoogleAnalytics.LogEvent("IAP", "Purchased", message.productId, 1);
		}
	}

	[Handler]
	public void Handler_Cloud_AddFriends(Cloud.AddFriends.Response message)
	{
		if (message.hasNoError == false) return;

		GoogleAnalytics.LogEvent("Social", "FriendAdded", Model.UserInfo.MyId, message.Request.IdsToAdd.Count);
	}

	#endregion
}
