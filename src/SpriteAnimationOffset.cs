/*
 * Starts the current clip partway in: fixedOffset plus up to randomOffset, clamped to 0..1, scales
 * the clip's length in seconds.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSpriteAnimator))]
public class SpriteAnimationOffset : ELNERO_MonoBehaviour
{
	private tk2dSpriteAnimator animator;

	public float fixedOffset = 0;
	public float randomOffset = 0;

	void Start()
	{
		animator = gameObject.GetComponent<tk2dSpriteAnimator>() as tk2dSpriteAnimator;

		var curClip = animator.CurrentClip;
		
		// Clip length in seconds: 12 frames at 24 fps gives 0.5.
		var msLength = (float)curClip.frames.Length / (float)curClip.fps;

		var offset = fixedOffset + Random.Range(0f, randomOffset);
		offset = offset < 0 ? 0 : offset > 1 ? 1 : offset;

		animator.PlayFrom(offset * msLength);

	}

}
