/*
 * Drives the title and loading screen as a per-frame state machine over the private Loading enum:
 * an optional logo (CI) and language choice, then DLC download, then resource loading, then an
 * optional login step, and finally a switch of the mode to Map. Update does nothing while the
 * GameStartUI layer is hidden; otherwise it settles the screen resolution first, then advances the
 * state and refreshes the progress bar, description and grade sprite. ChangeState runs the one-off
 * side effects of entering a state, while CheckLoading moves to Resources, Complete and NotStarted
 * by plain assignment, skipping those side effects. Layer, button and login-result handlers feed
 * into the same state, and hiding the layer destroys its content and unloads the title atlas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using WaterToss;
using UnityEngine;


public class GameStartUIController : Module
{
	// Caches : 무분별한 객체생성 막기 위해.
	private const string kFiringFormat = "{0:0.0}%";
	/// <summary>
	/// Seconds the CI logo stays up in ShowCICoroutine, counted after one idle frame.
	/// </summary>
	private const float kLogoViewTime = 2.5f;

	///////////////////////////////////////////////////////////////////////////
	// Injections
	[Injection (false)]
	private ModeController _mode;
	[Injection (false)]
	private SceneLoadModule _sceneLoad;
	[Injection (false)]
	private LoadingController _loading;
	[Injection (false)]
	private LanguageController _language;
	[Injection (false)]
	private LoginController _login;
	
	[SceneInjection ("UIRoot")]
	private GameObject _uiRoot;
	[SceneInjection ("UIRoot/GameStartUI_Panel")]
	private UIPanel _uiPanel;
	[SceneInjection ("GameStartUI_Panel/Center_Anchor/Background_Sprite")]
	private UISprite _backgroundSprite;
	[SceneInjection ("GameStartUI_Panel/ProgressBar")]
	private UIProgressBar _progressBar;
	[SceneInjection ("GameStartUI_Panel/Percent_Label")]
	private UILabel _percentLabel;
	[SceneInjection ("GameStartUI_Panel/Description_Label")]
	private UILabel _descriptionLabel;
	[SceneInjection("GameStartUI_Panel/Copyright_Label")]
	private UILabel _CopyRightLabel;
	[SceneInjection ("GameStartUI_Panel/Top_Anchor")]
	private GameObject _topAnchor;
	[SceneInjection ("GameStartUI_Panel/Bottom_Anchor")]
	private GameObject _bottomAnchor;
	[SceneInjection ("GameStartUI_Panel/Version_Label")]
	private UILabel _versionLabel;
	[SceneInjection("GameStartUI_Panel/Grade_Sprite")]
	private UISprite _gradeSprite;
    [SceneInjection("GameStartUI_Panel/Logo_Sprite")]
    private UISprite _logoSprite;

    [SceneInjection("GameStartUI_Panel/CI")]
	private GameObject _cinexonCI;

	// Language Selection
	[SceneInjection("GameStartUI_Panel/LanguageSelection")]
	private GameObject _languageSelection;
	[SceneInjection("GameStartUI_Panel/LoadingObjects")]
	private GameObject _loadingObjects;
	[SceneInjection("GameStartUI_Panel/LoadingObjects/Nana_Sprite")]
	private UISprite _nanaSprite;
	/// <summary>
	/// Parent for the language buttons built in OnRegistered.
	/// </summary>
	[SceneInjection("GameStartUI_Panel/LanguageSelection/LanguageButtons")]
	private Transform _languageButtons;

	///////////////////////////////////////////////////////////////////////////
	// Properties
	private Loading state;
	/// <summary>
	/// Picks which branch of UpdateGradeSprite runs: false means the KR grade sprite is still
	/// waiting to be shown, true means it is waiting to be hidden.
	/// </summary>
	private bool isGradeActivate;
	/// <summary>
	/// Filled by InitializeDescText on entering DLC, after any language choice, so they are in the
	/// chosen language; UpdateDescription picks one each frame.
	/// </summary>
	private string descGame;
	private string descGraphic;
	private string descSound;
	private string descEtc;
	private string descLoaded;
	private string descLoading;
	private string descLogging;
	private string descEnter;
	/// <summary>
	/// realProgress is the loader's actual value, viewProgress the smoothed value that chases it,
	/// and paceOfProgress the chase speed per second.
	/// </summary>
	private float realProgress;
	private float paceOfProgress;
	private float viewProgress;
	/// <summary>
	/// isResolutionSetted marks that ChangeResolution has done its one-time work; isResolutionOkay
	/// turns true once Screen.height equals the target in height.
	/// </summary>
	private bool isResolutionSetted;
	private bool isResolutionOkay;
	private int height;

	AsyncOperation asyncUnloading;

	/// <summary>
	/// Looked up only for TW locale in OnRegistered and stays null otherwise; the code that calls
	/// it runs under a TW check or from the login window's buttons.
	/// </summary>
	private WelsaRaController welsaRaController;
	/// <summary>
	/// Created on the first entry into SelectLogin and afterwards only shown or hidden.
	/// </summary>
	private GameObject loginWindow;
	/// <summary>
	/// Marks a DLC group whose m_index has not started, so UpdateDescription skips that group.
	/// </summary>
	private int noneIndex = -1;

	///////////////////////////////////////////////////////////////////////////
	// Method
	public override void Update ()
	{
		// While the layer is hidden the state, progress and resolution checks all stay frozen.
		if ( !UIELayerManager.GetVisible("GameStartUI") )
		{
			return;
		}

		// ChangeResolution must run first so CheckResolution has a target height to compare
		// against.
		ChangeResolution();
		CheckResolution();
		CheckLoading();
	}

	public override void OnRegistered()
	{
		// Built once at registration; the handler for the same path later reads the language from
		// each button's GameObject name.
		List<Transform> languageButtons = UIObjectFactory.CreateLanguageButtons("GameStartUI_Panel/Language_Button", 100.0f);
		for(int i=0; i<languageButtons.Count; ++i)
		{
			_languageButtons.AttachChild(languageButtons[i], false);
		}


		// The DLC load begins at registration, before the layer is shown; CheckLoading later polls
		// IsLoadAllDLC while in DLC.
		_loading.LoadDLC();

        if(LocaleConfig.IsTwLocale)
		{
			welsaRaController = GameSystem.FindModule<WelsaRaController>();
		}
	}
	
	[Handler ("GameStartUI")]
	public void Handler_GameStartUI_Layer_Enabled(UIELayerManager.Showed message)
	{
		if ( message.isVisible )
		{
            if(LocaleConfig.IsTwLocale)
            {
                // WelsaRa builds show the logo first. The coroutine then moves on to either the
                // language choice or DLC.
                ChangeState(Loading.CyletixCI);
            }
            else
            {
                ChangeState(Loading.DLC);
            }
        }
        else
		{
			// Hiding the layer tears down its children and frees the title textures.
			RemoveAllContent();
		}
	}

	[Handler ("GameStartUI_Panel/Language_Button")]
	public void Handler_GameStartUI_LanguageButton(UIEEventDispatcher.Clicked message)
	{
		// EventObject로부터 Name정보를 통해 어떤 언어가 선택 되었는지 얻어냄.
		UIEEventDispatcher uiEventDispatcher = message.Property as UIEEventDispatcher;
		if(null == uiEventDispatcher)
		{
			return;
		}

		// Substring(7) drops a 7-character prefix, so a name such as Button_EN leaves EN; the rest
		// must match a LanguageType member exactly, or Enum.Parse throws.
		string name = uiEventDispatcher.gameObject.name;
		// Button(7 swing byte) 제거
		string strLanguage = name.Substring(7);
		LocaleConfig.LanguageType selectLanguage = (LocaleConfig.LanguageType)Enum.Parse(typeof(LocaleConfig.LanguageType), strLanguage);
		// The choice is dispatched before entering DLC, where the labels, descriptions and logo
		// are read from localization.
		GameSystem.Dispatch (new LanguageSelected{language = selectLanguage}, null, null);

		ChangeState(Loading.DLC);
	}

	[Handler]
	public void Handler_WelsaRaController_LoginFinished ( WelsaRaController.LoginFinished message )
    {
        // Runs only for WelsaRa builds while still on the title screen. The result is acted on
        // only after every resource has loaded. Before that, NetworkLogin decides the path once
        // Resources finishes.
        if (!LocaleConfig.IsTwLocale || !_mode.state.Equals(ModeController.State.Title))
        {
            return;
        }


        if (IsAllResourceLoaded())
        {
            if (message.Success)
            {
                ChangeState(Loading.ParseLogging);
            }
            else if (IsAllResourceLoaded())
            {
                ChangeState(Loading.SelectLogin);
            }
        }
        

    }

    [Handler]
    public void Handler_LoginController_LoginFinished(LoginController.LoginFinished message)
    {
        // Same gating as the WelsaRa handler: success ends the flow with Complete, and failure
        // returns to the login choice.
        if (!LocaleConfig.IsTwLocale || !_mode.state.Equals(ModeController.State.Title))
        {
            return;
        }


        if (IsAllResourceLoaded())
        {
            if (message.Success)
            {
                ChangeState(Loading.Complete);
            }
            else
            {
                ChangeState(Loading.SelectLogin);
            }
        }
    }

    [Handler ("GameStartUI_Panel/WelsaRa_Button")]
    public void Handler_WelsaRa_Button(UIEEventDispatcher.Clicked message)
    {
        // The state is set first so that ChangeState hides the login window before the WelsaRa
        // login starts.
        ChangeState(Loading.WelsaRaLogging);
        welsaRaController.WelsaRaLogin(WelsaRaConstants.Provider.WelsaRa);
    }

    [Handler ("GameStartUI_Panel/Guest_Button")]
    public void Handler_Guest_Button(UIEEventDispatcher.Clicked message)
    {
        // Same as the WelsaRa button, but the login uses the Guest provider.
        ChangeState(Loading.WelsaRaLogging);
        welsaRaController.WelsaRaLogin(WelsaRaConstants.Provider.Guest);
    }

    private void InitializeDescText()
    {
        descGame = Model.Localization.Format("LOADING_GAME");
        descGraphic = Model.Localization.Format("LOADING_GRAPHIC");
        descSound = Model.Localization.Format("LOADING_SOUND");
        descEtc = Model.Localization.Format("LOADING_ETC");
        descLoaded = Model.Localization.Format("LOADING_LOADED");
        descLoading = Model.Localization.Format("LOADING_LOADING");
        descLogging = Model.Localization.Format("LOADING_LOGGING");
        descEnter = Model.Localization.Format("LOADING_ENTER");
    }

    private void InitializeLogoSprite()
    {
        // TW builds take the logo locale from the current language, falling back to EN when no
        // font replacement is needed; other builds take it from the Locale config, e.g. KR gives
        // ringtoss_title_KR.
        string locale = string.Empty;
        if(LocaleConfig.IsTwLocale)
        {
            if(!LocaleConfig.IsNeedReplaceFont())
            {
                locale = LocaleConfig.LanguageType.EN.ToString();
            }
            else
            {
                locale = LocaleConfig.CurrentLanguageType.ToString();
            }
        }
        else
        {
            locale = GameSystem.Config["Locale"];
        }

        string logoName = string.Format("ringtoss_title_{0}", locale);
        // The sprite is reassigned only on change, so MakePixelPerfect resizes it once per new
        // logo.
        if(_logoSprite.spriteName != logoName)
        {
            _logoSprite.spriteName = logoName;
            _logoSprite.MakePixelPerfect();            
        }
    }


	private void CheckResolution()
	{
		// height stays 0 until ChangeResolution sets it, and in the editor isResolutionOkay is
		// already true, so this branch is skipped there.
		if ( !isResolutionOkay && height == Screen.height )
		{
			// 변경이 완료되었음.
			isResolutionOkay = true;
			return;
		}

		// 아직 변경이 완료되지 않았으면 TopAnchor와 BottomAnchor를 꺼줌.
		if ( Loading.CyletixCI == state )
		{
			_cinexonCI.SetActive(isResolutionOkay);
		}
		// While the new resolution is pending the anchors stay hidden; once it is okay they are
		// set active again every frame.
		_topAnchor.SetActive(isResolutionOkay);
		_bottomAnchor.SetActive(isResolutionOkay);
	}

	private void ChangeState(Loading state)
	{
        Debug.Log("ChangeState : " + state);
		this.state = state;

		// CI상태에서만 CI를 뛰울 수 있음.
		_cinexonCI.SetActive(state == Loading.CyletixCI);

		// LanguageSelection상태에서만 언어선택버튼을 보여줌.
		_languageSelection.SetActive(state == Loading.LanguageSelection);
		// LanguageSelection상태에는 로딩바와 설명을 보여주지 않음.
		_loadingObjects.SetActive(state != Loading.LanguageSelection);

		// Each case runs once per call, as the state is entered, not every frame.
		switch ( state )
		{
		case Loading.CyletixCI:
			// Chore.Execute runs the coroutine, which itself calls ChangeState again after the
			// logo delay.
			Chore.Execute(ShowCICoroutine);
		break;
		case Loading.DLC:
			_versionLabel.text = GameSystem.Config["Version"];
			_CopyRightLabel.text = Model.Localization.Format("COPYRIGHT");

            InitializeDescText();
            InitializeLogoSprite();

			Model.Localization.ReplaceNGUI(_uiRoot.transform);

			// CheckLoading then polls _loading each frame until IsLoadAllDLC.
			_loading.StartLoad();
		break;
		case Loading.SelectLogin:
			// 로그인 윈도우를 띄우자! 생성이 안됬으면 생성!
			if(loginWindow == null)
			{
				// LoadLoginWindow assigns loginWindow, so the SetActive below always has an
				// object.
				LoadLoginWindow();
			}
			loginWindow.SetActive(true);
		break;
		case Loading.WelsaRaLogging:
			// The window may not exist yet when NetworkLogin starts a login directly.
			if(loginWindow != null)
			{
				loginWindow.SetActive(false);
			}
			
		break;
		}
	}

	private void CheckLoading()
	{
		switch ( state )
		{		
		case Loading.NotStarted:
		break;
		case Loading.CyletixCI:
		break;
		case Loading.LanguageSelection:
		break;
		case Loading.DLC:
			// The move to Resources is a direct assignment, so the DLC panel layout stays as it
			// is.
			if ( _loading.IsLoadAllDLC )
			{
				// DLC로드의 경우, feature를 모두 로드했음을 의미.
				state = Loading.Resources;

				// Releases the scene hold once all DLC features are loaded.
				_sceneLoad.isHoldCurrentScene = false;

				// With AutoLogin on, the login runs alongside resource loading; its result is read
				// later in NetworkLogin or the login handlers.
				if ( GameSystem.Config.GetBool ("AutoLogin") )
				{
                    if(LocaleConfig.IsTwLocale)
					{	
						Debug.Log("GameStartUI : " + Model.RestoreInfo.CurrentProvider);

						// A WelsaRa auto-login is only started when a valid session already
						// exists. Otherwise NetworkLogin handles it once loading ends.
						if(welsaRaController.IsValidSession())
						{
							welsaRaController.LoadUserInfo(false);
						}
					}
					else
					{
						// Non-TW builds dispatch RequestLogin straight to LoginController.
						GameSystem.Dispatch(new LoginController.RequestLogin(), null, null);
					}
				}
			}
		break;		
		case Loading.Resources:			
			// Resources ends only when LoadingProgress reaches 1.0; until then the description
			// follows the individual loaded flags.
			if ( _loading.LoadingProgress >= 1.0f )
			{
				// Resource까지 모두 로드가 끝나면...
				Model.Localization.ReplaceNGUI(_uiRoot.transform);

                if(LocaleConfig.IsTwLocale)
                {
					// NetworkLogin chooses between Complete, ParseLogging, WelsaRaLogging and
					// SelectLogin from the current login states.
					NetworkLogin();
				}
				else
				{
					// 로그인 절차가 없으므로 바로 진행
					state = Loading.Complete;
				}
			}
		break;
		case Loading.SelectLogin:
		case Loading.ParseLogging:
			// Both wait for LoginController.LoginFinished (the portal's answer moves to ParseLogging).
		break;
		case Loading.Complete:
			// Waits for the smoothed bar to reach 1.0 as well, so the switch happens after the bar
			// visibly fills.
			if ( viewProgress >= 1.0f )
			{
				// Complete
				GameObject repository = GameObject.Find("Repository");
				if (null != repository)
				{
					Model.Localization.ReplaceRepository(repository.transform);
				}
                
				GameObject mapRoot = GameObject.Find ("MapRoot");
				if (null != mapRoot)
				{
					Model.Localization.ApplyMapFont(mapRoot.transform);
				}
				
				// Localization is applied to the repository and map before the mode switches to
				// Map.
				_mode.Switch (ModeController.State.Map);

				MapController mapController = GameSystem.FindModule<MapController>();
				if(null != mapController)
				{
					mapController.UpdateStageNameLabel();
				}

				// Resetting to NotStarted keeps this block from running again on later frames.
				state = Loading.NotStarted;
			}
		break;
		}

		// UI 갱신
		UpdateProgress();
		UpdateDescription();
		UpdateGradeSprite();
	}

	private void UpdateProgress()
	{
		// 다운로드 및 초기화에 걸리는 시간과, 진행속도를 맞출 필요가 있음.
		// 1. 오래 걸리는 건 천천히 보여줘도 됨.
		// 2. 적당히 걸리는 건 그대로 보여줘도 됨.
		// 3. 조금만 걸리는 건 빠르게 보여줘도 됨.
		// 여튼 당연하지만 순간순간 정지한 느낌을 주면 안 됨.

		float multipleProgress = 1.0f;
		switch ( state )
		{
		case Loading.NotStarted:
			realProgress = 0.0f;
		break;
		case Loading.DLC:
			realProgress = _loading.DownloadProgress;
			// DLC chases three times faster. Example: real 0.6 and view 0.2 give a pace of 1.2 per
			// second, about 0.02 per frame at 60 fps.
			multipleProgress = 3.0f;
		break;
		case Loading.Resources:			
			realProgress = _loading.LoadingProgress;
		break;
		case Loading.Complete:
			realProgress = 1.0f;
		break;
		}

		if(realProgress >= 1.0f)
		{
			// Once loading is done the bar fills at a fixed 2.0 per second instead of slowing near
			// the end.
			paceOfProgress = 2.0f;
		}
		else
		{
			// The pace follows the remaining gap but never drops below 0.005 per second, so the
			// bar keeps moving.
			paceOfProgress = Mathf.Max((realProgress - viewProgress) * multipleProgress, 0.005f);
		}

		// Min keeps viewProgress from passing realProgress; when the state moves from DLC to
		// Resources and the new source is lower, it also pulls viewProgress down to it.
		viewProgress = Mathf.Min (viewProgress + paceOfProgress * Time.deltaTime, realProgress);

		// DLC shows the linear value; other states show the curved one.
		float displayProgress = ToViewProgress(viewProgress);
		
		if (state == Loading.DLC)
		{
			displayProgress = viewProgress;
		}
		
		_progressBar.value = displayProgress;
	}

	private float ToViewProgress (float progress)
	{
		// 최대치 1을 유지하며 가감속을 하도록 하는 함수.
		return Mathf.Clamp01 (Mathf.Pow (progress, 0.33f));
	}

	private void UpdateDescription()
	{
		// 모든 State에서 작동
		string currentDesc = descGame;
		
		switch ( state )
		{
		case Loading.NotStarted:
		break;
		case Loading.CyletixCI:
		break;
		case Loading.LanguageSelection:
		break;
		case Loading.DLC:
			// Groups are checked in order: background, tutorial, then costume. The count shows
			// m_index plus 1, so m_index 2 of 5 files reads 3 of 5; costume is shown whenever it
			// has started, loaded or not.
			if (!_loading.DLCBackground.IsLoaded && noneIndex != _loading.DLCBackground.m_index)
			{
				currentDesc = Model.Localization.Format ("LOADING_DLC_SUBYONG",_loading.DLCBackground.m_index + 1, _loading.DLCBackground.Files.Count);
			}
			else if (!_loading.DLCTutorial.IsLoaded && noneIndex != _loading.DLCTutorial.m_index)
			{
				currentDesc = Model.Localization.Format("LOADING_DLC_MODE", _loading.DLCTutorial.m_index + 1, _loading.DLCTutorial.Files.Count);
			}
			else
			{
				if (noneIndex != _loading.DLCCostume.m_index)
				{
					currentDesc = Model.Localization.Format("LOADING_DLC_COMMON", _loading.DLCCostume.m_index + 1, _loading.DLCCostume.Files.Count);
				}
			}
		break;
		case Loading.Resources:	
			// The first resource group not yet loaded decides the text.
			if ( !_loading.IsLoadedMapRoot )
			{
				currentDesc = descGraphic;
			}
			else if ( !_loading.IsLoadedSoundes )
			{
				currentDesc = descSound;
			}
			else if ( !_loading.IsLoadedInGameUI )
			{
				currentDesc = descEtc;
			}
			else if ( !_loading.IsLoadedStages )
			{
				currentDesc = descLoaded;
			}
			else if ( _loading.LoadingProgress < 1.0f )
			{
				currentDesc = descLoading;
			}
		break;
		case Loading.SelectLogin:
		case Loading.WelsaRaLogging:
		case Loading.ParseLogging:
			currentDesc = descLogging;
		break;
		case Loading.Complete:
			currentDesc = descEnter;
		break;
		}

		_descriptionLabel.text = currentDesc;
	}

	private IEnumerator ShowCICoroutine()
	{
		// One idle frame passes before the delay, so the CI is shown before the timer starts.
		yield return WaitFor.IdleFrame;
		yield return WaitFor.Seconds(kLogoViewTime);

		// 언어 선택으로 들어갈지, 바로 DLC로 들어갈지 결정
        if (LocaleConfig.UseDifferentLanguage && !Model.Localization.Active)
        {
			ChangeState(Loading.LanguageSelection);
		}
		else
		{
			ChangeState(Loading.DLC);
		}
	}
	
	private void OnFadeOffedCI()
	{
	}
	
	private void UpdateGradeSprite()
	{
		// 한국의 연령제한 창을 올바른 타이밍에 꺼주기 위한 코드.
		if ( GameSystem.Config["Locale"] != "KR" )
		{
			return;
		}

		if ( !isGradeActivate )
		{
			switch ( state )
			{
			case Loading.WelsaRaLogging:
			case Loading.ParseLogging:
				if((true == LocaleConfig.IsKRLocale) && (Model.RestoreInfo.CurrentProvider == WelsaRaConstants.Provider.Guest))
				{
					isGradeActivate = true;
					_gradeSprite.gameObject.SetActive(true);
				}
			break;
			}

			// The sprite appears once the smoothed progress reaches 0.3.
			if ( 0.3f <= viewProgress )
			{
				_gradeSprite.gameObject.SetActive(true);
				isGradeActivate = true;
			}
		}
		else
		{
			switch ( state )
			{
			case Loading.WelsaRaLogging:
			case Loading.ParseLogging:
				if((true == LocaleConfig.IsKRLocale) && (Model.RestoreInfo.CurrentProvider == WelsaRaConstants.Provider.Guest))
				{
					isGradeActivate = false;
					_gradeSprite.gameObject.SetActive(false);
				}
			break;
			}

			// Hidden from 0.7 on; isGradeActivate stays true here, so the show branch does not run
			// again.
			if ( 0.7f <= viewProgress )
			{
				_gradeSprite.gameObject.SetActive (false);
			}
		}
	}
	private void ChangeResolution()
	{
		// All of this runs at most once per controller.
		if ( isResolutionSetted )
		{
			return;
		}

		if (Application.isEditor)
		{
			isResolutionSetted = true;
			isResolutionOkay = true;
			return;
		}
		
		// Screens up to 1280 tall are kept as they are and count as already settled.
		if ( Screen.height <= 1280 )
		{
			height = Screen.height;
			isResolutionSetted = true;
			isResolutionOkay = true;
			return;
		}
		
		// The resize waits until frame 3 before running.
		if ( Time.frameCount < 3 )
		{
			return;
		}

		Debug.Log("RawResolution: " + Screen.width + "x" + Screen.height);
		
		// Keeps the aspect ratio at a height of 1280 and rounds the width down to a multiple of 4.
		// Example: 1080x2340 gives 590, then 588.
		int width = (int)((float)(1280 * Screen.width) / Screen.height);
		width -= width % 4;
		
		Screen.SetResolution(width, 1280, true);
		
		// isResolutionOkay stays false until CheckResolution sees Screen.height equal 1280.
		height = 1280;
		isResolutionSetted = true;
	}

	private void RemoveAllContent()
	{
		GameObject target = UIELayerManager.FindGameObject ("GameStartUI");
		
		Transform contents = target.transform;
		// Going from the last child down keeps the remaining indexes valid while children are
		// destroyed.
		for ( int i = contents.childCount - 1; i >= 0; --i )
		{
			// NGUI 컨텐츠를 즉시 파괴
			Transform trans = contents.GetChild (i);
			// DestroyImmediate removes the objects now, before the collection and unload below.
			UnityEngine.Object.DestroyImmediate(trans.gameObject);
		}

		// 타이틀 아틀라스 파괴
		DestroyTitleAtlas();

		// A forced full collection first releases managed references, so UnloadUnusedAssets can
		// free the assets they held.
		GC.Collect(2, GCCollectionMode.Forced);
		Resources.UnloadUnusedAssets();
	}

	// 타이틀 아틀라스 파괴
	private void DestroyTitleAtlas()
	{
		Texture2D[] tex2Ds = Resources.FindObjectsOfTypeAll<Texture2D>();
		
		foreach(Texture2D t2d in tex2Ds)
		{
			// Matches by name and a 1024x1024 size, and unloads only the first match.
			if(t2d.name == "TitleImage"
			   && t2d.width == 1024
			   && t2d.height == 1024)
			{
				Resources.UnloadAsset(t2d);
				break;
			}
		}
		return;
	}


	private void PrintMemory()
	{
		// Each value is converted from bytes to megabytes by dividing by 1024 twice.
		float monoHeap = (float)Profiler.GetMonoHeapSize() / 1024 / 1024;
		float monoUsed = (float)Profiler.GetMonoUsedSize() / 1024 / 1024;
		float total = (float)Profiler.GetTotalAllocatedMemory() / 1024 / 1024;
		float reserved = (float)Profiler.GetTotalReservedMemory() / 1024 / 1024;
		
		Debug.Log (string.Format("Memory: {0:F2}M / {1:F2}M / {2:F2}M / {3:F2}M", monoHeap, monoUsed, total, reserved));
	}

	private void CheckUnloading()
	{
		if ( null == asyncUnloading )
		{
			return;
		}

		// Once the async unload finishes, the handle is cleared and EditorApplicationEx.Pause is
		// called.
		if (asyncUnloading.isDone)
		{
			asyncUnloading = null;
			
			EditorApplicationEx.Pause();
		}
	}


	private void NetworkLogin()
	{
		// 이미 로그인 성공이면 바로 완료.
		if(_login.state == LoginController.Login.Success)
		{
			ChangeState(Loading.Complete);
		}
		else if(_login.state == LoginController.Login.Logging)
		{
			ChangeState(Loading.ParseLogging);
		}
		// The portal is logged in but the game server is not (its login failed while loading).
		else if(welsaRaController.IsLogin)
		{
			ChangeState(Loading.ParseLogging);
			GameSystem.Dispatch(new LoginController.RequestLogin(), null, null);
		}
		// 이미 WelsaRa 로그인을 시도중 이라면
		else if(welsaRaController._isLogin == WelsaRaController.Login.Logging)
		{
			ChangeState(Loading.WelsaRaLogging);
		}
		// Guest에 대한 영역.
		else if(Model.RestoreInfo.CurrentProvider != WelsaRaConstants.Provider.Guest)
		{
			ChangeState(Loading.WelsaRaLogging);
			welsaRaController.WelsaRaLogin(WelsaRaConstants.Provider.Guest);
		}

		// Welsara에 대한 영역 
		else if(welsaRaController.IsValidSession())
		{
			// Welsara 로그인 시도
			ChangeState(Loading.WelsaRaLogging);
			welsaRaController.LoadUserInfo(false);
		}
		else
		{
			// WelsaRa로 로그인할 것인지 Guest로 로그인할지 선택하게 해줌.
			ChangeState(Loading.SelectLogin);
		}		
	}

	// Login창 로드
	private void LoadLoginWindow()
	{
		loginWindow = Repository.Instantiate("Login_Window");

		// Window의 Parent를 Bottom Anchor에 연결한 후, NGUI 폰트를 교체
		Transform windowTransform = loginWindow.transform;
		// As a child of the bottom anchor, the window is hidden together with it while
		// CheckResolution waits for the resolution.
		_bottomAnchor.transform.AttachChild (windowTransform, false);
		Model.Localization.ReplaceNGUI(windowTransform);

		// For TW and TH every label, including inactive ones, is moved up by 2 units.
		if (LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.TW || LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.TH)
		{
			UILabel[] labels = loginWindow.GetComponentsInChildren<UILabel>(true);
			foreach (UILabel label in labels)
			{
				Transform transform = label.transform;
				Vector3 vec = transform.localPosition;
				vec.y += 2;
				transform.localPosition = vec;
			}
		}
	}

	private bool IsAllResourceLoaded()
	{
		// This requires the four loaded flags and a LoadingProgress of 1.0 together; the login
		// handlers act only when it holds.
		return (_loading.IsLoadedMapRoot 
		        && _loading.IsLoadedSoundes 
		        && _loading.IsLoadedInGameUI 
		        && _loading.IsLoadedStages 
		        && _loading.LoadingProgress >= 1.0f);
	}


	///////////////////////////////////////////////////////////////////////////
	// Definition
	private enum Loading
	{
		/// <summary>
		/// Listed roughly in the order the flow passes through them; NotStarted is also the state
		/// after the switch to Map.
		/// </summary>
		NotStarted,
		CyletixCI,
		LanguageSelection,
		DLC,
		Resources,
		SelectLogin,
		WelsaRaLogging,
		ParseLogging,
		Complete,
	}

	/// <summary>
	/// Dispatched by the language button handler with the parsed language.
	/// </summary>
	public class LanguageSelected : MessageBase
	{
		public LocaleConfig.LanguageType language;
	}
}
