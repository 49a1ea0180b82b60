/*
 * Models inbox messages decoded from server dictionaries. InboxMessage reads the id and type, and
 * each subclass constructor first runs its base constructor and then reads its own keys.
 * BattleInboxMessage holds battle reports. SystemInboxMessage holds announcements, with a time
 * window, a localized text and level, faction and country filters. PlayerInboxMessage and
 * LocalInboxMessage build on it for player or guild messages and messages created on the device.
 * Encode is chained the same way: each override starts from base.Encode() and adds or overwrites
 * its own keys. Static CreateFromRawList helpers turn raw server lists into typed lists.
 */
namespace GameData {
    using System;
    using System.Collections.Generic;

    using GarleVel.Battle;
	using GarleVel.Realm;
	using GarleVel.Player;

    using UnityEngine;

    using MiniJSON;

	using GarleVel.Utils;

	public class InboxMessage {
		[Obsolete("Deprecated. Use PlayerPrefsKeys.InboxOffenseLastCheckedKey(realmId)")]
		public const string OLD_OFFENSE_LAST_CHECKED_PREF_KEY = "inbox.offense_last_checked";
		[Obsolete("Deprecated. Use PlayerPrefsKeys.InboxDefenseLastCheckedKey(realmId)")]
		public const string OLD_DEFENSE_LAST_CHECKED_PREF_KEY = "inbox.defense_last_checked";

		const string TYPE = "type"; 

	    public string id;
	    protected MessageType type;

	    public MessageType Type {
		    get {
		        return type;
		    }
	    }

		public InboxMessage() {}
		
		/// <summary>
		/// The type is read as an enum from the "type" key. Encode writes it back as its name
		/// string, so decoding an encoded message gives the same type.
		/// </summary>
		public InboxMessage(IDictionary<string, object> data) {
			id = DataAccessHelper.GetString("id", data);
			type = DataAccessHelper.GetEnum<MessageType>(TYPE, data);
		}

	    public bool IsAttackMsg() {
	        return type == MessageType.ATT;
	    }

	    public bool IsDefenceMsg() {
	        return type == MessageType.DEF;
	    }

	    public bool IsSystemMessage() {
	        return type == MessageType.MSG;
	    }

		/// <summary>
		/// Join requests and invite requests count as requests. CanDelete uses this to keep them
		/// from being deleted.
		/// </summary>
		public bool IsRequest() {
			return type == MessageType.G_JRQ || type == MessageType.G_IRQ;
		}
		
		public virtual IDictionary<string, object> Encode() {
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = id;
			data[TYPE] = type.ToString();
			return data;
		}

		public class DeadUnitCount {
			public string templateId;
			public int level;
			public int count;
		}

		public enum MessageType {
			MSG,
			ATT,
			DEF,
			P_MSG,
			G_MSG,
			G_LV,
			G_KCK,
			G_JRQ,
			G_IRQ,
			G_JRA,
			G_JRR,
			G_JRRB,
			G_RCHG,
		}
	}

	public class BattleInboxMessage : InboxMessage {
	    private const string BATTLE_ID = "bid";
	    private const string TIME = "time";
	    private const string PLAYER_REALM_ID = "prid";
	    private const string REALM_ID = "rid";
		private const string PLAYER_LEVEL = "olvl";
		private const string PLAYER_SCORE = "oscore";
		private const string PLAYER_FACTION = "ofact";
		private const string PLAYER_NAME = "pname";
		private const string REALM_NAME = "rname";
		private const string PCT_DESTROYED = "pctd";
		private const string TROPHY_POINTS = "tpts";
		private const string BONUS_TROPHIES = "bpts";
		private const string LOOT = "loot";
		private const string STARS = "stars";
		private const string ENEMY_DEADUNITS = "dead";
		private const string LOCK_INFO = "l";
		private const string RAGE_QUIT = "rq";
		private const string BATTLE_TYPE = "bt";
		private const string IS_ATTACKABLE = "att";
		private const string DEFENDER_REALM_TYPE = "rt";

