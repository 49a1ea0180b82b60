/*
 * Flashes a hex with a coloured sprite and glow that fade through two alpha tweens, optionally
 * showing a taken effect. Reset hides all of it and returns the colours to white; it runs in Awake
 * and in both pool hooks, so a pooled instance starts hidden.
 */
using UnityEngine;

public class HexFightEffect : ELNERO_MonoBehaviour
{
	public tk2dBaseSprite sprite;
	public tk2dBaseSprite glow;
	public tk2dTweenAlpha alphaTween;
	public tk2dTweenAlpha glowTween;
	public GameObject takenEffect;

	protected override void Awake()
	{
		base.Awake();
		Reset();
	}

	public void PlayEffect(Color32 color)
	{
		sprite.enabled = true;
		sprite.color = color;

		glow.enabled = true;
		glow.color = color;

		alphaTween.enabled = true;
		// Rewinding before PlayForward makes a replay start from the first frame.
		alphaTween.ResetToBeginning();
		alphaTween.PlayForward();

		glowTween.enabled = true;
		glowTween.ResetToBeginning();
		glowTween.PlayForward();

		if (takenEffect != null)
		{
			takenEffect.SetActive(true);
		}
	}
		
	void OnEnterSceneFromPool()
	{
		Reset();
	}

	void OnReturnedToObjectPool()
	{
		Reset();
	}

	void Reset()
	{
		sprite.color = Color.white;
		sprite.enabled = false;

		glow.color = Color.white;
		glow.enabled = false;

		alphaTween.enabled = false;

		glowTween.enabled = false;

		if (takenEffect != null)
		{
			takenEffect.SetActive(false);
		}
	}
}
