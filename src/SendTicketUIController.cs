/*
 * Runs a sliding panel that lists the player's friends so hearts or permits can be sent to them;
 * the mode is set by an OpenSendTicketUI message. Opening the layer raises Showing and then Showed
 * messages: Showing starts the inner tween, and Showed fills in the nickname, friend rows, friend
 * code and guide label, and checks for a lost SNS link. Send and request buttons only queue people
 * on the delayed request controller. Closing dispatches the matching flush request and starts the
 * outer tween, whose finish may open another layer. CurrentSendTicketType, PermitedUIDcodeList and
 * mNextProcess carry state between these handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Melvezo;

public class SendTicketUIController : SlidingPanelUIController
{
	#region Injections

	/// <summary>
	/// Controllers filled in by the framework's injection; the handlers below call them directly,
	/// so they must be set before any message reaches this panel.
	/// </summary>
	[Injection(false)] private SystemMessageController mSystemMessageController;
	[Injection(false)] private DelayedRequestController mDelayedRequestController;
	[Injection(false)] private LoadingController mLoadingController;
	[Injection(false)] private LoginController mLoginController;

	#endregion

	#region Scene Components

    [SceneInjection("UIRoot/SendTicketUI_Panel")]
    private UIPanel mPanelLayer;

    [SceneInjection("UIRoot/SendTicketUI_Panel/Background_Sprite")]
    private UISprite mImageBackground;

    [SceneInjection("UIRoot/SendTicketUI_Panel/Window")]
    GameObject mUIWindowContainer;

    /// <summary>
    /// The same scroll view object is injected three times, as its UIScrollView, its UIPanel and
    /// its Transform component.
    /// </summary>
    [SceneInjection("UIRoot/SendTicketUI_Panel/SendTicketList_ScrollView")]
    UIScrollView mSendTicketListScrollView;

    [SceneInjection("UIRoot/SendTicketUI_Panel/SendTicketList_ScrollView")]
    UIPanel mSendTicketListPanel;

    [SceneInjection("UIRoot/SendTicketUI_Panel/SendTicketList_ScrollView")]
    Transform mSendTicketListScrollViewTransform;

    [SceneInjection("UIRoot/SendTicketUI_Panel/NoHaveFriends_Label")]
    UILabel mNoHaveFriendsLabel;

    [SceneInjection("UIRoot/SendTicketUI_Panel/MyFriendCode_Label")]
    UILabel mMyFriendCodeLabel;

    [SceneInjection("UIRoot/SendTicketUI_Panel/SendTicketList_Grid")]
    UIGrid mSendTicketListGrid;

    [SceneInjection("UIRoot/SendTicketUI_Panel/ChangeNickname_Input")]
    UIInput mMyNameInput;

    [SceneInjection("UIRoot/SendTicketUI_Panel/Guide_Label")]
    UILabel mGuideMessageLabel;

    [SceneInjection("UIRoot/SendTicketUI_Panel/SendTicketList/DragArea")]
    UIWidget mUIScrollDragArea;

    [SceneInjection("UIRoot/SendTicketUI_Panel/AddFriend_Button")]
    UIEButtonForm mAddFriendButton;

    #endregion

    #region Private Fields

	/// <summary>
	/// The panel mode: Heart by default and replaced by each open message. It decides which list of
	/// people already served goes to the rows, whether the guide label shows, and which flush
	/// request is sent on close.
	/// </summary>
	private Type CurrentSendTicketType = Type.Heart;
	/// <summary>
	/// Set when an outer tween starts and read when it finishes. The next inner tween also reads it
	/// to pick its direction.
	/// </summary>
	private NextProcess mNextProcess;

	/// <summary>
	/// Update drives this object: it first finishes drawing the panel, then refreshes the scroll
	/// view whenever SetFriendsList marks it ready.
	/// </summary>
	private UIObjectsInitializer mUIDrawInitializer = new UIObjectsInitializer();
	/// <summary>
	/// Replaced only when a Permits open message arrives; a Heart open leaves it as it was. The
	/// request button adds ids to it without duplicates, and it is handed to the rows on every
	/// rebuild.
	/// </summary>
	private List<string> PermitedUIDcodeList = new List<string>();
	private UISendTicketScrollView mUIScrollView = new UISendTicketScrollView();

	#endregion

	/// <summary>
	/// Does nothing unless the "Map" layer is visible. Until the initializer reports Done, each
	/// frame advances the panel drawing; after that the grid is redrawn only on frames where a
	/// refresh was flagged.
	/// </summary>
	public override void Update()
	{
		if (UIELayerManager.GetVisible("Map") == false)
			return;

		if (false == mUIDrawInitializer.Done)
		{
			mUIDrawInitializer.UpdatePanel(mPanelLayer);
		}
		else
		{
			if (mUIDrawInitializer.IsRefreshReady(mSendTicketListScrollView))
			{
				mUIDrawInitializer.UpdateScrollView(mSendTicketListScrollView, mSendTicketListGrid);
			}
		}
	}

	/// <summary>
	/// Binds the sliding panel to its window and background, then binds the scroll view to its
	/// components. LastUpdate's UpdateScroll depends on this binding.
	/// </summary>
	public override void OnRegistered()
	{
		base.OnRegistered();

		InitSlidingPanel("SendTicketUI", mUIWindowContainer, mImageBackground, true);

		mUIScrollView.Init(mSendTicketListScrollView, mSendTicketListPanel, mSendTicketListGrid, mUIScrollDragArea);
	}
	/// <summary>
	/// Scroll updates run only while this panel's own layer is visible, unlike Update, which checks
	/// the "Map" layer.
	/// </summary>
	public override void LastUpdate()
	{
		if(UIELayerManager.GetVisible("SendTicketUI") == false) return;

		mUIScrollView.UpdateScroll();
	}

    #region Tween

    /// <summary>
    /// Only FriendUI and TicketUI open another layer when the outer tween ends. Close and
    /// WelsaRaFriendShareUI open nothing there.
    /// </summary>
    public enum NextProcess
    {
        Close,
        FriendUI,
        TicketUI,
        WelsaRaFriendShareUI
    }

    /// <summary>
    /// Uses the opposite sign to the last outer tween: an outer Close uses 1500 and this uses
    /// -1500, while any other process uses -1500 outward and 1500 here.
    /// </summary>
    void BeginPanelInnerTween_SendTicket()
    {
        float TargetX = -1500.0f;
        if (mNextProcess != NextProcess.Close) TargetX = 1500.0f;

        BeginPanelInnerTween(true, mNextProcess == NextProcess.Close, TargetX);
    }

	/// <summary>
	/// On Close, dispatches the flush request that matches the mode before the tween starts:
	/// RequestRelatedFriends for Heart and RequestPermits otherwise. Switching to another UI
	/// dispatches no request. Both requests also reach the early handlers below, which set
	/// isTurnOff to false on the add-friend button.
	/// </summary>
	public void BeginPanelOuterTween_SendTicket(NextProcess process = NextProcess.Close)
	{
		mNextProcess = process;

		float TargetX = 1500.0f;
		if (mNextProcess != NextProcess.Close)
		{
			TargetX = -1500.0f;
		}
		else
		{
			if (CurrentSendTicketType == Type.Heart)
			{
				GameSystem.Dispatch(new DelayedRequestController.RequestRelatedFriends());
			}
			else
			{
				GameSystem.Dispatch(new DelayedRequestController.RequestPermits());
			}
		}

		BeginPanelOuterTween(mNextProcess == NextProcess.Close, TargetX);
	}

    /// <summary>
    /// Runs after the base class finishes the outer tween and opens the layer stored in
    /// mNextProcess.
    /// </summary>
    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();

        switch (mNextProcess)
        {
            case NextProcess.FriendUI:
                UIELayerManager.SetVisible("FriendUI", true);
                break;

            case NextProcess.TicketUI:
                UIELayerManager.SetVisible("TicketUI", true);
                break;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// In Heart mode the rows get RelatedHearts as the people already served; in any other mode
    /// they get Permits. The scroll view is rebuilt from the friends, that list and the permitted
    /// ids. The empty label shows only when the friend list has no entries.
    /// </summary>
    private void UpdateScrollItems(List<Person> friends)
    {
        ReadOnlyCollection<Person> heartSentFriends;
        if (CurrentSendTicketType == Type.Heart)
        {
            heartSentFriends = mDelayedRequestController.RelatedHearts;
        }
        else
        {
            heartSentFriends = mDelayedRequestController.Permits;
        }

        mUIScrollView.SetData(friends, heartSentFriends, CurrentSendTicketType, PermitedUIDcodeList);
        mUIScrollView.RefreshScrollView();

        ShowNoHaveFriendsLabel(friends.Count <= 0);
    }

    /// <summary>
    /// Clears every row and shows the empty label, as if the friend list were empty.
    /// </summary>
    private void RemoveAllCells()
    {
        mUIScrollView.Clear();
        ShowNoHaveFriendsLabel(true);
    }

    private void ShowNoHaveFriendsLabel(bool show)
    {
        mNoHaveFriendsLabel.gameObject.SetActive(show);
    }

    /// <summary>
    /// Dispatches the not-logged-in popup as a side effect, then returns the login state read again
    /// after that dispatch.
    /// </summary>
    private bool CheckLoggedIn()
    {
        if (!mLoginController.IsLoggedIn)
        {
            GameSystem.Dispatch(new PopupController.NotLoggedIn());
        }
        return mLoginController.IsLoggedIn;
    }

    /// <summary>
    /// Refuses to close while the share layer is visible or while CanCloseBack says no. It returns
    /// true only when the close sound and the Close tween have started; the background click
    /// handler passes this value on.
    /// </summary>
    protected override bool ClosePanel()
    {
        if (UIELayerManager.GetVisible("WelsaRaShareUI"))
        {
            return false;
        }
        if (!CanCloseBack())
        {
            return false;
        }
        MasterAudio.PlaySound("Popup_Closed");
        BeginPanelOuterTween_SendTicket(NextProcess.Close);
        return true;
    }

    /// <summary>
    /// Shows a placeholder when there is no user or no id. Otherwise it groups the id with commas.
    /// </summary>
    private void SetMyFriendCode()
    {
        if (WaterToss.Model.UserInfo.MyMe == null || WaterToss.Model.UserInfo.MyMe.Id == null)
        {
            mMyFriendCodeLabel.text = "---,---,---";
        }
        else if (string.IsNullOrEmpty(WaterToss.Model.UserInfo.MyMe.Id))
        {
            mMyFriendCodeLabel.text = "---,---,---";
        }
        else
        {
            string myCode = WaterToss.Model.UserInfo.MyMe.Id;
            // The comma at index 6 goes in first so that index 3 still points into the original
            // digits: "123456789" becomes "123456,789" and then "123,456,789". Insert(6) needs an
            // id of at least six characters.
            myCode = myCode.Insert(6, ",");
            myCode = myCode.Insert(3, ",");

            mMyFriendCodeLabel.text = myCode;
        }
    }

    /// <summary>
    /// The guide label is visible only in Heart mode.
    /// </summary>
    private void SetEnableObjectsFromType()
    {
        if (CurrentSendTicketType == Type.Heart)
        {
            mGuideMessageLabel.gameObject.SetActive(true);
        }
        else
        {
            mGuideMessageLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The input is left empty when there is no user, or when the name is empty and the player is
    /// not logged in; otherwise it shows DisplayName.
    /// </summary>
    private void SetMyNickname()
    {
        if (WaterToss.Model.UserInfo.MyMe == null)
        {
            mMyNameInput.text = string.Empty;
        }
        else if (WaterToss.Model.UserInfo.MyMe.Name.IsNullOrEmpty() && !mLoginController.IsLoggedIn)
        {
            mMyNameInput.text = string.Empty;
        }
        else
        {
            mMyNameInput.text = WaterToss.Model.UserInfo.MyMe.DisplayName;
        }

        // A logged-in player with no name is asked for one. The popup is dispatched under the
        // "SetMyNamePopup" tag, so its input and close messages reach the two handlers tagged that
        // way below.
        if (WaterToss.Model.UserInfo.MyMe != null &&
            WaterToss.Model.UserInfo.MyMe.Name.IsNullOrEmpty() &&
            mLoginController.IsLoggedIn)
        {
            SetMyNamePopup message = new SetMyNamePopup();
            GameSystem.Dispatch(message, "SetMyNamePopup", this);
        }
    }

    /// <summary>
    /// Drops friends that the delayed request controller has marked for removal, rebuilds the rows,
    /// and then flags the scroll view so that Update redraws it on a later frame.
    /// </summary>
    private void SetFriendsList()
    {
        if (WaterToss.Model.UserInfo.MyMe == null) return;

        List<Person> friendList =
            mDelayedRequestController.ExcludeWillBeRemoved(WaterToss.Model.UserInfo.ActiveFriends);

        UpdateScrollItems(friendList);

        mUIDrawInitializer.RefreshReady(mSendTicketListScrollView);
    }

	private void CheckSNSDisconnected()
	{	
		if(WaterToss.Model.UserInfo.MyMe == null) return;
		if(WaterToss.Model.UserInfo.HasMyUserInfo == false) return;
		// The announcement shows only once: the flag is set and a save is requested right after
		// dispatching, so later openings return here.
		if(WaterToss.Model.UserInfo.SNSDisconnectAnnounced) return;

		bool disconnect = false;
		// Facebook takes precedence. A linked Facebook account that is no longer signed in counts
		// as disconnected even if the portal link is fine.
		if (!WaterToss.Model.UserInfo.MyMe.FacebookId.IsNullOrEmpty() && !WaterToss.Model.SNSInfo.FacebookLogged)
		{
			disconnect = true;
		}
		else if (!WaterToss.Model.UserInfo.MyMe.WelsaRaId.IsNullOrEmpty() && !WaterToss.Model.SNSInfo.WelsaRaLogged)
		{
			disconnect = true;
		}		

		if(disconnect)
		{

			GameSystem.Dispatch(new SNSDisconnected());

			WaterToss.Model.UserInfo.SNSDisconnectAnnounced = true;
			GameSystem.Dispatch(new StorageController.RequestSave());
		}
	}

    /// <summary>
    /// Stores the mode and, for Permits, converts the incoming object list to strings. Making the
    /// layer visible then raises the Showing and Showed messages handled below.
    /// </summary>
    [Melvezo.Handler]
    private void Handler_SendTicketUI_OpenSendTicketUI(OpenSendTicketUI message)
    {
        CurrentSendTicketType = message.type;

        if (CurrentSendTicketType == Type.Permits)
        {
            PermitedUIDcodeList = message.PermitedUIDcodeList.Cast<string>().ToList();
        }

        UIELayerManager.SetVisible("SendTicketUI", true);
    }


    /// <summary>
    /// On hide, resets the scroll position and clears the rows. UpdateScroll is called here because
    /// LastUpdate calls it only while the layer reports visible.
    /// </summary>
    [Melvezo.Handler("SendTicketUI")]
    private void Handler_TicketUI_Layer_Enable(UIELayerManager.Showing message)
    {
        if (message.isVisible == true)
        {
            BeginPanelInnerTween_SendTicket();
        }
        else
        {
            mSendTicketListScrollView.ResetPosition();
            RemoveAllCells();
			mUIScrollView.UpdateScroll();
        }
    }

    /// <summary>
    /// Fills the panel after it becomes visible. SetFriendsList rebuilds the rows that were cleared
    /// on the last hide.
    /// </summary>
    [Melvezo.Handler("SendTicketUI")]
	private void Handler_TicketUI_Layer_Enabled(UIELayerManager.Showed message)
    {
        if (message.isVisible == true)
        {
            SetMyNickname();
            SetFriendsList();
            SetMyFriendCode();
            SetEnableObjectsFromType();
			CheckSNSDisconnected();
		
			// The status query runs only when the server info allows a manual refresh. Its
			// response is tagged "SendTicketUI" so it is routed back to this panel.
			if (WaterToss.Model.ServerInfo.CanRefreshStatusManually())
			{
				Cloud.Call call = Cloud.QueryStatusEx.CallAsync(
					GameSystem.Config["Version"],
					WaterToss.Model.ServerInfo.LastRefreshStatusTime,
					WaterToss.Model.UserInfo.Friends.Keys);

				call.Response.ResponseMessageId = "SendTicketUI";
			}
        }
    }

    /// <summary>
    /// The Tw locale branch asks for the login state by dispatching a query object and then reads
    /// the result from its _isLogin field. When that login succeeds, or in the editor, the share
    /// panel is loaded the first time and shown directly later. Otherwise a native share is used.
    /// Other locales dispatch a share request followed by a Shared message.
    /// </summary>
    [Melvezo.Handler("SendTicketUI_Panel/Share_Button")]
    private void Handler_ShareButton(UIEEventDispatcher.Clicked message)
    {
		MasterAudio.PlaySound("ButtonPressed");
		
        string linkAddress = string.Empty;
        string message1 = string.Empty;

        if (LocaleConfig.IsTwLocale)
        {
            WelsaRaController.QueryGetState query = new WelsaRaController.QueryGetState();
            GameSystem.Dispatch(query);

            if (UnityEngine.Application.isEditor || query._isLogin == WelsaRaController.Login.Success)
            {
                if (!mLoadingController.IsLoadedShare)
                {
                    GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator() { mShowIndicator = true });
                    mLoadingController.LoadWelsaRaSharePanel();
                }
                else
                {
                    UIELayerManager.SetVisible("WelsaRaShareUI", true);
                }
            }
            else
            {
                Helper.GetShareMessage(out linkAddress, out message1);
                NativeCall.Share(WaterToss.Model.Localization.Format(3125318454u), WaterToss.Model.Localization.Format(2347912760u), linkAddress);
            }

            return;
        }

        Helper.GetShareMessage(out linkAddress, out message1);

        WELVIVIKController.RequestShare request = new WELVIVIKController.RequestShare();
        request.title = WaterToss.Model.Localization.Format(3125318454u);
        request.link = linkAddress;
        request.message = message1;
        GameSystem.Dispatch(request);

        GameSystem.Dispatch(new Shared());
    }

    /// <summary>
    /// Runs late, after the share panel scene has loaded, and then shows that layer. The indicator
    /// message is sent with its default fields, not with the flag set in the share handler.
    /// </summary>
    [Melvezo.Handler("UIPanel_WelsaRaShare", Melvezo.HandlerPriority.Late)]
    public void Handler_AccountDrop_LoadCompleted(SceneLoadModule.LoadCompleted message)
    {
        GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator());
        UIELayerManager.SetVisible("WelsaRaShareUI", true);
    }

    /// <summary>
    /// Finds the row through the clicked button's parent. A heart is queued only when no send time
    /// is recorded or the DayMinutes interval has passed; otherwise a popup shows the minutes left.
    /// </summary>
    [Melvezo.Handler("SendTicketList_ScrollView/SendTicket_Button")]
    private void Handler_SendTicketListCell_SendTicketButton(UIEEventDispatcher.Clicked message)
    {
        if (!CheckLoggedIn()) return;
		
		MasterAudio.PlaySound("ButtonPressed");

        UIEEventDispatcher dispatcher = message.Property as UIEEventDispatcher;
        if (dispatcher == null) return;

        UISendTicketListCustomCell customCell = dispatcher.transform.parent.GetComponent<UISendTicketListCustomCell>();
        if (customCell == null) return;

        DateTime? lastSendTime = WaterToss.Model.UserInfo.GetHeartSentTime(customCell.Person.Id);

        int restTime = 0;
        if (lastSendTime != null)
        {
            DateTime nowTime = DateTime.UtcNow;
            TimeSpan sub = nowTime.Subtract(lastSendTime.Value);
            // The elapsed minutes are truncated toward zero, so 59.9 minutes counts as 59. With
            // DayMinutes at 60, the player then sees a rest time of 1 minute.
            int subTime = (int)sub.TotalMinutes;

            // A heart can be sent only once the full DayMinutes interval has passed since
            // the last send to this friend. A friend with no recorded send time can receive one at
            // once.
            if (subTime < WaterToss.Model.ServerInfo.DayMinutes)
            {
                // Because subTime is below DayMinutes, restTime is at least 1. A recorded time in
                // the future gives a negative subTime and a rest time above DayMinutes.
                restTime = WaterToss.Model.ServerInfo.DayMinutes - subTime;

                IsNotValidGiveTimePopup show = new IsNotValidGiveTimePopup();
                show.restTime = restTime;
                GameSystem.Dispatch(show);
            }
            else
            {
                MasterAudio.PlaySound("Stage_Stamp", delay: 0.2f);
                customCell.PlayStampTween();
                // Only queues the person on the delayed request controller. The stamp plays at
                // once, before any result of the send.
                mDelayedRequestController.AddHearts(customCell.Person);
            }
        }
        else
        {
            // No recorded send time, so the heart is queued at once.
            MasterAudio.PlaySound("Stage_Stamp", delay: 0.2f);
            customCell.PlayStampTween();
            mDelayedRequestController.AddHearts(customCell.Person);
        }
    }

    /// <summary>
    /// Adds the friend's id to the permitted list without duplicates, so later rebuilds pass it to
    /// the rows, and queues the permit. Unlike the heart button there is no timing check.
    /// </summary>
    [Melvezo.Handler("SendTicketList_ScrollView/RequestTicket_Button")]
    private void Handler_SendTicketListCell_RequestTicketButton(UIEEventDispatcher.Clicked message)
    {
        if (!CheckLoggedIn()) return;
		
		MasterAudio.PlaySound("ButtonPressed");

        UIEEventDispatcher dispatcher = message.Property as UIEEventDispatcher;
        if (dispatcher == null) return;

        UISendTicketListCustomCell customCell = dispatcher.transform.parent.GetComponent<UISendTicketListCustomCell>();
        if (customCell == null || customCell.Person == null) return;

        if (PermitedUIDcodeList == null)
        {
            PermitedUIDcodeList = new List<string>();
        }

        PermitedUIDcodeList.AddIfNotExist(customCell.Person.Id);
        mDelayedRequestController.AddPermits(customCell.Person);

        MasterAudio.PlaySound("Stage_Stamp", delay: 0.2f);
        customCell.PlayStampTween();
    }

    [Melvezo.Handler("SendTicketUI_Panel/AddFriend_Button")]
    private void Handler_SendTicketUI_Panel_AddFriend_Button(UIEEventDispatcher.Clicked message)
    {
		MasterAudio.PlaySound("ButtonPressed");

        BeginPanelOuterTween_SendTicket(NextProcess.FriendUI);
    }

    /// <summary>
    /// Only rows whose cell currently exists get the texture; rows without a cell are skipped.
    /// </summary>
    [Melvezo.Handler]
    private void Handler_SendTicketUI_CustomCell_DownloadImage(Person.ProfileLoaded message)
    {
        List<UIBaseScrollView.BaseScrollItem> items = mUIScrollView.ScrollItems;
        for (int i = 0; i < items.Count; ++i)
        {
            // The cast uses "as", so an item of another type yields null, and reading its person
            // would throw. Every item in this list is therefore expected to be a send-ticket
            // ScrollItem.
            UISendTicketScrollView.ScrollItem scrollItem = items[i] as UISendTicketScrollView.ScrollItem;
            // This compares references, so an item matches only when its person is the same Person
            // instance that raised the event. An equal but separate copy will not match.
            if ((object)scrollItem.person == (object)message.Profile && scrollItem.uiBaseCustomCell != null)
            {
                UISendTicketListCustomCell customCell = scrollItem.uiBaseCustomCell as UISendTicketListCustomCell;
                customCell.UpdateLoadedImage(message.Profile.GetProfileTexture());
            }
        }
    }

    /// <summary>
    /// On success the row plays its stamp and a save is requested; on failure the row goes back to
    /// its button state. The loop stops at the first matching row.
    /// </summary>
    [Melvezo.Handler]
    private void Handler_ParseController_SentHeart(ParseController.HeartSent message)
    {
        List<UIBaseScrollView.BaseScrollItem> items = mUIScrollView.ScrollItems;
        for (int i = 0; i < items.Count; ++i)
        {
            UISendTicketScrollView.ScrollItem scrollItem = items[i] as UISendTicketScrollView.ScrollItem;
            // This compares the item's Person reference against the message's target, so only the
            // row of that exact Person matches.
            if ((object)scrollItem.person == (object)message.target && scrollItem.uiBaseCustomCell != null)
            {
                UISendTicketListCustomCell customCell = scrollItem.uiBaseCustomCell as UISendTicketListCustomCell;
                if (message.success == true)
                {
                    MasterAudio.PlaySound("Stage_Stamp", delay: 0.2f);
                    customCell.PlayStampTween();

                    GameSystem.Dispatch(new StorageController.RequestSave());
                }
                else
                {
                    customCell.ShowState(UISendTicketListCustomCell.State.Button, true);
                }
                break;
            }
        }
    }

    [Melvezo.Handler("SendTicketUI_Panel/Exit_Button")]
    private void Handler_SendTicketUI_Panel_ExitButton(UIEEventDispatcher.Clicked message)
    {
        ClosePanel();

    }

    /// <summary>
    /// A player who is not logged in, an empty entry, or an unchanged name only restores the shown
    /// nickname. Otherwise a change request is dispatched and the waiting indicator stays up until
    /// the response handler hides it.
    /// </summary>
    [Melvezo.Handler("SendTicketUI_Panel/ChangeNickname_Input")]
    private void Handler_SendTicketUI_Panel_ChangeNicknameButton(UIEEventDispatcher.InputSubmited message)
    {
        if (!CheckLoggedIn()) { SetMyNickname(); return; }

        if (string.IsNullOrEmpty(message.current) || message.current == WaterToss.Model.UserInfo.MyMe.DisplayName)
        {
            SetMyNickname();
            return;
        }

        ParseController.RequestQueryChangeNickname request = new ParseController.RequestQueryChangeNickname();
        request.nickname = message.current;

        GameSystem.Dispatch(request);
        mSystemMessageController.ShowWaitingIndicator(true, false);
    }

    /// <summary>
    /// Ignored while the panel object is inactive, so the indicator is then left as it is. A
    /// response with no error and a value of zero or more closes the open popup. The shown nickname
    /// is always read again.
    /// </summary>
    [Melvezo.Handler]
    private void Handler_ParseController_NicknameChanged(Cloud.ChangeNickname.Response message)
    {
        if (!mPanelLayer.gameObject.activeSelf) return;

        mSystemMessageController.ShowWaitingIndicator(false, false);

        if (message.hasNoError == true && message.response >= 0)
        {
            GameSystem.Dispatch(new PopupController.ClosePopupFromOutside() { m_isClose = true });
        }

        SetMyNickname();
    }

    /// <summary>
    /// When the name popup closes with m_isClose set, this panel is asked to close too.
    /// </summary>
    [Melvezo.Handler("SetMyNamePopup")]
    private void Handler_PopupController_ClosePopupMessage(PopupController.ClosedPopupMessage message)
    {
        if (message.m_isClose)
        {
            ClosePanel();
        }
    }

    /// <summary>
    /// Sends the popup text as the new nickname. It skips the empty and unchanged checks that the
    /// input field handler makes.
    /// </summary>
    [Melvezo.Handler("SetMyNamePopup")]
    private void Handler_PopupController_SetMyNamePopup(PopupController.InputPopupMessage message)
    {
        ParseController.RequestQueryChangeNickname request = new ParseController.RequestQueryChangeNickname();
        request.nickname = message.inputText;

        GameSystem.Dispatch(request, "SendTicketUIController", this);
        mSystemMessageController.ShowWaitingIndicator(true, false);
    }

    /// <summary>
    /// Either flush request sets the add-friend button's isTurnOff to false, and CompletedAll sets
    /// it back to true.
    /// </summary>
    [Melvezo.Handler(Melvezo.HandlerPriority.Early)]
    private void Handler_DelayedRequestController_RequestRelatedFriends(DelayedRequestController.RequestRelatedFriends messge)
    {
        mAddFriendButton.isTurnOff = false;
    }

    [Melvezo.Handler(Melvezo.HandlerPriority.Early)]
    private void Handler_DelayedRequestController_RequestRelatedFriends(DelayedRequestController.RequestPermits message)
    {
        mAddFriendButton.isTurnOff = false;
    }

    [Melvezo.Handler]
    private void Handler_DelayedRequestController_Release(DelayedRequestController.CompletedAll message)
    {
        mAddFriendButton.isTurnOff = true;
    }

    /// <summary>
    /// Runs early for background clicks and returns whether ClosePanel started a close.
    /// </summary>
    [Melvezo.Handler("SlidingPanel/Background_Input", HandlerPriority.Early)]
	public bool Handler_Background_Input_Early(UIEEventDispatcher.Clicked message)
    {
        return ClosePanel();
    }

    #endregion

    /// <summary>
    /// PermitedUIDcodeList is read only when type is Permits, and its elements must be strings for
    /// the conversion to succeed.
    /// </summary>
    public class OpenSendTicketUI : Melvezo.MessageBase
    {
        public Type type;
        public List<object> PermitedUIDcodeList;
    }

    /// <summary>
    /// restTime is in minutes: DayMinutes minus the whole minutes elapsed since the last send.
    /// </summary>
    public class IsNotValidGiveTimePopup : Melvezo.MessageBase
    {
        public int restTime;
    }

    /// <summary>
    /// Dispatched under the "SetMyNamePopup" tag when a logged-in player has an empty name.
    /// </summary>
    public class SetMyNamePopup : Melvezo.MessageBase
    {
    }

	/// <summary>
	/// Dispatched after the share request outside the Tw locale.
	/// </summary>
	public class Shared : Melvezo.MessageBase
    {
    }

	/// <summary>
	/// Dispatched at most once while SNSDisconnectAnnounced stays set.
	/// </summary>
	public class SNSDisconnected : Melvezo.MessageBase
	{
	}

    /// <summary>
    /// Heart sends hearts; Permits sends permit requests and uses the permitted id list.
    /// </summary>
    public enum Type
    {
        Heart = 0,
        Permits = 1
    }
}
