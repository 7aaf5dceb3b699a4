/*
 * Bootstraps the game through two overridden startup hooks of InitialExecution. InitializeSystem
 * prepares core systems and loggers, fixes the frame rate, merges config assets and initializes
 * the model. InitializeModule registers input, network, logic, view and build-host modules with
 * GameSystem. Outside the editor, a log callback turns exceptions into crash reports, sending each
 * distinct report at most once via the log set. When the UI layer manager does not exist yet, the
 * callback also uploads storage and shows a crash screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Melvezo;
using WaterToss;

public class WaterTossExecution : InitialExecution
{
	/// <summary>
	/// Holds every condition-plus-stack-trace text already reported, so ReportStacktrace sends a
	/// given exception only once; nothing ever removes entries.
	/// </summary>
	private HashSet<string> log = new HashSet<string>();

	public WaterTossExecution()
	{}

	public override void Awake()
	{
		// The timer starts before base.Awake, so the logged time covers the whole base startup,
		// formatted with three decimals, such as "0.125s Elapsed".
		var t = new Timer();
		base.Awake();
		Debug.Log("WaterTossExecution.Awake(): " + String.Format("{0:F3}s Elapsed", t.Elapsed));
	}

	protected override void InitializeSystem()
	{
		GameSystem.Initialize(this);
		Platform.Prepare();
		DebugSystem.Initialize();

		// Order matters: Melvezo.StorageLogger should be registered before Melvezo.UnityLogger
		StorageLogger.Register(200);
		UnityLogger.Register();
		this.InstallLogHandler();

		Application.targetFrameRate = 60;
		// Besides the target rate, captureFramerate makes Unity advance game time by a fixed 1/60
		// s per frame, whatever the real frame time.
		Time.captureFramerate = 60;

		// Regional configs should be loaded before actually using
		LoadConfigAsset();
		LocaleConfig.Initialize();
		ConfigureDebugSystem();

		// Read only after LoadConfigAsset and LocaleConfig.Initialize, so the flag comes from the
		// merged config.
		if (GameSystem.Config.GetBool("UploadStorage"))
		{
			UploadStorage();
		}

		WaterToss.Model.Initialize();
	}

	protected override void InitializeModule()
	{
		base.InitializeModule();

		// All UI layers are shown silently while modules register and hidden again once every
		// Configure step has run.
		UIELayerManager.SetAllVisible(true, isSilent: true);
		this.ConfigureInputModules();
		this.ConfigureNetworkModules();
		this.ConfigureLogicModules();
		this.ConfigureViewModules();
		this.ConfigurePersonalDevModules();
		UIELayerManager.SetAllVisible(false, isSilent: true);
	}

	private void InstallLogHandler()
	{
		// Do not hook the log callback in Unity Editor, to fully utilize the Unity Editor's feature
		if (!Application.isEditor)
		{
			Application.RegisterLogCallback(this.WaterTossLogCallback);
		}
	}

	/// <summary>
	/// Every log message reaches DebugSystem.logger at the end; only exceptions get the extra
	/// reporting first.
	/// </summary>
	void WaterTossLogCallback(String condition, String stackTrace, LogType type)
	{
		// Assume UILayerManager has been initialized when an exception is thrown after the first frame
		if (type == LogType.Exception)
		{
			// A null instance means the exception came before the UI layers existed, so it is
			// handled as a startup crash: report, storage upload, then a crash screen in Korean
			// and English.
			if (UIELayerManager.instance != null)
			{
				if (GameSystem.Config.GetBool("DebugMenu"))
				{
					UIELayerManager.Debug_MakeLayerVisible("Log");
				}

				this.ReportStacktrace(condition, stackTrace);
			}
			else
			{
				this.ReportStacktrace(condition, stackTrace);
				this.UploadStorage();
				DebugSystem.CrashScreenText(condition + '\n' + stackTrace + "\n\n게임을 삭제하고 재설치 해 주세요.\nCrash: Please delete and re-install the app.");
			}
		}

		DebugSystem.logger.UnityLogCallback(condition, stackTrace, type);
	}

	void ReportStacktrace(String condition, String stackTrace)
	{
		// The key joins message and trace with a newline, so the same message with a different
		// stack trace is reported again.
		String str = condition + '\n' + stackTrace;

		if (this.log.Contains(str))
		{
			return;
		}

		this.log.Add(str);
		// The Parse component is initialized on each new report, just before the cloud call.
		ParseController.InitializeParseComponent();
		String version = GameSystem.Config["Version"];
		// Reports are tagged "StackTrace" and keyed by session id, unlike UploadStorage, which
		// uses a device id.
		Cloud.ReportCrash.CallAsync(Model.SessionId, version, "StackTrace", str, LocaleConfig.IsDebugMenu);
	}

	void UploadStorage()
	{
		ParseController.InitializeParseComponent();

		String str = WaterToss.Model.Storage.GetRawContent();
		String version = GameSystem.Config["Version"];
		// Sends the raw storage content tagged "Storage", keyed by the device id.
		Cloud.ReportCrash.CallAsync(Helper.MakeDeviceId(), version, "Storage", str, LocaleConfig.IsDebugMenu);
	}

	void ConfigureInputModules()
	{
		GameSystem.RegisterModule(new DPCModule());
		GameSystem.RegisterModule(new SceneLoadModule());

		InputModule inputModule = new InputModule();
		// F1 to F12 and several letter and control keys are watched for presses; only F11 is also
		// watched for release.
		inputModule.RegisterDownKey(KeyCode.F1);
		inputModule.RegisterDownKey(KeyCode.F2);
		inputModule.RegisterDownKey(KeyCode.F3);
		inputModule.RegisterDownKey(KeyCode.F4);
		inputModule.RegisterDownKey(KeyCode.F5);
		inputModule.RegisterDownKey(KeyCode.F6);
		inputModule.RegisterDownKey(KeyCode.F7);
		inputModule.RegisterDownKey(KeyCode.F8);
		inputModule.RegisterDownKey(KeyCode.F9);
		inputModule.RegisterDownKey(KeyCode.F10);
		inputModule.RegisterDownKey(KeyCode.F11);
		inputModule.RegisterUpKey(KeyCode.F11);
		inputModule.RegisterDownKey(KeyCode.F12);
		inputModule.RegisterDownKey(KeyCode.T);
		inputModule.RegisterDownKey(KeyCode.Y);
		inputModule.RegisterDownKey(KeyCode.P);
		inputModule.RegisterDownKey(KeyCode.Space);
		inputModule.RegisterDownKey(KeyCode.F);
		inputModule.RegisterDownKey(KeyCode.Break);
		inputModule.RegisterDownKey(KeyCode.Escape);

		// Only the input module is registered with Early priority; every other module uses the
		// default.
		GameSystem.RegisterModule(inputModule, ModulePriority.Early);
	}

	void ConfigureNetworkModules()
	{
        var dlcModule = new DLCModule()
        {
            WebBasePath = LocaleConfig.IAP_PATCH_URL,
        };

        GameSystem.RegisterModule(dlcModule);
		GameSystem.RegisterModule(new WebModule());
		GameSystem.RegisterModule(new HttpModule());
		GameSystem.RegisterModule(new FBController());
		GameSystem.RegisterModule(new TwitterController());
		GameSystem.RegisterModule(new LoginController());
		GameSystem.RegisterModule(new ParseController());
		GameSystem.RegisterModule(new SyncController());
		GameSystem.RegisterModule(new IAPController());
		GameSystem.RegisterModule(new LocalPushController());
		GameSystem.RegisterModule(new SNSController());

		// Extra modules depend on locale: KR and US share two, US adds one more, plus one skipped
		// in the editor and one only in iOS builds, and TW gets its own two.
		if (LocaleConfig.IsKRLocale || LocaleConfig.IsUSLocale)
		{
			GameSystem.RegisterModule(new WELVIVIKController());
			GameSystem.RegisterModule(new GAController());
		}

		if (LocaleConfig.IsUSLocale)
		{
			GameSystem.RegisterModule(new OmniataController());
			if (!Application.isEditor)
			{
				GameSystem.RegisterModule(new AdjustController());
			}

			if (LocaleConfig.IsIOSBuild)
			{
				GameSystem.RegisterModule(new GameCenterController());
			}
		}

		if (LocaleConfig.IsTwLocale)
		{
			GameSystem.RegisterModule(new WelsaRaController());
			GameSystem.RegisterModule(new AppsFlyerController());
		}
	}

	void ConfigureLogicModules()
	{
		GameSystem.RegisterModule(new StorageController());
		GameSystem.RegisterModule(new ModeController());
		GameSystem.RegisterModule(new BackgroundController());
		GameSystem.RegisterModule(new LoadingController());
		GameSystem.RegisterModule(new AudioController());
		GameSystem.RegisterModule(new WaterTossRenderer());
		GameSystem.RegisterModule(new WaterTossController());
		GameSystem.RegisterModule(new IdleMessageController());
		GameSystem.RegisterModule(new AchievementController());
		GameSystem.RegisterModule(new ReviewEventController());
		GameSystem.RegisterModule(new DelayedRequestController());
		GameSystem.RegisterModule(new TutorialController());
		GameSystem.RegisterModule(new LanguageController());
		GameSystem.RegisterModule(new PushNotificationController());
	}

	void ConfigureViewModules()
	{
		GameSystem.RegisterModule(new FpsModule());
		GameSystem.RegisterModule(new SystemMessageController());
		GameSystem.RegisterModule(new TransitionController());
		GameSystem.RegisterModule(new GameStartUIController());
		GameSystem.RegisterModule(new NanaUIController());
		GameSystem.RegisterModule(new StagePresentation());
		GameSystem.RegisterModule(new DebugUIController());
	}

	void ConfigurePersonalDevModules()
	{
		// A missing BuildHost value, or a host not listed below, registers no developer module.
		var buildHost = GameSystem.Config["BuildHost"];
		if (buildHost != null)
		{
			switch (buildHost)
			{
				case "SELVIREN":
					GameSystem.RegisterModule(new SelvirenDevController());
					break;
				case "Brarotec-PC":
					GameSystem.RegisterModule(new BrarotecDevController());
					break;
			}
		}
	}

	void LoadConfigAsset()
	{
		// Assets merge into GameSystem.Config in order: common, then locale, then variant;
		// resource names are built by concatenation, here "LocaleUSConfig" and
		// "VariantRetailConfig".
		var dst = GameSystem.Config;

		// Common
		{
			var src = Resources.Load<ConfigAsset>("CommonConfig");
			dst.Load(src);
		}

		// Locale
		{
			String locale = "US";
			var src = Resources.Load<ConfigAsset>("Locale" + locale + "Config");
			dst.Load(src);
		}

		// Variant
		{
			String variant = "Retail";
			var src = Resources.Load<ConfigAsset>("Variant" + variant + "Config");
			dst.Load(src);
			// Records the chosen variant name as a config entry of its own.
			dst.Add("Variant", variant);
		}
	}

	static void ConfigureDebugSystem()
	{
		var system = DebugSystem.logger;
		// The DebugMenu flag drives both console output and log capture, so this must run after
		// the config assets are loaded.
		system.EnableUnityLogToConsole = GameSystem.Config.GetBool("DebugMenu");
		system.EnableLogCapture = GameSystem.Config.GetBool("DebugMenu");
	}
}
