using System.Collections.Generic;
using GameData;
using GarleVel.Battle;
using GarleVel.Realm;
using MiniJSON;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BattleTests
{
	// A weak stronghold and a shooting tower for the defender, on top of the shipped human templates.
	const string ExtraBuildings = @"{
  'test_stronghold': {'id':'test_stronghold','faction':'HUMANS','tags':['stronghold'],'shop':'NONE','buildCost':[],'repairRate':0,'buildLimits':{'1':1},
   'attrsByLevel':[{'level':1,'upgradeCosts':[],'combatStats':{'maxHitPoints':40,'targetElevation':'None','speed':0,'minRange':0},
     'storageCapacity':{'gold':1000,'ironite':1000,'units':0}}]}}";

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

	static Realm MakeRealm(string json)
	{
		Realm realm = new Realm();
		realm.initialize(new RealmInstance(Parse(json), true));
		return realm;
	}

	[Fact]
	public void KnightDestroysTheDefenderStronghold()
	{
		EngineHost.Reset();
		Dispatcher.Reset();
		// The game's own switch for reading templates from src/GameData/Templates.
		new GameObject("Tweakables").AddComponent<Tweakables>().Gameplay.downloadGameContent = false;
		ResourceManager.Instance.LoadTemplateDatabase();
		ResourceManager.Instance.TemplateDatabase.LoadData(TemplateDatabase.TemplateType.Building, Parse(ExtraBuildings));

		tk2dSpriteAnimation clips = Clips();
		GameObject unitPrefab = Prefab<Unit>("EmptyUnit", clips);
		unitPrefab.AddComponent<UnitAISystem>();
		GameObject buildingPrefab = Prefab<Building>(BuildingTemplate.DEFAULT_PREFAB, clips);
		buildingPrefab.AddComponent<BuildingController>();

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
		GameObject managers = new GameObject("GameManager");
		GameObject loaders = Child(managers, "GameDataLoader");
		loaders.AddComponent<GameDataLoader>();
		Child(loaders, "Buildings").AddComponent<BuildingFactoryTk2d>();
		Child(loaders, "Units").AddComponent<UnitFactoryTk2d>();
		JsonLevelDataLoader levelLoader = Child(managers, "LevelDataLoader").AddComponent<JsonLevelDataLoader>();
		levelLoader.isMainDataLoader = true;
		GameManager gameManager = managers.AddComponent<GameManager>();
		BattleManager battle = new GameObject("BattleManager").AddComponent<BattleManager>();

		Realm attacker = MakeRealm(@"{'id':'attacker_realm','tId':'human_standard_player_realm','faction':'HUMANS','level':3,'resources':{'gold':500,'ironite':0},
 'buildings':[{'id':'b1','tId':'hum_barracks','lvl':1,'x':2,'y':2,'status':'OPERATING','bm':'NONE'}],
 'units':[{'id':'u1','tId':'hum_knight','lvl':1,'loc':'b1'}]}");
		Realm defender = MakeRealm(@"{'id':'defender_realm','tId':'human_standard_player_realm','faction':'HUMANS','playerId':'p2','level':3,'score':100,
 'resources':{'gold':400,'ironite':0},
 'buildings':[{'id':'d1','tId':'test_stronghold','lvl':1,'x':20,'y':20,'status':'OPERATING','bm':'NONE'}]}");
		PlayerDataManager.Instance.AddRealm(attacker);
		PlayerDataManager.Instance.SetActiveRealm(attacker);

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
		battle.StartCombat();
		Building stronghold = (Building)defender.data.buildingInstances[0].buildingTile;
		Assert.True(EngineHost.RunUntil(() => !stronghold.IsAlive(), 60));
		Assert.Equal(3, battle.BattleStarCount);
	}
}
