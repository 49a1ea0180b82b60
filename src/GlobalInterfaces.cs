using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Any dialog that has an Acknowledge or Okay button should implement this so that we can have a consistent experience
/// for Okay or Acknowledge button by routing EventSystems (i.e mouse) or UI (i.e. controller input) to its action
/// </summary>
public interface IClosable
{
	void Close();
}

/// <summary>
/// A quest map tile that can be tested against bounds and drawn for debugging.
/// </summary>
public interface IQuestMapTile
{
	ELNERO_MonoBehaviour monoBehaviour { get; }
	Bounds bounds { get; }

	void TestIntersection(Bounds bounds, int level);
	void DrawBounds();
}

/// <summary>
/// Interface for a purchase provider plugin
/// </summary>
public interface IPurchasePlugin
{
	/// <summary>
	/// Enable Delegate - Callback for when purchase plug-in is ready. Only call the intialize once this is called.
	/// </summary>
	void Enable();

	/// <summary>
	/// Disable Delegate - Callback for when purchase plug-in is not available. If we are not on iOS or OSX disable plugin.
	/// </summary>
	void Disable();

	/// <summary>
	/// Gets the product inventory.
	/// </summary>
	/// <param name="productIds">Product ids.</param>
	/// <param name="productInventoryCallback">Product inventory callback.</param>
	void GetProductInventory(string[] productIds, System.Action<List<ELNERO_IAPProduct>> productInventoryCallback);

	/// <summary>
	/// Exactly one of the three callbacks reports the outcome. Failure and cancellation carry a
	/// message.
	/// </summary>
	void Purchase(string ProductId, System.Action<ELNERO_Transaction> PurchaseSucceeded, System.Action<string> PurchaseFailed, System.Action<string> PurchaseCancelled);
}

/// <summary>
/// An object that receives named custom events at a world point.
/// </summary>
public interface ICustomEventReceiver
{
	// Cleans out any custom event handlers that were registered but no longer exist on the object instance
	void CheckForIllegalCustomEvents();
	// Receiver processes a custom event
	void ReceiveEvent(string customEventName, Vector3 originPoint);
	// Query to see if this receiver listens for a particular event
	bool SubscribesToEvent(string customEventName);
	void RegisterReceiver();
	void UnregisterReceiver();

	IList<AudioEventGroup> GetAllEvents();
}

/// <summary>
/// A download run as a coroutine. Check the status methods after it finishes, and dispose of it
/// when done.
/// </summary>
public interface IFileDownloader : System.IDisposable
{
	IEnumerator Download();
	bool IsSuccess();
	bool IsError();
	bool IsTimeout();

	string Data
	{
		get;
	}

	string ErrorMessage
	{
		get;
	}

	/// <summary>
	/// The HTTP status code of the response.
	/// </summary>
	int StatusCode
	{
		get;
	}
}
