/*
 * Developer tooling module that maps keys, main-menu buttons and dev-command entries onto debug
 * actions for the water-toss game. Attribute injection supplies the controllers, renderer and
 * scene UI references before any handler runs. Most handlers write straight into the shared
 * WaterToss.Model state (tank, stage timer, hearts, next stage) or forward to the renderer and
 * stage controller. Screenshots are taken by a coroutine that waits for the image file and then
 * dispatches its bytes. Stage skips share one helper that sets the next stage, builds clear
 * records, refreshes the map, rechecks achievements and requests an immediate save.
 */
using System.Collections;
using System.IO;
using Melvezo;
using static Melvezo.InputModule;
using static Melvezo.UIEEventDispatcher;
using UnityEngine;
using WaterToss;

public class DevCommandController : Module
{
    [Injection]
    private WaterTossController waterTossController;
    [Injection]
    private AchievementController achievementController;
    [Injection]
    private WaterTossRenderer waterTossRenderer;
    [SceneInjection("UIRoot/MainMenu_Panel/B01_Button/Label")]
    private UILabel b01Label;
    [SceneInjection("UIRoot", "MainMenu_Panel", "Number_PopupList")]
    private UIPopupList numberPopupList;

    public override void Update()
    {
    }

    public override void OnRegistered()
    {
    }

    [Handler(KeyCode.F7)]
    public void Handler_F7(KeyDowned _)
    {
    }

    [DevCommand("WaterTank"), KeyBind(KeyCode.F8)]
    public void Dev_WaterTankReset()
    {
        WaterToss.Model.WaterTank.Reset();
    }

    [Handler(KeyCode.F9)]
    public void Handler_F9(KeyDowned _)
    {
    }

    [Handler(KeyCode.F11)]
    public void Hander_F11(KeyDowned _)
    {
        if (GameSystem.Config.GetBool("DebugMenu"))
        {
            // Key down pushes a recorder and key up releases it, and both are gated by the same
            // DebugMenu flag so each push has a matching release.
            WaterToss.Model.WaterTank.ForceRecord = ForceRecorder.Push();
        }
    }

    [Handler(KeyCode.F11)]
    public void Hander_F11(KeyUpped _)
    {
        if (GameSystem.Config.GetBool("DebugMenu"))
        {
            ForceRecorder.Release();
        }
    }

    [DevCommand("Game"), KeyBind(KeyCode.F12)]
    public void Dev_Screenshot()
    {
        Chore.Execute(TakeScreenshotAndTransfer);
    }

    private IEnumerator TakeScreenshotAndTransfer()
    {
        // In the editor the capture goes to a uniquely named file in the relative Screenshot
        // folder, and nothing is transferred.
        if (Application.isEditor)
        {
            PathEx.AssureDirectory("Screenshot/");
            var editorFileName = ResourcesEx.AssureUniqueFilePath("Screenshot", "Capture", ".png");
            Application.CaptureScreenshot(editorFileName);
            Debug.Log("Screenshot saved: " + editorFileName);
            yield break;
        }

        var fileName = ResourcesEx.AssureUniqueFilePath (Application.persistentDataPath, "Screenshot", ".png");
		fileName = PathEx.UnifySeperator (fileName, false);
	    var fileBaseName = Path.GetFileName (fileName);
        
		// Only the base name is passed to the capture call, while the wait loop below checks for
		// the file at the full persistentDataPath location.
		Application.CaptureScreenshot (fileBaseName);
	    Debug.Log ("DevCommandController.TakeScreenshotAndTransfer(): " + fileName);

		// Capturing does not write the file at once, so the coroutine polls every idle frame and
		// moves on only when the file appears.
		while (!File.Exists (fileName))
            yield return WaitFor.IdleFrame;

        // Two more idle frames pass before the bytes are read.
        yield return WaitFor.IdleFrame;
        yield return WaitFor.IdleFrame;

        // The payload pairs the bare file name with the file's bytes.
        var ss = new DevCommandManager.Screenshot
        {
            fileName = fileBaseName,
            data = ResourcesEx.LoadBinaryFromHDD(fileName),
        };
        GameSystem.Dispatch(ss);
    }

