// Stand-in for NGUI's UIToggle: a checked state that a click flips; onChange runs with UIToggle.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    public UIWidget activeSprite;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool mIsActive;

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value) return;
            mIsActive = value;
            if (activeSprite != null) activeSprite.alpha = value ? 1f : 0f;
            UIToggle prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }

    public bool Checked { get { return value; } set { this.value = value; } }

    void Start() { if (activeSprite != null) activeSprite.alpha = mIsActive ? 1f : 0f; }
    void OnClick() { if (enabled) value = !value; }
}
