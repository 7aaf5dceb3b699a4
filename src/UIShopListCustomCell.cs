/*
 * Draws one reused shop list cell from a ShopItemInfo assigned through UpdateCellWithItemInfo:
 * name text, price with an optional sale display, an atlas sprite or a costume texture, and the
 * buy button state. The setter first looks up the buy icons, then picks a branch for null items,
 * full-heart items, costume items and other items. The state checks (unique purchase, owned
 * unlimited version, acquired costume, full hearts) each end in SetSoldOut or SetEnableBuyButton,
 * so whichever runs last decides the look, and the setter reapplies some checks after re-enabling
 * the button. Sale widgets and the premium costume effect are created on demand and kept for
 * reuse; Dispose releases the costume texture and returns the effect to its pool.
 */
using UnityEngine;
using System;
using Melvezo;
using WaterToss;

public class UIShopListCustomCell : WaterToss.UIBaseCustomCell
{
	public UIButton Button_GameObject;
	public UISprite Background_Sprite;
	public UISprite ItemSprite_Sprite;
	public UITexture ItemTexture_Texture;
	public UILabel ItemText_Label;
	public UILabel Description_Label;
	public UILabel Price_Label;
	public UILabel SoldOut_Label;
	public UnityEngine.GameObject EnableNewMark_GameObject;
	public UILabel Sale_Label;

    /// <summary>
    /// Built once from byte channels; outlineColor is opaque black and itemColor opaque white, and
    /// they tint the costume texture for unowned and owned costumes.
    /// </summary>
    private static readonly Color disableButtonColor = Melvezo.ColorEx.FromInt(0x2E, 0x40, 0x4A);
    private static readonly Color enableButtonColor = Melvezo.ColorEx.FromInt(0xC3, 0x49, 0x4C);
    private static readonly Color outlineColor = Melvezo.ColorEx.FromInt(0, 0, 0, 255);
    private static readonly Color itemColor = Melvezo.ColorEx.FromInt(255, 255, 255, 255);

	/// <summary>
	/// Null until the setter first runs; apart from the setter's null branch and SetText, the
	/// helpers read it without a null check, so they must run after a non-null item is set.
	/// </summary>
	private ShopItemInfo itemInfo = null;

    private UISprite nana_premium_effect_sprite = null;

    /// <summary>
    /// Found under the Buy_Button child on the first set and kept; SetEnableBuyButton and
    /// SetSoldOut toggle them, so they must be found before either runs.
    /// </summary>
    private UnityEngine.GameObject enableBuyObject;
    private UnityEngine.GameObject disableBuyObject;

    /// <summary>
    /// Sale widgets are created on the first sale display and reused afterwards; ActiveSaleObjects
    /// skips any that are still null.
    /// </summary>
    private UILabel saleLabel;
    private UISprite lineSprite;
    private UILabel saleRateLabel;
    private UISprite saleRateSprite;
    private const int PREMIUM_EFFECT_WIDTH = 75;
    private const int PREMIUM_EFFECT_HEIGHT = 64;
    /// <summary>
    /// Price label y and background height pairs: 3 and 50 normally, -5 and 60 while a sale is
    /// shown.
    /// </summary>
    private const int PRICE_Y = 3;
    private const int SALE_PRICE_Y = -5;
    private const int BACKGROUND_HEIGHT = 50;
    private const int SALE_BACKGROUND_HEIGHT = 60;


