/*
 * A persistent singleton holding arrays of label text styles, label colour styles and button
 * styles set in the inspector. Each Get method does a linear search and returns the first entry
 * whose name matches exactly, or null.
 */
using System;
using UnityEngine;


public class LabelTextStyles : Singleton<LabelTextStyles>
{
    public ELNERO_UILabel.UILabelContainer[] UILabelTextStyles;
    public ELNERO_UILabel.UILabelColorContainer[] UILabelColorStyles;
    public ELNERO_UIButton.UIButtonStyle[] UIButtonStyles;

	protected override void Awake(){
		// The base Awake does the singleton setup, so it must still be called.
		base.Awake(); // Preserve for persistance
	}

    public ELNERO_UILabel.UILabelContainer GetLabelStyle(string name)
    {
        for( int i = 0; i < UILabelTextStyles.Length; i++ )
        {
            // string.Equals is ordinal and case-sensitive. A null name throws before any
            // comparison is made.
            if (name.Equals(UILabelTextStyles[i].name))
            {
                return UILabelTextStyles[i];
            }
        }

        return null;
    }

    public ELNERO_UILabel.UILabelColorContainer GetColorStyle(string name)
    {
        for( int i = 0; i < UILabelColorStyles.Length; i++ )
        {
            if (name.Equals(UILabelColorStyles[i].name))
            {
                return UILabelColorStyles[i];
            }
        }

        return null;
    }

    public ELNERO_UIButton.UIButtonStyle GetButtonStyle(string name)
    {
        for( int i = 0; i < UIButtonStyles.Length; i++ )
        {
            if (name.Equals(UIButtonStyles[i].name))
            {
                return UIButtonStyles[i];
            }
        }

        return null;
    }



	/// <summary>
	/// Only forwards to LanguageManager.
	/// </summary>
	public UIFont GetReplacementFontForLang(string lang){
		return LanguageManager.Instance.GetReplacementFontForLang(lang);
	}
}
