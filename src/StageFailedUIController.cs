/*
 * Shows the stage-failed window. A StageFinished message without a clear makes the "StageFailedUI"
 * layer visible, and the layer handler then fills the title, time limit and heart sprites and
 * slides the window in. Once the slide-in ends, Update runs a timed heart shake and then swaps in
 * a broken heart with a scale tween. The fold and unfold buttons move the window 850 units down
 * and back while input is blocked. Retry or GoToMap records the choice and slides out; the finish
 * either re-dispatches the same stage with bonusTime or switches to the map.
 */
using System.Linq;
using UnityEngine;
using WaterToss;
using Melvezo;


public class StageFailedUIController : SlidingPanelUIController
{
	#region Constants
	const float kBgMaxAlpha = 0.5f;
	const float kDelayForHeartShakeStart = 1f;
	const float kHeartShakeTime = 1f;
	const float kDelayForChangeHeart = 1.2f;
	const float kHeartShakeVelocity = 12f;
	const float kPanelAppearanceTime = 0.3f;
	const string kClearTimeFormatString = "{0:00}m {1:00}s";
	const string kRecordAdotOperatorString = "-";
	#endregion


	#region Serialize Fields
	[Melvezo.Injection(false)] private ModeController mModeController;

	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "Window")] private GameObject mPanelInner;
	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "Background_Sprite")] private UISprite mBackGroundSprite;
	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "StageTitle_Label")] private UILabel mStageTitleLabel;
	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "LimitedTime_Label")] private UILabel mLimitTimeLabel;
	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "Retry_Button")] private UIButton mRetryButton;

	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "Heart_Sprite")] private UISprite mHeartSprite;
	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "BrokenHeart_Sprite")] private UISprite mBrokenHeartSprite;
	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "Heart_Sprite")] private TweenPosition mHeartSpriteTweenPosition;
	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "BrokenHeart_Sprite")] private TweenScale mBrokenHeartSpriteTweenScale;

	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "Fold_Button")] private UIButton mFoldButton;
	[Melvezo.SceneInjection("UIRoot", "StageFailed_Panel", "Unfold_Button")] private UIButton mUnfoldButton;

	[Melvezo.SceneInjection("UIRoot/StageFailed_Panel/TextBalloon_Plus5Seconds/TextBalloon_Label")]
	private UILabel mPlus5SecondsTextBalloonLabel;
	#endregion

	#region Members
	bool mClickedRetryButton = false;

	bool mHeartShakeRunning = false;
	/// <summary>
	/// Seconds since the shake started. It is reset in InitStageFailedResources and advanced only
	/// while mHeartShakeRunning is true.
	/// </summary>
	float mHeartShakeElapsedTime = 0;

	/// <summary>
	/// Tracks which of the fold or unfold buttons is visible. It changes only when a fold or unfold
	/// tween finishes.
	/// </summary>
	bool mPanelFolded = false;
	#endregion


	public override void Update()
	{
		if (mHeartShakeRunning)
		{
			float frameTime = Time.deltaTime;
			mHeartShakeElapsedTime += frameTime;

			if (mHeartShakeElapsedTime > kDelayForChangeHeart) // kHeartShakeTime + (bad heart transform time)
			{
				mHeartSprite.gameObject.SetActive(false);
				mBrokenHeartSprite.gameObject.SetActive(true);
				mBrokenHeartSpriteTweenScale.ResetToBeginning();
				mBrokenHeartSpriteTweenScale.PlayForward();
				mHeartShakeRunning = false;
			}
			else if (mHeartShakeElapsedTime > kDelayForHeartShakeStart) //delay 1f
			{
				// During the pause phase the shake range collapses to zero, so the heart holds
				// still.
				mHeartSpriteTweenPosition.from.x = 0; mHeartSpriteTweenPosition.to.x = 0;
			}
			else
			{
				// The range widens every frame, leftward at half the rate of the rightward edge.
				// For example, after 0.5 s from.x is about -3 and to.x about 6.
				mHeartSpriteTweenPosition.from.x -= frameTime * kHeartShakeVelocity / 2;
				mHeartSpriteTweenPosition.to.x += frameTime * kHeartShakeVelocity;
			}
		}
	}

	#region Initializations
	public override void OnRegistered()
	{
		base.OnRegistered();
		InitSlidingPanel("StageFailedUI", mPanelInner, null, false);
	}
	#endregion

	#region message receiver
	[Melvezo.Handler]
	public void Handler_WaterToss_StageFinished(WaterTossController.StageFinished msg)
	{
		// Cleared stages are ignored here; only a failure shows this layer.
		if (!msg.clear)
		{
			UIELayerManager.SetVisible("StageFailedUI", true);
		}
	}
	#endregion

	#region Layer handler
	[Melvezo.Handler("StageFailedUI")]
	public void Handler_StageClearUI_Layer_Enabled(UIELayerManager.Showed msg)
	{
		if (msg.isVisible)
		{
			// Resources are reset before the slide-in starts, so the heart and its timer are fresh
			// before the shake can begin.
			InitStageFailedResources();
			BeginPanelInnerTween(false, true);
            
        }
		else
		{
		}
	}
	#endregion


	#region UIEvent handler
	[Melvezo.Handler("StageFailed_Panel/Retry_Button")]
	public void Handler_StageFailedUI_RetryButton(UIEEventDispatcher.Clicked msg)
	{
        MasterAudio.PlaySound("ButtonPressed", 1);
        mClickedRetryButton = true;
		BeginPanelOuterTween(true,1500f);

	}
	

	[Melvezo.Handler("StageFailed_Panel/GoToMap_Button")]
	public void Handler_StageFailedUI_ExitButton(UIEEventDispatcher.Clicked msg)
	{
        MasterAudio.PlaySound("Popup_Closed", 1);
        mClickedRetryButton = false;
		BeginPanelOuterTween(true, 1500f);
        Melvezo.GameSystem.Dispatch(new TransitionController.FadeInOutCall() { time = 1.2f });
    }

	[Melvezo.Handler("StageFailed_Panel/Fold_Button")]
	public void Handler_StageFailedUI_FoldButton(UIEEventDispatcher.Clicked msg)
	{
		MasterAudio.PlaySound("ButtonPressed", 1);
		PanelFold();
	}

	[Melvezo.Handler("StageFailed_Panel/Unfold_Button")]
	public void Handler_StageFailedUI_UnfoldButton(UIEEventDispatcher.Clicked msg)
	{
		MasterAudio.PlaySound("ButtonPressed", 1);
		PanelUnfold();
	}
	#endregion

	#region Tween
	protected override void BeginPanelInnerTween(bool playSound = true, bool isPlayBackgroundTween = true,float offset = -1500f)
	{
		// Whatever arguments are passed, the background tween is always enabled and the offset is
		// always -1500. A "Notice" sound is added.
		base.BeginPanelInnerTween(playSound, true,- 1500f);
		MasterAudio.PlaySound("Notice", 1);
	}

	protected override void OnFinishPanelInnerTween()
	{
        base.OnFinishPanelInnerTween();
		
		mHeartSpriteTweenPosition.from.x = 0;
		mHeartSpriteTweenPosition.to.x = 0;
		// Starts the shake only after the window has fully slid in.
		mHeartShakeRunning = true;
	}

	protected override void OnFinishPanelOuterTween()
	{
		base.OnFinishPanelOuterTween();

        // Map when leaving through GoToMap. Retry re-dispatches the same stage with immediateStart
        // and bonusTime set.
        if (!mClickedRetryButton)
		{
			mModeController.Switch(ModeController.State.Map);
		}
		else
		{
            SelectStageUIController.SelectStage msg = new SelectStageUIController.SelectStage()
            {
                stageNumber = Model.StageInfo.stageId,
                immediateStart = mClickedRetryButton,
                bonusTime = true
            };
            Melvezo.GameSystem.Dispatch(msg);
        }
	}
	#endregion


	#region Util Methods
	protected void InitStageFailedResources()
	{
		mStageTitleLabel.text = Model.Localization.Format("STR_TITLE_STAGE_FAIL", MapController.GetStageName(Model.StageInfo.stageId));
		UpdateRecordLabel();

		mHeartSprite.gameObject.SetActive(true);
		mBrokenHeartSprite.gameObject.SetActive(false);
		// The full shake state is reset, so showing the panel again replays the heart sequence
		// from the start.
		mHeartShakeElapsedTime = 0f;
		mHeartShakeRunning = false;
		mHeartSpriteTweenPosition.from.x = 0;
		mHeartSpriteTweenPosition.to.x = 0;

		mPlus5SecondsTextBalloonLabel.text = Model.Localization.Format("STR_INGAME_POPUP_SECONDS", 3);
        UpdateFoldButtonState();
	}

	private void UpdateRecordLabel()
	{
		var clearMinutes = (int)(Model.StageInfo.maxTime/60f);
		var clearSeconds = (int)(Model.StageInfo.maxTime - (clearMinutes*60));
		
		mLimitTimeLabel.text = string.Format(kClearTimeFormatString, clearMinutes, clearSeconds);
	}


	private void PanelFold()
	{
        const float kStartPanelPosY = 0f;
        const float kDistanceToPanelPosY = -850f;

        UIELayerManager.SetVisible("InputBlock", true);
        // isPanelClosing stays true until OnFinishPanelFold clears it, and InputBlock covers the
        // same span.
        isPanelClosing = true;

		// Starts at y 0 and moves by -850, the same position PanelUnfold starts from before moving
		// back by +850.
		TweenPosition tween = TweenMaker.PanelInner(mPanelInner, new Vector3(0f, kStartPanelPosY, 0f), kDistanceToPanelPosY);
		EventDelegate.Add(tween.onFinished, OnFinishPanelFold, true);

		// Fading the background toward alpha 0.5 while folding keeps the play area partly visible.
		TweenMaker.BackgroundInner(mBackGroundSprite, 1f, kBgMaxAlpha);
	}

	private void PanelUnfold()
	{
        const float kStartPanelPosY = -850f;
        const float kDistanceFromStartPanelPosY = 850f;

        UIELayerManager.SetVisible("InputBlock", true);
        isPanelClosing = true;

        TweenPosition tween = TweenMaker.PanelInner(mPanelInner, new Vector3(0f, kStartPanelPosY, 0f), kDistanceFromStartPanelPosY);

        EventDelegate.Add(tween.onFinished, OnFinishPanelUnfold, true);

		// Unfolding brings the background alpha back from 0.5 to 1.
		TweenMaker.BackgroundOuter(mBackGroundSprite, kBgMaxAlpha, 1f);
	}

	private void OnFinishPanelFold()
	{
		UIELayerManager.SetVisible("InputBlock", false);
        isPanelClosing = false;
        mPanelFolded = true;

		UpdateFoldButtonState();
	}

	private void OnFinishPanelUnfold()
	{
        UIELayerManager.SetVisible("InputBlock", false);
        isPanelClosing = false;
        mPanelFolded = false;
		
		UpdateFoldButtonState();
	}

	private void UpdateFoldButtonState()
	{
		// Only one of the two buttons is active at a time, chosen by mPanelFolded.
		mFoldButton.gameObject.SetActive(!mPanelFolded);
		mUnfoldButton.gameObject.SetActive(mPanelFolded);
	}
	#endregion

}
