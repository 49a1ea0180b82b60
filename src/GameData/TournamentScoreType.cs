/*
 * Tournament scoring kinds, trophies through stars, with values 1 to 4.
 */
namespace GameData
{
    public enum TournamentScoreType
    {
        UNDEFINED = 0,

        TROPHIES = 1,
        LOOT_GOLD = 2,
        LOOT_IRONITE = 3,
        STARS = 4
    }
}
