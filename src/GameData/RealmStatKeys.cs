/*
 * Realm stat keys with a dotted prefix: "p." for PVP, "b." for BG and "t." for tournament.
 */
namespace GameData
{
    public static class RealmStatKeys
    {
        public const string PVP_DEF_STARS_TOTAL = "p.dst";
        public const string PVP_ATT_STARS_TOTAL = "p.ast";

        public const string BG_DEF_STARS_TOTAL = "b.dst";
        public const string BG_ATT_STARS_TOTAL = "b.ast";

        public const string TOURNAMENT_LAST_TARGETATTACK = "t.ta";
    }
}
