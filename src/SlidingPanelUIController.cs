/*
 * Base for panels that slide in and out of view. A subclass registers its layer name, window and
 * optional background through InitSlidingPanel, calls BeginPanelInnerTween when its layer is
 * shown, and calls BeginPanelOuterTween or ClosePanel to leave. The InputBlock layer is shown
 * while a tween runs and hidden again by the onFinished callbacks. Those callbacks also clear
 * isPanelClosing, and after sliding out they hide the panel's layer. Escape and background clicks
 * close through CanCloseBack, which refuses a second close while a tween is running.
 */
using UnityEngine;
using Melvezo;

public class SlidingPanelUIController : Module
{
  private GameObject _panelObject;
  private UIWidget _backgoundUIWidget;

  private string _panelName = string.Empty;

  private bool _panelClosing = false;
  protected bool isPanelClosing { get { return _panelClosing; } set { _panelClosing = value; } }

  protected string panelName { get { return _panelName; } }

  private bool _canCloseBack = true;
  protected bool canCloseBack { get { return _canCloseBack; } set { _canCloseBack = value; } }

  #region OVERRIDE METHODS
  public override void Update()
  {
    base.Update();
  }
  public override void FixedUpdate()
  {
    base.FixedUpdate();
  }
  public override void OnRegistered()
  {
    base.OnRegistered();
  }
  public override void OnUnregistering()
  {
    base.OnUnregistering();
  }
  #endregion

  /// <summary>
  /// Must be called before any tween or close. With an empty panel name, CanCloseBack always
  /// refuses and the outer-tween finish hides no layer.
  /// </summary>
  public void InitSlidingPanel(string panelName, GameObject panelObject, UIWidget backgoundWidget = null, bool canCloseBack = true)
  {
    this._panelName = panelName;
    this._panelObject = panelObject;
    this._backgoundUIWidget = backgoundWidget;
    this._canCloseBack = canCloseBack;
  }
  
  /// <summary>
  /// The default offset of -1500 is negated in InnerPanel, giving a target y of 1500.
  /// </summary>
  protected virtual void BeginPanelInnerTween(bool playSound = true, bool isPlayBackgroundTween = true, float offset = -1500f)
  {
    UIELayerManager.SetVisible("InputBlock", true);

    if (playSound)
    {
      MasterAudio.PlaySound("SelectStage_Beep");
    }

    InnerTween(offset, isPlayBackgroundTween);
  }
  
  protected virtual void OnFinishPanelInnerTween()
  {
    UIELayerManager.SetVisible("InputBlock", false);

    isPanelClosing = false;
  }

  protected virtual void BeginPanelOuterTween(bool isPlayBackgroundTween = true, float outterOffset = 1500f)
  {
    UIELayerManager.SetVisible("InputBlock", true);
    OuterTween(outterOffset, isPlayBackgroundTween);
  }

  protected virtual void OnFinishPanelOuterTween()
  {
    UIELayerManager.SetVisible("InputBlock", false);

    if (!string.IsNullOrEmpty(_panelName))
    {
      UIELayerManager.SetVisible(_panelName, false);
    }

    isPanelClosing = false;
  }

  /// <summary>
  /// When CanCloseBack refuses, this returns false with no sound and no tween.
  /// </summary>
  protected virtual bool ClosePanel()
  {
    if (!CanCloseBack()) 
      return false;

    MasterAudio.PlaySound("Popup_Closed");
    BeginPanelOuterTween(true);
    return true;
  }

  [Handler("SlidingPanel/Background_Input")]
  public bool Handler_Background_Input(UIEEventDispatcher.Clicked e)
  {
    return ClosePanel();
  }

  /// <summary>
  /// Reacts only to OpenPanel messages that name this panel, and only while its layer is hidden, so
  /// repeated messages do not show the layer again.
  /// </summary>
  [Handler]
  public void Handler_OpenPanelUI(OpenPanel message)
  {
    if (message.panelName != _panelName) return;
    if (UIELayerManager.GetVisible(_panelName)) return;

    UIELayerManager.SetVisible(_panelName, true);
  }

  [Handler(KeyCode.Escape)]
  public virtual bool Handler_KeyPressed_Down_Escape(InputModule.KeyDowned e) 
  {
    return ClosePanel();
  }

  private void InnerTween(float offset, bool isPlayBackgroundTween)
  {
    InnerPanel(_panelObject, offset);
    if (isPlayBackgroundTween) InnerBackground(_backgoundUIWidget);

    // Set even for the inner tween, so CanCloseBack refuses to close until OnFinishPanelInnerTween
    // clears it.
    isPanelClosing = true;
  }

  private void OuterTween(float offset, bool isPlayBackgroundTween)
  {
    OuterPanel(_panelObject, offset);
    if (isPlayBackgroundTween) OuterBackground(_backgoundUIWidget);

    isPanelClosing = true;
  }

  /// <summary>
  /// All four checks must pass: closing enabled, a registered name, a visible layer and no tween in
  /// progress.
  /// </summary>
  protected bool CanCloseBack()
  {
    if (!canCloseBack) return false;
    if (string.IsNullOrEmpty(_panelName)) return false;
    if (!UIELayerManager.GetVisible(_panelName)) return false;
    if (isPanelClosing) return false;

    return true;
  }

  private void InnerPanel(GameObject panelObject, float outterOffset)
  {
    Vector3 targetPosition = Vector3.zero;
    targetPosition.y -= outterOffset;

    TweenPosition tweenPosition = TweenMaker.PanelInner(panelObject, targetPosition, outterOffset);
    // The final true registers the callback as one-shot, so repeated tweens do not pile up finish
    // handlers.
    EventDelegate.Add(tweenPosition.onFinished, OnFinishPanelInnerTween, true);
  }

  private void InnerBackground(UIWidget backgroundWidget)
  {
    if (backgroundWidget == null) return;

    TweenMaker.BackgroundInner(backgroundWidget, 0, 1);
  }

  private void OuterPanel(GameObject panelObject, float outterOffset)
  {
    Vector3 targetPosition = Vector3.zero;

    // Unlike InnerPanel, the target stays at zero and the offset is passed only to TweenMaker.
    TweenPosition ret = TweenMaker.PanelOuter(panelObject, targetPosition, outterOffset);
    EventDelegate.Add(ret.onFinished, OnFinishPanelOuterTween, true);
  }

  private void OuterBackground(UIWidget backgroundWidget)
  {
    if (backgroundWidget == null) return;

    TweenMaker.BackgroundOuter(backgroundWidget, 1, 0);
  }

  #region MESSAGE
  public class OpenPanel : MessageBase
  {
    public string panelName;
  }
  #endregion
}
