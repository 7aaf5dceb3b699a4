/*
 * Runs the stage-selection window, from the moment a stage is picked until the stage starts or the
 * choice is cancelled. A SelectStage message stores the stage number, asks the loading controller
 * for the stage if it is not loaded yet, and makes the "SelectStageUI" layer visible. Showing that
 * layer fills in the item cells, the start or buy-heart button and the record list; for a major
 * city seen from the map, a coroutine plays a checkpoint intro before the window slides in. The
 * start button spends a heart and plays the outer tween with IsStartingGame set, so the tween's
 * finish dispatches StartStage; closing without starting dispatches SelectionCanceled instead. The
 * record list is built from local records or from friends' records fetched from the cloud, and
 * Update lays it out once the objects initializer reports it is ready.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using WaterToss;
using static WaterToss.GameData;
using Melvezo;
using UnityEngine;





// SelectStageUIController 시작
public class SelectStageUIController : SlidingPanelUIController
{
	//---------------------------------------------------------------------------
	#region | Messages |

	//--------------------------------------------------
	public class QueryUseItems : MessageBase
	{
		/// <summary>
		/// Item ids carried by the message.
		/// </summary>
		public List<string>							itemIds;
	}

	/// <summary>
	/// Dispatched by StartGame, right after the fade transition is requested and before the panel's
	/// outer tween finishes.
	/// </summary>
	public class PrepareStartStage : MessageBase
	{
		/// <summary>
		/// Stage number field of the message.
		/// </summary>
		public int 									stageNumber;
	}


	// SelectStage 시작
	public class SelectStage : MessageBase
	{
		/// <summary>
		/// Stage to show; the handler copies it into StageNumber, which also refreshes the title,
		/// record time and stars.
		/// </summary>
		public int									stageNumber;
		/// <summary>
		/// When true, StartStage is dispatched with no delay once the outer tween ends; otherwise
		/// it waits STAGE_START_DELAY seconds.
		/// </summary>
		public bool									immediateStart;
		/// <summary>
		/// Toggles the "+5 seconds" balloon and is passed on to StartStage.
		/// </summary>
		public bool									bonusTime;
	}

	// StartStage 시작
	public class StartStage : MessageBase
	{
		/// <summary>
		/// Stage number sent with the start request.
		/// </summary>
		public int   								stageNumber;
		/// <summary>
		/// Copied from the SelectStage request that opened this window.
		/// </summary>
		public bool 								immediateStart;
		/// <summary>
		/// Copied from the SelectStage request that opened this window.
		/// </summary>
		public bool 								bonusTime;
		/// <summary>
		/// Items whose toggle was on when the panel finished closing, as gathered by
		/// GetCheckedItems.
		/// </summary>
		public List<GameItemType> 					items;
	}

	/// <summary>
	/// Dispatched in the middle of the major-city intro, just as the checkpoint sprite appears.
	/// </summary>
	public class MajorCityCheckpoint : MessageBase
	{
		/// <summary>
		/// Stage number sent with the checkpoint message.
		/// </summary>
		public int 									stageNumber;
	}
	/// <summary>
	/// Dispatched as the last step of the major-city intro, after the window has slid in and the
	/// record list has been queued for refresh.
	/// </summary>
	public class MajorCityNanaSequence : MessageBase 
	{
	}

	/// <summary>
	/// Dispatched when the panel finishes closing without a game being started.
	/// </summary>
	public class SelectionCanceled : MessageBase
	{
	}

	/// <summary>
	/// Message type with no fields.
	/// </summary>
	public class FailedUseItemPopup : MessageBase
	{
	}


	#endregion
	//---------------------------------------------------------------------------






	//---------------------------------------------------------------------------
	#region | Consts |

	//--------------------------------------------------
	const float							DEFAULT_ANIM_SECONDS				= 0.3f;
	/// <summary>
	/// Shown as the personal record when the stage has no clear record.
	/// </summary>
	const string						RECORD_TEXT_NORECORD				= "-";
	/// <summary>
	/// Minutes and seconds, each padded to two digits; 125.7 seconds prints as "02m 05s".
	/// </summary>
	const string						RECORD_TEXT_FORMAT					= "{0:00}m {1:00}s";
	/// <summary>
	/// Seconds between the close tween ending and StartStage being dispatched, when immediateStart
	/// is false.
	/// </summary>
	const float							STAGE_START_DELAY					= 1f;

	#endregion
	//---------------------------------------------------------------------------






	//---------------------------------------------------------------------------
	#region | Initializer |

	//--------------------------------------------------
	[Injection(false)] SystemMessageController				systemMessageController					= null;
	/// <summary>
	/// Its state decides in StartGame whether the fade call is delayed and the stage buttons are
	/// locked.
	/// </summary>
	[Injection(false)] ModeController							modeController					= null;
	/// <summary>
	/// Reports and triggers stage loading; its StageLoaded message flips isStageLoaded.
	/// </summary>
	[Injection(false)] LoadingController						loadingController					= null;
	/// <summary>
	/// Provides the city background texture shown during the major-city intro.
	/// </summary>
	[Injection(false)] BackgroundController					backgroundController					= null;
	/// <summary>
	/// When not logged in, records come only from local data and no cloud query is made.
	/// </summary>
	[Injection(false)] LoginController							loginController					= null;
	/// <summary>
	/// Looked up by stage number to pick the start label text and to position the heart icon.
	/// </summary>
	[Injection(false)] MapController							mapController					= null;

	/// <summary>
	/// Lays out the panel first, then refreshes the record scroll view each time RefreshReady is
	/// called; Update drives it every frame.
	/// </summary>
	UIObjectsInitializer 								objectsInitializer					= new UIObjectsInitializer();

	#endregion
	//---------------------------------------------------------------------------






	//---------------------------------------------------------------------------
	#region | Resources |

	//--------------------------------------------------
	[SceneInjection("UIRoot", "SelectStageUI_Panel")]							UIPanel				selectStagePanel						= null;
	/// <summary>
	/// Slid in and out by the sliding-panel tweens; hidden while the major-city intro plays.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Window")]					GameObject			windowObject						= null;
	/// <summary>
	/// Background faded in and out by the panel tweens; its alpha is zeroed at the start of the
	/// major-city intro.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Background_Sprite")]		UISprite			backgroundSprite						= null;
	/// <summary>
	/// Its top color is tinted for major cities and restored from originalTicketColor otherwise.
	/// </summary>
	[SceneInjection("UIRoot/SelectStageUI_Panel/Window/Background_Sprite")]		UITicketBackground	ticketBackground						= null;


	/// <summary>
	/// Scroll view that holds the ranking cells.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "StageRecordList_ScrollView")]	UIScrollView		recordScrollView			= null;
	/// <summary>
	/// Its view width sets the initial clip x in InitClipAreaChecker.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "StageRecordList_ScrollView")]	UIPanel				recordScrollPanel			= null;
	/// <summary>
	/// Parent of the instantiated record cells.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "StageRecordList_Grid")]		UIGrid				recordGrid			= null;
	/// <summary>
	/// Cells currently instantiated under recordGrid; at most five. Cleared and destroyed by
	/// RemoveAllCells.
	/// </summary>
	List<UISelectStageRecordCustomCell>					recordCells			= new List<UISelectStageRecordCustomCell>();


	/// <summary>
	/// Label that receives the stage name.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "StageTitle_Label")]		UILabel				stageTitleLabel					= null;
	/// <summary>
	/// Label showing the player's own best time.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "MyRecord_Label")]			UILabel				myRecordLabel					= null;
	/// <summary>
	/// Visible only when the stage is loaded and the player has at least one heart.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Start_Button")]			UIButton			startButton					= null;
	/// <summary>
	/// Visible only when the stage is loaded and the player has no hearts.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "BuyHeart_Button")]		UIButton			buyHeartButton					= null;

	/// <summary>
	/// Busy indicator shown while a friends' record query is pending and hidden when its reply
	/// arrives.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "StageRecord_Indicator_Sprite")]UISprite	recordIndicatorSprite					= null;
	/// <summary>
	/// Shown whenever the record list ends up empty.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "No_Have_Records_Label")]	UILabel				noRecordsLabel					= null;

	/// <summary>
	/// First of the three star sprites.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Star1")]					UISprite			star1Sprite					= null;
	/// <summary>
	/// Second of the three star sprites.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Star2")]					UISprite			star2Sprite					= null;
	/// <summary>
	/// Third of the three star sprites.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Star3")]					UISprite			star3Sprite					= null;
	/// <summary>
	/// Star sprites in display order; SetStarCount turns on the first N.
	/// </summary>
	List<UISprite>										starSprites					= new List<UISprite>();


	/// <summary>
	/// Magnet item cell.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "1_Magnet")]				UISelectStageItemCell		magnetCell		= null;
	/// <summary>
	/// Whirlpool item cell.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "2_Whirlpool")]			UISelectStageItemCell		whirlpoolCell		= null;
	/// <summary>
	/// Clock item cell.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "3_Clock")]				UISelectStageItemCell		clockCell		= null;
	/// <summary>
	/// The one cell declared as a check cell, so it can be selected by toggle.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "4_GoldDouble")]			UISelectStageItemCheckCell	goldDoubleCell		= null;
	/// <summary>
	/// Filled in OnRegistered in the order magnet, whirlpool, clock, gold-double; index 3 is used
	/// to place the description balloon.
	/// </summary>
	List<UISelectStageItemCell>							itemCells		= new List<UISelectStageItemCell>();


	/// <summary>
	/// Shown in place of the buttons until the stage is loaded.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "StageLoading_Sprite")]	UISprite			stageLoadingSprite						= null;
	/// <summary>
	/// Start button text, chosen by stage kind; the heart icon is placed relative to its bounds.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Start_Label")]			UILabel				startLabel						= null;
	/// <summary>
	/// Heart icon placed beside the start label.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Heart_Sprite")]			UISprite			heartSprite						= null;
	/// <summary>
	/// Balloon shown only when the selection grants bonus time.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "TextBalloon_Plus5Seconds")]GameObject			plus5SecondsBalloon						= null;
	/// <summary>
	/// Text of the bonus-time balloon, set when a stage is selected.
	/// </summary>
	[SceneInjection("UIRoot/SelectStageUI_Panel/TextBalloon_Plus5Seconds/TextBalloon_Label")]UILabel	plus5SecondsLabel					= null;


	/// <summary>
	/// Item area background; its color is tinted for major cities like the ticket.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Item_Background_Sprite")]	UISprite			itemBackgroundSprite						= null;

	/// <summary>
	/// Swapped in for normalCityIcon at the end of the major-city intro.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Icon_MajorCity_Sprite")]	GameObject			majorCityIcon						= null;
	/// <summary>
	/// Shown by every inner tween, so the intro must swap icons after its tween call.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "Icon_NormalCity_Sprite")]	GameObject			normalCityIcon						= null;
	/// <summary>
	/// Description balloon pointing at the gold-double cell; hidden at registration and again when
	/// its outer tween finishes.
	/// </summary>
	[SceneInjection("UIRoot", "SelectStageUI_Panel", "TextBalloon")]			GameObject			textBalloon						= null;
	/// <summary>
	/// Its height is fitted to the label text when the balloon opens.
	/// </summary>
	[SceneInjection("UIRoot/SelectStageUI_Panel/TextBalloon/TextBalloon_Sprite")]UISprite			textBalloonSprite						= null;
	/// <summary>
	/// Text of the description balloon.
	/// </summary>
	[SceneInjection("UIRoot/SelectStageUI_Panel/TextBalloon/TextBalloon_Label")]UILabel				textBalloonLabel						= null;
	

	/// <summary>
	/// Full-screen panel for the major-city intro, shown through the "MajorCity" layer.
	/// </summary>
	[SceneInjection("UIRoot", "MajorCity_Panel")]								UIPanel				majorCityPanel						= null;
	/// <summary>
	/// Fades from white to black during the first second of the intro.
	/// </summary>
	[SceneInjection("UIRoot", "MajorCity_Panel", "Background_Sprite")]			UISprite			majorCityBackgroundSprite						= null;
	/// <summary>
	/// Fades out and grows during the second phase of the intro.
	/// </summary>
	[SceneInjection("UIRoot", "MajorCity_Panel", "Checkpoint_Sprite")]			UISprite			checkpointSprite						= null;
	/// <summary>
	/// Receives the city background texture and fades from black to full color during the intro.
	/// </summary>
	[SceneInjection("UIRoot", "MajorCity_Panel", "City_Texture")]				UITexture			cityTexture						= null;
	

	#endregion
	//---------------------------------------------------------------------------






	//---------------------------------------------------------------------------
	#region | Fields |

	//--------------------------------------------------
	bool								isStageLoaded							= false;	
	/// <summary>
	/// Backing field of StageNumber; write through the property so the labels and stars stay in
	/// sync.
	/// </summary>
	int									stageNumber							= 0;
	/// <summary>
	/// Copied from the latest SelectStage message.
	/// </summary>
	bool								immediateStart							= false;
	/// <summary>
	/// Copied from the latest SelectStage message.
	/// </summary>
	bool								bonusTime							= false;
	/// <summary>
	/// Created in OnRegistered and refreshed after each scroll view layout; decides which record
	/// cells lie inside the clip area.
	/// </summary>
	ClipAreaChecker						clipAreaChecker							= null;
	/// <summary>
	/// Captured in OnRegistered so a normal city can restore the ticket after a major city tinted
	/// it.
	/// </summary>
	Color								originalTicketColor;
	/// <summary>
	/// Captured in OnRegistered so the item background can be restored after the major-city tint.
	/// </summary>
	Color								originalItemBackgroundColor;
	/// <summary>
	/// Locks the stage buttons while a game start transition runs from outside game mode.
	/// </summary>
	MapUIController.OneLockStageButton  stageButtonLock							= new MapUIController.OneLockStageButton();
	/// <summary>
	/// Set when the gold-double item is unlocked through an achievement; the next inner tween opens
	/// the balloon once and clears it.
	/// </summary>
	bool								showDescriptionBalloon							= false;
	/// <summary>
	/// True from StartGame until the window is shown again; it makes the close tween start the
	/// stage instead of cancelling, and skips the background tweens.
	/// </summary>
	bool                                isStartingGame							= false;
	/// <summary>
	/// Tint used for both the ticket and the item background on major-city stages.
	/// </summary>
	readonly Color						majorCityColor							= ColorEx.FromInt(225, 86, 86);
	
	#endregion
	//---------------------------------------------------------------------------





	//---------------------------------------------------------------------------
	#region | Properties |

	bool IsStartingGame
	{
		// Returns the backing field.
		get { return isStartingGame; }
		// Sets the backing field.
		set { isStartingGame = value; }
	} 

	/// <summary>
	/// Setting the stage number also updates the title and the personal record.
	/// </summary>
	int StageNumber
	{
		get { return stageNumber; }
		set
		{
			stageNumber = value;
			stageTitleLabel.text = MapController.GetStageName(stageNumber);
            // Clear records are keyed by stage number; a missing key means the stage was never
            // cleared.
            var records = Model.GameInfo.DictReadOnlyClearRecordInfo;
            if (records.ContainsKey(value))
			{
                var rec = records[value];
				// Splits a time in seconds into whole minutes and leftover seconds; for 125.7, min
				// = 2 and sec = floor(125.7 - 120) = 5.
				int min = Mathf.FloorToInt(rec.time / 60f);
				int sec = Mathf.FloorToInt(rec.time - min * 60);
				myRecordLabel.text = string.Format(RECORD_TEXT_FORMAT, min, sec);
                // The star count comes from the stored record; 0 hides every star.
                SetStarCount(rec.star);
			}
			else
			{
				myRecordLabel.text = RECORD_TEXT_NORECORD;
                SetStarCount(0);
			}
		}
	}
	#endregion
	//---------------------------------------------------------------------------






	//===========================================================================
	#region | UIController |

	//--------------------------------------------------
	public override void Update()
	{
		// Runs the base sliding-panel update before the record list.
		base.Update();

		// Update ObjectsInitializer
		if (!objectsInitializer.Done)
		{
			// Until the panel itself is initialized, the record scroll view is not touched.
			objectsInitializer.UpdatePanel(selectStagePanel);
		}
		else 
		{
			// Becomes true after RefreshReady is called, such as when the layer is shown or
			// records arrive.
			if (objectsInitializer.IsRefreshReady(recordScrollView))
			{
				objectsInitializer.UpdateScrollView(recordScrollView, recordGrid, recordScrollPanel);
				// The clip position takes the scroll view's current position before the cells
				// are checked (each cell judges its own clip area).
				clipAreaChecker.initialPosition = recordScrollView.transform.localPosition;
				UpdateClipArea();
			}
		}
	}


	/// <summary>
	/// Wires the panel once when the controller is registered; the lists built here are used from
	/// then on.
	/// </summary>
	public override void OnRegistered()
	{
		base.OnRegistered();
		
		// Registers the window and background with the sliding-panel base under the layer name
		// "SelectStageUI".
		InitSlidingPanel("SelectStageUI", windowObject, backgroundSprite, true);
		// Must come after the scene fields are injected, since it reads the scroll view's position
		// and view size.
		InitClipAreaChecker();


		// The order of these four adds is relied on: index 3 is the gold-double cell.
		itemCells.Add(magnetCell);
		itemCells.Add(whirlpoolCell);
		itemCells.Add(clockCell);
		itemCells.Add(goldDoubleCell);
		
		starSprites.Add(star1Sprite);		
		starSprites.Add(star2Sprite);
		starSprites.Add(star3Sprite);

		// Take the colors before any major-city tint is applied, so they can be restored later.
		originalTicketColor = ticketBackground.topColor;
		originalItemBackgroundColor = itemBackgroundSprite.color;
		// Start with the description balloon hidden.
		textBalloon.SetActive(false);
	}

	#endregion
	//---------------------------------------------------------------------------  
	




	//---------------------------------------------------------------------------
	#region | Event Handlers |

	//--------------------------------------------------
	[Handler]private void Handler_SelectStageUIController(SelectStage msg)
	{
		// Assigned through the property, so the title, record label and stars change at once.
		StageNumber 					= msg.stageNumber;
		immediateStart 						= msg.immediateStart;
		bonusTime 					= msg.bonusTime;

        // Side stages have their own load check; regular stages are checked by number.
        if (Model.Data.IsSideStageNumber(StageNumber))
            isStageLoaded = loadingController.IsSideStageLoaded();
        else
		    isStageLoaded 					= loadingController.IsStageLoaded(StageNumber);
		if(!isStageLoaded)
		{
		    // The StageLoaded reply is matched against StageNumber in
		    // Handler_LoadingController_StageLoaded.
		    loadingController.LoadStage(StageNumber);
		}

        // Shows the loading sprite, start button or buy-heart button for the current state.
        SetUIButtonState();

		plus5SecondsBalloon.SetActive(msg.bonusTime);
		// Localized balloon text, formatted with the argument 3.
		plus5SecondsLabel.text				= Model.Localization.Format(5565379u, 3);
		// Showing the layer triggers Handler_SelectStageUI_Layer_Enabled, which does the rest of
		// the setup.
		Melvezo.UIELayerManager.SetVisible("SelectStageUI", true);
	}
	
	[Handler]
	public void Handler_LoadingController_StageLoaded(LoadingController.StageLoaded msg) 
	{
		// Load replies are ignored while the window is closed.
		if (!selectStagePanel.gameObject.activeSelf)
			return;
		// Only a reply for the stage on display enables the buttons; a reply for another stage is
		// ignored.
		if (StageNumber == msg.StageNumber)
		{
			// Marks the stage as loaded.
			isStageLoaded = true;
			// Shows the start or buy-heart button in place of the loading sprite.
			SetUIButtonState();
		}
	}

	[Handler("SelectStageUI")]private void Handler_SelectStageUI_Layer_Enabled(UIELayerManager.Showed msg)
	{
		// When the layer becomes visible, the window is set up; when it is hidden, the list is
		// torn down.
		if(msg.isVisible)
		{
			// Check MajorCity
			var city = Model.Data.FindCity(StageNumber);
			// The intro plays only when the map is visible and the stage belongs to a major city;
			// otherwise the window slides in at once.
			if (Melvezo.UIELayerManager.GetVisible("Map") && city != null && city.isMajorCity)
			{
				// Turns on the "InputBlock" layer while the intro plays.
				Melvezo.UIELayerManager.SetVisible("InputBlock", true);
				
				// The window stays hidden until the coroutine finishes its intro and shows it.
				windowObject.SetActive(false);
				// Runs the intro on the panel, which shows the window itself when it ends.
				selectStagePanel.StartCoroutine(Coroutine_EnterMajorCity(city));
			}
			else 
			{
				// Shows the window right away.
				windowObject.SetActive(true);
				// Slides the window in with sound but without the background tween.
				BeginPanelInnerTween(true, false);
			}
			
			// Hides the busy indicator; LoadStageRecords turns it back on only when a query is
			// sent.
			recordIndicatorSprite.gameObject.SetActive(false);

			UpdateItemInfoes();
			SetUIButtonState();

			if (!loginController.IsLoggedIn)
			{
				// With no login, the list is built from local records at once.
				InitStageRecordsResources();
			}
			else 
			{
				// With a login, the list may be filled later by
				// Handler_ParseController_GetStageRecords.
				LoadStageRecords();
			}

			// Asks Update to lay out the scroll view again on a later frame.
			objectsInitializer.RefreshReady(recordScrollView);
			// Reset here so a new visit behaves as a plain selection until Start is pressed.
			IsStartingGame 						= false;
		}
		else 
		{
			// On hide, scroll back to the top and destroy every record cell so the next stage
			// starts empty.
			recordScrollView.ResetPosition();
			RemoveAllCells();
		}
	}

	/// <summary>
	/// Passes the current record cells to the clip checker.
	/// </summary>
	void UpdateClipArea()
	{
        clipAreaChecker.UpdateInClipArea(recordCells);
	}

	[Handler("SelectStageUI_Panel/Start_Button")]private void Handler_SelectStageUI_Panel_GameStartButton(UIEEventDispatcher.Clicked msg)
	{
	    // If no heart can be spent, the click does nothing: no sound and no start.
	    if (!Model.GameInfo.SpendHeart())
        {
            return;
        }

		// Vibration and button sound are played only after the heart was spent.
		Vibration.Play(6);
		MasterAudio.PlaySound("ButtonPressed");

		// Starts the save, the transition and the close tween that later dispatches StartStage.
		StartGame();

		// Plays the stage-start sound.
		MasterAudio.PlaySound("StageStartUI_Airplane");
	}

	[Handler("SelectStageUI_Panel/BuyHeart_Button")]private void Handler_SelectStageUI_Panel_BuyHeartButton(UIEEventDispatcher.Clicked msg)
	{
        // Looks up the shop product of type "heart".
        var item = Model.ShopInfo.FindByType("heart");
        // The purchase window opens only for a product the shop reports as available.
        if (!Model.ShopInfo.CheckAvailableProduct(item))
            return;

		// Plays the button sound.
		MasterAudio.PlaySound("ButtonPressed");

		// Opens the purchase window for the heart product; a successful refill arrives as
		// ItemPurchased with isRefillHeart set.
		var message = new PurchaseItemUIController.RequestOpen() { shopItemInfo = item };
		GameSystem.Dispatch(message);
	}

	/// <summary>
	/// A newly created heart may switch the buy-heart button back to the start button.
	/// </summary>
	[Handler]
	private void Handler_Model_GameInfo_CreatedHeart(GameInfo.HeartCreated msg)
    {
        // Refreshes the buttons for the new heart count.
        SetUIButtonState();
    }

	[Handler("SelectStageUI_Panel/Exit_Button")]private void Handler_SelectStageUI_Panel_ExitButton(UIEEventDispatcher.Clicked msg)
	{
		// Goes through the override, so it is refused while the purchase window is open.
		ClosePanel();
	}

	[Handler("SelectStageUI_Panel/ItemAdd_Button")]private void Handler_SelectStageUI_Panel_ItemButton(UIEEventDispatcher.Clicked msg)
	{
        // The cell is found by walking up from the clicked button; clicks outside an item cell are
        // ignored.
        var uiEventDispatcher = msg.Property as UIEEventDispatcher;
        var cell = uiEventDispatcher.FindParentComponent<UISelectStageItemCell>();
        if (cell == null)   return;

		// Plays the button sound.
		MasterAudio.PlaySound("ButtonPressed");

        // Opens the purchase window for the product stored in the cell by UpdateItemInfoes.
        var message = new PurchaseItemUIController.RequestOpen() { shopItemInfo = cell.shopItemInfo };
		GameSystem.Dispatch(message);
	}

	[Handler("SelectStageUI_Panel/Toggle_Button")]private void Handler_SelectStageUI_Panel_ToggleButton(UIEEventDispatcher.StateChanged msg)
	{
        // Toggles outside a check cell are ignored.
        var uiEventDispatcher = msg.Property as UIEEventDispatcher;
        var cell = uiEventDispatcher.FindParentComponent<UISelectStageItemCheckCell>();
        if (cell == null) return;

		// Only plays the sound; the toggle's value is read later by GetCheckedItems when the stage
		// starts.
		MasterAudio.PlaySound("ButtonPressed");
	}

	[Handler]private void Handler_ParseController_GetStageRecords(ParseController.GetStageRecords msg) 
	{
		// Hidden first, so the indicator goes away even on failure or when the window is closed.
		recordIndicatorSprite.gameObject.SetActive(false);

		// A failed query or a closed window leaves the list as it is.
		if (!msg.success || !selectStagePanel.gameObject.activeSelf) 
		{
			return;
		}

		// Rebuilds the list from the records now held by the model.
		InitStageRecordsResources();

		// Asks Update to lay out the new cells and refresh the clip area.
		objectsInitializer.RefreshReady(recordScrollView);
	}

	/// <summary>
	/// Only successful purchases made while the window is open refresh anything.
	/// </summary>
	[Handler]private void Handler_ParseController_ItemPurchased(ParseController.ItemPurchased msg)
	{
		if (!selectStagePanel.gameObject.activeSelf)   return;
		if (!msg.success) return;

        // A heart refill changes only the buttons; any other purchase changes item counts and
        // states.
        if (msg.isRefillHeart)
        {
		    // Refreshes the buttons after a heart refill.
		    SetUIButtonState();
        }
        else
        {
            // Refreshes item counts and states after an item purchase.
            UpdateItemInfoes();
        }
	}

	/// <summary>
	/// Profile images load on their own; each one is applied to every cell whose record id matches
	/// the profile id.
	/// </summary>
	[Handler]private void Handler_SelectStageUI_CustomCell_DownloadImage(Person.ProfileLoaded msg) 
	{
		for (int z = 0; z < recordCells.Count; z++) 
		{
			var cell = recordCells[z];
			// Skips cells that belong to other profiles.
			if (cell.StageConciseRecord.recordId != msg.Profile.Id)
				continue;

			// Hands the loaded profile texture to the matching cell.
			cell.UpdateLoadedImage(msg.Profile.GetProfileTexture());
		}
	}

	/// <summary>
	/// When starting, the close tween leaves the major-city layer up; it is hidden here once the
	/// stage has started.
	/// </summary>
	[Handler]private void Handler_WaterTossController(WaterTossController.StageStarted msg)
	{
		// Hides the "MajorCity" layer.
		Melvezo.UIELayerManager.SetVisible("MajorCity", false);
	}


	[Handler]private void Handler_AchievementController_AchievementUnlocked(AchievementController.AchievementUnlocked msg)
	{
		// Only item rewards matter here.
		if (msg.rewardType != RewardType.Item)    return;
		// Only the gold-double (pointBonus) item triggers the balloon.
		if (msg.achievement.item != Model.Data.pointBonus.id)     return;

		// Deferred to the next inner tween, which opens the balloon and clears this flag.
		showDescriptionBalloon = true;
	}

	/// <summary>
	/// Places a text balloon above the gold-double cell and hides it when its outer tween ends.
	/// </summary>
	void OpenDescriptionBalloon()
	{
		textBalloon.SetActive(true);
		
		// Fits the sprite to the label text plus 35 units of padding; text printed 60 units tall
		// gives a height of 95.
		textBalloonSprite.height = (int)(textBalloonLabel.printedSize.y + 35f);
		
		// Uses itemCells[3], the gold-double cell, then lifts the balloon 80 units above it.
		var position = itemCells[3].transform.localPosition;
		position.y                  += 80f;
		TweenMaker.TutorialPointInner(textBalloon, position);
		var tc = TweenMaker.TutorialPointOuter(textBalloon, 5f);
		
		// NGUI's one-shot flag removes this callback after it runs once, so callbacks do not pile
		// up across openings.
		EventDelegate.Add(tc.onFinished, delegate() { textBalloon.SetActive(false); }, true);
		// Makes the balloon sprite fully opaque.
		textBalloonSprite.alpha = 1f;
	}
    #endregion
    //--------------------------------------------------





    //---------------------------------------------------------------------------
    #region | Operations |

    //override ------------------------------------------    
	protected override void BeginPanelInnerTween(bool playSound = true, bool isPlayBackgroundTween = true, float offset = -1500f)
	{
		// The base call slides the window; the steps below restyle it for the current stage.
		base.BeginPanelInnerTween(playSound, isPlayBackgroundTween, offset);

        // 메이저 도시면 배경을 핑크 한장짜리로 표시한다.
        var city = Model.Data.FindCity(StageNumber);
        if (city != null && city.isMajorCity) {
            ticketBackground.topColor = majorCityColor;
            itemBackgroundSprite.color = majorCityColor;
        } else {
            ticketBackground.topColor = originalTicketColor;
            itemBackgroundSprite.color = originalItemBackgroundColor;   
        }

        // Redraws the ticket with the chosen top color.
        ticketBackground.Refresh();
		// Every inner tween resets the icons to normal; the major-city intro swaps them back
		// afterwards.
		normalCityIcon.SetActive(true);
		majorCityIcon.SetActive(false);

		// During a start the background is left alone, so it is not faded in again.
		if (!IsStartingGame) 
		{
			TweenMaker.BackgroundInner(backgroundSprite, 0f);
		}
		
		// A pending achievement balloon is shown once, then the flag is cleared.
		if (showDescriptionBalloon)
		{
			OpenDescriptionBalloon();
			showDescriptionBalloon = false;
		}
	}
	/// <summary>
	/// Adds background tweens to the base slide-out, except when a game is starting.
	/// </summary>
	protected override void BeginPanelOuterTween(bool isPlayBackgroundTween = true, float outterOffset = 1500f)
	{
		// The base call slides the window out.
		base.BeginPanelOuterTween(isPlayBackgroundTween, outterOffset);

		// On a plain close, both the backdrop and the city texture fade out.
		if (!IsStartingGame)
		{
			TweenMaker.BackgroundOuter(backgroundSprite, 1f);
			TweenMaker.BackgroundOuter(cityTexture, 1f);
		}
	}

	/// <summary>
	/// Runs once the window has slid out; IsStartingGame decides between starting the stage and
	/// cancelling.
	/// </summary>
	protected override void OnFinishPanelOuterTween()
	{
		base.OnFinishPanelOuterTween();

		if (!IsStartingGame)
		{
			// On cancel, the major-city layer is hidden here; on start it stays up until
			// StageStarted arrives.
			Melvezo.UIELayerManager.SetVisible("MajorCity", false);
		}

		if (IsStartingGame)
        	{
			var msg 								= new StartStage();
			msg.stageNumber 					= StageNumber;
			msg.immediateStart						= immediateStart;
			msg.bonusTime				= bonusTime;
			// Item toggles are read now, at the moment of starting, not when they were clicked.
			msg.items					= GetCheckedItems();

		    // With immediateStart the message is reserved with no delay; otherwise it waits
		    // STAGE_START_DELAY, 1 second.
		    if(immediateStart)
				GameSystem.ReserveDispatch(0f, msg);
			else	
				GameSystem.ReserveDispatch(STAGE_START_DELAY, msg);
		}
		else 
		{
			// Tells listeners that the player left without starting.
			var msg 								= new SelectionCanceled();
			GameSystem.Dispatch(msg);
		}
	}

    /// <summary>
    /// Refuses to close while the purchase window is open, returning false without calling the
    /// base.
    /// </summary>
    protected override bool ClosePanel()
    {
		// Reads whether the "PurchaseItemUI" layer is visible.
		var is_purchase_layer_visible = Melvezo.UIELayerManager.GetVisible("PurchaseItemUI");
        if (is_purchase_layer_visible)  return false;

        // Otherwise uses the base close behavior and returns its result.
        return base.ClosePanel();
	}
	#endregion
	//---------------------------------------------------------------------------






	//---------------------------------------------------------------------------
	#region | StageRecords |

	//--------------------------------------------------
	protected void InitStageRecordsResources()
	{
		// Merges friends' records for this stage with the player's own clear record, then builds
		// the ranking from them.
		var other_msgs                      = Model.UserInfo.RecordsSet;
        // Checks whether the player has a clear record for this stage.
        var has_current_stage_msg           = Model.GameInfo.DictReadOnlyClearRecordInfo.ContainsKey(StageNumber);
		// Checks whether friends' records exist for this stage.
		bool has_the_records 				= other_msgs.ContainsKey(StageNumber);
		
		// With neither source, only the empty label is shown and no cells are built.
		if (!has_the_records && !has_current_stage_msg)
		{
			ShowNoHaveLabel(true);
			return;
		}

		// List that collects the records for the ranking.
		var relevant_names = new List<StageConciseRecord>();

		if (has_the_records)
		{
			var otherRecords 				= other_msgs[StageNumber];

			// Friends' records for this stage are added first.
			relevant_names.AddRange(otherRecords);
		}
		if (has_current_stage_msg)
		{
			var currRecord                      = Model.GameInfo.DictReadOnlyClearRecordInfo[StageNumber];
			// The player's own record is converted to the same concise form so it can be ranked
			// with friends' records.
			var converted                       = StageConciseRecord.From(currRecord);
			relevant_names.Add(converted);
		}

		// Builds the ranking from the combined list.
		CreateTableViewCellsFromRecordsInfo(relevant_names);
	}
	/// <summary>
	/// Wires the clip checker to the record scroll view and grid.
	/// </summary>
	protected void InitClipAreaChecker()
	{
		clipAreaChecker						= new ClipAreaChecker();
		clipAreaChecker.uiScrollView			= recordScrollView;
		clipAreaChecker.uiGrid			= recordGrid;
		var clip_position				= recordScrollView.transform.localPosition;
		// Starts the clip position half a view width to the left of the scroll view; a 600-wide
		// view gives x = -300.
		clip_position.x					= -recordScrollPanel.GetViewSize().x / 2f;
		clipAreaChecker.initialPosition					= clip_position;
	}

	/// <summary>
	/// Destroys the old cells, then builds up to five ranked cells from the records.
	/// </summary>
	void CreateTableViewCellsFromRecordsInfo(List<StageConciseRecord> records) 
	{
		// Old cells are destroyed first, so rebuilding never duplicates entries.
		RemoveAllCells();

        var grid_trans      = recordGrid.transform;
		// Sorts the caller's list in place by ascending time, so the fastest record ranks first.
		records.Sort((x, z) => { return x.time.CompareTo(z.time); });
   	    
        // At most five cells are built; with 8 records, only the five fastest appear.
        for (int i = 0; i < Math.Min(5, records.Count); i++) 
        {
            var obj = Repository.Instantiate("StageRecord_Cell");

            // If no instance can be made, the loop stops and keeps the cells built so far.
            if (obj == null) 
            {
                Debug.Log("SelectStageUIController - CreateTableViewCellsFromRecordsInfo >> No Instances");
                break;
            }

            var stageRecordCell         = obj.GetComponent<UISelectStageRecordCustomCell>();

            // Reparented under the grid at unit scale and zero position; the grid repositions it
            // during the next scroll view refresh.
            stageRecordCell.transform.parent = grid_trans;
            stageRecordCell.transform.localScale = Vector3.one;
            stageRecordCell.transform.localPosition = Vector3.zero;
            
            stageRecordCell.gameObject.SetActive(true);
            
            stageRecordCell.StageConciseRecord = records[i];
            // The rank is 1-based: the fastest record gets 1.
            stageRecordCell.Score = i + 1;
            
            // A four-digit suffix such as "0002" keeps cell names unique and in rank order.
            stageRecordCell.name += string.Format("{0:0000}", i);

            recordCells.Add(stageRecordCell);
        }

        // Shows the empty label when no cell was built, including when the first instantiation
        // fails.
        if (recordCells.Count <= 0) 
        {
            ShowNoHaveLabel(true);
        }
        else 
        {
            ShowNoHaveLabel(false);
        }

	}

	/// <summary>
	/// Destroys every record cell and empties the list.
	/// </summary>
	void RemoveAllCells() 
	{
		for (int i = 0; i < recordCells.Count; i++) 
		{
			// Destroys each cell's game object.
			GameObject.Destroy(recordCells[i].gameObject);
		}

		// Empties the list once every cell is destroyed.
		recordCells.Clear();
	}


	/// <summary>
	/// Builds the list with a cloud query for logged-in players; the reply comes back as
	/// ParseController.GetStageRecords.
	/// </summary>
	void LoadStageRecords() 
	{
        // Checks whether the player has any active friends.
        bool has_target = Model.UserInfo.ActiveFriends.Count > 0;
        bool current_stage = Model.GameInfo.DictReadOnlyClearRecordInfo.ContainsKey(StageNumber);

		// With no friends and no own record there is nothing to show, so no query is made.
		if (!has_target && !current_stage) 
		{
			ShowNoHaveLabel(true);
			return;
		}

		// Hides the empty label while records are being fetched.
		ShowNoHaveLabel(false);

		// Turned off by the GetStageRecords handler when the reply arrives.
		recordIndicatorSprite.gameObject.SetActive(true);

		// Collects the ids of the active friends.
		var relevant_names = Model.UserInfo.ActiveFriends.Select(p => p.Id).ToList();

		// With no friend ids, a successful reply is dispatched right away, so the same handler
		// builds the list from local data.
		if (relevant_names.Count <= 0) 
		{
			var msg = new ParseController.GetStageRecords() { success = true };
			GameSystem.Dispatch(msg);
			return;
		}

        // Asks the cloud for friends' clear records on this stage.
        Cloud.QueryFriendsStageClear.CallAsync(StageNumber, relevant_names);
	}

	/// <summary>
	/// Turns the no-records label on or off.
	/// </summary>
	void ShowNoHaveLabel(bool show) 
	{
		noRecordsLabel.gameObject.SetActive(show);
	}

	#endregion
	//---------------------------------------------------------------------------






	//---------------------------------------------------------------------------
	#region | ItemController |

    //--------------------------------------------------
    void UpdateItemInfoes()
    {
        // Without a current user, every item cell is marked Used and no lookup is done.
        if (Model.UserInfo.MyMe == null)
        {
            foreach (var uiItem in itemCells)
            {
                uiItem.Used = true;
            }
            return;
        }

        // Each cell is matched to its data item, swapped for the unlimited version if one exists,
        // then paired with its cash shop product.
        var itemList = Model.ShopInfo.allItemList;

        foreach (var uiItem in itemCells)
        {
            Item item;
            // Maps the cell's type to the item definition; unknown types give null.
            switch (uiItem.type)
            {
                case GameItemType.Magnet:
                    item = Model.Data.magnet;
                    break;
                case GameItemType.Vortex:
                    item = Model.Data.vortex;
                    break;
                case GameItemType.TimeBonus:
                    item = Model.Data.timeBonus;
                    break;
                case GameItemType.PointBonus:
                    item = Model.Data.pointBonus;
                    break;
                default:
                    item = null;
                    break;
            }
            
            if (item == null) 
            {
                // Cells with no matching item are marked Used and skipped.
                uiItem.Used = true;
                continue;
            }

            // If an unlimited item is returned, it replaces the base item for the shop lookup and
            // the count.
            var unlimitedItem = Model.GameInfo.GetUnlimitedItem(item);
            if(unlimitedItem != null) 
            {
                item = unlimitedItem;
            }

            // The shop product must match the item's server name and be bought with cash; if there
            // is none, the cell is marked Used.
            var uiItemData = itemList.Find(product => product.type == item.serverName && product.purchase == "cash");
            if (uiItemData == null) 
            {
                uiItem.Used = true;
                continue;
            }

            // The stored product is what the add button opens in the purchase window.
            uiItem.shopItemInfo = uiItemData;
            uiItem.item = item;

            // Locked items are marked Used; unlocked ones are cleared.
            if (!Model.GameInfo.IsItemUnlocked(item)) 
            {
                uiItem.Used = true;
            }
            else 
            {
                uiItem.Used = false;
            }
            
            // Shows the count of the item chosen above.
            uiItem.ItemCount = Model.GameInfo.GetItemCount(item);
        }
    }
    #endregion
    //---------------------------------------------------------------------------






    //---------------------------------------------------------------------------
    #region | Game |

    //--------------------------------------------------
    void StartGame()
    {
		// Asks for a save before the transition begins.
		GameSystem.Dispatch(new StorageController.RequestSave());
		
		// Set before the tween, so the tween overrides skip background fades and the finished
		// tween dispatches StartStage.
		IsStartingGame                      	    = true;
		// Slides the panel out without a sound.
		BeginPanelOuterTween(false);

		// Outside game mode, the trivia fade starts now, the plain fade is reserved 1 second
		// later, and the stage buttons stay locked until both are over.
		if ((ModeController.State)modeController.state != ModeController.State.Game)
		{
			const float lockTime            = 1.2f;
            GameSystem.Dispatch(new TransitionController.TriviaFadeInOutCall() { time = lockTime, stageIndex = StageNumber });
			var fadeCall          = new TransitionController.FadeInOutCall();
			fadeCall.time       = lockTime;
			GameSystem.ReserveDispatch(1f, fadeCall);
			
			stageButtonLock.Lock("Game Start");
			// Unlocks after 1 + 1.2 + 0.5 = 2.7 seconds: the reserve delay, the fade time and a
			// half-second margin.
			stageButtonLock.Unlock(1 + fadeCall.time + 0.5f, "Game Start");
		}
		else
		{
			const float lockTime            = 1.2f;
            GameSystem.Dispatch(new TransitionController.TriviaFadeInOutCall { time = lockTime, stageIndex = StageNumber });
			// In game mode, both fades are dispatched at once with the same 1.2-second time and no
			// button lock.
			GameSystem.Dispatch(new TransitionController.FadeInOutCall { time = lockTime });
		}

        {
            // Dispatched right after the transitions are requested.
            var message                     = new PrepareStartStage();
            GameSystem.Dispatch(message);
        }
    }
    #endregion
    //---------------------------------------------------------------------------






    //---------------------------------------------------------------------------
    #region | Others |

    //--------------------------------------------------
    void SetStarCount(int count)
    {
		// Turns on the first count stars and hides the rest; a count of 2 shows stars 1 and 2, 0
		// hides all, and counts above 3 show all three.
		var star_count = starSprites.Count;
		for(int i = 0; i < star_count; ++i)
		{
			if(i < count)
				starSprites[i].gameObject.SetActive(true);
			else
				starSprites[i].gameObject.SetActive(false);
		}
    }

    void SetUIButtonState()
    {
        // Reads the current heart count.
        var heart_count                 = Model.GameInfo.Heart;
        bool has_a_heart                = heart_count > 0;
		// The start and buy-heart buttons never both show; until the stage is loaded, neither
		// shows and the loading sprite appears instead.
		startButton.gameObject.SetActive(has_a_heart && isStageLoaded);
		buyHeartButton.gameObject.SetActive(!has_a_heart && isStageLoaded);
		stageLoadingSprite.gameObject.SetActive(!isStageLoaded);

		// Uses the map stage for the label text; if no stage is found, the label and heart icon
		// are left as they are.
		var stage = mapController.GetStage(stageNumber);
		if (stage != null)
		{
			// Normal and major stages share one start text; pinball stages get another, and other
			// kinds keep the current text.
			if (stage.Setup.Type == MapStageSetup.StageKind.Normal || stage.Setup.Type == MapStageSetup.StageKind.Major)
			{
				startLabel.text = Model.Localization.Format(2001593419u);
			}
			else if (stage.Setup.Type == MapStageSetup.StageKind.Pinball)
			{
				startLabel.text = Model.Localization.Format(2062775928u);
			}

			// The heart icon sits 29 units left of the label's left edge, so it follows the text
			// width after the text changes.
			Bounds bounds							= startLabel.CalculateBounds();
			heartSprite.transform.localPosition 	= new Vector3(bounds.min.x - 29f,
																heartSprite.transform.localPosition.y,
																heartSprite.transform.localPosition.z);
			
			// After the icon moves, the button offset component refreshes its tween target.
			var offset = heartSprite.transform.parent.GetComponent<UIButtonOffset2>();
			offset.RefreshTweenTarget();
		}
    }
    #endregion
    //---------------------------------------------------------------------------






    //---------------------------------------------------------------------------
    #region | MajorCity |

    //--------------------------------------------------
	IEnumerator Coroutine_EnterMajorCity(City city) 
	{
		// Plays the major-city intro: about 1 second of fade to black, a 0.7-second pause, a
		// 2-second checkpoint phase and a 1-second hold, then it shows the window.
		Melvezo.UIELayerManager.SetVisible("MajorCity", true);
		majorCityBackgroundSprite.gameObject.SetActive(true);
		checkpointSprite.gameObject.SetActive(false);
		cityTexture.gameObject.SetActive(false);

		var background_originalColor            = backgroundSprite.color;
		background_originalColor.a              = 0f;
		// The selection backdrop is made fully transparent while the intro covers the screen.
		backgroundSprite.color              = background_originalColor;

		var start_time                          = Time.time;
		var waiting_finish_time                 = start_time + 1f;
		while (Time.time < waiting_finish_time)
		{
			var check_value                     = Time.time - start_time;
			// Goes from 1 to 0 over one second; halfway through, the sprite is mid-gray at 0.5.
			var to_black                        = 1f - Mathf.Clamp01(check_value / 1f);
			majorCityBackgroundSprite.color = new Color(to_black, to_black, to_black, 1f);

			yield return null;
		}
		
		MasterAudio.PlaySound("Map_Start");

		// Waits 0.7 seconds after the sound before showing the checkpoint.
		yield return new WaitForSeconds(0.7f);

		checkpointSprite.gameObject.SetActive(true);
		checkpointSprite.color = Color.white;
		// The checkpoint starts fully opaque at normal scale before the animated phase.
		checkpointSprite.transform.localScale = Vector3.one;

		{
			var message = new MajorCityCheckpoint() { stageNumber = StageNumber };
			GameSystem.Dispatch(message);
		}

		// If there is no texture for the stage, the city texture stays hidden and the checkpoint
		// animates alone.
		var backgroundTexture = backgroundController.FindBackgroundTexture(StageNumber);
		if (backgroundTexture != null) 
		{
			cityTexture.mainTexture = backgroundTexture;
			cityTexture.gameObject.SetActive(true);
			cityTexture.color = Color.black;
		}
		
		var start_time2                         = Time.time;
		var waiting_finish_time2                 = start_time2 + 2f;
		while (Time.time < waiting_finish_time2)
		{
			var check_value                     = Time.time - start_time2;
			var elapsed_rate2					= Mathf.Clamp01(check_value / 2f);
			// Stays 0 for the first second, then rises to 1 by 1.5 seconds; at r = 0.625, 4r - 2 =
			// 0.5.
			var from_pink                       = Mathf.Clamp01(elapsed_rate2 * 4f - 2f);
			// The checkpoint fades out as from_pink rises, in the same window in which the city
			// texture brightens.
			checkpointSprite.color = new Color(1f, 1f, 1f, 1f - from_pink);
			// Grows steadily from scale 1 to 1.4 over the two seconds.
			checkpointSprite.transform.localScale = new Vector3(1f + elapsed_rate2 * 0.4f, 1f + elapsed_rate2 * 0.4f, 1f);

			if (cityTexture.gameObject.activeSelf)
			{
				// Brightens the city texture from black to full color.
				cityTexture.color = new Color(from_pink, from_pink, from_pink, 1f);
			}

			yield return null;
		}

		// Hides the black backdrop, then holds the city image for one more second.
		majorCityBackgroundSprite.gameObject.SetActive(false);
		yield return new WaitForSeconds(1f);

		windowObject.SetActive(true);
		// The inner tween resets the icons to normal, so the major-city icon is set after this
		// call.
		BeginPanelInnerTween(true, false);

		majorCityIcon.SetActive(true);
		normalCityIcon.SetActive(false);
		
		// The record list was filled while the window was hidden, so its layout is refreshed again
		// now.
		objectsInitializer.RefreshReady(recordScrollView);

		{ // 준비가 되었음을 전달한다.
			var message 						= new MajorCityNanaSequence();
			GameSystem.Dispatch(message);
		}

		// Ends the coroutine after one more frame.
		yield return null;
	}


	#endregion
	//--------------------------------------------------------------------------- 






    //---------------------------------------------------------------------------
	#region | CheckedItems |

    //--------------------------------------------------
	List<GameItemType> GetCheckedItems()
	{
		// Only cells that are UISelectStageItemCheckCell instances with their toggle on are
		// returned, in itemCells order; plain item cells are skipped.
		var checkeds = new List<GameItemType>();
		foreach (var item in itemCells)
		{
			// Skips cells that are not check cells.
			var checkedItem = item as UISelectStageItemCheckCell;
			if (checkedItem == null)                    continue;
			// Skips check cells whose toggle is off.
			if (!checkedItem.toggle.value)   continue;

			checkeds.Add(checkedItem.type);
		}
		// An empty list means no item was selected.
		return checkeds;
	}
   #endregion
   //---------------------------------------------------------------------------       
}
// SelectStageUIController 끝
