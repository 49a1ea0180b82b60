/*
 * Initializes the scene manager if needed, then always sends the player to the splash screen.
 */
using UnityEngine;

public class BattlegroundsEditorViewController : ELNERO_MonoBehaviour 
{
	
	
	private void Start()
	{		if (!SceneManager.Instance.IsInitialized)
			SceneManager.Instance.Init();
		SceneManager.Instance.TransitionSplashScreen();
	}
}
