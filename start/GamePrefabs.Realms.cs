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

		static partial void RealmsPrefabs()
		{
			ManageFaction = ManageFactionPanel();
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
