// NGUI stand-in: TweenColor changes the colour of the object's widget.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;
	bool mCached = false;
	Color mColor = Color.white;

	/// <summary>
	/// Only a UIWidget's colour changes here; NGUI's TweenColor also tints a light or a renderer's
	/// material.
	/// </summary>
	public Color value
	{
		get
		{
			if (!mCached) {
				mCached = true;
				mWidget = GetComponent<UIWidget>();
			}
			return mWidget != null ? mWidget.color : mColor;
		}
		set
		{
			if (!mCached) {
				mCached = true;
				mWidget = GetComponent<UIWidget>();
			}
			if (mWidget != null) mWidget.color = value;
			mColor = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }
}
