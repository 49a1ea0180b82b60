/*
 * Each time the object is enabled, this runs two colour tweens on its sprite one after the other.
 * The first goes from fadeInStartColor to fadeInEndColor over fadeInTime. Its completion callback
 * FadeOut then plays an animation on a child animator, sets the sprite to fadeOutStartColor and
 * tweens it to fadeOutEndColor over fadeOutTime. At the end Done only destroys the finished tween;
 * the object stays active.
 */
using UnityEngine;

[RequireComponent (typeof(ELNERO_Sprite))]
public class FadeIn : ELNERO_MonoBehaviour
{
	private GoTween tween;
	private GoTweenConfig tweenConfig;
	
	public float fadeInTime = 2.0f;
	public float fadeOutTime = 2.0f;

	public Color fadeInStartColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	public Color fadeInEndColor = Color.white;
	
	public Color fadeOutStartColor = Color.white;
	public Color fadeOutEndColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	
	private ELNERO_Sprite sprite;

	void OnEnable()
	{
		sprite = GetComponent<ELNERO_Sprite>();
		// Draw order is fixed at three above the tile map's minimum sorting order, so this sprite
		// sits near the bottom of the map's ordering.
		sprite.SortingOrder = Singleton<TileMap>.Instance.MinSortingOrder + 3;
		
		Color col = fadeInStartColor;
		sprite.color = col;
		
		Color toCol = fadeInEndColor;
		
		tweenConfig = new GoTweenConfig().colorProp("color", toCol, false).setEaseType(GoEaseType.QuadOut);
		tween = new GoTween(sprite, fadeInTime, tweenConfig, FadeOut);
		Go.addTween(tween);
	}
	
	void FadeOut(AbstractGoTween tween)
	{
		// The parameter is the finished fade-in tween, which is destroyed here before the field of
		// the same name is pointed at the new fade-out tween.
		tween.destroy();

		tk2dSpriteAnimator anim = GetComponentInChildren<tk2dSpriteAnimator>();
		// A child animator is optional; when none is found, the animation step is skipped and the
		// fade-out still runs.
		if (anim)
		{
			anim.Play("deploy_crackFx");
		}

		Color col = fadeOutStartColor;
		// The sprite jumps straight to fadeOutStartColor, so any difference from fadeInEndColor
		// shows as an instant colour change between the two stages.
		sprite.color = col;
		
		Color toCol = fadeOutEndColor;
		
		tweenConfig = new GoTweenConfig().colorProp("color", toCol, false).setEaseType(GoEaseType.QuadOut);
		this.tween = new GoTween(sprite, fadeOutTime, tweenConfig, Done);
		Go.addTween(this.tween);
	}
	
	void Done(AbstractGoTween tween)
	{
		tween.destroy();
	}
}
