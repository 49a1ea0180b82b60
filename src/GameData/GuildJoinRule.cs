/*
 * Guild join rules with explicit values, with UNDEFINED at zero.
 */
namespace GameData
{
    public enum GuildJoinRule
    {
        UNDEFINED = 0,
        ALL_WELCOME = 1,
        INVITE_ONLY = 2,
        CLOSED = 3
    }
}
