/*
 * Tournament types; WEEKLY, value 1, is the only one besides UNDEFINED.
 */
namespace GameData
{
    public enum TournamentType
    {
        UNDEFINED = 0,

        WEEKLY = 1,
    }
}
