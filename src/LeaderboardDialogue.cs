/*
 * Drives a paged leaderboard panel with weekly, previous-week, global (optionally filtered by
 * faction), national and friends tabs. Every tab draws into one fixed pool of twenty cards, which
 * Awake builds once. Each Show* method resets the shared cards and side widgets, records the tab
 * in displayedBoard, and starts a request; the RetrieveAndDisplay coroutine waits for the server
 * and hands the scores to DisplayCards. DisplayCards fills the cards, stores topRank, and updates
 * the page label and buttons. The page buttons then go through SetPage, which uses displayedBoard
 * and topRank to choose the next request. Friends pages are cut locally from the scores kept after
 * the first friends request, and Update refreshes the weekly timers about once a second.
 */
using UnityEngine;
using System;
using System.Collections;
using GarleVel.Utils;

/// <summary>
/// Displays one part of the leaderboards, depending on the boardType specified when opened
/// </summary>
public class LeaderboardDialogue : HUDPrefabItem 
{
	/// <summary>
	/// How many entries we display at a time
	/// </summary>
	protected const int DISPLAYED = 20;
	
	/// <summary>
	/// Used to jump to last page
	/// </summary>
	protected const int LAST_PAGE = 999999999;
	
	private const int TIMEOUT = 10000;
	
	public UIGrid CardGrid;
	
	public UIScrollView ScrollingPanel;
	
	/// <summary>
	/// Pool of card instances created once in Awake and reused by every tab. ResetCards indexes it
	/// from 0 to DISPLAYED - 1, so it must hold at least DISPLAYED cards before any Show* method
	/// runs.
	/// </summary>
	protected ELNERO_List<GUILeaderboardCard> cards = new ELNERO_List<GUILeaderboardCard>();
	
	/// <summary>
	/// For determining the rank, we need to know what page we're on
	/// </summary>
	protected int topRank;
	
	/// <summary>
	/// Tab currently drawn. SetPage routes paging by this value, and Update and DisplayCards check
	/// it. While a faction filter is applied it stays Global, so paging returns to
	/// GetListForFaction with selectedFaction.
	/// </summary>
	protected GUILeaderboardCard.TabType displayedBoard;
	
	public ELNERO_UIButton WeeklyTabButton;
	public ELNERO_UIButton GlobalTabButton;
	public ELNERO_UIButton NationalTabButton;
	public ELNERO_UIButton FriendsTabButton;
	
	/// <summary>
	/// Holds the full-panel messages that replace the card list when a tab cannot show scores; each
	/// Show* method clears them through Reset before deciding which one to show.
	/// </summary>
	public InfoScreens infoScreens;

	/// <summary>
	/// Serializable so Unity stores the nested references and shows them in the inspector as part
	/// of this component.
	/// </summary>
	[Serializable]
	public class InfoScreens
	{
		public GameObject container;
		public ELNERO_UILabel noResultsLabel;
		public GameObject connectFacebookScreen;
		public GameObject noCountryScreen;
		public GameObject noTournyScreen;
		public GameObject tournyClosedScreen;
		public GameObject inviteFriendsScreen;
		public ELNERO_UILabel tournyClosedMessage;

		/// <summary>
		/// Hides the container and the five message screens. The no-results label and the
		/// closed-tournament text are not touched here; ResetCards and DisplayCards handle the
		/// no-results label.
		/// </summary>
		public void Reset()
		{
			container.SetActive(false);
			connectFacebookScreen.SetActive(false);
			noCountryScreen.SetActive(false);
			noTournyScreen.SetActive(false);
			tournyClosedScreen.SetActive(false);
			inviteFriendsScreen.SetActive(false);
		}
	}

	public GameObject pageButtonArea;
	public ELNERO_UIButton FirstPageButton;
	public ELNERO_UIButton NextPageButton;
	public ELNERO_UIButton PrevPageButton;
	public ELNERO_UIButton LastPageButton;
	public ELNERO_UILabel PageLabel;
	
	public ELNERO_UIButton facebookConnectButton;
	public ELNERO_UIButton findMeButton;
	
	/// <summary>
	/// Friend scores kept from the last friends request, used for paging through the friends list
	/// </summary>
	private ELNERO_List<GameData.LeaderboardEntry> friendScores;
	
	
	public GameObject matchCostArea;
	public ELNERO_UILabel matchCostAmountLabel;

	public GameObject weeklyTimeLeftArea;
	public ELNERO_UILabel weeklyTimeLeftLabel;

	//A NGUI label rather than an image because it might have a variable amount of letters
	public UILabel nationalTabText;
	
	//Pulled out so that we can move it around
	public UITexture FlagImage;
	
	/// <summary>
	/// Authored x position of the national tab text. Awake reads it before SetFlag moves the text,
	/// and SetFlag puts the text back here whenever a flag is shown.
	/// </summary>
	private float defaultNationalTabTextPosition = 0.0f;
	
	
	public GameObject inviteFriendsArea;
	public GameObject inviteFacebookButton;
	public GameObject smsButton;	

	public GameObject weeklyInfoButton;
	public ELNERO_UIButton swapWeekButton;
	public ELNERO_UILabel swapWeekButtonLabel;

	public ELNERO_UILabel weeklyCutoffLabel;
	
	// Faction variables
	private GameData.Faction selectedFaction = GameData.Faction.NONE;
	/// <summary>
	/// Parent of the three faction toggles. ShowGlobal activates it and the other tabs hide it.
	/// </summary>
	public GameObject factionButtonsContainer;
	public GUIButtonToggle humanButtonParent;
	public GUIButtonToggle dwarfButtonParent;
	public GUIButtonToggle teguButtonParent;
	public Transform humanCheckBox;
	public Transform dwarfCheckbox;
	public Transform teguCheckBox;
	private GUIUnitCard allCard;
	private GUIUnitCard humanCard;
	private GUIUnitCard dwarfCard;
	private GUIUnitCard teguCard;
	
	/// <summary>
	/// Seconds accumulated since the last timer refresh in Update; reset to 0 once it passes the
	/// one-second interval.
	/// </summary>
	private float lastUpdate;
	
