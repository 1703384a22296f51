// Stand-in for the Upsight plug-in (marketing content, purchase tracking): accepts the calls and does
// nothing more; no content is shown, so makePurchaseEvent is never raised.
using System;
using System.Collections.Generic;

// the game only casts its own status numbers to it
public enum UpsightAndroidPurchaseResolution
{
}

// Named by the game's AndroidInAppStore (upsell_status.success) but declared nowhere in src/; kept with
// the Upsight stand-in, whose purchase resolution it is cast to.
public enum upsell_status
{
	success
}

public class UpsightPurchase
{
	public string productIdentifier;
	public int quantity;

	public override string ToString()
	{
		return "<UpsightPurchase> productIdentifier: " + productIdentifier + ", quantity: " + quantity;
	}
}

public static class UpsightManager
{
	public static event Action<UpsightPurchase> makePurchaseEvent;
}

public static class Upsight
{
	public static void init(string appToken, string appSecret, string gcmProjectNumber)
	{
	}

	public static void requestAppOpen()
	{
	}

	public static void sendContentRequest(string placementId, bool showsOverlayImmediately, bool shouldAnimate, Dictionary<string, object> dimensions)
	{
	}

	public static void trackInAppPurchase(string sku, int quantity, UpsightAndroidPurchaseResolution resolution, double price, string orderId, string store)
	{
	}
}
