/*
 * Sliding panel with two ways out. Closing goes nowhere further, while the friend-share button
 * slides this panel out in the opposite direction, asks SendTicketUIController to slide out too,
 * and shows WelsaRaFriendShareUI once the outer tween finishes. The chosen destination is held in
 * _nextProcess and read by OnFinishPanelOuterTween after the base has hidden this layer. A third
 * button passes a share URI and two localized strings to the native share call.
 */
using UnityEngine;
using Melvezo;
using WaterToss;

public class WelsaRaShareUIController : SlidingPanelUIController
{
  #region Injection

  #region DataInjection
  [Injection(false)]
  private WelsaRaController _welsaRaController = null;

  [Injection(false)]
  private SendTicketUIController _sendTicketController = null;
  #endregion

  #region SceneInjection

  [SceneInjection("UIRoot/WelsaRaShareUI_Panel")]
  private UIPanel _welsaRaShareUI_Panel = null;

  [SceneInjection("UIRoot/WelsaRaShareUI_Panel/Window")]
  private GameObject _welsaRaShareUI_Window = null;

  [SceneInjection("UIRoot/WelsaRaShareUI_Panel/Background_Sprite")]
  private UISprite _welsaRaShareUI_Backgound = null;
  #endregion
  #endregion

  #region Private
  public enum NextProcess
  {
    Close,
    WelsaRaFriendShareUI
  }

  private NextProcess _nextProcess = NextProcess.Close;
  #endregion

  public override void OnRegistered()
  {
    base.OnRegistered();
    InitSlidingPanel(
        "WelsaRaShareUI",
        _welsaRaShareUI_Window,
        _welsaRaShareUI_Backgound);
  }

  protected override bool ClosePanel()
  {
    // Resets the destination so that an Escape or background close after an earlier friend-share
    // choice does not reopen the friend list.
    _nextProcess = NextProcess.Close;
    return base.ClosePanel();
  }

  [Handler("WelsaRaShareUI")]
  private void Handler_AccountDropUIController_Layer_Enabled(UIELayerManager.Showed info)
  {
    if (info.isVisible)
    {
      BeginPanelInnerTween();
    }
  }

  [Handler("WelsaRaShareUI_Panel/Exit_Button")]
  public void Handler_ShareUIController_ExitButton(UIEEventDispatcher.Clicked msg)
  {
    // Goes straight to the outer tween without CanCloseBack, so neither a running tween nor the
    // canCloseBack flag blocks it.
    BeginPanelOuterTween_WelsaRaShareUI(NextProcess.Close);
  }

  [Handler("WelsaRaShareUI_Panel/WelsaRa_Button")]
  public void Handler_ShareUI_Panel_WelsaRa_Button(UIEEventDispatcher.Clicked msg)
  {
    MasterAudio.PlaySound("ButtonPressed");

    BeginPanelOuterTween_WelsaRaShareUI(NextProcess.WelsaRaFriendShareUI);
    _sendTicketController.BeginPanelOuterTween_SendTicket(SendTicketUIController.NextProcess.WelsaRaFriendShareUI);
  }

  [Handler("WelsaRaShareUI_Panel/Others_Button")]
  public void Handler_ShareUI_Panel_Others_Button(UIEEventDispatcher.Clicked msg)
  {
    string uri = string.Empty;
    string message = string.Empty;
    Helper.GetShareMessage(out uri, out message);

    // Only the URI from Helper is used here; the two texts are fixed localized strings.
    NativeCall.Share(Model.Localization.Format(3125318454), Model.Localization.Format(2347912760), uri);
  }

  protected override void OnFinishPanelOuterTween()
  {
    base.OnFinishPanelOuterTween();

    switch (_nextProcess)
    {
      case NextProcess.Close:
        break;

      case NextProcess.WelsaRaFriendShareUI:
        UIELayerManager.SetVisible("WelsaRaFriendShareUI", true);
        break;
    }
  }

  #region PRIVATE METHOD
  private void BeginPanelOuterTween_WelsaRaShareUI(NextProcess _next = NextProcess.Close)
  {
    _nextProcess = _next;

    float outterOffset = 1500f;
    // Any destination other than Close reverses the slide and skips the background tween; for
    // example, WelsaRaFriendShareUI gives an offset of -1500 with no background tween.
    if (_nextProcess != NextProcess.Close) outterOffset = -1500f;

    bool isPlayBackgroundTween = (_nextProcess == NextProcess.Close); 
    BeginPanelOuterTween(isPlayBackgroundTween, outterOffset);
  }
  #endregion
}
