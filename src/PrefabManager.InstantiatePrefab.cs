using UnityEngine;

public partial class PrefabManager<T>
{
	/// <summary>
	/// Clones the prefab as a child of this manager (local position, rotation and scale reset,
	/// on the manager's layer) and returns the clone's T component.
	/// </summary>
	protected T InstantiatePrefab(T prefab)
	{
		if (prefab == null) {
			return null;
		}

		GameObject clone = NGUITools.AddChild(gameObject, prefab.gameObject);
		clone.name = prefab.name;
		return clone.GetComponent<T>();
	}
}