		public string battleId;
		public DateTime battleTime;
		public string playerRealmId;
		public int opposingPlayerScore;
		public int opposingPlayerLevel;
		public string opposingRealmId;
		public Faction opposingRealmFaction;
		public string opposingPlayerName;
		public string opposingRealmName;
		public int percentDestroyed;
		public int trophyPointsWon;
		public int bonusTrophies;
		public int stars;
		public bool isLockedForBattleView;
		public bool isLockedInBattle;
		public bool isShielded;
		public bool isPlayerActive;
		public bool isAttackable;
		public int rageQuit;
		public int battleType;
		public int defenderRealmType;

		public IDictionary<ResourceCurrency, int> loot = new Dictionary<ResourceCurrency, int>(ResourceCurrencyComparer.Comparer); 
		public ELNERO_List<DeadUnitCount> DeadEnemyUnitCount = new ELNERO_List<DeadUnitCount>();

		public BattleMessageType BattleType {
			get {
				return (BattleMessageType)battleType;
			}
		}

		/// <summary>
		/// Numeric fields without a default fall back to the helper's own default. Stars, the bonus
		/// and rage-quit values, the battle type and the realm type have explicit defaults here.
		/// </summary>
		public BattleInboxMessage(IDictionary<string, object> data) : base(data) {
			battleId = DataAccessHelper.GetString(BATTLE_ID, data);
			// The server sends the battle time as a long in server time, and it is converted to
			// local time here.
			battleTime = ServerTime.ServerTimeToLocalTime(DataAccessHelper.GetLong(TIME, data));
			playerRealmId = DataAccessHelper.GetString(PLAYER_REALM_ID, data);
			opposingPlayerLevel = DataAccessHelper.GetInt(PLAYER_LEVEL, data);
			opposingPlayerScore = DataAccessHelper.GetInt(PLAYER_SCORE, data);
			opposingRealmFaction = DataAccessHelper.GetEnum<Faction>(PLAYER_FACTION, data, Faction.NONE);
			opposingRealmId = DataAccessHelper.GetString(REALM_ID, data);
			// Line breaks are stripped from the opponent name, which may be null when the key is
			// missing.
			opposingPlayerName = Text.StripNewLines(DataAccessHelper.GetString(PLAYER_NAME, data, null));
			opposingRealmName = DataAccessHelper.GetString(REALM_NAME, data, null);
			percentDestroyed = DataAccessHelper.GetInt(PCT_DESTROYED, data);
			trophyPointsWon = DataAccessHelper.GetInt(TROPHY_POINTS, data);
			bonusTrophies = DataAccessHelper.GetInt(BONUS_TROPHIES, data, 0);
			rageQuit = DataAccessHelper.GetInt(RAGE_QUIT, data, 0);
			battleType = DataAccessHelper.GetInt(BATTLE_TYPE, data, 0);
			isAttackable = DataAccessHelper.GetBool(IS_ATTACKABLE, data, false);
			defenderRealmType = DataAccessHelper.GetInt(DEFENDER_REALM_TYPE, data, 0);
			
			DecodeDeadUnitList(ENEMY_DEADUNITS, data, DeadEnemyUnitCount);
			
			// Only the GOLD and IRONITE keys are read from the loot map, each defaulting to 0.
			// Without a "loot" key the map stays empty.
			if (data.ContainsKey(LOOT)) {
				var lootMap = data[LOOT] as IDictionary<string, object>;
				loot[ResourceCurrency.GOLD] = DataAccessHelper.GetInt("GOLD", lootMap, 0);
				loot[ResourceCurrency.IRONITE] = DataAccessHelper.GetInt("IRONITE", lootMap, 0);
			}

			// -1 marks a missing star count, so it can be told apart from a real 0-star result.
			stars = DataAccessHelper.GetInt(STARS, data, -1);
			
			// The lock string has pipe-separated parts and needs at least four of them. The first
			// three are server-ms deadlines that count as active while still in the future. The
			// fourth is a flag that is set only when it equals 1. Example: with the current server
			// time at 400 and lock string "500|0|0|1", the message is locked for battle view, not
			// locked in battle, not shielded, and the player is active.
			string lockInfo = DataAccessHelper.GetString(LOCK_INFO, data, string.Empty);
			if (lockInfo.Length > 0) {
				long curTime = ServerTime.LocalTimeToServerMs(DateTime.UtcNow);				
				string[] lockedInfo = lockInfo.Split('|');
				long timeLockedUntilServer;
				if (long.TryParse(lockedInfo[0], out timeLockedUntilServer) && curTime < timeLockedUntilServer) {
					isLockedForBattleView = true;
				}
				if (long.TryParse(lockedInfo[1], out timeLockedUntilServer) && curTime < timeLockedUntilServer) {
					isLockedInBattle = true;
				}
				if (long.TryParse(lockedInfo[2], out timeLockedUntilServer) && curTime < timeLockedUntilServer) {
					isShielded = true;
				}
				if (long.TryParse(lockedInfo[3], out timeLockedUntilServer) && timeLockedUntilServer == 1) {
					isPlayerActive = true;
				}
			}
		}

