/*
 * Generic building AI variant whose Animating check always returns false.
 */
using UnityEngine;

public class BuildingResourceGenerationAI : BuildingGenericAI {
	public override bool Animating() {
		return false;
	}
}
