/*
 * Runs a sliding shop panel with three tabbed lists: premium, cash and mileage. Each list is
 * filled from the shop model with pooled cell prefabs when the "ShopUI" layer becomes visible, and
 * returned to the pool when it hides. OpenShop records the chosen tab, shifts the three content
 * roots by 10000 on x, activates them all and builds the lists while the inner tween runs. A
 * deferred ArrangeActiveStateMessage then shifts them back and leaves only the chosen tab active.
 * Purchase results refresh the gem and mileage labels and the affected cells, and a banner texture
 * is downloaded with a localized resource as fallback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Melvezo;
using Cloud;
using WaterToss;
using Cash;
using Parse;

public class ShopUIController : SlidingPanelUIController {

	[Injection(false)]
	PurchaseItemUIController mPurchaseItemUIController;
	
	[Injection(false)]
	WebModule mWebModule;
	
	[Injection(false)]
	BackgroundController mBackgroundController;

	[SceneInjection("UIRoot", "ShopUI_Panel")]
	UIPanel mPanel;
	
	[SceneInjection("UIRoot", "ShopUI_Panel", "Window")]
	GameObject mWindow;
	
	[SceneInjection("UIRoot", "ShopUI_Panel", "Background_Sprite")]
	UISprite mBackground;
	
	[SceneInjection("UIRoot", "ShopUI_Panel", "Cash_Panel")]
	UIScrollView mCashScrollView;

	[SceneInjection("UIRoot", "ShopUI_Panel", "Premium_Panel")]
	UIScrollView mPremiumScrollView;

	[SceneInjection("UIRoot", "ShopUI_Panel", "Mileage_Panel")]
	UIScrollView mMileageScrollView;

	[SceneInjection("UIRoot", "ShopUI_Panel", "Toggle1_Premium")]
	UIToggle mToggle1;

	[SceneInjection("UIRoot", "ShopUI_Panel", "Toggle2_Cash")]
	UIToggle mToggle2;

	[SceneInjection("UIRoot", "ShopUI_Panel", "Toggle3_Mileage")]
	UIToggle mToggle3;

	[SceneInjection("UIRoot", "ShopUI_Panel", "PremiumContents")]
	GameObject mPremiumContents;

	[SceneInjection("UIRoot", "ShopUI_Panel", "CashContents")]
	GameObject mCashContents;

	[SceneInjection("UIRoot", "ShopUI_Panel", "MileageContents")]
	GameObject mMileageContents;

	[SceneInjection("UIRoot", "ShopUI_Panel", "Cash_Grid")]
	UIGrid mCashGrid;

	[SceneInjection("UIRoot", "ShopUI_Panel", "Premium_Grid")]
	UIGrid mPremiumGrid;
	
	[SceneInjection("UIRoot", "ShopUI_Panel", "Mileage_Grid")]
	UIGrid mMileageGrid;

	[SceneInjection("UIRoot", "ShopUI_Panel", "MyGemCount_Label")]
	UILabel mMyGemCount;

	[SceneInjection("UIRoot", "ShopUI_Panel", "MyMileageCount_Label")]
	UILabel mMyMileageCount;

	[SceneInjection("UIRoot", "ShopUI_Panel", "Banner_Texture")]
	UITexture mBannerTexture;

	[SceneInjection("UIRoot", "ShopUI_Panel", "Terms")]
	GameObject mTerms;

	/// <summary>
	/// Tab chosen by OpenShop: 0 is premium, 1 is cash and 2 is mileage. OnArrangeActiveState reads
	/// it after the tween to pick the active content root and toggle.
	/// </summary>
	int mCurrentToggle = 0;
	/// <summary>
	/// Cells spawned into each grid are tracked here so UpdateCells can find them after a purchase
	/// and RemoveAllCells can dispose and release them when the layer hides.
	/// </summary>
	List<UIShopListCustomCell> mCashCellList = new List<UIShopListCustomCell>();
	List<UIShopListCustomCell> mPremiumCellList = new List<UIShopListCustomCell>();
	List<UIShopListCustomCell> mMileageCellList = new List<UIShopListCustomCell>();
	/// <summary>
	/// Calsaria cells sit in the cash grid but are a different component type, so they are listed
	/// apart and are released without Dispose.
	/// </summary>
	List<UIShopListCalsariaCell> mCalsariaCellList = new List<UIShopListCalsariaCell>();
	/// <summary>
	/// Holds which scroll views have been marked with RefreshReady; Update polls it every frame and
	/// lays out any view it reports ready.
	/// </summary>
	UIObjectsInitializer mScrollViewInitializer = new UIObjectsInitializer();
	
	/// <summary>
	/// Price label tint while a buy button is held down; mButtonNormalColor restores it on release.
	/// </summary>
	readonly Color mButtonPressedColor = ColorEx.FromInt(46,64,74);

	readonly Color mButtonNormalColor = Color.black;
	//객체관리
	GameObject CreateCellObject(string bundleName, string objectName) {
		return Helper.SpawnPooledPrefabObject("UI", bundleName, objectName);
	}
	/// <summary>
	/// Every cell type, custom and Calsaria alike, goes back to the "UI" pool through this.
	/// </summary>
	void DestroyCellObject(GameObject obj) {
		Helper.DespawnPooledPrefabObject("UI", obj);
	}

	/// <summary>
	/// Each scroll view is checked independently, so marking one view ready relays out only that
	/// view and its grid.
	/// </summary>
	public override void Update() {
		base.Update();
		
		if (mScrollViewInitializer.IsRefreshReady(mMileageScrollView))
		{
			mScrollViewInitializer.UpdateScrollView(mMileageScrollView, mMileageGrid);
		}

		if (mScrollViewInitializer.IsRefreshReady(mCashScrollView))
		{
			mScrollViewInitializer.UpdateScrollView(mCashScrollView, mCashGrid);
		}
		
		if (mScrollViewInitializer.IsRefreshReady(mPremiumScrollView))
		{
			mScrollViewInitializer.UpdateScrollView(mPremiumScrollView, mPremiumGrid);
		}
	}

	public override void OnRegistered() {
		// The banner stays hidden until SetDefaultBanner or the download callback assigns a
		// texture. The download starts here, before the shop is first shown, and the terms link is
		// shown only for the KR locale.
		InitSlidingPanel("ShopUI", mWindow, mBackground, true);

		mBannerTexture.gameObject.SetActive(false);
		DownloadBannerImage();
		mTerms.SetActive(LocaleConfig.IsKRLocale);
	}

	#region //PanelTween
	protected override void OnFinishPanelInnerTween() {
		base.OnFinishPanelInnerTween();		
		GameSystem.ReserveDispatch(0, new ArrangeActiveStateMessage());		//ScrollView UIPanel의 clipping region이 완료된 후 ui element visible 배치하기 위해 Deferred Dispatch 처리
	}
	/// <summary>
	/// Broadcasts Closed once the outer tween has completed, for any listener waiting on the shop
	/// to finish closing.
	/// </summary>
	protected override void OnFinishPanelOuterTween() {
		base.OnFinishPanelOuterTween();
		GameSystem.Dispatch(new Closed());
	}
	protected override bool ClosePanel () {
		// While the PurchaseItemUI layer is visible the shop refuses to close and returns false,
		// so the exit button leaves it under the purchase popup.
		if (UIELayerManager.GetVisible("PurchaseItemUI")) { return false; }
		return base.ClosePanel ();
	}
	#endregion


	#region Open & Arrange When Tween Finished - Event
	[Handler]
	public void OnArrangeActiveState(ArrangeActiveStateMessage m) {
		// Each root is shifted back by the same 10000 that OpenShop added. Every OpenShop must be
		// matched by one of these calls, or the roots drift 10000 further per unmatched call.
		mPremiumContents.SetActive(mCurrentToggle == 0);
		mPremiumContents.transform.localPosition = new Vector3(mPremiumContents.transform.localPosition.x - 10000, mPremiumContents.transform.localPosition.y, mPremiumContents.transform.localPosition.z);
		mCashContents.SetActive(mCurrentToggle == 1);
		mCashContents.transform.localPosition = new Vector3(mCashContents.transform.localPosition.x - 10000, mCashContents.transform.localPosition.y, mCashContents.transform.localPosition.z);
		mMileageContents.SetActive(mCurrentToggle == 2);
		mMileageContents.transform.localPosition = new Vector3(mMileageContents.transform.localPosition.x - 10000, mMileageContents.transform.localPosition.y, mMileageContents.transform.localPosition.z);

		// Values outside 0 to 2 leave all three toggles off, as OpenShop cleared them.
		if (mCurrentToggle >= 0 && mCurrentToggle <= 2) {
			if (mCurrentToggle == 0)
				mToggle1.value = true;
			else if (mCurrentToggle == 1)
				mToggle2.value = true;
			else if (mCurrentToggle == 2)
				mToggle3.value = true;
		}
	}
	#endregion

	#region Handler - Event
	[Handler("ShopUI")]
	void Handler_ShopUIController_Layer_Enabled(UIELayerManager.Showed e) {
		// Showing opens the premium tab (0). DownloadBannerImage does nothing here unless the
		// earlier download failed and reset the state to Idle.
		if (e.isVisible) {
			OpenShop(0);
			SetDefaultBanner();
			DownloadBannerImage();
		}
		else {
			RemoveAllCells();
			// Closing the shop returns all cells to the pool and frees the costume textures its
			// cells loaded under this panel's name ("ShopUI").
			mBackgroundController.RemoveCachedCostumes(panelName);
		}
	}

	[Handler("Shop_Panel/Buy_Button")]
	void Handler_ShopUI_CashPanel_BuyButton_Pressed(UIEEventDispatcher.Pressed e) {
		// The pressed button's dispatcher walks up to its owning cell; a button outside any cell
		// is ignored.
		UIEEventDispatcher uieCallback = e.Property as UIEEventDispatcher;

		UIShopListCustomCell cell = uieCallback.FindParentComponent<UIShopListCustomCell>();
		
		if (cell == null)
			return;

		// A release restores the normal color; a press uses the darker color.
		if (!e.isDown)
			cell.Price_Label.color = mButtonNormalColor;
		else
			cell.Price_Label.color = mButtonPressedColor;
	}

	[Handler("Shop_Panel/Buy_Button")]
	void Handler_ShopUI_CashPanel_BuyButton(Melvezo.UIEEventDispatcher.Clicked e) {
		MasterAudio.PlaySound("ButtonPressed");

		UIEEventDispatcher uieCallback = e.Property as UIEEventDispatcher;

		UIShopListCustomCell cell = uieCallback.FindParentComponent<UIShopListCustomCell>();
		
		if (cell == null)
			return;

		// The request carries the ShopItemInfo that CreateShopCells stored on the cell, so the
		// purchase popup works on that exact item.
		PurchaseItemUIController.RequestOpen m = new PurchaseItemUIController.RequestOpen() {
			shopItemInfo = cell.UpdateCellWithItemInfo
		};
		GameSystem.Dispatch(m);
	}



	[Handler("Shop_Panel/Buy_Calsaria_Button")]
	void Handler_ShopUI_CashPanel_BuyCalsariaButton(UIEEventDispatcher.Clicked e)
	{
		MasterAudio.PlaySound("ButtonPressed");

		UIEEventDispatcher uieCallback = e.Property as UIEEventDispatcher;

		UIShopListCalsariaCell cell = uieCallback.FindParentComponent<UIShopListCalsariaCell>();

		if (cell == null)
			return;
		// A package cell opens the web shop message; the other Calsaria cell opens the in-app one.
		if (cell.m_bData_Package)
		{
			GameSystem.Dispatch(new WelsaRaController.OpenCalsariaWebShop());
		}
		else
		{
			GameSystem.Dispatch(new WelsaRaController.OpenCalsariaShop());
		}
	}

	[Handler("ShopUI_Panel/Exit_Button")]
	void Handler_ShopUI_Panel_ExitButton(UIEEventDispatcher.Clicked e) {
		// The close may be refused and ignored here when the purchase popup is up, as ClosePanel
		// shows.
		ClosePanel();
	}

	[Handler]
	void Handler_ParseController_PurchasedCash(ParseController.CashPurchased e) {
		// On failure the labels and cells are left as they were. On success both labels are reread
		// from the model's GameInfo, not from the message.
		if (!e.success) { return; }

		mMyGemCount.text = Helper.CommaString(WaterToss.Model.GameInfo.gem);
		mMyMileageCount.text = Helper.CommaString(WaterToss.Model.GameInfo.Mileage);

		string itemKey = e.itemId;
		ShopItemInfo shopItemInfo;
		if (WaterToss.Model.ShopInfo.itemInfoMap.TryGetValue(itemKey, out shopItemInfo))  {
			// Only items with a non-empty storeId get their cells refreshed after a cash purchase;
			// items missing from itemInfoMap are skipped too.
			if (!string.IsNullOrEmpty(shopItemInfo.storeId))  {
				UpdateCells(itemKey);
			}
		}
	}

	[Handler]
	void Handler_ParseController_PurchasedItem(ParseController.ItemPurchased e) {
		if (!e.success) { return; }

		mMyGemCount.text = Helper.CommaString(WaterToss.Model.GameInfo.gem);
		mMyMileageCount.text = Helper.CommaString(WaterToss.Model.GameInfo.Mileage);

		ShopItemInfo shopItemInfo;
		// Unlike cash purchases, any item id known to itemInfoMap triggers a cell refresh,
		// whatever its storeId.
		if (WaterToss.Model.ShopInfo.itemInfoMap.TryGetValue(e.itemId, out shopItemInfo)) {
			UpdateCells(e.itemId);
		}
	}

	[Handler]
	public void Handler_Cloud_RefreshCalsariaPoint(RefreshCalsariaPoint.Response rs)
	{
		if (!rs.hasNoError)
		{
			return;
		}
		// A negative response code leaves the label unchanged. Otherwise the gem label comes from
		// the response's Gem value, not from the model.
		if(rs.response >= 0)
		{
			mMyGemCount.text = Helper.CommaString(rs.Gem);
		}
	}

	#endregion

	#region private method
	
	void InitCashItems() {
		//create cells
		Transform grid = mCashGrid.transform;
		// Category 0 feeds the cash grid. Marking the view ready makes the next Update lay it out
		// again.
		List<ShopItemInfo> shopListInfo = WaterToss.Model.ShopInfo.GetItemListFromCategory(0);
		CreateShopCells(mCashCellList, grid, shopListInfo);

		//initialize management vars
		mScrollViewInitializer.RefreshReady(mCashScrollView);
	}

	void InitPremiumItems() {
		//create cells
		Transform grid = mPremiumGrid.transform;
		// The premium tab takes the model's package list rather than a category query.
		List<ShopItemInfo> shopListInfo = WaterToss.Model.ShopInfo.packageItemList;
		CreateShopCells(mPremiumCellList, grid, shopListInfo);

		//initialize management vars
		mScrollViewInitializer.RefreshReady(mPremiumScrollView);
	}
	void InitMileageItems() {
		//create cells
		Transform grid = mMileageGrid.transform;
		// Category 2 feeds the mileage grid.
		List<ShopItemInfo> shopListInfo = WaterToss.Model.ShopInfo.GetItemListFromCategory(2);
		CreateShopCells(mMileageCellList, grid, shopListInfo);

		//initialize management vars
		mScrollViewInitializer.RefreshReady(mMileageScrollView);
	}
	void InitCalsariaItems()
	{
		// Calsaria cells fill the cash grid in place of category 0 items; OpenShop calls either
		// this or InitCashItems, never both.
		Transform grid = mCashGrid.transform;
		GameObject calsaria_cell = Helper.SpawnPooledPrefabObject("UI", "ShopList_Calsaria_Cell", "ShopUIController.InitCalsariaItems()");
		grid.AttachChild(calsaria_cell.transform);
		calsaria_cell.transform.localScale = Vector3.one;		calsaria_cell.SetActive(true);
		UIShopListCalsariaCell cell = calsaria_cell.GetComponent<UIShopListCalsariaCell>();
		cell.Lb_Price.text = WaterToss.Model.Localization.Format(StringID.Item1_Description, new object[] {});
		mCalsariaCellList.Add(cell);

		// The second, web-package cell is added unless the device country is "TW", so that country
		// gets a single Calsaria cell.
		if (NativeCall.GetDeviceCountry() != "TW")
		{
			GameObject calsaria_cell2 = Helper.SpawnPooledPrefabObject("UI", "ShopList_CalsariaWeb_Cell", "ShopUIController.InitCalsariaItems()");
			grid.AttachChild(calsaria_cell2.transform);
			calsaria_cell2.transform.localScale = Vector3.one;		calsaria_cell2.SetActive(true);
			UIShopListCalsariaCell cell2 = calsaria_cell2.GetComponent<UIShopListCalsariaCell>();
			cell2.Lb_Price.text = WaterToss.Model.Localization.Format(StringID.Item2_Description, new object[] {});
			mCalsariaCellList.Add(cell2);
		}
		
		mScrollViewInitializer.RefreshReady(mCashScrollView);
	}
	#endregion

	#region Terms Button Event
	
	[Handler("ShopUI_Panel/Terms_Button")]
	public void Handler_ShopUIController_Terms_Button(UIEEventDispatcher.Clicked e)
	{
		// The locale is checked again so the link opens only where the terms object is shown.
		if (LocaleConfig.IsKRLocale)
		{
			Application.OpenURL(LocaleConfig.USER_TERM_OF_USE_URL);
		}
	}
	#endregion
	
	void CreateShopCells(List<UIShopListCustomCell> cellList, Transform grid, List<ShopItemInfo> shopListInfo) {
		int shopListCount = shopListInfo.Count;
		
		string localizedSoldOut = WaterToss.Model.Localization.Format(StringID.SoldOut, new object[] {});
			
		//create cells
		for (int i = 0; i < shopListCount; i++)	{			
			ShopItemInfo shopItemInfo = shopListInfo[i];
				
			// The prefab is chosen per item. If a spawn returns null the loop stops, later items
			// get no cell, and cells already made stay in the list.
			GameObject cell = GetCellObjectFromType(shopItemInfo);
			
			if (cell == null) {
				Debug.Log("ShopUIController - CreateShopCells >> No Instances");
				break;
			}

			UIShopListCustomCell cellComponent = cell.GetComponent<UIShopListCustomCell>();
			grid.AttachChild(cellComponent.transform);
			cellComponent.transform.localScale = Vector3.one;
			// Names are the 1-based position padded to four digits, so item 0 becomes "0001" and
			// item 11 becomes "0012". This keeps text order equal to list order for up to 9999
			// cells.
			cellComponent.transform.name = string.Format("{0:0000}", (i+1));
			cellComponent.SoldOut_Label.text = localizedSoldOut;				//set sold out text info

			cell.SetActive(true);
			cellComponent.UpdateCellWithItemInfo = shopItemInfo;
			cellList.Add(cellComponent);
		}
	}
	
	/// <summary>
	/// The checks run in order: type "mileage", then type "cash", then currency "KRW", then the
	/// dollar gem cell. An item of type "cash" priced in KRW therefore gets the premium cell.
	/// </summary>
	GameObject GetCellObjectFromType(ShopItemInfo info) {
		GameObject cell = null;

		if (info.type == "mileage") {
			cell = Helper.SpawnPooledPrefabObject("UI", "ShopList_Mileage_Cell", "ShopUIController.InitMileageItem()");
		}
		else if (info.type == "cash") {
			cell = Helper.SpawnPooledPrefabObject("UI", "ShopList_Premium_Cell", "ShopUIController.InitPremiumItem()");
		}
		else if(info.currency == "KRW") {
			cell = Helper.SpawnPooledPrefabObject("UI", "ShopList_Gem_Cell", "ShopUIController.InitCashItems()");
		}
		else {
			cell = Helper.SpawnPooledPrefabObject("UI", "ShopList_Gem_Dollar_Cell", "ShopUIController.InitCashItems()");
		}

		return cell;
	}

	/// <summary>
	/// Each custom cell is disposed before its object returns to the pool. Every list is then
	/// cleared so the next OpenShop starts empty and no stale references remain.
	/// </summary>
	void RemoveAllCells() {
		for (int i = 0; i < mCashCellList.Count; i++) {
			mCashCellList[i].Dispose();
			DestroyCellObject(mCashCellList[i].gameObject);
		}

		mCashCellList.Clear();
		
		for (int i = 0; i < mPremiumCellList.Count; i++) {
			mPremiumCellList[i].Dispose();
			DestroyCellObject(mPremiumCellList[i].gameObject);
		}
		
		mPremiumCellList.Clear();
		
		for (int i = 0; i < mMileageCellList.Count; i++) {
			mMileageCellList[i].Dispose();
			DestroyCellObject(mMileageCellList[i].gameObject);
		}
		
		mMileageCellList.Clear();

		for (int i = 0; i<mCalsariaCellList.Count; i++)
		{
			DestroyCellObject(mCalsariaCellList[i].gameObject);
		}

		mCalsariaCellList.Clear();
	}

	[Handler("Popup_Panel/Ok_OpenCashShop_Button")]
	void Handler_OkButton(UIEEventDispatcher.Clicked e) {
		// The purchase popup is force-closed first, since ClosePanel would otherwise refuse while
		// it is visible. A hidden shop opens on the cash tab (1).
		mPurchaseItemUIController.ForceClosePanel();

		if (!mPanel.gameObject.activeSelf) {
			OpenShop(1);
		}
		else {
			// In an open shop every root is switched off and cash back on, leaving cash as the
			// only active root even if it was already active.
			mToggle2.value = true;
			mMileageContents.SetActive(false);
			mPremiumContents.SetActive(false);
			mCashContents.SetActive(false);
			mCashContents.SetActive(true);
		}
	}

	void OpenShop(int toggleNumber) {
		// The inner tween starts before the lists are built. When it finishes, the deferred
		// ArrangeActiveStateMessage reads the tab stored here.
		mCurrentToggle = toggleNumber;

		BeginPanelInnerTween(true, true, -1500);
		
		// All three roots are offset by 10000 on x and activated so every list can be built and
		// laid out at once; OnArrangeActiveState subtracts the offset again.
		mPremiumContents.transform.localPosition = new Vector3(mPremiumContents.transform.localPosition.x + 10000, mPremiumContents.transform.localPosition.y, mPremiumContents.transform.localPosition.z);
		mCashContents.transform.localPosition = new Vector3(mCashContents.transform.localPosition.x + 10000, mCashContents.transform.localPosition.y, mCashContents.transform.localPosition.z);
		mMileageContents.transform.localPosition = new Vector3(mMileageContents.transform.localPosition.x + 10000, mMileageContents.transform.localPosition.y, mMileageContents.transform.localPosition.z);
		
		mPremiumContents.SetActive(true);
		mCashContents.SetActive(true);
		mMileageContents.SetActive(true);
		
		// Build order: mileage, then Calsaria or cash depending on the locale setting, then
		// premium.
		InitMileageItems();

		if (LocaleConfig.IsUseCalsariaPayment)
		{
			InitCalsariaItems();
		}
		else
		{
			InitCashItems();
		}

		InitPremiumItems();
		
		mMyGemCount.text = Helper.CommaString(WaterToss.Model.GameInfo.gem);
		mMyMileageCount.text = Helper.CommaString(WaterToss.Model.GameInfo.Mileage);
		// All toggles are cleared here; OnArrangeActiveState turns on the one for mCurrentToggle
		// after the tween.
		mToggle1.value = false;
		mToggle2.value = false;
		mToggle3.value = false;

		//refreshing draggable panel
		mMileageScrollView.GetComponent<UIPanel>().Refresh();
		mPremiumScrollView.GetComponent<UIPanel>().Refresh();
		mCashScrollView.GetComponent<UIPanel>().Refresh();

		// Each view is laid out once now and also marked ready, so Update lays it out again on a
		// later frame.
		mScrollViewInitializer.UpdateScrollView(mMileageScrollView, mMileageGrid);
		mScrollViewInitializer.UpdateScrollView(mPremiumScrollView, mPremiumGrid);
		mScrollViewInitializer.UpdateScrollView(mCashScrollView, mCashGrid);
		mScrollViewInitializer.RefreshReady(mMileageScrollView);
		mScrollViewInitializer.RefreshReady(mPremiumScrollView);
		mScrollViewInitializer.RefreshReady(mCashScrollView);  
		
		//first opening issue
		mPanel.gameObject.SetActive(false); mPanel.gameObject.SetActive(true);
	}

	void UpdateCells(string itemKey) {
		string localItemKey = itemKey;

		List<UIShopListCustomCell> allCashCells = new List<UIShopListCustomCell>();				//purchase Popup can be turned on in iap cells, we should find target through all cells
		allCashCells.AddRange(mPremiumCellList); allCashCells.AddRange(mCashCellList); allCashCells.AddRange(mMileageCellList);
		// Cells are searched premium first, then cash, then mileage, and the first with a matching
		// itemId wins. An unknown id means no cell changes.
		UIShopListCustomCell purchasedCell = allCashCells.Find(a => (a.UpdateCellWithItemInfo.itemId == localItemKey));

		if (purchasedCell == null)
			return;

		purchasedCell.UpdateCellState();		//purchased cell button state change, it also affect optional product cell

		// An "unlimit" purchase also changes other cells. The text before the first '_' in
		// the item type is the group key, and only cells whose type equals it and whose
		// sortIndex is 0 or more are refreshed. For example, "abc_unlimit" refreshes cells of
		// type "abc".
		if (purchasedCell.UpdateCellWithItemInfo.type.Contains("unlimit")) {
			string[] keySplit = purchasedCell.UpdateCellWithItemInfo.type.Split('_');
			List<UIShopListCustomCell> itemToUpdate = allCashCells.FindAll(a => (a.UpdateCellWithItemInfo.type == keySplit[0] && a.UpdateCellWithItemInfo.sortIndex >= 0));

			foreach(UIShopListCustomCell cell in itemToUpdate) {
				cell.UpdateCellState();
			}
		}
	}
	#region Banner image
	
	/// <summary>
	/// Idle lets a download start and Progressing blocks duplicates. Complete blocks further
	/// downloads and also stops SetDefaultBanner from loading the fallback.
	/// </summary>
	public enum DownloadState {
		Idle,
		Progressing,
		Complete
	}
	DownloadState mDownloadState = DownloadState.Idle;
	UnityEngine.Texture mDefaultTexture = null;
	UISprite mDefaultBackground;

	/// <summary>
	/// Does nothing once a download has completed or a default texture is already loaded. Otherwise
	/// it loads "DefaultBanner_" plus the current language type from Resources and shows it.
	/// </summary>
	void SetDefaultBanner () {
		if (mDownloadState == DownloadState.Complete)
			return;

		if (mDefaultTexture != null)
			return;
		
		string bannerFileName = "DefaultBanner_" + LocaleConfig.CurrentLanguageType;
		mDefaultTexture = Resources.Load(bannerFileName, typeof(UnityEngine.Texture)) as UnityEngine.Texture;

		mBannerTexture.mainTexture = mDefaultTexture;
		mBannerTexture.gameObject.SetActive(true);
	}
	
	void DownloadBannerImage () {
		if (mDownloadState != DownloadState.Idle)
			return;

		mDownloadState = DownloadState.Progressing;

		mWebModule.Download(LocaleConfig.BANNER_URL, DownloadBannerImage_Callback);
	}

	/// <summary>
	/// A failed download returns the state to Idle, so the next time the layer is shown it tries
	/// again. On success the default texture resource is unloaded and replaced by the downloaded
	/// one.
	/// </summary>
	void DownloadBannerImage_Callback (bool result, WWW www) {
		if (!result) {
			mDownloadState = DownloadState.Idle;
			
			return;
		}

		UnityEngine.Texture2D loadedTexture = www.textureNonReadable;
		
		if (mDefaultTexture != null) {
			Resources.UnloadAsset(mDefaultTexture);
			mDefaultTexture = null;
		}

		mBannerTexture.mainTexture = loadedTexture;
		mBannerTexture.gameObject.SetActive(true);

		mDownloadState = DownloadState.Complete;
	}
	#endregion
		
	#region Message - Closed
	/// <summary>
	/// Empty message dispatched by OnFinishPanelOuterTween.
	/// </summary>
	public class Closed : MessageBase {
	}
	#endregion
	#region Message - ArrangeActiveState
	/// <summary>
	/// Empty message reserved when the inner tween ends and handled by OnArrangeActiveState.
	/// </summary>
	public class ArrangeActiveStateMessage : MessageBase {}
	#endregion

}
