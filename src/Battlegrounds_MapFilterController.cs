using UnityEngine;

/// <summary>
/// Class that controls the filtering side bar view on the Battlegrounds map.
/// 
/// This class's logic is heavily dependent on correct setup of in the inspector.
/// </summary>
public class Battlegrounds_MapFilterController : ELNERO_MonoBehaviour {
	
	/// <summary>
	/// Sprite that holds the "Default Settings" Button
	/// </summary>
	public UISprite defaultSettingsButton;

	/// <summary>
	/// Sprite that holds the "Voting Only" Button
	/// </summary>
	public UISprite votingOnlyButton;

	/// <summary>
	/// Sprite that holds the "Faction Control" Button
	/// </summary>
	public UISprite factionOnlyButton;

	/// <summary>
	/// Sprite that holds the "Event Control" Button.
	/// </summary>
	public UISprite eventOnlyButton;


	/// <summary>
	/// Sprite that holds the "Default Settings" hilight Sprite
	/// </summary>
	public UISprite defaultSettingsHilight;

	/// <summary>
	/// Sprite that holds the "Voting Only" hilight Sprite
	/// </summary>
	public UISprite votingOnlyHilight;

	/// <summary>
	/// Sprite that holds the "Faction Control" hilight Sprite
	/// </summary>
	public UISprite factionOnlyHilight;

	/// <summary>
	/// Sprite that holds the "Event Control" hilight Sprite.
	/// </summary>
	public UISprite eventOnlyHilight;


	// Rect that represents grid space of this widget
	private UIWidget filterRoot;

	// Toggle tween
	private TweenPosition toggleTween;

	// Lock switch for when a focus tween is playing so we dont play more than one at a time.
	private bool tweening;

	/// <summary>
	/// Returns whether or not the Map filtering Sidebar is open.
	/// </summary>
	/// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
	public bool IsOpen { get { return filterRoot.transform.localPosition.x < 0; } }

	protected override void Awake() {
		base.Awake();

		// IsOpen and the toggle tween both read filterRoot, so this object must carry a UISprite.
		// Without one, filterRoot is null and those members throw.
		filterRoot = GetComponent<UISprite>();
	}

	private void OnEnable() {

		// An account with no battlegrounds faction falls back to the active realm's faction, so
		// the faction button always names some faction.
		GameData.Faction factionToDisplay = PlayerDataManager.Instance.GetAccount().bgFaction;
		// check to see if the account is not set to a faction
		if (factionToDisplay == GameData.Faction.NONE) {
			factionToDisplay = PlayerDataManager.Instance.GetActiveRealm().faction;
		}

		// set the faction's sprite for the filter settings
		factionOnlyButton.spriteName =  string.Format("hex_filter_{0}", factionToDisplay);

		//Grab the filter label and set the localized text.
		ELNERO_UILabel label = factionOnlyButton.gameObject.GetComponentInChildren<ELNERO_UILabel>();
		if (label != null) {
			label.text = string.Format( Localization.Get("battlegrounds.filter.factionOnly"), Localization.Get( string.Format( "faction.{0}", factionToDisplay.ToString() ) ) );
		}

		// The event filter button is clickable only while an event is active. It is re-evaluated
		// on every enable, not when an event starts or ends.
		bool isEventActive = PlayerDataManager.Instance.battlegrounds.activeEvent != null;
		// Grab the ELNERO_UIButton class and enable it only while an event is active
		ELNERO_UIButton button = eventOnlyButton.gameObject.GetComponentInChildren<ELNERO_UIButton>();
		if (button != null) {
			button.isEnabled = isEventActive;
		}

		// The grid filter may have changed while this view was disabled, so the scales and
		// highlights are resynced from the grid.
		UpdateButtonState();
	}

	private void OnDisable() {
		// A tween cut off by disabling never reaches ToggleFinished. Without clearing the lock
		// here, ToggleFilterView would ignore every later press.
		if (tweening) {
			toggleTween.ResetToBeginning();
			tweening = false;
		}

		// This snaps the sidebar back to its closed spot at x = width / 2. The toggle moves it by
		// one width, so the open spot is x = -width / 2, which is why IsOpen tests x < 0.
		if (IsOpen) {
			Vector3 adjustedPos = filterRoot.transform.localPosition;
			adjustedPos.x = filterRoot.width / 2;
			filterRoot.transform.localPosition = adjustedPos;
		}
	}


	#region Public Methods

	/// <summary>
	/// Bound to UI button that tweens this widget in and out by its width.
	/// </summary>
	public void ToggleFilterView() {
		// Presses made while the slide is playing are dropped rather than queued.
		if (tweening) return;

		// isOpen is the state the sidebar is heading to, not the state it is in now.
		bool isOpen = !IsOpen;
		tweening = true;

		// The tween is built on the first press, from the current position to one width left.
		// Later presses only replay it, so the first press is expected to come from the closed
		// position.
		if (toggleTween == null ) {
			Vector3 closePos = filterRoot.transform.localPosition;
			closePos.x -= filterRoot.width;

			// The slide duration is the shared dialog scale time.
			toggleTween = TweenPosition.Begin( filterRoot.gameObject, Singleton<Tweakables>.Instance.UI.dialog.scaleTime, closePos );
			toggleTween.AddOnFinished( new EventDelegate( ToggleFinished ));

		} else if (isOpen) {
			toggleTween.PlayForward();

		} else {
			toggleTween.PlayReverse();
		}
	}
	
	/// <summary>
	/// Shows the default settings.
	/// </summary>
	public void ShowDefaultSettings() {
		// ViewFilter.All is also the state UpdateButtonState falls back to when no grid exists.
		SetGridFilter( AxialHexGrid.ViewFilter.All );
	}

