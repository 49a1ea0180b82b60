/*
 * Reward states AVAILABLE and CLAIMED, with UNDEFINED at zero.
 */
namespace GameData
{
    public enum RewardStatus
    {
        UNDEFINED,
        AVAILABLE,
        CLAIMED
    }
}
