using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The realms part of the game's prefabs: the Manage Factions panel, the realm builder's panel and its building card,
	/// and the widgets the tutorial's and faction screen's dialogs share.
	/// </summary>
	public static partial class GamePrefabs
	{
		/// <summary>The realm HUD panels of this part, built once per world and listed in each realm scene's HUD.</summary>
		internal static ManageFactionDialog ManageFaction;
		internal static RealmBuilderBarHUDPrefabItem RealmBuilderView;

		/// <summary>The tutorial's prefabs: the mask over the path-drawing stage, the battle manager of the surprise attack
		/// in the realm, and its sound.</summary>
		internal static GameObject FUXPathDrawMask, FUXBattleManager, FUXBattleSound;

		static partial void RealmsPrefabs()
		{
			ManageFaction = ManageFactionPanel();
			RealmBuilderView = RealmBuilderPanel();

			FUXPathDrawMask = Asset("FUXPathDrawFullScreenMask");
			FUXFullScreenMask mask = Wire(FUXPathDrawMask.AddComponent<FUXFullScreenMask>(), 1);
			mask.deselectBuildingsOnShow = false;
			FUXBattleManager = Asset("FUXBattleManager");
			FUXBattleManager.AddComponent<BattleManager>();
			FUXBattleSound = Asset("FUXBattleSound");

			// The realm builder's card for a building taken out of play, pooled: dragged back onto the map from the bar.
			GameObject card = Asset("BuildingCardPrototype");
			card.AddComponent<PooledObjectSource>();
			card.AddComponent<BoxCollider>();
			card.AddComponent<ELNERO_UIButton>();
			card.AddComponent<UIDragScrollView>();
			Wire(card.AddComponent<GUIBuildingCard>(), 1);
		}

		/// <summary>
		/// Panels.RealmBuilderView: the filter, exit, vignette and map-centre parts, the scroll view whose bar (a grid,
		/// anchored) holds the cards of the buildings out of play, its title and prompt, the Save, Load, Set Live and Help
		/// buttons, and the save, load, help and welcome dialogs.
		/// </summary>
		private static RealmBuilderBarHUDPrefabItem RealmBuilderPanel()
		{
			RealmBuilderBarHUDPrefabItem item = (RealmBuilderBarHUDPrefabItem)Panel(typeof(RealmBuilderBarHUDPrefabItem));
			GameObject root = item.gameObject;
			UIScrollView scrollView = Child(root, "ScrollView").AddComponent<UIScrollView>();
			GameObject barObject = Child(scrollView.gameObject, "BuildingBar");
			barObject.AddComponent<UIGrid>();
			barObject.AddComponent<UIAnchor>();
			GUIRealmBuilderBar bar = barObject.AddComponent<GUIRealmBuilderBar>();
			bar.scrollView = scrollView;
			item.filterGo.AddComponent<UISprite>();
			bar.filterController = item.filterGo.AddComponent<RealmBuilderFilterController>();
			bar.filterController.realmBuilderHud = item;
			bar.filterController.buildingBar = barObject;
			Button(item.filterGo, "FilterButton", bar.filterController, "ToggleFilterView");
			Button(item.filterGo, "HelpButton", bar.filterController, "HelpClicked");
			Button(item.exitGo, "ExitButton", item, "ExitRealmBuilderView");
			Button(root, "SaveButton", bar, "SaveClicked");
			Button(root, "LoadButton", bar, "LoadClicked");
			Button(root, "SetLiveButton", bar, "TrySetLive");

			bar.saveDialog = SlotDialog<RealmBuilderSaveDialog>(root, "SaveDialog", "saveBtn", "saveNameLabel", "mainSaveButton", "SaveClicked");
			bar.loadDialog = SlotDialog<RealmBuilderLoadDialog>(root, "LoadDialog", "loadBtn", "loadNameLabel", "mainLoadButton", "LoadClicked");
			// A save slot's name is typed into its label.
			foreach (ELNERO_UILabel name in new[] { bar.saveDialog.saveNameLabel1, bar.saveDialog.saveNameLabel2, bar.saveDialog.saveNameLabel3 }) {
				name.gameObject.AddComponent<UIInput>().label = name;
			}
			bar.helpDialog = RealmDialog<RealmBuilderHelpDialog>(root, "HelpDialog");
			bar.welcomeDialog = RealmDialog<RealmBuilderDialog>(root, "WelcomeDialog");
			Wire(bar, 1);
			return item;
		}

		// A realm builder dialog, hidden until shown, with its sprites and text and its OK button.
		private static T RealmDialog<T>(GameObject parent, string name) where T : HUDPrefabItem
		{
			GameObject dialogObject = Child(parent, name);
			dialogObject.SetActive(false);
			T dialog = Wire(dialogObject.AddComponent<T>(), 1);
			dialog.activateOnShow = true;
			dialog.deactivateOnHide = true;
			Button(dialogObject, "OkButton", dialog, "OkClicked");
			return dialog;
		}

		// The save or load dialog: three slot buttons (a tap picks the slot), the main button and Cancel.
		private static T SlotDialog<T>(GameObject parent, string name, string slotButton, string slotLabel, string mainButton, string mainMethod) where T : HUDPrefabItem
		{
			GameObject dialogObject = Child(parent, name);
			dialogObject.SetActive(false);
			T dialog = (T)dialogObject.AddComponent(typeof(T));
			dialog.activateOnShow = true;
			dialog.deactivateOnHide = true;
			for (int slot = 1; slot <= 3; slot++) {
				ELNERO_UIButton button = Button(dialogObject, slotButton + slot, dialog, "OnSaveSlot" + slot + "Clicked");
				typeof(T).GetField(slotButton + slot).SetValue(dialog, button);
				typeof(T).GetField(slotLabel + slot).SetValue(dialog, Child(button.gameObject, slotLabel + slot).AddComponent<ELNERO_UILabel>());
			}
			typeof(T).GetField(mainButton).SetValue(dialog, Button(dialogObject, mainButton, dialog, mainMethod));
			Button(dialogObject, "CancelButton", dialog, "CancelClicked");
			return Wire(dialog, 1);
		}

		/// <summary>
		/// Panels.ManageFaction: the selected realm's info and faction backgrounds, three slot buttons (a tap selects the
		/// slot), and the Play, New Realm and battlegrounds Join/Switch buttons of the info boxes.
		/// </summary>
		private static ManageFactionDialog ManageFactionPanel()
		{
			ManageFactionDialog dialog = (ManageFactionDialog)Panel(typeof(ManageFactionDialog));
			GameObject root = dialog.gameObject;
			dialog.deactivateOnHide = true;
			dialog.info = Group<ManageFactionDialog.Info>(Child(root, "Info"));
			dialog.backgrounds = Group<ManageFactionDialog.Backgrounds>(Child(root, "Backgrounds"));
			dialog.info.goldBar.resource = GameData.ResourceCurrency.GOLD;
			dialog.info.ironiteBar.resource = GameData.ResourceCurrency.IRONITE;
			dialog.info.crystalBar.resource = GameData.ResourceCurrency.CRYSTAL;
			dialog.slotButtons = new List<ManageFactionSlotButton>();
			for (int slot = 1; slot <= 3; slot++) {
				GameObject slotObject = Button(root, "Slot" + slot, dialog, "SelectRealm").gameObject;
				ManageFactionSlotButton button = Wire(slotObject.AddComponent<ManageFactionSlotButton>(), 1);
				button.slotNumber = slot;
				dialog.slotButtons.Add(button);
			}
			Button(dialog.info.playRealmInfoBox, "PlayButton", dialog, "Play");
			Button(dialog.info.newRealmInfoBox, "NewRealmButton", dialog, "NewRealm");
			Button(dialog.info.joinBGRealm, "JoinButton", dialog, "SwitchRealm");
			Button(dialog.info.switchBGRealm, "SwitchButton", dialog, "SwitchRealm");
			Button(root, "CloseButton", dialog, "Hide");
			return dialog;
		}

		/// <summary>
		/// A tutorial or faction-screen dialog box: its labels, the one-button group (OK), the two-button group (yes and
		/// no, with their captions), the cancel button and the nickname area, each button calling the box's own handler.
		/// </summary>
		public static FUXPopupDialogBox FUXDialogBox(GameObject parent)
		{
			GameObject box = Child(parent, "FUXPopupDialogBox");
			box.SetActive(false);
			FUXPopupDialogBox dialog = Wire(box.AddComponent<FUXPopupDialogBox>(), 1);
			dialog.activateOnShow = true;
			dialog.deactivateOnHide = true;
			// The box also shows outside the realm view, where no building can be selected.
			dialog.deselectBuildingsOnShow = false;
			Button(dialog.buttonGroup1, "Button1", dialog, "Button1Clicked");
			dialog.buttonGroup2Button1Label.transform.parent = Button(dialog.buttonGroup2, "Button1", dialog, "Button1Clicked").transform;
			dialog.buttonGroup2Button2Label.transform.parent = Button(dialog.buttonGroup2, "Button2", dialog, "Button2Clicked").transform;
			dialog.cancelButton.gameObject.AddComponent<BoxCollider>();
			dialog.cancelButton.onClick.Add(new EventDelegate(dialog, "CancelClicked"));
			return dialog;
		}

		/// <summary>A button under the parent: its collider, and its onClick calling the target's public method.</summary>
		public static ELNERO_UIButton Button(GameObject parent, string name, MonoBehaviour target, string method)
		{
			GameObject buttonObject = Child(parent, name);
			buttonObject.AddComponent<BoxCollider>();
			ELNERO_UIButton button = buttonObject.AddComponent<ELNERO_UIButton>();
			button.onClick.Add(new EventDelegate(target, method));
			return button;
		}

		/// <summary>
		/// A nested [Serializable] group of a component's inspector references: each widget field gets an object of its own
		/// under the parent, its component wired one level down.
		/// </summary>
		private static T Group<T>(GameObject parent) where T : new()
		{
			T group = new T();
			foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				Type type = field.FieldType;
				if (type == typeof(GameObject)) {
					field.SetValue(group, Child(parent, field.Name));
				} else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) {
					field.SetValue(group, Wire(Child(parent, field.Name).AddComponent(type), 1));
				}
			}
			return group;
		}
	}
}
