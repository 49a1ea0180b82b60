/*
 * Drives a dashboard button that upgrades several selected walls at once. ActivateForBuilding
 * sorts the current tile-map selection into upgradeable and non-upgradeable lists, decides whether
 * the button shows, and writes a summed cost into the cost label. Those two lists and the
 * cantUpgradeAny flag are shared with Update, which recolours the label by affordability about
 * once a second. A click then opens either a yes/no confirmation that upgrades the upgradeable
 * list or, when nothing qualifies, a dialog naming the stronghold level needed. Until
 * ActivateForBuilding has run, both lists are null and a click does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;


public class UpgradeMultipleDashboardButton : GUIDashboardButtonWithCost
{
	/// <summary>
	/// Selected buildings that pass every upgrade check; mNotUpgradeableBuildings takes the rest of
	/// the selection, including tile items that are not Buildings.
	/// </summary>
	ELNERO_List<TileItem> mBuildings;
    ELNERO_List<TileItem> mNotUpgradeableBuildings;

    /// <summary>
    /// Seconds between affordability checks in Update.
    /// </summary>
    private float labelCheckFrequency = 1f;
	private float labelCheckLastCheck = 0f;

	/// <summary>
	/// True when the button is shown only to explain that none of the selection can be upgraded;
	/// Update then checks affordability against mNotUpgradeableBuildings instead of mBuildings.
	/// </summary>
	private bool cantUpgradeAny = false;

    public override bool ActivateForBuilding(GameData.BuildingInstance building)
    {
        // The button stays hidden in realm builder mode unless it is flagged to show there.
        if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode && !showDuringRealmBuilder)
            return false;

        InputStateTileMapController stateController = Singleton<InputManager>.Instance.CurrentStateController as InputStateTileMapController;

        // The multi-upgrade path needs more than one selected item, a wall as the activating
        // building and an existing constructor, because the sorting step calls the constructor's
        // AreUpgradeReqsMet.
        if (stateController != null && stateController.SelectedTileItems().Count > 1 && building.IsWall() && Singleton<BaseBuildingManager>.Exists() && Singleton<BaseBuildingManager>.Instance.constructor != null)
        {
            SetAllUpgradableWallsFromSelected();
            if (mBuildings != null && mBuildings.Count > 0)
            {
                cantUpgradeAny = false;
				SetResourceCostFromMultiple(mBuildings);
                return true;
            }

        }
        else
        {
            // In every other case both lists are cleared, so a later click or Update acts on
            // nothing left over from a previous selection.
            mBuildings = new ELNERO_List<TileItem>();
            mNotUpgradeableBuildings = new ELNERO_List<TileItem>();
        }

        // This check is also reached when a multi-wall selection had no upgradeable item. It
        // returns true for an empty selection or when there is no tile-map controller, so the
        // button stays hidden in those cases.
        if (AreAllSelectedWallsMaxLevel())
        {
            cantUpgradeAny = false;
            return false;
        }
        else if (mNotUpgradeableBuildings != null && mNotUpgradeableBuildings.Count > 0)
        {
            // Example: three walls are selected, none at max level and none meeting its
            // requirements. All three land here, the button shows their summed cost, and a click
            // explains what is blocking the upgrade.
            cantUpgradeAny = true;
            SetResourceCostFromMultiple(mNotUpgradeableBuildings);
            return true;
        }
        else
        {
            cantUpgradeAny = false;
            return false;
        }
    }

    private void SetAllUpgradableWallsFromSelected()
    {
        InputStateTileMapController stateController = Singleton<InputManager>.Instance.CurrentStateController as InputStateTileMapController;

        if (stateController != null)
        {
            ELNERO_List<TileItem> selectedBuildings = stateController.SelectedTileItems();
            mBuildings = new ELNERO_List<TileItem>();
            mNotUpgradeableBuildings = new ELNERO_List<TileItem>();

            // An item goes to mBuildings only if it is a Building, below max level and meets its
            // upgrade requirements; anything else goes to the other list.
            for (int i = 0; i < selectedBuildings.Count; i++)
            {
                if (selectedBuildings[i] is Building && !(selectedBuildings[i] as Building).Data.IsMaxLevel
                    && Singleton<BaseBuildingManager>.Instance.constructor.AreUpgradeReqsMet((selectedBuildings[i] as Building).Data)) //check individual reqs
                {
                    mBuildings.Add(selectedBuildings[i]);
                }

                else
                {
                    mNotUpgradeableBuildings.Add(selectedBuildings[i]);
                }
            }
        }
    }

    private bool AreAllSelectedWallsMaxLevel()
    {
        InputStateTileMapController stateController = Singleton<InputManager>.Instance.CurrentStateController as InputStateTileMapController;

        if (stateController != null)
        {
            ELNERO_List<TileItem> selectedBuildings = stateController.SelectedTileItems();

            for (int i = 0; i < selectedBuildings.Count; i++)
            {
                // A single item that is not a Building, or is below max level, makes the answer
                // false.
                if (!(selectedBuildings[i] is Building) || !(selectedBuildings[i] as Building).Data.IsMaxLevel)
                { 
                    return false;
                }
            }
        }
        return true;
    }

	private void SetResourceCostFromMultiple(ELNERO_List<TileItem> buildings)
	{
		if (buildings != null && buildings.Count > 0)
		{
			List<GameData.ResourceCost> totalCosts = GetResourceCosts (buildings);


			if (totalCosts != null && totalCosts.Count > 0)
			{
				// Only the first resource of the totals is displayed on the button.
				GameData.ResourceCost cost = totalCosts[0];

				GUIResourceSprite resourceSprite = costIcon as GUIResourceSprite;
				resourceSprite.resource = cost.resource;
				
				costLabel.text = GarleVel.Utils.Text.FormatIntegerByMillions(cost.cost);
			}
		}
	}

    private List<GameData.ResourceCost> GetResourceCosts(ELNERO_List<TileItem> buildings)
    {


        if (buildings != null && buildings.Count > 0)
        {
			List<GameData.ResourceCost> totalCosts = new List<GameData.ResourceCost>();

            for (int i = 0; i < buildings.Count; i++)
            {
                // Max-level and non-Building items are skipped. Example: A costs Gold 100 and
                // Stone 50, B costs Gold 120; the result is Gold 220 and Stone 50, because after
                // the first building with costs, only each building's first entry is added to the
                // first total.
                if (buildings[i] is Building && !(buildings[i] as Building).Data.IsMaxLevel && Singleton<BaseBuildingManager>.Exists())
                {
					if (totalCosts.Count == 0)
					{
						List<GameData.ResourceCost> buildingCost = (buildings[i] as Building).Data.GetUpgradeCosts();

						if (buildingCost != null)
						{
							for (int j = 0; j< buildingCost.Count; j++)
							{
								// New entries are created, so the later additions write to this
								// list's own entries.
								totalCosts.Add(new GameData.ResourceCost(buildingCost[j].resource, buildingCost[j].cost));
							}
						}
						
					}
					else
					{
						List<GameData.ResourceCost> buildingCost = (buildings[i] as Building).Data.GetUpgradeCosts();

						if (buildingCost != null && buildingCost.Count > 0)
						{
							totalCosts[0].cost += buildingCost[0].cost;
						}
					}
                }
            }
			return totalCosts;
        }
		return null;
    }

    void Update()
    {
        // Time accumulates every frame. The timer resets only when a check actually runs, so while
        // the conditions fail, the check is retried every frame once a second has passed.
        labelCheckLastCheck += Time.deltaTime;
		if (labelCheckLastCheck >= labelCheckFrequency)
        {
			if ((!cantUpgradeAny && mBuildings != null) || (cantUpgradeAny && mNotUpgradeableBuildings != null))
            {
                if (Singleton<BaseBuildingManager>.Instance.constructor != null)
                {
                    labelCheckLastCheck = 0f;
                   

					if (cantUpgradeAny)
					{
	                    // Affordability picks the colour from Tweakables; the comparisons with
	                    // white and red skip the assignment when the label already holds that
	                    // colour.
	                    if (Singleton<BaseBuildingManager>.Instance.constructor.CanAffordUpgrade(mNotUpgradeableBuildings) && costLabel.color != Color.white)
	                    {
							costLabel.color = Singleton<Tweakables>.Instance.UI.canAffordColour;
	                    }
	                    else if (!Singleton<BaseBuildingManager>.Instance.constructor.CanAffordUpgrade(mNotUpgradeableBuildings) && costLabel.color != Color.red)
	                    {
							costLabel.color = Singleton<Tweakables>.Instance.UI.cantAffordColour;
	                    }
					}
					else
					{
	                    if (Singleton<BaseBuildingManager>.Instance.constructor.CanAffordUpgrade(mBuildings) && costLabel.color != Color.white)
	                    {
							costLabel.color = Singleton<Tweakables>.Instance.UI.canAffordColour;
	                    }
	                    else if (!Singleton<BaseBuildingManager>.Instance.constructor.CanAffordUpgrade(mBuildings) && costLabel.color != Color.red)
	                    {
							costLabel.color = Singleton<Tweakables>.Instance.UI.cantAffordColour;
	                    }
					}
                    
                }
            }
        }
    }

    public IEnumerator NoneUpgradeable()
    {
        // Only the first non-upgradeable item is used to work out the stronghold level shown in
        // the dialog.
        if (mNotUpgradeableBuildings != null && mNotUpgradeableBuildings.Count >= 1 &&
            mNotUpgradeableBuildings[0] is Building)
        {
            GameData.BuildingInstance buildingData = (mNotUpgradeableBuildings[0] as Building).Data;
            if (buildingData != null)
            {
                // Default to the already went-through stronghold level
                int nextStrongholdLevel = Singleton<BaseBuildingManager>.Instance.GetStrongholdLevel();

                // We may not be able to upgrade because we need to upgrade the stronghold
                int nextLevel = buildingData.level + 1;
                // Example: with the stronghold at 3 and the next wall level requiring 5, the
                // dialog shows 5. If the next level has no entry or needs 3 or less, it shows the
                // current level, 3.
                if (buildingData.template.buildLevelAttrs.ContainsKey(nextLevel))
                {
                    int requiredStrongholdLevel = buildingData.template.buildLevelAttrs[nextLevel].requirements.strongholdLevel;
                    if (Singleton<BaseBuildingManager>.Instance.GetStrongholdLevel() < requiredStrongholdLevel)
                    {
                        nextStrongholdLevel = requiredStrongholdLevel;
                    }
                }

                BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;
                // The dialog runs as a coroutine on the BaseBuildingManager, and this coroutine
                // waits for it to close.
                Coroutine<PopUpDialogBox.Button> result = bbm.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(Localization.Get("buildingselectionHUD.NoneAreUpgradeableTitle"), string.Format(Localization.Get("buildingselectionHUD.NoneAreUpgradeable"), nextStrongholdLevel), Localization.Get("popup.ok"), false));
                yield return result.coroutine;
            }
        }
        yield break;
    }
    

    public override void OnClick()
    {
        base.OnClick();

        // base.OnClick runs even when the button is not clickable.
        if (!IsClickable)
        {
            return;
        }

        // Upgradeable items take priority; the explanatory dialog opens only when none qualify and
        // the selection is not entirely at max level.
        if (mBuildings != null && mBuildings.Count > 0)
        {
            StartCoroutine(ConfirmUpgradeMultiple());
        }
        else if (mNotUpgradeableBuildings != null && mNotUpgradeableBuildings.Count > 0 && !AreAllSelectedWallsMaxLevel())
        {
            StartCoroutine(NoneUpgradeable());
        }

       
    }

    public IEnumerator ConfirmUpgradeMultiple()
	{
		if (mBuildings != null && mBuildings.Count >= 1)
		{
			List<GameData.ResourceCost> costs = GetResourceCosts(mBuildings);

			if (costs != null && costs.Count >= 1)
			{
				// The format arguments are the number of upgradeable items, the summed
				// first-resource cost and the localized name of that resource.
				string msg = string.Format(Localization.Get("buildingselectionHUD.UpgradeRowDialog"), mBuildings.Count, costs[0].cost
					, Localization.Get(string.Format("enum.GameData.ResourceCurrency.{0}", costs[0].resource)));

				if (mNotUpgradeableBuildings != null && mNotUpgradeableBuildings.Count > 0)
				{
					// Appends a second line giving how many selected items will be skipped.
					msg = string.Format("{0}\n{1}", msg, string.Format(Localization.Get("buildingselectionHUD.NotUpgradeable"), mNotUpgradeableBuildings.Count));

				}

				BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;
				Coroutine<PopUpDialogBox.Button> result = bbm.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(Localization.Get("buildingselectionHUD.UpgradeRowTitle"), msg, Localization.Get("popup.yes"), Localization.Get("popup.no"), false)); 

				yield return result.coroutine;

				// Button1 is the first button passed to the dialog, the yes button.
				if (result.Value == PopUpDialogBox.Button.Button1)
				{
					if (mBuildings != null && Singleton<BaseBuildingManager>.Exists() && Singleton<BaseBuildingManager>.Instance.constructor != null)
					{
						ELNERO_List<GameData.BuildingInstance> bi = new ELNERO_List<GameData.BuildingInstance>();
						for (int i = 0; i < mBuildings.Count; i++)
						{
							// Each building is checked again because the dialog stayed open for
							// some time, and a building's level or requirements may have changed
							// since the lists were built.
							if (mBuildings[i] is Building && !(mBuildings[i] as Building).Data.IsMaxLevel && Singleton<BaseBuildingManager>.Instance.constructor.AreUpgradeReqsMet((mBuildings[i] as Building).Data)) //check individual reqs
							{
								bi.Add((mBuildings[i] as Building).Data);
							}
						}

						if (bi != null)
						{
							Singleton<BaseBuildingManager>.Instance.constructor.UpgradeBuildings(bi);
						}
					}
					// The yielded bool reports whether the player confirmed; yielding true does
					// not depend on the upgrade call having run.
					yield return true;
				}
				else
				{
					yield return false;
				}
			}
		}
	}
}