    public ShopItemInfo UpdateCellWithItemInfo
	{
		get
		{
			return itemInfo;
		}
		set
		{
            // The child lookup happens on every set, but the icon fields are assigned only once,
            // so a reused cell keeps its first icons.
            GameObject tButton =  UnityExtension.GetChildByName(gameObject, "Buy_Button");
            if(enableBuyObject == null)
            {
                enableBuyObject = UnityExtension.GetChildByName(tButton, "EnableIcon_Sprite");
            }
            if(disableBuyObject == null)
            {
                disableBuyObject = UnityExtension.GetChildByName(tButton, "DisableIcon_Sprite");
            }

            itemInfo = value;
            // 먼저 지우고
            SoldOut_Label.gameObject.SetActive(false);
            

			// A null item shows a disabled button, a placeholder localized text, no description
			// and the "null" sprite; price and sale state are left untouched.
			if(itemInfo == null)
			{
                SetEnableBuyButton(false);

                SetText(WaterToss.Model.Localization.Format(0x2B5408B9));
                Description_Label.text = string.Empty;
                SetSprite(true, "null");
            }
			else
			{
                // A reused cell may have hidden its price for a sold-out item.
                Price_Label.gameObject.SetActive(true);

                // With five or more hearts the heart item is shown but not buyable, through
                // UpdateIsHeartCell.
                if (itemInfo.type == "heart" && WaterToss.Model.GameInfo.Heart >= 5)
                {
                    UpdateIsHeartCell();
                }
                else
                {
                    // State checks run before SetPrice because SetSale only shows sale widgets
                    // while the buy button is still enabled; an item already marked sold out gets
                    // the plain price layout.
                    UpdateCellState();

                    SetPrice();

                    SetText(itemInfo.name);
                    // The new mark follows isEventSale regardless of sold-out state.
                    EnableNewMark_GameObject.SetActive(itemInfo.isEventSale);

                    Description_Label.text = string.Empty;

                    if (itemInfo.type == "costume")
                    {
                        // Costume cells take their image, buy state and text from
                        // InitCellWhenCostume, which replaces the name set above with a price text
                        // when the costume is not owned.
                        InitCellWhenCostume();
                    }
                    else
                    {
                        SetEnableBuyButton(true);

                        // Uses the item id as a sprite name when the atlas has it, otherwise the
                        // "null" sprite.
                        if (HaveSpriteName(ItemSprite_Sprite, itemInfo.itemId))
                        {
                            SetSprite(true, itemInfo.itemId);
                        }
                        else
                        {
                            SetSprite(true, "null");
                        }

                        // Related-unlimited and unique states are applied again after
                        // SetEnableBuyButton(true), which would otherwise re-enable a sold-out item.
                        UpdateRelatedUnlimitState();
                        if (itemInfo.unique == true)
                        {
                            UpdateUniqueState();
                        }
                    }
                }
            }
		}
	}

	/// <summary>
	/// The four checks run in this order and each may end in SetSoldOut, so a later check can undo
	/// an earlier one; for example UpdateRelatedUnlimitState calls SetSoldOut(false) when no
	/// unlimited item is owned, re-enabling a unique item that UpdateUniqueState just marked sold
	/// out.
	/// </summary>
	public void UpdateCellState()
    {
        UpdateUniqueState();
        UpdateRelatedUnlimitState();

        UpdateCostumeState();
        UpdateIsHeartCell();
    }
    // 셀 강제로 해제 (텍스쳐 언로드용)
    public void Dispose()
    {
        // Only costume cells hold a texture and a pooled effect, so other cells have nothing to
        // release.
        if (itemInfo != null && itemInfo.type == "costume")
        {
            ItemTexture_Texture.mainTexture = null;

            if (nana_premium_effect_sprite)
            {
                Helper.DespawnPooledPrefabObject("UI", nana_premium_effect_sprite.gameObject);
                // Nulling the field lets InitCellWhenCostume spawn a fresh effect the next time
                // this cell shows a premium costume.
                nana_premium_effect_sprite = null;
            }
        }
    }


