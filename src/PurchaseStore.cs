/*
 * Models store products, platform transactions and purchase attempts, and drives in-app purchases
 * through a Google Play plugin. IAPManager.Init fills a static product dictionary from the plugin.
 * PerformPurchase checks an item against that dictionary, passes the product ID to the plugin,
 * then polls the Purchase status every frame. The plugin's success, failure and cancel callbacks
 * change that status. A success starts a server fulfillment request whose reply sets the final
 * Success or FulfillmentFailure. Only one purchase runs at a time, held in activePurchase, while
 * purchaseLog keeps each purchase that reached the store.
 */
using System;
using System.Collections.Generic;
using GameData;
using MiniJSON;
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using GarleVel.Player;
using GarleVel.Utils;
using Debug=UnityEngine.Debug;

#region Model Objects

/// <summary>
/// Gives plugin products, Google SKU data and catalog templates the same set of fields.
/// </summary>
public class ELNERO_IAPProduct
{
	public string productId;
	public string title;
	public string description;
	/// <summary>
	/// This default price has a leading symbol, so Purchase.price parses it as 0.
	/// </summary>
	public string price = "$ 0.00";
	public string currencyCode = "USD";
	public string formattedPrice;

	public ELNERO_IAPProduct() {}
	
	public ELNERO_IAPProduct(IAPProduct product)
	{
		this.productId = product.productId;
		this.title = product.title;
		this.price = product.price;
		this.description = product.description;
		this.currencyCode = product.currencyCode;
		this.formattedPrice = product.formattedPrice;
	}

	public ELNERO_IAPProduct(GoogleSkuInfo product)
	{
		this.productId = product.productId;
		this.title = product.title;
		this.price = product.price;
		this.description = product.description;
		this.currencyCode = product.priceCurrencyCode;
		// Google SKU data has one price string, so it fills both price and formattedPrice.
		this.formattedPrice = product.price;
	}

	public ELNERO_IAPProduct(VirtualGoodTemplate item)
	{
		this.productId = item.productId;
		this.title = item.ItemName;
		// Template costs are in cents: a cost of 499 gives price 4.99 and formattedPrice "$ 4.99",
		// always labelled USD.
		var convertedCost = item.cost.cost / 100f;
		this.currencyCode = "USD";
		this.price = convertedCost.ToString("0.00");
		this.description = item.ItemDescription;
		this.formattedPrice = ("$ " + convertedCost.ToString("0.00"));
	}
}

public class ELNERO_Transaction
{
	public string productIdentifier;
	public string transactionIdentifier;
	public string receiptJSON;
	public string signature;
	/// <summary>
	/// A constant, so every transaction counts as a single unit.
	/// </summary>
	public const int quantity = 1;
	public object originalData;

	public ELNERO_Transaction(object transactionData = null)
	{
		// Only Google Play purchases fill fields; any other input, including a
		// ELNERO_Transaction, leaves them all null.
		if(transactionData is GooglePurchase)
		{
			GooglePurchase gPlayPurchase = transactionData as GooglePurchase;
			productIdentifier = gPlayPurchase.productId;
			transactionIdentifier = gPlayPurchase.orderId;
			receiptJSON = gPlayPurchase.originalJson;
			signature = gPlayPurchase.signature;
		}
	}

	/// <summary>
	/// Returns originalData cast to a Google purchase, or null when it holds anything else or
	/// nothing; the constructor never assigns originalData.
	/// </summary>
	public GooglePurchase googlePlayPurchase { get { return originalData as GooglePurchase; } }
}

/// <summary>
/// One purchase attempt. Status goes from InProgress to FulfillmentInProgress after a store
/// success, and then to one of the done states.
/// </summary>
public class Purchase : DictionaryEncodable
{
	public int purchaseId;
	public TxStatus status;
	public string errorMsg;
	public VirtualGoodTemplate item;
	public int quantity;
	public ELNERO_Transaction transaction;
	public ELNERO_IAPProduct product;
	public string storeId;

	public Purchase ()
	{
	}

