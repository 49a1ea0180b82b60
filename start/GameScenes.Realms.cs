using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The realms part of the game's scenes: the faction screen (FactionSelect, where a first launch picks its faction and
	/// a player starts a realm in a free slot), and the realm HUD's Manage Factions and realm builder panels.
	/// </summary>
	public static partial class GameScenes
	{
		static partial void RealmsScenes()
		{
			EngineHost.RegisterScene("FactionSelect", BuildFactionSelect);
		}

		/// <summary>
		/// The tutorial, kept across scenes: the stage runner with its five sections (it plays when the player has no realm
		/// yet; a returning player's launch drops it), its main dialog with the pointing arrow, the screen mask and the skip
		/// button, and the closing dialogs with the name entry.
		/// </summary>
		static partial void RealmsSplash()
		{
			GameObject fux = Inactive("FUXManager");
			FUXManager manager = fux.AddComponent<FUXManager>();
			manager.IgnoreFUX = false;
			manager.pathDrawFullScreenMaskPrefab = GamePrefabs.FUXPathDrawMask;
			manager.battleManagerPrefab = GamePrefabs.FUXBattleManager;
			manager.battleSoundPrefab = GamePrefabs.FUXBattleSound;
			Child(fux, "Section0").AddComponent<FUXSection0>();
			Child(fux, "Section1").AddComponent<FUXSection1>();
			Child(fux, "Section2").AddComponent<FUXSection2>();
			Child(fux, "Section3").AddComponent<FUXSection3>();
			Child(fux, "Section4").AddComponent<FUXSection4>();
			fux.SetActive(true);

			// The tutorial's interface, on the UI layer, drawn above the HUD and its dialogs.
			GameObject mainObject = Inactive("FUXMainDialogManager");
			mainObject.layer = GamePrefabs.UILayer;
			FUXMainDialogManager main = GamePrefabs.Wire(mainObject.AddComponent<FUXMainDialogManager>(), 2);
			FUXMainDialog dialog = main.fuxMainDialog;
			dialog.activateOnShow = true;
			dialog.deactivateOnHide = true;
			dialog.deselectBuildingsOnShow = false;
			dialog.gameObject.SetActive(false);
			GamePrefabs.Tappable(dialog.button1.gameObject, main, "Button1Clicked");
			main.defaultFullScreenMask.deselectBuildingsOnShow = false;
			main.defaultFullScreenMask.gameObject.SetActive(false);
			main.pointyArrow.AddComponent<FUXArrow>();
			Child(main.pointyArrow, "Arrow").AddComponent<UISprite>();
			main.pointyArrow.SetActive(false);
			main.skipButton.transform.parent = main.topRightAnchorObj.transform;
			GamePrefabs.Tappable(main.skipButton.gameObject, main, "SkipTutorialClicked");
			main.topRightAnchorObj.transform.localPosition = new Vector3(Screen.width / 2f - 50f, Screen.height / 2f - 50f, 0f);
			main.topRightAnchorObj.SetActive(false);
			GamePrefabs.Above(mainObject, 40);
			mainObject.SetActive(true);

			// The closing dialogs, above the tutorial's and the realm's dialog manager with its back plane; under the
			// tutorial's dialog manager, which the tutorial's end removes, taking them along.
			GameObject endObject = Child(mainObject, "FUXEndDialogManager");
			endObject.SetActive(false);
			FUXEndDialogManager end = endObject.AddComponent<FUXEndDialogManager>();
			end.fuxDialogBox = GamePrefabs.FUXDialogBox(endObject);
			end.dimPanel = Child(endObject, "DimPanel").AddComponent<UISprite>();
			end.dimPanel.gameObject.SetActive(false);
			GameObject nickname = end.fuxDialogBox.nicknameGO;
			end.nicknameField = Child(nickname, "Nickname").AddComponent<ELNERO_UILabel>();
			end.nicknameInput = end.nicknameField.gameObject.AddComponent<UIInput>();
			end.nicknameInput.label = end.nicknameField;
			// The name field, which a tap selects, above OK and the new-name button, and above the buttons of the realm's
			// dialogs, which show under this box (a refused name's message).
			end.nicknameField.gameObject.AddComponent<BoxCollider>().size = new Vector3(300f, 60f, 1f);
			end.nicknameField.transform.localPosition = new Vector3(0f, 50f, 0f);
			GamePrefabs.Button(nickname, "NewNameButton", end.fuxDialogBox, "Button2Clicked").transform.localPosition = new Vector3(0f, -280f, 0f);
			GamePrefabs.Above(endObject, 45);
			endObject.SetActive(true);
		}

		static partial void RealmsRealmView(GameObject gameManager, RealmViewHUDManager hud)
		{
			Panel<ManageFactionDialog>(hud, RealmViewHUDManager.Panels.ManageFaction, GamePrefabs.ManageFactionPanel);
			Panel<RealmBuilderBarHUDPrefabItem>(hud, RealmViewHUDManager.Panels.RealmBuilderView, GamePrefabs.RealmBuilderPanel);
		}

		/// <summary>
		/// Scene 6: the faction buttons (Human, Dwarf, Tegu) and Back, and the popup manager that asks to confirm a pick,
		/// its dialog box kept in the scene's interface.
		/// </summary>
		private static void BuildFactionSelect()
		{
			Single<FactionSelectViewController>("FactionSelectViewController");
			GameObject ui = Inactive("UIRoot");
			ui.layer = GamePrefabs.UILayer;
			GuiCamera(Child(ui, "UICamera")).gameObject.AddComponent<UICamera>();
			FactionSelect select = Child(ui, "FactionSelect").AddComponent<FactionSelect>();
			foreach (string faction in new[] { "Human", "Dwarf", "Tegu" }) {
				select.buttons.Add(GamePrefabs.Button(select.gameObject, faction + "Button", select, faction + "ButtonClicked"));
			}
			select.backButton = GamePrefabs.Button(select.gameObject, "BackButton", select, "BackButtonClicked");
			// The factions in a row, Back in the bottom left corner.
			GamePrefabs.Lay(new Vector3(-300f, 50f, 0f), new Vector3(300f, 0f, 0f), select.buttons.ConvertAll(b => b.gameObject).ToArray());
			select.backButton.transform.localPosition = new Vector3(-350f, -300f, 0f);

			GameObject popups = Inactive("FUXPopupDialogManager");
			FUXPopupDialogManager manager = popups.AddComponent<FUXPopupDialogManager>();
			manager.fuxDialogBox = GamePrefabs.FUXDialogBox(ui);
			GamePrefabs.Above(manager.fuxDialogBox.gameObject, 10);
			manager.dimPanel = Child(ui, "DimPanel").AddComponent<UISprite>();
			manager.dimPanel.gameObject.SetActive(false);
			ui.SetActive(true);
			popups.SetActive(true);
		}
	}
}
