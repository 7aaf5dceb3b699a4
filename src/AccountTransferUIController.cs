/*
 * Runs a two-tab sliding panel for an account transfer. The request tab sends a six-character
 * password to the cloud and shows the transfer code that comes back. The restore tab sends a
 * ten-character code with a password and, on success, deletes local storage. Showing the layer
 * resets both tabs and slides the panel in, input changes re-evaluate the submit buttons, and
 * separate handlers take the cloud responses and clear the waiting indicator. Completion on either
 * tab sets one shared flag that turns both submit buttons off and makes both exit buttons quit the
 * application.
 */
using WaterToss;
using UnityEngine;
using Melvezo;

public class AccountTransferUIController : SlidingPanelUIController
{
  /// <summary>
  /// Serves both as the input character limit and as the exact length UpdateRequestButton and
  /// UpdateRestoreButton require, so a shorter password never yields a true isTurnOff.
  /// </summary>
  private const int c_PasswordInputLength = 6;
  private const int c_CodeInputLength = 10;

  #region Injection

  [Injection(false)]
  private SystemMessageController _systemMessageController;

  #region SceneInjection

  [SceneInjection("UIRoot", "AccountTransferUI_Panel", "Window")]
  private GameObject _window = null;

  [SceneInjection("UIRoot", "AccountTransferUI_Panel", "Background_Sprite")]
  private UISprite _background = null;

  [SceneInjection("UIRoot", "AccountTransferUI_Panel", "Toggle1_Request")]
  private UIToggle _requestToggle = null;

  [SceneInjection("UIRoot", "AccountTransferUI_Panel", "Toggle2_Restore")]
  private UIToggle _restoreToggle = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RequestContents/Request_Desc_Label")]
  private UILabel _requestLable = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RequestContents/Response_Desc_Label")]
  private UILabel _requestResponseLabel = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RequestContents/Code_Label")]
  private UILabel _requestCodeLabel = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RequestContents/Code_Box")]
  private GameObject _requestCodeBox = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RequestContents/Request_Button")]
  private UIEButtonForm _requestButton = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RequestContents/Request_Exit_Button_Label")]
  private UILabel _requestExitButtonLabel = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RequestContents/Request_Password_Input")]
  private UIInput _requestPasswordInput = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RestoreContents/Password_Input")]
  private UIInput _restorePasswordInput = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RestoreContents/Code_Input")]
  private UIInput _restoreCodeInput = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RestoreContents/Restore_Button")]
  private UIEButtonForm _restoreButton = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RestoreContents/Restore_Exit_Button_Label")]
  private UILabel _restoreExitButtonLabel = null;

  [SceneInjection("UIRoot/AccountTransferUI_Panel/RestoreContents/Complete_Label")]
  private UILabel _restoreCompleteLabel = null;

  [SceneInjection("UIRoot", "AccountTransferUI_Panel", "ButtonBlocker")]
  private UIWidget _buttonBlocker = null;
#endregion
#endregion

    /// <summary>
    /// Set only by Completed and never cleared within this class. Once true, both button updates
    /// compute false, and both exit handlers quit instead of sliding the panel out.
    /// </summary>
    private bool _completed = false;

  /// <summary>
  /// Hands the window and background to the base class, so its slide tweens and layer toggling act
  /// on this panel's objects under the AccountTransferUI layer name.
  /// </summary>
  public override void OnRegistered()
  {
    base.OnRegistered();

    InitSlidingPanel("AccountTransferUI", _window, _background);
  }

  /// <summary>
  /// Returns true while the layer is visible without calling ClosePanel, so unlike the base handler
  /// Escape never closes this panel. When the layer is hidden it returns false.
  /// </summary>
  [Handler(KeyCode.Escape, HandlerPriority.VeryEarly)]
  public override bool Handler_KeyPressed_Down_Escape(InputModule.KeyDowned e) 
  {
    if (UIELayerManager.GetVisible(panelName))
      return true;
    else
      return false;
  }

    /// <summary>
    /// Each time the layer becomes visible, both tabs are reset and the blocker that Completed
    /// activates is hidden again before the slide-in starts. Hiding the layer does nothing here.
    /// </summary>
    [Handler("AccountTransferUI")]
    public void Handler_UIELayerManager_Enabled(UIELayerManager.Showed info)
    {
        if(info.isVisible)
        {
            InitRequests();
            InitRestores();

            _buttonBlocker.cachedGameObject.SetActive(false);

            BeginPanelInnerTween();
        }
    }

  #region Request
  /// <summary>
  /// Switching to a tab clears that tab's inputs and restores its initial labels, while the other
  /// tab keeps its state.
  /// </summary>
  [Handler("AccountTransferUI_Panel/Toggle1_Request")]
  public void Handler_AccountTransferUI_Panel_Toggle1_Request(UIEEventDispatcher.Clicked e)
  {
    MasterAudio.PlaySound("StageStartUI_End");
    InitRequests();
  }

  [Handler("AccountTransferUI_Panel/Toggle2_Restore")]
  public void Handler_AccountTransferUI_Panel_Toggle2_Restore(UIEEventDispatcher.Clicked e)
  {
    MasterAudio.PlaySound("StageStartUI_End");
    InitRestores();
  }

  [Handler("AccountTransferUI_Panel/Request_Password_Input")] 
  public void Handler_AccountTransferUI_Panel_Request_Password_Input(UIEEventDispatcher.InputChanged e)
  {
    UpdateRequestButton();
  }

  [Handler("AccountTransferUI_Panel/Request_Button")]
  public void Handler_AccountTransferUI_Panel_Request_Button(UIEEventDispatcher.Clicked e)
  {
    MasterAudio.PlaySound("ButtonPressed");
    // The waiting indicator shown here is cleared only by the matching response handler.
    _systemMessageController.ShowWaitingIndicator(true);
    Cloud.RequestAccountTransfer.CallAsync(_requestPasswordInput.value);
  }

