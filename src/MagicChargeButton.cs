/*
 * Dashboard button that refills a magic building's charge by spending resources.
 * ActivateForBuilding stores the building and calls SetCost to show the refill price. OnClick
 * starts DoRefillCharge when the charge is below the level's maximum, and DoRefillCharge waits for
 * the spend, then fills the charge, marks the realm dirty, plays tile effects and refreshes the
 * label.
 */
using System.Collections;
using GarleVel.Utils;
using UnityEngine;
using System.Collections.Generic;

public class MagicChargeButton : GUIDashboardButton
{
    private GameData.BuildingInstance mBuilding;

    public ELNERO_UILabel costLabel;
    public GUIResourceSprite costSprite;

    public override bool ActivateForBuilding( GameData.BuildingInstance building )
    {
        if (Singleton<GameManager>.Exists() &&
            Singleton<GameManager>.Instance.IsInRealmBuilderMode &&
            !showDuringRealmBuilder)
        {
            return false;
        }
        mBuilding = building;
        SetCost();
        return base.ActivateForBuilding( building );
    }

    public override void OnClick()
    {
        base.OnClick();
        // A full building gets no spend request; the base click still runs first.
        if( mBuilding.charge < mBuilding.template.GetMaximumCharge( mBuilding.level ) )
        {
            StartCoroutine( DoRefillCharge() );
        }
    }


    private IEnumerator DoRefillCharge() {
        bool returnValue = false;
        ResourceController resources = Singleton<BaseBuildingManager>.Instance.resources;
        List<GameData.ResourceCost> costs = mBuilding.GetChargeRefillCost();
        var reason = new CurrencySpend(CurrencySpend.Reason.RefillCharge);
        // The spend runs as a coroutine on BaseBuildingManager, and this coroutine waits on it
        // before reading the bool it produced.
        Coroutine<bool> spendResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(resources.TrySpendResources(costs, reason, false));

        yield return spendResult.coroutine;

        if( spendResult.Value == true )
        {
            // Set only after the spend succeeded; on failure the charge is left as it was.
            mBuilding.charge = mBuilding.template.GetMaximumCharge( mBuilding.level );

            Singleton<GameManager>.Instance.CurrentRealm.MarkDirty( this );

            // We've spent the resources to refill it, and set the charge.

            // Return the result to the caller
            returnValue = true;

            mBuilding.buildingTile.PlayCompletedEffect();

            mBuilding.buildingTile.AddMagicBuildingEffect();
        }

        // Set the label text
        SetCost();

        // SetCost has already run on both paths, so the label matches the current refill cost; the
        // yielded bool reports whether the spend succeeded.
        yield return returnValue;
        yield break;
    }

    private void SetCost()
    {
        List<GameData.ResourceCost> costs = mBuilding.GetChargeRefillCost();

        // Exactly one cost entry is expected; any other count logs an error and leaves the labels
        // untouched.
        if( costs.Count != 1 )
        {
            Debug.LogError( "Unexpected number of Resource Costs" );
            return;
        }
        else
        {
            GameData.ResourceCost cost = costs[0];

            // A positive cost shows the amount and resource with the max-charge caption; a zero or
            // negative cost hides both and shows the full caption in the disabled colour.
            if( cost.cost > 0 )
            {
                costLabel.text = Text.FormatIntegerByMillions( cost.cost );
                costSprite.resource = cost.resource;
                nameLabel.text = Localization.Get("infoDialog.stat.maxCharge");

                costLabel.gameObject.SetActive( true );
                costSprite.gameObject.SetActive( true );

                icon.color = button.defaultColor;
            }
            else
            {
                costLabel.gameObject.SetActive( false );
                costSprite.gameObject.SetActive( false );
                nameLabel.text = Localization.Get("callToAction.full");

                icon.color = button.disabledColor;
            }
        }
    }
}
