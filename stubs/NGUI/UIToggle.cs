// Stand-in for NGUI's UIToggle: a checked state that a click flips; onChange runs with UIToggle.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    public UIWidget activeSprite;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool mIsActive;
    // Toggles of one group (not 0) are tabs: turning one on turns the others off; a click keeps an on tab on.
    public int group;
    static readonly List<UIToggle> enabledToggles = new List<UIToggle>();

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value) return;
            mIsActive = value;
            if (activeSprite != null) activeSprite.alpha = value ? 1f : 0f;
            if (value && group != 0)
                foreach (UIToggle other in enabledToggles.ToArray())
                    if (other != this && other.group == group) other.value = false;
            UIToggle prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }

    public bool Checked { get { return value; } set { this.value = value; } }

    void Start() { if (activeSprite != null) activeSprite.alpha = mIsActive ? 1f : 0f; }
    void OnEnable() { enabledToggles.Add(this); }
    void OnDisable() { enabledToggles.Remove(this); }
    void OnClick() { if (enabled && !(mIsActive && group != 0)) value = !value; }
}
