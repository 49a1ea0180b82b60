/*
 * How a spell targets: an area, a single target or the whole battlefield.
 */
namespace GameData
{
    public enum SpellTargetingType
    {
        NONE,
        AOE,
        SINGLE,
        BATTLEFIELD
    }
}
