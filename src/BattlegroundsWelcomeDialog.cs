/*
 * Welcome screen for Battlegrounds. It shows the art for the active realm's faction and fires a
 * screen-displayed event. Its buttons either go back to the quest map or move on to realm
 * selection.
 */
using UnityEngine;
using GarleVel.Realm;

public class BattlegroundsWelcomeDialog : HUDPrefabItem 
{
	// Inspector Values
	public UISprite dwarfSprite;
	public UISprite humanSprite;
	public UISprite teguSprite;

	/// <summary>
	/// Read again on each access, so Show uses the realm that is active at that moment.
	/// </summary>
	private Realm realm
	{
		get
		{
			return PlayerDataManager.Instance.GetActiveRealm();
		}
	}

	public override void Show()
	{
		// All three sprites are hidden first, so at most one is shown; a faction other than these
		// three leaves all of them hidden.
		dwarfSprite.gameObject.SetActive(false);
		humanSprite.gameObject.SetActive(false);
		teguSprite.gameObject.SetActive(false);

		switch (realm.faction)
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

		Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGWelcome));
		base.Show();
	}

	public void CancelClicked()
	{
		WorldMapHUDManager worldMapManager = Manager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
		worldMapManager.ToggleMapToQuest();

		// Hides the welcome panel at once, while BattleNowClicked uses the normal Transition.
		Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsWelcome, RealmViewHUDManager.PanelActions.Hide);
	}

	public void BattleNowClicked()
	{
		// The realm picker is opened before the welcome panel is hidden.
		Manager.Transition(RealmViewHUDManager.Panels.BattlegroundsPickRealm, RealmViewHUDManager.PanelActions.Show);
		Manager.Transition(RealmViewHUDManager.Panels.BattlegroundsWelcome, RealmViewHUDManager.PanelActions.Hide);

		// Chat may be null, so it is hidden only when it exists.
		if (Chat != null)
		{
			Chat.SetVisible(false);
		}
	}
}
