/*
 * Shows a tabbed battlegrounds event panel with stats for the current event, a paged leaderboard
 * for the current or previous event, and a prize list. Show caches the active and previous events
 * from the player's battlegrounds instance and opens the stats tab. Each tab method enables every
 * other tab button and disables its own, and GetList later reads the disabled last-event button to
 * pick which event id to page. Leaderboard fetches run through RetrieveAndDisplay, which waits on
 * a request, discards any response that is not currentRequest, and fills the fixed pool of cards
 * built in Awake, setting topRank for page numbering and paging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using GameData;
using UnityEngine;
using GarleVel.Utils;

public class BattlegroundsEventDialog : HUDPrefabItem
{
	/// <summary>
	/// Page size and the number of cards built in Awake; GetList asks for one row more than this so
	/// that a returned extra row shows another page exists.
	/// </summary>
	protected const int DISPLAYED = 20;
	/// <summary>
	/// Start-rank marker passed by LastPage; GetList sends it as the start rank with exactly
	/// DISPLAYED rows and treats the result as the final page.
	/// </summary>
	protected const int LAST_PAGE = 999999999;
	private const int TIMEOUT = 10000;

	/// <summary>
	/// One-based rank of the first card shown, copied from the last successful response's
	/// startRank; NextPage, PrevPage and UpdatePageDisplay all derive from it.
	/// </summary>
	protected int topRank = 0;

	private BattlegroundsEventData activeEvent;
	private BattlegroundsEventData prevEvent;
	private BattlegroundsInstance bgInst = null;

	// The most recently sent leaderboard request. Responses to any other request are ignored.
	private BattlegroundsEventLeaderboardRequest currentRequest;

	public GameObject statsPanel;
	public GameObject scrollerPanel;
	public GameObject prizesPanel;

	public GUIScalableLabelAndValue orcControlled;
	public GUIScalableLabelAndValue humanBattles;
	public GUIScalableLabelAndValue teguBattles;
	public GUIScalableLabelAndValue dwarfBattles;
	public GUIScalableLabelAndValue factionWins;
	public GUIScalableLabelAndValue factionLosses;
	public GUIScalableLabelAndValue yourWinLosses;
	public GUIScalableLabelAndValue yourTotalVP;
	public ELNERO_UILabel statsTimeLeftLabel;

	public UIGrid CardGrid;
	public UIScrollView ScrollingPanel;

	protected ELNERO_List<BattlegroundsEventLeaderboardCard> cards = new ELNERO_List<BattlegroundsEventLeaderboardCard>();

	// tabs
	public ELNERO_UIButton StatsTabButton;
	public ELNERO_UIButton LeadersTabButton;
	public ELNERO_UIButton PrizesTabButton;
	public ELNERO_UIButton LastEventTabButton;

	// stuff for no results
	public ELNERO_UILabel noResultsLabel;

	// page buttons
	public GameObject pageButtonArea;
	public ELNERO_UIButton FirstPageButton;
	public ELNERO_UIButton NextPageButton;
	public ELNERO_UIButton PrevPageButton;
	public ELNERO_UIButton LastPageButton;
	public ELNERO_UILabel PageLabel;

	// time left area
	public GameObject timeLeftArea;
	public ELNERO_UILabel timeLeftLabel;

	private bool isPrizesSetup = false;
	public GameObject prizeCardPrototype;
	public UIGrid prizesGrid;

	/// <summary>
	/// Builds the card pool once and anchors each card's left and right edges to the scroll view so
	/// card width follows it; ResetCards and DisplayCards rely on this pool holding DISPLAYED
	/// cards.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		for (int i = 0; i < BattlegroundsEventDialog.DISPLAYED; ++i)
		{
			BattlegroundsEventLeaderboardCard card = BattlegroundsEventLeaderboardCard.Create();
			card.transform.parent = CardGrid.transform;
			card.transform.LocalPRSReset();
			cards.Add(card);

			// link up anchors to the scroller
			UIWidget cardWidget = card.GetComponent<UIWidget>();
			cardWidget.leftAnchor.target = ScrollingPanel.transform;
			cardWidget.rightAnchor.target = ScrollingPanel.transform;
		}
		CardGrid.Reposition();
	}

	public override void Show()
	{
		// The events are captured only here, so switching tabs later keeps using the data as of
		// the last Show.
		bgInst = PlayerDataManager.Instance.battlegrounds;
		activeEvent = bgInst.activeEvent;
		prevEvent = bgInst.prevEvent;
		ShowStats();
		base.Show();
	}

	public void ShowLastEvent()
	{
		// A disabled last-event button marks previous-event mode, which GetList checks when the
		// page buttons are used.
		LastEventTabButton.isEnabled = false;
		PrizesTabButton.isEnabled = true;
		LeadersTabButton.isEnabled = true;
		StatsTabButton.isEnabled = true;

		NGUITools.SetActive(scrollerPanel, true);
		NGUITools.SetActive(statsPanel, false);
		NGUITools.SetActive(prizesPanel, false);
		NGUITools.SetActive(timeLeftArea, false);

		ResetCards();
		ScrollingPanel.ResetPosition();

		// With no previous event no request is sent; the no-results label replaces the list and
		// the page buttons are hidden.
		if (prevEvent != null)
		{
			GetListRelativeToPlayer(prevEvent.Id, true);
		}
		else
		{
			NGUITools.SetActive(noResultsLabel.gameObject, true);
			NGUITools.SetActive(pageButtonArea, false);
		}

		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.BGEventPrevious));
	}

	public void ShowPrizes()
	{
		LastEventTabButton.isEnabled = true;
		PrizesTabButton.isEnabled = false;
		LeadersTabButton.isEnabled = true;
		StatsTabButton.isEnabled = true;

		NGUITools.SetActive(scrollerPanel, false);
		NGUITools.SetActive(statsPanel, false);
		NGUITools.SetActive(prizesPanel, true);

		// The flag is set before the null check, so if the first open finds no active event, later
		// opens add no prize cards either.
		if (!isPrizesSetup)
		{
			isPrizesSetup = true;
			if (activeEvent == null)
			{
				return;
			}
			ELNERO_List<RewardTier> rewards = activeEvent.TopPlayerRewards;
			for (int z = 0; z < rewards.Count; z++)
			{
				// Each reward tier gets its own clone of the prototype, parented under the grid
				// before being activated.
				GameObject clone = (GameObject)GameObject.Instantiate(prizeCardPrototype.gameObject);
				GUILeaderboardPrizeCard card = clone.GetComponent<GUILeaderboardPrizeCard>();
				card.SetReward(rewards[z]);
				card.transform.parent = prizesGrid.transform;
				card.transform.LocalPRSReset();
				clone.SetActive(true);
			}
		}

		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.BGEventPrizes));
	}

	public void ShowStats()
	{
		LastEventTabButton.isEnabled = true;
		PrizesTabButton.isEnabled = true;
		LeadersTabButton.isEnabled = true;
		StatsTabButton.isEnabled = false;

		NGUITools.SetActive(scrollerPanel, false);
		NGUITools.SetActive(statsPanel, true);
		NGUITools.SetActive(prizesPanel, false);

		Faction playerFaction = PlayerDataManager.Instance.GetAccount().bgFaction;

		string winningsTitle = LanguageManager.TryAndGetLocString("battlegrounds.events.factionWins", "{0} Win total:");
		factionWins.textLabel.text = String.Format(winningsTitle, LanguageManager.GetFactionString(playerFaction));

		string loseTitle = LanguageManager.TryAndGetLocString("battlegrounds.events.factionLosses", "{0} Loss total:");
		factionLosses.textLabel.text = String.Format(loseTitle, LanguageManager.GetFactionString(playerFaction));

		// Counts orc-owned map tiles whose current event type matches the active event's type.
		IList<BattlegroundsTileInstance> orcTiles = bgInst.map.GetTiles(t => t.owner == Faction.ORCS && t.CurrentEvent == activeEvent.EventType);
		orcControlled.SetValue(orcTiles.Count);

		humanBattles.SetValue(numFactionEventBattles(Faction.HUMANS));
		teguBattles.SetValue(numFactionEventBattles(Faction.TEGU));
		dwarfBattles.SetValue(numFactionEventBattles(Faction.DWARVES));

		Dictionary<string, object> factionStats = activeEvent.GetFactionStats(playerFaction);
		factionWins.SetValue(DataAccessHelper.GetInt("wins", factionStats, 0));
		factionLosses.SetValue(DataAccessHelper.GetInt("losses", factionStats, 0));

		// These zeros remain when PlayerStats is null or lacks a "stats" dictionary; playerRank
		// carries the "vp" value shown as total VP.
		int playerWins = 0;
		int playerLosses = 0;
		int playerRank = 0;

		Dictionary<string, object> playerStats;
		if (activeEvent.PlayerStats != null && DataAccessHelper.TryGetObject<Dictionary<string, object>>("stats", activeEvent.PlayerStats, out playerStats))
		{
			playerWins = DataAccessHelper.GetInt("wins", playerStats, 0);
			playerLosses = DataAccessHelper.GetInt("losses", playerStats, 0);
			playerRank = DataAccessHelper.GetInt("vp", playerStats, 0);
		}

		string winLossFormat = LanguageManager.TryAndGetLocString("battlegrounds.events.yourWinLossValue", "{0} wins, {1} losses");
		yourWinLosses.SetValue(String.Format(winLossFormat, playerWins, playerLosses));
		yourTotalVP.SetValue(playerRank);

		// Time Left
		int timeLeft = (int)(activeEvent.ScheduledEnd - DateTime.UtcNow).TotalSeconds;
		// timeLeft is whole seconds until the scheduled end, for example 5400 when the event ends
		// in ninety minutes.
		statsTimeLeftLabel.text = TimeUtils.TimeDurationToString(timeLeft, " ");
		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.BGEventStats));
	}

	/// <summary>
	/// Counts in-progress battles in the active event's list where the tile belongs to the given
	/// faction, orcs are involved, and the tile's current event type matches the active event.
	/// </summary>
	private int numFactionEventBattles(Faction faction)
	{
		ELNERO_List<BattlegroundsCombatData> fallenAll = bgInst.activeEvent.ActiveBattles.FindAll(c => c.TileInstance.owner == faction && c.InvolvesFaction(Faction.ORCS) && c.Status == BattlegroundsSlotData.SlotStatus.IN_PROGRESS && c.TileInstance.CurrentEvent == activeEvent.EventType);

		return fallenAll.Count;
	}

	public void ShowLeaders()
	{
		LastEventTabButton.isEnabled = true;
		PrizesTabButton.isEnabled = true;
		LeadersTabButton.isEnabled = false;
		StatsTabButton.isEnabled = true;

		NGUITools.SetActive(scrollerPanel, true);
		NGUITools.SetActive(statsPanel, false);
		NGUITools.SetActive(prizesPanel, false);
		NGUITools.SetActive(timeLeftArea, true);

		ResetCards();
		// Opening this tab asks for the leaderboard around the player rather than page one.
		GetListRelativeToPlayer(activeEvent.Id, false);

		// Time Left
		int timeLeft = (int)(activeEvent.ScheduledEnd - DateTime.UtcNow).TotalSeconds;
		timeLeftLabel.text = TimeUtils.TimeDurationToString(timeLeft, " ");
		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.BGEventLeader));
	}

	private void ResetCards()
	{
		// Indexes the pool directly, so it depends on Awake having created DISPLAYED cards.
		for (int i = 0; i < DISPLAYED; ++i)
		{
			cards[i].Reset();
		}
	}

	/**
	* Pagination controls
	*/
	public void NextPage()
	{
		// For example topRank 21 requests a page starting at rank 41.
		SetPage(topRank + DISPLAYED);
	}

	public void PrevPage()
	{
		// Clamped to rank 1, so topRank 15 gives -5 and requests rank 1.
		int startRank = topRank - DISPLAYED;
		if (startRank <= 0)
		{
			startRank = 1;
		}
		SetPage(startRank);
	}

	public void FirstPage()
	{
		SetPage(1); // leaderboard rad 1-based
	}

	public void LastPage()
	{
		SetPage(LAST_PAGE);
	}

	private void SetPage(int startRank)
	{
		// Every page change is a fresh server request; nothing is cached between pages.
		GetList(startRank);
	}

	private void SetFlagAndRefresh()
	{
		ShowPrizes();
	}

	// Subclasses need to call this to turn off the prev/next page button for the appropriate page
	protected void GreyOutPageButtons(int currentPage, bool lastPage)
	{
		// The buttons are hidden rather than disabled: page 1 hides first and previous, the last
		// page hides last and next.
		FirstPageButton.gameObject.SetActive(currentPage > 1);
		PrevPageButton.gameObject.SetActive(currentPage > 1);

		LastPageButton.gameObject.SetActive(!lastPage);
		NextPageButton.gameObject.SetActive(!lastPage);
	}

	/**
	* Reusable pagination logic below
	*/
	//run through the spring panel to scroll to the specified element
	protected void ScrollToEntry(Transform playerEntry)
	{
		if (playerEntry != null)
		{
			//Try to center the entry
			UIPanel panel = ScrollingPanel.GetComponent<UIPanel>();
			// Scrolling only happens when the entry's position lies outside the panel's visible
			// area.
			if (!panel.IsVisible(playerEntry.position))
			{
				//mainly from UICenterOnChild
				Vector3 center = -panel.cachedTransform.InverseTransformPoint(playerEntry.transform.position);

				//If the panel does not support horizontal movement, keep the X as it is
				if (!ScrollingPanel.canMoveHorizontally)
				{
					Vector3 localPos = panel.cachedTransform.localPosition;
					center.x = localPos.x;
				}

				//If the panel does not support vertical movement, keep the Y as it is
				if (!ScrollingPanel.canMoveVertically)
				{
					center.y = panel.cachedTransform.localPosition.y;
				}

				// Animates the panel toward the computed offset with spring strength 6.
				SpringPanel.Begin(panel.cachedGameObject, center, 6f);
			}
		}
	}

	//get the leaderboard with the start rank
	private void GetList(int startRank = 0)
	{
		ResetCards();
		int requestCount = BattlegroundsEventDialog.DISPLAYED;
		bool isAtEnd;
		if (startRank != BattlegroundsEventDialog.LAST_PAGE)
		{
			// The extra row is a probe; asking rank 21 for 21 rows and getting 21 back means a
			// further page exists, though only DISPLAYED cards are filled.
			requestCount += 1;
			isAtEnd = false;
		}
		else
		{
			isAtEnd = true;
		}
		// The tab state picks the event, so paging after ShowLastEvent pages the previous event
		// and greys its cards.
		bool showingLastEvent = !LastEventTabButton.isEnabled;
		BattlegroundsEventLeaderboardRequest req = new BattlegroundsEventLeaderboardRequest(showingLastEvent ? prevEvent.Id : activeEvent.Id, PlayerDataManager.Instance.activeRealmId, requestCount, startRank);
		// Storing the request before starting the coroutine makes any earlier coroutine still
		// waiting drop its response at the currentRequest check.
		currentRequest = req;
		StartCoroutine(RetrieveAndDisplay(req, showingLastEvent, isAtEnd));
	}

	private IEnumerator RetrieveAndDisplay(BattlegroundsEventLeaderboardRequest leaderboards, bool greyedOut, bool lastPage = false)
	{
		// The request is disposed on every exit from this block, including the early break for a
		// superseded request.
		using (leaderboards)
		{
			// wait for the leader boards to load; show a blocker if it takes longer than 1 second
			bool showedInProgDialog = false;
			var sw = Stopwatch.StartNew();
			leaderboards.SendToServer();
			// Polled once per frame; the blocker dialog appears only after more than one second of
			// waiting.
			while (!leaderboards.IsComplete)
			{
				if (!showedInProgDialog && sw.ElapsedMilliseconds > 1000)
				{
					showedInProgDialog = true;
					ErrorSystemManager.Instance.ShowInProgressDialog(Localization.Get("leader.wait.title"),
						Localization.Get("leader.wait.message"), false);
				}
				yield return null;
			}

			// The blocker is hidden before the stale check so a superseded request does not leave
			// it on screen.
			if (showedInProgDialog)
			{
				ErrorSystemManager.Instance.HideInProgressDialog();
			}

			if (leaderboards != currentRequest)
			{
				yield break;
			}

			// A null response and a response with success false are both treated as failure.
			bool success = leaderboards.response != null && leaderboards.response.success;

			if (success)
			{
				// The response's startRank is used instead of the requested one because
				// player-relative requests send zero.
				DisplayCards(leaderboards.response.scores, greyedOut, leaderboards.response.startRank, lastPage);
			}
			else
			{
				UnityEngine.Debug.Log("Failed to load leaderboards: " + leaderboards.error.errorMessage + ". Tell the user and wait for them to acknowledge the message");
				Coroutine<bool> userActionResult = this.StartCoroutine<bool>(ErrorSystemManager.Instance.ShowAcknowledgementDialog(
					LanguageManager.TryAndGetLocString("errdialog.leaderboard.fail.title", null),
					LanguageManager.TryAndGetLocString("errdialog.leaderboard.fail.msg", null),
					LanguageManager.TryAndGetLocString("errdialog.continue.button", null), true));
				// Waits for the player to acknowledge the error, then falls back to the stats tab.
				yield return userActionResult.coroutine;
				ShowStats();
			}
		}
	}

	// lastPage is determined using: the response has one less than # of entries requested
	private void DisplayCards(IList<BattlegroundsEventLeaderboardEntry> scores, bool greyedOut, int startRank, bool lastPage = false)
	{
		//deal with case where there are no entries
		if (scores.Count <= 0)
		{
			// An empty result hides the page buttons and shows the no-results label instead of
			// cards.
			NGUITools.SetActive(noResultsLabel.gameObject, true);
			pageButtonArea.SetActive(false);
			return;
		}

		NGUITools.SetActive(noResultsLabel.gameObject, false);
		pageButtonArea.SetActive(true);


		// this is where we display the leaderboards.
		// there are cases where we have an incomplete page

		// set lastPage if we got back less results than we requested
		if (scores.Count <= BattlegroundsEventDialog.DISPLAYED)
		{
			// With DISPLAYED+1 rows requested, twenty or fewer back marks the end; a LAST_PAGE
			// request gets here too, since it asks for exactly DISPLAYED.
			lastPage = true;
		}

		topRank = startRank;

		Transform currPlayerTransform = null;

		// populate the cards with the data
		for (int i = 0; i < cards.Count; ++i)
		{
			BattlegroundsEventLeaderboardCard card = cards[i];
			card.Reset();
			// Cards past the end of scores are only reset, not filled.
			if (i < scores.Count)
			{
				card.gameObject.SetActive(true);
				card.leaderboardEntry = scores[i];

				if (scores[i].playerId == PlayerDataManager.Instance.GetAccount().id)
				{
					card.PlayerOwned = true;
				}

				if (scores[i].realmId == PlayerDataManager.Instance.activeRealmId)
				{
					card.CurrentRealm = true;
					// The scroll target is overwritten on every match, so it ends as the last card
					// from the active realm, not the card owned by the player.
					currPlayerTransform = card.transform;
				}

				card.realmId = scores[i].realmId;
				card.PlayerName = scores[i].playerName;

				// Ranks count up from the response's start, so start 41 gives the fourth card rank
				// 44.
				card.SetRank(startRank + i);
				card.TotalPointsLabel.text = Text.FormatIntegerByThousandsAndMillionsMaxChar4(scores[i].score);
				card.setFaction(scores[i].faction);
				card.SetRankingTitle(scores[i].rank);

				// Guilds
				card.GuildName = scores[i].guildName;
				card.GuildIcon = scores[i].guildIcon;

				// Greying
				card.SetGreyedOut(greyedOut);
				card.RefreshLabelPositions();
			}
		}

		// update  page number / buttons
		UpdatePageDisplay(lastPage);
		// The scroll and grid are reset and repositioned before ScrollToEntry so the entry's
		// position is measured in the new layout.
		ScrollingPanel.ResetPosition();
		CardGrid.Reposition();
		ScrollToEntry(currPlayerTransform);
	}

	protected void UpdatePageDisplay(bool isLastPage)
	{
		// Pages aligned to 1, 21, 41 keep the ceiling value: topRank 21 gives ceil(1.05)=2.
		// Unaligned starts add one: topRank 35 gives ceil(1.75)=2 then 3, and topRank 40 gives 2
		// then 3.
		int page = Mathf.CeilToInt(((float)topRank / (float)BattlegroundsEventDialog.DISPLAYED) * 1f);
		if (topRank % BattlegroundsEventDialog.DISPLAYED != 1)  // special page when the rank is correlated to the leaderboard count
		{
			page++;
		}
		PageLabel.text = page.ToString();
		GreyOutPageButtons(page, isLastPage);
	}

	private void GetListRelativeToPlayer(string eventId, bool greyedOut)
	{
		// Zero count and zero start rank are sent, and the rank of the first card is then taken
		// from the response.
		BattlegroundsEventLeaderboardRequest req = new BattlegroundsEventLeaderboardRequest(eventId, PlayerDataManager.Instance.activeRealmId, 0, 0);
		currentRequest = req;
		StartCoroutine(RetrieveAndDisplay(req, greyedOut, false));
	}

}
