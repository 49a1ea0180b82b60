/*
 * Changes a player's currency balance through a POST to /player/currency and parses the server's
 * resulting balance. A zero amount is answered locally with the current balance and no network
 * call. The payload can carry a spend reason with metadata and an encoded store-and-item code. A
 * crystal spend that times out without an error shows a dialog whose report button emails the
 * request payload. CurrencySpendAction encodes one spend as a small dictionary with short keys.
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;
using System;

public class CurrencyUpdateResponseEventArgs : ServerEventArgs
{
	private const string CURRENCY = "currency";
	private const string BALANCE = "balance";
	private const string TOTAL_SPENT = "totalSpent";
	private const string FULFILLMENT = "pendingFulfillment";

	public ResourceCurrency currency;
	public int balance;
	public long totalSpent;
	public VirtualGoodFulfillment pendingFulfillment;

	public CurrencyUpdateResponseEventArgs()
	{
	}

	public CurrencyUpdateResponseEventArgs( int statusCode, Dictionary<string,object> data ) : base( statusCode, data )
	{
		this.currency = DataAccessHelper.GetEnum<ResourceCurrency>( CURRENCY, data );
		this.balance = DataAccessHelper.GetInt( BALANCE, data );

		if ( this.currency == ResourceCurrency.CRYSTAL )
		{
			// Total spent is read only for crystals; when the key is missing it takes
			// long.MinValue, which marks it as absent.
			this.totalSpent = DataAccessHelper.GetLong( TOTAL_SPENT, data, long.MinValue );
		}

		if(data.ContainsKey(FULFILLMENT))
		{
			// A pending fulfillment that is not a dictionary is ignored rather than reported.
			Dictionary<string, object> jsonObj = data[FULFILLMENT] as Dictionary<string, object>;
			if(jsonObj != null)
			{
				this.pendingFulfillment = new VirtualGoodFulfillment(jsonObj);
			}
		}
	}
}

public class CurrencySpendAction : DictionaryEncodable
{
	public ResourceCurrency currency;
	public int amount;
	public CurrencySpend reason = CurrencySpend.Undefined;
	public CurrencySpendAction(ResourceCurrency cur, int amount, CurrencySpend reason)
	{
		currency = cur;
		this.amount = amount;
		this.reason = reason;
	}
	public IDictionary<string,object> Encode()
	{
		IDictionary<string,object> jsonData = new Dictionary<string,object>();
		jsonData["cur"] = currency.ToString();
		jsonData["amt"] = amount;
		jsonData["rsn"] = reason.ToString();
		// Metadata is added only when present, so "meta" is absent for reasons without it.
		if (reason.metaData != null)
		{
			jsonData["meta"] = reason.metaData;
		}
		return jsonData;

	}
}

public class UpdateCurrencyRequest : ServerRequest
{
	public ResourceCurrency currency;
	public int amount;
	public CurrencyTransactionType op;
	public string storeId;
	public VirtualGoodTemplate item;
	public CurrencySpend reason = CurrencySpend.Undefined;

	private const string ENDPOINT = "/player/currency";

	public UpdateCurrencyRequest( ResourceCurrency currency, int amount, CurrencyTransactionType op = CurrencyTransactionType.SPEND, CurrencySpend reason = null, VirtualGoodTemplate item = null )
	{
		this.currency = currency;
		this.amount = amount;
		this.op = op;
		// Null becomes CurrencySpend.Undefined, so later code can read reason.reason without a
		// null check.
		if (reason == null)
		{
			reason = CurrencySpend.Undefined;
		}
		this.reason = reason;
		this.item = item;
		// The store id is captured at construction, not when the request is sent.
		this.storeId = ResourceManager.Instance.TemplateDatabase.ShopDatabase.StoreId;

	}

	public CurrencyUpdateResponseEventArgs response {
		get {
			return internalResponse as CurrencyUpdateResponseEventArgs;
		}
	}

	public override GameRequests RequestType()
	{
		return GameRequests.UPDATE_CURRENCY;
	}

	public override void SendToServer ()
	{
		// A zero change needs no round trip: a successful response with the account's local
		// balance is set at once, so IsComplete turns true without contacting the server.
		if ( amount == 0 )
		{
			CurrencyUpdateResponseEventArgs ev = new CurrencyUpdateResponseEventArgs();
			ev.success = true;
			ev.balance = PlayerDataManager.Instance.GetAccount().GetCurrencyBalance(this.currency);
			ev.currency = this.currency;
			this.internalResponse = ev;
			return; // no need to actually send the request.
		}

		base.SendToServer ();
	}

	public override ServerRequestArgs GetServerRequestArgs ()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		serverRequestArgs.payload["currency"] = currency.ToString();
		serverRequestArgs.payload["amount"] = amount;
		serverRequestArgs.payload["operation"] = op.ToString();
        // The reason and its metadata are sent only for a defined reason; an undefined one sends
        // neither key.
        if (reason.reason != CurrencySpend.Reason.Undefined)
        {
            serverRequestArgs.payload["reason"] = reason.reason.ToString();
            if (reason.metaData != null)
            {
                serverRequestArgs.payload["meta"] = reason.metaData;
            }
        }

        if (this.item != null && !string.IsNullOrEmpty(this.storeId))
        {
            // The item code is base64 of the UTF-8 text "storeId:itemId", for example store "s1"
            // and item "7" encode "s1:7"; it is sent only when both an item and a store id exist.
            var itemCode = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.storeId + ":" + this.item.id));
            serverRequestArgs.payload["ic"] = itemCode;
        }

		serverRequestArgs.payload["rId"] = PlayerDataManager.Instance.activeRealmId;
		return serverRequestArgs;
	}

	public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
	{
		internalResponse = new CurrencyUpdateResponseEventArgs( statusCode, jsonData );
	}

	public override void Dispose()
	{
		base.Dispose();
	}

	public override void OnTimeout()
	{
		base.OnTimeout();
		// The dialog appears only for a crystal spend that has no error recorded, so other
		// currencies, grants and failed requests time out silently.
		if ( this.currency == ResourceCurrency.CRYSTAL && this.op == CurrencyTransactionType.SPEND && this.error == null )
		{
			ErrorSystemManager.Instance.ShowActionAcknowledgementDialog(
				Localization.Get("errdialog.crystalSpendFailed.title"),
				string.Format(Localization.Get("errdialog.crystalSpendFailed.msg"), this.amount)
				, Localization.Get("errdialog.crystalSpendFailed.ignoreButton")
				, Localization.Get("errdialog.crystalSpendFailed.reportButton")
				, null
				, ReportCurrencyTimeout
				, true
			);
			
			UnityEngine.Debug.LogError(string.Format("Crystal Spend Timed Out: amount={0} op={1} reason={2}", this.amount, this.op, this.reason));
		}
	}
	
	public void ReportCurrencyTimeout()
	{
		// If PlayerDataManager does not exist there is no object to run the coroutine, so the
		// report is dropped.
		if (!PlayerDataManager.Exists())
		{
			return;
		}
		// The report carries a copy of the payload that was built for the timed-out request.
		AttributeMap p = new AttributeMap(this.serverRequestArgs.payload);
		PlayerDataManager.Instance.StartCoroutine(MailHelper.PromptForIssueEmail(
			"Tiny Realms Crystal Spend Timeout"
			, null
			, p
			, null));
	}
}
