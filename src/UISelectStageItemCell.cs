/*
 * Shows one item slot before a stage starts: its icon, count and add button. Setting ItemCount or
 * Used redraws the slot through UpdateUI, which subclasses extend. Infinite items show a localized
 * label instead of a number and hide the add button.
 */
using UnityEngine;

using WaterToss;

public class UISelectStageItemCell : MonoBehaviour
{
    public UIButton btnAdd;
    public UILabel labelCount;
    public UISprite iconSprite;
    public UISprite checkmarkSprite;
    public UISprite iconDimSprite;
    public GameItemType type;


    private bool m_Used;
    private int m_ItemCount;
   
    private static Color NormalColor = Melvezo.ColorEx.FromInt(255, 255, 255, 255);
    /// <summary>
    /// The alpha of 76 dims the icon of an item that is in use.
    /// </summary>
    private static Color DimmedColor = Melvezo.ColorEx.FromInt(255, 255, 255, 76);


    private ShopItemInfo m_ShopItemInfo;

    public ShopItemInfo shopItemInfo
    {
        get
        {
            return m_ShopItemInfo;
        }

        set
        {
            m_ShopItemInfo = value;
        }
    }
    private WaterToss.GameData.Item m_Item;
    public WaterToss.GameData.Item item { get { return m_Item; } set { m_Item = value; } }

    public int ItemCount
    {
        get
        {
            return m_ItemCount;
        }
        set
        {
            m_ItemCount = value;

            UpdateUI();
        }
    }

    public bool Used
    {
        get
        {
            return m_Used;
        }
        set
        {
            m_Used = value;

            UpdateUI();
        }
    }

    /// <summary>
    /// Sets the starting state before any ItemCount or Used value is assigned.
    /// </summary>
    void Awake()
    {
        this.btnAdd.gameObject.SetActive(false);
        this.labelCount.gameObject.SetActive(true);
    }

    protected virtual void UpdateUI()
    {
        UpdateSprites(ItemCount, Used);
        // The count is hidden only when the item is used and none are left.
        this.labelCount.gameObject.SetActive(Used == false || ItemCount > 0);

        if (item != null && item.isInfinity)
        {
            labelCount.text = Model.Localization.Format(2410977946);   // 무한
            this.btnAdd.gameObject.SetActive(false);
        }
        else
        {
            labelCount.text = ItemCount.ToString();
            // The add button appears only while the item is not in use.
            this.btnAdd.gameObject.SetActive(Used == false);
        }
    }

    /// <summary>
    /// Three outcomes. If not used, a plain icon shows. If used with stock left, a dimmed icon
    /// shows with a checkmark. If used with none left, only the dim sprite shows.
    /// </summary>
    private void UpdateSprites(int itemCount, bool used)
    {
        bool showIconSprite = false;

        Color iconColor = NormalColor;
        bool showMarkSprite = false;
        bool showDimSprite = false;

        if (used)
        {
            if (itemCount > 0)
            {
                showIconSprite = true;

                showMarkSprite = true;
                iconColor = DimmedColor;
            }
            else
            {
                showDimSprite = true;
            }
        }
        else
        {
            showIconSprite = true;
        }

        this.iconSprite.gameObject.SetActive(showIconSprite);
        this.iconSprite.color = iconColor;

        this.checkmarkSprite.gameObject.SetActive(showMarkSprite);
        this.iconDimSprite.gameObject.SetActive(showDimSprite);
    }
}
