using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The realms part of the game's prefabs: the Manage Factions panel, the realm builder's panel and its building card,
	/// and the widgets the tutorial's and faction screen's dialogs share.
	/// </summary>
	public static partial class GamePrefabs
	{
		/// <summary>The tutorial's prefabs: the mask over the path-drawing stage, the battle manager of the surprise attack
		/// in the realm, and its sound.</summary>
		internal static GameObject FUXPathDrawMask, FUXBattleManager, FUXBattleSound;

		static partial void RealmsPrefabs()
		{
			FUXPathDrawMask = Asset("FUXPathDrawFullScreenMask");
			FUXFullScreenMask mask = Wire(FUXPathDrawMask.AddComponent<FUXFullScreenMask>(), 1);
			mask.deselectBuildingsOnShow = false;
			FUXBattleManager = Asset("FUXBattleManager");
			FUXBattleManager.AddComponent<BattleManager>();
			FUXBattleSound = Asset("FUXBattleSound");

			// The realm builder's card for a building taken out of play, pooled: dragged back onto the map from the bar.
			GameObject card = Asset("BuildingCardPrototype");
			card.AddComponent<PooledObjectSource>();
			card.AddComponent<UIDragScrollView>();
			Card<GUIBuildingCard>(card);
		}

		/// <summary>
		/// Panels.RealmBuilderView: the filter, exit, vignette and map-centre parts, the scroll view whose bar (a grid,
		/// anchored) holds the cards of the buildings out of play, its title and prompt, the Save, Load, Set Live and Help
		/// buttons, and the save, load, help and welcome dialogs.
		/// </summary>
		public static void RealmBuilderPanel(RealmBuilderBarHUDPrefabItem item)
		{
			GameObject root = item.gameObject;
			UIScrollView scrollView = ScrollView(root, "ScrollView");
			GameObject barObject = Child(scrollView.gameObject, "BuildingBar");
			barObject.AddComponent<UIGrid>();
			barObject.AddComponent<UIAnchor>();
			GUIRealmBuilderBar bar = barObject.AddComponent<GUIRealmBuilderBar>();
			bar.scrollView = scrollView;
			item.filterGo.AddComponent<UISprite>();
			bar.filterController = item.filterGo.AddComponent<RealmBuilderFilterController>();
			bar.filterController.realmBuilderHud = item;
			bar.filterController.buildingBar = barObject;
			Button(item.exitGo, "ExitButton", item, "ExitRealmBuilderView");
			// Filter and Help at the top left, Exit in the top right corner and Save, Load and Set Live down the right side:
			// off the screen's centre and its left edge, where the chat drawer's handle lies.
			Lay(new Vector3(-300f, 330f, 0f), new Vector3(100f, 0f, 0f), Button(item.filterGo, "FilterButton", bar.filterController, "ToggleFilterView").gameObject,
				Button(item.filterGo, "HelpButton", bar.filterController, "HelpClicked").gameObject);
			Lay(new Vector3(450f, 330f, 0f), new Vector3(0f, -100f, 0f), item.exitGo, Button(root, "SaveButton", bar, "SaveClicked").gameObject,
				Button(root, "LoadButton", bar, "LoadClicked").gameObject, Button(root, "SetLiveButton", bar, "TrySetLive").gameObject);

			bar.saveDialog = SlotDialog<RealmBuilderSaveDialog>(root, "SaveDialog", "saveBtn", "saveNameLabel", "mainSaveButton", "SaveClicked");
			bar.loadDialog = SlotDialog<RealmBuilderLoadDialog>(root, "LoadDialog", "loadBtn", "loadNameLabel", "mainLoadButton", "LoadClicked");
			// A save slot's name is typed into its label, a field under its slot button that a tap selects.
			foreach (ELNERO_UILabel name in new[] { bar.saveDialog.saveNameLabel1, bar.saveDialog.saveNameLabel2, bar.saveDialog.saveNameLabel3 }) {
				name.gameObject.AddComponent<UIInput>().label = name;
				name.gameObject.AddComponent<BoxCollider>().size = new Vector3(160f, 40f, 1f);
				name.transform.localPosition = new Vector3(0f, -70f, 0f);
			}
			bar.helpDialog = RealmDialog<RealmBuilderHelpDialog>(root, "HelpDialog");
			bar.welcomeDialog = RealmDialog<RealmBuilderDialog>(root, "WelcomeDialog");
			Wire(bar, 1);
			// The panel above the HUD's others, its dialogs above its bar.
			Above(root, 10);
			foreach (HUDPrefabItem dialog in new HUDPrefabItem[] { bar.saveDialog, bar.loadDialog, bar.helpDialog, bar.welcomeDialog }) {
				Above(dialog.gameObject, 12);
			}
		}

		// A realm builder dialog, hidden until shown, with its sprites and text and its OK button.
		private static T RealmDialog<T>(GameObject parent, string name) where T : HUDPrefabItem
		{
			GameObject dialogObject = Child(parent, name);
			dialogObject.SetActive(false);
			T dialog = Wire(dialogObject.AddComponent<T>(), 1);
			dialog.activateOnShow = true;
			dialog.deactivateOnHide = true;
			Button(dialogObject, "OkButton", dialog, "OkClicked").transform.localPosition = new Vector3(0f, -150f, 0f);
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
			// The slots in a row above the main button and Cancel.
			for (int slot = 1; slot <= 3; slot++) {
				ELNERO_UIButton button = Button(dialogObject, slotButton + slot, dialog, "OnSaveSlot" + slot + "Clicked");
				button.transform.localPosition = new Vector3(200f * slot - 400f, 100f, 0f);
				typeof(T).GetField(slotButton + slot).SetValue(dialog, button);
				typeof(T).GetField(slotLabel + slot).SetValue(dialog, Child(button.gameObject, slotLabel + slot).AddComponent<ELNERO_UILabel>());
			}
			ELNERO_UIButton main = Button(dialogObject, mainButton, dialog, mainMethod);
			typeof(T).GetField(mainButton).SetValue(dialog, main);
			Lay(new Vector3(-100f, -150f, 0f), new Vector3(200f, 0f, 0f), main.gameObject, Button(dialogObject, "CancelButton", dialog, "CancelClicked").gameObject);
			return Wire(dialog, 1);
		}

		/// <summary>
		/// Panels.ManageFaction: the selected realm's info and faction backgrounds (wired groups), three slot buttons (a tap
		/// selects the slot), and the Play, New Realm and battlegrounds Join/Switch buttons of the info boxes.
		/// </summary>
		public static void ManageFactionPanel(ManageFactionDialog dialog)
		{
			dialog.info.goldBar.resource = GameData.ResourceCurrency.GOLD;
			dialog.info.ironiteBar.resource = GameData.ResourceCurrency.IRONITE;
			dialog.info.crystalBar.resource = GameData.ResourceCurrency.CRYSTAL;
			Widgets(dialog, "slotButtons", 3);
			for (int i = 0; i < dialog.slotButtons.Count; i++) {
				dialog.slotButtons[i].slotNumber = i + 1;
				dialog.slotButtons[i].GetComponent<UIButton>().onClick.Add(new EventDelegate(dialog, "SelectRealm"));
			}
			Button(dialog.info.playRealmInfoBox, "PlayButton", dialog, "Play");
			Button(dialog.info.newRealmInfoBox, "NewRealmButton", dialog, "NewRealm");
			Button(dialog.info.joinBGRealm, "JoinButton", dialog, "SwitchRealm");
			Button(dialog.info.switchBGRealm, "SwitchButton", dialog, "SwitchRealm");
			// The slots in a row at the top, the info boxes' buttons in a row below, Close in the top right corner; above the
			// button bar it opens from.
			Lay(new Vector3(-300f, 150f, 0f), new Vector3(300f, 0f, 0f), dialog.slotButtons.ConvertAll(b => b.gameObject).ToArray());
			Lay(new Vector3(-300f, -200f, 0f), new Vector3(200f, 0f, 0f), dialog.info.playRealmInfoBox, dialog.info.newRealmInfoBox, dialog.info.joinBGRealm, dialog.info.switchBGRealm);
			Button(dialog.gameObject, "CloseButton", dialog, "Hide").transform.localPosition = new Vector3(450f, 330f, 0f);
			Above(dialog.gameObject, 10);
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
			// OK below the text, yes and no beside each other, cancel in the top right corner.
			Button(dialog.buttonGroup1, "Button1", dialog, "Button1Clicked").transform.localPosition = new Vector3(0f, -200f, 0f);
			GameObject yes = Button(dialog.buttonGroup2, "Button1", dialog, "Button1Clicked").gameObject;
			GameObject no = Button(dialog.buttonGroup2, "Button2", dialog, "Button2Clicked").gameObject;
			dialog.buttonGroup2Button1Label.transform.parent = yes.transform;
			dialog.buttonGroup2Button2Label.transform.parent = no.transform;
			Lay(new Vector3(-150f, -200f, 0f), new Vector3(300f, 0f, 0f), yes, no);
			Tappable(dialog.cancelButton.gameObject, dialog, "CancelClicked").transform.localPosition = new Vector3(400f, 250f, 0f);
			return dialog;
		}

		/// <summary>A button under the parent: tappable, its onClick calling the target's public method.</summary>
		public static ELNERO_UIButton Button(GameObject parent, string name, MonoBehaviour target, string method)
		{
			return (ELNERO_UIButton)Tappable(Child(parent, name), target, method);
		}
	}
}
