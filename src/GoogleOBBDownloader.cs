/*
 * On start, immediately loads the scene named by NextLevelName, which defaults to
 * SplashScreenView.
 */
using UnityEngine;

public class GoogleOBBDownloader : ELNERO_MonoBehaviour {
	public bool UsesPatchOBB = false;
	public bool UsesMainOBB = true;
	
	public string NextLevelName = "SplashScreenView";
	
	// Use this for initialization
	void Start () {
		Application.LoadLevel (NextLevelName);
	}
	
}
