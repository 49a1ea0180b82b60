/*
 * Each time the object is enabled, this fades its sprite from fully opaque to transparent over
 * fadeTime. The sprite is drawn above the tile map's hover layer, and the object is handed back to
 * ObjectManager once the tween completes.
 */
using UnityEngine;

[RequireComponent (typeof(ELNERO_Sprite))]
public class FadeAndDestroy : ELNERO_MonoBehaviour
{
	private GoTween tween;
	private GoTweenConfig tweenConfig;
	public float fadeTime = 2.0f;
	
	void OnEnable()
	{
		ELNERO_Sprite sprite = GetComponent<ELNERO_Sprite>();
		
		// Places the sprite one step above the tile map's highest hover draw order, so the fading
		// sprite draws over every hover sprite.
		sprite.SortingOrder = Singleton<TileMap>.Instance.MaxHoverDrawOrder + 1;

		Color col = sprite.color;
		// OnEnable runs again each time the object is re-enabled after ObjectManager takes it
		// back, so alpha is reset to 1 here; otherwise a reused object would start from the 0
		// alpha left by its last fade.
		col.a = 1.0f;
		sprite.color = col;
		
		Color toCol = col;
		toCol.a = 0.0f;
		
		tweenConfig = new GoTweenConfig().colorProp("color", toCol, false).setEaseType(GoEaseType.QuadOut);
		tween = new GoTween(sprite, fadeTime, tweenConfig, Done);
		Go.addTween(tween);
	}
	
	void Done(AbstractGoTween tween)
	{
		Singleton<ObjectManager>.Instance.ReturnObject(gameObject);
	}
}
