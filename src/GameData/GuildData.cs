/*
 * Holds one guild's profile as decoded from a server dictionary, plus helpers the UI uses to read
 * counts, scores and join rules. The dictionary constructor reads scalar fields with defaults,
 * builds the member list sorted by points, and wraps the optional "stats" map, which most getters
 * read. Encode writes the profile fields and stats back into a new dictionary. Members, blockList,
 * rank and maxSize are read but not encoded.
 */
namespace GameData {
	using System.Collections.Generic;
	using System;
	using MiniJSON;
	using GarleVel.Utils;
	using GarleVel.Realm;
	using UnityEngine;
	
	public class GuildData : DictionaryEncodable {

		public string id;
		public string name;
		public Faction faction;
		public string icon;
		public string slogan;
		public int minLevel;
		public int minScore;
		public GuildJoinRule joinRule;
		/// <summary>
		/// Starts as an empty map, so the stat getters return their defaults when the server sends
		/// no "stats" key.
		/// </summary>
		public AttributeMap stats = new AttributeMap();
		public IList<GuildMemberData> members;
		public IList<string> blockList;
		public int rank;
		public string room;
		public int maxSize;

		public GuildData() {

		}

		public GuildData(IDictionary<string, object> data) {
			id = DataAccessHelper.GetString("id", data);
			name = DataAccessHelper.GetString("name", data);
			faction = DataAccessHelper.GetEnum<Faction>("faction", data);
			icon = DataAccessHelper.GetString("icon", data);
			slogan = DataAccessHelper.GetString("slogan", data);
			// The defaults (level 1, score 0) are the values GetLocalizedRequirement treats as "no
			// requirement".
			minLevel = DataAccessHelper.GetInt("minLevel", data, 1);
			minScore = DataAccessHelper.GetInt("minScore", data, 0);
			joinRule = DataAccessHelper.GetEnum<GuildJoinRule>("joinRule", data);

			// When the key is absent, members stays null, which is why GetMember and ContainsRealm
			// check for null first.
			if (data.ContainsKey("members")) {
				parseMemberInfo(data["members"] as List<object>);
			}
			if(data.ContainsKey("stats")) {
				stats = new AttributeMap(data["stats"] as IDictionary<string, object>);
			}
			if (data.ContainsKey("blockList")) {
				blockList = DataAccessHelper.GetStringList("blockList", data);
			}
			rank = DataAccessHelper.GetInt("rank", data, 0);
			room = DataAccessHelper.GetString("room", data, string.Empty);
			maxSize = DataAccessHelper.GetInt("maxSize", data, 0);
		}

		/// <summary>
		/// Replaces any existing list. With sort on (the default), members end up in descending
		/// point order.
		/// </summary>
		private void parseMemberInfo(List<object> memberListInfo, bool sort = true) {
			members = new List<GuildMemberData>();
			for (int i = 0; i < memberListInfo.Count; i++) {
				members.Add(new GuildMemberData(memberListInfo[i] as IDictionary<string, object>));
			}

			// Comparing y to x reverses the order, so members with points 50 and 120 come out as
			// 120, then 50.
			if(sort) {
				(members as List<GuildMemberData>).Sort(delegate (GuildMemberData x, GuildMemberData y) {
					return y.GetPoints().CompareTo(x.GetPoints());
				});
			}
		}

		/// <summary>
		/// Enum fields are stored as enum values here, not as strings.
		/// </summary>
		public IDictionary<string, object> Encode() {
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = id;
			data["name"] = name;			
			data["faction"] = faction;			
			data["icon"] = icon;
			data["slogan"] = slogan;
			data["minLevel"] = minLevel;			
			data["joinRule"] = joinRule;
			data["room"] = room;
			data["minScore"] = minScore;
			
			if (stats != null) {
				data["stats"] = stats.Encode();
			}
			
			return data;
		}

		/// <summary>
		/// A "members" stat takes priority over the decoded list. With stats {members: 12} and 3
		/// decoded members, this returns 12. Without that stat it returns 3, or 0 when members is
		/// null.
		/// </summary>
		public int GetMemberCount() {
			return stats.GetInt("members", members == null ? 0 : members.Count);
		}

		public GuildMemberData GetMember(string playerId) {
			if (members == null) {
				return null;
			}

			for(int i = 0; i < members.Count; i++) {
				if(members[i].pId == playerId) {
					return members[i];
				}
			}
			// The warning is only logged when a list exists but has no match. A null list returns
			// quietly.
			Debug.LogWarning("Member not found");
			return null;
		}

		public bool ContainsRealm(string realmId) {
			if(members == null) {
				return false;
			}

			for(int i = 0; i < members.Count; i++) {
				if(members[i].rId == realmId) {
					return true;
				}
			}
			return false;
		}

		public int GetPoints() {
			return stats.GetInt("score", 0);
		}

		public int GetBattlesWon() {
			return stats.GetInt("wins", 0);
		}

		public int GetHighestMemberPoints() {
			return stats.GetInt("hrp", 0);
		}

		public DateTime GetCreationDate() {
			long created = stats.GetLong("createdt", 0);
			return ServerTime.ParseServerTime(created);
		}

		/// <summary>
		/// maxSize defaults to 0 when absent, so such a guild counts as full even with no members.
		/// </summary>
		public bool IsFull() {
			return GetMemberCount() >= maxSize;
		}

		/// <summary>
		/// Both limits are inclusive, and both must be met. The level checked is the stronghold
		/// level.
		/// </summary>
		public bool MeetsRequirements(Realm realm) {
			return realm.data.GetStrongholdLevel() >= minLevel && realm.data.score >= minScore;
		}

		public string GetLocalizedRequirement() {
			// Only one requirement is shown, and the level wins. For minLevel 3 and minScore 500,
			// only the level text is returned. The "{0}" fallback is used when no localized string
			// exists.
			if (minLevel > 1) {
				return String.Format(LanguageManager.TryAndGetLocString("guild.edit.levelReq.minLevel", "{0}"), minLevel);
			} else if (minScore > 0) {
				return String.Format(LanguageManager.TryAndGetLocString("guild.edit.levelReq.minScore", "{0}"), minScore.FormatInteger(" "));
			}			
			return String.Format(LanguageManager.TryAndGetLocString("guild.edit.levelReq.none", null));
		}
	}
}