	/// <summary>
	/// Prefers the store product's price string. float.TryParse leaves 0 when it cannot parse, so
	/// "4.99" gives 4.99 but "$ 4.99" gives 0. With no product, it falls back to the template cost
	/// in cents divided by 100, which needs item to be set.
	/// </summary>
	public float price {
		get {
			if(this.product != null) {
				var parsedPriceStr = 0f;
				float.TryParse(this.product.price, out parsedPriceStr);
				return parsedPriceStr;
			}
			
			return item.cost.cost / 100f;
		}
	}
	public int priceInCents {
		// Rounds rather than truncates: 4.99 times 100 lands just below 499 in float math and
		// still becomes 499.
		get { return Mathf.RoundToInt(price * 100f); }
	}
	public string currencyCode { get {
		if(this.product != null)
			return product.currencyCode;
		return "USD";
	} }

	/// <summary>
	/// -1 means unknown; it is set from the server's costInCentsUSD only when fulfillment succeeds.
	/// </summary>
	public int priceInCentsUSD = -1;


	public bool IsDone()
	{
		// These four states end PerformPurchase's wait loop. InProgress and FulfillmentInProgress
		// keep it waiting.
		return status == TxStatus.Cancelled
			|| status == TxStatus.Failure
			|| status == TxStatus.Success
			|| status == TxStatus.FulfillmentFailure;
	}
	
	public bool IsFailure()
	{
		// Cancelled counts as done but not as a failure, so a cancel shows no error dialog.
		return status == TxStatus.Failure || status == TxStatus.FulfillmentFailure;
	}

	public bool IsItunesFailure()
	{
		// A failure counts as a store connection failure when the debug flag forces it or the
		// error text matches that message in any letter case.
		return (IsFailure() && (Tweakables.Instance.Errors.forcePurchaseFailureItunes || (!string.IsNullOrEmpty(errorMsg) && errorMsg.Equals("Cannot connect to iTunes Store", StringComparison.OrdinalIgnoreCase))));
	}

	/// <summary>
	/// Builds the dictionary that ToJSON serializes. item must be non-null because it is always
	/// encoded. A missing transaction is written as the strings "null" and "none" rather than left
	/// out, while signature is left out when absent.
	/// </summary>
	public IDictionary<string, object> Encode ()
	{
		IDictionary<string, object> dict = new Dictionary<string, object>();
		dict["pid"] = purchaseId;
		dict["status"] = status.ToString();
		dict["err"] = errorMsg;
		dict["item"] = item.Encode();
		dict["qty"] = quantity;
		dict["tx"] = transaction != null ? transaction.ToString() : "null";
		dict["receipt"] = transaction != null ? transaction.receiptJSON : "none";
		if(transaction != null && transaction.signature != null)
			dict["signature"] = transaction.signature;

		return dict;
	}

	public string ToJSON () {
		return MiniJSON.Json.Serialize(Encode());
	}
}

#endregion

#region Manager

public class IAPManager : ELNERO_MonoBehaviour {
	#region Fields and Properties
	/// <summary>
	/// Cleared in OnDestroy, so the next Instance access creates a new manager instead of returning
	/// a destroyed one.
	/// </summary>
	private static IAPManager instance = null;
	public static IAPManager Instance {
		get {
			if(instance == null) {
				GameObject manager = new GameObject("_IAPManager");
				DontDestroyOnLoad(manager);
				instance = manager.AddComponent<IAPManager>();
			}
			return instance;
		}
	}
	private void OnDestroy() {
		instance = null;
	}
	
	public IPurchasePlugin PurchasePlugin;
	private bool productsReloading = false;
	/// <summary>
	/// Static, so the loaded inventory outlives a destroyed and recreated manager; keyed by store
	/// product ID.
	/// </summary>
	private static IDictionary<string, ELNERO_IAPProduct> products = new Dictionary<string, ELNERO_IAPProduct>();
	/// <summary>
	/// Set only while PerformPurchase waits on the plugin, and the failure and cancel callbacks act
	/// on it alone.
	/// </summary>
	private Purchase activePurchase = null;
	private readonly bool purchaseThroughAppStore = true;
	/// <summary>
	/// Starts at 1 and goes up on every PerformPurchase call, rejected ones included; orphan
	/// purchases keep the default 0.
	/// </summary>
	private int purchaseSequence = 1;
	/// <summary>
	/// Keeps each purchase that reached the store, so PurchaseSucceeded can match a success by
	/// transaction ID when it is not for the active purchase.
	/// </summary>
	private ELNERO_List<Purchase> purchaseLog = new ELNERO_List<Purchase>();
	#endregion

