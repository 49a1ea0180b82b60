/*
 * Holds references to six GUIStoreTarget buttons; Show only defers to the base HUDPrefabItem
 * behaviour.
 */
using UnityEngine;

public class ShopDialog : HUDPrefabItem
{
	public GUIStoreTarget currencyButton;
	public GUIStoreTarget defensesButton;
	public GUIStoreTarget productivityButton;
	public GUIStoreTarget resourcesButton;
	public GUIStoreTarget specialOffersButton;
	public GUIStoreTarget summonButton;
	
	public override void Show()
	{
		base.Show();
	}
}
