/*
 * Pairs an achievement template with a level, and orders these pairs by template id first and then
 * by level.
 */
using System;
using GameData;

public class EarnedAchievement : IComparable<EarnedAchievement>
{
    public AchievementTemplate type;
    public int level;

    public EarnedAchievement(AchievementTemplate type, int level)
    {
        this.type = type;
        this.level = level;
    }

    /// <summary>
    /// When the ids match, the levels decide the order, so sorting lists each template's entries
    /// together in ascending level.
    /// </summary>
    public int CompareTo(EarnedAchievement b)
    {
        if (this.type.id.Equals(b.type.id))
            return this.level.CompareTo(b.level);

        return this.type.id.CompareTo(b.type.id);
    }

}
