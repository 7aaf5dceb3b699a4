// Stand-in for a player's hand on the NGUI screen: the player's click, type, touch, drag, scroll and screen commands, delivered through UICamera.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

static class PlayerCommands
{
    // click PATH: press, release and click on the widget, then one frame runs.
    [EngineLoop.Command("click")]
    static void Click(string path)
    {
        GameObject go = Find(path);
        Collider col = go.GetComponent<Collider>();
        UIButton button = go.GetComponent<UIButton>();
        if ((col != null && !col.enabled) || (button != null && !button.isEnabled))
        {
            Console.WriteLine("click: " + path + " is disabled");
            return;
        }
        Rect r = ScreenRect(go);
        Press(go, new Vector2(r.x + r.width / 2f, r.y + r.height / 2f));
        Release(go);
        EngineLoop.Frame();
    }

    // type PATH TEXT: the input takes the text and submits it (a popup list selects it), then one frame runs.
    [EngineLoop.Command("type")]
    static void TypeText(string arg)
    {
        string[] parts = arg.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
        GameObject go = Find(parts.Length > 0 ? parts[0] : "");
        string text = parts.Length > 1 ? parts[1] : "";
        EngineLoop.StartPending();
        UIInput input = go.GetComponent<UIInput>();
        UIPopupList popup = go.GetComponent<UIPopupList>();
        if (input != null) { input.value = text; input.Submit(); }
        else if (popup != null) popup.value = text;
        else throw new ArgumentException(parts[0] + " has no UIInput");
        EngineLoop.Frame();
    }

    // touch PATH [FRAMES]: a finger on the 3D object at PATH, seen by the UI widget under it; held FRAMES frames.
    [EngineLoop.Command("touch")]
    static void Touch(string arg)
    {
        string[] parts = arg.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        GameObject target = Find(parts.Length > 0 ? parts[0] : "");
        int frames = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 30;
        Camera cam = Camera.main;
        if (cam == null) throw new InvalidOperationException("no main camera");
        Vector3 sp = cam.WorldToScreenPoint(target.transform.position);
        GameObject ui = WidgetAt(new Vector2(sp.x, sp.y));
        if (ui == null) throw new InvalidOperationException("no UI widget takes a touch at " + sp.x + "," + sp.y);
        Press(ui, new Vector2(sp.x, sp.y));
        EngineLoop.Frames(frames);
        Release(ui);
        EngineLoop.Frame();
    }

