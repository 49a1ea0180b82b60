/*
 * Dashboard button that appears only in realm builder mode and removes buildings from the builder
 * map through GUIRealmBuilderBar. One path removes the buildings among the input controller's
 * selected tile items. The other path asks for confirmation in a yes/no dialog, then removes every
 * sorted building whose tile is not already removed and realigns the bar. Both paths finish by
 * deselecting buildings on the RealmBuilderBarHUDPrefabItem, which is found once under the
 * GameManager (inactive children included) and cached.
 */
using System.Collections;
using UnityEngine;

public class GUIDashboardButtonRealmBuilderModeOnly : GUIDashboardButton
{
	private RealmBuilderBarHUDPrefabItem _realmBuilderHud;

	private RealmBuilderBarHUDPrefabItem realmBuilderHud
	{
		get
		{
			if (_realmBuilderHud == null)
			{
				_realmBuilderHud = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmBuilderBarHUDPrefabItem>(true);
			}
			return _realmBuilderHud;
		}
	}

	/// <summary>
	/// Skips every base check on tag, status and repair, and it still activates when no GameManager
	/// exists.
	/// </summary>
	public override bool ActivateForBuilding(GameData.BuildingInstance building)
	{
		if (Singleton<GameManager>.Exists() && !Singleton<GameManager>.Instance.IsInRealmBuilderMode)
		{
			return false;
		}
		return true;
	}

	public void RemoveSelectedBuildingsFromMap()
	{
		if (!Singleton<GUIRealmBuilderBar>.Exists() || !Singleton<InputManager>.Exists())
		{
			return;
		}
		
		// Only a BaseBuildingInputStateController provides a selection; with any other controller
		// no building is removed, but deselection still runs.
		BaseBuildingInputStateController buildingController = Singleton<InputManager>.Instance.CurrentStateController as BaseBuildingInputStateController;
		if (buildingController != null)
		{
			ELNERO_List<TileItem> selectedTileItems = buildingController.SelectedTileItems();
			if (selectedTileItems != null && selectedTileItems.Count > 0)
			{
				for (int i = 0; i < selectedTileItems.Count; i++)
				{
					TileItem item = selectedTileItems[i];
					// Selected tile items that are not Building instances, or are null, are left
					// on the map.
					if (item != null && item is Building)
					{
						Singleton<GUIRealmBuilderBar>.Instance.RemoveBuildingFromMap(selectedTileItems[i], false);
					}
				}
			}
		}

		if (realmBuilderHud != null)
		{
			realmBuilderHud.DeselectBuildings(true);
		}
	}

	public void RemoveAllBuildingsFromMap()
	{
		if (!Singleton<GUIRealmBuilderBar>.Exists())
		{
			return;
		}

		// The coroutine runs on the bar rather than on this button, so deactivating this button
		// does not stop the pending dialog.
		Singleton<GUIRealmBuilderBar>.Instance.StartCoroutine<bool>(ConfirmRemoveAllBuildingsFromMap());
	}

	IEnumerator ConfirmRemoveAllBuildingsFromMap()
	{
		if (!Singleton<GUIRealmBuilderBar>.Exists())
		{
			yield return false;
		}
		string titleText = Localization.Get("realmbuilder.buildingRemoveAll");
		string bodyText = Localization.Get("realmBuilder.buildingRemoveAllMsg");
		Coroutine<PopUpDialogBox.Button> areYouSure = Singleton<GUIRealmBuilderBar>.Instance.StartCoroutine<PopUpDialogBox.Button>(
                                                      Singleton<DialogManager>.Instance.WaitForDialog(titleText, bodyText, Localization.Get("popup.yes"), Localization.Get("popup.no"), false));
		yield return areYouSure.coroutine;

		// Button1 matches the first label passed to WaitForDialog, "popup.yes", so any other
		// answer removes nothing.
		if (areYouSure.Value == PopUpDialogBox.Button.Button1)
		{
			RemoveAllBuildings();
			yield return true;
		}
		yield return false;
	}

	void RemoveAllBuildings()
	{
		if (!Singleton<GUIRealmBuilderBar>.Exists())
		{
			return;
		}
		if (Singleton<GUIRealmBuilderBar>.Instance.SortedBuildings != null)
		{
			for (int i = 0; i < Singleton<GUIRealmBuilderBar>.Instance.SortedBuildings.Count; i++)
			{
				// Tiles already marked removed are skipped, so a building is not removed a second
				// time.
				if (Singleton<GUIRealmBuilderBar>.Instance.SortedBuildings[i] != null && Singleton<GUIRealmBuilderBar>.Instance.SortedBuildings[i].buildingTile != null &&
					!Singleton<GUIRealmBuilderBar>.Instance.RealmBuilderIsTileRemoved(Singleton<GUIRealmBuilderBar>.Instance.SortedBuildings[i].buildingTile))
				{
						Singleton<GUIRealmBuilderBar>.Instance.RemoveBuildingFromMap(Singleton<GUIRealmBuilderBar>.Instance.SortedBuildings[i].buildingTile, false);
				}
			}
		}

		if (realmBuilderHud != null)
		{
			realmBuilderHud.DeselectBuildings(true);
		}
		// The bar is realigned once, after all removals and the deselection.
		Singleton<GUIRealmBuilderBar>.Instance.Realign();

	}

}
