/*
 * Keeps an attached UIButton and a list of label widgets in step with one of three states: normal,
 * pressed or disabled. Awake runs Init once. Init caches the button's four sprite names, falls
 * back to a UILabel on the same object when the list is empty, and applies the state that matches
 * isEnabled. Every state change goes through SetState, which recolors the labels, swaps the
 * button's normal sprite outside edit mode, and copies isEnabled onto the button. Press and click
 * messages switch between pressed and normal, and OnValidate reapplies the state in the editor
 * while not playing.
 */
using System.Collections.Generic;
using UnityEngine;

// 기존 UIButton 대신 Form 상속에 필요한 부분만 담당
public class UIEButtonForm : MonoBehaviour
{
    public enum StateType
    {
        Nornal,
        Pressed,
        Disabled
    }

    //적용할 Label 목록
    public List<UIWidget> labelList = new List<UIWidget>();

    [HideInInspector]
    public float depth;

    public Color normalColor = new Color(0f, 1f, 0f, 1f);
    public Color pressedColor = new Color(0f, 0f, 1f, 1f);
    public Color disabledColor = new Color(1f, 0f, 0f, 1f);

    public bool isEnabled = true;

    UIButton mButton;

    /// <summary>
    /// Set in Awake so that Init runs only once.
    /// </summary>
    bool mInit = false;

    string mSprietNormal, mSprietPressed, mSprietDisabled, mSprietHover;  // inspect에서 설정된 스프라이트 이름

    //노말상태의 스프라이트이름
    public string spriteNormalName
    {
        get
        {
            return mSprietNormal;
        }
        set
        {
            // With no button yet, only the cache changes, and Init later replaces the cache with
            // the button's own sprite name. The same holds for the other three setters.
            mSprietNormal = value;
            if (mButton)
                mButton.normalSprite = value;
        }
    }

    //클릭상태의 스프라이트이름
    public string spritePressName
    {
        get
        {
            return mSprietPressed;
        }
        set
        {
            mSprietPressed = value;
            if (mButton)
                mButton.pressedSprite = value;
        }
    }

    //비활성화상태의 스프라이트이름
    public string spriteDisableName
    {
        get
        {
            return mSprietDisabled;
        }
        set
        {
            mSprietDisabled = value;
            if (mButton)
                mButton.disabledSprite = value;
        }
    }

    //호버상태의 스프라이트이름
    public string spriteHoverName
    {
        get
        {
            return mSprietHover;
        }
        set
        {
            mSprietHover = value;
            if (mButton)
                mButton.hoverSprite = value;
        }
    }

    void Awake()
    {
        if (!mInit)
        {
            mInit = true;
            Init();
        }
    }

    //버튼설정(inspc설정 기본 설정), 라벨 설정
    void Init()
    {
        mButton = GetComponent<UIButton>();

        //레이블 작업을 위한 체크
        if (labelList.Count < 1)
        {
            // This fallback is used only when the inspector list is empty, so an explicit list is
            // never extended.
            UILabel aTxt = GetComponent<UILabel>();
            if (aTxt != null)
                labelList.Add(GetComponent<UILabel>());
        }

        //버튼 이미지 작업을 위한 초기값 받기
        if (mButton != null)
        {
            // UpdateButtonImage writes these cached names back, so they must be read before any
            // state change alters normalSprite.
            mSprietNormal = mButton.normalSprite;
            mSprietPressed = mButton.pressedSprite;
            mSprietDisabled = mButton.disabledSprite;
            mSprietHover = mButton.hoverSprite;
        }

        if (isEnabled)
        {
            SetState(StateType.Nornal);
        }
        else
        {
            SetState(StateType.Disabled);
        }
    }

    //버튼 상태에 따른 작업 관리
    void SetState(StateType aState)
    {
        UpdateColor(aState);

        UpdateButtonImage(aState);

        //동작 관련
        if (mButton != null)
        {
            // Runs after the visuals, so the button's own enabled flag matches isEnabled whichever
            // state was passed.
            mButton.isEnabled = isEnabled;
        }
    }

    //updateState에 관계된 라벨 색을 조절(Inspect 설정)
    void UpdateColor(StateType aState)
    {
        if (labelList.Count < 1)
            return;

        Color aColor;
        switch (aState)
        {
            case StateType.Disabled:    // 비활성화 상태
                aColor = disabledColor; break;
            case StateType.Pressed:     // 클릭 상태
                aColor = pressedColor; break;
            default:                    // 일반상태
                aColor = normalColor; break;
        }

        //labelList Null Check는 이미 했으니 사용
        for (int i = 0; i < labelList.Count; i++)
        {
            UIWidget hcWidget = labelList[i];
            if (hcWidget == null)
                continue;

            //여기서는 UIWidget!!
            UIWidget widget = hcWidget.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.color = aColor;
            }
        }
    }

    //버튼 이미지 변경부분
    void UpdateButtonImage(StateType aState)
    {
        //표시가 될 때 값을 변경해야하는 부분에 대한 처리
        //Inspector 모드일 때 작업이 되면 여러가지가 섞이게 됨
        if (IsEditorMode() || mButton == null)
        {
            return;
        }

        switch (aState)
        {
            case StateType.Nornal:      // 일반상태
                mButton.normalSprite = mSprietNormal;
                break;

            case StateType.Pressed:     // 클릭상태
                // Pressed writes into the normal slot rather than pressedSprite, so Normal must
                // restore it. A press then a release first sets the pressed name and then the
                // cached normal name.
                mButton.normalSprite = mSprietPressed;
                break;

            // Disabled changes no sprite, so the sprite from the last state stays.
            case StateType.Disabled:    // 비활성화 상태
                break;
        }
    }

    //버튼이 활성화 되었는가.
    public bool isTurnOff
    {
        // Reads the same flag as isEnabled, and the setter reapplies the state at once.
        get
        {
            return isEnabled;
        }
        set
        {
            isEnabled = value;
            if (value)
            {
                SetState(StateType.Nornal);
            }
            else
            {
                SetState(StateType.Disabled);
            }
        }
    }

    //클릭시
    void OnClick()
    {
        if (!isEnabled) return;
        // A click ends the press, so the normal look comes back. Disabled buttons ignore the
        // click.
        SetState(StateType.Nornal);
    }

    //클릭시 이벤트 처리
    void OnPress(bool aHeld)
    {
        // Disabled buttons keep their disabled look while pressed.
        if (!isEnabled) return;

        if (aHeld)
            SetState(StateType.Pressed);
        else
            SetState(StateType.Nornal);
    }

    //에디터의 동작
    private void OnValidate()
    {
        //재생 모드가 아닌 상황에서
        if (!Application.isPlaying && gameObject.activeInHierarchy)
        {
            if (mButton == null)
            {
                // Fetched here without calling Init, so this path does not set up the sprite cache
                // or the label fallback.
                mButton = GetComponent<UIButton>();
            }

            if (isEnabled)
            {
                SetState(StateType.Nornal);
            }
            else
            {
                SetState(StateType.Disabled);
            }
        }
    }

    bool IsEditorMode()
    {
        // True only in the editor outside play mode. Builds always return false.
        if (Application.isEditor && !Application.isPlaying)
        {
            return true;
        }

        return false;
    }
}
