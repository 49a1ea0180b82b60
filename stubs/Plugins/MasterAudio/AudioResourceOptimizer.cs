// MasterAudio stand-in: AudioResourceOptimizer preloads music from Resources and keeps it loaded; nothing is played.
using System.Collections.Generic;
using UnityEngine;

public static class AudioResourceOptimizer
{
	private static readonly Dictionary<string, Object> preloaded = new Dictionary<string, Object>();

	// True when the clip is loaded (now or before).
	public static bool PreloadMusicClip(string clipName)
	{
		Object clip;
		if (preloaded.TryGetValue(clipName, out clip) && clip != null) {
			return true;
		}
		clip = Resources.Load(clipName);
		if (clip == null) {
			return false;
		}
		preloaded[clipName] = clip;
		return true;
	}
}
