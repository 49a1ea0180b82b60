/*
 * Currencies; NUM_CURRENCY_TYPES is 6, counting UNDEFINED, and must stay last to remain the count.
 */
namespace GameData
{
    public enum ResourceCurrency
    {
        UNDEFINED,

        GOLD,
        IRONITE,
        CRYSTAL,
        CASH,
        BG_VOTES,

        NUM_CURRENCY_TYPES
    }
}
