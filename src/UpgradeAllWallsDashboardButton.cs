/*
 * Dashboard button that upgrades every wall in the active realm in one step. When a single wall is
 * selected, ActivateForBuilding splits all realm walls into upgradeable and not-upgradeable lists,
 * shows the summed upgrade cost of whichever list applies, and records in cantUpgradeAny which one
 * that is. Update recolours the cost label about once per interval from that same list. OnClick
 * either opens a confirmation that rebuilds the upgradeable set and upgrades it, or, when nothing
 * qualifies but some wall is below max level, a popup naming the stronghold level needed.
 */
using System.Collections;
using GarleVel.Utils;
using GarleVel.Realm;
using UnityEngine;
using System.Collections.Generic;

public class UpgradeAllWallsDashboardButton : GUIDashboardButtonWithCost
{
	/// <summary>
	/// Walls below max level whose upgrade requirements are met; mNotUpgradeableBuildings holds
	/// every other wall, including those at max level.
	/// </summary>
	ELNERO_List<TileItem> mBuildings;
    ELNERO_List<TileItem> mNotUpgradeableBuildings;
	/// <summary>
	/// Seconds accumulated since the last label colour check; labelCheckFrequency is the interval
	/// in seconds.
	/// </summary>
	float labelCheckLastCheck = 0;
	float labelCheckFrequency = 1;

    /// <summary>
    /// True when the button shows the cost of walls that cannot be upgraded, so Update checks
    /// affordability against mNotUpgradeableBuildings instead of mBuildings.
    /// </summary>
    bool cantUpgradeAny = false;

	public override bool ActivateForBuilding( GameData.BuildingInstance building )
	{
		// Don't use in the realm builder
        if (Singleton<GameManager>.Exists() &&
            Singleton<GameManager>.Instance.IsInRealmBuilderMode &&
            !showDuringRealmBuilder)
        {
            return false;
        }

		// Only when a single building is selected and the building is a wall
		InputStateTileMapController stateController = Singleton<InputManager>.Instance.CurrentStateController as InputStateTileMapController;

		// The as-cast above yields null for other controllers, which rejects the button here
		// instead of throwing.
		if(stateController != null && stateController.SelectedTileItems().Count == 1 && building.IsWall() &&
			Singleton<BaseBuildingManager>.Exists()) {
				
    		SetAllUpgradableWallsInRealm();

            // Outcomes in order: upgradeable walls show their total cost; all walls at max level
            // hide the button; otherwise not-upgradeable walls show their cost with cantUpgradeAny
            // set; anything else still shows the button without touching the cost label.
            if(mBuildings != null && mBuildings.Count > 0) {

                cantUpgradeAny = false;
                SetResourceCostFromMultiple(mBuildings);
                return true;
            }

            if(AreAllWallsMaxLevel()) {

                cantUpgradeAny = false;
                return false;
            }

            if(mNotUpgradeableBuildings != null && mNotUpgradeableBuildings.Count > 0) {

                cantUpgradeAny = true;
                SetResourceCostFromMultiple(mNotUpgradeableBuildings);
                return true;
            }

            cantUpgradeAny = false;
            return true;
		}

		return false;
	}

	private void SetResourceCostFromMultiple(ELNERO_List<TileItem> buildings) {

		if(buildings != null && buildings.Count > 0) {

			List<GameData.ResourceCost> costs = GetResourceCosts(buildings);

			if(costs != null && costs.Count > 0) {

				// Only the first cost entry is shown; GetResourceCosts sums every wall into that
				// entry.
				GameData.ResourceCost cost = costs[0];

                GUIResourceSprite resIcon = costIcon as GUIResourceSprite;

                resIcon.resource = cost.resource;

				costLabel.text = Text.FormatIntegerByMillions(cost.cost);
            }
		}
	}

	/// <summary>
	/// Returns the resource costs in a list. We only use the cost[0] currently, we may use more in the future.
	/// </summary>
	/// <returns>The resource costs.</returns>
	/// <param name="buildings">Buildings.</param>
	private List<GameData.ResourceCost> GetResourceCosts(ELNERO_List<TileItem> buildings) {

		// Returns null for a null or empty list, and an empty list when no item is a Building
		// below max level.
		if(buildings != null && buildings.Count > 0) {

			List<GameData.ResourceCost> resourceCosts = new List<GameData.ResourceCost>();

            for (int i = 0; i < buildings.Count; i++)
            {
                if (buildings[i] is Building && !((Building)buildings[i]).Data.IsMaxLevel && Singleton<BaseBuildingManager>.Exists())
                {
                    // The first eligible wall with costs seeds the result with copies of all its
                    // entries, so the running sum changes a copy rather than the objects
                    // GetUpgradeCosts returned. Each later wall adds only its first cost amount to
                    // entry 0, whatever its resource: walls costing 500, 500 and 800 give one
                    // entry of 1800. If the first wall's costs are null, the next eligible wall
                    // seeds instead.
                    if (resourceCosts.Count == 0)
                    {
                        // Get the cost
                        List<GameData.ResourceCost> costs = ((Building)buildings[i]).Data.GetUpgradeCosts();

                        // Add all the resource costs
                        if (costs != null)
                        {
                            for (int j = 0; j < costs.Count; j++)
                            {
                                resourceCosts.Add(new GameData.ResourceCost(costs[j].resource, costs[j].cost));
                            }
                        }
                    }
                    else
                    {
                        List<GameData.ResourceCost> costs = ((Building)buildings[i]).Data.GetUpgradeCosts();

                        if (costs != null && costs.Count > 0)
                        {
                            // Add the resource cost
                            resourceCosts[0].cost += costs[0].cost;
                        }
                    }
                }
            }

			return resourceCosts;
		}

		return null;
	}


