// Prime31 IAP Combo stand-in: a product query answers with the products asked for that the game's store sells (the
// store's catalog: its virtual good templates by product id), each priced at its template's cash cost as the game's own
// ELNERO_IAPProduct formats a template's price.
using System;
using System.Collections.Generic;

public static class IAP
{
	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
	{
		var products = new List<IAPProduct>();
		foreach (string sku in androidSkus) {
			GameData.VirtualGoodTemplate good = ResourceManager.Instance.ShopDatabase.LookupByProductID(sku);
			if (good != null) {
				var priced = new ELNERO_IAPProduct(good);
				products.Add(new IAPProduct { productId = priced.productId, title = priced.title, description = priced.description, price = priced.price, currencyCode = priced.currencyCode, formattedPrice = priced.formattedPrice });
			}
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
