
/*
 * String keys that name player attributes, grouped into chat bans, a staff flag, battleground
 * standing and guild membership. The dotted prefixes keep each group's keys apart.
 */
namespace GarleVel.Player
{
    public static class PlayerAttribKeys
    {
        /// <summary>
        /// Both chat ban keys start with banned.chat, and the expiry key adds one more segment to
        /// it.
        /// </summary>
        public const string BANNED_FROM_CHAT = "banned.chat";
        public const string TEMP_CHAT_BAN_EXPIRY = "banned.chat.expiry";

        // ELNERO STAFF Attributes
        public const string ELNERO_STAFF = "staff";

        // Battleground Attributes;
        public const string BG_REALM_ID = "bg.rId";
        public const string BG_RANK = "bg.rank";
        public const string BG_FACTION = "bg.faction";
        public const string BG_SWITCHCOUNT = "bg.switch";
        public const string BG_POINTS = "bg.pts";
        public const string BG_WINS = "bg.win";
        public const string BG_LOSSES = "bg.loss";
        public const string BG_DIFFICULTY = "bg.diff";
        public const string BG_LAST_BATTLE = "bg.lastbattle.ts";

        /// <summary>
        /// Guild keys share the g. prefix.
        /// </summary>
        public const string GUILD_ID = "g.Id";
        public const string GUILD_LAST_UNITS_REQUEST = "g.lrq";
    }
}