    private void UpdateIsHeartCell()
    {
        // Same condition as the setter's heart branch, so when called through UpdateCellState it
        // does nothing unless the heart count is 5 or more.
        if (itemInfo.type == "heart" && WaterToss.Model.GameInfo.Heart >= 5)
        {
            SetEnableBuyButton(false);

            SetText(itemInfo.name);
            Description_Label.text = Model.Localization.Format(0x2D3E6A62);

            // SetPrice runs after the button is disabled, so SetSale takes the non-sale layout for
            // a full-heart item.
            SetPrice();

            if (HaveSpriteName(ItemSprite_Sprite, itemInfo.itemId))
            {
                SetSprite(true, itemInfo.itemId);
            }
            else
            {
                SetSprite(true, "null");
            }
        }
    }

    private void SetSale(bool state)
	{
        float priceY = 0;
        int backgroundHeight = 0;

        // Sale widgets appear only when a sale is requested and the button is enabled; otherwise
        // existing widgets are hidden and the normal layout is restored.
        if (state == true && Button_GameObject.isEnabled == true)
        {
            InstantiateSaleObjects();

            // 결과가 .99 이면 소숫점이 발생하므로 포맷을 결과에 따라 변경
            string format = "{0:n0}";
            // Example: a price of 4.99 selects the {0} format, so prevPrice prints as is; a price
            // of 1200 keeps {0:n0}, which prints prevPrice as a whole number with group separators
            // such as 1,500.
            string priceText = itemInfo.price.ToString();
            // The format test reads the current price, so the struck-through price before the
            // sale uses the same format as the regular price.
            if (priceText.Contains(".99") == true)
            {
                format = "{0}";
            }

            saleLabel.text = string.Format(format, itemInfo.prevPrice);

            saleRateLabel.text = string.Format("{0}%", itemInfo.salePerecnt);
            
            // The strike line spans the label's relativeSize.x plus 10, truncated to int; for
            // example 42.6 gives 52.
            lineSprite.width = (int)(saleLabel.relativeSize.x + 10);

            priceY = SALE_PRICE_Y;
            backgroundHeight = SALE_BACKGROUND_HEIGHT;

            ActiveSaleObjects(true);
        }
        else
        {
            ActiveSaleObjects(false);

            priceY = PRICE_Y;
            backgroundHeight = BACKGROUND_HEIGHT;
        }


        // Vector3 is a struct, so the position is copied, changed and assigned back.
        Vector3 tLocalPosition = Price_Label.transform.localPosition;
        tLocalPosition.y = priceY;
        Price_Label.transform.localPosition = tLocalPosition;

        Background_Sprite.height = backgroundHeight;
    }

    private void UpdateUniqueState()
	{
        // 유니크 검사는 중복 구매 방지에만 사용
        if (itemInfo.unique == false)
        {
            return;
        }

        // The unique check applies only while DontShowSnsLogin is true; otherwise the sold-out
        // state is left as it is.
        if (Model.UserInfo.DontShowSnsLogin == false)
        {
            // 열반 중이면 리턴
            return;
        }

        int intID = Model.Data.ItemServerNameToId(itemInfo.type);

        // Sold out when the user's item dictionary has an entry for this item id whose Count is
        // above zero; a missing key or a zero Count leaves it buyable.
        if (Model.GameInfo.DictionaryReadOnlyItemInfo.ContainsKey(intID) && Model.GameInfo.DictionaryReadOnlyItemInfo[intID].Count > 0)
        {
            SetSoldOut(true);
        }
        else
        {
            SetSoldOut(false);
        }
    }

    private void UpdateRelatedUnlimitState()
    {
        int intID = Model.Data.ItemServerNameToId(itemInfo.type);

        // A -1 id or an id missing from itemTable stops here and keeps the current state.
        if (intID == -1)
        {
            return;
        }

        if (Model.Data.itemTable.ContainsKey(intID) == false)
        {
            return;
        }

        WaterToss.GameData.Item currentItemInfo = Model.Data.itemTable[intID];
        WaterToss.GameData.Item unlimitedItemInfo = Model.GameInfo.GetUnlimitedItem(currentItemInfo);

        if (unlimitedItemInfo == null)
        {
            return;
        }

        // Only key presence is checked, so owning the unlimited version at all marks this cell
        // sold out with the ∞ text; otherwise the cell is re-enabled.
        if (Model.GameInfo.DictionaryReadOnlyItemInfo.ContainsKey(unlimitedItemInfo.id))
        {
            SetSoldOut(true, true);
        }
        else
        {
            SetSoldOut(false);
        }
    }