	/// <summary>
	/// Runs before any Show call. It lays out the buttons, captures the tab text position, builds
	/// the faction buttons and creates the DISPLAYED card instances that every tab reuses.
	/// </summary>
	protected override void Awake()
	{	
		base.Awake();
		// With the SMS button hidden, the Facebook connect button is moved into the SMS button's
		// slot, so the remaining button is not left off-centre.
		bool showSMSButton = false;
		
		smsButton.gameObject.SetActive(showSMSButton);
		if (!showSMSButton)
		{
			facebookConnectButton.transform.localPosition = smsButton.transform.localPosition;
		}
		
		// Must be read before SetFlag, because SetFlag may move the text to x = 0.
		defaultNationalTabTextPosition = nationalTabText.gameObject.transform.localPosition.x;
		SetFlag();
		SetupFactionButtons();
		
		//Create the card templates
		for (int i = 0; i < DISPLAYED; ++i)
		{
			// Each card is parented under the grid and its local position, rotation and scale are
			// reset, so CardGrid.Reposition controls where it sits.
			var card = GUILeaderboardCard.Create();
			card.transform.parent = CardGrid.transform;
			card.transform.LocalPRSReset();

			cards.Add (card);
			
			// Anchor the widgets to the scroll view so that we're within bounds
			UIWidget crdWidget = card.GetComponent<UIWidget>();
			// Only the left and right anchors are set, so card width follows the scroll view while
			// the grid still sets vertical placement.
			crdWidget.leftAnchor.target = ScrollingPanel.transform;
			crdWidget.rightAnchor.target = ScrollingPanel.transform;
		}
		
		// Lays out the freshly created cards once; DisplayCards repositions again after each fill.
		CardGrid.Reposition();		
	}


	//Every time the screen opens, we want to flush the results
	override public void Show()
	{
		// Picks the first tab from the tournament state. An active tournament that is no longer
		// running is refreshed from the server first, and ShowWeekly runs when that completes.
		// With no tournament the panel opens on Global; otherwise it opens on Weekly.
		base.Show();
		
		if ( TournamentsManager.Instance.ActiveTournament != null && !(TournamentsManager.Instance.ActiveTournament.IsActive()) )
		{
			StartCoroutine(RequestNewWeeklyTournament());
		}
		else if (TournamentsManager.Instance.ActiveTournament == null)
		{
			ShowGlobal();
		}
		else
		{
			ShowWeekly();
		}

		// Shows the cost from the first entry of the realm's PvP match cost list for leaderboard
		// battles; the label is only visible where matchCostArea is enabled.
		matchCostAmountLabel.text = Singleton<Tweakables>.Instance.GetPvPMatchCost(PlayerDataManager.Instance.GetActiveRealm(), BattleTrigger.Leaderboard)[0].cost.ToString();
	}
	
