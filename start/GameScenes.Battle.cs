using UnityEngine;

namespace GameStart
{
	/// <summary>The battle part of the game's scenes: BattleView, ReplayView and RealmMicroView.</summary>
	public static partial class GameScenes
	{
		static partial void BattleScenes()
		{
			EngineHost.RegisterScene("BattleView", BuildBattleView);
			EngineHost.RegisterScene("ReplayView", BuildReplayView);
			EngineHost.RegisterScene("RealmMicroView", BuildRealmMicroView);
		}

		/// <summary>
		/// The realm's battle parts: the PvP slider over the map and the matching dialog (each choosing the factions to
		/// fight and finding a match), the quest map's panels, the battlegrounds' panels, the world map's attack and PvP
		/// buttons, the quest map's pieces and the battlegrounds' hex grid. The realm's units on their barracks show their
		/// warband's reticles, as in battle.
		/// </summary>
		static partial void BattleRealmView(GameObject gameManager, RealmViewHUDManager hud)
		{
			HudManager();
			Panel<QuestSelectionHUDPrefabItem>(hud, RealmViewHUDManager.Panels.PvP, pvp => {
				FactionToggles(pvp.humanButtonParent, pvp.humanCheckBox, pvp.dwarfButtonParent, pvp.dwarfCheckbox, pvp.teguButtonParent, pvp.teguCheckBox);
				FindMatchButton(pvp.findMatchBtn, pvp);
			});
			Panel<PvPHUDPrefabItem>(hud, RealmViewHUDManager.Panels.PvPMatching, matching => {
				FactionToggles(matching.humanButtonParent, matching.humanCheckBox, matching.dwarfButtonParent, matching.dwarfCheckbox,
					matching.teguButtonParent, matching.teguCheckBox);
				FindMatchButton(matching.findMatchBtn, matching);
			});
			// The quest map's panels: a place's description and stats, and a quest's offer with its loot and stars.
			Panel<QuestInfoHUDPrefabItem>(hud, RealmViewHUDManager.Panels.MapInfoPanel, info => GamePrefabs.Widgets(info.statsBox, "infoStats", 3));
			// The offer's faction cards carry their button on the card's object, as the unit card prefabs do (a card's Reset sets its sounds).
			Panel<QuestBattleHUDPrefabItem>(hud, RealmViewHUDManager.Panels.QuestInfoPanel, quest => {
				GamePrefabs.Widgets(quest, "stars", 3);
				quest.faction1.gameObject.AddComponent<ELNERO_UIButton>();
				quest.faction2.gameObject.AddComponent<ELNERO_UIButton>();
			});
			BattlegroundsPanels(hud);
			WorldMapButtons(hud);
			QuestMapParts(gameManager.GetComponentInChildren<QuestMap>(true));
			AxialHexGrid grid = gameManager.GetComponentInChildren<AxialHexGrid>(true);
			grid.highlightHexGridSprite = GamePrefabs.Sprite(grid.gameObject, "Highlight");
			GamePrefabs.Wire(grid, 2);
			// The battlegrounds' hexes over the map's pieces: a row and a column of hexes a piece.
			grid.meshGrid.columns = QuestMap.mapWidth;
			grid.meshGrid.rows = QuestMap.mapHeight;
		}

