using System;
using System.Collections.Generic;
using GarleVel.Realm;
using GarleVel.Utils;
using MiniJSON;
using UnityEngine;

namespace GameData
{
	/// <summary>
	/// The data of one realm (one player base): who owns it, its buildings, walls, units, warbands,
	/// spells, research, campaign progress, gold and ironite stock, settings and stats. It is the
	/// realm wire format: the decode constructor reads what the server, the quest and tutorial realm
	/// files and the replays hold, and Encode writes the same shape back.
	/// Gold and ironite are a realm total kept here; the stronghold and the storage buildings only
	/// give the capacity. Mines keep their own uncollected store. Crystals live on the account.
	/// </summary>
	[Serializable]
	public class RealmInstance : DictionaryEncodable
	{
		public enum RealmType
		{
			REAL_PLAYER = 0,
			FAKE_PLAYER = 1
		}

		public enum PlayerActivity
		{
			Inactive,
			JoinedActivePlayer
		}

		public class BuildLimit
		{
			public int built;
			public int maximum;
		}

		private const string GUILD_ID = "guildId";
		private const string REALM_TEMPLATE_SUFFIX = "_standard_player_realm";

		private RealmIdentifier mIdentifier = new RealmIdentifier();
		private string mTemplateId;
		private string mPlayerName;
		private string mGuildId;
		private int mLevel = 1;
		private int mXp;
		private int mBgRank;

		private ResourceList mResources = new ResourceList();
		private List<BuildingInstance> mBuildings = new List<BuildingInstance>();
		private IDictionary<string, UnitInstance> mUnits = new Dictionary<string, UnitInstance>();
		private List<WarbandInstance> mWarbands = new List<WarbandInstance>();
		private List<SpellInstance> mSpells = new List<SpellInstance>();
		private IList<string> mCompletedResearch = new List<string>();
		private IDictionary<string, QuestStatus> mQuestStatus = new Dictionary<string, QuestStatus>();
		private IDictionary<string, SkirmishBattleStatus> mSkirmishStatus = new Dictionary<string, SkirmishBattleStatus>();
		private IDictionary<Faction, int> mReputation = new Dictionary<Faction, int>(FactionComparer.Comparer);
		private AttributeMap mPrefs = new AttributeMap();
		private AttributeMap mStats = new AttributeMap();

		// Storage capacity per currency, rebuilt on demand after UpdateResourceStorageCapCaches.
		private int[] mStorageCapCache;
		private Dictionary<BuildingTemplate, BuildLimit> mBuildLimits;
		private int mUploadedStrongholdLevel;
		private int mUploadedGuildHallLevel;

		public RealmInstance()
		{
			mIdentifier.faction = Faction.NONE;
		}

