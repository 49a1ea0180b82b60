using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GameData;
using MiniJSON;
using UnityEngine;
using Xunit;
using static TestGame;

public class RealmTests
{
	// Human stronghold (levels 1-2), storage, gold mine and wall, one unit, one spell: the keys the
	// template loaders read.
	const string Templates = @"{
 'BUILDING_TEMPLATES': {
  'hum_stronghold': {'id':'hum_stronghold','faction':'HUMANS','tags':['stronghold'],'buildCost':[],'repairRate':0,'buildLimits':{'1':1,'2':1},'shop':'NONE',
   'attrsByLevel':[{'level':1,'upgradeCosts':[],'combatStats':{'maxHitPoints':2000,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{'gold':1000,'ironite':1000}},
                   {'level':2,'upgradeCosts':[],'combatStats':{'maxHitPoints':3000,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{'gold':2000,'ironite':2000}}]},
  'hum_storage': {'id':'hum_storage','faction':'HUMANS','tags':['storage'],'buildCost':[],'repairRate':0,'buildLimits':{'1':1,'2':2},'shop':'RESOURCES',
   'attrsByLevel':[{'level':1,'upgradeCosts':[],'combatStats':{'maxHitPoints':500,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{'gold':500,'ironite':500}}]},
  'hum_gold_mine': {'id':'hum_gold_mine','faction':'HUMANS','tags':['mine','gold'],'buildCost':[],'repairRate':0,'buildLimits':{'1':1,'2':1},'shop':'RESOURCES',
   'attrsByLevel':[{'level':1,'upgradeCosts':[],'combatStats':{'maxHitPoints':400,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{'gold':1000},
     'resourceProduction':{'goldRate':600,'ironiteRate':0,'crystalRate':0}}]},
  'hum_wall': {'id':'hum_wall','faction':'HUMANS','tags':['wall'],'buildCost':[],'repairRate':0,'buildLimits':{'1':10,'2':10},'shop':'DEFENCES',
   'attrsByLevel':[{'level':1,'upgradeCosts':[],'combatStats':{'maxHitPoints':100,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{}}]}},
 'UNIT_TEMPLATES': {'hum_knight': {'id':'hum_knight','faction':'HUMANS','tags':['basic_melee'],'displayOrder':1,
   'attrsByLevel':[{'level':1,'buildTime':20,'buildCosts':[],'healCost':{'resource':'GOLD','cost':5},
     'combatStats':{'attackType':'MELEE','maxHitPoints':100,'targetElevation':'Ground','speed':1.5,'minRange':0}}]}},
 'SPELL_TEMPLATES': {'hum_fireball': {'id':'hum_fireball','faction':'HUMANS','displayOrder':1,'scriptName':'SpellDamage',
   'attrsByLevel':[{'level':1,'prefab':'Fireball','range':3,'delay':0.5,'cooldown':0,'buildCosts':[],'upgradeCosts':[],'upgradeTime':0}]}},
 'REALM_TEMPLATES': {}, 'QUEST_TEMPLATES': {}, 'ACHIEVEMENT_TEMPLATES': {}}";

	static string Building(string id, string tId, int lvl, string status, int gold)
	{
		return "{'id':'" + id + "','tId':'" + tId + "','lvl':" + lvl + ",'dmg':0,'c':0,'x':" + (10 + 4 * id.Length) + ",'y':44,'status':'" + status +
			"','bm':'NONE','lastActionTime':'-1','storage':{'IRONITE':0,'GOLD':" + gold + "}}";
	}

	/// <summary>
	/// Loads the templates through the game's own template database and makes it the one the
	/// ResourceManager hands out.
	/// </summary>
	static RealmInstance Decode(string realmJson)
	{
		TemplateDatabase db = new TemplateDatabase();
		foreach (KeyValuePair<string, object> section in Parse(Templates)) {
			db.LoadData(TemplateDatabase.DATA_KEY_TO_TYPE_MAP[section.Key], section.Value as IDictionary<string, object>);
		}
		typeof(ResourceManager).GetField("templateDb", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ResourceManager.Instance, db);
		return new RealmInstance(Parse(realmJson), true);
	}

	static string SmallRealm(int gold, params string[] buildings)
	{
		return "{'id':'r2','faction':'HUMANS','resources':{'gold':" + gold + ",'ironite':0},'buildings':[" + string.Join(",", buildings) + "]}";
	}

	[Fact]
	public void DecodedRealmEncodesBackToTheSameData()
	{
		string json = @"{'id':'r1','tId':'human_standard_player_realm','name':'Home','playerId':'p1','pName':'Alice','faction':'HUMANS','slot':1,'score':12,
 'xp':300,'level':3,'bgRank':2,'pType':1,'shieldExpiry':1900000000000,'lockExpiry':0,'updateDt':1700000000000,'guildId':'g1',
 'resources':{'gold':1200,'ironite':300},
 'buildings':[" + Building("1", "hum_stronghold", 1, "OPERATING", 0) + "," + Building("22", "hum_gold_mine", 1, "OPERATING", 400) + @"],
 'walls':{'hum_wall':{'1':'10,10|12,10,d'}},
 'units':[{'id':'u1','tId':'hum_knight','lvl':1,'dmg':3,'x':0,'y':0,'loc':'22'}],
 'warbands':[{'id':'barracks_22','templates':[{'tId':'hum_knight','n':1}],'stats':{},'name':'','icon':'crest'}],
 'spells':[{'id':'s1','tId':'hum_fireball','lvl':1}],
 'technology':{'completedResearch':['hum_knight.1']},
 'campaign':{'quests':{'NODE.0':'3|0|50||2'},'skirmishes':{'s1':'1|2|3|0'}},
 'reputation':{'HUMANS':5},'settings':{'bpacks':'a|b'},'stats':{'TPW':2},
 'ghd':{'l':1,'u':['hum_knight.2:1']}}";
		RealmInstance realm = Decode(json);

		Assert.Equal(RealmInstance.RealmType.FAKE_PLAYER, realm.realmType);
		Assert.Equal(4, realm.buildingInstances.Count);
		Assert.Equal(2, realm.unitInstances.Count);
		Assert.Equal(Json.Serialize(Canonical(Parse(json))), Json.Serialize(Canonical(Json.Deserialize(Json.Serialize(realm.Encode())))));
	}

	/// <summary>
	/// Orders dictionary keys, so two documents holding the same data serialize alike.
	/// </summary>
	static object Canonical(object value)
	{
		IDictionary<string, object> dict = value as IDictionary<string, object>;
		IList list = value as IList;
		if (dict != null) {
			SortedDictionary<string, object> sorted = new SortedDictionary<string, object>(StringComparer.Ordinal);
			foreach (KeyValuePair<string, object> kvp in dict) {
				sorted[kvp.Key] = Canonical(kvp.Value);
			}
			return sorted;
		}
		if (list != null && !(value is string)) {
			List<object> items = new List<object>();
			foreach (object item in list) {
				items.Add(Canonical(item));
			}
			return items;
		}
		return value;
	}

	[Fact]
	public void ResourcesRespectStorageCapacityAndSpending()
	{
		RealmInstance realm = Decode(SmallRealm(1200, Building("1", "hum_stronghold", 1, "OPERATING", 0),
			Building("2", "hum_storage", 1, "OPERATING", 0), Building("3", "hum_storage", 1, "CONSTRUCTING", 0)));
		List<CurrencyBalanceChangeEventArg> events = new List<CurrencyBalanceChangeEventArg>();
		Dispatcher.Event<CurrencyBalanceChangeEventArg>.Handler handler = (sender, e) => { if (sender == realm) events.Add(e); };
		Dispatcher.Subscribe<CurrencyBalanceChangeEventArg>(handler);
		try {
			// The storage still under construction adds no capacity yet.
			Assert.Equal(1500, realm.GetStorageCapacity(ResourceCurrency.GOLD));
			Assert.Equal(200, realm.AddResource(ResourceCurrency.GOLD, 500, null));
			Assert.Equal(0, realm.GetAvailableStorage(ResourceCurrency.GOLD));
			Assert.False(realm.CanSpendResource(ResourceCurrency.GOLD, 1501));

			realm.SpendResource(ResourceCurrency.GOLD, 2000, new CurrencySpend(CurrencySpend.Reason.BuyBuilding));
			Assert.Equal(0, realm.GetStoredQuantity(ResourceCurrency.GOLD));
			Assert.Equal(2, events.Count);
			Assert.Equal(1500, events[1].prevBalance);
			Assert.True(events[1].IsSpend());
		} finally {
			Dispatcher.Unsubscribe<CurrencyBalanceChangeEventArg>(handler);
		}
	}

	[Fact]
	public void BuildLimitsFollowTheStrongholdLevel()
	{
		RealmInstance realm = Decode(SmallRealm(0, Building("1", "hum_stronghold", 1, "OPERATING", 0),
			Building("2", "hum_storage", 1, "OPERATING", 0), Building("3", "hum_storage", 1, "CONSTRUCTING", 0)));
		BuildingTemplate storage = ResourceManager.Instance.TemplateDatabase.LookupBuilding("hum_storage");

		Assert.Equal(1, realm.GetBuildLimits()[storage].maximum);
		Assert.True(realm.AreBuildLimitsExceeded());

		realm.buildingInstances[0].level = 2;
		realm.RegenerateBuildLimits();
		Assert.Equal(2, realm.GetBuildLimits()[storage].maximum);
		Assert.Equal(2, realm.GetBuildLimits()[storage].built);
		Assert.False(realm.AreBuildLimitsExceeded());
	}

	[Fact]
	public void PvpLootFollowsTheLootingRules()
	{
		RealmInstance realm = Decode(SmallRealm(1000, Building("1", "hum_stronghold", 1, "OPERATING", 0),
			Building("2", "hum_storage", 1, "OPERATING", 0), Building("3", "hum_gold_mine", 1, "OPERATING", 400).Replace("'lastActionTime':'-1',", "")));
		Tweakables tweakables = new GameObject("Tweakables").AddComponent<Tweakables>();
		tweakables.PVPLooting = new Tweakables.PVPLootingTweaks();
		try {
			// Outside real PvP everything stored is lootable.
			Assert.Equal(1400, realm.GetAvailableLoot(ResourceCurrency.GOLD, null, false));
			// Level 1: 20% of the stronghold's 1000, 50% of the mine's 400.
			Assert.Equal(400, realm.GetAvailableLoot(ResourceCurrency.GOLD, null, true));

			// An owner away longer than the zombie threshold leaves only 10% of that.
			realm.lastLoggedInUpdateDt = DateTime.UtcNow.AddDays(-30);
			Assert.Equal(40, realm.GetAvailableLoot(ResourceCurrency.GOLD, null, true));
		} finally {
			UnityEngine.Object.DestroyImmediate(tweakables.gameObject);
		}
	}
}
