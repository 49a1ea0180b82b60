using UnityEngine;

/// <summary>
/// Shows this part of a building's art only from minLevel up to maxLevel (0 = no upper limit).
/// BuildingSpriteCollectionManager calls Evaluate after it swaps the building's level art.
/// </summary>
public class EnableByBuildingLevel : MonoBehaviour
{
	public int minLevel = 1;
	public int maxLevel = 0;

	public void Evaluate()
	{
		Building building = GetComponentInParent<Building>();
		if (building == null || building.Data == null) {
			return;
		}

		int level = building.Data.level;
		gameObject.SetActive(level >= minLevel && (maxLevel <= 0 || level <= maxLevel));
	}
}
