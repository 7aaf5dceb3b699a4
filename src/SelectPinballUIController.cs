/*
 * Runs the sliding panel that confirms a pinball stage before play. A SelectStage message stores
 * the stage, starts loading it if needed, sets the buttons and shows the layer, whose Showed
 * handler fills the mileage, star and gold labels. Start spends a heart, saves, sets
 * needToStartGame and plays the outer tween along with the fades. When that tween ends, the flag
 * picks between reserving StartStage and sending SelectionCanceled. StageLoaded and heart
 * purchases re-evaluate which of Start, Buy Heart or the loading sprite is shown.
 */
using UnityEngine;
using Melvezo;
using WaterToss;

public class SelectPinballUIController : SlidingPanelUIController
{
	private const float startStageDelay = 1f;

	[Melvezo.Injection] private MapController mapController;
	[Melvezo.Injection] private ModeController modeController;
	[Melvezo.Injection] private LoadingController loadingController;

	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel")]
	private UIPanel selectPinballUI;

	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Window")]
	private GameObject window;
	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Background_Sprite")]
	private UISprite backgroundSprite;

	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "MileageBuff_Label")]
	private UILabel mileageBuffLabel;
	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "MyStar_Label")]
	private UILabel myStarLabel;

	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "MyGold")]
	private Transform myGoldObject;
	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "MyGold_Label")]
	private UILabel myGoldLabel;
	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Gold_Sprite")]
	private UISprite goldSprite;

	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Start_Button")]
	private UIButton startButton;
	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Start_Label")]
	private UILabel startLabel;

	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "StageLoading_Sprite")]
	private UISprite stageLoadingSprite;
	
	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "BuyHeart_Button")]
	private UIButton buyHeartButton;
	[Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Heart_Sprite")]
	private UISprite heartSprite;

	/// <summary>
	/// SelectStage sets selectedStageNo and isStageLoaded, and the label, button and start code
	/// read them. needToStartGame links StartGame to the tween overrides and
	/// OnFinishPanelOuterTween.
	/// </summary>
	private int selectedStageNo = 0;
	private bool isStageLoaded = false;
	private bool needToStartGame = false;

	public override void OnRegistered()
	{
		base.OnRegistered();
		InitSlidingPanel("SelectPinballUI", window, backgroundSprite);
	}
	
	[Melvezo.Handler]
	private void Handler_SelectPinballUI_SelectStage(SelectPinballUIController.SelectStage data)
	{
		this.selectedStageNo = data.StageNo;
		
		// Side stages share one loaded check, while other stages are checked by number. A stage
		// not yet loaded starts loading here, and StageLoaded later sets the flag.
		if (Model.Data.IsSideStageNumber (this.selectedStageNo) == true) {
			this.isStageLoaded = this.loadingController.IsSideStageLoaded ();
		} else {
			this.isStageLoaded = this.loadingController.IsStageLoaded (this.selectedStageNo);
		}

		if (isStageLoaded == false) {
			loadingController.LoadStage(this.selectedStageNo);
		}

		SetUIButtonState ();
		
		// Made visible last, so the Showed handler fills the labels for the stage just stored.
		UIELayerManager.SetVisible("SelectPinballUI", true);
	}
	
	[Melvezo.Handler]
	public void Handler_LoadingController_StageLoaded(LoadingController.StageLoaded message)
	{
		// Skipped while the panel is inactive. The next SelectStage asks the loading controller
		// again, so the missed event is not needed.
		if(selectPinballUI.gameObject.activeSelf == false) {
			return;
		}

		if (selectedStageNo == message.StageNumber) {
			isStageLoaded = true;
			
			SetUIButtonState();
		}
	}
	
	[Melvezo.Handler("SelectPinballUI")]
	private void Handler_SelectPinballUI_Layer_Enabled(Melvezo.UIELayerManager.Showed data)
	{
		if (data.isVisible) {
			BeginPanelInnerTween ();

			SetMileageBuffLabel();
			SetMyGoldLabel();
			
			// Reset on each show so an earlier start does not carry into this opening.
			needToStartGame = false;
		}
	}
	
	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SelectPinballUI_Panel/Exit_Button")]
	private void Handler_SelectStageUI_Panel_ExitButton(Melvezo.UIEEventDispatcher.Clicked data)
	{
		ClosePanel ();
	}
	
	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SelectPinballUI_Panel/Start_Button")]
	private void Handler_SelectStageUI_Panel_GameStartButton(Melvezo.UIEEventDispatcher.Clicked data)
	{
		// When SpendHeart returns false, the click ends with no sound, vibration or start.
		bool availableToSpend = Model.GameInfo.SpendHeart();
		if (availableToSpend == false) return;

		Vibration.Play (6);
		MasterAudio.PlaySound("ButtonPressed");
		
		StartGame ();
		
		MasterAudio.PlaySound("StageStartUI_Airplane");
	}
	
	[Melvezo.Handler<Melvezo.UIEEventDispatcher.Clicked>("SelectPinballUI_Panel/BuyHeart_Button")]
	private void Handler_SelectStageUI_Panel_BuyHeartButton(Melvezo.UIEEventDispatcher.Clicked data)
	{
		PurchaseItemUIController.RequestOpen request = new PurchaseItemUIController.RequestOpen
		{
			shopItemInfo = Model.ShopInfo.FindByType("heart")
		};
		
		MasterAudio.PlaySound("ButtonPressed");

		GameSystem.Dispatch (request);
	}
	
	[Melvezo.Handler]
	private void Handler_ParseController_ItemPurchased(ParseController.ItemPurchased data)
	{
		if (this.selectPinballUI.gameObject.activeSelf == false) return;

		if (data.success == true) {
			// Only a successful heart refill re-evaluates the buttons, which can swap Buy Heart
			// for Start.
			if (data.isRefillHeart == true) {
				SetUIButtonState();
			} 
		}
	}
	
	protected override void BeginPanelInnerTween(bool playSound = true, bool isPlayBackgroundTween = true, float offset = -1500)
	{
		base.BeginPanelInnerTween(playSound, isPlayBackgroundTween, offset);
		
		// While a game is starting, the extra background tween is skipped and only the base panel
		// tween runs.
		if (needToStartGame == false) {
			TweenMaker.BackgroundInner(backgroundSprite, 0);
		}
	}
	
	protected override void BeginPanelOuterTween(bool isPlayBackgroundTween = true, float outterOffset = 1500)
	{
		base.BeginPanelOuterTween(isPlayBackgroundTween, outterOffset);
		
		if (needToStartGame == false) {
			TweenMaker.BackgroundOuter(backgroundSprite);
		}
	}
	
	protected override void OnFinishPanelOuterTween()
	{
		base.OnFinishPanelOuterTween ();
		
		// The ending outer tween decides the outcome. A start reserves StartStage for the stored
		// stage with an empty item list, and a plain close sends SelectionCanceled.
		if (needToStartGame == true) {
			SelectStageUIController.StartStage startStageMsg = new SelectStageUIController.StartStage
			{
				stageNumber = selectedStageNo,
				items = new System.Collections.Generic.List<GameItemType>()
			};

			GameSystem.ReserveDispatch(1, startStageMsg);
		} else {
			GameSystem.Dispatch(new SelectStageUIController.SelectionCanceled());
		}
	}

	private void SetMileageBuffLabel()
	{
		int maxStarCount = 0;
		int myStarCount = 0;
		float bonusRatio = 0f;

		mapController.GetPinballBonusMultiplier (this.selectedStageNo,
		                                        out maxStarCount,
		                                        out myStarCount,
		                                        out bonusRatio);

		// Example: bonusRatio 0.25 with 3 of 9 stars gives "25%" and "3/9".
		int percentage = Mathf.RoundToInt(bonusRatio * 100f);
		mileageBuffLabel.text = string.Format ("{0}%", percentage);
		myStarLabel.text = string.Format ("{0}/{1}", myStarCount, maxStarCount);
	}

	private void SetMyGoldLabel()
	{
		myGoldLabel.text = Helper.CommaString (Model.GameInfo.Gold);
	}

	private void SetUIButtonState()
	{
		// Start needs a heart and a loaded stage, Buy Heart shows when no heart is left, and the
		// loading sprite shows while the stage is unloaded. Heart 0 with a loaded stage shows only
		// Buy Heart.
		bool availableToSpend = Model.GameInfo.Heart > 0;
		this.startButton.gameObject.SetActive (availableToSpend && this.isStageLoaded);
		this.buyHeartButton.gameObject.SetActive (!availableToSpend && this.isStageLoaded);
		this.stageLoadingSprite.gameObject.SetActive (!this.isStageLoaded);

		var stageInfo = this.mapController.GetStage (selectedStageNo);
		if (stageInfo != null) {
			Bounds bounds = this.startLabel.CalculateBounds();

			// The heart icon is placed 29 units left of the start label's left edge. The button
			// offset is then retargeted so its tween uses the new position.
			this.heartSprite.transform.localPosition = new Vector3(bounds.min.x - 29f, heartSprite.transform.localPosition.y, heartSprite.transform.localPosition.z);
			UIButtonOffset2 offset = this.heartSprite.transform.parent.GetComponent<UIButtonOffset2>();
			offset.RefreshTweenTarget();
		}
	}

	private void StartGame()
	{
		GameSystem.Dispatch(new StorageController.RequestSave());

		// Set before the outer tween so the overrides skip the background tweens and
		// OnFinishPanelOuterTween starts the stage.
		this.needToStartGame = true;
		BeginPanelOuterTween();

		// Outside Game mode the plain fade is reserved instead of sent with the trivia fade. In
		// Game mode both go out at once, each with time 1.2.
		if ((ModeController.State)this.modeController.state != ModeController.State.Game) {
			GameSystem.Dispatch(new TransitionController.TriviaFadeInOutCall() { time = 1.2f, stageIndex = selectedStageNo });

			GameSystem.ReserveDispatch(1, new TransitionController.FadeInOutCall() { time = 1.2f });
		} else {
			GameSystem.Dispatch(new TransitionController.TriviaFadeInOutCall() { time = 1.2f, stageIndex = selectedStageNo });
			GameSystem.Dispatch(new TransitionController.FadeInOutCall() { time = 1.2f });
		}
	}

	public class SelectStage : MessageBase
	{
		public int StageNo;
	}
}
