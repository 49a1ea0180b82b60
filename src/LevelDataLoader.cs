/*
 * Base component that turns a Realm's data into scene objects. It finds a realm locally or by
 * server request, generates its basemap, and creates building, unit and spell objects for it.
 * GameManager.CurrentState decides much of the behavior: only in the attack and defend battle
 * states are buildings, units and warbands registered with BattleManager and units added to
 * building stores. Units are gathered into warbands, including new ones built from units that no
 * warband lists. Each warband's units are then wrapped in a battle Warband whose id is unique
 * within BattleManager.
 */
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Realm;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections;
using System.Diagnostics;
using GameData;
using System;
using Debug = UnityEngine.Debug;
using GarleVel.Battle;


public abstract class LevelDataLoader : ELNERO_MonoBehaviour {

    ////////////////////////////
    // DATA

    public bool isMainDataLoader;

    protected IDictionary<string, GameData.RealmInstance> myRealmInfos;
    protected IDictionary<string, GameData.RealmInstance> otherRealmInfos;
    protected IDictionary<string, GameData.RealmInstance> questmapRealmInfos;

    ////////////////////////////
    // ABSTRACT METHODS

    public abstract void LoadAllMyRealmData(string directory);
    public abstract void LoadOtherRealmData(string directory);
    public abstract void LoadQuestmapRealmData(string directory);

    ////////////////////////////
    // CONSTRUCTOR

    protected LevelDataLoader()
	{
	}

    ////////////////////////////
    // INITIALISATION

    protected override void Awake()
    {
        // Turns off the debug output at the end of CreateUnitsForRealm; a subclass can switch it
        // back on after Awake.
        debugLoggingEnabled = false;
    }

    ////////////////////////////
    // CREATE REALM AND METHODS

    public IEnumerator LookupRealmById(string realmId)
    {
        // The last value this coroutine yields is the Realm, or null when neither the local player
        // data nor the server has it. While the request is pending it yields null to wait a frame,
        // so callers must read the final Current.
        Realm realm = PlayerDataManager.Instance.FindRealm(realmId);
        if (realm == null) {
            using (RealmLookupRequest realmLookup = new RealmLookupRequest(realmId, false)) {
                realmLookup.SendToServer();

                while (!realmLookup.IsComplete) {
                    yield return null;
                }

                // The realm counts as found only when a response arrived, reports success and
                // carries a realm; any other outcome leaves realm null.
                var success = realmLookup.response != null && realmLookup.response.success && realmLookup.response.realm != null;
                if (success) {
                    realm = realmLookup.response.realm;
                }
            }
        }

        yield return realm;
        yield break;
    }

    /// <summary>
    /// Passes each step of BaseMap.CreateBaseMap through to the caller's coroutine, so the basemap
    /// for the realm's templateId is built across frames and TileMap.InitBasemap runs only after it
    /// finishes; a null realm yields nothing.
    /// </summary>
    public IEnumerator CreateBasemapsForRealm(Realm realm)
    {
        if (realm == null) {
            yield break;
        }

        IEnumerator maploader = BaseMap.CreateBaseMap(realm.data.templateId);
        while (maploader.MoveNext()) {
            yield return maploader.Current;
        }

        if (Singleton<TileMap>.Instance != null) {
            Singleton<TileMap>.Instance.InitBasemap();
        }

        yield break;
    }

