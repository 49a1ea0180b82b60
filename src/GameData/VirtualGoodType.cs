/*
 * Virtual good kinds; ADVISOR is first, so it is the zero default.
 */
namespace GameData
{
    public enum VirtualGoodType
    {
        ADVISOR,
        GOLD,
        IRONITE,
        CRYSTAL,
        PROTECTION,
        PACKAGE,
        WORKSHOP,
        BUILDING
    }
}