  [Handler("AccountTransferUI_Panel/Request/Exit_Button")]
  public void Handler_AccountTransferUI_Panel_Request_Exit_Button(UIEEventDispatcher.Clicked info)
  {
    MasterAudio.PlaySound("ButtonPressed");

    // Before any completion this slides the panel out. After a completed request or restore it
    // quits the application.
    if (!_completed)
      BeginPanelOuterTween();
    else
      Application.Quit();
  }

  #endregion

  #region Restore
  [Handler("AccountTransferUI_Panel/Password_Input")]
  public void Handler_AccountTransferUI_Panel_Restore_Password_Input(UIEEventDispatcher.InputChanged e)
  {
    UpdateRestoreButton();
  }

  [Handler("AccountTransferUI_Panel/Code_Input")]
  public void Handler_AccountTransferUI_Panel_Restore_Code_Input(UIEEventDispatcher.InputChanged e)
  {
    UpdateRestoreButton();
  }

  [Handler("AccountTransferUI_Panel/Restore_Button")]
  private void Handler_AccountTransferUI_Panel_Restore_Button(UIEEventDispatcher.Clicked e)
  {
    MasterAudio.PlaySound("ButtonPressed");
    _systemMessageController.ShowWaitingIndicator(true);
    // Arguments go code first, then password.
    Cloud.ReceiveAccountTransfer.CallAsync(_restoreCodeInput.value, _restorePasswordInput.value);
  }

  [Handler("AccountTransferUI_Panel/Restore/Exit_Button")]
  public void Handler_AccountTransferUI_Panel_Restore_Exit_Button(UIEEventDispatcher.Clicked info)
    {
    MasterAudio.PlaySound("ButtonPressed");

    if (!_completed)
      BeginPanelOuterTween();
    else
      Application.Quit();
    }
  #endregion

  #region FROM SERVER 
  [Handler]
  public void Handler_Cloud_RequestAccountTransfer_Response(Cloud.RequestAccountTransfer.Response response)
  {
    // The indicator is hidden before the error check, so a failed call or a negative response code
    // leaves the panel unchanged and ready for another attempt.
    _systemMessageController.ShowWaitingIndicator(false);

    if (!response.hasNoError || response.response < 0)
      return;

    RequestComplete(response.TransferCode);
  }

  [Handler]
  public void Handler_Cloud_ReceiveAccountTransfer_Response(Cloud.ReceiveAccountTransfer.Response response)
  {
    _systemMessageController.ShowWaitingIndicator(false);

    if (!response.hasNoError || response.response < 0)
      return;

    RestoreComplete();
  }
  #endregion

  #region PRIVATE METHOD

  /// <summary>
  /// Returns the request tab to its entry state: an empty password limited to six characters, the
  /// code box and response label hidden, and isTurnOff false.
  /// </summary>
  private void InitRequests()
    {
    _requestPasswordInput.value = string.Empty;
	_requestPasswordInput.characterLimit = c_PasswordInputLength;
    _requestCodeBox.SetActive(false);
    _requestResponseLabel.cachedGameObject.SetActive(false);
    _requestExitButtonLabel.text = Model.Localization.Format(3401878781);
    _requestButton.isTurnOff = false;
    }

  private void InitRestores()
  {
    _restorePasswordInput.value = string.Empty;
    _restorePasswordInput.characterLimit = c_PasswordInputLength;
    _restoreCodeInput.value = string.Empty;
    _restoreCodeInput.characterLimit = c_CodeInputLength;

    _restorePasswordInput.value = string.Empty;
    _restoreExitButtonLabel.text = Model.Localization.Format(2353953352);
    _restoreButton.isTurnOff = false;
    _restoreCompleteLabel.cachedGameObject.SetActive(false);
  }

    private void UpdateRequestButton()
    {
        // isTurnOff takes the computed value, so it is true only when not completed and the
        // password has exactly six characters; 12345 gives false and 123456 gives true.
        bool isInteractable = !_completed && _requestPasswordInput.value.Length == c_PasswordInputLength;
        _requestButton.isTurnOff = isInteractable;
    }

  private void UpdateRestoreButton()
    {
        // Both lengths must match exactly. A six-character password with a nine-character code
        // yields false, with a ten-character code yields true, and any input yields false after
        // completion.
        bool isInteractable = !_completed && _restorePasswordInput.value.Length == c_PasswordInputLength && _restoreCodeInput.value.Length == c_CodeInputLength;
        _restoreButton.isTurnOff = isInteractable;
    }

    private void RequestComplete(string code)
    {
        // Completed runs first so that UpdateRequestButton sees the flag and computes false; the
        // returned code is then shown along with its box and response label.
        Completed();
        UpdateRequestButton();

        _requestCodeBox.SetActive(true);
        _requestResponseLabel.cachedGameObject.SetActive(true);
        _requestCodeLabel.text = code;
        _requestExitButtonLabel.text = Model.Localization.Format(1597010328);
    }

  private void RestoreComplete()
    {
        Completed();
        UpdateRestoreButton();

        _restoreCompleteLabel.cachedGameObject.SetActive(true);
        _restoreExitButtonLabel.text = Model.Localization.Format(1018095496);

        // Runs only after a successful restore, at which point the exit button already quits
        // rather than sliding the panel out.
        Model.Storage.Delete();
  }

    private void Completed()
    {
        _completed = true;
        // The blocker activated here stays on until the layer is next shown.
        _buttonBlocker.cachedGameObject.SetActive(true);
    }
  #endregion
}
