using UnityEngine;

/// <summary>
/// An NGUI tween that fades the alpha of the 2D Toolkit sprite on the same object from 'from' to
/// 'to', so tk2d sprites can be faded with the same tween settings as the UI.
/// </summary>
[RequireComponent(typeof(tk2dBaseSprite))]
public class tk2dTweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private tk2dBaseSprite mSprite;

	private tk2dBaseSprite cachedSprite
	{
		get {
			if (mSprite == null) {
				mSprite = GetComponent<tk2dBaseSprite>();
			}
			return mSprite;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		tk2dBaseSprite sprite = cachedSprite;
		if (sprite == null) {
			return;
		}

		Color c = sprite.color;
		c.a = Mathf.Lerp(from, to, factor);
		sprite.color = c;
	}
}
