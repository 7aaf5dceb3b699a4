/*
 * Runs the in-game HUD of a water toss stage as a Module that reacts to dispatched messages and to
 * per-frame Update calls. When a stage is set, it resets the per-stage UI: the star split marks,
 * three random friend records, the animated point counter and the pooled "+N" gain labels. While
 * the main panel is active, each frame moves the time slider, checks which friend record times
 * have been passed, advances the point counter and shows queued gains one at a time. The pause
 * window opens through an OpenedPauseWindow message and closes through an outer tween. That
 * tween's finish callback acts on pause_next_state, and is_tweening_pause_window together with the
 * InputBlock layer keeps opening and closing from overlapping. Item buttons either open a purchase
 * popup or show a balloon explaining why the item can't be used.
 */
using Melvezo;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WaterToss;

/// <summary>
/// Fields tagged Injection are filled with other modules, and fields tagged SceneInjection with
/// scene objects found by path. OnRegistered dereferences several of them at once, so they are
/// expected to be set before it runs.
/// </summary>
public class UIController :Module
{
	private const float FRIEND_THUMBNAIL_POS_X = 270f;
	private const float FRIEND_THUMBNAIL_POS_Y = 0f;
	/// <summary>
	/// The gain label x is half the width of the current point label; for example, a width of 120
	/// gives 60.
	/// </summary>
	private const float GAIN_LABEL_POS_DIVISOR = 2f;
	/// <summary>
	/// Local x where a friend thumbnail is placed before its slide-in tween starts; y and z are
	/// kept.
	/// </summary>
	private const float FRIEND_THUMBNAIL_START_X = -300f;
	private const string RECORD_TIME_FORMAT = "{0:0}:{1:00}";
	private const string SPRITE_AWESOME = "PraiseMessage_AWESOME";
	private const string SPRITE_EXCELLENT = "PraiseMessage_EXCELLENT";
	private const string SPRITE_GOOD = "PraiseMessage_GOOD";
	private const string SPRITE_GREAT = "PraiseMessage_GREAT";
	private const string SPRITE_PERFECT = "PraiseMessage_PERFECT";
	private const string SPRITE_SPLENDID = "PraiseMessage_SPLENDID";
	/// <summary>
	/// Size of the gain label pool built in OnRegistered. At most this many "+N" labels are visible
	/// at once, and further gains wait in gain_harvest_points.
	/// </summary>
	private const int GAIN_LABEL_COUNT = 5;
	/// <summary>
	/// Minimum wall-clock seconds between two gain labels appearing, checked against
	/// gain_label_start_time in ShowGetPointUI.
	/// </summary>
	private const float GAIN_LABEL_INTERVAL = 0.1f;

	[Injection( false )] private ModeController mode;
	[Injection( false )] private BackgroundController background_controller;
	[Injection( false )] private WaterTossController water_toss_controller;

	[SceneInjection("UIRoot", "UI_Panel")] private UIPanel uipanel;
	[SceneInjection("3DRoot", "Main Camera")] private Camera main_camera;
	[SceneInjection( "3DRoot", "Background" )] private GameObject background_object;
	[SceneInjection( "3DRoot", "Frame" )] private GameObject frame_object;
	[SceneInjection( "3DRoot", "ParticleBasis" )] private GameObject particle_object;
	[SceneInjection( "3DRoot", "StageBaseRoot" )] private GameObject stage_base_object;
	[SceneInjection( "3DRoot", "StageRoot" )] private GameObject stage_object;

	[SceneInjection( "UIRoot", "UI_Panel", "MainMenu_Button" )] private GameObject main_menu_button_object;
	[SceneInjection("UIRoot", "UI_Panel", "Time_Slider")] private UISlider time_slider;
	[SceneInjection("UIRoot", "UI_Panel", "Friends_Image")] private GameObject friend_texture_backplanes;
	[SceneInjection("UIRoot", "UI_Panel", "MyTime_Sprite")] private UISprite time_line_icon_sprite;
	[SceneInjection("UIRoot", "UI_Panel", "Star2_Split_Sprite")] private Transform star2_split_sprite_trans;
	[SceneInjection("UIRoot", "UI_Panel", "Star3_Split_Sprite")] private Transform star3_split_sprite_trans;
	[SceneInjection("UIRoot", "UI_Panel", "Rearrangement_Marker")] private Transform rearrangement_marker_trans;
	[SceneInjection("UIRoot", "Rearrangement_Marker", "Desc_Label")] private UILabel rearrangement_description_label;

	/// <summary>
	/// Used both to cast rearrangement rays in ProcessRearrangement and to be hidden or shown with
	/// the other 3D parts in ActivateToyParts.
	/// </summary>
	[SceneInjection( "3DRoot", "Main Camera" )] private Camera camera;

	[SceneInjection("UIRoot", "UI_Panel", "Friend1")] private GameObject friend_thumbnail_object1;
	[SceneInjection("UIRoot", "UI_Panel", "Friend2")] private GameObject friend_thumbnail_object2;
	[SceneInjection("UIRoot", "UI_Panel", "Friend3")] private GameObject friend_thumbnail_object3;
	[SceneInjection("UIRoot", "UI_Panel", "Friend1_Texture")] private UITexture friend1_texture;
	[SceneInjection("UIRoot", "UI_Panel", "Friend2_Texture")] private UITexture friend2_texture;
	[SceneInjection("UIRoot", "UI_Panel", "Friend3_Texture")] private UITexture friend3_texture;
	[SceneInjection("UIRoot", "UI_Panel", "FriendTime1_Label")] private UILabel friend_record_timer_label1;
	[SceneInjection("UIRoot", "UI_Panel", "FriendTime2_Label")] private UILabel friend_record_timer_label2;
	[SceneInjection("UIRoot", "UI_Panel", "FriendTime3_Label")] private UILabel friend_record_timer_label3;
	[SceneInjection("UIRoot", "UI_Panel", "Nickname1_Label")] private UILabel friend_nickname_label1;
	[SceneInjection("UIRoot", "UI_Panel", "Nickname2_Label")] private UILabel friend_nickname_label2;
	[SceneInjection("UIRoot", "UI_Panel", "Nickname3_Label")] private UILabel friend_nickname_label3;

	[SceneInjection("UIRoot", "UI_Panel")] private UIPanel main_menu;
	[SceneInjection("UIRoot", "UI_Panel", "PauseWindow")] private GameObject pause_window;
	[SceneInjection("UIRoot/UI_Panel/PauseWindow/CurrentStage_Label")] private UILabel stage_name_label;
	[SceneInjection("UIRoot", "UI_Panel", "PauseBackground_Sprite")] private UISprite pause_background_sprite;
	[SceneInjection("UIRoot", "UI_Panel", "PauseBackground_Input")] private GameObject pause_background_input_object;

