// 2D Toolkit stand-in: tk2dSpriteAnimation, a library of clips looked up by index or name.
using UnityEngine;

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	// null when the id is outside the library.
	public tk2dSpriteAnimationClip GetClipById(int id)
	{
		if (id < 0 || id >= clips.Length) {
			return null;
		}
		return clips[id];
	}

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		for (int i = 0; i < clips.Length; i++) {
			if (clips[i] != null && clips[i].name == name) {
				return clips[i];
			}
		}
		return null;
	}
}
