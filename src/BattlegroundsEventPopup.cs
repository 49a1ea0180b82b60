/*
 * Shows a popup for the active battlegrounds event, but only when one exists and is an orc or
 * goblin event; in every other case Show returns without calling the base Show, so nothing
 * appears. Each setup method fills the three labels from localization keys and picks the matching
 * sprite.
 */
using UnityEngine;

public class BattlegroundsEventPopup : SpecialPopupDialogBox {

	public UISprite orcSprite;
	public UISprite goblinSprite;
	public ELNERO_UILabel bgtitleLabel;
	public ELNERO_UILabel textLabel;
	public ELNERO_UILabel btnLabel;

	public override void Show ()
	{
		if (PlayerDataManager.Instance.battlegrounds != null && PlayerDataManager.Instance.battlegrounds.activeEvent != null) {
			if (PlayerDataManager.Instance.battlegrounds.activeEvent.EventType == GameData.BattlegroundsEventType.ORC_INVASION) {
				SetupForOrcEvent();
				base.Show ();
			}
			else if (PlayerDataManager.Instance.battlegrounds.activeEvent.EventType == GameData.BattlegroundsEventType.GOBLIN_INSURRECTION){
				SetupForGoblinEvent();
				base.Show ();
			}
		}
	}

	public void SetupForOrcEvent() {
		bgtitleLabel.text = Localization.Get( "battlegrounds.events.popup.orctitle" );
		textLabel.text =  Localization.Get( "battlegrounds.events.popup.orcmsg" );
		btnLabel.text =  Localization.Get( "battlegrounds.events.popup.orcBtn" );

		// Both sprites are set on every call, so a popup reused after a different event shows only
		// the matching art.
		goblinSprite.gameObject.SetActive( false );
		orcSprite.gameObject.SetActive( true );
	}

	public void SetupForGoblinEvent() {
		bgtitleLabel.text = Localization.Get( "battlegrounds.events.popup.goblintitle" );
		textLabel.text =  Localization.Get( "battlegrounds.events.popup.goblinmsg" );
		btnLabel.text =  Localization.Get( "battlegrounds.events.popup.goblinBtn" );

		goblinSprite.gameObject.SetActive( true );
		orcSprite.gameObject.SetActive( false );
	}
}