	/// <summary>
	/// Creates a scene object for each building in the realm through GameDataLoader's building
	/// factory. It does nothing when the realm, its BuildingManager, the GameDataLoader or that
	/// factory is missing.
	/// </summary>
	public void CreateBuildingsForRealm(Realm realm, GameData.Team team) 
	{
		if(realm == null || realm.BuildingManager == null) return;

        if(Singleton<GameDataLoader>.Instance != null && Singleton<GameDataLoader>.Instance.MyBuildingFactory != null) 
		{
            var timer = Stopwatch.StartNew();

            var buildings = realm.BuildingManager.FindAllBuildings();
            long createTicks = 0, registerTicks = 0;
			for(int i = 0; i < buildings.Count; i++) 
			{
                var inner = Stopwatch.StartNew();
                var building = Singleton<GameDataLoader>.Instance.MyBuildingFactory.CreateBuilding(buildings[i]);
                inner.Stop();
                createTicks += inner.ElapsedMilliseconds;

				// Team and Realm are set on every created building before it is registered or used
				// for the camera bounds below.
				building.SetTeam(team);
				building.Realm = realm; // assume that this is the only place that realms are set on non-unit entities

			//register building with battle manager
			if( Singleton<BattleManager>.Exists() ) 
			{
					// Buildings join BattleManager only during an attack or defense battle; other
					// states, such as viewing a base, leave them unregistered.
					if(Singleton<GameManager>.Instance.CurrentState==GameData.GameStates.tilemap_battle_attack  ||
					   Singleton<GameManager>.Instance.CurrentState==GameData.GameStates.tilemap_battle_defend  ) 
					{
                        inner.Reset();
                        inner.Start();
					    Singleton<BattleManager>.Instance.RegisterEntity(building);
                        inner.Stop();
                        registerTicks += inner.ElapsedMilliseconds;
					}
			}
			
			//taunt buildings turned off when not visiting that base
			if(building.Data.template.HasTag("taunt_building") &&
			   Singleton<GameManager>.Instance.CurrentState!=GameData.GameStates.tilemap_base_building && Singleton<GameManager>.Instance.CurrentState!=GameData.GameStates.tilemap_view_base) {
						// Taunt-tagged buildings are turned off in every state except base
						// building and base viewing, and they also skip the camera bounds step
						// below.
						building.GetGameObject().SetActive(false);
			}
			else {
				//build a rectangle of all the buildings on the current base sort of min(x,y) max(x.y)
				//then center in middle of that rect
			   if(Singleton<ELNERO_TileMapCamera>.Exists()) {
							// When FUXManager sets FUX_TileMapCamStartAtZero, the camera is placed
							// at the origin, keeping its z, with zoom 0.8, and building bounds are
							// not tracked.
							if(Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_TileMapCamStartAtZero) {
								Singleton<ELNERO_TileMapCamera>.Instance.MyCameraPos = new Vector3(0f,0f,Singleton<ELNERO_TileMapCamera>.Instance.MyCameraPos.z);
								Singleton<ELNERO_TileMapCamera>.Instance.MyCameraZoom = 0.8f;
								Singleton<ELNERO_TileMapCamera>.Instance.CamStartZoom = 0.8f;
							}
							else {	
								// Grows the camera's building bounds to include this building's
								// sprite position; bounds from (0,0) to (5,5) and a building at
								// (7,-2) become (0,-2) to (7,5). min and max are Vector3 copies,
								// so SetMinMax is what writes the result back.
								var min = Singleton<ELNERO_TileMapCamera>.Instance.currentRealmBuildingBounds.min;
								var max = Singleton<ELNERO_TileMapCamera>.Instance.currentRealmBuildingBounds.max;
								
								if(building.MySpriteTransform.position.x < min.x) min.x = building.MySpriteTransform.position.x;
								if(building.MySpriteTransform.position.y < min.y) min.y = building.MySpriteTransform.position.y;
								if(building.MySpriteTransform.position.x > max.x) max.x = building.MySpriteTransform.position.x;
								if(building.MySpriteTransform.position.y > max.y) max.y = building.MySpriteTransform.position.y;
								
								Singleton<ELNERO_TileMapCamera>.Instance.currentRealmBuildingBounds.SetMinMax(min,max);
							}
				}
		   }
		   
		} // end buildings loop


            timer.Stop();
            // Clears ObjectManager's timing data so the next load starts from fresh counts.
            Singleton<ObjectManager>.Instance.TimingData.Reset();
		}
	}


