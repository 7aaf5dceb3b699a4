/*
 * Drives the game's startup loading. StartLoad queues audio, animation, map, UI and stage scenes
 * through SceneLoadModule, and handlers keyed by scene name mark each piece done, register the
 * modules that depend on it and recompute LoadingProgress. Progress is split into five equal
 * fifths: audio, NanaAnimations, MapRoot, the UI panels and stages. Each fifth's partial fraction
 * comes from its state or a progress value. Stages load in packs of twenty: LoadStage starts or
 * joins a pack load, StageLoadCompleted announces the requested stages with StageLoaded messages,
 * and packs over the limit of two are unloaded least recently used first. Three DLCs are fetched
 * through DLCModule, and its messages update DownloadProgress and IsLoadAllDLC.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using WaterToss;
	
/// <summary>
/// Outside the class, the loaded flags and progress values are read-only; only the handlers and
/// load methods below change them.
/// </summary>
public class LoadingController : Module
{
	//------------------------------------------------------------------------//
	// Type
	//------------------------------------------------------------------------//
	public class StageLoaded : MessageBase
	{
		/// <summary>
		/// Number of a stage whose pack has just finished loading, or that LoadStage found already
		/// loaded.
		/// </summary>
		public int StageNumber;
	};
	
	public enum MapLoad
	{
		None = 0,
		MapRoot = 1,	// 맵이 돌아가게 만드는 리소스 로드
		
		/// <summary>
		/// Max doubles as the divisor in CalculateLoadingProgress, so the map step is a single unit
		/// that is full once MapRoot is loaded.
		/// </summary>
		Max = MapRoot,
	};
	
	public enum UILoad
	{
		None = 0,
		Map = 1,		// 맵 위에서 나오는 UI
		Stage = 2,		// 스테이지 UI
		Gameplay = 3,	// 게임 플레이 UI
		Popup = 4,		// 대화창, 온리 팝업창
		Item = 5,		// 아이템 상점, 보유 아이템
		Friend = 6,		// 친구, 우편, 공유
		Introduce = 7,	// 소개창
		Setting = 8,	// 세팅창
		/// <summary>
		/// Max (8) is the UI step's divisor in CalculateLoadingProgress, so with only Map done the
		/// step reads 1/8.
		/// </summary>
		Max = Setting,
	};
	
	public enum PackLoad
	{
		NotLoaded = 0,
		Loading = 1,
		Loaded = 2,
	};
	
	/// <summary>
	/// Cast to int and passed to SceneLoadModule.Load as the load priority; only Normal is used by
	/// name, while audio passes the literal 2, which equals VeryHigh.
	/// </summary>
	enum Priority
	{
		Normal = 0,
		High = 1,
		VeryHigh = 2,
	};
	
	/// <summary>
	/// Load bookkeeping for one block of twenty consecutive stage numbers.
	/// </summary>
	private class StagePack
	{
		/// <summary>
		/// Last time the pack was requested, checked or finished loading; CheckStagePackLoadLimit
		/// unloads the Loaded pack with the earliest value.
		/// </summary>
		public DateTime DateLoaded;
		public PackLoad LoadState;
		/// <summary>
		/// Stage numbers passed to LoadStage while the pack was already Loading, without
		/// duplicates; they are announced when the pack finishes, and the list is emptied on
		/// success or failure.
		/// </summary>
		public List<int> WaitingStages = new List<int>();
	};
	
	//------------------------------------------------------------------------//
	// Constant
	//------------------------------------------------------------------------//
	private const int PackStageCount = 20;
	/// <summary>
	/// 30 packs of 20 stages give exactly StageCountMax (600) stages, so valid stages 1..600 map to
	/// pack indexes 0..29.
	/// </summary>
	private const int PackCountMax = 30;
	private const int StageCountMax = 600;
	/// <summary>
	/// Most packs kept Loaded at once; a third one finishing triggers unloading of the least
	/// recently used one.
	/// </summary>
	private const int PackStageLoadLimit = 2;
	
	// 맵스테이지 경로
	private const string MapStagesPath = "MapStages";
	
	//------------------------------------------------------------------------//
	// Resource
	//------------------------------------------------------------------------//
	
	//------------------------------------------------------------------------//
	// Injection
	//------------------------------------------------------------------------//
	[Injection( false )]
	private SceneLoadModule SceneLoadModule = null;
	
	[Injection( false )]
	private DLCModule DLCModule = null;
	
	/// <summary>
	/// Parent of the instantiated stage objects; UnloadStagePack searches its children by the
	/// Stage### name prefix.
	/// </summary>
	[SceneInjection( "3DRoot", "StageRoot" )]
	private Transform StageRoot = null;
	
	//------------------------------------------------------------------------//    
	// Property (None, Single, Multiple)
	//------------------------------------------------------------------------//
	private DLC m_DLCBackground = null;
	private DLC m_DLCTutorial = null;
	private DLC m_DLCCostume = null;
	
	/// <summary>
	/// Set as soon as LoadSideStage requests the side-stage pack and not cleared in this class, so
	/// it marks a request rather than a finished load.
	/// </summary>
	private StagePack m_SideStagePack = null;
	
	// General
	private bool m_IsLoadAllDLC = false;
	
	private bool m_IsLoadedSoundes = false;
	private bool m_NanaAnimations = false;
	
	// MapRoot
	private MapLoad m_LoadMapState = MapLoad.None;
	
	// UI
	private UILoad m_LoadUIState = UILoad.None;
	
	/// <summary>
	/// Set by the StageBases completion handler, not the Stages one; it closes the last fifth of
	/// LoadingProgress.
	/// </summary>
	private bool m_IsLoadedStages = false;
	private bool m_IsLoadedStageBases = false;
	
	/// <summary>
	/// Overall startup progress, recomputed by CalculateLoadingProgress on each tracked completion
	/// and on audio progress messages.
	/// </summary>
	private float m_LoadingProgress = 0.0f;
	/// <summary>
	/// Combined progress of the three DLC downloads, counted in thirds.
	/// </summary>
	private float m_DownloadProgress = 0.0f;
	
	private bool m_IsLoadedAccount = false;
	
	private bool m_IsLoadedShare = false;
	
	/// <summary>
	/// One entry per pack index, filled once by the constructor and never resized, so ToPackIndex
	/// results index it directly.
	/// </summary>
	private List<StagePack> m_StagePacks = new List<StagePack>();
	
	//------------------------------------------------------------------------//
	// Constructor
	//------------------------------------------------------------------------//
	public LoadingController() : base()
	{
		// Every pack starts NotLoaded with the earliest possible DateLoaded.
		for( var i = 0; i < PackCountMax; ++i ) {
			var stagePack = new StagePack();
			stagePack.DateLoaded = DateTime.MinValue;
			stagePack.LoadState = PackLoad.NotLoaded;
			m_StagePacks.Add( stagePack );
		}
	}
	
	//------------------------------------------------------------------------//
	// Property (None, Single, Multiple)
	//------------------------------------------------------------------------//
	public bool IsLoadAllDLC {
		get { return m_IsLoadAllDLC; }
		private set { m_IsLoadAllDLC = value; }
	}
	
	public DLC DLCBackground {
		get { return m_DLCBackground; }
	}
	
	public DLC DLCTutorial {
		get { return m_DLCTutorial; }
	}
	
	public DLC DLCCostume {
		get { return m_DLCCostume; }
	}
	
	public bool IsLoadedSoundes {
		get { return m_IsLoadedSoundes; }
		private set { m_IsLoadedSoundes = value; }
	}
	
	public bool IsLoadedNanaAnimations {
		get { return m_NanaAnimations; }
		private set { m_NanaAnimations = value; }
	}
	
	public bool IsLoadedMapRoot {
		get { return m_LoadMapState == MapLoad.MapRoot; }
	}
	
	public LoadingController.MapLoad LoadMapState {
		get { return m_LoadMapState; }
		private set { m_LoadMapState = value; }
	}
	
	public bool IsLoadedInGameUI{ 
		// True only once the Setting panel handler has run; each UI handler overwrites the state,
		// so this marks the last panel StartLoad queues, not a count of finished panels.
		get { return m_LoadUIState == UILoad.Setting; }
	}
	
	public LoadingController.UILoad LoadUIState {
		get { return m_LoadUIState; }
		private set { m_LoadUIState = value; }
	}
	
	public bool IsLoadedStages {
		get { return m_IsLoadedStages; }
		private set { m_IsLoadedStages = value; }
	}
	
	public float LoadingProgress {
		get { return m_LoadingProgress; }
		private set { m_LoadingProgress = value; }
	}
	
	public float DownloadProgress {
		get { return m_DownloadProgress; }
		private set { m_DownloadProgress = value; }
	}
	
	public bool IsLoadedStageBases {
		get { return m_IsLoadedStageBases; }
		private set { m_IsLoadedStageBases = value; }
	}
	
	public bool IsLoadedAccount {
		get { return m_IsLoadedAccount; }
		private set { m_IsLoadedAccount = value; }
	}
	
	public bool IsLoadedShare {
		get { return m_IsLoadedShare; }
		private set { m_IsLoadedShare = value; }
	}
	
	//------------------------------------------------------------------------//
	// [Update] Method (Don't call base class' method)
	//------------------------------------------------------------------------//
	public override void Update()
	{
	}
	
	//------------------------------------------------------------------------//
	// [Register/Unregister] Method (You should call base class' method)
	//------------------------------------------------------------------------//
	public override void OnRegistered()
	{
		// Lowers the thread priority Unity uses for background asynchronous loading, trading load
		// speed for smoother frames while scenes stream in.
		Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
	}
	
	//------------------------------------------------------------------------//
	// Handler Method
	//------------------------------------------------------------------------//
	[Handler]
	public void Handler_InitialExecution_Awaked( InitialExecution.Awaked message )
	{
		// Hides the 3D scene's main camera at startup.
		GameObject mainCamera = GameObjectEx.Find( "3DRoot", "Main Camera", false );
		mainCamera.SetActive( false );
	}
	
	[Handler( "Audioes" )]
	public void Handler_Audioes_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		// A failed audio load is logged but still marks sound as loaded, so the progress bar moves
		// past the audio fifth either way.
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_Audioes_LoadCompleted():  FAIL: " + message.sceneName );
		}
		
		IsLoadedSoundes = true;
		// Passing 0 drops any partial fraction; the audio fifth is now complete, so the result is
		// at least 0.2.
		LoadingProgress = CalculateLoadingProgress( 0 );
	}
	
	[Handler( "NanaAnimations" )]
	public void Handler_NanaAnimations_LoadCompleted( SceneLoadModule.LoadCompleted t_message )
	{
		if( !t_message.success ) {
			Debug.LogError( "LoadingController.Handler_NanaAnimations_LoadCompleted(): FAIL: " + t_message.sceneName );
			return;
		}
		
		IsLoadedNanaAnimations = true;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
	}

	[Handler( "MapRoot" )]
	public void Handler_MapRoot_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_MapRoot_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		// Set before computing progress so CalculateLoadingProgress sees the map fifth as
		// complete.
		LoadMapState = MapLoad.MapRoot;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
		
		// Hides the map's 2D camera, which stays off after loading.
		GameObject mapRoot = GameObjectEx.Find( "MapRoot", "tk2dCamera", false );
		mapRoot.SetActive( false );
		
		// 맵 스테이지 로딩
		LoadMapStages();
		
		// Map modules are registered only after LoadMapStages has built the map stage objects.
		GameSystem.RegisterModule( new MapController(), ModulePriority.Default );
		GameSystem.RegisterModule( new MapCloudController(), ModulePriority.Default );
		GameSystem.RegisterModule( new MapFriendController(), ModulePriority.Default );
		GameSystem.RegisterModule( new MapInfoController(), ModulePriority.Default );
	}
	
	[Handler( "UIPanel_Map" )]
	public void Handler_UIPanel_Map_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_UIPanel_Map_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		// Example: with audio, animations and map done, UI state Map gives 0.2 * (3 + 1/8) =
		// 0.625.
		LoadUIState = UILoad.Map;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
		
		GameSystem.RegisterModule( new MapUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new MapHudController(), ModulePriority.Default );
		GameSystem.RegisterModule( new NeedTicketUIController(), ModulePriority.Default );
	}
	
	[Handler( "UIPanel_Stage" )]
	public void Handler_UIPanel_Stage_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_UIPanel_Stage_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		// UI handlers overwrite LoadUIState with their own panel instead of advancing it, so if
		// panels finish out of order the UI fraction follows the last one to finish and can move
		// backward.
		LoadUIState = UILoad.Stage;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
		
		GameSystem.RegisterModule( new SelectStageUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new StageClearUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new StageFailedUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new SelectPinballUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new PinballClearUIController(), ModulePriority.Default );
	}
	
	[Handler( "UIPanel_Gameplay" )]
	public void Handler_UIPanel_Gameplay_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_UIPanel_Gameplay_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		LoadUIState = UILoad.Gameplay;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
		
		GameSystem.RegisterModule( new UIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new MainMenuController(), ModulePriority.Default );
		GameSystem.RegisterModule( new InGameClearUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new DevCommandController(), ModulePriority.Default );
		GameSystem.RegisterModule( new TutorialUIController(), ModulePriority.Default );
	}

	[Handler( "UIPanel_Popup" )]
	public void Handler_UIPanel_Popup_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_UIPanel_Popup_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		LoadUIState = UILoad.Popup;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
		
		GameSystem.RegisterModule( new PopupController(), ModulePriority.Default );
	}
	
	[Handler( "UIPanel_Item" )]
	public void Handler_UIPanel_Item_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_UIPanel_Item_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		LoadUIState = UILoad.Item;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
		
		GameSystem.RegisterModule( new PurchaseItemUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new ShopUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new CollectionUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new CollectionInfoUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new TravelDiaryUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new DailyRewardUIController(), ModulePriority.Default );
	}
	
	[Handler( "UIPanel_Friend" )]
	public void Handler_UIPanel_Friend_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_UIPanel_Friend_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		LoadUIState = UILoad.Friend;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
		
		GameSystem.RegisterModule( new FriendUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new MailUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new SendTicketUIController(), ModulePriority.Default );
	}
	
	[Handler( "UIPanel_Introduce" )]
	public void Handler_UIPanel_Introduce_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_UIPanel_Introduce_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		// This panel is queued only when IsIntroduceRequired is true; when it is skipped, the UI
		// fraction goes from Friend (6/8) straight to Setting, which completes the step.
		LoadUIState = UILoad.Introduce;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
		
		GameSystem.RegisterModule( new IntroduceUIController(), ModulePriority.Default );
	}
	
	[Handler( "UIPanel_Setting" )]
	public void Handler_UIPanel_Setting_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_UIPanel_Setting_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		LoadUIState = UILoad.Setting;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
		
		GameSystem.RegisterModule( new SettingUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new SNSUIController(), ModulePriority.Default );
	}
	
	[Handler( "Stages" )]
	public void Handler_Stages_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_Stages_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		// Only refreshes progress; no flag is set here, so the stages fifth stays open until
		// StageBases completes.
		LoadingProgress = CalculateLoadingProgress( 0.0f );
	}

	[Handler( "StageBases" )]
	public void Handler_StageBases_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_StageBases_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		// StageBases completion sets IsLoadedStages; once every earlier step is done,
		// CalculateLoadingProgress returns 1.
		IsLoadedStages = true;
		LoadingProgress = CalculateLoadingProgress( 0.0f );
	}
	
	[Handler( "Audioes" )]
	public void Handler_Audioes_LoadProgress( SceneLoadModule.LoadProgress message )
	{
		// Only audio reports partial progress; while audio is still loading the result is 0.2 *
		// progress, e.g. 0.5 gives 0.1.
		LoadingProgress = CalculateLoadingProgress( message.progress );
	}
	
	[Handler( "UIPanel_Account" )]
	public void Handler_Account_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_Account_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		// Account and share panels load on demand through LoadAccountPanel and
		// LoadWelsaRaSharePanel, outside StartLoad, and never touch LoadingProgress.
		IsLoadedAccount = true;
		
		GameSystem.RegisterModule( new AccountDropUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new AccountTransferUIController(), ModulePriority.Default );
		
		// Localization runs on each new panel's root object after its controllers are registered.
		Model.Localization.ReplaceNGUI( UIELayerManager.FindGameObject("AccountDropUI").transform );
		Model.Localization.ReplaceNGUI( UIELayerManager.FindGameObject("AccountTransferUI").transform );
	}
	
	[Handler( "UIPanel_WelsaRaShare" )]
	public void Handler_Share_LoadCompleted( SceneLoadModule.LoadCompleted message )
	{
		if( !message.success ) {
			Debug.LogError( "LoadingController.Handler_Share_LoadCompleted(): FAIL: " + message.sceneName );
			return;
		}
		
		IsLoadedShare = true;
		
		GameSystem.RegisterModule( new WelsaRaShareUIController(), ModulePriority.Default );
		GameSystem.RegisterModule( new WelsaRaFriendShareUIController(), ModulePriority.Default );

		Model.Localization.ReplaceNGUI( UIELayerManager.FindGameObject("WelsaRaShareUI").transform );
		Model.Localization.ReplaceNGUI( UIELayerManager.FindGameObject("WelsaRaFriendShareUI").transform );
	}
	
	
	[Handler]
	public void Handler_DownloadProgress( DLCModule.Downloading message )
	{
		//================================================================//
		// Backgroud, Tutorial, Costume 3개의 DLC가 다운로드된 상태이어야
		// 다운로드가 완료된다.
		//================================================================//
		int loadedDlcCount = ( ( m_DLCTutorial.IsLoaded ? 1 : 0 ) + ( m_DLCBackground.IsLoaded ? 1 : 0 ) );
		
		DownloadProgress =
				( 1.0f / 3.0f ) * loadedDlcCount +
				( 1.0f / 3.0f ) * ( ( float )message.Cur / ( float )message.Total );
	}
	
	[Handler]
	public void Handler_DownloadCompleted( DLCModule.DownloadCompleted message )
	{
		// A failed download still sets progress to 1 and IsLoadAllDLC to true, so code waiting on
		// either sees the download phase as finished.
		if( !message.Result ) {
			Debug.LogError(  "LoadingController.Handler_DownloadCompleted(): FAIL:" );
			
			DownloadProgress = 1.0f;
			IsLoadAllDLC = true;
			return;
		}
		
		// On success, progress is forced to 1 only when all three DLCs report loaded; otherwise it
		// keeps the value from the last Downloading message.
		IsLoadAllDLC = m_DLCBackground.IsLoaded && m_DLCTutorial.IsLoaded && m_DLCCostume.IsLoaded;
		if( IsLoadAllDLC ) {
			DownloadProgress = 1.0f;
		}			
	}
	
	[Handler]
	public void Handler_Completed( SceneLoadModule.LoadCompleted message )
	{
		// Logs failed loads; successful ones need no action here.
		if( message.success ) {
			return;
		}
		
		Debug.LogError( "LoadingController.Handler_Completed(): FAIL: " + message.sceneName + " / " + message.sceneName );
	}
	
	[Handler]
	public void Handler_LoadStandBy( SceneLoadModule.LoadStandBy message )
	{
		Debug.Log( "LoadingController.Handler_LoadStandBy(): " + message.sceneName );
	}
	
	/// <summary>
	/// On failure the pack returns to the NotLoaded state and no StageLoaded message is sent.
	/// </summary>
	private void StageLoadCompleted( int stageNumber, bool succeeded )
	{
		// Resetting to NotLoaded lets the next LoadStage call for any stage in this pack start a
		// fresh load; the waiting stages are dropped, so their callers must ask again.
		if( !succeeded ) {
			m_StagePacks[ ToPackIndex( stageNumber ) ].LoadState = PackLoad.NotLoaded;
			m_StagePacks[ ToPackIndex( stageNumber ) ].WaitingStages.Clear();
			return;
		}
		
		// The stage that started the load, captured by LoadStage's callback, is announced first.
		GameSystem.Dispatch( new StageLoaded() { StageNumber = stageNumber } );
		
		int packIndex = ToPackIndex( stageNumber );
		
		StagePack stagePack = m_StagePacks[ packIndex ];
		stagePack.LoadState = PackLoad.Loaded;
		// Copying and clearing before dispatching keeps the loop over a fixed list even if a
		// StageLoaded receiver calls LoadStage again for this pack.
		List<int> waitingStages = new List<int>( stagePack.WaitingStages );
		stagePack.WaitingStages.Clear();
		for( var i = 0; i < waitingStages.Count; ++i ) {
			// Skips the stage already announced above, since a repeat LoadStage call for it during
			// Loading also puts it in the waiting list.
			if( waitingStages[ i ] != stageNumber ) {
				GameSystem.Dispatch( new StageLoaded() { StageNumber = waitingStages[ i ] } );
			}
		}
		// Stamped before the limit check so the pack that just finished is the newest and older
		// packs are unloaded before it.
		stagePack.DateLoaded = DateTime.Now;
        
        CheckStagePackLoadLimit();
	}
	
	/// <summary>
	/// Needs LoadDLC to have run first, because ClearDLCs calls Delete on all three DLC objects;
	/// after deleting them, all three are loaded again with a version check.
	/// </summary>
	[Handler( "MainMenu_Panel/B03_Button")]
	public void Handler_UI_Panel_Action2_Button( UIEEventDispatcher.Clicked message )
	{
		// DLC 리로드 3번째 팝업 버튼
		ClearDLCs();
		LoadDLCSet( true );
	}
	
	//------------------------------------------------------------------------//
	// Method
	//------------------------------------------------------------------------//    
	public void StartLoad()
	{
		// Audio
		SceneLoadModule.Load( "Audioes", 2, false );
		
		// NanaAnimations
		SceneLoadModule.Load( "NanaAnimations", ( int )Priority.Normal, false );
		
		// MapRoot
		SceneLoadModule.Load( "MapRoot", ( int )Priority.Normal, false );
		
		// UI
		SceneLoadModule.Load( "UIPanel_Map", ( int )Priority.Normal, false );
		// All of StartLoad's requests are queued in one call; completions arrive later through the
		// handlers above, and that is where flags, progress and module registration change.
		SceneLoadModule.Load( "UIPanel_Stage", ( int )Priority.Normal, false );
		SceneLoadModule.Load( "UIPanel_Gameplay", ( int )Priority.Normal, false );
		SceneLoadModule.Load( "UIPanel_Popup", ( int )Priority.Normal, false );
		SceneLoadModule.Load( "UIPanel_Item", ( int )Priority.Normal, false );
		SceneLoadModule.Load( "UIPanel_Friend", ( int )Priority.Normal, false );
		// The introduction panel is queued only for a supported locale when the next stage is
		// stage 1.
		if( IsIntroduceRequired() ) {
			SceneLoadModule.Load( "UIPanel_Introduce", ( int )Priority.Normal, false );
		}
		SceneLoadModule.Load( "UIPanel_Setting", ( int )Priority.Normal, false );
		
		// 스테이지
		LoadStage( Model.GameInfo.NextStage );
		
		// 숨겨진 스테이지
		if( Melvezo.GameSystem.Config.GetBool( "SideStage" ) )
		{
			// Requested only when the SideStage config flag is on; the side pack is separate from
			// the numbered packs.
			LoadSideStage();
		}
		
		// 스테이지베이스
		SceneLoadModule.Load( "StageBases", ( int )Priority.Normal, false );
	}
	
	public void LoadDLC()
	{
		// The first pass runs without a version check; a second pass with the check runs when any
		// of the three DLCs is not reported loaded or DLC_CheckEverytime is set.
		LoadDLCSet( false );
		if( !IsLoadAllDLC || Melvezo.GameSystem.Config.GetBool( "DLC_CheckEverytime" )) {
			LoadDLCSet( true );
		}
	}
	
	public void LoadAccountPanel()
	{
		SceneLoadModule.Load( "UIPanel_Account", ( int )Priority.Normal, false );
	}
	
	public void LoadWelsaRaSharePanel()
	{
		SceneLoadModule.Load( "UIPanel_WelsaRaShare", ( int )Priority.Normal, false );
	}
	
	/// <summary>
	/// Side stages always count as loaded, and numbers outside 1..600 log an error and return
	/// false. With LoadStagesScene off, every valid stage reports loaded. Otherwise the call also
	/// refreshes the pack's DateLoaded, so checking a stage keeps its pack from being the least
	/// recently used.
	/// </summary>
	public bool IsStageLoaded( int stageNumber )
	{
		if( Model.Data.IsSideStageNumber( stageNumber ) )
		{
			return true;
		}
		
		if( stageNumber < 1 || StageCountMax < stageNumber ) {
			Debug.LogError( "LoadingController.IsStageLoaded(): Invalid Stage: " + stageNumber );
			return false;
		}
		
		if( !Melvezo.GameSystem.Config.GetBool( "LoadStagesScene" ) ) {
			return true;
		}
		
		int packIndex = ToPackIndex( stageNumber );
		
		StagePack stagePack = m_StagePacks[ packIndex ];
		stagePack.DateLoaded = DateTime.Now;
		
		return stagePack.LoadState == PackLoad.Loaded;
	}
	
	/// <summary>
	/// True once LoadSideStage has been called, even before the side pack finishes loading.
	/// </summary>
	public bool IsSideStageLoaded()
	{
		return m_SideStagePack != null;
	}
	
	/// <summary>
	/// When the pack is already loaded, this returns true and dispatches StageLoaded right away;
	/// with LoadStagesScene off it returns true without a message. Otherwise it returns false, and
	/// the message comes later from StageLoadCompleted.
	/// </summary>
	public bool LoadStage( int stageNumber )
	{
		if( !Melvezo.GameSystem.Config.GetBool( "LoadStagesScene" ) ) {
			Debug.LogWarning( "주의!!!!! LoadStagesScene가 꺼져있음. 맵까지는 되도 게임 스테이지에 들어가면 비정상 동작함." );
			return true;
		}
		
		if( IsStageLoaded( stageNumber ) ) {
			GameSystem.Dispatch( new StageLoaded() { StageNumber = stageNumber } );
			return true;
		}
		
		int packIndex = ToPackIndex( stageNumber );
		
		StagePack stagePack = m_StagePacks[ packIndex ];
		stagePack.DateLoaded = DateTime.Now;
		
		switch( stagePack.LoadState ) {
			case PackLoad.NotLoaded: {
                // Pack names are one-based and zero-padded to three digits: stage 45 maps to pack
                // index 2 and loads StagePack003.
                string prefabName = string.Format( "StagePack{0:D03}", ( packIndex + 1 ) );
				SceneLoadModule.Load(
					prefabName,
					( int )Priority.Normal,
					false,
					delegate( string t_scenePath, bool succeeded, float unload_time )
					{
						// The captured stageNumber is how StageLoadCompleted knows which stage
						// started this pack load.
						StageLoadCompleted( stageNumber, succeeded );
					}
				);
				// Further calls for stages in this pack now fall into the Loading case and wait in
				// WaitingStages.
				stagePack.LoadState = PackLoad.Loading;
				break;
			}
			case PackLoad.Loading:
				if( !stagePack.WaitingStages.Contains( stageNumber ) ) {
					stagePack.WaitingStages.Add( stageNumber );
				}
				break;
			case PackLoad.Loaded:
				return true;
			default:
				Debug.LogError( "LoadingController.LoadStage(): Can't reach here" );
				break;
		}
		
		return false;
	}
	
	/// <summary>
	/// Always returns true; the request is made only once, because m_SideStagePack is set before
	/// SceneLoadModule.Load and no completion callback is attached.
	/// </summary>
	public bool LoadSideStage()
	{
		if( IsSideStageLoaded() )
		{
			return true;
		}
		
		m_SideStagePack = new StagePack();
		
		SceneLoadModule.Load(
			"SideStagePack001",
			( int )Priority.Normal,
			false
		);
		
		return true;
	}
	
	/// <summary>
	/// Finds the first unfinished step and returns its share: completed steps count as whole units,
	/// and delta is the current step's fraction. Map and UI also add their state value. Example:
	/// audio and animations done, map not, delta 0 gives 0.2 * (2 + 0) = 0.4.
	/// </summary>
	private float CalculateLoadingProgress( float delta )
	{
		const float first = 1.0f / 5.0f;
		
		// 다음 항목을 로딩한다.
		if( !IsLoadedSoundes ) {
			// 1 / 5 * Audio
			return first * delta;
		}
		if( !IsLoadedNanaAnimations ) {
			// 1 / 5 * ( 1 + NanaAnimations )
			return first * ( 1.0f + delta );
		}
		if( !IsLoadedMapRoot ) {
			// 1 / 5 * ( 2 + MapRoot )
			float portion = ( 1.0f / (float)MapLoad.Max ) * ( ( int )LoadMapState + delta );
			return first * ( 2.0f + portion );
		}
		if( !IsLoadedInGameUI ) {
			// 1 / 5 * ( 3 + UI )
			float portion = ( 1.0f / ( float )UILoad.Max ) * ( ( int )LoadUIState + delta );
			return first * ( 3.0f + portion );
		}
		if ( !IsLoadedStages ) {
			// 1 / 5 * ( 4 + Stages )
			return first * ( 4.0f + delta );
		}
		
		// 모두 로딩되었다.
		return 1.0f;
	}
	
	/// <summary>
	/// Integer division: stages 1..20 give 0, 21..40 give 1, and 600 gives 29.
	/// </summary>
	private int ToPackIndex( int stageNumber )
	{
		return ( ( int )( ( stageNumber - 1 ) / PackStageCount ) );
	}
	
	/// <summary>
	/// isCheckVersion is passed through to DLCModule.Load; each call replaces the stored DLC
	/// objects and recomputes IsLoadAllDLC from their IsLoaded flags.
	/// </summary>
	private void LoadDLCSet( bool isCheckVersion )
	{
		//----------------------------------------------------------------//    
		// DLC를 로딩한다.
		//----------------------------------------------------------------//
		m_DLCBackground = DLCModule.Load( "Background", isCheckVersion );
		m_DLCTutorial = DLCModule.Load( "Tutorial", isCheckVersion );
		m_DLCCostume = DLCModule.Load( "Costume", isCheckVersion );
		
		IsLoadAllDLC = m_DLCBackground.IsLoaded && m_DLCTutorial.IsLoaded && m_DLCCostume.IsLoaded;
	}
	
	/// <summary>
	/// The fields are not set to null, so the DLC objects stay in place until LoadDLCSet replaces
	/// them.
	/// </summary>
	private void ClearDLCs()
	{
		m_DLCBackground.Delete();
		m_DLCTutorial.Delete();
		m_DLCCostume.Delete();
		
		Debug.Log( "LoadingController.ClearDLCs(): " );
	}
	
	/// <summary>
	/// Counts only packs in the Loaded state; Loading packs do not count toward the limit.
	/// </summary>
	private int GetPackLoadCount()
	{
		int result = 0;
		for( var i = 0; i < m_StagePacks.Count; ++i ) {
			result += m_StagePacks[ i ].LoadState == PackLoad.Loaded ? 1 : 0;
		}
		
		return result;
	}
	
	/// <summary>
	/// Unloads at most one pack per call: the Loaded one with the earliest DateLoaded, with ties
	/// going to the lowest index because the comparison is strict. Example: with packs 0 and 1
	/// loaded, pack 2 finishing makes 3 &gt; 2, so whichever of 0 and 1 was touched longest ago is
	/// unloaded.
	/// </summary>
	private void CheckStagePackLoadLimit()
	{
		int loadCount = GetPackLoadCount();
		if( loadCount <= PackStageLoadLimit ) {
			return;
		}
		
		DateTime minTime = DateTime.MaxValue;
		int minIndex = -1;
		
		for( var i = 0; i < m_StagePacks.Count; ++i ) {
			StagePack stagePack = m_StagePacks[ i ];
			if( stagePack.LoadState != PackLoad.Loaded || !( stagePack.DateLoaded < minTime ) ) {
				continue;
			}
			
			minTime = stagePack.DateLoaded;
			minIndex = i;
		}
		
		if( minIndex == -1 ) {
			Debug.LogError( "LoadingController.CheckStagePackLoadLimit(): FAIL!" );
			return;
		}
		
		UnloadStagePack( minIndex );
	}
	
	/// <summary>
	/// Destroys the stage objects found for the pack's twenty numbers (index 1 covers Stage021
	/// through Stage040), then marks the pack NotLoaded so a later LoadStage reloads its prefab.
	/// WaitingStages and DateLoaded are left as they are.
	/// </summary>
	private void UnloadStagePack( int index )
	{
		int stageStart = index * PackStageCount + 1;
		int stageEnd = stageStart + PackStageCount;
		for( int i = stageStart; i < stageEnd; ++i ) {
			string stageName = string.Format( "Stage{0:D03}", i );
			
			Transform stage = StageRoot.FindChildByNamePrefix( stageName, false );
			if( stage != null ) {
				GameObject.Destroy( stage.gameObject );
			}
		}
		
		StagePack stagePack = m_StagePacks[ index ];
		stagePack.LoadState = PackLoad.NotLoaded;
	}
	
	private bool IsIntroduceRequired()
	{
		return LocaleConfig.IsIntroduceSupported && Model.GameInfo.NextStage == 1;
	}
	
	/// <summary>
	/// Builds the map's stage objects from MapStageAsset data: one Stage_Prefab instance per entry,
	/// configured through MapStageSetup and attached under MapRoot's Stages object, which is
	/// activated first. If the asset fails to load, nothing is built. The elapsed time is logged.
	/// </summary>
	private void LoadMapStages()
	{
		Timer timer = new Timer();
		List<MapStageAsset.Data> list;
		
		if( !MapStageAsset.LoadMapStageAsset( out list ) )
		{
			Debug.LogError( "MapLoad Failed." );
			return;
		}
		
		GameObject mapStages = GameObjectEx.Find( "MapRoot", "Stages", false );
		Transform containerTransform = mapStages.transform;
		mapStages.SetActive( true );
		for( int i = 0; i < list.Count; ++i )
		{
			MapStageAsset.Data data = list[i];
			
			GameObject prefab = Repository.Instantiate( "Stage_Prefab" );
			MapStageSetup setup = prefab.GetComponent<MapStageSetup>();
			
			setup.FromMapStageAsset( data );
			
			TransformExtMethod.AttachChild( containerTransform, prefab.transform, false );
		}
		
		Debug.Log( "LoadingController.LoadMapStages(): " + timer.Elapsed + " Elapsed" );
	}
}
