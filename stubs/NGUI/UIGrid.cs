// Stand-in for NGUI's UIGrid: lays its active children out in cells (optionally sorted by name); repositionNow is done at the next Update.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public delegate void OnReposition();

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool sorted;
    public bool repositionNow;
    public OnReposition onReposition;

    void Start() { Reposition(); }

    void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }

    // Child i goes to cell (i % maxPerLine, i / maxPerLine) along the arrangement; rows go down.
    public void Reposition()
    {
        var list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (t.gameObject.activeSelf) list.Add(t);
        }
        if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

        for (int i = 0; i < list.Count; i++)
        {
            int along = maxPerLine > 0 ? i % maxPerLine : i;
            int across = maxPerLine > 0 ? i / maxPerLine : 0;
            Vector3 p = list[i].localPosition;
            if (arrangement == Arrangement.Horizontal) list[i].localPosition = new Vector3(along * cellWidth, -across * cellHeight, p.z);
            else list[i].localPosition = new Vector3(across * cellWidth, -along * cellHeight, p.z);
        }
        if (onReposition != null) onReposition();
    }
}
