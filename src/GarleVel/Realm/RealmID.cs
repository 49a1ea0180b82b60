/*
 * Classifies realm identifiers by their leading prefix, and player identifiers by a bot prefix, so
 * callers can tell special realms such as replays or quests from normal ones. The realm prefix
 * checks ignore case, while the bot checks compare case-sensitively.
 */
using System;

using GameData;

namespace GarleVel.Realm
{
	/// <summary>
	/// RealmId helper/convenience methods
	/// </summary>
	public static class RealmID
	{
		public const string PREFIX_FUX_REALM = "fux_";
		public const string PREFIX_REPLAY_ATTACKER = "battle_attacker_"; // Preserve this string, it allows replays to recorded before this code is live
		public const string PREFIX_REPLAY_DEFENDER = "battle_defender_"; // Preserve this string, it allows replays to recorded before this code is live
		public const string PREFIX_QUEST_REALM = "fake_";
		public const string PREFIX_BOT_PLAYERID = "pvp_fake_";

		//	===========================================
		public static bool IsFUX(string realmId) {
			// Throws on a null realmId, as do the replay and quest checks; only IsNormalRealmId
			// and the bot checks test for null first.
			return realmId.StartsWith(PREFIX_FUX_REALM, StringComparison.OrdinalIgnoreCase);
		}

		//	===========================================
		public static bool IsReplay(string realmId) {
			// True when either replay prefix matches, e.g. "battle_defender_7" passes through the
			// defender check.
			return IsReplayAttacker(realmId) || IsReplayDefender(realmId);
		}

		//	===========================================
		public static bool IsReplayAttacker(string realmId) {
			return realmId.StartsWith(PREFIX_REPLAY_ATTACKER, StringComparison.OrdinalIgnoreCase);
		}	

		//	===========================================
		public static bool IsReplayDefender(string realmId) {
			return realmId.StartsWith(PREFIX_REPLAY_DEFENDER, StringComparison.OrdinalIgnoreCase);
		}

		//	===========================================
		public static bool IsQuest(string realmId) {
			return realmId.StartsWith(PREFIX_QUEST_REALM, StringComparison.OrdinalIgnoreCase);
		}

		//	===========================================
		public static bool IsNormalRealmId(string realmId) {
			// Normal means non-empty with no underscore after the first character: "fux_12" is not
			// normal, "12345" is, and an underscore only at index 0, as in "_12", still counts as
			// normal.
			return !( string.IsNullOrEmpty(realmId) || realmId.IndexOf('_') > 0 );
		}

		//	===========================================
		public static bool IsBotRealm(RealmInstance realmInstance) {
			// Tests the identifier's playerId rather than a realm id; a null identifier or an
			// empty playerId gives false.
			return realmInstance.identifier != null
				&& !string.IsNullOrEmpty( realmInstance.identifier.playerId )
				&& realmInstance.identifier.playerId.StartsWith(PREFIX_BOT_PLAYERID);
		}

		//	===========================================
		public static bool IsBotRealm(string playerId) {
			return !string.IsNullOrEmpty(playerId) && playerId.StartsWith(PREFIX_BOT_PLAYERID);
		}
	
	}
}
