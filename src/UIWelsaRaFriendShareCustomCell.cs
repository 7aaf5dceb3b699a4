/*
 * One row of the share list: it shows a user's nickname and profile image and switches between a
 * renew button, a progress marker and a stamp. ShowState turns on one of the three. PlayStampTween
 * shows the stamp with a chain of animations: the stamp scale tween, then the whole row shrinks to
 * TICKET_TWEEN_SCALE and grows back to full size. Image loading follows the base class:
 * UpdateInClipArea calls DownloadImage, which starts a load only when IsReadyLoadImage allows it.
 */
using System;
using Melvezo;
using UnityEngine;
using WaterToss;

public class UIWelsaRaFriendShareCustomCell : UIImageBaseCustomCell {

    private const float TICKET_TWEEN_SEC = 0.06f;
    /// <summary>
    /// Each of the two row tweens runs TICKET_TWEEN_SEC, so the row dips from 1.0 to 0.97 and back
    /// in about 0.12 seconds.
    /// </summary>
    private const float TICKET_TWEEN_SCALE = 0.97f;
    
    private const float TICKET_ORIGINAL_SCALE = 1.0f;
    
    public enum State {
        Button = 0,
        Progress,
        Stamp,
    }

    public UILabel textUserName;
    public UIButton buttonRenewHeart;
    public UILabel textAreaName;
    
    public GameObject progressObject;

	/// <summary>
	/// 하트갱신상태일 때, 찍히는 도장 애니메이션 효과
    /// 도장 찍을때 트윈 관련
	/// </summary>
    public UISprite stamp;
    public TweenScale mTweenStampScale;
    public UISprite deliverTicketUISpriteLine;

    public SendTicketUIController.Type Type;
    
    private WelsaRaController.User m_user;

    public UIWelsaRaFriendShareCustomCell() {
    }
    
    public void SetPerson(WelsaRaController.User i_user) {
        m_user = i_user;
        textUserName.text = m_user.Nickname;

        var t = m_user.GetProfileTexture();

        // A user without a cached texture leaves the row's previous image in place.
        if (t != null) {
            profileImage.mainTexture = t;
        }
    }

    public WelsaRaController.User user {
        get {
            return this.m_user;
        }

        set {
            m_user = value;
            
            // A null user is stored, but the name label keeps its old text.
            if (m_user == null) {
                return;
            }

            this.textUserName.text = m_user.Nickname;
        }
    }

    public override void UpdateInClipArea() {
        base.UpdateInClipArea();
        
        this.DownloadImage();
    }

    public void ShowSeperateCellLine(bool i_show) {
        deliverTicketUISpriteLine.gameObject.SetActive(i_show);
    }

    /// <summary>
    /// 하트 주는 버튼 도장으로 바꾸는 트윈 애니매이션
    /// 도장 찍힘 트윈
    /// </summary>
    public void PlayStampTween()
    {
        // Passing false skips ShowState's own stamp pick, because the next lines apply the stamp
        // themselves.
        ShowState(State.Stamp, false);
        
        // 도장 트윈 
        this.mTweenStampScale.ResetToBeginning();

        RandomStampMaker.instance.ApplyRandomStamp(this.stamp, this.m_user.Id.GetHashCode());
        // The true argument registers the handler as one-shot in NGUI, so it is removed after it
        // fires once.
        EventDelegate.Add(this.mTweenStampScale.onFinished, OnFinishStampTween, true);
        this.mTweenStampScale.PlayForward();
    }

    /// <summary>
    /// 도장 찍힘 트윈 1
    /// 원상복귀 트윈 
    /// </summary>
    private void OnFinishStampTween() {
        // 원상 복귀 트윈
        TweenScale tween = TweenScale.Begin(this.gameObject, TICKET_TWEEN_SEC, new Vector3(TICKET_TWEEN_SCALE, TICKET_TWEEN_SCALE, 1.0f));
        tween.from = new Vector3(TICKET_ORIGINAL_SCALE, TICKET_ORIGINAL_SCALE, 1.0f);
        tween.delay = 0;
        tween.method = UITweener.Method.EaseIn;
        tween.ignoreTimeScale = false;
        // Chains the grow-back tween after the shrink, also as a one-shot handler.
        EventDelegate.Add(tween.onFinished, OnFinishTicketTween1, true);
    }

    /// <summary>
    /// 원상 복귀 트윈 2
    /// </summary>
    private void OnFinishTicketTween1() {
        // 최대 트윈
        TweenScale tween = TweenScale.Begin(this.gameObject, TICKET_TWEEN_SEC, new Vector3(TICKET_ORIGINAL_SCALE, TICKET_ORIGINAL_SCALE, 1.0f));
        tween.from = new Vector3(TICKET_TWEEN_SCALE, TICKET_TWEEN_SCALE, 1.0f);
        tween.delay = 0;
        tween.method = UITweener.Method.EaseInOut;
        tween.ignoreTimeScale = false;
    }
    
    /// <summary>
    /// 상태에 따라서 아이콘을 변경 
    /// </summary>
    public void ShowState(State i_state, bool i_initRandomSeed = true) {
        var isButton = false;
        var isProgress = false;
        var isStamp = false;

        switch (i_state) {
            case State.Button: {
                isButton = true;
                break;
            }
            case State.Progress: {
                isProgress = true;
                break;
            }
            case State.Stamp: {
                isStamp = true;
                break;
            }
        }
        
        // Every call sets all three objects, so for each listed state exactly one of button,
        // progress or stamp is visible.
        this.buttonRenewHeart.gameObject.SetActive(isButton);
        this.progressObject.SetActive(isProgress);

        this.stamp.gameObject.SetActive(isStamp);

        if (isStamp) {
            if (i_initRandomSeed) {
                // Reads the user property, so a user must be set before the stamp is shown with
                // the default flag.
                RandomStampMaker.instance.ApplyRandomStamp(this.stamp, this.user.Id.GetHashCode());
            }
        }
    }

    protected override void StartLoadImage()
    {
        var t = m_user.GetProfileTexture();

        // Check
        if (t != null) {
            // A ready texture is shown at once and loading is never flagged, so the loading
            // indicator stays hidden.
            SetTextureForce(t);
            return;
        }

        // 이미지 로딩중을 알린다.
        base.StartLoadImage();
    }

    protected override bool IsReadyLoadImage()
    {
        if (!base.IsReadyLoadImage())
        {
            return false;
        }

        // Without a user there is nothing to load from, so no load is started.
        if (this.m_user == null)
        {
            return false;
        }
        
        return true;
    }
}
