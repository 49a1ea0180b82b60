/*
 * Turns the wedge sprite 45 degrees around Z each time animLength seconds pass, after a start
 * delay.
 */
using UnityEngine;

public class MovingWedge : ELNERO_MonoBehaviour 
{
	public UISprite movingWedge;
	
	public float animStartDelay = 0.2f;
	public float animLength = 1.0f;
	
	private float lastRotation = 0;
	
	private void Update()
	{
		// A zero value marks the first frame and is replaced by a future time. With the defaults,
		// the first turn comes just over 1.2 seconds after the first Update.
		if(this.lastRotation == 0){
			this.lastRotation = Time.time + animStartDelay;
		}else if( (Time.time - lastRotation) > animLength ){
			movingWedge.transform.Rotate(0, 0, -45);
			lastRotation = Time.time;
		}
	}
}
