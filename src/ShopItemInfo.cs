/*
 * Holds one shop product's catalogue fields. From fills them from a Parse object and then calls
 * UpdateSale, which derives the sale discount percentage from the current and previous prices.
 */
using UnityEngine;
using Melvezo;
using Parse;

public class ShopItemInfo
{
	public string	itemId;
	public string	name;
	public string	description;
	public string	storeId;

	public string	purchase;
	public float	price;
	public float	prevPrice;
	public string	currency;

	public string	type;
	public int		bundleCount;
	public bool		unique;
	public int		sortIndex;
	public int		category;
	private string	_imageKey;
	public System.DateTime	saleBegin;
	public System.DateTime saleEnd;
	public int		salePerecnt;


	public ShopItemInfo()
	{
	}

	public string	imageKey
	{
		// Unset keys read back as the literal string "null", so a caller filtering by image key
		// must pass "null" to match items that have no image.
		get { return this._imageKey ?? "null"; }
		set { this._imageKey = value;}
	}

	public bool	isSale
	{
		// A saleBegin left at default(DateTime), which equals MinValue, means no sale window was
		// set.
		get { return this.saleBegin != System.DateTime.MinValue; }
	}

	public bool	isEventSale
	{
		get { return this.salePerecnt > 0; }
	}

	public static ShopItemInfo From(ParseObject pObj)
	{
		ShopItemInfo info = new ShopItemInfo();
		info.itemId			= pObj.GetOrDefault<string>("Id");
		info.name			= ParseController.LocaleText(pObj, "Name");
		info.description	= ParseController.LocaleText(pObj, "Description");
		info.storeId		= pObj.GetOrDefault<string>("StoreId");
		info.purchase		= pObj.GetOrDefault<string>("Purchase");
		info.price			= pObj.GetOrDefault<float>("Price");
		info.prevPrice		= pObj.GetOrDefault<float>("PrevPrice");
		info.currency		= pObj.GetOrDefault<string>("Currency");
		info.type			= pObj.GetOrDefault<string>("Type");
		info.bundleCount	= pObj.GetOrDefault<int>("AddCount");
		info.unique			= pObj.GetOrDefault<bool>("Unique");
		info.sortIndex		= pObj.GetOrDefault<int>("SortIndex");
		info.category		= pObj.GetOrDefault<int>("Category");
		info.imageKey		= pObj.GetOrDefault<string>("ImageKey");
		info.saleBegin		= pObj.GetOrDefault<System.DateTime>("SaleBegin");
		info.saleEnd		= pObj.GetOrDefault<System.DateTime>("SaleEnd");

		info.UpdateSale();
		return info;
	}

	public void UpdateSale()
	{
		// The price must differ from a positive prevPrice by more than 0.0001. For example, price
		// 3 and prevPrice 4 give round((1 - 0.75) * 100) = 25 percent, while equal prices or a
		// zero prevPrice give 0.
		if (this.prevPrice > 0 && System.Math.Abs(this.price - this.prevPrice) > 0.0001) {
			this.salePerecnt = Mathf.RoundToInt((1f - this.price / this.prevPrice) * 100f);
		}
		else {
			this.salePerecnt = 0;
		}
	}
} // ~ShopItemInfo
