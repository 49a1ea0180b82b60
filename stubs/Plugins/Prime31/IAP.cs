// Prime31 IAP Combo stand-in: a product query answers with the products asked for, unpriced, since no store is there to price them.
using System;
using System.Collections.Generic;

public static class IAP
{
	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
	{
		var products = new List<IAPProduct>();
		foreach (string sku in androidSkus) {
			products.Add(new IAPProduct { productId = sku, title = string.Empty, description = string.Empty, price = string.Empty, currencyCode = string.Empty, formattedPrice = string.Empty });
		}
		UnityEngine.EngineHost.Post(() => completionHandler(products));
	}
}

public class IAPProduct
{
	public string productId;
	public string title;
	public string description;
	public string price;
	public string currencyCode;
	public string formattedPrice;
}
