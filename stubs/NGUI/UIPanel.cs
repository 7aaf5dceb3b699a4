// Stand-in for NGUI's UIPanel and UIRoot: panel alpha, clip region and view size in UI units, render queue (no drawing).
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    public int renderQueue = 3000;
    // Clip rectangle: center x, y and size z, w in the panel's units; a zero size means no clipping.
    public Vector4 baseClipRegion;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    bool clipped { get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; } }

    public Vector4 finalClipRegion
    {
        get
        {
            if (clipped) return baseClipRegion;
            Vector2 s = UIRoot.ScreenSizeInUnits();
            return new Vector4(0f, 0f, s.x, s.y);
        }
    }

    public Vector2 GetViewSize()
    {
        return clipped ? new Vector2(baseClipRegion.z, baseClipRegion.w) : UIRoot.ScreenSizeInUnits();
    }

    // Nothing is drawn, so there is no geometry to rebuild.
    public void Refresh() { }
    public void SetDirty() { }
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;

    // UI units per screen pixel: the UI is manualHeight units high whatever the screen.
    internal static float UnitsPerPixel()
    {
        UIRoot root = FindObjectOfType<UIRoot>();
        return root != null && Screen.height > 0 ? (float)root.manualHeight / Screen.height : 1f;
    }

    internal static Vector2 ScreenSizeInUnits()
    {
        float k = UnitsPerPixel();
        return new Vector2(Screen.width * k, Screen.height * k);
    }
}
