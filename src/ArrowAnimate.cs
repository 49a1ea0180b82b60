/*
 * Enables the attached Animator whenever the object is enabled, and disables it again after
 * disableTime seconds through a coroutine.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animator))]
public class ArrowAnimate : ELNERO_MonoBehaviour
{
	private Animator mAnim = null;

	public float disableTime = 1f;
	private float lastDisableTime = 1f;
	private WaitForSeconds waitForDisableTimeSecs;

	private void UpdateWaitFors()
	{
		// Reuses the cached wait and rebuilds it only when disableTime has changed since it was
		// built.
		if (waitForDisableTimeSecs == null || lastDisableTime != disableTime)
		{
			waitForDisableTimeSecs = new WaitForSeconds(disableTime);
			lastDisableTime = disableTime;
		}
	}

	public void OnEnable()
	{
		mAnim = GetComponent<Animator>();

		if (mAnim != null)
		{
			mAnim.enabled = true;
		}
		StartFadeOut();
	}

	void StartFadeOut()
	{
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(DoFadeOut());
		}
	}

	IEnumerator DoFadeOut()
	{
		UpdateWaitFors();

		yield return waitForDisableTimeSecs;

		if (mAnim != null)
		{
			mAnim.enabled = false;
		}
	}
}
