/*
 * Shows a clickable collection marker over a producing building. It is visible only while the
 * building is operating and reports that its gold or ironite should be collected. Clicking it
 * collects the stored resources and does not select the building.
 */
using UnityEngine;

using GameData;
using GarleVel.Utils;

public class HUDMinePopup : HUDPopup
{
	protected override int drawLayer
	{
		get
		{
			// We want the mine popup to appear over busy popups.
			return base.drawLayer + 5;
		}
	}

	public Color defaultColor;
	public Color fullColor;

	private ResourceCurrency resource;

	public tk2dSlicedSprite backgroundSprite;
	public tk2dSprite arrowSprite;
		
	public override void Setup(Building tile)
	{
		base.Setup(tile);

		isClickable = true;
		IsShowing = false;

		SetResource(tile);

		clickSelectsBuilding = false;
	}

	private void SetResource(Building tile)
	{
		// Buildings that produce gold use GOLD. Every other building is treated as producing
		// ironite.
		if (tile.Data.DoesProduction(ResourceCurrency.GOLD))
		{
			resource = ResourceCurrency.GOLD;
		}
		else
		{
			resource = ResourceCurrency.IRONITE;
		}
	}

	public override void UpdateStatus(Building tile)
	{
		// Until a resource has been chosen, the update only runs Setup. Setup always picks GOLD or
		// IRONITE, so later updates run normally.
		if (resource == ResourceCurrency.UNDEFINED)
		{
			Setup (tile);
			return;
		}

		if (tile.Data.status == BuildingInstance.Status.Operating)
		{
			IsShowing = tile.Data.ShouldShowCollectionPopup(resource);
		}
		else
		{
			IsShowing = false;
		}

		if (IsShowing && backgroundSprite != null)
		{
			// Update color.
			bool canCollect = Singleton<BaseBuildingManager>.Instance.resources.GetAvailableStorage(resource) > 0;
			
			if (canCollect)
			{
				backgroundSprite.color = defaultColor;
				arrowSprite.color = defaultColor;
			}
			else
			{
				backgroundSprite.color = fullColor;
				arrowSprite.color = fullColor;
			}
		}
	}

	public override void Clicked()
	{
		base.Clicked();
		tile.CollectStoredResources();
	}
}