	/// <summary>
	/// Sets the all upgradable walls in realm.
	/// </summary>
	void SetAllUpgradableWallsInRealm() {

		Realm realm = PlayerDataManager.Instance.GetActiveRealm();

		List<GameData.BuildingInstance> walls = realm.BuildingManager.FindAllBuildingsByTag("wall");

		// The lists are replaced only when walls were found and the constructor exists; otherwise
		// they keep what an earlier call stored.
		if(walls != null && Singleton<BaseBuildingManager>.Exists() && Singleton<BaseBuildingManager>.Instance.constructor != null) {

			mBuildings = new ELNERO_List<TileItem>();
            mNotUpgradeableBuildings = new ELNERO_List<TileItem>();

			for(int i = 0; i < walls.Count; i++) {

				// Walls failing either test, at max level or with unmet requirements, go to the
				// second list.
				if(!walls[i].IsMaxLevel && Singleton<BaseBuildingManager>.Instance.constructor.AreUpgradeReqsMet(walls[i])) {

					mBuildings.Add(walls[i].buildingTile);
				}
                else
                {
                    mNotUpgradeableBuildings.Add(walls[i].buildingTile);
                }
			}
		}
	}

    /// <summary>
    /// Returns true when every wall is at max level, but also when the wall list is null or empty
    /// or the manager or constructor is missing.
    /// </summary>
    bool AreAllWallsMaxLevel()
    {

        Realm realm = PlayerDataManager.Instance.GetActiveRealm();

        List<GameData.BuildingInstance> walls = realm.BuildingManager.FindAllBuildingsByTag("wall");

        if (walls != null && Singleton<BaseBuildingManager>.Exists() && Singleton<BaseBuildingManager>.Instance.constructor != null)
        {
            for (int i = 0; i < walls.Count; i++)
            {
                if (!walls[i].IsMaxLevel)
                {
                    return false;
                }
            }
        }

        return true;
    }

	void Update() {

        // Time accumulates every frame, but the counter resets only when a check actually runs, so
        // while a list or the constructor is missing the check retries each frame.
        labelCheckLastCheck += Time.deltaTime;

		if(labelCheckLastCheck >= labelCheckFrequency) {

            if ((!cantUpgradeAny && mBuildings != null) || (cantUpgradeAny && mNotUpgradeableBuildings != null)) {

    			if(Singleton<BaseBuildingManager>.Instance.constructor != null) {

    				labelCheckLastCheck = 0;

    				// Update debit label color
                    if (cantUpgradeAny)
                    {

                        // The colour is written only when it differs from the current one.
                        if (Singleton<BaseBuildingManager>.Instance.constructor.CanAffordUpgrade(mNotUpgradeableBuildings) && costLabel.color != Singleton<Tweakables>.Instance.UI.canAffordColour)
                        {
                            costLabel.color = Singleton<Tweakables>.Instance.UI.canAffordColour;
                        }
                        else if (!Singleton<BaseBuildingManager>.Instance.constructor.CanAffordUpgrade(mNotUpgradeableBuildings) && costLabel.color != Singleton<Tweakables>.Instance.UI.cantAffordColour)
                        {
                            costLabel.color = Singleton<Tweakables>.Instance.UI.cantAffordColour;
                        }
                    }
                    else
                    {
                        if (Singleton<BaseBuildingManager>.Instance.constructor.CanAffordUpgrade(mBuildings) && costLabel.color != Singleton<Tweakables>.Instance.UI.canAffordColour)
                        {
                            costLabel.color = Singleton<Tweakables>.Instance.UI.canAffordColour;
                        }
                        else if (!Singleton<BaseBuildingManager>.Instance.constructor.CanAffordUpgrade(mBuildings) && costLabel.color != Singleton<Tweakables>.Instance.UI.cantAffordColour)
                        {
                            costLabel.color = Singleton<Tweakables>.Instance.UI.cantAffordColour;
                        }
                    }
    			}
    		}
        }
	}

