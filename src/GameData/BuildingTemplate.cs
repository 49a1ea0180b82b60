/*
 * Describes one kind of building, parsed from a data dictionary, together with its shop behaviour
 * as a buyable item. Per-level data sits in buildLevelAttrs keyed by level, and every per-level
 * getter goes through GetAttrsByLevel, which enforces the range 1..MaxLevel. Build time and build
 * costs are adjusted when they are read: the time by the active realm's workshop discount, and the
 * costs by workshop pricing and by any shop sale. ShouldEnable decides purchase availability from
 * level-1 stat requirements, guild hall ownership and the realm's build limits. GetDisabledReason
 * repeats the same checks to choose a message, and InitiatePurchase creates a level-1 instance and
 * switches the game into building placement.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;
using LitJson;

namespace GameData
{
	/// <summary>
	/// Defines a building in Dantris.  Includes the "battle stats" for how the
	/// building might be used in combat encounters.
	/// </summary>
	[Serializable]
	public class BuildingTemplate : RealmItemTemplate, IBuyableItem
	{
		/// <summary>
		/// Used as the prefab when the data has no "prefab" entry.
		/// </summary>
		public const string DEFAULT_PREFAB = "EmptyBuilding";
		private const string ATTR_BUILD_SPEED_BONUS = "build.speed.bonus";
		private const string ATTR_SPELL_SLOTS = "spell.slots";

		/// <summary>
		/// Localization keys that GetDisabledReason formats; the two stronghold keys take the
		/// needed stronghold level as their argument.
		/// </summary>
		private const string MAX_BUILDLIMIT = "shop.already_built_maximum";
		private const string NEED_A_BETTER_STRONGHOLD = "shop.need_better_stronghold_format";
		private const string STRONGHOLD_UPGRADE_NEEDED = "shop.stronghold_upgrade_format";

		private List<ResourceCost> buildingCosts;
		public Shop shop;
		public int shopOrder;
		private int buildTime;
		public float repairRate;
		/// <summary>
		/// Maps a stronghold level to how many of this building may exist at that level.
		/// </summary>
		public Dictionary<int, int> buildLimits;
		/// <summary>
		/// Keyed by each entry's own level field, not by its position in the list.
		/// </summary>
		public Dictionary<int, BuildingLevelAttributes> buildLevelAttrs;
		public BuildingCombatAIType combatAIType;
		public TargetingRules targetingRules = TargetingRules.DEFAULT_RULES;
		public string prefab;

		public Faction faction;

		public int buildXP;

		public BuildingTemplate()
		{
		}

		public BuildingTemplate(IDictionary<string, object> data)
			: base(data)
		{
			faction = DataAccessHelper.GetEnum<Faction> ("faction", data, Faction.NONE);
			// "buildCost" is read through the indexer, so it must be present in the data.
			buildingCosts = ResourceCost.CreateFromArray(data["buildCost"] as List<object>);
			buildTime = DataAccessHelper.GetInt ("buildTime", data, 0);
			buildXP = DataAccessHelper.GetInt ("buildXP", data, 0);
			repairRate = DataAccessHelper.GetFloat("repairRate", data);

			buildLimits = new Dictionary<int, int>();
			if (data.ContainsKey("buildLimits"))
			{
				IDictionary<string, object> limits = data["buildLimits"] as IDictionary<string, object>;
				if (null != limits)
				{
					foreach(KeyValuePair<string, object> pair in limits)
					{
						int level = -1;
						int limit = -1;
						// Entries whose key or value does not parse as an integer are dropped,
						// e.g. {"3": 2} allows two buildings at stronghold 3 while {"x": 2} is
						// ignored. Two keys that parse to the same number, such as "3" and "03",
						// make Add throw.
						bool success = int.TryParse(pair.Key, out level) && int.TryParse(pair.Value.ToString(), out limit);

						if (success)
						{
							buildLimits.Add(level, limit);
						}
					}
				}
			}

			buildLevelAttrs = new Dictionary<int, BuildingLevelAttributes>();
			foreach (IDictionary<string, object> levelData in DataAccessHelper.GetList("attrsByLevel", data))
			{
				BuildingLevelAttributes levelAttrs = new BuildingLevelAttributes (levelData);
				// Assigning through the indexer means a later entry with the same level replaces
				// an earlier one.
				buildLevelAttrs [levelAttrs.level] = levelAttrs;
			}

			combatAIType = DataAccessHelper.GetEnum<BuildingCombatAIType>("combatAIType", data, BuildingCombatAIType.None);

			if (data.ContainsKey("tags"))
			{
				// Only replaces tags when the key exists; otherwise the value set by the base
				// constructor stays.
				tags = DataAccessHelper.GetStringList("tags", data);
			}

			if (data.ContainsKey("targetingRules"))
			{
				targetingRules = new TargetingRules(data["targetingRules"] as IDictionary<string, object>);
			}
			prefab = DataAccessHelper.GetString("prefab", data, DEFAULT_PREFAB);
			shop = DataAccessHelper.GetEnum<Shop>("shop", data, Shop.NONE);
			shopOrder = DataAccessHelper.GetInt("shopOrder", data, 0);
		}

		/// <summary>
		/// Get the highest level possible for this building template.
		/// </summary>
		public int MaxLevel
		{
			// Counts the entries, so it equals the highest level only when levels run contiguously
			// from 1; for example, levels 1, 2 and 3 give 3.
			get { return buildLevelAttrs.Count; }
		}

		protected override string GetLangKeyPrefix()
		{
			return "bld";
		}
			
		public string GetProductId()
		{
			return null;
		}

		/// <summary>
		/// Returns true if the building requires a worker when being upgraded.
		/// </summary>
		/// <returns><c>true</c>, if building requires worker, <c>false</c> otherwise.</returns>
		public bool RequiresWorker()
		{
			// Buildings tagged "decoration" are upgraded without a worker; all others need one.
			return !HasTag("decoration");
		}
			
		/// <summary>
		/// Writes the raw buildTime and buildingCosts, not the discounted or sale values that the
		/// buyable-item getters return.
		/// </summary>
		public override IDictionary<string, object> Encode ()
		{
			IDictionary<string, object> result = base.Encode ();

			result.Add ("faction", faction.ToString ());
			result.Add ("buildCost", ResourceCost.ConvertToObjectList(buildingCosts));
			result.Add ("buildTime", buildTime);
			result.Add ("buildXP", buildXP);
			result.Add ("repairRate", repairRate);

			List<object> levelAttrList = new List<object> ();
			foreach (BuildingLevelAttributes attrs in buildLevelAttrs.Values) {
				levelAttrList.Add (attrs.Encode ());
			}
			result.Add ("attrsByLevel", levelAttrList);

			result.Add ("combatAIType", combatAIType.ToString());
			result.Add ("tags", tags);

			result.Add ("targetingRules", targetingRules.Encode());
			result.Add ("prefab", prefab);

			Dictionary<string, object> limitData = new Dictionary<string, object> ();
			foreach (KeyValuePair<int, int> pair in buildLimits) {
				// Stronghold levels are written as string keys, matching the int.TryParse of keys
				// in the constructor.
				limitData.Add (pair.Key.ToString (), pair.Value);
			}
			result.Add ("buildLimits", limitData);
			result.Add ("shop", shop.ToString ());
			result.Add ("shopOrder", shopOrder);

			return result;
		}

		/// <summary>
		/// Accepts levels 1..MaxLevel and throws NotSupportedException outside that range; with
		/// three levels, both 0 and 4 throw.
		/// </summary>
		public BuildingLevelAttributes GetAttrsByLevel (int level)
		{
			if (level <= 0) {
				throw new NotSupportedException ("Level must be > 0");
			} else if (level > buildLevelAttrs.Count) {
				throw new NotSupportedException ("Level is out of bounds[" + id + "]: " + level);
			}

			BuildingLevelAttributes attrs = buildLevelAttrs [level];
			if (attrs == null) {
				throw new NotSupportedException ("Unable to find attributes for level: " + level);
			}

			return attrs;
		}

		public CombatStats getCombatStatsForLevel(int level)
		{
			BuildingLevelAttributes attrs = GetAttrsByLevel (level);
			return attrs.combatStats;
		}

		/// <summary>
		/// Returns the ResourceCosts for upgrading from the given level to the next.
		/// </summary>
		/// <returns>The upgrade costs.</returns>
		public List<ResourceCost> GetUpgradeCosts(int level)
		{
			// Unlike the other getters, this one returns null instead of throwing for a level that
			// has no entry, such as 0.
			if (buildLevelAttrs.ContainsKey(level)) {
				return GetAttrsByLevel (level).upgradeCosts;
			}
			return null;
		}
			
		private int GetUpgradeTime (int level)
		{
			// Goes through the upgradeTime property, so the result already carries the workshop
			// discount.
			return GetAttrsByLevel(level).upgradeTime;
		}

		private int GetMaxHitPoints (int level)
		{
			return GetAttrsByLevel(level).combatStats.maxHitPoints;
		}

		public float GetBuildSpeedBonus (int level)
		{
			// Returns 0 when the level has no "build.speed.bonus" attribute.
			return GetAttrsByLevel(level).attrs.GetFloat(ATTR_BUILD_SPEED_BONUS, 0);
		}

		public Requirements GetRequirements (int level)
		{
			return GetAttrsByLevel (level).requirements;
		}

		public int GetUpgradeXPReward(int level)
		{
			return GetAttrsByLevel (level).xpGain;
		}

		public int GetAvailableSpellSlots(int level)
		{
			return GetAttrsByLevel (level).SpellSlots;
		}

		public int GetMaximumCharge(int level)
		{
			return GetAttrsByLevel (level).MaximumCharge;
		}

		public int GetGoldCostPerChargeUnit(int level)
		{
			return GetAttrsByLevel (level).GoldCostPerChargeUnit;
		}

		#region IBuyableItem
		public string Id { get { return id; } }
		public string ItemName { get { return name; } }
		public string ItemDescription { get { return description; } }
		public string BannerText { get { return null; } }
		public int BuildTime
		{ 
			get { 
				// Same rule as the per-level upgradeTime: discounted when an active realm exists,
				// raw seconds otherwise.
				if( PlayerDataManager.Instance != null && PlayerDataManager.Instance.GetActiveRealm() != null ) {
					return PlayerDataManager.Instance.GetActiveRealm().BuildingManager.DiscountTimeForWorkshops( buildTime );
				}
				return buildTime;
			} 
		}
		public IList<ResourceCost> BuildCosts
		{
			get
			{
				// Starts from the workshop-aware base price; the sale discount is applied on top
				// only when IsOnSale holds and the shop database returns a discount record.
				IList<ResourceCost> result = GetUnalteredBuildCosts();

				BuildingDiscountData discountData = ResourceManager.Instance.ShopDatabase.GetDiscount( this );
				if( IsOnSale && discountData != null ) {
					return discountData.GetDiscountedCosts( result );
				}
				return result;
			}
		}

		private IList<ResourceCost> GetUnalteredBuildCosts()
		{
			if( HasTag( "workshop" ) ) {
				int totalWorkers = BaseBuildingManager.Instance.constructor.TotalWorkers;
				// Workshops ignore buildCost and are priced by the next worker count; with 2
				// workers, the price is looked up for 3.
				return new List<ResourceCost>( 1 ) { Tweakables.Instance.Gameplay.GetWorkshopPrice( totalWorkers + 1 ) };
			}
			return buildingCosts;
		}

		public string SpriteId { get { return string.Empty; } }

		public Shop Shop { get { return shop; } }
		public int ShopOrder { get { return shopOrder;  } }
		public Faction Faction { get { return faction; } }

		public int GetBuildLimit(int strongholdLevel)
		{
			int limit = 0;
			// A stronghold level with no entry logs an error and yields 0, which makes the
			// building unbuildable at that level.
			if ( !this.buildLimits.TryGetValue(strongholdLevel, out limit) ) {
				Debug.LogError( "No build limit set for " + name + " at SH level " + strongholdLevel);
			}
			return limit;
		}

		/// <summary>
		/// Yields exactly once: true if a building factory was available and the placement flow
		/// started, false otherwise.
		/// </summary>
		public IEnumerator InitiatePurchase()
		{
			bool purchaseStarted = false;
			BuildingFactory factory = GameDataLoader.Instance.MyBuildingFactory;
			if (factory != null)
			{
				// The new building is level 1, marked as Buying and set to the player team before
				// it is handed to placement.
				BuildingInstance instance = new BuildingInstance(this, 1);
				instance.status = BuildingInstance.Status.Buying;
				Building b = factory.CreateBuilding (instance);
				b.SetTeam (Team.Player);

				if( BattleManager.Exists() ) {
					// The entity is registered with the battle manager only while an attack or
					// defend battle state is active.
					if (GameManager.Instance.CurrentState == GameStates.tilemap_battle_attack || GameManager.Instance.CurrentState == GameStates.tilemap_battle_defend)  {
						BattleManager.Instance.RegisterEntity (b);
					}
				}

				BaseInitialBuildingPlacementStateController.Instance.SetBuilding (b);
				if (FUXManager.Exists () && !FUXManager.Instance.IsComplete) {
					FUXManager.Instance.FUX_LastPurchasedBuilding = b;
				}
				// Switches to the placement state last, after the placement controller already
				// holds the new building.
				InputManager.Instance.ChangeGameState(GameStates.tilemap_building_placement, false);
				purchaseStarted = true;
			}
			yield return purchaseStarted;
		}

		public bool ShouldEnable()
		{
			// Checks run in order: level-1 stat requirements, then a guild hall must belong to the
			// account's bgRealmId realm, then the built count must be below the maximum. It
			// returns false when there is no realm or realm data, or when this template has no
			// build-limit entry.
			GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
			if (realm != null && realm.data != null) {
				if( !GetAttrsByLevel( 1 ).requirements.MeetsStatRequirements( realm.data ) ) {
					return false;
				}

				if( HasTag( "guild_hall" ) && PlayerDataManager.Instance.GetAccount().bgRealmId != realm.id ) {
					return false;
				}

				Dictionary<GameData.BuildingTemplate, RealmInstance.BuildLimit> limits = realm.data.GetBuildLimits();
				RealmInstance.BuildLimit buildingCount;
				if ( limits != null && limits.TryGetValue(this, out buildingCount)) {
					return buildingCount.built < buildingCount.maximum;
				}
			}
			return false;
		}

		public string GetLockedMessage() 
		{
			// Looks up a key such as "bld.<id>.req" and falls back to "shop.notUnlocked" when the
			// lookup is empty or returns the key unchanged.
			string key = string.Format( "{0}.{1}.{2}", GetLangKeyPrefix(), Id, "req" );
			string str = LanguageManager.TryAndGetLocString( key );
			if( string.IsNullOrEmpty( str ) || str == key ) {
				str = Localization.Get( "shop.notUnlocked" );
			}
			return str;
		}
		
		public string GetDisabledReason()
		{
			// Stays null when the building is enabled, when there is no active realm, or when no
			// check below picks a message.
			string disabledReason = null;

			GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
			if (realm != null) {
				if (!ShouldEnable ()) {
					if ( !GetAttrsByLevel( 1 ).requirements.MeetsStatRequirements( realm.data ) ) {
						return GetLockedMessage();
					}

					if( HasTag( "guild_hall" ) && PlayerDataManager.Instance.GetAccount().bgRealmId != realm.id ) {
						return GetLockedMessage();
					}

					BuildingManager manager = realm.BuildingManager;
					int strongholdLevel = manager.GetStrongholdLevel();
					int strongholdBuildLimit = GetBuildLimit( strongholdLevel );
					int currentlyBuilt = 0;
					if (strongholdBuildLimit >= 0) {
						IList<BuildingInstance> buildings = manager.FindAllBuildingsByTemplateID(Id);
						currentlyBuilt = buildings.Count;
						if( currentlyBuilt >= strongholdBuildLimit ) {
							int testLevel = strongholdLevel;
							int testLimit = strongholdBuildLimit;
							// Walks stronghold levels upward, stopping at level 10, until a limit
							// exceeds the current count. For example, at stronghold 2 with limit
							// 1, one building built and a limit of 2 at level 3, the loop stops at
							// 3 and the message names level 3.
							while( testLimit <= currentlyBuilt && testLimit >= 0 && testLevel < 10 ) {
								testLevel++;
								testLimit = GetBuildLimit( testLevel );
							}
							if( testLimit > currentlyBuilt ) {
								// With nothing built yet, the message says a better stronghold is
								// needed; otherwise it says an upgrade is needed.
								string key = (currentlyBuilt == 0 ? NEED_A_BETTER_STRONGHOLD : STRONGHOLD_UPGRADE_NEEDED);
								string msg = Localization.Get( key );
								disabledReason = string.Format( msg, testLevel );
							}
							else {
								// No stronghold level up to 10 allows more buildings, so the
								// maximum-reached message is used.
								disabledReason = Localization.Get( MAX_BUILDLIMIT );
							}
						}
					}
				}
			}
			return disabledReason;
		}

		public bool IsOnSale
		{
			get
			{
				// A building that is not enabled is never treated as on sale, so BuildCosts shows
				// full price for it.
				return ShouldEnable() && ResourceManager.Instance.ShopDatabase.IsOnSale( this );
			}
		}

		public string SaleText
		{
			get
			{
				// Assumes only one cost 
				ResourceCost preCost = GetUnalteredBuildCosts()[0];
				ResourceCost postCost = BuildCosts[0];
				// Only the first cost is compared; a pre-sale cost of 1000 and a sale cost of 750
				// give 0.25, shown as 25.
				float percentOff = 1f - (postCost.cost * 1f) / preCost.cost;
				return string.Format( Localization.Get( "shop.sale.discount" ), Mathf.RoundToInt( percentOff * 100f ) );
			}
		}

		public bool ShouldHideSaleTimer {
			get {
				BuildingDiscountData data = ResourceManager.Instance.ShopDatabase.GetDiscount (this);
				// True only when a discount record exists and its attributes set "hideTimr".
				return data != null &&  data.Attrs.GetBool ("hideTimr", false);
			}
		}

		public bool IsNewItem
		{
			get
			{
				BuildingDiscountData data = ResourceManager.Instance.ShopDatabase.GetDiscount (this);
				if (data != null) {
					// The item counts as new if either the discount record flags it or the
					// template is tagged "new".
					return data.Attrs.GetBool("new", false) || HasTag("new");
				}

				return HasTag ("new");
			}
		}

		public bool IsEligibleToPurchase(GarleVel.Realm.Realm realm)
		{
			return true;
		}

		public string PurchaseTrackingCode { get { return id; } }
		public bool AnimatePinwheel { get{ return HasTag ("halfling"); } }

		public bool HideTitle { get { return false; } }
		public string ShopButtonStyle { get { return null; } }

		#endregion

		public int GetHalflingLevel()
		{
			// Returns 0 for buildings without the "halfling" tag and for halfling buildings
			// without a level tag; tags are checked in the order lvl1, lvl2, lvl3.
			if (!HasTag ("halfling")) {
				Debug.Log ("not a halfling building");
				return 0;
			}

			if (HasTag ("lvl1")) {
				return 1;
			} else if (HasTag ("lvl2")) {
				return 2;
			} else if (HasTag ("lvl3")) {
				return 3;
			} else {
				Debug.LogError ("lvl tag not found");
				return 0;
			}
		}

		public string GetLocalizedBuffAttribute (int level = 1)
		{
			BuildingLevelAttributes attrs = GetAttrsByLevel (level);
			BuffBuildingType buffType = attrs.BuffType;
			float buffAmount = attrs.BuffAmount;

			// The buff amount is a fraction shown as a percentage number, e.g. 0.5 becomes "50".
			string buffAmountString = (buffAmount * 100).ToString ();

			// The localized string for "buffBuildingInfo.amount.<BuffType>" serves as the format,
			// with the amount inserted.
			string result = string.Format (LanguageManager.TryAndGetLocString ("buffBuildingInfo.amount." + buffType.ToString ()), buffAmountString);

			return result;
		}
	}

}
