/*
 * Starts the attached PlaylistController's start playlist when the PlayMusic preference is Active,
 * falling back to defaultState when no preference is stored.
 */
using UnityEngine;

/// <summary>
/// This class plays background music based on the value in the player prefs.
/// </summary>
[RequireComponent(typeof (PlaylistController))]
public class PlayMusicFromPrefs : MonoBehaviour {
	
	private PlaylistController controller;
	
	public GUIButtonToggle.ToggleState defaultState = GUIButtonToggle.ToggleState.Active;
	
	// Use this for initialization
	void Start () {
		controller = gameObject.GetComponent<PlaylistController>();
		if(controller != null)
		{
			// The stored int is cast straight to the toggle state, so it must hold a ToggleState
			// value.
			GUIButtonToggle.ToggleState state = (GUIButtonToggle.ToggleState)GameData.PlayerPrefsKeys.GetIntWithDefault("PlayMusic", (int)defaultState);
			Debug.Log( "PlayMusicFromPrefs. PLAY_MUSIC: " + state);
			if(state == GUIButtonToggle.ToggleState.Active)
			{
				Debug.Log( "ControllerGO: " + controller.name + ", state: " + controller.PlaylistState + ", start playlist: " + controller.startPlaylistName);
				controller.ChangePlaylist(controller.startPlaylistName, true);
			}
		}
		else
		{
			Debug.LogError("Can't find playlist on gameobject: " + gameObject.name);
		}
	}
}
