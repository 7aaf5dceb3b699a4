using UnityEngine;
using Melvezo.UIHandlerBridge;
using Melvezo;
using WaterToss;

public class SNSUIController : SlidingPanelUIController
{
	[Melvezo.Injection] private SNSController snsController;
	[Melvezo.Injection] private LoginController loginController;

	private const float WelsaRaOn_Tweet_Label_Y = 60f;
	private const float WelsaRaOff_Tweet_Label_Y = 260f;

	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel")]
	private UIPanel snsUIPanel;
	
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/Window")]
	private GameObject snsWindow;
	
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/1_WelsaRa")]
	private GameObject welsaRaFrame;
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/2_SNSs")]
	private Transform snsFrame;

	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/Background_Sprite")]
	private UISprite uiSpriteBackground;


	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/1_WelsaRa/WelsaRa_Button")]
	private UIEButtonForm welsaRaButton;
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/1_WelsaRa/WelsaRa_Icon_Sprite")]
	private UISprite welsaRaIconSprite;
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/1_WelsaRa/WelsaRa_Indicator")]
	private GameObject welsaRaIndicator;
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/1_WelsaRa/WelsaRa_Label")]
	private UILabel welsaRaLabel;
	
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/2_SNSs/Facebook_Button")]
	private UIEButtonForm facebookbutton;
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/2_SNSs/Facebook_Indicator")]
	private GameObject facebookIndicator;
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/2_SNSs/Facebook_Label")]
	private UILabel facebookLabel;
	
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/2_SNSs/Twitter_Button")]
	private UIEButtonForm twitterButton;
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/2_SNSs/Twitter_Indicator")]
	private GameObject twitterIndicator;
	[Melvezo.SceneInjection("UIRoot/SNSUI_Panel/2_SNSs/Twitter_Label")]
	private UILabel twitterLabel;
	
	public override void OnRegistered()
	{
		base.OnRegistered();
		InitSlidingPanel ("SNSUI", snsWindow, uiSpriteBackground);
	}

	public override void Update()
	{
		base.Update();
	}
	
	[Melvezo.Handler(UIHandleTypeFor<UIELayerManager.Showed>.Value, "SNSUI")]
	private void Handler_SNSUI_Layer_Enable(UIELayerManager.Showed data)
	{
		if (data.Open) {
			RefreshSNSObjects ();

			BeginPanelInnerTween (snsWindow);
		}
	}

	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SNSUI_Panel/WelsaRa_Button")]
	public void Handler_SNSUI_Panel_WelsaRaButton(Melvezo.UIEEventDispatcher.Clicked evt)
	{
		// Ignores taps made while two or more fingers are down.
		if (Input.touchCount >= 2) return;

		MasterAudio.PlaySound("ButtonPressed");

		// The button is switched off and the spinner shown at once; they are reset by the WelsaRa
		// bind-finished refresh.
		GameSystem.Dispatch (new WelsaRaController.RequestBindWelsaRa ());

		welsaRaButton.IsOn = false;
		welsaRaIndicator.SetActive (true);
	}

	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SNSUI_Panel/Facebook_Button")]
	public void Handler_SNSUI_Panel_FacebookButton(Melvezo.UIEEventDispatcher.Clicked evt)
	{
		if (Input.touchCount >= 2) return;

		MasterAudio.PlaySound("ButtonPressed");

		// The state query is dispatched before the link request, though its result is not read
		// here.
		GameSystem.Dispatch (new WelsaRaController.QueryGetState ());

		GameSystem.Dispatch (new SNSController.RequestLinkFacebook ());

		// Disabling the button while the spinner shows blocks a second link request until Linked
		// arrives.
		facebookbutton.IsOn = false;
		facebookIndicator.SetActive (true);
	}
	
	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SNSUI_Panel/Twitter_Button")]
	public void Handler_SNSUI_Panel_TwitterButton(Melvezo.UIEEventDispatcher.Clicked evt)
	{
		if (Input.touchCount >= 2) return;
		
		MasterAudio.PlaySound("ButtonPressed");

		GameSystem.Dispatch (new SNSController.RequestLinkTwitter ());
		
		twitterButton.IsOn = false;
		twitterIndicator.SetActive (true);
	}

	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SNSUI_Panel/Exit_Button")]
	private void Handler_SNSUIPanel_Panel_ExitButton(Melvezo.UIEEventDispatcher.Clicked data)
	{
		ClosePanel ();
	}
	
