/*
 * Exposes the debug panel's two labels and texture through static fields so other code can write
 * to them. It hides every debug widget at registration and refreshes the FPS label on each Update.
 */
using UnityEngine;
using Melvezo;
using WaterToss;

public class DebugUIController : Module
{
    #region 외부 공개 변수

    [Injection(false)]
    private FpsModule _fpsModule;

    public static UILabel lblCoins;
    public static UILabel lblVariable;
    public static UITexture texDebug;

    #endregion


    #region 외부 전용 변수

    [SceneInjection("DebugUI_Panel", "FPS_Label")]
    private UILabel _labelFPS;

    [SceneInjection("DebugUI_Panel", "Debug01_Label")]
    private UILabel _labelDebug01;

    [SceneInjection("DebugUI_Panel", "Debug02_Label")]
    private UILabel _labelDebug02;

    [SceneInjection("DebugUI_Panel", "Debug01_Texture")]
    private UITexture _textureDebug01;
    #endregion

    #region 외부 공개 메소드

    public override void Update()
    {
        UpdateFps();
    }

    public override void OnRegistered()
    {
        lblCoins = _labelDebug01;
        lblVariable = _labelDebug02;
        texDebug = _textureDebug01;

        _textureDebug01.gameObject.SetActive(false);
        _labelFPS.gameObject.SetActive(false);
        _labelDebug01.gameObject.SetActive(false);
        _labelDebug02.gameObject.SetActive(false);
    }
    #endregion


    #region 내부 전용 메소드

    // ----------------------------------------------------------------------------------------
    // FPS 정보를 업데이트합니다. 
    // ----------------------------------------------------------------------------------------
    private void UpdateFps()
    {
        // Checks the label component's enabled flag, not its GameObject. The text can therefore
        // still change while OnRegistered keeps the object inactive, but only on frames the FPS
        // module marks as updated.
        if (_labelFPS.enabled && _fpsModule.updated)
        {
            // For example, 59.96 fps on a 1920x1080 screen gives "60.0", then "1920x1080" on the
            // next line.
            _labelFPS.text = string.Format("{0}\n{1}x{2}", _fpsModule.frameRate.ToString("f1"), Screen.width, Screen.height);
        }
    }
    #endregion
}
