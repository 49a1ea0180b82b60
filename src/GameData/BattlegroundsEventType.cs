/*
 * Battleground event kinds, with NONE as the zero default value.
 */
namespace GameData
{
    public enum BattlegroundsEventType
    {
        NONE,
        ORC_INVASION,
        GOBLIN_INSURRECTION
    }
}
