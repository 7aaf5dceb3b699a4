// Stand-in for Prime31's Google IAB plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo): answers UNPAID.
// Every purchase ends in purchaseFailedEvent (user cancelled) unless a test itself calls GoogleIAB.SetPaidForTest(true).
// Answers arrive through GoogleIABManager's events on the next frame, as the device's billing service answers later.
// Each call taken prints a line ("GoogleIAB: purchaseProduct gem_100"), as the Android bridge stand-in does; the plugin's own log (enableLogging) is not kept.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public static class GoogleIAB
{
	static bool paidForTest;
	static int orders;
	static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

	// Purchases handed out and not consumed yet.
	public static IReadOnlyList<GooglePurchase> Owned => owned;

	// Test hook, for a test's own call only: with true, purchaseProduct pays; the default is unpaid.
	public static void SetPaidForTest(bool paid) { paidForTest = paid; }

	// Test hook: a fresh device (unpaid, nothing owned, no answers pending, no listeners left from an earlier start).
	public static void Reset()
	{
		paidForTest = false;
		orders = 0;
		owned.Clear();
		GoogleIABManager.Clear();
	}

	public static void enableLogging(bool shouldLog) { }

	public static void init(string publicKey)
	{
		Log("init");
		GoogleIABManager.Later(GoogleIABManager.RaiseBillingSupported);
	}

	// Answers with the purchases owned now (none unless a test paid) and one SKU per id asked for; no prices are known.
	public static void queryInventory(string[] skus)
	{
		Log("queryInventory");
		var purchases = new List<GooglePurchase>(owned);
		var skuInfos = new List<GoogleSkuInfo>();
		foreach (string id in skus ?? new string[0])
			skuInfos.Add(new GoogleSkuInfo { productId = id });
		GoogleIABManager.Later(() => GoogleIABManager.RaiseInventory(purchases, skuInfos));
	}

	// The error text is "message:code" with Google's response code (1 = user cancelled, 7 = already owned).
	public static void purchaseProduct(string sku)
	{
		Log("purchaseProduct " + sku);
		if (owned.Exists(p => p.productId == sku))
		{
			GoogleIABManager.Later(() => GoogleIABManager.RaisePurchaseFailed("Item already owned:7"));
			return;
		}
		if (!paidForTest)
		{
			GoogleIABManager.Later(() => GoogleIABManager.RaisePurchaseFailed("User cancelled, nothing was paid:1"));
			return;
		}
		var purchase = new GooglePurchase(sku, ++orders);
		owned.Add(purchase);
		GoogleIABManager.Later(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
	}

	// Consumes a purchase handed out before, named by its product id or its receipt (originalJson).
	public static void consumeProduct(string sku)
	{
		Log("consumeProduct " + sku);
		GooglePurchase purchase = owned.Find(p => p.productId == sku || p.originalJson == sku);
		if (purchase == null)
		{
			GoogleIABManager.Later(() => GoogleIABManager.RaiseConsumeFailed("Item not owned:8"));
			return;
		}
		owned.Remove(purchase);
		GoogleIABManager.Later(() => GoogleIABManager.RaiseConsumeSucceeded(purchase));
	}

	static void Log(string text)
	{
		Console.WriteLine("GoogleIAB: " + text);
	}
}

// Holds the plugin's events; a hidden object of this type delivers queued answers on its Update.
public class GoogleIABManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	static readonly Queue<Action> pending = new Queue<Action>();
	static GoogleIABManager instance;

	internal static void Later(Action answer)
	{
		pending.Enqueue(answer);
		if (instance == null)
		{
			var go = new GameObject("GoogleIABManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<GoogleIABManager>();
		}
	}

	internal static void Clear()
	{
		pending.Clear();
		billingSupportedEvent = null; billingNotSupportedEvent = null;
		queryInventorySucceededEvent = null; queryInventoryFailedEvent = null;
		purchaseCompleteAwaitingVerificationEvent = null; purchaseSucceededEvent = null; purchaseFailedEvent = null;
		consumePurchaseSucceededEvent = null; consumePurchaseFailedEvent = null;
	}

	internal static void RaiseBillingSupported() { billingSupportedEvent?.Invoke(); }
	internal static void RaiseInventory(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
	internal static void RaisePurchaseSucceeded(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
	internal static void RaisePurchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }
	internal static void RaiseConsumeSucceeded(GooglePurchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
	internal static void RaiseConsumeFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }

	// Answers queued during this frame's handlers wait for the next frame.
	void Update()
	{
		for (int n = pending.Count; n > 0 && pending.Count > 0; n--)
			pending.Dequeue()();
	}
}

public class GooglePurchase
{
	public string productId;
	public string originalJson;
	public string signature;

	// A test purchase: the receipt names the product and order, the signature is the receipt's SHA-256 (not Google's key).
	internal GooglePurchase(string sku, int order)
	{
		productId = sku;
		originalJson = JsonConvert.SerializeObject(new { orderId = "TEST." + order, productId = sku, purchaseState = 0, purchaseToken = "test-" + sku + "-" + order });
		signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(originalJson)));
	}
}

public class GoogleSkuInfo
{
	public string productId;
}
