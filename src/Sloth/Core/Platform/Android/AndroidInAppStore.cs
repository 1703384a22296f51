/*
 * Google Play billing implementation of the store manager. Billing support arrives by event and
 * gates inventory queries and purchases. Once support is known, the inventory is queried for the
 * known SKUs and product status is updated from the returned SKU details. A purchase is consumed
 * as soon as it succeeds, and the product is applied, passed to purchase_delegate_ and reported
 * only when that consume succeeds. A query can also consume every purchase it returns, which sends
 * those purchases down the same consume path.
 */
using UnityEngine;
using System.Collections.Generic;

public class AndroidInAppStore : InAppStoreManager
{
	protected override void initStore()
	{
		GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY");
	}

	protected override void closeStore()
	{
		GoogleIAB.unbindService();
	}

	public override void QueryInventory(bool consume_pending)
	{
		// The request is latched. An unsupported-billing return below keeps it set, and the next
		// successful inventory query carries it out, even a query started by
		// billingSupportedEvent.
		if (consume_pending)
			consume_all_pending_ = true;

		if (!billing_supported_)
			return;

		string[] skus = getSKUs();
		if (skus == null)
			return;

		GoogleIAB.queryInventory(skus);
	}

	protected override void registerListeners()
	{
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}

	protected override void unregisterListeners()
	{
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}

	protected override void purchaseProduct(InAppProduct product, int amount)
	{
		// Only one purchase may be in flight at a time. purchase_pending_ is cleared by the
		// purchase succeeded or failed event.
		if (!billing_supported_ || product == null || purchase_pending_)
			return;

		purchase_pending_ = true;

		GoogleIAB.purchaseProduct(product.identifier_);
	}

	void billingSupportedEvent()
	{
		billing_supported_ = true;

		// This query does not ask for consumption itself, but a consume request latched earlier
		// still applies to it.
		QueryInventory(false);
	}
	
	void billingNotSupportedEvent(string error)
	{
		billing_supported_ = false;
	}

	void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		StaticDbg.__LOG("queryInventorySucceededEvent. total purchases: " + purchases.Count + ", total skus: " + skus.Count);
		if (StaticDbg.DEBUG_LOG_ENABLED_)
		{
			Prime31.Utils.logObject(purchases);
			Prime31.Utils.logObject(skus);
		}

		for (int i = 0; i < skus.Count; ++i)
		{
			InAppProduct product = GetProductByIdentifier(skus[i].productId);
			if (product)
			{
				product.SetStatus(skus[i]);
			}
		}


		// The flag is cleared before consuming, so one request consumes only the purchases from a
		// single inventory result.
		if (consume_all_pending_)
		{
			consume_all_pending_ = false;
			for (int i = 0; i < purchases.Count; ++i)
			{
				GoogleIAB.consumeProduct(purchases[i].productId);
			}
		}
	}

	void queryInventoryFailedEvent(string error)
	{
		StaticDbg.__LOG("queryInventoryFailedEvent: " + error);
	}

	void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
	{
		StaticDbg.__LOG("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
	}

	void purchaseSucceededEvent(GooglePurchase purchase)
	{
		StaticDbg.__LOG("purchaseSucceededEvent: " + purchase);
		purchase_pending_ = false;
		Prime31.Utils.logObject(purchase);

		// The product is not granted here. The grant waits for consumePurchaseSucceededEvent.
		GoogleIAB.consumeProduct(purchase.productId);
	}

	void purchaseFailedEvent(string error)
	{
		StaticDbg.__LOG("purchaseFailedEvent: " + error);
		purchase_pending_ = false;
	}

	void consumePurchaseSucceededEvent(GooglePurchase purchase)
	{
		StaticDbg.__LOG("consumePurchaseSucceededEvent: " + purchase);
		if (StaticDbg.DEBUG_LOG_ENABLED_)
		{
			Prime31.Utils.logObject(purchase);
		}

		// A purchase with no matching product entry is not applied, but its status is still
		// reported below.
		InAppProduct product = GetProductByIdentifier(purchase.productId);
		if (product != null)
		{
			applyBoughtProduct(product);
			if (purchase_delegate_ != null)
				purchase_delegate_(product);
		}

		ReportProductStatusToUpsight(purchase.productId, purchase.orderId, (int)upsell_status.success);
	}

	void consumePurchaseFailedEvent(string error)
	{
		StaticDbg.__LOG("consumePurchaseFailedEvent: " + error);
	}
}