	/// <summary>
	/// Shows the voting tiles only.
	/// </summary>
	public void ShowVotingOnly() {
		SetGridFilter( AxialHexGrid.ViewFilter.VotingTiles );
	}

	/// <summary>
	/// Shows the player's faction only.
	/// </summary>
	public void ShowFactionOnly() {
		SetGridFilter( AxialHexGrid.ViewFilter.PlayerFaction );
	}

	/// <summary>
	/// Shows the event tiles only.
	/// </summary>
	public void ShowOrcOnly() {
		SetGridFilter( AxialHexGrid.ViewFilter.EventTiles );
	}

	private void SetGridFilter( AxialHexGrid.ViewFilter filter ) {
		// With no grid in the scene, the filter is not stored, but the buttons still update and
		// show the All state.
		if (Singleton<AxialHexGrid>.Exists()) {
			Singleton<AxialHexGrid>.Instance.Filter = filter;
		}
		UpdateButtonState();
	}

	#endregion

	private void UpdateButtonState() {
		// Any filter value without its own case below, including All, takes the default branch and
		// highlights the default settings button.
		AxialHexGrid.ViewFilter filter = AxialHexGrid.ViewFilter.All;
		if (Singleton<AxialHexGrid>.Exists()) {
			filter = Singleton<AxialHexGrid>.Instance.Filter;
		}

		float tweenTime = Singleton<Tweakables>.Instance.UI.button.pressScaleDuration;
		float tweenScale = Singleton<Tweakables>.Instance.UI.button.pressScaleAmount;

		// Each branch grows the focused button to tweenScale and returns the other three to unit
		// scale. Button sprites must be assigned, but highlight sprites are optional and
		// null-checked.
		switch (filter) {
		case AxialHexGrid.ViewFilter.VotingTiles:
			// Tween received focus
			TweenScale.Begin( defaultSettingsButton.gameObject, tweenTime, Vector3.one );
			TweenScale.Begin( factionOnlyButton.gameObject, tweenTime, Vector3.one );
			TweenScale.Begin( votingOnlyButton.gameObject, tweenTime, Vector3.one * tweenScale );
			TweenScale.Begin( eventOnlyButton.gameObject, tweenTime, Vector3.one );

			// activate the hilight for this state
			if (defaultSettingsHilight != null) {
				defaultSettingsHilight.gameObject.SetActive( false );
			}

			if (votingOnlyHilight != null) {
				votingOnlyHilight.gameObject.SetActive( true );
			}

			if (factionOnlyHilight != null) {
				factionOnlyHilight.gameObject.SetActive( false );
			}

			if (eventOnlyHilight != null) {
				eventOnlyHilight.gameObject.SetActive( false );
			}
			break;

		case AxialHexGrid.ViewFilter.PlayerFaction:
			// Tween received focus
			TweenScale.Begin( defaultSettingsButton.gameObject, tweenTime, Vector3.one );
			TweenScale.Begin( factionOnlyButton.gameObject, tweenTime, Vector3.one * tweenScale );
			TweenScale.Begin( votingOnlyButton.gameObject, tweenTime, Vector3.one );
			TweenScale.Begin( eventOnlyButton.gameObject, tweenTime, Vector3.one );

			// activate the hilight for this state
			if (defaultSettingsHilight != null) {
				defaultSettingsHilight.gameObject.SetActive( false );
			}

			if (votingOnlyHilight != null) {
				votingOnlyHilight.gameObject.SetActive( false );
			}

			if (factionOnlyHilight != null) {
				factionOnlyHilight.gameObject.SetActive( true );
			}

			if (eventOnlyHilight != null) {
				eventOnlyHilight.gameObject.SetActive( false );
			}
			break;

		case AxialHexGrid.ViewFilter.EventTiles:
			// Tween received focus
			TweenScale.Begin( defaultSettingsButton.gameObject, tweenTime, Vector3.one );
			TweenScale.Begin( factionOnlyButton.gameObject, tweenTime, Vector3.one );
			TweenScale.Begin( votingOnlyButton.gameObject, tweenTime, Vector3.one );
			TweenScale.Begin( eventOnlyButton.gameObject, tweenTime, Vector3.one * tweenScale );

			// activate the hilight for this state
			if (defaultSettingsHilight != null) {
				defaultSettingsHilight.gameObject.SetActive( false );
			}

			if (votingOnlyHilight != null) {
				votingOnlyHilight.gameObject.SetActive( false );
			}

			if (factionOnlyHilight != null) {
				factionOnlyHilight.gameObject.SetActive( false );
			}

			if (eventOnlyHilight != null) {
				eventOnlyHilight.gameObject.SetActive( true );
			}
			break;

		default:
			// Tween received focus
			TweenScale.Begin( defaultSettingsButton.gameObject, tweenTime, Vector3.one * tweenScale );
			TweenScale.Begin( factionOnlyButton.gameObject, tweenTime, Vector3.one );
			TweenScale.Begin( votingOnlyButton.gameObject, tweenTime, Vector3.one );
			TweenScale.Begin( eventOnlyButton.gameObject, tweenTime, Vector3.one );

			// activate the hilight for this state
			if (defaultSettingsHilight != null) {
				defaultSettingsHilight.gameObject.SetActive( true );
			}

			if (votingOnlyHilight != null) {
				votingOnlyHilight.gameObject.SetActive( false );
			}

			if (factionOnlyHilight != null) {
				factionOnlyHilight.gameObject.SetActive( false );
			}

			if (eventOnlyHilight != null) {
				eventOnlyHilight.gameObject.SetActive( false );
			}
			break;
		}
	}

	#region callbacks

	/// <summary>
	/// This releases the lock set in ToggleFilterView once either direction of the slide finishes.
	/// </summary>
	private void ToggleFinished() {
		tweening = false;
	}

	#endregion
}