    // drag PATH DX DY: a finger pressed on the widget moves by DX,DY screen pixels in 10 OnDrag steps, one frame each, and lifts.
    [EngineLoop.Command("drag")]
    static void Drag(string arg)
    {
        string[] parts = arg.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        GameObject go = Find(parts[0]);
        Vector2 step = new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture)) / 10f;
        Rect r = ScreenRect(go);
        Press(go, new Vector2(r.x + r.width / 2f, r.y + r.height / 2f));
        for (int i = 0; i < 10; i++)
        {
            UICamera.currentTouch.lastPos = UICamera.currentTouch.pos;
            UICamera.currentTouch.pos += step;
            UICamera.Notify(go, "OnDrag", step);
            EngineLoop.Frame();
        }
        UICamera.Notify(go, "OnPress", false);
        UICamera.currentTouch.pressed = null;
        EngineLoop.Frame();
    }

    // scroll PATH DELTA: the mouse wheel over the widget, then one frame runs.
    [EngineLoop.Command("scroll")]
    static void Scroll(string arg)
    {
        string[] parts = arg.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        GameObject go = Find(parts[0]);
        EngineLoop.StartPending();
        UICamera.Notify(go, "OnScroll", float.Parse(parts[1], CultureInfo.InvariantCulture));
        EngineLoop.Frame();
    }

    static GameObject Find(string path)
    {
        GameObject go = GameObject.Find(path);
        if (go == null) throw new ArgumentException("no active object at " + path);
        return go;
    }

    static void Press(GameObject go, Vector2 pos)
    {
        EngineLoop.StartPending();
        UICamera.currentTouch = UICamera.last_event = new UICamera.MouseOrTouch { pos = pos, lastPos = pos, current = go, pressed = go };
        UICamera.Notify(go, "OnPress", true);
    }

    static void Release(GameObject go)
    {
        UICamera.Notify(go, "OnPress", false);
        UICamera.Notify(go, "OnClick", null);
        UICamera.currentTouch.pressed = null;
    }

    // The touchable widget (enabled collider) whose screen rect holds the point; the deepest one wins.
    static GameObject WidgetAt(Vector2 p)
    {
        GameObject best = null;
        int bestDepth = int.MinValue;
        foreach (Collider col in UnityEngine.Object.FindObjectsOfType<Collider>())
        {
            GameObject go = col.gameObject;
            if (!col.enabled || go.GetComponentInParent<UIRoot>() == null || !ScreenRect(go).Contains(p)) continue;
            UIWidget w = go.GetComponent<UIWidget>();
            int depth = w != null ? w.depth : 0;
            if (depth >= bestDepth) { best = go; bestDepth = depth; }
        }
        return best;
    }

    // Screen pixels covered by a UI object: its widget's size (else its box collider's) around its position under UIRoot.
    static Rect ScreenRect(GameObject go)
    {
        UIRoot root = go.GetComponentInParent<UIRoot>();
        if (root == null) return new Rect(Screen.width / 2f, Screen.height / 2f, 0f, 0f);
        float k = Screen.height / (float)root.manualHeight;
        Vector3 ui = root.transform.InverseTransformPoint(go.transform.position);
        float scale = root.transform.lossyScale.x != 0f ? go.transform.lossyScale.x / root.transform.lossyScale.x : 1f;
        UIWidget w = go.GetComponent<UIWidget>();
        BoxCollider box = go.GetComponent<BoxCollider>();
        Vector2 size = w != null ? w.localSize : box != null ? new Vector2(box.size.x, box.size.y) : Vector2.zero;
        float cx = Screen.width / 2f + ui.x * k, cy = Screen.height / 2f + ui.y * k;
        float sw = size.x * scale * k, sh = size.y * scale * k;
        return new Rect(cx - sw / 2f, cy - sh / 2f, sw, sh);
    }

    // screen: every active panel, and under it (indented by depth) its labels' texts, sprites' and textures' names, inputs' values and buttons.
    [EngineLoop.Command("screen")]
    static void ShowScreen(string arg) { Console.Write(ScreenText()); }

    internal static string ScreenText()
    {
        var sb = new StringBuilder();
        foreach (UIPanel panel in UnityEngine.Object.FindObjectsOfType<UIPanel>())
        {
            if (!panel.enabled) continue;
            sb.Append("panel ").Append(PathOf(panel.transform)).Append('\n');
            List(panel.transform, 0, sb);
        }
        return sb.ToString();
    }

    static void List(Transform t, int depth, StringBuilder sb)
    {
        string pad = new string(' ', Mathf.Max(1, depth) * 2);
        GameObject go = t.gameObject;
        UILabel label = go.GetComponent<UILabel>();
        if (label != null && label.enabled) sb.Append(pad).Append("label ").Append(t.name).Append(": ").Append(label.text.Replace("\n", "\\n")).Append('\n');
        UISprite sprite = go.GetComponent<UISprite>();
        if (sprite != null && sprite.enabled) sb.Append(pad).Append("sprite ").Append(t.name).Append(": ").Append(sprite.spriteName).Append('\n');
        UITexture texture = go.GetComponent<UITexture>();
        if (texture != null && texture.enabled) sb.Append(pad).Append("texture ").Append(t.name).Append(": ").Append(texture.mainTexture != null ? texture.mainTexture.name : "").Append('\n');
        UIInput input = go.GetComponent<UIInput>();
        if (input != null && input.enabled) sb.Append(pad).Append("input ").Append(t.name).Append(": ").Append(input.value).Append('\n');
        UIButton button = go.GetComponent<UIButton>();
        Collider col = go.GetComponent<Collider>();
        if (button != null || (col != null && go.GetComponent("UIEEventDispatcher") != null))
        {
            bool off = (button != null && !button.isEnabled) || (col != null && !col.enabled);
            sb.Append(pad).Append("button ").Append(PathOf(t)).Append(off ? " (disabled)" : "").Append('\n');
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (c.gameObject.activeInHierarchy && c.GetComponent<UIPanel>() == null) List(c, depth + 1, sb);
        }
    }

    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
}
