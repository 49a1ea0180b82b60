/*
 * Difficulty levels EASY to HARD as 1 to 3, with UNDEFINED at zero.
 */
namespace GameData
{
    public enum BattlegroundsDifficulty
    {
        UNDEFINED = 0,

        EASY = 1,
        MEDIUM = 2,
        HARD = 3,
    }
}
