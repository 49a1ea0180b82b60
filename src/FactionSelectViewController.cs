using UnityEngine;
using GarleVel;


public class FactionSelectViewController : MonoBehaviour
{
    public void Start()
    {
        // Initialized first because both branches below transition through SceneManager.
        if (!SceneManager.Instance.IsInitialized)
        {
            SceneManager.Instance.Init();
        }

        // Make sure the game init is complete or the player isn't waiting for the reconnect dialog
        if (!GameInitializer.Instance.IsReadyToPlay())
        {
            Debug.Log("Game is not initialized, transition to splash screen");
            SceneManager.Instance.TransitionSplashScreen();
            return;
        }

        SoundManager.PreloadMusic("Music/Music_Map", true);
        // Reported ready only when the game is ready to play.
        SceneManager.Instance.SceneReady(GameScene.CreateFactionView);
    }
}
