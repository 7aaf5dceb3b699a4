/*
 * A module that shows a sliding system-message banner and a waiting indicator. OnRegistered hides
 * both and sets MessageBoardAvailable to false, so ShowSystemMessage does nothing until that flag
 * is set true. ShowLoadingIndicator messages toggle the indicator, and while it is active the
 * Escape key handler returns true. Both LoginFinished handlers build and show a message only when
 * the login failed.
 */
using UnityEngine;
using WaterToss;

public class SystemMessageController : Melvezo.Module
{
    #region Serialize Fields
    [Melvezo.SceneInjection("SystemMessage_Panel", "Message_Marker")] Transform mMessageMarkerTransform;
	[Melvezo.SceneInjection("SystemMessage_Panel", "Message_Label")] UILabel mMessageLabel;

	[Melvezo.SceneInjection("SystemMessage_Panel", "WaitingIndicator_Marker")] GameObject mWaitingIndicatorGameObject;
    [Melvezo.SceneInjection("SystemMessage_Panel", "Description_Label")] UILabel mMessageDescriptionLabel;
    #endregion

    public class ShowLoadingIndicator : Melvezo.MessageBase
    {
        public bool mShowIndicator;
        public bool mShowDescription;
    }

    #region Members
    /// <summary>
    /// Gates ShowSystemMessage. It starts true here but is set to false in OnRegistered.
    /// </summary>
    bool mMessageBoardAvailable = true;

	public bool MessageBoardAvailable
	{
		get { return mMessageBoardAvailable; }
		set { mMessageBoardAvailable = value; }
	}
    #endregion


    #region Unity methods
    public override void Update()
	{
	}

	public override void OnRegistered()
	{
		mMessageMarkerTransform.gameObject.SetActive(false);
		mWaitingIndicatorGameObject.gameObject.SetActive(false);
		MessageBoardAvailable = false;
	}
	#endregion



	#region Util methods
	public void ShowWaitingIndicator(bool show, bool showDescription = false)
	{
		mWaitingIndicatorGameObject.SetActive(show);

        if (show)
        {
            // The description label is set only when showing; hiding the indicator leaves the
            // label's state as it was.
            mMessageDescriptionLabel.gameObject.SetActive(showDescription);
        }
	}

	public bool IsIndicating()
	{
		// Whether the indicator is active is the single state that IsIndicating and the Escape
		// handler read.
		return mWaitingIndicatorGameObject.gameObject.activeSelf;
    }
    #endregion


    #region message receiver
	[Melvezo.Handler(KeyCode.Escape, Melvezo.HandlerPriority.VeryEarly)]
	public bool Handler_KeyPressed_Down_Escape(Melvezo.InputModule.KeyDowned msg)
	{
		if (IsIndicating())
		{
			return true;
		}
		return false;
	}


	[Melvezo.Handler]
	public void Handler_ShowIndicator(ShowLoadingIndicator msg)
	{
		ShowWaitingIndicator(msg.mShowIndicator, msg.mShowDescription);
    }

	[Melvezo.Handler]
    public void Handler(LoginController.LoginFinished msg)
    {
        // The inner check of msg.Success therefore always takes the else branch.
        if (!msg.Success)
        {
            string messageText;

            if (msg.Success)
            {
                //I18N : STR_CENTER_WELCOME_MSG
				messageText = Model.Localization.Format("STR_CENTER_WELCOME_MSG");
            }
            else
            {
                messageText = Model.Localization.Format("STR_CENTER_WELCOME_MSG_NON");
            }
            ShowSystemMessage(messageText);
        }
    }

    [Melvezo.Handler]
    public void Handler_DidFinishLogin(LoginController.LoginFinished msg)
    {
        // Runs only on a failed login, so the message shown is the load-error text.
        if (!msg.Success)
        {
            string messageText;

            if (msg.Success)
            {
                //I18N : STR_PSWINGS_LOAD_COMPLETE
				messageText = Model.Localization.Format("STR_PSWINGS_LOAD_COMPLETE");                
            }
            else
            {
                //I18N :STR_PSWINGS_LOAD_ERROR
                messageText = Model.Localization.Format("STR_PSWINGS_LOAD_ERROR");
            }
            ShowSystemMessage(messageText);
        }
    }


	void ShowSystemMessage(string message)
	{
        const float kStartPanelPosY = -100f;
        const float kEndPanelPosY = 300f;

        // While the board is unavailable the message is dropped, not queued.
        if (!MessageBoardAvailable)
		{
			return;
		}

		mMessageLabel.text = message;
		mMessageMarkerTransform.gameObject.SetActive(true);

		// TweenPosition.Begin sets the target to y -100, and the next line overrides the start to
		// y 300, so the banner slides from 300 down to -100 in 0.4 s.
		TweenPosition tweenPosition = TweenPosition.Begin(mMessageMarkerTransform.gameObject, 0.4f, new Vector3(0f, kStartPanelPosY, 0f));
		tweenPosition.from = new Vector3(0f, kEndPanelPosY, 0f);
		tweenPosition.delay = 0f;
		tweenPosition.method = UITweener.Method.EaseOut;

		// One-shot follow-up: after a 3 s delay, the banner moves back to y 300 over 0.4 s.
		EventDelegate.Add(tweenPosition.onFinished, () =>
		{
			TweenPosition _tweenPosition = TweenPosition.Begin(mMessageMarkerTransform.gameObject, 0.4f, new Vector3(0f, kEndPanelPosY, 0f));
			_tweenPosition.delay = 3f;
			_tweenPosition.method = UITweener.Method.EaseIn;
		}, true);
	}

    #endregion
}