		/// <summary>
		/// Decodes a realm. Building, unit and spell templates are looked up in the loaded template
		/// database, so a realm can only be decoded after the templates are loaded. The flag is
		/// passed as true by every caller; the whole document is always decoded.
		/// </summary>
		public RealmInstance(IDictionary<string, object> data, bool decodeAll)
		{
			mIdentifier.id = DataAccessHelper.GetString(Keys.ID, data, null);
			mIdentifier.playerId = DataAccessHelper.GetString(Keys.PLAYER_ID, data, null);
			mIdentifier.name = DataAccessHelper.GetString(Keys.NAME, data, string.Empty);
			mIdentifier.faction = DataAccessHelper.GetEnum<Faction>(Keys.FACTION, data, Faction.NONE);
			mIdentifier.slot = DataAccessHelper.GetInt(Keys.SLOT, data, 1);
			mIdentifier.score = DataAccessHelper.GetInt(Keys.SCORE, data, 0);

			mTemplateId = DataAccessHelper.GetString(Keys.TID, data, null);
			mPlayerName = DataAccessHelper.GetString(Keys.PLAYERNAME_ABBREV, data, string.Empty);
			mGuildId = DataAccessHelper.GetString(GUILD_ID, data, null);
			mXp = DataAccessHelper.GetInt(Keys.XP, data, 0);
			mLevel = DataAccessHelper.GetInt(Keys.LEVEL, data, DataAccessHelper.GetInt(Keys.LEVEL_ABBREV, data, 1));
			mBgRank = DataAccessHelper.GetInt(Keys.BGRANK, data, 0);
			realmType = DataAccessHelper.GetEnum<RealmType>(Keys.REALM_PLAYER_TYPE, data, RealmType.REAL_PLAYER);
			shieldExpiry = DecodeTime(Keys.SHIELD_EXPIRY, data);
			lockExpiry = DecodeTime(Keys.LOCK_EXPIRY, data);
			lastLoggedInUpdateDt = DecodeTime(Keys.UPDATEDT, data);

			IDictionary<string, object> resourceData = DataAccessHelper.GetObject<IDictionary<string, object>>(Keys.RESOURCES, data);
			if (resourceData != null) {
				mResources[ResourceCurrency.GOLD] = DataAccessHelper.GetInt(Keys.GOLD, resourceData, 0);
				mResources[ResourceCurrency.IRONITE] = DataAccessHelper.GetInt(Keys.IRONITE, resourceData, 0);
			}

			foreach (object b in ListOrEmpty(Keys.BUILDINGS, data)) {
				mBuildings.Add(new BuildingInstance(b as IDictionary<string, object>));
			}
			IDictionary<string, object> wallData = DataAccessHelper.GetObject<IDictionary<string, object>>(Keys.WALLS, data);
			if (wallData != null) {
				mBuildings.AddRange(new WallData(wallData).GetWallInstances());
			}

			foreach (object u in ListOrEmpty(Keys.UNITS, data)) {
				UnitInstance unit = new UnitInstance(u as IDictionary<string, object>);
				mUnits[unit.id] = unit;
			}
			foreach (object w in ListOrEmpty(Keys.WARBANDS, data)) {
				mWarbands.Add(new WarbandInstance(w as IDictionary<string, object>));
			}
			foreach (object s in ListOrEmpty(Keys.SPELLS, data)) {
				mSpells.Add(new SpellInstance(s as IDictionary<string, object>));
			}

			IDictionary<string, object> technology = DataAccessHelper.GetObject<IDictionary<string, object>>(Keys.TECHNOLOGY, data);
			if (technology != null) {
				mCompletedResearch = new List<string>(DataAccessHelper.GetStringList(Keys.COMPLETED_RESEARCH, technology));
			}

			IDictionary<string, object> campaign = DataAccessHelper.GetObject<IDictionary<string, object>>(Keys.CAMPAIGN, data);
			IDictionary<string, object> quests = campaign == null ? null : DataAccessHelper.GetObject<IDictionary<string, object>>(Keys.QUESTS, campaign);
			IDictionary<string, object> skirmishes = campaign == null ? null : DataAccessHelper.GetObject<IDictionary<string, object>>(Keys.SKIRMISHES, campaign);
			if (quests != null && quests.Count > 0) {
				mQuestStatus = QuestStatus.LoadIntoMap(quests);
			} else {
				mQuestStatus = QuestStatus.InitializeMap(faction);
			}
			if (skirmishes != null) {
				mSkirmishStatus = SkirmishBattleStatus.LoadIntoMap(skirmishes);
			}

			IDictionary<string, object> reputationData = DataAccessHelper.GetObject<IDictionary<string, object>>(Keys.REPUTATION, data);
			if (reputationData != null) {
				foreach (KeyValuePair<string, object> kvp in reputationData) {
					mReputation[(Faction)Enum.Parse(typeof(Faction), kvp.Key, true)] = Convert.ToInt32(kvp.Value);
				}
			}

			IDictionary<string, object> prefsData = DataAccessHelper.GetObject<IDictionary<string, object>>(Keys.PREFS, data);
			if (prefsData != null) {
				mPrefs = new AttributeMap(prefsData);
			}
			IDictionary<string, object> statsData = DataAccessHelper.GetObject<IDictionary<string, object>>(Keys.STATS, data);
			if (statsData != null) {
				mStats = new AttributeMap(statsData);
			}

			IDictionary<string, object> ghd = DataAccessHelper.GetObject<IDictionary<string, object>>(Keys.GUILD_HALL_DATA, data);
			if (ghd != null) {
				// The guild hall units are donated by other players at their own level: they join
				// the realm's units, housed in the guild hall, and keep their level.
				guildHallData = new GuildHallData(ghd, HighestNumericId(mUnits.Keys));
				string guildHallId = GetGuildHallLocation();
				for (int i = 0; i < guildHallData.units.Count; i++) {
					UnitInstance unit = guildHallData.units[i];
					unit.location = guildHallId;
					unit.disableUpgrades = true;
					mUnits[unit.id] = unit;
				}
			}

			mUploadedStrongholdLevel = GetStrongholdLevel();
			mUploadedGuildHallLevel = GetGuildHallLevel();
		}

		#region Identity

		public RealmIdentifier identifier
		{
			get { return mIdentifier; }
		}

		public string id
		{
			get { return mIdentifier.id; }
			set { mIdentifier.id = value; }
		}

		public string name
		{
			get { return mIdentifier.name; }
		}

		public string playerId
		{
			get { return mIdentifier.playerId; }
		}

		public Faction faction
		{
			get { return mIdentifier.faction; }
			set { mIdentifier.faction = value; }
		}

		public int slot
		{
			get { return mIdentifier.slot; }
			set { mIdentifier.slot = value; }
		}

		public int score
		{
			get { return mIdentifier.score; }
			set { mIdentifier.score = value; }
		}

		public string templateId
		{
			get { return mTemplateId; }
			set { mTemplateId = value; }
		}

		public RealmTemplate template
		{
			get { return ResourceManager.Instance.TemplateDatabase.LookupRealm(mTemplateId); }
		}

		public string playerName
		{
			get { return mPlayerName; }
			set { mPlayerName = value; }
		}

		public string GuildId
		{
			get { return mGuildId; }
		}

