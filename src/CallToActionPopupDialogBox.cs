/*
 * Extends the portrait popup's Init with an optional tip line and a search across extra atlases
 * for the portrait. It then passes the resolved sprite name on to the base Init.
 */
using GameData;
using UnityEngine;

public class CallToActionPopupDialogBox : PortraitPopupDialogBox
{
	public GameObject tipArea;

	public ELNERO_UILabel tipText;

	public UIAtlas[] portraitAtlases;

	public void Init(string title, string body, string buttonText, ButtonClicked buttonHandler, ButtonClicked cancelHandler, HUDPrefabItem.OnScalingFinished fadeFinishedHandler, string portraitSprite, string tip, bool doLocalization = true)
	{
		if ((bool)tipArea)
		{
			// The tip area is shown only when the tip is non-empty.
			tipArea.SetActive(!string.IsNullOrEmpty(tip));
		}
		if ((bool)tipText)
		{
			if (!string.IsNullOrEmpty(tip))
			{
				if (doLocalization)
				{
					tip = Localization.Get(tip);
				}
				// Builds the colored tip title, then the '[-]' that closes the color, then a space
				// and the tip text.
				tip = string.Format("{2}{0}{3} {1}", Localization.Get("popup.tiptitle"), tip, Singleton<LabelTextStyles>.Instance.GetColorStyle("color.heading.yellow").GetNGUIColorMarkup(), "[-]");
			}
			tipText.text = tip;
		}
		// The search runs only when the current atlas lacks the named sprite. Each atlas is tried
		// in order, first with the exact name and then with the faction name. The first hit sets
		// the atlas and, for the faction name, the sprite name too. If nothing matches, both stay
		// unchanged.
		if (portrait != null && !string.IsNullOrEmpty(portraitSprite) && portrait.atlas.GetSprite(portraitSprite) == null && portraitAtlases != null)
		{
			string text2 = AlternatePortraitName(portraitSprite);
			for (int i = 0; i < portraitAtlases.Length; i++)
			{
				UIAtlas uIAtlas = portraitAtlases[i];
				if (uIAtlas.GetSprite(portraitSprite) != null)
				{
					portrait.atlas = uIAtlas;
					break;
				}
				if (uIAtlas.GetSprite(text2) != null)
				{
					portrait.atlas = uIAtlas;
					portraitSprite = text2;
					break;
				}
			}
		}
		Init(title, body, buttonText, buttonHandler, cancelHandler, fadeFinishedHandler, portraitSprite, doLocalization);
	}

	private static string AlternatePortraitName(string typename)
	{
		string empty = string.Empty;
		switch (PlayerDataManager.Instance.GetActiveRealm().faction)
		{
		case Faction.DWARVES:
			empty = "dwarf";
			break;
		case Faction.HUMANS:
			empty = "human";
			break;
		case Faction.TEGU:
			empty = "tegu";
			break;
		default:
			empty = "none";
			break;
		}
		// With the humans faction, 'knight' becomes 'icon_char_human_knight'. Factions not listed
		// use 'none'.
		return string.Format("icon_char_{0}_{1}", empty, typename);
	}
}
