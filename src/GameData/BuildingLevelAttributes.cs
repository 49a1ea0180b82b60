/*
 * Holds the data for one level of a building, parsed from a data dictionary and written back by
 * Encode under the same keys. The level-specific values that are not fixed fields are read lazily
 * from the attrs map, with a default when a key is missing. The upgrade time is stored raw and
 * discounted at read time through the active realm's building manager, so Encode always writes the
 * undiscounted value. BuildingTemplate keeps one instance per level and routes its per-level
 * getters through it.
 */
using System.Collections;
using System.Collections.Generic;



using LitJson;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
	[System.Serializable]
	public class BuildingLevelAttributes
	{
		public int level;
		public List<ResourceCost> upgradeCosts;

		/// <summary>
		/// UNITS IN SECONDS!
		/// </summary>
		private int mUpgradeTime;
		/// <summary>
		/// Starts as an empty Requirements so it is non-null when the data has no "requirements"
		/// entry; BuildingTemplate.ShouldEnable reads level 1's requirements without a null check.
		/// </summary>
		public Requirements requirements = new Requirements ();
		public StorageCapacity storage;
		public CombatStats combatStats;
		/// <summary>
		/// Starts empty so the attribute-backed getters below return their defaults when the data
		/// has no "attrs" entry.
		/// </summary>
		public AttributeMap attrs = new AttributeMap();
		/// <summary>
		/// Capacity 2 matches the two slots that Ability1 and Ability2 expose; more entries are
		/// still kept.
		/// </summary>
		public List<BuildingAbilityTemplate> abilities = new List<BuildingAbilityTemplate>( 2 );
		public ResourceProductionData resourceProduction;
		public int xpGain;

		/// <summary>
		/// Gets the upgrade time in SECONDS!
		/// </summary>
		/// <value>The upgrade time.</value>
		public int upgradeTime
		{
			get{
				// Applies the workshop discount only when a player data manager and an active
				// realm exist; otherwise, for example while no realm is loaded, it returns the raw
				// stored seconds.
				if( PlayerDataManager.Instance != null && PlayerDataManager.Instance.GetActiveRealm() != null ) {
					return PlayerDataManager.Instance.GetActiveRealm().BuildingManager.DiscountTimeForWorkshops( mUpgradeTime );
				}
				return mUpgradeTime;
			}
		}

		public int SpellSlots {
			get { return attrs.GetInt ("spell.slots", 0);}
		}

		public int MaximumCharge
		{
			get { return attrs.GetInt("magic.charge.max", 0); }
		}

		public int GoldCostPerChargeUnit
		{
			get { return attrs.GetInt("magic.charge.goldPerUnit", 0); }
		}
			
		public float BuildingDuration{
			// Returns -1 when "temporary.duration" is absent.
			get{ return attrs.GetFloat("temporary.duration", -1);}
		}

		public BuffBuildingType BuffType{
			// Falls back to DEFENSE_HP when "buff.type" is absent, so a missing type is not
			// distinguishable from an explicit DEFENSE_HP.
			get{ return attrs.getEnum ("buff.type", BuffBuildingType.DEFENSE_HP);}
		}

		public float BuffAmount{
			get{ return attrs.GetFloat ("buff.amount", 0);}
		}

		public BuildingAbilityTemplate Ability1 {
			get {
				// Returns null rather than throwing when no abilities were parsed.
				if (null != abilities && abilities.Count >= 1) {
					return abilities[0];
				}
				return null;
			}
		}
		public BuildingAbilityTemplate Ability2 {
			get {
				if (null != abilities && abilities.Count >= 2) {
					return abilities[1];
				}
				return null;
			} 
		}

		public BuildingLevelAttributes ()
		{
		}

		public BuildingLevelAttributes (IDictionary<string, object> data)
		{
			level = DataAccessHelper.GetInt ("level", data);
			// "upgradeCosts" and "combatStats" are read through the dictionary indexer, so both
			// keys must be present; the other sections are optional and keep their field defaults.
			upgradeCosts = ResourceCost.CreateFromArray (data ["upgradeCosts"] as List<object>);
			mUpgradeTime = DataAccessHelper.GetInt ("upgradeTime", data, 0);
			combatStats = new CombatStats (data ["combatStats"] as IDictionary<string, object>);

			if (data.ContainsKey ("requirements")) {
				requirements = new Requirements (data ["requirements"] as IDictionary<string, object>);
			}

			xpGain = DataAccessHelper.GetInt ("xpGain", data, 0);

			if (data.ContainsKey ("storageCapacity")) {
				storage = new StorageCapacity (data ["storageCapacity"] as IDictionary<string, object>);
			}

			if (data.ContainsKey ("resourceProduction")) {
				resourceProduction = new ResourceProductionData (data ["resourceProduction"] as IDictionary<string, object>);
			}

			if ( data.ContainsKey ("attrs") ) {
				attrs = new AttributeMap (data ["attrs"] as IDictionary<string, object>);
			}

			if ( data.ContainsKey ("abilities") ) {
				List<object> abilitiesList = data ["abilities"] as List<object>;
				// Entries are appended in data order, so the first entry becomes Ability1 and the
				// second Ability2.
				for (int i = 0; i < abilitiesList.Count; i++) {
					BuildingAbilityTemplate buildingAbilityTemplate = new BuildingAbilityTemplate (abilitiesList [i] as IDictionary<string, object>);
					abilities.Add(buildingAbilityTemplate);
				}
			}
		}

		public IDictionary<string, object> Encode ()
		{
			IDictionary<string, object> map = new Dictionary<string, object> ();

			map.Add ("level", level);
			map.Add ("upgradeCosts", ResourceCost.ConvertToObjectList(upgradeCosts));
			// Writes mUpgradeTime rather than upgradeTime, so decoding the result does not apply
			// the workshop discount a second time.
			map.Add ("upgradeTime", mUpgradeTime);
			map.Add ("combatStats", combatStats.Encode ());
			if (requirements != null) {
				map ["requirements"] = requirements.Encode ();
			}
			if (storage != null) {
				map ["storageCapacity"] = storage.Encode ();
			}
			if (resourceProduction != null) {
				map ["resourceProduction"] = resourceProduction.Encode ();
			}
			map ["xpGain"] = xpGain;
			if (attrs != null) {
				map ["attrs"] = attrs.Encode ();
			}
			return map;
		}
	}
}
