/*
 * Shows the pinball stage clear result: the points earned, the mileage bonus percent, the mileage
 * gained from those points and the accumulated mileage. Pressing next stage slides the panel out
 * with a fade. When the slide-out finishes, the mode switches back to the map.
 */
using UnityEngine;
using Melvezo;

public class PinballClearUIController : SlidingPanelUIController
{
    [Injection] private ModeController modecontroller;
    [SceneInjection("UIRoot", "PinballClearUI_Panel")] private UIPanel panel;
    [SceneInjection("UIRoot", "PinballClearUI_Panel", "Window")] private GameObject window;
    [SceneInjection("UIRoot", "PinballClearUI_Panel", "MyGold")] private Transform goldTransform;
    [SceneInjection("UIRoot", "PinballClearUI_Panel", "MyGold_Label")] private UILabel myGoldLabel;
    [SceneInjection("UIRoot", "PinballClearUI_Panel", "Gold_Sprite")] private UISprite goldSprite;
    [SceneInjection("UIRoot", "PinballClearUI_Panel", "MileageBuff_Label")] private UILabel mileageBuffLabel;
    [SceneInjection("UIRoot", "PinballClearUI_Panel", "GainedMileage_Label")] private UILabel gainedMileageLabel;
    [SceneInjection("UIRoot", "PinballClearUI_Panel", "TotalMileage")] private Transform totalMileageTransform;
    [SceneInjection("UIRoot", "PinballClearUI_Panel", "Mileage_Sprite")] private UISprite mileageSprite;
    [SceneInjection("UIRoot", "PinballClearUI_Panel", "TotalMileage_Label")] private UILabel totalMileageLabel;

    public override void OnRegistered()
    {
        base.OnRegistered();
        this.InitSlidingPanel("PinballClearUI", this.window, null, false);
    }

    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();
        // The switch to the map mode happens only after the outer tween completes, so the panel
        // finishes sliding before the mode changes.
        this.modecontroller.Switch(ModeController.State.Map);
    }

    #region CUI EventHandler

    [Handler("PinballClearUI")]
    private void Handler_PinballClearUI_Layer_Enabled(UIELayerManager.Showed e)
    {
        if (e.isVisible)
        {
            // Labels are filled from the model each time the layer becomes visible, so they
            // reflect the latest stage result.
            this.BeginPanelInnerTween(false, true, -1500f);
            SetMyGoldLabel();
            SetMileageLabel();
        }
    }

    [Handler("PinballClearUI_Panel/NextStage_Button")]
    private void Handler_PinballClearUI_NextStageButton(UIEEventDispatcher.Clicked e)
    {
        Vibration.Play(Vibration.Effect.MARBLE_TOSS_CONVERT);
        MasterAudio.PlaySound("ButtonPressed");
        this.BeginPanelOuterTween(true, 1500f);
        // The fade request is dispatched alongside the slide-out, and the map switch still waits
        // for the tween to finish.
        GameSystem.Dispatch(new TransitionController.FadeInOutCall() { time = 1.2f });
    }

    #endregion

    #region UI
    private void SetMyGoldLabel()
    {
        this.myGoldLabel.text = Helper.CommaString(WaterToss.Model.StageInfo.tempPoint);
    }

    private void SetMileageLabel()
    {
        // The ratio is a multiplier, and the label shows its excess over 1 as a percent. For
        // example, 1.25 shows 25%, and 1.0 shows 0%.
        int buffpercent = Mathf.RoundToInt((WaterToss.Model.StageInfo.mileageRatioIncreaseTimeBonus - 1) * 100.0f);
        this.mileageBuffLabel.text = string.Format("{0}%", buffpercent);
        SetTotalMileageLabel();
    }

    private void SetTotalMileageLabel()
    {
        // Gained mileage is converted from the same tempPoint shown in the gold label.
        int gainedmileage = WaterToss.Model.StageInfo.ConvertPointToMileage(WaterToss.Model.StageInfo.tempPoint);
        this.gainedMileageLabel.text = string.Format("+{0}", gainedmileage);
        this.totalMileageLabel.text = Helper.CommaString(WaterToss.Model.GameInfo.AccMileage);
    }
    #endregion
}
