/*
 * Drives a debug main-menu panel. At startup it shows the Debug tab; its buttons close the panel,
 * toggle the log window and switch to map mode. It also binds a set of sliders on the panel to
 * fluid and graphic option variables. Each slider field pairs a scene path under
 * UIRoot/MainMenu_Panel with an option, a label and a display format. Changes to the two drag
 * sliders are broadcast as a DragValueChanged message. The paths in the Handler attributes match
 * the injected scene objects, such as MainMenu_Panel/B91_Button.
 */
using UnityEngine;
using Melvezo;
using WaterToss;

public class MainMenuController : Melvezo.Module
{
    [Melvezo.Injection(false)]
    ModeController modeController;

    #region Main Menu UI
    [Melvezo.SceneInjection("UIRoot", "MainMenu_Panel")]
    UIPanel mainMenuPanel;

    [Melvezo.SceneInjection("UIRoot", "MainMenu_Panel", "LT_Marker")]
    Transform mainMenuMarker;

    [Melvezo.SceneInjection("UIRoot", "MainMenu_Panel", "B35_Button")]
    UIButton imageCaptureButton;

    [Melvezo.SceneInjection("UIRoot", "MainMenu_Panel", "B91_Button")]
    UIButton wickedRingButton1;

    [Melvezo.SceneInjection("UIRoot", "MainMenu_Panel", "B92_Button")]
    UIButton wickedRingButton2;

    [Melvezo.SceneInjection("UIRoot", "MainMenu_Panel", "B93_Button")]
    UIButton wickedRingButton3;
    #endregion

    #region Slider - Bind Fuild, Background Value
	/// <summary>
	/// The first two are int sliders for solver counts, and the rest are float sliders.
	/// VerboseFormat is a fixed-point format string, so a value of 0.125 shows as 0.125 with f3 and
	/// as 0.1 with f1.
	/// </summary>
	private Melvezo.OptionUI.IntSlider MAX_INTERPOLATIONCOUNT_VALUE    = new Melvezo.OptionUI.IntSlider("UIRoot", "MainMenu_Panel", "S01_Slider", FluidOption.InterpolationCount)                     { Description = "InterpolationCount" };
	private Melvezo.OptionUI.IntSlider MAX_ITERATIONCOUNT_VALUE       = new Melvezo.OptionUI.IntSlider("UIRoot", "MainMenu_Panel", "S02_Slider", FluidOption.IterationCount)                     { Description = "IterationCount" };
	private Melvezo.OptionUI.FloatSlider MAX_VELOCITYLONGEVITY_VALUE  = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S03_Slider", FluidOption.VelocityLongevity)                     { Description = "VelocityLongevity", VerboseFormat = "f3" };
	private Melvezo.OptionUI.FloatSlider MAX_INKLONGEVITY_VALUE       = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S04_Slider", FluidOption.InkLongevity)                     { Description = "InkLongevity", VerboseFormat = "f3" };
	private Melvezo.OptionUI.FloatSlider MAX_FLUIDFORCESCALE_VALUE    = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S05_Slider", FluidOption.FluidForceScale)                     { Description = "FluidForceScale", VerboseFormat = "f1" };
	private Melvezo.OptionUI.FloatSlider MAX_BOXFORCESCALE_VALUE      = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S06_Slider", FluidOption.BoxForceScale)                   { Description = "BoxForceScale", VerboseFormat = "f1" };
    private Melvezo.OptionUI.FloatSlider MAX_DIRECTFORCESCALE_VALUE   = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S07_Slider", FluidOption.DirectForceScale)                   { Description = "DirectForce_Scale", VerboseFormat = "f1" };
    private Melvezo.OptionUI.FloatSlider MAX_BOXFORCE_VALUE           = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S08_Slider", FluidOption.BoxForce)                    { Description = "펌프 파워", VerboseFormat = "f2" };
    private Melvezo.OptionUI.FloatSlider MAX_BOXFORCE_FADE2_VALUE     = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S09_Slider", FluidOption.BoxForceFade2)                    { Description = "속도 감쇄", VerboseFormat = "f2" };
	private Melvezo.OptionUI.FloatSlider MAX_VELOCITY_TO_FORCE_VALUE  = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S10_Slider", FluidOption.VelocityToForce)                        { Description = "속도->힘", VerboseFormat = "f1" };
    private Melvezo.OptionUI.FloatSlider MAX_GRAVITYMULTIPLIER_VALUE  = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S11_Slider", FluidOption.GravityMultiplier)                        { Description = "중력 배율", VerboseFormat = "f1" };
	private Melvezo.OptionUI.FloatSlider MAX_GRAVITY_VALUE            = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S12_Slider", FluidOption.Gravity)                     { Description = "Gravity", VerboseFormat = "f3" };
	private Melvezo.OptionUI.FloatSlider MAX_OBJECT_DRAG_VALUE        = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S13_Slider", FluidOption.ObjectDrag)                     { Description = "Object_Drag", VerboseFormat = "f2" };
    private Melvezo.OptionUI.FloatSlider MAX_OBJECT_ANFULAR_DRAG_VALUE= new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S14_Slider", FluidOption.ObjectAngularDrag)                     { Description = "Object_AngularDrag", VerboseFormat = "f2" };
    private Melvezo.OptionUI.FloatSlider MAX_DIRECTFORCERANDOM_VALUE  = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S15_Slider", FluidOption.DirectForceRandomScale)                     { Description = "DirectForce_RandomScale", VerboseFormat = "f2" };
    /// <summary>
    /// The last three sliders bind GraphicOption gyro scales instead of fluid options.
    /// </summary>
    private Melvezo.OptionUI.FloatSlider MAX_GYRO_BACK_VALUE          = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S17_Slider", GraphicOption.BackgroundGyroScale)                 { Description = "Background_GryoScale", VerboseFormat = "f2" };
    private Melvezo.OptionUI.FloatSlider MAX_GYRO_GLASS_VALUE         = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S18_Slider", GraphicOption.GlassGyroScale)                 { Description = "Glass_GryoScale", VerboseFormat = "f2" };
    private Melvezo.OptionUI.FloatSlider MAX_GYRO_Y_VALUE             = new Melvezo.OptionUI.FloatSlider("UIRoot", "MainMenu_Panel", "S19_Slider", GraphicOption.GyroYScale)                 { Description = "Gryo_YScale", VerboseFormat = "f1" };

