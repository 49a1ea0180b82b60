/*
 * Guild member roles, LEADER to MEMBER as 1 to 3, with UNDEFINED at zero.
 */
namespace GameData
{
    public enum GuildMemberRole
    {
        UNDEFINED = 0,
        LEADER = 1,
        CO_LEADER = 2,
        MEMBER = 3,
    }
}
