/*
 * Quest node kinds: info, battle or skirmish, with UNDEFINED at zero.
 */
namespace GameData
{
    public enum QuestNodeType
    {
        UNDEFINED,
        INFO,
        BATTLE,
        SKIRMISH,
    }
}
