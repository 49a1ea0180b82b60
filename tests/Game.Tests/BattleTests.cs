using System.Collections.Generic;
using System.Reflection;
using GameData;
using GameStart;
using GarleVel.Battle;
using GarleVel.Realm;
using UnityEngine;
using Xunit;
using static TestGame;

[Collection("Engine")]
public class BattleTests
{
	// A prefab that is only a sprite (icons, markers).
	static void SpritePrefab(string name)
	{
		GameObject sprite = Child((GameObject)Resources.Load(name), "sprite");
		sprite.AddComponent<tk2dSprite>();
		sprite.AddComponent<ELNERO_Sprite>();
	}

	static Realm MakeRealm(string json)
	{
		Realm realm = new Realm();
		realm.initialize(new RealmInstance(Parse(json), true));
		return realm;
	}

	// A game server that answers each request at once with the reply the test gives.
	private class AnsweringServer : GameServer
	{
		public Dictionary<string, object> reply;
		public List<string> endpoints = new List<string>();

		public override Session ActiveSession { get { return null; } }
		public override void SetSession(Session session) { }

		public override void Send(ServerRequest request)
		{
			endpoints.Add(request.GetServerRequestArgs().endpoint);
			request.SetResponse(200, reply);
		}
	}

	public BattleTests()
	{
		EngineHost.Reset();
		Dispatcher.Reset();
		// The game's own switch for reading templates from src/GameData/Templates.
		new GameObject("Tweakables").AddComponent<Tweakables>().Gameplay.downloadGameContent = false;
		ResourceManager.Instance.LoadTemplateDatabase();
	}

	// The player's home realm: a stronghold (its level prices the match), a barracks with one
	// knight, 400 gold and a running shield.
	static Realm PlayerRealm()
	{
		Realm attacker = MakeRealm(@"{'id':'attacker_realm','tId':'human_standard_player_realm','faction':'HUMANS','level':3,'shieldExpiry':1900000000000,
 'resources':{'gold':400,'ironite':0},
 'buildings':[{'id':'b0','tId':'hum_stronghold','lvl':1,'x':14,'y':14,'status':'OPERATING','bm':'NONE'},
              {'id':'b1','tId':'hum_barracks','lvl':1,'x':2,'y':2,'status':'OPERATING','bm':'NONE'}],
 'units':[{'id':'u1','tId':'hum_knight','lvl':1,'loc':'b1'}]}");
		PlayerDataManager.Instance.AddRealm(attacker);
		PlayerDataManager.Instance.SetActiveRealm(attacker);
		return attacker;
	}