	#region Public Methods

	public void Init( )
	{
		debugLoggingEnabled = true;
		// The plugin is enabled before inventory is requested; OnDisable disables it again.
		PurchasePlugin = new GooglePlayPurchasePlugin();
		PurchasePlugin.Enable();
		string[] productList = ResourceManager.Instance.ShopDatabase.GetProductIdentifiers();
		if(Tweakables.Instance.Errors.forceItunesProductInitFailure)
		{
			productListRequestFailedEvent("Forced failure of iTunes init");
		}
		else
		{
			// Inventory is requested only while the static cache is empty, so a later Init creates
			// and enables a new plugin but skips the request.
			if(products != null && products.Count == 0)
				PurchasePlugin.GetProductInventory(productList, ProductDataCallback);
		}
	}

	private void OnDisable() {
		if (PurchasePlugin != null)	{
			PurchasePlugin.Disable ();
		}
	}

	private void ProductDataCallback(List<ELNERO_IAPProduct> productList) {
		debug ("productListReceivedEvent. total products received: " + productList.Count);
		
		for(var count = 0; count < productList.Count; ++count) {
			// Entries are overwritten by product ID, so for a duplicate ID the last product in the
			// list wins.
			products[productList[count].productId] = productList[count];
		}
	}

	public bool IsPurchaseProductsLoaded()
	{
		return (products != null && products.Count > 0);
	}

	public void ReloadPurchaseProducts()
	{
		// Skips when a reload is already marked running or products are already present.
		if (!productsReloading && !IsPurchaseProductsLoaded())
		{
			StartCoroutine(DoReloadPurchaseProducts());
		}
	}

	private IEnumerator DoReloadPurchaseProducts(int timeoutSeconds = 5)
	{
		var productIds = ResourceManager.Instance.ShopDatabase.GetProductIdentifiers();
		var sw = new Stopwatch();
		try
		{
			// Each round fires the reload event, then waits timeoutSeconds (5 by default) of real
			// time before checking. Rounds repeat until products are loaded and no reload is
			// marked running.
			do
			{
				Dispatcher.FireEvent<InAppPurchaseProductsReloadEvent>(this);
				sw.Reset();
				sw.Start();
				while(sw.Elapsed.TotalSeconds < timeoutSeconds) 
					yield return null;
			} while (productsReloading || !IsPurchaseProductsLoaded());
		}
		finally
		{
			// Resets the running flag when the loop ends, so ReloadPurchaseProducts can start
			// another reload.
			productsReloading = false;
		}
	}

	public bool IsUsingAppStore {
		get {
			return purchaseThroughAppStore;
		}
	}

	public ELNERO_IAPProduct GetProduct(VirtualGoodTemplate item)
	{
		// Returns null when the item's product ID is not in the loaded inventory.
		if(products == null) return null;
		ELNERO_IAPProduct product = null;
		products.TryGetValue(item.GetProductId(), out product);
		return product;
	}

