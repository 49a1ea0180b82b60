/*
 * Keeps the warbands that show the player's units on the realm map, grouping units by the building
 * they are stationed at. AddUnit starts a coroutine that primes the unit factory, creates the
 * unit, and either joins it to a matching warband or builds, registers and possibly deploys a new
 * one. Adding, removing and redeploying all look up warbands through FindWarband, and RemoveUnit
 * drops a warband from the list once it has no members left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameData;
using UnityEngine;

public class RealmUnitManager : Singleton<RealmUnitManager>
{
    /// <summary>
    /// Filled by RegisterWarband; an entry leaves the list only when RemoveUnit empties it.
    /// </summary>
    public ELNERO_List<GarleVel.Battle.Warband> warbands = new ELNERO_List<GarleVel.Battle.Warband>();

    public void RegisterWarband(GarleVel.Battle.Warband warband)
    {
        this.warbands.Add(warband);
    }

    public void RedeployAtLocation(GameData.UnitInstance instance, bool showSpawnEffect = true)
    {
        if (instance != null)
        {
            if (instance.location != null)
            {
                if (!instance.location.Equals(string.Empty))
                {
                    BuildingInstance buildingInstance = GameManager.Instance.CurrentRealm.BuildingManager.FindBuilding(instance.location);
                    if (buildingInstance != null)
                    {
                        // Position is the building tile's base map location minus its first
                        // perimeter point, the same formula addunit uses, so Perimeter needs at
                        // least one entry.
                        Vector2 vector = buildingInstance.tile.TileMapBaseLoc - buildingInstance.tile.Perimeter[0];
                        this.Redeploy(instance, vector, true, showSpawnEffect);
                    }
                }
            }
        }
    }

    public void Redeploy(GameData.UnitInstance instance, Vector2 tileLoc, bool forenemydefense = false, bool showSpawnEffect = true)
    {
        GarleVel.Battle.Warband warband = this.FindWarband(instance);
        if (warband != null)
        {
            warband.Redeploy(tileLoc, forenemydefense, showSpawnEffect);
        }
    }

    /// <summary>
    /// Prefers the warband already attached to the unit's tile; otherwise takes the first
    /// registered warband whose lead unit has the same location as the instance. Returns null if
    /// neither matches.
    /// </summary>
    private GarleVel.Battle.Warband FindWarband(GameData.UnitInstance data)
    {
        Unit unit = data.tile as Unit;
        if (unit != null)
        {
            if (unit.ActiveWarband != null)
            {
                return unit.ActiveWarband;
            }
        }
        for (int i = 0; i < this.warbands.Count; i++)
        {
            if (this.warbands[i].LeadUnit != null)
            {
                if (this.warbands[i].LeadUnit.Data.location == data.location)
                {
                    return this.warbands[i];
                }
            }
        }
        return null;
    }

    public void AddUnit(GameData.UnitInstance data)
    {
        if (!QualityManager.ShouldShowRealmUnits())
        {
            return;
        }
        // Because the coroutine is started by its name string, renaming addunit would stop it from
        // running without any compile error.
        base.StartCoroutine("addunit", data);
    }

    private IEnumerator addunit(GameData.UnitInstance data)
    {
        BuildingInstance bldg = GameManager.Instance.CurrentRealm.BuildingManager.FindBuilding(data.location);
        // With this quality option off, units stationed at buildings tagged bastion or guild_hall
        // get no realm unit.
        if (!QualityManager.BastionUnitsInRealm())
        {
            if (bldg.template.HasAnyTag(new string[]
				{
					"bastion",
					"guild_hall"
				}))
            {
                yield break;
            }
        }
        UnitFactory factory = GameDataLoader.Instance.MyUnitFactory;
        List<UnitTemplate> list = new List<UnitTemplate>();
        list.Add(data.template);
        // The priming enumerator is stepped by hand and each value it yields is passed on, so
        // CreateUnit runs only after priming has finished.
        IEnumerator enumer = factory.PrimeUnitFactory(list);
        while (enumer.MoveNext())
        {
            object obj = enumer.Current;
            yield return obj;
        }
        Unit unit = GameDataLoader.Instance.MyUnitFactory.CreateUnit(data, Team.Player);
        Vector2 tileloc = bldg.tile.TileMapBaseLoc - bldg.tile.Perimeter[0];
        GarleVel.Battle.Warband warband = this.FindWarband(data);
        if (warband != null)
        {
            warband.AddToWarband(unit);
            // Only a warband that is already deployed needs its new member placed and shown at the
            // building right away.
            if (warband.IsDeployed())
            {
                Vector3 worldPosFromTileLoc = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(tileloc);
                unit.transform.localPosition = worldPosFromTileLoc;
                unit.gameObject.SetActive(true);
                unit.UpdateDrawOrder();
            }
        }
        else
        {
            // The new warband reuses the icon saved for this building's warband, or an empty
            // string if none is saved.
            WarbandInstance warbandForLocation = PlayerDataManager.Instance.GetActiveRealm().UnitManager.GetWarbandForLocation(bldg.buildingTile.Data.id);
            warband = new GarleVel.Battle.Warband(bldg.buildingTile.name, bldg.buildingTile.name, Team.Player, (warbandForLocation != null) ? warbandForLocation.icon : string.Empty, false, false, false);
            warband.AddToWarband(unit);
            this.RegisterWarband(warband);
            // The quality option is checked again because it may have changed while priming
            // spanned several frames.
            if (QualityManager.ShouldShowRealmUnits())
            {
                warband.Deploy(tileloc, true, true);
            }
        }
        yield return null;
    }

    public void RemoveUnit(GameData.UnitInstance inst)
    {
        GarleVel.Battle.Warband warband = this.FindWarband(inst);
        if (warband == null)
        {
            return;
        }
        Unit unit = null;
        // The loop does not stop at a match, so if ids repeat, the last matching member is the one
        // removed.
        for (int i = 0; i < warband.members.Count; i++)
        {
            if (warband.members[i].Data.id == inst.id)
            {
                unit = warband.members[i];
            }
        }
        if (unit != null)
        {
            // Maximum int damage kills the unit before it leaves the warband.
            unit.Hit(2147483647, null);
            warband.RemoveFromWarband(unit);
        }
        // Removing an empty warband keeps FindWarband and ChangeIcon from matching it later.
        if (warband.GetNumMembers() == 0)
        {
            this.warbands.Remove(warband);
        }
    }

    public void ChangeIcon(string buildingId, string iconname)
    {
        GarleVel.Battle.Warband warband = null;
        // Takes the first warband whose lead unit is at the building. The sprite is changed only
        // if the warband has an icon object, but the icon name is always stored.
        for (int i = 0; i < this.warbands.Count; i++)
        {
            if (this.warbands[i].LeadUnit != null)
            {
                if (this.warbands[i].LeadUnit.Data.location == buildingId)
                {
                    warband = this.warbands[i];
                    break;
                }
            }
        }
        if (warband != null)
        {
            warband.Icon = iconname;
            if (warband.warbandIcon != null)
            {
                warband.warbandIcon.SetSprite(iconname);
            }
        }
    }
}
