// Stand-in for NGUI's UITextList: keeps the lines added to it (the oldest dropped past paragraphHistory) and shows them in its label.
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    public int paragraphHistory = 100;
    public readonly List<string> lines = new List<string>();

    public void Add(string text)
    {
        lines.Add(text ?? "");
        while (paragraphHistory > 0 && lines.Count > paragraphHistory) lines.RemoveAt(0);
        if (textLabel != null) textLabel.text = string.Join("\n", lines);
    }
}