	/// <summary>
	/// Runs as a coroutine; near the end it yields a bool that tells a caller reading yielded
	/// values whether the purchase succeeded.
	/// </summary>
	public IEnumerator PerformPurchase(VirtualGoodTemplate item)
	{
		string title, msg;
		title = LanguageManager.TryAndGetLocString("errdialog.purchase.inprogress.title","Please Wait!");
		msg = LanguageManager.TryAndGetLocString("errdialog.purchase.inprogress.msg","Your purchase is being processed.  Please wait.");
		ErrorSystemManager.Instance.ShowInProgressDialog(title, msg, false);

		debug("PerformPurchase of {0}", item.id);
		// The ID is taken before any check, so rejected attempts still use up a sequence number.
		var purchase = new Purchase {purchaseId = this.purchaseSequence++,
			status = TxStatus.InProgress, item = item, quantity = 1,
			storeId = ResourceManager.Instance.TemplateDatabase.ShopDatabase.StoreId};
		if(activePurchase != null)
		{
			debug("In-app Purchase is already in progress");
			purchase.errorMsg = "In-app Purchase is already in progress";
			purchase.status = TxStatus.Failure;
		}
		else if(products == null || products.Count == 0)
		{
			Debug.Log("IAP manager has not initialized, no products registered");
			purchase.errorMsg = "IAP manager has not initialized";
			purchase.status = TxStatus.Failure;
		}
		else if(string.IsNullOrEmpty(item.GetProductId()))
		{
			Debug.Log("Requested purchase item does not have a valid product ID: " + item.GetProductId());
			purchase.errorMsg = "Requested purchase item does not have a valid product ID: " + item.GetProductId();
			purchase.status = TxStatus.Failure;
		}
		// The lookup runs even after an earlier check failed, and a missing product overwrites
		// errorMsg. With an empty inventory, the message ends up as "Product does not match
		// anything".
		ELNERO_IAPProduct product = null;
		if(products != null && !string.IsNullOrEmpty(item.GetProductId()))
			products.TryGetValue(item.GetProductId(), out product);
		if(product == null)
		{
			Debug.Log("Product does not match anything: " + item.GetProductId());
			purchase.errorMsg = "Product does not match anything";
			purchase.status = TxStatus.Failure;
		}
		else
		{
			purchase.product = product;
		}
		if(!purchase.IsFailure())
		{
			// Only purchases that pass every check become active and are logged.
			activePurchase = purchase;
			purchaseLog.Add(purchase);
			var productId = product.productId;

			if (Debug.isDebugBuild && Tweakables.Instance.Errors.forcePurchaseFailureItunes)
			{
				debug("WARNING: Attempting to force a purchase failure by setting product ID to null");
				productId = null;
			}

			debug(string.Format("Initiating IAP purchase of item {0}", productId));
			// The plugin reports back through the three callbacks. A success leads to server
			// fulfillment, so the loop below ends only when fulfillment finishes or the store
			// reports a failure or cancel.
			PurchasePlugin.Purchase(productId, PurchaseSucceeded, PurchaseFailed, PurchaseCancelled);
			while(!purchase.IsDone())
			{
				yield return null; // wait until we get a reply
			}
			// Clearing here lets the next PerformPurchase proceed; until then, any other call
			// fails at the first check.
			activePurchase = null;
		}
		
		ErrorSystemManager.Instance.HideInProgressDialog();
		if(purchase.IsFailure())
		{
			if(purchase.IsItunesFailure())
			{
				title = LanguageManager.TryAndGetLocString("errdialog.purchase.itunesfail.title","Purchase Error!");
				msg = LanguageManager.TryAndGetLocString("errdialog.purchase.itunesfail.msg","Your purchase did complete successfully. Please check your internet connection and try again.");
				string buttonTxt = LanguageManager.TryAndGetLocString("errdialog.continue.button","Continue");

                // Waits for the acknowledgement dialog's coroutine to finish before continuing.
                var errDialogResult = this.StartCoroutine<bool>(ErrorSystemManager.Instance.ShowAcknowledgementDialog(title, msg, buttonTxt, true));
                yield return errDialogResult.coroutine;
			}
			else
			{
				title = LanguageManager.TryAndGetLocString("errdialog.purchase.fail.title","Purchase Error!");
				msg = LanguageManager.TryAndGetLocString("errdialog.purchase.fail.msg","There has been an error in processing your purchase.  Please contact us with the details of your purchase and we'll update your account with any missing items you should have received.  We apologize for the issue you have experienced.");
				string buttonTxt = LanguageManager.TryAndGetLocString("errdialog.contact.button","Contact Us");
				
				ErrorSystemManager.Instance.ShowPurchaseErrorDialog(title, msg, buttonTxt, purchase);
				// Polls each frame until the contact dialog closes, so the event below fires only
				// after the player dismisses it.
				while(ErrorSystemManager.Instance.IsPurchaseErrorDialogVisible())
				{
					yield return null;
				}
			}
		}

		// Fired for every outcome, including failed checks and cancels.
		Dispatcher.FireEvent<InAppPurchaseEvent>(this, new InAppPurchaseEvent(purchase));
		
		yield return purchase.status == TxStatus.Success;
		yield return null;
	}
	#endregion
	
