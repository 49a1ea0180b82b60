/*
 * Bit flags for special battleground tiles: a summon gate, gold and ironite outposts and faction
 * homes in three tiers each, plus combined masks for testing whole groups with a bitwise AND.
 */
using System;

namespace GameData
{
    [Flags]
    public enum BattlegroundsSpecialTile
    {
        NONE = 0,

        /// <summary>
        /// Bit 0 is unused, so the first flag has the value 2.
        /// </summary>
        SUMMON_GATE = 1 << 1,

        GOLD_OUTPOST_1 = 1 << 2,
        GOLD_OUTPOST_2 = 1 << 3,
        GOLD_OUTPOST_3 = 1 << 4,

        IRONITE_OUTPOST_1 = 1 << 5,
        IRONITE_OUTPOST_2 = 1 << 6,
        IRONITE_OUTPOST_3 = 1 << 7,

        DWARF_HOME_1 = 1 << 8,
        DWARF_HOME_2 = 1 << 9,
        DWARF_HOME_3 = 1 << 10,

        HUMAN_HOME_1 = 1 << 11,
        HUMAN_HOME_2 = 1 << 12,
        HUMAN_HOME_3 = 1 << 13,

        TEGU_HOME_1 = 1 << 14,
        TEGU_HOME_2 = 1 << 15,
        TEGU_HOME_3 = 1 << 16,

        ORC_HOME_1 = 1 << 17,
        ORC_HOME_2 = 1 << 18,
        ORC_HOME_3 = 1 << 19,

        /// <summary>
        /// GOLD_LOOT is 4 | 8 | 16 = 28; LOOT merges it with IRONITE_LOOT.
        /// </summary>
        GOLD_LOOT = GOLD_OUTPOST_1 | GOLD_OUTPOST_2 | GOLD_OUTPOST_3,
        IRONITE_LOOT = IRONITE_OUTPOST_1 | IRONITE_OUTPOST_2 | IRONITE_OUTPOST_3,
        LOOT = GOLD_LOOT | IRONITE_LOOT,

        HUMAN_HOME = HUMAN_HOME_1 | HUMAN_HOME_2 | HUMAN_HOME_3,
        DWARF_HOME = DWARF_HOME_1 | DWARF_HOME_2 | DWARF_HOME_3,
        TEGU_HOME = TEGU_HOME_1 | TEGU_HOME_2 | TEGU_HOME_3,

        /// <summary>
        /// Each tier mask covers the tegu, human and dwarf homes only, not the orc home.
        /// </summary>
        HOME_1 = TEGU_HOME_1 | HUMAN_HOME_1 | DWARF_HOME_1,
        HOME_2 = TEGU_HOME_2 | HUMAN_HOME_2 | DWARF_HOME_2,
        HOME_3 = TEGU_HOME_3 | HUMAN_HOME_3 | DWARF_HOME_3,
    }
}
