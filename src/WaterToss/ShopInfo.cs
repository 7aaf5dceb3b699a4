/*
 * Keeps the shop catalogue as a map from item id to ShopItemInfo. The map is filled either from
 * Parse results by SetShopInfoFromParse or from the local JSON cache by Deserialize, and Serialize
 * writes it back. The read-side members filter and sort the map by category, type, purchase method
 * or image key, and find single items by id, store id or type. Loading from Parse clears the map
 * and keeps only items usable on the Google store; outside the KR locale it also asks the IAP
 * controller to initialise with their store ids.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using Parse;
using Newtonsoft.Json;

namespace WaterToss
{
	public class ShopInfo
	{
		public const string GOOGLE_STORE = "google";
		public const string APPLE_STORE = "apple";

		public const string PURCHASE_CASH = "cash";
		public const string PURCHASE_MILEAGE = "mileage";

		public const int CATEGORY_PACKAGE = 0;
		public const int CATEGORY_CASH = 1;
		public const int CATEGORY_MILEAGE = 2;

		public const string ITEM_UNLIMITED_TICKET = "unlimit";
		public const string ITEM_TICKET = "permit";


		/// <summary>
		/// Keyed by itemId in both fill paths; lookups by any other field scan every entry.
		/// </summary>
		public Dictionary<string, ShopItemInfo> itemInfoMap = new Dictionary<string, ShopItemInfo>();

		public ShopInfo()
		{
		}

		public List<ShopItemInfo> allItemList
		{
			get
			{
				List<ShopItemInfo> list = new List<ShopItemInfo>();
				foreach (var kvp in this.itemInfoMap) {
					list.Add(kvp.Value);
				}
				// Dictionary order is not relied on; the list is re-sorted by sortIndex on every
				// read.
				list.Sort((x, y) => { return x.sortIndex.CompareTo(y.sortIndex); });
				return list;
			}
		}

		public List<ShopItemInfo> packageItemList
		{
			get
			{
				// The list is built fresh on each read, so adding the ticket item changes neither
				// the map nor later lists. The ticket item goes last, after the sortIndex
				// ordering.
				List<ShopItemInfo> list = this.GetItemListFromCategory(CATEGORY_CASH);
				if (this.defaultTicketItem != null) {
					list.Add(this.defaultTicketItem);
				}
				return list;
			}
		}

		public ShopItemInfo defaultTicketItem
		{
			get
			{
				// Looks up the entry stored under the ticket id, the same one ticketItem returns.
				return this.itemInfoMap.GetOrDefault(ITEM_TICKET);
			}
		}

		public ShopItemInfo ticketItem
		{
			get
			{
				return this.itemInfoMap.GetOrDefault(ITEM_TICKET);
			}
		}

		public ShopItemInfo FindByItemId(string itemId)
		{
			foreach (var kvp in this.itemInfoMap) {
				if (kvp.Value.itemId == itemId) {
					return kvp.Value;
				}
			}
			return null;
		}

		public ShopItemInfo FindByStoreId(string storeId)
		{
			foreach (var kvp in this.itemInfoMap) {
				if (kvp.Value.storeId == storeId) {
					return kvp.Value;
				}
			}
			return null;
		}

		public ShopItemInfo FindByType(string typeStr)
		{
			List<ShopItemInfo> list = new List<ShopItemInfo>();
			foreach (var kvp in this.itemInfoMap) {
				if (kvp.Value.type == typeStr) {
					list.Add(kvp.Value);
				}
			}
			if (list.Count == 0) {
				return null;
			}
			// When several items share the type, the one whose itemId sorts first is returned.
			list.Sort((x, y) => {
				return x.itemId.CompareTo(y.itemId);
			});
			return list[0];
		}

		public void Deserialize(JsonTextReader reader)
		{
			this.DeserializeShopInfoList(reader);
		}

		public void Serialize(JsonTextWriter writer)
		{
			this.SerializeShopInfoList(writer);
		}

		public List<ShopItemInfo> GetItemListFromCategory(int category)
		{
			List<ShopItemInfo> list = new List<ShopItemInfo>();
			foreach (var kvp in this.itemInfoMap) {
				if (kvp.Value.category == category) {
					list.Add(kvp.Value);
				}
			}
			list.Sort((x, y) => {return x.sortIndex.CompareTo(y.sortIndex);});
			return list;
		}

		public List<ShopItemInfo> GetItemList(string type, string purchase, string image)
		{
			List<ShopItemInfo> list = new List<ShopItemInfo>();
			foreach (var kvp in this.itemInfoMap) {
				if (type == kvp.Value.type &&
					purchase == kvp.Value.purchase &&
					image == kvp.Value.imageKey) {
					list.Add(kvp.Value);
				}
			}
			list.Sort((x, y) => {return x.sortIndex.CompareTo(y.sortIndex);});
			return list;
		}

		public int GetPermitPrice(int waitCount)
		{
			// The ticket item must be in the map, because its price is read directly. With a point
			// count of 1 the permit is free. Otherwise the price grows by pointCount - 1 and is
			// capped at 20; for example, price 5 with 3 points gives 7.
			int price = (int)this.ticketItem.price;
			int pointCount = Model.Data.GetTicketPointCount(waitCount);
			if (pointCount == 1) {
				return 0;
			}
			price = price + pointCount - 1;
			price = Mathf.Min(price, 20);
			return price;
		}

		public void SetShopInfoFromParse(List<ParseObject> parns)
		{
			// The map is emptied first, so a null list leaves the shop with no items.
			this.itemInfoMap.Clear();
			if (parns == null) {
				return;
			}
			string storeOS	= string.Empty;
			storeOS			= GOOGLE_STORE;

			List<string> googleStorIDlist = new List<string>();

			for (int i = 0; i < parns.Count; i++) {
				ShopItemInfo info = ShopItemInfo.From(parns[i]);
				if (info.itemId.IsNullOrEmpty()) {
					continue;
				}
				// Items without a store id are kept as they are. Items with one are kept only when
				// their purchase method equals the Google store name, and their store ids are
				// collected for IAP setup. A later entry with the same itemId replaces an earlier
				// one.
				if (info.storeId.IsNullOrEmpty() == false) {
					if (info.purchase == storeOS) {
						googleStorIDlist.Add(info.storeId);
					}
					else {
						continue;
					}
				}
				this.itemInfoMap.AddOrUpdate(info.itemId, info);
			}
			// Outside the KR locale, the collected Google store ids are sent to the IAP controller
			// to initialise its product list.
			if(LocaleConfig.IsKRLocale == false)
			{
				IAPController.RequestInit evt = new IAPController.RequestInit();
				evt.all_product_codes = googleStorIDlist;
				GameSystem.Dispatch(evt);
			}
		}

		/// <summary>
		/// A null item returns false. When showPopupMsg is set, it also shows a not-logged-in popup
		/// if there is no user info yet, or an unavailable popup otherwise. Any non-null item
		/// counts as available.
		/// </summary>
		public bool CheckAvailableProduct(ShopItemInfo info, bool showPopupMsg = true) {
			if (info == null) {
				if (showPopupMsg) {
					if (Model.UserInfo.HasMyUserInfo == false) {
						GameSystem.Dispatch(new PopupController.NotLoggedIn());
					} else {
						GameSystem.Dispatch(new PopupController.CurrenlyUnavailable());
					}
				}
				return false;
			}
			return true;
		}

		void DeserializeShopInfoList(JsonTextReader reader)
		{
			// Reads the layout that SerializeShopInfoList writes: the Count value decides how many
			// entries are read. Each entry is merged into the map, which is not cleared first.
			if (reader.FindProperty("ShopItemInfoes")) {
				int count = 0;
				reader.FindObject("Count", out count);
				if (reader.FindProperty("ShopItemInfo"))
				{
					for (int i = 0; i < count; i++) {
						string tempStr = null;
						ShopItemInfo info = new ShopItemInfo();
						reader.FindObject("ItemId", out info.itemId);
						reader.FindObject("Name", out info.name);
						reader.FindObject("Desc", out info.description);
						reader.FindObject("StoreId", out info.storeId);
						reader.FindObject("Purchase", out info.purchase);
						reader.FindObject("Price", out info.price);
						reader.FindObject("Type", out info.type);
						reader.FindObject("BundleCount", out info.bundleCount);
						reader.FindObject("Unique", out info.unique);
						reader.FindObject("SortIndex", out info.sortIndex);
						reader.FindObject("Category", out info.category);
						reader.FindObject("ImageKey", out tempStr);
						info.imageKey = tempStr;
						reader.FindObject("SaleBegin", out tempStr);
						if (!string.IsNullOrEmpty(tempStr)) {
							// Sale dates are stored as the long from DateTime.ToBinary, so
							// FromBinary restores them with their DateTimeKind. An empty value
							// leaves the field at MinValue.
							info.saleBegin = System.DateTime.FromBinary(long.Parse(tempStr));
						}
						tempStr = null;
						reader.FindObject("SaleEnd", out tempStr);
						if (!string.IsNullOrEmpty(tempStr)) {
							info.saleEnd = System.DateTime.FromBinary(long.Parse(tempStr));
						}
						this.itemInfoMap.AddOrUpdate(info.itemId, info);
					} // ~ for loop
				}
			}
		}

		void SerializeShopInfoList(JsonTextWriter writer)
		{
			Dictionary<string, ShopItemInfo> shopItemInfoes = this.itemInfoMap;

			writer.WriteStartObject("ShopItemInfoes");
			// Count is written before the array so the reader knows how many entries to read.
			writer.WriteKeyValue("Count", shopItemInfoes.Count);
			writer.WriteStartArray("ShopItemInfo");
			for (int i = 0; i < shopItemInfoes.Count; i++) {
				ShopItemInfo shopItemInfoData = shopItemInfoes.ElementAt(i).Value;
				writer.WriteStartObject();
				writer.WriteKeyValue("ItemId", shopItemInfoData.itemId);
				writer.WriteKeyValue("Name", shopItemInfoData.name);
				writer.WriteKeyValue("Desc", shopItemInfoData.description);
				writer.WriteKeyValue("StoreId", shopItemInfoData.storeId);
				writer.WriteKeyValue("Purchase", shopItemInfoData.purchase);
				writer.WriteKeyValue("Price", shopItemInfoData.price);
				writer.WriteKeyValue("Type", shopItemInfoData.type);
				writer.WriteKeyValue("BundleCount", shopItemInfoData.bundleCount);
				writer.WriteKeyValue("Unique", shopItemInfoData.unique);
				writer.WriteKeyValue("SortIndex", shopItemInfoData.sortIndex);
				writer.WriteKeyValue("Category", shopItemInfoData.category);
				writer.WriteKeyValue("ImageKey", shopItemInfoData.imageKey);
				writer.WriteKeyValue("SaleBegin", shopItemInfoData.saleBegin.ToBinary().ToString());
				writer.WriteKeyValue("SaleEnd", shopItemInfoData.saleEnd.ToBinary().ToString());
				writer.WriteEndObject();
			}
			writer.WriteEndArray();
			writer.WriteEndObject();
		}
	}
} // ~namespace WaterToss