	[SceneInjection("UIRoot", "UI_Panel", "ItemAndGold")] private GameObject item_and_gold_gameobject;
	[SceneInjection("UIRoot", "GoldStatus", "Point_Label" )] private UILabel harvest_point_label;

	[SceneInjection( "UIRoot", "UI_Panel", "Pinball" )] private GameObject pinball_ui;
	[SceneInjection( "UIRoot", "MileageStatus", "Point_Label" )] private UILabel pinball_mileage_label;
	[SceneInjection( "UIRoot", "Pinball_5", "Point_Label" )] private UILabel pinball_numbers_5_label;
	[SceneInjection( "UIRoot", "Pinball_10", "Point_Label" )] private UILabel pinball_numbers_10_label;
	[SceneInjection( "UIRoot", "Pinball_20", "Point_Label" )] private UILabel pinball_numbers_20_label;
	[SceneInjection( "UIRoot", "Pinball_40", "Point_Label" )] private UILabel pinball_numbers_40_label;

	[SceneInjection("UIRoot/UI_Panel/Center_Anchor/Judge")] private GameObject jugement_gameobject;
	[SceneInjection("UIRoot/UI_Panel/Center_Anchor/Judge_Sprite")] private UISprite jugement_sprite;
	[SceneInjection("UIRoot/UI_Panel/Center_Anchor/Judge_Sprite")] private TweenScale jugement_tween_scale;
	[SceneInjection("UIRoot/UI_Panel/Center_Anchor/Judge_Sprite")] private TweenAlpha jugement_tween_alpha;
	[SceneInjection("UIRoot/UI_Panel/Center_Anchor/Judge_Sprite")] private TweenPosition jugement_tween_pos;

	[SceneInjection("UIRoot", "UI_Panel", "TextBalloon")] private GameObject balloon_gameobject;
	[SceneInjection("UIRoot", "UI_Panel", "TextBalloon")] private TweenScale balloon_tween_scale;
	[SceneInjection("UIRoot/UI_Panel/TextBalloon/TextBalloon_Label")] private UILabel balloon_textlabel;
	[SceneInjection("UIRoot/UI_Panel/TextBalloon/TextBalloon_Sprite")] private UISprite balloon_sprite;

	[SceneInjection( "UIRoot", "UI_Panel", "Item_Magnet_Button" )] private Transform magnet_activate_button_transform;
	[SceneInjection( "UIRoot", "UI_Panel", "Item_Vortex_Button" )] private Transform vortex_activate_button_transform;
	[SceneInjection("UIRoot", "UI_Panel", "Item_TimeBonus_Button")] private Transform timebonus_activate_button_transform;
	[SceneInjection( "UIRoot", "UI_Panel", "Item_BlueStaff_Button" )] private Transform bluestaff_activate_button_transform;
	[SceneInjection( "UIRoot", "UI_Panel", "Restart_Button" )] private UIButton restart_button;

	[SceneInjection( "UIRoot", "UI_Panel", "GainPointLabel" )] private Transform gain_point_label_root_transform;

	/// <summary>
	/// Net count of press-downs minus releases on the screen input, kept by Handler_ScreenInput.
	/// </summary>
	private int touch_cnt = 0;
	/// <summary>
	/// Off-screen start position handed to the pause window's slide-in tween, 1500 units above the
	/// centre.
	/// </summary>
	private readonly Vector3 pause_window_outer = new Vector3( 0, 1500 );
	/// <summary>
	/// Records picked for the current stage. CheckFriendsRecord reads record_infos[i] for each
	/// index here, so it relies on there being no more records than the three thumbnail slots.
	/// </summary>
	private List<StageConciseRecord> records = new List<StageConciseRecord>();
	/// <summary>
	/// Three thumbnail slots built once in CreateFriendRecordThumbnails, in the order Friend1,
	/// Friend2, Friend3.
	/// </summary>
	private List<FriendRecordThumbnail> record_infos = new List<FriendRecordThumbnail>();
	private RandomRecordPicker random_record_picker = new RandomRecordPicker();
	/// <summary>
	/// What OnFinishPauseWindowOuterTween does once the window has slid out. It must be set before
	/// BeginPauseWindowOuterTween is called.
	/// </summary>
	private PauseNextState pause_next_state;
	/// <summary>
	/// True while the pause window is sliding in or out. CanShowPausePopup and CanClosePausePopup
	/// both refuse while it is set, so a second tween can't start on top of a running one.
	/// </summary>
	private bool is_tweening_pause_window = false;
	/// <summary>
	/// Counts the displayed point value from its current number toward TargetCount. It is
	/// re-initialised per stage with 0.5f as its third argument and stepped by frame time in
	/// UpdateHarvestPointUI.
	/// </summary>
	private TraceCounter harvest_point_trace_counter = new TraceCounter();
	private List<UILabel> gain_label_list = new List<UILabel>();
	/// <summary>
	/// FIFO of individual point gains from HarvestedPointChanged messages, drained one per interval
	/// by ShowGetPointUI.
	/// </summary>
	private Queue<int> gain_harvest_points = new Queue<int>();
	/// <summary>
	/// Time the last gain label appeared. It starts at default(DateTime), so the first queued gain
	/// is not delayed by the interval check.
	/// </summary>
	private DateTime gain_label_start_time;

	public enum PauseNextState
	{
		Continue,
		Retry,
		BackToMap,
	}

	/// <summary>
	/// One-time setup on registration. The 3D toy parts stay hidden until the UI layer reports that
	/// it is visible, and the pause window and combo sprite start hidden.
	/// </summary>
	public override void OnRegistered()
	{
		// The main menu button is shown only when the DebugMenu config flag is true.
		main_menu_button_object.SetActive(GameSystem.Config.GetBool( "DebugMenu" ));

		// 記録のサムネイルを生成
		CreateFriendRecordThumbnails();

		// ポーズウィンドウを消す
		pause_window.SetActive( false );

		// おもちゃ部分を隠す
		ActivateToyParts( false );

		jugement_gameobject.SetActive( false );
		// The pool is built only here, so the same five labels are reused across every stage.
		InitGainLabels(GAIN_LABEL_COUNT);
	}

	public override void Update()
	{
		// The per-frame work runs only while the main panel's own GameObject is active; activeSelf
		// ignores the state of its parents.
		if (!main_menu.gameObject.activeSelf) return;
		UpdateTimeSlider();
		CheckFriendsRecord();
		UpdateHarvestPointUI();
		ShowGetPointUI();
	}

	/// <summary>
	/// After a stage finishes the restart button is disabled. It is enabled again by the UI layer
	/// shown handler and by Handler_StageInfo_Setted.
	/// </summary>
	[Handler]
	void Handler_StageCleared( WaterTossController.StageFinished message )
	{
		// ボタンを無効にする
		restart_button.isEnabled = false;
	}

