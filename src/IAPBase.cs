// IAPBase.cs

using System.Collections.Generic;
using UnityEngine;

using Melvezo;

using WaterToss;


public abstract class IAPBase
{
	/// <summary>
	/// Result of the last Purchased call, read by IAP_Google when consumption completes.
	/// </summary>
	protected PurchaseCode code;

    /// <summary>
    /// Item code of the latest Purchase call.
    /// </summary>
    protected string _purchase_id;


	protected IAPBase()
    {
        ;
    }
	
	/// <summary>
	/// In the editor, initialization reports success at once.
	/// </summary>
	public virtual void	Init( List<string> all_product_codes )
	{
        if (Application.isEditor == true)
        {
            GameSystem.Dispatch(new IAPController.Initialized() { is_succeededd = true });
        }
	}
	
	public virtual void	Purchase( string item_code)
	{
        _purchase_id = item_code;
    }

    /// <summary>
    /// Error -1 only records DuplicateReceipt and dispatches nothing, so the subclass can still
    /// consume; -2 and any other failure dispatch a failed Purchased immediately.
    /// </summary>
    public virtual void	Purchased( bool _succeeded, int _playerfabError, string _receipt )
	{
		if(_succeeded == false)
		{
			// 중복영수증, 검증완료영수증에 대해서는 정상 처리하여야 한다.
			if(_playerfabError == -1)
			{
				code = PurchaseCode.DuplicateReceipt;
				return;
			}

			if(_playerfabError == -2)
			{
                code = PurchaseCode.Failed;
                GameSystem.Dispatch(new IAPController.Purchased { result = PurchaseCode.Failed, productId = _receipt });
                return;
			}
			
			code = PurchaseCode.PurchaseError;
            GameSystem.Dispatch(new IAPController.Purchased { result = PurchaseCode.PurchaseError, productId = _receipt });
			return;
		}
		
		code = PurchaseCode.Success;
	}
}