		/// <summary>
		/// Each raw entry is decoded in order by the constructor, so the output has the same length
		/// and order as the input.
		/// </summary>
		public static IList<BattleInboxMessage> CreateFromRawList(List<object> msgs) {
			var battleMsgs = new ELNERO_List<BattleInboxMessage>(); 
			
			for (int i = 0; i < msgs.Count; i++) {
				var msg = new BattleInboxMessage(msgs[i] as IDictionary<string, object>);
				battleMsgs.Add(msg);
			}
			
			return battleMsgs;
		}

		/// <summary>
		/// Each value under the key is a string in one of two formats. It is either JSON mapping
		/// level to count, like {"2":4,"3":1}, which gives two entries for that unit template, or
		/// "level:count", like "3:5", which gives one entry with level 3 and count 5. Entries are
		/// appended to unitList.
		/// </summary>
		void DecodeDeadUnitList(string key, IDictionary<string, object> dataMap, ELNERO_List<DeadUnitCount> unitList) {
			Dictionary<string, object> deadUnits = null;
			
			if (!DataAccessHelper.TryGetObject(key, dataMap, out deadUnits)) {
				return;
			}
			
			foreach (var pair in deadUnits) {
				var levelCountStr = pair.Value as string;
				
				// A value that is not a string stops decoding of all remaining units. Entries
				// added so far are kept.
				if (levelCountStr == null) {
					UnityEngine.Debug.LogError("Malformed unit count");
					return;
				}
				
				if (levelCountStr.StartsWith("{")) {
					var levelCounts = Json.Deserialize(levelCountStr) as Dictionary<string, object>;
					
					foreach (var pair2 in levelCounts) {
						var entry = new DeadUnitCount();
						entry.templateId = pair.Key;
						entry.level = Convert.ToInt32(pair2.Key);
						entry.count = Convert.ToInt32(pair2.Value);
						unitList.Add(entry);
					}
				} else {
					var tokens = levelCountStr.Split(':');
					
					// Anything other than exactly one colon, such as "3" or "3:5:1", also stops
					// decoding of the remaining units.
					if (tokens.Length != 2) {
						UnityEngine.Debug.LogError("Could not parse unit level/count");
						return;
					}
					
					var entry = new DeadUnitCount();
					entry.templateId = pair.Key;
					entry.level = Convert.ToInt32(tokens[0]);
					entry.count = Convert.ToInt32(tokens[1]);
					unitList.Add(entry);
				}
			}
		}
		
		/// <summary>
		/// This holds only for a battlegrounds battle type (stored value 1) where the defender
		/// realm type is also 1.
		/// </summary>
		public bool IsFakeBattlegroundsRealm() {
			return BattleType == BattleInboxMessage.BattleMessageType.BATTLEGROUNDS && defenderRealmType == 1;
		}

		public enum BattleMessageType {
			PVP,
			BATTLEGROUNDS,
		}
	}

	public class SystemInboxMessage : InboxMessage {
	    private const string MESSAGE = "msg";
		private const string ICON_ID = "iconId";
		private const string ADDTIME = "time";
		private const string START = "start";
	    private const string END = "end";
	    private const string REQS = "reqs";
		private const string LEVEL = "lvl";
		private const string FACTIONS = "factions";
		private const string COUNTRIES = "countries";
        private const string SHOWNEWIND = "shownewind";
		
