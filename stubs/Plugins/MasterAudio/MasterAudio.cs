// MasterAudio stand-in: MasterAudio keeps the mixer/playlist mute flags, the volumes and the pause state that the game sets and reads back, looks up sound groups (children of the MasterAudio object) and passes playlist calls to the scene's playlist controller; nothing is heard.
using System.Collections.Generic;
using UnityEngine;

public class MasterAudio : MonoBehaviour
{
	private static bool mixerMuted;
	private static bool playlistsMuted;
	private static float masterVolumeLevel = 1f;
	private static float playlistMasterVolume = 1f;
	private static bool paused;

	private static MasterAudio instance;
	private static PlaylistController playlistController;

	public static bool MixerMuted
	{
		get { return mixerMuted; }
		set { mixerMuted = value; }
	}

	public static bool PlaylistsMuted
	{
		get { return playlistsMuted; }
		set { playlistsMuted = value; }
	}

	public static float MasterVolumeLevel
	{
		get { return masterVolumeLevel; }
		set { masterVolumeLevel = Mathf.Clamp01(value); }
	}

	public static float PlaylistMasterVolume
	{
		get { return playlistMasterVolume; }
		set { playlistMasterVolume = Mathf.Clamp01(value); }
	}

	private static MasterAudio Instance
	{
		get
		{
			if (instance == null) {
				instance = Object.FindObjectOfType<MasterAudio>();
			}
			return instance;
		}
	}

	// The scene's playlist controller; one is made (and kept across scenes) when the scene has none.
	public static PlaylistController OnlyPlaylistController
	{
		get
		{
			if (playlistController == null) {
				playlistController = Object.FindObjectOfType<PlaylistController>();
			}
			if (playlistController == null) {
				GameObject go = new GameObject("PlaylistController");
				Object.DontDestroyOnLoad(go);
				playlistController = go.AddComponent<PlaylistController>();
			}
			return playlistController;
		}
	}

	// The sound group of that name: a child of the MasterAudio object, or null.
	public static Transform GrabGroup(string sType, bool logIfMissing = true)
	{
		MasterAudio ma = Instance;
		Transform group = ma != null && !string.IsNullOrEmpty(sType) ? ma.transform.Find(sType) : null;
		if (group == null && logIfMissing) {
			Debug.LogWarning("MasterAudio: no Sound Group named " + sType + " in this scene.");
		}
		return group;
	}

	// True when the sound would be heard: the group exists and the mixer is neither muted nor paused.
	public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
	{
		if (mixerMuted || paused) {
			return false;
		}
		return GrabGroup(sType) != null;
	}

	// Passes the event to every active receiver in the scene that listens for it.
	public static void FireCustomEvent(string customEventName, Vector3 eventOrigin)
	{
		MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
		List<ICustomEventReceiver> receivers = new List<ICustomEventReceiver>();
		for (int i = 0; i < behaviours.Length; i++) {
			ICustomEventReceiver receiver = behaviours[i] as ICustomEventReceiver;
			if (receiver != null && behaviours[i].isActiveAndEnabled && receiver.SubscribesToEvent(customEventName)) {
				receivers.Add(receiver);
			}
		}
		for (int i = 0; i < receivers.Count; i++) {
			receivers[i].ReceiveEvent(customEventName, eventOrigin);
		}
	}

	public static void ChangePlaylistByName(string playlistName, bool playFirstClip = true)
	{
		OnlyPlaylistController.ChangePlaylist(playlistName, playFirstClip);
	}

	public static void TriggerPlaylistClip(string clipName)
	{
		OnlyPlaylistController.TriggerPlaylistClip(clipName);
	}

	public static void StopPlaylist()
	{
		OnlyPlaylistController.StopPlaylist();
	}

	public static void StopAllPlaylists()
	{
		PlaylistController[] controllers = Object.FindObjectsOfType<PlaylistController>();
		for (int i = 0; i < controllers.Length; i++) {
			controllers[i].StopPlaylist();
		}
	}

	public static void PauseEverything()
	{
		paused = true;
		PlaylistController[] controllers = Object.FindObjectsOfType<PlaylistController>();
		for (int i = 0; i < controllers.Length; i++) {
			controllers[i].PausePlaylist();
		}
	}

	public static void UnpauseEverything()
	{
		paused = false;
		PlaylistController[] controllers = Object.FindObjectsOfType<PlaylistController>();
		for (int i = 0; i < controllers.Length; i++) {
			controllers[i].UnpausePlaylist();
		}
	}
}
