/*
 * Dashboard button that collects stored resources from a producing building. It activates only for
 * operating buildings that produce the configured resource, colours its icon by whether any of
 * that resource is stored, keeps that colour current from Update, and on click asks the building's
 * tile to collect.
 */
using UnityEngine;

public class MineDashboardButton : GUIDashboardButton
{
    private GameData.BuildingInstance mBuilding=null;
    public GameData.ResourceCurrency resource;

    /// <summary>
    /// The building that is currently mapped to this button.
    /// </summary>
    public GameData.BuildingInstance building
    {
        get { return mBuilding; }
        set { mBuilding = value; }
    }


    public override bool ActivateForBuilding( GameData.BuildingInstance building )
    {
        if (Singleton<GameManager>.Exists() &&
            Singleton<GameManager>.Instance.IsInRealmBuilderMode &&
            !showDuringRealmBuilder)
        {
            return false;
        }
        if ( building.DoesProduction(resource) && building.status == GameData.BuildingInstance.Status.Operating )
        {
            mBuilding = building;
            SetButtonColor();
            return true;
        }

        return false;
    }

    private void SetButtonColor()
    {
        int amount = mBuilding.GetStoredAmount( resource );
        bool hasResources = amount > 0;

        // A stored amount above zero gives the default colour; zero uses the disabled colour.
        icon.color = hasResources ? button.defaultColor : button.disabledColor;
    }

    private void Update()
    {
        if ( mBuilding != null && building.status == GameData.BuildingInstance.Status.Operating )
        {
            // Recolouring is skipped while alphaTween is enabled.
            if ( !alphaTween.enabled )
            {
                SetButtonColor();
            }
        }
    }

    public override void OnClick()
    {
        base.OnClick();
        if( IsClickable == false ) { return; }

        mBuilding.buildingTile.CollectStoredResources();
    }
}