	private void UpdateCostumeState()
    {
        // 코스튬전용
        if (itemInfo.type != "costume")
		{
			return;
		}

        // The image key (the costume id) must parse as an integer; Convert.ToInt32 throws on other text.
        int costumeID = System.Convert.ToInt32(UpdateCellWithItemInfo.imageKey);

        if (Model.GameInfo.DictReadyonlyCostumeInfo.ContainsKey(costumeID) == false)
        {
            return;
        }

        // Only the Acquired state marks the costume sold out; any other state makes it buyable.
        if (Model.GameInfo.DictReadyonlyCostumeInfo[costumeID].State == WaterToss.GameInfo.CostumeInfo.CostumeState.Acquired)
        {
            SetSoldOut(true);
        }
        else
        {
            SetSoldOut(false);
        }
    }

    private void SetSoldOut(bool state, bool unlimitMark = false)
    {
        if (state)
        {
            // SetEnableBuyButton(false) runs first and its colors and icons are then overridden:
            // the name and description take disableButtonColor and both icons are hidden so only
            // the sold-out text shows.
            SetEnableBuyButton(false);

            ItemText_Label.color = disableButtonColor;
            Description_Label.color = disableButtonColor;

            Price_Label.gameObject.SetActive(false);

            SoldOut_Label.gameObject.SetActive(true);

            enableBuyObject.SetActive(false);
            disableBuyObject.SetActive(false);

            if (unlimitMark == true)
            {
                // 리밋 카드 칸에서 해금 보상을 구매한 무한 카드칸이라는건 ∞로 문구를 바꿉니다.
                SoldOut_Label.text = "∞";
            }
            else
            {
                SoldOut_Label.text = "SOLDOUT";
            }
            
        }
        else
        {
            // Clearing re-enables the button and restores the price but leaves SoldOut_Label.text
            // as last set; the label is hidden anyway.
            SetEnableBuyButton(true);

            Price_Label.gameObject.SetActive(true);

            SoldOut_Label.gameObject.SetActive(false);
        }
    }

