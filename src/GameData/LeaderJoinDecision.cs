/*
 * A leader's join decisions: accept, reject, or reject and block; ACCEPT is zero.
 */
namespace GameData
{
    public enum LeaderJoinDecision
    {
        ACCEPT,
        REJECT,
        REJECT_AND_BLOCK,
    }
}
