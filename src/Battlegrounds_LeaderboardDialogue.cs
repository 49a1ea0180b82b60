using GameData;
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls UI for the Battlground Leaderboard dialogue/overlay
/// </summary>
/// <seealso cref="TeamExplorerPreviewDialogue" />
/// <seealso cref="GeneralDialogue"/>
/// <remarks>
/// Pulled entirely from LeaderboardDialogue. May later want to inherit once we've polished the leaderboard and stabilized things
/// as well as the fact that the other one exists in this manner
/// </remarks>
public class Battlegrounds_LeaderboardDialogue : HUDPrefabItem
{
    /// <summary>
    /// This is the number of cards on a page. UpdatePageDisplay hard-codes 20 as well, so the two
    /// values must change together.
    /// </summary>
    protected const int DISPLAYED = 20;
    /// <summary>
    /// This is a sentinel start rank that means "last page". It is sent to the server as is, and
    /// the server chooses the actual start rank.
    /// </summary>
    protected const int LAST_PAGE = 999999999;

    //the first place user on the current page
    protected int topRank = 0;

    public UIGrid CardGrid;    
    public UIScrollView ScrollingPanel;

    public GameObject pageButtonArea;
    public ELNERO_UIButton FirstPageButton;
    public ELNERO_UIButton NextPageButton;
    public ELNERO_UIButton PrevPageButton;
    public ELNERO_UIButton LastPageButton;
    public ELNERO_UILabel PageLabel;

    public ELNERO_UIButton AllTab;
    public ELNERO_UIButton HumanTab;
    public ELNERO_UIButton DwarfTab;
    public ELNERO_UIButton TeguTab;

    private GameData.Faction selectedFaction;

    // The most recently sent leaderboard request. Responses to any other request are ignored.
    private BattlegroundsLeaderboardRequest currentRequest;

    private ELNERO_List<Battlegrounds_GUILeaderboardCard> cards = new ELNERO_List<Battlegrounds_GUILeaderboardCard>();

    /// <summary>
    /// Called early on in a MonoBehaviour's life cycle, before the first frame.
    /// Allows us to set up references early, so we can reduce lookups and are sure that everything has a reference
    /// </summary>
    protected override void Awake()
    {
        //Call base.Awake() first, always
        base.Awake();

        //Spawn and attach LB cards
        for (int i = 0; i < DISPLAYED; i++)
        {
            Battlegrounds_GUILeaderboardCard card = Battlegrounds_GUILeaderboardCard.Create();
            card.transform.parent = CardGrid.transform;
            card.transform.LocalPRSReset();
            cards.Add(card);

            UIWidget card_widget = card.GetComponent<UIWidget>();
            // Anchoring each card to the scroll panel makes it stretch to the panel's width.
            card_widget.leftAnchor.target = ScrollingPanel.transform;
            card_widget.rightAnchor.target = ScrollingPanel.transform;
        }
        CardGrid.Reposition();
    }

    public override void OnShowFinished()
    {
        if (!PlayerPrefs.HasKey("bg.help.leaderboard_visited"))
        {
            PlayerPrefs.SetInt("bg.help.leaderboard_visited", 1);
            PlayerPrefs.Save();
        }

        base.OnShowFinished();
        // Each time the dialogue is shown, it reopens on the All tab at the first page.
        ShowAll();
    }

    public override void OnHideFinished()
    {
        base.OnHideFinished();
        // Cards are cleared when the dialogue is hidden so that the previous data does not flash
        // on the next show.
        ResetCards();
    }

    private void ResetCards()
    {
        for (int i = 0; i < DISPLAYED; i++)
        {
            cards[i].Reset();
        }
    }

