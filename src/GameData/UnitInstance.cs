/*
 * Holds one owned unit's saved state (level, damage taken, map tile position and location) on top
 * of the shared realm item data, and derives its combat numbers, costs and health checks from the
 * unit template at its current level. The data constructor and Encode use the same key constants,
 * so what one writes the other reads back; toJSONString serializes Encode's dictionary.
 * Template-derived members need the template to be set first, except maxHitPoints, which gives 0
 * without one.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
	[Serializable]
	public class UnitInstance : RealmItemInstance
	{
		/// <summary>
		/// Short keys written by Encode and read back by the data constructor; changing one changes
		/// the stored format in both directions.
		/// </summary>
		private const string ID                       = "id";
		private const string TEMPLATE_ID              = "tId";
		private const string LEVEL                    = "lvl";
		private const string DMG_TAKEN                = "dmg";
		private const string MAP_TILE_POSX            = "x";
		private const string MAP_TILE_POSY            = "y";
		private const string LOCATION                 = "loc";
		
		private int    mLevel;
		private int    mDamageTaken;
		private int	   mMapTilePosX;
		private int	   mMapTilePosY;
		private string mLocation;
		
		public bool disableUpgrades = false;
			
		public UnitInstance()
		{
		}
		
		public UnitInstance( UnitTemplate template, int level )
		{
			this.level = level;
			this.template = template;
		}
		
		/// <summary>
		/// The base part is read first, then the template is resolved from the template id, and a
		/// failed lookup throws rather than leaving a unit with no template. Missing numeric fields
		/// default to level 1 and zero damage and position, and a missing location stays null.
		/// </summary>
		public UnitInstance( IDictionary<string,object> data ) : base( data )
		{
			mTemplate = ResourceManager.Instance.TemplateDatabase.LookupUnit( (string)data[TEMPLATE_ID] );
			if (mTemplate == null)
			    throw new MissingDataElementException("Unable to find template '" + DataAccessHelper.GetString(TEMPLATE_ID, data, string.Empty) +
			                                          "' for unit instance '" + id + "'");

			mLevel = DataAccessHelper.GetInt( LEVEL, data, 1 );
			mDamageTaken = DataAccessHelper.GetInt( DMG_TAKEN, data, 0 );
			mMapTilePosX = DataAccessHelper.GetInt( MAP_TILE_POSX, data, 0 );
			mMapTilePosY = DataAccessHelper.GetInt( MAP_TILE_POSY, data, 0 );
            mLocation = DataAccessHelper.GetString(LOCATION, data, null);
		}
		
		#region Convenience Wrappers
		
		public string unitId
		{
			get { return id; }
			set { id = value; }
		}
		public int level
		{
			get { return mLevel; }
			set { mLevel = value; }
		}
		public int damageTaken
		{
			get { return mDamageTaken; }
			set { mDamageTaken = value; }
		}
		public int mapTilePosX
		{
			get { return mMapTilePosX; }
			set { mMapTilePosX = value; }
		}
		public int mapTilePosY
		{
			get { return mMapTilePosY; }
			set { mMapTilePosY = value; }
		}
		public string location
		{
			get { return mLocation; }
			set { mLocation = value; }
		}
		#endregion
		public int storageCost
		{
			get { return template.storageCost; }
		}
		public int maxHitPoints
		{
			// The only template-derived stat that copes with a null template. Stats come from the
			// template's per-level table, which clamps out-of-range levels.
			get { return ( template != null ) ? template.getCombatStatsForLevel( level ).maxHitPoints : 0; }
		}
		public AttackType attackType
		{
			get { return template.getCombatStatsForLevel( level ).attackType; }
		}
		public int damage 
		{ 
			get { return template.getCombatStatsForLevel( level ).damage; }
		}
		public float moveSpeed 
		{ 
			get { return template.getCombatStatsForLevel( level ).speed; }
		}
		public CombatElevation moveElevation
		{
			get { return template.getCombatStatsForLevel( level ).elevation; }
		}
		public int range 
		{ 
			get { return template.getCombatStatsForLevel( level ).range; }
		}
		public float attackRate 
		{
			get { return template.getCombatStatsForLevel( level ).attackRate; }
		}
		public CombatElevation targetElevation
		{
			get { return template.getCombatStatsForLevel( level ).targetElevation; }
		}
		public List<ResourceCost> buildCosts 
		{
			get { return template.GetAttrsByLevel(level).buildCosts; }
		}
		public int sightRadius
		{
			get { return template.sightRadius; }
		}
		public UnitTemplate template
		{
			get { return mTemplate as UnitTemplate; }
			set { mTemplate = value; }
		}
		
		#region Serialization
		
		/// <summary>
		/// Encodes this unit instance for use on the server.
		/// </summary>
		/// <returns>A dictionary of fields representing the encoded unit instance.</returns>
		public override IDictionary<string, object> Encode()
		{
			// TEMPLATE_ID is set through the indexer, so it replaces any value the base encoding
			// holds; the other fields use Add, which throws if the base already wrote the same
			// key.
			IDictionary<string,object> dict = base.Encode();

            dict.Add(LEVEL, level);
            dict.Add(DMG_TAKEN, damageTaken);
            dict[TEMPLATE_ID] = templateId;
            dict.Add(MAP_TILE_POSX, mapTilePosX);
			dict.Add(MAP_TILE_POSY, mapTilePosY);
            dict.Add(LOCATION, mLocation);

		    return dict;
		}
		
		public string toJSONString()
		{
			return MiniJSON.Json.Serialize( Encode() );
		}

		/// <summary>
		/// Comparison for sorting by storage cost in ascending order: negative when u1 costs less.
		/// </summary>
		public static int CompareByUnitStorageCost(UnitInstance u1, UnitInstance u2)
		{
			return u1.storageCost - u2.storageCost;
		}

	    /// <summary>
	    /// The heal cost scales the level's Ironite build cost by the share of hit points lost,
	    /// then subtracts the active realm's healing discount. Example: a build cost of 200, 30
	    /// damage out of 120 hit points and a discount of 0.1 give 200 × 0.25 = 50, minus 5 = 45.
	    /// An uninjured unit costs 0; an injured one costs at least 1, even when the level has no
	    /// Ironite cost.
	    /// </summary>
	    public int CalculateHealCost()
	    {
	        if (damageTaken == 0)
                return 0;

	        int fullHealCost = 0;
	        for (int i = 0; i < buildCosts.Count; i++)
	        {
	            if (buildCosts[i].resource == ResourceCurrency.IRONITE)
	            {
	                fullHealCost = buildCosts[i].cost;
	                break;
	            }
	        }
	        var realm = PlayerDataManager.Instance.GetActiveRealm();
	        var discount = realm.BuildingManager.GetHealingDiscount();
	        float percentToHeal = fullHealCost * ((float)this.damageTaken / (float)this.maxHitPoints);
	        percentToHeal -= (discount * percentToHeal);
	            
	        return Mathf.Max(Mathf.CeilToInt(percentToHeal), 1);
	    }

	    public bool IsDead()
	    {
	        return damageTaken >= maxHitPoints;
	    }

	    public bool IsInjured()
	    {
	        return damageTaken > 0;
	    }

		#endregion
	}
}