		public int level
		{
			get { return mLevel; }
			set { mLevel = value; }
		}

		public int xp
		{
			get { return mXp; }
			set { mXp = value; }
		}

		public int bgRank
		{
			get { return mBgRank; }
		}

		public RealmType realmType;

		/// <summary>
		/// Not part of the realm data: set from the response that delivered the realm.
		/// </summary>
		public PlayerActivity playerActivity;

		/// <summary>
		/// Set on a battlegrounds opponent: the id of the realm the battle copy was made from.
		/// </summary>
		public string originalRealmId;

		public DateTime shieldExpiry;
		public DateTime lockExpiry;
		public DateTime lastLoggedInUpdateDt;

		public bool IsQuestRealm
		{
			get { return id != null && RealmID.IsQuest(id); }
		}

		#endregion

		#region Collections

		public List<BuildingInstance> buildingInstances
		{
			get { return mBuildings; }
		}

		public IDictionary<string, UnitInstance> unitInstances
		{
			get { return mUnits; }
			set { mUnits = value; }
		}

		public List<WarbandInstance> warbandInstances
		{
			get { return mWarbands; }
			set { mWarbands = value; }
		}

		public List<SpellInstance> spellInstances
		{
			get { return mSpells; }
			set { mSpells = value; }
		}

		public IList<string> completedResearch
		{
			get { return mCompletedResearch; }
			set { mCompletedResearch = value; }
		}

		public IDictionary<string, QuestStatus> questStatus
		{
			get { return mQuestStatus; }
		}

		public IDictionary<string, SkirmishBattleStatus> skirmishStatus
		{
			get { return mSkirmishStatus; }
		}

		public IDictionary<Faction, int> reputation
		{
			get { return mReputation; }
		}

		public ResourceList resources
		{
			get { return mResources; }
		}

		public AttributeMap prefs
		{
			get { return mPrefs; }
		}

		public AttributeMap stats
		{
			get { return mStats; }
		}

		public GuildHallData guildHallData;

		#endregion

		#region Encoding

		public IDictionary<string, object> Encode()
		{
			return Encode(false);
		}

		/// <summary>
		/// Writes the shape the decode constructor reads. For a replay, each mine's output is frozen
		/// into its store and its timer is left out, so the loot a replay computes is the loot at
		/// the moment of the snapshot, whenever the replay is watched.
		/// </summary>
		public IDictionary<string, object> Encode(bool forReplay)
		{
			IDictionary<string, object> data = new Dictionary<string, object>();
			data[Keys.ID] = id;
			data[Keys.TID] = mTemplateId;
			data[Keys.NAME] = name;
			data[Keys.PLAYER_ID] = playerId;
			data[Keys.PLAYERNAME_ABBREV] = mPlayerName;
			data[Keys.FACTION] = faction.ToString();
			data[Keys.SLOT] = slot;
			data[Keys.SCORE] = score;
			data[Keys.XP] = mXp;
			data[Keys.LEVEL] = mLevel;
			data[Keys.BGRANK] = mBgRank;
			data[Keys.REALM_PLAYER_TYPE] = (int)realmType;
			data[Keys.SHIELD_EXPIRY] = EncodeTime(shieldExpiry);
			data[Keys.LOCK_EXPIRY] = EncodeTime(lockExpiry);
			data[Keys.UPDATEDT] = EncodeTime(lastLoggedInUpdateDt);
			if (mGuildId != null) {
				data[GUILD_ID] = mGuildId;
			}

			Dictionary<string, object> resourceData = new Dictionary<string, object>();
			resourceData[Keys.GOLD] = mResources[ResourceCurrency.GOLD];
			resourceData[Keys.IRONITE] = mResources[ResourceCurrency.IRONITE];
			data[Keys.RESOURCES] = resourceData;

			List<object> buildings = new List<object>();
			WallData walls = new WallData();
			walls.LoadWithWallInstances(mBuildings);
			for (int i = 0; i < mBuildings.Count; i++) {
				if (!mBuildings[i].IsWall()) {
					buildings.Add(EncodeBuilding(mBuildings[i], forReplay));
				}
			}
			data[Keys.BUILDINGS] = buildings;
			data[Keys.WALLS] = walls.Encode();

			data[Keys.UNITS] = EncodeRealmUnits(false);
			List<object> warbands = new List<object>();
			for (int i = 0; i < mWarbands.Count; i++) {
				warbands.Add(mWarbands[i].Encode());
			}
			data[Keys.WARBANDS] = warbands;
			data[Keys.SPELLS] = EncodeConsumables();

			Dictionary<string, object> technology = new Dictionary<string, object>();
			technology[Keys.COMPLETED_RESEARCH] = new List<object>(mCompletedResearch);
			data[Keys.TECHNOLOGY] = technology;

			Dictionary<string, object> campaign = new Dictionary<string, object>();
			campaign[Keys.QUESTS] = QuestStatus.EncodeToDictionary(mQuestStatus);
			campaign[Keys.SKIRMISHES] = SkirmishBattleStatus.EncodeToDictionary(mSkirmishStatus);
			data[Keys.CAMPAIGN] = campaign;

			Dictionary<string, object> reputationData = new Dictionary<string, object>();
			foreach (KeyValuePair<Faction, int> kvp in mReputation) {
				reputationData[kvp.Key.ToString()] = kvp.Value;
			}
			data[Keys.REPUTATION] = reputationData;
			data[Keys.PREFS] = mPrefs.Encode();
			data[Keys.STATS] = mStats.Encode();
			if (guildHallData != null) {
				data[Keys.GUILD_HALL_DATA] = guildHallData.Encode();
			}
			return data;
		}

