using System;

/// <summary>
/// Fired through the Dispatcher each time the store's product list is requested again.
/// </summary>
public class InAppPurchaseProductsReloadEvent : EventArgs
{
}
