/*
 * Realm-builder welcome dialog: Show displays only the sprite matching the active realm's faction
 * and fills the localized welcome text before the base Show.
 */
using UnityEngine;

public class RealmBuilderDialog : HUDPrefabItem 
{
	public UISprite dwarfSprite;
	public UISprite humanSprite;
	public UISprite teguSprite;
	public ELNERO_UILabel textLabel;
	
	public override void Show()
	{		
		dwarfSprite.gameObject.SetActive(false);
		humanSprite.gameObject.SetActive(false);
		teguSprite.gameObject.SetActive(false);
		// Any other faction leaves all three sprites hidden.
		switch(PlayerDataManager.Instance.GetActiveRealm().faction)
		{
		case GameData.Faction.DWARVES:
			dwarfSprite.gameObject.SetActive(true);
			break;
		case GameData.Faction.HUMANS:
			humanSprite.gameObject.SetActive(true);
			break;
		case GameData.Faction.TEGU:
			teguSprite.gameObject.SetActive(true);
			break;
		}
		
		textLabel.text = string.Format(Localization.Get ("realmbuilder.welcome"), Localization.Get("realmbuilder.setLive"));
		
		base.Show ();
	}
	
	
	public void OkClicked()
	{
		Hide();
	}
}
