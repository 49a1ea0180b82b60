/*
 * Base for building AIs placed on a child of the building: each accessor looks up its component on
 * the parent on every use, and Animating tells BuildingController whether to skip replaying idle.
 */
using UnityEngine;
using GarleVel.Battle;
using GarleVel.Utils;

public abstract class BuildingGenericAI : ELNERO_MonoBehaviour {

	public abstract bool Animating();

	protected BuildingAnimator animator { get { return transform.parent.GetComponent<BuildingAnimator>(); } }
	protected BuildingController controller { get { return transform.parent.GetComponent<BuildingController>(); } }
	protected Building building { get { return transform.parent.GetComponent<Building>(); } }
	protected GameData.BuildingInstance instance { get { return building.Data ; } }
	protected GameData.BuildingTemplate template { get { return instance.template; } }

}
