/*
 * Implements the purchase plugin interface with empty methods, so enabling, inventory requests and
 * purchases do nothing and never call back.
 */
using System;
using System.Collections.Generic;

public class DummyPurchasePlugin : IPurchasePlugin
{
	public void Enable()
	{
		
	}

	public void Disable()
	{
		
	}

	public void GetProductInventory(string[] productIds, Action<List<ELNERO_IAPProduct>> productInventoryCallback)
	{

	}
	
	public void Purchase(string ProductId, Action<ELNERO_Transaction> PurchaseSucceeded, Action<String> PurchaseFailed, Action<String> PurchaseCancelled)
	{

	}	
}
