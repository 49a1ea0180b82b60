using UnityEngine;

/// <summary>
/// This class plays sounds based on the value in the player prefs.
/// </summary>
[RequireComponent(typeof (MasterAudio))]
public class PlaySoundsFromPrefs : MonoBehaviour {
	
	public GUIButtonToggle.ToggleState defaultState = GUIButtonToggle.ToggleState.Active;
	
	void Start () {
		// The same "PlaySounds" key is written by SoundManager as 0 for muted and 1 for unmuted,
		// so those ints must match the enum values.
		GUIButtonToggle.ToggleState state = (GUIButtonToggle.ToggleState)GameData.PlayerPrefsKeys.GetIntWithDefault("PlaySounds", (int)defaultState);
		Debug.Log( "PlaySoundsFromPrefs. PLAY_SOUNDS: " + state);
		if(state == GUIButtonToggle.ToggleState.Active)
		{
			// Only the mixer mute flag changes here; playlists and music are left alone.
			MasterAudio.MixerMuted = false;
		}
		else
		{
			MasterAudio.MixerMuted = true;
		}
	}
}