    #endregion

    /// <summary>
    /// Both drag variables share one handler, so a listener cannot tell which of the two changed.
    /// The subscription is made once, when the module is constructed, so it covers every later
    /// change of those two variables.
    /// </summary>
    public MainMenuController()
    {
        // 배경/유체 물성치 값이 변할 경우 알려준다.
        MAX_OBJECT_DRAG_VALUE.Variable.ValueChanged += DragValue_Changed;
        MAX_OBJECT_ANFULAR_DRAG_VALUE.Variable.ValueChanged += DragValue_Changed;
    }


    public override void Update()
    {
    }
	


    // 앱 실행 시 초기화 작업
    [Melvezo.Handler()]
    public void Handler(InitialExecution.Started message)
    {
        // Uses the injected LT_Marker as the root under which the Debug tab is activated, so that
        // marker must be resolved before startup messages arrive.
        UIETab.Activate(mainMenuMarker.gameObject, "Debug");
    }
	
	#region Base Menu
    [Melvezo.Handler("MainMenu")]
    public void Handler_MainMenu(UIELayerManager.Showed message)
    {
    }

	[Melvezo.Handler("MainMenu_Panel/Close_Button")]
    public void Handler_MainMenu_Panel_Close_Button(UIEEventDispatcher.Clicked message)
    {
        // Hides the whole MainMenu layer rather than just this panel.
        UIELayerManager.SetVisible("MainMenu", false);
    }      

    [Melvezo.Handler("MainMenu_Panel/LogWindow_Button")]
    public void Handler_MainMenu_Panel_LogWindow_Button(UIEEventDispatcher.Clicked message)
    {
        // ToggleVisible flips the Log layer, so a second click hides it again.
        UIELayerManager.ToggleVisible("Log");
    }

    [Melvezo.Handler("MainMenu_Panel/B37_Button")]
    public void Handler_B37_Button(UIEEventDispatcher.Clicked message)
    {
        // The menu layer is hidden first, and then the injected ModeController switches the game
        // to Map mode.
        UIELayerManager.SetVisible("MainMenu", false);
        modeController.Switch(ModeController.State.Map);
    }
    #endregion   

    #region Preset Button
    [Melvezo.Handler("MainMenu_Panel/B91_Button")]
    public void Handler_MainMenu_Panel_B91_Button_MsgType(UIEEventDispatcher.Clicked message)
    {
    }
    [Melvezo.Handler("MainMenu_Panel/B92_Button")]
    public void Handler_MainMenu_Panel_B92_Button_MsgType(UIEEventDispatcher.Clicked message)
    {
    }
    [Melvezo.Handler("MainMenu_Panel/B93_Button")]
    public void Handler_MainMenu_Panel_B93_Button_MsgType(UIEEventDispatcher.Clicked message)
    {
    }
    #endregion Preset Button

    #region Drag Opsiton Changed Event
    /// <summary>
    /// Both values are ignored, because the message carries no data; a listener learns only that a
    /// drag value changed, not the new value.
    /// </summary>
    private void DragValue_Changed(float value, float originValue)
    {
        // Sent through the game system with both extra arguments null.
        Melvezo.GameSystem.Dispatch(new DragValueChanged(), null, null);
    }

    /// <summary>
    /// Empty message type: receiving it is the whole signal, and any data must be read from the
    /// drag options.
    /// </summary>
    public class DragValueChanged : MessageBase
    {
    }
    #endregion
}
