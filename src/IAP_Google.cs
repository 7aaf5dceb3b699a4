// IAP_Google.cs

using System.Collections.Generic;

using UnityEngine;

using Melvezo;

using WaterToss;


public class IAP_Google : IAPBase
{
	/// <summary>
	/// Matched by PurchaseFailedEvent against the text after the first ':' in the store's error;
	/// both cancel values are handled the same way.
	/// </summary>
	public enum GoogleErrorCode
	{
		OK = 0,
		USER_CANCELLED = 1,
		USER_CANCELLED_2 = -1005,
		BILLING_UNAVAILABLE = 3,
		ITEM_UNAVAILABLE = 4,
		DEVELOPER_ERROR = 5,
		ERROR = 6,
		ALREADY_OWNED = 7,
		ITEM_NOT_OWNED = 8
	}


	/// <summary>
	/// Product list queried once the store reports billing support; it is set only after
	/// GoogleIAB.init returns without an exception.
	/// </summary>
	private string[] _all_codes;
	/// <summary>
	/// Prevents subscribing the handlers twice when Init runs again after a retried initialization.
	/// </summary>
	private bool _IsRegisterEvent = false;

	public IAP_Google()
    {
        ;
    }
	


	/// <summary>
	/// Handlers are subscribed before GoogleIAB.init so that the billing and inventory events reach
	/// them; the chain ends when an inventory handler sends Initialized.
	/// </summary>
	public override void	Init( List<string> all_product_codes )
	{
		base.Init(all_product_codes);

		#region Register IAB Event 
		RegisterEvents();
		#endregion
		
		GoogleIAB.enableLogging(false); // 캐쉬결재와 관련된 로그를 shouldShow에 따라 출력할지를 결정한다. 
        try
        {			
            GoogleIAB.init(LocaleConfig.GooglePublicKey); // 최초 1회만 호출하면 된다. 구글개발자어드민 API 라이센스 키를 넣어 준다.
        }
        catch (AndroidJavaException e)
        {
            // AndroidJavaException 예외는 마켓 계산 시스템에 에러를 일으켜 마켓계산이 안되는 경우를 만드므로,
            // 이 예외에 대해서만은 예외처리한다.
            UnregisterEvents();

            // 예외 처리
            UnityEngine.Debug.Log(e.ToString());

            //이 기능으로 예외를 보고한다.
            ParseController.ReportCase("AndroidJavaException: java.lang.NullPointerExceptionin IAP_Google.Init()");
            // A failed Initialized makes IAPController schedule another init, and that init
            // re-registers the handlers removed above.
            GameSystem.Dispatch(new IAPController.Initialized { is_succeededd = false });
            return;
        }

        _all_codes = all_product_codes.ToArray();
	}

	/// <summary>
	/// The product id is stored first, because the failure and consume-failure events receive only
	/// an error string.
	/// </summary>
	public override void	Purchase( string item_code )
	{
		base.Purchase(item_code);

		GoogleIAB.purchaseProduct(item_code);	
	}
  

	/// <summary>
	/// Consumes after a success or a duplicate receipt (-1); other failures were already reported
	/// by the base class. With errCode -1, for example, code becomes DuplicateReceipt, the product
	/// is consumed, and ConsumePurchaseSucceededEvent then sends Purchased with purchase_succeed
	/// true.
	/// </summary>
	public override void	Purchased( bool _succeeded, int _playerfabError, string _receipt )
	{
		base.Purchased (_succeeded, _playerfabError, _receipt);
		
		if(_succeeded == false && _playerfabError != -1)
			return;
		
        GoogleIAB.consumeProduct(_receipt);		
    }



	// functions to process events
	private void BillingSupportedEvent()
	{
        // Billing support leads to an inventory query; the query's result, not this event, reports
        // initialization.
        GoogleIAB.queryInventory( _all_codes );
    }
	
	private void BillingNotSupportedEvent( string error )
	{
		Debug.LogError("IAP_Google.BillingNotSupportedEvent(): " + error);
		// An Initialized failure makes IAPController retry initialization later.
		GameSystem.MessageQueue.Enqueue(new IAPController.Initialized { is_succeededd = false }, null, null);
    }
	