	// Another player's realm: a stronghold over 400 gold.
	const string DefenderJson = @"{'id':'defender_realm','tId':'human_standard_player_realm','faction':'HUMANS','playerId':'p2','level':3,'score':100,
 'resources':{'gold':400,'ironite':0},
 'buildings':[{'id':'d1','tId':'hum_stronghold','lvl':1,'x':9,'y':9,'status':'OPERATING','bm':'NONE'}]}";

	[Fact]
	public void ShieldedRealmRefusesAMatchAttackAndRefundsButATargetAttackGoesToBattle()
	{
		AnsweringServer server = new AnsweringServer();
		typeof(NetworkManager).GetField("gameServer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(NetworkManager.Instance, server);
		IDictionary<string, object> defender = Parse(DefenderJson);
		defender["shieldExpiry"] = 1900000000000L;
		server.reply = new Dictionary<string, object> { { "realm", defender }, { "isAttackable", true } };

		// The error dialogs of the scene, hidden until shown.
		ErrorSystemManager errors = new GameObject("ErrorSystem").AddComponent<ErrorSystemManager>();
		errors.restartDialog = Child(errors.gameObject, "restart").AddComponent<GameRestartDialog>();
		errors.purchaseFailureDialog = Child(errors.gameObject, "purchase").AddComponent<PurchaseFailureDialog>();
		errors.downloadFailedDialogue = Child(errors.gameObject, "download").AddComponent<DownloadFailedDialog>();
		GameObject underAttack = Child(errors.gameObject, "underAttack");
		underAttack.SetActive(false);
		errors.underAttackDialog = underAttack.AddComponent<UnderAttackDialog>();
		GameObject ack = Child(errors.gameObject, "ack");
		ack.SetActive(false);
		errors.actionAckDialog = ack.AddComponent<ActionAckDialog>();
		errors.actionAckDialog.titleLabel = Child(ack, "title").AddComponent<ELNERO_UILabel>();
		errors.actionAckDialog.bodyLabel = Child(ack, "body").AddComponent<ELNERO_UILabel>();
		errors.actionAckDialog.buttonLabel = Child(ack, "button").AddComponent<ELNERO_UILabel>();

		Realm attacker = PlayerRealm();
		List<int> goldBalances = new List<int>();
		Dispatcher.Subscribe<CurrencyBalanceChangeEventArg>((sender, args) => goldBalances.Add(args.newBalance));
		UIButton attackButton = new GameObject("attack").AddComponent<UIButton>();

		Matchmaking.AttackRealm("defender_realm", "Bob", attackButton, errors);
		EngineHost.Step();
		EngineHost.Step();

		// The match cost of a level 1 stronghold was paid, then handed back on the refusal, and
		// the attacker has its shield again.
		Assert.Equal(new List<string> { "/realm/defender_realm/?lock=1" }, server.endpoints);
		Assert.Equal(new List<int> { 300, 400 }, goldBalances);
		Assert.Equal(Localization.Get("errdialog.attack.shield.title"), errors.actionAckDialog.titleLabel.text);
		Assert.True(attacker.data.shieldExpiry > ServerTime.ServerNow);

		// A leaderboard target attack, as the leaderboard card makes it, skips the shield test and
		// goes to battle: the cost stays paid and the attacker's own shield is gone.
		Matchmaking.AttackRealm("defender_realm", "Bob", attackButton, errors, isFromLeaderboard: true, doShieldTest: false, hideTooltip: true);
		EngineHost.Step();
		EngineHost.Step();
		Assert.Equal(new List<int> { 300, 400, 300 }, goldBalances);
		Assert.Equal(BattleTrigger.Leaderboard, SceneManager.Instance.BattleTrigger);
		Assert.Equal("defender_realm", SceneManager.Instance.TargetBattleRealm.id);
		Assert.False(attacker.data.shieldExpiry > ServerTime.ServerNow);
	}

	// Sets up a PvP battle the way the battle scene and GameManager do, against the given defender,
	// deploys the player's knight and starts the combat.
	static BattleManager StartBattle(Realm defender)
	{
		tk2dSpriteAnimation clips = GamePrefabs.Clips();
		GameObject unitPrefab = GamePrefabs.Entity<Unit>((GameObject)Resources.Load("EmptyUnit"), clips);
		unitPrefab.AddComponent<UnitAISystem>();
		unitPrefab.GetComponentInChildren<ELNERO_Sprite>(true).gameObject.AddComponent<SphereCollider>();
		GamePrefabs.Entity<Building>((GameObject)Resources.Load(BuildingTemplate.DEFAULT_PREFAB), clips).AddComponent<BuildingController>();
		// A tower turns to face what it shoots.
		GameObject towerPrefab = GamePrefabs.Entity<Building>((GameObject)Resources.Load("TestTower"), clips);
		towerPrefab.AddComponent<BuildingController>();
		towerPrefab.GetComponent<Building>().RotationType = Building.RotateType.EightWay;
		SpritePrefab("WarbandIcon");
		foreach (string effect in new[] { "GoldTapEffectLow", "IroniteTapEffectLow" }) {
			((GameObject)Resources.Load(effect)).AddComponent<ParticleSystem>();
		}
		GameObject healthBar = (GameObject)Resources.Load("HealthBarPooled");
		healthBar.AddComponent<PooledHealthBarPrefab>().BarSprite = Child(healthBar, "bar").AddComponent<tk2dClippedSprite>();

		// The scene's battle objects on a 40 x 40 tile map.
		BattleScene scene = new BattleScene(new RealmTileMapAttributes { tileNumberX = 40, tileNumberY = 40, baseGridUnitSizeWidth = 20, baseGridUnitSizeHeight = 15 });

		Realm attacker = PlayerRealm();

		// A fixed 30 frames a second; the first frame lays out the tile map (TileMap.Start).
		Time.captureFramerate = 30;
		EngineHost.Step();
		scene.gameManager.ChangeGameState(GameStates.tilemap_battle_attack, defender);
		Assert.True(EngineHost.RunUntil(() => scene.gameManager.CurrentState == GameStates.tilemap_battle_attack, 5));

		scene.LoadMap(defender, attacker);

		Warband warband = new List<Warband>(scene.battle.PlayerTeamWarbands.Values)[0];
		warband.Deploy(new Vector2(4, 4), false, false);
		// The first deploy starts the combat.
		scene.battleState.StartCombat();
		return scene.battle;
	}

	[Fact]
	public void KnightDestroysTheDefenderStronghold()
	{
		Realm defender = MakeRealm(DefenderJson);
		BattleManager battle = StartBattle(defender);
		Building stronghold = (Building)defender.data.buildingInstances[0].buildingTile;
		Assert.True(EngineHost.RunUntil(() => !stronghold.IsAlive(), 60));

		// Every hit paid out loot in proportion to the damage, taken from the defender's stock.
		Assert.True(battle.GoldLooted > 0);
		Assert.Equal(400 - battle.GoldLooted, defender.data.GetStoredQuantity(ResourceCurrency.GOLD));

		BattleEndedEventArgs ended = null;
		Dispatcher.Subscribe<BattleEndedEventArgs>((sender, args) => ended = args);
		// The player retreats (or the time runs out) after the stronghold fell.
		GUIBattleState.Instance.EndCombat();
		Assert.Equal(3, ended.starsWon);
		Assert.True(ended.strongholdDestroyed);
		Assert.Equal(100, ended.percentDamage);

		// The PvP battle was recorded: the replay holds the defender and every hit of the knight.
		ReplayData replay = ReplayData.Decode(ended.replay);
		Assert.Equal("defender_realm", replay.defender.id);
		int damage = 0;
		foreach (string hit in replay.hitData) {
			damage += int.Parse(hit.Split(',')[3]);
		}
		Assert.Equal(stronghold.Data.CurrentMaxHP(), damage);
	}

	[Fact]
	public void TowerKillsTheKnightAndTheBattleEndsLost()
	{
		// An archer tower: the offensive building AI, shooting at ground and air within 8 tiles.
		ResourceManager.Instance.TemplateDatabase.LoadData(TemplateDatabase.TemplateType.Building, Parse(@"{'test_tower':{'id':'test_tower','faction':'HUMANS','prefab':'TestTower',
 'tags':['combat','tower'],'shop':'DEFENCES','combatAIType':'Offensive','buildCost':[],'repairRate':0,'buildLimits':{'1':1},
 'attrsByLevel':[{'level':1,'upgradeCosts':[],'storageCapacity':{},
   'combatStats':{'attackType':'RANGED','range':8,'attackRate':1,'damage':12,'maxHitPoints':800,'targetElevation':'GroundAndAir','speed':0,'minRange':0,'splashRadius':0}}]}}"));
		IDictionary<string, object> json = Parse(DefenderJson);
		((IList<object>)json["buildings"]).Add(Parse("{'id':'d2','tId':'test_tower','lvl':1,'x':5,'y':5,'status':'OPERATING','bm':'NONE'}"));
		Realm defender = new Realm();
		defender.initialize(new RealmInstance(json, true));
		BattleEndedEventArgs ended = null;
		Dispatcher.Subscribe<BattleEndedEventArgs>((sender, args) => ended = args);

		BattleManager battle = StartBattle(defender);
		Assert.True(EngineHost.RunUntil(() => ended != null, 60));

		// The last unit of the army died, which ended the battle: no star, trophies lost.
		Assert.Equal(0, ended.starsWon);
		Assert.True(ended.trophyCount < 0);
		Assert.Single(ended.deadPlayerUnits);
		Assert.True(((Building)defender.data.buildingInstances[1].buildingTile).IsAlive());
	}
}