		public static IList<SystemInboxMessage> CreateFromRawList(List<object> msgs) {
			var systemMsgs = new ELNERO_List<SystemInboxMessage>(); 
			
			for (int i = 0; i < msgs.Count; i++) {
				var msg = new SystemInboxMessage(msgs[i] as IDictionary<string, object>);
				systemMsgs.Add(msg);
			}
			
			return systemMsgs;
		}

		public string message;
		public string iconId;
		protected IList<string> requiredCountries;
		protected IList<Faction> requiredFactions;
		public bool showNewItemIndicator = true;
		public DateTime addTime = DateTime.MinValue;
		public DateTime startTime = DateTime.MinValue;
		public DateTime endTime = DateTime.MaxValue;
	    protected int minLevel = -1;

		public SystemInboxMessage() {
		}

		/// <summary>
		/// A missing start time is passed on as -1 and converted like any other server time.
		/// addTime copies it here, and PlayerInboxMessage replaces it with its own time field.
		/// </summary>
		public SystemInboxMessage(IDictionary<string, object> data) : base(data) {    
			startTime = ServerTime.ServerTimeToLocalTime(DataAccessHelper.GetLong(START, data, -1));
			addTime = startTime;
			long endTimeLong = DataAccessHelper.GetLong(END, data, -1);

			// -1 or any value at or beyond ServerTime.MaxServerMs means the message never expires.
			// Encode writes DateTime.MaxValue back as -1, so this case survives re-encoding.
			if (endTimeLong != -1 && endTimeLong < ServerTime.MaxServerMs) {
				endTime = ServerTime.ServerTimeToLocalTime(endTimeLong);
			} else {
				endTime = System.DateTime.MaxValue;
			}

			if (data.ContainsKey(MESSAGE)) {
				// For player messages the text is a plain string. Other messages carry a map from
				// language code to text.
				if (this is PlayerInboxMessage) {
					message = DataAccessHelper.GetString(MESSAGE, data, string.Empty);
				} else {
					var messages = DataAccessHelper.GetObject<IDictionary<string, object>>(MESSAGE, data);
					message = DataAccessHelper.GetString(LanguageManager.Instance.GetCurrentLanguage(), messages, string.Empty);
					iconId = DataAccessHelper.GetString(ICON_ID, data, string.Empty);

					// Fallback order for the text is the current language, then "en", then the
					// first key of the map. For example, a map holding only "de" gives the German
					// text to an English user.
					if (string.IsNullOrEmpty(message)) {
						message = DataAccessHelper.GetString("en", messages, string.Empty);
					}
					
					if (string.IsNullOrEmpty(message) && messages != null && messages.Count > 0 && messages.Keys.Count > 0) {
						foreach (var key in messages.Keys) {
							message = (string)messages[key];
							break;
						}
					}
				}
			}

			// Requirements are only set when a "reqs" map is present. Otherwise minLevel stays -1
			// and both lists stay null, which IsVisibleToUser reads as no restriction.
			if (data.ContainsKey(REQS)) {
				var reqs = data[REQS] as IDictionary<string, object>;
				minLevel = DataAccessHelper.GetInt(LEVEL, reqs, -1);
				requiredFactions = DataAccessHelper.GetEnumList<Faction>(FACTIONS, reqs);
				requiredCountries = DataAccessHelper.GetStringList(COUNTRIES, reqs);
			}
            if (data.ContainsKey(SHOWNEWIND)) {
                this.showNewItemIndicator = DataAccessHelper.GetBool(SHOWNEWIND, data);
            }
		}

