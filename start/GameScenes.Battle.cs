using UnityEngine;

namespace GameStart
{
	/// <summary>The battle part of the game's scenes: BattleView and ReplayView.</summary>
	public static partial class GameScenes
	{
		static partial void BattleScenes()
		{
			EngineHost.RegisterScene("BattleView", BuildBattleView);
			EngineHost.RegisterScene("ReplayView", BuildReplayView);
		}

		/// <summary>
		/// The realm's battle panels: the PvP slider over the map and the matching dialog, each choosing the factions to
		/// fight and finding a match. The realm's units on their barracks show their warband's reticles, as in battle.
		/// </summary>
		static partial void BattleRealmView(GameObject gameManager, RealmViewHUDManager hud)
		{
			Single<HUDManager>("HUDManager").Reticles.AddRange(System.Enum.GetNames(typeof(HUDManager.ReticleType)));
			GameObject prefabs = Child(gameManager, "BattlePanelPrefabs");
			prefabs.SetActive(false);

			QuestSelectionHUDPrefabItem pvp = RealmPanel<QuestSelectionHUDPrefabItem>(hud, RealmViewHUDManager.Panels.PvP, prefabs);
			FactionToggles(pvp.humanButtonParent, pvp.humanCheckBox, pvp.dwarfButtonParent, pvp.dwarfCheckbox, pvp.teguButtonParent, pvp.teguCheckBox);
			Tap(pvp.findMatchBtn, pvp, "StartFindAMatch");

			PvPHUDPrefabItem matching = RealmPanel<PvPHUDPrefabItem>(hud, RealmViewHUDManager.Panels.PvPMatching, prefabs);
			FactionToggles(matching.humanButtonParent, matching.humanCheckBox, matching.dwarfButtonParent, matching.dwarfCheckbox,
				matching.teguButtonParent, matching.teguCheckBox);
			Tap(matching.findMatchBtn, matching, "StartFindAMatch");
		}

		/// <summary>A realm HUD panel prefab kept hidden in the scene, registered with the HUD, which shows copies of it.</summary>
		private static T RealmPanel<T>(RealmViewHUDManager hud, RealmViewHUDManager.Panels id, GameObject prefabs) where T : HUDPrefabItem
		{
			T panel = GamePrefabs.Wire(Child(prefabs, typeof(T).Name).AddComponent<T>(), 2);
			panel.activateOnShow = true;
			panel.deactivateOnHide = true;
			hud.panelSetup.Add(new RealmViewHUDManager.PanelObject(id, hud.childPrefabs.Count));
			hud.childPrefabs.Add(panel);
			return panel;
		}

		/// <summary>A faction filter: pairs of a faction's toggle and the checkbox its state ticks.</summary>
		private static void FactionToggles(params Component[] toggleAndCheckBox)
		{
			for (int i = 0; i < toggleAndCheckBox.Length; i += 2) {
				GUIButtonToggle toggle = (GUIButtonToggle)toggleAndCheckBox[i];
				toggle.toggleStateObject = toggleAndCheckBox[i + 1].gameObject;
				toggle.setActive = new[] { toggle.toggleStateObject };
			}
		}

