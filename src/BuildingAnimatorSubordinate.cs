/*
 * Base for the parts a BuildingAnimator drives: each carries an attach point, a damage window, a
 * trigger mode and the animation types it reacts to, and subclasses implement Play and Stop.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BuildingAnimatorSubordinate : ELNERO_MonoBehaviour {
	public enum TriggerMethod {
		TriggerInBothDirections,
		TriggerOnlyWhenDecreasing,
		TriggerOnlyWhenIncreasing,
		ManualTriggerOnly,
	}

	// Editable inside unity
	public string AttachPointName;
	public GameObject AttachPointGO;

	[Range(0, 1)] public float MinDamagePercentage;
	[Range(0, 1)] public float MaxDamagePercentage = 1.0f;

	public TriggerMethod Trigger = TriggerMethod.TriggerInBothDirections;

	[HideInInspector] public List<BuildingAnimator.AnimationTypes> AnimationTypes = new List<BuildingAnimator.AnimationTypes>{
		BuildingAnimator.AnimationTypes.Idle,
	};

	/// <summary>
	/// Stored by SetRoot; subclasses read it, for example for its facing.
	/// </summary>
	public BuildingAnimator Root { get; private set; }
	public void SetRoot(BuildingAnimator root) { Root = root; }

	public abstract void Play();
	public abstract void Stop();
}
