/*
 * Turns game messages into localized popups and shows them one at a time in one of five windows on
 * the popup panel. Most handlers build text and call RegisterPopup, which queues the request
 * unless forceOpen is set. A few handlers enqueue reward or guide requests directly. Update opens
 * the next queued request only when no popup is active, no tween is running and the mode is not
 * Title. OpenPopup fills the chosen window, tweens it in and sends OpenedPopupMessage. Button,
 * Escape and background handlers call ClosePopup, which tweens out and sends ClosingPopupMessage
 * and then ClosedPopupMessage under the requesting message's Subject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using WaterToss;
using static WaterToss.GameData;
using static WaterToss.GameInfo;
using Localization = WaterToss.Localization.Tag;

public class PopupController : Module
{
    /// <summary>
    /// Duration passed to TweenMaker.PopInner when a window opens. Until that tween finishes,
    /// Update opens nothing else and Escape or background clicks close nothing.
    /// </summary>
    private const float DURATION_TWEEN_IN = 0.5f;
    /// <summary>
    /// Duration passed to TweenMaker.PopOuter on close. The popup counts as active until this tween
    /// finishes and OnFinishPanelOuterTween runs.
    /// </summary>
    private const float DURATION_TWEEN_OUT = 0.15f;
    
    /// <summary>
    /// Sprite-name pattern for the stamp reward. SetRandomStamp fills {0} with a number from 1 to
    /// IMMIGRATION_COUNT, for example "Stamp_Immigration3".
    /// </summary>
    private const string FAIL_STAMP_NAME = "Stamp_Immigration{0}";
    /// <summary>
    /// Exclusive upper bound for the integer Random.Range call in SetRandomStamp, so the roll is
    /// 0–3 and adding 1 gives 1–4.
    /// </summary>
    private const int IMMIGRATION_COUNT = 4;
    /// <summary>
    /// Read only when the unlocked achievement item is the magnet: if Model.GameInfo.NextStage
    /// equals this value, a different description text is chosen.
    /// </summary>
    private const int IMMIGRATION_UNLOCK_STAGE = 166;

    #region loaded by melvezo
    /// <summary>
    /// Supplies costume textures for Nana and NanaUnlock rewards under the "PopupUI" tag. That
    /// tag's cache is dropped when the reward window finishes closing.
    /// </summary>
    [Injection(false)] private BackgroundController mBackgroundController;
    /// <summary>
    /// Checked at the start of every Update; while its state is Title, queued requests stay in the
    /// queue.
    /// </summary>
    [Injection(false)] private ModeController mModeController;

    [SceneInjection("UIRoot", "Popup_Panel")]
    private UIPanel mPopupPanel;
    [SceneInjection("UIRoot", "Popup_Panel", "Popup_Window")]
    private GameObject mWindow;
    [SceneInjection("UIRoot", "Popup_Panel", "Input_Window")]
    private GameObject mInputWindow;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window")]
    private GameObject mRewardWindow;
    [SceneInjection("UIRoot", "Popup_Panel", "Modal_Window")]
    private GameObject mModalWindow;
    [SceneInjection("UIRoot", "Popup_Panel", "AskReviewEvent_Window")]
    private GameObject mReviewEventWindow;

    /// <summary>
    /// Controls of Popup_Window, the window used by AlertOk, AlertYesNo, AlertOkOpenCashShop and
    /// TransferedAccount. ActivePopupObjects decides which of its buttons are visible.
    /// </summary>
    [SceneInjection("UIRoot/Popup_Panel/Popup_Window/Description_Label")]
    private UILabel mMsgDescription;
    [SceneInjection("UIRoot/Popup_Panel/Popup_Window/Ok_Button")]
    private UIButton mOkButton;
    [SceneInjection("UIRoot/Popup_Panel/Popup_Window/Ok_OpenCashShop_Button")]
    private UIButton mOkOpenCashShopButton;
    [SceneInjection("UIRoot/Popup_Panel/Popup_Window/Yes_Button")]
    private UIButton mYesButton;
    [SceneInjection("UIRoot/Popup_Panel/Popup_Window/No_Button")]
    private UIButton mNoButton;
    /// <summary>
    /// The Yes and No labels come in pairs: a main label and a subscript label. OpenPopup rewrites
    /// them only for AlertYesNo and TransferedAccount.
    /// </summary>
    [SceneInjection("UIRoot/Popup_Panel/Popup_Window/Popup_Yes_Button_Label")]
    private UILabel mYesButtonText;
    [SceneInjection("UIRoot/Popup_Panel/Popup_Window/Popup_Yes_Button_Label_Eng")]
    private UILabel mYesButtonTextEng;
    [SceneInjection("UIRoot/Popup_Panel/Popup_Window/Popup_No_Button_Label")]
    private UILabel mNoButtonText;
    [SceneInjection("UIRoot/Popup_Panel/Popup_Window/Popup_No_Button_Label_Eng")]
    private UILabel mNoButtonTextEng;

    /// <summary>
    /// Controls of the input window. The request's description goes into mInputErrorMsgDescription,
    /// and mInputTextField is read when its OK button is clicked.
    /// </summary>
    [SceneInjection("UIRoot/Popup_Panel/Input_Window/Text_Input")]
    private UIInput mInputTextField;
    [SceneInjection("UIRoot/Popup_Panel/Input_Window/Input_Ok_Button")]
    private UIButton mInputOkButton;
    [SceneInjection("UIRoot/Popup_Panel/Input_Window/Description_Label")]
    private UILabel mInputErrorMsgDescription;
    
    /// <summary>
    /// Controls of the modal window used by Ok and YesNo. ActivePopupObjects shows Ok for Ok, and
    /// Yes plus No for YesNo.
    /// </summary>
    [SceneInjection("UIRoot/Popup_Panel/Modal_Window/Description_Label")]
    private UILabel mModalMsgDescription;
    [SceneInjection("UIRoot/Popup_Panel/Modal_Window/Ok_Button")]
    private UIButton mModalOkButton;
    [SceneInjection("UIRoot/Popup_Panel/Modal_Window/Yes_Button")]
    private UIButton mModalYesButton;
    [SceneInjection("UIRoot/Popup_Panel/Modal_Window/No_Button")]
    private UIButton mModalNoButton;

    /// <summary>
    /// Parts of the reward window, which Reward and CollectionGuide share. SetRewardPopup and
    /// SetCollectionGuidePopup switch these on and off, so whatever one shows, the other must hide.
    /// </summary>
    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Item_Title")]
    private GameObject mRewardTitleItem;
    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Item_Title_Korean_Label")]
    private UILabel mRewardTitleKoText;
    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Item_Title_English_Label")]
    private UILabel mRewardTitleEnText;

    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Description_Label")]
    private UILabel mRewardDesctiption;
    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/CollectionGuide")]
    private GameObject mCollectionGuideTitle;
    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Ok_Button_Label")]
    private UILabel mRewardOkButton;
    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Item_Sprite")]
    private UISprite mRewardItemImage;
    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Collection_Sprite")]
    private UISprite mRewardCollectionImage;
    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Costume_Texture")]
    private UITexture mRewardCostunmeImage;
    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Stamp_Sprite")]
    private UISprite mRewardStampImage;
    [SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Collection_Desc")]
    private GameObject mRewardCollectionDesc;
	[SceneInjection("UIRoot/Popup_Panel/GetPopup_Window/Get_Costume_Desc")]
	private GameObject mRewardCostumeDesc;
    [SceneInjection("UIRoot/Popup_Panel/AskReviewEvent_Window/Description_Label")]
    private UILabel mReviewEventMsgDescription; 
    #endregion loaded by melvezo


    /// <summary>
    /// Set to true in OpenPopup and back to false in OnFinishPanelOuterTween, or earlier by
    /// Handler_ClosePopupFromOutside. Update waits on it, and IsPopupOpen reports it.
    /// </summary>
    private bool mActiveElem;
    /// <summary>
    /// The message that requested the current popup. Its Subject addresses the Opened, Closing,
    /// Closed and input messages, so it must stay set until the close tween ends; it is nulled
    /// afterwards.
    /// </summary>
    private MessageBase mLastMsgInQueue;
    /// <summary>
    /// Pending popup requests, opened in FIFO order at most one per frame by Update. RegisterPopup
    /// with forceOpen skips this queue, and ClosePopupFromOutside with m_immediately empties it.
    /// </summary>
    private Queue<OpenPopupMessage> mOpenRequests = new Queue<OpenPopupMessage>();
    /// <summary>
    /// The window currently shown, chosen in SetPopupType. Both tweens animate it, and Escape or
    /// background clicks compare against it to decide whether they may close the popup.
    /// </summary>
    private GameObject mCurrWindow;
    /// <summary>
    /// Result of the last ClosePopup call, copied into ClosingPopupMessage and ClosedPopupMessage.
    /// Ok, Yes and reward OK buttons give true; No, Exit, Escape and background closes give false.
    /// </summary>
    private bool mIsClose;
    /// <summary>
    /// True while either the open tween or the close tween runs. Each tween's finish callback
    /// resets it.
    /// </summary>
    private bool mPanelTweening;

    /// <summary>
    /// Tint applied to the costume image for NanaUnlock rewards; Nana rewards use Color.white
    /// instead.
    /// </summary>
    private static readonly Color CostumeDisabledColor = ColorEx.FromInt(255, 255, 255, 100);
	
	/// <summary>
	/// A request to show a popup. MsgDescription is the body text and Type selects the window. Msg
	/// is the originating message; OpenPopup reads Msg.Subject, so Msg must not be null.
	/// </summary>
	public class OpenPopupMessage : MessageBase
    {
        public string MsgText;
        public string MsgDescription;
        public PopupType Type;
        public MessageBase Msg;
    }
    
    public class NotLoggedIn : MessageBase { }
    public class NetworkFailed : MessageBase { }
    public class CurrenlyUnavailable : MessageBase { }

	/// <summary>
	/// Sent with the text exactly as typed, spaces included, when the input window's OK button
	/// accepts an entry that is not blank.
	/// </summary>
	public class InputPopupMessage : MessageBase
	{
		public string inputText;
	}

	/// <summary>
	/// Sent as soon as a popup starts opening. It carries both the originating message and the full
	/// request.
	/// </summary>
	public class OpenedPopupMessage : MessageBase
	{
        public MessageBase m_popupMsg;
        public OpenPopupMessage m_openMsg;
	}

	/// <summary>
	/// Sent when the close tween starts. m_isClose tells which kind of button or action closed the
	/// popup.
	/// </summary>
	public class ClosingPopupMessage : MessageBase
	{
        public MessageBase m_popupMsg;
        public bool m_isClose;
	}

	/// <summary>
	/// Sent after the close tween finishes and the Popup layer has been hidden. At this point the
	/// controller can open the next request.
	/// </summary>
	public class ClosedPopupMessage : MessageBase
	{
        public MessageBase m_popupMsg;
        public bool m_isClose;
	}

	/// <summary>
	/// Lets other code close the current popup. m_isClose is passed through to the close messages,
	/// and m_immediately also discards every queued request.
	/// </summary>
	public class ClosePopupFromOutside : MessageBase
	{
        public bool m_immediately;
        public bool m_isClose;
	}

	public class ExitGamePopup : MessageBase { }

	/// <summary>
	/// SetPopupType maps these to windows. Input uses the input window, Reward and CollectionGuide
	/// share the reward window, Ok and YesNo use the modal window, and AskReviewEvent uses the
	/// review window. The remaining types use Popup_Window.
	/// </summary>
	public enum PopupType
	{
		Ok,
		YesNo,
		AlertOk,
		AlertYesNo,
		Input,
		Reward,
		CollectionGuide,
		AskReviewEvent,
		AlertOkOpenCashShop,
		TransferedAccount,
	}

    /// <summary>
    /// Carries what SetRewardPopup needs: the reward kind that selects the image widget, the index
    /// for the collection or costume description, the image name, and the main and subscript title
    /// lines.
    /// </summary>
    public class RewardPopupMessage : OpenPopupMessage
    {
        public RewardType Reward;
        public int CollectionRewardIndex;
        public string ImageName;
        public string RewardTitle;
        public string RewardTitleEng;
    }

    public class CollectionGuidePopupMessage : OpenPopupMessage
    {
    }
    
    /// <summary>
    /// Runs every frame and opens at most one queued request per frame. It does nothing at all
    /// while the mode is Title.
    /// </summary>
    public override void Update()
    {
        if (mModeController.state.Equals(ModeController.State.Title))
        {
            return;
        }

        // All three conditions are required. Opening while a popup is active or a tween is running
        // would overwrite mCurrWindow and mLastMsgInQueue for the popup still on screen.
        if (!mActiveElem && 
            !mPanelTweening &&
            mOpenRequests.Count > 0)
        {
            OpenPopup(mOpenRequests.Dequeue());
        }
    }

    /// <summary>
    /// Also returns true during the open and close tweens, because mActiveElem is cleared only
    /// after the close tween ends, or earlier by ClosePopupFromOutside.
    /// </summary>
    public bool IsPopupOpen()
    {
        return mActiveElem;
    }

	/// <summary>
	/// Fills the text or reward parts for the request's type, activates the matching window and
	/// buttons, marks the popup active and starts the open tween. For a Reward type the request
	/// must be a RewardPopupMessage: the 'as' cast yields null otherwise, and SetRewardPopup would
	/// then fail on its first field read.
	/// </summary>
	protected void OpenPopup(OpenPopupMessage msg)
	{
		if (msg.Type == PopupType.Reward)
		{
            var rewardMsg = msg as RewardPopupMessage;
            SetRewardPopup(rewardMsg);
        }
        else if (msg.Type == PopupType.CollectionGuide)
        {
            SetCollectionGuidePopup();
		}
        else if (msg.Type == PopupType.Ok || 
                 msg.Type == PopupType.YesNo)
        {
            mModalMsgDescription.text = msg.MsgDescription;
        }
        else if (msg.Type == PopupType.AskReviewEvent)
        {
            mReviewEventMsgDescription.text = msg.MsgDescription;
        }
        else if (msg.Type == PopupType.Input)
        {
            mInputErrorMsgDescription.text = msg.MsgDescription;
        }

        else
        {
            // The remaining types all use Popup_Window. Only AlertYesNo and TransferedAccount show
            // Yes and No buttons, so only they rewrite those labels. TransferedAccount sets its
            // subscript labels to empty strings.
            mMsgDescription.text = msg.MsgDescription;

            if (msg.Type == PopupType.AlertYesNo)
            {
                var tagSubscript = Localization.Subscript;
                mYesButtonText.text = Model.Localization.Format(52781165u);
                mYesButtonTextEng.text = Model.Localization.Format(tagSubscript, 87751u);
                mNoButtonText.text = Model.Localization.Format(50706772u);
                mNoButtonTextEng.text = Model.Localization.Format(tagSubscript, 2497u); 
            }
            else if (msg.Type == PopupType.TransferedAccount)
            {
                mYesButtonText.text = Model.Localization.Format(653963903u);
                mYesButtonTextEng.text = string.Empty;
                mNoButtonText.text = Model.Localization.Format(2424365401u);
                mNoButtonTextEng.text = string.Empty;
            }
        }

        // Stored before the OpenedPopupMessage is sent, which reads its Subject. A request with a
        // null Msg would fail there, after the window is already shown.
        mLastMsgInQueue = msg.Msg;
		SetPopupType(msg.Type);
		// Set before the tween starts so that Update cannot dequeue another request in the
		// meantime.
		mActiveElem = true;
        UIELayerManager.SetVisible("Popup", true);
		BeginPanelInnerTween();
        GameSystem.MessageQueue.Enqueue(new OpenedPopupMessage{m_popupMsg = msg.Msg, m_openMsg = msg}, mLastMsgInQueue.Subject);
	}

    /// <summary>
    /// Shows only the guide title in the reward window. It hides every reward-specific part, since
    /// a previous SetRewardPopup may have left some of them active.
    /// </summary>
    private void SetCollectionGuidePopup()
    {
        mCollectionGuideTitle.gameObject.SetActive(true);
        mRewardTitleItem.SetActive(false);
        mRewardDesctiption.gameObject.SetActive(false);
        mRewardItemImage.gameObject.SetActive(false);
        mRewardCollectionImage.gameObject.SetActive(false);
        mRewardCostunmeImage.gameObject.SetActive(false);
        mRewardStampImage.gameObject.SetActive(false);
        mRewardCollectionDesc.SetActive(false);
        mRewardCostumeDesc.SetActive(false);
    }

    /// <summary>
    /// Fills the reward window for one reward kind. The visibility flags enable exactly the image
    /// and description objects for that kind; the switch then sets the image and fills any
    /// collection or costume details.
    /// </summary>
    private void SetRewardPopup(RewardPopupMessage msg)
    {
        mCollectionGuideTitle.gameObject.SetActive(false);
        mRewardTitleItem.SetActive(true);
        mRewardTitleKoText.text = msg.RewardTitle;
        mRewardTitleEnText.text = msg.RewardTitleEng;
        // Places the subscript title 4 units after the printed end of the main title. For example,
        // a main title starting at x = 10 with a printed width of 120 puts the subscript title at
        // x = 134.
        Vector2 koTextSize = mRewardTitleKoText.printedSize;
        float koTextStartPos = mRewardTitleKoText.cachedTransform.localPosition.x;
        Vector3 endPos = mRewardTitleEnText.cachedTransform.localPosition;
        endPos.x = koTextStartPos + koTextSize.x + 4;
        mRewardTitleEnText.cachedTransform.localPosition = endPos;
        
        mRewardDesctiption.gameObject.SetActive(true);
        mRewardDesctiption.text = msg.MsgDescription;

        var rewardType = msg.Reward;
        // Item, Mileage and Cash share one sprite widget and differ only in sprite name. Mileage
        // and Cash use fixed sprite names rather than msg.ImageName.
        mRewardItemImage.gameObject.SetActive(rewardType == RewardType.Item || rewardType == RewardType.Mileage || rewardType == RewardType.Cash);
        mRewardCollectionImage.gameObject.SetActive(rewardType == RewardType.Collection);
        mRewardCostunmeImage.gameObject.SetActive(rewardType == RewardType.Nana || rewardType == RewardType.NanaUnlock);
        mRewardStampImage.gameObject.SetActive(rewardType == RewardType.Stamp);
        mRewardCollectionDesc.SetActive(rewardType == RewardType.Collection);
		mRewardCostumeDesc.SetActive(rewardType == RewardType.Nana || rewardType == RewardType.NanaUnlock);

        switch (rewardType)
        {
            case RewardType.Item:
				mRewardItemImage.spriteName = msg.ImageName;
                break;
            case RewardType.Collection:
                mRewardCollectionImage.spriteName = msg.ImageName;
				CollectionInfoUIController.FillCollectionDesc(CollectionInfoUIController.CollectionType.Souvenir, msg.CollectionRewardIndex, mRewardCollectionDesc);
                break;
            case RewardType.Nana:
            case RewardType.NanaUnlock:
				// If no texture is found, the costume image is hidden but the costume description
				// is still filled. The "PopupUI" tag is the one whose cache
				// OnFinishPanelOuterTween removes.
				var texture = mBackgroundController.GetCostumeTexture(msg.ImageName, "PopupUI");
				if (!texture)
				{
					mRewardCostunmeImage.gameObject.SetActive(false);
				}
				else
				{
					mRewardCostunmeImage.mainTexture = texture;
				}
				
				CollectionInfoUIController.FillCollectionDesc(CollectionInfoUIController.CollectionType.Costume, msg.CollectionRewardIndex, mRewardCostumeDesc);

                // A NanaUnlock reward shows the costume dimmed with CostumeDisabledColor, while an
                // owned Nana reward is shown at full white.
                mRewardCostunmeImage.color = (rewardType == RewardType.Nana)
                                             ? Color.white
                                             : CostumeDisabledColor;
                break;
            case RewardType.Mileage:
                mRewardItemImage.spriteName = "ItemIcon_Mileage";
                break;
            case RewardType.Cash:
				mRewardItemImage.spriteName = "gem1";
                break;
            case RewardType.Stamp:
                // Stamp rewards ignore msg.ImageName and pick one of the sprites at random.
                SetRandomStamp();
                break;
        }
    }

	/// <summary>
	/// Does not check whether a popup is open or a tween is running; callers must guard this
	/// themselves. Escape, the background handler and ClosePopupFromOutside each do.
	/// </summary>
	protected void ClosePopup(bool isClose)
	{
		mIsClose = isClose;
		BeginPanelOuterTween();
	}

	/// <summary>
	/// Shows the InputBlock layer while the window pops in. The finish callback is added with
	/// oneShot set to true, so it fires once and is then removed from the tween.
	/// </summary>
	private void BeginPanelInnerTween()
	{
		MasterAudio.PlaySound("Notice");
		UIELayerManager.SetVisible("InputBlock", true);
        var tween = TweenMaker.PopInner(mCurrWindow, DURATION_TWEEN_IN);
        EventDelegate.Add(tween.onFinished, OnFinishPanelInnerTween, true);
		mPanelTweening = true;
	}

	/// <summary>
	/// Ends the open phase. Input is re-enabled, and Update can proceed once the popup itself
	/// closes.
	/// </summary>
	private void OnFinishPanelInnerTween()
    {
        UIELayerManager.SetVisible("InputBlock", false);
		mPanelTweening = false;
    }

	/// <summary>
	/// Starts the close tween and sends ClosingPopupMessage right away, before the window has
	/// finished animating out. mLastMsgInQueue must still be set here because its Subject addresses
	/// the message.
	/// </summary>
	private void BeginPanelOuterTween()
	{
        UIELayerManager.SetVisible("InputBlock", true);
        var tween = TweenMaker.PopOuter(mCurrWindow, DURATION_TWEEN_OUT);
        EventDelegate.Add(tween.onFinished, OnFinishPanelOuterTween, true);
		ClosingPopupMessage closingMsg = new ClosingPopupMessage();
		closingMsg.m_popupMsg = mLastMsgInQueue;
		closingMsg.m_isClose = mIsClose;
		GameSystem.MessageQueue.Enqueue(closingMsg, mLastMsgInQueue.Subject);
		mPanelTweening = true;
	}

	/// <summary>
	/// Ends a close. It hides both layers, frees the costume texture if the reward window was
	/// shown, and sends ClosedPopupMessage.
	/// </summary>
	private void OnFinishPanelOuterTween()
	{
        UIELayerManager.SetVisible("InputBlock", false);
        UIELayerManager.SetVisible("Popup", false);
        if (mCurrWindow == mRewardWindow)
        {
			mRewardCostunmeImage.mainTexture = null;
            mBackgroundController.RemoveCachedCostumes("PopupUI");
        }
        
        // The message is sent before mLastMsgInQueue is nulled, because its Subject is needed for
        // routing.
        var deactiveMsg = new ClosedPopupMessage();
		deactiveMsg.m_popupMsg = mLastMsgInQueue;
		deactiveMsg.m_isClose = mIsClose;
		GameSystem.MessageQueue.Enqueue(deactiveMsg, mLastMsgInQueue.Subject);

		mLastMsgInQueue = null;
		// These flags are cleared last, so the next queued request can open on the following
		// Update.
		mActiveElem = false;
		mPanelTweening = false;
	}

	/// <summary>
	/// Activates exactly one window for each PopupType: every member of the enum falls into one
	/// SetActive condition and one switch branch. It then records that window in mCurrWindow.
	/// </summary>
	private void SetPopupType(PopupType type)
	{
        mInputWindow.SetActive(type == PopupType.Input);
        mRewardWindow.SetActive(type == PopupType.Reward || type == PopupType.CollectionGuide);
        mWindow.SetActive(type == PopupType.AlertOk || type == PopupType.AlertYesNo || type == PopupType.AlertOkOpenCashShop || type == PopupType.TransferedAccount);
        mModalWindow.SetActive(type == PopupType.Ok || type == PopupType.YesNo);
        mReviewEventWindow.SetActive(type == PopupType.AskReviewEvent);

		switch (type)
		{
		    case PopupType.Input:
		        mCurrWindow = mInputWindow;
		        break;
            case PopupType.Reward:
                mCurrWindow = mRewardWindow;
                break;
            case PopupType.CollectionGuide:
                mCurrWindow = mRewardWindow;
                break;
            case PopupType.Ok:
            case PopupType.YesNo:
                mCurrWindow = mModalWindow;
		        break;
            case PopupType.AskReviewEvent:
                mCurrWindow = mReviewEventWindow;
                break;
		    // This branch covers AlertOk, AlertYesNo, AlertOkOpenCashShop and TransferedAccount,
		    // matching the Popup_Window condition above.
		    default:
		        mCurrWindow = mWindow;
		        break;
		}

		ActivePopupObjects(type);
	}

	/// <summary>
	/// 팝업 타입에 맞게 버튼을 활성화 한다. 모든 오브젝트가 각 타입별 오브젝트를 포함하기 때문에 초기화를 해준다.
	/// </summary>
	private void ActivePopupObjects(PopupType type)
	{
        // For Input, Reward, CollectionGuide and AskReviewEvent, each button listed here ends up
        // inactive.
        mOkButton.gameObject.SetActive(type == PopupType.AlertOk);
        mOkOpenCashShopButton.gameObject.SetActive(type == PopupType.AlertOkOpenCashShop);
        mYesButton.gameObject.SetActive(type == PopupType.AlertYesNo || type == PopupType.TransferedAccount);
        mNoButton.gameObject.SetActive(type == PopupType.AlertYesNo || type == PopupType.TransferedAccount);
        mModalOkButton.gameObject.SetActive(type == PopupType.Ok);
        mModalYesButton.gameObject.SetActive(type == PopupType.YesNo);
        mModalNoButton.gameObject.SetActive(type == PopupType.YesNo);
	}

	/// <summary>
	/// Picks a random stamp sprite, lets RandomStampMaker adjust the sprite widget, and then
	/// resizes the sprite to its pixel size with MakePixelPerfect.
	/// </summary>
	private void SetRandomStamp()
	{
        mRewardStampImage.spriteName = string.Format(FAIL_STAMP_NAME, UnityEngine.Random.Range(0, IMMIGRATION_COUNT) + 1);
        RandomStampMaker.instance.ApplyRandomStamp(mRewardStampImage);
        mRewardStampImage.MakePixelPerfect();
    }
    
    /// <summary>
    /// Wraps a description, a type and the originating message in an OpenPopupMessage. By default
    /// the request is queued for Update.
    /// </summary>
    private void RegisterPopup(PopupType type, string msg, MessageBase next, bool forceOpen = false)
    {
        OpenPopupMessage msgOpen = new OpenPopupMessage();
        msgOpen.MsgDescription = msg;
        msgOpen.Type = type;
        msgOpen.Msg = next;

        // forceOpen skips the queue and every check in Update. The popup opens even in Title mode
        // or over one already shown, replacing mCurrWindow and mLastMsgInQueue.
        if (forceOpen)
        {
            OpenPopup(msgOpen);
        }
        else
        {
            mOpenRequests.Enqueue(msgOpen);
        }
    }

    #region UI Event

    /// <summary>
    /// Confirming buttons close with isClose true. The No and Exit buttons below pass false.
    /// </summary>
    [Handler("Popup_Panel/Ok_Button")]
    private void Handler_OkButton(UIEEventDispatcher.Clicked msg)
    {
        MasterAudio.PlaySound("ButtonPressed");
        ClosePopup(true);
	}

	[Handler("Popup_Panel/Ok_OpenCashShop_Button")]
	private void Handler_OkOpenCashShopButton(UIEEventDispatcher.Clicked msg)
	{
		MasterAudio.PlaySound("ButtonPressed");
		ClosePopup(true);
	}

	/// <summary>
	/// Sends the typed text to the requester but leaves the window open. Closing it is up to the
	/// receiver, for example through ClosePopupFromOutside.
	/// </summary>
	[Handler("Popup_Panel/Input_Ok_Button")]
	private void Handler_InputOkButton(UIEEventDispatcher.Clicked msg)
	{
		var inputText = mInputTextField.value;

		if (string.IsNullOrEmpty(inputText))
		{
			return;
		}

		// Only space characters are stripped for this check. "   " clears the field and sends
		// nothing, while "a b" passes and is sent unchanged as "a b".
		var tmpInput = inputText.Replace(" ", string.Empty);
		if (tmpInput.Length == 0)
		{
			mInputTextField.value = string.Empty;
			return;
		}

		InputPopupMessage newMsg = new InputPopupMessage();
		newMsg.inputText = inputText;

		MasterAudio.PlaySound("ButtonPressed");
		GameSystem.MessageQueue.Enqueue(newMsg, mLastMsgInQueue.Subject);
	}

	[Handler("Popup_Panel/Yes_Button")]
	private void Handler_YesButton(UIEEventDispatcher.Clicked msg)
	{
        MasterAudio.PlaySound("ButtonPressed");
        ClosePopup(true);
	}

	[Handler("Popup_Panel/No_Button")]
	private void Handler_NoButton(UIEEventDispatcher.Clicked msg)
    {
        MasterAudio.PlaySound("Popup_Closed");
		ClosePopup(false);
	}

	[Handler("Popup_Panel/Exit_Button")]
	private void Handler_ExitButton(UIEEventDispatcher.Clicked msg)
	{
		MasterAudio.PlaySound("Popup_Closed");
		ClosePopup(false);
	}

	[Handler("Popup_Panel/Get_Ok_Button")]
	private void Handler_GetOkButton(UIEEventDispatcher.Clicked msg)
    {
        MasterAudio.PlaySound("ButtonPressed");
		ClosePopup(true);
	}

	[Handler("Popup_Panel/Get_Exit_Button")]
	private void Handler_GetExitButton(UIEEventDispatcher.Clicked msg)
	{
		MasterAudio.PlaySound("Popup_Closed");
        ClosePopup(false);
	}

	/// <summary>
	/// Runs with Early priority. While a popup is open it returns true and so claims the key, even
	/// when nothing closes because a tween is running or the window is neither the input window nor
	/// the reward window.
	/// </summary>
	[Handler(KeyCode.Escape, HandlerPriority.Early)]
    public bool Handler_KeyPressed_Down_Escape(InputModule.KeyDowned msg)
    {
        if (IsPopupOpen())
        {
			if (mPanelTweening == false)
			{
				if (mCurrWindow == mInputWindow ||
					mCurrWindow == mRewardWindow)
				{
					ClosePopup(false);
				}
            }
			return true;
        }
        return false;
    }
	
	/// <summary>
	/// Applies the same rules as Escape: only the input and reward windows close on a background
	/// click, and not while a tween is running.
	/// </summary>
	[Handler("Popup/Background_Input")]
	public void Handler_Background_Input(UIEEventDispatcher.Clicked msg)
	{
		if (IsPopupOpen())
		{
			if (mPanelTweening == false)
			{
				if (mCurrWindow == mInputWindow ||
					mCurrWindow == mRewardWindow)
				{
					ClosePopup(false);
				}
			}
		}
	}
	#endregion UI Event

	#region Popup Message

	/// <summary>
	/// Ignored when no popup is active. mActiveElem is cleared before the close tween, so
	/// IsPopupOpen returns false at once. Update still waits, because BeginPanelOuterTween sets
	/// mPanelTweening.
	/// </summary>
	[Handler]
	private void Handler_ClosePopupFromOutside(ClosePopupFromOutside msg)
	{
		if (mActiveElem == false)
		{
			return;
		}
		mActiveElem = false;

		ClosePopup(msg.m_isClose);

	    if (msg.m_immediately)
	    {
			// Only pending requests are dropped; the current popup still finishes its close tween.
			mOpenRequests.Clear();
	    }
	}

	/// <summary>
	/// 로그인 상태가 아님
	/// </summary>	
	[Handler]
    private void Handler_NotLoggedIn(NotLoggedIn msg)
	{
        // Fixed-text alert. The originating message is kept as Msg so that the close messages go
        // back to its Subject.
        var text = Model.Localization.Format(3250219575u);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }

	/// <summary>
	/// 알림 : 네트워크 연결 실패
	/// </summary>
	[Handler]
    private void Handler_Network_Failed(NetworkFailed msg)
	{
        var text = Model.Localization.Format(695984240u);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }

	/// <summary>
	/// 서비스 종료 됨
	/// </summary>
	[Handler]
    private void Handler_Currently_Unavailable(CurrenlyUnavailable msg)
	{
        var text = Model.Localization.Format(726927545u);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }

	/// <summary>
	/// 친구 목록 : 닉네임 불러오고 됐고, 1회만 물어 봄
	/// </summary>
	[Handler]
    private void Handler_SendTicketUIController_SetMyNamePopup(SendTicketUIController.SetMyNamePopup msg)
	{
        var text = Model.Localization.Format(2004142850u);
        RegisterPopup(PopupType.Input, text, msg);
    }

    /// <summary>
    /// 메인맵 : 대화창 열었으나 회원 정보가 없음(귀찮음)
    /// </summary>
    [Handler]
    private void Handler_MapHudController(MapHudController.NickNameReminder msg)
	{
        var text = Model.Localization.Format(3802353709u);
        RegisterPopup(PopupType.Ok, text, msg);
    }

    /// <summary>
    /// 메인맵 : 준비중인 스테이지 클릭시 나옴
    /// </summary>
    [Handler]
    private void Handler_MapUIController_DisabledStageClied(MapUIController.DisabledStageClicked msg)
    {
        // The sender supplies already formatted text, so no localization lookup happens here.
        RegisterPopup(PopupType.AlertOk, msg.FormattedText, msg);
    }

    /// <summary>
    /// 친구 목록 : SNS와 연결 되지 않음
    /// </summary>
    [Handler]
    private void Handler_FriendUIController_IsNullInputMyNamePopup(FriendUIController.IsNullInputMyNamePopup msg)
    {
        var text = Model.Localization.Format(2648099520u);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }
    
    /// <summary>
    /// 친구 목록 : 추가된 친구가 없음
    /// </summary>
    [Handler]
    private void Handler_FriendUIController_NoFriendNamePopup(FriendUIController.NoFriendNamePopup msg)
    {
        var text = Model.Localization.Format(714310291u);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }

	/// <summary>
	/// 이미 친구추가 된 유저가 있음
    /// {name}님은 이미 친구입니다.
	/// </summary>
	[Handler]
	private void Handler_FriendUIController_IsExistMyFriendPopup(FriendUIController.IsExistMyFriendPopup msg)
	{
        // The nickname from the message is inserted into the localized template.
        var text = Model.Localization.Format(1221642093u, msg._sNickname);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }

	/// <summary>
	/// 내 이름을 보냄
	/// </summary>
	[Handler]
    private void Handler_FriendUIController_IsFriendNameIsMePopup(FriendUIController.IsFriendNameIsMePopup msg)
	{
        var text = Model.Localization.Format(1405782306u);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }

	/// <summary>
	/// 보낼 티켓도 없고, 받을 티켓도 없음
	/// </summary>
	[Handler]
    private void Handler_TicketUIController_NoTicketCountPopup(MailUIController.NoMessagePopup msg)
    {
        var text = Model.Localization.Format(1742773814u);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }

	[Handler]
    private void Handler_TicketUIController_IsTakeMessagesPopup(MailUIController.IsTakeMessagesPopup msg)
    {
        // A yes/no question that includes msg.takeCount in its text.
        var text = Model.Localization.Format(1433530136u, msg.takeCount);
        RegisterPopup(PopupType.AlertYesNo, text, msg);
    }
	
	/// <summary>
	/// 메일함 : 응답 실패
	/// </summary>
	[Handler]
	private void Handler_MailUIController_UseMessageNetworkError(MailUIController.UseMessageNetworkError msg)
	{
		var text = Model.Localization.Format(695984240u);
		RegisterPopup(PopupType.AlertOk, text, msg);
	}

	/// <summary>
	/// 응답 유효시간 아님
	/// </summary>	
	[Handler]
    private void Handler_SendTicketUIController_IsNotValidGiveTimePopup(SendTicketUIController.IsNotValidGiveTimePopup msg)
	{
        // msg.restTime is inserted into the text.
        var text = Model.Localization.Format(2599444562u, msg.restTime);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }    

    /// <summary>
    /// 캐시 상점 구입 문의
    /// </summary>
    [Handler]
    private void Handler_PurchaseItemUIController_PurchaseItem(PurchaseItemUIController.IsPurchaseItemPopup msg)
    {
        // Unknown product ids produce no popup at all.
        if (!Model.ShopInfo.itemInfoMap.ContainsKey(msg.message))
            return;
        
        string productName = Model.ShopInfo.itemInfoMap[msg.message].name;
        string popupMsg = Model.Localization.Format(3338090930u, productName);
        RegisterPopup(PopupType.AlertYesNo, popupMsg, msg);
    }
	
	/// <summary>
	/// 캐시 상점 : 구매 완료됨
	/// </summary>
    [Handler]
    private void Handler_PurchaseItemUIController_FinishPurchaseCash(PurchaseItemUIController.FinishPurchaseCashPopup msg)
    {
        // Chooses text and type from msg.purchaseCode. Success and DuplicateReceipt use the modal
        // Ok window, and other codes use an AlertOk. msg.productId must be a key of itemInfoMap,
        // because the indexer throws otherwise.
        string popupMsg = string.Empty;
        var type = PopupType.AlertOk;

		var productName = Model.ShopInfo.itemInfoMap[msg.productId].name;
        switch (msg.purchaseCode)
        {
			case PurchaseCode.Success:
				popupMsg = Model.Localization.Format(1163528349u, productName);
				type = PopupType.Ok;
				break;
            case PurchaseCode.DuplicateReceipt:
                popupMsg = Model.Localization.Format(2855073042u);
                type = PopupType.Ok;
                break;
			case PurchaseCode.PurchaseError:
				popupMsg = Model.Localization.Format(1404971595u, productName);
				break;
			default:
				popupMsg = Model.Localization.Format(708414979u, productName);
				type = PopupType.AlertOk;
				break;
        }
        
        RegisterPopup(type, popupMsg, msg);
        // The sound follows msg.success, not purchaseCode, and it plays as soon as the popup is
        // queued, not when it opens.
        if (msg.success)
        {
			MasterAudio.PlaySound("Purchase_Success");
        }
    }

	/// <summary>
	/// 아이템 상점 : 구매 완료됨
	/// </summary>
    [Handler]
    private void Handler_PurchaseItemUIController_FinishPurchaseItem(PurchaseItemUIController.FinishPurchaseItemPopup msg)
    {
        // Success shows the modal Ok window. An illegal purchase reports the missing amount of
        // currency, and any other failure shows a generic alert. msg.message must be a key of
        // itemInfoMap.
        string popupMsg;
        var type = PopupType.AlertOk;

		var productName = Model.ShopInfo.itemInfoMap[msg.message].name;

		if (msg.success)
        {
            popupMsg = Model.Localization.Format(1163528349u, productName);
            type = PopupType.Ok;
        }
		else if (msg.illegal)
		{
			var needValue = Model.ShopInfo.itemInfoMap[msg.message];
			var needPrice = (int)needValue.price;
			if (needValue.type == "permit")
			{
				// A permit's price is not the table price; it is looked up for the stage before
				// NextStage.
				needPrice = Model.ShopInfo.GetPermitPrice(Model.GameInfo.NextStage - 1);
			}
			
			if (needValue.currency == "mileage")
			{
				// The shortfall is the price minus the player's mileage. For example, a price of
				// 500 with 320 mileage shows 180.
				popupMsg = Model.Localization.Format(1687629945u, productName, needPrice - Model.GameInfo.Mileage);
				type = PopupType.AlertOk;
			}
			else
			{
				// The currency is gems here, so the alert gets the OpenCashShop button. A price of
				// 300 with 120 gems shows 180.
				popupMsg = Model.Localization.Format(760003034u, productName, needPrice - Model.GameInfo.gem);
				type = PopupType.AlertOkOpenCashShop;
			}
		}
		else
		{
			popupMsg = Model.Localization.Format(708414979u, productName);
			type = PopupType.AlertOk;
		}
        
        RegisterPopup(type, popupMsg, msg);
        if (msg.success)
        {
			MasterAudio.PlaySound("Purchase_Success");
        }
    }
	
	/// <summary>
	/// 아이템 상점에서 하트 구매
	/// </summary>
	[Handler]
    private void Handler_PurchaseItemUIController_FinishPurchaseHeart(PurchaseItemUIController.FinishPurchaseHeartPopup msg)
    {
        // A successful heart purchase shows the modal Ok window. When msg.full is set, the text
        // reports the gem shortfall for the heart product from FindByType and offers the cash shop
        // button. Any other failure gets a plain alert.
        string popupMsg = string.Empty;
        var type = PopupType.AlertOk;

		if (msg.success)
        {
            popupMsg = Model.Localization.Format(3898970900u);
            type = PopupType.Ok;
        }
        else if (msg.full)
        {
			var needValue = Model.ShopInfo.FindByType("heart");
			popupMsg = Model.Localization.Format(1858874680u, (int)needValue.price - Model.GameInfo.gem);
			type = PopupType.AlertOkOpenCashShop;
        }
		else
		{
			popupMsg = Model.Localization.Format(2543158578u);	
			type = PopupType.AlertOk;
		}
        
        RegisterPopup(type, popupMsg, msg);
        if (msg.success)
        {
			MasterAudio.PlaySound("Purchase_Success");
        }
    }
	
	/// <summary>
	/// 스테이지 선택 UI : 아이템 장착에 실패함
	/// </summary>
	[Handler]
    private void Handler_SelectStageUIContrller_FailedUseItem(SelectStageUIController.FailedUseItemPopup msg)
    {
        var text = Model.Localization.Format(987242212u);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }
    
    /// <summary>
    /// 메인 맵 UI : 페이스북 로그인 실패
    /// </summary>
    [Handler]
    private void Handler_MapUIController_FBLoginFailedPopup(MapHudController.FailedFBLoginPopup msg)
    {
        var text = Model.Localization.Format(3328089955u);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }
    
    /// <summary>
    /// 메인 맵 UI : 대화창 열었으나 페이스북 로그인이 안됨
    /// </summary>
    [Handler]
    private void Handler_MapUIController_SetMyNamePopup(MapHudController.SetMyNamePopup msg)
	{
        var text = Model.Localization.Format(3947408346u);
        RegisterPopup(PopupType.AlertOk, text, msg);
    }

	/// <summary>
	/// SNS 연결 힐제를 물어봄
	/// </summary>
	[Handler]
	private void Handler_SNSController_AskUnlinkPopup(SNSController.AskUnlinkPopup msg)
	{
        string popupMsg = string.Empty;
        // Facebook gets its own text, and every other SNS type shares one text.
        if (msg.snsType == SNSController.SNS.Facebook)
        {
            popupMsg = Model.Localization.Format(1000741447u);
        }
        else
        {
            popupMsg = Model.Localization.Format(1255541907u);
        }
        RegisterPopup(PopupType.AlertYesNo, popupMsg, msg);
	}

	/// <summary>
	/// 재접속 시 하트 수령하지 않음 SNS 연결 해제를 물어봄
	/// </summary>
	[Handler]
	private void Handler_SNSUIController_AskDontShowAgain(SNSUIController.AskDontShowAgain msg)
	{
	    var popupMsg = Model.Localization.Format(2601311361u);
        RegisterPopup(PopupType.AlertYesNo, popupMsg, msg);
	}

	/// <summary>
	/// 게임 종료 팝업
	/// </summary>
	[Handler]
	private void Handler_ExitGamePopup(ExitGamePopup msg)
    {
        // Nothing is shown while the popup panel's GameObject is active, so an exit prompt never
        // stacks on another popup.
        if (mPopupPanel.gameObject.activeSelf)
        {
            return;
        }

        var popupMsg = Model.Localization.Format(136485655u);
        RegisterPopup(PopupType.AlertYesNo, popupMsg, msg);
    }

	/// <summary>
	/// 계정 삭제 성공 (드랍 성공)
	/// </summary>
	[Handler]
	private void Handler_AccountDeleted_Popup(AccountDropUIController.AccountDroppedPopup msg)
	{
        var popupMsg = Model.Localization.Format(914394129u);
        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
	}

	/// <summary>
	/// 계정 삭제 성공 (드랍 실패)
	/// </summary>
	[Handler]
	private void Handler_AccountNotDropped_Popup(AccountDropUIController.AccountNotDroppedPopup msg)
	{
        var popupMsg = Model.Localization.Format(2887912229u);
        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
	}

	/// <summary>
	/// 계정이 정지되었습니다.
	/// </summary>
	[Handler]
	private void Handler_AccountBlocked_Popup(LoginController.AccountBlocked msg)
	{
	    // MyId must have at least 9 characters, or Substring throws. For example, "123456789"
	    // becomes "123,456,789"; any characters after the ninth are dropped.
	    var id = Model.UserInfo.MyId;
	    var pfid = id.Substring(0, 3) + ',' + id.Substring(3, 3) + ',' + id.Substring(6, 3);

        var reason = Model.Localization.Format(1976641394u, pfid, msg.m_reason);
        // Forced open, so this alert appears immediately instead of waiting behind queued popups.
        RegisterPopup(PopupType.AlertOk, reason, msg, true);
	}
	
	/// <summary>
	/// 계정이 정지라고 판단됨.
	/// </summary>
	[Handler]
	private void Handler_SyncController_NotSyncedForIdle(SyncController.NotSyncedForIdleMsg msg)
	{
		// Cheated always produces an alert. Failed produces one only when LocaleConfig.IsDebugMenu
		// is set, and every other error shows nothing.
		if (msg.Error == SyncController.SyncError.Cheated)
		{
            var reason = Model.Localization.Format(2261633688u);
            RegisterPopup(PopupType.AlertOk, reason, msg);
		}
		else if (LocaleConfig.IsDebugMenu && 
			     msg.Error == SyncController.SyncError.Failed)
		{
            var reason = Model.Localization.Format(695984240u);
            RegisterPopup(PopupType.AlertOk, reason, msg);
		}
	}
	
	/// <summary>
	/// 버전이 낮음
	/// </summary>
	[Handler]
	private void Handler_LowVersion_Popup(LoginController.LowVersion msg)
	{
        var text = Model.Localization.Format(4214721040u);
        // Forced open, so it appears even in Title mode, where Update would leave the queue
        // untouched.
        RegisterPopup(PopupType.AlertOk, text, msg, true);
	}

	/// <summary>
	/// 입력한 메일이 틀림 메시지
	/// </summary>
	[Handler]
	private void Handler_AccountDropUI_WrongInputtedPopup(AccountDropUIController.WrongInputtedPopup msg)
	{
        var reason = Model.Localization.Format(4011245493u);
        RegisterPopup(PopupType.AlertOk, reason, msg);
	}

	/// <summary>
	/// 연동 해제를 물음.
	/// </summary>
	[Handler]
	private void Handler_SettingUIController_AskDropOutAccountPopup(SettingUIController.AskDropOutAccountPopup msg)
	{
        var popupMsg = Model.Localization.Format(3702389604u);
        RegisterPopup(PopupType.AlertYesNo, popupMsg, msg);
	}

	/// <summary>
	/// 업데이트 필요 팝업
	/// </summary>
	[Handler]
	private void Handler_WaterTossController_AskRestartPopu(WaterTossController.AskRestartPopup msg)
	{
        var popupMsg = Model.Localization.Format(3579065798u);
        RegisterPopup(PopupType.AlertYesNo, popupMsg, msg);
	}

	/// <summary>
	/// 점검중 팝업
	/// </summary>
	[Handler]
	private void Handler_ParseController_ServerMaintenanced(LoginController.ServerMaintenanced msg)
	{        
        var popupMsg = Model.Localization.Format(3572381052u);
        // Maintenance notice, forced open so it is not held back by the Title-mode check.
        RegisterPopup(PopupType.AlertOk, popupMsg, msg, true);
	}

	/// <summary>
	/// 캐시 상점을 사용할 수 없음 팝업
	/// </summary>
	[Handler]
	private void Handler_PurchaseItemUIController_CannotUseShopPopup(PurchaseItemUIController.CannotUseShopPopup msg)
	{        
        var popupMsg = Model.Localization.Format(596766675u);
        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
	}

	/// <summary>
	/// 로그인 되어 있지 않아서 메시지를 못 보냄
	/// </summary>
	[Handler]
	private void Handler_MapUIController_NotLoggedWhenTicketPopup(MapUIController.NotLoggedWhenTicketPopup msg)
	{
        var popupMsg = Model.Localization.Format(1391884821u);
        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
	}

	/// <summary>
	/// 리뷰 이벤트 팝업
	/// </summary>
	[Handler]
	private void Handler_ReviewEventController_AskReviewEventPopup(ReviewEventController.AskReviewEventPopup msg)
	{
	    string popupMsg;
        // The text depends on whether LocaleConfig.IsKRLocale is set; the result opens in the
        // dedicated review window.
        if (LocaleConfig.IsKRLocale)
        {
            popupMsg = Model.Localization.Format(2185990213u);    
        }
        else
        {
            popupMsg = Model.Localization.Format(1977608581u);
        }

        RegisterPopup(PopupType.AskReviewEvent, popupMsg, msg);
    }

	/// <summary>
	/// 리뷰 이벤트 보상 성공 팝업
	/// </summary>
	[Handler]
	private void Handler_ReviewEventController_SuccessEventPopup(ReviewEventController.SuccessEventPopup msg)
	{
        var popupMsg = Model.Localization.Format(652540945u, msg.totalCount);
        RegisterPopup(PopupType.Ok, popupMsg, msg);
	}

	/// <summary>
	/// 리뷰 이벤트에서 이미 이벤트 보상을 받은 유저입니다. 팝업
	/// </summary>
	[Handler]
	private void Handler_ReviewEventController_DuplicatedRewardPopup(ReviewEventController.DuplicatedRewardPopup msg)
	{
        var popupMsg = Model.Localization.Format(3739634967u);
        RegisterPopup(PopupType.Ok, popupMsg, msg);
	}

	/// <summary>
	/// 친구 닉네임 해시로 친구를 제거하시겠습니까?
	/// </summary>
	[Handler]
	private void Handler_FriendUIController_AskRemoveFriend(FriendUIController.AskRemoveFriendPopup msg)
	{
        // The friend's DisplayName is inserted into the question.
        var popupMsg = Model.Localization.Format(2754099304u, msg._friend.DisplayName);
        RegisterPopup(PopupType.AlertYesNo, popupMsg, msg);
	}

	/// <summary>
	/// 친구 요청 결과
	/// </summary>
	[Handler]
	private void Handler_Cloud_AddFriend(Cloud.AddFriend.Response msg)
	{
        // Success, meaning no error and response >= 0, shows nothing. Codes -1 to -3 each map to a
        // text, and a transport error maps to a generic one. Any other negative code leaves
        // popupMsg empty, and an alert with blank text is still queued.
        var popupMsg = string.Empty;
        if (msg.hasNoError && 
            msg.response >= 0)
        {
            return;
        }

        if (msg.hasNoError)
        {
            switch (msg.response)
            {
                case -1:
                    popupMsg = Model.Localization.Format(1892285977u);
                    break;
                case -2:
                    popupMsg = Model.Localization.Format(2510190030u);
                    break;
                case -3:
                    popupMsg = Model.Localization.Format(210152940u);
                    break;
            }
        }
        else
        {
            popupMsg = Model.Localization.Format(1820482459u);
        }
        
        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
	}

	/// <summary>
	/// 닉네임 변경 요청 결과
	/// </summary>
	[Handler]
	private void Handler_Cloud_ChangeNickname(Cloud.ChangeNickname.Response msg)
	{
        var popupMsg = string.Empty;
        if (msg.hasNoError && 
            msg.response >= 0)
        {
            return;
        }

        // Only -1 has a text. Other negative responses queue an alert with an empty string.
        if (msg.hasNoError)
        {
            if (msg.response == -1)
            {
                popupMsg = Model.Localization.Format(3063039954u);
            }
        }
        else
        {
            popupMsg = Model.Localization.Format(18384675u);   
        }

        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
	}
	
	/// <summary>
	/// iOS 버전이 낮아서 스크린샷 인스턴트 사용 불가
	/// </summary>
	[Handler]
	private void Handler_NativeCall_CannotShareOnLowiOSVersion(NativeCall.CannotShareOnLowiOSVersion msg)
	{
        var popupMsg = Model.Localization.Format(2341126946u);
        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
	}


    /// <summary>
    /// Builds the title, subscript title, image name and description for one achievement reward. It
    /// then enqueues a RewardPopupMessage directly, because RegisterPopup only builds plain
    /// OpenPopupMessage objects.
    /// </summary>
    [Handler]
    private void Handler_AchievementController(AchievementController.AchievementUnlocked msg)
    {
        //NGUI의 UISprite는 보상의 Image 변수이름만큼 사용하고
        //화면에 출력되는 보상 정보는 따로 변수를 만들어서 표시하였으므로 아래처럼 작성하였다.
        string title = string.Empty;
        string titleEng = string.Empty;
        string imageName = string.Empty;
        string stringToShow = string.Empty;
        var tagSubscript = Localization.Subscript;
        switch (msg.rewardType)
        {
            case RewardType.Item:
                Item rewardItem;
                // If the item id is not in itemTable, rewardItem is null and imageName stays
                // empty. The identity comparisons below then decide the texts.
                if (Model.Data.itemTable.TryGetValue(msg.achievement.item, out rewardItem))
                {
                    imageName = rewardItem.spriteName;
                }
                
                // These comparisons are by reference, matched against the item objects held in
                // Model.Data. An item not listed here gets no title or description.
                if (rewardItem == Model.Data.magnet)
                {
                    title = Model.Data.magnet.name;
                    titleEng = Model.Localization.Format(tagSubscript, 1684978514u);
                    if (Model.GameInfo.NextStage == IMMIGRATION_UNLOCK_STAGE)
                    {
                        stringToShow = Model.Localization.Format(3206481284u);
                    }
                    else
                    {
                        stringToShow = Model.Localization.Format(2651668680u);
                    }
                }
                else if (rewardItem == Model.Data.vortex)
                {
                    title = Model.Data.vortex.name;
                    titleEng = Model.Localization.Format(tagSubscript, 483542251u);
                    stringToShow = Model.Localization.Format(2281625573u);
                }
                else if (rewardItem == Model.Data.timeBonus)
                {
                    
                    title = Model.Data.timeBonus.name;
                    titleEng = Model.Localization.Format(tagSubscript, 891498137u);
                    stringToShow = Model.Localization.Format(1738734615u);
                }
                else if (rewardItem == Model.Data.pointBonus)
                {
                    title = Model.Data.pointBonus.name;
                    titleEng = Model.Localization.Format(tagSubscript, 1234281443u);
                    stringToShow = Model.Localization.Format(1674681929u);
                }
                else if (rewardItem == Model.Data.blueStaff)
                {
                    title = Model.Data.blueStaff.name;
                    titleEng = Model.Localization.Format(tagSubscript, 2155808379u);
                    stringToShow = Model.Localization.Format(2998675778u);
                }
                break;
            case RewardType.Collection:
                title = Model.Localization.Format(2221691978u);
                titleEng = Model.Localization.Format(tagSubscript, 31294603u);
                Collection rewardCollection;
                // msg.achievedNumber is used as the collection key. If no matching collection is
                // found, only the title is filled in.
                if (Model.Data.collectionTable.TryGetValue(msg.achievedNumber, out rewardCollection))
                {
                    imageName = rewardCollection.spriteName;
                    stringToShow = Model.Localization.Format(3722713247u, rewardCollection.description, rewardCollection.name);
                    
                    CollectionInfo collectionInfo;
                    // The return value is ignored. A missing entry leaves collectionInfo null,
                    // which the check below treats the same as a locked collection.
                    Model.GameInfo.DictReadOnlyCollectionInfo.TryGetValue(msg.achievedNumber, out collectionInfo);
                    if (collectionInfo == null || 
                        collectionInfo.IsAcquired < 2) // if locked
                    {
                        stringToShow += Model.Localization.Format(1010131111u);
                    }
                }
                break;
            case RewardType.Nana:
                title = Model.Localization.Format(2176730376u);
                titleEng = Model.Localization.Format(tagSubscript, 1878049902u);
                Nana rewardNana;
                if (Model.Data.costumeTable.TryGetValue(msg.achievement.costume, out rewardNana))
                {
                    imageName = rewardNana.resourceName;
                    stringToShow = Model.Localization.Format(664399647u, rewardNana.name);
                }
                break;
            case RewardType.NanaUnlock:
                title = Model.Localization.Format(471481229u);
                titleEng = Model.Localization.Format(tagSubscript, 1878049902u);
                Nana rewardNanaInFirstTitle;
                // Reads costumeUnlock, not costume, but shares the subscript title text with the
                // Nana case.
                if (Model.Data.costumeTable.TryGetValue(msg.achievement.costumeUnlock, out rewardNanaInFirstTitle))
                {
                    imageName = rewardNanaInFirstTitle.resourceName;
                    stringToShow = Model.Localization.Format(1373649722u, rewardNanaInFirstTitle.name);
                }
                break;
            case RewardType.Stamp:
                title = Model.Localization.Format(1624578130u);
                titleEng = Model.Localization.Format(tagSubscript, 2751900984u);
				// The Stamp reward leaves imageName empty, because SetRewardPopup picks a random
				// stamp sprite. achievedNumber is used here as the city key, and the trivia text
				// is added only when a city is found.
				var city = Model.Data.FindCity(msg.achievedNumber);
				if(city != null)
                {
                    stringToShow += Model.Localization.Format(2023944923u, city.trivia);
                }
                break;
        }

        RewardPopupMessage rewardMsg = new RewardPopupMessage();
        rewardMsg.MsgDescription = stringToShow;
        rewardMsg.Type = PopupType.Reward;
        rewardMsg.Msg = msg;
        rewardMsg.Reward = msg.rewardType;
        // The same achievedNumber becomes the index that FillCollectionDesc uses for collection
        // and costume descriptions.
        rewardMsg.CollectionRewardIndex = msg.achievedNumber;
        rewardMsg.ImageName = imageName;
        rewardMsg.RewardTitle = title;
        rewardMsg.RewardTitleEng = titleEng;
        // Always queued, never forced, so reward popups wait for any popup already on screen.
        mOpenRequests.Enqueue(rewardMsg);
    }
    /// <summary>
    /// Builds a description from the set's name and adds the buff description at level 0 only when
    /// the set has a buff effect. Image, titles and reward kind are not set on this request.
    /// </summary>
    [Handler]
    private void Handler_AchievementController(AchievementController.CollectionSetAchieved msg)
    {
        string stringToShow = Model.Localization.Format(2738422670u, msg.collectionSet.name);

        if (msg.collectionSet.effectType != BuffEffectType.None)
        {
            stringToShow += Model.Localization.Format(928128977u, BuffEffect.Get(msg.collectionSet.effectType).GetDescription(0));
        }

        RewardPopupMessage rewardMsg = new RewardPopupMessage();
        rewardMsg.MsgDescription = stringToShow;
        rewardMsg.Msg = msg;
        mOpenRequests.Enqueue(rewardMsg);
    }
    /// <summary>
    /// Queues the guide variant of the reward window. No description or reward data is needed,
    /// because SetCollectionGuidePopup only toggles objects.
    /// </summary>
    [Handler]
    private void Handler_NeedTicketUIController_CollectionGuideAfterClosed(NeedTicketUIController.CollectionGuideAfterClosed msg)
    {
        var collecitonmsg = new CollectionGuidePopupMessage();
        collecitonmsg.Type = PopupType.CollectionGuide;
        collecitonmsg.Msg = msg;
        mOpenRequests.Enqueue(collecitonmsg);
        
	}
    [Handler]
    private void Handler_CollectionInfoUIController_CostumeSelectionChanged(CollectionInfoUIController.CostumeSelectionChanged obj)
    {
        string text;
        // A SelectedCostumeId of 0 selects the second text, which takes no costume name. A nonzero
        // id that is missing from costumeTable produces no popup.
        if (Model.OptionInfo.SelectedCostumeId != 0)
        {
            Nana rewardNana;
            if (!Model.Data.costumeTable.TryGetValue(Model.OptionInfo.SelectedCostumeId, out rewardNana))
            {
                return;
            }
            text = Model.Localization.Format(793877509u, rewardNana.name);
        }
        else
        {
            text = Model.Localization.Format(2354787388u);
        }
        RegisterPopup(PopupType.Ok, text, obj);
	}
    [Handler]
    private void Handler_TicketUIController_AutoResponse_Popup(MailUIController.TicketAutoResponsePopup msg)
    {
        string popupMsg;
        if (msg.isFriend)
        {
            // Friends and non-friends get different templates; both include msg.message and use
            // the YesNo modal window.
            popupMsg = Model.Localization.Format(2505986009u, msg.message);
        }
        else
        {
            popupMsg = Model.Localization.Format(3814496801u, msg.message);
        }
        RegisterPopup(PopupType.YesNo, popupMsg, msg);
	}


    
    /// <summary>
    /// 업데이트가 추천된 경우
    /// </summary>
    [Handler]
    private void Handler_LoginController_RecommendUpdatePopup(LoginController.RecommendUpdatePopup msg)
    {
        var version = GameSystem.Config["Version"].Split('.');
        var recommendVersion= string.Format("{0}.{1}.{2}", version[0], version[1], version[2]);
        
        var menu = Model.Localization.Format(4184638955u);
        var popupMsg = Model.Localization.Format(1043189973u, recommendVersion, menu);
        RegisterPopup(PopupType.YesNo, popupMsg, msg);
    }

	/// <summary>
	/// 올바르지 않은 쿠폰을 등록했다는 팝업
	/// </summary>
	[Handler]
    private void Handler_SettingUIController_RegisterCoupon(SettingUIController.InvalidCoupon msg)
    {
        var popupMsg = Model.Localization.Format(2712499603u);
        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
    }

	/// <summary>
	/// 요청하기 결과
	/// </summary>
	[Handler]
    private void Handler_Cloud_RequestAccountTransfer(Cloud.RequestAccountTransfer.Response msg)
    {
        // Follows the same pattern as the other Cloud results: success shows nothing, -1 has a
        // text, and other negative codes queue an empty alert.
        var popupMsg = string.Empty;
        if (msg.hasNoError &&
            msg.response >= 0)
        {
            return;
        }

        if (msg.hasNoError)
        {
            switch (msg.response)
            {
                case -1:
                    popupMsg = Model.Localization.Format(3807504250u);
                    break;
            }
        }
        else
        {
            popupMsg = Model.Localization.Format(3750568067u);   
        }

        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
    }

	/// <summary>
	/// 받기 결과
	/// </summary>
	[Handler]
    private void Handler_Cloud_ReceiveAccountTransfer(Cloud.ReceiveAccountTransfer.Response msg)
    {
        // Codes -1 to -4 each map to a text. The -4 text is the same one used by the
        // TransferedAccount popup.
        var popupMsg = string.Empty;
        if (msg.hasNoError && 
            msg.response >= 0)
        {
            return;
        }

        if (msg.hasNoError)
        {
            switch (msg.response)
            {
                case -1:
                    popupMsg = Model.Localization.Format(376791369u);
                    break;
				case -2:
					popupMsg = Model.Localization.Format(3434309378u);
					break;
				case -3:
					popupMsg = Model.Localization.Format(2399613801u);
					break;
				case -4:
					popupMsg = Model.Localization.Format(2573185661u);
					break;
            }
        }
        else
        {
            popupMsg = Model.Localization.Format(3750568067u);   
        }

        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
    }

	/// <summary>
	/// 계정이 이전됨
	/// </summary>
	[Handler]
	public void Handler_LoginController_TransferedAccount(LoginController.TransferedAcccount msg)
	{
        // Forced open in the general window. It shows two buttons whose labels OpenPopup sets for
        // this type.
        var popupMsg = Model.Localization.Format(2573185661u);
        RegisterPopup(PopupType.TransferedAccount, popupMsg, msg, true);
	}

	/// <summary>
	/// 서버가 변경됨
	/// </summary>
	[Handler]
	public void Handler_LoginController_ServerChanged(LoginController.ServerChanged msg)
	{
        var popupMsg = Model.Localization.Format(3321797971u);
        RegisterPopup(PopupType.AlertOk, popupMsg, msg, true);
	}

	/// <summary>
	/// 트위터 공유 시도가 초과됨
	/// </summary>
	[Handler]
    public void Handler_TwitterController_TooManyRequested(TwitterController.TooManyRequested msg)
	{        
        var popupMsg = Model.Localization.Format(1049066571u);
        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
	}

	/// <summary>
	/// 언어 변경 확인
	/// </summary>
	[Handler]
	public void Handler_SettingUIController_AskChangeLanguage(SettingUIController.AskChangeLanguage msg)
    {
        var popupMsg = Model.Localization.Format(1360963604u);
        RegisterPopup(PopupType.AlertYesNo, popupMsg, msg);
    }

	/// <summary>
	/// 로그인 실패
	/// </summary>
	[Handler]
	public void Handler_WelsaRaController_LoginFinished(WelsaRaController.LoginFinished msg)
	{
        // Only failures show an alert, and they are forced open. The error code is appended as an
        // integer, so code 7 turns "text" into "text(7)".
        if (!msg.Success)
        {
            var popupMsg = Model.Localization.Format(2705332426u);
            popupMsg = popupMsg+"("+(int)msg.Err+")";
            RegisterPopup(PopupType.AlertOk, popupMsg, msg, true);
        }
	}

	/// <summary>
	/// 결제 실패
	/// </summary>
	[Handler]
	public void Handler_WelsaRaController_PurchaseFailed(WelsaRaController.PurchaseFailed msg)
	{
        // Uses the generic purchase-failure template, with a localized product name in place of a
        // shop item name.
        var productName = Model.Localization.Format(1548969u);
        string popupMsg = Model.Localization.Format(708414979u, productName);
        RegisterPopup(PopupType.AlertOk, popupMsg, msg);
	}

	/// <summary>
	/// 결제 구매 결과
	/// </summary>
	[Handler("Purchase")]
	public void Handler_Cloud_RefreshCalsariaPoint(Cloud.RefreshCalsariaPoint.Response msg)
	{
        // Success uses the modal Ok window and plays the purchase sound before the popup is
        // queued; any error or negative response shows the failure alert.
        var popupMsg = string.Empty;
        PopupType type;
        var productName = Model.Localization.Format(1548969u);
        if (msg.hasNoError && 
            msg.response >= 0)
        {
            popupMsg = Model.Localization.Format(1163528349u, productName);
            type = PopupType.Ok;
            MasterAudio.PlaySound("Purchase_Success");
        }
        else
        {
            popupMsg = Model.Localization.Format(708414979u, productName);
            type = PopupType.AlertOk;
        }
		
		RegisterPopup(type, popupMsg, msg);
	}

	/// <summary>
	/// 연동 결과
	/// </summary>
	[Handler]
	public void Handler_WelsaRaController_BindFinished(WelsaRaController.BindFinished msg)
	{
		// Shows an alert only when binding failed and Err is zero or negative. Failures with a
		// positive Err show nothing here.
		if (!msg.Success && 
            msg.Err <= 0)
		{
			var popupMsg = Model.Localization.Format(3750568067u);
			var type = PopupType.AlertOk;
			RegisterPopup(type, popupMsg, msg);
		}
	}

	/// <summary>
	/// SNS 계정이 중복됨
	/// </summary>
	[Handler]
	public void Handler_WelsaRaController_DuplicatedSNSAccount(WelsaRaController.DuplicatedSNSAccount msg)
	{
		var popupMsg = Model.Localization.Format(3168832591u);
		var type = PopupType.AlertOk;
		RegisterPopup(type, popupMsg, msg);
	}

	/// <summary>
	/// 클라우드 서비스 오류로 계정이 종료 됨
	/// </summary>
	[Handler]
	public void Handler_Cloud_ServiceErrorKicked(ParseController.ServiceErrorKicked msg)
	{
		// Fixed-text alert, queued like the others rather than forced.
		var popupMsg = Model.Localization.Format(2492085659u);
		var type = PopupType.AlertOk;
		RegisterPopup(type, popupMsg, msg);
	}

	/// <summary>
	/// 친구 SNS가 연결 되지 않음
	/// </summary>
	[Handler]
	public void Handler_SendTicketUIController_SNSDisconnected(SendTicketUIController.SNSDisconnected msg)
	{
		// Fixed-text alert about the friend's SNS link, queued in order behind any pending popups.
		var popupMsg = Model.Localization.Format(2434112081u);
		var type = PopupType.AlertOk;
		RegisterPopup(type, popupMsg, msg);
	}

    #endregion Popup Message
}
