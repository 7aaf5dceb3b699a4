/*
 * Drives the settings panel. It applies saved audio options and keeps only the current locale's
 * ETC group when registered, then rebuilds the game, SNS and ETC tabs from the shared Model each
 * time the panel is shown. The BGM and effect checkboxes mute or unmute MasterAudio groups at
 * once, but option values are written back to Model.OptionInfo and saved only when the panel
 * closes. Reset and restore share one account flow: each sets m_IsResetData, then either shows an
 * account layer directly or loads the account scene, and the load-completed handler reads that
 * flag to pick the layer. SNS rows are computed from WelsaRaController state queries and
 * SNSController linking flags, and are refreshed again when link, bind or initialization messages
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using Parse;

using Melvezo;
using WaterToss;

/// <summary>
/// The fields marked with injection attributes start as null and are used by the handlers without
/// null checks, so they must be assigned from the named controller or scene path before any handler
/// runs.
/// </summary>
public class SettingUIController : SlidingPanelUIController
{
	private const string DefaultAppVersion = "-";
	/// <summary>
	/// These are the absolute local Y values that RefreshTab2Objects writes to m_SNSTab; the
	/// 200-unit gap between them makes room for the WelsaRa row.
	/// </summary>
	private const float tabContentSpace		= -80.0f;
	private const float tabContentOpenSpace	= -280.0f;

	[Melvezo.Injection( false )]
	private SNSController			m_SNSController			= null;
	[Melvezo.Injection( false )]
	private SystemMessageController	m_SystemMessageController = null;
	[Melvezo.Injection( false )]
	private LoadingController		m_LoadingController		= null;
	[Melvezo.Injection( false )]
	private LoginController			m_LoginController		= null;

	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel" )]
	private UIPanel					m_Panel					= null;
	
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Window" )]
	private GameObject				m_Window				= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Background_Sprite" )]
	private UISprite				m_Background			= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Stamp_Texture" )]
	private UISprite				m_Thank					= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Stamp_Texture" )]
	private TweenScale				m_ThankTween			= null;
	
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle1_Game/Toggle" )]
	private UIToggle				m_Toggle1				= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle1_Game/BGM_Checkbox" )]
	private UIToggle				m_CheckBGM				= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle1_Game/Effect_Checkbox" )]
	private UIToggle				m_CheckEffect			= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle1_Game/Vibrate_Checkbox" )]
	private UIToggle				m_CheckVibrate			= null;
	/// <summary>
	/// The image and label below are recoloured by DisableVibrate on devices without vibration
	/// support.
	/// </summary>
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle1_Game/Vibrate_Checkbox/Background_Sprite" )]
	private UISprite				m_VibrateButtonImage	= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle1_Game/3_Vibrate/Label" )]
	private UILabel                 m_Vibrate_Label			= null;
    [Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle1_Game/PushMessage_Heart_Checkbox" )]
    private UIToggle				m_CheckPushMessage_Heart= null;
    [Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle1_Game/PushMessage_Ticket_Checkbox" )]
    private UIToggle				m_CheckPushMessage_Ticket= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle1_Game/Coupon_Input" )]
	private UIInput					m_CouponTagInput		= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle1_Game/Coupon" )]
	private GameObject				m_CouponButton			= null;
	
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/1_WelsaRa" )]
	private GameObject				m_WelsaRaSNSTab			= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/2_SNSs" )]
	private Transform				m_SNSTab				= null;
	
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/WelsaRa_Button" )]
	private UIEButtonForm			m_WelsaRaButton			= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/WelsaRa_Icon_Sprite" )]
	private UISprite				m_WelsaRaIcon			= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/WelsaRa_Indicator" )]
	private GameObject				m_WelsaRaIndicator		= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/WelsaRa_Label" )]
	private UILabel					m_WelsaRaLabel			= null;

	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/Facebook_Button" )]
	private UIEButtonForm			m_FacebookButton		= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/Facebook_Indicator" )]
	private GameObject				m_FacebookIndicator		= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/Facebook_Label" )]
	private UILabel					m_FacebookLabel			= null;
	
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/Twitter_Button" )]
	private UIEButtonForm			m_TwitterButton			= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/Twitter_Indicator" )]
	private GameObject				m_TwitterIndicator		= null;
	[Melvezo.SceneInjection( "UIRoot/SettingUI_Panel/Toggle2_SNS/Twitter_Label" )]
	private UILabel					m_TwitterLabel			= null;
	
	/// <summary>
	/// This is the parent that receives the language buttons generated in OnRegistered.
	/// </summary>
	[Melvezo.SceneInjection( "UIRoot/Toggle3_Localization/LanguageButtons" )]
    private Transform m_Set_Language = null;

	/// <summary>
	/// OnRegistered keeps only one of these three locale groups; the other two are destroyed,
	/// together with any child objects held in the fields below.
	/// </summary>
	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/KR" )]
    private GameObject m_Set_Language_KR = null;
	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/EN" )]
	private GameObject m_Set_Language_EN = null;
	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/TW" )]
    private GameObject m_Set_Language_TW = null;

	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/EN/101_Help" )]
	private Transform				m_EN_HelpButton			= null;
	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/EN/102_GameCenter" )]
	private GameObject				m_EN_GameCenter_Button	= null;
	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/EN/103_Restore" )]
	private Transform				m_EN_RestoreButton		= null;   
	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/EN/199_ResetData" )]
	private GameObject				m_EN_ResetDataButton    = null;
	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/TW/299_ResetData" )]
	private GameObject              m_TW_ResetDataButton    = null;
	
	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/AppVersion_Label" )]
	private UILabel					m_AppVersionLabel		= null;
	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/EN/EN_Achievements_Button" )]
	private UIEButtonForm           m_EN_AchievementsButton = null;
	[Melvezo.SceneInjection( "UIRoot/Toggle4_ETC/EN/EN_Leaderboards_Button" )]
	private UIEButtonForm           m_EN_LeaderboardsButton = null;

	/// <summary>
	/// The reset button sets this true and the restore button sets it false; it is read once the
	/// account scene has loaded, to choose between AccountDropUI and AccountTransferUI.
	/// </summary>
	private bool					m_IsResetData			= false;

	/// <summary>
	/// Update steps this every frame against m_Panel until it reports Done.
	/// </summary>
	private UIObjectsInitializer	m_Intializer			= new UIObjectsInitializer();

	/// <summary>
	/// DisableVibrate uses both colours to recolour the vibrate row.
	/// </summary>
	private readonly Color			m_ActivatedColor		= ColorEx.FromInt( 244, 242, 222 );
	private readonly Color			m_DeactivatedColor		= ColorEx.FromInt( 214, 209, 194 );

	public override void Update()
	{
		base.Update();
		if ( !m_Intializer.Done )
			m_Intializer.UpdatePanel( m_Panel );
	}

	/// <summary>
	/// Runs once at registration, before the panel is first shown, so the audio state matches the
	/// saved options from the start.
	/// </summary>
	public override void OnRegistered()
	{
		base.OnRegistered();
		InitSlidingPanel( "SettingUI", m_Window, m_Background, true );

		SetBGM( Model.OptionInfo.Bgm, true );
		SetEffect( Model.OptionInfo.Effect );
        /* 국가별 버튼 활성화 */
        if (LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.KR)
		    SetEtcKrButtons();
        else if (LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.EN)
			SetEtcEnButtons();
		else
			SetEtcTwButtons();
		
		// The path passed here is the same route that Handler_SettingUI_Panel_LanguageButton
		// listens on, so clicks on these generated buttons reach that handler.
		List<Transform> btn_language = UIObjectFactory.CreateLanguageButtons("SettingUI_Panel/Language_Button", 100f);

        for (int i = 0; i < btn_language.Count; ++i)
            m_Set_Language.AttachChild(btn_language[i], false);
	}

	/// <summary>
	/// Closing is refused while either account layer is visible or when the base class refuses.
	/// Only a successful close copies the checkbox values to Model.OptionInfo and requests a save,
	/// so toggles made without closing change the sound but not the stored options.
	/// </summary>
	protected override bool ClosePanel()
	{
        if (UIELayerManager.GetVisible("AccountDropUI") || UIELayerManager.GetVisible("AccountTransferUI"))
            return false;
		if ( !base.ClosePanel() )
			return false;

		Model.OptionInfo.Bgm		= m_CheckBGM.Checked;
		Model.OptionInfo.Effect	= m_CheckEffect.Checked;
		// On devices without vibration, DisableVibrate forced this checkbox off; skipping the copy
		// keeps the stored preference from being overwritten with false.
		if( SystemInfo.supportsVibration )
			Model.OptionInfo.Vibrate		= m_CheckVibrate.Checked;
		Model.OptionInfo.PushMessageHeart	= m_CheckPushMessage_Heart.Checked;
		Model.OptionInfo.PushMessageTicket	= m_CheckPushMessage_Ticket.Checked;
		
		// The save is requested only after every option field above has been written.
		GameSystem.Dispatch( new StorageController.RequestSave() );

		return true;
	}

	#region Control Messages

	#region Handler_SettingUI

	/// <summary>
	/// Showing the panel refreshes it and then tweens it in from -1500; hiding it does nothing
	/// here.
	/// </summary>
	[Melvezo.Handler( "SettingUI" )]
	private void Handler_SettingUI_Layer_Enabled( UIELayerManager.Showed msg )
	{
		if ( msg.isVisible )
		{
			// The refresh runs before the tween so the panel slides in already showing current
			// values.
			RefreshObjects();
			BeginPanelInnerTween( true, true, -1500f );
		}
		else
		{
		}
	}

	[Melvezo.Handler( "SettingUI_Panel/Exit_Button" )]
	private void Handler_SettingUI_Panel_ExitButton( UIEEventDispatcher.Clicked msg )
	{
		ClosePanel();
	}
	/// <summary>
	/// The tab headers only play a sound; switching tabs is left to the toggle controls themselves.
	/// </summary>
	[Melvezo.Handler( "SettingUI_Panel/Toggle1_Game")]
	private void Handler_SettingUI_Panel_Toggle1_Game( UIEEventDispatcher.Clicked message ) 
	{
		MasterAudio.PlaySound( "StageStartUI_End" );        
	}

	[Melvezo.Handler( "SettingUI_Panel/Toggle2_SNS")]
	private void Handler_SettingUI_Panel_Toggle2_SNS( UIEEventDispatcher.Clicked message ) 
	{
		MasterAudio.PlaySound( "StageStartUI_End" );
	}

	[Melvezo.Handler( "SettingUI_Panel/Toggle3_ETC")]
	private void Handler_SettingUI_Panel_Toggle3_ETC( UIEEventDispatcher.Clicked message ) 
	{
		MasterAudio.PlaySound( "StageStartUI_End" );
	}

	/// <summary>
	/// The new value takes effect on the mixer immediately, but it reaches Model.OptionInfo only in
	/// ClosePanel.
	/// </summary>
	[Melvezo.Handler( "SettingUI_Panel/BGM_Checkbox" )]
	private void Handler_SettingUI_Panel_BGM_CheckBox( UIEEventDispatcher.StateChanged msg ) 
	{
		SetBGM( msg.isChecked, false );
	}

	[Melvezo.Handler( "SettingUI_Panel/Effect_Checkbox" )]
	private void Handler_SettingUI_Panel_Effect_CheckBox( UIEEventDispatcher.StateChanged msg ) 
	{
		SetEffect( msg.isChecked );
	}

	/// <summary>
	/// Marks this flow as a reset so that, if the account scene has to be loaded, the load handler
	/// opens AccountDropUI. When logged in, the confirmation popup is dispatched with this
	/// controller and a route, and its close message comes back through the handler registered on
	/// that same route.
	/// </summary>
	[Melvezo.Handler( "SettingUI_Panel/ResetData_Button" )]
	private void Handler_SettingUI_Panel_ResetDataButton( UIEEventDispatcher.Clicked msg ) 
	{
		m_IsResetData = true;
		if (m_LoginController.IsLoggedIn == false)
		{
			GameSystem.Dispatch( new PopupController.NotLoggedIn() );
		}
		else
		{
			GameSystem.Dispatch( new AskDropOutAccountPopup(), "SettingUI_Panel/AskDropOutAccountPopup", this );
		}
    }

	[Melvezo.Handler("SettingUI_Panel/AskDropOutAccountPopup")]
	private void Handler_SettingUI_Panel_AskDropOutAccountPopup(PopupController.ClosedPopupMessage msg)
	{
		// When m_isClose is false the popup result is ignored and no account UI opens.
		if (msg.m_isClose == false)
			return;

		// If the account panel is already loaded the drop UI opens at once; otherwise a waiting
		// indicator is shown and the load finishes in Handler_AccountDrop_LoadCompleted.
		if (m_LoadingController.IsLoadedAccount == true)
		{
			UIELayerManager.SetVisible("AccountDropUI", true);
		}
		else
		{
			m_SystemMessageController.ShowWaitingIndicator(true, false);
			m_LoadingController.LoadAccountPanel();
		}
	}

	/// <summary>
	/// This runs at Late priority. It clears the indicator shown before LoadAccountPanel, and the
	/// flag set by the reset or restore button decides which account layer appears.
	/// </summary>
	[Melvezo.Handler( "UIPanel_Account", Melvezo.HandlerPriority.Late)]
	public void Handler_AccountDrop_LoadCompleted( Melvezo.SceneLoadModule.LoadCompleted msg )
	{
		m_SystemMessageController.ShowWaitingIndicator(false, false);
		if (m_IsResetData == true)
		{
			UIELayerManager.SetVisible("AccountDropUI", true);
		}
		else
		{
			UIELayerManager.SetVisible("AccountTransferUI", true);
		}
	}

	/// <summary>
	/// Closing the account-deleted popup, whatever its result, quits the application.
	/// </summary>
	[Melvezo.Handler("AccountDeletedPopup")]
	private void Handler_PopupController_AccountDeletedPopup(PopupController.ClosedPopupMessage message)
	{
		Application.Quit();
	}

	#endregion

	#region Handler_SNS

	/// <summary>
	/// The spinner for the linked network is hidden before its row is rebuilt; other SNS types are
	/// ignored.
	/// </summary>
	[Melvezo.Handler]
	private void Handler_SNSController_Linked( SNSController.Linked message )
	{
		switch( message.snsType )
		{
		case SNSController.SNS.Facebook:
			m_FacebookIndicator.SetActive( false );
			RefreshFacebookObjects();
			break;
		case SNSController.SNS.Twitter:
			m_TwitterIndicator.SetActive( false );
			RefreshTwitterObjects();
			break;
		}
	}

	#endregion

	#region Handler_Coupon

	[Melvezo.Handler( "SettingUI_Panel/RegisterCoupon_Button" )]
	private void Handler_SettingUI_Panel_RegisterCoupon( UIEEventDispatcher.Clicked message )
	{
		// A coupon press always dispatches InvalidCoupon, and the text in m_CouponTagInput is not
		// read here.
		GameSystem.Dispatch( new InvalidCoupon() );
	}

	[Melvezo.Handler]
	private void Handler_Cloud_UseCoupon( Cloud.UseCoupon.Response message )
	{
    }

    #endregion

    #region Handler_WelsaRa_Facebook_Twitter

    [Melvezo.Handler( "SettingUI_Panel/WelsaRa_Button" )]
	public void Handler_SettingUI_Panel_WelsaRaButton( UIEEventDispatcher.Clicked message )
	{
		// A tap made while two or more touches are down is ignored, and no request is sent.
		if( Input.touchCount >= 2 )
			return;
		
		MasterAudio.PlaySound( "ButtonPressed" );

        GameSystem.Dispatch( new WelsaRaController.RequestBindWelsaRa() );

		// The row is set to busy straight away; RefreshTab2Objects, run on BindFinished,
		// recomputes isTurnOff and the indicator.
		m_WelsaRaButton.isTurnOff = false;
		m_WelsaRaIndicator.SetActive( true );
	}

	[Melvezo.Handler( "SettingUI_Panel/Facebook_Button" )]
	public void Handler_SettingUI_Panel_FacebookButton( UIEEventDispatcher.Clicked message )
	{
		if( Input.touchCount >= 2 )
			return;

		MasterAudio.PlaySound( "ButtonPressed" );

		WelsaRaController.QueryGetState queryState = new WelsaRaController.QueryGetState();
		GameSystem.Dispatch( queryState );

		GameSystem.Dispatch( new SNSController.RequestLinkFacebook() );

		// The spinner stays on until Handler_SNSController_Linked receives a Facebook link message
		// or a refresh recomputes it from isLinkingFacebook.
		m_FacebookButton.isTurnOff = false;
		m_FacebookIndicator.SetActive( true );
	}

	[Melvezo.Handler( "SettingUI_Panel/Twitter_Button" )]
	public void Handler_SettingUI_Panel_TwitterButton( UIEEventDispatcher.Clicked message )
	{
		if( Input.touchCount >= 2 )
			return;
		
		MasterAudio.PlaySound( "ButtonPressed" );

		GameSystem.Dispatch( new SNSController.RequestLinkTwitter() );

		// As with Facebook, Handler_SNSController_Linked or RefreshTwitterObjects later clears the
		// spinner, based on isLinkingTwitter.
		m_TwitterButton.isTurnOff = false;
		m_TwitterIndicator.SetActive( true );
	}

	//-----------------------------------------------------------------------

	[Melvezo.Handler( Melvezo.HandlerPriority.Late)]
	public void Handler_WelsaRaController_BindFinished( WelsaRaController.BindFinished message )
	{
		// Rebuilds the whole SNS tab, including the Facebook and Twitter rows, after a WelsaRa
		// bind.
		RefreshTab2Objects();
	}

	[Melvezo.Handler( Melvezo.HandlerPriority.Late)]
	public void Handler_FB_Initialized( FBController.Initialized message )
	{
		RefreshFacebookObjects();
	}

	[Melvezo.Handler( Melvezo.HandlerPriority.Late)]
	private void Handler_Twitter_Initialized( Twitter.Initialized message )
	{
		RefreshTwitterObjects();
	}

	#endregion

	#region Handler_Languages

	[Melvezo.Handler( "SettingUI_Panel/Language_Button" )]
	private void Handler_SettingUI_Panel_LanguageButton( UIEEventDispatcher.Clicked message )
	{
		// Clicks whose Property is not a UIEEventDispatcher are ignored.
		UIEEventDispatcher itemObject = message.Property as UIEEventDispatcher;

		if ( itemObject == null )
			return;

		string	languageName = ( itemObject.gameObject ).name;
		// The language is read from the button's object name after a fixed 7-character prefix. For
		// example, any seven characters followed by KR give "KR". A shorter name throws in
		// Substring, and a remainder that is not a LanguageType member throws in Enum.Parse.
		string	tempName = languageName.Substring( 7 );
		
		LocaleConfig.LanguageType language = ( LocaleConfig.LanguageType )Enum.Parse( typeof( LocaleConfig.LanguageType ), tempName );

		MasterAudio.PlaySound( "ButtonPressed" );		
		
		// Choosing the current language plays the sound but dispatches nothing.
		if ( language == LocaleConfig.CurrentLanguageType )
			return;

		AskChangeLanguage sendMessage = new AskChangeLanguage();
		sendMessage.language = language;

		GameSystem.Dispatch( sendMessage, "SettingUIController/AskChangeLanguage", null );
	}

	#endregion

    #region Handler_Status

    [Melvezo.Handler( "SettingUI_Panel/Terms_Button" )]
	private void Handler_SettingUI_Panel_TermsButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		// Each link comes from a numbered localization entry, so every locale can open its own
		// address.
		Application.OpenURL ( Model.Localization.Format( 4237212252u ) );
	}

	[Melvezo.Handler( "SettingUI_Panel/PrivatePolicy_Button" )]
	private void Handler_SettingUI_Panel_PrivatePolicyButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		Application.OpenURL ( Model.Localization.Format( 3134699273u ) );
	}

	[Melvezo.Handler( "SettingUI_Panel/Notice_Button" )]
	private void Handler_SettingUI_Panel_NoticeButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		Application.OpenURL ( Model.Localization.Format( 12004889u ) );

        // With DebugMenu on, the notice button also calls IntroduceFriends, except in TW.
        if (LocaleConfig.CurrentLanguageType != LocaleConfig.LanguageType.TW)
        {
            if (GameSystem.Config.GetBool("DebugMenu"))
                Cloud.IntroduceFriends.CallAsync();
        }
	}

	[Melvezo.Handler( "SettingUI_Panel/FAQ_Button" )]
	private void Handler_SettingUI_Panel_FAQButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		Application.OpenURL ( Model.Localization.Format( 893560130u ) );

        // With DebugMenu on, this also requests test friends; Handler_Dev_AddManyFriends_Respose
        // stores the result.
        if (GameSystem.Config.GetBool("DebugMenu"))
            Cloud.Dev_AddManyFriends.CallAsync();
	}

    [Melvezo.Handler("SettingUI_Panel/GoToFacebook_Button")]
    private void Handler_SettingUI_Panel_GoToFacebookButton(UIEEventDispatcher.Clicked message)
    {
        MasterAudio.PlaySound("ButtonPressed");

		NativeCall.OpenCalsariaFacebook();
    }

    [Melvezo.Handler]
    public void Handler_Dev_AddManyFriends_Respose(Cloud.Dev_AddManyFriends.Respose msg)
    {
        // Only a response with no error and a non-negative code is used, and the returned list
        // replaces MyMe.friendIds rather than being merged into it. Cast<string> throws if any
        // element is not a string.
        if (msg.hasNoError && msg.response >= 0)
        {
            Model.UserInfo.MyMe.friendIds = msg.FriendList.Cast<string>().ToList();
        }
    }

	[Melvezo.Handler( "SettingUI_Panel/CustomerService_Button" )]
	private void Handler_SettingUI_Panel_CustomerServiceButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );

		// KR appends P1 to P4 to the localized link: the user id or NOTREGISTERED, the config
		// Version, then the device model and OS upper-cased with spaces turned into underscores
		// (for example "abc def" becomes "ABC_DEF"). TW opens the bare link, and any other
		// language only plays the sound.
		if ( LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.KR )
		{
			StringBuilder builder = new StringBuilder();
			builder.Append( "&P1=" );
			// Because the checks short-circuit, MyMe.Id is never read when MyMe is null, and an
			// empty id is reported as NOTREGISTERED.
			if ( m_LoginController.IsLoggedIn == false || Model.UserInfo.MyMe == null || String.IsNullOrEmpty( Model.UserInfo.MyMe.Id ) )
			{
				builder.Append( "NOTREGISTERED" );
			}
			else
			{
				builder.Append( Model.UserInfo.MyMe.Id );
			}
			builder.Append( "&P2=" );
			builder.Append( GameSystem.Config[ "Version" ] );
			builder.Append( "&P3=" );
			builder.Append( SystemInfo.deviceModel.ToUpper().Replace( " ", "_" ) );
			builder.Append( "&P4=" );
			builder.Append( SystemInfo.operatingSystem.ToUpper().Replace( " ", "_" ) );
			Application.OpenURL ( Model.Localization.Format( 4242153774u ) + builder.ToString() );
		}
		else if ( LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.TW )
		{
			Application.OpenURL ( Model.Localization.Format( 4242153774u ));
		}
	}

	[Melvezo.Handler( "SettingUI_Panel/Melvezo_Button" )]
	private void Handler_SettingUI_Panel_MelvezoButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		Application.OpenURL( "http://credits.example/ringtoss/#ringtossCredit" );

        // With DebugMenu on, this also forces the next stage five ahead, so a NextStage of 12
        // becomes 17.
        if (GameSystem.Config.GetBool("DebugMenu"))
            Model.GameInfo.ForceSetNextStage( Model.GameInfo.NextStage + 5 );
	}

	#endregion

	#region Handler_ETC

	[Melvezo.Handler( "SettingUI_Panel/Restore_Button" )]
	private void Handler_SettingUI_Panel_RestoreButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		// Follows the same path as reset with the flag cleared, so a scene load ends in
		// AccountTransferUI; unlike reset, no confirmation popup is shown.
		m_IsResetData = false;
		if (m_LoginController.IsLoggedIn == true)
		{
			if (m_LoadingController.IsLoadedAccount == true)
			{
				UIELayerManager.SetVisible("AccountTransferUI", true);
			}
			else
			{
				m_SystemMessageController.ShowWaitingIndicator(true, false);
				m_LoadingController.LoadAccountPanel();
			}
		}
		else
		{
			GameSystem.Dispatch(new PopupController.NotLoggedIn());
		}
	}

	[Melvezo.Handler( "SettingUI_Panel/EN_Help_Button" )]
	private void Handler_SettingUI_Panel_HelpButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		Application.OpenURL("http://support.example");
	}

	[Melvezo.Handler( "SettingUI_Panel/EN_Achievements_Button" )]
	private void Handler_SettingUI_Panel_EN_Achievements_Button( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		// Without Game Center the button only plays the sound.
		if ( LocaleConfig.IsAvailableGameCenter )
		{
			GameSystem.Dispatch( new PressedGCAchievement() );
		}
	}

	[Melvezo.Handler( "SettingUI_Panel/EN_Leaderboards_Button" )]
	private void Handler_SettingUI_Panel_EN_Leaderboards_Button( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		if ( LocaleConfig.IsAvailableGameCenter )
		{
			GameSystem.Dispatch( new PressedGCLeaderboard() );
		}
	}

	[Melvezo.Handler]
	private void Handler_GameCenterController_GameCenterLogged( GameCenterController.GameCenterLogged message )
	{
		// This gives the same state that RefreshTab3Objects sets when Social.localUser is
		// authenticated.
		m_EN_AchievementsButton.isTurnOff = true;
		m_EN_LeaderboardsButton.isTurnOff = true;
	}
	
	#endregion

	#endregion
	
	#region Refresh

	/// <summary>
	/// Hides the stamp, checks the first tab's toggle, and rebuilds all three tabs from the Model.
	/// </summary>
	protected void RefreshObjects()
	{
		m_Thank.gameObject.SetActive( false );

		m_Toggle1.Checked = true;

		RefreshTab1Objects();
		RefreshTab2Objects();
		RefreshTab3Objects();
	}

	private void RefreshTab1Objects()
	{
		m_CheckBGM.Checked				= Model.OptionInfo.Bgm;
		m_CheckEffect.Checked			= Model.OptionInfo.Effect;
		// Without vibration support, the stored value is not shown and the row is locked off
		// instead.
		if( SystemInfo.supportsVibration )
			m_CheckVibrate.Checked			= Model.OptionInfo.Vibrate;
		else
			DisableVibrate();
		
		m_CheckPushMessage_Heart.Checked	= Model.OptionInfo.PushMessageHeart;
		m_CheckPushMessage_Ticket.Checked	= Model.OptionInfo.PushMessageTicket;
		
		// The coupon field is cleared on every show.
		m_CouponTagInput.value			= string.Empty;
	}
	
	private void RefreshTab2Objects()
	{
		WelsaRaController.QueryGetState state = new WelsaRaController.QueryGetState();
		GameSystem.Dispatch( state );

		// The WelsaRa row only exists for TW; its presence shifts the SNS rows down, from -80 to
		// -280.
		if ( LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.TW )
		{
			// The row is moved only when its visibility changes, and Y is assigned absolutely, so
			// repeated refreshes always land it at the same place.
			if ( !m_WelsaRaSNSTab.activeSelf )
			{
				m_WelsaRaSNSTab.SetActive( true );
				Vector3 position = m_SNSTab.transform.localPosition;
				position.y = tabContentOpenSpace;
				m_SNSTab.transform.localPosition = position;
			}

			RefreshWelsaRaObjects();
		}
		else
		{
			if ( m_WelsaRaSNSTab.activeSelf )
			{
				m_WelsaRaSNSTab.SetActive( false );
				Vector3 position = m_SNSTab.transform.localPosition;
				position.y = tabContentSpace;
				m_SNSTab.transform.localPosition = position;
			}
		}

		RefreshFacebookObjects();
		RefreshTwitterObjects();
	}
	
	/// <summary>
	/// A non-Retail build shows the version followed by the variant, so Version "1.2" with Variant
	/// "Dev" gives "1.2 Dev"; a Retail build shows the version alone.
	/// </summary>
	private void RefreshTab3Objects()
	{

        if (GameSystem.Config["Variant"] != "Retail")
        {
            m_AppVersionLabel.text = GameSystem.Config["Version"] + ' ' + GameSystem.Config["Variant"];
        }
        else
        {
            m_AppVersionLabel.text = GameSystem.Config["Version"];
        }

		// For EN with Game Center, both buttons' isTurnOff follows whether the local user is
		// authenticated.
		if ( LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.EN  && LocaleConfig.IsAvailableGameCenter )
		{
			bool isLogined = Social.localUser.authenticated;
			m_EN_AchievementsButton.isTurnOff = isLogined;
			m_EN_LeaderboardsButton.isTurnOff = isLogined;
		}
		
	}

	#region SetObject

	/// <summary>
	/// Groups whose name contains "BGM" (a case-sensitive match) are treated as music, and
	/// SetEffect switches every other group, so each group answers to exactly one of the two
	/// checkboxes.
	/// </summary>
	private void SetBGM( bool enable, bool immediately = false )
	{
	    MasterAudioGroup[] groups = MasterAudio.AudioInstance.GetComponentsInChildren<MasterAudioGroup>();

		foreach (MasterAudioGroup group in groups)
		{ 
			if (group.name.Contains( "BGM") )
			{
				if (enable == true)
				{
					MasterAudio.UnmuteGroup(group.name);
				}
				else
				{
					MasterAudio.MuteGroup(group.name);
				}
			}
		}
	}

	private void SetEffect(bool enable)
	{
		MasterAudioGroup[] groups = MasterAudio.AudioInstance.GetComponentsInChildren<MasterAudioGroup>();

		foreach (MasterAudioGroup group in groups)
		{ 
			if (group.name.Contains( "BGM" ) == false )
			{
				if (enable == true)
				{
					MasterAudio.UnmuteGroup(group.name);
				}
				else
				{
					MasterAudio.MuteGroup(group.name);
				}
			}
		}
	}

	#endregion
	#region SNS_Ribbons

	/// <summary>
	/// Computes three flags from a synchronous state query; if the query fails, all three stay
	/// false, giving the default label, a hidden icon, an active button state of false and no
	/// spinner.
	/// </summary>
	private void RefreshWelsaRaObjects()
	{
		WelsaRaController.QueryGetState queryState = new WelsaRaController.QueryGetState();
		GameSystem.Dispatch( queryState );

		bool isValidText	= false;
		bool isViewAsLink	= false;
		bool isEnabled		= false;
		
		
		if( queryState.Success )
		{
			// Shows the linked name only when a link exists, the next provider is WelsaRa and no
			// binding is running.
			isValidText = Model.SNSInfo.WelsaRaLogged && ( queryState.NextProvider == WelsaRaConstants.Provider.WelsaRa && !queryState._isChecking );
			// The spinner shows while the next provider is Guest and a login or a check is in
			// progress.
			isViewAsLink = queryState.NextProvider == WelsaRaConstants.Provider.Guest && ( queryState._isLogin == WelsaRaController.Login.Logging || queryState._isChecking);
			// The enabled state excludes the spinner state, so the row is never enabled and busy
			// at the same time.
			isEnabled = Model.SNSInfo.WelsaRaLogged && queryState.NextProvider == WelsaRaConstants.Provider.Guest && !isViewAsLink;
		}
		
		if( Application.isEditor )
		{
			m_WelsaRaLabel.text = "Editor can't login";
			m_WelsaRaIcon.gameObject.SetActive( false );
		}
		else if( !isValidText )
		{
			m_WelsaRaLabel.text = "WelsaRa";
			m_WelsaRaIcon.gameObject.SetActive( true );
		}
		else
		{
			m_WelsaRaLabel.text = Model.UserInfo.MyNameToString;
		}
		// This runs after the label branch and overrides the icon visibility that branch set.
		m_WelsaRaIcon.gameObject.SetActive( isEnabled );
		m_WelsaRaButton.isTurnOff = isEnabled;

		m_WelsaRaIndicator.SetActive( isViewAsLink );
	}

	private void RefreshFacebookObjects()
	{
		WelsaRaController.QueryGetState queryState = new WelsaRaController.QueryGetState();
		GameSystem.Dispatch( queryState );

		bool isEnabled	= false;
		bool isValidText = false;
		bool isFbActive = false;
		string fbName = string.Empty;

		// The button is enabled only outside the editor, when logged in, not yet linked to
		// Facebook and with no link in progress.
		isEnabled = !Application.isEditor && m_LoginController.IsLoggedIn && !Model.SNSInfo.FacebookLogged && !m_SNSController.isLinkingFacebook;
		// The stored Facebook name is shown only when logged in and linked; otherwise the label
		// uses a localized text.
		isValidText = m_LoginController.IsLoggedIn && Model.SNSInfo.FacebookLogged;
		isFbActive = m_SNSController.isLinkingFacebook;
		fbName = Model.SNSInfo.FacebookName;
	
		if( Application.isEditor )
		{
			m_FacebookLabel.text = "Editor can't login";
		}
		else if( !isValidText )
		{
			m_FacebookLabel.text = Model.Localization.Format( 514939985u );
		}
		else
		{
			m_FacebookLabel.text = fbName;
		}
		m_FacebookButton.isTurnOff = isEnabled;

		m_FacebookIndicator.SetActive( isFbActive );
	}

	private void RefreshTwitterObjects()
	{
		// Uses the same rules as Facebook, but reads Twitter's linked flag and linking flag and
		// takes the name from Twitter.Instance.
		bool isEnabled	= !Application.isEditor && m_LoginController.IsLoggedIn && !Model.SNSInfo.TwitterLogged && !m_SNSController.isLinkingTwitter;
		bool isValidText = m_LoginController.IsLoggedIn && Model.SNSInfo.TwitterLogged;
		
		if( Application.isEditor )
		{
			m_TwitterLabel.text = "Editor can't login";
		}
		else if( !isValidText )
		{
			m_TwitterLabel.text = Model.Localization.Format( 3169873654u );
		}
		else
		{
			m_TwitterLabel.text = Twitter.Instance.screen_name;
		}
		m_TwitterButton.isTurnOff = isEnabled;

		m_TwitterIndicator.SetActive( m_SNSController.isLinkingTwitter );
	}

	#endregion

	#region Disable_And_Destroy_Objects
	
	/// <summary>
	/// Forces the checkbox off and disables its collider so it cannot be toggled, then recolours
	/// the image and label with the two fixed colours.
	/// </summary>
	private void DisableVibrate()
	{
		m_CheckVibrate.Checked = false;

		m_CheckVibrate.collider.enabled = false;
		m_VibrateButtonImage.color = m_ActivatedColor;
		m_Vibrate_Label.color = m_DeactivatedColor;
	}
	
	#endregion Disable_And_Destroy_Objects
	
	/// <summary>
	/// Only the KR group survives; the EN and TW groups are destroyed.
	/// </summary>
	private void SetEtcKrButtons()
	{
		m_Set_Language_KR.SetActive( true );
		UnityEngine.Object.Destroy( m_Set_Language_EN );
		UnityEngine.Object.Destroy( m_Set_Language_TW );
    }

	private void SetEtcEnButtons()
	{
        m_Set_Language_EN.SetActive( true );
		UnityEngine.Object.Destroy( m_Set_Language_KR );
		UnityEngine.Object.Destroy( m_Set_Language_TW );
		bool useAchive = LocaleConfig.IsAvailableGameCenter;
		bool isDebugMenu = GameSystem.Config.GetBool( "DebugMenu" );
		m_EN_GameCenter_Button.SetActive( useAchive );
		// Without Game Center, Help and Restore move up 100 units to fill the gap left by the
		// hidden button, so a Y of -200 becomes -100.
		if ( useAchive == false )
		{
			Vector3 position = m_EN_HelpButton.localPosition;
			position.y += 100.0f;
			m_EN_HelpButton.localPosition = position;
			position = m_EN_RestoreButton.localPosition;
			position.y += 100.0f;
			m_EN_RestoreButton.localPosition = position;
			
		}
		// The reset-data entry is shown only when DebugMenu is on.
		m_EN_ResetDataButton.SetActive( isDebugMenu );
	}

	private void SetEtcTwButtons()
	{
		m_Set_Language_TW.SetActive( true );
		UnityEngine.Object.Destroy( m_Set_Language_KR );
		UnityEngine.Object.Destroy( m_Set_Language_EN );
		// As in EN, the reset-data entry is visible only with DebugMenu.
		bool isDebugMenu = GameSystem.Config.GetBool( "DebugMenu" );
		m_TW_ResetDataButton.SetActive( isDebugMenu );
	}

	#endregion

	/// <summary>
	/// These carry no data; receivers match them by type and, where given, by the route passed to
	/// Dispatch.
	/// </summary>
	public class AskDropOutAccountPopup : MessageBase
	{
	}

	public class InvalidCoupon : MessageBase
	{
	}

	public class PressedGCAchievement : MessageBase
	{
	}

	public class PressedGCLeaderboard : MessageBase
	{
	}

	public class AskChangeLanguage : MessageBase
	{
		/// <summary>
		/// This is the language parsed from the clicked button, which always differs from the
		/// current one.
		/// </summary>
		public LocaleConfig.LanguageType language;
	}
}