    /// <summary>
    /// Tells the player which stronghold level the first non-upgradeable wall below max level needs
    /// for its next level; falls back to the current stronghold level when no higher level is required or no
    /// data exists for the next level.
    /// </summary>
    public IEnumerator NoneUpgradeable() {

        if (mNotUpgradeableBuildings != null && mNotUpgradeableBuildings.Count >= 1)
        {

            GameData.BuildingInstance building = null;

            // Stops at the first Building with data that is below max level; max-level walls in
            // the list are skipped.
            for (int i = 0; i < mNotUpgradeableBuildings.Count && building == null; i++)
            {
                Building candidate = mNotUpgradeableBuildings[i] as Building;
                if (candidate != null && candidate.Data != null && !candidate.Data.IsMaxLevel)
                {
                    building = candidate.Data;
                }
            }

            if (building != null)
            {

                // Starts at the current stronghold level and is raised only when the wall's next
                // level has data requiring more. Example: stronghold 4, wall level 5, level 6
                // requiring 6 shows 6; requiring 3 shows 4.
                int nextStrongholdLevel = Singleton<BaseBuildingManager>.Instance.GetStrongholdLevel();

                int nextLevel = building.level + 1;

                if (building.template.buildLevelAttrs.ContainsKey(nextLevel))
                {

                    int requiredStrongholdLevel = building.template.buildLevelAttrs[nextLevel].requirements.strongholdLevel;

                    if (Singleton<BaseBuildingManager>.Instance.GetStrongholdLevel() < requiredStrongholdLevel)
                    {
                        nextStrongholdLevel = requiredStrongholdLevel;
                    }
                }

                Coroutine<PopUpDialogBox.Button> result = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(Localization.Get("buildingselectionHUD.NoneAreUpgradeableTitle"), string.Format(Localization.Get("buildingselectionHUD.NoneAreUpgradeable"), nextStrongholdLevel), Localization.Get("popup.ok"), false));

                yield return result.coroutine;
            }
        }
    }

	public override void OnClick() {
        base.OnClick();
        if( IsClickable == false ) { return; }

        if(mBuildings != null && mBuildings.Count > 0) {
            StartCoroutine(ConfirmUpgradeMultiple());
        } else if (mNotUpgradeableBuildings != null && mNotUpgradeableBuildings.Count > 0 && !AreAllWallsMaxLevel()) {
            // Reached only when nothing is upgradeable and some wall is still below max level, so
            // an all-max realm does nothing on click.
            StartCoroutine(NoneUpgradeable());
        }
	}

	public IEnumerator ConfirmUpgradeMultiple() {

		if(mBuildings == null || mBuildings.Count < 1) { yield break; }

		  // Get the total cost of the upgradeable walls
		  List<GameData.ResourceCost> costs = GetResourceCosts(mBuildings);

		  if(costs == null || costs.Count < 1) { yield break; }

		  // The message gets the upgradeable wall count, the summed first cost and the localized
		  // resource name, looked up by a key built from the enum value.
		  string msg = string.Format(Localization.Get("buildingselectionHUD.UpgradeAllDialog"), mBuildings.Count, costs[0].cost, Localization.Get(string.Format("enum.GameData.ResourceCurrency.{0}", costs[0].resource)));

          if (mNotUpgradeableBuildings != null && mNotUpgradeableBuildings.Count > 0)
          {
              // The count of walls that will be skipped is appended on a new line.
              msg = string.Format("{0}\n{1}", msg, string.Format(Localization.Get("buildingselectionHUD.NotUpgradeable"), mNotUpgradeableBuildings.Count));
          }

		  Coroutine<PopUpDialogBox.Button> result = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(Localization.Get("buildingselectionHUD.UpgradeAllTitle"), msg, Localization.Get("popup.yes"), Localization.Get("popup.no"), false));

		  yield return result.coroutine;

		  // Button1 is the first button passed to WaitForDialog, the one labelled with popup.yes.
		  if(result.Value == PopUpDialogBox.Button.Button1)
		  {  

			  // Upgrade all wall objects
			  if(mBuildings != null && Singleton<BaseBuildingManager>.Exists() && Singleton<BaseBuildingManager>.Instance.constructor != null) {

				    // Get the realm
				    Realm r = PlayerDataManager.Instance.GetActiveRealm();

				    // Build a new list
				    ELNERO_List<GameData.BuildingInstance> bi = new ELNERO_List<GameData.BuildingInstance>();

				    // Get all of the walls
				    List<GameData.BuildingInstance> walls = r.BuildingManager.FindAllBuildingsByTag("wall");

				    // Add them if we can upgrade them
				    for(int i = 0; i < walls.Count; i++) {

					    // Walls are fetched and tested again after the dialog closes, so the
					    // upgrade uses the realm's state at confirmation rather than the
					    // mBuildings list behind the message.
					    if(!walls[i].IsMaxLevel && Singleton<BaseBuildingManager>.Instance.constructor.AreUpgradeReqsMet(walls[i])) {

						    bi.Add(walls[i]);
					    }
				    }

				    // Upgrade the collected walls
				    if(bi != null) {
					    Singleton<BaseBuildingManager>.Instance.constructor.UpgradeBuildings(bi);
				    }
			  }

			  // The last yielded value is true after a confirmed upgrade and false when declined.
			  yield return(true);
		  }
		  else
		  {
			   yield return(false);
		  }
	}
}
