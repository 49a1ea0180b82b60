using UnityEngine;

/// <summary>
/// Frees a pooled particle effect by itself once its particle systems have started and have no
/// particles left, so whoever played it does not have to return it.
/// </summary>
public class DestroyParticlesWhenDone : MonoBehaviour
{
	private ParticleSystem[] systems;
	private float startTime;
	private float longestDelay;

	void OnEnable()
	{
		systems = GetComponentsInChildren<ParticleSystem>(true);
		startTime = Time.time;
		longestDelay = 0f;
		for (int i = 0; i < systems.Length; i++) {
			longestDelay = Mathf.Max(longestDelay, systems[i].startDelay);
		}
	}

	void LateUpdate()
	{
		// Nothing is emitted before the start delays have passed, so an empty effect then is not
		// yet finished.
		if (Time.time - startTime <= longestDelay) {
			return;
		}

		for (int i = 0; i < systems.Length; i++) {
			if (systems[i] != null && systems[i].particleCount > 0) {
				return;
			}
		}

		PooledObjectInstance pooled = GetComponentInParent<PooledObjectInstance>();
		ObjectManager.Release(pooled != null ? pooled.gameObject : gameObject);
	}
}
