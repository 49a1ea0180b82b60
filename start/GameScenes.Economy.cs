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
			UpgradeBuildingPanel(EconomyPanel<UpgradeDialog>(hud, RealmViewHUDManager.Panels.UpgradeBuilding));
			TrainingPanel(EconomyPanel<BuildUnitsPanel>(hud, RealmViewHUDManager.Panels.Training));
			TrainingPanel(EconomyPanel<BuildUnitsPanel>(hud, RealmViewHUDManager.Panels.Bastion));
			UpgradeTroopsPanel(EconomyPanel<UpgradeUnitsPanel>(hud, RealmViewHUDManager.Panels.UpgradeTroops));
			UpgradeTroopsDialog(EconomyPanel<UpgradeUnitDialog>(hud, RealmViewHUDManager.Panels.UpgradeTroopsDialog));
			SpellsPanel(EconomyPanel<HUDSpellsPrefabItem>(hud, RealmViewHUDManager.Panels.Spells));
		}

		// A panel of the realm HUD whose prefab is named after its id (the barracks and the bastion share a component).
		private static T EconomyPanel<T>(RealmViewHUDManager hud, RealmViewHUDManager.Panels id) where T : HUDPrefabItem
		{
			GameObject prefab = (GameObject)Resources.Load(id.ToString());
			prefab.SetActive(false);
			T panel = GamePrefabs.Wire(prefab.AddComponent<T>());
			panel.activateOnShow = true;
			hud.panelSetup.Add(new RealmViewHUDManager.PanelObject(id, hud.childPrefabs.Count));
			hud.childPrefabs.Add(panel);
			return panel;
		}

		/// <summary>
		/// The upgrade dialog: the next level's stats as sliders, what it unlocks as cards in a scrolled grid, the combat
		/// stats of a building that attacks, and the upgrade button that starts the upgrade and closes the dialog.
		/// </summary>
		private static void UpgradeBuildingPanel(UpgradeDialog dialog)
		{
			dialog.statBlock.sliders = Items<StatSlider>(dialog.statBlock.gameObject, "Stat", 5);
			dialog.combatDescription.combatStats = Items<StatDataLine>(dialog.combatDescription.gameObject, "CombatStat", 4);
			ScrolledGrid(dialog.unlocksDescription.gameObject, "Unlocks");
			Button(dialog.upgradeButton, dialog, "UpgradeClicked");
			Closes(dialog.upgradeButton, RealmViewHUDManager.Panels.UpgradeBuilding);
			Pages(dialog.magicDescription.panelShifter, "infoDialog.magicBuilding.defense", "infoDialog.magicBuilding.offense", "infoDialog.magicBuilding.upgrade");
		}

		/// <summary>
		/// The barracks' (and the bastion's) training panel: the unit cards to train in a scrolled grid, the queue and the
		/// recruited units in theirs, the warband's name and crest carousel, the bastion's building carousel.
		/// </summary>
		private static void TrainingPanel(BuildUnitsPanel panel)
		{
			panel.templateCardSize = new Vector2(100f, 120f);
			Under(panel.templatesGrid, panel.templatesScrollView);
			Under(panel.recruitsGrid, panel.recruitsScrollView);
			Under(panel.buildQueueGrid, panel.buildQueueContainer);
			Button(panel.FinishButton, panel, "FinishAllClicked");

			WarbandConfigContainer warband = panel.warbandConfigPanel;
			warband.editTextCharacterLimit = 20;
			warband.levelStars = Objects(warband.gameObject, "Star", 3);
			warband.itemNameLabel.gameObject.AddComponent<BoxCollider>();
			UIGrid crests = warband.crestsGrid;
			Under(crests, Child(warband.gameObject, "CrestsScrollView").AddComponent<UIScrollView>());
			crests.transform.parent.gameObject.AddComponent<UIPanel>();
			crests.gameObject.AddComponent<UICenterOnChild>();
			warband.crestPrototype.transform.parent = crests.transform;
			warband.crestPrototype.AddComponent<UISprite>();
			warband.crestPrototype.AddComponent<BoxCollider>();
			warband.crestPrototype.AddComponent<UIDragScrollView>();

			BuildingSelectionContainer buildings = panel.buildingSelectionPanel;
			buildings.levelStars = Objects(buildings.gameObject, "Star", 3);
			buildings.buildingIconParent.gameObject.AddComponent<UIGrid>();
			buildings.buildingIconParent.gameObject.AddComponent<UICenterOnChild>();
			GameObject carousel = Child(buildings.gameObject, "BuildingsScrollView");
			carousel.AddComponent<UIPanel>();
			carousel.AddComponent<UIScrollView>();
			buildings.buildingIconParent.transform.parent = carousel.transform;
		}

		/// <summary>
		/// The training hall's panel: the units' cards (a tap opens the unit's upgrade dialog) in a scrolled grid and the
		/// card of the unit whose research runs, with the button that pays to finish it.
		/// </summary>
		private static void UpgradeTroopsPanel(UpgradeUnitsPanel panel)
		{
			panel.templateCardSize = new Vector2(100f, 120f);
			Under(panel.templatesGrid, panel.templatesScrollView);
			Object.DestroyImmediate(panel.selectedCard.gameObject);
			Object.DestroyImmediate(panel.currentlyUpgradingCard.gameObject);
			panel.currentlyUpgradingCard = UnitCard(panel.gameObject, "CurrentlyUpgrading");
			Button(panel.finishEarlyBtn, panel, "OnCompleteUpgradePressed");
		}

		/// <summary>
		/// A unit's info and upgrade dialog: its stats, the pages of its combat traits and special ability, the button that
		/// starts its research, the back button to the panel it came from and the close button.
		/// </summary>
		private static void UpgradeTroopsDialog(UpgradeUnitDialog dialog)
		{
			Button(dialog.initUpgradeButton, dialog, "startUnitUpgrade");
			dialog.backButton.fromPanel = RealmViewHUDManager.Panels.UpgradeTroopsDialog;
			Button(dialog.backButton.gameObject.AddComponent<ELNERO_UIButton>(), dialog.backButton, "Transition");
			Button(dialog.closeButton, null, null);
			Closes(dialog.closeButton, RealmViewHUDManager.Panels.UpgradeTroopsDialog);

			Pages(dialog.viewShifter, "upgradeUnitDialog.page.stats", "upgradeUnitDialog.page.traits", "upgradeUnitDialog.page.ability");

			dialog.specialAbilityAttributes = new List<UpgradeUnitDialog.SpecialAbilityAttributeUI>();
			for (int i = 0; i < 3; i++) {
				UpgradeUnitDialog.SpecialAbilityAttributeUI line = new UpgradeUnitDialog.SpecialAbilityAttributeUI();
				line.container = Child(dialog.gameObject, "AbilityAttribute" + i);
				line.attrName = Child(line.container, "Name").AddComponent<ELNERO_UILabel>();
				line.attrValue = Child(line.container, "Value").AddComponent<ELNERO_UILabel>();
				dialog.specialAbilityAttributes.Add(line);
			}
			// The combat trait icon points at its dialog; it lies in the traits' grid, inactive, as the model of each icon.
			GUICombatTrait trait = dialog.combatTraitIconPrototype;
			Object.DestroyImmediate(trait.dialog.gameObject);
			trait.dialog = dialog;
			Under(dialog.combatTraitGrid, dialog.combatTraitScroller);
			dialog.combatTraitScroller.gameObject.AddComponent<UIPanel>();
			trait.gameObject.SetActive(false);
		}

		/// <summary>
		/// The academy's spell panel: a card per spell in a scrolled grid, each turning over from its buy side to its
		/// upgrade side, and the slots of the spells held.
		/// </summary>
		private static void SpellsPanel(HUDSpellsPrefabItem panel)
		{
			Under(panel.spellsGrid, panel.scrollView);
			panel.slots = Items<GUISpellSlot>(panel.gameObject, "Slot", 3).ToArray();
			GUISpellCard card = panel.spellCardPrototype;
			card.statSliderBlock.sliders = Items<StatSlider>(card.statSliderBlock.gameObject, "Stat", 3);
			card.statDataBlock.data = Items<StatDataLine>(card.statDataBlock.gameObject, "Line", 3);
			// Each side's reason label sits in a message of its own that fades in when the side is tapped.
			card.disabledReasonLabelFront.transform.parent = Child(card.gameObject, "DisabledMessageFront").transform;
			card.disabledReasonLabelBack.transform.parent = Child(card.gameObject, "DisabledMessageBack").transform;
			card.gameObject.AddComponent<BoxCollider>();
			Button(card.buyButton, card, "BuySpell");
			Button(card.upgradeButton, card, "UpgradeSpell");
			Button(card.flipImageButtonFront.gameObject.AddComponent<ELNERO_UIButton>(), card, "FlipOver");
			Button(card.flipImageButtonBack.gameObject.AddComponent<ELNERO_UIButton>(), card, "FlipOver");
			card.frontSideItems = new List<GameObject> { card.buyButton.gameObject, card.flipImageButtonFront.gameObject, card.spellPortrait.gameObject };
			card.backSideItems = new List<GameObject> { card.upgradeButton.gameObject, card.flipImageButtonBack.gameObject, card.statSliderBlock.gameObject };
			card.bothSideItems = new List<GameObject>();
		}

		// The pages a shifter turns through with its next and previous buttons, each named after its title's key.
		private static void Pages(ELNERO_UIPanelShifter shifter, params string[] titles)
		{
			shifter.panels = new List<ELNERO_UIPanelShifter.ShiftPanel>();
			foreach (string title in titles) {
				ELNERO_UIPanelShifter.ShiftPanel page = new ELNERO_UIPanelShifter.ShiftPanel();
				page.gameObject = Child(shifter.target.gameObject, title);
				shifter.panels.Add(page);
			}
			Button(shifter.nextButton, shifter, "NextPanel");
			Button(shifter.previousButton, shifter, "PreviousPanel");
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

		private static List<GameObject> Objects(GameObject parent, string name, int count)
		{
			List<GameObject> objects = new List<GameObject>();
			for (int i = 0; i < count; i++) {
				objects.Add(Child(parent, name + i));
			}
			return objects;
		}

		// A grid of cards inside a clipped scroll view.
		private static UIGrid ScrolledGrid(GameObject parent, string name)
		{
			GameObject view = Child(parent, name + "ScrollView");
			view.AddComponent<UIPanel>();
			view.AddComponent<UIScrollView>();
			return Child(view, name + "Grid").AddComponent<UIGrid>();
		}

		// A grid laid inside its scroll view.
		private static void Under(UIGrid grid, UIScrollView view)
		{
			grid.transform.parent = view.transform;
			if (view.GetComponent<UIPanel>() == null) {
				view.gameObject.AddComponent<UIPanel>();
			}
		}

		// A unit card placed in a panel: a copy of the unit card prefab.
		private static GUIUnitCard UnitCard(GameObject parent, string name)
		{
			GameObject card = (GameObject)Object.Instantiate(Resources.Load(GUIUnitCard.UNIT_CARD_PREFAB), parent.transform);
			card.name = name;
			return card.GetComponent<GUIUnitCard>();
		}

		// A button that a tap reaches (its collider) and whose click runs the panel's handler.
		private static void Button(UIButton button, MonoBehaviour target, string method)
		{
			if (button.GetComponent<Collider>() == null) {
				button.gameObject.AddComponent<BoxCollider>();
			}
			if (target != null) {
				button.onClick.Add(new EventDelegate(target, method));
			}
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
