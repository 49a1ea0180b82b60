// MasterAudio stand-in: PlaylistController keeps the playlist, the clip, the play state and the volume (with timed fades that call back when done); nothing is heard.
using System;
using UnityEngine;

public class PlaylistController : MonoBehaviour
{
	public enum PlaylistStates
	{
		Stopped,
		Playing,
		Paused,
	}

	public string startPlaylistName = "";

	private string currentPlaylistName = "";
	private string currentClipName = "";
	private PlaylistStates state = PlaylistStates.Stopped;
	private float playlistVolume = 1f;

	private bool fading;
	private float fadeFrom;
	private float fadeTo;
	private float fadeTime;
	private float fadeElapsed;
	private Action fadeDone;

	public PlaylistStates PlaylistState
	{
		get { return state; }
	}

	public float PlaylistVolume
	{
		get { return playlistVolume; }
		set { playlistVolume = Mathf.Clamp01(value); }
	}

	public void ChangePlaylist(string playlistName, bool playFirstClip = true)
	{
		currentPlaylistName = playlistName ?? "";
		currentClipName = "";
		state = playFirstClip ? PlaylistStates.Playing : PlaylistStates.Stopped;
	}

	public void TriggerPlaylistClip(string clipName)
	{
		currentClipName = clipName ?? "";
		state = PlaylistStates.Playing;
	}

	public void StopPlaylist(bool onlyFadingClip = false)
	{
		// onlyFadingClip is ignored, so every call stops the playlist and cancels any volume fade.
		// In MasterAudio, true stops only the clip that is fading out.
		fading = false;
		state = PlaylistStates.Stopped;
	}

	internal void PausePlaylist()
	{
		if (state == PlaylistStates.Playing) {
			state = PlaylistStates.Paused;
		}
	}

	internal void UnpausePlaylist()
	{
		if (state == PlaylistStates.Paused) {
			state = PlaylistStates.Playing;
		}
	}

	// Moves the volume to targetVolume over fadeTime seconds, then calls callback.
	public void FadeToVolume(float targetVolume, float fadeTime, Action callback = null)
	{
		if (fadeTime <= 0f) {
			PlaylistVolume = targetVolume;
			fading = false;
			if (callback != null) {
				callback();
			}
			return;
		}
		fading = true;
		fadeFrom = playlistVolume;
		fadeTo = Mathf.Clamp01(targetVolume);
		this.fadeTime = fadeTime;
		fadeElapsed = 0f;
		fadeDone = callback;
	}

	private void Update()
	{
		if (!fading) {
			return;
		}
		fadeElapsed += Time.unscaledDeltaTime;
		playlistVolume = Mathf.Lerp(fadeFrom, fadeTo, fadeElapsed / fadeTime);
		if (fadeElapsed >= fadeTime) {
			fading = false;
			Action done = fadeDone;
			fadeDone = null;
			if (done != null) {
				done();
			}
		}
	}
}
