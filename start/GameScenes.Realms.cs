using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The realms part of the game's scenes: the faction screen (FactionSelect, where a first launch picks its faction and
	/// a player starts a realm in a free slot), and the realm HUD's Manage Factions panel.
	/// </summary>
	public static partial class GameScenes
	{
		static partial void RealmsScenes()
		{
			EngineHost.RegisterScene("FactionSelect", BuildFactionSelect);
		}

		static partial void RealmsRealmView(GameObject gameManager, RealmViewHUDManager hud)
		{
			PanelPrefab(hud, RealmViewHUDManager.Panels.ManageFaction, GamePrefabs.ManageFaction);
		}

		// A panel whose prefab is built once per world.
		private static void PanelPrefab(RealmViewHUDManager hud, RealmViewHUDManager.Panels id, HUDPrefabItem prefab)
		{
			hud.panelSetup.Add(new RealmViewHUDManager.PanelObject(id, hud.childPrefabs.Count));
			hud.childPrefabs.Add(prefab);
		}

		/// <summary>
		/// Scene 6: the faction buttons (Human, Dwarf, Tegu) and Back, and the popup manager that asks to confirm a pick,
		/// its dialog box kept in the scene's interface.
		/// </summary>
		private static void BuildFactionSelect()
		{
			Single<FactionSelectViewController>("FactionSelectViewController");
			GameObject ui = Inactive("UIRoot");
			Child(ui, "UICamera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
			FactionSelect select = Child(ui, "FactionSelect").AddComponent<FactionSelect>();
			foreach (string faction in new[] { "Human", "Dwarf", "Tegu" }) {
				select.buttons.Add(GamePrefabs.Button(select.gameObject, faction + "Button", select, faction + "ButtonClicked"));
			}
			select.backButton = GamePrefabs.Button(select.gameObject, "BackButton", select, "BackButtonClicked");

			GameObject popups = Inactive("FUXPopupDialogManager");
			FUXPopupDialogManager manager = popups.AddComponent<FUXPopupDialogManager>();
			manager.fuxDialogBox = GamePrefabs.FUXDialogBox(ui);
			manager.dimPanel = Child(ui, "DimPanel").AddComponent<UISprite>();
			manager.dimPanel.gameObject.SetActive(false);
			ui.SetActive(true);
			popups.SetActive(true);
		}
	}
}