	#region Private Methods
	private void PurchaseSucceeded(ELNERO_Transaction transaction)
	{
		debug("purchaseSuccessfulEvent: " + transaction);
		
		// The first condition should be what typically happens, otherwise we should check purchaseLog for already existing items that
		// we see TxStatus.Success or fulfillment in process and check for that
		
        if (activePurchase != null && activePurchase.item.productId.Equals(transaction.productIdentifier))
        {
            // Moving to FulfillmentInProgress before starting the request sends a repeated success
            // callback for this purchase to the log-only branch instead of fulfilling it twice.
            if (activePurchase.status == TxStatus.InProgress)
            {
                activePurchase.status = TxStatus.FulfillmentInProgress;
                activePurchase.transaction = new ELNERO_Transaction(transaction);
                // The incoming transaction, not the stored copy, supplies the transaction ID and
                // receipt for the server request.
                StartCoroutine(doServerFulfillmentAndFinishTx(transaction, activePurchase));
            }
            else if (activePurchase.status == TxStatus.FulfillmentInProgress)
            {
                Debug.Log(string.Format("Purchase transaction {0} is currently being fulfilled", activePurchase.transaction.transactionIdentifier));
            }
            else if (activePurchase.IsDone())
            {
                Debug.Log(string.Format("Purchase transaction {0} is already done: {1}", activePurchase.purchaseId, activePurchase.status));
            }
        }
        else
        {
            // Attempt to resolve; check purchase log for an entry that matches
            Purchase match = null;
            // Falls back to searching logged purchases by transaction ID, and the first match
            // wins.
            for (int i = 0; i < purchaseLog.Count; i++)
            {
                if (purchaseLog[i].transaction != null && purchaseLog[i].transaction.transactionIdentifier.Equals(transaction.transactionIdentifier))
                {
                    match = purchaseLog[i];
                    break;
                }
            }

            if (match != null)
            {
                if (match.status == TxStatus.InProgress)
                {
                    match.status = TxStatus.FulfillmentInProgress;
                    match.transaction = new ELNERO_Transaction(transaction);
                    StartCoroutine(doServerFulfillmentAndFinishTx(transaction, match));
                }
                else if (match.status == TxStatus.FulfillmentInProgress)
                {
                    Debug.Log(string.Format("Purchase transaction {0} is currently being fulfilled", match.transaction.transactionIdentifier));
                }
                else if (match.IsDone())
                {
                    Debug.Log(string.Format("Purchase transaction {0} is already done: {1}", match.purchaseId, match.status));
                }
            }
            else
            {
                // Handle orphan transaction
                Debug.LogError("Orphaned transaction detected: " + transaction.ToString());
                // A success with no matching purchase is still fulfilled when its product ID maps
                // to a catalog item. The recovered purchase is not added to purchaseLog and has no
                // store product, so its price comes from the template.
                var product = ResourceManager.Instance.ShopDatabase.LookupByProductID(transaction.productIdentifier);
                
                if (product != null)
                {
                    var orphanPurchase = new Purchase();
                    orphanPurchase.item = product;
                    orphanPurchase.status = TxStatus.FulfillmentInProgress;
                    orphanPurchase.quantity = 1;
                    orphanPurchase.transaction = new ELNERO_Transaction(transaction);
                    
                    StartCoroutine(doServerFulfillmentAndFinishTx(transaction, orphanPurchase));
                }
                else
                {
                    // A product ID that maps to no catalog item is only logged, and nothing is
                    // fulfilled.
                    debug("Recieved sucessful purchase event for an item we can't find: " + transaction);
                }
            }
        }
	}
	/**
	 * Called when purchase log fails for error other than user cancelled, in which case the unity processes a purchaseCancelledEvent
	 */
	private void PurchaseFailed(string error)
	{
		// If the item is some unity catalog item or we don't know based purely on the identifier then we should only mark it
		// as failed and leave it there until we know for certain it has failed.
		
		if (activePurchase != null)
		{
			// Moving to a done state ends PerformPurchase's wait loop; with no active purchase,
			// the callback does nothing.
			activePurchase.status = TxStatus.Failure;
			activePurchase.errorMsg = error;
		}
	}

	/**
	 * User cancelled purchasing items, note this is triggered regardless of if the purchase actually exists or not, so check for nulls
	 */
	private void PurchaseCancelled(string error)
	{
		// If the item is some unity catalog item or we don't know based purely on the identifier then we should only mark it
		// as failed and leave it there until we know for certain it has failed.
		
		if (activePurchase != null)
		{
			// Cancelled is done but not a failure, so PerformPurchase skips the error dialog.
			activePurchase.status = TxStatus.Cancelled;
			activePurchase.errorMsg = error;
		}
	}
	
