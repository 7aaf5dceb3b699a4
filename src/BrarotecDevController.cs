using Melvezo;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Developer commands that drive the WelsaRa controller by hand; every command assumes OnRegistered
/// found the controller, which happens only when LocaleConfig.IsTwLocale is set.
/// </summary>
public class BrarotecDevController : Module
{
	[Injection(false)]
	private WebModule webModule;

	private WelsaRaController welsaraController;

	public BrarotecDevController()
	{
	
	}
	#region Handler

	// WelsaRa 로그인
	[DevCommand("Brarotec")]
	public void WelsaRa_Login()
	{
		welsaraController.WelsaRaLogin(WelsaRaConstants.Provider.WelsaRa);
	}

	// WelsaRa 게스트 로그인
	[DevCommand("Brarotec")]
	public void WelsaRa_GuestLogin()
	{
		welsaraController.WelsaRaLogin(WelsaRaConstants.Provider.Guest);
	}


	// WelsaRa 세션체크
	[DevCommand("Brarotec")]
	public void WelsaRa_IsValidSession()
	{
		bool result = welsaraController.IsValidSession();

		Debug.Log("IsValidSession : " + result);
	}

	// WelsaRa Game Share SendToSession
	[DevCommand("Brarotec")]
	public void WelsaRa_SendGameToSession()
	{
		// 링톡 월드투어
		welsaraController.SendGameToSession("RingToss World Tour", "Test Message");
	}

	// WelsaRa Game Share SendToGameFriends
	[DevCommand("Brarotec")]
	public void WelsaRa_SendToGameFriends()
	{
		List<string> userIds = new List<string>();
		foreach (var user in welsaraController.UserCache)
		{
			// Skips the signed-in user so the share never targets its own uid; AddIfNotExist keeps
			// each id once.
			if (user.Key != welsaraController.NextLogin.Id)
			{
				userIds.AddIfNotExist(user.Key);
			}
		}

		welsaraController.SendToGameFriends(
			userIds,
			"RingToss World Tour",
			"SendToGameFriends",
			"http://ftp05.gameshot.net/community/ip_news/4294924667/unnamed.png");
	}

	// WelsaRa Payment
	[DevCommand("Brarotec")]
	public void WelsaRa_ProcessPayment()
	{
		welsaraController.PurchaseAndroid();
	}

	// WelsaRa MShop
	[DevCommand("Brarotec")]
	public void WelsaRa_OpenMShop()
	{
		welsaraController.OpenMShop();
	}

	// WelsaRa LoginCheck
	[DevCommand("Brarotec")]
	public void WelsaRa_LoginCheck()
	{
		// The query is filled in synchronously by whichever handler receives it, so Success is
		// read right after Dispatch returns.
		var message = new WelsaRaController.QueryGetLoggedInfoes();
		GameSystem.Dispatch(message);

		if (message.Success)
		{
			Debug.Log("My Access Token : received");
			// Posts with no body or token attached; the result is only logged in
			// OnLoginCheckFinished.
			BestHTTP.HTTPRequest openRequest = new BestHTTP.HTTPRequest(new Uri("http://m.service.calsaria.tw/oauth/logincheck"), BestHTTP.HTTPMethods.Post, OnLoginCheckFinished);
			openRequest.Send();
		}
	}

	/// <summary>
	/// Logs the outcome of the login check; a null response means the request never got an answer.
	/// </summary>
	private void OnLoginCheckFinished(BestHTTP.HTTPRequest originalRequest, BestHTTP.HTTPResponse response)
	{
		if (response != null && response.IsSuccess)
		{
			Debug.Log("WelsaRa_LoginCheck Success : " + response.DataAsText);
		}
		else
		{
			if (response == null)
			{
				Debug.Log("WelsaRa_LoginCheck : Response is NULL");
			}
			else
			{
				Debug.Log("WelsaRa_LoginCheck : " + response.Message);
				// important: release it here at the end of our methode so that the next request would have a fresh one.
				response.Dispose();
			}
		}
	}

	#endregion

	#region System Handlers

	[Handler]
	public void Handler_UIELayerManager_Enabled(FBController.Initialized obj)
	{
		if (welsaraController != null)
		{
		}
	}
	#endregion

	/// <summary>
	/// Leaves welsaraController null when WelsaRa is off for this locale, so the commands above
	/// then throw.
	/// </summary>
	public override void OnRegistered()
	{
		if (LocaleConfig.IsTwLocale)
		{
			welsaraController = GameSystem.FindModule<WelsaRaController>();
		}
	}
}