		/// <summary>
		/// The checks run in a fixed order, and any failure hides the message. A message with empty
		/// text, or a current time outside the start to end window, is hidden. A level requirement
		/// only applies when minLevel is above 0. An empty or null faction or country list places
		/// no limit. When a list has entries, the player's realm faction or account country must
		/// appear in it.
		/// </summary>
		public virtual bool IsVisibleToUser(DateTime currentTimeUTC, PlayerAccount account, Realm playerRealm) {
			if (string.IsNullOrEmpty(message)) {
				return false;
			}
			
			if (currentTimeUTC < startTime || currentTimeUTC > endTime) {
				return false;
			}

			if (minLevel > 0 && playerRealm.data.level < minLevel) {
				return false;
			}

			if (requiredFactions != null && requiredFactions.Count > 0) {
				bool match = false;
				for (int i = 0; i < requiredFactions.Count; i++) {
					if (requiredFactions[i] == playerRealm.faction) {
						match = true;
						break;
					}
				}
				if (!match) {
					return false;
				}
			}

			if (requiredCountries != null && requiredCountries.Count > 0) {
				bool match = false;
				for (int i = 0; i < requiredCountries.Count; i++) {
					if (requiredCountries[i].Equals(account.country)) {
						match = true;
						break;
					}
				}
				if (!match) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Requirements are always written, even when none were decoded, so minLevel -1 and empty
		/// lists go out for an unrestricted message.
		/// </summary>
		public override IDictionary<string, object> Encode() {
			var data = base.Encode();
			data[START] = ServerTime.LocalTimeToServerMs(startTime);
			long endTimeSrvMs = -1;
			if (endTime != DateTime.MaxValue) {
				endTimeSrvMs = ServerTime.LocalTimeToServerMs(endTime);
			}
			data[END] = endTimeSrvMs;

			var reqs = new Dictionary<string, object>();
			reqs[LEVEL] = minLevel;
			// A list that was never set is written as an empty list.
			reqs[FACTIONS] = requiredFactions != null ? new List<Faction>(requiredFactions) : new List<Faction>();
			reqs[COUNTRIES] = requiredCountries != null ? new List<string>(requiredCountries) : new List<string>();
			data[REQS] = reqs;

			// The text is stored under the current language only. A reader in another language
			// finds it through the first-key fallback in the constructor.
			var msgs = new Dictionary<string, object>();
			msgs[LanguageManager.Instance.GetCurrentLanguage()] = message ?? string.Empty;
			data[MESSAGE] = msgs;
			data[ICON_ID] = iconId;
            data[SHOWNEWIND] = this.showNewItemIndicator;

			return data;
		}

		public virtual string GetMessage() {
			return message;
		}

		/// <summary>
		/// True only for local or player messages that are not join or invite requests. System and
		/// battle messages cannot be deleted.
		/// </summary>
		public bool CanDelete() {
			return !IsRequest() && (this is LocalInboxMessage || this is PlayerInboxMessage);
		}
	}

	public class PlayerInboxMessage : SystemInboxMessage
	{
		/// <summary>
		/// These constants are separate from the private ones in SystemInboxMessage and hold the
		/// same key strings.
		/// </summary>
		private const string MESSAGE = "msg";
		private const string ICON_ID = "iconId";
		private const string ADDTIME = "time";
		private const string SENDER_ID = "sId";
		private const string SENDER_NAME = "sNm";
		private const string RECEIVER_ID = "rId";
		private const string RECEIVER_NAME = "rNm";
		private const string GUILD_NAME = "gNm";
		private const string GUILD_ID = "gId";
		private const string ATTRIBUTES = "attr";

		public string senderId;
		public string senderName;
		public string receiverId;
		public string receiverName;
		public string guildName;
		public string guildId;
		public AttributeMap attributes = new AttributeMap();

		public string InviteCode {
			get {
				return attributes.GetString("invCode", string.Empty);
			}
		}

		public string GuildChatRoom {
			get {
				return attributes.GetString("gRoom", string.Empty);
			}
		}
		
		public PlayerInboxMessage() {}
		
		public PlayerInboxMessage(IDictionary<string, object> data) : base(data) { 
			// This replaces the addTime the base constructor copied from the start time with this
			// message's own "time" value.
			addTime = ServerTime.ServerTimeToLocalTime(DataAccessHelper.GetLong(ADDTIME, data));
		
			// The base constructor already read these two fields for player messages. Reading them
			// again here gives the same result.
			message = DataAccessHelper.GetString(MESSAGE, data, string.Empty);
			iconId = DataAccessHelper.GetString(ICON_ID, data, string.Empty);
			
			senderId = DataAccessHelper.GetString(SENDER_ID, data, string.Empty);
			senderName = DataAccessHelper.GetString(SENDER_NAME, data, string.Empty);
			
			receiverId = DataAccessHelper.GetString(RECEIVER_ID, data, string.Empty);
			receiverName = DataAccessHelper.GetString(RECEIVER_NAME, data, string.Empty);
			
			guildName = DataAccessHelper.GetString(GUILD_NAME, data, string.Empty);
			guildId = DataAccessHelper.GetString(GUILD_ID, data, string.Empty);
			
			if (data.ContainsKey(ATTRIBUTES)) {
				attributes = new AttributeMap(DataAccessHelper.GetObject<Dictionary<string, object>>(ATTRIBUTES, data));
			}
		}

		/// <summary>
		/// Player messages skip the base time, level, faction and country filters.
		/// </summary>
		public override bool IsVisibleToUser(DateTime currentTimeUTC, PlayerAccount account, Realm playerRealm) {
			return true;
		}
		
		public override IDictionary<string, object> Encode() {
			// The base writes MESSAGE as a language map, and it is overwritten here with the plain
			// string that the constructor's player branch expects.
			var data = base.Encode();
			data[ADDTIME] = ServerTime.LocalTimeToServerMs(addTime);
			data[MESSAGE] = message;
			data[ICON_ID] = iconId;
			
			data[SENDER_ID] = senderId;
			data[SENDER_NAME] = senderName;
			
			data[RECEIVER_ID] = receiverId;
			data[RECEIVER_NAME] = receiverName;
			
			data[GUILD_NAME] = guildName;
			data[GUILD_ID] = guildId;
			
			if(attributes != null) {
				data[ATTRIBUTES] = attributes;
			}
			return data;
		}

		/// <summary>
		/// Stored text wins: for G_MSG it is prefixed with the sender's name, and other types
		/// return it as is. Without text, the line is built from the localized key "guild.message."
		/// plus the type name, for example "guild.message.G_KCK". That key is formatted with the
		/// guild and sender names, or with the new role for G_RCHG. The result is wrapped in a font
		/// tag.
		/// </summary>
		public override string GetMessage() {
			string gName = string.Format("<font color=yellow>{0}</font>", guildName);
			// An empty sender name is shown as "Player".
			string pName = string.Format("<font color=yellow>{0}</font>", string.IsNullOrEmpty(senderName) ? "Player" : senderName);
			
			if (!string.IsNullOrEmpty(base.GetMessage())) {
				string m = base.GetMessage();
				if (type == MessageType.G_MSG) {
					m = string.Format("{0}: {1}", pName, m);
				}
				return m;
			}

			string content = string.Empty;
			if (type == MessageType.G_RCHG) {
				var role = attributes.getEnum<GuildMemberRole>("newRole", GuildMemberRole.UNDEFINED);
				content = string.Format(LanguageManager.TryAndGetLocString(string.Format("guild.message.{0}", type.ToString()), null), LanguageManager.TryAndGetString(role, null));
			} else {
				content = string.Format(LanguageManager.TryAndGetLocString(string.Format("guild.message.{0}", type.ToString()), null), gName, pName);
			}
			content = string.Format("<font face=h2>{0}</font>", content);
			return content;
		}
	}

	public class LocalInboxMessage : SystemInboxMessage {
		public const string ICON = "icon";
		public string iconName;
		public string source = string.Empty;

		/// <summary>
		/// Device-made messages get a fresh 32-character id (Guid "N" format, hex digits with no
		/// hyphens). They start now and never expire, and empty requirement lists stand in for
		/// null.
		/// </summary>
		public LocalInboxMessage() : base() {
			id = Guid.NewGuid().ToString("N");
			requiredCountries = new List<string>();
			requiredFactions = new List<Faction>();
			type = MessageType.MSG;
			startTime = ServerTime.ServerNow;
			endTime = DateTime.MaxValue;
		}

		public LocalInboxMessage(IDictionary<string, object> data) : base(data) {
			iconName = DataAccessHelper.GetString(ICON, data, string.Empty);
		}

		/// <summary>
		/// Like player messages, local messages skip every visibility filter.
		/// </summary>
		public override bool IsVisibleToUser(DateTime currentTimeUTC, PlayerAccount account, Realm playerRealm) {
			return true;
		}
		
		public override IDictionary<string, object> Encode() {
			var data = base.Encode();
			// The icon is written as an empty string when none was set.
			data[ICON] = iconName ?? string.Empty;
			return data;
		}
    }
}
