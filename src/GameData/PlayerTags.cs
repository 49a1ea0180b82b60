/*
 * Short string codes that tag players; for example SPENDER_GOLD is "SG" and CHEATER is "CH".
 */
namespace GameData
{
    public static class PlayerTags
    {
        public const string SPENDER_BASIC = "SB";
        public const string SPENDER_GOLD = "SG";
        public const string SPENDER_PLATINUM = "SP";

        public const string SPENDER_PACKAGE = "SPKG";
        public const string CHEATER = "CH";

        public const string NINE_YOU = "9YOU";
    }
}
