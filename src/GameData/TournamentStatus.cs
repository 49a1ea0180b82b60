/*
 * Tournament states; RESOLVING is 3, numerically after COMPLETE at 2.
 */
namespace GameData
{
    public enum TournamentStatus
    {
        UNDEFINED = 0,

        ACTIVE = 1,
        COMPLETE = 2,
        RESOLVING = 3
    }
}
