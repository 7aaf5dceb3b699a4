using UnityEngine;
using Melvezo;
using Cloud;
using WaterToss;

/// <summary>
/// 
/// 1. Event 호출하기
///  - Integration Step 8 에서 코드를 넣을 위치를 설명한다.
///  
/// 2. SDK 확인
///  1) 이벤트를 한번 보내고
///  2) 담당자에게 동작을 확인한다.
///  3) 웹 콘솔에서 확인한다.
///   -> 바로 확인되지 않는다.. 최대 3시간까지 걸릴 수도 있음
/// </summary>
public class AppsFlyerController : Module
{
	private const string AppsFlyerKey_Dev = "APPSFLYER_DEV_KEY";
	private const string AppsFlyerAppID_Dev = "APPSFLYER_APP_ID";

	#region Event Handler

	public class LoggedIn : MessageBase
	{
		public WelsaRaConstants.Provider provider;
	}

	#endregion
	#region Module
	public AppsFlyerController()
	{
	}

	public override void Update()
	{
	}

	public override void OnRegistered()
	{
		Initialize();
	}

	#endregion

	#region Handler

	[Handler]
	public void Handler_Cloud_AddFriends(Cloud.AddFriends.Response message)
	{
		// 추가한 친구에 대하여 이벤트를 전송한다
		if (Application.isEditor) return;
		if (message.hasNoError == false) return;
		// Ids that are null or empty are skipped; each remaining id is sent as its own event.
		for (int i = 0; i < message.Request.IdsToAdd.Count; i++)
		{
			string userId = message.Request.IdsToAdd[i] as string;
			if (!userId.IsNullOrEmpty())
			{
				TrackEvent("FriendAdded", userId);
			}
		}
	}

	[Handler]
	public void Handler_ParseController_CashPurchased(ParseController.CashPurchased message)
	{
		if (Application.isEditor) return;

		if (message.success == false) return;

		TrackEvent("CashPurchased", message.receiptData);
	}

	[Handler]
	public void Handler_ParseController_ItemPurchased(ParseController.ItemPurchased message)
	{
		if (Application.isEditor) return;
		if (message.success == false) return;

		TrackEvent("ItemPurchased", message.itemId);
	}
	
	[Handler]
	public void Handler_WelsaRaController_CashPurchased(WelsaRaController.PurchaseSucceed message)
	{
		if (Application.isEditor) return;

		// Store purchases are reported from ParseController as well, so a WelsaRa purchase is
		// counted here on its own.
		TrackEvent("CashPurchased", message.Points.ToString());
	}

	[Handler]
	public void Handler_LoggedIn(LoggedIn message)
	{

		if (Application.isEditor) return;
		// 로그인 방식에 따라 이벤트를 전송한다

		switch (message.provider)
		{
			case WelsaRaConstants.Provider.WelsaRa:
				TrackEvent("welsara login", string.Empty);
				break;
			case WelsaRaConstants.Provider.Facebook:
				TrackEvent("facebook login", string.Empty);
				break;
			case WelsaRaConstants.Provider.Guest:
				TrackEvent("guest login", string.Empty);
				break;
		}
	}

	[Handler]
	public void Handler_WelsaRaController_BindFinished(WelsaRaController.BindFinished message)
	{
		if (Application.isEditor) return;
		if (message.Success == false) return;
		
		Debug.Log("AppsFlyer BindFinished");
		
		// Only binds from a guest to WelsaRa or Facebook are tracked; other source providers send
		// nothing, although the second log still runs.
		switch (message.Provider)
		{
			case WelsaRaConstants.Provider.WelsaRa:
				TrackEvent("guestToWelsara", string.Empty);
				break;
			case WelsaRaConstants.Provider.Facebook:
				TrackEvent("guestToFB", string.Empty);
				break;
		}
		
		Debug.Log("AppsFlyer BindFinished Sended : " + message.Provider);
	}

	#endregion

	#region Implementation

	private void Initialize()
	{
		if (Application.isEditor) return;

		AppsFlyer.setAppsFlyerKey(AppsFlyerKey_Dev);
		AppsFlyer.setAppID(AppsFlyerAppID_Dev);

		// The customer id is set only when a WelsaRa id is already stored, so a first launch
		// before login goes without it.
		if (!Model.UserInfo.MyId.IsNullOrEmpty())
		{
			AppsFlyer.setCustomerUserID(Model.UserInfo.MyId);
		}

		// Offline launches are never reported, and the install event below is skipped along with
		// them.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return;
		}

		AppsFlyer.trackAppLaunch();
		  

		// 플랫폼에 따라, APK 설치에 대하여 간단한 이벤트를 전송한다.
		
		if (LocaleConfig.isStandalone == true)
		{
			TrackEvent("Standalone", string.Empty);
		}
		else
		{
			TrackEvent("GooglePlay", string.Empty);
		}
	}

	private void TrackEvent(string eventName, string eventParameter)
	{
		// Events raised while offline are dropped, not queued.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return;
		}
		
		AppsFlyer.trackEvent(eventName, eventParameter);
	}
	#endregion
}
