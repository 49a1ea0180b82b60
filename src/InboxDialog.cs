/*
 * Runs an inbox panel with four tabs: offense and defense battle history, system and player
 * messages, and a rewards tab that mixes battleground battles with realm rewards. Show reads the
 * rewards-tab data from PlayerDataManager, then a coroutine asks the server for inbox messages. On
 * success, ShowInbox splits the battle messages by side and works out each tab's page count. On
 * failure, the user acknowledges a dialog and the panel closes. Paging calls funnel into SetPage,
 * which checks the page against the current tab's count, updates the label and navigation buttons,
 * and rebuilds that page's cards from pooled objects. Leaving a tab, or hiding the panel, stores a
 * last-checked timestamp in PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using GameData;

public class InboxDialog : HUDPrefabItem 
{
	// Main UI
	
	public GameObject PageButtonGo;
	public ELNERO_UIButton FirstPageButton;
	public ELNERO_UIButton NextPageButton;
	public ELNERO_UIButton PrevPageButton;
	public ELNERO_UIButton LastPageButton;
	public ELNERO_UILabel PageLabel;
	
	// Tab buttons
	
	public ELNERO_UIButton offenseTabButton;
	public ELNERO_UIButton defenseTabButton;
	public ELNERO_UIButton messagesTabButton;
	public ELNERO_UIButton rewardsTabButton;
	
	// Tab contents
	public GameObject battleHistoryContainer;
	public GameObject messagesContainer;
	public GameObject rewardsContainer;

	// Offense + Defense
	public UIScrollView cardScroller;
	public UIGrid battleCardGrid;
	
	// Messages
	
	public UIScrollView systemMessageScroller;
	public UITable     systemMessageTable;

	/// <summary>
	/// Set after the first PopulateSystemMessages, so opening the messages tab again does not
	/// rebuild the list; a NewInboxMessagesEventArgs rebuilds it regardless.
	/// </summary>
	private bool systemMessagesPopulated = false;
	/// <summary>
	/// Guards a one-time left shift of the message table, so later rebuilds do not keep moving it.
	/// </summary>
	private bool systemMessageTableRepositioned = false;

    public UIScrollView rewardsCardScroller;
    public UIGrid rewardsCardGrid;

    public ELNERO_UILabel matchCostAmountLabel;
	
	/// <summary>
	/// Page size for the battle and rewards tabs: page n shows items (n-1)*10 through n*10-1.
	/// </summary>
	const int CARDS_PER_PAGE = 10;
	
	public enum InboxTab
	{
		NONE = 0,
		OFFENSE = 1,
		DEFENSE = 2,
		MESSAGES = 3,
        REWARDS = 4
	};

	/// <summary>
	/// Stays NONE until the first successful load, at which point ShowInbox opens the defense tab.
	/// </summary>
	InboxTab currentTab = InboxTab.NONE;
	
	/// <summary>
	/// Pages are 1-based and kept per tab, so switching back to a tab restores the page it was on.
	/// </summary>
	int offensePage = 1;
	int defensePage = 1;
    int rewardsPage = 1;

	/// <summary>
	/// These values stand until ShowInbox derives the real counts from the loaded lists; SetPage
	/// rejects any page above them.
	/// </summary>
	int maxOffensePageCount = 999;
	int maxDefensePageCount = 999;
    int maxRewardsPageCount = 999;

	/// <summary>
	/// The offense and defense lists are refilled by ShowInbox, while the battleground and rewards
	/// lists are replaced on each Show.
	/// </summary>
	public ELNERO_List<GameData.BattleInboxMessage> offenseBattleMessages = new ELNERO_List<GameData.BattleInboxMessage>();
	public ELNERO_List<GameData.BattleInboxMessage> defenseBattleMessages = new ELNERO_List<GameData.BattleInboxMessage>();
    public ELNERO_List<GameData.BattlegroundsBattleHistory> battlegroundsBattleMessages = new ELNERO_List<GameData.BattlegroundsBattleHistory>();
    public ELNERO_List<GameData.PlayerRealmReward> rewards = new ELNERO_List<GameData.PlayerRealmReward>();

    protected override void Awake()
    {
        base.Awake();

        // Paired with the Unsubscribe in OnDestroy; while subscribed, each new-messages event
        // rebuilds the message list, even if the panel is hidden.
        Dispatcher.Subscribe<NewInboxMessagesEventArgs>(OnNewInboxMessages);
    }

	private void OnDestroy()
	{
		Dispatcher.Unsubscribe<NewInboxMessagesEventArgs>(OnNewInboxMessages);
	}

	public override void Show()
	{
		base.Show();

        // Fetched before the server request starts, so the rewards page count that ShowInbox
        // computes reflects these lists.
        battlegroundsBattleMessages = PlayerDataManager.Instance.GetBattlegroundsBattleHistory();
        rewards = PlayerDataManager.Instance.GetRealmRewards(PlayerDataManager.Instance.GetActiveRealm().id);

        // Displays the cost of the first entry in the active realm's PvP match cost list, so that
        // list is expected to hold at least one entry.
        matchCostAmountLabel.text = Singleton<Tweakables>.Instance.GetPvPMatchCost(PlayerDataManager.Instance.GetActiveRealm())[0].cost.ToString();
		
		// ShowInbox runs inside this coroutine, and only after the server request completes
		// successfully.
		StartCoroutine(GetAndShowInbox());

        Dispatcher.FireEvent(this, ReadInboxMessagesEventArgs.Default);
	}
	
	public override void Hide()
	{
		base.Hide();

		// Stamps the last-checked time for whichever tab is open at the moment of hiding.
		ClearAppropriateNewIndicators();
	}
	
	/// <summary>
	/// Rebuilds the offense and defense lists from PlayerDataManager's stored battle messages, then
	/// sets the three paged tabs' page counts.
	/// </summary>
	void ShowInbox()
	{
		IList<BattleInboxMessage> battleMessages = PlayerDataManager.Instance.GetInboxBattleMessages( PlayerDataManager.Instance.activeRealmId );

		offenseBattleMessages.Clear();
		defenseBattleMessages.Clear();

		for(int i = 0; i < battleMessages.Count; i++)
		{
			// A message that is neither an attack nor a defence message lands in neither list and
			// is never shown.
			if(battleMessages[i].IsAttackMsg())
			{
				offenseBattleMessages.Add(battleMessages[i]);
			}
			else if(battleMessages[i].IsDefenceMsg())
			{
				defenseBattleMessages.Add(battleMessages[i]);
			}
		}

		// Set the max number of pages available
		int totalOffenseMessages = offenseBattleMessages.Count;

		// An empty list counts as one item, so every tab has at least one page: 0 messages gives 1
		// page, and 25 gives ceil(2.5) = 3.
		if(totalOffenseMessages == 0)
		{
			totalOffenseMessages = 1;
		}

		int maxOfensePageCount = Mathf.CeilToInt((totalOffenseMessages * 1.0f) / (CARDS_PER_PAGE * 1.0f));
		maxOffensePageCount = maxOfensePageCount;

		int totalDefenseMessages = defenseBattleMessages.Count;
		
		if(totalDefenseMessages == 0)
		{
			totalDefenseMessages = 1;
		}

		int maxDefensePageCount = Mathf.CeilToInt((totalDefenseMessages * 1.0f) / (CARDS_PER_PAGE * 1.0f));
		this.maxDefensePageCount = maxDefensePageCount;

        // The rewards tab pages over battleground history and rewards combined, matching the list
        // that DisplayRewardCards builds.
        int totalBgMessages = battlegroundsBattleMessages.Count + rewards.Count;

        if (totalBgMessages == 0)
        {
            totalBgMessages = 1;
        }

        int maxRewardsPageCount = Mathf.CeilToInt((totalBgMessages * 1.0f) / (CARDS_PER_PAGE * 1.0f));
        this.maxRewardsPageCount = maxRewardsPageCount;

		// When we load the inbox lets set the page to the offset
		
		bool setInitialPage = false;

		// On the first load, opening the defense tab draws its cards through SetPage. On later
		// loads, a paged tab that is on page 1 is not redrawn here; only a tab on a later page, or
		// any other tab, is sent back to page 1.
		if(currentTab == InboxTab.NONE)
		{
			ShowDefenseTab();
		}
		else if(currentTab == InboxTab.OFFENSE)
		{
			if(offensePage != 1)
			{
				setInitialPage = true;
			}
		}
		else if(currentTab == InboxTab.DEFENSE)
		{
            if (defensePage != 1)
            {
				setInitialPage = true;
			}
		}
        else if (currentTab == InboxTab.REWARDS)
        {
            if (rewardsPage != 1)
            {
                setInitialPage = true;
            }
        }
        else
        {
            setInitialPage = true;
        }
		
		if (setInitialPage)
            {
			FirstPage();
		}
	}

	IEnumerator GetAndShowInbox()
	{
		// The request is disposed when the using block exits, after either the success or the
		// failure branch.
		using( GetInboxMessagesRequest request = new GetInboxMessagesRequest(false) )
		{
			bool showingWaitDialog = false;
			DateTime now = DateTime.Now;
			// The wait dialog appears only once the request has taken longer than one second,
			// which is checked on each frame.
			long aSecond = TimeSpan.TicksPerSecond;
			long aSecondFromNow = now.Ticks + aSecond;

			request.SendToServer();
			while ( ! request.IsComplete )
			{
				if ( ! showingWaitDialog )
				{
					if ( DateTime.Now.Ticks > aSecondFromNow )
					{
						Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get( "inbox.wait.title" ), Localization.Get( "inbox.wait.message" ), false);
						showingWaitDialog = true;
					}
				}

				// Waits one frame between polls of IsComplete.
				yield return null;
			}

			if( showingWaitDialog )
			{
				Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
			}

			// Success needs a non-null response flagged as successful; the forceInboxLoadError
			// tweakable sends even a successful load down the failure path.
			bool success = (request.response != null && request.response.success);

			if( success && ! Singleton<Tweakables>.Instance.Errors.forceInboxLoadError )
			{
                // The response is stored first because ShowInbox reads the messages back from
                // PlayerDataManager.
                PlayerDataManager.Instance.UpdateInboxMessages(request.response);
				ShowInbox();
			}
			else
            {
                Debug.Log("Failed to load inbox: " + request.error + ". Tell the user and wait for them to acknowledge the message");

                // Tell the user what happened and wait for them to acknowledge the message before continuing
                Coroutine<bool> userActionResult = this.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
                    LanguageManager.TryAndGetLocString("errdialog.inbox.fail.title", null),
                    LanguageManager.TryAndGetLocString("errdialog.inbox.fail.msg", null),
                    LanguageManager.TryAndGetLocString("errdialog.continue.button", null),
                    true));

                // Blocks until the acknowledgement dialog finishes, and only then hides the inbox
                // and shows the main realm view.
                yield return userActionResult.coroutine;

                Manager.Transition(RealmViewHUDManager.Panels.Inbox, RealmViewHUDManager.PanelActions.Hide);
                Manager.Transition(RealmViewHUDManager.Panels.MainRealmView, RealmViewHUDManager.PanelActions.Show);
			}
		}
	}
	
	void ReturnBattleCards()
	{
		// Return any existing cards and cleanup
		
		GUIInboxBattleCard[] battleCards = base.gameObject.GetComponentsInChildren<GUIInboxBattleCard>();
		
		foreach(GUIInboxBattleCard battleCard in battleCards)
		{
			// Each card is reset before its object goes back to the ObjectManager pool.
			battleCard.Reset();
			Singleton<ObjectManager>.Instance.ReturnObject(battleCard.gameObject);
		}
	}
    void ReturnRewardCards()
    {
        // Return any existing cards and cleanup

        GUIBGBattleCard[] bgBattleCards = base.gameObject.GetComponentsInChildren<GUIBGBattleCard>(true);

        foreach (GUIBGBattleCard bgBattleCard in bgBattleCards)
        {
            bgBattleCard.Reset();
            Singleton<ObjectManager>.Instance.ReturnObject(bgBattleCard.gameObject);
        }

        GUITournamentRewardCard[] tournamentCards = base.gameObject.GetComponentsInChildren<GUITournamentRewardCard>(true);

        foreach (GUITournamentRewardCard tournamentCard in tournamentCards)
        {
            tournamentCard.Reset();
            Singleton<ObjectManager>.Instance.ReturnObject(tournamentCard.gameObject);
        }

        GUIGiftRewardCard[] giftCards = base.gameObject.GetComponentsInChildren<GUIGiftRewardCard>(true);

        foreach (GUIGiftRewardCard giftCard in giftCards)
        {
            giftCard.Reset();
            Singleton<ObjectManager>.Instance.ReturnObject(giftCard.gameObject);
        }
    }
    /// <summary>
    /// Clears the grid, then creates cards for the current page of the offense or defense list; on
    /// any other tab it only clears.
    /// </summary>
    void DisplayBattleCards()
    {
        ReturnBattleCards();

        ELNERO_List<GameData.BattleInboxMessage> currentMessageList;
        int page;

        if (currentTab == InboxTab.OFFENSE)
        {
            currentMessageList = offenseBattleMessages;
            page = offensePage;
        }
        else if (currentTab == InboxTab.DEFENSE)
        {
            currentMessageList = defenseBattleMessages;
            page = defensePage;
        }
        else
        {
            return;
        }

        // Page 3 starts at index 20, and the loop stops at index 30 or at the end of the list,
        // whichever comes first.
        int messageIndex = (page - 1) * CARDS_PER_PAGE;

        for (int i = messageIndex; i < currentMessageList.Count; i++)
        {
            if (i >= messageIndex + CARDS_PER_PAGE)
            {
                break;
            }

            GUIInboxBattleCard card = GUIInboxBattleCard.Create();
            card.Message = currentMessageList[i];
            card.transform.parent = battleCardGrid.transform;
            card.transform.LocalPRSReset();
            card.gameObject.SetActive(true);
        }

        // Asks the grid to lay out the new cards, and moves the scroller back to its start.
        battleCardGrid.repositionNow = true;
        cardScroller.ResetPosition();
    }

	/// <summary>
	/// Merges system and player messages into one list sorted newest first, then maps the visible
	/// ones onto message widgets, reusing existing widgets before creating new ones.
	/// </summary>
	void PopulateSystemMessages()
	{
        ELNERO_List<GameData.SystemInboxMessage> sortedSystemMessages = new ELNERO_List<GameData.SystemInboxMessage>();

        IList<GameData.SystemInboxMessage> systemMessages = PlayerDataManager.Instance.GetInboxSystemMessages();
		
		for(int i = 0; i < systemMessages.Count; i++)
        {
            sortedSystemMessages.Add(systemMessages[i]);
        }

		IList<GameData.PlayerInboxMessage> playerMessages = PlayerDataManager.Instance.GetInboxPlayerMessages();
		
		for(int i = 0; i < playerMessages.Count; i++)
        {
            sortedSystemMessages.Add(playerMessages[i]);
        }

		// Sort by date
		sortedSystemMessages.Sort(
			delegate(GameData.SystemInboxMessage m1, GameData.SystemInboxMessage m2) {
				// Comparing m2 against m1 gives descending addTime order, so the newest message
				// comes first.
				return (m2.addTime.CompareTo(m1.addTime));
			}
		);
		
		// Lets create the messages now
		GUIInboxMessage[] existingMessages = systemMessageTable.gameObject.GetComponentsInChildren<GUIInboxMessage>(true);
		int existingMessageIndex = 0;

		for(int i = 0; i < sortedSystemMessages.Count; i++)
		{
			// Messages hidden for this account, realm and server time are skipped and do not use
			// up a widget.
			if(!sortedSystemMessages[i].IsVisibleToUser(ServerTime.ServerNow, PlayerDataManager.Instance.GetAccount(), PlayerDataManager.Instance.GetActiveRealm()))
			{
				continue;
			}
			
			GUIInboxMessage message;
			
			if(existingMessageIndex < existingMessages.Length)
			{
				message = existingMessages[existingMessageIndex++];
				
				message.gameObject.SetActive(true);
			}
			else
			{
				message = GUIInboxMessage.Create();
				message.transform.parent = systemMessageTable.transform;
				message.transform.LocalPRSReset();
				
				// New widgets anchor both their left and right sides to the scroller.
				UIWidget iw = message.GetComponent<UIWidget>();

				iw.leftAnchor.target = systemMessageScroller.transform;
				iw.rightAnchor.target = systemMessageScroller.transform;
			}
			
			message.message = sortedSystemMessages[i];

			// The table is shifted left by half the width of the first visible message, only once
			// per dialog.
			if(!systemMessageTableRepositioned)
			{
				Vector3 lp = systemMessageTable.transform.localPosition;
				lp.x -= message.GetComponent<UIWidget>().width/2;
				systemMessageTable.transform.localPosition = lp;
				
				systemMessageTableRepositioned = true;
			}
		}
		
		// Widgets left over after the visible messages are deleted: with 8 existing widgets and 5
		// visible messages, the last 3 are deleted.
		for(;existingMessageIndex < existingMessages.Length; existingMessageIndex++)
		{
			// Remove an excess
			existingMessages[existingMessageIndex].Delete();
		}

		systemMessageTable.Reposition();
		systemMessageScroller.ResetPosition();
		
		systemMessagesPopulated = true;
	}
	
	// Tab page functions
	
	public void NextPage()
	{
		// On the messages tab nothing happens; a page past the last one is rejected by SetPage.
		switch(currentTab)
		{
		case InboxTab.OFFENSE:
			SetPage(offensePage + 1);
			break;
		case InboxTab.DEFENSE:
			SetPage(defensePage + 1);
			break;
        case InboxTab.REWARDS:
            SetPage(rewardsPage + 1);
            break;
		}
	}
	
	public void PrevPage()
	{
		switch(currentTab)
		{
		case InboxTab.OFFENSE:
			SetPage(offensePage - 1);
			break;
		case InboxTab.DEFENSE:
			SetPage(defensePage - 1);
			break;
        case InboxTab.REWARDS:
            SetPage(rewardsPage - 1);
            break;
		}
	}
	
	/// <summary>
	/// Applies to whichever tab is current, including the messages tab, where it only updates the
	/// label and buttons.
	/// </summary>
	public void FirstPage()
	{
		SetPage(1);
	}
	
	public void LastPage()
	{
		switch(currentTab)
		{
		case InboxTab.OFFENSE:
			SetPage(maxOffensePageCount);
			break;
		case InboxTab.DEFENSE:
			SetPage(maxDefensePageCount);
			break;
        case InboxTab.REWARDS:
            SetPage(maxRewardsPageCount);
            break;
		}
	}

	/// <summary>
	/// A page below 1, or above the tab's count, returns without changing anything. On the messages
	/// or NONE tab, the count is taken as 1 and no page is stored.
	/// </summary>
	public void SetPage(int page)
	{
		if(page < 1)
		{
			return;
		}

        int maxPageCount = 1;

		if(currentTab == InboxTab.OFFENSE)
		{
            maxPageCount = maxOffensePageCount;

			if(page <= maxOffensePageCount)
			{
				offensePage = page;
			}
			else
			{
				return;
			}
		}
		else if(currentTab == InboxTab.DEFENSE)
		{
            maxPageCount = maxDefensePageCount;

			if(page <= maxDefensePageCount)
			{
				defensePage = page;
			}
			else
			{
				return;
			}
		}
        else if (currentTab == InboxTab.REWARDS)
        {
            maxPageCount = maxRewardsPageCount;

            if (page <= maxRewardsPageCount)
            {
                rewardsPage = page;
            }
            else
            {
                return;
            }
        }

        PageLabel.text = page + " / " + maxPageCount;
        
        // The back buttons hide on the first page and the forward buttons on the last, so a single
        // page hides all four.
        if(page == 1)
        {
            PrevPageButton.gameObject.SetActive(false);
            FirstPageButton.gameObject.SetActive(false);
        }
        else
        {
            PrevPageButton.gameObject.SetActive(true);
            FirstPageButton.gameObject.SetActive(true);
        }

        if(page == maxPageCount)
        {
            LastPageButton.gameObject.SetActive(false);
            NextPageButton.gameObject.SetActive(false);
        }
        else
        {
            LastPageButton.gameObject.SetActive(true);
            NextPageButton.gameObject.SetActive(true);
        }

        // Redraws the cards for the page just accepted.
        if (currentTab == InboxTab.REWARDS)
        {
            SetPageForRewardCards();
        }
        else
        {
            SetBattlePageForBattleCards();
        }
    }

    private void SetBattlePageForBattleCards()
    {
        // The scroller is reset here and again at the end of DisplayBattleCards, once the cards
        // exist.
        cardScroller.ResetPosition();
        DisplayBattleCards();
    }

    private void SetPageForRewardCards()
    {
        rewardsCardScroller.ResetPosition();
        DisplayRewardCards();
    }
	
	/// <summary>
	/// Writes UTC ticks as the last-checked time: offense, defense and rewards keys are per realm,
	/// while the messages and battleground battle keys are shared. clearAll stamps every key.
	/// </summary>
	public void ClearAppropriateNewIndicators(bool clearAll = false)
	{
        string realmId = PlayerDataManager.Instance.GetActiveRealm().id;

		if(currentTab == InboxTab.OFFENSE || clearAll)
		{
            PlayerPrefs.SetString(PlayerPrefsKeys.InboxOffenseLastCheckedKey(realmId), DateTime.UtcNow.Ticks.ToString());
		}
		
		if(currentTab == InboxTab.DEFENSE || clearAll)
		{
            PlayerPrefs.SetString(PlayerPrefsKeys.InboxDefenseLastCheckedKey(realmId), DateTime.UtcNow.Ticks.ToString());
		}
		
		if(currentTab == InboxTab.MESSAGES || clearAll)
		{
            PlayerPrefs.SetString("inbox.messages_last_checked", DateTime.UtcNow.Ticks.ToString());
		}

        if (currentTab == InboxTab.REWARDS || clearAll)
        {
            PlayerPrefs.SetString(PlayerPrefsKeys.InboxRewardsLastCheckedKey(realmId), DateTime.UtcNow.Ticks.ToString());
        }

        // The rewards tab stamps a second key as well, because it also shows battleground battles.
        if (currentTab == InboxTab.REWARDS || clearAll)
        {
            PlayerPrefs.SetString("bg.battle_last_checked", DateTime.UtcNow.Ticks.ToString());
        }
	}
	
	// Tab page activations
	
	public void ShowOffenseTab()
	{
		// Runs before currentTab changes, so it stamps the tab being left; nothing is stamped when
		// coming from NONE.
		if(currentTab != InboxTab.OFFENSE)
		{
			ClearAppropriateNewIndicators();
		}

        Dispatcher.FireEvent(this, ReadInboxMessagesEventArgs.Default);
		
		currentTab = InboxTab.OFFENSE;
		
		offenseTabButton.isEnabled = false;
		defenseTabButton.isEnabled = true;
		messagesTabButton.isEnabled = true;
        rewardsTabButton.isEnabled = true;
		
		battleHistoryContainer.SetActive(true);
		messagesContainer.SetActive(false);
        rewardsContainer.SetActive(false);
        PageButtonGo.SetActive(true);

		// Restores this tab's saved page and draws its cards.
		SetPage(offensePage);

		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.InboxOffenceTab));
	}
	
	public void ShowDefenseTab()
	{
		if(currentTab != InboxTab.DEFENSE)
		{
			ClearAppropriateNewIndicators();
		}

        Dispatcher.FireEvent(this, ReadInboxMessagesEventArgs.Default);
		
		currentTab = InboxTab.DEFENSE;
		
		offenseTabButton.isEnabled = true;
		defenseTabButton.isEnabled = false;
		messagesTabButton.isEnabled = true;
        rewardsTabButton.isEnabled = true;
		
		battleHistoryContainer.SetActive(true);
		messagesContainer.SetActive(false);
        rewardsContainer.SetActive(false);
        PageButtonGo.SetActive(true);

        SetPage(defensePage);

        Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.InboxDefenseTab));
	}
	
	public void ShowMessagesTab()
	{
		if(currentTab != InboxTab.MESSAGES)
		{
			ClearAppropriateNewIndicators();
		}

        Dispatcher.FireEvent(this, ReadInboxMessagesEventArgs.Default);
		
		currentTab = InboxTab.MESSAGES;
		
		offenseTabButton.isEnabled = true;
		defenseTabButton.isEnabled = true;
		messagesTabButton.isEnabled = false;
        rewardsTabButton.isEnabled = true;
		
		battleHistoryContainer.SetActive(false);
		messagesContainer.SetActive(true);
        rewardsContainer.SetActive(false);
        PageButtonGo.SetActive(false);
		
		// The list is built only the first time the tab opens; later updates arrive through
		// OnNewInboxMessages.
		if(!systemMessagesPopulated)
		{
			PopulateSystemMessages();
		}

        Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.InboxMessagesTab));
	}

    private void OnNewInboxMessages(object sender, NewInboxMessagesEventArgs args)
	{
		PopulateSystemMessages();
	}

    public void ShowRewardsTab()
    {
        if (currentTab != InboxTab.REWARDS)
        {
            ClearAppropriateNewIndicators();
        }

        currentTab = InboxTab.REWARDS;

        offenseTabButton.isEnabled = true;
        defenseTabButton.isEnabled = true;
        messagesTabButton.isEnabled = true;
        rewardsTabButton.isEnabled = false;

        battleHistoryContainer.SetActive(false);
        messagesContainer.SetActive(false);
        rewardsContainer.SetActive(true);
        PageButtonGo.SetActive(true);

        // Restores the saved rewards page and draws its cards.
        SetPage(rewardsPage);

        Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.InboxRewardsTab));
    }

    /// <summary>
    /// Rebuilds the combined, sorted list on every page change and creates cards for the ten items
    /// of the current page.
    /// </summary>
    void DisplayRewardCards()
    {
        ReturnRewardCards();

        int page = rewardsPage;
        int messageIndex = (page - 1) * CARDS_PER_PAGE;

        List<object> battleAndRewardMessages = CombineAndSort(battlegroundsBattleMessages, rewards);

        for (int i = messageIndex; i < battleAndRewardMessages.Count; i++)
        {
            if (i >= messageIndex + CARDS_PER_PAGE)
            {
                break;
            }

            if (battleAndRewardMessages[i] is BattlegroundsBattleHistory)
            {
                BattlegroundsBattleHistory bgMessage = battleAndRewardMessages[i] as BattlegroundsBattleHistory;
                GUIBGBattleCard card = GUIBGBattleCard.Create();
                card.Message = bgMessage;
                card.transform.parent = rewardsCardGrid.transform;
                card.transform.LocalPRSReset();
                card.gameObject.SetActive(true);
            }
            else if (battleAndRewardMessages[i] is PlayerRealmReward)
            {
                PlayerRealmReward reward = battleAndRewardMessages[i] as PlayerRealmReward;

                // Weekly tournament and battleground event rewards both use the tournament card. A
                // reward from any other source gets no card, yet it still takes one of the page's
                // ten slots.
                if (reward.source == RewardSource.WEEKLY_TOURNAMENT)
                {
                    GUITournamentRewardCard card = GUITournamentRewardCard.Create();
                    card.Setup(reward);
                    card.transform.parent = rewardsCardGrid.transform;
                    card.transform.LocalPRSReset();
                    card.gameObject.SetActive(true);
                }
                else if (reward.source == RewardSource.BG_EVENT)
                {
                    GUITournamentRewardCard card = GUITournamentRewardCard.Create();
                    card.Setup(reward);
                    card.transform.parent = rewardsCardGrid.transform;
                    card.transform.LocalPRSReset();
                    card.gameObject.SetActive(true);
                }
                else if (reward.source == RewardSource.GIFT)
                {
                    GUIGiftRewardCard card = GUIGiftRewardCard.Create();
                    card.Setup(reward);
                    card.transform.parent = rewardsCardGrid.transform;
                    card.transform.LocalPRSReset();
                    card.gameObject.SetActive(true);
                }
            }
        }

        rewardsCardGrid.repositionNow = true;
        rewardsCardScroller.ResetPosition();
    }
    
    /// <summary>
    /// Puts battleground history and rewards into one list ordered newest first. Any item that is
    /// not battleground history is read as a PlayerRealmReward.
    /// </summary>
    List<object> CombineAndSort(ELNERO_List<GameData.BattlegroundsBattleHistory> battleHistory, ELNERO_List<GameData.PlayerRealmReward> rewards)
    {
        List<object> messages = new List<object>();

        for (int i = 0; i < battleHistory.Count; i++)
        {
            messages.Add(battleHistory[i]);
        }

        for (int i = 0; i < rewards.Count; i++)
        {
            messages.Add(rewards[i]);
        }

        messages.Sort(
            delegate(object a, object b)
            {
                DateTime aTimeStamp;

                if (a is BattlegroundsBattleHistory)
                {
                    aTimeStamp = ((BattlegroundsBattleHistory)a).TimeStamp;
                }
                else
                {
                    aTimeStamp = ((PlayerRealmReward)a).time;
                }

                DateTime bTimeStamp;

                if (b is BattlegroundsBattleHistory)
                {
                    bTimeStamp = ((BattlegroundsBattleHistory)b).TimeStamp;
                }
                else
                {
                    bTimeStamp = ((PlayerRealmReward)b).time;
                }

                // Comparing b against a sorts by descending timestamp.
                return (bTimeStamp.CompareTo(aTimeStamp));
            }
        );

        return messages;
    }
}
