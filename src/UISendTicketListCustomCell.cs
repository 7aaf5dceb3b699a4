/*
 * One friend row for sending or claiming tickets. It shows a name, a profile image, and one of
 * three states: the action button, progress, or a stamp. PlayStampTween switches to the stamp,
 * plays its scale tween, and then chains two whole-cell tweens that shrink the cell to 0.97 and
 * back. Each of those two tweens lasts 0.06 s. The profile image loads once the cell enters the
 * clip area, using the person's cached texture when there is one.
 */
using UnityEngine;
using WaterToss;

public class UISendTicketListCustomCell : UIImageBaseCustomCell
{
    public enum State
    {
        Button,
        Progress,
        Stamp
    };

    /// <summary>
    /// Scale targets and per-step length of the two bounce tweens that follow the stamp.
    /// </summary>
    private const float targetScale = 0.97f;
    private const float originalScale = 1.0f;
    private const float duration = 0.06f;

    public UILabel playerName;
    public UIButton buttonSend;
    public UIButton buttonClaim;
    public UILabel buttonLabel;
    public UILabel progressLabel;
    public GameObject progress;
    public UISprite stampSprite;
    public TweenScale stampTweenScale;
    public UISprite sperateCellLine;
    public SendTicketUIController.Type type;


    private Person m_Person;

    /// <summary>
    /// Unlike the Person setter, this reads DisplayName at once, so person must not be null. It
    /// also applies a cached profile texture right away.
    /// </summary>
    public void SetPerson(Person person)
    {
        m_Person = person;
        playerName.text = m_Person.DisplayName;

        var profileTexture = m_Person.GetProfileTexture();
        if (profileTexture != null)
        {
            this.profileImage.mainTexture = profileTexture;
            return;
        }
    }

    public Person Person
    {
        get
        {
            return m_Person;
        }

        set
        {
            m_Person = value;

            // A null person leaves the previous name on the label.
            if (m_Person == null)
                return;

            playerName.text = m_Person.DisplayName;
        }
    }

    public override void UpdateInClipArea()
    {
        base.UpdateInClipArea();

        DownloadImage();
    }

    public void ShowSeperateCellLine(bool visible)
    {
        this.sperateCellLine.gameObject.SetActive(visible);
    }



    public void PlayStampTween()
    {
        // updateSprite is false because the stamp sprite is applied below, after the tween reset.
        ShowState(State.Stamp, false);

        this.stampTweenScale.ResetToBeginning();
        // The stamp comes from the hash of the Id, so the same user gets the same stamp here and
        // in ShowState.
        RandomStampMaker.instance.ApplyRandomStamp(this.stampSprite, Person.Id.GetHashCode());

        // The callback is added as one-shot, so playing the stamp again does not stack handlers.
        EventDelegate.Add(this.stampTweenScale.onFinished, OnFinishStampTween, true);
        this.stampTweenScale.PlayForward();
    }

    private void OnFinishStampTween()
    {
        var tweenScale = TweenScale.Begin(this.gameObject, duration, new Vector3(targetScale, targetScale, 1.0f));
        // from is set after Begin, so each bounce starts at full size and not at the cell's
        // current scale.
        tweenScale.from = new Vector3(originalScale, originalScale, 1.0f);
        tweenScale.delay = 0.0f;
        tweenScale.method = UITweener.Method.EaseIn;
        tweenScale.ignoreTimeScale = false;

        // Chains the second bounce tween, which scales the cell back to 1.
        EventDelegate.Add(tweenScale.onFinished, OnFinishTicketTween1, true);
    }

    private void OnFinishTicketTween1()
    {
        var tweenScale = TweenScale.Begin(this.gameObject, duration, new Vector3(originalScale, originalScale, 1.0f));
        tweenScale.from = new Vector3(targetScale, targetScale, 1.0f);
        tweenScale.delay = 0.0f;
        tweenScale.method = UITweener.Method.EaseInOut;
        tweenScale.ignoreTimeScale = false;
    }

    public void ShowState(State state, bool updateSprite = true)
    {
        bool showButtons = false;
        bool showProgress = false;
        bool showStamp = false;

        switch (state)
        {
            case State.Button:
                showButtons = true;
                break;

            case State.Progress:
                showProgress = true;
                break;

            case State.Stamp:
                showStamp = true;
                break;
        }

        // Heart rows toggle the send button; all other types toggle the claim button, and the
        // unused button is left as it is.
        if (this.type == SendTicketUIController.Type.Heart)
            this.buttonSend.gameObject.SetActive(showButtons);
        else
            this.buttonClaim.gameObject.SetActive(showButtons);

        this.progress.SetActive(showProgress);
        this.stampSprite.gameObject.SetActive(showStamp);

        // Needs a non-null Person whenever the stamp is shown with updateSprite.
        if (showStamp && updateSprite)
            RandomStampMaker.instance.ApplyRandomStamp(this.stampSprite, this.Person.Id.GetHashCode());
    }

    protected override void StartLoadImage()
    {
        var profileTexture = this.m_Person.GetProfileTexture();
        if (profileTexture != null)
        {
            // SetTextureForce is used with the cached texture, so the base loading path is
            // skipped.
            this.SetTextureForce(profileTexture);
            return;
        }

        base.StartLoadImage();
    }

    protected override bool IsReadyLoadImage()
    {
        // Loading also waits for a person, because StartLoadImage reads m_Person without a null
        // check.
        if (false == base.IsReadyLoadImage())
            return false;

        if (this.m_Person == null)
            return false;

        return true;
    }
}
