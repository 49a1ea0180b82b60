/*
 * Defines a stat row with an icon, a primary slider, an optional secondary slider and a label,
 * plus a block that indexes and hides such rows. Set fills in a row and activates it, while
 * HideAll deactivates every row.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatSlider : ELNERO_MonoBehaviour
{
	public UISprite icon;
	public UISlider slider;
	public UISlider secondarySlider;
	public ELNERO_UILabel label;
	
	/// <summary>
	/// The value -1 marks the icon's original size as not yet captured.
	/// </summary>
	bool mShowSecondarySlider = false;
	int originalWidth = -1;
	int originalHeight = -1;

	public bool ShowSecondarySlider
	{
		// Reports false whenever no secondary slider is assigned, and the setter ignores values in
		// that case.
		get { if ( secondarySlider == null ) return false; return mShowSecondarySlider; }
		set 
		{
			if ( secondarySlider != null )
			{
				NGUITools.SetActive( secondarySlider.gameObject, value );
				mShowSecondarySlider = value;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Captures the icon's size once, before SetIcon or MakePixelPerfect can resize it.
		if ( icon != null && originalWidth < 0 )
		{
			originalWidth = icon.width;
			originalHeight = icon.height;
		}
	}

	public void SetIcon(string iconName, int iconWidth, int iconHeight)
	{
		icon.spriteName = iconName;
		icon.width = iconWidth;
		icon.height = iconHeight;
	}

	public void Set(string iconName, string description, float percentage, bool makeIconPixelPerfect = true, float secondarySliderPerc = 0)
	{
		slider.value = percentage;
		// ForceUpdate applies the new value immediately instead of waiting for the slider's own
		// update.
		slider.ForceUpdate();

		label.text = description;

		if ( originalWidth < 0 )
		{
			originalWidth = icon.width;
			originalHeight = icon.height;
		}

		// Restores the captured original size before the optional MakePixelPerfect, so a size from
		// an earlier call does not carry over.
		SetIcon(iconName, originalWidth, originalHeight);

		if ( secondarySlider != null )
		{
			secondarySlider.value = secondarySliderPerc;
			secondarySlider.ForceUpdate();
		}

		if (makeIconPixelPerfect) { icon.MakePixelPerfect(); }

		gameObject.SetActive(true);
	}
}

public class StatsSliderBlock : ELNERO_MonoBehaviour
{
	public List<StatSlider> sliders;

	public StatSlider this[int index]
	{
		get { return sliders[index]; }
	}

	public void HideAll()
	{
		for (int i = 0, count = sliders.Count; i < count; ++i)
		{
			sliders[i].gameObject.SetActive( false );
		}
	}
}