		private IDictionary<string, object> EncodeBuilding(BuildingInstance b, bool forReplay)
		{
			IDictionary<string, object> encoded = b.Encode();
			if (forReplay && b.status == BuildingInstance.Status.Operating && (b.DoesProduction(ResourceCurrency.GOLD) || b.DoesProduction(ResourceCurrency.IRONITE))) {
				Dictionary<string, object> store = new Dictionary<string, object>();
				store[ResourceCurrency.GOLD.ToString()] = Mathf.Min(b.GetUncollectedResource(ResourceCurrency.GOLD), b.GetStorageCapacity(ResourceCurrency.GOLD));
				store[ResourceCurrency.IRONITE.ToString()] = Mathf.Min(b.GetUncollectedResource(ResourceCurrency.IRONITE), b.GetStorageCapacity(ResourceCurrency.IRONITE));
				encoded["storage"] = store;
				encoded.Remove("lastActionTime");
			}
			return encoded;
		}

		/// <summary>
		/// The realm's own units. Guild hall units (donated, kept at their own level) travel in the
		/// guild hall data instead and are only written when asked for.
		/// </summary>
		public object EncodeRealmUnits(bool includeGuildHallUnits)
		{
			List<object> units = new List<object>(mUnits.Count);
			foreach (UnitInstance unit in mUnits.Values) {
				if (includeGuildHallUnits || !unit.disableUpgrades) {
					units.Add(unit.Encode());
				}
			}
			return units;
		}

		public object EncodeConsumables()
		{
			List<object> spells = new List<object>(mSpells.Count);
			for (int i = 0; i < mSpells.Count; i++) {
				spells.Add(mSpells[i].Encode());
			}
			return spells;
		}

		/// <summary>
		/// A deep copy made through the realm's own encoding, so changes to it never reach this
		/// realm.
		/// </summary>
		public RealmInstance Clone()
		{
			IDictionary<string, object> data = JsonCopy(Encode(false));
			// A building with no timer is encoded with "-1", which decodes as 1970: the copy's mine would hold its capacity.
			foreach (IDictionary<string, object> building in ListOrEmpty(Keys.BUILDINGS, data)) {
				if ("-1".Equals(building[Keys.LAST_ACTION])) {
					building.Remove(Keys.LAST_ACTION);
				}
			}
			RealmInstance copy = new RealmInstance(data, true);
			copy.playerActivity = playerActivity;
			copy.originalRealmId = originalRealmId;
			return copy;
		}

		public RealmInstance CloneForReplay()
		{
			return new RealmInstance(JsonCopy(Encode(true)), true);
		}

		public IDictionary<string, UnitInstance> CloneRealmUnits()
		{
			IDictionary<string, UnitInstance> units = new Dictionary<string, UnitInstance>();
			foreach (UnitInstance unit in mUnits.Values) {
				UnitInstance copy = new UnitInstance(JsonCopy(unit.Encode()));
				copy.disableUpgrades = unit.disableUpgrades;
				units[copy.id] = copy;
			}
			return units;
		}

		public List<SpellInstance> CloneSpellInstances(bool deepCopy)
		{
			if (!deepCopy) {
				return new List<SpellInstance>(mSpells);
			}
			List<SpellInstance> spells = new List<SpellInstance>(mSpells.Count);
			for (int i = 0; i < mSpells.Count; i++) {
				spells.Add(new SpellInstance(JsonCopy(mSpells[i].Encode())));
			}
			return spells;
		}

		/// <summary>
		/// The warband encoding leaves out unit ids, team and kind flags, so those are copied by
		/// hand.
		/// </summary>
		public List<WarbandInstance> CloneWarbandInstances()
		{
			List<WarbandInstance> warbands = new List<WarbandInstance>(mWarbands.Count);
			for (int i = 0; i < mWarbands.Count; i++) {
				WarbandInstance source = mWarbands[i];
				WarbandInstance copy = new WarbandInstance(JsonCopy(source.Encode()));
				foreach (string unitId in source.unitIds) {
					copy.AddUnit(unitId);
				}
				copy.Team = source.Team;
				copy.generatedWarband = source.generatedWarband;
				copy.bastionWarband = source.bastionWarband;
				copy.barracksWarband = source.barracksWarband;
				warbands.Add(copy);
			}
			return warbands;
		}

