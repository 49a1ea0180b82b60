/*
 * Building AI subclass that always says it is not animating.
 */
using UnityEngine;

public class BuildingResourceStorageAI : BuildingGenericAI {
	public override bool Animating() {
		return false;
	}
}