		// A PvP, battlegrounds or quest battle: the attacked realm on the tile map, the battle and its HUD state.
		private static void BuildBattleView()
		{
			GameObject root = TileMapScene<BattleAttackInputStateController>();
			int ui = BattleHudCamera(root);
			root.SetActive(true);

			Single<BattleManager>("BattleManager");
			GameObject battleState = Inactive("GUIBattleState");
			BattleViewHUDManager hud = battleState.AddComponent<BattleViewHUDManager>();
			battleState.AddComponent<GUIBattleState>();
			battleState.AddComponent<GameEnd>();
			// The panels' prefabs, kept hidden in the scene; the HUD shows copies of them.
			GameObject prefabs = Child(battleState, "PanelPrefabs");
			prefabs.SetActive(false);
			BattlePanel(hud, BattleViewHUDManager.Panels.RetreatButton, RetreatButton(prefabs));
			BattlePanel(hud, BattleViewHUDManager.Panels.BattleSummaryScreen, BattleSummary(prefabs));
			BattlePanel(hud, BattleViewHUDManager.Panels.SendTauntDialog, BattlePanelPrefab<TauntSendDialog>(prefabs, "SendTauntDialog"));
			// The battle bar: the warband cards in a scroll view, then the spell cards.
			GameObject warbands = Child(Child(battleState, "WarbandScrollView").AddComponent<UIScrollView>().gameObject, "WarbandBattlebar");
			warbands.AddComponent<UIGrid>();
			warbands.AddComponent<UIAnchor>();
			GUIWarbandBattlebar warbandBar = GamePrefabs.Wire(warbands.AddComponent<GUIWarbandBattlebar>(), 1);
			warbandBar.contentsBar.Tweener = warbandBar.contentsBar.gameObject.AddComponent<TweenScale>();
			warbandBar.CrestAtlas.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
			GameObject spells = Child(battleState, "SpellBattlebar");
			spells.AddComponent<UIGrid>();
			spells.AddComponent<GUISpellBattlebar>();
			NGUITools.SetLayer(battleState, ui);
			battleState.SetActive(true);
			Single<HUDManager>("HUDManager").Reticles.AddRange(System.Enum.GetNames(typeof(HUDManager.ReticleType)));
			Single<BattleViewController>("BattleViewController");
			BuildDialogManager();
		}

		/// <summary>
		/// A recorded battle played back: the defender's realm on the tile map, the replayer under GameManager with its
		/// labels, and the replay's end screen, hidden until the replay is over, with Replay and Home.
		/// </summary>
		private static void BuildReplayView()
		{
			GameObject root = TileMapScene<ReplayMapInputStateController>();
			int ui = BattleHudCamera(root);
			GamePrefabs.Wire(Child(root, "BattleReplayer").AddComponent<BattleReplayer>(), 2);
			root.SetActive(true);
			Single<BattleManager>("BattleManager");
			// The battle's state, never started here: the recorded army's last death ends nothing.
			Single<GUIBattleState>("GUIBattleState");
			Single<HUDManager>("HUDManager").Reticles.AddRange(System.Enum.GetNames(typeof(HUDManager.ReticleType)));

			GameObject view = Inactive("ReplayView");
			ReplayViewController controller = view.AddComponent<ReplayViewController>();
			controller.CountdownTimer = GamePrefabs.Wire(Child(view, "Countdown").AddComponent<HUDReplayCountdownTimer>(), 1);
			ReplayEndHUD end = controller.ReplayEnd = Child(view, "ReplayEnd").AddComponent<ReplayEndHUD>();
			GameObject screen = Child(end.gameObject, "EndScreen");
			screen.SetActive(false);
			end.EnableThese = new[] { screen };
			end.DisableThese = new GameObject[0];
			end.VictoryLabel = Child(screen, "Victory").AddComponent<ELNERO_UILabel>();
			end.AttackerInfoPosition = Child(screen, "AttackerInfoPosition");
			end.AttackerInfoDisplay = Child(screen, "AttackerInfo");
			end.DefenderInfoPosition = Child(screen, "DefenderInfoPosition");
			end.DefenderInfoDisplay = Child(screen, "DefenderInfo");
			end.DamageInfoPosition = Child(screen, "DamageInfoPosition");
			end.DamageInfoDisplay = Child(screen, "DamageInfo");
			end.DeadAttackerUnitsGrid = Child(screen, "DeadAttackerUnits").AddComponent<UIGrid>();
			end.DeadDefenderUnitsGrid = Child(screen, "DeadDefenderUnits").AddComponent<UIGrid>();
			Tap(Child(screen, "Replay").AddComponent<ELNERO_UIButton>(), end, "Replay");
			GameObject home = Child(screen, "Home");
			home.transform.localPosition = new Vector3(2f, 0f, 0f);
			Tap(home.AddComponent<ELNERO_UIButton>(), controller, "TransferToHomeRealm");
			NGUITools.SetLayer(view, ui);
			view.SetActive(true);
			BuildDialogManager();
		}

