/*
 * Factions; NONE is the zero default and ALL is a separate value.
 */
namespace GameData
{
    public enum Faction
    {
        NONE,

        ALL,
        DWARVES,
        HUMANS,
        TEGU,
        ELVES,
        ORCS,
        MERCS,
        HALFLINGS,
        ALKONS,

        NATURE
    }
}
