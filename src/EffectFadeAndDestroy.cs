/*
 * On each enable, draws the sprite above TileMap's MaxHoverDrawOrder, sets its alpha to
 * initialAlpha, and tweens alpha to zero over fadeTime with quad-out easing; the tween's
 * completion callback hands the object back to ObjectManager.
 */
using UnityEngine;

[RequireComponent(typeof(ELNERO_Sprite))]
public class EffectFadeAndDestroy : ELNERO_MonoBehaviour
{
	public float fadeTime = 2f;
	public float initialAlpha = 1f;

	private GoTween tween;
	private GoTweenConfig tweenConfig;

	private void OnEnable()
	{
		ELNERO_Sprite sprite = GetComponent<ELNERO_Sprite>();
		sprite.SortingOrder = TileMap.Instance.MaxHoverDrawOrder + 1;

		Color targetColor = sprite.color;
		targetColor.a = initialAlpha;
		sprite.color = targetColor;

		Color endColor = targetColor;
		endColor.a = 0f;
		tweenConfig = new GoTweenConfig()
			.colorProp("color", endColor)
			.setEaseType(GoEaseType.QuadOut);

		tween = new GoTween(sprite, fadeTime, tweenConfig, Done);
		Go.addTween(tween);
	}



	void Done(AbstractGoTween tween)
	{
		ObjectManager.Instance.ReturnObject(gameObject);
	}
}
