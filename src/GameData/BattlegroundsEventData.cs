/*
 * Turns server dictionaries for a battlegrounds event into model objects: the event with its
 * schedule, reward tiers, world and faction stats and battle lists; each battle's standings and
 * win conditions; per-player combat results; and each faction's stats, buffs, action slots and
 * battle history. All parsing happens in constructors, which read short keys through
 * DataAccessHelper and fall back to defaults such as -1 or 0 when a key is absent. Tile instances
 * are looked up lazily from PlayerDataManager's battlegrounds map on first access. Several helpers
 * read the player's account faction to decide which side attacks, defends or is targeted. Battle
 * history records answer winner, attacker and defender questions in pairs once OtherBattle links
 * the opposing side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameData
{
	/// <summary>
	/// Holds one player's result in a single combat, parsed from abbreviated keys; only Status and
	/// EventType can be changed after construction.
	/// </summary>
	public class BattlegroundsPlayerCombatData
	{
		private string id;
		private string tileId;
		private BattlegroundsSlotData.SlotStatus status;
		private BattlegroundsEventType eventType;
		private int attackerWinPct;
		private int points;
		private int wins;
		private int losses;
		private int rewardBucket;
		private int rewardGold;
		private int rewardIronite;
		private int rewardCrystals;
		private int votesEarned;
		private DateTime start;

		public BattlegroundsPlayerCombatData(Dictionary<string, object> data)
		{
			this.id = GarleVel.Utils.DataAccessHelper.GetString("id", data, string.Empty);
			this.tileId = GarleVel.Utils.DataAccessHelper.GetString("t", data, string.Empty);
			this.status = GarleVel.Utils.DataAccessHelper.GetEnum<BattlegroundsSlotData.SlotStatus>("sts", data, BattlegroundsSlotData.SlotStatus.UNDEFINED);
			this.points = GarleVel.Utils.DataAccessHelper.GetInt("p", data, 0);
			this.wins = GarleVel.Utils.DataAccessHelper.GetInt("w", data, 0);
			this.losses = GarleVel.Utils.DataAccessHelper.GetInt("l", data, 0);
			// Reward fields default to -1 when absent, except ironite which defaults to 0;
			// HasReward tests for values above zero, so both defaults read as no reward.
			this.rewardBucket = GarleVel.Utils.DataAccessHelper.GetInt("rB", data, -1);
			this.rewardGold = GarleVel.Utils.DataAccessHelper.GetInt("rG", data, -1);
			this.rewardIronite = GarleVel.Utils.DataAccessHelper.GetInt("rI", data, 0);
			this.rewardCrystals = GarleVel.Utils.DataAccessHelper.GetInt("rC", data, -1);
			this.votesEarned = GarleVel.Utils.DataAccessHelper.GetInt("vTot", data, -1);
			// The server timestamp is converted to local time; a missing ts passes 0 to the
			// conversion.
			this.start = ServerTime.ServerTimeToLocalTime(GarleVel.Utils.DataAccessHelper.GetLong("ts", data, 0L));
			this.eventType = GarleVel.Utils.DataAccessHelper.GetEnum<BattlegroundsEventType>("evT", data, BattlegroundsEventType.NONE);
			this.attackerWinPct = GarleVel.Utils.DataAccessHelper.GetInt("awPct", data, 0);
		}

		public string ID
		{
			get
			{
				return this.id;
			}
		}

		public string TileID
		{
			get
			{
				return this.tileId;
			}
		}

		public BattlegroundsSlotData.SlotStatus Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}

		public BattlegroundsEventType EventType
		{
			get
			{
				return this.eventType;
			}
			set
			{
				this.eventType = value;
			}
		}

		public int AttackerWinPercent
		{
			get
			{
				return this.attackerWinPct;
			}
		}

		public int Points
		{
			get
			{
				return this.points;
			}
		}

		public int Wins
		{
			get
			{
				return this.wins;
			}
		}

		public int Losses
		{
			get
			{
				return this.losses;
			}
		}

		public int RewardBucket
		{
			get
			{
				return this.rewardBucket;
			}
		}

		public int RewardGold
		{
			get
			{
				return this.rewardGold;
			}
		}

		public int RewardIronite
		{
			get
			{
				return this.rewardIronite;
			}
		}

		public int RewardCrystals
		{
			get
			{
				return this.rewardCrystals;
			}
		}

		public int VotesEarned
		{
			get
			{
				return this.votesEarned;
			}
		}

		public DateTime StartTime
		{
			get
			{
				return this.start;
			}
		}

		public bool HasReward
		{
			get
			{
				// Only gold, ironite and crystals count, while rewardBucket and votesEarned are
				// ignored. Example: rG 0, rI 5, rC -1 gives true because ironite is positive.
				return this.rewardGold > 0 || this.rewardIronite > 0 || this.rewardCrystals > 0;
			}
		}

		public bool HasUnclaimedReward
		{
			get
			{
				// True while the slot is not CLAIMED and a positive reward exists; setting Status
				// to CLAIMED makes this false without touching the reward values.
				return this.status != BattlegroundsSlotData.SlotStatus.CLAIMED && this.HasReward;
			}
		}
	}

	/// <summary>
	/// Win requirement for one faction in a combat; percentToWin is -1 when the server omits
	/// pctToWin.
	/// </summary>
	public class BattlegroundsCombatFactionWinCondition
	{
		private int percentToWin;
		private Dictionary<string, string> combatBuffs = new Dictionary<string, string>(2);

		public BattlegroundsCombatFactionWinCondition(Dictionary<string, object> data)
		{
			this.percentToWin = GarleVel.Utils.DataAccessHelper.GetInt("pctToWin", data, -1);
			IList<object> list = GarleVel.Utils.DataAccessHelper.GetList("combatBuffs", data);
			if (list != null)
			{
			}
		}

		public int PercentToWin
		{
			get
			{
				return this.percentToWin;
			}
		}

		public Dictionary<string, string> CombatBuffs
		{
			get
			{
				return this.combatBuffs;
			}
		}
	}

	/// <summary>
	/// A combat on one tile, extending the slot data that supplies Status, ResolutionTime and
	/// ExpiryTime.
	/// </summary>
	public class BattlegroundsCombatData : BattlegroundsSlotData
	{
		private string tile;
		private BattlegroundsTileInstance tileInstance;
		private IList<Faction> factions;
		private ELNERO_List<BattlegroundsCombatFactionData> factionStandings = new ELNERO_List<BattlegroundsCombatFactionData>(2);
		private Dictionary<Faction, BattlegroundsCombatFactionWinCondition> winConditions = new Dictionary<Faction, BattlegroundsCombatFactionWinCondition>(2);
		private Faction winner;
		private DateTime frenzyTime;

		public BattlegroundsCombatData(Dictionary<string, object> data) :
			base(data)
		{
			// The tile id defaults to the string "-1" when absent, and TileInstance passes this
			// value to the map lookup.
			this.tile = GarleVel.Utils.DataAccessHelper.GetString("tile", data, "-1");
			// The winning faction is read only for COMPLETE combats; otherwise winner keeps the
			// Faction enum's default value.
			if (this.Status == BattlegroundsSlotData.SlotStatus.COMPLETE)
			{
				this.winner = GarleVel.Utils.DataAccessHelper.GetEnum<Faction>("faction", data, Faction.NONE);
			}
			this.factions = GarleVel.Utils.DataAccessHelper.GetEnumList<Faction>("factions", data);
			IList<object> list = GarleVel.Utils.DataAccessHelper.GetList("factionData", data);
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					Dictionary<string, object> data2 = list[i] as Dictionary<string, object>;
					// Standings keep the order of the server list, and ToString reads the first
					// two entries as the two sides.
					BattlegroundsCombatFactionData item = new BattlegroundsCombatFactionData(data2);
					this.factionStandings.Add(item);
				}
			}
			Dictionary<string, object> dictionary = GarleVel.Utils.DataAccessHelper.GetObject<Dictionary<string, object>>("winConditions", data);
			if (dictionary != null)
			{
				using (Dictionary<string, object>.Enumerator enumerator = dictionary.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<string, object> current = enumerator.Current;
						string value = current.Key;
						// Keys are faction names parsed case-insensitively; an unknown name makes
						// Enum.Parse throw, and two keys naming the same faction, such as "orcs"
						// and "ORCS", make Add throw.
						Faction key = (Faction)Enum.Parse(typeof(Faction), value, true);
						BattlegroundsCombatFactionWinCondition value2 = new BattlegroundsCombatFactionWinCondition(current.Value as Dictionary<string, object>);
						this.winConditions.Add(key, value2);
					}
				}
			}
			this.frenzyTime = ServerTime.ServerTimeToLocalTime(GarleVel.Utils.DataAccessHelper.GetLong("frenzyTS", data, 0L));
		}

		public string Tile
		{
			get
			{
				return this.tile;
			}
		}

		public BattlegroundsTileInstance TileInstance
		{
			get
			{
				// Looked up once the battlegrounds data exists and then cached; a null lookup
				// result is retried on the next access.
				if (this.tileInstance == null && PlayerDataManager.Instance.battlegrounds != null)
				{
					this.tileInstance = PlayerDataManager.Instance.battlegrounds.map.GetTileById(this.tile);
				}
				return this.tileInstance;
			}
		}

		public IList<Faction> Factions
		{
			get
			{
				return this.factions;
			}
		}

		public ELNERO_List<BattlegroundsCombatFactionData> FactionStandings
		{
			get
			{
				return this.factionStandings;
			}
		}

		public Dictionary<Faction, BattlegroundsCombatFactionWinCondition> WinConditions
		{
			get
			{
				return this.winConditions;
			}
		}

		public Faction Winner
		{
			get
			{
				return this.winner;
			}
		}

		public DateTime FrenzyTime
		{
			get
			{
				return this.frenzyTime;
			}
		}

		public bool InvolvesFaction(Faction faction)
		{
			return this.factions.Contains(faction);
		}

		/// <summary>
		/// Decides which side attacks. When ORCS own the tile but are not fighting for it, the two
		/// listed factions contest it: the player's own faction is the attacker if involved,
		/// otherwise the first listed one. Otherwise the attacker is whichever of the first two
		/// factions does not own the tile. With Factions [A, B] and owner B the result is A, and
		/// with owner A it is B. If neither owns the tile, Factions[0] attacks. Expects at least
		/// two factions.
		/// </summary>
		public Faction GetAttacker()
		{
			if (!this.Factions.Contains(Faction.ORCS) && this.TileInstance.owner == Faction.ORCS)
			{
				if (this.Factions.Contains(PlayerDataManager.Instance.GetAccount().bgFaction))
				{
					return PlayerDataManager.Instance.GetAccount().bgFaction;
				}
				return this.Factions[0];
			}
			else
			{
				return (this.Factions[0] != this.TileInstance.owner) ? this.Factions[0] : this.Factions[1];
			}
		}

		/// <summary>
		/// Mirror of GetAttacker. In the ORCS-owned case the defender is the faction opposing the
		/// player, or the second listed faction when the player is not involved. Otherwise it is
		/// whichever of the first two factions owns the tile, or Factions[1] when neither owns it.
		/// </summary>
		public Faction GetDefender()
		{
			if (!this.Factions.Contains(Faction.ORCS) && this.TileInstance.owner == Faction.ORCS)
			{
				if (this.Factions.Contains(PlayerDataManager.Instance.GetAccount().bgFaction))
				{
					return this.GetTargetFactionForPlayer();
				}
				return this.Factions[1];
			}
			else
			{
				return (this.Factions[0] != this.TileInstance.owner) ? this.Factions[1] : this.Factions[0];
			}
		}

		public BattlegroundsCombatFactionData GetFactionStandingsFor(Faction faction)
		{
			// Looks up the standing whose Faction equals the requested one.
			return this.FactionStandings.Find((BattlegroundsCombatFactionData v) => v.Faction == faction);
		}

		public Faction GetTargetFactionForPlayer()
		{
			// Returns whichever of the first two factions is not the player's account faction; if
			// the player is in neither slot, the first faction is returned.
			return this.Factions[0] == PlayerDataManager.Instance.GetAccount().bgFaction ? this.Factions[1] : this.Factions[0];
		}

		public int GetSecondsLeftToBattle()
		{
			// Seconds until ResolutionTime minus the configured last-combat buffer, rounded down.
			// Example: with resolution 120.5 s away and a 30 s buffer, the result is floor(90.5) =
			// 90. The value goes negative once inside the buffer.
			return (int)Math.Floor((this.ResolutionTime - DateTime.UtcNow).TotalSeconds - Singleton<Tweakables>.Instance.Battlegrounds.combatLastCombatBufferSecs);
		}

		public int GetFactionWinPercentage(Faction faction)
		{
			// -1 means the faction has no win condition; a condition parsed without pctToWin also
			// yields -1.
			int result = -1;
			BattlegroundsCombatFactionWinCondition battlegroundsCombatFactionWinCondition;
			if (this.WinConditions.TryGetValue(faction, out battlegroundsCombatFactionWinCondition))
			{
				result = battlegroundsCombatFactionWinCondition.PercentToWin;
			}
			return result;
		}

		/// <summary>
		/// Expects at least two faction standings, since it indexes the first two directly.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} vs {1} at {2}. {3} to {4}. State: {5}. Res: {6}, Complete: {7}", new object[]
			{
				this.factionStandings[0].Faction,
				this.factionStandings[1].Faction,
				this.tile,
				this.factionStandings[0].Points,
				this.factionStandings[1].Points,
				this.Status,
				this.ResolutionTime.ToShortTimeString(),
				this.ExpiryTime.ToShortTimeString()
			});
		}
	}

	/// <summary>
	/// Top-level state of one battlegrounds event, built from the raw server payload in a single
	/// constructor pass.
	/// </summary>
	public class BattlegroundsEventData
	{
		public enum EventStatus
		{
			UNDEFINED,
			CREATED,
			IN_PROGRESS,
			RESOLVING,
			RESOLVED,
			CLAIMED
		}

		private string id;
		private BattlegroundsEventType eventType;
		private EventStatus status;
		private DateTime scheduledStart;
		private DateTime scheduledEnd;
		private Dictionary<string, object> attributes = new Dictionary<string, object>();
		private ELNERO_List<RewardTier> topPlayerRewards;
		private ELNERO_List<RewardTier> topFactionPlayerRewards;
		private ELNERO_List<RewardTier> topFactionRewards;
		private Dictionary<string, object> worldStats = new Dictionary<string, object>(3);
		private Dictionary<Faction, Dictionary<string, object>> factionStats = new Dictionary<Faction, Dictionary<string, object>>(3);
		private Dictionary<string, object> playerStats = new Dictionary<string, object>();
		private ELNERO_List<BattlegroundsCombatData> activeBattles = new ELNERO_List<BattlegroundsCombatData>();
		private ELNERO_List<BattlegroundsCombatData> completedBattles = new ELNERO_List<BattlegroundsCombatData>();

		public BattlegroundsEventData(Dictionary<string, object> rawData)
		{
			this.id = GarleVel.Utils.DataAccessHelper.GetString("id", rawData);
			this.eventType = GarleVel.Utils.DataAccessHelper.GetEnum<BattlegroundsEventType>("type", rawData);
			this.status = GarleVel.Utils.DataAccessHelper.GetEnum<EventStatus>("status", rawData);
			// The schedule is optional; without it, both scheduled times keep DateTime's default
			// value.
			if (rawData.ContainsKey("schedule"))
			{
				Dictionary<string, object> @object = GarleVel.Utils.DataAccessHelper.GetObject<Dictionary<string, object>>("schedule", rawData);
				this.scheduledStart = ServerTime.ServerTimeToLocalTime(GarleVel.Utils.DataAccessHelper.GetLong("startDate", @object));
				this.scheduledEnd = ServerTime.ServerTimeToLocalTime(GarleVel.Utils.DataAccessHelper.GetLong("endDate", @object));
			}
			// Replaces the empty initial dictionary with the contents of attrs, which GetAttribute
			// then searches.
			this.attributes = GarleVel.Utils.DataAccessHelper.GetObject<Dictionary<string, object>>("attrs", rawData);
			Dictionary<string, object> object2 = GarleVel.Utils.DataAccessHelper.GetObject<Dictionary<string, object>>("rewardRules", rawData);
			// The reward tier lists stay null when rewardRules is absent. When rewardRules is
			// present, each of the three lists must exist, since LoadRewardTier reads its Count.
			if (object2 != null)
			{
				this.topPlayerRewards = this.LoadRewardTier(GarleVel.Utils.DataAccessHelper.GetList("topPlayers", object2));
				this.topFactionPlayerRewards = this.LoadRewardTier(GarleVel.Utils.DataAccessHelper.GetList("topFactionPlayers", object2));
				this.topFactionRewards = this.LoadRewardTier(GarleVel.Utils.DataAccessHelper.GetList("topFaction", object2));
			}
			// The worldState object supplies world stats, per-faction stats, player data and both
			// battle lists.
			Dictionary<string, object> object3 = GarleVel.Utils.DataAccessHelper.GetObject<Dictionary<string, object>>("worldState", rawData);
			this.worldStats = GarleVel.Utils.DataAccessHelper.GetObject<Dictionary<string, object>>("stats", object3);
			IList<object> list = GarleVel.Utils.DataAccessHelper.GetList("factions", object3);
			for (int i = 0; i < list.Count; i++)
			{
				Dictionary<string, object> dictionary = list[i] as Dictionary<string, object>;
				Faction @enum = GarleVel.Utils.DataAccessHelper.GetEnum<Faction>("faction", dictionary);
				Dictionary<string, object> object4 = GarleVel.Utils.DataAccessHelper.GetObject<Dictionary<string, object>>("stats", dictionary);
				// Add throws if two entries carry the same faction.
				this.factionStats.Add(@enum, object4);
			}
			Dictionary<string, object> dictionary2;
			// playerStats takes the out value of TryGetObject, so its content on a missing key
			// depends on that helper.
			GarleVel.Utils.DataAccessHelper.TryGetObject<Dictionary<string, object>>("playerData", object3, out dictionary2);
			this.playerStats = dictionary2;
			if (object3.ContainsKey("activeBattles"))
			{
				IList<object> list2 = GarleVel.Utils.DataAccessHelper.GetList("activeBattles", object3);
				for (int j = 0; j < list2.Count; j++)
				{
					Dictionary<string, object> dictionary3 = list2[j] as Dictionary<string, object>;
					// Entries that are not dictionaries are skipped with a warning instead of
					// stopping the parse.
					if (dictionary3 != null)
					{
						this.activeBattles.Add(new BattlegroundsCombatData(dictionary3));
					}
					else
					{
						Debug.LogWarning("null active battle BattlegroundsEventData");
					}
				}
			}
			if (object3.ContainsKey("completedBattles"))
			{
				IList<object> list3 = GarleVel.Utils.DataAccessHelper.GetList("completedBattles", object3);
				for (int k = 0; k < list3.Count; k++)
				{
					Dictionary<string, object> dictionary4 = list3[k] as Dictionary<string, object>;
					if (dictionary4 != null)
					{
						this.completedBattles.Add(new BattlegroundsCombatData(dictionary4));
					}
					else
					{
						Debug.LogWarning("null completed battle BattlegroundsEventData");
					}
				}
			}
		}

		public string Id
		{
			get
			{
				return this.id;
			}
		}

		public BattlegroundsEventType EventType
		{
			get
			{
				return this.eventType;
			}
		}

		public EventStatus Status
		{
			get
			{
				return this.status;
			}
		}

		public DateTime ScheduledStart
		{
			get
			{
				return this.scheduledStart;
			}
		}

		public DateTime ScheduledEnd
		{
			get
			{
				return this.scheduledEnd;
			}
		}

		public string GetAttribute(string name)
		{
			object value = null;
			// Returns null when the name is absent or its value is not a string; numeric
			// attributes are not converted.
			this.attributes.TryGetValue(name, out value);
			return value as string;
		}

		public ELNERO_List<RewardTier> TopPlayerRewards
		{
			get
			{
				return this.topPlayerRewards;
			}
		}

		public ELNERO_List<RewardTier> TopFactionPlayerRewards
		{
			get
			{
				return this.topFactionPlayerRewards;
			}
		}

		public ELNERO_List<RewardTier> TopFactionRewards
		{
			get
			{
				return this.topFactionRewards;
			}
		}

		public Dictionary<string, object> WorldStats
		{
			get
			{
				return this.worldStats;
			}
		}

		public Dictionary<string, object> GetFactionStats(Faction faction)
		{
			Dictionary<string, object> result;
			// Returns null for a faction that was not in the worldState factions list.
			this.factionStats.TryGetValue(faction, out result);
			return result;
		}

		public Dictionary<string, object> PlayerStats
		{
			get
			{
				return this.playerStats;
			}
		}

		public ELNERO_List<BattlegroundsCombatData> ActiveBattles
		{
			get
			{
				return this.activeBattles;
			}
		}

		public ELNERO_List<BattlegroundsCombatData> CompletedBattles
		{
			get
			{
				return this.completedBattles;
			}
		}

		/// <summary>
		/// Builds one RewardTier per entry in server order, with the list pre-sized to the entry
		/// count; an entry that is not a dictionary reaches RewardTier as null.
		/// </summary>
		private ELNERO_List<RewardTier> LoadRewardTier(IList<object> tierData)
		{
			ELNERO_List<RewardTier> rewardTiers = new ELNERO_List<RewardTier>(tierData.Count);
			for (int i = 0; i < tierData.Count; i++)
			{
				RewardTier item = new RewardTier(tierData[i] as IDictionary<string, object>);
				rewardTiers.Add(item);
			}
			return rewardTiers;
		}
	}

	/// <summary>
	/// One faction's side of a finished combat. Two records for the same combat are linked through
	/// OtherBattle. The winner, attacker and defender helpers fall back to the linked record when
	/// this side lost, defended or attacked.
	/// </summary>
	public class BattlegroundsBattleHistory
	{
		public enum CombatResult
		{
			UNDEFINED = -1,
			WIN,
			LOSS
		}

		public enum CombatType
		{
			UNDEFINED = -1,
			ATTACK,
			DEFEND
		}

		private string tile;
		private BattlegroundsTileInstance tileInstance;
		private string instance;
		private CombatResult result;
		private CombatType type;
		private int points;
		private int wins;
		private int losses;
		private DateTime timeStamp;
		private int tileChange;
		private Faction faction;
		public BattlegroundsBattleHistory OtherBattle;

		public BattlegroundsBattleHistory(Dictionary<string, object> data, Faction faction)
		{
			this.tile = GarleVel.Utils.DataAccessHelper.GetString("t", data, "-1");
			this.instance = GarleVel.Utils.DataAccessHelper.GetString("i", data, "-1");
			this.result = GarleVel.Utils.DataAccessHelper.GetEnum<CombatResult>("r", data, CombatResult.UNDEFINED);
			this.type = GarleVel.Utils.DataAccessHelper.GetEnum<CombatType>("ct", data, CombatType.UNDEFINED);
			// Points, wins and losses default to -1 when absent. tileChange defaults to 0, which
			// the tile-change filter treats as no change.
			this.points = GarleVel.Utils.DataAccessHelper.GetInt("p", data, -1);
			this.wins = GarleVel.Utils.DataAccessHelper.GetInt("w", data, -1);
			this.losses = GarleVel.Utils.DataAccessHelper.GetInt("l", data, -1);
			this.tileChange = GarleVel.Utils.DataAccessHelper.GetInt("tc", data, 0);
			this.timeStamp = ServerTime.ServerTimeToLocalTime(GarleVel.Utils.DataAccessHelper.GetLong("ts", data, 0L));
			// The faction comes from the caller, because the record itself carries no faction key.
			this.faction = faction;
		}

		public string Tile
		{
			get
			{
				return this.tile;
			}
		}

		public BattlegroundsTileInstance TileInstance
		{
			get
			{
				if (this.tileInstance == null && PlayerDataManager.Instance.battlegrounds != null)
				{
					this.tileInstance = PlayerDataManager.Instance.battlegrounds.map.GetTileById(this.tile);
				}
				return this.tileInstance;
			}
		}

		public string Instance
		{
			get
			{
				return this.instance;
			}
		}

		public CombatResult Result
		{
			get
			{
				return this.result;
			}
		}

		public CombatType Type
		{
			get
			{
				return this.type;
			}
		}

		public int Points
		{
			get
			{
				return this.points;
			}
		}

		public int Wins
		{
			get
			{
				return this.wins;
			}
		}

		public int Losses
		{
			get
			{
				return this.losses;
			}
		}

		public DateTime TimeStamp
		{
			get
			{
				return this.timeStamp;
			}
		}

		public int TileChange
		{
			get
			{
				return this.tileChange;
			}
		}

		public Faction Faction
		{
			get
			{
				return this.faction;
			}
		}

		public bool IsAttacker()
		{
			return this.type == CombatType.ATTACK;
		}

		public Faction GetWinner()
		{
			// If this side did not win, the linked record's faction is taken as the winner, even
			// when this result is UNDEFINED; without a link an error is logged and NONE is
			// returned.
			if (this.result == CombatResult.WIN)
			{
				return this.faction;
			}
			if (this.OtherBattle != null)
			{
				return this.OtherBattle.faction;
			}
			Debug.LogError("other battle is null");
			return Faction.NONE;
		}

		public Faction GetAttackingFaction()
		{
			if (this.type == CombatType.ATTACK)
			{
				return this.faction;
			}
			if (this.OtherBattle != null)
			{
				return this.OtherBattle.faction;
			}
			Debug.LogError("other battle is null");
			return Faction.NONE;
		}

		public Faction GetDefendingFaction()
		{
			if (this.type == CombatType.DEFEND)
			{
				return this.faction;
			}
			if (this.OtherBattle != null)
			{
				return this.OtherBattle.faction;
			}
			Debug.LogError("other battle is null");
			return Faction.NONE;
		}

		public bool InvolvesFaction(Faction faction)
		{
			// Without a link, only this record's own faction counts.
			return this.faction == faction || (this.OtherBattle != null && this.OtherBattle.faction == faction);
		}

		public TimeSpan TimeSinceEnd
		{
			get
			{
				// Elapsed time since the combat's timestamp, measured against the current UTC
				// time.
				return DateTime.UtcNow - this.timeStamp;
			}
		}
	}

	/// <summary>
	/// A faction action slot: its id, whether it is voting, battling or paused, and the instance it
	/// refers to. The id defaults to "-1" and the instance to an empty string.
	/// </summary>
	public class BattlegroundsActionSlot
	{
		public enum SlotAction
		{
			UNDEFINED,
			VOTING,
			BATTLE,
			PAUSED
		}

		private string id;
		private SlotAction state;
		private string instance;

		public BattlegroundsActionSlot(Dictionary<string, object> data)
		{
			this.id = GarleVel.Utils.DataAccessHelper.GetString("id", data, "-1");
			this.state = GarleVel.Utils.DataAccessHelper.GetEnum<SlotAction>("state", data, SlotAction.UNDEFINED);
			this.instance = GarleVel.Utils.DataAccessHelper.GetString("instanceId", data, string.Empty);
		}

		public string ID
		{
			get
			{
				return this.id;
			}
		}

		public SlotAction State
		{
			get
			{
				return this.state;
			}
		}

		public string Instance
		{
			get
			{
				return this.instance;
			}
		}
	}

	/// <summary>
	/// One faction's world state: stats, buffs, action slots and a battle history whose entries are
	/// all stamped with this faction.
	/// </summary>
	public class BattlegroundsFactionData
	{
		/// <summary>
		/// A single shared empty list instance, exposed as IList.
		/// </summary>
		public static readonly IList<BattlegroundsBattleHistory> EmptyHistory = new ELNERO_List<BattlegroundsBattleHistory>();

		private Faction faction;

		private bool nPC;

		private Dictionary<string, int> stats = new Dictionary<string, int>(4);

		private ELNERO_List<BattlegroundsBattleHistory> battleHistory = new ELNERO_List<BattlegroundsBattleHistory>(100, 10);

		private Dictionary<string, float> buffs = new Dictionary<string, float>(3);
		private ELNERO_List<BattlegroundsActionSlot> actionSlots = new ELNERO_List<BattlegroundsActionSlot>(3);

		public BattlegroundsFactionData(Dictionary<string, object> data)
		{
			this.faction = GarleVel.Utils.DataAccessHelper.GetEnum<Faction>("faction", data, Faction.NONE);
			this.nPC = GarleVel.Utils.DataAccessHelper.GetBool("npc", data, false);
			Dictionary<string, object> @object = GarleVel.Utils.DataAccessHelper.GetObject<Dictionary<string, object>>("stats", data);
			if (@object != null)
			{
				foreach (KeyValuePair<string, object> current in @object)
				{
					try
					{
						// Each stat must convert to int; a value that cannot is logged and
						// skipped, so the remaining stats still load.
						int value = Convert.ToInt32(current.Value);
						this.stats.Add(current.Key, value);
					}
					catch
					{
						Debug.LogError(string.Format("Can't convert key {0} to int. Value: {1}", current.Key, current.Value));
					}
				}
			}
			IList<object> list = GarleVel.Utils.DataAccessHelper.GetList("battleHistory", data);
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					Dictionary<string, object> data2 = list[i] as Dictionary<string, object>;
					BattlegroundsBattleHistory item = new BattlegroundsBattleHistory(data2, this.faction);
					this.battleHistory.Add(item);
				}
			}
			Dictionary<string, object> dictionary = GarleVel.Utils.DataAccessHelper.GetObject<Dictionary<string, object>>("buffs", data);
			if (dictionary != null)
			{
				foreach (KeyValuePair<string, object> current2 in dictionary)
				{
					// Buff values have no such guard: a value that Convert.ToSingle rejects throws
					// out of the constructor.
					float value2 = Convert.ToSingle(current2.Value);
					this.buffs.Add(current2.Key, value2);
				}
			}
			IList<object> list2 = GarleVel.Utils.DataAccessHelper.GetList("actionSlots", data);
			if (list2 != null)
			{
				for (int j = 0; j < list2.Count; j++)
				{
					Dictionary<string, object> data3 = list2[j] as Dictionary<string, object>;
					BattlegroundsActionSlot item2 = new BattlegroundsActionSlot(data3);
					this.actionSlots.Add(item2);
				}
			}
		}

		public Faction Faction
		{
			get
			{
				return this.faction;
			}
		}

		public int GetStat(string stat)
		{
			if (this.stats.ContainsKey(stat))
			{
				return this.stats[stat];
			}
			// -1 marks a stat the server did not send.
			return -1;
		}

		public ELNERO_List<BattlegroundsBattleHistory> BattleHistory
		{
			get
			{
				return this.battleHistory;
			}
		}

		public float GetBuff(string buff)
		{
			if (this.buffs.ContainsKey(buff))
			{
				return this.buffs[buff];
			}
			// An absent buff reads as 0.
			return 0f;
		}

		public ELNERO_List<BattlegroundsActionSlot> ActionSlots
		{
			get
			{
				return this.actionSlots;
			}
		}

		public bool NPC
		{
			get
			{
				return this.nPC;
			}
		}

		public ELNERO_List<BattlegroundsBattleHistory> GetBattleWinsWhereTilesChangeHands()
		{
			// Passes DateTime.MinValue so the time filter accepts every win stamped later than it.
			return this.GetBattleWinsWhereTilesChangeHands(DateTime.MinValue);
		}

		public ELNERO_List<BattlegroundsBattleHistory> GetBattleWinsWhereTilesChangeHands(DateTime since)
		{
			// Selects wins stamped strictly after since. TileChange is not checked, so wins that
			// left the tile unchanged are included.
			return this.battleHistory.FindAll((BattlegroundsBattleHistory b) => b.Result == BattlegroundsBattleHistory.CombatResult.WIN && b.TimeStamp > since);
		}

		public ELNERO_List<BattlegroundsBattleHistory> GetAllBattlesWhereTilesChangeHands(DateTime since)
		{
			// Selects battles of either result that have a nonzero TileChange and are stamped
			// strictly after since.
			return this.battleHistory.FindAll((BattlegroundsBattleHistory b) => b.TileChange != 0 && b.TimeStamp > since);
		}
	}
}