    /// <summary>
    /// Turns the realm's units into inactive Unit objects grouped into battle Warbands for the
    /// given team. In base viewing, realms other than GameManager.CurrentRealm are skipped
    /// entirely.
    /// </summary>
    public void CreateUnitsForRealm(Realm realm, GameData.Team team)
    {

        if (realm == null || realm.UnitManager == null)
            return;

        // Quick fix for OLD-4163 (Realm Redux: All viewed bases invisible after viewing base)
        // Minimized potential issues with the change as it is right before a release and
        // basically any other change could have serious consequences in the release
        if (Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_view_base && realm != Singleton<GameManager>.Instance.CurrentRealm)
            return;

        var timer = Stopwatch.StartNew();

        //Copied from GameDataLoader#LoadWarbands
        var unitIdToUnitMap = new Dictionary<string, Unit>();

        // Update player and enemy realms in the BattleManager, this will keep the BattleManager up to date with current realm data
        if (Singleton<BattleManager>.Exists()) {
            // BattleManager keeps the latest realm for each side: a Player call replaces
            // PlayerRealm, an Enemy call replaces EnemyRealm, and other team values change
            // neither.
            if (team == GameData.Team.Player) { // Player
                Singleton<BattleManager>.Instance.PlayerRealm = realm;
            } else if (team == GameData.Team.Enemy) { // Enemy
                Singleton<BattleManager>.Instance.EnemyRealm = realm;
            }
        }

        timer.Reset();
        timer.Start();
        {   //Fill realm's warband contents
            // Player warbands are filled on every call that gets this far; enemy warbands are
            // filled only during an attack battle or a replay.
            realm.UnitManager.FillPlayerWarbands();
            if (Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_attack || Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_replay_video) {
                // true if the game state is in battle
                realm.UnitManager.FillEnemyWarbands();      //To get Enemies when in battle.
            }
        }

        GameData.BuildingInstance building = null;
        var warbands = realm.UnitManager.GetAllWarbands();              //Load warbands from realm.

        IList<GameData.UnitInstance> realmUnits = realm.UnitManager.GetAllUnits();

        // Collects the ids of units that no warband lists; with units a, b and c and one warband
        // holding a, the set ends as b and c.
        var unaffiliatedUnitIds = new HashSet<string>();

        for (int i = 0; i < realmUnits.Count; ++i) {
            unaffiliatedUnitIds.Add(realmUnits[i].id);
        }
        for (int warbandIndex = 0; warbandIndex < warbands.Count; ++warbandIndex) {
            unaffiliatedUnitIds.RemoveWhere(id => warbands[warbandIndex].unitIds.Contains(id));
        }

        // Gives those leftover units one new warband per location. Only locations holding a
        // building are stored in the map, so a unit whose location has no building goes into a
        // warband that is then discarded, and no Unit object is made for it.
        var locationToWarbandMap = new Dictionary<string, GameData.WarbandInstance>();
        foreach (var unaffiliatedUnitId in unaffiliatedUnitIds) {
            var unit = realm.UnitManager.LookupUnit(unaffiliatedUnitId);

            GameData.WarbandInstance unaffiliatedWarband;
            if (!locationToWarbandMap.TryGetValue(unit.location, out unaffiliatedWarband)) {
                unaffiliatedWarband = new GameData.WarbandInstance();

                var bastion = realm.BuildingManager.FindBuilding(unit.location);
                if (bastion != null) {
                    // A building tagged bastion or guild_hall marks the warband as a bastion
                    // warband; a barracks tag marks it as a barracks warband.
                    unaffiliatedWarband.bastionWarband = bastion.template.HasAnyTag("bastion", "guild_hall");
                    unaffiliatedWarband.barracksWarband = bastion.template.HasTag("barracks");
                    locationToWarbandMap.Add(unit.location, unaffiliatedWarband);
                }
            }

            unaffiliatedWarband.AddUnit(unaffiliatedUnitId);
        }

        foreach (var kvp in locationToWarbandMap) {
            // New warbands go into the local list, so they are created below, and into the realm's
            // UnitManager.
            warbands.Add(kvp.Value);
            realm.UnitManager.AddWarband(kvp.Value);
        }

        for (int warbandIndex = 0; warbandIndex < warbands.Count; ++warbandIndex) {
            var warband = warbands[warbandIndex];
            if (Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_attack
                || Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_defend)
            {
                // During a battle, a realm other than GameManager.CurrentRealm gets no bastion
                // warbands and no warband whose first unit stands in a bastion or guild hall.
                if (realm != Singleton<GameManager>.Instance.CurrentRealm) {
                    if (warband.bastionWarband) {
                        continue;
                    }

                    var tempId = warband.unitIds.GetEnumerator();
                    tempId.MoveNext();
                    var unit = realm.UnitManager.LookupUnit(tempId.Current);

                    if (unit != null) {
                        var bastion = realm.BuildingManager.FindBuilding(unit.location);
                        if (bastion != null && bastion.template.HasAnyTag("bastion", "guild_hall")) {
                            continue;
                        }
                    }

                }
            }

            // Where realm units are not shown, the active realm skips its bastion warbands, and
            // every other realm keeps only its bastion warbands.
            if (!QualityManager.ShouldShowRealmUnits()) {
                // skip creating units for the realm bastion because it has been determined
                //	the platform does not have the performance required to show the bastion
                if (warband.bastionWarband &&
                    realm == PlayerDataManager.Instance.GetActiveRealm()) { continue; }

                // skip creating units for the non bastion warbands because
                //	only the warabnds in the bastion are to be created because of
                //	performance reasons
                else if (!warband.bastionWarband &&
                    realm != PlayerDataManager.Instance.GetActiveRealm()) { continue; }
            } else if (!QualityManager.BastionUnitsInRealm()) {
                // skip creating the units for the realm bastion, because we want to make 
                //	tournment faster because the user will have an attack
                if (warband.bastionWarband) { continue; }

                // Where units are shown but bastion units in the realm are not, every bastion
                // warband is skipped, and so is any warband whose first unit stands in a bastion
                // or guild hall.
                var tempId = warband.unitIds.GetEnumerator();
                if (tempId.MoveNext()) {
                    var unit = realm.UnitManager.LookupUnit(tempId.Current);

                    if (unit != null) {
                        var bastion = realm.BuildingManager.FindBuilding(unit.location);
                        if (bastion != null && bastion.template.HasAnyTag("bastion", "guild_hall"))
                            continue;

                    }

                }
            }

            var units = new ELNERO_List<Unit>();
            // Reset for each warband so CreateWarband only receives a building found for this
            // warband's own units.
            building = null;

            foreach (var unitId in warband.unitIds) {
                Unit unit = null;
                unitIdToUnitMap.TryGetValue(unitId, out unit);

                if (unit == null) {
                    GameData.UnitInstance data = realm.UnitManager.LookupUnit(unitId);
                    if (data == null)
                        continue;

                    // New units come from the factory inactive and tied to this realm, and their
                    // data is removed from realmUnits.
                    unit = Singleton<GameDataLoader>.Instance.MyUnitFactory.CreateUnit(data, team);
                    if (unit == null)
                        continue;

                    unit.gameObject.SetActive(false);
                    unit.realm = realm;
                    realmUnits.Remove(data);
                }

                unit.SetTeam(team);
                if (unit.GetTeam() == GameData.Team.Enemy) {
                    // Enemy defense settings come from the building at the unit's location in
                    // GameManager.CurrentRealm, not in the realm passed in, and apply only when
                    // that building has a buildingTile. BASTION_CLOSE gives BastionClose,
                    // BASTION_RADIUS gives BastionRadiusRestricted, and anything else gives
                    // FreeRoam.
                    var b = Singleton<GameManager>.Instance.CurrentRealm.BuildingManager.FindBuilding(unit.Data.location);
                    if (b != null && b.buildingTile != null) {
                        switch (b.BuildingMode) {
                            case GameData.BuildingMode.BASTION_CLOSE:
                                unit.defenseMode = Unit.UnitDefenseMode.BastionClose;
                                break;
                            case GameData.BuildingMode.BASTION_RADIUS:
                                unit.defenseMode = Unit.UnitDefenseMode.BastionRadiusRestricted;
                                break;
                            case GameData.BuildingMode.NONE:
                            default:
                                unit.defenseMode = Unit.UnitDefenseMode.FreeRoam;
                                break;
                        }
                        unit.defenseBastion = b.buildingTile;
                    }
                }

                //Add to bastion store.
                if (unit.Data.location != "" && realm.BuildingManager.ContainsBuilding(unit.Data.location)) {    //Ignore units not in a base

                    // In battle, a unit inside one of the realm's buildings is added to that
                    // building's store; building keeps the last such building for the warband, and
                    // CreateWarband receives it as the bastion.
                    if (Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_attack ||
                        Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_defend) {
                        building = realm.BuildingManager.FindBuilding(unit.Data.location);
                        building.AddUnitToStore(unit.Data);
                    }

                }

                //register unit with battle manager
                if (Singleton<BattleManager>.Exists()) {
                    if (Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_attack ||
                        Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_defend) {

                        Singleton<BattleManager>.Instance.RegisterEntity(unit);

                    }
                }

                units.Add(unit);
            }

            // Warbands for which no unit could be created are left out.
            if (units.Count > 0) {
                var realmWarband = CreateWarband(warband, units, building);

                // Registering with RealmUnitManager and deploying happen only when realm units are
                // shown; the warband is placed at the building tile's TileMapBaseLoc minus its
                // first perimeter point.
                if (QualityManager.ShouldShowRealmUnits()) {
                    Singleton<RealmUnitManager>.Instance.RegisterWarband(realmWarband);

                    var bastion = realm.BuildingManager.FindBuilding(units[0].Data.location);
                    if (bastion != null && bastion.tile != null && bastion.tile.Perimeter != null) {
                        var warbandLocation = bastion.tile.TileMapBaseLoc - bastion.tile.Perimeter[0];

                        realmWarband.Deploy(warbandLocation, true, false);
                    }
                }
            }
        } // end i < warbands.Count loop, ie warbands

        timer.Stop();

        unitIdToUnitMap.Clear();

        // Logged only when a subclass switches debugLoggingEnabled back on after Awake.
        if (debugLoggingEnabled) {
            debug("CreateUnitsForRealm: ObjectManager = {0}", Singleton<ObjectManager>.Instance.TimingData.TimingsToString());
            debug("CreateUnitsForRealm: ObjectManager = {0}", Singleton<ObjectManager>.Instance.TimingData.CountsToString());
        }
        Singleton<ObjectManager>.Instance.TimingData.Reset();
    }

