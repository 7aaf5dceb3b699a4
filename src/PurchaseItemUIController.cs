/*
 * Runs the shop's purchase panel. A RequestOpen message stores the chosen ShopItemInfo and makes
 * the "PurchaseItemUI" layer visible. The layer's Showed handler then fills in the title,
 * description and picture, plus either one price button or up to four variant buttons. A button
 * press stores the chosen entry in lastShopItemInfo, dispatches PurchaseButtonPressed and starts
 * an online check. The check's response routes entries with a store id to IAPController and all
 * others to Cloud.PurchaseItem. Result messages from IAPController and ParseController hide the
 * waiting indicator, close the panel on success and dispatch the matching Finish popup message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using NetServ.Net.Json;
using WaterToss;
using static WaterToss.GameData;
using WaterToss;

/// <summary>
/// Sliding panel controller whose fields are filled by injection attributes: first the controllers
/// it talks to, then the widgets found under UIRoot/PurchaseItemUI_Panel.
/// </summary>
public class PurchaseItemUIController : SlidingPanelUIController
{
    /// <summary>
    /// systemMessageController shows and hides the waiting indicator around a purchase,
    /// backgroundController loads and releases costume textures for this panel, and loginController
    /// decides whether any button can be used.
    /// </summary>
    [Melvezo.Injection(false)] SystemMessageController systemMessageController;
    [Melvezo.Injection(false)] BackgroundController backgroundController;
    [Melvezo.Injection(false)] LoginController loginController;

    /// <summary>
    /// windowObject and backgroundSprite are handed to InitSlidingPanel in OnRegistered, which
    /// animates them when the panel opens and closes.
    /// </summary>
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Window")]
    GameObject windowObject;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Background_Sprite")]
    UISprite backgroundSprite;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Icon_Sprite")]
    UISprite iconSprite;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Costume_Texture")]
    UITexture costumeTexture;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "ItemTitle_Label")]
    UILabel itemTitleLabel;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "ItemDescription_Label")]
    UILabel itemDescriptionLabel;

    /// <summary>
    /// purchaseButton is the single button used when only one entry is shown, and the four Sub
    /// buttons are used for variants; each button's move object is the part MoveButtonDescription
    /// shifts to centre its count, price and gem icon.
    /// </summary>
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Button")]
    UIEButtonForm purchaseButton;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_MoveObject")]
    Transform purchaseButtonMoveObject;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub1_Button")]
    UIEButtonForm purchaseButtonSub1;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub1_MoveObject")]
    Transform purchaseButtonSub1MoveObject;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub2_Button")]
    UIEButtonForm purchaseButtonSub2;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub2_MoveObject")]
    Transform purchaseButtonSub2MoveObject;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub3_Button")]
    UIEButtonForm purchaseButtonSub3;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub3_MoveObject")]
    Transform purchaseButtonSub3MoveObject;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub4_Button")]
    UIEButtonForm purchaseButtonSub4;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub4_MoveObject")]
    Transform purchaseButtonSub4MoveObject;
    
    /// <summary>
    /// Count, price, sale and gem widgets for the single button; the Sub1 to Sub4 groups further
    /// down mirror them, one set per variant button with the same number.
    /// </summary>
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseCount_Label")]
    UILabel purchaseCountLabel;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchasePrice_Label")]
    UILabel purchasePriceLabel;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSalePrice_Label")]
    UILabel purchaseSalePriceLabel;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleLine_Sprite")]
    UISprite saleLineSprite;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleRate_Sprite")]
    UISprite saleRateSprite;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleRate_Label")]
    UILabel saleRateLabel;
    /// <summary>
    /// failedReasonLabel is shared by every button; each SetButtonWithItemInfo call hides it first,
    /// so in the four-button layout only the last call, the one for Sub1, decides whether it stays
    /// visible.
    /// </summary>
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "FailedReason_Label")]
    UILabel failedReasonLabel;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Gem_Sprite")]
    UISprite purchaseGemSprite;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseCountSub1_Label")]
    UILabel purchaseCountLabelSub1;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseCountSub2_Label")]
    UILabel purchaseCountLabelSub2;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseCountSub3_Label")]
    UILabel purchaseCountLabelSub3;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseCountSub4_Label")]
    UILabel purchaseCountLabelSub4;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchasePriceSub1_Label")]
    UILabel purchasePriceLabelSub1;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchasePriceSub2_Label")]
    UILabel purchasePriceLabelSub2;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchasePriceSub3_Label")]
    UILabel purchasePriceLabelSub3;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchasePriceSub4_Label")]
    UILabel purchasePriceLabelSub4;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSalePriceSub1_Label")]
    UILabel purchaseSalePriceLabelSub1;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSalePriceSub2_Label")]
    UILabel purchaseSalePriceLabelSub2;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSalePriceSub3_Label")]
    UILabel purchaseSalePriceLabelSub3;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSalePriceSub4_Label")]
    UILabel purchaseSalePriceLabelSub4;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleLineSub1_Sprite")]
    UISprite saleLineSpriteSub1;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleLineSub2_Sprite")]
    UISprite saleLineSpriteSub2;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleLineSub3_Sprite")]
    UISprite saleLineSpriteSub3;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleLineSub4_Sprite")]
    UISprite saleLineSpriteSub4;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Gem_Sub1_Sprite")]
    UISprite purchaseGemSpriteSub1;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Gem_Sub2_Sprite")]
    UISprite purchaseGemSpriteSub2;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Gem_Sub3_Sprite")]
    UISprite purchaseGemSpriteSub3;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Gem_Sub4_Sprite")]
    UISprite purchaseGemSpriteSub4;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleRateSub1_Sprite")]
    UISprite saleRateSpriteSub1;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleRateSub2_Sprite")]
    UISprite saleRateSpriteSub2;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleRateSub3_Sprite")]
    UISprite saleRateSpriteSub3;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleRateSub4_Sprite")]
    UISprite saleRateSpriteSub4;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleRateSub1_Label")]
    UILabel saleRateLabelSub1;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleRateSub2_Label")]
    UILabel saleRateLabelSub2;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleRateSub3_Label")]
    UILabel saleRateLabelSub3;
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "SaleRateSub4_Label")]
    UILabel saleRateLabelSub4;
    /// <summary>
    /// limitedEditionObject is shown only for entries whose isSale flag is set.
    /// </summary>
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "LimitedEdition")]
    GameObject limitedEditionObject;
    /// <summary>
    /// buffInfoObject and nanaBuffLabel show one line per buff effect of a costume; both are
    /// cleared for each known entry before a costume may fill them again.
    /// </summary>
    [Melvezo.SceneInjection("UIRoot", "PurchaseItemUI_Panel", "BuffInfo")]
    GameObject buffInfoObject;
    [Melvezo.SceneInjection("UIRoot/PurchaseItemUI_Panel/BuffInfo/Nana_Buff_Label")]
    UILabel nanaBuffLabel;
    
    /// <summary>
    /// shopItemInfo is the entry the panel was opened with, and lastShopItemInfo is the entry the
    /// pressed button stands for, which the online-check handler later buys.
    /// </summary>
    ShopItemInfo shopItemInfo;
    ShopItemInfo lastShopItemInfo;
    /// <summary>
    /// Variants of the opened entry returned by GetItemList; it is refilled only in the
    /// multi-button path of UpdateShopItemInfo, and PurchaseItem indexes into it for the Sub
    /// buttons.
    /// </summary>
    List<ShopItemInfo> shopItemInfoList = new List<ShopItemInfo>();

    /// <summary>
    /// Holds Sub1 to Sub4 in that order (index 0 is Sub1), as added in OnRegistered;
    /// ShowButtonWithItemCount walks it from the end.
    /// </summary>
    List<UIEButtonForm> buttonFormList = new List<UIEButtonForm>();

    /// <summary>
    /// Pooled effect sprite spawned over a premium costume; it is despawned and cleared when the
    /// layer is hidden.
    /// </summary>
    UISprite premiumEffect;
    /// <summary>
    /// Opaque black tint used for costumes missing from DictReadyonlyCostumeInfo, and opaque white,
    /// which leaves the texture's own colours unchanged.
    /// </summary>
    static readonly Color DARK_COSTUME_COLOR = Melvezo.ColorEx.FromInt(0, 0, 0, 255);
    static readonly Color WHITE_COLOR = Melvezo.ColorEx.FromInt(255, 255, 255, 255);


    /// <summary>
    /// Left-anchor offsets given to a price label by MoveButtonDescription: the HIDDEN value when
    /// no gem icon is shown, the SHOW value when one is.
    /// </summary>
    const int PURCHASE_TYPE_LABEL_LIMINT_HIDDEN = -60;
    const int PURCHASE_TYPE_LABEL_LIMINT_SHOW = 12;
    const int PURCHASE_TYPE_LABEL_SEPERATOR = 4;

    /// <summary>
    /// Dispatched by other screens to open this panel for one shop entry.
    /// </summary>
    public class RequestOpen : Melvezo.MessageBase
    {
        public ShopItemInfo shopItemInfo;
    }

    /// <summary>
    /// Dispatched once the closing tween has finished, whatever started the close.
    /// </summary>
    public class Closed : Melvezo.MessageBase
    {

    }

    /// <summary>
    /// Sent by RequestPurchaseCash after the store accepts a request; productId holds the opened
    /// entry's itemId.
    /// </summary>
    public class QueryPurchaseCash : Melvezo.MessageBase
    {
        public string productId;
        public string receipt;
        public string purchaseCurrency;
        public string purchaseUnit;
    }

    public class IsPurchaseItemPopup : Melvezo.MessageBase
    {
        public string message;
    }

    /// <summary>
    /// Dispatched after an IAP result whose store id maps to a known shop entry; productId carries
    /// that entry's itemId, not the store id.
    /// </summary>
    public class FinishPurchaseCashPopup : Melvezo.MessageBase
    {
        public bool success;
        public PurchaseCode purchaseCode;
        public string productId;
    }

    /// <summary>
    /// illegal is true only for a failure with error code -1, and message carries the item id from
    /// the result.
    /// </summary>
    public class FinishPurchaseItemPopup : Melvezo.MessageBase
    {
        public bool success;
        public bool illegal;
        public string message;
    }

    /// <summary>
    /// full is true only for a failed heart refill with error code -1.
    /// </summary>
    public class FinishPurchaseHeartPopup : Melvezo.MessageBase
    {
        public bool success;
        public bool full;
    }

    /// <summary>
    /// Dispatched when the online check before a purchase comes back with an error.
    /// </summary>
    public class CannotUseShopPopup : Melvezo.MessageBase
    {

    }

    /// <summary>
    /// Dispatched with the chosen entry before the online check starts.
    /// </summary>
    public class PurchaseButtonPressed : Melvezo.MessageBase
    {
        public ShopItemInfo shopItemInfo;
    }

    /// <summary>
    /// Sets the sliding panel up under the layer name used by the visibility handlers, then records
    /// the Sub buttons in the order ShowButtonWithItemCount depends on.
    /// </summary>
    public override void OnRegistered()
    {
        base.OnRegistered();

        InitSlidingPanel("PurchaseItemUI", windowObject, backgroundSprite, true);
        buttonFormList.Add(purchaseButtonSub1);
        buttonFormList.Add(purchaseButtonSub2);
        buttonFormList.Add(purchaseButtonSub3);
        buttonFormList.Add(purchaseButtonSub4);
    }

    /// <summary>
    /// The entry is stored before the layer is made visible, because showing the layer runs the
    /// Showed handler, which reads shopItemInfo right away.
    /// </summary>
    [Melvezo.Handler]
    void Handler_SelectStageUIController_OpenPurchaseItem(RequestOpen a)
    {
        shopItemInfo = a.shopItemInfo;
        Melvezo.UIELayerManager.SetVisible("PurchaseItemUI", true);
    }

    /// <summary>
    /// Fills every widget first, so the inner tween animates a panel that already shows the new
    /// entry.
    /// </summary>
    public void OpenPanelUI()
    {
        UpdateShopItemInfo();
        BeginPanelInnerTween(true, true);
    }

    /// <summary>
    /// When shown, this fills and opens the panel. When hidden, a costume entry's cached texture is
    /// released for this panel and its premium effect goes back to the pool. For costume entries
    /// imageKey must parse as an integer, or Convert.ToInt32 throws.
    /// </summary>
    [Melvezo.Handler("PurchaseItemUI")]
    void Handler_PurchaseItemUI_Layer_Enabled(Melvezo.UIELayerManager.Showed a)
    {
        if (a.isVisible)
        {
            OpenPanelUI();
        }
        else
        {
            if (shopItemInfo == null)
                return;

            if (shopItemInfo.type == "costume")
            {
                if (Model.Data.costumeTable.ContainsKey(Convert.ToInt32(shopItemInfo.imageKey)))
                {
                    string resourcePath = Model.Data.costumeTable[Convert.ToInt32(shopItemInfo.imageKey)].resourceName;
                    backgroundController.RemoveCachedCostume(resourcePath, panelName);
                }

                if (premiumEffect)
                {
                    Helper.DespawnPooledPrefabObject("UI", premiumEffect.gameObject);
                    premiumEffect = null;
                }
            }
        }
    }

    /// <summary>
    /// Escape and a click on the sliding background both go through ClosePanel, which supplies the
    /// handled result.
    /// </summary>
    [Melvezo.Handler(KeyCode.Escape, Melvezo.HandlerPriority.Early)]
    public override bool Handler_KeyPressed_Down_Escape(Melvezo.InputModule.KeyDowned a)
    {
        return ClosePanel();
    }

    [Melvezo.Handler("SlidingPanel/Background_Input", Melvezo.HandlerPriority.Early)]
    public bool Handler_Background_Input_Early(Melvezo.UIEEventDispatcher.Clicked a)
    {
        return ClosePanel();
    }

    [Melvezo.Handler("PurchaseItemUI_Panel/Purchase_Button")]
    void Handler_SelectItemUI_Panel_PurchaseButton(Melvezo.UIEEventDispatcher.Clicked a)
    {
        // Presses made while two or more fingers are down are ignored, so a multi-touch gesture
        // cannot start a purchase.
        if (Input.touchCount >= 2)
        {
            return;
        }

        // -1 selects the opened entry itself rather than an element of shopItemInfoList.
        PurchaseItem(-1);
        MasterAudio.PlaySound("ButtonPressed");
    }

    [Melvezo.Handler("PurchaseItemUI_Panel/PurchaseSub1_Button")]
    void Handler_PurchaseItemUI_Panel_PurchaseSub1Button(Melvezo.UIEEventDispatcher.Clicked a)
    {
        if (Input.touchCount >= 2)
        {
            return;
        }

        // The Sub buttons pass 0 to 3, which PurchaseItem maps onto shopItemInfoList by how many
        // variants exist.
        PurchaseItem(0);
        MasterAudio.PlaySound("ButtonPressed");
    }

    [Melvezo.Handler("PurchaseItemUI_Panel/PurchaseSub2_Button")]
    void Handler_PurchaseItemUI_Panel_PurchaseSub2Button(Melvezo.UIEEventDispatcher.Clicked a)
    {
        if (Input.touchCount >= 2)
        {
            return;
        }

        PurchaseItem(1);
        MasterAudio.PlaySound("ButtonPressed");
    }

    [Melvezo.Handler("PurchaseItemUI_Panel/PurchaseSub3_Button")]
    void Handler_PurchaseItemUI_Panel_PurchaseSub3Button(Melvezo.UIEEventDispatcher.Clicked a)
    {
        if (Input.touchCount >= 2)
        {
            return;
        }

        PurchaseItem(2);
        MasterAudio.PlaySound("ButtonPressed");
    }

    [Melvezo.Handler("PurchaseItemUI_Panel/PurchaseSub4_Button")]
    void Handler_PurchaseItemUI_Panel_PurchaseSub4Button(Melvezo.UIEEventDispatcher.Clicked a)
    {
        if (Input.touchCount >= 2)
        {
            return;
        }

        PurchaseItem(3);
        MasterAudio.PlaySound("ButtonPressed");
    }

    /// <summary>
    /// Starts the closing tween; OnFinishPanelOuterTween dispatches Closed once it finishes.
    /// </summary>
    [Melvezo.Handler("PurchaseItemUI_Panel/Exit_Button")]
    void Handler_PurchaseItemUI_Panel_ExitButton(Melvezo.UIEEventDispatcher.Clicked a)
    {
        MasterAudio.PlaySound("Popup_Closed");

        BeginPanelOuterTween(true);
    }

    /// <summary>
    /// Store results always hide the waiting indicator, and a success closes the panel before the
    /// store id is looked up. A result whose store id matches no shop entry dispatches nothing
    /// further.
    /// </summary>
    [Melvezo.Handler]
    void Handler_IAPController_Purchased(IAPController.Purchased a)
    {
        systemMessageController.ShowWaitingIndicator(false);

        if (a.purchase_succeed)
        {
            BeginPanelOuterTween(true);
        }

        var item = Model.ShopInfo.FindByStoreId(a.productId);
        if (item == null)
        {
            return;
        }

        FinishPurchaseCashPopup msg = new FinishPurchaseCashPopup();
        msg.success = a.purchase_succeed;
        msg.purchaseCode = a.result;
        msg.productId = item.itemId;

        Melvezo.GameSystem.Dispatch(msg);
    }

    /// <summary>
    /// Results from ParseController are split by isRefillHeart. Heart refills report a failure with
    /// error code -1 as full, and other items report it as illegal.
    /// </summary>
    [Melvezo.Handler]
    void Handler_ParseController_PurchasedItem(ParseController.ItemPurchased a)
    {
        systemMessageController.ShowWaitingIndicator(false);

        if (a.success)
        {
            BeginPanelOuterTween(true);
        }

        if (a.isRefillHeart)
        {
            FinishPurchaseHeartPopup msg = new FinishPurchaseHeartPopup();
            msg.success = a.success;
            msg.full = !a.success && a.errCode == -1;
            Melvezo.GameSystem.Dispatch(msg);
        }
        else
        {
            FinishPurchaseItemPopup msg = new FinishPurchaseItemPopup();
            msg.success = a.success;
            msg.illegal = !a.success && a.errCode == -1;
            msg.message = a.itemId;
            Melvezo.GameSystem.Dispatch(msg);
        }
    }

    [Melvezo.Handler]
    void Handler_IAPController_PurchaseResponse(IAPController.PurchaseResponse a)
    {
        // In the editor the receipt is forwarded at once with "-" as currency and unit, even when
        // the request did not succeed.
        if (Application.isEditor)
        {
            RequestPurchaseCash(a.receit, "-", "-");
            return;
        }

        // A refused store request ends the purchase here; only the waiting indicator is hidden.
        if (!a.purchase_request_ok)
        {
            systemMessageController.ShowWaitingIndicator(false);
            return;
        }

        // The currency and unit sent with the receipt are those of the item being bought.
        RequestPurchaseCash(a.receit, shopItemInfo.currency, shopItemInfo.price.ToString());
    }

    /// <summary>
    /// Runs the base close handling first, then tells listeners the panel is gone.
    /// </summary>
    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();

        Melvezo.GameSystem.Dispatch(new Closed());
    }

    /// <summary>
    /// Closes through the same tween as the exit button, but plays no sound.
    /// </summary>
    public void ForceClosePanel()
    {
        BeginPanelOuterTween(true);
    }

    /// <summary>
    /// One button is used when there is no entry, the player is not logged in, the entry has one or
    /// no variants, or its type is "cash". Otherwise up to four variants fill the Sub buttons from
    /// Sub4 backwards.
    /// </summary>
    void UpdateShopItemInfo()
    {
        SetPurchaseItemInfo(shopItemInfo);

        if (shopItemInfo == null || !loginController.IsLoggedIn)
        {
            ShowButtonWithItemCount(1);
            SetButtonWithItemInfo(shopItemInfo, false, purchaseButtonMoveObject, purchaseButton, purchaseCountLabel, purchasePriceLabel, purchaseGemSprite);
            SetSale(shopItemInfo, saleLineSprite, purchaseSalePriceLabel, purchasePriceLabel, saleRateSprite, saleRateLabel);
        }
        else
        {
            // Variants are the entries sharing the opened entry's type, purchase kind and
            // imageKey.
            shopItemInfoList = Model.ShopInfo.GetItemList(shopItemInfo.type, shopItemInfo.purchase, shopItemInfo.imageKey);
            int itemCount = shopItemInfoList.Count;
            if (itemCount <= 1 || shopItemInfo.type == "cash")
            {
                ShowButtonWithItemCount(1);
                SetButtonWithItemInfo(shopItemInfo, false, purchaseButtonMoveObject, purchaseButton, purchaseCountLabel, purchasePriceLabel, purchaseGemSprite);
                SetSale(shopItemInfo, saleLineSprite, purchaseSalePriceLabel, purchasePriceLabel, saleRateSprite, saleRateLabel);
            }
            else
            {
                ShowButtonWithItemCount(itemCount);
                // The last list element goes to Sub4, the one before it to Sub3, and so on. With 3
                // variants, list[2] fills Sub4, list[1] Sub3 and list[0] Sub2, while Sub1 receives
                // null. That matches both the buttons ShowButtonWithItemCount turns on and the
                // index PurchaseItem computes.
                SetButtonWithItemInfo(itemCount >= 1 ? shopItemInfoList[itemCount - 1] : null, true, purchaseButtonSub4MoveObject, purchaseButtonSub4, purchaseCountLabelSub4, purchasePriceLabelSub4, purchaseGemSpriteSub4);
                SetSale(itemCount >= 1 ? shopItemInfoList[itemCount - 1] : null, saleLineSpriteSub4, purchaseSalePriceLabelSub4, purchasePriceLabelSub4, saleRateSpriteSub4, saleRateLabelSub4);
                SetButtonWithItemInfo(itemCount >= 2 ? shopItemInfoList[itemCount - 2] : null, true, purchaseButtonSub3MoveObject, purchaseButtonSub3, purchaseCountLabelSub3, purchasePriceLabelSub3, purchaseGemSpriteSub3);
                SetSale(itemCount >= 2 ? shopItemInfoList[itemCount - 2] : null, saleLineSpriteSub3, purchaseSalePriceLabelSub3, purchasePriceLabelSub3, saleRateSpriteSub3, saleRateLabelSub3);
                SetButtonWithItemInfo(itemCount >= 3 ? shopItemInfoList[itemCount - 3] : null, true, purchaseButtonSub2MoveObject, purchaseButtonSub2, purchaseCountLabelSub2, purchasePriceLabelSub2, purchaseGemSpriteSub2);
                SetSale(itemCount >= 3 ? shopItemInfoList[itemCount - 3] : null, saleLineSpriteSub2, purchaseSalePriceLabelSub2, purchasePriceLabelSub2, saleRateSpriteSub2, saleRateLabelSub2);
                SetButtonWithItemInfo(itemCount >= 4 ? shopItemInfoList[itemCount - 4] : null, true, purchaseButtonSub1MoveObject, purchaseButtonSub1, purchaseCountLabelSub1, purchasePriceLabelSub1, purchaseGemSpriteSub1);
                SetSale(itemCount >= 4 ? shopItemInfoList[itemCount - 4] : null, saleLineSpriteSub1, purchaseSalePriceLabelSub1, purchasePriceLabelSub1, saleRateSpriteSub1, saleRateLabelSub1);
            }
        }
    }

    /// <summary>
    /// The product id comes from shopItemInfo, the opened entry, while currency and unit come from
    /// the caller.
    /// </summary>
    void RequestPurchaseCash(string receipt, string purchaseCurrency, string purchaseUnit)
    {
        QueryPurchaseCash msg = new QueryPurchaseCash();
        msg.productId = shopItemInfo.itemId;
        msg.receipt = receipt;
        msg.purchaseCurrency = purchaseCurrency;
        msg.purchaseUnit = purchaseUnit;
        Melvezo.GameSystem.Dispatch(msg);
    }

    /// <summary>
    /// A costume resource path is drawn in costumeTexture, and anything else is used as a sprite
    /// name in iconSprite. If the texture cannot be loaded, the method calls itself with "null" and
    /// isItem unchanged. That call falls into the sprite branch, so the recursion never goes deeper
    /// than one level.
    /// </summary>
    void SetSprite(bool isItem, string path)
    {
        if (path != "null" && !isItem)
        {
            iconSprite.gameObject.SetActive(false);
            costumeTexture.gameObject.SetActive(true);

            var texture = backgroundController.GetCostumeTexture(path, panelName);

            if (!texture)
            {
                SetSprite(isItem, "null");
                return;
            }

            costumeTexture.mainTexture = texture;
        }
        else
        {
            iconSprite.gameObject.SetActive(true);
            costumeTexture.gameObject.SetActive(false);

            iconSprite.spriteName = path;
            iconSprite.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Turns buttons on from Sub4 backwards. With itemCount 2, itr 0 turns on index 3 (Sub4), itr 1
    /// turns on index 2 (Sub3), and Sub2 and Sub1 are turned off. A count above four shows all
    /// four, and a count of one or less shows only the main button.
    /// </summary>
    void ShowButtonWithItemCount(int itemCount)
    {
        if (itemCount <= 1)
        {
            purchaseButton.gameObject.SetActive(true);
            purchaseButtonSub1.gameObject.SetActive(false);
            purchaseButtonSub2.gameObject.SetActive(false);
            purchaseButtonSub3.gameObject.SetActive(false);
            purchaseButtonSub4.gameObject.SetActive(false);
        }
        else
        {
            purchaseButton.gameObject.SetActive(false);

            int maxItemCount = buttonFormList.Count;
            for (int itr = 0; itr < maxItemCount; ++itr)
            {
                if (itr < itemCount)
                {
                    buttonFormList[maxItemCount - itr - 1].gameObject.SetActive(true);
                }
                else
                {
                    buttonFormList[maxItemCount - itr - 1].gameObject.SetActive(false);
                }

            }

        }
    }

    /// <summary>
    /// An entry that is null or missing from itemInfoMap gets localized placeholder texts and the
    /// "null" sprite. Otherwise the labels start from the entry's name and description, and the
    /// picture is chosen by type.
    /// </summary>
    void SetPurchaseItemInfo(ShopItemInfo shopItemInfo)
    {
        var shopInfoDictionary = Model.ShopInfo.itemInfoMap;

        if (shopItemInfo == null || !shopInfoDictionary.ContainsKey(shopItemInfo.itemId))
        {
            itemTitleLabel.text = Model.Localization.Format(2044347955);
            itemDescriptionLabel.text = Model.Localization.Format(1826107001);
            SetSprite(true, "null");
        }
        else
        {
            itemTitleLabel.text = shopItemInfo.name;
            itemDescriptionLabel.text = shopItemInfo.description;
            // The buff area is cleared first, so a costume without effects, or any other item,
            // does not keep the previous costume's buff lines.
            nanaBuffLabel.text = string.Empty;
            buffInfoObject.SetActive(false);

            if (shopItemInfo.type == "costume")
            {
                int costumeId = Convert.ToInt32(shopItemInfo.imageKey);

                if (Model.Data.costumeTable.ContainsKey(costumeId))
                {
                    Nana nana = Model.Data.costumeTable[costumeId];
                    string costumeName = nana.resourceName;
                    SetSprite(false, costumeName);

                    // The premium effect is parented to the costume texture and its transform is
                    // reset. Turning it off and on again makes its disable and enable callbacks
                    // run once more after it is repositioned.
                    if (nana.classType == CostumeClassType.Premium)
                    {
                        GameObject premiumEffectObject = Helper.SpawnPooledPrefabObject(
                            "UI", "Nana_Premium_Effect_Prefab", this.GetType().Name);
                        premiumEffectObject.transform.parent = costumeTexture.cachedTransform;
                        Helper.InitTransform(premiumEffectObject.transform);
                        premiumEffect = premiumEffectObject.GetComponent<UISprite>();
                        premiumEffect.MakePixelPerfect();
                        premiumEffect.gameObject.SetActive(false);
                        premiumEffect.gameObject.SetActive(true);
                    }

                    // A costume missing from DictReadyonlyCostumeInfo is tinted black, and its
                    // title and description are replaced with localized texts, the title formatted
                    // with the entry's name.
                    if (!Model.GameInfo.DictReadyonlyCostumeInfo.ContainsKey(costumeId))
                    {
                        costumeTexture.color = DARK_COSTUME_COLOR;
                        itemTitleLabel.text = Model.Localization.Format(168138963, this.shopItemInfo.name);
                        itemDescriptionLabel.text = Model.Localization.Format(1068180574);
                    }
                    else
                    {
                        costumeTexture.color = WHITE_COLOR;
                    }

                    // Builds one description line for each effect, passing the parameter at the
                    // same index to that effect's GetDescription.
                    if (Model.Data.HasEffect(costumeId))
                    {
                        StringBuilder buff = new StringBuilder();

                        // effectParams is indexed in step with effects, so it needs at
                        // least as many entries.
                        for (int k = 0; k < nana.effects.Length; ++k)
                        {
                            var type = nana.effects[k];
                            var value = nana.effectParams[k];
                            var effect = BuffEffect.Get(type);

                            buff.AppendLine(effect.GetDescription(value));
                        }

                        nanaBuffLabel.text = buff.ToString();
                        buffInfoObject.SetActive(true);
                    }
                }
            }
            else if (HaveSpriteName(iconSprite, shopItemInfo.imageKey))
            {
                SetSprite(true, shopItemInfo.imageKey);
            }
            else
            {
                SetSprite(true, "null");
            }

            if (shopItemInfo.isSale)
            {
                limitedEditionObject.SetActive(true);
            }
            else
            {
                limitedEditionObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Checks the atlas of the given sprite, so the result applies only to sprites drawn from that
    /// same atlas.
    /// </summary>
    bool HaveSpriteName(UISprite sprite, string spriteName)
    {
        if (sprite.atlas.GetSprite(spriteName) == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The button starts enabled (isTurnOff true) and is switched off for an unknown entry, a
    /// logged-out player, or a costume that cannot be bought. The last of these still fills in the
    /// count and price. Whether the gem icon shows depends on the opened entry's purchase kind, not
    /// on the entry passed in.
    /// </summary>
    void SetButtonWithItemInfo(ShopItemInfo shopItemInfo, bool isMulti, Transform buttonMoveObject, UIEButtonForm button, UILabel purchaseCount, UILabel purchayePrice, UISprite purchaseGemSprite)
    {
        failedReasonLabel.gameObject.SetActive(false);
        purchaseGemSprite.gameObject.SetActive(false);

        bool isCash = false;

        button.isTurnOff = true;

        // Unknown entries and logged-out players get an empty count and price plus a reason text,
        // and are laid out as if no gem were shown.
        if (shopItemInfo == null || !Model.ShopInfo.itemInfoMap.ContainsKey(shopItemInfo.itemId))
        {
            button.isTurnOff = false;

            failedReasonLabel.gameObject.SetActive(true);
            failedReasonLabel.text = Model.Localization.Format(4170508130);
            purchaseCount.text = string.Empty;
            purchayePrice.text = string.Empty;
            MoveButtonDescription(buttonMoveObject, purchaseCount, purchayePrice, null);
            return;
        }

        if (!loginController.IsLoggedIn)
        {
            button.isTurnOff = false;

            failedReasonLabel.gameObject.SetActive(true);
            failedReasonLabel.text = Model.Localization.Format(708657833);
            purchaseCount.text = string.Empty;
            purchayePrice.text = string.Empty;
            MoveButtonDescription(buttonMoveObject, purchaseCount, purchayePrice, null);
            return;
        }

        if (shopItemInfo.type == "costume")
        {
            int costumeId = Convert.ToInt32(shopItemInfo.imageKey);

            // A costume missing from Model.GameInfo.DictReadyonlyCostumeInfo cannot be bought, and the same
            // condition darkens its picture in SetPurchaseItemInfo.
            if (!Model.GameInfo.DictReadyonlyCostumeInfo.ContainsKey(costumeId))
            {
                button.isTurnOff = false;
            }
        }

        if (this.shopItemInfo.purchase == "cash")
        {
            purchaseGemSprite.gameObject.SetActive(true);
            isCash = true;
        }

        string currencyStringUnicode;
        string unitStingUnicode;
        GetPurchaseCurrencyAndUnit(out currencyStringUnicode, out unitStingUnicode);

        // A permit's listed price is replaced by GetPermitPrice for NextStage - 1.
        float currentPrice = shopItemInfo.price;
        if (shopItemInfo.type == "permit")
        {
            // A permit's price depends on the gate it opens: the one before the next stage.
            currentPrice = Model.ShopInfo.GetPermitPrice(Model.GameInfo.NextStage - 1);
        }

        // "n0" groups thousands and drops decimals, so 1500 prints as "1,500" in a culture with
        // comma grouping. A price whose text contains ".99", such as 4.99, keeps its digits as
        // "4.99", because "n0" would round it to "5".
        string format = "{0}{1:n0}{2}";
        if (currentPrice.ToString().Contains(".99"))
        {
            format = "{0}{1}{2}";
        }

        // Types containing "unlimit" show a localized count text. A bundleCount of zero or less
        // shows no count, and any other bundleCount is formatted into the count text. All three
        // cases format the price the same way.
        if (shopItemInfo.type.Contains("unlimit"))
        {
            purchaseCount.text = Model.Localization.Format(2410977946);
            purchayePrice.text = string.Format(format, currencyStringUnicode, currentPrice, unitStingUnicode);
        }
        else if (shopItemInfo.bundleCount <= 0)
        {
            purchaseCount.text = string.Empty;
            purchayePrice.text = string.Format(format, currencyStringUnicode, currentPrice, unitStingUnicode);
        }
        else
        {
            purchaseCount.text = Model.Localization.Format(2102645470, shopItemInfo.bundleCount);
            purchayePrice.text = string.Format(format, currencyStringUnicode, currentPrice, unitStingUnicode);
        }

        // Only cash entries pass the gem sprite, so its width is taken into account when the
        // button contents are centred.
        if (isCash)
        {
            MoveButtonDescription(buttonMoveObject, purchaseCount, purchayePrice, purchaseGemSprite);
        }
        else
        {
            MoveButtonDescription(buttonMoveObject, purchaseCount, purchayePrice, null);
        }

    }

    /// <summary>
    /// A null entry leaves this button's sale widgets as they were. For an entry on sale, the label
    /// gets prevPrice and the rate gets salePerecnt, and the format is chosen by whether the
    /// current price prints with ".99".
    /// </summary>
    void SetSale(ShopItemInfo shopItemInfo, UISprite saleLineSprite, UILabel salePriceLabel, UILabel purchasePriceLabel, UISprite saleRateSprite, UILabel saleRateLabel)
    {
        if (shopItemInfo == null)
        {
            return;
        }

        bool isSale = shopItemInfo.isSale;

        if (isSale)
        {
            string format = "{0:n0}{1}";
            string currencyStringUnicode = null;
            string unitStingUnicode = null;
            string itemPrice = shopItemInfo.price.ToString();

            if (itemPrice.Contains(".99"))
            {
                format = "{0}{1}";
            }

            GetPurchaseCurrencyAndUnit(out currencyStringUnicode, out unitStingUnicode);

            float current = shopItemInfo.prevPrice;
            int rate = shopItemInfo.salePerecnt;

            // For a permit whose next price is 0, the sale label shows the entry's own price and
            // the rate becomes 100.
            if (shopItemInfo.type == "permit")
            {
                int nextPrice = Model.ShopInfo.GetPermitPrice(Model.GameInfo.NextStage - 1);
                if (nextPrice == 0)
                {
                    current = shopItemInfo.price;
                    rate = 100;
                }
            }

            salePriceLabel.text = string.Format(format, currencyStringUnicode, current);
            saleRateLabel.text = string.Format("{0}%", rate);

            // The sale label's left anchor is copied from the price label and moved left by half
            // their width difference, which lines up their centres. With a sale label 80 wide and
            // a price label 60 wide it moves 10 to the left.
            salePriceLabel.leftAnchor.absolute = purchasePriceLabel.leftAnchor.absolute;
            salePriceLabel.leftAnchor.absolute -= (int)(salePriceLabel.localSize.x / 2 - purchasePriceLabel.localSize.x / 2);
            // Both labels are re-anchored before the sale label's position is read, so the strike
            // line is measured against the new layout.
            purchasePriceLabel.ResetAnchors();
            purchasePriceLabel.UpdateAnchors();
            salePriceLabel.ResetAnchors();
            salePriceLabel.UpdateAnchors();
            // The strike line is 10 wider than the sale label and starts 5 to the left of the
            // label's position.
            saleLineSprite.width = (int)(salePriceLabel.localSize.x + 10);
            Vector3 position = saleLineSprite.cachedTransform.localPosition;
            position.x = salePriceLabel.cachedTransform.localPosition.x - 5;
            saleLineSprite.cachedTransform.localPosition = position;
        }

        // Runs for both cases, so an entry not on sale hides all four sale widgets.
        saleLineSprite.gameObject.SetActive(isSale);
        salePriceLabel.gameObject.SetActive(isSale);
        saleRateSprite.gameObject.SetActive(isSale);
        saleRateLabel.gameObject.SetActive(isSale);
    }

    /// <summary>
    /// The move object is shifted by half the difference between the count and price label sizes,
    /// less the gem width when a gem shows. With a count of 100x30 and a price of 60x30 and no gem
    /// it moves to (20, 0); with a gem 24 wide it moves to (8, 0).
    /// </summary>
    void MoveButtonDescription(Transform buttonMoveObject, UILabel purchaseCount, UILabel purchasePrice, UISprite purchaseGemSprite)
    {
        Vector2 move = purchaseCount.localSize - purchasePrice.localSize;
        if (purchaseGemSprite)
        {
            move.x -= purchaseGemSprite.width;
            purchasePrice.leftAnchor.absolute = PURCHASE_TYPE_LABEL_LIMINT_SHOW;
        }
        else
        {
            purchasePrice.leftAnchor.absolute = PURCHASE_TYPE_LABEL_LIMINT_HIDDEN;
        }
        purchasePrice.ResetAnchors();
        purchasePrice.UpdateAnchors();

        buttonMoveObject.localPosition = move / 2;
    }

    /// <summary>
    /// A logged-out player gets the NotLoggedIn popup, and neither the waiting indicator nor the
    /// online check is started.
    /// </summary>
    void PurchaseItem(int type)
    {
        if (!loginController.IsLoggedIn)
        {
            PopupController.NotLoggedIn msg = new PopupController.NotLoggedIn();
            Melvezo.GameSystem.Dispatch(msg);
            return;
        }

        systemMessageController.ShowWaitingIndicator(true);

        // Sub indexes are shifted by the number of empty slots: with 3 variants, Sub2 (1) maps to
        // list[0] and Sub4 (3) to list[2], matching how UpdateShopItemInfo filled the buttons.
        if (type < 0)
            lastShopItemInfo = shopItemInfo;
        else
        {
            int itemCount = shopItemInfoList.Count;
            lastShopItemInfo = shopItemInfoList[type - (4 - itemCount)];
        }

        PurchaseButtonPressed message = new PurchaseButtonPressed();
        message.shopItemInfo = lastShopItemInfo;
        Melvezo.GameSystem.Dispatch(message);

        // Purchases go through only after the online check. The response reaches
        // Handler_ParseController_PreparePurchaseChecked because of the "PurchaseItemUI" response
        // id set on the next line, which matches that handler's filter.
        Cloud.Call call = Cloud.IsOnline.CallAsync();
        call.Response.ResponseMessageId = "PurchaseItemUI";
    }

    /// <summary>
    /// Uses the opened entry's purchase kind. Mileage gets an empty prefix and a localized unit
    /// suffix, and cash gets neither. Every other kind gets the localized currency string as a
    /// prefix and no unit.
    /// </summary>
    void GetPurchaseCurrencyAndUnit(out string currencyStringUnicode, out string unitStingUnicode)
    {
        if (shopItemInfo.purchase == "mileage")
        {
            currencyStringUnicode = string.Empty;
            unitStingUnicode = Model.Localization.Format(2331905640);
        }
        else if (shopItemInfo.purchase == "cash")
        {
            currencyStringUnicode = string.Empty;
            unitStingUnicode = string.Empty;
        }
        else // Gem인 경우
        {
            currencyStringUnicode = Model.Localization.CurrencyString; // Gem 기호
            unitStingUnicode = string.Empty;
        }
    }

    /// <summary>
    /// Receives only responses tagged "PurchaseItemUI", as set in PurchaseItem. An error ends the
    /// purchase with the CannotUseShopPopup message and hides the waiting indicator.
    /// </summary>
    [Melvezo.Handler("PurchaseItemUI")]
    void Handler_ParseController_PreparePurchaseChecked(Cloud.IsOnline.Response a)
    {
        if (!a.hasNoError)
        {
            CannotUseShopPopup caution = new CannotUseShopPopup();
            Melvezo.GameSystem.Dispatch(caution);
            systemMessageController.ShowWaitingIndicator(false);
            return;
        }

        if (!Melvezo.StringExtMethod.IsNullOrEmpty(lastShopItemInfo.storeId))
        {
            // On an Android device IAPController has bought the entry from PurchaseButtonPressed, and
            // the store's answer hides the waiting indicator that PurchaseItem turned on.
            if (Application.isEditor == false && LocaleConfig.IsAndroidBuild)
            {
                Debug.LogError("Don't call this method from Android!! It's bug.");
                return;
            }

            // Entries with a store id are bought through IAPController; its PurchaseResponse and
            // Purchased messages come back to the handlers above.
            IAPController.PurchaseRequest iap = new IAPController.PurchaseRequest();
            iap.item_code = lastShopItemInfo.storeId;
            Melvezo.GameSystem.Dispatch(iap);
            return;
        }

        // Entries without a store id are bought by item id through the cloud call.
        Cloud.PurchaseItem.CallAsync(lastShopItemInfo.itemId);
        return;
    }
}