		/// <summary>
		/// Empties a throwaway copy (battle and replay snapshots) once it is no longer needed.
		/// </summary>
		public void Cleanup()
		{
			mBuildings.Clear();
			if (mUnits != null) {
				mUnits.Clear();
			}
			if (mWarbands != null) {
				mWarbands.Clear();
			}
			if (mSpells != null) {
				mSpells.Clear();
			}
			guildHallData = null;
			mBuildLimits = null;
			mStorageCapCache = null;
		}

		#endregion

		#region Resources

		public int TotalGold
		{
			get { return GetStoredQuantity(ResourceCurrency.GOLD, true); }
		}

		public int TotalIronite
		{
			get { return GetStoredQuantity(ResourceCurrency.IRONITE, true); }
		}

		public int StoredIronite
		{
			get { return GetStoredQuantity(ResourceCurrency.IRONITE); }
		}

		public int GetStoredQuantity(ResourceCurrency resource)
		{
			return GetStoredQuantity(resource, false);
		}

		/// <summary>
		/// The spendable stock. With includeMines, what the mines hold uncollected is added.
		/// Crystals are the account's balance.
		/// </summary>
		public int GetStoredQuantity(ResourceCurrency resource, bool includeMines)
		{
			if (resource == ResourceCurrency.CRYSTAL) {
				return PlayerDataManager.Instance.GetAccount().GetCrystalBalance();
			}
			int amount = mResources[resource];
			if (includeMines) {
				for (int i = 0; i < mBuildings.Count; i++) {
					BuildingInstance b = mBuildings[i];
					if (b.DoesProduction(resource)) {
						amount += Mathf.Min(b.GetUncollectedResource(resource), b.GetStorageCapacity(resource));
					}
				}
			}
			return amount;
		}

		/// <summary>
		/// What the stronghold and the storage buildings can hold together. Buildings that are still
		/// being bought or constructed add nothing yet.
		/// </summary>
		public int GetStorageCapacity(ResourceCurrency resource)
		{
			if (mStorageCapCache == null) {
				int[] cache = new int[(int)ResourceCurrency.NUM_CURRENCY_TYPES];
				for (int i = 0; i < mBuildings.Count; i++) {
					BuildingInstance b = mBuildings[i];
					if (IsSharedStorage(b)) {
						cache[(int)ResourceCurrency.GOLD] += b.GetStorageCapacity(ResourceCurrency.GOLD);
						cache[(int)ResourceCurrency.IRONITE] += b.GetStorageCapacity(ResourceCurrency.IRONITE);
					}
				}
				mStorageCapCache = cache;
			}
			return mStorageCapCache[(int)resource];
		}

		public void UpdateResourceStorageCapCaches()
		{
			mStorageCapCache = null;
		}

		public int GetAvailableStorage(ResourceCurrency resource)
		{
			return Mathf.Max(0, GetStorageCapacity(resource) - GetStoredQuantity(resource));
		}

		/// <summary>
		/// Adds as much as fits in the free storage and returns the amount that did not fit.
		/// Crystals go to the account and always fit.
		/// </summary>
		public int AddResource(ResourceCurrency resource, int amount, CurrencySpend reason = null)
		{
			if (resource == ResourceCurrency.CRYSTAL) {
				PlayerAccountUpdateCrystals(amount, reason);
				return 0;
			}
			int toAdd = Mathf.Clamp(amount, 0, GetAvailableStorage(resource));
			int prevBalance = mResources[resource];
			mResources[resource] = prevBalance + toAdd;
			FireBalanceChange(resource, prevBalance, reason);
			return Mathf.Max(0, amount - toAdd);
		}

		public void AddResources(IList<ResourceCost> costs, CurrencySpend reason)
		{
			for (int i = 0; i < costs.Count; i++) {
				AddResource(costs[i].resource, costs[i].cost, reason);
			}
		}

		/// <summary>
		/// A quest realm holds exactly what is left of the quest's reward, whatever its storage.
		/// </summary>
		public void AddResourceToQuestRealm(ResourceCurrency resource, int amount)
		{
			mResources[resource] = amount;
		}

		public bool CanSpendResource(ResourceCurrency resource, int amount)
		{
			return GetStoredQuantity(resource) >= amount;
		}

		public bool CanSpendResource(ResourceCost cost)
		{
			return CanSpendResource(cost.resource, cost.cost);
		}

