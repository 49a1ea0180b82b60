/*
 * Gives a tween a random delay between minDelay and maxDelay when enabled, and again each time it
 * finishes.
 */
using UnityEngine;

public class RandomTweenDelay : ELNERO_MonoBehaviour {
	
	public float minDelay;
	public float maxDelay = 0.1f;
	public UITweener target;
	
	void OnEnable()
	{
		SetRandomDelay();
		target.onFinished.Add (new EventDelegate(SetRandomDelay));
	}
	
	#region Public Methods
	public void SetRandomDelay()
	{
		target.delay = Random.Range(minDelay, maxDelay);
	}
	#endregion
}
