/*
 * Generic building AI for unit storage that never reports animating.
 */
using UnityEngine;


public class BuildingUnitStorageAI : BuildingGenericAI {
	public override bool Animating() {
		return false;;
	}
}