    private bool HaveSpriteName(UISprite targetSprite, string target)
    {
        // True when the atlas has a sprite of that name; the sprite must have an atlas assigned.
        if (targetSprite.atlas.GetSprite(target) == null)
        {
            return false;
        }
        return true;
    }
    // 코스튬 셀로서 초기화
    private void InitCellWhenCostume()
    {
        // Convert.ToInt32 throws on an imageKey that is not an integer.
        int costumeNumber = System.Convert.ToInt32(itemInfo.imageKey);

        // 유효한 코스튬 번호인가?
        if (Model.Data.costumeTable.ContainsKey(costumeNumber))
        {
            WaterToss.GameData.Nana tTableData = Model.Data.costumeTable[costumeNumber];
            string spriteName = Model.Data.costumeTable[costumeNumber].resourceName;

            SetSprite(false, spriteName); // 텍스쳐 설정

            // 프리미엄이면 시트 이펙트 생성 (최초 한번만)
            if (tTableData.classType == WaterToss.GameData.CostumeClassType.Premium && !nana_premium_effect_sprite)
            {
                // The effect comes from the "UI" pool and is parented under the texture so it
                // moves with it; Dispose returns it to the same pool.
                GameObject tEffectGameobject = Helper.SpawnPooledPrefabObject("UI", "Nana_Premium_Effect_Prefab", "UIShopListCustomCell");

                tEffectGameobject.transform.parent = ItemTexture_Texture.transform;
                Helper.InitTransform(tEffectGameobject.transform);

                nana_premium_effect_sprite = tEffectGameobject.GetComponent<UISprite>();
                nana_premium_effect_sprite.width = PREMIUM_EFFECT_WIDTH;
                nana_premium_effect_sprite.height = PREMIUM_EFFECT_HEIGHT;
            }

            // 보유하지 않고 있는가?
            if (!Model.GameInfo.DictReadyonlyCostumeInfo.ContainsKey(costumeNumber))
            {
                // An unowned costume is tinted opaque black, stays buyable and shows a localized
                // price text in the item label in place of the name.
                ItemTexture_Texture.color = outlineColor; 
                SetEnableBuyButton(true);
                ItemText_Label.text = Model.Localization.Format(0x0A0598D3, itemInfo.price);

                if (nana_premium_effect_sprite)
                {
                    nana_premium_effect_sprite.color = itemColor;
                }
            }
            else // 보유하고 있을 경우 
            {
                ItemTexture_Texture.color = itemColor; // 원래 색으로
                // Owned costumes still go through UpdateCostumeState, which marks them sold out
                // only when their state is Acquired.
                UpdateCostumeState();

                if (nana_premium_effect_sprite)
                {
                    nana_premium_effect_sprite.color = itemColor;
                }
            } 
        }
        else // 그런 번호의 코스튬 없음
        {
            // An unknown costume number leaves a disabled button and the "null" sprite.
            SetEnableBuyButton(false); SetSprite(false, "null"); 
        }
    }

    // 스프라이트 타입 설정
    private void SetSprite(bool spriteOrTexture, string target)
    {
        // "null" is a sentinel name: the sprite object stays visible with sprite name "null" and
        // the texture is hidden.
        if (target == "null") // 비표시
        {
            ItemSprite_Sprite.gameObject.SetActive(true);
            ItemTexture_Texture.gameObject.SetActive(false);

            ItemSprite_Sprite.spriteName = target;
        }
        else if (spriteOrTexture) // 내부 이미지
        {
            ItemSprite_Sprite.gameObject.SetActive(true);
            ItemTexture_Texture.gameObject.SetActive(false);

            ItemSprite_Sprite.spriteName = target;
        }
        else // 외부 이미지
        {
            ItemSprite_Sprite.gameObject.SetActive(false);
            ItemTexture_Texture.gameObject.SetActive(true);

            // Costume textures come from the BackgroundController module; if the module or the
            // texture is missing, the call recurses once with "null", which takes the first branch
            // and ends.
            BackgroundController bgController = Melvezo.GameSystem.FindModule<BackgroundController>();
            if (bgController == null)
            {
                SetSprite(spriteOrTexture, "null");
                return;
            }
            Texture tTexture = bgController.GetCostumeTexture(target, "ShopUI");

            if (!tTexture)
            {
                SetSprite(spriteOrTexture, "null");
            }
            else
            {
                ItemTexture_Texture.mainTexture = tTexture;
            }
        }
    }

	/// <summary>
	/// Sets the button's isEnabled, which SetSale reads later, then swaps the label colors and
	/// which of the two icons is visible.
	/// </summary>
	private void SetEnableBuyButton(bool state)
    {
        Button_GameObject.isEnabled = state;

        if(state == true)
        {
            Price_Label.color = disableButtonColor;
            SoldOut_Label.color = disableButtonColor;

            ItemText_Label.color = disableButtonColor;
            Description_Label.color = disableButtonColor;

            enableBuyObject.SetActive(true);
            disableBuyObject.SetActive(false);
        }
        else
        {
            Price_Label.color = enableButtonColor;
            SoldOut_Label.color = enableButtonColor;

            ItemText_Label.color = enableButtonColor;
            Description_Label.color = enableButtonColor;

            enableBuyObject.SetActive(false);
            disableBuyObject.SetActive(true);
        }
    }

