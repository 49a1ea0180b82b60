/*
 * Building AI for a building type that never reports animating.
 */
using UnityEngine;

public class BuildingProductionAI : BuildingGenericAI {
	public override bool Animating() {
		return false;
	}
}
