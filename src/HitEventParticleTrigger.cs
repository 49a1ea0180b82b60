/*
 * Exposes a ParticleSystem field and a tk2d animation-event handler signature.
 */
using UnityEngine;

public class HitEventParticleTrigger : MonoBehaviour
{
	public ParticleSystem	particleSystem;

	void Start()
	{
	}

	void HandleAnimationEvent(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frameNo)
	{
	}
}