    private void SetPrice()
    {
        // 결과가 .99 이면 소숫점이 발생하므로 포맷을 결과에 따라 변경
        float order_value = 0;

        order_value = itemInfo.price;

        // Example: price 0.99 prints with {0} as "0.99"; price 1500 prints with {0:n0} as a whole
        // number with group separators, "1,500" under an English culture.
        string format = "{0:n0}";
        string priceText = order_value.ToString();
        if (priceText.Contains(".99") == true)
        {
            format = "{0}";
        }

        Price_Label.text = string.Format(format, order_value);

        // Any positive salePerecnt requests the sale layout; SetSale still needs the button
        // enabled to show it.
        SetSale(itemInfo.salePerecnt > 0);
    }

    private void SetText(string target)
    {
        // Example: target "Magnet" with bundleCount 3 and a saleEnd set gives "Magnet x3"; a
        // bundle of 1 or a MinValue saleEnd shows the name alone.
        if (itemInfo != null && itemInfo.bundleCount > 1 && itemInfo.saleEnd != System.DateTime.MinValue)
        {
            ItemText_Label.text = string.Format("{0} x{1}", target, itemInfo.bundleCount);
        }
        else
        {
            ItemText_Label.text = target;
        }
    }

    // 동적으로 할인 사인 생성 - 이제 이펙트 끼게 되어서 동적으로 변경보다는 무조건 생성을 하고 끄고 켜는 방식으로 하며 즉시 활성화는 설정하지 않음
    private void InstantiateSaleObjects()
    {
        // 세일 문구
        if (saleLabel == null)
        {
            GameObject asset = Melvezo.Repository.Instantiate("ShopList_SaleLabel_Prefab");
            saleLabel = asset.GetComponent<UILabel>();
            this.Button_GameObject.transform.AttachChild(this.saleLabel.transform, false);
        }

        // 사선문구
        if (lineSprite == null)
        {
            GameObject asset = Melvezo.Repository.Instantiate("ShopList_Line_Prefab");
            lineSprite = asset.GetComponent<UISprite>();
            this.Button_GameObject.transform.AttachChild(this.lineSprite.transform, false);
        }

        // The sale-rate badge goes at half the background width.
        int margin = this.Background_Sprite.width / 2 ;

        //세일율
        if (saleRateSprite == null)
        {
            // Example: a background 301 wide gives margin 150 by integer division; the x is set
            // only at creation, so later width changes do not move the badge.
            GameObject asset = Melvezo.Repository.Instantiate("ShopList_SaleRateSprite_Prefab");
            saleRateSprite = asset.GetComponent<UISprite>();
            this.Button_GameObject.transform.AttachChild(this.saleRateSprite.transform, false);

            Vector3 temp = asset.transform.localPosition;
            temp.x = margin;
            asset.transform.localPosition = temp;
        }

        if (this.saleRateLabel == null)
        {
            GameObject asset = Melvezo.Repository.Instantiate("ShopList_SaleRateLabel_Prefab");
            saleRateLabel = asset.GetComponent<UILabel>();
            this.Button_GameObject.transform.AttachChild(this.saleRateLabel.transform, false);

            Vector3 temp = asset.transform.localPosition;
            temp.x = margin;
            asset.transform.localPosition = temp;
        }
    }

    // 세일 오브젝트 On/Off
    private void ActiveSaleObjects(bool setActive)
    {
        if (this.saleLabel != null)
        {
            this.saleLabel.gameObject.SetActive(setActive);
        }

        if (this.lineSprite != null)
        {
            this.lineSprite.gameObject.SetActive(setActive);
        }

        if (this.saleRateSprite != null)
        {
            this.saleRateSprite.gameObject.SetActive(setActive);
        }

        if (this.saleRateLabel != null)
        {
            this.saleRateLabel.gameObject.SetActive(setActive);
        }
    }
}
