/*
 * Holds battlegrounds state parsed from server data and answers queries over it. The two
 * leaderboard entry types read their fields from key/value dictionaries, with fallback values for
 * some keys. BattlegroundsInstance.LoadDataFromRequest feeds a response through the Load methods
 * in turn, replacing each list or dictionary only when its section is present, and
 * ConnectBattleHistory then links the two sides of each battle across factions. The lookup methods
 * search the active event battles before the regular combat list, and the ranking and tile-change
 * methods read the per-faction data that LoadFactionData fills.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;

using GarleVel.Utils;

namespace GameData
{
    public class BattlegroundsEventLeaderboardEntry
	{
		public string realmId;
		public int rank;
		public int level;
		public int score;
		public Faction faction;
		public string nationality;
		public string playerId;
		public string playerName;
		public string realmName;
        public string guildName;
		public string guildIcon;

        /// <summary>
        /// Server dictionary keys; the entry types below share lvl, gn and gi, so check both
        /// classes before changing one.
        /// </summary>
        const string REALM_ID = "realmId";
        const string RANK = "rank";
        const string PLAYER_LEVEL = "lvl";
        const string SCORE = "score";
        const string FACTION = "faction";
        const string NATIONALITY = "nationality";
        const string PLAYER_ID = "playerId";
        const string PLAYER_NAME = "playerName";
        const string REALM_NAME = "realmName";
        const string GUILD_NAME = "gn";
        const string GUILD_ICON = "gi";

        public BattlegroundsEventLeaderboardEntry() {}

        /// <summary>
        /// Level and score are read with a default of -1, nationality with "--" and the guild
        /// fields with null.
        /// </summary>
        public BattlegroundsEventLeaderboardEntry(IDictionary<string, object> data)
		{
            realmId = DataAccessHelper.GetString(REALM_ID, data);
            rank = DataAccessHelper.GetInt(RANK, data);
			level = DataAccessHelper.GetInt(PLAYER_LEVEL, data, -1);
            score = DataAccessHelper.GetInt(SCORE, data, -1);
			faction = DataAccessHelper.GetEnum<Faction>(FACTION, data);
            nationality = DataAccessHelper.GetString(NATIONALITY, data, "--");
            playerId = DataAccessHelper.GetString(PLAYER_ID, data);
            playerName = DataAccessHelper.GetString(PLAYER_NAME, data).StripNewLines();
            realmName = DataAccessHelper.GetString(REALM_NAME, data).StripNewLines();
			guildName = DataAccessHelper.GetString(GUILD_NAME, data, null);
			guildIcon = DataAccessHelper.GetString(GUILD_ICON, data, null);
		}
	}

    public class BattlegroundsLeaderboardEntry
    {
        public string realmId;
        public int points;
        public Faction faction;
        public string nationality;
        public string playerId;
        public string playerName;
        public int playerLevel;
        public int bgAttackStars;
        public int bgDefenseStars;
        public int bgTotalStars;
        public string guildName;
        public string guildIcon;

        const string REALM_ID = "realmId";
        const string POINTS = "bgp";
        const string FACTION = "faction";
        const string NATIONALITY = "nationality";
        const string PLAYER_ID = "playerId";
        const string PLAYER_NAME = "playerName";
        const string PLAYER_LEVEL = "lvl";
        const string BG_ATTACK_STARS = "bas";
        const string BG_DEFENSE_STARS = "bds";
        /// <summary>
        /// The "score" key fills bgTotalStars here, while the event entry reads the same key into
        /// score.
        /// </summary>
        const string BG_TOTAL_STARS = "score";
        const string GUILD_NAME = "gn";
        const string GUILD_ICON = "gi";

        public BattlegroundsLeaderboardEntry() { }

        public BattlegroundsLeaderboardEntry(IDictionary<string, object> data)
        {
            realmId = DataAccessHelper.GetString(REALM_ID, data);
            points = DataAccessHelper.GetInt(POINTS, data);
            faction = DataAccessHelper.GetEnum<Faction>(FACTION, data);
            nationality = DataAccessHelper.GetString(NATIONALITY, data, "--");
            playerId = DataAccessHelper.GetString(PLAYER_ID, data);
            playerName = DataAccessHelper.GetString(PLAYER_NAME, data).StripNewLines();
            playerLevel = DataAccessHelper.GetInt(PLAYER_LEVEL, data, -1);
            // Attack and defence stars are read with a default of 0, while total stars use GetInt
            // without an explicit default.
            bgAttackStars = DataAccessHelper.GetInt(BG_ATTACK_STARS, data, 0);
            bgDefenseStars = DataAccessHelper.GetInt(BG_DEFENSE_STARS, data, 0);
            bgTotalStars = DataAccessHelper.GetInt(BG_TOTAL_STARS, data);
            guildName = DataAccessHelper.GetString(GUILD_NAME, data, null);
            guildIcon = DataAccessHelper.GetString(GUILD_ICON, data, null);
        }
    }

	/// <summary>
	/// State for one battlegrounds snapshot; its public fields are replaced section by section by
	/// the Load methods, and the lookups below read them.
	/// </summary>
	public class BattlegroundsInstance
	{
        /// <summary>
        /// Expiry times keyed as in the server data and converted to local time; the map is built
        /// from this dictionary.
        /// </summary>
        public Dictionary<string, DateTime> resourceExpiry = new Dictionary<string, DateTime>();
		public BattlegroundsMapInstance map;
		public ELNERO_List<BattlegroundsCombatData> combat = new ELNERO_List<BattlegroundsCombatData>();
		public ELNERO_List<BattlegroundsVotingData> voting = new ELNERO_List<BattlegroundsVotingData>();
		public Dictionary<Faction, BattlegroundsFactionData> factions = new Dictionary<Faction, BattlegroundsFactionData>();
		public ELNERO_List<BattlegroundsPlayerCombatData> playerCombat = new ELNERO_List<BattlegroundsPlayerCombatData>();
		public ELNERO_List<BattlegroundsPlayerVotingData> playerVoting = new ELNERO_List<BattlegroundsPlayerVotingData>();
		public BattlegroundsEventData activeEvent;
		public BattlegroundsEventData prevEvent;
		public Dictionary<string, object> tileMetaData = new Dictionary<string, object>();
        
		public BattlegroundsInstance()
		{
		}

		public BattlegroundsInstance(string mapData)
		{
			map = new BattlegroundsMapInstance(mapData);
		}

        public bool LoadDataFromRequest(BattlegroundsDataRequest request)
        {
            // Returns false without touching any field when the response is missing or
            // unsuccessful.
            bool success = request.response != null && request.response.success;
            if (success)
            {
                BattlegroundsDataEventArgs resp = request.response;

                // Rules go into the shared BattlegroundsRules singleton, not onto this instance.
                LoadRules(resp.rulesData);

                // tileMetaData is taken as given, and resourceExpiry is refreshed before the map
                // is built because the map constructor receives both.
                tileMetaData = resp.tileMetaData;
                LoadResourceExpiry(resp.resourceExpiry);

                // Without map data the previous map is kept, even though the expiry and metadata
                // fields were just reloaded.
                if (resp.bgMap != null)
                {
                    map = new BattlegroundsMapInstance(resp.bgMap, resourceExpiry, tileMetaData);
                }

                LoadBattleData(resp.combatData);
                LoadVotingData(resp.votingData);
                LoadFactionData(resp.factionData);
                LoadPlayerData(resp.playerInstanceData);
                // Unlike the other sections, the event fields are set to null when the response
                // lacks them, because LoadEventData returns null.
                activeEvent = LoadEventData(resp.activeEventData);
                prevEvent = LoadEventData(resp.prevEventData);
            }

            return success;
        }

        public void LoadResourceExpiry(Dictionary<string, object> expiryData)
        {
            if (expiryData != null)
            {
                // Cleared only when new data is present, so a null argument keeps the old times.
                resourceExpiry.Clear();

                foreach(KeyValuePair<string, object> item in expiryData)
                {
                    // Each value is read as a numeric server timestamp and converted through
                    // ServerTime to local time.
                    long serverTime = Convert.ToInt64(item.Value);
                    DateTime localTime = ServerTime.ServerTimeToLocalTime(serverTime);
                    resourceExpiry.Add(item.Key, localTime);
                }
            }
        }

		public void LoadBattleData(IList<object> combatDataBlocks)
		{
			if (combatDataBlocks != null)
			{
				// Cleared only when blocks are present, so a null argument keeps the previous
				// combat list.
				combat.Clear();

				for (int i = 0, iMax = combatDataBlocks.Count; i < iMax; i++)
				{
					Dictionary<string, object> combatData = combatDataBlocks[i] as Dictionary<string, object>;
					BattlegroundsCombatData newCombat = new BattlegroundsCombatData(combatData);
					combat.Add(newCombat);
				}
			}
		}

        public void LoadVotingData(IList<object> votingBlocks)
        {
			if (votingBlocks != null)
			{
                voting.Clear();

				for (int i = 0, iMax = votingBlocks.Count; i < iMax; i++)
				{
					Dictionary<string, object> votingData = votingBlocks[i] as Dictionary<string, object>;

                    // Status and faction are read before constructing, so unwanted entries are
                    // never built.
                    BattlegroundsSlotData.SlotStatus status = DataAccessHelper.GetEnum<BattlegroundsSlotData.SlotStatus>("status", votingData);
                    Faction faction = DataAccessHelper.GetEnum<Faction>("faction", votingData);
					// Only votes for the account's own faction that are not COMPLETE are kept, so
					// after a load voting holds no other faction's or finished votes.
					if(status != BattlegroundsSlotData.SlotStatus.COMPLETE && faction == PlayerDataManager.Instance.GetAccount().bgFaction)
					{
						BattlegroundsVotingData newVoting = new BattlegroundsVotingData(votingData);
						voting.Add(newVoting);
					}
					else
					{
						Debug.LogWarningFormat("Ignorning voting data for {0}, {1}. Not my faction and/or completed!", faction, status);
					}
				}
			}
        }

        public DateTime GetMostRecentCombatOrVotingResolutionTime()
        {
            // Returns the latest resolution time strictly before now across combat and voting, or
            // DateTime.MinValue when none qualifies; future times are ignored. Example: times
            // 09:00 and 11:00 checked at 10:00 give 09:00.
            DateTime val = DateTime.MinValue;
            DateTime time = DateTime.UtcNow;
            for (int i = 0, iMax = combat.Count; i < iMax; i++)
            {
                if (combat[i].ResolutionTime < time && combat[i].ResolutionTime > val) val = combat[i].ResolutionTime;
            }

            for (int i = 0, iMax = voting.Count; i < iMax; i++)
            {
                if (voting[i].ResolutionTime < time && voting[i].ResolutionTime > val) val = voting[i].ResolutionTime;
            }

            return val;
        }

        public DateTime GetMostRecentCombatOrVotingExpiryTime()
        {
            // Same scan as the resolution method, over ExpiryTime instead.
            DateTime val = DateTime.MinValue;
            DateTime time = DateTime.UtcNow;
            for (int i = 0, iMax = combat.Count; i < iMax; i++)
            {
                if (combat[i].ExpiryTime < time && combat[i].ExpiryTime > val) val = combat[i].ExpiryTime;
            }

            for (int i = 0, iMax = voting.Count; i < iMax; i++)
            {
                if (voting[i].ExpiryTime < time && voting[i].ExpiryTime > val) val = voting[i].ExpiryTime;
            }

            return val;
        }

		public void LoadFactionData(IList<object> factionBlocks)
		{
			if (factionBlocks != null)
			{
				// Dictionary.Add throws on a repeated key, so each block in one response must
				// carry a distinct faction.
				factions.Clear();

				for (int i = 0, iMax = factionBlocks.Count; i < iMax; i++)
				{
					Dictionary<string, object> factionData = factionBlocks[i] as Dictionary<string, object>;
					BattlegroundsFactionData newFaction = new BattlegroundsFactionData(factionData);
					factions.Add(newFaction.Faction, newFaction);
				}

				// Linking runs only after every faction is loaded, because the two sides of a
				// battle sit in different factions.
				ConnectBattleHistory();
			}
		}

		void ConnectBattleHistory()
		{
			// Gathers every faction's history so that entries sharing an Instance id can be
			// paired.
			ELNERO_List<BattlegroundsBattleHistory> allHistory = new ELNERO_List<BattlegroundsBattleHistory>();
			foreach(var kv in factions)
			{
				allHistory.AddRange(kv.Value.BattleHistory);
			}

            // Capacity is half the entries, since an unmatched entry holds a slot only until its
            // partner arrives.
            Dictionary<string, BattlegroundsBattleHistory> sharedInstances = new Dictionary<string, BattlegroundsBattleHistory>(allHistory.Count / 2);
            
            for(int i = 0, iMax = allHistory.Count; i < iMax; i++)
            {
                BattlegroundsBattleHistory item = allHistory[i];
                BattlegroundsBattleHistory connectedHistory;
                
                // The second entry with a given Instance links both ways and frees the key, so a
                // third entry with that id would start a new pair. Example: entry A from humans
                // and entry B from dwarves with the same Instance give A.OtherBattle = B and
                // B.OtherBattle = A.
                if (sharedInstances.TryGetValue(item.Instance, out connectedHistory))
                {
                    item.OtherBattle = connectedHistory;
                    connectedHistory.OtherBattle = item;
                    sharedInstances.Remove(item.Instance);
                }
                else
                {
                    sharedInstances.Add(item.Instance, item);
                }
            }
		}

        public void LoadRules(Dictionary<string, object> rules)
        {
            if (rules != null)
            {
                Singleton<BattlegroundsRules>.Instance.Initialize(rules);
            }
        }

		public void LoadPlayerData(Dictionary<string, object> playerData)
		{
			if(playerData != null)
			{
				// Both player lists are cleared whenever playerData is present, so a missing
				// "battles" or "votes" list leaves that list empty.
				playerCombat.Clear();

				IList<object> battleBlocks = DataAccessHelper.GetList("battles", playerData);
				if(battleBlocks != null)
				{
					for (int i = 0, iMax = battleBlocks.Count; i < iMax; i++)
					{
						Dictionary<string, object> battleData = battleBlocks[i] as Dictionary<string, object>;
						BattlegroundsPlayerCombatData newBattle = new BattlegroundsPlayerCombatData(battleData);
						playerCombat.Add(newBattle);
					}
				}

				playerVoting.Clear();
				IList<object> voteBlocks = DataAccessHelper.GetList("votes", playerData);

				if(voteBlocks != null)
				{
					for (int i = 0, iMax = voteBlocks.Count; i < iMax; i++)
					{
						Dictionary<string, object> voteData = voteBlocks[i] as Dictionary<string, object>;
						BattlegroundsPlayerVotingData newVoting = new BattlegroundsPlayerVotingData(voteData);
						playerVoting.Add(newVoting);
					}
				}
			}
		}

		/// <summary>
		/// Returns null for absent data, which LoadDataFromRequest stores directly.
		/// </summary>
		public BattlegroundsEventData LoadEventData(Dictionary<string, object> eventData)
		{
			if (eventData != null)
			{
				return new BattlegroundsEventData(eventData);
			}

			return null;
		}

		public BattlegroundsCombatData GetEventDataByTile(BattlegroundsTileInstance tile)
		{
			if (tile == null)
			{
				return null;
			}
			// else

			if (activeEvent == null)
			{
				return null;
			}
			// else 

			ELNERO_List<BattlegroundsCombatData> eventsForTile = activeEvent.ActiveBattles.FindAll(
				delegate(BattlegroundsCombatData b) {
					// The object cast makes == compare references, so only the exact tile instance
					// matches; the first match found is returned.
					return (object)b.TileInstance == tile;
				}
			);

			if (eventsForTile.Count > 0)
			{
				return eventsForTile[0];
			}
			// else

			return null;
		}

		public BattlegroundsPlayerCombatData GetPlayerCombatDataByInstanceId(string instanceId)
		{
			return playerCombat.Find(delegate(BattlegroundsPlayerCombatData v) {
				return v.ID == instanceId;
			});
		}

		public BattlegroundsVotingData GetVotingByInstanceId(string instanceId)
		{
			return voting.Find(delegate(BattlegroundsVotingData v) {
				return v.ID == instanceId;
			});
		}

		public BattlegroundsVotingData GetVotingByTile(BattlegroundsTileInstance tile, Faction faction)
		{
			return voting.Find( delegate(BattlegroundsVotingData v) {
                // Only votes still in progress or resolving count, and only for the given faction
                // and tile.
                return (v.Status == BattlegroundsSlotData.SlotStatus.IN_PROGRESS || v.Status == BattlegroundsSlotData.SlotStatus.RESOLVING)  && 
                       v.Faction == faction && v.IsTileVoting(tile);
			});

		}

        public ELNERO_List<BattlegroundsVotingData> GetVotingByTileForAnyFaction(BattlegroundsTileInstance tile)
        {
            // Same status filter as GetVotingByTile without the faction check; after
            // LoadVotingData, voting holds only the player's faction.
            return voting.FindAll(delegate (BattlegroundsVotingData v) {
                return (v.Status == BattlegroundsSlotData.SlotStatus.IN_PROGRESS || v.Status == BattlegroundsSlotData.SlotStatus.RESOLVING) &&
                       v.IsTileVoting(tile);
            });

        }

        public int GetFactionWinPercentage(BattlegroundsTileInstance tile, Faction faction)
        {
            // -1 means neither combat nor an open vote exists for the tile; combat data is checked
            // first and wins over voting.
            int winPercentage = -1;
            BattlegroundsCombatData combatData = GetCombatByTile(tile);
            if (combatData != null)
            {
                winPercentage = combatData.GetFactionWinPercentage(faction);
            }
            else
            {
                BattlegroundsVotingData votingData = GetVotingByTile(tile, faction);
                if (votingData != null)
                {
                    winPercentage = votingData.WinPercentageAtTile(tile);
                }
            }

            return winPercentage;
        }

        public BattlegroundsCombatData GetCombatByInstanceId(string instanceId)
        {
            BattlegroundsCombatData combatData = null;
            // Active event battles are searched first, so an ID present in both places resolves to
            // the event copy.
            if (activeEvent != null && activeEvent.ActiveBattles != null)
            {
                combatData = activeEvent.ActiveBattles.Find(delegate (BattlegroundsCombatData c) {
                    return c.ID == instanceId;
                });
            }

            if(combatData == null)
            {
                combatData = combat.Find(delegate (BattlegroundsCombatData c) {
                    return c.ID == instanceId;
                });
            }

            return combatData;
        }

		public BattlegroundsCombatData GetCombatByTile(BattlegroundsTileInstance tile)
		{
            // Same priority as GetCombatByInstanceId, but tiles are matched by tile.id and only
            // in-progress or resolving battles count.
            if (activeEvent != null && activeEvent.ActiveBattles != null)
            {
                var val = activeEvent.ActiveBattles.Find(delegate(BattlegroundsCombatData c) {
                    return (c.Status == BattlegroundsSlotData.SlotStatus.IN_PROGRESS || c.Status == BattlegroundsSlotData.SlotStatus.RESOLVING) &&
                           c.Tile == tile.id;
                }); 

                if(val != null)
                {
                    return val;
                }
            }

            return combat.Find(delegate(BattlegroundsCombatData c) {
                return (c.Status == BattlegroundsSlotData.SlotStatus.IN_PROGRESS || c.Status == BattlegroundsSlotData.SlotStatus.RESOLVING) && 
                       c.Tile == tile.id;
			});

		}

		/// <summary>
		/// Replacement goes into whichever list holds the battle: the regular combat list, or the
		/// active event battles when the id was found there.
		/// </summary>
		public bool UpdateCombat( BattlegroundsCombatData newInstance )
		{
			// The found object is located by reference with IndexOf; if it is not in combat, it
			// came from the active event battles, the only other list the lookup searched. Returns
			// false when no battle has the ID, leaving both lists unchanged.
			BattlegroundsCombatData instance = GetCombatByInstanceId(newInstance.ID);

			if (instance != null)
			{
				int indx = combat.IndexOf(instance);
				if (indx >= 0)
				{
					combat[indx] = newInstance;
				}
				else
				{
					indx = activeEvent.ActiveBattles.IndexOf(instance);
					activeEvent.ActiveBattles[indx] = newInstance;
				}

				return true;
			}
			// else

			return false;
		}

        public List<Tuple<Faction, int>> TilesPerFaction(bool includeOrcs)
        {
            Faction[] factions;

            if (includeOrcs)
            {
                // ORCS is included only on request; FactionRank asks without it.
                factions = new Faction[] { Faction.DWARVES, Faction.HUMANS, Faction.ORCS, Faction.TEGU };
            }
            else
            {
                factions = new Faction[] { Faction.DWARVES, Faction.HUMANS, Faction.TEGU };
            }

            List<Tuple<Faction, int>> fTiles = new List<Tuple<Faction, int>>(factions.Length);

            for (int i = 0, iMax = factions.Length; i < iMax; i++)
            {
                Faction f = factions[i];
                // Each listed faction must be a key in factions, or the indexer throws
                // KeyNotFoundException.
                fTiles.Add(new Tuple<Faction, int>(f, this.factions[f].GetStat("tiles")));
            }

            // Sorted ascending by tile count; List.Sort is not stable, so factions with equal
            // counts may come out in either order.
            fTiles.Sort(delegate (Tuple<Faction, int> t1, Tuple<Faction, int> t2) {
                return t1.Second.CompareTo(t2.Second);
            });

            return fTiles;
        }

        public int FactionRank(Faction faction, out int numTiles)
        {
            // Reversed to descending, so rank 1 has the most tiles. Example: dwarves 12, tegu 20
            // and humans 30 give humans rank 1, tegu rank 2 with numTiles 20, and dwarves rank 3.
            List<Tuple<Faction, int>> tilesPer = TilesPerFaction(false);

            tilesPer.Reverse();
            for (int i = 0, iMax = tilesPer.Count; i < iMax; i++)
            {
                Tuple<Faction, int> tiles = tilesPer[i];

                if (tiles.First == faction)
                {
                    numTiles = tiles.Second;
                    return i + 1;
                }
            }

            // A faction outside the three ranked ones, such as ORCS, gets rank 0 and 0 tiles.
            numTiles = 0;
            return 0;
        }

        public int FactionRank(Faction faction)
        {
            int numTiles;
            return FactionRank(faction, out numTiles);
        }

        public ELNERO_List<BattlegroundsTileChange> TileChanges(DateTime since)
        {
            ELNERO_List<BattlegroundsTileChange> changes = new ELNERO_List<BattlegroundsTileChange>(50, 10);
            
            HashSet<BattlegroundsBattleHistory> tilesChecked = new HashSet<BattlegroundsBattleHistory>();
            ELNERO_List<BattlegroundsBattleHistory> tileChangeCandidates = new ELNERO_List<BattlegroundsBattleHistory>();

            // Candidates come from every faction, so both sides of one battle can appear in the
            // list.
            var kv = factions.GetEnumerator();
            while(kv.MoveNext())
            {
                tileChangeCandidates.AddRange(kv.Current.Value.GetAllBattlesWhereTilesChangeHands(since));
            }

            for (int i = 0, iMax = tileChangeCandidates.Count; i < iMax; i++)
            {
                BattlegroundsBattleHistory mainInstance = tileChangeCandidates[i];

                // Unpaired entries are skipped because the owners are read from both sides of the
                // pair.
                if(mainInstance.OtherBattle == null)
                {
                    continue;
                }
                // else

                Faction newOwner;
                Faction prevOwner;
                BattlegroundsBattleHistory changeInstance;
                
                
                // Only an attack win or a defend loss counts. For an attack win, changeInstance is
                // this entry; for a defend loss, it is the paired entry. An attack win and its
                // paired defend loss therefore map to the same object, and tilesChecked records
                // that change once.
                if(mainInstance.Type == BattlegroundsBattleHistory.CombatType.ATTACK && mainInstance.Result == BattlegroundsBattleHistory.CombatResult.WIN)
                {
                    newOwner = mainInstance.OtherBattle.Faction;
                    prevOwner = mainInstance.Faction;
                    changeInstance = mainInstance;
                }
                else if (mainInstance.Type == BattlegroundsBattleHistory.CombatType.DEFEND && mainInstance.Result == BattlegroundsBattleHistory.CombatResult.LOSS)
                {
                    newOwner = mainInstance.Faction;
                    prevOwner = mainInstance.OtherBattle.Faction;
                    changeInstance = mainInstance.OtherBattle;
                }
                else
                {
                    continue;
                }

                if(tilesChecked.Contains(changeInstance))
                {
                    continue;
                }
                // else

                tilesChecked.Add(changeInstance);

                // Tile and timestamp come from the entry being scanned, whichever side it is.
                BattlegroundsTileChange newChange = new BattlegroundsTileChange(mainInstance.Tile, newOwner, prevOwner, mainInstance.TimeStamp);
                changes.Add(newChange);
            }

            // The order follows BattlegroundsTileChange's own comparison.
            changes.Sort();

            return changes;
        }

        public ELNERO_List<BattlegroundsTileChange> FAKE_TileChanges(DateTime since, int minutesPerStep = 20)
        {
            // Works on a copy rebuilt from the map's encoding, so the owner changes below leave
            // map untouched.
            BattlegroundsMapInstance tempMap = new BattlegroundsMapInstance(map.Encode());

            TimeSpan test = DateTime.UtcNow - since;
            // One change per minutesPerStep elapsed, clamped to 0..replayMaxReplays. Example:
            // since set 95 minutes ago with 20-minute steps gives 4.
            int numBreaks = (int)(test.TotalMinutes / minutesPerStep);
            numBreaks = Mathf.Clamp(numBreaks, 0, Singleton<Tweakables>.Instance.Battlegrounds.replayMaxReplays);
            ELNERO_List<BattlegroundsTileChange> tileBreaks = new ELNERO_List<BattlegroundsTileChange>(numBreaks);

            Faction[] switchTiles = new Faction[] { Faction.DWARVES, Faction.HUMANS, Faction.TEGU };

            int mapWidth = tempMap.mapWidth;
            int mapHeight = tempMap.mapHeight;

            AxialHexCoord coordTmp;
            int x, y;
            y = 0;
            int q = 0;
            int r = 0;
            
            for (int i = 0; i < numBreaks; i++)
            {
                // Unity's integer Random.Range excludes its max, so x lies in 0..mapWidth-2 and y
                // in 0..mapHeight-2.
                x = UnityEngine.Random.Range(0, mapWidth - 1);
                y = UnityEngine.Random.Range(0, mapHeight - 1);

                q = x;
                // Converts column and row to axial coordinates with integer division. Example: x 3
                // and y 2 give q 3 and r = -2 - 1 = -3.
                r = - y - q / 2;
                coordTmp = new AxialHexCoord(q, r);
                
                BattlegroundsTileInstance b = tempMap.GetTile(coordTmp);
                // Unplayable, unowned and orc tiles are redrawn by repeating the step, so the loop
                // runs until enough owned tiles have been picked.
                if(b.IsTerrain(BattlegroundsTerrain.UNPLAYABLE) || b.owner == Faction.NONE || b.owner == Faction.ORCS)
                {
                    i--;
                    continue;
                }
                // else

                Faction initFaction = b.owner;
                Faction newFaction = Faction.ORCS;
                // Redraws until the new owner differs from the tile's current owner.
                while (newFaction == initFaction)
                {
                    newFaction = switchTiles[UnityEngine.Random.Range(0, switchTiles.Length - 1)];
                }

                // Step i is stamped i steps back from now; for example, i 2 with 20-minute steps
                // is 40 minutes ago.
                DateTime time = DateTime.UtcNow.AddMinutes(i * -minutesPerStep);

                BattlegroundsTileChange change = new BattlegroundsTileChange(b.id, newFaction, initFaction, time);
                tileBreaks.Add(change);

                // Applied to the copy so that later steps see the new owner.
                b.owner = newFaction;
            }

            tileBreaks.Sort();

            return tileBreaks;
        }

        public IList<BattlegroundsBattleHistory> GetBattleHistory(Faction faction)
        {
            BattlegroundsFactionData factionData = null;
            IList<BattlegroundsBattleHistory> historyData = null;
            // Falls back to BattlegroundsFactionData.EmptyHistory when the faction is missing or
            // its history is null.
            if (factions.TryGetValue(faction, out factionData))
            {
                historyData = factionData.BattleHistory;
            }

            if(historyData == null)
            {
                historyData = BattlegroundsFactionData.EmptyHistory;
            }

            return historyData;
        }

        public Dictionary<Faction, Tuple<int, int>> GetTilesControlledAndChanged(DateTime since)
        {
            
            // Covers humans, tegu and dwarves only; each value pairs tiles controlled with the
            // summed tile change since the given time.
            Dictionary<Faction, Tuple<int, int>> data = new Dictionary<Faction, Tuple<int, int>>(3);

            int change = 0;
            int control = 0;
            GetFactionControlAndChange(Faction.HUMANS, since, out control, out change);
            data.Add(Faction.HUMANS, new Tuple<int, int>(control, change));
            
            GetFactionControlAndChange(Faction.TEGU, since, out control, out change);
            data.Add(Faction.TEGU, new Tuple<int, int>(control, change));

            GetFactionControlAndChange(Faction.DWARVES, since, out control, out change);
            data.Add(Faction.DWARVES, new Tuple<int, int>(control, change));

            return data;
        }

        void GetFactionControlAndChange(Faction faction, DateTime since, out int control, out int change)
        {
            // The faction must be a key in factions, or the indexer throws KeyNotFoundException.
            var tileChanges = factions[faction].GetAllBattlesWhereTilesChangeHands(since);
            // control is the faction's current tiles stat, and change sums TileChange over its
            // battles since the given time; for example, values 1, -1 and 1 give 1.
            control = factions[faction].GetStat("tiles");
            change = 0;
            for (int i = 0; i < tileChanges.Count; i++)
            {
                change += tileChanges[i].TileChange;
            }
        }
    }
}