	[Handler( "UI" )]
	public void Handler_UIELayerManager_Enabled( UIELayerManager.Showed message )
	{
		// The 3D scene objects follow the UI layer's visibility. The restart button is re-enabled
		// on every show or hide.
		ActivateToyParts( message.isVisible );
		restart_button.isEnabled = true; // ボタンを有効にする
		// Pinball stages hide the time slider and the friend record backplanes, and every other
		// simulation type shows them.
		if ( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball )
		{
			time_slider.gameObject.SetActive( false );
			friend_texture_backplanes.SetActive( false );
		}
		else
		{
			time_slider.gameObject.SetActive( true );
			friend_texture_backplanes.SetActive( true );
		}
		// Hides any combo message left over from before.
		jugement_gameobject.SetActive( false );
	}

	[Handler( KeyCode.Escape, HandlerPriority.VeryEarly )]
	public bool Handler_KeyPressed_Down_Escape( InputModule.KeyDowned message )
	{
		// Returns false without acting outside the Game mode state. Otherwise it returns true even
		// when neither branch below applies.
		if ( (ModeController.State)mode.state != ModeController.State.Game ) return false;
		// Opening goes through the OpenedPauseWindow message rather than tweening directly, so the
		// same Handler_OpenedPauseWindow path runs for Escape, the pause button and an app pause.
		if ( CanShowPausePopup() )
		{
			GameSystem.Dispatch( new OpenedPauseWindow() );
		}
		else if ( CanClosePausePopup() )
		{
			// Escape on an open, settled pause window behaves like Continue.
			pause_next_state = PauseNextState.Continue;

			// ポーズから抜ける演出
			BeginPauseWindowOuterTween();
		}
		return true;
	}

	[Handler( "UI_Panel/Pause_Button" )]
	public void Handler_Pause_Button( UIEEventDispatcher.Clicked message )
	{
		if ( CanShowPausePopup() )
		{
			GameSystem.Dispatch( new OpenedPauseWindow() );
		}
	}

	[Handler( "UI_Panel/MainMenu_Button" )]
	public void Handler_MainMenu_Button( UIEEventDispatcher.Clicked message )
	{
		UIELayerManager.ToggleVisible( "MainMenu" );
	}

	[Handler( "UI_Panel/ScreenInput" )]
	public void Handler_ScreenInput( UIEEventDispatcher.Pressed message )
	{
		// Press-downs add one and releases subtract one, keeping touch_cnt as the number of
		// presses still held.
		touch_cnt += message.isDown ? 1 : -1;
		if ( message.isDown )
		{
			// Only a press-down is forwarded to rearrangement; releases only update the counter.
			ProcessRearrangement();
		}
	}

	/// <summary>
	/// 移動パズルフェーズ開始
	/// </summary>
	[Handler]
	public void Handler_WaterTank_RearrangePhaseStarted( WaterTank.RearrangementStarted message )
	{
		rearrangement_marker_trans.gameObject.SetActive( true );
	}

	[Handler( "UI_Panel/RearrangeComplete_Button" )]
	public void Handler_UIPanel_RearrangeComplete_Button_UIEEventDispatcher_Clicked( UIEEventDispatcher.Clicked message )
	{
		// Hides the marker before telling the water tank that rearrangement is finished.
		rearrangement_marker_trans.gameObject.SetActive( false );
		WaterToss.Model.WaterTank.CompleteRearrangement();
	}

