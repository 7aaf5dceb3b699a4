using UnityEngine;
using Melvezo;
using WaterToss;
using System.Collections.Generic;

/// <summary>
/// Starts Omniata with the player's id, reports the load, the revenue of paid purchases and added
/// friends.
/// </summary>
public class OmniataController : Module
{
	private const string OmniataApiKey = "OMNIATA_API_KEY";
	private const string OmniataOrg = "OMNIATA_ORG";

	public OmniataController()
	{
	}

	public override void OnRegistered()
	{
		Omniata.Initialize(OmniataApiKey, Model.UserInfo.MyId, OmniataOrg);
		Omniata.TrackLoad();
	}

	#region Handler

	[Handler]
	public void Handler_IAPController_Purchased(IAPController.Purchased message)
	{
		if (message.purchase_succeed == false || message.result != PurchaseCode.Success) return;

		// Revenue is reported in the item's own price and currency; a product missing from the shop
		// list is not reported.
		ShopItemInfo itemInfo = Model.ShopInfo.FindByStoreId(message.productId);
		if (itemInfo != null)
		{
			Omniata.TrackRevenue(itemInfo.price, itemInfo.currency);
		}
	}

	[Handler]
	public void Handler_Cloud_AddFriends(Cloud.AddFriends.Response message)
	{
		if (message.hasNoError == false) return;

		Omniata.Track("FriendAdded", new Dictionary<string, string>
		{
			{ "count", message.Request.IdsToAdd.Count.ToString() }
		});
	}

	#endregion
}