	public void ShowFriends()
	{	
		// Friends tab. It shows the friend list when the social manager reports friends. Otherwise
		// it shows either the connect screen or the invite screen, depending on the Facebook
		// connection.
		factionButtonsContainer.SetActive(false);

		//turn on all tabs
		FriendsTabButton.isEnabled = false;
		NationalTabButton.isEnabled = true;
		GlobalTabButton.isEnabled = true;
		WeeklyTabButton.isEnabled = true;

		// The tab buttons are set first; then all message screens are cleared so that only the
		// branch below decides which one is visible.
		infoScreens.Reset();
		
		//Turn off Match Cost
		matchCostArea.SetActive(false);

		weeklyInfoButton.SetActive(false);
		weeklyTimeLeftArea.SetActive(false);
		swapWeekButton.gameObject.SetActive(false);
		
		//populate our list with as many as possible
		ResetCards(GUILeaderboardCard.TabType.Friends);	
		displayedBoard = GUILeaderboardCard.TabType.Friends;
		//make sure we reset our spot before changing the top Rank
		ScrollingPanel.ResetPosition();
	
		//Show the friends list if the user is connected to facebook, or has sufficient sms friends
		if ( Singleton<SocialNetworkManager>.Instance.HasFriends() )
		{	
			// The friends request returns the whole list at once; later pages come from
			// friendScores in SetFriendsPage and are not fetched again.
			pageButtonArea.SetActive(true);
			GetListOfFriends();		
			inviteFriendsArea.SetActive(true);
			
			Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.LeaderboardFriendTab));
		}	
		else if (!Singleton<FacebookManager>.Instance.IsConnected()) //No friends, but they're not linked to facebook
		{
			// Re-enables the connect button, which ConnectToFacebook disables while a login is
			// pending.
			infoScreens.container.SetActive(true);
			infoScreens.connectFacebookScreen.SetActive(true);
			pageButtonArea.SetActive(false);
			inviteFriendsArea.SetActive(false);
			facebookConnectButton.isEnabled = true;
		}
		else //FB but no friends
		{
			infoScreens.container.SetActive(true);
			infoScreens.inviteFriendsScreen.SetActive(true);
			pageButtonArea.SetActive(false);
			inviteFriendsArea.SetActive(false);
		}
	}

	public void ShowNational()
	{
		// National tab. It needs both a stored country and location services enabled by the user;
		// if either is missing it shows the no-country screen instead of requesting scores.
		factionButtonsContainer.SetActive(false);
		//turn on all tabs
		FriendsTabButton.isEnabled = true;
		NationalTabButton.isEnabled = false;
		GlobalTabButton.isEnabled = true;
		WeeklyTabButton.isEnabled = true;
		inviteFriendsArea.SetActive(false);

		infoScreens.Reset();
		
		//Turn off Match Cost
		matchCostArea.SetActive(false);

		weeklyInfoButton.SetActive(false);
		weeklyTimeLeftArea.SetActive(false);
		swapWeekButton.gameObject.SetActive(false);
		
		ResetCards(GUILeaderboardCard.TabType.National);
		displayedBoard = GUILeaderboardCard.TabType.National;
		
		//Looks like we don't have a country for them, so request it!
		bool haveCountry = !string.IsNullOrEmpty(PlayerDataManager.Instance.GetAccount().country);
		// On this screen Update keeps the find-me button in step with the location setting each
		// frame.
		if ( !haveCountry || !Input.location.isEnabledByUser )
		{
			infoScreens.container.SetActive(true);
			infoScreens.noCountryScreen.SetActive(true);
			pageButtonArea.SetActive(false);
			return;
		}
	
		// Starts from rank 0 with the stored country as the filter.
		GetListForCountry(0, PlayerDataManager.Instance.GetAccount().country);
		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.LeaderboardNationalTab));
	}

	/// <summary>
	/// Weekly tab, with three outcomes. With no active tournament it shows the no-tournament
	/// screen. With no realm tournament data it shows the closed screen and its countdown.
	/// Otherwise it shows the match cost and time left, and requests the tournament scores.
	/// </summary>
	public void ShowWeekly()
	{	
		//turn on all tabs
		FriendsTabButton.isEnabled = true;
		NationalTabButton.isEnabled = true;
		GlobalTabButton.isEnabled = true;
		WeeklyTabButton.isEnabled = false;

		infoScreens.Reset();

		weeklyInfoButton.SetActive(true);
		swapWeekButton.gameObject.SetActive(true);
		swapWeekButtonLabel.text = Localization.Get("leader.weekly.lastWeek");
		// The swap button can only switch to last week when the tournaments manager reports a
		// previous tournament.
		swapWeekButton.isEnabled = TournamentsManager.Instance.HasPreviousTournament();

		ResetCards(GUILeaderboardCard.TabType.Weekly);	
		displayedBoard = GUILeaderboardCard.TabType.Weekly;
		
		if (TournamentsManager.Instance.ActiveTournament == null)
		{
			infoScreens.container.SetActive(true);
			infoScreens.noTournyScreen.SetActive(true);
			matchCostArea.SetActive(false);
			weeklyTimeLeftArea.SetActive(false);
			pageButtonArea.SetActive(false);
		}
		else if (TournamentsManager.Instance.RealmTournamentData == null)
		{
			// The countdown text depends on this screen already being active, because
			// UpdateWeeklyCutoffLabelText checks activeInHierarchy before writing it.
			infoScreens.container.SetActive(true);
			infoScreens.tournyClosedScreen.SetActive(true);
			UpdateWeeklyCutoffLabelText();
			matchCostArea.SetActive(false);
			weeklyTimeLeftArea.SetActive(false);
			pageButtonArea.SetActive(false);
		}
		else
		{
			// Shows the time left at once, without waiting up to a second for Update to refresh
			// it.
			factionButtonsContainer.SetActive(false);
			inviteFriendsArea.SetActive(false);
			matchCostArea.SetActive(true);
			weeklyTimeLeftArea.SetActive(true);
			pageButtonArea.SetActive(true);
			UpdateTournamentTimeLeft();
			GetListForTournament(TournamentsManager.Instance.ActiveTournament.id);

			Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.LeaderboardWeeklyTab));
		}
	}

	/// <summary>
	/// Asks the server for current tournament status behind a blocking progress dialog. It then
	/// shows the weekly tab whether or not the request succeeded.
	/// </summary>
	private IEnumerator RequestNewWeeklyTournament()
	{
		using (TournamentStatusRequest request = new TournamentStatusRequest())
		{
			Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("leader.wait.title"), Localization.Get("leader.wait.message"), false);

			// The wait is capped at 10 seconds. After that the loop ends and the request is
			// treated like any other response, so a missing response counts as a failure.
			System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
			
			request.SendToServer();
			while (!request.IsComplete)
			{
				if ( sw.ElapsedMilliseconds > 10000 ) //10 sec then just error
				{
					break;
				}

				yield return null;
			}

			// A null response and a response without success are both failures.
			var success = request.response != null && request.response.success;
			if ( success )
			{
				debug("update tournament data");
				TournamentsManager.Instance.UpdateTournamentsData(request.response.tournamentsData);
			}
			else
			{
				Debug.LogError("Failed to retrieve tournament data: " + request.GetErrorMessage());
				// On failure the manager is given null data, and ShowWeekly then picks its screen
				// from whatever state that leaves.
				TournamentsManager.Instance.UpdateTournamentsData(null);
			}

			Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
		}

		// Runs after the using block, so the request is already disposed and the progress dialog
		// is hidden.
		ShowWeekly();
	}

	/// <summary>
	/// Shows last week's final standings. Cards are drawn disabled, and there is no match cost or
	/// timer. The swap button label changes to offer a return to this week.
	/// </summary>
	public void ShowPreviousWeek()
	{
		//turn on all tabs
		FriendsTabButton.isEnabled = true;
		NationalTabButton.isEnabled = true;
		GlobalTabButton.isEnabled = true;
		WeeklyTabButton.isEnabled = false;

		infoScreens.Reset();

		weeklyInfoButton.SetActive(true);
		swapWeekButton.gameObject.SetActive(true);
		swapWeekButtonLabel.text = Localization.Get("leader.weekly.thisWeek");

		ResetCards(GUILeaderboardCard.TabType.WeeklyHistory);
		displayedBoard = GUILeaderboardCard.TabType.WeeklyHistory;

		factionButtonsContainer.SetActive(false);
		inviteFriendsArea.SetActive(false);
		matchCostArea.SetActive(false);
		weeklyTimeLeftArea.SetActive(false);
		pageButtonArea.SetActive(true);

		// Paging for this tab goes through the WeeklyHistory case in SetPage, which asks for the
		// same previous tournament id.
		GetListForTournament(TournamentsManager.Instance.GetPreviousTournamentId());

		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.LeaderboardWeeklyHistory));
	}

	/// <summary>
	/// Toggles between the two weekly views by checking displayedBoard.
	/// </summary>
	public void SwapCurrentAndPrevWeek()
	{
		if ( displayedBoard == GUILeaderboardCard.TabType.WeeklyHistory )
		{
			ShowWeekly();
		}
		else
		{
			ShowPreviousWeek();
		}
	}
	
	/// <summary>
	/// Global tab. It clears any faction filter, sets all three faction toggles active, and loads
	/// scores centred on the player, not from rank 1.
	/// </summary>
	public void ShowGlobal()
	{
		factionButtonsContainer.SetActive(true);
		//turn on all tabs
		FriendsTabButton.isEnabled = true;
		NationalTabButton.isEnabled = true;
		GlobalTabButton.isEnabled = false;
		WeeklyTabButton.isEnabled = true;
		
		infoScreens.Reset();
		inviteFriendsArea.SetActive(false);
		weeklyTimeLeftArea.SetActive(false);

		//Turn off Match Cost
		matchCostArea.SetActive(false);

		weeklyInfoButton.SetActive(false);
		swapWeekButton.gameObject.SetActive(false);
		// Resetting the filter here means a later NextPage or PrevPage on this tab requests
		// unfiltered scores.
		selectedFaction = GameData.Faction.NONE;
		this.humanButtonParent.State = GUIButtonToggle.ToggleState.Active;
		this.dwarfButtonParent.State = GUIButtonToggle.ToggleState.Active;
		this.teguButtonParent.State = GUIButtonToggle.ToggleState.Active;
		
		ResetCards(GUILeaderboardCard.TabType.Global);
		displayedBoard = GUILeaderboardCard.TabType.Global;
			
		// Requests the page around the player; DisplayCards later scrolls to the player's card if
		// it is on the returned page.
		GetListRelativeToPlayer();
		
		factionButtonsContainer.SetActive(false);
		
		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.LeaderboardGlobalTab));
	}
	
	/// <summary>
	/// Writes the tournament's remaining time as whole seconds formatted by TimeUtils; it does
	/// nothing without a label or an active tournament.
	/// </summary>
	private void UpdateTournamentTimeLeft()
	{
		if ( weeklyTimeLeftLabel == null || TournamentsManager.Instance.ActiveTournament == null )
		{
			return;
		}

		weeklyTimeLeftLabel.text = GarleVel.Utils.TimeUtils.TimeDurationToString((int)TournamentsManager.Instance.ActiveTournament.GetTimeLeft().TotalSeconds," ", "time.none");
	}

	/// <summary>
	/// Clears every pooled card and stamps it with the new tab type before the request is sent.
	/// Stale scores from the previous tab therefore do not stay visible while the request is in
	/// flight.
	/// </summary>
	private void ResetCards(GUILeaderboardCard.TabType tabType)
	{
		infoScreens.noResultsLabel.gameObject.SetActive(false);
		weeklyCutoffLabel.gameObject.SetActive(false);

		for (int i = 0; i < DISPLAYED; ++i)
		{
			cards[i].Reset();
			cards[i].SetType(tabType);
		}
	}
	
	/// <summary>
	/// topRank is the rank of the first card shown, so adding DISPLAYED gives the first rank of the
	/// next page; for example, 21 becomes 41.
	/// </summary>
	public void NextPage()
	{
		SetPage(topRank + DISPLAYED);
	}
	
	/// <summary>
	/// Clamps to rank 1. For example, topRank 21 gives 1, and topRank 15 gives -5, which becomes 1.
	/// </summary>
	public void PrevPage()
	{
		int prevValue = topRank - DISPLAYED;
		if ( prevValue <= 0)
		{
			prevValue = 1;
		}
		
		SetPage(prevValue);
	}
	
	public void FirstPage()
	{
		SetPage(1);
	}
	
	/// <summary>
	/// LAST_PAGE is a sentinel, not a real rank. The GetListFor* methods ask for exactly DISPLAYED
	/// entries and mark the result as the last page, and SetFriendsPage converts it to the start of
	/// the final local page.
	/// </summary>
	public void LastPage()
	{
		//Better double check the server so that the last page doesn't always show garbage results
		SetPage(LAST_PAGE);
	}
	
	/// <summary>
	/// Sends a paging request to the loader for the current tab. Global keeps the selected faction
	/// filter, and National does nothing if the account has no country.
	/// </summary>
	private void SetPage(int startRank)
	{
		switch ( displayedBoard )
		{
			case GUILeaderboardCard.TabType.Global:
				GetListForFaction(startRank, this.selectedFaction);
			break;
			
			case GUILeaderboardCard.TabType.National:
				var country = PlayerDataManager.Instance.GetAccount().country;
				if ( string.IsNullOrEmpty(country) )
				break;
				GetListForCountry(startRank, country);
			break;
			
			case GUILeaderboardCard.TabType.Friends:
				SetFriendsPage(startRank);
			break;
			
			case GUILeaderboardCard.TabType.Weekly:
				// Uses the active tournament's id directly; this case is reached only after
				// ShowWeekly has shown the weekly list.
				GetListForTournament(TournamentsManager.Instance.ActiveTournament.id, startRank);
			break;

			case GUILeaderboardCard.TabType.WeeklyHistory:
				GetListForTournament(TournamentsManager.Instance.GetPreviousTournamentId(), startRank);
			break;
			
			default:
			Debug.LogError("Not implemented for " + displayedBoard.ToString());
			break;
		}
	}
	
	//We use this to make the flag image, and move the nationalTabText accordingly
	private void SetFlag()
	{	
		// GetTexture turns the account's country into a resource path for the flag texture.
		var country = GameData.FlagIconMappings.GetTexture(PlayerDataManager.Instance.GetAccount().country);
		
		Vector3 pos = nationalTabText.transform.localPosition;
		
		// The flag is shown only when a texture path exists and location services are enabled, the
		// same conditions ShowNational requires.
		if ( !string.IsNullOrEmpty(country) && Input.location.isEnabledByUser)
		{
			FlagImage.mainTexture = Resources.Load(country) as Texture;
			pos.x = defaultNationalTabTextPosition;
			FlagImage.gameObject.SetActive(true);
		}
		else
		{
			FlagImage.gameObject.SetActive(false);
			// Without a flag, the tab text moves to x = 0 to take the flag's space.
			pos.x = 0;
		}
		
		nationalTabText.transform.localPosition = pos;
	}

	/// <summary>
	/// Builds one unit card per faction under each toggle and wires their clicks to
	/// FactionButtonClicked. All three toggles start active, which means no filter is applied.
	/// </summary>
	private void SetupFactionButtons()
	{
		// Human faction button
		humanCard = GUIUnitCard.Create(humanButtonParent.transform, "UnitCardPrototype");
		humanCard.SetIcon(humanCard.unitIcon.atlas, GameData.IconMappings.GetIcon("faction_human"));
		humanCard.UnitName = Localization.Get("faction.HUMANS");
		// UserData links the card back to its toggle; FactionButtonClicked uses it to tell which
		// faction was pressed.
		humanCard.UserData = humanButtonParent;
		
		ELNERO_UIButton button = humanButtonParent.GetComponent<ELNERO_UIButton>();
		if (button != null)
		{
			// Makes the button's press and hover tween act on the card's visuals.
			button.tweenTarget = humanCard.gameObject;
		}
		
		prepButton(humanCard);
		// Reparents the checkbox under the card background so it moves and layers with the card.
		humanCheckBox.parent = humanCard.backgroundSprite.transform;
		
		// Dwarf faction button
		dwarfCard = GUIUnitCard.Create(dwarfButtonParent.transform, "UnitCardPrototype");
		dwarfCard.SetIcon(dwarfCard.unitIcon.atlas, GameData.IconMappings.GetIcon("faction_dwarf"));
		dwarfCard.UnitName = Localization.Get("faction.DWARVES");
		dwarfCard.UserData = dwarfButtonParent;
		
		button = dwarfButtonParent.GetComponent<ELNERO_UIButton>();
		if (button != null)
		{
			button.tweenTarget = dwarfCard.gameObject;
		}
		
		prepButton(dwarfCard);
		dwarfCheckbox.parent = dwarfCard.backgroundSprite.transform;
		
		// Tegu faction button
		teguCard = GUIUnitCard.Create(teguButtonParent.transform, "UnitCardPrototype");
		teguCard.SetIcon(teguCard.unitIcon.atlas, GameData.IconMappings.GetIcon("faction_tegu"));
		teguCard.UnitName = Localization.Get("faction.TEGU");
		teguCard.UserData = teguButtonParent;
		
		button = teguButtonParent.GetComponent<ELNERO_UIButton>();
		if (button != null)
		{
			button.tweenTarget = teguCard.gameObject;
		}
		
		prepButton(teguCard);
		teguCheckBox.parent = teguCard.backgroundSprite.transform;
		
		// Start with all button states active
		this.humanButtonParent.State = GUIButtonToggle.ToggleState.Active;
		this.dwarfButtonParent.State = GUIButtonToggle.ToggleState.Active;
		this.teguButtonParent.State = GUIButtonToggle.ToggleState.Active;
	}
	
	/// <summary>
	/// Turns a unit card into a plain faction button: name shown, unit stats hidden, marked
	/// selected and clickable, with its own sounds off.
	/// </summary>
	private void prepButton(GUIUnitCard card)
	{
		card.ShowLevel = false;
		card.ShowHealingCost = false;
		card.ShowUnitName = true;
		card.ShowReputation = false;
		card.SetButtonType(GUIUnitCard.ButtonType.None);
		card.ShowUnitCounter = false;
		// Raises the card's depth by DISPLAYED.
		card.IncrementDepth(DISPLAYED);
		card.IsSelected = true;
		card.IsButton = true;
		// Every faction card shares this handler; UserData tells them apart.
		card.Click += new System.EventHandler<System.EventArgs>(FactionButtonClicked);
		card.DoesPlaySounds = false;
	}

	/// <summary>
	/// Maps a clicked faction card to its toggle, updates the toggle and applies the matching
	/// faction filter. A sender that is not a card, or has no UserData, is ignored.
	/// </summary>
	void FactionButtonClicked(object sender, System.EventArgs e)
	{
		GUIUnitCard buttonClicked = sender as GUIUnitCard;
		
		if (buttonClicked != null && buttonClicked.UserData != null)
		{
			GUIButtonToggle buttonToggled = buttonClicked.UserData as GUIButtonToggle;
			// The toggle's own click handling runs first; Filter then sets the final states of all
			// three toggles.
			buttonToggled.OnClick();
			
			if (buttonToggled == dwarfButtonParent)
			{
				Filter(GameData.Faction.DWARVES, buttonToggled);
			}
			
			if (buttonToggled == humanButtonParent)
			{
				Filter(GameData.Faction.HUMANS, buttonToggled);
			}
			
			if (buttonToggled == teguButtonParent)
			{
				Filter(GameData.Faction.TEGU, buttonToggled);
			}
		}
	}
	
	/// <summary>
	/// Applies a single-faction filter and reloads from rank 0. Pressing the faction already
	/// selected shows a message and leaves that toggle active without sending a request.
	/// </summary>
	public void Filter(GameData.Faction faction, GUIButtonToggle buttonClicked)
	{	
		if (this.selectedFaction == faction)
		{
			Singleton<MessageDisplay>.Instance.AddMessage(Localization.Get("questSelectionHUD.NoneSelected"));
			buttonClicked.State = GUIButtonToggle.ToggleState.Active;
			return;
		}
		
		// Sets all toggles inactive and then only the chosen one active, so exactly one faction
		// shows as selected.
		this.humanButtonParent.State = GUIButtonToggle.ToggleState.Inactive;
		this.dwarfButtonParent.State = GUIButtonToggle.ToggleState.Inactive;
		this.teguButtonParent.State = GUIButtonToggle.ToggleState.Inactive;
		buttonClicked.State = GUIButtonToggle.ToggleState.Active;
		
		this.selectedFaction = faction;
	
		GetListForFaction(0, this.selectedFaction);
	}
	
	/// <summary>
	/// Callback for the location request; it reloads the flag for the newly known country and then
	/// rebuilds the national tab.
	/// </summary>
	private void SetFlagAndRefresh()
	{
		SetFlag();
		ShowNational();
	}
	
	/// <summary>
	/// When location services are on, it asks for a fresh location and refreshes the national tab
	/// once that arrives. Otherwise, or when the tweakables force the error, it shows the
	/// location-disabled dialog.
	/// </summary>
	public void FindMeButtonClicked()
	{
		if ( Input.location.isEnabledByUser && !Singleton<Tweakables>.Instance.Errors.forceLocationServicesDisabledError )
		{
			GeoLocManager.Instance.RequestLocation(SetFlagAndRefresh);
			return;
		}
		
		this.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
			LanguageManager.TryAndGetLocString("errdialog.leaderboard.locationDisabled.title"), 
			LanguageManager.TryAndGetLocString("errdialog.leaderboard.locationDisabled.msg"), 
			LanguageManager.TryAndGetLocString("errdialog.leaderboard.locationDisabled.button"),true));
	}
	
	/// <summary>
	/// Starts a Facebook login behind a progress dialog. The connect button stays disabled until
	/// DoFacebookConnectStatusChange or the coroutine it starts enables it again.
	/// </summary>
	public void ConnectToFacebook()	
	{	
		Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(LanguageManager.TryAndGetLocString("errdialog.fbconnect.progress.title"),
			LanguageManager.TryAndGetLocString("errdialog.fbconnect.progress.msg"), false);
		
		Singleton<FacebookManager>.Instance.ConnectToFacebook(DoFacebookConnectStatusChange);
		facebookConnectButton.isEnabled = false;
	}
	
	/// <summary>
	/// Handles the login result. Cancel and error re-enable the button, and only error shows a
	/// dialog. Success waits for the friend list before switching tabs.
	/// </summary>
	private void DoFacebookConnectStatusChange(FacebookManager.LoginStatus status)
	{
		Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
		
		if ( status == FacebookManager.LoginStatus.CANCELLED || status == FacebookManager.LoginStatus.ERROR )
		{
			Debug.Log("Login failed or cancelled");
			if ( status == FacebookManager.LoginStatus.ERROR )
			{
				Singleton<ErrorSystemManager>.Instance.ShowActionAcknowledgementDialog(
					LanguageManager.TryAndGetLocString("errdialog.fbconnect.fail.title"), 
					LanguageManager.TryAndGetLocString("errdialog.fbconnect.fail.msg"),
					LanguageManager.TryAndGetLocString("errdialog.continue.button"),null, true );
			}
						
			facebookConnectButton.isEnabled = true;
		}
		else if ( status == FacebookManager.LoginStatus.SUCCESS )
		{
			StartCoroutine(LoadLeaderboardsAfterConnecting());

		}
		return;
	}
	
	/// <summary>
	/// Polls each frame until Facebook reports connected and finished loading friends, then opens
	/// the friends tab. After 10 seconds of Time.time it gives up, hides the dialog and re-enables
	/// the button.
	/// </summary>
	private IEnumerator LoadLeaderboardsAfterConnecting()
	{
		// Time.time is scaled game time, so the 10-second limit follows Time.timeScale.
		float startedTime = Time.time;

		Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("leader.wait.title"), Localization.Get("leader.wait.message"), false);

		//Wait until we have our initial friendslist, don't show friends tab until then
		while(!Singleton<FacebookManager>.Instance.IsConnected() || !Singleton<FacebookManager>.Instance.FinishedLoadingFriends)
		{
			if ( Time.time >= startedTime + 10 )// 10 seconds is a long enough
			{
				Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
				Debug.LogError("Facebook timed out waiting for friend list to load");
				facebookConnectButton.isEnabled = true;
				yield break;
			}

			yield return null;
		}

		// The friend list is ready, so ShowFriends can take its HasFriends branch and request
		// scores.
		facebookConnectButton.isEnabled = true;
		ShowFriends();

		Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
	}
	
	/// <summary>
	/// Sends an SMS invite with the localized message and no title, tagged with the friends tab
	/// screen name.
	/// </summary>
	public void InviteSMSFriends()
	{
		FriendInvite.InviteFriends(this, InviteSentEventArgs.InviteType.SMS,
			Localization.Get("inviteFriends.message"), 
			null, ScreenNames.LeaderboardFriendTab);
	}
	
	/// <summary>
	/// Sends the Facebook invite with both a localized title and a message, tagged like the SMS
	/// invite.
	/// </summary>
	public void InviteFacebookFriends()
	{
		FriendInvite.InviteFriends(this, InviteSentEventArgs.InviteType.Facebook,
			Localization.Get("inviteFriends.message"), 
			Localization.Get("inviteFriends.title"), ScreenNames.LeaderboardFriendTab);
	}
	
	/// <summary>
	/// Clears the faction filter and reloads from rank 0; it does nothing if no filter is set.
	/// </summary>
	public void NoFactionFilter()
	{
		if ( selectedFaction == GameData.Faction.NONE )
		{
			return;
		}
		
		humanButtonParent.State = GUIButtonToggle.ToggleState.Active;
		dwarfButtonParent.State = GUIButtonToggle.ToggleState.Active;
		teguButtonParent.State = GUIButtonToggle.ToggleState.Active;
		this.selectedFaction = GameData.Faction.NONE;
		GetListForFaction(0, this.selectedFaction);
	}
	
	/// <summary>
	/// Hides the first and previous buttons on page 1, and hides the next and last buttons on the
	/// last page.
	/// </summary>
	protected void GreyOutPageButtons(int currentPage, bool lastPage)
	{		
		FirstPageButton.gameObject.SetActive(currentPage > 1);
		PrevPageButton.gameObject.SetActive(currentPage > 1);
		
		LastPageButton.gameObject.SetActive (!lastPage);
		NextPageButton.gameObject.SetActive(!lastPage);
	}
	
	//For touch control pannels, use this making it a lot easieer to find friends or oneself, must explicitly pass in the transform
	//since at this time we aren't aware of which list is currently displaying
	protected void ScrollToEntry(Transform playerEntry)
	{
		// A null entry, meaning the player is not on this page, leaves the scroll position as it
		// is.
		if ( playerEntry != null )
		{
			var panel = ScrollingPanel.GetComponent<UIPanel>();
			if ( !panel.IsVisible(playerEntry.position) )
			{	
				// Moves the panel by the negated local position of the entry, so the entry ends up
				// at the panel's origin.
				Vector3 offset = -panel.cachedTransform.InverseTransformPoint(playerEntry.transform.position);
				// On an axis the scroll view cannot move along, the panel keeps its current
				// coordinate, so only the scrolling axis changes.
				if ( !ScrollingPanel.canMoveHorizontally )
				{
					var panelPos = panel.cachedTransform.localPosition;
					offset.x = panelPos.x;
				}
				if ( !ScrollingPanel.canMoveVertically)
				{
					offset.y = panel.cachedTransform.localPosition.y;
				}
				
				// NGUI's SpringPanel animates the panel to the offset, with 6 as its strength
				// argument.
				SpringPanel.Begin(panel.cachedGameObject, offset, 6);
			}
		}
	}
	
	/// <summary>
	/// Works out the page number from topRank. For example, topRank 1 gives ceil(1/20) = 1 and 1 %
	/// 20 == 1, so page 1; topRank 21 gives page 2; and topRank 0, from a rank-0 request, gives 0 +
	/// 1 = 1.
	/// </summary>
	protected void UpdatePageDisplay( bool isLastPage )
	{
		var page = (int)Mathf.Ceil((((float)(topRank)/(float)DISPLAYED)) * 1.0f);		
		//If we're on the edge of a page change, adjust the page count
		if ( (topRank % DISPLAYED) != 1 )
		{
			page += 1;
		}
		
		PageLabel.text = page.ToString(); 
		GreyOutPageButtons(page, isLastPage);
	}
	
	private void Update()
	{
		if ( displayedBoard == GUILeaderboardCard.TabType.National && infoScreens.noCountryScreen.activeSelf )
		{
			// Reflects the location setting live while the no-country screen waits for the user to
			// enable it.
			findMeButton.isEnabled = (Input.location.isEnabledByUser) ? true : false;		
		}

		// Counts elapsed seconds so the weekly timers refresh about once a second, not every
		// frame.
		lastUpdate += Time.deltaTime;
		var updateInterval = 1.0f;
		if ( lastUpdate > updateInterval )
		{
			if ( displayedBoard == GUILeaderboardCard.TabType.Weekly )
			{
				UpdateTournamentTimeLeft();
				UpdateWeeklyCutoffLabelText();
			}

			lastUpdate = 0;
		}
	}
	
	//now with indicators
	private IEnumerator RetrieveAndDisplay(AbstractLeaderboardRequest leaderboards, GUILeaderboardCard.TabType lbType, bool lastPage = false)
	{
		// Disposes the request when the coroutine finishes, whether it succeeded or failed.
		using(leaderboards)
		{
			bool showedInProgDialog = false;
			System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
			
			//make the call
			leaderboards.SendToServer();
			while ( !leaderboards.IsComplete )
			{
				// The progress dialog appears only when a request takes longer than one second,
				// and is shown once; quick responses never flash it.
				if ( !showedInProgDialog && sw.ElapsedMilliseconds > 1000 ) // more then 1 sec and show a progress dialog
				{
					showedInProgDialog = true;
					Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("leader.wait.title"), Localization.Get("leader.wait.message"), false);
				}
			
				// After 10 seconds the loop ends even if the request is incomplete, and the
				// following check treats the missing or unsuccessful response as a failure.
				if ( sw.ElapsedMilliseconds > 10000 ) //10 sec then just error
				{
					break;
				}

				yield return null;
			}

			if ( showedInProgDialog )
			{
				Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
			}

			// A success can still be turned into the failure path by the tweakables flag that
			// forces a leaderboard load error.
			var success = leaderboards.response != null && leaderboards.response.success;
			if ( success && !Singleton<Tweakables>.Instance.Errors.forceLeaderboardLoadError )
			{
				DisplayCards(leaderboards.response.scores, leaderboards.response.startRank, lbType, lastPage);

				if ( leaderboards is LeaderboardRequestFriends )
				{
					// Kept for SetFriendsPage. The as cast leaves friendScores null if the
					// response list is not an ELNERO_List, and SetFriendsPage then does nothing.
					friendScores = leaderboards.response.scores as ELNERO_List<GameData.LeaderboardEntry>;
				}				
			}
			else
			{
				Debug.Log("Failed to load leaderboards: " + leaderboards.error + ". Tell the user and wait for them to acknowledge the message");

				// Waits for the user to acknowledge the error, then closes the leaderboard panel
				// and returns to the main realm view.
				var userActionResult = this.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
					LanguageManager.TryAndGetLocString("errdialog.leaderboard.fail.title"), 
					LanguageManager.TryAndGetLocString("errdialog.leaderboard.fail.msg"), 
					LanguageManager.TryAndGetLocString("errdialog.continue.button"),true));
			
				yield return userActionResult.coroutine;

				Manager.Transition(RealmViewHUDManager.Panels.LeaderboardPanel, RealmViewHUDManager.PanelActions.Hide, false);	
				Manager.Transition(RealmViewHUDManager.Panels.MainRealmView, RealmViewHUDManager.PanelActions.Show, false);
			}
		}		
	}
	
	/// <summary>
	/// Fills the card pool from one page of scores. It stores startRank as topRank, marks the
	/// player's cards, updates paging, and scrolls to the card for the player's active realm.
	/// </summary>
	private void DisplayCards(System.Collections.Generic.IList<GameData.LeaderboardEntry> scores, int startRank, 
		GUILeaderboardCard.TabType lbType, bool lastPage = false)
	{
		// An empty result shows the no-results label and hides paging; the cards stay as
		// ResetCards or the previous fill left them.
		if ( scores.Count <= 0 )
		{
			infoScreens.noResultsLabel.gameObject.SetActive(true);
			pageButtonArea.SetActive(false);
			return;
		}
		else
		{
			infoScreens.noResultsLabel.gameObject.SetActive(false);
			pageButtonArea.SetActive(true);
		}

		//We ask for one more than the cards we have, so getting no more than that means the page is done
		if ( scores.Count <= DISPLAYED )
		{
			// Requests ask for DISPLAYED + 1 entries. For example, 21 entries mean more pages
			// exist, and only 20 are drawn; 20 or fewer mean this is the last page.
			lastPage = true;
		}
		
		//Save off the top rank
		topRank = startRank;
		
		Transform playerPosition = null;
		
		// Loops over the pool, not the scores, so cards past the returned count stay reset and an
		// extra entry beyond DISPLAYED is never drawn.
		for (int i = 0; i < cards.Count; ++i)
		{
			var card = cards[i];
			card.Reset();
			if ( i >= scores.Count )
			{
				continue;
			}
			
			//activate and set position
			card.gameObject.SetActive(true);
			
			//Get our current guy
			if ( scores[i].playerId == PlayerDataManager.Instance.GetAccount().id )
			{
				// Flags the card by player id; the scroll target below is chosen separately, by
				// realm id.
				card.PlayerOwned = true;
				
				if (displayedBoard == GUILeaderboardCard.TabType.Weekly && TournamentsManager.Instance.RealmTournamentData != null)
				{
					// Stores the player's absolute rank. For example, startRank 21 and index 3
					// give rank 24.
					var rank = startRank + i;
					TournamentsManager.Instance.RealmTournamentData.Rank = rank;
				}
			}

			if ( displayedBoard == GUILeaderboardCard.TabType.WeeklyHistory )
			{
				// Previous-week results are drawn disabled.
				card.SetDisabled();
			}
			
			// If several cards match the active realm, the last one becomes the scroll target.
			if ( scores[i].realmId == PlayerDataManager.Instance.activeRealmId )
			{
				card.CurrentRealm = true;
				playerPosition = card.transform;
			}

			if ( lbType == GUILeaderboardCard.TabType.Friends )
			{
				// Adds the friend's real name from the social network when that player id is
				// known.
				var name = Singleton<SocialNetworkManager>.Instance.GetFriendByPlayerID(scores[i].playerId);
				if ( name != null )
				{
					card.RealName = name.Name;
				}
			}
			
			
			card.LeaderboardEntry = scores[i];
			card.realmId = scores[i].realmId;
			card.PlayerName = scores[i].playerName;
			card.SetRank(startRank + i);
			card.TotalPointsLabel.text = Text.FormatInteger(scores[i].score, " ");
			card.setFaction(scores[i].faction);
			card.levelLabel.text = scores[i].playerLevel.ToString();
			card.GuildName = scores[i].guildName;
			card.GuildIcon = scores[i].guildIcon;
			
			
			card.RefreshLabelPositions();
			// The weekly tabs show tournament attack and defense stars, and all other tabs show
			// PvP stars, each shortened to four characters.
			if(lbType == GUILeaderboardCard.TabType.Weekly || lbType == GUILeaderboardCard.TabType.WeeklyHistory)
			{
				card.DefensePointsLabel.text = Text.FormatIntegerByThousandsAndMillionsMaxChar4(
						scores[i].wklyTournamentDefenseStars);
				card.OffensePointsLabel.text = Text.FormatIntegerByThousandsAndMillionsMaxChar4(
						scores[i].wklyTournamentAttackStars);
			}
			else//use pvp stars
			{
				card.DefensePointsLabel.text = Text.FormatIntegerByThousandsAndMillionsMaxChar4(
						scores[i].pvpDefenseStars);
				card.OffensePointsLabel.text = Text.FormatIntegerByThousandsAndMillionsMaxChar4(
						scores[i].pvpAttackStars);
			}
		}

		// The cutoff notice appears only below the last page of the current week while cutoff time
		// remains.
		if ( lastPage && lbType == GUILeaderboardCard.TabType.Weekly && TournamentsManager.Instance.ActiveTournament.GetCutoffTimeLeft().TotalSeconds > 0 )
		{

			weeklyCutoffLabel.gameObject.SetActive(true);
			UpdateWeeklyCutoffLabelText();
			// Reparented under the grid, so the Reposition call below lays it out with the cards.
			weeklyCutoffLabel.transform.parent = CardGrid.transform;
		}
		else
		{
			//make sure we're off
			weeklyCutoffLabel.gameObject.SetActive(false);
		}
		
		// Needs topRank, which was set above from this response.
		UpdatePageDisplay(lastPage);
		
		ScrollingPanel.ResetPosition();
		CardGrid.Reposition();
		
		//Snap to player
		ScrollToEntry(playerPosition);
	}
	
	private void GetListRelativeToPlayer()
	{
		// Asks for DISPLAYED + 1 entries with no start rank, so the server picks the page around
		// the player's active realm.
		var rbFriends = new LeaderboardRequest(PlayerDataManager.Instance.activeRealmId, PlayerDataManager.Instance.GetAccount().country, DISPLAYED + 1);
		StartCoroutine(RetrieveAndDisplay(rbFriends, GUILeaderboardCard.TabType.Global));
	}
	
	/// <summary>
	/// Loads one national page. LAST_PAGE is sent as the start rank with a count of DISPLAYED and
	/// is marked as the last page; any other start asks for one extra entry to detect a further
	/// page.
	/// </summary>
	private void GetListForCountry(int startRank = 0, string countryFilter = null)
	{
		var count = DISPLAYED;//show one more to see if we're on the last page
		bool lastPage = false;
		if ( startRank != LAST_PAGE )
		{
			count += 1;
		}
		else
		{
			lastPage = true;
		}
		
		// Card numbering uses the startRank in the response, not the value sent, so a LAST_PAGE
		// request is numbered from the server's real start.
		LeaderboardRequest rb = new LeaderboardRequest(PlayerDataManager.Instance.activeRealmId, PlayerDataManager.Instance.GetAccount().country, countryFilter, count, startRank);
		StartCoroutine(RetrieveAndDisplay(rb, GUILeaderboardCard.TabType.National, lastPage));
	}
	
	/// <summary>
	/// Same paging rule as GetListForCountry, with the faction as the filter; NONE returns the
	/// unfiltered global list.
	/// </summary>
	private void GetListForFaction(int startRank = 0, GameData.Faction factionFilter = GameData.Faction.NONE)
	{
		var count = DISPLAYED;
		bool lastPage = false;
		if ( startRank != LAST_PAGE )
		{
			count += 1;
		}
		else
		{
			lastPage = true;
		}
		
		LeaderboardRequest rb = new LeaderboardRequest(PlayerDataManager.Instance.activeRealmId, PlayerDataManager.Instance.GetAccount().country, factionFilter, count, startRank);
		
		// Cards are drawn with the Faction type when a filter is set; displayedBoard itself stays
		// Global.
		GUILeaderboardCard.TabType type = GUILeaderboardCard.TabType.Global;
		if ( factionFilter != GameData.Faction.NONE )
		{
			type = GUILeaderboardCard.TabType.Faction;
		}
		StartCoroutine(RetrieveAndDisplay(rb, type, lastPage));	
	}

	/// <summary>
	/// Same paging rule, for a tournament id; cards take the type of the current tab, Weekly or
	/// WeeklyHistory.
	/// </summary>
	private void GetListForTournament(string tournamentId, int startRank = 0)
	{
		var count = DISPLAYED;
		bool lastPage = false;
		if ( startRank != LAST_PAGE )
		{
			count += 1;
		}
		else
		{
			lastPage = true;
		}
		
		TournamentLeaderboardRequest rb = new TournamentLeaderboardRequest(PlayerDataManager.Instance.activeRealmId, tournamentId, count, startRank);
		StartCoroutine(RetrieveAndDisplay(rb, displayedBoard, lastPage));	
	}
		
	/// <summary>
	/// Asks for the full friend list with no paging; the scores are kept in friendScores once they
	/// arrive.
	/// </summary>
	private void GetListOfFriends()
	{
		LeaderboardRequestFriends lb = new LeaderboardRequestFriends();
		StartCoroutine(RetrieveAndDisplay(lb, GUILeaderboardCard.TabType.Friends));
	}
	
	/// <summary>
	/// Pages through the stored friend scores without a new request. It passes everything from
	/// startRank to the end of the list, and DisplayCards draws the first DISPLAYED of those.
	/// </summary>
	private void SetFriendsPage(int startRank)
	{
		//We keep the friend scores from the earlier request, so we page through those locally
		if ( friendScores != null )
		{
			if ( startRank == LAST_PAGE )
			{
				// Turns LAST_PAGE into the start of the final full page. For example, 45 friends
				// give 45 - 20 + 1 = 26, which shows ranks 26 to 45.
				startRank = friendScores.Count - DISPLAYED + 1;
			}
			// Ranks are 1-based and the list is 0-based, hence startRank - 1. For example,
			// startRank 41 of 45 gives GetRange(40, 5); 5 entries is no more than DISPLAYED, so
			// the page is the last.
			DisplayCards(friendScores.GetRange(startRank-1, friendScores.Count - startRank + 1), startRank, GUILeaderboardCard.TabType.Friends);
		}
	}

	/// <summary>
	/// Swaps the leaderboard panel for the info panel without a transition effect.
	/// </summary>
	public void LeaderboardInfoClicked()
	{
		Manager.SwapWithNoEffects(RealmViewHUDManager.Panels.LeaderboardPanel, RealmViewHUDManager.Panels.LeaderboardInfo);
	}

	/// <summary>
	/// Refreshes the two weekly countdown texts, each only while its widget is active in the
	/// hierarchy. With no active tournament it returns without changes.
	/// </summary>
	private void UpdateWeeklyCutoffLabelText()
	{
		if ( TournamentsManager.Instance.ActiveTournament == null )
		{
			return;
		}

		if ( weeklyCutoffLabel != null && weeklyCutoffLabel.gameObject.activeInHierarchy)
		{
			TimeSpan untilCutOff = TournamentsManager.Instance.ActiveTournament.GetCutoffTimeLeft();
			// Once the cutoff has passed the label is hidden; the text is still written, using the
			// same formatter as the time-left label.
			if ( untilCutOff.TotalSeconds <= 0 )
			{
				weeklyCutoffLabel.gameObject.SetActive(false);
			}
			weeklyCutoffLabel.text = string.Format( Localization.Get("leader.weekly.cutoffMessage"), GarleVel.Utils.TimeUtils.TimeDurationToString((int)TournamentsManager.Instance.ActiveTournament.GetCutoffTimeLeft().TotalSeconds, " ", "time.none"));
		}

		// The closed screen counts down to the start while the tournament has not begun; after
		// that it shows the time left.
		if ( infoScreens.tournyClosedMessage != null && infoScreens.tournyClosedScreen.gameObject.activeInHierarchy )
		{
			var timeToStart = TournamentsManager.Instance.ActiveTournament.GetTimeToStart();
			var timeLeft = TournamentsManager.Instance.ActiveTournament.GetTimeLeft();
			
			var numSeconds = 0d;
			if ( timeToStart.TotalSeconds > 0 )
			{
				numSeconds = timeToStart.TotalSeconds;
			}
			else
			{
				numSeconds = timeLeft.TotalSeconds;
			}

			infoScreens.tournyClosedMessage.text = string.Format( Localization.Get("leader.weekly.closed.message"), GarleVel.Utils.TimeUtils.TimeDurationToString((int)numSeconds, " ", "time.none")); 
		}
	}
}
