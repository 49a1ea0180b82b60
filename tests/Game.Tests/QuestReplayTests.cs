using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameData;
using GameStart;
using GarleVel.Battle.Replay;
using GarleVel.Realm;
using UnityEngine;
using Xunit;

// Quest battles (a node of the campaign fought from the world map, its status on the server and the unlock of the next
// node) and replays (a PvP battle's recorded replay, played from its card in the inbox).
[Collection("Engine")]
public class QuestReplayTests
{
	static QuestNodeState Node(QuestMapState map, string id)
	{
		return map.VisibleNodes.Find(n => n.node.ID == id);
	}

	[Fact]
	public void QuestNodeWonFromTheWorldMapKeepsItsStarsOnTheServerAndOpensTheNextNode()
	{
		using (GameBoot boot = Player.Boot()) {
			Realm home = PlayerDataManager.Instance.GetActiveRealm();
			Player.TrainKnights(5);
			// The bar's quest button opens the map with the humans' campaign: the first node open, the second behind it.
			TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomLeftQuestGO.transform);
			QuestMapBattleUINode first = Object.FindObjectsOfType<QuestMapBattleUINode>().Single(n => n.node.ID == "NODEv2_50");
			Assert.True(first.NodeState.isAvailable);
			Assert.False(Node(QuestMap.Instance.MapState, "NODEv2_51").isAvailable);
			// A tap on the locked node is refused: the map says so and offers no quest.
			QuestMapBattleUINode second = Object.FindObjectsOfType<QuestMapBattleUINode>().Single(n => n.node.ID == "NODEv2_51");
			TestGame.Tap(Camera.main, second.transform.position);
			Assert.Contains(MessageDisplay.Instance.GetComponentsInChildren<ELNERO_UILabel>(), m => m.text == Localization.Get("questIconButton.locked"));
			Assert.False(Player.Panel<QuestBattleHUDPrefabItem>(RealmViewHUDManager.Panels.QuestInfoPanel).gameObject.activeInHierarchy);
			// A tap on the info node beside them tells its place: the map's info panel takes the place's region.
			QuestMapInfoUINode coast = Object.FindObjectsOfType<QuestMapInfoUINode>().Single(n => n.node.ID == "NODEv2_60");
			TestGame.Tap(Camera.main, coast.transform.position);
			QuestInfoHUDPrefabItem place = Player.Panel<QuestInfoHUDPrefabItem>(RealmViewHUDManager.Panels.MapInfoPanel);
			Assert.True(place.gameObject.activeInHierarchy);
			Assert.Equal("Iron Coast", place.statsBox.infoStats[1].dataLabel.text);

			// A tap on the node offers its quest, its faction cards up without a fault; the attack button hung over it starts
			// the quest battle.
			List<string> faults = new List<string>();
			Application.LogCallback onLog = (text, stack, type) => {
				if (type == LogType.Exception) {
					faults.Add(text);
				}
			};
			Application.logMessageReceived += onLog;
			TestGame.Tap(Camera.main, first.transform.position);
			QuestBattleHUDPrefabItem offer = Player.Panel<QuestBattleHUDPrefabItem>(RealmViewHUDManager.Panels.QuestInfoPanel);
			Assert.True(EngineHost.RunUntil(() => offer.gameObject.activeInHierarchy, 2f));
			Application.logMessageReceived -= onLog;
			Assert.Empty(faults);
			Assert.Equal("200", offer.goldLoot.text);
			TestGame.Tap(Player.Panel<WorldMapHUDManager>(RealmViewHUDManager.Panels.WorldMap).attackButton);
			Player.DeployWhenTheBattleIsUp();
			Assert.Equal("NODEv2_50", BattleManager.Instance.CurrentQuestInfo.QuestId);

			// The knights take the outpost: its stars, and the realm with its quest status goes to the server.
			BattleEndHUDPrefabItem summary = Player.VictorySummary();
			QuestStatus status = home.CampaignManager.LookupQuestStatus("NODEv2_50");
			Assert.True(status.StarsEarned > 0);
			Player.ContinueHome(summary);
			string saved = (string)boot.Server.State.GetRealm(home.id)["campaign"]["quests"]["NODEv2_50"];
			Assert.StartsWith(status.StarsEarned + "|" + status.GoldRemaining + "|", saved);

			// Back on the map, the next node is open, and a tap on it offers its own quest.
			TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomLeftQuestGO.transform);
			Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<QuestMapBattleUINode>().Any(n => n.node.ID == "NODEv2_51" && n.NodeState.isAvailable), 5f));
			second = Object.FindObjectsOfType<QuestMapBattleUINode>().Single(n => n.node.ID == "NODEv2_51");
			TestGame.Tap(Camera.main, second.transform.position);
			offer = Player.Panel<QuestBattleHUDPrefabItem>(RealmViewHUDManager.Panels.QuestInfoPanel);
			Assert.Equal(("NODEv2_51", "300"), (offer.mapNode.node.ID, offer.goldLoot.text));
		}
	}

	[Fact]
	public void ANodeOpensOnlyOnceTheOneBeforeItIsWonAndItsBestStarsAreKept()
	{
		EngineHost.Reset();
		new GameObject("Tweakables").AddComponent<Tweakables>().Gameplay.downloadGameContent = false;
		ResourceManager.Instance.LoadTemplateDatabase();
		Tweakables.Instance.QuestMap.showAllQuests = false;
		Realm player = new Realm();
		player.initialize(new RealmInstance(TestGame.Parse("{'id':'r1','tId':'human_standard_player_realm','faction':'HUMANS','level':1}"), true));
		PlayerDataManager.Instance.AddRealm(player);
		PlayerDataManager.Instance.SetActiveRealm(player);
		QuestMapState map = new QuestMapState(ResourceManager.Instance.TemplateDatabase.LookupQuestNodesForFaction(Faction.HUMANS));

		player.CampaignManager.UpdateQuestState("NODEv2_50", 0, 150, 100);
		map.UpdateState();
		Assert.True(Node(map, "NODEv2_50").HasPlayerAttempted);
		Assert.False(Node(map, "NODEv2_51").isAvailable);

		player.CampaignManager.UpdateQuestState("NODEv2_50", 2, 100, 50);
		player.CampaignManager.UpdateQuestState("NODEv2_50", 1, 80, 50);
		map.UpdateState();
		Assert.Equal((2, 80), (Node(map, "NODEv2_50").StarsEarned, Node(map, "NODEv2_50").GoldRemaining));
		Assert.True(Node(map, "NODEv2_51").isAvailable);
		// Other factions' campaigns are not on the humans' map.
		Assert.Null(Node(map, "NODEv2_0"));
	}

	[Fact]
	public void ReplayEventsPlayInTimeOrderAndUnknownOnesAreDropped()
	{
		EventLog log = new EventLog();
		log.Parse("S,5.00,2;X,1.00;L,1.50,G,40;S,2.00,1;", new ReverseEntityMapping());

		Assert.Equal(new[] { 1.5f, 2f, 5f }, log.Select(e => e.startTime));
		Assert.Equal(40, ((LootEvent)log[0]).amount);
		Assert.Equal(2, ((BattleStarEvent)log[2]).count);
	}

	[Fact]
	public void PvPBattleReplaysFromItsInboxCardToTheSameOutcomeAndReplayThenHomeTakesThePlayerBack()
	{
		using (GameBoot boot = Player.Boot()) {
			new OtherDevice(boot, "defender-device");
			Realm home = PlayerDataManager.Instance.GetActiveRealm();
			TestGame.Tap(Player.OpenMatching().findMatchBtn);
			Player.DeployWhenTheBattleIsUp();
			Dictionary<string, int> damage = null;
			BattleEndedEventArgs ended = null;
			Dispatcher.Event<BattleEndedEventArgs>.Handler onEnded = (sender, args) => {
				ended = args;
				damage = args.defenderRealm.data.buildingInstances.ToDictionary(b => b.id, b => b.damageTaken);
			};
			Dispatcher.Subscribe<BattleEndedEventArgs>(onEnded);
			Player.ContinueHome(Player.Summary());
			// The game's dispatcher outlives the test: a later test's battle end would reach this handler.
			Dispatcher.Unsubscribe<BattleEndedEventArgs>(onEnded);

			// The battle's card in the inbox's attacks plays its replay.
			TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomRightInboxGO.transform);
			InboxDialog inbox = Player.Panel<InboxDialog>(RealmViewHUDManager.Panels.Inbox);
			TestGame.Tap(inbox.offenseTabButton);
			GUIInboxBattleCard card = null;
			Assert.True(EngineHost.RunUntil(() => (card = inbox.battleCardGrid.GetComponentInChildren<GUIInboxBattleCard>()) != null, 10f));
			// An attack's report offers Attack on the realm it fought, not Revenge.
			Assert.True(card.attackButton.gameObject.activeInHierarchy && card.attackButton.isEnabled);
			Assert.False(card.revengeButton.gameObject.activeInHierarchy);
			TestGame.Tap(card.replayButton);
			BattleReplayer replayer = null;
			Assert.True(EngineHost.RunUntil(() => (replayer = Object.FindObjectOfType<BattleReplayer>()) != null && replayer.IsPlaying, 30f));
			ReplayEndHUD end = Object.FindObjectOfType<ReplayEndHUD>();
			Assert.True(EngineHost.RunUntil(() => end.EnableThese[0].activeSelf, 120f));

			// The attacker watching its own defeat; the replayed hits leave the defender's buildings as the battle did.
			Assert.Equal(Localization.Get("battlesummary.defeat"), end.VictoryLabel.text);
			Assert.Equal((ended.starsWon, ended.goldLooted), (replayer.StarsGained, replayer.GoldLooted));
			Assert.Equal(damage, replayer.Defender.data.buildingInstances.ToDictionary(b => b.id, b => b.damageTaken));
			int gold = home.data.GetStoredQuantity(ResourceCurrency.GOLD);

			// Replay plays it again; Home then brings back the player's own realm, with its gold and its inbox.
			ReplayEndHUD first = end;
			TestGame.Tap(end.EnableThese[0].transform.Find("Replay"));
			Assert.True(EngineHost.RunUntil(() => (end = Object.FindObjectOfType<ReplayEndHUD>()) != first && end != null && end.EnableThese[0].activeSelf, 150f));
			TestGame.Tap(end.EnableThese[0].transform.Find("Home"));
			Assert.True(EngineHost.RunUntil(GameBoot.AtHomeRealm, 20f));
			Realm active = PlayerDataManager.Instance.GetActiveRealm();
			Assert.Equal((home.id, gold), (active.id, active.data.GetStoredQuantity(ResourceCurrency.GOLD)));
			Assert.NotEmpty(PlayerDataManager.Instance.GetInboxBattleMessages(active.id));
		}
	}

	[Fact]
	public void TheRealmOfAPlayerWhoAttackedIsViewedFromItsInboxCardWithItsBuildingsAndStakesThenHomeOrAttack()
	{
		using (GameBoot boot = Player.Boot()) {
			// Another player's device attacks this player's realm, and the battle's report comes in.
			OtherDevice attacker = new OtherDevice(boot, "attacker-device");
			JsonObject attackerRealm = (JsonObject)attacker.Realm.DeepClone();
			attackerRealm["pName"] = "Raider";
			attacker.Call("POST", "/pvp/start", new JsonObject { ["id"] = "raid", ["attackRealmId"] = (string)attackerRealm["id"],
				["defendRealmId"] = PlayerDataManager.Instance.GetActiveRealm().id, ["pName"] = "Raider" });
			attacker.Call("POST", "/pvp/end", new JsonObject { ["battleId"] = "raid", ["phase"] = 1, ["attacker"] = attackerRealm,
				["results"] = new JsonObject { ["stars"] = 1 } });

			// The report's card among the defences shows the attacker's realm: its buildings stand on the map, and the HUD
			// shows whose realm it is and what an attack on it stakes. Home goes back.
			NPCRealmViewHUDController hud = ViewRealmFromDefenceCard();
			Realm viewed = GameManager.Instance.CurrentRealm;
			Assert.Equal((string)attackerRealm["id"], viewed.id);
			Assert.Equal(viewed.data.buildingInstances.Count, Object.FindObjectsOfType<Building>().Length);
			Assert.Equal(("Raider", (int)viewed.data.level), (hud.PlayerName, hud.PlayerLevel));
			Assert.True(hud.GoldLoot > 0 && hud.IroniteLoot > 0 && hud.WinTrophies > 0 && hud.LossTrophies != 0);
			TestGame.Tap(hud.transform.Find("Home"));
			Assert.True(EngineHost.RunUntil(GameBoot.AtHomeRealm, 20f));

			// Viewed again, Attack takes revenge on it.
			hud = ViewRealmFromDefenceCard();
			TestGame.Tap(hud.npcRealmAttackButton);
			Assert.True(EngineHost.RunUntil(() => GameManager.Exists() && GameManager.Instance.CurrentState == GameStates.tilemap_battle_attack
				&& !SceneManager.Instance.ActivelySwitchingScenes, 30f));
			Assert.Equal(((string)attackerRealm["id"], BattleTrigger.Revenge), (BattleManager.Instance.EnemyRealm.id, BattleManager.Instance.BattleTrigger));
		}
	}

	// The inbox's defences, and the View button of the battle's card: the other player's realm in its view, with its HUD.
	static NPCRealmViewHUDController ViewRealmFromDefenceCard()
	{
		TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomRightInboxGO.transform);
		InboxDialog inbox = Player.Panel<InboxDialog>(RealmViewHUDManager.Panels.Inbox);
		// The inbox may open on its defences, whose tab is then off.
		if (inbox.defenseTabButton.isEnabled) {
			TestGame.Tap(inbox.defenseTabButton);
		}
		GUIInboxBattleCard card = null;
		Assert.True(EngineHost.RunUntil(() => (card = inbox.battleCardGrid.GetComponentInChildren<GUIInboxBattleCard>()) != null, 10f));
		TestGame.Tap(card.viewButton);
		Assert.True(EngineHost.RunUntil(() => GameManager.Exists() && GameManager.Instance.CurrentState == GameStates.tilemap_view_base
			&& !SceneManager.Instance.ActivelySwitchingScenes, 30f));
		return GameManager.Instance.GetComponentInChildren<NPCRealmViewHUDController>();
	}
}
