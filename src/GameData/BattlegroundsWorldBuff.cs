/*
 * World buffs for gold or ironite production, with NONE at zero.
 */
namespace GameData
{
    public enum BattlegroundsWorldBuff
    {
        NONE = 0,

        GOLD_PRODUCTION = 1,
        IRONITE_PRODUCTION = 2,
    }
}
