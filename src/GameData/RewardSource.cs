/*
 * Where a reward came from, with UNDEFINED at zero.
 */
namespace GameData
{
    public enum RewardSource
    {
        UNDEFINED,
        BATTLEGROUNDS,
        WEEKLY_TOURNAMENT,
        GIFT,
        BG_EVENT,
    }
}
