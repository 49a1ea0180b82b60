/*
 * Reward kinds: three resources or a building, with UNDEFINED at zero.
 */
namespace GameData
{
    public enum RewardType
    {
        UNDEFINED,
        GOLD,
        IRONITE,
        CRYSTALS,
        BUILDING
    }
}
