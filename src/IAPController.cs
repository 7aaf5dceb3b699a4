/*
 * Drives the in-app purchase flow through dispatched messages and a single store backend.
 * RequestInit hands the product list to the backend, and a failed Initialized schedules the same
 * request again after a delay. A purchase starts from PurchaseRequest or the purchase button, and
 * ParseController's CashPurchased result is passed back to the backend, which consumes the
 * purchase and reports Purchased. In the editor, requests get canned success messages instead of
 * reaching the store.
 */
using System.Collections.Generic;

using UnityEngine;

using Melvezo;

/// <summary>
/// 결제와 관련된 통신을 담당하는 클래스
/// </summary>
public class IAPController : Module
{
    /// <summary>
    /// Delay passed to ReserveDispatch before an init request is retried.
    /// </summary>
    private const float    good_resendible_time = 60;

    private bool _is_initialized;

    /// <summary>
    /// Kept so that a retried RequestInit sends the same product list.
    /// </summary>
    private List<string>   _valid_productIds;


    // Android
	IAPBase _iab = new IAP_Google();
	
    
	public IAPController()
	{
		;
	}

    //-------------------------------------------
    // Messages
    //-------------------------------------------
    public class RequestInit : MessageBase
    {
        public List<string> all_product_codes;
    }

    public class Initialized : MessageBase
    {
        public bool is_succeededd;
    }

    public class PurchaseRequest : MessageBase
    {
        public string   item_code;
    }

    public class PurchaseResponse : MessageBase
    {
        public bool     purchase_request_ok;
        public string   product_id;
        public string   signature;
        public string   receit;
    }

    public class Purchased : MessageBase
    {
        public bool             purchase_succeed;
        public PurchaseCode     result;
        public string           productId;
        public string           signature;
    }


    [Melvezo.Handler]
    public void Handler_InitIAP(RequestInit msg)
    {
        // Requests after a successful init are ignored; a retry after a failure gets through
        // because the flag is still false.
        if (this._is_initialized == true)
            return;

        this._valid_productIds = msg.all_product_codes;
        this._iab.Init(msg.all_product_codes);
    }

    [Melvezo.Handler]
    public void Handler_Initialized(Initialized msg)
    {
        this._is_initialized = msg.is_succeededd;

        if (this._is_initialized == false)
        {
            // 다시 초기화 요청한다. timeout 사용함
            GameSystem.ReserveDispatch(good_resendible_time, new RequestInit { all_product_codes = this._valid_productIds });
        }
    }

    [Handler]
    public void Handler_PurchaseRequest(PurchaseRequest msg)
    {
        if (Application.isEditor == true)
        {
            // The editor response carries no signature or receipt.
            PurchaseResponse editorResponse = new PurchaseResponse
            {
                purchase_request_ok = true,
                product_id = msg.item_code
            };

            GameSystem.Dispatch(editorResponse);

            return;
        }

        //=========================
        // Android
        //=========================      
        _iab.Purchase(msg.item_code);
    }

    [Handler]
    public void Handler_PurchaseItemUIController_PurchaseButtonPressed(PurchaseItemUIController.PurchaseButtonPressed msg)
    {
        // On the Android device build the purchase popup's store entry is bought here (the editor's goes by PurchaseRequest).
        if (Application.isEditor == false && LocaleConfig.IsAndroidBuild && !StringExtMethod.IsNullOrEmpty(msg.shopItemInfo.storeId))
            _iab.Purchase(msg.shopItemInfo.storeId);
    }
    



    [Melvezo.Handler]
    public void Handler_ParseController_CashPurchased(ParseController.CashPurchased msg)
    {
        // The editor reports success with no result code or product id.
        if( Application.isEditor == true)
        {
            GameSystem.Dispatch(new Purchased { purchase_succeed = true});
            return;
        }
        //=========================
        // Android
        //=========================
        // The store layer takes the purchase's product (store) id, as it consumes and reports by it.
        var item = WaterToss.Model.ShopInfo.FindByItemId(msg.itemId);
        // Falls back to the raw item id when the shop has no entry for it.
        _iab.Purchased(msg.success, msg.errCode, item != null ? item.storeId : msg.itemId);                      
    }
}