	/// <summary>
	/// Late priority lets other Linked handlers update SNSController and SocialData before this
	/// panel reads them.
	/// </summary>
	[Melvezo.Handler(Melvezo.HandlerPriority.Late, UIHandleTypeFor<SNSController.Linked>.Value)]
	private void Handler_SNSController_Linked(SNSController.Linked ev)
	{
		switch (ev.SNS) {
		case SNSController.SNS.Facebook:
			facebookIndicator.SetActive(false);

			RefreshFacebookObjects();
			break;
		case SNSController.SNS.Twitter:
			twitterIndicator.SetActive(false);
			
			RefreshTwitterObjects();
			break;
		}
	}
	
	[Melvezo.Handler(Melvezo.HandlerPriority.Late, UIHandleTypeFor<WelsaRaController.BindFinished>.Value)]
	public void Handler_WelsaRaController_BindFinished(WelsaRaController.BindFinished ev)
	{
		RefreshSNSObjects();
	}

	[Melvezo.Handler(Melvezo.HandlerPriority.Late, UIHandleTypeFor<FBController.Initialized>.Value)]
	public void Handler_FB_Initialized(FBController.Initialized ev)
	{
		RefreshFacebookObjects();
	}

	[Melvezo.Handler(Melvezo.HandlerPriority.Late, UIHandleTypeFor<Twitter.Initialized>.Value)]
	private void Handler_Twitter_Initialized(Twitter.Initialized message)
	{
		RefreshTwitterObjects();
	}

	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SNSUI_Panel/AskDontShowAgain_Button")]
	public void Handler_SNSUIController_DontShowAgain_Button(Melvezo.UIEEventDispatcher.Clicked evt)
	{
		// The routing key ties the popup's close message back to the handler below, which listens
		// only on that key.
		GameSystem.Dispatch (new SNSUIController.AskDontShowAgain (), "SNSUIController/AskDontShowAgain");
	}
	
	[Melvezo.Handler(UIHandleTypeFor<PopupController.ClosedPopupMessage>.Value, "SNSUIController/AskDontShowAgain")]
	public void Handler_PopupController_AskDontShowAgain(PopupController.ClosedPopupMessage message)
	{
		// The panel closes only when the player picks "don't show again"; any other close leaves
		// it open.
		if (message.DoNotShowAgain) {
			ClosePanel();
		}
	}

	/// <summary>
	/// Queries WelsaRa state, then shows or hides the WelsaRa row and moves the other accounts'
	/// frame to fill its space.
	/// </summary>
	private void RefreshSNSObjects()
	{
		//WelsaRa.
		WelsaRaController.QueryGetState ufidQuery;
		ufidQuery = new WelsaRaController.QueryGetState ();
		GameSystem.Dispatch (ufidQuery);
		if (LocaleConfig.isWelsaRaAvailable == true) {
			// Checking activeSelf first means the frame is moved only when visibility changes, not
			// on every refresh.
			if(welsaRaFrame.activeSelf == false) {
				welsaRaFrame.SetActive(true);
				Vector3 position = snsFrame.transform.localPosition;
				position.y = WelsaRaOn_Tweet_Label_Y;
				snsFrame.transform.localPosition = position;
			}
			RefreshWelsaRaObjects();
		} else {
			if(welsaRaFrame.activeSelf == true) {
				welsaRaFrame.SetActive(false);
				Vector3 position = snsFrame.transform.localPosition;
				position.y = WelsaRaOff_Tweet_Label_Y;
				snsFrame.transform.localPosition = position;
			}
		}
		//Facebook, Twitter.
		RefreshFacebookObjects ();
		RefreshTwitterObjects ();
	}
	