    public void ShowAll()
    {
        SetTab(AllTab);
        selectedFaction = Faction.NONE;
        GetListForFaction(0, selectedFaction);

        Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGLeaderboardAllTab));
    }

    public void ShowDwarves()
    {
        SetTab(DwarfTab);
        selectedFaction = Faction.DWARVES;
        GetListForFaction(0, selectedFaction);

        Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGLeaderboardDwarvesTab));
    }

    public void ShowHumans()
    {
        SetTab(HumanTab);
        selectedFaction = Faction.HUMANS;
        GetListForFaction(0, selectedFaction);

        Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGLeaderboardHumansTab));
    }

    public void ShowTegu()
    {
        SetTab(TeguTab);
        selectedFaction = Faction.TEGU;
        GetListForFaction(0, selectedFaction);

        Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGLeaderboardTeguTab));
    }

    private void SetTab(ELNERO_UIButton tab)
    {
        //If tab requested equals stored tab, clicking it again shouldn't cause it to be clicked twice
        AllTab.isEnabled = AllTab != tab;
        HumanTab.isEnabled = HumanTab != tab;
        DwarfTab.isEnabled = DwarfTab != tab;
        TeguTab.isEnabled = TeguTab != tab;
    }

    /// <summary>
    /// Requests and displays a page of the battlegrounds leaderboard.
    /// </summary>
    /// <param name="startRank">How low the players are ranked (1st, 2nd, ....99th, 100th)</param>
    /// <param name="factionFilter">Who as defined by their faction, that we want to retrieve. e.g Human, Dwarf, Tegu or None for all</param>
    private void GetListForFaction(int startRank = 0, Faction factionFilter = Faction.NONE)
    {
        // The old entries are cleared immediately so that stale rows are not shown while the
        // request is in flight.
        ResetCards();
        int limit = DISPLAYED;
        bool lastPage;
        
        if (startRank == LAST_PAGE)
        {
            lastPage = true;
        }
        else
        {
            // Every page except the last requests one extra entry. If it comes back, a further
            // page exists. For example, asking for 21 entries and getting 21 means there is more
            // to show, while 20 or fewer means this is the last page.
            limit++;
            lastPage = false;
        }
            
        //create and send leaderboard retrieval request to server, asynchronously and interrupt-able
        var request = new BattlegroundsLeaderboardRequest(PlayerDataManager.Instance.activeRealmId,
                                             PlayerDataManager.Instance.GetAccount().country,
                                                         factionFilter,
                                                                 limit, 
                                                            startRank);

        // Earlier coroutines are not stopped, so a quick second tab press can have two requests
        // running at once, but only the most recent one draws the cards when it completes.
        currentRequest = request;
        StartCoroutine(RetrieveAndDisplay(request, lastPage));
    }

    //Issues web request for leaderboard stats, then displays them on the leaderboard cards.
    private IEnumerator RetrieveAndDisplay(BattlegroundsLeaderboardRequest leaderboards, bool lastPage = false)
    {
        //Conditional using statement automatically disposes of leaderboards request alloc memory when properly scoped.
        using (leaderboards)
        {
            bool showedInProgDialog = false;
            var sw = Stopwatch.StartNew();
            leaderboards.SendToServer();

            //Call next frame until async operations complete, upon completion there should be 'success' data or an error message passed back.
            while (!leaderboards.IsComplete)
            {
                // The wait dialogue appears only if the request takes longer than one second. This
                // avoids a flicker for fast responses.
                if (!showedInProgDialog && sw.ElapsedMilliseconds > 1000)
                {
                    showedInProgDialog = true;
                    Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("leader.wait.title"),
                                                                                Localization.Get("leader.wait.message"),
                                                                                false);
                }
                yield return null;                
            }

            if (showedInProgDialog)
            {
                Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
            }

            if (leaderboards != currentRequest)
            {
                yield break;
            }
            
            
            // A null response counts as a failure, the same as a response with success set to
            // false.
            bool success = (leaderboards.response != null && leaderboards.response.success);

            if (success)
            {
                //At this comment marking end of coroutine, leaderboard request should guaranteed to be populated on success.
                DisplayCards(leaderboards.response.scores, leaderboards.response.startRank, lastPage);
            }
            else
            {
                //There was a connection issue, the logging code should catch the error
                UnityEngine.Debug.Log("Failed to load leaderboards: " + leaderboards.error + ". Tell the user and wait for them to acknowledge the message");

                Coroutine<bool> userActionResult = this.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
                                                                LanguageManager.TryAndGetLocString("errdialog.leaderboard.fail.title", null),
                                                                LanguageManager.TryAndGetLocString("errdialog.leaderboard.fail.msg", null),
                                                                LanguageManager.TryAndGetLocString("errdialog.continue.button", null),
                                                        true));

                // The leaderboard closes only after the player acknowledges the error.
                yield return userActionResult.coroutine;
                Manager.Transition(RealmViewHUDManager.Panels.BattlegroundsLeaderboard, RealmViewHUDManager.PanelActions.Hide, false);
            }
        }
    }

    //Displays the leaderboard entries on the leaderboard cards.
    //<param name="scores">Contains the leaderboard entries to display.</param>
    //<param name="startRank">Only used when page buttons are used. 1 indexed. Move this value to display number under the cards</param>
    private void DisplayCards(IList<BattlegroundsLeaderboardEntry> scores, int startRank, bool lastPage = false)
    {
        //no scores to show, set a flag to hide the page button area
        if (scores.Count <= 0)
        {
            pageButtonArea.SetActive(false);
            return;
        }
        else
        {
            pageButtonArea.SetActive(true);
        }

        //If count is <= the limit that we requested, than it's the last page
        if (scores.Count <= DISPLAYED)
        {
            lastPage = true;
        }

        // The server's start rank is used, not the requested one, so a request with the last-page
        // sentinel still shows real rank numbers.
        topRank = startRank;
        
        Transform playerEntry = null;
        for(int i=0; i < cards.Count; i++)
        {
            Battlegrounds_GUILeaderboardCard card = cards[i];
            card.Reset();

            if (i < scores.Count)
            {
                card.gameObject.SetActive(true);

                //Set Player name highlighting
                if (scores[i].playerId == PlayerDataManager.Instance.GetAccount().id)
                {
                    card.PlayerOwned = true;
                }

                // The scroll target is the realm's entry, not the player's own entry. If several
                // entries match, the last one wins.
                if (scores[i].realmId == PlayerDataManager.Instance.activeRealmId)
                {
                    card.CurrentRealm = true;
                    playerEntry = card.transform;
                }

                card.realmId = scores[i].realmId;
                card.PlayerName = scores[i].playerName;
                card.SetRank(startRank + i);
                card.DefensePointsLabel.text = GarleVel.Utils.Text.FormatIntegerByThousandsAndMillionsMaxChar4(scores[i].bgDefenseStars);
                card.OffensePointsLabel.text = GarleVel.Utils.Text.FormatIntegerByThousandsAndMillionsMaxChar4(scores[i].bgAttackStars);
                card.TotalPointsLabel.text = GarleVel.Utils.Text.FormatIntegerByThousandsAndMillionsMaxChar4(scores[i].bgTotalStars);
                
                card.setFaction(scores[i].faction);
                card.SetRankingTitle(scores[i].points);

                card.GuildName = scores[i].guildName;
                card.GuildIcon = scores[i].guildIcon;

                card.leaderboardEntry = scores[i];
            }
         }
       
        //Update the labels and buttons for paging info
        UpdatePageDisplay(lastPage);

        // The scroll position is reset and the grid is laid out again before scrolling, so that
        // the visibility test in ScrollToEntry uses the new positions.
        ScrollingPanel.ResetPosition();
        CardGrid.Reposition();
        ScrollToEntry(playerEntry);
    }

    #region Paging functions

    //Updates the page number labels and the state of the page navigation buttons.
    //<param name="isLastPage">Indicates if the displayed page is the last page of leaderboards.</param>
    protected void UpdatePageDisplay(bool isLastPage)
    {
        //On the off chance we are exactly on the edges of the pages, lets use the alternate floor funciton to safe guard
        int currentPage = UnityEngine.Mathf.CeilToInt((topRank * 1f / 20 * 1f));
        if ((topRank % DISPLAYED) != 1){
            currentPage++;
        }

        PageLabel.text = currentPage.ToString();

        GreyOutPageButtons(currentPage, isLastPage);
    }

    //Adjusts the state of the page navigation buttons based on the current page displayed.
    //<param name="currentPage">The current page being displayed.</param>
    //<param name="lastPage">Indicates whether the displayed page is the last page of leaderboards.</param>
    protected void GreyOutPageButtons(int currentPage, bool lastPage)
    {
        FirstPageButton.gameObject.SetActive(currentPage > 1);
        PrevPageButton.gameObject.SetActive(currentPage > 1);

        LastPageButton.gameObject.SetActive(!lastPage);
        NextPageButton.gameObject.SetActive(!lastPage);
    }

    //Scroll to a specific player's info in a leaderboard, if they are on the leaderboard.
    //<param name="playerEntry">A reference to the transform for the object that should be scrolled to</param>
    protected void ScrollToEntry(Transform playerEntry)
    {
        if (playerEntry != null)
        {
            UIPanel scrollPanel = this.ScrollingPanel.GetComponent<UIPanel>();
            // The panel only springs to the entry if the entry is currently off-screen.
            if (!scrollPanel.IsVisible(playerEntry.position))
            {
                // Negating the entry's local position gives the panel offset that brings the entry
                // to the panel's origin. Axes that cannot scroll keep their current offset.
                Vector3 relative = -scrollPanel.cachedTransform.InverseTransformPoint(playerEntry.transform.position);

                if (!ScrollingPanel.canMoveHorizontally)
                {
                    relative.x = scrollPanel.cachedTransform.localPosition.x;
                }

                if (!ScrollingPanel.canMoveVertically)
                {
                    relative.y = scrollPanel.cachedTransform.localPosition.y;
                }

                SpringPanel.Begin(scrollPanel.cachedGameObject, relative, 6f);
            }
        }
    }

    //Moves to the next page of leaderboard content.
    public void NextPage()
    {
        // This relies on topRank being the server's start rank. For example, 1 becomes 21.
        SetPage(topRank + DISPLAYED);
    }

    //Moves to the previous page of leaderboard content.
    public void PrevPage()
    {
        int newStartRank = topRank - DISPLAYED;
        // The new start rank is clamped so that rank 1 is the lowest requested. For example, a top
        // rank of 21 gives 1, and a top rank of 1 would give -19, which is clamped to 1.
        if (newStartRank <= 0)
        {
            newStartRank = 1;
        }
        SetPage(newStartRank);
    }

    //Moves to the first page of leaderboard content.
    public void FirstPage()
    {
        SetPage(1);
    }

    //Moves to the last page of leaderboard content.
    public void LastPage()
    {
        SetPage(LAST_PAGE);
    }

    //Sets the page to be displayed based on the top ranked entry on the leaderboard.
    //<param name="startRank">The rank of the top ranked player to display. 1 indexed</param>
    private void SetPage(int startRank)
    {
        // Paging keeps the current faction filter.
        GetListForFaction(startRank, selectedFaction);
    }
    #endregion
}
