/*
 * Hands its object back to ObjectManager lifeTime seconds after each enable; ResetTimer restarts
 * that countdown.
 */
using UnityEngine;
using System.Collections;

public class EffectDestroy : MonoBehaviour
{
	[HideInInspector]
	public bool removeAfterUse = false;
	public float lifeTime = 2f;
	private float lastLifeTime = 2f;
	private WaitForSeconds waitForLifeTimeSecs;

	private void UpdateWaitFors()
	{
		if (waitForLifeTimeSecs == null || lastLifeTime != lifeTime)
		{
			waitForLifeTimeSecs = new WaitForSeconds(lifeTime);
			lastLifeTime = lifeTime;
		}
	}

	void OnEnable()
	{
		StartCoroutine(KillTimer());
	}

	IEnumerator KillTimer()
	{
		UpdateWaitFors();
		yield return waitForLifeTimeSecs;

		// Destroy removes only this component, after the frame, so the return below still runs.
		if ( removeAfterUse )
		{
		Destroy(this);
		}

		ObjectManager.Instance.ReturnObject(gameObject);
	}

	public void ResetTimer()
	{
		// Stopping first leaves one countdown, so an older one cannot fire early.
		StopAllCoroutines();
		StartCoroutine(KillTimer());
	}
}
