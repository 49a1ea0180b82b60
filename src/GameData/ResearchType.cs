/*
 * Research kinds for unit, building and spell levels and for unit upgrades.
 */
namespace GameData
{
    public enum ResearchType
    {
        UNDEFINED,

        UNIT_LEVEL,
        BUILDING_LEVEL,

        UNIT_UPGRADE,
        SPELL_LEVEL
    }
}
