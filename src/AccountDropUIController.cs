/*
 * Runs the account deletion panel as a sliding layer. Showing the layer tweens the window in and
 * clears the text box. The Drop button checks the typed word and either dispatches
 * QueryDropOutAccount behind a waiting indicator or dispatches WrongInputtedPopup. The
 * DropOutAccount.Response handler hides the indicator and dispatches AccountNotDroppedPopup on
 * error. On success it deletes local storage, dispatches AccountDroppedPopup with a reply key that
 * routes the popup's close back here, and slides the panel out; that close quits the app. The
 * nested classes carry no data and serve only as message types.
 */
using Cloud;
using Melvezo;
using UnityEngine;
using WaterToss;

public class AccountDropUIController : SlidingPanelUIController
{
    // 시스템 메시지 (로딩 표시)
    [Melvezo.Injection(false)]
    private SystemMessageController messageController;
    [Melvezo.Injection(false)]
    private FBController fbController;
    [Melvezo.SceneInjection("UIRoot", "AccountDropUI_Panel")]
    private UIPanel _panel;
    [Melvezo.SceneInjection("UIRoot", "AccountDropUI_Panel", "Window")]
    private GameObject lotteryWindow;
    [Melvezo.SceneInjection("UIRoot", "AccountDropUI_Panel", "Background_Sprite")]
    private UISprite finishBackgroundSprite;
    [Melvezo.SceneInjection("UIRoot", "AccountDropUI_Panel", "Text_Input")]
    private UIInput _accountDropTextInput;

    // 패널등작
    public override void OnRegistered()
    {
        base.OnRegistered();
        InitSlidingPanel("AccountDropUI", lotteryWindow, finishBackgroundSprite, false);
    }
    [Melvezo.Handler("AccountDropUI")]
    private void Handler_AccountDropUIController_Layer_Enabled(UIELayerManager.Showed message)
    {
        if (message.isVisible)
        {
            BeginPanelInnerTween(true, true, -1500f);

            // Cleared on every show so text typed on an earlier visit cannot confirm a new
            // deletion.
            _accountDropTextInput.value = string.Empty;
        }

    }
    [Melvezo.Handler("AccountDropUI_Panel/Drop_Button")]
    private void Handler_AccountDropUI_Panel_Drop_Button(UIEEventDispatcher.Clicked message)
    {
        // Accepts the localized confirmation word; the literal "DELETE" is accepted only when
        // LocaleConfig.IsDebugMenu is set.
        if (_accountDropTextInput.value == Model.Localization.Format(0x1A1A2C) || (LocaleConfig.IsDebugMenu && _accountDropTextInput.value == "DELETE"))
        {
            // The indicator stays up until the response handler turns it off.
            messageController.ShowWaitingIndicator(true, false);
            Melvezo.GameSystem.Dispatch(new QueryDropOutAccount(), null, null);
        }
        else
        {
            Melvezo.GameSystem.Dispatch(new WrongInputtedPopup(), null, null);
        }
    }

    // 취소 버튼 클릭
    [Melvezo.Handler("AccountDropUI_Panel/Cancel_Button")]
    private void Handler_AccountDropUI_Panel_Cancel_Button(UIEEventDispatcher.Clicked message)
    {
        BeginPanelOuterTween(true, 1500f);
    }

    [Melvezo.Handler]
    private void Handler_Cloud_AccountDeleted(DropOutAccount.Response message)
    {

        // Hidden before the error check so it goes away on failure too.
        messageController.ShowWaitingIndicator(false, false);

        if (message.hasNoError == false)
        {
            Melvezo.GameSystem.Dispatch(new AccountNotDroppedPopup(), null, null);
            return;
        }

        // Local data is deleted only after the response reports no error.
        Model.Storage.Delete();

        // The reply key matches the handler attribute below, so closing this popup reaches
        // Handler_PopupController_AccountDeletedPopup.
        Melvezo.GameSystem.Dispatch(new AccountDroppedPopup(),"AccountDropUIContrller/AccountDeletedPopup",this);

        BeginPanelOuterTween(true, 1500f);
    }

    // 삭제 완료 창을 보고 앱 종료
    [Melvezo.Handler("AccountDropUIContrller/AccountDeletedPopup")]
    private void Handler_PopupController_AccountDeletedPopup(PopupController.ClosedPopupMessage message)
    {
        // Application.Quit is ignored in the Unity editor, so this only closes a built player.
        Application.Quit();
    }

    public class QueryDropOutAccount : MessageBase
    { 
    }

    public class AccountDroppedPopup : MessageBase
    {
    }

    public class AccountNotDroppedPopup : MessageBase
    {

    }

    public class WrongInputtedPopup : MessageBase
    {

    }


}
