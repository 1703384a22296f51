// Stand-in for the Prime31 Google in-app billing plug-in: billing is there but nothing is ever paid.
// The inventory is empty and a purchase fails, unless a test's own call (SetPurchaseForTest) offers a
// product, whose purchase is then paid. Answers come on the next frame, as from the native side.
using System;
using System.Collections.Generic;
using System.Linq;
using PluginStandIns;

/// <summary>
/// Keeps the offered products in offered_ and the owned purchases in owned_, both static lists in
/// memory: purchaseProduct adds to owned_, consumeProduct removes from it, and queryInventory
/// copies owned_ and keeps only the offered products whose ids are in the asked list. Each answer
/// is raised through GoogleIABManager by way of PluginCallbacks.Post.
/// </summary>
public class GooglePurchase
{
	public string orderId;
	public string productId;

	public override string ToString()
	{
		return "<GooglePurchase> orderId: " + orderId + ", productId: " + productId;
	}
}

public class GoogleSkuInfo
{
	public string title;
	public string price;
	public string priceCurrencyCode;
	public string productId;

	public override string ToString()
	{
		return "<GoogleSkuInfo> productId: " + productId + ", title: " + title + ", price: " + price + " " + priceCurrencyCode;
	}
}

public static class GoogleIABManager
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

	internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); }
	internal static void RaisePurchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
	internal static void RaisePurchaseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
	internal static void RaiseConsumeSucceeded(GooglePurchase purchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }
	internal static void RaiseConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
}

public static class GoogleIAB
{
	static readonly List<GoogleSkuInfo> offered_ = new List<GoogleSkuInfo>();
	static readonly List<GooglePurchase> owned_ = new List<GooglePurchase>();
	static int next_order_;

	/// <summary>
	/// publicKey is ignored, and billingSupportedEvent is posted on every call, never
	/// billingNotSupportedEvent. The real plug-in instead answers from the device's billing
	/// service.
	/// </summary>
	public static void init(string publicKey)
	{
		PluginCallbacks.Post(GoogleIABManager.RaiseBillingSupported);
	}

	public static void unbindService()
	{
	}

	public static void queryInventory(string[] skus)
	{
		var purchases = new List<GooglePurchase>(owned_);
		var infos = offered_.Where(s => skus != null && skus.Contains(s.productId)).ToList();
		PluginCallbacks.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, infos));
	}

	public static void purchaseProduct(string sku)
	{
		GoogleSkuInfo offered = offered_.FirstOrDefault(s => s.productId == sku);
		if (offered == null)
		{
			PluginCallbacks.Post(() => GoogleIABManager.RaisePurchaseFailed("Purchase of " + sku + " was not paid (no store here)."));
			return;
		}
		if (owned_.Any(p => p.productId == sku))
		{
			PluginCallbacks.Post(() => GoogleIABManager.RaisePurchaseFailed("Item " + sku + " is already owned."));
			return;
		}
		var purchase = new GooglePurchase { orderId = "TEST." + (++next_order_), productId = sku };
		owned_.Add(purchase);
		PluginCallbacks.Post(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = owned_.FirstOrDefault(p => p.productId == sku);
		if (purchase == null)
		{
			PluginCallbacks.Post(() => GoogleIABManager.RaiseConsumeFailed("Item " + sku + " is not owned."));
			return;
		}
		owned_.Remove(purchase);
		PluginCallbacks.Post(() => GoogleIABManager.RaiseConsumeSucceeded(purchase));
	}

	// The stand-in's own, for tests only: queryInventory lists this product, and purchaseProduct
	// of it is paid (answered by purchaseSucceededEvent) while it is not owned (not consumed).
	public static void SetPurchaseForTest(string productId, string price, string priceCurrencyCode)
	{
		offered_.RemoveAll(s => s.productId == productId);
		offered_.Add(new GoogleSkuInfo { productId = productId, title = productId, price = price, priceCurrencyCode = priceCurrencyCode });
	}

	// The stand-in's own, for tests only: nothing offered, nothing owned.
	public static void ResetForTest()
	{
		offered_.Clear();
		owned_.Clear();
		next_order_ = 0;
	}
}