	private void RefreshWelsaRaObjects()
	{
		//I. Query for WelsaRaController.
		WelsaRaController.QueryGetState ufidQuery;
		ufidQuery = new WelsaRaController.QueryGetState ();
		GameSystem.Dispatch (ufidQuery);

		//II. Assign user values with query's values.
		bool labelIsText = false;
		bool labelIsWelsaRaID = false;
		bool buttonActivation = false;
		// All three flags stay false when the query is not completed, which shows the default
		// label with the button off.
		if (ufidQuery.IsCompletedQuery) {
			labelIsText =
				SocialData.isNetworkAvailableForWelsaRa != false
				&& (int)ufidQuery.Provider == (int)WelsaRaConstants.Provider.None
				&& ufidQuery.QueryLoginState == false;
			
			labelIsWelsaRaID =
				ufidQuery.Provider == WelsaRaConstants.Provider.Guest
				&& (ufidQuery.Login == WelsaRaController.Login.Logging || ufidQuery.QueryLoginState == true);
		
			buttonActivation =
				SocialData.isNetworkAvailableForWelsaRa != false
				&& ufidQuery.Provider == WelsaRaConstants.Provider.Guest
				&& labelIsWelsaRaID == false;
		}
		
		//III. Refresh objects
		if (UnityEngine.Application.isEditor) {
			welsaRaLabel.text = "Editor can't login";
			
			welsaRaIconSprite.gameObject.SetActive (false);
		} else if (labelIsText == false) {
			welsaRaLabel.text = "WelsaRa";
			
			welsaRaIconSprite.gameObject.SetActive (true);
		} else {
			// Shows the WelsaRa nickname only when the network is available, no provider is set
			// and the query reports no login.
			welsaRaLabel.text = SocialData.welsaRaNickname;
		}
		
		welsaRaIconSprite.gameObject.SetActive(buttonActivation);
		welsaRaButton.IsOn = buttonActivation;
		// The spinner stays on while a guest account is logging in or logged in.
		welsaRaIndicator.SetActive (labelIsWelsaRaID);
	}

	private void RefreshFacebookObjects()
	{
		//I. Query for WelsaRaController.
		WelsaRaController.QueryGetState ufidQuery;
		ufidQuery = new WelsaRaController.QueryGetState ();
		GameSystem.Dispatch (ufidQuery);
		
		//II. Assign user values with query's values.
		bool labelIsText = false;
		bool labelIsFBName = false;
		bool buttonActivation = false;
		bool labelIndicator = false;
		string userFBNickname = string.Empty;
		
		// Linking is offered only on device, with GPGS login, and when Facebook is neither logged
		// in nor mid-link.
		buttonActivation = !UnityEngine.Application.isEditor && loginController.IsGPGS &&
			SocialData.isFbLogin == false && snsController.IsFbLinking == false;

		labelIsText = loginController.IsGPGS == true && SocialData.isFbLogin == true;
		labelIndicator = snsController.IsFbLinking;
		userFBNickname = SocialData.facebookUserName;

		if (UnityEngine.Application.isEditor) {
			facebookLabel.text = "Editor can't login";
		} else if (labelIsText == false) {
			// Localized default title is shown until a Facebook login exists.
			facebookLabel.text = Localization.Get("config.Title9");
		} else {
			facebookLabel.text = userFBNickname;
		} 
		
		
		facebookbutton.IsOn = buttonActivation;
		facebookIndicator.SetActive (labelIndicator);
	}

	//isTWLogin, isTwLinking
	private void RefreshTwitterObjects()
	{
		// Same rule as Facebook: only on device, with GPGS, not logged in and not currently
		// linking.
		bool buttonActive = !UnityEngine.Application.isEditor && loginController.IsGPGS &&
			SocialData.isTwLogin == false &&
				snsController.IsTwLinking == false;

		bool isTW = loginController.IsGPGS && SocialData.isTwLogin == true;

		if (UnityEngine.Application.isEditor) {
			twitterLabel.text = "Editor can't login";
		} else if (isTW == false) {
			twitterLabel.text = Localization.Get("config.Title11");
		} else {
			twitterLabel.text = Twitter.instance.UserName;
		}

		twitterButton.IsOn = buttonActive;
		twitterIndicator.SetActive (snsController.IsTwLinking);
	}
	
	/// <summary>
	/// Message sent to open the "don't show again" popup for this panel.
	/// </summary>
	public class AskDontShowAgain : MessageBase
	{
	}
}
