/*
 * Tells the player their battlegrounds faction, using a sprite and localized text taken from the
 * account's bgFaction, and offers two exits. Cancel switches the world map back to the quest view
 * and hides the panel. ManageRealms opens ManageFaction, swaps the world map for the main realm
 * view, hides this panel, and hides chat when a chat object exists.
 */
using UnityEngine;
using GarleVel.Utils;

public class BattlegroundsSwitchRealmDialog : HUDPrefabItem
{
	public UISprite dwarfSprite;
	public UISprite humanSprite;
	public UISprite teguSprite;
	public ELNERO_UILabel textLabel;

	public override void Show()
	{
		// Every sprite is cleared before one is chosen, so only the account faction's sprite is
		// left visible.
		dwarfSprite.gameObject.SetActive (false);
		humanSprite.gameObject.SetActive (false);
		teguSprite.gameObject.SetActive (false);
		
		switch (PlayerDataManager.Instance.GetAccount().bgFaction)
		{
			case GameData.Faction.DWARVES:
				dwarfSprite.gameObject.SetActive (true);
				break;
			case GameData.Faction.HUMANS:
				humanSprite.gameObject.SetActive (true);
				break;
			case GameData.Faction.TEGU:
				teguSprite.gameObject.SetActive (true);
				break;
		}

		// The faction name is localized from "faction." plus the enum name and inserted into the
		// message.
		textLabel.text = string.Format(Localization.Get("battlegrounds.wrongrealm"), Localization.Get("faction." + PlayerDataManager.Instance.GetAccount().bgFaction.ToString()));

		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.BGRealmSwitch));

		base.Show ();
	}

	public void CancelClicked()
	{
		WorldMapHUDManager worldHUD = Manager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
		worldHUD.ToggleMapToQuest ();
		Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsSwitchRealm, RealmViewHUDManager.PanelActions.Hide);
	}

	public void ManageRealmsClicked()
	{
		// ManageFaction uses the animated Transition while the other panels change immediately.
		Manager.Transition(RealmViewHUDManager.Panels.ManageFaction, RealmViewHUDManager.PanelActions.Show);
		Manager.TransitionImmediately(RealmViewHUDManager.Panels.WorldMap, RealmViewHUDManager.PanelActions.Hide);
		Manager.TransitionImmediately(RealmViewHUDManager.Panels.MainRealmView, RealmViewHUDManager.PanelActions.Show);
		Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsSwitchRealm, RealmViewHUDManager.PanelActions.Hide);
		if(Chat != null)
		{
			Chat.SetVisible(false);
		}
	}
}
