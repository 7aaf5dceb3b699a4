/*
 * Fills one row of a collection grid from a slice of the player's collection list, starting at
 * startIndex. Each visible cell is tinted one of three ways: full color if owned, a faint tint if
 * its drop range ends before the player's next stage, or a dark tint otherwise. Only the row where
 * the list runs out shows the set's name and buff, marked "[on]" or "[off]". Rows past the list
 * call SetCollectionSetEmptyRow, which hides every cell and all buff widgets.
 */
using UnityEngine;
using System.Collections.Generic;
using WaterToss;
using static WaterToss.GameData;
using WaterToss;
using static WaterToss.GameInfo;

public class UICollectionSetCell : MonoBehaviour 
{
    public UICollectionCell[] Cells;
    public UISprite buffSprite;
    public UILabel buffLabel;
    public UILabel buffDescriptionLabel;

    /// <summary>
    /// Background tints: a dark, mostly opaque overlay for locked cells and a faint white overlay
    /// for hidden ones.
    /// </summary>
    private readonly Color lockCellBackgroundColor = Melvezo.ColorEx.FromInt(0, 0, 0, 200);
    private readonly Color hideCellBackgroundColor = Melvezo.ColorEx.FromInt(255, 255, 255, 60);
    private readonly Color cellIconColor = Color.white;
    /// <summary>
    /// textDisableColor is applied to the "[on]" buff text and textEnableColor to the "[off]" text.
    /// </summary>
    private readonly Color textDisableColor = Melvezo.ColorEx.FromInt(0, 192, 0);
    private readonly Color textEnableColor = Melvezo.ColorEx.FromInt(103, 82, 82);

    /// <summary>
    /// startIndex is the list index shown by the first cell. For example, with 5 cells, startIndex
    /// 5 and 8 collections, cells 0–2 show items 5–7 and cells 3–4 are hidden.
    /// </summary>
    public void SetCollectionSetInfo(CollectionSet collectionSet, List<Collection> myCollectionList, int startIndex)
    {
        int cellCount = Cells.Length;

        int collectionCount = myCollectionList.Count;
        // Read once and compared against each collection's dropStageEnd in the loop below.
        int nextStage = Model.GameInfo.NextStage;

        for (int i = 0; i < cellCount; ++i)
        {
            UICollectionCell cell = Cells[i];

            // Cells past the end of the list are hidden rather than cleared, so they can be reused
            // later.
            if (collectionCount <= i + startIndex)
            {
                cell.gameObject.SetActive(false);
                continue;
            }

            cell.gameObject.SetActive(true);
            Collection collection = myCollectionList[i + startIndex];
            // An unknown sprite name does not throw; ChangeSprite logs a warning and falls back.
            ChangeSprite(cell, collection.spriteName);

            // Owned collections show at full color. Unowned ones whose last drop stage is below the
            // player's next stage get the faint hidden tint. All others get the dark locked
            // tint.
            if (Model.GameInfo.DictReadOnlyCollectionInfo.ContainsKey(collection.id))
            {
                cell.backgroundTexture.color = cellIconColor;
            }
            else if (collection.dropStageEnd < nextStage)
            {
                cell.backgroundTexture.color = hideCellBackgroundColor;
            }
            else
            {
                cell.backgroundTexture.color = lockCellBackgroundColor;
            }

            // The cell keeps the collection it shows, so later code can read it.
            cell.collection = collection;
        }

        // Both labels are hidden first, so a reused row never keeps the previous set's text
        // visible; only the final row turns them back on.
        buffLabel.gameObject.SetActive(false);
        buffDescriptionLabel.gameObject.SetActive(false);
        
        if (collectionSet != null)
        {
            CollectionSetInfo collectionSetInfo;
            // When the set id has no entry, collectionSetInfo stays null, and the buff check below
            // reads "[off]".
            Model.GameInfo.DictReadOnlyCollectionSetInfo.TryGetValue(collectionSet.id, out collectionSetInfo);
            // The buff shows only on the row where the list ends. With 8 collections, 5 cells and
            // startIndex 5, 8 <= 10 holds, so this row shows the name. With startIndex 0, 8 <= 5
            // fails and the buff sprite is hidden.
            if (myCollectionList.Count <= startIndex + cellCount)
            {
                buffLabel.text = collectionSet.name;
                buffLabel.gameObject.SetActive(true);

                if (collectionSet.effectType != BuffEffectType.None)
                {
                    BuffEffect buffEffect = BuffEffect.Get(collectionSet.effectType);
                    string effectDescription = buffEffect.GetDescription(0);
                    // The buff reads "[on]" only when the stored count in collectionSetInfo equals
                    // the number of collections in the set. A set with no stored info always reads "[off]".
                    if (collectionSetInfo != null &&
                        collectionSetInfo.CompleteCount == collectionSet.collectionList.Count)
                    {
                        buffDescriptionLabel.text = effectDescription + " [on]";
                        buffDescriptionLabel.color = textDisableColor;
                    }
                    else
                    {
                        buffDescriptionLabel.text = effectDescription + " [off]";
                        buffDescriptionLabel.color = textEnableColor;
                    }
                    // The description label appears only for sets whose effect type is not None;
                    // the name label shows either way.
                    buffDescriptionLabel.gameObject.SetActive(true);
                }

                buffSprite.gameObject.SetActive(true);
            }
            else
            {
                buffSprite.gameObject.SetActive(false);
            }
        }
        else
        {
            // With no set, both labels stay hidden but the buff sprite is still shown.
            buffSprite.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 컬렉션 모두 보여준 상태에서 컬렉션 셋이 아닌 row는 이 메소드 호출.
    /// </summary>
    public void SetCollectionSetEmptyRow()
    {
        // Hides every cell and all three buff widgets, leaving the row blank.
        int cellCount = Cells.Length;

        for (int i = 0; i < cellCount; ++i)
        {
            UICollectionCell cell = Cells[i];
            cell.gameObject.SetActive(false);
        }

        buffLabel.gameObject.SetActive(false);
        buffDescriptionLabel.gameObject.SetActive(false);
        buffSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Looks the name up in the atlas of the cell's own background sprite. A missing name sets the
    /// literal sprite name "null" instead of keeping the old sprite.
    /// </summary>
    private void ChangeSprite(UICollectionCell cell, string spriteName)
    {
        if (cell.backgroundTexture.atlas.GetSprite(spriteName) == null)
        {
            Debug.LogWarning("UICollectionSetCell.ChangeSprite() : invalid sprite name: " + spriteName);
            cell.backgroundTexture.spriteName = "null";
        }
        else
        {
            cell.backgroundTexture.spriteName = spriteName;
        }
    }
}
