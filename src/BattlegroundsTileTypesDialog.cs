/*
 * Shows a legend of battlegrounds tile types as cards in a grid. On Awake the first active card is
 * clicked so one card starts out selected. Show records a visited flag in PlayerPrefs, reports the
 * screen, and shows only the orc or goblin event card that matches the active battlegrounds event,
 * or neither. SelectCard clears the highlight on every card, inactive ones included, and then
 * highlights the chosen one.
 */
using UnityEngine;

public class BattlegroundsTileTypesDialog : HUDPrefabItem
{
	public ELNERO_UILabel tipLabel;
	public UIGrid grid;
	public GUIBGTileTypeCard orcInvasionTile;
	public GUIBGTileTypeCard goblinAmbushTile;

	protected override void Awake ()
	{
		base.Awake();
		// GetComponentInChildren without arguments finds active cards only, so an inactive event
		// card is never the default selection.
		GUIBGTileTypeCard firstCard = grid.GetComponentInChildren<GUIBGTileTypeCard>();
		if(firstCard != null)
		{
			firstCard.CardClicked ();
		}
	}

	public override void Show ()
	{
		// The key's presence is the flag itself; it is written and saved only the first time.
		if (!PlayerPrefs.HasKey ("bg.help.tile_types_visited"))
		{
			PlayerPrefs.SetInt ("bg.help.tile_types_visited", 1);
			PlayerPrefs.Save ();
		}
		
		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.BGLegend));

		// With no battlegrounds data or no active event, both event cards stay hidden.
		if (PlayerDataManager.Instance.battlegrounds != null && PlayerDataManager.Instance.battlegrounds.activeEvent != null) {
			switch (PlayerDataManager.Instance.battlegrounds.activeEvent.EventType) 
			{
			case GameData.BattlegroundsEventType.ORC_INVASION:
				NGUITools.SetActive (orcInvasionTile.gameObject, true);
				NGUITools.SetActive (goblinAmbushTile.gameObject, false);
				break;
			case GameData.BattlegroundsEventType.GOBLIN_INSURRECTION:
				NGUITools.SetActive (orcInvasionTile.gameObject, false);
				NGUITools.SetActive (goblinAmbushTile.gameObject, true);
				break;
			default:
				NGUITools.SetActive (orcInvasionTile.gameObject, false);
				NGUITools.SetActive (goblinAmbushTile.gameObject, false);
				break;
			}
		} else {
						NGUITools.SetActive (orcInvasionTile.gameObject, false);
						NGUITools.SetActive (goblinAmbushTile.gameObject, false);
				}

		// Set after the event cards are toggled so the grid lays itself out again without gaps.
		grid.repositionNow = true;
		base.Show ();
	}

	public void SelectCard(GUIBGTileTypeCard card)
	{
		GUIBGTileTypeCard[] cards = grid.GetComponentsInChildren<GUIBGTileTypeCard>(true);
		foreach (GUIBGTileTypeCard c in cards)
		{
			c.selectedHighlight.gameObject.SetActive(false);
		}

		card.selectedHighlight.gameObject.SetActive(true);
	}

}
