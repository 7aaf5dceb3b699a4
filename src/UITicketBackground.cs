/*
 * Lays out a ticket-shaped background from named sprite children and can reserve a cut-line strip.
 * Refresh runs from Start and can be called again after fields change. It scans the WithPattern
 * child, tints and sorts the sprites whose names match Part, and shows or hides the cut-line parts
 * by reserveCutLine. It then reanchors the bottom pieces, sizes and places the contents sprite
 * from viewWidth, topSize and cutLinePos, and refreshes each sprite's pixel size and anchors.
 * Last, it recolors the top when setCutLineActive is set and toggles the dotted-line and scissor
 * children.
 */
using Melvezo;
using UnityEngine;
using System.Collections.Generic;

public class UITicketBackground : MonoBehaviour
{
    /// <summary>
    /// Names must equal child object names exactly. Order matters because ranges are tested:
    /// BottomLeft through BottomRight are the bottom pieces, and CutLine onward are the cut-line
    /// parts.
    /// </summary>
    private enum Part
    {
        Top,
        Contents,
        BottomLeft,
        BottomCenter0,
        BottomCenter1,
        BottomCenter2,
        BottomRight,
        CutLine,
        CutLineContents
    }

    private const int TOP_DEFAULT = 200;
    private const int WIDTH_DEFAULT = 300;
    /// <summary>
    /// Subtracted from the contents width, together with cutLinePos, when a cut line is reserved.
    /// </summary>
    private const int CUT_LINE_WIDTH = 80;
    private const int INV_SCALE = 2;

    public int cutLinePos;
    public bool setCutLineActive;
    public int topSize = TOP_DEFAULT;
    public int viewWidth = WIDTH_DEFAULT;
    public bool reserveCutLine = true;
    public Color topColor = Color.white;
    public Color cutLineContentsColor = Color.white;
    public Color cutLineColor = Color.white;

    private void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        UISprite s;
        List<UISprite> spriteList = new List<UISprite>();
        List<UISprite> contentsList = new List<UISprite>();
        UISprite topSprite = null;
        UISprite contentsSprite = null;
        UISprite cutLineContentsSprite = null;

        GameObject withPattern = gameObject.GetChildByName("WithPattern");
        // Without this child nothing changes, including the cut-line decorations handled at the
        // end.
        if (withPattern == null)
            return;

        //오브젝트의 이름과 파트의 이름이 맞으면 하이드.
        for (int i = 0; i < withPattern.transform.childCount; i++)
        {
            GameObject child = withPattern.transform.GetChild(i).gameObject;

            s = child.GetComponent<UISprite>();
            if (s == null) continue;
            // Every sprite child joins the pixel-perfect and anchor pass, even when its name
            // matches no part.
            spriteList.Add(s);

            if (System.Enum.IsDefined(typeof(Part), child.name))
            {
                // Each matched part starts with topColor. The top part may be recolored at the
                // end.
                s.color = topColor;
                Part part = (Part)System.Enum.Parse(typeof(Part), child.name);
                if (part == Part.Top)
                {
                    topSprite = s;
                }
                else if (part == Part.Contents)
                {
                    contentsSprite = s;
                }
                else if (part == Part.CutLineContents)
                {
                    cutLineContentsSprite = s;
                }
                else if ((Part.BottomLeft <= part
                        && part <= Part.BottomRight))
                {
                    contentsList.Add(s);
                }
                // A part is shown when the cut line is reserved or when it comes before CutLine.
                // So when reserveCutLine is false, only CutLine and CutLineContents are hidden.
                if (reserveCutLine || (Part.CutLine <= part) == false)
                {
                    child.SetActive(true);
                }
                else
                {
                    child.SetActive(false);
                }
            }
        }

        for (int i = 0; i < contentsList.Count; i++)
        {
            s = contentsList[i];
            if (reserveCutLine && cutLineContentsSprite != null)	//컷라인을 넣는 경우				
            {
                s.bottomAnchor.target = cutLineContentsSprite.transform;
                s.topAnchor.target = cutLineContentsSprite.transform;
            }
            else if (contentsSprite != null)
            {
                s.bottomAnchor.target = contentsSprite.transform;
                s.topAnchor.target = contentsSprite.transform;
            }
            s.gameObject.SetActive(false);				// anchor를 적용하고 active를 치면 no target에러
        }

        if (contentsSprite != null)
        {
            contentsSprite.height = topSize;
            // With the default viewWidth of 300, the width is 300 - 160 + 2 = 142.
            contentsSprite.width = viewWidth - 160 + INV_SCALE;
            Vector3 pos = contentsSprite.transform.localPosition;
            if (reserveCutLine && cutLineContentsSprite != null)
            {
                // Example with viewWidth 300 and cutLinePos 0: the width becomes 142 - 80 = 62,
                // and the cut-line top anchor offset is its bottom offset minus 2. Then pos.y =
                // (62 - 2) / 2 + 0 + 160 - 150 = 40, using integer arithmetic.
                contentsSprite.width -= (CUT_LINE_WIDTH + cutLinePos);
                cutLineContentsSprite.topAnchor.absolute = cutLineContentsSprite.bottomAnchor.absolute - (cutLinePos + INV_SCALE);
                pos.y = ((contentsSprite.width - INV_SCALE) / 2) + cutLinePos + 160 - (viewWidth / 2);
            }
            else
            {
                pos.y = 0;
            }
            contentsSprite.transform.localPosition = pos;
        }

        //anchor의 연산을 위해 접근해서 켜준다
        for (int i = 0; i < contentsList.Count; i++)
        {
            s = contentsList[i];
            s.gameObject.SetActive(true);
        }

        for (int i = 0; i < spriteList.Count; i++)
        {
            s = spriteList[i];
            // Runs after the bottom pieces are active again, so their new anchor targets resolve.
            s.MakePixelPerfect();
            s.UpdateAnchors();
        }

        //탑 색상 조절
        if (setCutLineActive && topSprite != null)
        {
            // Overrides the topColor set during the scan.
            topSprite.color = cutLineColor;
        }

        string[] findObjectName = new string[]
        {
            "CutLineDottedLeft",
            "CutLineDottedRight",
            "CutLineScissor"
        };

        // Searches only direct children of this object, not the children under WithPattern.
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            bool check = false;

            if (child.name == findObjectName[0])
            {
                check = true;
            }
            else if (child.name == findObjectName[1])
            {
                check = true;
            }
            else if (child.name == findObjectName[2])
            {
                check = true;
            }

            if (check)
            {
                // Shown exactly when a cut line is reserved, matching the cut-line parts above.
                child.SetActive(reserveCutLine);

                UISprite s2 = child.GetComponent<UISprite>();
                if (s2 != null)
                {
                    s2.color = cutLineContentsColor;
                }
            }
        }
    }
}
