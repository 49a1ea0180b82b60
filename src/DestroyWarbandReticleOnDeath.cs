using UnityEngine;
using GarleVel.Battle;

/// <summary>
/// Sits on a warband's target reticle while it is parented to the target. When the target dies,
/// the warband gives the reticle back to the pool, which also removes this component.
/// </summary>
public class DestroyWarbandReticleOnDeath : MonoBehaviour
{
	public ICombatEntity target;
	public Warband warband;

	void Update()
	{
		if (target != null && warband != null && !target.IsAlive()) {
			Warband owner = warband;
			target = null;
			warband = null;
			owner.ClearReticle();
		}
	}
}
