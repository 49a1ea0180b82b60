/*
 * Sorting values kept within ±32767, the signed 16-bit range; base layers take consecutive steps
 * up from -32767, and particles and selection take wider steps.
 */
namespace GameData
{
    public enum DrawOrderings
    {
        MIN_ORDER               = -32767,
        /// <summary>
        /// BASEMAPS equals MIN_ORDER, so ToString on -32767 may return either name.
        /// </summary>
        BASEMAPS                = -32767,
        BUILDING_GRID           = -32766,
        BUILDING_BASEMENT       = -32765,
        BUILDING_SHADOW         = -32764,
        BUILDING_DEBRIS         = -32763,
        BUILDING_RETICLE        = -32762,
        UNIT_SHADOW             = -32761,
        UNIT_GROUNDEFFECT       = -32760,
        UNIT_RETICLE            = -32759,
        MAIN_SPRITES            = -32758,
        GROUND_PARTICLES        = -27767,
        AIR_PARTICLES           = -27267,
        SELECTED_BUILDINGS      = -26767,
        MAX_ORDER               =  32767,
    }
}