	/// <summary>
	/// Builds the battle Warband under an id that no BattleManager warband already uses. Starting
	/// from wi.id, each clash tries the name plus a counter; if "w1" is taken and "guard.0" is
	/// free, the id becomes "guard.0". It logs an error and returns null once the counter reaches
	/// 1000.
	/// </summary>
	GarleVel.Battle.Warband CreateWarband(GameData.WarbandInstance wi, IList<Unit> units, GameData.BuildingInstance bastion = null) 
	{
		var warbandId = wi.id;
		if(Singleton<BattleManager>.Exists()) {
			GarleVel.Battle.Warband oldWarband;
			int ii = 0;
			do {
				oldWarband = Singleton<BattleManager>.Instance.LookupWarband(warbandId);
				if(oldWarband != null) {
					warbandId = wi.name + "." + ii;
				}
			
				++ii;
			} while(oldWarband != null && ii < 1000);
			
			if(ii == 1000) {
				Debug.LogError("Gave up while trying to make a unique warband id");
				return null;
			}
		}
		var warband = new GarleVel.Battle.Warband(warbandId, wi.name, wi.Team, wi.icon, false, wi.generatedWarband, wi.bastionWarband);

		for(int j = 0; j < units.Count; j++) 
		{
			warband.AddToWarband(units[j]);
			// The warband ends up holding the last unit's setting.
			warband.showDebugSightRadius = units[j].showDebugSightRadius;
		}
	
		warband.SortWarband();
	
		if(Singleton<BattleManager>.Exists() && Singleton<BattleManager>.Instance.enabled) {
			if(Singleton<GameManager>.Instance.CurrentState==GameData.GameStates.tilemap_battle_attack ||
			   Singleton<GameManager>.Instance.CurrentState==GameData.GameStates.tilemap_battle_defend) {
				// In battle, player warbands are registered unless they come from a bastion. Enemy
				// warbands are registered and, when a bastion building is given, attached to its
				// tile to defend it.
				if( warband.team == GameData.Team.Player && !warband.IsFromBastion) {						// Player warband
							Singleton<BattleManager>.Instance.RegisterPlayerWarband(warband);
				}
				else if( warband.team == GameData.Team.Enemy) {									// Enemy warband
					Singleton<BattleManager>.Instance.RegisterEnemyWarband(warband);
						if(bastion!=null)bastion.buildingTile.AddWarband(warband); // assign units to base to defend base
				} 
			}
		}
		return warband;
	}


    /// <summary>
    /// Clears the global Spell.Spells list first, so afterwards it holds only this realm's spells.
    /// </summary>
    public void CreateSpellsForRealm(Realm realm)
    {
        if (realm == null)
            return;

        Spell.Spells.Clear();
        IList<SpellInstance> si = realm.SpellManager.FindAllSpells();
        for (int i = 0; i < si.Count; i++)
        {
            Spell.CreateSpell(si[i], realm);
        }
    }
}