		public bool CanSpendResources(IList<ResourceCost> costs)
		{
			for (int i = 0; i < costs.Count; i++) {
				if (!CanSpendResource(costs[i])) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Takes the amount from the stock, never below zero.
		/// </summary>
		public void SpendResource(ResourceCurrency resource, int amount, CurrencySpend reason)
		{
			if (resource == ResourceCurrency.CRYSTAL) {
				PlayerAccountUpdateCrystals(-amount, reason);
				return;
			}
			int prevBalance = mResources[resource];
			mResources[resource] = Mathf.Max(0, prevBalance - amount);
			FireBalanceChange(resource, prevBalance, reason);
		}

		private void PlayerAccountUpdateCrystals(int delta, CurrencySpend reason)
		{
			var account = PlayerDataManager.Instance.GetAccount();
			account.UpdateCrystalBalance(Mathf.Max(0, account.GetCrystalBalance() + delta), reason);
		}

		private void FireBalanceChange(ResourceCurrency resource, int prevBalance, CurrencySpend reason)
		{
			CurrencySpend reasonParam = reason != null ? reason : CurrencySpend.Undefined;
			Dispatcher.FireEvent<CurrencyBalanceChangeEventArg>(this,
				new CurrencyBalanceChangeEventArg(resource, prevBalance, mResources[resource], reasonParam));
		}

		/// <summary>
		/// Moves what each mine has produced since its last action into the mine's own store.
		/// </summary>
		public void UpdateCollectorStorage(ResourceCurrency resource)
		{
			for (int i = 0; i < mBuildings.Count; i++) {
				mBuildings[i].StoreProduction(resource);
			}
		}

		public void RepairAllBuildings()
		{
			for (int i = 0; i < mBuildings.Count; i++) {
				mBuildings[i].damageTaken = 0;
			}
		}

		#endregion

		#region Loot

		public int GetAvailableLoot(ResourceCurrency resource, GarleVel.Realm.Realm attacker, bool isForPVP)
		{
			int strongholdLevel = GetStrongholdLevel();
			int loot = 0;
			for (int i = 0; i < mBuildings.Count; i++) {
				loot += GetAvailableLoot(resource, mBuildings[i], strongholdLevel, attacker, isForPVP);
			}
			return loot;
		}

		/// <summary>
		/// What an attacker can take from one building: a mine gives what it holds, the stronghold
		/// and storage buildings give their share of the realm's stock (the stronghold fills first,
		/// the storage buildings share the rest evenly). In a real PvP battle the shares follow
		/// Tweakables.PVPLooting: a part of the mine and storage stock by stronghold level (storage
		/// capped), less when the defender's stronghold is higher than the attacker's, less for a
		/// realm whose owner has been away a long time, and less on the battlegrounds.
		/// </summary>
		public int GetAvailableLoot(ResourceCurrency resource, BuildingInstance building, int strongholdLevel, GarleVel.Realm.Realm attacker, bool isForPVP)
		{
			if (resource != ResourceCurrency.GOLD && resource != ResourceCurrency.IRONITE) {
				return 0;
			}
			Tweakables.PVPLootingTweaks rules = isForPVP ? Singleton<Tweakables>.Instance.PVPLooting : null;
			int loot = 0;
			if (building.DoesProduction(resource)) {
				loot = Mathf.Min(building.GetUncollectedResource(resource), building.GetStorageCapacity(resource));
				if (rules != null) {
					loot = rules.GetAvailableMineLoot(strongholdLevel, resource, loot);
				}
			} else if (IsSharedStorage(building) && building.GetStorageCapacity(resource) > 0) {
				int stock = mResources[resource];
				int share = GetStorageShare(resource, building, stock);
				if (rules != null && stock > 0) {
					int lootable = rules.GetAvailableStorageLoot(strongholdLevel, resource, stock);
					share = (int)((long)lootable * share / stock);
				}
				loot = share;
			}
			if (rules != null && loot > 0) {
				if (attacker != null) {
					loot = rules.GetStrongholdDifferenceModifedLoot(strongholdLevel, attacker.data.GetStrongholdLevel(), loot);
				}
				if (lastLoggedInUpdateDt != DateTime.MinValue) {
					double secondsAway = (ServerTime.ServerNow - lastLoggedInUpdateDt).TotalSeconds;
					loot = rules.GetModifiedZombieRealmLootAmount(strongholdLevel, loot, secondsAway);
				}
				if (!string.IsNullOrEmpty(originalRealmId)) {
					loot = rules.GetModifiedBattlegroundsLoot(strongholdLevel, loot);
				}
			}
			return loot;
		}

		private int GetStorageShare(ResourceCurrency resource, BuildingInstance building, int stock)
		{
			int strongholdCapacity = 0;
			int storageCount = 0;
			for (int i = 0; i < mBuildings.Count; i++) {
				BuildingInstance b = mBuildings[i];
				if (!IsSharedStorage(b) || b.GetStorageCapacity(resource) <= 0) {
					continue;
				}
				if (b.template.HasTag("stronghold")) {
					strongholdCapacity += b.GetStorageCapacity(resource);
				} else {
					storageCount++;
				}
			}
			if (building.template.HasTag("stronghold")) {
				return Mathf.Min(stock, building.GetStorageCapacity(resource));
			}
			int rest = Mathf.Max(0, stock - strongholdCapacity);
			return storageCount == 0 ? 0 : Mathf.Min(rest / storageCount, building.GetStorageCapacity(resource));
		}

		private static bool IsSharedStorage(BuildingInstance b)
		{
			return b.template.HasAnyTag("stronghold", "storage")
				&& b.status != BuildingInstance.Status.Buying && b.status != BuildingInstance.Status.Constructing;
		}

		#endregion

		#region Buildings

		/// <summary>
		/// The level of the stronghold, 0 when the realm has none.
		/// </summary>
		public int GetStrongholdLevel()
		{
			BuildingInstance stronghold = FindFirstWithTag("stronghold");
			return stronghold == null ? 0 : stronghold.level;
		}

		public int GetGuildHallLevel()
		{
			BuildingInstance guildHall = FindFirstWithTag("guild_hall");
			return guildHall == null ? 0 : guildHall.level;
		}

		public string GetGuildHallLocation()
		{
			BuildingInstance guildHall = FindFirstWithTag("guild_hall");
			return guildHall == null ? null : guildHall.id;
		}

		/// <summary>
		/// True once after the stronghold level changed since the last upload.
		/// </summary>
		public bool DoStrongholdLevelUpdate()
		{
			int current = GetStrongholdLevel();
			bool changed = current != mUploadedStrongholdLevel;
			mUploadedStrongholdLevel = current;
			return changed;
		}

		public bool DoGuildHallLevelUpdate()
		{
			int current = GetGuildHallLevel();
			bool changed = current != mUploadedGuildHallLevel;
			mUploadedGuildHallLevel = current;
			return changed;
		}

		/// <summary>
		/// For every building template of the realm's faction: how many are built and how many the
		/// stronghold's level allows.
		/// </summary>
		public Dictionary<BuildingTemplate, BuildLimit> GetBuildLimits()
		{
			if (mBuildLimits == null) {
				RegenerateBuildLimits();
			}
			return mBuildLimits;
		}

		public void RegenerateBuildLimits()
		{
			mStorageCapCache = null;
			int strongholdLevel = GetStrongholdLevel();
			Dictionary<BuildingTemplate, BuildLimit> limits = new Dictionary<BuildingTemplate, BuildLimit>();
			List<BuildingTemplate> templates = ResourceManager.Instance.TemplateDatabase.LookupAllBuildings(faction);
			for (int i = 0; i < templates.Count; i++) {
				BuildLimit limit = new BuildLimit();
				templates[i].buildLimits.TryGetValue(strongholdLevel, out limit.maximum);
				limits[templates[i]] = limit;
			}
			for (int i = 0; i < mBuildings.Count; i++) {
				BuildLimit limit;
				if (limits.TryGetValue(mBuildings[i].template, out limit)) {
					limit.built++;
				}
			}
			mBuildLimits = limits;
		}

		public bool AreBuildLimitsExceeded()
		{
			foreach (BuildLimit limit in GetBuildLimits().Values) {
				if (limit.built > limit.maximum) {
					return true;
				}
			}
			return false;
		}

		public Dictionary<BuildingManifestKey, int> GetBuildingManifest()
		{
			Dictionary<BuildingManifestKey, int> manifest = new Dictionary<BuildingManifestKey, int>();
			for (int i = 0; i < mBuildings.Count; i++) {
				BuildingManifestKey key = new BuildingManifestKey();
				key.template = mBuildings[i].template;
				key.level = mBuildings[i].level;
				int count;
				manifest.TryGetValue(key, out count);
				manifest[key] = count + 1;
			}
			return manifest;
		}

		/// <summary>
		/// One more than the highest numeric building id.
		/// </summary>
		public string NextBuildingId()
		{
			List<string> ids = new List<string>(mBuildings.Count);
			for (int i = 0; i < mBuildings.Count; i++) {
				ids.Add(mBuildings[i].id);
			}
			return (HighestNumericId(ids) + 1).ToString();
		}

		private BuildingInstance FindFirstWithTag(string tag)
		{
			for (int i = 0; i < mBuildings.Count; i++) {
				if (mBuildings[i].template.HasTag(tag)) {
					return mBuildings[i];
				}
			}
			return null;
		}

		#endregion

		#region Stats and campaign

		public int GetStatTotalBGWins()
		{
			return mStats.GetInt("TBW", 0);
		}

		public int GetStatTotalPVPWins()
		{
			return mStats.GetInt("TPW", 0);
		}

		/// <summary>
		/// Refills the same dictionary the campaign manager holds with the starting quest state.
		/// </summary>
		public void ResetQuestStatus()
		{
			mQuestStatus.Clear();
			foreach (KeyValuePair<string, QuestStatus> kvp in QuestStatus.InitializeMap(faction)) {
				mQuestStatus[kvp.Key] = kvp.Value;
			}
		}

		#endregion

		#region Battlegrounds

		/// <summary>
		/// The prefix of the realm template ids of a faction ("{0}_standard_player_realm").
		/// </summary>
		public static string TemplateFactionString(Faction faction)
		{
			switch (faction) {
				case Faction.HUMANS:
					return "human";
				case Faction.DWARVES:
					return "dwarf";
				case Faction.TEGU:
					return "tegu";
				case Faction.ORCS:
					return "orc";
				default:
					return faction.ToString().ToLower();
			}
		}

		/// <summary>
		/// A copy of this realm owned by another faction: every building becomes the target
		/// faction's building with the same tags (at most its highest level), units and their
		/// research follow the faction unit mapping, and what has no counterpart is left out.
		/// </summary>
		public RealmInstance MapToNewFactionForBattlegrounds(Faction target)
		{
			TemplateDatabase db = ResourceManager.Instance.TemplateDatabase;
			IDictionary<string, object> data = JsonCopy(Encode(false));
			Dictionary<string, string> unitMap = db.GetUnitTemplateMappingsBetweenFactions(faction, target);

			data[Keys.FACTION] = target.ToString();
			data[Keys.TID] = TemplateFactionString(target) + REALM_TEMPLATE_SUFFIX;

			List<object> buildings = new List<object>();
			foreach (object o in ListOrEmpty(Keys.BUILDINGS, data)) {
				IDictionary<string, object> b = o as IDictionary<string, object>;
				BuildingTemplate mapped = MapBuilding(db, (string)b[Keys.TID], target);
				if (mapped != null) {
					b[Keys.TID] = mapped.id;
					b[Keys.LEVEL_ABBREV] = Mathf.Min(Convert.ToInt32(b[Keys.LEVEL_ABBREV]), mapped.MaxLevel);
					b.Remove(Keys.WORK_QUEUE);
					buildings.Add(b);
				}
			}
			data[Keys.BUILDINGS] = buildings;

			Dictionary<string, object> walls = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> kvp in (IDictionary<string, object>)data[Keys.WALLS]) {
				BuildingTemplate mapped = MapBuilding(db, kvp.Key, target);
				if (mapped != null) {
					walls[mapped.id] = kvp.Value;
				}
			}
			data[Keys.WALLS] = walls;

			List<object> units = new List<object>();
			foreach (object o in ListOrEmpty(Keys.UNITS, data)) {
				IDictionary<string, object> u = o as IDictionary<string, object>;
				string mappedId;
				if (unitMap.TryGetValue((string)u[Keys.TID], out mappedId)) {
					u[Keys.TID] = mappedId;
					units.Add(u);
				}
			}
			data[Keys.UNITS] = units;

			foreach (object o in ListOrEmpty(Keys.WARBANDS, data)) {
				IDictionary<string, object> w = o as IDictionary<string, object>;
				List<object> templates = new List<object>();
				foreach (object t in ListOrEmpty("templates", w)) {
					IDictionary<string, object> entry = t as IDictionary<string, object>;
					string mappedId;
					if (unitMap.TryGetValue((string)entry[Keys.TID], out mappedId)) {
						entry[Keys.TID] = mappedId;
						templates.Add(entry);
					}
				}
				w["templates"] = templates;
			}

			List<object> research = new List<object>();
			foreach (string done in mCompletedResearch) {
				int dot = done.IndexOf('.');
				string mappedId;
				if (dot > 0 && unitMap.TryGetValue(done.Substring(0, dot), out mappedId)) {
					research.Add(mappedId + done.Substring(dot));
				}
			}
			((IDictionary<string, object>)data[Keys.TECHNOLOGY])[Keys.COMPLETED_RESEARCH] = research;
			data[Keys.SPELLS] = new List<object>();
			data.Remove(Keys.GUILD_HALL_DATA);

			RealmInstance copy = new RealmInstance(data, true);
			copy.realmType = realmType;
			return copy;
		}

		private static BuildingTemplate MapBuilding(TemplateDatabase db, string templateId, Faction target)
		{
			BuildingTemplate source = db.LookupBuilding(templateId);
			if (source == null) {
				return null;
			}
			List<string> tags = new List<string>(source.GetTags());
			List<BuildingTemplate> candidates = db.LookupAllBuildings(target, tags.ToArray());
			return candidates.Count > 0 ? candidates[0] : null;
		}

		#endregion

		#region Helpers

		private static IList<object> ListOrEmpty(string key, IDictionary<string, object> data)
		{
			IList<object> list = DataAccessHelper.GetList(key, data);
			return list != null ? list : new List<object>();
		}

		private static IDictionary<string, object> JsonCopy(IDictionary<string, object> data)
		{
			return Json.Deserialize(Json.Serialize(data)) as IDictionary<string, object>;
		}

		/// <summary>
		/// Server times are epoch milliseconds; 0 or missing means never (DateTime.MinValue).
		/// </summary>
		private static DateTime DecodeTime(string key, IDictionary<string, object> data)
		{
			long ms = DataAccessHelper.GetLong(key, data, 0);
			return ms <= 0 ? DateTime.MinValue : ServerTime.ServerTimeToLocalTime(ms);
		}

		private static long EncodeTime(DateTime time)
		{
			return time <= ServerTime.ServerEpoch ? 0 : ServerTime.LocalTimeToServerMs(time);
		}

		private static int HighestNumericId(IEnumerable<string> ids)
		{
			int highest = 0;
			foreach (string id in ids) {
				int value;
				if (id != null && int.TryParse(id, out value) && value > highest) {
					highest = value;
				}
			}
			return highest;
		}

		#endregion
	}
}
