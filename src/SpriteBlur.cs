/*
 * While enabled, leaves copies of the sprite behind as it moves: a coroutine loops emissionRate
 * times per second and, once the object is more than minDistance from the last copy, places a
 * blurSprite object from ObjectManager there with the current scale, sprite and flips.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(tk2dSpriteAnimator))]
[RequireComponent(typeof(tk2dSprite))]
public class SpriteBlur : ELNERO_MonoBehaviour
{
	private tk2dSpriteAnimator animator;
	private tk2dSprite sprite;
	private WaitForSeconds waitForEmissionRateSecs;

	public float emissionRate = 1f;
	public float minDistance = 0;
	private Vector3 lastEmission;

	public void Start()
	{
		// OnEnable runs before Start, so the coroutine's first yield gets a null wait and resumes
		// next frame; after that an emissionRate of 2 gives 0.5-second waits.
		waitForEmissionRateSecs = new WaitForSeconds(1f / emissionRate);
	}

	void OnEnable()
	{
		sprite = GetComponent<tk2dSprite>();
		lastEmission = gameObject.transform.position;

		StartCoroutine(EmitSprite());
	}

	IEnumerator EmitSprite()
	{
		while (true)
		{
			// Test distance
			var epsilonSqr = minDistance * minDistance;
			var deltaVector = gameObject.transform.position - lastEmission;
			var deltaLenSqr = Vector3.Dot(deltaVector, deltaVector);
			if (deltaLenSqr > epsilonSqr)
			{
				// Spawn a shadow behind us
				var shadowObject = ObjectManager.Instance.GetObject("blurSprite");
				if (shadowObject)
				{
					shadowObject.GetComponent<Transform>().position = gameObject.transform.position;
					shadowObject.GetComponent<Transform>().localScale = gameObject.transform.localScale;
					var shadowSprite = shadowObject.GetComponent<tk2dSprite>();
					shadowSprite.SetSprite(sprite.Collection, sprite.spriteId);
					shadowSprite.FlipX = sprite.FlipX;
					shadowSprite.FlipY = sprite.FlipY;
					lastEmission = gameObject.transform.position;
				}
			}

			yield return waitForEmissionRateSecs;
		}
	}
}
