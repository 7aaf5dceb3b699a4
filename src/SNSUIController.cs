/*
 * Drives the sliding SNSUI panel, which has rows for WelsaRa, Facebook and Twitter linking. A
 * button click plays a sound and dispatches a link or bind request through GameSystem, then sets
 * the row's isTurnOff to false and shows its spinner. The refresh methods run each time the layer
 * is shown and on Linked, BindFinished and the Facebook and Twitter Initialized messages. They
 * rebuild label text, isTurnOff and the spinner from Model, LoginController, SNSController and a
 * WelsaRa state query. RefreshSNSObjects also shows the WelsaRa row only in the Tw locale and
 * shifts the other frame to match.
 */
using UnityEngine;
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
	
	[Melvezo.Handler("SNSUI")]
	private void Handler_SNSUI_Layer_Enable(UIELayerManager.Showed data)
	{
		// Only the shown case acts: rows are rebuilt from current state before the inner tween
		// plays. Hiding does nothing here.
		if (data.isVisible) {
			RefreshSNSObjects ();

			BeginPanelInnerTween ();
		}
	}

	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SNSUI_Panel/WelsaRa_Button")]
	public void Handler_SNSUI_Panel_WelsaRaButton(Melvezo.UIEEventDispatcher.Clicked evt)
	{
		// Clicks made while two or more fingers touch the screen are ignored, as in the other
		// button handlers.
		if (Input.touchCount >= 2) return;

		MasterAudio.PlaySound("ButtonPressed");

		// The button is switched off and the spinner shown at once; they are reset by the WelsaRa
		// bind-finished refresh.
		GameSystem.Dispatch (new WelsaRaController.RequestBindWelsaRa ());

		welsaRaButton.isTurnOff = false;
		welsaRaIndicator.SetActive (true);
	}

	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SNSUI_Panel/Facebook_Button")]
	public void Handler_SNSUI_Panel_FacebookButton(Melvezo.UIEEventDispatcher.Clicked evt)
	{
		if (Input.touchCount >= 2) return;

		MasterAudio.PlaySound("ButtonPressed");

		GameSystem.Dispatch (new WelsaRaController.QueryGetState ());

		GameSystem.Dispatch (new SNSController.RequestLinkFacebook ());

		// The spinner shown here is hidden again by the Linked handler, which then rebuilds the
		// row from Model and SNSController state.
		facebookbutton.isTurnOff = false;
		facebookIndicator.SetActive (true);
	}
	
	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SNSUI_Panel/Twitter_Button")]
	public void Handler_SNSUI_Panel_TwitterButton(Melvezo.UIEEventDispatcher.Clicked evt)
	{
		if (Input.touchCount >= 2) return;
		
		MasterAudio.PlaySound("ButtonPressed");

		GameSystem.Dispatch (new SNSController.RequestLinkTwitter ());
		
		twitterButton.isTurnOff = false;
		twitterIndicator.SetActive (true);
	}

	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SNSUI_Panel/Exit_Button")]
	private void Handler_SNSUIPanel_Panel_ExitButton(Melvezo.UIEEventDispatcher.Clicked data)
	{
		ClosePanel ();
	}
	
	/// <summary>
	/// Late priority puts this after other handlers of the same message, so the refresh reads state
	/// they have already updated.
	/// </summary>
	[Melvezo.Handler(Melvezo.HandlerPriority.Late)]
	private void Handler_SNSController_Linked(SNSController.Linked ev)
	{
		// Only the row of the linked service is touched. Any other SNS value leaves the panel
		// unchanged.
		switch (ev.snsType) {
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
	
	[Melvezo.Handler(Melvezo.HandlerPriority.Late)]
	public void Handler_WelsaRaController_BindFinished(WelsaRaController.BindFinished ev)
	{
		RefreshSNSObjects();
	}

	[Melvezo.Handler(Melvezo.HandlerPriority.Late)]
	public void Handler_FB_Initialized(FBController.Initialized ev)
	{
		RefreshFacebookObjects();
	}

	[Melvezo.Handler(Melvezo.HandlerPriority.Late)]
	private void Handler_Twitter_Initialized(Twitter.Initialized message)
	{
		RefreshTwitterObjects();
	}

	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SNSUI_Panel/AskDontShowAgain_Button")]
	public void Handler_SNSUIController_DontShowAgain_Button(Melvezo.UIEEventDispatcher.Clicked evt)
	{
		// Dispatched under the tag that Handler_PopupController_AskDontShowAgain listens on. That
		// handler receives a ClosedPopupMessage and closes the panel only when m_isClose is set.
		GameSystem.Dispatch (new SNSUIController.AskDontShowAgain (), "SNSUIController/AskDontShowAgain");
	}
	
	[Melvezo.Handler("SNSUIController/AskDontShowAgain")]
	public void Handler_PopupController_AskDontShowAgain(PopupController.ClosedPopupMessage message)
	{
		if (message.m_isClose) {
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
		// The WelsaRa row appears only for the Tw locale. The other frame sits at y 60 when the
		// row is shown and moves up to y 260 when it is hidden.
		if (LocaleConfig.IsTwLocale == true) {
			// The activeSelf check moves the frame only when visibility actually changes, so
			// repeated refreshes leave the position alone.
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
		// When the query fails, all three flags stay false: the label reads WelsaRa, isTurnOff is
		// false and the spinner is hidden.
		if (ufidQuery.Success) {
			labelIsText =
				Model.SNSInfo.WelsaRaLogged != false
				&& ufidQuery.NextProvider == WelsaRaConstants.Provider.WelsaRa
				&& ufidQuery._isChecking == false;
			
			// True while a Guest account is logging in or a check runs. It drives the spinner and
			// blocks buttonActivation. Example: logged in, next provider Guest, not checking and
			// not logging gives false here and buttonActivation true.
			labelIsWelsaRaID =
				ufidQuery.NextProvider == WelsaRaConstants.Provider.Guest
				&& (ufidQuery._isLogin == WelsaRaController.Login.Logging || ufidQuery._isChecking == true);
		
			buttonActivation =
				Model.SNSInfo.WelsaRaLogged != false
				&& ufidQuery.NextProvider == WelsaRaConstants.Provider.Guest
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
			// Shows the player's name once WelsaRa is logged in as the provider and no bind check
			// is running.
			welsaRaLabel.text = Model.UserInfo.MyNameToString;
		}
		
		// This call decides the icon's final visibility, whatever the branch above set. isTurnOff
		// takes the same value.
		welsaRaIconSprite.gameObject.SetActive(buttonActivation);
		welsaRaButton.isTurnOff = buttonActivation;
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
		
		// True only on a device with a game login, Facebook unlinked and no link in progress. The
		// value goes straight to isTurnOff.
		buttonActivation = !UnityEngine.Application.isEditor && loginController.IsLoggedIn &&
			Model.SNSInfo.FacebookLogged == false && snsController.isLinkingFacebook == false;

		// The Facebook name is shown only when logged in and linked. Otherwise the label gets a
		// localized string by numeric key, or a fixed text in the editor.
		labelIsText = loginController.IsLoggedIn == true && Model.SNSInfo.FacebookLogged == true;
		labelIndicator = snsController.isLinkingFacebook;
		userFBNickname = Model.SNSInfo.FacebookName;

		if (UnityEngine.Application.isEditor) {
			facebookLabel.text = "Editor can't login";
		} else if (labelIsText == false) {
			facebookLabel.text = Model.Localization.Format(514939985u);
		} else {
			facebookLabel.text = userFBNickname;
		} 
		
		
		facebookbutton.isTurnOff = buttonActivation;
		// The spinner mirrors SNSController's linking flag, so it stays visible until that flag
		// clears.
		facebookIndicator.SetActive (labelIndicator);
	}

	//isTWLogin, isTwLinking
	private void RefreshTwitterObjects()
	{
		// Same rules as the Facebook row, using Twitter flags: on device, game login, not linked
		// and not linking.
		bool buttonActive = !UnityEngine.Application.isEditor && loginController.IsLoggedIn &&
			Model.SNSInfo.TwitterLogged == false &&
				snsController.isLinkingTwitter == false;

		bool isTW = loginController.IsLoggedIn && Model.SNSInfo.TwitterLogged == true;

		if (UnityEngine.Application.isEditor) {
			twitterLabel.text = "Editor can't login";
		} else if (isTW == false) {
			twitterLabel.text = Model.Localization.Format(3169873654u);
		} else {
			// The linked label shows the screen name held by the Twitter instance rather than a
			// value from Model.
			twitterLabel.text = Twitter.Instance.screen_name;
		}

		twitterButton.isTurnOff = buttonActive;
		twitterIndicator.SetActive (snsController.isLinkingTwitter);
	}
	
	/// <summary>
	/// Carries no data. It is dispatched with the AskDontShowAgain tag.
	/// </summary>
	public class AskDontShowAgain : MessageBase
	{
	}
}
