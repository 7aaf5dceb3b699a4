// Stand-in for NGUI's UITextList: keeps the lines added to it (the oldest dropped past paragraphHistory).
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
    public int paragraphHistory = 100;
    public readonly List<string> lines = new List<string>();

    public void Add(string text)
    {
        lines.Add(text ?? "");
        while (paragraphHistory > 0 && lines.Count > paragraphHistory) lines.RemoveAt(0);
    }
}
