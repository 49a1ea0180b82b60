/*
 * Shop sections with explicit values 0 to 8; this is the type that IBuyableItem.Shop returns.
 */
namespace GameData
{
    public enum Shop
    {
        NONE = 0,

        CURRENCY = 1,
        RESOURCES = 2,

        PRODUCTIVITY = 3,
        DEFENCES = 4,

        SUMMON_GATES = 5,

        SPECIAL_OFFERS = 6,
        PACKAGES = 7,
        HALFLING = 8
    }
}
