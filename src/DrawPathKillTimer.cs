/*
 * Destroys its own game object killAfterXSecs seconds after Start, by running a coroutine that
 * waits that long.
 */
using UnityEngine;
using System.Collections;

public class DrawPathKillTimer : ELNERO_MonoBehaviour
{
	private WaitForSeconds waitForKillSecs;
	public float killAfterXSecs = 10.0f;
	
	public void Start () 
	{
		waitForKillSecs = new WaitForSeconds(this.killAfterXSecs);
		StartCoroutine(this.KillTimer());
	}

	private IEnumerator KillTimer()
	{
		yield return waitForKillSecs;
		Destroy(this.gameObject);
	}
}