		/// <summary>
		/// The GUI camera of a tile-map scene sees only the UI layer and sends its touches to the HUD's buttons; a touch
		/// on a UI collider does not reach the map. Returns the UI layer.
		/// </summary>
		private static int BattleHudCamera(GameObject root)
		{
			int ui = LayerMask.NameToLayer("UI");
			Camera camera = root.GetComponentInChildren<GUIManager>(true).GetComponentInChildren<Camera>(true);
			camera.orthographic = true;
			camera.cullingMask = 1 << ui;
			camera.transform.localPosition = new Vector3(0f, 0f, -10f);
			NGUITools.AddMissingComponent<UICamera>(camera.gameObject);
			root.GetComponentInChildren<InputManager>(true).layerUIBitMask = 1 << ui;
			return ui;
		}

		private static void BattlePanel(BattleViewHUDManager hud, BattleViewHUDManager.Panels id, HUDPrefabItem prefab)
		{
			hud.panelSetup.Add(new BattleViewHUDManager.PanelObject(id, hud.childPrefabs.Count));
			hud.childPrefabs.Add(prefab);
		}

		private static T BattlePanelPrefab<T>(GameObject parent, string name) where T : HUDPrefabItem
		{
			T panel = GamePrefabs.Wire(Child(parent, name).AddComponent<T>(), 2);
			panel.activateOnShow = true;
			panel.deactivateOnHide = true;
			return panel;
		}

		/// <summary>A button of a prefab: its collider, and its onClick calling the handler the prefab wires it to.</summary>
		private static void Tap(UIButton button, MonoBehaviour target, string method)
		{
			NGUITools.AddMissingComponent<BoxCollider>(button.gameObject);
			button.onClick.Add(new EventDelegate(target, method));
		}

		// The round's timer, which ends the battle when it runs out, and the retreat button.
		private static HUDPrefabItem RetreatButton(GameObject parent)
		{
			HUDPrefabItem panel = BattlePanelPrefab<HUDPrefabItem>(parent, "RetreatButton");
			Child(panel.gameObject, "Timer").AddComponent<HUDBattleTimer>();
			GameObject retreat = Child(panel.gameObject, "Retreat");
			Tap(retreat.AddComponent<ELNERO_UIButton>(), retreat.AddComponent<RetreatFromCombat>(), "OnClick");
			return panel;
		}

		/// <summary>
		/// The battle summary: stars, loot, trophies and the army's losses, with Continue (and taunt) to leave. Each star's
		/// tween starts the next one when it ends.
		/// </summary>
		private static BattleEndHUDPrefabItem BattleSummary(GameObject parent)
		{
			BattleEndHUDPrefabItem summary = BattlePanelPrefab<BattleEndHUDPrefabItem>(parent, "BattleSummary");
			summary.starTweeners = new UITweener[3];
			for (int i = 0; i < summary.starTweeners.Length; i++) {
				summary.starTweeners[i] = Child(summary.gameObject, "Star" + (i + 1)).AddComponent<TweenScale>();
				summary.starTweeners[i].onFinished.Add(new EventDelegate(summary, "StartStarAnimation"));
			}
			Tap(summary.continueButton, summary, "OnContinueClick");
			Tap(summary.tauntButton, summary, "TauntClicked");
			Tap(summary.healAllButton, summary, "OnHealAllButtonClick");
			Tap(summary.recruitButton, summary, "OnRecruitDeadUnitsClick");
			Tap(summary.spellButton, summary, "OnBuyAllSpellsClick");
			Tap(summary.finishNowButton, summary, "OnFinishRecruitClick");
			return summary;
		}
	}
}
