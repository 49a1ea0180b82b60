using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
    /// <summary>
    /// This class is used by the client to parse a hit list of server existing
    /// targets that the client can verify. This allows the client to verify that
    /// it hasn't clicked on something so stale that it doesn't even exist in the PvP
    /// server database anymore.
    /// </summary>
    public class PvpTargetData
    {
        /// <summary>
        /// These values are matched by name against the "t" string in the server data, so renaming
        /// them breaks parsing.
        /// </summary>
        public enum ServerPvpTargetType
        {
            FH,
            FL,
            IW,
            IL,
            LH,
            LL
        }

        private const string REALM_ID = "rId";
        private const string PLAYER_ID = "pId";
        private const string FACTION = "f";
        private const string PLAYER_NAME = "pName";
        private const string PLAYER_LEVEL = "l";
        private const string BATTLE_SECONDS_AGO = "sAgo";
        private const string TYPE = "t";
        private const string STRONGHOLD_LEVEL = "sl";

        public string realmId;
        public string playerId;
        public Faction faction;
        public string playerName;
        public int playerLevel;
        public int battleSecondsAgo;
        public ServerPvpTargetType targetType;
        public int strongholdLevel;

        public PvpTargetData()
        {

        }

        /// <summary>
        /// Reads one hit-list row using the server's short keys. A level of -1 means none was sent,
        /// and a stronghold level of 0 means the same.
        /// </summary>
        public PvpTargetData(IDictionary<string, object> data)
        {
            realmId = DataAccessHelper.GetString(REALM_ID, data);
            faction = DataAccessHelper.GetEnum<Faction>(FACTION, data);
            playerId = DataAccessHelper.GetString(PLAYER_ID, data);
            // StripNewLines is called directly on the result, so a missing name must still come
            // back as a string.
            playerName = DataAccessHelper.GetString(PLAYER_NAME, data).StripNewLines();
            playerLevel = DataAccessHelper.GetInt(PLAYER_LEVEL, data, -1);
            battleSecondsAgo = DataAccessHelper.GetInt(BATTLE_SECONDS_AGO, data);
            targetType = DataAccessHelper.GetEnum<ServerPvpTargetType>(TYPE, data);
            strongholdLevel = DataAccessHelper.GetInt(STRONGHOLD_LEVEL, data, 0);
        }
    }
}