	private IEnumerator doServerFulfillmentAndFinishTx(ELNERO_Transaction currentTx, Purchase purchase) {
		// The using block disposes the request once its reply has been handled.
		using(var request = new InAppPurchaseFulfillmentRequest(purchase, currentTx.transactionIdentifier, currentTx.receiptJSON)) {
			debug("Send fulfillment request to server: {0} - item {1}", currentTx.transactionIdentifier, purchase.item.id);
			request.SendToServer();
			while(!request.IsComplete) { yield return null; }
			bool success = request.response != null && request.response.success;
			if(success)
			{
				debug("Finishing transaction {0} - item {1}", currentTx.transactionIdentifier, purchase.item.id);
				// Success is set only after the server confirms, and this is what releases
				// PerformPurchase for a normal purchase.
				purchase.status = TxStatus.Success;
				purchase.priceInCentsUSD = request.response.costInCentsUSD;
				
				var account = PlayerDataManager.Instance.GetAccount();
				if (account != null) {
					// Account updates are skipped when no account is loaded, but the purchase is
					// still marked successful.
					if (request.response.pendingFulfillment != null)
					{
						Debug.Log("Pending fulfillment found in response, adding to player account");
						account.AddPendingFulfillment(request.response.pendingFulfillment);
					}
					// Adds one to the player's IPC stat and notifies listeners that the stats
					// changed.
					account.stats.Increment("IPC", 1);
					Dispatcher.FireEvent<PlayerStatsChangedEventArgs>(this, 
						new PlayerStatsChangedEventArgs(account));
				}
			}
			else if(request.response != null)
			{
				// A server reply that reports failure takes precedence over a transport error. If
				// there is neither a reply nor an error, the status stays FulfillmentInProgress.
				Debug.LogError("Failed fulfillment for purchase with the server: " + request.response.errorCode + " - " + request.response.errorMessage);
				purchase.status = TxStatus.FulfillmentFailure;
				purchase.errorMsg = request.response.errorMessage;
			}
			else if(request.error != null)
			{
				Debug.LogError("Failed fulfillment for purchase with the server: " + request.error.errorCode);
				purchase.status = TxStatus.FulfillmentFailure;
				purchase.errorMsg = request.error.errorMessage;
			}
		}
	}

	private void productListRequestFailedEvent(string error)
	{
		// Fires the error event even when no dialog can be shown.
		Dispatcher.FireEvent<GameClientErrorEventArgs>(this, 
			new GameClientErrorEventArgs(GameClientErrorEventArgs.ErrorType.IAPProductListFailure, error));
		
		if(ErrorSystemManager.Exists())
		{
			string title = "iTunes Load Error!";
			string msg = "Tiny Realms is unable to load data from iTunes. Would you like to reload the game or continue playing with in-app purchases disabled for this session?";
			title = LanguageManager.TryAndGetLocString("errdialog.iapinitfailure.title.google",title);
			msg = LanguageManager.TryAndGetLocString("errdialog.iapinitfailure.msg.google",msg);
			string restartButtonTxt = Localization.Get("errdialog.restart.button");
			string continueButtonTxt = Localization.Get("errdialog.continue.button");
			
			// If the user hasn't created an account and logged in yet, or then we have to hold off on live loading 
			GameInitializer.Instance.PauseInitialization();
			// Initialization stays paused until a button is chosen. Restart reloads the game.
			// Continue resumes with the product cache still empty, so later PerformPurchase calls
			// fail for lack of products.
			ErrorSystemManager.Instance.ShowActionAcknowledgementDialog(title, msg, restartButtonTxt, continueButtonTxt, 
				ErrorRestartGameButtonClicked, DisablePurchasesAndContinueButtonClicked, true);
		}
	}
	
	private void ErrorRestartGameButtonClicked()
	{
		SceneManager.Instance.RestartGame();
	}
	
	
	private void DisablePurchasesAndContinueButtonClicked()
	{
		GameInitializer.Instance.ResumeInitialization();
	}

	#endregion
}
#endregion
