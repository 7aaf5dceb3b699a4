// Stand-in for NGUI's UIButton: enabled state and the sprite names it shows per state (no rendering).
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;
    bool mEnabled = true;

    // A disabled button's collider is off, so UICamera does not deliver touches to it.
    public bool isEnabled
    {
        get { Collider c = collider; return enabled && mEnabled && (c == null || c.enabled); }
        set
        {
            mEnabled = value;
            Collider c = collider;
            if (c != null) c.enabled = value;
            Show(value ? normalSprite : disabledSprite);
        }
    }

    void Show(string spriteName)
    {
        UISprite sp = GetComponent<UISprite>();
        if (sp != null && !string.IsNullOrEmpty(spriteName)) sp.spriteName = spriteName;
    }

    void OnPress(bool isPressed) { if (isEnabled) Show(isPressed ? pressedSprite : normalSprite); }
}
