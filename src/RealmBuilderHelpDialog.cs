/*
 * Realm-builder help dialog: Show displays only the sprite for the active realm's faction and
 * fills the localized help text before the base Show.
 */
using UnityEngine;

public class RealmBuilderHelpDialog : HUDPrefabItem 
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
		
		// The three localized fragments fill the template's format arguments 0, 1 and 2 in this
		// order.
		textLabel.text = string.Format(Localization.Get ("realmbuilder.helptext"), Localization.Get("realmbuilder.buildingRemove"), Localization.Get ("realmbuilder.buildingRemoveAll"), Localization.Get("realmbuilder.setLive"));
		
		base.Show ();
	}
	
	
	public void OkClicked()
	{
		Hide();
	}
}
