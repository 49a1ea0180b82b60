/*
 * Requirement kinds returned by IQuestRequirement.Type(); Reputation is the zero default.
 */
namespace GameData
{
    public enum QuestRequirementType
    {
        Reputation,
        XP,
        Battle,
    }
}
