/*
 * Dashboard button that only adds a cost icon and a cost label for other code to fill.
 */
using UnityEngine;

public class GUIDashboardButtonWithCost : GUIDashboardButton
{
	public UISprite costIcon;
	public ELNERO_UILabel costLabel;
}
