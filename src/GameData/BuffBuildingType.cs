/*
 * Kinds of building buff, UNIT_BUILD through MINE_YIELD, starting at zero.
 */
namespace GameData
{
    public enum BuffBuildingType
    {
        UNIT_BUILD,
        UNIT_UPGRADE,
        WORKER_SPEED,
        SPELL_COST,
        DEFENSE_HP,
        MINE_YIELD
    }
}
