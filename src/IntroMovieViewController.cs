using UnityEngine;

public class IntroMovieViewController : ELNERO_MonoBehaviour
{
	// Director script that actually loads the movie
	public IntroMovieDirector director;

	// Startup
	private void Start()
	{
		// Make sure the game is ready
		if ( !GameInitializer.Instance.IsReadyToPlay() )
		{
			// If this scene is loaded directly in the editor, then the game may not be ready for a movie because
			// the asset manager hasnt loaded any stuff. Initialize to fix that issue.
			ResourceManager.Instance.Init();
			// Only runs when the game is not ready, for example when this scene is opened directly
			// in the editor.
			LanguageManager.Instance.Init();
		}
		
		// The scene is now ready to fade in
		SceneManager.Instance.SceneReady( GameScene.IntroMovieView );
		
		// GO!
		director.StartMovie();
	}
	
	// Called when the skip button is clicked
	public void OnSkipButtonClick()
	{
		// Stop the movie director from continuing
		debug("Skip Button Clicked: Stopping the movie");
		// Stop the director before transitioning so the movie cannot keep driving the scene during
		// the switch.
		director.StopMovie();
		
		// Transition into the home realm
		debug("Transition to next scene!");
		SceneManager.Instance.TransitionToHomeRealm();
	}
}
