using System.Collections.Generic;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The economy part of the realm scene: the panels the dashboard of a selected building opens to upgrade it, to train
	/// units in a barracks or bastion, to research the units' levels in the training hall and the spells' in the academy.
	/// Their buttons sit apart from each other and from the cards' grids, so that a tap finds the one it aims at.
	/// </summary>
	public static partial class GameScenes
	{
		static partial void EconomyRealmView(GameObject gameManager, RealmViewHUDManager hud)
		{
			Panel<UpgradeDialog>(hud, RealmViewHUDManager.Panels.UpgradeBuilding, UpgradeBuildingPanel);
			Panel<BuildUnitsPanel>(hud, RealmViewHUDManager.Panels.Training, p => TrainingPanel(p, RealmViewHUDManager.Panels.Training));
			// The bastion trains its defenders in the same panel, with its buildings' carousel instead of the warband's name.
			hud.panelSetup.Add(new RealmViewHUDManager.PanelObject(RealmViewHUDManager.Panels.Bastion, hud.childPrefabs.Count - 1));
			Panel<UpgradeUnitsPanel>(hud, RealmViewHUDManager.Panels.UpgradeTroops, UpgradeTroopsPanel);
			Panel<UpgradeUnitDialog>(hud, RealmViewHUDManager.Panels.UpgradeTroopsDialog, UpgradeTroopsDialog);
			Panel<HUDSpellsPrefabItem>(hud, RealmViewHUDManager.Panels.Spells, SpellsPanel);
		}

		/// <summary>
		/// The upgrade dialog: the next level's stats as sliders, what it unlocks as cards in a scrolled grid, the combat
		/// stats of a building that attacks, and the upgrade button that starts the upgrade and closes the dialog.
		/// </summary>
		private static void UpgradeBuildingPanel(UpgradeDialog dialog)
		{
			GamePrefabs.Widgets(dialog.statBlock, "sliders", 5);
			GamePrefabs.Widgets(dialog.combatDescription, "combatStats", 4);
			// The unlocked cards in a row above the upgrade button, between the pages' buttons.
			UIScrollView unlocks = GamePrefabs.Clip(GamePrefabs.ScrollView(dialog.unlocksDescription.gameObject, "UnlocksScrollView"), 0f, -110f, 560f, 160f);
			Child(unlocks.gameObject, "UnlocksGrid").AddComponent<UIGrid>();
			Pages(dialog.magicDescription.panelShifter, "infoDialog.magicBuilding.defense", "infoDialog.magicBuilding.offense", "infoDialog.magicBuilding.upgrade");
			At(dialog.upgradeButton, 0f, -250f).onClick.Add(new EventDelegate(dialog, "UpgradeClicked"));
			Closes(dialog.upgradeButton, RealmViewHUDManager.Panels.UpgradeBuilding);
		}

		/// <summary>
		/// The barracks' (and the bastion's) training panel: the unit cards to train in a scrolled grid, the queue and the
		/// recruited units in theirs, the warband's name (a tap lets the player type it) and crest carousel, the bastion's
		/// building carousel, the finish-all and close buttons.
		/// </summary>
		private static void TrainingPanel(BuildUnitsPanel panel, RealmViewHUDManager.Panels id)
		{
			panel.templateCardSize = new Vector2(100f, 120f);
			// Each show (back from a unit's info too) trains for the selected building: the panel keeps it selected.
			panel.deselectBuildingsOnShow = false;
			panel.queueEmptyKey = "buildUnitsDialog.queueEmpty";
			panel.barracksFullKey = "buildUnitsDialog.barracksFull";
			// Each grid of cards in its own scroll view: the units to train, the queue (the unit in training beside it) and
			// the recruited units.
			Into(panel.templatesGrid, GamePrefabs.Clip(panel.templatesScrollView, 100f, 200f, 600f, 140f));
			Into(panel.buildQueueGrid, GamePrefabs.Clip(panel.buildQueueContainer, 100f, 30f, 600f, 140f));
			Into(panel.recruitsGrid, GamePrefabs.Clip(panel.recruitsScrollView, 100f, -140f, 600f, 140f));
			panel.currentlyBuildingParent.transform.localPosition = new Vector3(-250f, 30f, 0f);
			// Above the button bar's bottom right buttons, which stay shown under the panel.
			At(panel.FinishButton, 400f, -240f).onClick.Add(new EventDelegate(panel, "FinishAllClicked"));
			Closes(At(panel.XButton, 400f, 300f), id);

			// The warband's name above its crests, which a carousel down the panel's left side shows one at a time, the one
			// dragged to its middle.
			WarbandConfigContainer warband = panel.warbandConfigPanel;
			At(warband, -420f, 150f);
			warband.editTextCharacterLimit = 20;
			warband.levelStars = Objects(warband.gameObject, "Star", 3);
			At(warband.itemNameLabel, 0f, 150f).gameObject.AddComponent<BoxCollider>().size = new Vector3(160f, 40f, 1f);
			UIScrollView crests = GamePrefabs.Clip(GamePrefabs.ScrollView(warband.gameObject, "CrestsScrollView"), 0f, 0f, 80f, 80f);
			crests.movement = UIScrollView.Movement.Vertical;
			Into(warband.crestsGrid, crests);
			warband.crestsGrid.arrangement = UIGrid.Arrangement.Vertical;
			warband.crestsGrid.cellHeight = 80f;
			warband.crestsGrid.gameObject.AddComponent<UICenterOnChild>();
			warband.crestPrototype.transform.parent = warband.crestsGrid.transform;
			warband.crestPrototype.AddComponent<UISprite>();
			warband.crestPrototype.AddComponent<BoxCollider>().size = new Vector3(60f, 60f, 1f);
			warband.crestPrototype.AddComponent<UIDragScrollView>();

			BuildingSelectionContainer buildings = panel.buildingSelectionPanel;
			At(buildings, -420f, 150f);
			buildings.levelStars = Objects(buildings.gameObject, "Star", 3);
			UIScrollView carousel = GamePrefabs.Clip(GamePrefabs.ScrollView(buildings.gameObject, "BuildingsScrollView"), 0f, 0f, 120f, 120f);
			carousel.movement = UIScrollView.Movement.Vertical;
			Into(buildings.buildingIconParent, carousel);
			UIGrid icons = buildings.buildingIconParent.gameObject.AddComponent<UIGrid>();
			icons.arrangement = UIGrid.Arrangement.Vertical;
			icons.cellHeight = 120f;
			buildings.buildingIconParent.gameObject.AddComponent<UICenterOnChild>();
		}

		/// <summary>
		/// The training hall's panel: the units' cards (a tap opens the unit's upgrade dialog) in a scrolled grid and the
		/// card of the unit whose research runs, with the button that pays to finish it, and the close button.
		/// </summary>
		private static void UpgradeTroopsPanel(UpgradeUnitsPanel panel)
		{
			panel.templateCardSize = new Vector2(100f, 120f);
			GamePrefabs.Clip(panel.templatesScrollView, 0f, 100f, 600f, 140f);
			// The running research's card is a unit card placed in the panel; the selected card is only remembered.
			Object.DestroyImmediate(panel.selectedCard.gameObject);
			Object.DestroyImmediate(panel.currentlyUpgradingCard.gameObject);
			GameObject card = (GameObject)Object.Instantiate(Resources.Load(GUIUnitCard.UNIT_CARD_PREFAB), panel.transform);
			card.name = "CurrentlyUpgrading";
			panel.currentlyUpgradingCard = At(card.GetComponent<GUIUnitCard>(), -300f, -200f);
			At(panel.finishEarlyBtn, 350f, -250f).onClick.Add(new EventDelegate(panel, "OnCompleteUpgradePressed"));
			Closes(At(GamePrefabs.Tappable(Child(panel.gameObject, "CloseButton")), 400f, 300f), RealmViewHUDManager.Panels.UpgradeTroops);
		}

		/// <summary>
		/// A unit's info and upgrade dialog: its stats, the pages of its combat traits and special ability, the button that
		/// starts its research, the back button to the panel it came from and the close button.
		/// </summary>
		private static void UpgradeTroopsDialog(UpgradeUnitDialog dialog)
		{
			// Its back button returns to the training panel, which needs its building still selected.
			dialog.deselectBuildingsOnShow = false;
			At(dialog.initUpgradeButton, 0f, -250f).onClick.Add(new EventDelegate(dialog, "startUnitUpgrade"));
			dialog.backButton.fromPanel = RealmViewHUDManager.Panels.UpgradeTroopsDialog;
			GamePrefabs.Tappable(At(dialog.backButton, -350f, 250f).gameObject, dialog.backButton, "Transition");
			Closes(At(dialog.closeButton, 350f, 250f), RealmViewHUDManager.Panels.UpgradeTroopsDialog);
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
			trait.transform.parent = dialog.combatTraitGrid.transform;
			trait.gameObject.SetActive(false);
		}

		/// <summary>
		/// The academy's spell panel: a card per spell in a scrolled grid, each turning over from its buy side to its
		/// upgrade side, the slots of the spells held, and the close button.
		/// </summary>
		private static void SpellsPanel(HUDSpellsPrefabItem panel)
		{
			GamePrefabs.Clip(panel.scrollView, 0f, 50f, 600f, 300f);
			Closes(At(GamePrefabs.Tappable(Child(panel.gameObject, "CloseButton")), 400f, 300f), RealmViewHUDManager.Panels.Spells);
			GamePrefabs.Widgets(panel, "slots", 3);
			for (int i = 0; i < panel.slots.Length; i++) {
				At(panel.slots[i], -300f + 100f * i, -250f);
			}
			GUISpellCard card = panel.spellCardPrototype;
			GamePrefabs.Widgets(card.statSliderBlock, "sliders", 3);
			GamePrefabs.Widgets(card.statDataBlock, "data", 3);
			// Each side's reason label sits in a message of its own that fades in when the side is tapped.
			card.disabledReasonLabelFront.transform.parent = Child(card.gameObject, "DisabledMessageFront").transform;
			card.disabledReasonLabelBack.transform.parent = Child(card.gameObject, "DisabledMessageBack").transform;
			// The buy and upgrade buttons take the same place on the card's two sides, the flip buttons theirs.
			At(card.buyButton, 0f, -80f).onClick.Add(new EventDelegate(card, "BuySpell"));
			At(card.upgradeButton, 0f, -80f).onClick.Add(new EventDelegate(card, "UpgradeSpell"));
			GamePrefabs.Tappable(At(card.flipImageButtonFront, 0f, 80f).gameObject, card, "FlipOver");
			GamePrefabs.Tappable(At(card.flipImageButtonBack, 0f, 80f).gameObject, card, "FlipOver");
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
			At(shifter.nextButton, 300f, 0f).onClick.Add(new EventDelegate(shifter, "NextPanel"));
			At(shifter.previousButton, -300f, 0f).onClick.Add(new EventDelegate(shifter, "PreviousPanel"));
		}

		private static List<GameObject> Objects(GameObject parent, string name, int count)
		{
			List<GameObject> objects = new List<GameObject>();
			for (int i = 0; i < count; i++) {
				objects.Add(Child(parent, name + i));
			}
			return objects;
		}

		// A grid moved into its scroll view, at the view's place in the window's middle (a moved object keeps its world place).
		private static void Into(Component grid, UIScrollView view)
		{
			grid.transform.parent = view.transform;
			grid.transform.localPosition = Vector3.zero;
		}

		// A widget placed in its panel.
		private static T At<T>(T widget, float x, float y) where T : Component
		{
			widget.transform.localPosition = new Vector3(x, y, 0f);
			return widget;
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
