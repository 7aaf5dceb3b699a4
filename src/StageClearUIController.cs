/*
 * Shows the stage-clear result window and decides where play goes next. When the "StageClearUI"
 * layer becomes visible, the window slides in and the title, clear time, stars, mileage and a
 * ranked list of up to five records are filled in. Update first runs the UIObjectsInitializer
 * panel setup, then refreshes the grid and clip checks whenever the scroll view is marked
 * refresh-ready. After the slide-in, a short coroutine plays a stamp tween followed by a two-step
 * squash of the window. Retry or Next stores a target stage in mNextStageIdx and slides the window
 * out; the slide-out finish then restarts the stage or switches to the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WaterToss;
using Melvezo;

public class StageClearUIController : SlidingPanelUIController
{
	#region Constants
	const float kBgMaxAlpha = 0.3f;
	const float kPanelInnerPosY = 600f;

	const string kRecordAdotOperatorString = "-";
	/// <summary>
	/// Minutes and seconds, each padded to two digits; UpdateRecordLabel supplies the two integers.
	/// </summary>
	const string kClearTimeFormatString = "{0:00}m {1:00}s";
	const string kMileagePlusFormatString = "+{0}";
	
    const float kDelayBeforeTicketTween = 0.1f;
	const float kTweenTimeStampPrimary = 0.1f;
	const float kTweenScaleMinTicker = 0.97f;
	const float kTweenScaleMaxTicker = 1f;
	const float kTweenTimeStampSecondary = 0.06f;
	const float kTweenScaleTickerMax = 0.98f;
	const float kTweenStampTimeOnSwingPanel = 0.06f;
	#endregion


	#region Serialize Fields
	[Melvezo.Injection(false)] private ModeController mModeController;
	
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel")] private UIPanel mStageClearPanel;
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Window")] GameObject mPanelInner;
	
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "StageRecordList_ScrollView")] UIScrollView mListScrollView;
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "StageRecordList_Grid")] UIGrid mListGrid;
	
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Record_Label")] UILabel mRecordLabel;
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "StageTitle_Label")] UILabel mStageTitleLabel;
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Mileage_Label")] UILabel mMileageLabel;
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Mileage_Buff_Label")] UILabel mMileageBuffLabel;
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Mileage_Accumulated_Label")] UILabel mMileageTotalLabel;

	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Retry_Button")] UIButton mRetryButton;
    [Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "NextStage_Button")] UIButton mNextStageButton;

	/// <summary>
	/// This field and mStampTween are both taken from "Stamp_Texture", so the sprite and its scale
	/// tween are components of one GameObject.
	/// </summary>
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Stamp_Texture")] UISprite mStampSprite;
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Stamp_Texture")] TweenScale mStampTween;

	/// <summary>
	/// The three star tweens are collected in mStarTweens in Star1..Star3 order, and that order
	/// decides which stars show for a given star count.
	/// </summary>
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Star1")] TweenScale mStar1TScale;
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Star2")] TweenScale mStar2TScale;
	[Melvezo.SceneInjection("UIRoot", "StageClear_Panel", "Star3")] TweenScale mStar3TScale;
	#endregion

	
	#region Members
	UIObjectsInitializer mUIObjectsInitializer = new UIObjectsInitializer();
	ClipAreaChecker mClipAreaChecker;
    /// <summary>
    /// Set only by the Retry and Next handlers and read in OnFinishPanelOuterTween, where it is
    /// compared with the current stage id.
    /// </summary>
    int mNextStageIdx = 0;


	/// <summary>
	/// Cells owned by this controller: filled by CreateTableViewCellsFromRecordsInfo, destroyed by
	/// RemoveAllCells, and searched when a profile image finishes loading.
	/// </summary>
	List<UISelectStageRecordCustomCell> mScrollCells = new List<UISelectStageRecordCustomCell>();
	List<TweenScale> mStarTweens = new List<TweenScale>();
	#endregion
	


	#region Overrided Methods
	public override void Update()
	{
		base.Update();

        // Until the initializer reports Done, only the panel setup runs; scroll-view refreshes
        // wait for later frames.
        if (!mUIObjectsInitializer.Done)
		{
			mUIObjectsInitializer.UpdatePanel(mStageClearPanel);
		}
		else
        {
            if (mUIObjectsInitializer.IsRefreshReady(mListScrollView))
            {
                mUIObjectsInitializer.UpdateScrollView(mListScrollView, mListGrid);
                // The start position is captured again after the refresh, so clip checks measure
                // from where the scroll view sits now.
                mClipAreaChecker.initialPosition = mListScrollView.transform.localPosition;
                UpdateClipArea();
            }
        }
	}

	public override void OnRegistered()
	{
		base.OnRegistered();
		// "StageClearUI" is the same layer name the visibility handler below listens to.
		InitSlidingPanel("StageClearUI", mPanelInner, null, false);

        //ClipAreaChecker
        InitClipAreaChecker();


		mStarTweens.Add(mStar1TScale);
		mStarTweens.Add(mStar2TScale);
		mStarTweens.Add(mStar3TScale);
	}

	protected override void OnFinishPanelInnerTween()
	{
        base.OnFinishPanelInnerTween();

		// Runs the delayed stamp sequence on the panel component's coroutine runner.
		mStageClearPanel.StartCoroutine(PrepareStampTweenCoroutine());
	}
	protected override void OnFinishPanelOuterTween()
	{
		base.OnFinishPanelOuterTween();

		// Hides the stamp and clears the list, so the next showing starts with no stamp and
		// rebuilds its cells.
		mStampSprite.gameObject.SetActive(false);
		mListScrollView.ResetPosition();
		RemoveAllCells();

        // Only Retry sets mNextStageIdx equal to the current stage, so only Retry restarts
        // immediately. For example, with stage 4, Next stores 5, the ids differ, and the mode
        // switches to the map.
        if (mNextStageIdx == Model.StageInfo.stageId)
        {
            SelectStageUIController.SelectStage msg = new SelectStageUIController.SelectStage()
            {
                stageNumber = mNextStageIdx,
                immediateStart = true,
            };
            Melvezo.GameSystem.Dispatch(msg);
        }
        else
        {
            mModeController.Switch(ModeController.State.Map);            
        }
	}
	#endregion

	#region Layer handler
	[Melvezo.Handler("StageClearUI")]
	void Handler_StageClearUI_Layer_Enabled(UIELayerManager.Showed showed)
	{
		if (showed.isVisible)
		{
			// The window slides in from an offset of -1500.
			BeginPanelInnerTween(false, true, -1500f);
			InitStageClearResources();

            // Marks the list for a refresh, which Update performs once the initializer is Done.
            mUIObjectsInitializer.RefreshReady(mListScrollView);
        }
		else
		{
		}
	}
	#endregion

	#region UIEvent handler
	[Melvezo.Handler]
	void Handler_StageClearUI_CustomCell_DownloadImage(Person.ProfileLoaded msg)
	{
        // Every cell whose record id matches the loaded profile id gets the texture, so duplicates
        // are all updated.
        for (int i = 0; i < mScrollCells.Count; i++)
        {
            UISelectStageRecordCustomCell cell = mScrollCells[i];
            if (cell.StageConciseRecord.recordId == msg.Profile.Id)
            {
                cell.UpdateLoadedImage(msg.Profile.GetProfileTexture());
            }
        }
	}

	[Melvezo.Handler("StageClear_Panel/Retry_Button")]
	void Handler_StageClearUI_RetryButton(UIEEventDispatcher.Clicked msg)
	{
        MasterAudio.PlaySound("ButtonPressed", 1);

        // Equal to the current stage, which makes the outer-tween finish dispatch an immediate
        // restart.
        mNextStageIdx = Model.StageInfo.stageId;
        BeginPanelOuterTween(true, 1500f);
    }

	[Melvezo.Handler("StageClear_Panel/NextStage_Button")]
	void Handler_StageClearUI_NextStageButton(UIEEventDispatcher.Clicked msg)
	{
        Vibration.Play(95);
        MasterAudio.PlaySound("ButtonPressed", 1);

        // One past the current stage, which never equals it, so the finish handler switches to the
        // map.
        mNextStageIdx = Model.StageInfo.stageId + 1;

        BeginPanelOuterTween(true, 1500f);
        // The fade is requested together with the slide-out rather than after it.
        Melvezo.GameSystem.Dispatch(new TransitionController.FadeInOutCall() { time = 1.2f });
    }
    #endregion

    #region Util Methods
    protected void InitClipAreaChecker()
	{
		mClipAreaChecker = new ClipAreaChecker();
		mClipAreaChecker.uiScrollView = mListScrollView;
		mClipAreaChecker.uiGrid = mListGrid;
		mClipAreaChecker.initialPosition = mListScrollView.transform.localPosition;
	}


	protected void InitStageClearResources()
	{
		mStageTitleLabel.text = Model.Localization.Format("STR_TITLE_STAGE_CLEAR", MapController.GetStageName(Model.StageInfo.stageId));
        UpdateRecordLabel();

		int starCount = Model.StageInfo.achievedStar;

        // Shows the first achievedStar stars. For example, 2 stars turns on Star1 and Star2 and
        // turns off Star3. A count of 0 or less hides all three, and a count above 3 shows all
        // three.
        for (int i = 0; i < mStarTweens.Count; i++)
        {
            if (i < starCount)
            {
                mStarTweens[i].gameObject.SetActive(true);
            }
            else
            {
                mStarTweens[i].gameObject.SetActive(false);
            }
        }

		// The mileage earned this run, comma-grouped, with a leading "+".
		mMileageLabel.text = string.Format(kMileagePlusFormatString, Helper.CommaString(Model.GameInfo.localRecord.EarnedMileage));
		mMileageTotalLabel.text = Helper.CommaString(Model.GameInfo.AccMileage);

		//Buff
		if (DayEffect.Instance.Kind == DayEffectType.GoldIncreased)
		{
			mMileageBuffLabel.gameObject.SetActive(true);
			mMileageBuffLabel.text = string.Format("+{0}%", DayEffect.Instance.GoldIncreasePercent);

			Vector3 tmpPos = mMileageBuffLabel.cachedTransform.localPosition;
			// Places the buff label so it starts where the printed text of the mileage label ends:
			// the mileage label's x plus its printed width.
			tmpPos.x = mMileageLabel.cachedTransform.localPosition.x + mMileageLabel.printedSize.x;
			mMileageBuffLabel.cachedTransform.localPosition = tmpPos;
		}
		else
		{
			mMileageBuffLabel.gameObject.SetActive(false);
		}

		CreateTableView();
	}

	private void CreateTableView()
	{
		int stageIdx = Model.StageInfo.stageId;
		Dictionary<int, List<StageConciseRecord>>  stageRecords_UserId_RecordsDict = Model.UserInfo.RecordsSet;
		// Two sources are checked: the player's own stored clear records, and the per-stage record
		// lists in RecordsSet.
		bool userRecordsContainsStage = Model.GameInfo.DictReadOnlyClearRecordInfo.ContainsKey(stageIdx);
		bool otherRecordsContainsStage = stageRecords_UserId_RecordsDict.ContainsKey(stageIdx);
		List<StageConciseRecord> myStageRank = new List<StageConciseRecord>();

		if (otherRecordsContainsStage)
		{
			//서버에서 받아온 데이터들과 현재 보여줘야할 결과를 리스트에 적재
			myStageRank.AddRange(stageRecords_UserId_RecordsDict[Model.StageInfo.stageId]);
		}

		//유효 검사 후 상황에 맞게 데이터를 추가
		if (userRecordsContainsStage && Model.GameInfo.DictReadOnlyClearRecordInfo[stageIdx].time < Model.StageInfo.overTime)
        {
            StageConciseRecord mineOldRecord = StageConciseRecord.From(Model.GameInfo.DictReadOnlyClearRecordInfo[stageIdx]);
			myStageRank.Add(mineOldRecord);
		}
		else
		{
            StageConciseRecord mineNewRecord = new StageConciseRecord()
            {
                recordId = Model.UserInfo.MyId,
                stage = Model.StageInfo.stageId,
                time = Model.StageInfo.overTime
            };
            myStageRank.Add(mineNewRecord);
		}


		CreateTableViewCellsFromRecordsInfo(myStageRank);

		//See best records 기능이 없어짐에 따른 코드
		mListScrollView.ResetPosition();
	}

	private void CreateTableViewCellsFromRecordsInfo(List<StageConciseRecord> stagesRecords)
	{
		RemoveAllCells();
		Transform gridTransform = mListGrid.transform;

		//MyRecord Sort
		stagesRecords.Sort((x, y) => { return x.time.CompareTo(y.time); });
		int rankCount = 1;

		// Caps the list at five cells. For example, 8 records yield ranks 1 to 5 and 2 records
		// yield ranks 1 and 2.
		for (int i = 0; i < Math.Min(5, stagesRecords.Count); i++)
		{
			StageConciseRecord record = stagesRecords[i];

			GameObject instRecordCell = Repository.Instantiate("StageRecord_Clear_Cell");
			// A failed instantiate stops the loop, and the cells created so far are kept.
			if (instRecordCell == null)
			{
				UnityEngine.Debug.Log("StageClearUIController - CreateTableViewCellsFromRecordsInfo >> No Instances");
				break;
			}

			var recordCell = instRecordCell.GetComponent<UISelectStageRecordCustomCell>();


			// Each cell is parented under the grid with its scale and position reset; the grid
			// repositions them during the later scroll-view refresh.
			recordCell.transform.parent = gridTransform;
			recordCell.transform.localScale = Vector3.one;
			recordCell.transform.localPosition = Vector3.zero;
			recordCell.gameObject.SetActive(true);

			recordCell.StageConciseRecord = record;
			recordCell.Score = rankCount;
			// Appends the four-digit rank to the cell's existing name, for example "0003" for rank
			// 3.
			recordCell.name += string.Format("{0:0000}", rankCount);


			mScrollCells.Add(recordCell);
			++rankCount;
		}
	}

	
	private void UpdateRecordLabel()
	{
		// For example, an overTime of 125.7 gives 2 minutes and (int)(125.7 - 120) = 5 seconds,
		// shown as "02m 05s". Fractions of a second are dropped.
		var clearMinutes = (int)(Model.StageInfo.overTime/60f);
		var clearSeconds = (int)(Model.StageInfo.overTime - (clearMinutes*60));

		mRecordLabel.text = string.Format(kClearTimeFormatString, clearMinutes, clearSeconds);
	}


	/// <summary>
	/// Destroys each cell's GameObject and then empties the list, so later handlers never see
	/// destroyed cells.
	/// </summary>
	private void RemoveAllCells()
	{
		for (int i=0; i<mScrollCells.Count; ++i)
		{
			UnityEngine.Object.Destroy(mScrollCells[i].gameObject);
		}
		mScrollCells.Clear();
	}

	#endregion


	#region Stamp tweeks
	IEnumerator PrepareStampTweenCoroutine()
	{
		yield return new WaitForSeconds(kDelayBeforeTicketTween);
		PlayStampTween();
		//tiemr 설정후 PlayStampTween()을 OnFinishPanelInnerTween()에서 자동으로 실행시키려 했지만 창이 다 연후에 Tween의 시간이 멈추어검은 화면이 나옴으로 
		//대신 Delay사용함
		yield return 0;
	}

	/// <summary>
	/// Resetting first makes a second showing play from the beginning. The onFinished callback is
	/// added as one-shot, so it fires once per play and does not pile up.
	/// </summary>
	private void PlayStampTween()
	{
		mStampTween.ResetToBeginning();
		RandomStampMaker.instance.ApplyRandomStamp(mStampSprite);
		mStampSprite.gameObject.SetActive(true);
		EventDelegate.Add(mStampTween.onFinished, OnFinishStampTween, true);
		mStampTween.PlayForward();
	}

	private void OnFinishStampTween()
	{
		// First squash: the window scales from 1 to 0.97 in 0.06 s with the stamp sound and
		// vibration, then chains to OnFinishTicketTween1.
		TweenScale tweenScale = TweenScale.Begin(mPanelInner, kTweenStampTimeOnSwingPanel, new Vector3(kTweenScaleMinTicker, kTweenScaleMinTicker,1f));
		tweenScale. from = new Vector3(1f,1f,1);
		tweenScale. delay = 0f;
		tweenScale.method = UITweener.Method.EaseIn;

		MasterAudio.PlaySound("Stage_Stamp", 1);
        Vibration.Play(95);
		EventDelegate.Add(tweenScale.onFinished, OnFinishTicketTween1, true);
	}

	private void OnFinishTicketTween1()
	{
		// Second step: scales back from 0.97 to 1 over the same duration, so the window ends at
		// its normal size.
		TweenScale tweenScale = TweenScale.Begin(mPanelInner, kTweenStampTimeOnSwingPanel, new Vector3(1f,1f,1));
		tweenScale. from = new Vector3(kTweenScaleMinTicker,kTweenScaleMinTicker,1f);
		tweenScale. delay = 0f;
		tweenScale.method = UITweener.Method.EaseInOut;
	}

	void PlaySwingTicketFromStar()
	{
		// Scales the window from 1 to 0.98 and then chains, one-shot, to OnPlaySwingTicketFromStar
		// for a second tween with the same end scale.
		TweenScale tweenScale = TweenScale.Begin(mPanelInner, kTweenStampTimeOnSwingPanel, new Vector3(kTweenScaleTickerMax,kTweenScaleTickerMax,1f));
		tweenScale. from = new Vector3(1f,1f,1);
		tweenScale. delay = 0f;
		tweenScale.method = UITweener.Method.EaseIn;

		EventDelegate.Add(tweenScale.onFinished, OnPlaySwingTicketFromStar, true);
	}

	void OnPlaySwingTicketFromStar()
	{
		TweenScale tweenScale = TweenScale.Begin(mPanelInner, kTweenStampTimeOnSwingPanel, new Vector3(kTweenScaleTickerMax,kTweenScaleTickerMax,1f));
		tweenScale. from = new Vector3(1f,1f,1);
		tweenScale. delay = 0f;
		tweenScale.method = UITweener.Method.EaseInOut;
	}
	#endregion


	#region Clip Area check
	private void UpdateClipArea()
	{
		// Passes the current cells to the clip checker, which updates them against the scroll
		// view's clip area.
		mClipAreaChecker.UpdateInClipArea(mScrollCells);
	}
	#endregion
}
