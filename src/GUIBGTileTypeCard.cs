/*
 * One selectable entry in the tile-types dialog. A click writes the card's tip text into the
 * dialog's tip label and asks the dialog to select this card. On Awake the card shows the sprite
 * for the active realm's faction. It falls back to the all-factions sprite when the faction has no
 * case or its sprite is not assigned.
 */
using UnityEngine;
using GameData;

public class GUIBGTileTypeCard : ELNERO_MonoBehaviour {

	public UISprite selectedHighlight;
	public ELNERO_UILabel titleLabel;
	public ELNERO_UILabel bodyLabel;
	public string tipLocalizationKey;

	// sprites that are shown for specific factions
	public UISprite spriteAllFactions;
	public UISprite spriteDwarf;
	public UISprite spriteHuman;
	public UISprite spriteTegu;

	public BattlegroundsTileTypesDialog dialog; // set before use.

	public void CardClicked()
	{
		this.dialog.tipLabel.text = Localization.Get(this.tipLocalizationKey);
		this.dialog.SelectCard(this);
	}

	protected override void Awake()
	{
		base.Awake();

		Faction fac = PlayerDataManager.Instance.GetActiveRealm().data.faction;
		// The first matching faction wins. A faction whose sprite is missing falls through to the
		// all-factions sprite.
		if (fac == Faction.DWARVES && this.spriteDwarf != null)
		{
			this.spriteDwarf.gameObject.SetActive(true);
		}
		else if (fac == Faction.HUMANS && this.spriteHuman != null)
		{
			this.spriteHuman.gameObject.SetActive(true);
		}
		else if (fac == Faction.TEGU && this.spriteTegu != null)
		{
			this.spriteTegu.gameObject.SetActive(true);
		}
		else if (this.spriteAllFactions != null)
		{
			this.spriteAllFactions.gameObject.SetActive(true);
		}
	}
};
