// Stand-in for NGUI's UIRect and UIWidget: widget state (color, alpha, size, depth, anchors as plain fields); no rendering.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    // Anchors are kept as plain data; nothing re-lays the widget out from them.
    public class AnchorPoint
    {
        public Transform target;
        public int absolute;
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();

    public GameObject cachedGameObject { get { return gameObject; } }
    public Transform cachedTransform { get { return transform; } }
    public abstract float alpha { get; set; }

    public void ResetAnchors() { }
    public void UpdateAnchors() { }
    protected virtual void OnAnchor() { }
    public virtual void Invalidate(bool includeChildren) { }
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
    public int depth;

    public override float alpha { get { return color.a; } set { color.a = value; } }
    public Vector2 localSize { get { return new Vector2(width, height); } }
    public virtual Texture mainTexture { get { return null; } set { } }

    // The nearest UIPanel up the hierarchy (the panel that would draw this widget).
    public UIPanel panel
    {
        get
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                UIPanel p = t.GetComponent<UIPanel>();
                if (p != null) return p;
            }
            return null;
        }
    }

    // Snaps the position to whole units; subclasses first take their natural size.
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
    }

    // Local-space bounds of a centered widget of width x height.
    public Bounds CalculateBounds() { return new Bounds(Vector3.zero, new Vector3(width, height, 0f)); }
}
