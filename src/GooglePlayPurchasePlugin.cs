/*
 * Wraps the Google Play billing library behind the purchase plugin interface. Enable initialises
 * billing and Disable undoes it. Inventory requests and purchases are asynchronous, so each keeps
 * its caller's callbacks in fields until the library answers. A purchase is bought and then
 * consumed, and the caller hears of success only once consumption succeeds. After any purchase
 * outcome the event handlers are removed and the stored callbacks cleared, so a purchase's
 * handlers live only from Purchase until its result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePlayPurchasePlugin : IPurchasePlugin
{
	private const string GooglePlayKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	
	public void Enable()
	{
		GoogleIAB.init(GooglePlayKey);
		GoogleIABManager.queryInventoryFailedEvent += GetInventoryFailed;
		GoogleIAB.setAutoVerifySignatures(true);
	}

	public void Disable()
	{
		GoogleIABManager.queryInventoryFailedEvent -= GetInventoryFailed;
		// Also drops any purchase still waiting, so its callbacks are not called after disabling.
		CleanupAfterPurchase();
	}
	
	private void GetInventoryFailed(string error)
	{
		Debug.LogError("Failed to retrieve inventory: " + error);
		_ProductCallback = null;
	}

	private Action<List<ELNERO_IAPProduct>> _ProductCallback;
	
	public void GetProductInventory(string[] productIds, Action<List<ELNERO_IAPProduct>> productInventoryCallback)
	{
		// Only one inventory request is tracked: a second call before the first answers replaces
		// this callback.
		_ProductCallback = productInventoryCallback;
		IAP.requestProductData(productIds, productIds, inventoryCallback);
	}
	
	private void inventoryCallback(List<IAPProduct> products)
	{
		List<ELNERO_IAPProduct> retVal = new List<ELNERO_IAPProduct>();
		for (int i = 0; i < products.Count; i++)
		{
			retVal.Add(new ELNERO_IAPProduct(products[i]));
		}
		
		if (_ProductCallback != null)
		{
			_ProductCallback(retVal);
			// Cleared after one use so a later, unrequested result does nothing.
			_ProductCallback = null;
		}
	}

	private Action<string> _PurchaseFailed;
	private Action<ELNERO_Transaction> _PurchaseSucceeded;

	public void Purchase(string ProductId, Action<ELNERO_Transaction> PurchaseSucceeded, Action<String> PurchaseFailed, Action<String> PurchaseCancelled)
	{
		_PurchaseSucceeded = PurchaseSucceeded;
		_PurchaseFailed = PurchaseFailed;
		GoogleIABManager.purchaseFailedEvent += purchaseFail;
		GoogleIABManager.consumePurchaseFailedEvent += consumeFail;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceeded;
		GoogleIABManager.consumePurchaseSucceededEvent += purchaseConsumed;
		GoogleIAB.purchaseProduct(ProductId, "consume");
	}
	/// <summary>
	/// Reports nothing: success reaches the caller from purchaseConsumed, after the consume step.
	/// </summary>
	private void purchaseSucceeded(GooglePurchase purchase)
	{
	}

	private void purchaseConsumed(GooglePurchase purchase)
	{
		ELNERO_Transaction transaction = new ELNERO_Transaction(purchase);
		if (_PurchaseSucceeded != null)
			_PurchaseSucceeded(transaction);
		
		CleanupAfterPurchase();
	}

	private void purchaseFail(string s, int i)
	{
		if (_PurchaseFailed != null)
			_PurchaseFailed(s);
		
		CleanupAfterPurchase();
	}

	private void consumeFail(string s)
	{	
		if (_PurchaseFailed != null)
			_PurchaseFailed(s);
		CleanupAfterPurchase();
	}
	
	private void CleanupAfterPurchase()
	{
		GoogleIABManager.purchaseFailedEvent -= purchaseFail;
		GoogleIABManager.consumePurchaseFailedEvent -= consumeFail;
		_PurchaseFailed = null;
		
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceeded;
		GoogleIABManager.consumePurchaseSucceededEvent -= purchaseConsumed;
		_PurchaseSucceeded = null;
	}
}
