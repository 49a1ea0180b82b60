using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using GameData;
using GameStart;
using GarleVel.Battle;
using GarleVel.Battle.Replay;
using GarleVel.Realm;
using MiniJSON;
using UnityEngine;
using Xunit;
using static TestGame;

// Quest battles (a quest map node fought against its quest realm, its status and the unlock of the next node) and
// replays (a PvP battle's recorded replay uploaded to the game-server stand-in, fetched back and played by the
// replayer) through the game's own classes.
[Collection("Engine")]
public class QuestReplayTests
{
	// Two campaign nodes: NODE.1 needs NODE.0 won. Both are fought on the quest realm of quest_realm_manifest.
	const string QuestNodes = @"{'NODE.0':{'id':'NODE.0','type':'BATTLE','x':100,'y':100,
  'attrs':{'battleInfo':{'realmId':'fake_quest_1_hum','rewards':{'xp':20,'resources':{'GOLD':200,'IRONITE':100,'CRYSTAL':0}}}}},
 'NODE.1':{'id':'NODE.1','type':'BATTLE','x':200,'y':100,'requirements':[{'type':'Battle','attrs':{'nodeId':'NODE.0','linked':true}}],
  'attrs':{'battleInfo':{'realmId':'fake_quest_1_hum','rewards':{'xp':30,'resources':{'GOLD':300,'IRONITE':100,'CRYSTAL':0}}}}}}";

	static Realm MakeRealm(IDictionary<string, object> data)
	{
		Realm realm = new Realm();
		realm.initialize(new RealmInstance(data, true));
		return realm;
	}

	// The player's realm: a barracks with the given number of knights.
	static Realm PlayerRealm(int knights, string owner = "")
	{
		string units = string.Join(",", Enumerable.Range(1, knights).Select(i => "{'id':'u" + i + "','tId':'hum_knight','lvl':1,'loc':'b1'}"));
		Realm player = MakeRealm(Parse(@"{'id':'attacker_realm','tId':'human_standard_player_realm','faction':'HUMANS','level':3,'pName':'Alice','playerId':'" + owner + @"',
 'resources':{'gold':400,'ironite':0},
 'buildings':[{'id':'b0','tId':'hum_stronghold','lvl':1,'x':14,'y':14,'status':'OPERATING','bm':'NONE'},
              {'id':'b1','tId':'hum_barracks','lvl':1,'x':2,'y':2,'status':'OPERATING','bm':'NONE'}],
 'units':[" + units + "]}"));
		PlayerDataManager.Instance.AddRealm(player);
		PlayerDataManager.Instance.SetActiveRealm(player);
		return player;
	}

	// The campaign nodes on top of the loaded templates; the template load links them.
	static void LoadQuests()
	{
		ResourceManager.Instance.TemplateDatabase.LoadData(TemplateDatabase.TemplateType.QuestNode, Parse(QuestNodes));
		ResourceManager.Instance.LoadTemplateDatabase();
		// The map as a release build shows it (a debug build may open every node).
		Tweakables.Instance.QuestMap.showAllQuests = false;
	}

	static QuestNodeState Node(QuestMapState map, string id)
	{
		return map.VisibleNodes.Find(n => n.node.ID == id);
	}

	// The battle scene's objects as BattleTests builds them (BattleScene), on the realms' basemap size, with the building
	// prefab the factories load.
	class Scene : BattleScene
	{
		// The building prefab first (once per world), then the scene's objects at the basemap size of the realms' template.
		public Scene(bool makePrefabs = true) : base(MakePrefabs(makePrefabs))
		{
		}

		// The building prefab the factories load by name, filled in once per world (the boot's start fills the unit,
		// warband icon, health bar and tap effect prefabs; its building is a pool of its own scenes only).
		static RealmTileMapAttributes MakePrefabs(bool makePrefabs)
		{
			if (makePrefabs) {
				GamePrefabs.Entity<Building>((GameObject)Resources.Load(BuildingTemplate.DEFAULT_PREFAB), GamePrefabs.Clips()).AddComponent<BuildingController>();
			}
			return ResourceManager.Instance.TemplateDatabase.LookupRealm("human_standard_player_realm").realmTileMapAttrs;
		}

		// The battle's map load, the largest warband deployed and the fight until done; its end as the battle manager reports it.
		public BattleEndedEventArgs Fight(Realm target, Realm attacker, System.Func<bool> done)
		{
			LoadMap(target, attacker);
			battle.PlayerTeamWarbands.Values.OrderByDescending(w => w.members.Count).First().Deploy(new Vector2(24, 24), false, false);
			battle.StartCombat();
			Assert.True(EngineHost.RunUntil(done, 120));
			BattleEndedEventArgs ended = null;
			Dispatcher.Subscribe<BattleEndedEventArgs>((sender, args) => ended = args);
			battle.EndCombat(false);
			return ended;
		}
	}

	// The game booted to its home realm against the server stand-in, then the home scene dropped for the test's own
	// scene; the kept managers (network, player data, change watcher) stay.
	static GameBoot Boot()
	{
		GameBoot boot = TestGame.Start(new GameBoot());
		Assert.True(boot.RunToHomeRealm(90f), "boot did not reach the home realm");
		LeaveScene();
		return boot;
	}

	Scene scene;

	// The scene switch to the battle view, built with BattleViewController as its scene holds it; returns once the
	// battle state is entered.
	Scene EnterBattle(System.Action transition)
	{
		EngineHost.RegisterScene("BattleView", () => {
			scene = new Scene(scene == null);
			new GameObject("BattleView").AddComponent<BattleViewController>();
		});
		transition();
		Assert.True(EngineHost.RunUntil(() => scene != null && scene.gameManager.CurrentState == GameStates.tilemap_battle_attack, 20));
		// The test does the map load, so the state change ends within BattleViewController.Start, before it listens
		// for it: the scene is reported ready as its OnChangedState would.
		SceneManager.Instance.SceneReady(GameScene.BattleView);
		Assert.True(EngineHost.RunUntil(() => !SceneManager.Instance.ActivelySwitchingScenes, 5));
		return scene;
	}

	static void LeaveScene()
	{
		Application.LoadLevel("CleanupScene");
		EngineHost.Step();
		EngineHost.Step();
	}

	[Fact]
	public void QuestNodeBattleIsWonAndItsStarsAreSavedAndOpenTheNextNode()
	{
		using (GameBoot boot = Boot()) {
			LoadQuests();
			// Ten knights in the home realm's barracks.
			Realm player = PlayerDataManager.Instance.GetActiveRealm();
			string barracks = player.data.buildingInstances.First(b => b.template.id == "hum_barracks").id;
			for (int i = 0; i < 10; i++) {
				player.UnitManager.AddUnit(new UnitInstance(Parse("{'id':'k" + i + "','tId':'hum_knight','lvl':1,'loc':'" + barracks + "'}")));
			}
			// The quest map shows the first node open and the second one locked behind it.
			QuestMapState map = new QuestMapState(ResourceManager.Instance.TemplateDatabase.LookupQuestNodesForFaction(player.faction));
			Assert.True(Node(map, "NODE.0").isAvailable);
			Assert.False(Node(map, "NODE.1").isAvailable);

			// The map's attack button ends in this: the node's quest realm comes from the manifest.
			QuestBattleInfo info = Node(map, "NODE.0").node.BattleInfo;
			EnterBattle(() => SceneManager.Instance.TransitionToQuest(info));
			Realm quest = SceneManager.Instance.TargetBattleRealm;
			Assert.Equal("fake_quest_1_hum", quest.id);
			Assert.Same(info, scene.battle.CurrentQuestInfo);

			int xpBefore = player.data.xp;
			BattleEndedEventArgs ended = scene.Fight(quest, player, () => scene.battle.BattleStarCount == 3);
			// A first win earns the quest's whole XP; only replays of a won quest earn half.
			Assert.Equal(xpBefore + 20, player.data.xp);

			// Three stars are on record; the loot came out of the quest's bank, the rest stays for a later attempt.
			Assert.Equal("NODE.0", ended.questInfo.QuestId);
			QuestStatus status = player.CampaignManager.LookupQuestStatus("NODE.0");
			Assert.Equal(3, status.StarsEarned);
			Assert.Equal(1, status.Count);
			Assert.True(ended.goldLooted > 0);
			Assert.Equal(200 - ended.goldLooted, status.GoldRemaining);
			map.UpdateState();
			Assert.True(Node(map, "NODE.1").isAvailable);

			// The battle summary's Continue: the realm with its quest status goes to the server.
			Dispatcher.FireEvent(this, new BattleCompletionEventArgs(ended));
			Assert.True(EngineHost.RunUntil(() => boot.Server.State.GetRealm(player.id)["campaign"]["quests"]["NODE.0"] != null, 10));
			string saved = (string)boot.Server.State.GetRealm(player.id)["campaign"]["quests"]["NODE.0"];
			Assert.StartsWith("3|" + status.GoldRemaining + "|", saved);
		}
	}

	[Fact]
	public void ZeroStarAttemptKeepsTheNextNodeLockedAndBestStarsAreKept()
	{
		EngineHost.Reset();
		new GameObject("Tweakables").AddComponent<Tweakables>().Gameplay.downloadGameContent = false;
		ResourceManager.Instance.LoadTemplateDatabase();
		LoadQuests();
		Realm player = PlayerRealm(1);
		QuestMapState map = new QuestMapState(ResourceManager.Instance.TemplateDatabase.LookupQuestNodesForFaction(Faction.HUMANS));

		player.CampaignManager.UpdateQuestState("NODE.0", 0, 150, 100);
		map.UpdateState();
		Assert.True(Node(map, "NODE.0").HasPlayerAttempted);
		Assert.False(Node(map, "NODE.1").isAvailable);

		player.CampaignManager.UpdateQuestState("NODE.0", 2, 100, 50);
		player.CampaignManager.UpdateQuestState("NODE.0", 1, 80, 50);
		map.UpdateState();
		Assert.Equal(2, Node(map, "NODE.0").StarsEarned);
		Assert.Equal(80, Node(map, "NODE.0").GoldRemaining);
		Assert.True(Node(map, "NODE.1").isAvailable);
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

	// Another player's device on the same stand-in: its session and home realm.
	static JsonObject OtherPlayersRealm(GameBoot boot, HttpClient http, out string token)
	{
		boot.Server.State.OpenAccount("IOS", "defender-device", "HUMANS", GameServerStandIn.ServerState.NowMs());
		string url = "http://" + boot.Server.HostAndPort + "/game/session";
		JsonObject identity = new JsonObject { ["identity"] = new JsonObject { ["id"] = "defender-device", ["platform"] = "IOS" } };
		JsonNode session = JsonNode.Parse(http.PostAsync(url, new StringContent(identity.ToJsonString(), Encoding.UTF8)).Result.Content.ReadAsStringAsync().Result);
		token = (string)session["sessionData"]["token"];
		return session["playerData"]["realms"][0].AsObject();
	}

	[Fact]
	public void RecordedReplayIsUploadedAndPlaysBackToTheSameOutcome()
	{
		using (GameBoot boot = Boot())
		using (HttpClient http = new HttpClient()) {
			string token;
			JsonObject defenderJson = OtherPlayersRealm(boot, http, out token);
			Realm player = PlayerRealm(8, PlayerDataManager.Instance.GetAccount().id);
			Realm defender = MakeRealm(Json.Deserialize(defenderJson.ToJsonString()) as IDictionary<string, object>);
			EnterBattle(() => SceneManager.Instance.TransitionToBattle(defender, BattleTrigger.Match));
			BattleEndedEventArgs ended = scene.Fight(defender, player, () => scene.battle.BattleStarCount > 0 && scene.battle.GoldLooted > 0);
			Dictionary<string, int> damage = defender.data.buildingInstances.ToDictionary(b => b.id, b => b.damageTaken);

			// The battle summary's Continue: ChangeWatcher sends the report with the replay.
			Dispatcher.FireEvent(this, new BattleCompletionEventArgs(ended));
			Assert.True(EngineHost.RunUntil(() => ChangeWatcher.Instance.BattleEndReportResponseReceived, 10));

			// The defender finds the battle in its inbox.
			HttpRequestMessage query = new HttpRequestMessage(HttpMethod.Get, "http://" + boot.Server.HostAndPort + "/game/inbox/query/0");
			query.Headers.Add("stoken", token);
			JsonNode inbox = JsonNode.Parse(http.Send(query).Content.ReadAsStringAsync().Result)["inbox"];
			JsonNode report = Assert.Single(inbox["battles"].AsArray());
			Assert.Equal(ended.battleId, (string)report["bid"]);
			Assert.Equal("DEF", (string)report["type"]);

			// The inbox card's Replay: the battle id kept, then the replay view, built as its scene holds it (the
			// replayer under the game manager with its labels, and ReplayViewController).
			PlayerPrefs.SetString("last_battle_id", (string)report["bid"]);
			BattleReplayer replayer = null;
			EngineHost.RegisterScene("ReplayView", () => {
				scene = new Scene(false);
				GameObject replayerObject = Child(scene.gameManager.gameObject, "BattleReplayer");
				replayer = replayerObject.AddComponent<BattleReplayer>();
				replayer.defenderGold = Child(replayerObject, "gold").AddComponent<ELNERO_UILabel>();
				replayer.defenderIronite = Child(replayerObject, "ironite").AddComponent<ELNERO_UILabel>();
				replayer.attackerGold = Child(replayerObject, "looted gold").AddComponent<ELNERO_UILabel>();
				replayer.attackerIronite = Child(replayerObject, "looted ironite").AddComponent<ELNERO_UILabel>();
				replayer.defenderDamage = Child(replayerObject, "damage").AddComponent<ELNERO_UILabel>();
				ReplayViewController view = new GameObject("ReplayView").AddComponent<ReplayViewController>();
				view.ReplayEnd = Child(view.gameObject, "ReplayEnd").AddComponent<ReplayEndHUD>();
				view.ReplayEnd.VictoryLabel = Child(view.ReplayEnd.gameObject, "Victory").AddComponent<ELNERO_UILabel>();
				view.ReplayEnd.AttackerInfoPosition = view.ReplayEnd.AttackerInfoDisplay = Child(view.ReplayEnd.gameObject, "Attacker");
				view.ReplayEnd.DefenderInfoPosition = view.ReplayEnd.DefenderInfoDisplay = Child(view.ReplayEnd.gameObject, "Defender");
				view.ReplayEnd.DamageInfoPosition = view.ReplayEnd.DamageInfoDisplay = Child(view.ReplayEnd.gameObject, "Damage");
			});
			SceneManager.Instance.TransitionToScene(GameScene.ReplayView);
			Assert.True(EngineHost.RunUntil(() => replayer != null && scene.gameManager.CurrentState == GameStates.tilemap_replay_video, 20));
			scene.LoadMap(replayer.Defender, replayer.Attacker);
			Assert.True(EngineHost.RunUntil(() => replayer.IsPlaying, 10));
			Assert.True(EngineHost.RunUntil(() => !replayer.IsPlaying, 120));

			// The replay's summary, shown to the attacker who watches it: a win, as the battle was.
			Assert.Equal(Localization.Get("battlesummary.victory"), Object.FindObjectOfType<ReplayEndHUD>().VictoryLabel.text);
			Assert.Equal(ended.starsWon, replayer.StarsGained);
			Assert.Equal(ended.goldLooted, replayer.GoldLooted);
			Assert.Equal(damage, replayer.Defender.data.buildingInstances.ToDictionary(b => b.id, b => b.damageTaken));
		}
	}
}
