/*
 * Drives the map screen's heads-up display: the heart row and refill timer, the gem, mileage and
 * star labels, the message and collection badges, and the stack of login, SNS and friend buttons.
 * Update polls the model every frame while the "Map" layer is visible. It compares each value with
 * a cached copy and rewrites widgets only when something has changed. Event handlers refresh the
 * money labels, the message badge and the button state when login, purchase, cloud or SNS messages
 * arrive. Each click handler checks CanOperateButton, plays a sound and dispatches a GameSystem
 * message that opens a panel or popup. UpdateButtonState derives button visibility from the
 * LoginController state, then restacks the buttons so hidden ones leave no gap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using WaterToss;

public class MapHudController : Melvezo.Module
{
    /// <summary>
    /// Horizontal step added after an enabled heart sprite in RepositionHeartsUI.
    /// </summary>
    private const float DEFAULT_OFFSET_X_HEART1 = 55.0f;
    /// <summary>
    /// Horizontal step added after a disabled heart sprite, and also added to the first heart when
    /// the buy button is shown.
    /// </summary>
    private const float DEFAULT_OFFSET_X_HEART2 = 40.0f;
    /// <summary>
    /// Despite the X in its name, RepositionLBButtons adds this to the y coordinate as the vertical
    /// step.
    /// </summary>
    private const float DEFAULT_OFFSET_X_TRAVEL_BUTTON = 135.0f;
    /// <summary>
    /// Vertical step between the stacked login and SNS buttons, measured up from the friend button.
    /// </summary>
    private const float DEFAULT_OFFSET_Y = 140.0f;

    [Injection(false)]
    private MapController m_MapController = null;
    [Injection(false)]
    private MapUIController m_MapUIController = null;
    [Injection(false)]
    private SystemMessageController m_SystemMessageController = null;
    [Injection(false)]
    private FBController m_FBController = null;
    [Injection(false)]
    private TwitterController m_TwitterController = null;
    [Injection(false)]
    private LoginController m_LoginController = null;

    /// <summary>
    /// Widgets under UIRoot/Map_Panel, found through the SceneInjection paths; the handlers and
    /// layout methods read them without null checks.
    /// </summary>
    [SceneInjection("UIRoot", "Map_Panel", "Friend_Button")]
    private UIEButtonForm f_FriendButton = null;
    [SceneInjection("UIRoot", "Map_Panel", "Login_Button")]
    private UIEButtonForm f_LoginButton = null;
    [SceneInjection("UIRoot", "Map_Panel", "SNS_Button")]
    private UIEButtonForm f_SNSButton = null;
    [SceneInjection("UIRoot", "Map_Panel", "Indicator_Object")]
    private GameObject f_IndicatorObject = null;
    [SceneInjection("UIRoot", "Map_Panel", "Friend_Indicator_Object")]
    private GameObject f_FriendIndicator = null;
    [SceneInjection("UIRoot/Map_Panel/Friend_Indicator_Object/Indicator_Sprite")]
    private UISprite f_MailBoxSprite = null;
    [SceneInjection("UIRoot/Map_Panel/Friend_Indicator_Object/Indicator_Failed_Sprite")]
    private UISprite f_MailBoxFailedSprite = null;

    [SceneInjection("UIRoot", "Map_Panel", "HeartBuy_Button")]
    private UIEButtonForm f_HeartBuyButton = null;
    [SceneInjection("UIRoot", "Map_Panel", "HeartTime_Object")]
    private GameObject f_HeartTimeObject = null;
    [SceneInjection("UIRoot", "Map_Panel", "RemainTime_Label")]
    private UILabel f_LabelRemainTime = null;
    [SceneInjection("UIRoot", "Map_Panel", "HeartOver_Label")]
    private UILabel f_HeartOverLabel = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart1_Enable")]
    private UISprite f_Heart1Enable = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart2_Enable")]
    private UISprite f_Heart2Enable = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart3_Enable")]
    private UISprite f_Heart3Enable = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart4_Enable")]
    private UISprite f_Heart4Enable = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart5_Enable")]
    private UISprite f_Heart5Enable = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart1_Disable")]
    private UISprite f_Heart1Disable = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart2_Disable")]
    private UISprite f_Heart2Disable = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart3_Disable")]
    private UISprite f_Heart3Disable = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart4_Disable")]
    private UISprite f_Heart4Disable = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart5_Disable")]
    private UISprite f_Heart5Disable = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart1")]
    private Transform f_Heart1 = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart2")]
    private Transform f_Heart2 = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart3")]
    private Transform f_Heart3 = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart4")]
    private Transform f_Heart4 = null;
    [SceneInjection("UIRoot", "Map_Panel", "Heart5")]
    private Transform f_Heart5 = null;

    [SceneInjection("UIRoot", "Map_Panel", "Message_Button")]
    private UIEButtonForm f_MessageButton = null;
    [SceneInjection("UIRoot", "Map_Panel", "MessageCount_Label")]
    private UILabel f_MessageCountLabel = null;
    [SceneInjection("UIRoot", "Map_Panel", "Gem_Label")]
    private UILabel f_GemLabel = null;
    [SceneInjection("UIRoot", "Map_Panel", "Mileage_Label")]
    private UILabel f_MileageLabel = null;
    [SceneInjection("UIRoot", "Map_Panel", "Star_Label")]
    private UILabel f_StarLabel = null;
    [SceneInjection("UIRoot", "Map_Panel", "CollectionCount")]
    private GameObject f_CollectionCount = null;
    [SceneInjection("UIRoot", "Map_Panel", "CollectionCount_Label")]
    private UILabel f_CollectionCountLabel = null;

    [SceneInjection("UIRoot", "Map_Panel", "Collection_Button")]
    private UIEButtonForm f_CollectionButton = null;
    [SceneInjection("UIRoot/Map_Panel/Message_Button/VibrateContainer")]
    private TweenPosition m_tweenMessage = null;

    [SceneInjection("UIRoot", "Map_Panel", "TravelDiary_Button")]
    private UIButton f_TravelDiaryButton = null;

    [SceneInjection("UIRoot", "Map_Panel", "ToSEAsia_Button")]
    private UIButton f_ToSEAsiaButton = null;
    [SceneInjection("UIRoot", "Map_Panel", "FromSEAsia_Button")]
    private UIButton f_FromSEAsiaButton = null;

    private PopupController m_PopupController = null;
    /// <summary>
    /// True from RequestRelatedFriends until RelatedFriendsResponsed arrives; while it is set,
    /// UpdateButtonState passes false to the friend button's isTurnOff.
    /// </summary>
    private bool m_bFriendsRequesting = false;

    /// <summary>
    /// Filled in OnRegistered with enabled hearts 1 to 5, then disabled hearts 1 to 5, so index i
    /// and index i + 5 hold the two sprites of heart i + 1.
    /// </summary>
    private List<UISprite> m_HeartsSprite = new List<UISprite>();

    /// <summary>
    /// The -1 starting values make the first comparison with a real model count differ, so the
    /// first UpdateInfo or UpdateMessageStatus call always writes the widgets.
    /// </summary>
    private int m_nCurrentHeartCount = -1;
    private int m_nCurrentTicketRemainTime = -1;
    private int m_nCurrentCollectionCount = -1;
    private int m_nCurrentMessageCount = -1;

    /// <summary>
    /// Skips all polling while the Map layer is hidden. Because the caches only record what was
    /// last shown, the first visible frame afterwards catches up on every change.
    /// </summary>
    public override void Update()
    {
        if (!UIELayerManager.GetVisible("Map"))
        {
            return;
        }

        UpdateInfo();

        // Outside this locale the SE Asia buttons keep the hidden state set in OnRegistered.
        if (LocaleConfig.IsTwLocale)
        {
            UpdateSEAsiaButton();
        }
    }

    public override void OnRegistered()
    {
        m_HeartsSprite.Add(f_Heart1Enable);
        m_HeartsSprite.Add(f_Heart2Enable);
        m_HeartsSprite.Add(f_Heart3Enable);
        m_HeartsSprite.Add(f_Heart4Enable);
        m_HeartsSprite.Add(f_Heart5Enable);
        m_HeartsSprite.Add(f_Heart1Disable);
        m_HeartsSprite.Add(f_Heart2Disable);
        m_HeartsSprite.Add(f_Heart3Disable);
        m_HeartsSprite.Add(f_Heart4Disable);
        m_HeartsSprite.Add(f_Heart5Disable);

        // Starts with the friend indicator and both region buttons hidden until a friend request
        // or UpdateSEAsiaButton shows them.
        f_FriendIndicator.SetActive(false);

        f_ToSEAsiaButton.gameObject.SetActive(false);
        f_FromSEAsiaButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// On becoming visible, the heart row is laid out using the sprite states left by the last
    /// UpdateHeartsStatus call, and then money, messages and buttons are refreshed from the model.
    /// </summary>
    [Melvezo.Handler("Map")]
    public void Handler_UIELayerManager_Enabled(UIELayerManager.Showed msg) {
        if (msg.isVisible)
        {
            RepositionHeartsUI(Model.GameInfo.Heart);
            UpdateMoneyStatus();
            UpdateMessageStatus();
            UpdateButtonState();
        }
    }

    /// <summary>
    /// This overload and the next one share a name but take different message types; both only
    /// refresh the button state.
    /// </summary>
    [Melvezo.Handler]
    public void Handler_ParseController_RequestLogin(LoginController.RequestLogin _event)
    {
        UpdateButtonState();
    }

    [Melvezo.Handler]
    public void Handler_ParseController_RequestLogin(LoginController.LoggingOrLogged _event)
    {
        UpdateButtonState();
    }

    [Melvezo.Handler]
    public void Handler_ParseController_LoginFinished(LoginController.LoginFinished _event)
    {
        UpdateButtonState();

        // Counts are refreshed only on the first successful login; later LoginFinished events
        // update the buttons alone.
        if (_event.firstLogged)
        {
            UpdateMessageStatus();
            UpdateMoneyStatus();
        }
    }

    [Melvezo.Handler]
    private void Handler_ParseController_FacebookRegistered(SNSController.Registered _event) {
        UpdateMoneyStatus();
    }

    [Melvezo.Handler]
    public void Handler_FB_Initialized(FBController.Initialized _event)
    {
        UpdateButtonState();
    }

    /// <summary>
    /// Despite the name, this runs when Twitter.Initialized arrives.
    /// </summary>
    [Melvezo.Handler]
    public void Handler_FB_LoginComplete(Twitter.Initialized _event)
    {
        UpdateButtonState();
    }

    [Melvezo.Handler]
    public void Handler_SNSController_Linked(SNSController.Linked _event) {
        // A failed link leaves the buttons unchanged.
        if (!_event.success)
        {
            return;
        }

        UpdateButtonState();
    }

    /// <summary>
    /// Ignores taps made with two or more fingers, then asks the sliding panel controller to open
    /// the panel named "TicketUI".
    /// </summary>
    [Melvezo.Handler("Map_Panel/Message_Button")]
    private void Handler_MapUIController_MessageButton_Clicked(UIEEventDispatcher.Clicked _event)
    {
        if (!CanOperateButton())
        {
            return;
        }

        MasterAudio.PlaySound("ButtonPressed");

        SlidingPanelUIController.OpenPanel e = new SlidingPanelUIController.OpenPanel();
        e.panelName = "TicketUI";
        GameSystem.Dispatch(e);
    }

    [Melvezo.Handler("Map_Panel/Collection_Button")]
    private void Handler_MapUIController_CollectionButton_Clicked(UIEEventDispatcher.Clicked _event)
    {
        if (!CanOperateButton())
        {
            return;
        }

        MasterAudio.PlaySound("ButtonPressed");

        SlidingPanelUIController.OpenPanel e = new SlidingPanelUIController.OpenPanel();
        e.panelName = "CollectionUI";
        GameSystem.Dispatch(e);
    }

    [Melvezo.Handler("Map_Panel/TravelDiary_Button")]
    private void Handler_MapUIController_TravelDiaryButton_Clicked(UIEEventDispatcher.Clicked _event)
    {
        if (!CanOperateButton())
        {
            return;
        }

        MasterAudio.PlaySound("ButtonPressed");

        SlidingPanelUIController.OpenPanel e = new SlidingPanelUIController.OpenPanel();
        e.panelName = "TravelDiaryUI";
        GameSystem.Dispatch(e);
    }

    /// <summary>
    /// Opens the send-ticket screen only when it is not already visible, so repeated taps don't
    /// dispatch it twice. Hiding the friend indicator also clears a failed-request mailbox sprite.
    /// </summary>
    [Melvezo.Handler("Map_Panel/Friend_Button")]
    public void Handler_MapPanel_FriendButton(UIEEventDispatcher.Clicked _event)
    {
        if (!CanOperateButton())
        {
            return;
        }
        MasterAudio.PlaySound("ButtonPressed");

        if (!UIELayerManager.GetVisible("SendTicketUI"))
        {
            f_FriendIndicator.SetActive(false);
            SendTicketUIController.OpenSendTicketUI e = new SendTicketUIController.OpenSendTicketUI();
            GameSystem.Dispatch(e);
        }
    }

    #region money

    /// <summary>
    /// Empty message that any module can dispatch to make Hander_UpdateMoneyState refresh the gem,
    /// mileage and star labels.
    /// </summary>
    public class UpdateMoneyState : MessageBase
    {
    }

    [Melvezo.Handler]
    public void Handler_WaterTank(WaterTossController.StageFinished msg)
    {
        // Only a cleared stage refreshes the labels; a failed stage leaves them as they are.
        if (!msg.clear)
        {
            return;
        }

        UpdateMoneyStatus();
    }

    [Melvezo.Handler]
    private void Handler_ParseController_CashPurchased(ParseController.CashPurchased _event) {
        if (!_event.success)
        {
            return;
        }
        UpdateMoneyStatus();
    }

    [Melvezo.Handler]
    private void Handler_ParseController_ItemPurchased(ParseController.ItemPurchased _event) {
        if (!_event.success)
        {
            return;
        }

        UpdateMoneyStatus();
    }

    [Melvezo.Handler]
    private void Hander_UpdateMoneyState(UpdateMoneyState _event)
    {
        UpdateMoneyStatus();
    }

    [Melvezo.Handler]
    public void Handler_Cloud_RefreshCalsariaPoint(Cloud.RefreshCalsariaPoint.Response _response)
    {
        if (!_response.hasNoError)
        {
            return;
        }

        UpdateMoneyStatus();
    }
    #endregion

    #region message

    /// <summary>
    /// Message use can be reported by ParseController or by the Cloud response below; each
    /// successful report refreshes both the message badge and the money labels.
    /// </summary>
    [Melvezo.Handler]
    private void Handler_MessageUsed(ParseController.MessagesUsed msg) {
        if(!msg.success) {
            return;
        }

        UpdateMessageStatus();
        UpdateMoneyStatus();
    }

    [Melvezo.Handler]
    private void Handler_MessageUsed(Cloud.UseMessages.Response msg) {
        if (!msg.hasNoError)
        {
            return;
        }

        UpdateMessageStatus();
        UpdateMoneyStatus();
    }

    /// <summary>
    /// A status query refreshes only the message count, not the money labels.
    /// </summary>
    [Melvezo.Handler]
    private void Handler_QueryStatus_Response(Cloud.QueryStatusEx.Response response) {
        if (!response.hasNoError) {
            return;
        }

        UpdateMessageStatus();
    }
    #endregion //message

    [Melvezo.Handler("Map_Panel/Login_Button")]
    public void Handler_MapPanel_LoginButton(UIEEventDispatcher.Clicked _event)
    {
        if (!CanOperateButton())
        {
            return;
        }
        MasterAudio.PlaySound("ButtonPressed");
        // The RequestLogin message is also handled at the top of this class, which refreshes the
        // button state.
        GameSystem.Dispatch(new LoginController.RequestLogin());
    }

    [Melvezo.Handler("Map_Panel/SNS_Button")]
    public void Handler_MapPanel_FacebookButton(UIEEventDispatcher.Clicked _event) {
        if (!CanOperateButton())
        {
            return;
        }

        MasterAudio.PlaySound("ButtonPressed");
        SlidingPanelUIController.OpenPanel e = new SlidingPanelUIController.OpenPanel();
        e.panelName = "SNSUI";
        GameSystem.Dispatch(e);
    }
    [Melvezo.Handler("Map_Panel/SaveStorage_Button")]
    public void Handler_MapPanel_SaveStorageButton(UIEEventDispatcher.Clicked _event)
    {
        if (!CanOperateButton())
        {
            return;
        }

        MasterAudio.PlaySound("ButtonPressed");
        GameSystem.Dispatch(new StorageController.RequestSave());
    }
    [Melvezo.Handler("Map_Panel/Setting_Button")]
    public void Handler_MapPanel_SettingButton(UIEEventDispatcher.Clicked _event)
    {
        if (!CanOperateButton())
        {
            return;
        }
        MasterAudio.PlaySound("ButtonPressed");
        SlidingPanelUIController.OpenPanel e = new SlidingPanelUIController.OpenPanel();
        e.panelName = "SettingUI";
        GameSystem.Dispatch(e);
    }
    [Melvezo.Handler("Map_Panel/Shop_Button")]
    public void Handler_MapPanel_ShopButton(UIEEventDispatcher.Clicked _event)
    {
        if (!CanOperateButton())
        {
            return;
        }

        MasterAudio.PlaySound("ButtonPressed");

        SlidingPanelUIController.OpenPanel e = new SlidingPanelUIController.OpenPanel();
        e.panelName = "ShopUI";
        GameSystem.Dispatch(e);
    }

    [Melvezo.Handler("Map_Panel/HeartBuy_Button")]
    private void Handler_MapUIController_HeartBuy_Button(UIEEventDispatcher.Clicked _event) {
        if (!CanOperateButton())
        {
            return;
        }

        // The availability check runs before the sound plays, so an unavailable heart product
        // gives no click sound and opens no purchase dialog.
        ShopItemInfo product = Model.ShopInfo.FindByType("heart");

        if (!Model.ShopInfo.CheckAvailableProduct(product, true))
        {
            return;
        }

        MasterAudio.PlaySound("ButtonPressed");

        PurchaseItemUIController.RequestOpen openRequest = new PurchaseItemUIController.RequestOpen();
        openRequest.shopItemInfo = product;
        GameSystem.Dispatch(openRequest);
    }

    /// <summary>
    /// Registered at Late priority for the Escape key. It only acts while the map is visible, and
    /// it tags the popup with "MapUI_ExitGamePopup" so that the close result reaches the handler
    /// below.
    /// </summary>
    [Melvezo.Handler(KeyCode.Escape, Melvezo.HandlerPriority.Late)]
    private void Handler_KeyPressed_Down_Escape(InputModule.KeyDowned _event)
    {
        if (!UIELayerManager.GetVisible("Map"))
        {
            return;
        }

        GameSystem.Dispatch(new PopupController.ExitGamePopup(), "MapUI_ExitGamePopup", this);
    }

    /// <summary>
    /// Quits only when the popup reports m_isClose as true; any other close keeps the game running.
    /// </summary>
    [Melvezo.Handler("MapUI_ExitGamePopup")]
    private void Handler_PopupController_ExitGamePopup(PopupController.ClosedPopupMessage _event)
    {
        if (!_event.m_isClose)
        {
            return;
        }

        Application.Quit();
    }

    #region Request NickName

    public class FailedFBLoginPopup : MessageBase
    {
    }

    public class SetMyNamePopup : MessageBase
    {
    }

    /// <summary>
    /// Runs at Early priority when the map vehicle arrives. It returns early if the nickname was
    /// already requested, if NextStage is below 2 (for example 1), if the user is not logged in, if
    /// there is no profile, or if a friend or send-ticket screen is already open. Otherwise it
    /// marks the request and opens the send-ticket screen.
    /// </summary>
    [Melvezo.Handler(Melvezo.HandlerPriority.Early)]
    private void Handler_IdleMessageController_RequestNickName(MapVehicle.Arrived msg)
    {
        if (Model.UserInfo.RequestedNickName)
        {
            return;
        }

        if (Model.GameInfo.NextStage < 2)
        {
            return;
        }

        if (!m_LoginController.IsLoggedIn)
        {
            return;
        }

        if (Model.UserInfo.MyMe == null)
        {
            return;
        }

        if (Model.UserInfo.MyMe.Name.IsNullOrEmpty())
        {
            if (UIELayerManager.GetVisible("SendTicketUI") || UIELayerManager.GetVisible("FriendUI"))
            {
                return;
            }

            // RequestedNickName is stored on the user model, so the prompt is made only once,
            // while the local flag links the following popup close to this request.
            Model.UserInfo.RequestedNickName = true;
            shouldRequestNickName = true;

            GameSystem.Dispatch(new SendTicketUIController.OpenSendTicketUI());
        }
    }

    /// <summary>
    /// Set only alongside RequestedNickName; cleared by the "SetMyNamePopup" handler, so only the
    /// first popup close after a request can produce a reminder.
    /// </summary>
    bool shouldRequestNickName;

    /// <summary>
    /// The flag is cleared whatever the result, and a NickNameReminder is dispatched only when the
    /// popup closes with m_isClose false.
    /// </summary>
    [Melvezo.Handler("SetMyNamePopup")]
    private void Handler_IdleMessageController(PopupController.ClosedPopupMessage msg)
    {
        if (shouldRequestNickName)
        {
            shouldRequestNickName = false;

            if (!msg.m_isClose)
            {
                GameSystem.Dispatch(new NickNameReminder());
            }
        }
    }

    public class NickNameReminder : MessageBase
    {
    }

    #endregion //Request Nickname

    #region Request FriendsInfo

    /// <summary>
    /// Runs at Early priority. It marks the request as in flight, which disables the friend button,
    /// and shows the indicator with the normal mailbox sprite.
    /// </summary>
    [Melvezo.Handler(Melvezo.HandlerPriority.Early)]
    private void Handler_DelayedRequestController_RequestRelatedFriends(DelayedRequestController.RequestRelatedFriends msg) {
        m_bFriendsRequesting = true;
        UpdateButtonState();

        f_FriendIndicator.SetActive(true);
        f_MailBoxSprite.cachedGameObject.SetActive(true);
        f_MailBoxFailedSprite.cachedGameObject.SetActive(false);
    }

    [Melvezo.Handler]
    private void Handler_DelayedRequestController_RelatedFriendsRequested(DelayedRequestController.RelatedFriendsResponsed _event) {
        m_bFriendsRequesting = false;

        UpdateButtonState();

        // On failure the indicator stays up with the failed sprite swapped in; it is cleared later
        // by tapping the friend button or by a later successful response.
        if (!_event.RespondHearts) {
            f_MailBoxSprite.cachedGameObject.SetActive(false);
            f_MailBoxFailedSprite.cachedGameObject.SetActive(true);
            return;
        }

        f_FriendIndicator.SetActive(false);
    }

    [Melvezo.Handler]
    private void Handler_IsOnline(Cloud.IsOnline.Response response) {
        // Only an error response refreshes the buttons; a successful one changes nothing here.
        if (!response.hasNoError) {
            UpdateButtonState();
        }
    }

    #endregion //Request FriendsInfo

    #region SNSAsk

    [Melvezo.Handler("SNSUIController/AskDontShowAgain")]
    public void Handler_PopupController_AskDontShowAgain(PopupController.ClosedPopupMessage message)
    {
        // After the SNS ask popup closes, the refresh lets UpdateSnsButtonState apply any new
        // DontShowSnsLogin choice.
        if (message.m_isClose)
        {
            UpdateButtonState();
        }
    }

    #endregion //SNSAsk

    #region SEA
    /// <summary>
    /// Unlike the other buttons, the two region buttons do not check CanOperateButton.
    /// </summary>
    [Melvezo.Handler("Map_Panel/ToSEAsia_Button")]
    public void Handler_ToSouthEastButton(UIEEventDispatcher.Clicked _event) {

        MasterAudio.PlaySound("ButtonPressed");

        m_MapUIController.MoveToSideStage();
    }

    [Melvezo.Handler("Map_Panel/FromSEAsia_Button")]
    public void Handler_FromSEAsia_Button(UIEEventDispatcher.Clicked _event)
    {
        MasterAudio.PlaySound("ButtonPressed");

        m_MapUIController.MoveToStage();
    }
    #endregion //SEA

    /// <summary>
    /// Polls the model once per frame. The heart count and the timer seconds each raise
    /// shouldUpdateButtonState, and that flag only relays out the heart row. With 7 hearts the over
    /// label shows "+2", and with 3 hearts its text becomes "+-2" but the label is hidden.
    /// </summary>
    private void UpdateInfo() {
        bool shouldUpdateButtonState = false;
        bool shouldRepositionButtons = false;

        int currentHeart = Model.GameInfo.Heart;
        if (m_nCurrentHeartCount != currentHeart) {
            UpdateHeartsStatus(currentHeart);

            f_HeartOverLabel.cachedGameObject.SetActive(currentHeart > 5);
            f_HeartOverLabel.text = string.Format("+{0}", currentHeart - 5);

            f_HeartTimeObject.SetActive(currentHeart < 5);

            m_nCurrentHeartCount = currentHeart;

            shouldUpdateButtonState = true;
        }

        // The timer is polled only below 5 hearts, and redrawn only when the whole number of
        // seconds changes. For example, 125 seconds gives 125 / 60 = 2 and 125 % 60 = 5, shown as
        // "02:05".
        if (currentHeart < 5) {
            int leftSeconds = (int)Model.GameInfo.TimeToNextHeart.TotalSeconds;

            if (m_nCurrentTicketRemainTime != leftSeconds) {
                f_LabelRemainTime.text = string.Format("{0:D02}:{1:D02}", leftSeconds / 60, leftSeconds % 60);
                m_nCurrentTicketRemainTime = leftSeconds;
                shouldUpdateButtonState = true;
            }
        }

        #region update collection
        int collectioncount = Model.GameInfo.GetCollectionsCount();
        if (m_nCurrentCollectionCount != collectioncount) {
            // A count of zero or less hides the badge; the cache is updated in both branches, so
            // the badge is not toggled again until the count changes.
            if (collectioncount <= 0) {
                f_CollectionCount.SetActive(false);
                m_nCurrentCollectionCount = collectioncount;
            } else {
                f_CollectionCount.SetActive(true);
                f_CollectionCountLabel.text = collectioncount.ToString();
                m_nCurrentCollectionCount = collectioncount;
            }
        }
        #endregion

        if (shouldUpdateButtonState) {
            RepositionHeartsUI(Model.GameInfo.Heart);
        }

        if (shouldRepositionButtons) {
            RepositionButtons();
        }
    }

    /// <summary>
    /// Lays the hearts out left to right, each one relative to the one before it, so it must run
    /// after UpdateHeartsStatus has set the sprite states. For example, with the buy button at x 0
    /// and 3 hearts, the button is hidden and heart 1 goes to -30. Hearts 2, 3 and 4 follow at 25,
    /// 80 and 135, heart 5 at 175, the timer at 279 and the over label at 12.
    /// </summary>
    private void RepositionHeartsUI(int heartCount, bool showInfiniteHeartBuyButton = false) {

        Vector3 position = f_Heart1.localPosition;
        // Only x is taken from the buy button; y and z keep heart 1's own values.
        position.x = f_HeartBuyButton.transform.localPosition.x;

        float heart1OffsetX = 0.0f;
        if (f_HeartBuyButton.gameObject.activeSelf) {
            heart1OffsetX = DEFAULT_OFFSET_X_HEART2;
        }
        else {
            heart1OffsetX = -30.0f;
        }
        position.x += heart1OffsetX;
        f_Heart1.localPosition = position;

        Vector3 heart2Position = f_Heart2.localPosition;
        heart2Position.x = f_Heart1.localPosition.x;
        float heart2OffsetX;
        if (f_Heart1Enable.gameObject.activeSelf) {
            heart2OffsetX = DEFAULT_OFFSET_X_HEART1;
        } else {
            heart2OffsetX = DEFAULT_OFFSET_X_HEART2;
        }
        heart2Position.x += heart2OffsetX;
        f_Heart2.localPosition = heart2Position;

        Vector3 heart3Position = f_Heart3.localPosition;
        heart3Position.x = heart2Position.x;
        float heart3OffsetX;
        if (f_Heart2Enable.gameObject.activeSelf) {
            heart3OffsetX = DEFAULT_OFFSET_X_HEART1;
        } else {
            heart3OffsetX = DEFAULT_OFFSET_X_HEART2;
        }
        heart3Position.x += heart3OffsetX;
        f_Heart3.localPosition = heart3Position;

        Vector3 heart4Position = f_Heart4.localPosition;
        heart4Position.x = heart3Position.x;
        float heart4OffsetX;
        if (f_Heart3Enable.gameObject.activeSelf) {
            heart4OffsetX = DEFAULT_OFFSET_X_HEART1;
        } else {
            heart4OffsetX = DEFAULT_OFFSET_X_HEART2;
        }
        heart4Position.x += heart4OffsetX;
        f_Heart4.localPosition = heart4Position;

        Vector3 heart5Position = f_Heart5.localPosition;
        heart5Position.x = heart4Position.x;
        float heart5OffsetX;
        if (f_Heart4Enable.gameObject.activeSelf) {
            heart5OffsetX = DEFAULT_OFFSET_X_HEART1;
        } else {
            heart5OffsetX = DEFAULT_OFFSET_X_HEART2;
        }
        heart5Position.x += heart5OffsetX;
        f_Heart5.localPosition = heart5Position;

        Vector3 p11 = f_HeartTimeObject.transform.localPosition;
        // The timer object is placed a fixed 104 units right of heart 5.
        p11.x = heart5Position.x + 104.0f;
        f_HeartTimeObject.transform.localPosition = p11;

        Vector3 p10 = f_HeartOverLabel.cachedTransform.localPosition;
        p10.x = position.x;
        p10.x += 42.0f;
        f_HeartOverLabel.cachedTransform.localPosition = p10;
    }

    private void UpdateHeartsStatus(int heartCount)
    {
        // The buy button appears only below 2 hearts; RepositionHeartsUI reads its active state to
        // place heart 1.
        f_HeartBuyButton.gameObject.SetActive(heartCount < 2);

        // Heart n is enabled when the count is at least n, and its disabled sprite gets the
        // opposite state, so exactly one sprite of each pair is active. For example, 3 hearts
        // enable hearts 1 to 3 and disable hearts 4 and 5.
        bool shouldShowEnable = heartCount >= 1;
        f_Heart1Enable.gameObject.SetActive(shouldShowEnable);
        f_Heart1Disable.gameObject.SetActive(!shouldShowEnable);

        shouldShowEnable = heartCount >= 2;
        f_Heart2Enable.gameObject.SetActive(shouldShowEnable);
        f_Heart2Disable.gameObject.SetActive(!shouldShowEnable);

        shouldShowEnable = heartCount >= 3;
        f_Heart3Enable.gameObject.SetActive(shouldShowEnable);
        f_Heart3Disable.gameObject.SetActive(!shouldShowEnable);

        shouldShowEnable = heartCount >= 4;
        f_Heart4Enable.gameObject.SetActive(shouldShowEnable);
        f_Heart4Disable.gameObject.SetActive(!shouldShowEnable);

        shouldShowEnable = heartCount >= 5;
        f_Heart5Enable.gameObject.SetActive(shouldShowEnable);
        f_Heart5Disable.gameObject.SetActive(!shouldShowEnable);
    }

    /// <summary>
    /// Formats each count with "n0", giving group separators and no decimals; in a culture that
    /// uses commas, 12345 becomes "12,345". Each label is written every time, without a change
    /// check.
    /// </summary>
    private void UpdateMoneyStatus()
    {
        int gemCount = Model.GameInfo.gem;
        int mileageCount = Model.GameInfo.Mileage;
        int starCount = m_MapController.GetTotalGainedStarCount();

        f_GemLabel.text = string.Format("{0:n0}", gemCount);
        // Turning each label's object off and on again makes Unity run OnDisable and OnEnable on
        // its components.
        f_GemLabel.gameObject.SetActive(false);
        f_GemLabel.gameObject.SetActive(true);

        f_MileageLabel.text = string.Format("{0:n0}", mileageCount);
        f_MileageLabel.gameObject.SetActive(false);
        f_MileageLabel.gameObject.SetActive(true);
        f_StarLabel.text = string.Format("{0:n0}", starCount);
        f_StarLabel.gameObject.SetActive(false);
        f_StarLabel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Works only when MailCount differs from the cached value. A count of zero or less hides the
    /// button, and the shake coroutine runs on every change, including a drop to zero.
    /// </summary>
    private void UpdateMessageStatus()
    {
        if (m_nCurrentMessageCount != Model.UserInfo.MailCount)
        {
            m_nCurrentMessageCount = Model.UserInfo.MailCount;

            if (m_nCurrentMessageCount <= 0)
            {
                f_MessageButton.gameObject.SetActive(false);
            }
            else
            {
                f_MessageButton.gameObject.SetActive(true);

                f_MessageCountLabel.text = string.Format("{0}", m_nCurrentMessageCount);
            }

            componentProc.StartCoroutine(Coroutine_MessageButtonTween());
        }
    }

    /// <summary>
    /// Restarts the shake tween three times and waits for its duration each time, so the button
    /// shakes three times in a row.
    /// </summary>
    private IEnumerator Coroutine_MessageButtonTween()
    {
        for (int i = 0; i < 3; ++i)
        {
            m_tweenMessage.ResetToBeginning();
            m_tweenMessage.PlayForward();
            yield return new WaitForSeconds(m_tweenMessage.duration);
        }
    }

    /// <summary>
    /// Updates the SNS button first, so RepositionButtons sees its final visibility. In state None
    /// the login button is shown with isTurnOff true; in Logging it is shown with the indicator and
    /// isTurnOff false; in Success it is hidden and the friend button gets isTurnOff true unless a
    /// friend request is pending. Any other state leaves all four flags false.
    /// </summary>
    private void UpdateButtonState() {
        bool loggingVisible = false;
        bool loginInteractable = false;
        bool loginVisible = false;
        bool friendInteractable = false;

        UpdateSnsButtonState();

        if (m_LoginController.state == LoginController.Login.None)
        {
            loginVisible = true;
            loginInteractable = true;
        }
        else if (m_LoginController.state == LoginController.Login.Logging)
        {
            loginVisible = true;
            loggingVisible = true;
        }
        else if (m_LoginController.state == LoginController.Login.Success)
        {
            friendInteractable = !m_bFriendsRequesting;
        }

        f_IndicatorObject.SetActive(loggingVisible);

        f_LoginButton.gameObject.SetActive(loginVisible);
        f_LoginButton.isTurnOff = loginInteractable;
        f_FriendButton.isTurnOff = friendInteractable;

        RepositionButtons();
    }

    private void RepositionButtons()
    {
        RepositionLBButtons();
        RepositionRBButtons();
    }

    /// <summary>
    /// Only the travel diary button can be stacked here. When it is active, it sits 10 + 135 units
    /// above the collection button, with the same x.
    /// </summary>
    private void RepositionLBButtons()
    {
        List<GameObject> gameObjects = new List<GameObject>();

        if (f_TravelDiaryButton.gameObject.activeSelf)
        {
            gameObjects.Add(f_TravelDiaryButton.gameObject);
        }

        Vector3 position = f_CollectionButton.transform.localPosition;
        position.y += 10.0f;

        foreach (var obj in gameObjects)
        {
            position.y += DEFAULT_OFFSET_X_TRAVEL_BUTTON;
            obj.transform.localPosition = position;
        }
    }

    /// <summary>
    /// Stacks the visible login and SNS buttons above the friend button, in that order. With the
    /// friend button at y 0 and both shown, they land at 140 and 280; if login is hidden, SNS moves
    /// down to 140.
    /// </summary>
    private void RepositionRBButtons()
    {
        List<GameObject> gameObjects = new List<GameObject>();

        if (f_LoginButton.gameObject.activeSelf)
        {
            gameObjects.Add(f_LoginButton.gameObject);
        }

        if (f_SNSButton.gameObject.activeSelf)
        {
            gameObjects.Add(f_SNSButton.gameObject);
        }

        Vector3 position = f_FriendButton.transform.localPosition;

        foreach (var obj in gameObjects)
        {
            position.y += DEFAULT_OFFSET_Y;
            obj.transform.localPosition = position;
        }
    }

    private void UpdateSnsButtonState()
    {
        //Show RB button

        bool fb = false;
        bool tw = false;

        // In the editor, or when not logged in, both flags stay false, so the SNS button is
        // hidden.
        if (Application.isEditor == false && m_LoginController.IsLoggedIn)
        {
            // FB 혹은 Twitter가 연결되지 않았는지 체크합니다.
            if (m_FBController.isReady == false || m_FBController.isLinked == false)
            {
                fb = true;
            }

            if (!Twitter.Instance.IsAuthed() || !Twitter.Instance.IsAuthed())
            {
                tw = true;
            }
        }

        // The user's DontShowSnsLogin setting hides the button even if an account is still
        // unlinked.
        bool show = !Model.UserInfo.DontShowSnsLogin && (fb || tw);

        f_SNSButton.gameObject.SetActive(show);
    }

    /// <summary>
    /// Used by the click handlers to ignore taps made while two or more touches are down.
    /// </summary>
    private bool CanOperateButton()
    {
        if (Input.touchCount >= 2)
        {
            return false;
        }

        return true;
    }

    private void UpdateSEAsiaButton()
    {
        bool isVisibleToSEAsia = false;
        bool isVisibleToStage = false;

        // Both region buttons stay hidden unless the "SideStage" config flag is on and the model
        // allows the side region for the next stage. Then the button leading to the region that is
        // not currently in view is shown, and any other viewing region hides both.
        if (GameSystem.Config.GetBool("SideStage") && Model.Data.IsCanSouthEastAsiaStage(WaterToss.Model.GameInfo.NextStage))
        {
            MapUIController.ViewingRegion region = m_MapUIController.GetViewingRegion();

            switch (region)
            {
                case MapUIController.ViewingRegion.Stage:  //스테이지가 보일때만 표시 
                    isVisibleToSEAsia = true;
                    break;

                case MapUIController.ViewingRegion.SouthEast:
                    isVisibleToStage = true;
                    break;
                default:
                    break;
            }
        }

        // SetActive is called only when the state actually differs, because this method runs every
        // frame while the map is visible.
        if (f_FromSEAsiaButton.gameObject.activeSelf != isVisibleToStage)
        {
            f_FromSEAsiaButton.gameObject.SetActive(isVisibleToStage);
        }

        if (f_ToSEAsiaButton.gameObject.activeSelf != isVisibleToSEAsia)
        {
            f_ToSEAsiaButton.gameObject.SetActive(isVisibleToSEAsia);
        }
    }
}
