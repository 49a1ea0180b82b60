/*
 * Models battleground messages decoded from server dictionaries. BGMessage carries an id and a
 * type that tells system messages from battle reports. BattleBGMessage adds a battle report's
 * details. CreateFromRawList turns a raw list of dictionaries into those reports. Encode writes
 * only the id and type back out.
 */
using System;
using System.Collections.Generic;
using GarleVel;
using GarleVel.Player;
using GarleVel.Utils;

namespace GameData
{
	public class BGMessage
	{
		/// <summary>
		/// Battleground message type
		/// </summary>
		public enum MessageType
		{
			/// <summary>
			/// MSG marks a system message and BAT a battle report; ALL is tested by neither helper
			/// below.
			/// </summary>
			MSG = 0,
			BAT,
			ALL
		}
		private const string TYPE = "type";
		public string id;
		protected BGMessage.MessageType type;
		
		public BGMessage()
		{
		}
		
		public BGMessage(IDictionary<string, object> data)
		{
			id = DataAccessHelper.GetString("id", data);
			type = DataAccessHelper.GetEnum<MessageType>(TYPE, data);
		}
		
		public bool IsBattleMsg()
		{
			return type == BGMessage.MessageType.BAT;
		}
		
		public bool IsSystemMessage()
		{
			return type == BGMessage.MessageType.MSG;
		}
		
		public virtual IDictionary<string,object> Encode()
		{
			// Only id and type are written; the battle fields of BattleBGMessage are not, and the
			// type goes out by name, e.g. "BAT".
			Dictionary<string, object> serializeObject = new Dictionary<string, object>();
			serializeObject ["id"] = id;
			serializeObject [TYPE] = type.ToString();
			return serializeObject;
		}
	}
	
	public class BattleBGMessage : BGMessage
	{
		private const string BATTLE_ID = "bid";
		private const string TIME = "time";
		private const string LEVEL = "lvl";
		private const string RANK = "rank";
		private const string VICTORIOUS = "won";
		private const string LOCATION = "location";
		private const string TERRAIN = "terrain";
		private const string PLAYER_TOTAL_BATTLES = "totalBattlesPlayer";
		private const string ENEMY_TOTAL_BATTLES = "totalBattlesEnemy";
		private const string WIN_PERCENT = "winPercent";
		private const string PLAYER_BATTLES = "battles";
		private const string PLAYER_WINS = "wins";
		private const string PLAYER_POINTS = "points";
		private const string OPPOSING_FACTION = "oppFact";
		private const string REWARD = "reward";
		
		public string battleId;
		public DateTime battleTime;
		public int playerLevel;
		public int playerRank;
		public bool victorious;
		public string location;
		public BattlegroundsTerrain terrain;
		
		public int playerTeamBattles;
		public int opposingTeamBattles;
		public float winPercent;
		
		
		public int playerBattlesFought;
		public int playerBattlesWon;
		public int victoryPoints;
		public GameData.Faction opposingFaction;
		/// <summary>
		/// Stays empty unless the data has a reward entry; see the constructor.
		/// </summary>
		public Dictionary<ResourceCurrency, int> rewards = new Dictionary<ResourceCurrency, int>();
		
		public BattleBGMessage(IDictionary<string, object> data) : base(data)
		{
			battleId = DataAccessHelper.GetString(BATTLE_ID, data);
			// The server sends a numeric time, which is converted to a local DateTime.
			battleTime = ServerTime.ServerTimeToLocalTime(DataAccessHelper.GetLong(TIME, data));
			playerLevel = DataAccessHelper.GetInt(LEVEL, data);
			playerRank = DataAccessHelper.GetInt(RANK, data);
			victorious = DataAccessHelper.GetBool(VICTORIOUS, data);
			location = DataAccessHelper.GetString(LOCATION, data);
			terrain = DataAccessHelper.GetEnum<BattlegroundsTerrain>(TERRAIN, data);
			playerTeamBattles = DataAccessHelper.GetInt(PLAYER_TOTAL_BATTLES, data);
			opposingTeamBattles = DataAccessHelper.GetInt(ENEMY_TOTAL_BATTLES, data);
			winPercent = DataAccessHelper.GetFloat(WIN_PERCENT, data);
			playerBattlesFought = DataAccessHelper.GetInt(PLAYER_BATTLES, data);
			playerBattlesWon = DataAccessHelper.GetInt(PLAYER_WINS, data);
			victoryPoints = DataAccessHelper.GetInt(PLAYER_POINTS, data);
			opposingFaction = DataAccessHelper.GetEnum<GameData.Faction>(OPPOSING_FACTION, data);
			
			// When a reward entry exists, all three currencies get a key, with 0 for any the entry
			// lacks.
			if (data.ContainsKey(REWARD))
			{
				var reward = data[REWARD] as IDictionary<string, object>;
				this.rewards[ResourceCurrency.IRONITE] = DataAccessHelper.GetInt("ironite", reward, 0);
				this.rewards[ResourceCurrency.GOLD] = DataAccessHelper.GetInt("gold", reward, 0);
				this.rewards[ResourceCurrency.CRYSTAL] = DataAccessHelper.GetInt("crystal", reward, 0);
			}
			
		}
		
		public static IList<BattleBGMessage> CreateFromRawList(List<object> msgs)
		{
			var result = new ELNERO_List<BattleBGMessage>();
			
			// Each element is read as a dictionary; the result keeps the input order.
			for (int i = 0; i < msgs.Count; i++)
			{
				var bgMessage = new BattleBGMessage(msgs[i] as IDictionary<string, object>);
				result.Add(bgMessage);
			}
			return result;
		}
	}
}