	private void QueryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
        GameSystem.MessageQueue.Enqueue(new IAPController.Initialized { is_succeededd = true }, null, null);
    }
	
	private void QueryInventoryFailedEvent( string error )
	{
		Debug.LogError("IAP_Google.QueryInventoryFailedEvent(): " + error);
        GameSystem.MessageQueue.Enqueue(new IAPController.Initialized { is_succeededd = false }, null, null);
	}
	
	private void PurchaseCompleteAwaitingVerificationEvent( string purchaseData, string dataSignature )
	{

	}
	
	private void PurchaseSucceededEvent( GooglePurchase purchase )
	{
        // The receipt is recorded and saved before PurchaseResponse goes out, so it stays
        // available until the purchase is consumed.
        Model.IAPInfo.AddIAPRecord( purchase.productId, purchase.originalJson, purchase.signature );
        Model.Storage.Save();

        GameSystem.Dispatch(new IAPController.PurchaseResponse { purchase_request_ok = true, product_id = purchase.productId, signature = purchase.signature, receit = purchase.originalJson });
    }
	
	private void PurchaseFailedEvent( string error )
	{
        // The second ':'-separated piece is parsed by name or number, e.g. "x:7" gives
        // ALREADY_OWNED, and a number not in the enum falls to the default case.
        string[] s = error.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries );
        GoogleErrorCode errorCode = (GoogleErrorCode)System.Enum.Parse( typeof(GoogleErrorCode), s[1] );

        switch ( errorCode )
        {
            case GoogleErrorCode.USER_CANCELLED_2:
            case GoogleErrorCode.USER_CANCELLED:
                {
                    // A cancelled purchase that has a stored receipt for the same product is
                    // replayed as a successful PurchaseResponse; without one, it is reported as
                    // failed.
                    IAPInfo.IAPRecord _iap_record = Model.IAPInfo.IAPRecords.Find(x => x.productId == _purchase_id);
                    if( _iap_record != null )
                    {
                        GameSystem.Dispatch(new IAPController.PurchaseResponse { purchase_request_ok = true, product_id = _iap_record.productId, signature = _iap_record.signature, receit = _iap_record.originalJson });
                    }
                    else
                    {
                        code = PurchaseCode.Failed;
                        GameSystem.Dispatch(new IAPController.Purchased { result = PurchaseCode.Failed, productId = _purchase_id });
                    }
                    
                    break;
                }
           
            case GoogleErrorCode.ALREADY_OWNED:
                {
                    // An owned product with a stored receipt is replayed as a success; otherwise
                    // it is consumed with code Failed, so the consume event reports Purchased with
                    // purchase_succeed false.
                    IAPInfo.IAPRecord _iap_record = Model.IAPInfo.IAPRecords.Find(x => x.productId == _purchase_id);
                    if (_iap_record != null)
                    {
                        code = PurchaseCode.Success;
                        GameSystem.Dispatch(new IAPController.PurchaseResponse { purchase_request_ok = true, product_id = _iap_record.productId, signature = _iap_record.signature, receit = _iap_record.originalJson });
                    }
                    else
                    {
                        code = PurchaseCode.Failed;
                        // 이미 구매한 상품입니다. 재시도가 성공하면 received 영수증을 재검증합니다.
                        GoogleIAB.consumeProduct(_purchase_id);
                    }
                    break;
                }
            default:
                {
                    code = PurchaseCode.Failed;
                    GameSystem.Dispatch(new IAPController.Purchased { result = PurchaseCode.Failed, productId = _purchase_id });
                    break;
                }
        }
	}
	
	private void ConsumePurchaseSucceededEvent( GooglePurchase productInfo )
	{
        GooglePurchase _copied_productInfo = productInfo;
        // The signature is read before the record is removed, since removal drops the only copy;
        // it is empty when no record exists.
        IAPInfo.IAPRecord _iap_record = Model.IAPInfo.IAPRecords.Find(x => x.productId == _copied_productInfo.productId);
        string _signature = (_iap_record != null) ? _iap_record.signature : string.Empty;

        Model.IAPInfo.RemoveIAPRecord(productInfo.productId);
        Model.Storage.Save();

        // The result reuses code from the last Purchased call or failure handler; Success and
        // DuplicateReceipt both count as succeeded.
        GameSystem.Dispatch(new IAPController.Purchased { purchase_succeed = (code == PurchaseCode.Success || code == PurchaseCode.DuplicateReceipt), result = code, productId = _copied_productInfo.productId, signature = _signature });
    }
	
	private void ConsumePurchaseFailedEvent( string error )
	{
        // A failed consume leaves the stored record in place and reports PurchaseError.
        GameSystem.Dispatch(new IAPController.Purchased { result = PurchaseCode.PurchaseError, productId = _purchase_id });
    }
	

	#region internal methods
	private void RegisterEvents()
	{
		if (_IsRegisterEvent == true)
		{
			return;
		}

		GoogleIABManager.billingSupportedEvent			        += BillingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent			    += BillingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent	    += QueryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent		    += QueryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += PurchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent			    += PurchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent				        += PurchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent          += ConsumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent	            += ConsumePurchaseFailedEvent;        

		_IsRegisterEvent = true;
	}

	/// <summary>
	/// Called when GoogleIAB.init throws, so the next Init subscribes again from scratch.
	/// </summary>
	private void UnregisterEvents()
	{
		if (_IsRegisterEvent == false)
		{
			return;
		}

		GoogleIABManager.billingSupportedEvent			        -= BillingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent			    -= BillingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent           -= QueryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent			    -= QueryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent	-= PurchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent			    -= PurchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent				         -= PurchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent		    -= ConsumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent		        -= ConsumePurchaseFailedEvent;		


		_IsRegisterEvent = false;
	}
	
	#endregion
}
