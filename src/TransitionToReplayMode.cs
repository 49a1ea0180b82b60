/*
 * Sends the player to the replay scene when GoToReplay is called.
 */
using UnityEngine;
public class TransitionToReplayMode: ELNERO_MonoBehaviour {

	public void GoToReplay()
	{
		SceneManager.Instance.TransitionToScene(GameScene.ReplayView);
	}
}
