/*
 * A quest requirement that reports its QuestRequirementType kind through a method.
 */
namespace GameData
{
    public interface IQuestRequirement
    {
        QuestRequirementType Type();
    }
}
