using System.Collections.Generic;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The economy part of the realm scene: the panels the dashboard of a selected building opens to upgrade it, to train
	/// units in a barracks or bastion, to research the units' levels in the training hall and the spells' in the academy.
	/// </summary>
	public static partial class GameScenes
	{
		static partial void EconomyRealmView(GameObject gameManager, RealmViewHUDManager hud)
		{
			UpgradeBuildingPanel(hud);
			Panel(hud, RealmViewHUDManager.Panels.Training, typeof(BuildUnitsPanel));
			Panel(hud, RealmViewHUDManager.Panels.UpgradeTroops, typeof(UpgradeUnitsPanel));
			Panel(hud, RealmViewHUDManager.Panels.UpgradeTroopsDialog, typeof(UpgradeUnitDialog));
			Panel(hud, RealmViewHUDManager.Panels.Spells, typeof(HUDSpellsPrefabItem));
		}

		/// <summary>
		/// The upgrade dialog: the next level's stats as sliders, what it unlocks as cards in a scrolled grid, the combat
		/// stats of a building that attacks, and the upgrade button that starts the upgrade and closes the dialog.
		/// </summary>
		private static void UpgradeBuildingPanel(RealmViewHUDManager hud)
		{
			Panel(hud, RealmViewHUDManager.Panels.UpgradeBuilding, typeof(UpgradeDialog));
			UpgradeDialog dialog = (UpgradeDialog)hud.childPrefabs[hud.childPrefabs.Count - 1];
			dialog.statBlock.sliders = Items<StatSlider>(dialog.statBlock.gameObject, "Stat", 5);
			dialog.combatDescription.combatStats = Items<StatDataLine>(dialog.combatDescription.gameObject, "CombatStat", 4);
			ScrolledGrid(dialog.unlocksDescription.gameObject, "Unlocks");
			Button(dialog.upgradeButton, dialog, "UpgradeClicked");
			Closes(dialog.upgradeButton, RealmViewHUDManager.Panels.UpgradeBuilding);
		}

		// A list of widgets of a panel, each wired like the panel's own.
		private static List<T> Items<T>(GameObject parent, string name, int count) where T : Component
		{
			List<T> items = new List<T>();
			for (int i = 0; i < count; i++) {
				items.Add(GamePrefabs.Wire(Child(parent, name + i).AddComponent<T>(), 2));
			}
			return items;
		}

		// A grid of cards inside a clipped scroll view.
		private static UIGrid ScrolledGrid(GameObject parent, string name)
		{
			GameObject view = Child(parent, name + "ScrollView");
			view.AddComponent<UIPanel>();
			view.AddComponent<UIScrollView>();
			return Child(view, name + "Grid").AddComponent<UIGrid>();
		}

		// A button that a tap reaches (its collider) and whose click runs the panel's handler.
		private static void Button(UIButton button, MonoBehaviour target, string method)
		{
			if (button.GetComponent<Collider>() == null) {
				button.gameObject.AddComponent<BoxCollider>();
			}
			button.onClick.Add(new EventDelegate(target, method));
		}

		// A tap on the widget also closes the panel.
		private static void Closes(Component widget, RealmViewHUDManager.Panels panel)
		{
			RealmViewHUDTrigger trigger = widget.gameObject.AddComponent<RealmViewHUDTrigger>();
			trigger.targetPanel = panel;
			trigger.panelAction = RealmViewHUDManager.PanelActions.Hide;
		}
	}
}
