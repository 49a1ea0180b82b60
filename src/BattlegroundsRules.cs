/*
 * Holds the battlegrounds rules as a singleton that survives scene loads. On awake it restores the
 * last cached JSON payload from PlayerPrefs and sends it through Initialize, which is also the
 * entry point for fresh payloads. Initialize accepts only a payload with a higher version than the
 * one held. It clears the earlier lookups, builds rank and tile dictionaries plus reward, general
 * and map rule objects, then writes the payload back to PlayerPrefs for the next launch. Lookup
 * methods return null when nothing matches, and each inner class parses its own section of the
 * dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Utils;
using GameData;
using MiniJSON;

public class BattlegroundsRules : Singleton<BattlegroundsRules>
{
	/// <summary>
	/// Starts at -1 in SingletonAwake, so the first payload with version 0 or more is accepted; a
	/// payload without a "version" key reads as -1 and is always skipped.
	/// </summary>
	public int version { get; private set; }
	
	private BattleRewardRules battleRewards;
	public BattleRewardRules BattleRewards { get { return battleRewards; } }
	
	private BattlegroundsGeneralRules generalRules;
	public BattlegroundsGeneralRules GeneralRules { get { return generalRules; } }
	private BattlegroundsMapRules mapRules;
	public BattlegroundsMapRules MapRules { get { return mapRules; } }

	protected override void SingletonAwake()
	{
		// Keeps the loaded rules available after scene changes instead of reloading them per
		// scene.
		DontDestroyOnLoad(this);
		
		// Must be reset before the cached load so the cached payload counts as newer, e.g. a
		// cached version 3 beats -1.
		version = -1;
		
		// This key is the same one Initialize writes at its end, so the cache holds the last
		// accepted payload.
		string jsonRules = PlayerPrefsKeys.GetStringWithDefault("BattlegroundsRules", string.Empty);
		if(!string.IsNullOrEmpty(jsonRules))
		{
			Debug.Log("Loading BattlegroundsRules from PlayerPrefs");
			Dictionary<string, object> data = Json.Deserialize(jsonRules) as Dictionary<string, object>;
			// The cached payload goes through the same path as a server payload and is re-saved by
			// it.
			Initialize(data);
		}
	}

	public void Initialize(Dictionary<string, object> data)
	{
		int dataVersion = DataAccessHelper.GetInt("version", data, -1);
		// Equal versions are skipped as well as older ones, e.g. with 5 loaded, a second 5 or a 4
		// is ignored and a 6 is applied.
		if(dataVersion <= version)
		{
			Debug.Log("Battlegrounds rules version not changed. Skipping.");
			return;
		}
		// Clearing happens whenever a previous payload was loaded, so the new ranks and tiles
		// replace the old ones rather than being ignored as duplicates.
		if(version >= 0)
		{
			Cleanup();
		}
		// Stored before any section is parsed, so a later failure in parsing still leaves this
		// version marked as loaded.
		version = dataVersion;
	
		// Ranks are keyed by their rank number; when two entries share a number, the first one
		// read wins and later ones are logged.
		IList<object> rankData = DataAccessHelper.GetList("rankDefinitions", data);
		if(rankData != null && rankData.Count > 0)
		{
			for(int i = 0, imax = rankData.Count; i < imax; ++i)
			{
				Dictionary<string, object> curData = rankData[i] as Dictionary<string, object>;
				RankDefinition newRank = new RankDefinition(curData);
				if(!rankDefinitions.ContainsKey(newRank.rank)) {
					rankDefinitions.Add(newRank.rank, newRank);
				} else {
					Debug.LogError("Duplicate rank found " + newRank.rank + ". Ignoring duplicate");
				}
			}
		}
		
		// Tile rules sit in a nested "tileRules" object holding both a terrain list and a
		// special-tile list.
		Dictionary<string, object> tileRuleData = DataAccessHelper.GetObject<Dictionary<string, object>>("tileRules", data);
		if(tileRuleData != null)
		{
			IList<object> terrainTileData = DataAccessHelper.GetList("terrainTiles", tileRuleData);
			for(int i = 0, imax = terrainTileData.Count; i < imax; ++i)
			{
				Dictionary<string, object> curData = terrainTileData[i] as Dictionary<string, object>;
				TerrainTileRule newRule = new TerrainTileRule(curData);
				if(!terrainTileRules.ContainsKey(newRule.terrain)) {
					terrainTileRules.Add(newRule.terrain, newRule);
				} else {
					Debug.LogError("Duplicate terrain tile rule found " + newRule.terrain + ". Ignoring duplicate");
				}
			}
			
			IList<object> specialTileData = DataAccessHelper.GetList("specialTiles", tileRuleData);
			for(int i = 0, imax = specialTileData.Count; i < imax; ++i)
			{
				Dictionary<string, object> curData = specialTileData[i] as Dictionary<string, object>;
				SpecialTileRule newRule = new SpecialTileRule(curData);
				if(!specialTileRules.ContainsKey(newRule.special)) {
					specialTileRules.Add(newRule.special, newRule);
				} else {
					Debug.LogError("Duplicate special tile rule found " + newRule.special + ". Ignoring duplicate");
				}
			}
		}
	
		// A missing section leaves its property as it was after Cleanup: null for rewards and
		// general rules, the earlier object for map rules.
		Dictionary<string, object> rewardData = DataAccessHelper.GetObject<Dictionary<string, object>>("battleRewardRules", data);
		if(rewardData != null)
		{
			battleRewards = new BattleRewardRules(rewardData);
		}
		
		Dictionary<string, object> generalRuleData = DataAccessHelper.GetObject<Dictionary<string, object>>("generalRules", data);
		if(generalRuleData != null)
		{
			generalRules = new BattlegroundsGeneralRules(generalRuleData);
		}
		
		Dictionary<string, object> mapRuleData = DataAccessHelper.GetObject<Dictionary<string, object>>("mapRules", data);
		if(mapRuleData != null)
		{
			mapRules = new BattlegroundsMapRules(mapRuleData);
		}
	
		// Only payloads that passed the version check reach this save, so the cache always holds
		// the newest applied rules.
		string jsonRules = Json.Serialize(data);
		PlayerPrefs.SetString("BattlegroundsRules", jsonRules);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Empties the three lookup dictionaries and drops rewards and general rules; map rules are
	/// replaced only when a new mapRules section arrives.
	/// </summary>
	private void Cleanup()
	{
		rankDefinitions.Clear();
		terrainTileRules.Clear();
		specialTileRules.Clear();
		
		generalRules = null;
		battleRewards = null;
	}
	
	/// <summary>
	/// Returns null for a terrain with no rule in the current payload.
	/// </summary>
	public TerrainTileRule GetTerrainRule(BattlegroundsTerrain terrain)
	{
		if(terrainTileRules.ContainsKey(terrain)) 
			return terrainTileRules[terrain];
		return null;
	}
	
	/// <summary>
	/// Returns null for a special tile with no rule in the current payload.
	/// </summary>
	public SpecialTileRule GetSpecialRule(BattlegroundsSpecialTile special)
	{
		if(specialTileRules.ContainsKey(special))
			return specialTileRules[special];
		return null;
	}
	
	/// <summary>
	/// Keeps the last rank visited whose threshold is at most points, so it yields the highest
	/// qualifying rank when ranks are enumerated in ascending threshold order, e.g. thresholds 0,
	/// 100 and 250 with 180 points gives the 100-point rank.
	/// </summary>
	public RankDefinition GetRank(int points)
	{
		RankDefinition foundRank = null;
		foreach(var rank in rankDefinitions)
		{
			if(points >= rank.Value.points) {
				foundRank = rank.Value;
			}
		}
		
		// Null when points fall below every threshold or no ranks are loaded, e.g. any negative
		// score when the lowest threshold is 0.
		if(foundRank == null) {
			Debug.LogWarning("No default rank found. Rank Definitions does not contain a rank starting at 0 points.");
		}
		
		return foundRank;
	}
	
	public RankDefinition GetRankById(int rank)
	{
		if(rankDefinitions.ContainsKey(rank)) {
			return rankDefinitions[rank];
		}
		return null;
	}
	
	/// <summary>
	/// Finds the next rank by id plus one, so rank ids need to be consecutive; it returns null for
	/// the top rank.
	/// </summary>
	public RankDefinition GetNextRank(RankDefinition rank)
	{
		int nextId = rank.rank + 1;
		if(rankDefinitions.ContainsKey(nextId)) {
			return rankDefinitions[nextId];
		}
		return null;
	}

	/// <summary>
	/// Filled by Initialize and emptied by Cleanup; it is public, so other code can also read or
	/// change it directly.
	/// </summary>
	public Dictionary<int, RankDefinition> rankDefinitions = new Dictionary<int, RankDefinition>(10);
	private Dictionary<BattlegroundsTerrain, TerrainTileRule> terrainTileRules = new Dictionary<BattlegroundsTerrain, TerrainTileRule>(5);
	private Dictionary<BattlegroundsSpecialTile, SpecialTileRule> specialTileRules = new Dictionary<BattlegroundsSpecialTile, SpecialTileRule>(10);

	

	
	#region Inner Classes
	/// <summary>
	/// One rank tier parsed from a single "rankDefinitions" entry; missing rank or points read as
	/// -1.
	/// </summary>
	public class RankDefinition
	{
		public int rank;
		public int points;
		public int voteCap;
		
		private string rawTitle;
		public string RawTitle { get { return rawTitle; } }
		/// <summary>
		/// The localized title comes from a key built from the rank number, e.g.
		/// "battlegrounds.rank.3", and is empty when no text exists; RawTitle is the payload's own
		/// title.
		/// </summary>
		public string Title { get { return LanguageManager.TryAndGetLocString("battlegrounds.rank." + rank, string.Empty); } }
	
		/// <summary>
		/// Maps a star count to points and stays empty when the payload has no "pointsForStars"
		/// key.
		/// </summary>
		private Dictionary<int, int> pointsForStars = new Dictionary<int, int>();
		
		public RankDefinition(Dictionary<string, object> data)
		{
			rank = DataAccessHelper.GetInt("rank", data, -1);
			rawTitle = DataAccessHelper.GetString("title", data, string.Empty);
			points = DataAccessHelper.GetInt("points", data, -1);
			voteCap = DataAccessHelper.GetInt("voteCap", data, 0);
			if(data.ContainsKey("pointsForStars")) {
				var pointsList = DataAccessHelper.GetIntList("pointsForStars", data);
				// Star count 0 is always worth 0, and list item i is stored under i + 1, e.g. [10,
				// 25, 50] gives 0→0, 1→10, 2→25 and 3→50.
				pointsForStars[0] = 0;
				for(int i = 0; i < pointsList.Count; ++i) {
					pointsForStars[i + 1] = pointsList[i];
				}
			}
		}
		
		/// <summary>
		/// An unknown star count returns 0, because TryGetValue leaves the out value at its
		/// default.
		/// </summary>
		public int PointsForStars(int starsEarned)
		{
			int points = 0;
			pointsForStars.TryGetValue(starsEarned, out points);
			return points;
		}
	}

	/// <summary>
	/// Per-faction modifiers for one tile type; faction names are keys parsed with Enum.Parse,
	/// which throws on a name the Faction enum lacks.
	/// </summary>
	public abstract class TileRule
	{
		public Dictionary<Faction, int> attackerMods;
		public Dictionary<Faction, int> occupierMods;
		
		public TileRule(Dictionary<string, object> data)
		{
			Dictionary<string, object> mods = DataAccessHelper.GetObject<Dictionary<string, object>>("attackerMods", data);
			if(mods != null) {
				attackerMods = new Dictionary<Faction, int>(mods.Count);
				foreach(var kvp in mods) {
					Faction attackerFaction = (Faction)System.Enum.Parse(typeof(Faction), kvp.Key);
					int attackerMod = System.Convert.ToInt32(kvp.Value);
					attackerMods.Add(attackerFaction, attackerMod);
				}
			}
			
			Dictionary<string, object> occMods = DataAccessHelper.GetObject<Dictionary<string, object>>("occupierMods", data);
			if(occMods != null) {
				occupierMods = new Dictionary<Faction, int>(occMods.Count);
				foreach(var kvp in occMods) {
					Faction occupierFaction = (Faction)System.Enum.Parse(typeof(Faction), kvp.Key);
					int occupierMod = System.Convert.ToInt32(kvp.Value);
					occupierMods.Add(occupierFaction, occupierMod);
				}
			}
		}
		
		/// <summary>
		/// A missing mod table or faction gives 0, so tiles without mods have no effect.
		/// </summary>
		public int GetAttackerMod(Faction faction) { return (attackerMods != null && attackerMods.ContainsKey(faction)) ? attackerMods[faction] : 0; }
		public int GetOccupierMod(Faction faction) { return (occupierMods != null && occupierMods.ContainsKey(faction)) ? occupierMods[faction] : 0; }
	}
	
	public class TerrainTileRule : TileRule
	{
		public BattlegroundsTerrain terrain;
		
		public TerrainTileRule(Dictionary<string, object> data) : base(data)
		{
			// Falls back to UNDEFINED when the "terrain" key is absent.
			terrain = DataAccessHelper.GetEnum<BattlegroundsTerrain>("terrain", data, BattlegroundsTerrain.UNDEFINED);
		}
	}
	
	public class SpecialTileRule : TileRule
	{
		public BattlegroundsSpecialTile special;
		public Dictionary<BattlegroundsWorldBuff, float> worldBuffs = new Dictionary<BattlegroundsWorldBuff, float>(1);
	
		public SpecialTileRule(Dictionary<string, object> data) : base(data)
		{
			// The tile kind is read from the "type" key and falls back to NONE.
			special = DataAccessHelper.GetEnum<BattlegroundsSpecialTile>("type", data, BattlegroundsSpecialTile.NONE);
			
			Dictionary<string, object> wBuffs = DataAccessHelper.GetObject<Dictionary<string, object>>("worldBuffs", data);
			foreach(var kvp in wBuffs) {
				BattlegroundsWorldBuff wbEnum = (BattlegroundsWorldBuff)System.Enum.Parse(typeof(BattlegroundsWorldBuff), kvp.Key);
				float perc = System.Convert.ToSingle(kvp.Value);
				worldBuffs.Add(wbEnum, perc);
			}
		}
		
		/// <summary>
		/// Returns 0 for a buff this tile does not grant.
		/// </summary>
		public float GetWorldBuff(BattlegroundsWorldBuff buff) { return (worldBuffs.ContainsKey(buff)) ? worldBuffs[buff] : 0f; }
	}
	
	/// <summary>
	/// Difficulty settings parsed from one dictionary: level modifiers, unlock requirements and
	/// points per star.
	/// </summary>
	public class DifficultyRating
	{
		public BattlegroundsDifficulty rating;
		public int minLevelMod;
		public int maxLevelMod;
		public int frenzyPointBonus;
		
		public int reqStrongholdLvl;
		public int reqMinBarracksLvl;
		public int reqBGRank;
		
		/// <summary>
		/// One slot for each star count from 0 to 3; all stay 0 unless exactly four values are
		/// given.
		/// </summary>
		private int[] mPointsPerStar = new int[4];

		public DifficultyRating(Dictionary<string, object> data)
		{
			rating = DataAccessHelper.GetEnum<BattlegroundsDifficulty>("rating", data);
			minLevelMod = DataAccessHelper.GetInt("minLevelMod", data);
			maxLevelMod = DataAccessHelper.GetInt("maxLevelMod", data);
			
			reqStrongholdLvl = DataAccessHelper.GetInt("reqStrongholdLvl", data, 0);
			reqMinBarracksLvl = DataAccessHelper.GetInt("reqMinBarracksLvl", data, 0);
			reqBGRank = DataAccessHelper.GetInt("reqRank", data, 0);
			
			frenzyPointBonus = DataAccessHelper.GetInt("frenzyPointBonus", data);
			
			IList<object> starPoints = DataAccessHelper.GetList("pointsPerStar", data);
			if(starPoints != null)
			{
				// A list of the wrong length is logged and ignored, leaving every star worth 0
				// points.
				if(starPoints.Count != 4) {
					Debug.LogError("Must have 4 values in pointsPerStar. Given: " + starPoints.Count);
				} else {
					for(int i = 0, imax = starPoints.Count; i < imax; ++i)
					{
						int points = System.Convert.ToInt32(starPoints[i]);
						mPointsPerStar[i] = points;
					}
				}
			}
		}
		
		public int GetPointsPerStar(int numStars)
		{
			// Only 0 to 3 stars are valid indexes into the four-slot array.
			if(numStars < 0 || numStars > 3) {
				Debug.LogError("Num stars must be between 0 and 3");
				return 0;
			}
			return mPointsPerStar[numStars];
		}
	}
	
	/// <summary>
	/// Base rewards per special tile, scaled linearly by battle level.
	/// </summary>
	public class BattleRewardRules
	{
		private Dictionary<BattlegroundsSpecialTile, ResourceList> baseRewards;
		
		/// <summary>
		/// The divisor in GetReward; it stays -1 when "numRewardTiers" is missing.
		/// </summary>
		private int numRewardLevels = -1;
		public BattleRewardRules(Dictionary<string, object> data)
		{
			numRewardLevels = DataAccessHelper.GetInt("numRewardTiers", data, -1);
			
			baseRewards = new Dictionary<BattlegroundsSpecialTile, ResourceList>(10);
			// Each currency name is looked up as a key in the entry; -1 marks an absent currency,
			// which is then left out of the list.
			ResourceCurrency[] currencies = (ResourceCurrency[])System.Enum.GetValues(typeof(ResourceCurrency));
			IList<object> baseRewardData = DataAccessHelper.GetList("baseRewards", data);
			for(int i = 0, imax = baseRewardData.Count; i < imax; ++i)
			{
				Dictionary<string, object> curData = baseRewardData[i] as Dictionary<string, object>;
				if(curData != null)
				{
					ResourceList baseReward = new ResourceList();
					for(int currentIndex = 0, maxIndex = currencies.Length; currentIndex < maxIndex; ++currentIndex)
					{
						ResourceCurrency curCur = currencies[currentIndex];
						string curCurName = curCur.ToString();
						int curCurVal = DataAccessHelper.GetInt(curCurName, curData, -1);
						if(curCurVal > -1) {
							baseReward[curCur] = curCurVal;
						}
					}
					
					// One ResourceList instance is shared by every tile type in the entry;
					// Dictionary.Add throws if a type appears in two entries.
					var types = DataAccessHelper.GetEnumList<BattlegroundsSpecialTile>("types", curData);
					for(int j = 0, jmax = types.Count; j < jmax; ++j) {
						baseRewards.Add(types[j], baseReward);
					}
				}
			}
		}
		
		/// <summary>
		/// Each currency is base / numRewardLevels * level, rounded up, e.g. base 100 over 20 tiers
		/// at level 3 gives 15, and base 10 gives 1.5, rounded up to 2.
		/// </summary>
		public ResourceList GetReward(BattlegroundsSpecialTile tile, int level)
		{
			// Levels outside 1 to 20 are logged and get an empty reward instead of a scaled one.
			if(level < 1 || level > 20) {
				Debug.LogError("Level out of range 1-20. Given: " + level);
				return new ResourceList();
			}
				
			ResourceList levelReward = new ResourceList();
			ResourceList tileRewards = null;
			if(baseRewards.TryGetValue(tile, out tileRewards))
			{
				ResourceCurrency[] currencies = (ResourceCurrency[])System.Enum.GetValues(typeof(ResourceCurrency));
				for(int i = 0, imax = currencies.Length; i < imax; ++i)
				{
					ResourceCurrency curCur = currencies[i];
					if(tileRewards.HasValue(curCur)) {
						float levelVal = ((float)tileRewards[curCur] / (float)numRewardLevels) * level;
						levelReward[curCur] = Mathf.CeilToInt(levelVal);
					}
				}
			}
			else {
				// A tile without base rewards also gets an empty list, which is logged but not
				// treated as an error.
				Debug.Log("No reward for tile: " + tile);
			}
			
			return levelReward;
		}
	}
	
	/// <summary>
	/// Stores every key of the "generalRules" section as a float; each property truncates its value
	/// to int, and a missing key logs an error and returns the property's own fallback.
	/// </summary>
	public class BattlegroundsGeneralRules
	{
		private Dictionary<string, float> generalRules = new Dictionary<string, float>(5);
		
		private const string ADJACENCY_MOD = "adjacentTileSupportMod";
		private const string FACTION_SWITCH_CRYSTAL_COST = "factionSwitchCrystalCost";
		private const string MIN_REALM_LOOTABLE_RESOURCE_PCT = "minRealmLootResourcePct";
		private const string MAX_REALM_LOOTABLE_RESOURCE_PCT = "maxRealmLootResourcePct";
		private const string BATTLEBOOST_CRYSTAL_COST = "battleBoostCrystalCost";
		private const string BATTLEBOOST_POINT_MULTIPLIER = "battleBoostPointMultipler";
		private const string BASE_VOTE_POINT_COST = "baseVotePointCost";

		public BattlegroundsGeneralRules(Dictionary<string, object> data)
		{
			foreach(var kvp in data) 
			{
				// Convert.ToSingle throws for a value that is not numeric, so one such entry stops
				// the whole section from loading.
				float val = System.Convert.ToSingle(kvp.Value);
				generalRules.Add(kvp.Key, val);
			}
		}
		
		public int AdjacentTileSupportMod
		{
			get {
				float mod = 0f;
				if(generalRules.TryGetValue(ADJACENCY_MOD, out mod)) {
					// A cast truncates toward zero, e.g. 2.9 becomes 2.
					return (int)mod;
				}
				else {
					Debug.LogError(ADJACENCY_MOD + " not in general rules.");
				}
				return 0;
			}
		}
		
		public int FactionSwitchCrystalCost
		{
			get {
				float cost = 0f;
				if(generalRules.TryGetValue(FACTION_SWITCH_CRYSTAL_COST, out cost)) {
					return (int)cost;
				}
				else {
					Debug.LogError(FACTION_SWITCH_CRYSTAL_COST + " not in general rules.");
				}
				return 0;
			}
		}
		
		public int MinRealmResourcePct
		{
			get {
				float minPct = 0f;
				if(generalRules.TryGetValue(MIN_REALM_LOOTABLE_RESOURCE_PCT, out minPct)) {
					return (int)minPct;
				}
				else {
					Debug.LogError(MIN_REALM_LOOTABLE_RESOURCE_PCT + " not in general rules.");
				}
				// The fallbacks differ by property: 10 here, 25 for the maximum, 10 for the boost
				// cost, 2 for the multiplier, 5 for the vote cost, 0 for the rest.
				return 10;
			}
		}
		
		public int MaxRealmResourcePct
		{
			get {
				float maxPct = 0f;
				if(generalRules.TryGetValue(MAX_REALM_LOOTABLE_RESOURCE_PCT, out maxPct)) {
					return (int)maxPct;
				}
				else {
					Debug.LogError(MAX_REALM_LOOTABLE_RESOURCE_PCT + " not in general rules.");
				}
				return 25;
			}
		}
		
		public int BattleBoostCrystalCost
		{
			get {
				float cost = 0f;
				if(generalRules.TryGetValue(BATTLEBOOST_CRYSTAL_COST, out cost)) {
					return (int)cost;
				}
				else {
					Debug.LogError(BATTLEBOOST_CRYSTAL_COST + " not in general rules.");
				}
				return 10;
			}
		}
		
		public int BattleBoostPointMultiplier
		{
			get {
				float mult = 0f;
				if(generalRules.TryGetValue(BATTLEBOOST_POINT_MULTIPLIER, out mult)) {
					return (int)mult;
				}
				else {
					Debug.LogError(BATTLEBOOST_POINT_MULTIPLIER + " not in general rules.");
				}
				return 2;
			}
		}
		
		public int BaseVotePointCost
		{
			get {
				float voteCost = 0f;
				if(generalRules.TryGetValue(BASE_VOTE_POINT_COST, out voteCost)) {
					return (int)voteCost;
				}
				else {
					Debug.LogError(BASE_VOTE_POINT_COST + " not in general rules.");
				}
				return 5;
			}
		}
	}
	
	/// <summary>
	/// Parses a compact map string: two digits for width, two for height, then one two-character
	/// code per location in row-major order.
	/// </summary>
	public class BattlegroundsMapRules
	{
		public const int WIDTH_LENGTH = 2;
		public const int HEIGHT_LENGTH = 2;
		
		private int regionsMapWidth;
		private int regionsMapHeight;
		
		private ELNERO_List<WorldMapLocation> locations;
		
		public BattlegroundsMapRules(Dictionary<string, object> data)
		{
			string regionData = DataAccessHelper.GetString("regionMapInfo", data);
			if(!string.IsNullOrEmpty(regionData))
			{
				// E.g. "0302" followed by twelve characters gives width 3, height 2 and six
				// locations.
				string widthData = regionData.Substring(0, WIDTH_LENGTH);
				if(!int.TryParse(widthData, out regionsMapWidth)) {
					Debug.LogError("Can't parse regions width. Given: " + widthData);
					// A parse failure returns early and leaves locations null.
					return;
				}
				string heightData = regionData.Substring(WIDTH_LENGTH, HEIGHT_LENGTH);
				if(!int.TryParse(heightData, out regionsMapHeight)) {
					Debug.LogError("Can't parse regions height. Given: " + heightData);
					return;
				}
			}
			
			// Used only as the list's starting capacity; the count of locations comes from the
			// string's length.
			int numRegions = regionsMapWidth * regionsMapHeight;
			locations = new ELNERO_List<WorldMapLocation>(numRegions);
			
			// Steps two characters at a time after the four-digit header, building one location
			// per pair.
			for(int i = WIDTH_LENGTH + HEIGHT_LENGTH, imax = regionData.Length; i < imax; i += 2)
			{
				string subString = regionData.Substring(i, 2);
				WorldMapLocation loc = new WorldMapLocation(subString);
				locations.Add(loc);
			}
		}

		public WorldMapLocation GetLocation(int x, int y)
		{
			// Out-of-range positions return a new default location, not null.
			if(x < 0 || x >= regionsMapWidth || y < 0 || y >= regionsMapHeight) {
				Debug.LogError(string.Format("Pos ({0},{1}) out of map range ({2},{3})", x, y, regionsMapWidth, regionsMapHeight));
				return new WorldMapLocation();
			}
			// Row-major index, e.g. width 3 and position (2, 1) gives 3 * 1 + 2 = 5.
			return locations[(regionsMapWidth * y) + x];
		}
	}
	#endregion
}
