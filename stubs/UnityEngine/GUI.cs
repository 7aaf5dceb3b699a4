// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUIStyle, GUIContent): nothing is drawn; sizes are estimated from text length and font size.
namespace UnityEngine
{
    public static partial class GUI
    {
        public delegate void WindowFunction(int id);
        public static void Label(Rect position, string text) { }
        /// <summary>Runs the window's contents function, as each GUI event does, and returns the window rect.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { if (func != null) func(id); return clientRect; }
    }

    public partial class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public partial class GUIStyle
    {
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        /// <summary>Estimated size: 0.6 em per character (wider when bold), 1.2 em a line; fontSize 0 means 13.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content != null && content.text != null ? content.text : "";
            float em = fontSize > 0 ? fontSize : 13;
            float perChar = em * (fontStyle == FontStyle.Bold || fontStyle == FontStyle.BoldAndItalic ? 0.66f : 0.6f);
            int longest = 0, lines = 1, run = 0;
            foreach (char c in text) { if (c == '\n') { lines++; run = 0; } else if (++run > longest) longest = run; }
            return new Vector2(longest * perChar, lines * em * 1.2f);
        }
    }
}
