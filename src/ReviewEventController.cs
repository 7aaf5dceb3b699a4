/*
 * Runs a one-time review reward: a request shows a prompt, and accepting it opens a store page and
 * asks the server for the reward. The reply either grants gems or clears the flag so the reward
 * can be asked for again. Message ids route the popup close and the server reply back to this
 * module's handlers.
 */
using UnityEngine;
using Cloud;
using Melvezo;
using WaterToss;

/** 
 * 리뷰한 이력이 있으면 재요청을 못하게 합니다.
 */
public class ReviewEventController : Module
{
    #region Messages

    public class RequestReviewEvent : MessageBase
    {

    }

    public class AskReviewEventPopup : MessageBase
    {

    }

    public class DuplicatedRewardPopup : MessageBase
    {

    }

    public class SuccessEventPopup : MessageBase
    {
        public int totalCount;
    }

    #endregion

    [Injection]
    LoginController loginController;

    [Handler]
    void Handler_RequestReviewEvent(RequestReviewEvent message)
    {
        // 로그인 통과 일급 후 호출.
        if (!loginController.IsLoggedIn)
            return;

        if (Model.UserInfo.HasReviewEvent)
            return;

        // The flag is set before the prompt shows, so declining still counts as asked; it is
        // cleared only after a failed server call.
        Model.UserInfo.HasReviewEvent = true;

        // The id routes PopupController's close message to the handler below.
        GameSystem.Dispatch(new AskReviewEventPopup(), "ReviewEventController/AskReviewEventPopup", this);
    }

    [Handler("ReviewEventController/AskReviewEventPopup")]
    void Handler_PopupController_AskReviewEventPopup(PopupController.ClosedPopupMessage message)
    {
        if (message.m_isClose)
        {
            // 앱마켓 열어서 리뷰 이벤트 참여.
            Application.OpenURL(LocaleConfig.GOOGLE_PLAY_URL);

            // On the dev server no call is made, so no reward and no save follow in this branch.
            if (!LocaleConfig.IsDevServer)
            {
                GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator() { mShowIndicator = true });

                // 리뷰 요청 서버 전송.
                Call call = ParticipateEvent.CallAsync("Review");
                // Routes the server reply to Handler_SendRewardEvent.
                call.Response.ResponseMessageId = "Review";
            }
        }
        else
        {
            GameSystem.Dispatch(new StorageController.RequestSave());
        }
    }

    [Handler("Review")]
    void Handler_SendRewardEvent(ParticipateEvent.Response message)
    {
        // Sent without mShowIndicator set, which hides the loading indicator shown before the server call.
        GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator());

        if (!message.hasNoError || message.response < 0)
        {
            // The server's code -1 means the reward was already claimed; the requested flag stays set.
            if (message.hasNoError && message.response == -1)
            {
                GameSystem.Dispatch(new DuplicatedRewardPopup());
            }
            else
            {
                Model.UserInfo.HasReviewEvent = false;
                GameSystem.Dispatch(new PopupController.NetworkFailed());
            }
        }
        else
        {
            // The amount is added to the gem total and also shown as the popup's total.
            Model.GameInfo.gem += message.amount;

            SuccessEventPopup success = new SuccessEventPopup()
            {
                totalCount = message.amount,
            };

            GameSystem.Dispatch(success);

            // 상단 UI 갱신.
            GameSystem.ReserveDispatch(0.1f, new MapHudController.UpdateMoneyState());
        }

        // Saves on every outcome, keeping the flag and the gem total in storage.
        GameSystem.Dispatch(new StorageController.RequestSave());
    }
}