	[Handler( "UI_Panel/Continue_Button" )]
	public void Handler_UIPanel_PauseWindow_ContinueButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		// Continue dispatches no GameStopped, unlike Retry and Back to Map; ClosedPauseWindow is
		// sent with is_resume true after the slide-out.
		pause_next_state = PauseNextState.Continue;
		BeginPauseWindowOuterTween();
	}

	[ Handler( "UI_Panel/Retry_Button" ) ]
	public void Handler_UIPanel_PauseWindow_RetryButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		pause_next_state = PauseNextState.Retry;
		// GameStopped is sent before the window slides out, and the actual restart waits for
		// OnFinishPauseWindowOuterTween.
		GameSystem.Dispatch( new GameStopped() );
		BeginPauseWindowOuterTween();
	}

	[ Handler( "UI_Panel/BackToMap_Button" ) ]
	public void Handler_UIPanel_PauseWindow_BackToMapButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "Popup_Closed" );
		pause_next_state = PauseNextState.BackToMap;
		GameSystem.Dispatch( new GameStopped() );
		BeginPauseWindowOuterTween();

		// The fade is requested right away with time 1.2, while the switch to the Map state
		// happens only when the pause window's outer tween finishes.
		GameSystem.Dispatch( new TransitionController.FadeInOutCall{ time = 1.2f } );
	}

	/// <summary>
	/// アプリが中断
	/// </summary>
	[Handler]
	void Handler_InitialExecution_Paused( InitialExecution.Paused message )
	{
		// An app pause opens the pause window only when the UI layer is visible and the usual
		// pause conditions hold.
		if ( UIELayerManager.GetVisible( "UI" ) && CanShowPausePopup() )
		{
			GameSystem.Dispatch( new OpenedPauseWindow() );
		}
	}

	/// <summary>
	/// 移動完了
	/// </summary>
	[Handler]
	public void Handler_WaterTank_TokenMovingFailed( WaterTank.TokenRearrangementSucceeded message )
	{
		// A successful token move replaces the rearrangement description with a localized text
		// looked up by id.
		rearrangement_description_label.text = WaterToss.Model.Localization.Format( 2940104162 );
	}

	/// <summary>
	/// 移動に失敗（足りない）
	/// </summary>
	[Handler]
	public void Handler_WaterTank_TokenMovingFailed( WaterTank.TokenRearrangementFailed message )
	{
		// A failed token move replaces the same description label with a different localized text.
		rearrangement_description_label.text = WaterToss.Model.Localization.Format( 1449959845 );
	}

	/// <summary>
	/// ポーズ画面が開いた
	/// </summary>
	[Handler]
	void Handler_OpenedPauseWindow( OpenedPauseWindow message )
	{
		// Common entry point for every path that opens the pause window.
		BeginPauseWindowInnerTween();
	}

	/// <summary>
	/// The four item handlers act only on press-down and run at Early priority; each passes its own
	/// button transform so a balloon can be placed above it.
	/// </summary>
	[Handler( "UI_Panel/Item_Magnet_Button", HandlerPriority.Early )]
	public void Handler_UI_Panel_Item_Magnet_Button( UIEEventDispatcher.Pressed message )
	{
		if ( message.isDown )
		{
			DoItemButtonEvent( GameItemType.Magnet, magnet_activate_button_transform );
		}
	}

	[Handler( "UI_Panel/Item_Vortex_Button", HandlerPriority.Early )]
	public void Handler_UI_Panel_Item_Vortex_Button( UIEEventDispatcher.Pressed message )
	{
		if ( message.isDown )
		{
			DoItemButtonEvent( GameItemType.Vortex, vortex_activate_button_transform );
		}
	}

	[Handler( "UI_Panel/Item_TimeBonus_Button", HandlerPriority.Early )]
	public void Handler_UI_Panel_Item_TimeBonus_Button( UIEEventDispatcher.Pressed message )
	{
		if ( message.isDown )
		{
			DoItemButtonEvent( GameItemType.TimeBonus, timebonus_activate_button_transform );
		}
	}

	[Handler( "UI_Panel/Item_BlueStaff_Button", HandlerPriority.Early )]
	public void Handler_UI_Panel_Item_BlueStaff_Button( UIEEventDispatcher.Pressed message )
	{
		if ( message.isDown )
		{
			DoItemButtonEvent( GameItemType.BlueStaff, bluestaff_activate_button_transform );
		}
	}

	[Handler]
	public void Handler_StageInfo_Setted( StageInfo.Setted message )
	{
		// Converts the 3-star and 2-star times to x positions on a 600-unit bar. For example,
		// perfectTime 30 and maxTime 120 give 30/120*600 = 150. This is float division, so a
		// maxTime of 0 yields a non-finite value instead of throwing.
		float p_1st = WaterToss.Model.StageInfo.perfectTime / WaterToss.Model.StageInfo.maxTime * 600;
		float p_2nd = WaterToss.Model.StageInfo.greatTime / WaterToss.Model.StageInfo.maxTime * 600;

		star3_split_sprite_trans.localPosition = star3_split_sprite_trans.localPosition.OverrideX( p_1st );
		star2_split_sprite_trans.localPosition = star2_split_sprite_trans.localPosition.OverrideX( p_2nd );

		// Hides the thumbnails, clears their marks and picks new records before the counters are
		// set up.
		SetRandomRecords();

		// ステージ名
		stage_name_label.text = MapController.GetStageName( WaterToss.Model.StageInfo.stageId );
		// ItemAndGold is shown only for Default stages and the pinball UI only for Pinball stages,
		// so any other type shows neither.
		item_and_gold_gameobject.SetActive( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Default );
		pinball_ui.SetActive( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball );
		// Default stages show total gold plus points harvested in this stage, Pinball stages show
		// the stage harvest alone, and any other type stays at 0.
		int current_point = 0;
		if ( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Default )
		{
			current_point = WaterToss.Model.GameInfo.Gold + WaterToss.Model.StageInfo.harvestedPoint;
			harvest_point_label.text = string.Format( "{0:n0}", current_point );
		}
		else if ( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball )
		{
			current_point = WaterToss.Model.StageInfo.harvestedPoint;
			pinball_mileage_label.text = string.Format( "{0:n0}", current_point );
		}
		// Start and target are both set to the current value, so the stage begins without a
		// counting animation.
		harvest_point_trace_counter.Init( current_point, current_point, 0.5f );
		restart_button.isEnabled = true;

		// Clears gain labels and queued gains left over from the previous stage.
		HideAllGainLabels();
		gain_harvest_points.Clear();
	}

	[Handler]
	public void Handler_StageInfo( StageInfo.HarvestedPointChanged message )
	{
		// The new target is computed the same way as in Handler_StageInfo_Setted, and the counter
		// then moves toward it in Update. The raw gain is queued separately for a "+N" label; for
		// other types the target becomes 0.
		int harvest_point = 0;
		if ( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Default )
		{
			harvest_point = WaterToss.Model.GameInfo.Gold + WaterToss.Model.StageInfo.harvestedPoint;
		}
		else if ( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball )
		{
			harvest_point = WaterToss.Model.StageInfo.harvestedPoint;
		}
		harvest_point_trace_counter.TargetCount = harvest_point;
		gain_harvest_points.Enqueue( message.point );
	}

	[Handler]
	public void Handler_StageInfo( WaterTank.PinballBallCountChanged message )
	{
		if ( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball )
		{
			// Each ball count's parent object is shown only when its count is above zero. Counts
			// are written with the current culture's digit grouping through "{0:n0}".
			pinball_numbers_5_label.transform.parent.gameObject.SetActive( 0 < message.pinball_numbers_5 );
			pinball_numbers_5_label.text = string.Format( "{0:n0}", message.pinball_numbers_5 );
			pinball_numbers_10_label.transform.parent.gameObject.SetActive( 0 < message.pinball_numbers_10 );
			pinball_numbers_10_label.text = string.Format( "{0:n0}", message.pinball_numbers_10 );
			pinball_numbers_20_label.transform.parent.gameObject.SetActive( 0 < message.pinball_numbers_20 );
			pinball_numbers_20_label.text = string.Format( "{0:n0}", message.pinball_numbers_20 );
			pinball_numbers_40_label.transform.parent.gameObject.SetActive( 0 < message.pinball_numbers_40 );
			pinball_numbers_40_label.text = string.Format( "{0:n0}", message.pinball_numbers_40 );
		}
	}

	/// <summary>
	/// フレンドの記録通過
	/// </summary>
	[Handler]
	void Handler_FriendRecordPassed( FriendRecordPassed message )
	{
		GameObject friend_thumbnail_object = null;
		// Picks the next free slot from which thumbnails are visible: if slot 2 is visible slot 3
		// is used, else if slot 1 is visible slot 2 is used, and otherwise slot 1. A fourth pass
		// while slot 2 is still visible reuses slot 3.
		if ( friend_thumbnail_object2.activeSelf )
		{
			SetThumnailsFromIndex( message.index, 2 );
			friend_thumbnail_object = friend_thumbnail_object3;
		}
		else if ( friend_thumbnail_object1.activeSelf )
		{
			SetThumnailsFromIndex( message.index, 1 );
			friend_thumbnail_object = friend_thumbnail_object2;
		}
		else
		{
			SetThumnailsFromIndex( message.index, 0 );
			friend_thumbnail_object = friend_thumbnail_object1;
		}

		// Only x is reset, so the slot keeps its scene y and z.
		var initialPos = friend_thumbnail_object.transform.localPosition;
		initialPos.x = FRIEND_THUMBNAIL_START_X;
		friend_thumbnail_object.transform.localPosition = initialPos;
		// The slide-in tween is created with the start position, and it is this tween's finish
		// that starts the slide-out below.
		TweenPosition t = TweenMaker.InGameRecordInner( friend_thumbnail_object, initialPos );

		friend_thumbnail_object.SetActive( true );
		// Each link in the chain is added as a one-shot delegate, so slide-in finish starts the
		// slide-out and slide-out finish hides the slot, without callbacks piling up across
		// passes.
		EventDelegate.Callback outer_end = new EventDelegate.Callback( () =>
		{
			friend_thumbnail_object.SetActive( false );
		} );

		EventDelegate.Callback outer = new EventDelegate.Callback( () =>
		{
			TweenPosition tPosOut = TweenMaker.InGameRecordOuter( friend_thumbnail_object, initialPos );
			EventDelegate.Add( tPosOut.onFinished, outer_end, true );
		} );

		EventDelegate.Add( t.onFinished, outer, true );
	}

	/// <summary>
	/// サムネイル画像をWebから取ってきたら設定する
	/// </summary>
	[Handler]
	void Handler_WebModule_DownloadImageUrl( Person.ProfileLoaded message )
	{
		// Puts a late-loaded profile picture into the first slot whose friend is that profile. The
		// break leaves any later matching slot untouched.
		for ( int i = 0; i < record_infos.Count; ++i )
		{
			FriendRecordThumbnail info = record_infos[i];
			if ( info.friend == message.Profile )
			{
				info.friend_profile_texture.mainTexture = message.Profile.GetProfileTexture();
				break;
			}
		}
	}

	[Handler]
	void Handler_WaterTank_ComboChanged( WaterTank.ComboChanged message )
	{
		PlayComboEffect( message.level );
	}

	[Handler]
	public void Handler_PurchaseItemUIController_Closed( PurchaseItemUIController.Closed message )
	{
		// Resumes after the purchase UI closes only in Game mode and only when CanResumeGame finds
		// no blocking layer active. ClosedPauseWindow with is_resume true serves as the resume
		// signal.
		if ( mode.state.Equals( ModeController.State.Game ) == false ) { return; }
		if ( CanResumeGame() == false ) { return; }

		GameSystem.Dispatch( new ClosedPauseWindow(){ is_resume = true } );
	}

	[ Handler ]
	public void Handler_ShopUIController_Closed( ShopUIController.Closed message )
	{
		if ( mode.state.Equals( ModeController.State.Game ) == false ) { return; }
		if ( CanResumeGame() == false ) { return; }

		GameSystem.Dispatch( new ClosedPauseWindow(){ is_resume = true } );
	}

	[Handler( HandlerPriority.Late )]
	public void Handler_PopupController_Closed( PopupController.ClosedPopupMessage message )
	{
		if ( mode.state.Equals( ModeController.State.Game ) == false ) { return; }
		// Closes of popups that carry no popup message are ignored.
		if ( message.m_popupMsg == null ) { return; }
		if ( CanResumeGame() == false ) { return; }

		GameSystem.Dispatch( new ClosedPauseWindow(){ is_resume = true } );
	}

	[Handler]
	public void Handler_Parse_PurchasedItem( ParseController.ItemPurchased message )
	{
		// After a successful purchase in Game mode, the shop item is mapped by id to its type and
		// then to a game item id, and the game item is refreshed.
		if ( message.success == false ) { return; }
		if ( mode.state.Equals( ModeController.State.Game ) == false ) { return; }

		ShopItemInfo shopitem = WaterToss.Model.ShopInfo.FindByItemId( message.itemId );
		int item_id = WaterToss.Model.Data.ItemServerNameToId( shopitem.type );
		GameSystem.Dispatch( new RefreshGameItem(){ item_id = item_id } );
	}

	private void ProcessTouchInput()
	{
		if ( touch_cnt == 0 ) return;
		if ( LocaleConfig.isStandalone == false ) return;

		if ( Input.touches.Length > 0 )
		{
			DebugUIController.lblVariable.text = Input.touches[0].position.ToString();
		}
	}

	private void ProcessRearrangement()
	{
		// Acts only while the water tank is in rearrange mode.
		if ( WaterToss.Model.WaterTank.isRearrange == false ) { return; }

		// The last NGUI event's screen position is turned into a ray through the 3D camera for the
		// tank to hit-test.
		Vector2 v = UICamera.last_event.pos;
		Ray r = camera.ScreenPointToRay( v );
		WaterToss.Model.WaterTank.RearrangeClick( r );
	}

	/// <summary>
	/// Writes the slider only when the time icon would move by at least one unit. For example,
	/// Screen.width 1440 and icon width 40 give basis 80; slider 0.50 against 0.52 is 40 vs 41.6, a
	/// difference of 1.6, so it updates, while 0.505 gives 40.4, only 0.4, and is skipped.
	/// </summary>
	private void UpdateTimeSlider()
	{
		// Guards the division below against a maxTime of zero or less.
		if ( WaterToss.Model.StageInfo.maxTime <= 0 ) return;
		float percent = WaterToss.Model.StageInfo.overTime / WaterToss.Model.StageInfo.maxTime;
		float basis_percent = Screen.width / 720f * time_line_icon_sprite.localSize.x;
		float current_percent = basis_percent * this.time_slider.value;
		float target_percent = basis_percent * percent;
		
		if ( Math.Abs( target_percent - current_percent ) >= 1.0f )
		{
			time_slider.value = percent;
		}
	}

	/// <summary>
	/// Shows or hides every 3D scene root together, including the main camera.
	/// </summary>
	private void ActivateToyParts( bool active )
	{
		camera.gameObject.SetActive( active );
		background_object.SetActive( active );
		frame_object.SetActive( active );
		particle_object.SetActive( active );
		stage_base_object.SetActive( active );
		stage_object.SetActive( active );
	}

	private void CreateFriendRecordThumbnails()
	{
		// Slot order fixes the indices used elsewhere: Friend1 is 0, Friend2 is 1 and Friend3 is
		// 2.
		record_infos.Add(
				new FriendRecordThumbnail()
				{
					friend_thumbnail_gameobject = friend_thumbnail_object1,
					friend_profile_texture = friend1_texture,
					friend_record_timer_label = friend_record_timer_label1,
					friend_nickname_label = friend_nickname_label1,
				} );
		record_infos.Add(
				new FriendRecordThumbnail()
				{
					friend_thumbnail_gameobject = friend_thumbnail_object2,
					friend_profile_texture = friend2_texture,
					friend_record_timer_label = friend_record_timer_label2,
					friend_nickname_label = friend_nickname_label2,
				} );
		record_infos.Add(
				new FriendRecordThumbnail()
				{
					friend_thumbnail_gameobject = friend_thumbnail_object3,
					friend_profile_texture = friend3_texture,
					friend_record_timer_label = friend_record_timer_label3,
					friend_nickname_label = friend_nickname_label3,
				} );
	}

	private void CheckFriendsRecord()
	{
		// Record checks pause while items can't be used or while the tank is moving for
		// rearrangement.
		if ( !WaterToss.Model.StageInfo.CanItemUse || WaterToss.Model.WaterTank.isMoveRearrange )
			return;
		float time = WaterToss.Model.StageInfo.overTime;
		for ( int i = 0; i < records.Count; i++ )
		{
			FriendRecordThumbnail record_info = record_infos[i];
			// A marked slot has already announced its record this stage; SetRandomRecords clears
			// the mark.
			if ( record_info.mark )
			{
				continue;
			}

			// Fires once elapsed time reaches the record. For example, a record at 45.0 s triggers
			// on the first frame where overTime is 45.0 or more.
			if ( time >= records[i].time )
			{
				string name;
				// Without a matched friend, the name falls back to UserInfo.MyNameNull.
				if ( record_info.friend != null )
				{
					name = record_info.friend.DisplayName;
				}
				else
				{
					name = WaterToss.Model.UserInfo.MyNameNull;
				}
				var callback = new FriendRecordPassed()
				{
					index = i,
					info = record_info,
					nickname = name,
				};
				GameSystem.Dispatch( callback );
				// Marking after dispatch keeps this record from firing again on later frames.
				record_info.mark = true;
			}
		}
	}

	private void SetBGM( bool enable, bool immediate_effect = false )
	{
		foreach ( MasterAudioGroup group in MasterAudio.Instance.GetComponentsInChildren<MasterAudioGroup>() )
		{
			if ( group.name.Contains( "BGM" ) )
			{
				if ( enable )
				{
					MasterAudio.UnmuteGroup( group.name );
				}
				else
				{
					MasterAudio.MuteGroup( group.name );
				}
			}
		}
	}

	private void SetEffect( bool enable )
	{
		foreach ( MasterAudioGroup group in MasterAudio.Instance.GetComponentsInChildren<MasterAudioGroup>() )
		{
			if ( !group.name.Contains( "BGM" ) )
			{
				if ( enable )
				{
					MasterAudio.UnmuteGroup( group.name );
				}
				else
				{
					MasterAudio.MuteGroup( group.name );
				}
			}
		}
	}

	/// <summary>
	/// Resets all slots for a new stage, then asks the picker for up to three records for this
	/// stage id.
	/// </summary>
	private void SetRandomRecords()
	{
		for ( int i = 0; i < record_infos.Count; ++i )
		{
			FriendRecordThumbnail info = record_infos[i];
			info.mark = false;
			info.friend_thumbnail_gameobject.SetActive( false );
		}

		records = random_record_picker.PickupRandomRecords( WaterToss.Model.StageInfo.stageId, 3 );
	}

	private void SetThumnailsFromIndex( int index, int friend_index )
	{
		// An index past the picked records leaves the slot unchanged.
		if ( index >= records.Count )
			return;
		Person friend = WaterToss.Model.UserInfo.FindFriend( records[index].recordId );
		UITexture texture = record_infos[friend_index].friend_profile_texture;
		GameObject friend_thumbnail_object = record_infos[friend_index].friend_thumbnail_gameobject;
		// Storing the friend here is what lets Handler_WebModule_DownloadImageUrl match a later
		// profile load to this slot.
		record_infos[friend_index].friend = friend;

		// Splits seconds into m:ss. For example, 125.7 gives minutes 2 and seconds (int)(125.7 -
		// 120) = 5, shown as "2:05".
		int minutes = ( int )( records[index].time / 60 );
		int seconds = ( int )( records[index].time - minutes * 60 );
		record_infos[friend_index].friend_record_timer_label.text = string.Format( "{0:0}:{1:00}", minutes, seconds );

		// Only a found friend activates the slot and sets its picture. Otherwise only the fallback
		// name is set, and the slot is activated later by Handler_FriendRecordPassed.
		if ( friend != null )
		{
			friend_thumbnail_object.SetActive( true );
			record_infos[friend_index].friend_nickname_label.text = friend.DisplayName;
			texture.mainTexture = friend.GetProfileTexture();
		}
		else
		{
			record_infos[friend_index].friend_nickname_label.text = WaterToss.Model.UserInfo.MyNameNull;
		}
	}

	private void BeginPauseWindowInnerTween()
	{
		// The InputBlock layer stays visible until OnFinishPauseWindowInnerTween, so the pause
		// buttons can't be pressed while the window is still sliding in.
		UIELayerManager.SetVisible( "InputBlock", true );
		is_tweening_pause_window = true;

		MasterAudio.PlaySound( "SelectStage_Beep" );
		pause_background_input_object.SetActive( true );
		pause_background_sprite.gameObject.SetActive( true );
		pause_window.SetActive( true );

		// The window slides from pause_window_outer, with -1500f passed to PanelInner, while the
		// background sprite gets a separate tween from 0 to 1.
		var posTween = TweenMaker.PanelInner( pause_window, pause_window_outer, -1500f );
		EventDelegate.Add( posTween.onFinished, OnFinishPauseWindowInnerTween, true );
		TweenMaker.BackgroundInner( pause_background_sprite, 0f, 1f );
	}

	private void BeginPauseWindowOuterTween()
	{
		// Blocks input and sets the tween flag just like the slide-in, so Escape and the buttons
		// can't restart a tween mid-way.
		UIELayerManager.SetVisible( "InputBlock", true );
		is_tweening_pause_window = true;

		TweenPosition posTween = TweenMaker.PanelOuter( pause_window, Vector3.zero, 1500f  );
		EventDelegate.Add( posTween.onFinished, OnFinishPauseWindowOuterTween, true );
		TweenMaker.BackgroundOuter( pause_background_sprite, 1f, 0f );
	}

	private void OnFinishPauseWindowInnerTween()
	{
		UIELayerManager.SetVisible( "InputBlock", false );
		is_tweening_pause_window = false;
	}

	/// <summary>
	/// Runs when the window has fully slid out. It hides the pause objects, unblocks input and then
	/// reports the close.
	/// </summary>
	private void OnFinishPauseWindowOuterTween()
	{
		UIELayerManager.SetVisible( "InputBlock", false );
		is_tweening_pause_window = false;

		pause_window.SetActive( false );
		pause_background_sprite.gameObject.SetActive( false );
		pause_background_input_object.SetActive( false );

		// is_resume is true only for Continue. This is dispatched before any retry or map switch
		// below.
		GameSystem.Dispatch( new ClosedPauseWindow() { is_resume = ( pause_next_state == PauseNextState.Continue ) } );

		switch ( pause_next_state )
		{
			case PauseNextState.Retry:
				{
					// Retry re-selects the same stage id: pinball stages go through
					// SelectPinballUIController, and others through SelectStageUIController with
					// immediateStart set.
					if ( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball )
					{
						var message = new SelectPinballUIController.SelectStage()
						{
							StageNo = WaterToss.Model.StageInfo.stageId,
						};
						GameSystem.Dispatch( message );
					}
					else
					{
						var message = new SelectStageUIController.SelectStage()
						{
							stageNumber = WaterToss.Model.StageInfo.stageId,
							immediateStart = true
						};

						GameSystem.Dispatch( message );
					}
				}
				break;
			case PauseNextState.BackToMap:
				// マップにいくよ
				mode.Switch( ModeController.State.Map );
				break;
			default:
				break;
		}
	}

	private void PlayComboEffect( WaterTank.ComboLevel combo )
	{
		// The judge object is activated before the level is checked, and ComboLevel.None returns
		// without setting a sprite or starting a tween.
		jugement_gameobject.SetActive( true );

		// Each higher level passes a longer value to the pop-in tween, from 2.0 for Good up to 2.5
		// for Splendid in steps of 0.1.
		float t = 0;
		switch ( combo )
		{
			case WaterTank.ComboLevel.Good:
				jugement_sprite.spriteName = "PraiseMessage_GOOD";
				t = 2.0f;
				break;
			case WaterTank.ComboLevel.Great:
				jugement_sprite.spriteName = "PraiseMessage_GREAT";
				t = 2.1f;
				break;
			case WaterTank.ComboLevel.Excellent:
				jugement_sprite.spriteName = "PraiseMessage_EXCELLENT";
				t = 2.2f;
				break;
			case WaterTank.ComboLevel.Awesome:
				jugement_sprite.spriteName = "PraiseMessage_AWESOME";
				t = 2.3f;
				break;
			case WaterTank.ComboLevel.Perfect:
				jugement_sprite.spriteName = "PraiseMessage_PERFECT";
				t = 2.4f;
				break;
			case WaterTank.ComboLevel.Splendid:
				jugement_sprite.spriteName = "PraiseMessage_SPLENDID";
				t = 2.5f;
				break;
			case WaterTank.ComboLevel.None:
				return;
		}

		// The sprite is first sized to its new image, then InitJudgeSprite resets every tween and
		// transform, so a combo arriving mid-animation restarts from position zero, scale one and
		// alpha 1.
		jugement_sprite.MakePixelPerfect();
		InitJudgeSprite();
		var innerPop = TweenMaker.InGameComboInner( jugement_sprite.gameObject, t );
		EventDelegate.Add( innerPop.onFinished, OnFinishComboInnerTween, true );
	}

	/// <summary>
	/// Chains the combo exit: position and alpha tweens start together, and the alpha tween's
	/// finish hides the judge object.
	/// </summary>
	private void OnFinishComboInnerTween()
	{
		TweenMaker.InGameComboOuterPosition( jugement_sprite.gameObject );
		var outerFadeOut = TweenMaker.InGameComboOuterAlpha( jugement_sprite.gameObject );
		EventDelegate.Add( outerFadeOut.onFinished, OnFinishComboOuterTween, true );
	}

	private void OnFinishComboOuterTween()
	{
		jugement_gameobject.SetActive( false );
	}

	private void InitJudgeSprite()
	{
		jugement_tween_alpha.ResetToBeginning();
		jugement_tween_pos.ResetToBeginning();
		jugement_tween_scale.ResetToBeginning();

		jugement_tween_alpha.enabled = false;
		jugement_tween_pos.enabled = false;
		jugement_tween_scale.enabled = false;

		jugement_sprite.cachedTransform.localPosition = Vector3.zero;
		jugement_sprite.cachedTransform.localScale = Vector3.one;
		jugement_sprite.alpha = 1f;
	}

	private void ShowBalloon( Transform target, GameItemState itemState )
	{
		// Dropping earlier callbacks on the scale tween keeps a previous balloon's chain from
		// firing on this one.
		balloon_tween_scale.onFinished.Clear();

		Vector3 pos = target.localPosition;
		// The balloon is placed 60 units above the pressed item button.
		pos.y += 60f;
		balloon_gameobject.transform.localPosition = pos;
		balloon_tween_scale.ResetToBeginning();
		var inner = TweenMaker.BalloonInner( balloon_gameobject );
		EventDelegate.Add( inner.onFinished, OnBalloonInnerTween, true );
		balloon_gameobject.SetActive( true );
		balloon_tween_scale.enabled = true;

		switch ( itemState )
		{
			// ZeroCount and any state not listed share the same localized text.
			case GameItemState.ZeroCount:
			default:
				balloon_textlabel.text = WaterToss.Model.Localization.Format( 2862731847 );
				break;
			case GameItemState.OneTimeUsed:
				balloon_textlabel.text = WaterToss.Model.Localization.Format( 665903973 );
				break;
			case GameItemState.NoBlueWalls:
				balloon_textlabel.text = WaterToss.Model.Localization.Format( 747035104 );
				break;
			case GameItemState.Ok:
				// Ok is never expected here, since DoItemButtonEvent calls this only for states
				// other than Ok.
				throw new Exception( "GameItemState.Ok" );
		}

		// The backing sprite is sized to the text plus 35; for example, a label 48 high gives a
		// sprite height of 83.
		balloon_sprite.height = ( int )( balloon_textlabel.localSize.y + 35f );
	}

	private void OnBalloonInnerTween()
	{
		// The number of lines in the processed text is passed to BalloonOuter along with the
		// balloon.
		int lines = balloon_textlabel.processedText.LineCount();
		var outer = TweenMaker.BalloonOuter( balloon_gameobject, lines );
		EventDelegate.Add( outer.onFinished, OnBalloonEndTween, true );
	}

	private void OnBalloonEndTween()
	{
		balloon_gameobject.SetActive( false );
	}

	// ポーズ画面を出してもいいかを判定
	private bool CanShowPausePopup()
	{
		// True only when the window is closed, items are usable (the double negation equals
		// CanItemUse being true), the tank is not moving for rearrangement and no pause tween is
		// running.
		if ( pause_window.activeSelf == false &&
		     !WaterToss.Model.StageInfo.CanItemUse == false &&
			 WaterToss.Model.WaterTank.isMoveRearrange == false &&
		     is_tweening_pause_window == false )
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	// ポーズ画面を閉じてもいいかを判定
	private bool CanClosePausePopup()
	{
		// Closing needs an open window with no tween in progress.
		if ( pause_window.activeSelf && is_tweening_pause_window == false )
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	private void DoItemButtonEvent( GameItemType item_type, Transform button_transform )
	{
		// The controller decides the item's state first, and everything below branches on it.
		GameItemState itemState = water_toss_controller.IsUsable( item_type );
		// The double negation means CanItemUse is true. Only then does an empty stock lead to the
		// purchase popup; with items unusable, ZeroCount falls through to the balloon.
		if ( !WaterToss.Model.StageInfo.CanItemUse == false && itemState == GameItemState.ZeroCount )
		{
			// 残機がない場合
			// 購入に移る
			string name = "";
			int item_id = 0;
			switch ( item_type )
			{
				case GameItemType.Magnet:    item_id = WaterToss.Model.Data.magnet.id;     break;
				case GameItemType.Vortex:    item_id = WaterToss.Model.Data.vortex.id;     break;
				case GameItemType.TimeBonus: item_id = WaterToss.Model.Data.timeBonus.id; break;
				case GameItemType.BlueStaff: item_id = WaterToss.Model.Data.blueStaff.id; break;
			}
			name = WaterToss.Model.Data.ItemIdToServerName( item_id );
			// If the item has no server name or no shop entry, nothing happens at all, with no
			// popup and no balloon.
			if ( StringExtMethod.IsNullOrEmpty( name ) ) { return; }

			ShopItemInfo shopitem = WaterToss.Model.ShopInfo.FindByType( name );
			if ( shopitem == null ) { return; }

			GameSystem.Dispatch(
				new PurchaseItemUIController.RequestOpen() { shopItemInfo = shopitem },
				UIELayerManager.GROUP_IN_GAME
				);
		}
		else
		{
			// Any state other than Ok gets an explanatory balloon, and Ok does nothing in this
			// method.
			if ( itemState != GameItemState.Ok )
			{
				// バルーンを出す
				ShowBalloon( button_transform, itemState );
			}
		}
	}

	private bool CanResumeGame()
	{
		// Returns false as soon as any active layer is a popup, shop, purchase or stage select
		// layer; inactive layers are skipped.
		foreach ( UIELayer layer in UIELayerManager.instance.layerQueue )
		{
			if ( layer.gameObject.activeSelf == false ) continue;

			if ( layer.id == "Popup" ||
				 layer.id == "ShopUI" ||
				 layer.id == "PurchaseItemUI" ||
			     layer.id == "SelectStageUI" )
			{
				if ( layer.gameObject.activeSelf ) return false;
			}
		}
		return true;
	}

	private void UpdateHarvestPointUI()
	{
		// Does nothing once the counter has reached its target, so the label is not rewritten
		// every frame.
		if ( harvest_point_trace_counter.IsFinished ) return;
		harvest_point_trace_counter.Update( UnityEngine.Time.deltaTime );

		if ( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Default )
		{
			// The label matching the stage type gets the counter's current value with digit
			// grouping.
			harvest_point_label.text = string.Format( "{0:n0}", harvest_point_trace_counter.Current );
		}
		else if ( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball )
		{
			pinball_mileage_label.text = string.Format( "{0:n0}", harvest_point_trace_counter.Current );
		}
	}

	private void InitGainLabels(int count)
	{
		for ( int i = 0; i < count; i++ )
		{
			// Each label comes from the same prefab, gets a 1-based suffix on its name and is
			// parented under the gain label root.
			GameObject obj = Repository.Instantiate("GainPoint_Label_Prefab");
			UILabel label = obj.GetComponent<UILabel>();
			label.name += (i+1).ToString();
			gain_point_label_root_transform.AttachChild(label.cachedTransform,false);
			gain_label_list.Add(label);
		}
	}

	private void HideAllGainLabels()
	{
		foreach ( UILabel label in gain_label_list )
		{
			Helper.InitTween( label.gameObject );
			label.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Returns the first inactive label in pool order, or null when all five are showing.
	/// </summary>
	private UILabel GetIdleGainLabel()
	{
		foreach ( UILabel label in gain_label_list )
		{
			if ( label.gameObject.activeSelf == false )
			{
				return label;
			}
		}
		return null;
	}

	private void ShowGetPointUI()
	{
		// At most one label starts per call, and only after GAIN_LABEL_INTERVAL of wall-clock time
		// since the last one.
		if ( gain_harvest_points.Count == 0 ) return;
		if ( gain_label_start_time.AddSeconds( GAIN_LABEL_INTERVAL ) > DateTime.Now ) return;
		UILabel target = GetIdleGainLabel();
		// With the pool full, the gain stays queued because Dequeue has not run yet, so no value
		// is dropped.
		if ( target == null ) return;
		target.gameObject.SetActive(true);
		Helper.InitTween( target.gameObject );
		// For example, a queued gain of 25 becomes the text "+25".
		target.text = "+" + gain_harvest_points.Dequeue();

		float pos_x;
		if ( WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Default )
		{
			pos_x = harvest_point_label.localSize.x;
		}
		else
		{
			pos_x = pinball_mileage_label.localSize.x;
		}

		pos_x /= GAIN_LABEL_POS_DIVISOR;

		// The alpha tween gets a one-shot callback that hides the label and returns it to the
		// pool, and the position tween is locked to pos_x on both ends so it only moves
		// vertically. Every tweener on the label is then played forward.
		foreach ( UITweener tween in target.GetComponents<UITweener>() )
		{
			Type type = tween.GetType();
			if ( type == typeof(TweenAlpha) )
			{
				TweenAlpha alpha = tween as TweenAlpha;
				EventDelegate.Add( alpha.onFinished, () =>
				                                     {
					                                     target.gameObject.SetActive( false );
				                                     }, true );
			}
			else if ( type == typeof(TweenPosition) )
			{
				TweenPosition pos = tween as TweenPosition;
				pos.from.x = pos_x;
				pos.to.x = pos_x;
			}
			tween.PlayForward();
		}
		// DateTime.Now is wall-clock time, so the interval is unaffected by Time.timeScale.
		gain_label_start_time = DateTime.Now;
	}

	/// <summary>
	/// Sent by CheckFriendsRecord; index points into records, and info is the slot at that same
	/// index.
	/// </summary>
	public class FriendRecordPassed : MessageBase
	{
		public int             index;
		public FriendRecordThumbnail   info;
		public string          nickname;
	}

	public class OpenedPauseWindow : MessageBase {}

	/// <summary>
	/// is_resume is true for Continue and for resuming after a shop, purchase or popup closes; it
	/// is false for Retry and Back to Map.
	/// </summary>
	public class ClosedPauseWindow : MessageBase
	{
		public bool         is_resume;
	}

	public class GameStopped : MessageBase {}

	/// <summary>
	/// Carries the game item id resolved after a successful purchase.
	/// </summary>
	public class RefreshGameItem : MessageBase
	{
		public int item_id;
	}

	/// <summary>
	/// One thumbnail slot. friend is set by SetThumnailsFromIndex and stays null when no friend
	/// matched, and mark records that this stage's record for the slot has already been announced.
	/// </summary>
	public class FriendRecordThumbnail
	{
		public Person        friend;
		public GameObject    friend_thumbnail_gameobject;
		public UITexture     friend_profile_texture;
		public UILabel       friend_record_timer_label;
		public UILabel       friend_nickname_label;
		public bool          mark;
	}

}
