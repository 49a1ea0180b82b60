/*
 * Terrain bit flags, with PLAYABLE and UNPLAYABLE masks grouping the single terrains.
 */
using System;

namespace GameData
{
    [Flags]
    public enum BattlegroundsTerrain
    {
        UNDEFINED   = 0,

        IMPASSABLE  = (1 << 1),
        WATER       = (1 << 2),

        PLAINS      = (1 << 3),
        FOREST      = (1 << 4),
        SWAMP       = (1 << 5),
        MOUNTAINS   = (1 << 6),

        URBAN       = (1 << 7),

        /// <summary>
        /// PLAYABLE is 8|16|32|64|128 = 248 and UNPLAYABLE is 2|4 = 6; bit 0 is unused.
        /// </summary>
        PLAYABLE    = PLAINS | FOREST | SWAMP | MOUNTAINS | URBAN,
        UNPLAYABLE  = IMPASSABLE | WATER
    }
}
