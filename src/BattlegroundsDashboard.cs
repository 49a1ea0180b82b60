using UnityEngine;

/// <summary>
/// Custom HUD Prefab Item only used in the Battlegrounds scene
/// </summary>
public class BattlegroundsDashboard : QuestMapHUDPrefabItem  {

	/// <summary>
	/// The button grid holding the bg dash buttons. We need
	/// to reference these also so we can disable the buttons when we don't want them working
	/// </summary>
	public GameObject buttonGrid;

	/// <summary>
	/// The buttons array holding all the buttons within the grid.
	/// </summary>
	private ELNERO_UIButton[] buttons;

	public UISprite eventIcon;

	private RealmViewHUDManager.PanelState dragState;

	/// <summary>
	/// The battlegrounds map filter controller
	/// </summary>
	public Battlegrounds_MapFilterController bgMapFilterController;
	
	/// <summary>
	/// Gets a value indicating whether this instance is visible/in use.
	/// </summary>
	/// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
	public bool isVisible { get { return dragState == RealmViewHUDManager.PanelState.Visible;} }

	#region Unity/Initialization Methods
	protected override void Awake() {
		base.Awake();

		// Without a buttonGrid, buttons stays null and EnableButtons does nothing.
		if (buttonGrid != null) {
			buttons = buttonGrid.GetComponentsInChildren<ELNERO_UIButton>();
		}
	}
	#endregion

	public override void Show () {

		// The event icon is set before the show animation, so it never appears stale.
		SetEventButton();

		base.Show ();
		dragState = RealmViewHUDManager.PanelState.Visible;

		// Every Show subscribes and every Hide unsubscribes, so Show and Hide must stay paired to
		// avoid duplicate handlers.
		Dispatcher.Subscribe<BattlegroundsDataUpdateEventArgs>( DataUpdated ); // bind to the global event message
	}

	/// <summary>
	/// Sets the event button.
	/// </summary>
	private void SetEventButton()
	{
		if( eventIcon == null )
			return;

		GameData.BattlegroundsInstance instance = PlayerDataManager.Instance.battlegrounds;

		if( instance != null && instance.activeEvent != null )
		{
			// Event types without a case keep the previous sprite name, but the icon is still
			// enabled.
			switch( instance.activeEvent.EventType )
			{
				case GameData.BattlegroundsEventType.ORC_INVASION:
					eventIcon.spriteName = "icon_Battlegrounds_Orc";
					break;
				case GameData.BattlegroundsEventType.GOBLIN_INSURRECTION:
					eventIcon.spriteName = "icon_Battlegrounds_Goblin-Bronze";
					break;
			}
			eventIcon.enabled = true;
		}
		else
			eventIcon.enabled = false;

	}

	public override void OnShowFinished () {
		base.OnShowFinished ();

		// Buttons become usable only after the show animation ends.
		EnableButtons(true);
	}

	public override void Hide () {
		// Hide finishes at once: it calls OnHideFinished directly and plays no hide animation.
		Dispatcher.Unsubscribe<BattlegroundsDataUpdateEventArgs>( DataUpdated ); // unbind to the global event message

		// Disable Buttons so they cant be accessed while this isnt showing
		EnableButtons(false);
		
		if (mapNode != null) {
			mapNode.HideExtraInfo();
		}

		if (deactivateOnHide) {
			NGUITools.SetActiveSelf( gameObject, false );
		}

		base.OnHideFinished();

		dragState = RealmViewHUDManager.PanelState.Hidden;
	}

	private void DataUpdated( object sender, BattlegroundsDataUpdateEventArgs args ) {
		SetEventButton();
	}


	public void Toggle() {
		// Only the Hidden and Visible states react, so presses in any other panel state are
		// ignored.
		if (dragState == RealmViewHUDManager.PanelState.Hidden) {
			BounceIn(() => {
				dragState = RealmViewHUDManager.PanelState.Visible;
				EnableButtons(true);
			});	

		} else if (dragState == RealmViewHUDManager.PanelState.Visible) {
			// Buttons are disabled before bouncing out, so nothing can be pressed mid-animation.
			// On bounce in, they are enabled only after it completes.
			EnableButtons(false);
			BounceOut(()=>{
				dragState = RealmViewHUDManager.PanelState.Hidden;
			});
		}
	}

	public void ShowMapFilterTab( bool show ) {
		if (bgMapFilterController != null) {
			bgMapFilterController.gameObject.SetActive( show );
		}
	}

	public void ShowOverviewDialog() {
		Manager.Transition( RealmViewHUDManager.Panels.BattlegroundsOverview, RealmViewHUDManager.PanelActions.Show );
	}

	public void ShowEventStatsDialog() {
		// This reads battlegrounds without a null check, unlike SetEventButton.
		if( PlayerDataManager.Instance.battlegrounds.activeEvent != null )
			Manager.Transition( RealmViewHUDManager.Panels.BattlegroundsEventStats, RealmViewHUDManager.PanelActions.Show );
		else
			Singleton<MessageDisplay>.Instance.AddMessage( LanguageManager.TryAndGetLocString( "battlegrounds.events.noEvent", "New event coming soon!" ), 
			                                               1, "text.huge", "text.huge.shadow", "color.text.default" );
	}

	#region Helper Methods

	/// <summary>
	/// Enables/Disables the selection of the buttons when switching between states
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	private void EnableButtons(bool enable) {
		if (buttons != null && buttons.Length > 0) {
			for (int i = 0, cnt = buttons.Length; i < cnt; i++) {

				ELNERO_UIButton b = buttons[i];

				b.isEnabled = enable;
			}
		}
	}

	#endregion
}
