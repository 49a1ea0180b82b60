/*
 * Builds one leaderboard row from a server key/value dictionary and decides whether that row's
 * player can be attacked. The data constructor reads each field with DataAccessHelper, using
 * defaults such as "--" for nationality and -1 for level and rank. It then turns an optional
 * pipe-separated lock string into four flags by comparing its timestamps against the current
 * server time. When the payload carries the attackable key, that server value alone decides
 * IsAttackable; otherwise the four lock flags do. GetAttackFailReason turns the same state into a
 * localized message for the UI.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
    /// <summary>
    /// Represent a single line on a leaderboard page view. 
    /// </summary>
    public class LeaderboardEntry
    {
        private const string REALM_ID = "realmId";
        private const string SCORE = "score";
        private const string FACTION = "faction";        
        private const string NATIONALITY = "nationality";
        private const string PLAYER_ID = "playerId";
        private const string PLAYER_NAME = "playerName";
        private const string PLAYER_LEVEL = "lvl";
        private const string LOCK_INFO = "lockInfo";
        private const string RANK = "rank";
        private const string ATTACKABLE = "att";
        private const string PVP_ATTACK_STARS = "pas";
        private const string PVP_DEFENSE_STARS = "pds";
        private const string WEEKLY_ATTACK_STARS = "was";
        private const string WEEKLY_DEFENSE_STARS = "wds";
        private const string GUILD_NAME = "gn";
        private const string GUILD_ICON = "gi";

        public string realmId;
        public int score;        
        public Faction faction;
        public string nationality;
        public string playerId;
        public string playerName;
        public int playerLevel;
        public int playerRank;
        public bool isLockedForBattleView;
        public bool isLockedInBattle;
        public bool isShielded;
        public bool isPlayerActive;
        public int pvpAttackStars;
        public int pvpDefenseStars;
        public int wklyTournamentAttackStars;
        public int wklyTournamentDefenseStars;
        public string guildName;
        public string guildIcon;

        /// <summary>
        /// Server-sent attack flag, consulted only when isLeaderboardV2 is set.
        /// </summary>
        private bool isAttackable;
        /// <summary>
        /// Set only when the payload contains the attackable key, which switches IsAttackable from
        /// the lock flags to isAttackable.
        /// </summary>
        private bool isLeaderboardV2;


        /// <summary>
        /// Leaves every field at its default, so a row built this way reports attackable: all four
        /// lock flags are false and the V2 path is off.
        /// </summary>
        public LeaderboardEntry()
        {

        }

        public LeaderboardEntry(IDictionary<string, object> data)
        {
            realmId = DataAccessHelper.GetString(REALM_ID, data);
            score = DataAccessHelper.GetInt(SCORE, data);
            faction = DataAccessHelper.GetEnum<Faction>(FACTION, data);
            nationality = DataAccessHelper.GetString(NATIONALITY, data, "--");
            playerId = DataAccessHelper.GetString(PLAYER_ID, data);
            playerName = DataAccessHelper.GetString(PLAYER_NAME, data).StripNewLines();
            playerLevel = DataAccessHelper.GetInt(PLAYER_LEVEL, data, -1);
            playerRank = DataAccessHelper.GetInt(RANK, data, -1);
            pvpAttackStars = DataAccessHelper.GetInt (PVP_ATTACK_STARS, data, 0);
            pvpDefenseStars = DataAccessHelper.GetInt (PVP_DEFENSE_STARS, data, 0);
            wklyTournamentAttackStars = DataAccessHelper.GetInt (WEEKLY_ATTACK_STARS, data, 0);
            wklyTournamentDefenseStars = DataAccessHelper.GetInt (WEEKLY_DEFENSE_STARS, data, 0);
            guildName = DataAccessHelper.GetString(GUILD_NAME, data, null);
            guildIcon = DataAccessHelper.GetString(GUILD_ICON, data, null);
            // The empty-string default means a missing lock entry skips all lock parsing and
            // leaves the four flags false.
            string lockInfo = DataAccessHelper.GetString(LOCK_INFO, data, string.Empty);
            if (lockInfo.Length > 0)
            {
                // The lock parts hold server-time milliseconds, so the local UTC clock is
                // converted to the same scale before comparing.
                long now = ServerTime.LocalTimeToServerMs(DateTime.UtcNow);
                string[] lockParts = lockInfo.Split('|');
                long ticks;
                // A lock counts only while its expiry is still in the future; an unparsable or
                // past value leaves the flag false. E.g. with now at 1000, a first part of "1500"
                // sets isLockedForBattleView.
                if (long.TryParse(lockParts[0], out ticks) && now < ticks)
                    isLockedForBattleView = true;
                if (long.TryParse(lockParts[1], out ticks) && now < ticks)
                    isLockedInBattle = true;
                if (long.TryParse(lockParts[2], out ticks) && now < ticks)
                    isShielded = true;
                // The fourth part is compared as a marker rather than a timestamp: only the exact
                // value 1 sets isPlayerActive.
                if (long.TryParse(lockParts[3], out ticks) && ticks == 1)
                    isPlayerActive = true;
            }

            // If ATTACKABLE is not even set on leaderboard V2, then simply fall back
            // to the previous logic where attack lock was determined as a product
            // of shields and locks.
            if (data.ContainsKey(ATTACKABLE))
            {
                isLeaderboardV2 = true;
                isAttackable = DataAccessHelper.GetBool(ATTACKABLE, data);
            }
        }

        public bool IsAttackable()
        {
            if (isLeaderboardV2)
                return isAttackable;
            // Legacy rule: any one of the lock, battle, shield or activity flags blocks the
            // attack.
            return !isLockedInBattle && !isLockedForBattleView && !isShielded && !isPlayerActive;
        }
		
		public string GetAttackFailReason()
		{
            // The targeted-attack cooldown is checked first and takes precedence over every
            // per-row reason; the time left is formatted from whole seconds.
            if (!TournamentsManager.Instance.CanUseTargetedAttack())
            {
                return string.Format(Localization.Get("leader.attackRealm.unavailabled.targetedAttack"),
                    TimeUtils.TimeDurationToString((int)TournamentsManager.Instance.GetTargetedAttackTimeLeft().TotalSeconds, " ", "time.none")
                );
            }
            if (this.isLockedInBattle || this.isLockedForBattleView)
				return Localization.Get ("errdialog.attack.locked.msg");
			
			if (this.isShielded)
				return Localization.Get ("errdialog.attack.shield.msg");
			
			if (this.isPlayerActive)
				return Localization.Get ("errdialog.attack.unavailable.msg");
			
			// Generic message for when none of the row's flags explain the failure, e.g. when only
			// the server attackable flag blocked it.
			return Localization.Get ("leader.attackRealm.unavailable");
		}
    }
}
