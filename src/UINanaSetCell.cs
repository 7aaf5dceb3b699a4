/*
 * Fills a row of costume cells from a slice of a Nana list. Each cell is numbered rank + i, gets
 * its image from BackgroundController, and gets a pooled premium effect if the costume is premium.
 * SetSpritesColor then tints the cell by the player's costume state (no entry, Known or Acquired)
 * and decides whether its collider takes input. It runs after SetPremiumEffect, so a newly spawned
 * effect is tinted as well. Dispose drops image references and returns every effect to the "UI"
 * pool.
 */
using UnityEngine;
using System.Collections.Generic;
using WaterToss;
using static WaterToss.GameData;
using WaterToss;
using static WaterToss.GameInfo;

public class UINanaSetCell : MonoBehaviour 
{
    public UINanaCell[] nanaCells;
    public UISprite backgroundSprite;


    private readonly Color nanaCellNameColor = Melvezo.ColorEx.FromInt(70, 107, 116);
    private readonly Color disabledNanaCellNameColor = Melvezo.ColorEx.FromInt(214, 209, 194);

    /// <summary>
    /// Colors for costumes the player has no entry for, or only knows; the effect stays white for
    /// unknown costumes.
    /// </summary>
    private readonly Color disabledNanaCellBackgroundColor = Melvezo.ColorEx.FromInt(0, 0, 0, 200);
    private readonly Color disabledNanaCellImageColor = Melvezo.ColorEx.FromInt(255, 255, 255, 128);
    private readonly Color disabledNanaCell3DPlayerColor = Color.white;

    private readonly Color nanaCellBackgroundColor = Melvezo.ColorEx.FromInt(255, 255, 255, 128);
    private readonly Color nanaCellImageColor = Color.white;

    /// <summary>
    /// rank is the number shown on the first cell. With rank 7 and startIndex 6, cells show list
    /// items 6, 7, 8… labelled 7, 8, 9…. showSeperator toggles the background sprite.
    /// </summary>
    public void SetNanaInfo(int rank, int startIndex, List<Nana> nanaList, bool showSeperator)
    {
        int cellCount = nanaCells.Length;
        var nanaCount = nanaList.Count;

        for (int i = 0; i < cellCount; ++i)
        {
            var nanaCell = nanaCells[i];

            if (startIndex + i >= nanaCount)
            {
                nanaCell.gameObject.SetActive(false);
                continue;
            }

            nanaCell.gameObject.SetActive(true);

            Nana nana = nanaList[startIndex + i];
            nanaCell.Nana = nana;

            // The label shows the rank number, not the costume's name.
            nanaCell.labelName.text = (rank + i).ToString();
            ChangeTexture(nanaCell, nana.resourceName);
            SetPremiumEffect(nanaCell);

            // Must follow SetPremiumEffect so the effect that was just spawned gets the state
            // color too.
            SetSpritesColor(nanaCell);
        }

        this.backgroundSprite.gameObject.SetActive(showSeperator);
    }

    /// <summary>
    /// 나나 캐쉬 비움.
    /// </summary>
    public void Dispose()
    {
        foreach (var nanaCell in this.nanaCells)
        {
            // Only the reference is cleared; the texture itself is owned by the
            // BackgroundController cache.
            nanaCell.nanaImage.mainTexture = null;

            if (nanaCell.PremiumEffect != null)
            {
                Helper.DespawnPooledPrefabObject("UI", nanaCell.PremiumEffect.gameObject);
                // Nulled after despawn, so a later SetPremiumEffect spawns a fresh effect instead
                // of reusing a pooled one.
                nanaCell.PremiumEffect = null;
            }
        }
    }

    private void ChangeTexture(UINanaCell nanaCell, string imageName)
    {
        // If the background controller or the texture is missing, the image is hidden; a found
        // texture shows it again.
        var bgController = Melvezo.GameSystem.FindModule<BackgroundController>();
        if (bgController == null)
        {
            nanaCell.nanaImage.gameObject.SetActive(false);
            return;
        }

        // "!texture" uses Unity's object test, so a destroyed texture counts as missing too.
        var texture = bgController.GetCostumeTexture(imageName, "CollectionUI");

        if (!texture)
        {
            nanaCell.nanaImage.gameObject.SetActive(false);
            return;
        }

        nanaCell.nanaImage.mainTexture = texture;
        nanaCell.nanaImage.gameObject.SetActive(true);
    }

    private void SetSpritesColor(UINanaCell nanaCell)
    {
        CostumeInfo info;
        // For a costume with no info entry, the collider is enabled only when the configured
        // Locale is "US".
        if (!Model.GameInfo.DictReadyonlyCostumeInfo.TryGetValue(nanaCell.Nana.id, out info))
        {
            if (Melvezo.GameSystem.Config["Locale"] == "US")
            {
                nanaCell.collider.enabled = true;
            }
            else
            {
                nanaCell.collider.enabled = false;
            }
            
            nanaCell.nanaImage.color = disabledNanaCellBackgroundColor;
            nanaCell.labelName.color = disabledNanaCellNameColor;

            if (nanaCell.PremiumEffect)
                nanaCell.PremiumEffect.color = disabledNanaCell3DPlayerColor;
            return;
        }

        // Known and Acquired are both clickable. Known shows a half-transparent image with a faint
        // name, while Acquired shows full colors. Any other state is logged, and the cell keeps
        // whatever colors it had before.
        switch (info.State)
        {
            case CostumeInfo.CostumeState.Known:
            case CostumeInfo.CostumeState.Acquired:
                nanaCell.collider.enabled = true;

                if (info.State == CostumeInfo.CostumeState.Known)
                {
                    nanaCell.nanaImage.color = disabledNanaCellImageColor;
                    nanaCell.labelName.color = disabledNanaCellNameColor;

                    if (nanaCell.PremiumEffect)
                        nanaCell.PremiumEffect.color = nanaCellBackgroundColor;
                }
                else
                {
                    nanaCell.nanaImage.color = nanaCellImageColor;
                    nanaCell.labelName.color = nanaCellNameColor;

                    if (nanaCell.PremiumEffect)
                        nanaCell.PremiumEffect.color = nanaCellImageColor;
                }
                break;

            default:
                Debug.LogError(string.Format("UINanaSetCell.SetNanaInfo() : invalid costume state. id = {0}, state = {1}"
                   , nanaCell.Nana.id, info.State));
                break;
        }
    }
    private void SetPremiumEffect(UINanaCell nanaCell)
    {
        bool isPremiumCostume = (nanaCell.Nana.classType == CostumeClassType.Premium);
        if (isPremiumCostume)
        {
            // A reused cell that already has an effect keeps it, so scrolling never stacks
            // duplicates.
            if (nanaCell.PremiumEffect)
                return;

            var effectObject = Helper.SpawnPooledPrefabObject("UI", "Nana_Premium_Effect_Prefab", "UINanaSetCell");
            // The effect is parented under the cell and its transform reset, so it sits on the
            // cell's image.
            effectObject.transform.parent = nanaCell.transform;
            Helper.InitTransform(effectObject.transform);

            nanaCell.PremiumEffect = effectObject.GetComponent<UISprite>();
            nanaCell.PremiumEffect.MakePixelPerfect();
        }
        else if (!isPremiumCostume)
        {
            // A non-premium cell without an effect has nothing to return to the pool.
            if (nanaCell.PremiumEffect == null)
            {
                return;
            }

            Helper.DespawnPooledPrefabObject("UI", nanaCell.PremiumEffect.gameObject);
            nanaCell.PremiumEffect = null;
        }
    }
}