    [Handler(KeyCode.T)]
    public void Handler_T(KeyDowned _)
    {
    }

    #region // UI_Panel

    [Handler("UI_Panel/RightAction1_Button")]
    public void Handler_UI_Panel_WaterJet_Button(Clicked _)
    {
    }

    [Handler("UI_Panel/RightAction2_Button")]
    public void Handler_UI_Panel_WaterJet2_Button(Clicked _)
    {
    }

    [Handler("UI_Panel/RightAction3_Button")]
    public void Handler_UI_Panel_WaterJet3_Button(Clicked _)
    {
    }

    #endregion

    [Handler("MainMenu_Panel/B02_Button")]
    public void Handler_UI_Panel_Action3_Button(Clicked _)
    {
    }

    [DevCommand("Stage")]
    [ClickBind("MainMenu_Panel/B05_Button")]
    public void Dev_StageClear()
    {
        waterTossController.ForceClearStage();
        UIELayerManager.SetVisible("MainMenu", false);
    }

    [ClickBind("MainMenu_Panel/B06_Button")]
    [DevCommand("Stage")]
    public void Dev_TimeUp()
    {
        // Setting the remaining time to 5 leaves the stage only a few moments before it ends.
        WaterToss.Model.StageInfo.remainTime = 5f;
    }

    [ClickBind("MainMenu_Panel/B07_Button")]
    [DevCommand("Stage")]
    public void Dev_Add5Heart()
    {
        WaterToss.Model.GameInfo.Heart += 5;
    }

    [DevCommand("Stage")]
    [ClickBind("MainMenu_Panel/B08_Button")]
    public void Dev_ToggleFluid()
    {
        waterTossRenderer.Dev_ToggleFluid();
    }

    [ClickBind("MainMenu_Panel/B09_Button")]
    [DevCommand("Stage")]
    public void Dev_ToggleFluidVelocity()
    {
        waterTossRenderer.Dev_ToggleFluidVelocity();
    }

    [Handler("MainMenu_Panel/B35_Button")]
    public void Handler_B35_Button(Clicked _)
    {
        // The popup's selected text becomes a stage offset, with 1 passed to ToInt as its second
        // argument.
        var num = numberPopupList.value.ToInt(1);
        Dev_AdvanceStage(num);
    }

    [DevCommand("Stage")]
    public void Dev_AdvanceStage(int relative)
    {
        // The offset is added to the current next stage: with NextStage 4 and relative 3, the
        // helper receives 7.
        ForceAdvanceStage(WaterToss.Model.GameInfo.NextStage + relative);
    }

    [DevCommand("Stage")]
    [ClickBind("MainMenu_Panel/B36_Button")]
    public void Dev_ClearAllStage()
    {
        ForceAdvanceStage(WaterToss.Model.GameInfo.MaximumPlayableStageCount);
    }

    [Handler]
    public void Handler(MainMenuController.DragValueChanged _)
    {
        UpdateWaterObjectDrag();
    }

    private void UpdateWaterObjectDrag()
    {
        // Drag settings are copied onto the bodies of tokens already in the tank, so new values
        // take effect without waiting for new tokens.
        for(var i = 0; i < WaterToss.Model.WaterTank.tokenInfos.Count; i++)
        {
            var token = WaterToss.Model.WaterTank.tokenInfos[i];
            token.body.drag = FluidOption.ObjectDrag;
            token.body.angularDrag = FluidOption.ObjectAngularDrag;
        }
    }

    private void ForceAdvanceStage(int n)
    {
        WaterToss.Model.GameInfo.ForceSetNextStage(n);
        // Clear records are generated after the next stage is set, so they cover the stages that
        // were skipped.
        WaterToss.Model.GameInfo.ForceGenerateClearRecord();

        var mapController = GameSystem.FindModule<MapController>();
        // The map module may not be registered, and in that case the region refresh is skipped.
        if (mapController != null)
        {
            mapController.UpdateAllRegions();
        }

        // Achievements are rechecked against the updated progress before the save is requested.
        achievementController.CheckAll();

        GameSystem.Dispatch(new StorageController.RequestSave
        {
            saveNow = true,
        });
    }
}
