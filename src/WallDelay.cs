/*
 * Sets the start delay of every particle system on this object or below to distanceScale times the
 * world XY distance from origin, modulo distanceMod; distance 12 with defaults gives 2.
 */
using UnityEngine;

public class WallDelay : ELNERO_MonoBehaviour
{
	public float distanceScale = 1f;
	public float distanceMod = 5f;

	void OnEnable()
	{
		var delay = distanceScale * Mathf.Sqrt(transform.position.x * transform.position.x + transform.position.y * transform.position.y) % distanceMod;

		var particleList = GetComponentsInChildren<ParticleSystem>(true);

		foreach (var particle in particleList)
		{
			particle.startDelay = delay;
		}

		GetComponent<ParticleSystem>().startDelay = delay;
	}
}
