/*
 * Battleground event reward kinds, with NONE as the zero default.
 */
namespace GameData
{
    public enum BattlegroundsEventRewardType
    {
        NONE,
        TOP_PLAYER,
        TOP_FACTION_PLAYER,
        TOP_FACTION
    }
}
