using System.Collections.Generic;
using GameData;

/// <summary>
/// A count of units of one template at one level, as the guild hall and bastion lists show them.
/// </summary>
public class UnitTemplateByLevel
{
	public UnitTemplate template;
	public int level;
	public int count;

	/// <summary>
	/// One unit of the template at that level.
	/// </summary>
	public UnitTemplateByLevel(UnitTemplate template, int level)
	{
		this.template = template;
		this.level = level;
		this.count = 1;
	}

	/// <summary>
	/// Groups the units by template and level, in the order each group first appears.
	/// </summary>
	public static IList<UnitTemplateByLevel> Collate(IList<UnitInstance> units)
	{
		List<UnitTemplateByLevel> groups = new List<UnitTemplateByLevel>();
		for (int i = 0; i < units.Count; i++) {
			UnitInstance unit = units[i];
			UnitTemplateByLevel group = groups.Find(g => g.template == unit.template && g.level == unit.level);
			if (group == null) {
				groups.Add(new UnitTemplateByLevel(unit.template, unit.level));
			} else {
				group.count++;
			}
		}
		return groups;
	}
}
