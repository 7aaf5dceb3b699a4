// Stand-in for NGUI's UILabel: keeps the text and style a screen sets; sizes are measured plainly from the text (no rendering).
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    public UIFont bitmapFont;
    public int maxLineWidth;
    public int spacingX;

    public string text { get { return mText; } set { mText = value ?? ""; Resize(); } }
    public int fontSize { get { return mFontSize; } set { mFontSize = value; Resize(); } }
    public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; Resize(); } }

    // The text as it would be printed: NGUI color tags removed, lines wrapped to the label's width
    // (a character is half the font size wide, a wide CJK character the full size).
    public string processedText
    {
        get
        {
            string plain = Regex.Replace(mText, @"\[([0-9a-fA-F]{6}|-|[bius]|/[bius])\]", "");
            float limit = mOverflow == Overflow.ResizeFreely ? maxLineWidth : width;
            if (limit <= 0f) return plain;
            var sb = new StringBuilder();
            float x = 0f;
            foreach (char c in plain)
            {
                if (c == '\n') { sb.Append(c); x = 0f; continue; }
                float w = CharWidth(c);
                if (x > 0f && x + w > limit) { sb.Append('\n'); x = 0f; }
                sb.Append(c);
                x += w;
            }
            return sb.ToString();
        }
    }

    public Vector2 printedSize
    {
        get
        {
            string[] lines = processedText.Split('\n');
            float w = 0f;
            foreach (string line in lines)
            {
                float lw = 0f;
                foreach (char c in line) lw += CharWidth(c);
                w = Mathf.Max(w, lw);
            }
            return new Vector2(w, mText.Length == 0 ? 0f : lines.Length * mFontSize);
        }
    }

    public Vector2 relativeSize { get { return printedSize; } }

    float CharWidth(char c) { return (c >= 0x1100 ? 1f : 0.5f) * mFontSize; }

    // ResizeFreely labels take the size of their text, ResizeHeight labels its height, as NGUI does.
    void Resize()
    {
        if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
        Vector2 s = printedSize;
        if (mOverflow == Overflow.ResizeFreely) width = Mathf.Max(2, Mathf.CeilToInt(s.x));
        height = Mathf.Max(2, Mathf.CeilToInt(s.y));
    }

    public override void MakePixelPerfect()
    {
        Resize();
        base.MakePixelPerfect();
    }
}
