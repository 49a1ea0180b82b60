// Prime31 Google IAB stand-in: there is no Play Store, so billing answers unpaid: every purchase ends in purchaseFailedEvent unless a test's own call completes it.
using System;

public static class GoogleIAB
{
	// Google Play's BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE.
	private const int BILLING_UNAVAILABLE = 3;

	private static string pendingSku;

	public static void init(string publicKey)
	{
	}

	public static void setAutoVerifySignatures(bool shouldVerify)
	{
	}

	// The answer comes on a later frame, as the store's does.
	public static void purchaseProduct(string sku, string developerPayload)
	{
		pendingSku = sku;
		UnityEngine.EngineHost.Post(() => {
			if (pendingSku == sku) {
				pendingSku = null;
				GoogleIABManager.raisePurchaseFailed("Billing is not available", BILLING_UNAVAILABLE);
			}
		});
	}

	// For tests only: completes the purchase still waiting for its answer, as a bought and consumed item. Returns false when none waits.
	public static bool completePendingPurchaseForTest(string orderId)
	{
		if (pendingSku == null) {
			return false;
		}
		var purchase = new GooglePurchase { productId = pendingSku, orderId = orderId, originalJson = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + pendingSku + "\"}", signature = string.Empty };
		pendingSku = null;
		GoogleIABManager.raisePurchaseSucceeded(purchase);
		return true;
	}
}

public static class GoogleIABManager
{
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void raisePurchaseFailed(string error, int response)
	{
		if (purchaseFailedEvent != null) {
			purchaseFailedEvent(error, response);
		}
	}

	internal static void raisePurchaseSucceeded(GooglePurchase purchase)
	{
		if (purchaseSucceededEvent != null) {
			purchaseSucceededEvent(purchase);
		}
		if (consumePurchaseSucceededEvent != null) {
			consumePurchaseSucceededEvent(purchase);
		}
	}
}

public class GooglePurchase
{
	public string productId;
	public string orderId;
	public string originalJson;
	public string signature;
}

public class GoogleSkuInfo
{
	public string productId;
	public string title;
	public string description;
	public string price;
	public string priceCurrencyCode;
}
