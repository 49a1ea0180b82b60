/*
 * Settles an in-app purchase with the server. The request copies price, currency, reward, receipt
 * and store identifiers from a Purchase at construction, then posts them along with the active
 * realm id. SetResponse parses the reply into InAppPurchaseFulfillmentArgs, which holds the
 * currency, the new balance, the cost and an optional pending fulfillment.
 */
#region

using System;
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;

#endregion

public class InAppPurchaseFulfillmentArgs : ServerEventArgs
{
	public ResourceCurrency currency;
	public int newBalance;
	public int costInCentsUSD;

	public VirtualGoodFulfillment pendingFulfillment;

	public InAppPurchaseFulfillmentArgs()
	{
	}

	public InAppPurchaseFulfillmentArgs(
		int statusCode,
		Dictionary<string, object> data)
		: base(statusCode, data)
	{
		currency = DataAccessHelper.GetEnum<ResourceCurrency>("currency", data);
		newBalance = DataAccessHelper.GetInt("balance", data);
		// The cost is read from the costInUSD key, with 0 passed as the default when the reply
		// carries no cost.
		costInCentsUSD = DataAccessHelper.GetInt("costInUSD", data, 0);
		// pendingFulfillment stays null unless the reply carries that key.
		if (data.ContainsKey("pendingFulfillment")) {
			pendingFulfillment = 
				new VirtualGoodFulfillment(data["pendingFulfillment"] as Dictionary<string, object>);
		}
	}
};

public class InAppPurchaseFulfillmentRequest : ServerRequest
{
	private const string _enddefault = "/purchase/apple/settle";
	private static string _end = _enddefault;
	private static string ENDPOINT {
		get {
			// _end starts as the default settle path. The first read of ENDPOINT sees it still
			// equal to that default and swaps in a path built from the upper-cased GamePlatform
			// member name. That path stays in the static for every later request.
			if (_end == _enddefault) {
				_end = "/purchase/"+GarleVel.Player.GamePlatform.GOOGLE.ToString().ToUpper()+"/settle";
			}
			
			return _end;
		}
	}

	private VirtualGoodType type;
	private int cost;
	public int crystalsToAward;
	private string txId;
	private string receiptData;
	private string currencyCode;
	private string storeId;
	private string itemId;
	private string signature;

	public InAppPurchaseFulfillmentRequest(
		Purchase purchase,
		string transactionId,
		string receiptJSON)
	{
		type = purchase.item.type;
		cost = purchase.priceInCents;
		currencyCode = purchase.currencyCode;
		// The crystal count is computed once, here from the item, so the qty in the payload
		// reflects the item as it was at construction.
		crystalsToAward = purchase.item.CrystalValue();
		txId = transactionId;
		receiptData = receiptJSON;
		storeId = purchase.storeId;
		itemId = purchase.item.id;
		// signature stays null when the purchase has no transaction, and GetServerRequestArgs then
		// leaves it out of the payload.
		if (purchase.transaction != null) {
			signature = purchase.transaction.signature;
		}
	}

	public new InAppPurchaseFulfillmentArgs response
	{
		get { return internalResponse as InAppPurchaseFulfillmentArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.IAP_FULFILLMENT;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		serverRequestArgs.payload["qty"] = crystalsToAward;
		serverRequestArgs.payload["cost"] = cost;
		serverRequestArgs.payload["currency"] = currencyCode;
		serverRequestArgs.payload["type"] = type.ToString();
		serverRequestArgs.payload["txId"] = txId;
		serverRequestArgs.payload["receiptData"] = receiptData;

		if (signature != null) {
			serverRequestArgs.payload["signature"] = signature;
		}

		// ic is the Base64 of the UTF-8 text storeId:itemId. For example, storeId s1 and itemId
		// gem give the text s1:gem, which encodes to czE6Z2Vt.
		string ic = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(storeId + ":" + itemId));

		serverRequestArgs.payload["ic"] = ic;
		// The realm id is read from PlayerDataManager when the args are built, not when the
		// purchase was made.
		serverRequestArgs.payload["rId"] = PlayerDataManager.Instance.activeRealmId;

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new InAppPurchaseFulfillmentArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
