/*
 * Plays a sprite subordinate after an optional random delay, at a random frame rate.
 */
using UnityEngine;

public class BuildingAnimatorRndSpriteSubordinate : BuildingAnimatorSpriteSubordinate {
	public float maxDelay;
	public float minDelay;
	public int minFPS = 9;
	public int maxFPS = 11;
	
	private float startTime;
	private bool waiting;
	
	public BuildingAnimatorRndSpriteSubordinate()
    {
    }
	
	public override void Play()
	{
		if (minDelay != 0 || maxDelay != 0){
			waiting = true;
			// The float Random.Range picks a time between minDelay and maxDelay; Update starts the
			// clip once that time passes.
			startTime = Time.time + Random.Range(minDelay, maxDelay);
		} else {
			waiting = false;
			base.Play();
			// The integer Random.Range excludes its maximum, so the defaults 9 and 11 give 9 or 10
			// fps.
			GetComponent<tk2dSpriteAnimator>().CurrentClip.fps = Random.Range(minFPS, maxFPS);
		}
	}
	
	public void Update()
	{
		if (waiting && Time.time > startTime) {
			waiting = false;
			base.Play();
			GetComponent<tk2dSpriteAnimator>().CurrentClip.fps = Random.Range(minFPS, maxFPS);
		}
	}
}
