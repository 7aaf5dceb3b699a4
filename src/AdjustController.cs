/*
 * Sets up the scene-injected Adjust component when the module registers, then reports sessions and
 * purchases through it. Initialize configures production logging, background sending and event
 * buffering, activates the component and reports the app launch. It then sends one launch event,
 * picked by build platform and carrying the user id and API key, and registers OnAdjustResult.
 * Session responses are rebroadcast to the game as SessionReponsed messages, and successful store
 * purchases found in shop info are sent as revenue.
 */
using com.adjust.sdk;
using UnityEngine;
using Melvezo;
using System.Collections.Generic;
using WaterToss;



public class AdjustController : Module
{
	[SceneInjection("Code", "Adjust")]
	private Adjust adjust;

	private const string LaunchToken_For_Faceboook = "ADJUST_EVENT_TOKEN_FACEBOOK";
	private const string LaunchToken_For_Google = "ADJUST_EVENT_TOKEN_GOOGLE";

	public AdjustController()
	{
	}

	public override void Update()
	{
	}

	public override void OnRegistered()
	{
		Initialize();
	}

	#region Handler
	#region Adjust

	public class SessionReponsed: MessageBase
	{
		public ResponseData connectedResult;
	}
	#endregion
	
	#region Handler
	
	[Handler]
	public void Handler_Purchased(IAPController.Purchased message)
	{
		if (message.purchase_succeed && message.result == PurchaseCode.Success)
		{
			// Products missing from shop info send no revenue.
			ShopItemInfo itemInfo = Model.ShopInfo.FindByStoreId(message.productId);
			if (itemInfo != null)
			{
				// USD and any other currency are multiplied by 100 (0.99 gives 99), while KRW is
				// multiplied by 0.1 (1200 gives 120).
				float price = 0;
				if (itemInfo.currency == "USD")
				{
					price = itemInfo.price * 100;
				}
				else if (itemInfo.currency == "KRW")
				{
					price = itemInfo.price * 0.1f;
				}
				else
				{
					price = itemInfo.price * 100;
				}

				Adjust.trackRevenue(price, message.productId);
			}
		}
	}
	
	#endregion
	#endregion
	#region Implementation

	private void Initialize()
	{
		adjust.appToken = LocaleConfig.adjustToken;

		adjust.logLevel = AdjustUtil.LogLevel.Info;
		adjust.environment = AdjustUtil.AdjustEnvironment.Production;
		adjust.sendInBackground = true;
		adjust.eventBuffering = true;

		// Default is inactive
		adjust.gameObject.SetActive(true);

		Adjust.appDidLaunch(adjust.appToken, adjust.environment, adjust.logLevel, adjust.sendInBackground);

		// Android builds send the Google token, and all other builds send the Facebook one.
		var eventToken = LocaleConfig.IsAndroidBuild ? LaunchToken_For_Google : LaunchToken_For_Faceboook;
		var properties = new Dictionary<string, string>()
		{
			 { "user", Model.UserInfo.MyId },
			 { "api_key", LocaleConfig.adjustApiKey }
		};

		Adjust.trackEvent(eventToken, properties);

		Adjust.setResponseDelegate(OnAdjustResult, "Adjust");
	}

	private void OnAdjustResult(ResponseData responseData)
	{
		// Only session responses are forwarded, and other activity kinds are dropped.
		if (responseData.activityKind == ResponseData.ActivityKind.SESSION)
		{
			var sessionDelegate = new SessionReponsed()
			{
				connectedResult = responseData
			};

			GameSystem.Dispatch(sessionDelegate);
		}
	}
	#endregion
}
