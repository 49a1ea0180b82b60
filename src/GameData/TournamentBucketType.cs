/*
 * Tournament bucket kinds; STRONGHOLD_LEVEL is the only one besides UNDEFINED.
 */
namespace GameData
{
    public enum TournamentBucketType
    {
        UNDEFINED = 0,

        STRONGHOLD_LEVEL = 1
    }
}
