/*
 * Shows a three-tab Battlegrounds help dialog covering map, scoring and voting, with one tab's
 * panel visible at a time. Awake runs once: it shows the portraits for the active realm's faction
 * and builds one score card per rank definition, marking the card for the player's current rank.
 * Show fires a screen-displayed event and opens the map tab the first time it runs. Only later,
 * the scoring tab scrolls the list to the marked card, so the cards must already exist when that
 * tab opens.
 */
using System.Collections.Generic;
using Object=UnityEngine.Object;
using UnityEngine;
using GarleVel.Utils;

public class BattlegroundsTutorialDialog : HUDPrefabItem 
{
	public GameObject mapInfo;
	public GameObject scoringInfo;
	public GameObject votingInfo;
	
	public ELNERO_UIButton mapTabButton;
	public ELNERO_UIButton scoringTabButton;
	public ELNERO_UIButton votingTabButton;
	
	public GameObject scoreCardPrototype;
	public UIScrollView scoreCardScroller;
	public UIGrid scoreCardGrid;
	
	public List<FactionSpecificChildren> portraitContainers;
	
	/// <summary>
	/// Card for the player's current rank, set in SetPointValues; it stays null if no rank
	/// definition matches, and ScrollToEntry then does nothing.
	/// </summary>
	private Transform highlightedScoreCard = null;

    /// <summary>
    /// Set on the first Show so that later Shows keep whichever tab the player last chose instead
    /// of resetting to the map tab.
    /// </summary>
    private bool isSetup = false;

    protected override void Awake()
    {
        base.Awake();
        for (int i = 0; i < portraitContainers.Count; ++i)
        {
            portraitContainers[i].ActivateChildForFaction(PlayerDataManager.Instance.GetActiveRealm().faction);
        }
        SetPointValues();
    }
	
	public override void Show()
	{
        // The key's value is never read; only its presence matters, and it is written and saved
        // once, on the first Show on this device.
        bool firstTime = !PlayerPrefs.HasKey("bg.help.learn_the_basics");
        if (firstTime)
        {
            PlayerPrefs.SetInt("bg.help.learn_the_basics", 1);
            PlayerPrefs.Save();
        }

		Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGTutoriaMapView));
		base.Show();
		
		// MapClicked fires the map-view event again, so on the first Show that event is sent
		// twice.
		if(!isSetup)
		{
			isSetup = true;
			MapClicked();
		}
	}
    private void SetPointValues()
    {
        // One card is made per rank definition, in the dictionary's enumeration order; if more
        // than one rank matches the account's rank, the last one becomes highlightedScoreCard.
        foreach (KeyValuePair<int, BattlegroundsRules.RankDefinition> kvp in Singleton<BattlegroundsRules>.Instance.rankDefinitions)
        {
            BattlegroundsRules.RankDefinition rankDef = kvp.Value;
            GameObject newEntry =  Object.Instantiate(scoreCardPrototype) as GameObject;
            newEntry.transform.parent = scoreCardGrid.transform;
            // Resets the local transform after re-parenting, so the grid alone decides each card's
            // position.
            newEntry.transform.LocalPRSReset();
            BattlegroundsGUITutorialScoreCard scoreCard = newEntry.GetComponent<BattlegroundsGUITutorialScoreCard>();
            scoreCard.SetRank(rankDef);
            if(PlayerDataManager.Instance.GetAccount().bgRank == rankDef.rank)
            {
                scoreCard.Highlight = true;
                highlightedScoreCard = scoreCard.transform;
            }
			newEntry.SetActive(true);
        }
		
        // Runs once after every card is added, so the grid lays them all out in one pass.
        scoreCardGrid.Reposition();
    }
	
	public void MapClicked()
	{
		mapInfo.SetActive(true);
		scoringInfo.SetActive(false);
		votingInfo.SetActive(false);
		
		mapTabButton.isEnabled = false;
		scoringTabButton.isEnabled = true;
		votingTabButton.isEnabled = true;
		
		Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGTutoriaMapView));
	}
	public void ScoringClicked()
	{
		mapInfo.SetActive(false);
		scoringInfo.SetActive(true);
		votingInfo.SetActive(false);
		
		mapTabButton.isEnabled = true;
		scoringTabButton.isEnabled = false;
		votingTabButton.isEnabled = true;
		
		ScrollToEntry(highlightedScoreCard);
		Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGTurorialScoringView));
	}
	protected void ScrollToEntry(Transform playerEntry)
	{
		if(playerEntry != null)
		{
			UIPanel panel = scoreCardScroller.GetComponent<UIPanel>();
			if (!panel.IsVisible(playerEntry.position))
			{
				// Negates the card's position in the panel's local space, so the panel moves by
				// the opposite amount and brings the card into view; a card at local (0, -300)
				// gives a target of (0, 300).
				Vector3 constraintOffset = -panel.cachedTransform.InverseTransformPoint(playerEntry.gameObject.transform.position);
				// On an axis the scroller cannot move along, the target keeps the panel's current
				// local position, so the spring moves it on the other axis only.
				if (!scoreCardScroller.canMoveHorizontally)
				{
					Vector3 pos = panel.cachedTransform.localPosition;
					constraintOffset.x = pos.x;
				}
				if (!scoreCardScroller.canMoveVertically)
				{
					constraintOffset.y = panel.cachedTransform.localPosition.y;
				}
				// Animates the panel toward the target at strength 6 rather than jumping there.
				SpringPanel.Begin(panel.cachedGameObject, constraintOffset, 6f);
			}
		}
	}
	public void VotingClicked()
	{
		mapInfo.SetActive(false);
		scoringInfo.SetActive(false);
		votingInfo.SetActive(true);
		
		mapTabButton.isEnabled = true;
		scoringTabButton.isEnabled = true;
		votingTabButton.isEnabled = false;
		
		Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGTurorialVotingView));
	}
}
