using System.Collections.Generic;
using System.Reflection;
using GameData;
using GarleVel.Battle;
using GarleVel.Realm;
using MiniJSON;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BattleTests
{
	static IDictionary<string, object> Parse(string json)
	{
		return Json.Deserialize(json.Replace('\'', '"')) as IDictionary<string, object>;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	// The clips a unit or building prefab carries: idle, walk and attack for each facing, and death;
	// every attack clip raises "hit" on its second frame.
	static tk2dSpriteAnimation Clips()
	{
		GameObject holder = (GameObject)Resources.Load("TestUnitAnimations");
		tk2dSpriteAnimation lib = holder.AddComponent<tk2dSpriteAnimation>();
		List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();
		foreach (string type in new[] { "idle", "walk", "attack" }) {
			foreach (string dir in new[] { "north", "ne", "east", "se", "south", "sw", "west", "nw", "nne", "ene", "ese", "sse", "ssw", "wsw", "wnw", "nnw" }) {
				clips.Add(Clip(type + "_" + dir, type == "attack"));
			}
		}
		clips.Add(Clip("death", false));
		lib.clips = clips.ToArray();
		return lib;
	}

	static tk2dSpriteAnimationClip Clip(string name, bool hits)
	{
		tk2dSpriteAnimationClip clip = new tk2dSpriteAnimationClip();
		clip.name = name;
		clip.fps = 4;
		clip.wrapMode = name.StartsWith("attack") || name == "death" ? tk2dSpriteAnimationClip.WrapMode.Once : tk2dSpriteAnimationClip.WrapMode.Loop;
		clip.frames = new[] { new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame() };
		if (hits) {
			clip.frames[1].triggerEvent = true;
			clip.frames[1].eventInfo = "hit";
		}
		return clip;
	}

	// Fills the blank prefab the engine hands out for a name with what the game's factories expect:
	// the entity component and a main sprite that animates.
	static GameObject Prefab<T>(string name, tk2dSpriteAnimation clips) where T : Component
	{
		GameObject prefab = (GameObject)Resources.Load(name);
		prefab.AddComponent<T>();
		GameObject sprite = Child(prefab, TileItem.STATIC_MAINSPRITE_NAME);
		sprite.AddComponent<tk2dSprite>();
		sprite.AddComponent<tk2dSpriteAnimator>().Library = clips;
		sprite.AddComponent<ELNERO_SpriteAnimator>();
		sprite.AddComponent<ELNERO_Sprite>();
		return prefab;
	}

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
		tk2dSpriteAnimation clips = Clips();
		GameObject unitPrefab = Prefab<Unit>("EmptyUnit", clips);
		unitPrefab.AddComponent<UnitAISystem>();
		unitPrefab.GetComponentInChildren<ELNERO_Sprite>(true).gameObject.AddComponent<SphereCollider>();
		Prefab<Building>(BuildingTemplate.DEFAULT_PREFAB, clips).AddComponent<BuildingController>();
		// A tower turns to face what it shoots.
		GameObject towerPrefab = Prefab<Building>("TestTower", clips);
		towerPrefab.AddComponent<BuildingController>();
		towerPrefab.GetComponent<Building>().RotationType = Building.RotateType.EightWay;
		SpritePrefab("WarbandIcon");
		foreach (string effect in new[] { "GoldTapEffectLow", "IroniteTapEffectLow" }) {
			((GameObject)Resources.Load(effect)).AddComponent<ParticleSystem>();
		}
		GameObject healthBar = (GameObject)Resources.Load("HealthBarPooled");
		healthBar.AddComponent<PooledHealthBarPrefab>().BarSprite = Child(healthBar, "bar").AddComponent<tk2dClippedSprite>();

		// The scene's battle objects: the tile map with its layers, the path finder, the battle
		// manager, the game's data loader with its factories, and the object pools.
		GameObject map = new GameObject("TileMap");
		GameObject basement = Child(map, "Basement");
		GameObject ground = Child(map, "Ground");
		GameObject air = Child(map, "Air");
		Child(ground, "Buildings");
		Child(ground, "GroundUnits");
		Child(air, "AirUnits");
		TileMap tileMap = map.AddComponent<TileMap>();
		tileMap.tileMapLayerTransforms = new[] { basement.transform, ground.transform, air.transform };
		tileMap.tilePixelSizeWidth = 32;
		tileMap.tilePixelSizeHeight = 24;
		tileMap.tileNumberX = 40;
		tileMap.tileNumberY = 40;
		tileMap.buildingGridSnapSize = 2;
		tileMap.baseGridUnitSizeWidth = 20;
		tileMap.baseGridUnitSizeHeight = 15;
		new GameObject("PathFinder").AddComponent<PathFinder2D>();
		new GameObject("ObjectManager").AddComponent<ObjectManager>();
		// Input is there, with no state controller and switched off: nobody touches the screen.
		new GameObject("InputManager").AddComponent<InputManager>().enabled = false;
		HUDManager hud = new GameObject("HUDManager").AddComponent<HUDManager>();
		hud.Reticles.AddRange(System.Enum.GetNames(typeof(HUDManager.ReticleType)));
		GameObject managers = new GameObject("GameManager");
		GameObject loaders = Child(managers, "GameDataLoader");
		loaders.AddComponent<GameDataLoader>();
		Child(loaders, "Buildings").AddComponent<BuildingFactoryTk2d>();
		Child(loaders, "Units").AddComponent<UnitFactoryTk2d>();
		JsonLevelDataLoader levelLoader = Child(managers, "LevelDataLoader").AddComponent<JsonLevelDataLoader>();
		levelLoader.isMainDataLoader = true;
		GameManager gameManager = managers.AddComponent<GameManager>();
		BattleManager battle = new GameObject("BattleManager").AddComponent<BattleManager>();
		GUIBattleState battleState = new GameObject("GUIBattleState").AddComponent<GUIBattleState>();

		Realm attacker = PlayerRealm();

		// A fixed 30 frames a second; the first frame lays out the tile map (TileMap.Start).
		Time.captureFramerate = 30;
		EngineHost.Step();
		gameManager.ChangeGameState(GameStates.tilemap_battle_attack, defender);
		Assert.True(EngineHost.RunUntil(() => gameManager.CurrentState == GameStates.tilemap_battle_attack, 5));

		// The map load of GameManager.LoadTileMapData, after the basemap: path grid, the defender's
		// buildings under their hidden parent, then both sides' units and the deploy area.
		PathFinder2D.Instance.InitFromTileMap();
		tileMap.ParentBuildings.gameObject.SetActive(false);
		levelLoader.CreateBuildingsForRealm(defender, Team.Enemy);
		levelLoader.CreateUnitsForRealm(defender, Team.Enemy);
		tileMap.ParentBuildings.gameObject.SetActive(true);
		levelLoader.CreateUnitsForRealm(attacker, Team.Player);
		tileMap.CalculateValidDeployment();
		EngineHost.Step();

		Warband warband = new List<Warband>(battle.PlayerTeamWarbands.Values)[0];
		warband.Deploy(new Vector2(4, 4), false, false);
		// The first deploy starts the combat.
		battleState.StartCombat();
		return battle;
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