		/// <summary>
		/// The battlegrounds' panels on the world map: the welcome, the dashboard with its buttons to the other panels, the
		/// join dialog (the pick-realm dialog joining for the first time), the difficulty, the leaderboard, the event, a
		/// tile's details, the switch of realm, the overview with its messages, the tutorial and the tile types.
		/// </summary>
		private static void BattlegroundsPanels(RealmViewHUDManager hud)
		{
			Panel<BattlegroundsWelcomeDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsWelcome, welcome => {
				Button(welcome, "BattleNow", "BattleNowClicked", 0f, -150f);
				Button(welcome, "Cancel", "CancelClicked", 150f, -150f);
			});
			Panel<BattlegroundsDashboard>(hud, RealmViewHUDManager.Panels.BattlegroundsDashboard, dashboard => {
				RealmViewHUDManager.Panels[] panels = { RealmViewHUDManager.Panels.BattlegroundsOverview, RealmViewHUDManager.Panels.BattlegroundsLeaderboard,
					RealmViewHUDManager.Panels.BattlegroundsSelectDifficulty, RealmViewHUDManager.Panels.BattlegroundsTutorial, RealmViewHUDManager.Panels.BattlegroundsTileTypes };
				// The map filter's sidebar is its own sprite.
				dashboard.bgMapFilterController.gameObject.AddComponent<UISprite>();
				dashboard.buttonGrid.transform.localPosition = new Vector3(Screen.width / 2f - 50f, 0f, 0f);
				for (int i = 0; i < panels.Length; i++) {
					GameObject button = Child(dashboard.buttonGrid, panels[i] + "Button");
					button.transform.localPosition = new Vector3(0f, 200f - 90f * i, 0f);
					GamePrefabs.Trigger(button, panels[i]);
				}
				// The running event's button, under the others.
				GameObject events = Child(dashboard.buttonGrid, "EventButton");
				events.transform.localPosition = new Vector3(0f, 200f - 90f * panels.Length, 0f);
				GamePrefabs.Tappable(events, dashboard, "ShowEventStatsDialog");
			});
			Panel<BattlegroundsPickRealmDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsJoin, join => {
				join.isJoinDialog = true;
				GamePrefabs.Tappable(join.playAsButton.gameObject, join, "PlayAsClicked");
				Button(join, "Cancel", "CancelClicked", 150f, -150f);
			}, "BattlegroundsJoinDialog");
			Panel<BattlegroundsSelectDifficultyDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsSelectDifficulty, difficulty => {
				ButtonRow(difficulty, new[] { difficulty.easyBtn, difficulty.medBtn, difficulty.hardBtn },
					new[] { "EasyClicked", "MediumClicked", "HardClicked" }, -150f, 150f, 0f);
				Button(difficulty, "Cancel", "CancelClicked", 150f, -150f);
			});
			Panel<Battlegrounds_LeaderboardDialogue>(hud, RealmViewHUDManager.Panels.BattlegroundsLeaderboard, leaderboard => {
				// The cards' grid in its clipped, scrolling panel.
				leaderboard.ScrollingPanel.gameObject.AddComponent<UIPanel>();
				leaderboard.CardGrid.transform.parent = leaderboard.ScrollingPanel.transform;
				ButtonRow(leaderboard, new[] { leaderboard.AllTab, leaderboard.HumanTab, leaderboard.DwarfTab, leaderboard.TeguTab,
					leaderboard.FirstPageButton, leaderboard.PrevPageButton, leaderboard.NextPageButton, leaderboard.LastPageButton },
					new[] { "ShowAll", "ShowHumans", "ShowDwarves", "ShowTegu", "FirstPage", "PrevPage", "NextPage", "LastPage" }, -300f, 90f, 250f);
			});
			// The event's dialog: its stats, its leaders (cards in a clipped, scrolling panel, with pages), its prizes and
			// the last event, a tab each, along the bottom.
			Panel<BattlegroundsEventDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsEventStats, events => {
				events.ScrollingPanel.gameObject.AddComponent<UIPanel>();
				events.CardGrid.transform.parent = events.ScrollingPanel.transform;
				ButtonRow(events, new[] { events.StatsTabButton, events.LeadersTabButton, events.PrizesTabButton, events.LastEventTabButton,
					events.FirstPageButton, events.PrevPageButton, events.NextPageButton, events.LastPageButton },
					new[] { "ShowStats", "ShowLeaders", "ShowPrizes", "ShowLastEvent", "FirstPage", "PrevPage", "NextPage", "LastPage" }, -300f, 90f, -250f);
			});
			Panel<BattlegroundsTileDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsTileDialog, tile => Button(tile, "Cancel", "CancelClicked", 150f, -150f));
			Panel<BattlegroundsSwitchRealmDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsSwitchRealm, swap => {
				Button(swap, "ManageRealms", "ManageRealmsClicked", 0f, -150f);
				Button(swap, "Cancel", "CancelClicked", 150f, -150f);
			});
			// The overview's entrance, which the dialog plays (its tweens are off until then): the podiums move and colour in,
			// each faction's figure on them colours in, the heading and the stats fade in. Once the stats are in, their two
			// sides take turns, side 2 hidden at first.
			Panel<BattlegroundsOverviewDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsOverview, overview => {
				System.Collections.Generic.List<UITweener> tweens = new System.Collections.Generic.List<UITweener>();
				foreach (UIWidget podium in new[] { overview.overviewPodium1, overview.overviewPodium2, overview.overviewPodium3 }) {
					tweens.Add(podium.gameObject.AddComponent<TweenPosition>());
					tweens.Add(podium.gameObject.AddComponent<TweenColor>());
				}
				foreach (UIWidget figure in new[] { overview.overviewPodium1Dwarf, overview.overviewPodium1Human, overview.overviewPodium1Tegu,
					overview.overviewPodium2Dwarf, overview.overviewPodium2Human, overview.overviewPodium2Tegu,
					overview.overviewPodium3Dwarf, overview.overviewPodium3Human, overview.overviewPodium3Tegu }) {
					tweens.Add(figure.gameObject.AddComponent<TweenColor>());
				}
				foreach (UIWidget faded in new UIWidget[] { overview.overviewHeading, overview.overviewStats1, overview.overviewStats2, overview.overviewStats3, overview.overviewStats }) {
					tweens.Add(faded.gameObject.AddComponent<TweenAlpha>());
				}
				overview.overviewStats.GetComponent<TweenAlpha>().onFinished.Add(new EventDelegate(overview, "StartOverviewStatsInfiniteFading"));
				UIWidget[] sides = { overview.overviewStats1stSide1, overview.overviewStats1stSide2, overview.overviewStats2ndSide1, overview.overviewStats2ndSide2,
					overview.overviewStats3rdSide1, overview.overviewStats3rdSide2 };
				for (int i = 0; i < sides.Length; i++) {
					TweenAlpha fade = sides[i].gameObject.AddComponent<TweenAlpha>();
					fade.from = 0f;
					sides[i].alpha = i % 2 == 0 ? 1f : 0f;
					tweens.Add(fade);
				}
				foreach (UITweener tween in tweens) {
					tween.enabled = false;
				}
			});
			Panel<BattlegroundsTutorialDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsTutorial, tutorial => {
				GamePrefabs.Tappable(tutorial.mapTabButton.gameObject, tutorial, "MapClicked");
				GamePrefabs.Tappable(tutorial.scoringTabButton.gameObject, tutorial, "ScoringClicked");
				GamePrefabs.Tappable(tutorial.votingTabButton.gameObject, tutorial, "VotingClicked");
			});
			Panel<BattlegroundsTileTypesDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsTileTypes, types => { });
		}

		// The battlegrounds voting dialog: - and + take the votes to cast down and up, Vote under them casts them, Cancel
		// closes it. Its background behind them takes the touches inside the dialog (on Vote when it is off too), which
		// the map under it would take for a tap on a tile.
		private static void VotingDialog(BattlegroundsVotingDialog voting)
		{
			GameObject background = Child(voting.gameObject, "Background");
			background.AddComponent<UISprite>();
			background.AddComponent<BoxCollider>().size = new Vector3(500f, 400f, 1f);
			background.transform.localPosition = new Vector3(0f, -75f, 0f);
			ButtonRow(voting, new UIButton[] { voting.removeVoteButton, voting.addVoteButton }, new[] { "RemoveVoteClicked", "AddVoteClicked" }, -150f, 300f, 0f);
			ButtonRow(voting, new UIButton[] { voting.votingButton }, new[] { "VoteClicked" }, 0f, 0f, -150f);
			Button(voting, "Cancel", "CancelClicked", 150f, -150f);
		}

		// A button of a panel, at its place on the panel, calling the panel's handler.
		private static void Button(MonoBehaviour panel, string name, string method, float x, float y)
		{
			GameObject button = Child(panel.gameObject, name);
			button.transform.localPosition = new Vector3(x, y, 0f);
			GamePrefabs.Tappable(button, panel, method);
		}

		// The panel's buttons in a row from x, step apart, each calling the panel's handler of the same place.
		private static void ButtonRow(MonoBehaviour panel, UIButton[] buttons, string[] handlers, float x, float step, float y)
		{
			for (int i = 0; i < buttons.Length; i++) {
				buttons[i].transform.localPosition = new Vector3(x + step * i, y, 0f);
				GamePrefabs.Tappable(buttons[i].gameObject, panel, handlers[i]);
			}
		}

		/// <summary>
		/// The world map's buttons of the battles: the attack button hung over the selected node or tile, with the
		/// battlegrounds' boost bubble above it, and the button that opens the PvP matching panel. The map's prefab is built
		/// once per world.
		/// </summary>
		private static void WorldMapButtons(RealmViewHUDManager hud)
		{
			WorldMapHUDManager map = (WorldMapHUDManager)hud.childPrefabs.Find(p => p is WorldMapHUDManager);
			if (map.transform.Find("PvPButton") != null) {
				return;
			}
			// Out of the way until it follows a node.
			map.attackButton.transform.localPosition = new Vector3(Screen.width / 2f - 50f, 50f - Screen.height / 2f, 0f);
			GamePrefabs.Tappable(map.attackButton.gameObject, map.attackButton, "AttackClicked");
			// The boost bubble, holding its crystal cost and point multiplier, shows in the battlegrounds' mode only (off until
			// the button is shown over a tile in that mode), where a tap on it starts the boosted fight.
			GUIWorldMapAttackButton attack = map.attackButton;
			attack.battlegroundsMode.SetActive(false);
			attack.x2Bubble.transform.parent = attack.battlegroundsMode.transform;
			attack.bgBubbleDoubleCostLabel.transform.parent = attack.x2Bubble.transform;
			attack.bgBubbleDoubleMultiplierLabel.transform.parent = attack.x2Bubble.transform;
			attack.x2Bubble.transform.localPosition = new Vector3(0f, 90f, 0f);
			GamePrefabs.Tappable(attack.x2Bubble, attack, "AttackClickedDoublePoints");
			GameObject pvp = Child(map.gameObject, "PvPButton");
			pvp.transform.localPosition = new Vector3(50f - Screen.width / 2f, 50f - Screen.height / 2f, 0f);
			GamePrefabs.Trigger(pvp, RealmViewHUDManager.Panels.PvPMatching);
			NGUITools.SetLayer(map.gameObject, GamePrefabs.UILayer);
		}

		/// <summary>
		/// The quest map's inspector: the piece of map it lays 6 by 4 times (its picture, a 2 x 2 unit quad, under clouds
		/// with fog at the edges), the border piece of clouds around it, the layers for the pieces and the node markers, and
		/// the material of the lines between nodes.
		/// </summary>
		private static void QuestMapParts(QuestMap map)
		{
			GameObject prototypes = Child(map.gameObject, "Prototypes");
			prototypes.SetActive(false);
			Material blank = new Material(Shader.Find("Unlit/Transparent Colored"));
			QuestMapTile piece = Child(prototypes, "MapPiece").AddComponent<QuestMapTile>();
			piece.tile = MapQuad(piece.gameObject, "Tile", 2f, blank);
			piece.clouds = MapQuad(piece.gameObject, "Clouds", 2f, blank);
			piece.northFoW = Child(piece.gameObject, "NorthFoW").AddComponent<ParticleSystem>();
			piece.eastFoW = Child(piece.gameObject, "EastFoW").AddComponent<ParticleSystem>();
			piece.southFoW = Child(piece.gameObject, "SouthFoW").AddComponent<ParticleSystem>();
			piece.westFoW = Child(piece.gameObject, "WestFoW").AddComponent<ParticleSystem>();
			map.tilePrototpye = piece;
			QuestMapBorderTile border = Child(prototypes, "BorderPiece").AddComponent<QuestMapBorderTile>();
			border.clouds = MapQuad(border.gameObject, "Clouds", 1f, blank);
			map.borderPrototype = border;
			map.backgroundLayer = Child(map.gameObject, "Background").transform;
			map.iconLayer = Child(map.gameObject, "Icons").transform;
			map.mapEffects = Child(map.gameObject, "MapEffects");
			map.lineMaterial = blank;
		}

		// A square of the quest map's picture: its mesh, drawn with the material, and the collider its bounds come from.
		private static GameObject MapQuad(GameObject parent, string name, float size, Material material)
		{
			GameObject quad = Child(parent, name);
			Mesh mesh = new Mesh();
			float half = size / 2f;
			mesh.vertices = new[] { new Vector3(-half, -half, 0f), new Vector3(half, -half, 0f), new Vector3(half, half, 0f), new Vector3(-half, half, 0f) };
			quad.AddComponent<MeshFilter>().sharedMesh = mesh;
			quad.AddComponent<MeshRenderer>().sharedMaterial = material;
			quad.AddComponent<BoxCollider>().size = new Vector3(size, size, 0.1f);
			return quad;
		}

		// The find match button, under the factions' cards.
		private static void FindMatchButton(UIButton button, MonoBehaviour panel)
		{
			button.transform.localPosition = new Vector3(0f, -150f, 0f);
			GamePrefabs.Tappable(button.gameObject, panel, "StartFindAMatch");
		}

		/// <summary>
		/// A faction filter: pairs of a faction's toggle (where its card goes, in a row) and the checkbox its state ticks.
		/// The toggle is no button of its own: the faction's card on it takes the touch and passes its click on to it.
		/// </summary>
		private static void FactionToggles(params Component[] toggleAndCheckBox)
		{
			for (int i = 0; i < toggleAndCheckBox.Length; i += 2) {
				GUIButtonToggle toggle = (GUIButtonToggle)toggleAndCheckBox[i];
				Object.DestroyImmediate(toggle.GetComponent<Collider>());
				toggle.transform.localPosition = new Vector3(-150f + 75f * i, 0f, 0f);
				toggle.toggleStateObject = toggleAndCheckBox[i + 1].gameObject;
				toggle.setActive = new[] { toggle.toggleStateObject };
			}
		}

		// A PvP, battlegrounds or quest battle: the attacked realm on the tile map, the battle and its HUD state.
		private static void BuildBattleView()
		{
			GameObject root = TileMapScene<BattleAttackInputStateController>();
			root.SetActive(true);

			Single<BattleManager>("BattleManager");
			GameObject battleState = Inactive("GUIBattleState");
			// The battle's HUD is part of the interface, under GUIManager (the tutorial's quest stage finds its summary there).
			battleState.transform.parent = root.GetComponentInChildren<GUIManager>(true).transform;
			BattleViewHUDManager hud = battleState.AddComponent<BattleViewHUDManager>();
			battleState.AddComponent<GUIBattleState>();
			battleState.AddComponent<GameEnd>();
			// The panels' prefabs, kept hidden in the scene; the HUD shows copies of them.
			GameObject prefabs = Inactive("BattlePanelPrefabs");
			prefabs.SetActive(false);
			BattlePanel(hud, BattleViewHUDManager.Panels.RetreatButton, RetreatButton(prefabs));
			BattlePanel(hud, BattleViewHUDManager.Panels.BattleSummaryScreen, BattleSummary(prefabs));
			// The taunt dialog, hidden until the summary's taunt button opens it over the summary; Apply under its messages.
			TauntSendDialog taunt = SendTaunt(BattlePanelPrefab<TauntSendDialog>(prefabs, "SendTauntDialog"));
			taunt.gameObject.SetActive(false);
			taunt.applyTauntButton.transform.localPosition = new Vector3(0f, -100f, 0f);
			GamePrefabs.Above(taunt.gameObject, 10);
			BattlePanel(hud, BattleViewHUDManager.Panels.SendTauntDialog, taunt);
			// The battle bar: the warband cards in a row along the bottom, in a scroll view whose window spans the screen
			// between the retreat button and the right edge and which a drag on a card moves along the row (its default
			// movement); the bar's anchor puts the first card at the window's left end, where the scroll view's reset puts it.
			// Then the spell cards.
			UIScrollView row = GamePrefabs.Clip(GamePrefabs.ScrollView(battleState, "WarbandScrollView"), 50f, 80f - Screen.height / 2f, 820f, 140f);
			GameObject warbands = Child(row.gameObject, "WarbandBattlebar");
			warbands.AddComponent<UIGrid>().cellWidth = 130f;
			UIAnchor anchor = warbands.AddComponent<UIAnchor>();
			anchor.container = row.gameObject;
			anchor.side = UIAnchor.Side.Left;
			anchor.pixelOffset = new Vector2(60f, 0f);
			GUIWarbandBattlebar warbandBar = warbands.AddComponent<GUIWarbandBattlebar>();
			// The crest atlas and the contents bar (a warband's units, over the row) apart: the grid holds the cards alone.
			warbandBar.CrestAtlas = Child(battleState, "CrestAtlas").AddComponent<UIAtlas>();
			warbandBar.CrestAtlas.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
			warbandBar.contentsBar = Child(battleState, "WarbandContentsBar").AddComponent<GUIWarbandContentsBar>();
			warbandBar.contentsBar.transform.localPosition = new Vector3(0f, 200f - Screen.height / 2f, 0f);
			warbandBar.contentsBar.Tweener = warbandBar.contentsBar.gameObject.AddComponent<TweenScale>();
			// The spell cards in a row along the top, apart from the warband cards.
			GameObject spells = Child(battleState, "SpellBattlebar");
			spells.transform.localPosition = new Vector3(150f - Screen.width / 2f, Screen.height / 2f - 50f, 0f);
			spells.AddComponent<UIGrid>();
			spells.AddComponent<GUISpellBattlebar>();
			BattlePanel(hud, BattleViewHUDManager.Panels.CombatBars, CombatBars(prefabs, warbands));
			NGUITools.SetLayer(battleState, GamePrefabs.UILayer);
			NGUITools.SetLayer(prefabs, GamePrefabs.UILayer);
			battleState.SetActive(true);
			HudManager();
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
			GamePrefabs.Wire(Child(root, "BattleReplayer").AddComponent<BattleReplayer>(), 2);
			root.SetActive(true);
			Single<BattleManager>("BattleManager");
			// The battle's state, never started here: the recorded army's last death ends nothing.
			Single<GUIBattleState>("GUIBattleState");
			HudManager();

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
			// Replay cleans up as Home does (the player's realm active again) before the replay's scene loads anew.
			GamePrefabs.Tappable(Child(screen, "Replay"), controller, "RestartReplay");
			GameObject home = Child(screen, "Home");
			home.transform.localPosition = new Vector3(100f, 0f, 0f);
			GamePrefabs.Tappable(home, controller, "TransferToHomeRealm");
			NGUITools.SetLayer(view, GamePrefabs.UILayer);
			view.SetActive(true);
			BuildDialogManager();
		}

		/// <summary>
		/// Another player's realm viewed before an attack: its realm on the tile map with its units, the popups hung over
		/// its buildings (a taunt's cry), the view's controller, and its HUD under the interface: the player's name and
		/// level, the loot and trophies at stake, Attack and Home.
		/// </summary>
		private static void BuildRealmMicroView()
		{
			GameObject root = TileMapScene<NPCRealmViewInputStateController>();
			Child(root, "BuildingPopupManager").AddComponent<BuildingPopupManager>();
			Child(root, "RealmUnitManager").AddComponent<RealmUnitManager>();
			GameObject gui = root.GetComponentInChildren<GUIManager>(true).gameObject;
			NPCRealmViewHUDController hud = GamePrefabs.Wire(Child(gui, "NPCRealmViewHUD").AddComponent<NPCRealmViewHUDController>(), 1);
			ELNERO_UILabel[] stakes = { hud.npcPlayerName, hud.npcPlayerLevel, hud.npcPlayerGoldLoot, hud.npcPlayerIroniteLoot,
				hud.npcRealmWinTrophies, hud.npcRealmLossTrophies };
			for (int i = 0; i < stakes.Length; i++) {
				stakes[i].transform.localPosition = new Vector3(50f - Screen.width / 2f, Screen.height / 2f - 50f - 50f * i, 0f);
			}
			// Attack and Home along the bottom.
			hud.npcRealmAttackButton.transform.localPosition = new Vector3(Screen.width / 2f - 50f, 50f - Screen.height / 2f, 0f);
			hud.npcRealmAttackButton.onClick.Add(new EventDelegate(hud, "AttackNPCRealm"));
			Button(hud, "Home", "TransferToHomeRealm", 50f - Screen.width / 2f, 50f - Screen.height / 2f);
			NGUITools.SetLayer(hud.gameObject, GamePrefabs.UILayer);
			root.SetActive(true);
			HudManager();
			Single<RealmMicroViewController>("RealmMicroViewController");
			BuildDialogManager();
		}

		// The scene's HUD manager, with a reticle of each type for the units' warbands.
		private static void HudManager()
		{
			Single<HUDManager>("HUDManager").Reticles.AddRange(System.Enum.GetNames(typeof(HUDManager.ReticleType)));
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

		// The round's timer, which ends the battle when it runs out, and the retreat button in the bottom left corner.
		// Hidden (as the tutorial keeps it, and at the battle's end), only the button goes, with its transition: the panel
		// stays active, so the round still runs out.
		private static HUDPrefabItem RetreatButton(GameObject parent)
		{
			HUDPrefabItem panel = BattlePanelPrefab<HUDPrefabItem>(parent, "RetreatButton");
			Child(panel.gameObject, "Timer").AddComponent<HUDBattleTimer>();
			GameObject retreat = Child(panel.gameObject, "Retreat");
			retreat.transform.localPosition = new Vector3(50f - Screen.width / 2f, 50f - Screen.height / 2f, 0f);
			// At once: a hide still under way would take the button away again once a show has run.
			panel.transitionTween = retreat.AddComponent<TweenScale>();
			panel.transitionTween.duration = 0f;
			// The touch's OnClick message reaches the button's RetreatFromCombat, once.
			GamePrefabs.Tappable(retreat);
			retreat.AddComponent<RetreatFromCombat>();
			// Built hidden: the panel's Show activates it, once the HUD's copy is under the HUD, where its Awake finds the HUD.
			retreat.SetActive(false);
			return panel;
		}

		/// <summary>
		/// The battle bar's panel, shown once the battle is up: the warband bar it shows, and the next opponent button with
		/// the match cost on it, which finds another realm to fight before the first deploy.
		/// </summary>
		private static CombatBarHUDPrefabItem CombatBars(GameObject parent, GameObject warbandBar)
		{
			GameObject panel = Child(parent, "CombatBars");
			CombatBarHUDPrefabItem bars = panel.AddComponent<CombatBarHUDPrefabItem>();
			bars.activateOnShow = true;
			bars.deactivateOnHide = true;
			bars.warbandBar = warbandBar;
			GameObject next = Child(panel, "NextRealm");
			next.transform.localPosition = new Vector3(Screen.width / 2f - 50f, 0f, 0f);
			bars.nextRealmButton = (ELNERO_UIButton)GamePrefabs.Tappable(next, bars, "StartFindNextMatch");
			bars.matchCostLabel = Child(next, "MatchCost").AddComponent<ELNERO_UILabel>();
			return bars;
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
			// The battlegrounds screen: the two factions' shields grow in.
			summary.attackerSprite.gameObject.AddComponent<TweenScale>();
			summary.defenderSprite.gameObject.AddComponent<TweenScale>();
			// Its buttons in a row along the bottom.
			ButtonRow(summary, new[] { summary.continueButton, summary.tauntButton, summary.healAllButton, summary.recruitButton, summary.spellButton, summary.finishNowButton },
				new[] { "OnContinueClick", "TauntClicked", "OnHealAllButtonClick", "OnRecruitDeadUnitsClick", "OnBuyAllSpellsClick", "OnFinishRecruitClick" }, -250f, 100f, -200f);
			// The army's recovery above them, a row each: the wounded units' cards to heal, the dead units' to recruit and the
			// used spells' to buy back.
			CardArea(summary.healGO, summary.healUnitArea, 210f);
			CardArea(summary.deadGO, summary.deadUnitArea, 70f);
			CardArea(summary.spellGO, summary.buySpellArea, -70f);
			// Hidden until the summary shows them: what was healed, recruited and refilled, the recruits' timer and Finish now.
			foreach (GameObject shown in new[] { summary.healedLabel.gameObject, summary.recruitedLabel.gameObject, summary.refilledLabel.gameObject,
				summary.timerGO, summary.finishNowButton.gameObject, summary.percOffGO }) {
				shown.SetActive(false);
			}
			return summary;
		}

		// A card area of the summary: its grid's scroll view in the group the summary shows and hides, clipped to a window
		// across the screen at that height, which a drag on a card moves along the row.
		private static void CardArea(GameObject group, UIGrid grid, float y)
		{
			UIScrollView view = grid.transform.parent.GetComponent<UIScrollView>();
			view.transform.parent = group.transform;
			GamePrefabs.Clip(view, 0f, y, 800f, 140f);
		}
	}
}
