/*
 * Dashboard button that pays to complete a building's construction or upgrade at once.
 * ActivateForBuilding accepts only constructing or upgrading buildings and writes the current
 * finish cost into CostLabel. Update re-reads that cost each frame and turns the label red when it
 * exceeds the crystal balance, and OnClick hands the building to the constructor's completion
 * request.
 */
using UnityEngine;

public class PayToFinishDashboardButton : GUIDashboardButton {
    private GameData.BuildingInstance mBuilding = null;

    public ELNERO_UILabel CostLabel;

    public override bool ActivateForBuilding(GameData.BuildingInstance building) {
        if (Singleton<GameManager>.Exists() &&
            Singleton<GameManager>.Instance.IsInRealmBuilderMode &&
            !showDuringRealmBuilder)
        {
            return false;
        }

        // Only building constructions are supported
        if (building.status == GameData.BuildingInstance.Status.Constructing || building.status == GameData.BuildingInstance.Status.Upgrading) {
            if (CostLabel != null) {
                // The cost is fetched at activation, so the text is a snapshot; Update only
                // recolours it.
                int cost = Singleton<BaseBuildingManager>.Instance.constructor.GetCostToFinish(building);

                // Set the cost label
                CostLabel.text = cost.ToString();
            }

            mBuilding = building;

            return true;
        } else {
            return false;
        }
    }

    private void Update() {
        if (mBuilding != null) {
            // The affordability check runs only when the building has a last action time.
            if (mBuilding.lastActionTime.HasValue) {
                // Get the cost to finish
                int cost = Singleton<BaseBuildingManager>.Instance.constructor.GetCostToFinish(mBuilding);

                // Can we afford this?
                if (cost > PlayerDataManager.Instance.GetAccount().GetCrystalBalance()) {
                    // Change the color of the text
                    CostLabel.color = Color.red;
                } else {
                    // Change the color of the text
                    CostLabel.color = Color.white;
                }
            }
        }
    }

    public override void OnClick() {
        base.OnClick();
        if( IsClickable == false ) { return; }

        if (mBuilding != null) {
            // inFux is true only while FUXManager exists and reports itself incomplete; it is
            // passed on to the completion request.
            bool inFux = false;
            if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete) {
                inFux = true;
            }
            Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(Singleton<BaseBuildingManager>.Instance.constructor.RequestCompleteWorkOnBuilding(mBuilding, inFux));
        }
    }
}
