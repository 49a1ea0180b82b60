/*
 * Shows battlegrounds standings in a dialog with two tabs. The overview tab ranks the three
 * factions on podiums by tiles controlled, with a headline, the weekly change and production
 * buffs. The messages tab lists the battlegrounds inbox messages the user can see. Each time the
 * dialog finishes showing, it reopens whichever tab was last active, and currentTab is never
 * reset, so it stays on that tab across hides. currentTab also controls the stats fade coroutine,
 * which keeps looping only while the overview tab is active. The message list is built the first
 * time the messages tab opens and rebuilt on every NewBGMessagesEventArgs event, which the dialog
 * subscribes to from Awake until OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameData;

public class BattlegroundsOverviewDialog : HUDPrefabItem {
	
	/// <summary>
	/// Style keys passed to SetStyleColor: the default colour for a zero weekly change, green for a
	/// gain and red for a loss.
	/// </summary>
	private const string DEFAULT_TEXT_COLOR = "color.text.default";
	private const string PLUS_TEXT_COLOR = "color.text.green";
	private const string MINUS_TEXT_COLOR = "color.text.red";
	
	public enum OverviewTab {
		NONE = 0,
		OVERVIEW,
		MESSAGES
	}
	/// <summary>
	/// Stays NONE until a tab is first shown; after that it always holds the last tab opened,
	/// because Hide does not clear it.
	/// </summary>
	private OverviewTab currentTab;
	
	/// <summary>
	/// Set once the message table has been filled, so reopening the messages tab does not rebuild
	/// it; OnNewBGMessages rebuilds it regardless of this flag.
	/// </summary>
	private bool systemMessagesPopulated = false;
	/// <summary>
	/// Guards the one-time left shift of the table in PopulateBattlegroundMessages; without it,
	/// every rebuild would shift the table again by half a message width.
	/// </summary>
	private bool systemMessageTableRepositioned = false;
	
	public ELNERO_UIButton overviewTabButton;
	public ELNERO_UIButton messagesTabButton;
	
	public GameObject overviewContainer;
	public GameObject messagesContainer;
	
	public UIScrollView systemMessageScroller;
	public UITable systemMessageTable;
	
	public UIWidget overviewPodium1, overviewPodium2, overviewPodium3;
	public UIWidget overviewPodium1Dwarf, overviewPodium1Human, overviewPodium1Tegu;
	public UIWidget overviewPodium2Dwarf, overviewPodium2Human, overviewPodium2Tegu;
	public UIWidget overviewPodium3Dwarf, overviewPodium3Human, overviewPodium3Tegu;
	public ELNERO_UILabel overviewHeading;
	
	public UIWidget overviewStats1;
	public ELNERO_UILabel overviewTilesControlled1, overviewTilesControlled2, overviewTilesControlled3;
	public ELNERO_UILabel overviewWeeklyChange1, overviewWeeklyChange2, overviewWeeklyChange3;
	public UIWidget overviewStats2;
	public UIWidget overviewStats3;
	
	public UIWidget overviewStats;
	public UIWidget overviewStats1stSide1, overviewStats1stSide2;
	public UIWidget overviewStats2ndSide1, overviewStats2ndSide2;
	public UIWidget overviewStats3rdSide1, overviewStats3rdSide2;
	public ELNERO_UILabel overviewStats1stGold, overviewStats1stIronite;
	public ELNERO_UILabel overviewStats2ndGold, overviewStats2ndIronite;
	public ELNERO_UILabel overviewStats3rdGold, overviewStats3rdIronite;
	/// <summary>
	/// Two groups of stats widgets that take turns being visible, one per podium rank (capacity 3);
	/// side 1 widgets go into the first list and side 2 widgets into the second.
	/// </summary>
	private ELNERO_List<TweenAlpha> showing1Tweens = new ELNERO_List<TweenAlpha>(3);
	private ELNERO_List<TweenAlpha> showing2Tweens = new ELNERO_List<TweenAlpha>(3);
	
	/// <summary>
	/// Cached yield instructions reused on every pass of the fade loop: a 4 s wait before the first
	/// swap, an 8 s hold between swaps, and a 0.25 s gap between fading one group out and the other
	/// in.
	/// </summary>
	private WaitForSeconds overviewStatsWait1 = new WaitForSeconds(4f);
	private WaitForSeconds overviewStatsWait2 = new WaitForSeconds(8f);
	private WaitForSeconds overviewStatsDelay = new WaitForSeconds(0.25f);
	
	//////////////////////////////
	// Monobehaviour Overrides
	//////////////////////////////
	protected override void Awake () {
		base.Awake();
		// Subscribing here rather than on show keeps the message list current while the dialog is
		// hidden; OnDestroy removes the handler so the dispatcher does not call into a destroyed
		// object.
		Dispatcher.Subscribe<NewBGMessagesEventArgs>(OnNewBGMessages);
	}
	
	private void OnDestroy() {
		Dispatcher.Unsubscribe<NewBGMessagesEventArgs>(OnNewBGMessages);
		// Stops any fade loop still running and snaps the tweens back to their start state.
		StopOverviewTabCoroutines();
	}
	
	//////////////////////////////
	// UI Dialog Lifecycle 
	//////////////////////////////
	public override void Show () {
		// Records a first visit only once; later shows find the key and skip the write and Save.
		if(!PlayerPrefs.HasKey("bg.help.battle_central_visited")) {
			PlayerPrefs.SetInt("bg.help.battle_central_visited", 1);
			PlayerPrefs.Save();
		}
		
		base.Show();
	}
	
	public override void OnShowFinished () {
		base.OnShowFinished ();
		// The tab is built after the base show has finished, not in Show, so podium tweens and the
		// message table start from the fully shown dialog.
		ShowOverviewDialog();
		Dispatcher.FireEvent<ReadBGMessagesEventArgs>(this, ReadBGMessagesEventArgs.Default);
	}
	
	public override void Hide() {
		base.Hide();
		// The fade loop must stop here, because currentTab keeps its value after Hide and the
		// loop's own exit condition would otherwise stay true.
		StopOverviewTabCoroutines();
		// Runs before any tab change, so hiding while on the messages tab records the current time
		// as the last check.
		ClearAppropriateNewIndicators();
		Dispatcher.FireEvent<ReadBGMessagesEventArgs>(this, ReadBGMessagesEventArgs.Default);
		
		// Turns off every podium, faction figure, heading and stats widget that TweenOverviewStuff
		// turns on, so the next overview show starts from hidden widgets before its intro tweens
		// restart.
		overviewPodium1.gameObject.SetActive(false);
		overviewPodium2.gameObject.SetActive(false);
		overviewPodium3.gameObject.SetActive(false);
		overviewPodium1Dwarf.gameObject.SetActive(false);
		overviewPodium1Human.gameObject.SetActive(false);
		overviewPodium1Tegu.gameObject.SetActive(false);
		overviewPodium2Dwarf.gameObject.SetActive(false);
		overviewPodium2Human.gameObject.SetActive(false);
		overviewPodium2Tegu.gameObject.SetActive(false);
		overviewPodium3Dwarf.gameObject.SetActive(false);
		overviewPodium3Human.gameObject.SetActive(false);
		overviewPodium3Tegu.gameObject.SetActive(false);
		overviewHeading.gameObject.SetActive(false);
		
		overviewStats1.gameObject.SetActive(false);
		overviewStats2.gameObject.SetActive(false);
		overviewStats3.gameObject.SetActive(false);
		
		overviewStats.gameObject.SetActive(false);
	}
	/////////////////////////////
	// End UI Lifecycle 
	/////////////////////////////
	
	#region UI Displaying
	private void ShowOverviewDialog() {
		//if the thing is freshly showing
		if(currentTab == OverviewTab.NONE || currentTab == OverviewTab.OVERVIEW) {
			// NONE only occurs on the first show, so a fresh dialog always opens on the overview
			// tab.
			ShowOverviewTab();
		}
		else if(currentTab == OverviewTab.MESSAGES) {
			ShowMessagesTab();
		}
	}
	#endregion
	//////////////////////////////
	// End UI displaying 
	//////////////////////////////
	
	
	#region Overview Stats
	public void StartOverviewStatsInfiniteFading () {
		// Clearing first lets repeated calls rebuild both groups without adding duplicates.
		showing1Tweens.Clear();
		showing2Tweens.Clear();
		
		//showing 1 tweens
		if(overviewStats1stSide1 != null) {
			// Any side widget that is unassigned or has no TweenAlpha is skipped, so each list
			// holds between zero and three tweens.
			TweenAlpha alpha = overviewStats1stSide1.GetComponent<TweenAlpha>();
			if(alpha != null) {
				showing1Tweens.Add(alpha);
			}
		}
		if(overviewStats1stSide2 != null) {
			TweenAlpha alpha = overviewStats1stSide2.GetComponent<TweenAlpha>();
			if(alpha != null) {
				showing2Tweens.Add(alpha);
			}
		}
		
		if(overviewStats2ndSide1 != null) {
			TweenAlpha alpha = overviewStats2ndSide1.GetComponent<TweenAlpha>();
			if(alpha != null) {
				showing1Tweens.Add(alpha);
			}
		}
		if(overviewStats2ndSide2 != null) {
			TweenAlpha alpha = overviewStats2ndSide2.GetComponent<TweenAlpha>();
			if(alpha != null) {
				showing2Tweens.Add(alpha);
			}
		}
		
		if(overviewStats3rdSide1 != null) {
			TweenAlpha alpha = overviewStats3rdSide1.GetComponent<TweenAlpha>();
			if(alpha != null) {
				showing1Tweens.Add(alpha);
			}
		}
		if(overviewStats3rdSide2 != null) {
			TweenAlpha alpha = overviewStats3rdSide2.GetComponent<TweenAlpha>();
			if(alpha != null) {
				showing2Tweens.Add(alpha);
			}
		}
		// Starting state: group 1 fully visible at the end of its tween (factor 1), group 2 fully
		// hidden at the start of its tween (factor 0); the coroutine assumes this state for its
		// first swap.
		for(int i = 0; i < showing1Tweens.Count; i++) {
			showing1Tweens[i].tweenFactor = 1f;
			showing1Tweens[i].gameObject.GetComponent<UIWidget>().alpha = 1f;
		}
		for(int i = 0; i < showing2Tweens.Count; i++) {
			showing2Tweens[i].tweenFactor = 0f;
			showing2Tweens[i].gameObject.GetComponent<UIWidget>().alpha = 0f;
		}
		StartCoroutine(FadeOverviewStatsInAndOut());
	}
	/// <summary>
	/// Alternates the two groups until the active tab is no longer OVERVIEW. After an initial 4 s,
	/// each pass reverses the visible group, waits 0.25 s, plays the other group forward and holds
	/// for 8 s, so a swap happens about every 8.25 s. currentTab is checked only at the top of each
	/// pass, so a tab change takes effect after the current 8 s hold unless
	/// StopOverviewTabCoroutines ends the coroutine first.
	/// </summary>
	private IEnumerator FadeOverviewStatsInAndOut () {
		yield return overviewStatsWait1;
		bool showing1 = true;
		while(currentTab == OverviewTab.OVERVIEW) {
			if(showing1) {
				for(int i = 0; i < showing1Tweens.Count; i++) {
					showing1Tweens[i].PlayReverse();
				}
			}
			else {
				for(int i = 0; i < showing2Tweens.Count; i++) {
					showing2Tweens[i].PlayReverse();
				}
			}
			
			yield return overviewStatsDelay;
			
			if(showing1) {
				for(int i = 0; i < showing2Tweens.Count; i++) {
					showing2Tweens[i].PlayForward();
				}
				showing1 = false;
			}
			else {
				for(int i = 0; i < showing1Tweens.Count; i++) {
					showing1Tweens[i].PlayForward();
				}
				showing1 = true;
			}
			
			yield return overviewStatsWait2;
		}
	}
	
	private void StopOverviewTabCoroutines () {
		// StopAllCoroutines ends every coroutine started on this component, not only the fade
		// loop.
		StopAllCoroutines();
		
		// Puts the tweens back into the starting state StartOverviewStatsInfiniteFading sets up,
		// so a later restart does not begin halfway through a fade.
		for(int i = 0; i < showing1Tweens.Count; i++) {
			showing1Tweens[i].tweenFactor = 1f;
			showing1Tweens[i].gameObject.GetComponent<UIWidget>().alpha = 1f;
		}
		
		for(int i = 0; i < showing2Tweens.Count; i++) {
			showing2Tweens[i].tweenFactor = 0f;
			showing2Tweens[i].gameObject.GetComponent<UIWidget>().alpha = 0f;
		}
	}
	#endregion
	
	private void ReturnCards () {
		// The true argument includes inactive children, so cards that are hidden are also reset
		// and handed back to the ObjectManager pool.
		GUIBGBattleCard[] cards = gameObject.GetComponentsInChildren<GUIBGBattleCard>(true);
		foreach(GUIBGBattleCard card in cards) {
			card.Reset();
			Singleton<ObjectManager>.Instance.ReturnObject(card.gameObject);
		}
	}
	
	/// <summary>
	/// Rebuilds the message table by reusing its existing rows. Only messages visible for the
	/// current server time, account and active realm are listed. Existing GUIInboxMessage rows,
	/// including inactive ones, are reused in order, and new rows are created once those run out.
	/// Rows left over at the end are deleted. Example: with 5 existing rows and 3 visible messages,
	/// rows 0 to 2 are reused and rows 3 and 4 are deleted.
	/// </summary>
	private void PopulateBattlegroundMessages () {
		IList<SystemInboxMessage> systemMessages = PlayerDataManager.Instance.LocalMessages.BattlegroundsInboxMessages;
		
		GUIInboxMessage[] tableMessages = systemMessageTable.gameObject.GetComponentsInChildren<GUIInboxMessage>(true); 
		
		int currentMessage = 0;
		for(int i = 0; i < systemMessages.Count; i++) {
			// Skipped messages do not use up a row, so rows fill in order with no gaps.
			if(!systemMessages[i].IsVisibleToUser(ServerTime.ServerNow, PlayerDataManager.Instance.GetAccount(), PlayerDataManager.Instance.GetActiveRealm())) {
				continue;
			}
			
			GUIInboxMessage tableMessage;
			// currentMessage only advances when a row is reused; once every existing row is taken,
			// each later message creates a new row, and the cleanup loop below finds nothing left
			// to delete.
			if(currentMessage < tableMessages.Length) {
				tableMessage = tableMessages[currentMessage++];
				tableMessage.gameObject.SetActive(true);
			}
			else {
				tableMessage = GUIInboxMessage.Create();
				tableMessage.transform.parent = systemMessageTable.transform;
				// New rows are parented under the table and get their local position, rotation and
				// scale reset so the table can lay them out from a known state.
				tableMessage.transform.LocalPRSReset();
				
				//this is how we support localized widget scrolling
				UIWidget widget = tableMessage.GetComponent<UIWidget>();
				// Both horizontal anchors point at the scroller, so the row's width follows the
				// scroll view rather than the table.
				widget.leftAnchor.target = systemMessageScroller.transform;
				widget.rightAnchor.target = systemMessageScroller.transform;
			}
			
			tableMessage.message = systemMessages[i];
			
			//correctly shift the table over to the left so that leftAnchor dragging works
			//But just do it once for awesome performance gains
			if(!systemMessageTableRepositioned) {
				Vector3 tableLocalPos = systemMessageTable.transform.localPosition;
				// Moves the table left by half of one row's width; the first row placed supplies
				// the width, and all later rows are assumed to match it.
				tableLocalPos.x -= tableMessage.GetComponent<UIWidget>().width/2;
				systemMessageTable.transform.localPosition = tableLocalPos;
				systemMessageTableRepositioned = true;
			}
		}
		
		for(;currentMessage < tableMessages.Length; currentMessage++) {
			tableMessages[currentMessage].Delete();
		}		

		// Reposition lays out the rows after they change, and ResetPosition then moves the scroll
		// view back to its start over the new content.
		systemMessageTable.Reposition();
		systemMessageScroller.ResetPosition();
		
		systemMessagesPopulated = true;
	}
	
	/// <summary>
	/// Saves the current UTC time in ticks as the last time messages were checked. It writes only
	/// when the messages tab is active or clearAll is true. Callers invoke it before currentTab
	/// changes, so only leaving the messages tab, or hiding while on it, records the time.
	/// </summary>
	public void ClearAppropriateNewIndicators (bool clearAll = false) {
		if(currentTab == OverviewTab.MESSAGES || clearAll) {
			PlayerPrefs.SetString("bg.messages_last_checked", DateTime.UtcNow.Ticks.ToString());
		}
	}
	#region Onclick Handlers
	public void ShowOverviewTab () {
		// When coming from NONE, the call below does nothing, because currentTab is not MESSAGES
		// at that point.
		if(currentTab != OverviewTab.OVERVIEW) {
			ClearAppropriateNewIndicators();
		}
		Dispatcher.FireEvent<ReadBGMessagesEventArgs>(this, ReadBGMessagesEventArgs.Default);
		
		currentTab = OverviewTab.OVERVIEW;
		// Disabling the button for the active tab prevents clicking it again.
		overviewTabButton.isEnabled = false;
		messagesTabButton.isEnabled = true;
		
		overviewContainer.SetActive(true);
		messagesContainer.SetActive(false);
		
		// Runs on every visit to the overview tab, so standings are recomputed and the intro
		// tweens replay each time.
		TweenOverviewStuff();
		
		Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGOverviewOverviewTab));
	}
	/// <summary>
	/// Ranks the factions by tiles controlled, chooses the headline, fills the three podium slots
	/// and restarts the intro tweens. dataMap must contain all three factions; for each one, First
	/// is the number of tiles controlled and Second is the change since seven days before server
	/// time.
	/// </summary>
	private void TweenOverviewStuff() {
		DateTime weekAgoOnServer = ServerTime.ServerNow.AddDays(-7);
		Dictionary<Faction, Tuple<int, int>> dataMap = PlayerDataManager.Instance.battlegrounds.GetTilesControlledAndChanged(weekAgoOnServer);
		int dwarfTilesControlled = dataMap[Faction.DWARVES].First;
		int dwarfTilesChanged = dataMap[Faction.DWARVES].Second;
		int humanTilesControlled = dataMap[Faction.HUMANS].First;
		int humanTilesChanged = dataMap[Faction.HUMANS].Second;
		int teguTilesControlled = dataMap[Faction.TEGU].First;
		int teguTilesChanged = dataMap[Faction.TEGU].Second;
		
		int tilesControlled = dwarfTilesControlled;
		Faction mostTilesControlled = Faction.DWARVES;
		Faction secondMostControlled = Faction.HUMANS;
		Faction leastTilesControlled = Faction.TEGU;
		int mostTilesWeeklyChanged = dwarfTilesChanged;
		int secondMostWeeklyChanged = humanTilesChanged;
		Faction controlChange = Faction.DWARVES;
		// The percentage is the change relative to last week's count (controlled minus changed).
		// Example: 23 controlled and +3 changed gives 3 / 20 * 100 = 15. A change of zero gives 0.
		// If the change equals the tiles controlled, the float division is by zero and gives
		// infinity.
		float dwarfPercentageChanged = dwarfTilesChanged != 0 ? (float)dwarfTilesChanged / (dwarfTilesControlled - dwarfTilesChanged) * 100 : 0;
		float humanPercentageChanged = humanTilesChanged != 0 ? (float)humanTilesChanged / (humanTilesControlled - humanTilesChanged) * 100 : 0;
		float teguPercentageChanged = teguTilesChanged != 0 ? (float)teguTilesChanged / (teguTilesControlled - teguTilesChanged) * 100 : 0;
		
		//just use this to quickly tally things
		float highestPercentageChanged = dwarfPercentageChanged;
		
		// Finds the faction with the largest weekly change. secondMostWeeklyChanged starts at the
		// humans' change and only takes the previous maximum when a later faction exceeds it.
		// Example: changes D 5, H 2, T 4 give most = 5 (dwarves) and second = 2.
		if(humanTilesChanged > mostTilesWeeklyChanged) {
			secondMostWeeklyChanged = mostTilesWeeklyChanged;
			mostTilesWeeklyChanged = humanTilesChanged;
			controlChange = Faction.HUMANS;
		}
		
		if(teguTilesChanged > mostTilesWeeklyChanged) {
			secondMostWeeklyChanged = mostTilesWeeklyChanged;
			mostTilesWeeklyChanged = teguTilesChanged;
			controlChange = Faction.TEGU;
		}
		
		// highestPercentageChanged is the maximum over all three factions; it is not tied to the
		// faction chosen in controlChange.
		if(humanPercentageChanged > highestPercentageChanged) {
			highestPercentageChanged = humanPercentageChanged;
		}
		if(teguPercentageChanged > highestPercentageChanged) {
			highestPercentageChanged = teguPercentageChanged;
		}
		
		// Ranking starts as dwarves, humans, tegu. Humans take first place with more tiles, or
		// with equal tiles and a larger weekly change than the dwarves; the other two are then
		// ordered by tiles, and dwarves win a tie.
		if(humanTilesControlled > tilesControlled || (humanTilesControlled == tilesControlled && humanTilesChanged > dwarfTilesChanged)) {
			tilesControlled = humanTilesControlled;
			mostTilesControlled = Faction.HUMANS;
			if(dwarfTilesControlled >= teguTilesControlled) {
				secondMostControlled = Faction.DWARVES;
				leastTilesControlled = Faction.TEGU;
			}
			else {
				secondMostControlled = Faction.TEGU;
				leastTilesControlled = Faction.DWARVES;
			}
		}
		// Tegu take first place by beating the current leader on tiles, or on a tie by beating
		// that leader's weekly change. Example: D 10, H 12, T 12 with changes 0, 1, 3: humans lead
		// first, then tegu take over on the tie (3 > 1), giving the order tegu, humans, dwarves.
		if(teguTilesControlled > tilesControlled || (teguTilesControlled == tilesControlled && ((mostTilesControlled == Faction.DWARVES && teguTilesChanged > dwarfTilesChanged) || (mostTilesControlled == Faction.HUMANS && teguTilesChanged > humanTilesChanged)))) {
			tilesControlled = teguTilesControlled;
			mostTilesControlled = Faction.TEGU;
			if(dwarfTilesControlled >= humanTilesControlled) {
				secondMostControlled = Faction.DWARVES;
				leastTilesControlled = Faction.HUMANS;
			}
			else {
				secondMostControlled = Faction.HUMANS;
				leastTilesControlled = Faction.DWARVES;
			}
		}
		// If neither earlier check replaced the dwarves as leader, humans stay second unless tegu
		// hold strictly more tiles.
		if(mostTilesControlled == Faction.DWARVES && teguTilesControlled > humanTilesControlled) {
			secondMostControlled = Faction.TEGU;
			leastTilesControlled = Faction.HUMANS;
		}
		
		// The takeover headline needs a change of at least 15 percent somewhere and a strict lead
		// in weekly change; an equal change falls back to the headline for the faction holding the
		// most tiles.
		if(highestPercentageChanged >= 15 && mostTilesWeeklyChanged > secondMostWeeklyChanged) {
			overviewHeading.text = string.Format(Localization.Get("battlegrounds.overview.tookovermosttiles"), LanguageManager.GetFactionString(controlChange), mostTilesWeeklyChanged.ToString());
		}
		else {
			overviewHeading.text = string.Format(Localization.Get("battlegrounds.overview.holdmosttiles"), LanguageManager.GetFactionString(mostTilesControlled), tilesControlled.ToString());
		}
		
		// Dwarf widgets are placeholders; every switch below assigns one of the three factions,
		// which replaces them.
		UIWidget widget1 = overviewPodium1Dwarf;
		UIWidget widget2 = overviewPodium2Dwarf;
		UIWidget widget3 = overviewPodium3Dwarf;
		
		// changeFormat1 gives "+3", "-2" (the minus comes from ToString) or plain "0".
		// changeFormat2 adds a percent sign, so a buff of 10 shows "+10%" and a buff of 0 shows
		// "0%".
		const string changeFormat1 = "{0}{1}";
		const string changeFormat2 = "{0}{1}{2}";
		
		int dwarfGoldBuff = PlayerDataManager.Instance.GetBattlegroundsProductionBuffPercentage(ResourceCurrency.GOLD, Faction.DWARVES);
		int dwarfIroniteBuff = PlayerDataManager.Instance.GetBattlegroundsProductionBuffPercentage(ResourceCurrency.IRONITE, Faction.DWARVES);
		int humanGoldBuff = PlayerDataManager.Instance.GetBattlegroundsProductionBuffPercentage(ResourceCurrency.GOLD, Faction.HUMANS);
		int humanIroniteBuff = PlayerDataManager.Instance.GetBattlegroundsProductionBuffPercentage(ResourceCurrency.IRONITE, Faction.HUMANS);
		int teguGoldBuff = PlayerDataManager.Instance.GetBattlegroundsProductionBuffPercentage(ResourceCurrency.GOLD, Faction.TEGU);
		int teguIroniteBuff = PlayerDataManager.Instance.GetBattlegroundsProductionBuffPercentage(ResourceCurrency.IRONITE, Faction.TEGU);
		
		// Each rank's switch fills that podium's labels from the chosen faction and turns on only
		// that faction's figure; the three switches differ only in which rank's widgets they write
		// to.
		switch(mostTilesControlled) {
		case Faction.DWARVES:
			widget1 = overviewPodium1Dwarf;
			overviewTilesControlled1.text = dwarfTilesControlled.ToString();
			overviewWeeklyChange1.text = dwarfTilesChanged != 0 ? string.Format(changeFormat1, dwarfTilesChanged > 0 ? "+" : string.Empty, dwarfTilesChanged.ToString()) : dwarfTilesChanged.ToString();
			
			overviewWeeklyChange1.SetStyleColor(dwarfTilesChanged != 0 ? (dwarfTilesChanged > 0 ? PLUS_TEXT_COLOR : MINUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR);
			overviewStats1stGold.text = string.Format(changeFormat2, dwarfGoldBuff > 0 ? "+" : string.Empty, dwarfGoldBuff, "%");
			overviewStats1stIronite.text = string.Format(changeFormat2, dwarfIroniteBuff > 0 ? "+" : string.Empty, dwarfIroniteBuff, "%");
			
			overviewPodium1Dwarf.gameObject.SetActive(true);
			overviewPodium1Human.gameObject.SetActive(false);
			overviewPodium1Tegu.gameObject.SetActive(false);
			break;
		case Faction.HUMANS:
			widget1 = overviewPodium1Human;
			overviewTilesControlled1.text = humanTilesControlled.ToString();
			overviewWeeklyChange1.text = humanTilesChanged != 0 ? string.Format(changeFormat1, humanTilesChanged > 0 ? "+" : string.Empty, humanTilesChanged.ToString()) : humanTilesChanged.ToString();
			
			overviewWeeklyChange1.SetStyleColor(humanTilesChanged != 0 ? (humanTilesChanged > 0 ? PLUS_TEXT_COLOR : MINUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR);
			overviewStats1stGold.text = string.Format(changeFormat2, humanGoldBuff > 0 ? "+" : string.Empty, humanGoldBuff, "%");
			overviewStats1stIronite.text = string.Format(changeFormat2, humanIroniteBuff > 0 ? "+" : string.Empty, humanIroniteBuff, "%");
			
			overviewPodium1Dwarf.gameObject.SetActive(false);
			overviewPodium1Human.gameObject.SetActive(true);
			overviewPodium1Tegu.gameObject.SetActive(false);
			break;
		case Faction.TEGU:
			widget1 = overviewPodium1Tegu;
			overviewTilesControlled1.text = teguTilesControlled.ToString();
			overviewWeeklyChange1.text = teguTilesChanged != 0 ? string.Format(changeFormat1, teguTilesChanged > 0 ? "+" : string.Empty, teguTilesChanged.ToString()) : teguTilesChanged.ToString();
			overviewWeeklyChange1.SetStyleColor(teguTilesChanged != 0 ? (teguTilesChanged > 0 ? PLUS_TEXT_COLOR : MINUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR);
			overviewStats1stGold.text = string.Format(changeFormat2, teguGoldBuff > 0 ? "+" : string.Empty, teguGoldBuff, "%");
			overviewStats1stIronite.text = string.Format(changeFormat2, teguIroniteBuff > 0 ? "+" : string.Empty, teguIroniteBuff, "%");
			
			overviewPodium1Dwarf.gameObject.SetActive(false);
			overviewPodium1Human.gameObject.SetActive(false);
			overviewPodium1Tegu.gameObject.SetActive(true);
			break;
		}
		switch(secondMostControlled) {
		case Faction.DWARVES:
			widget2 = overviewPodium2Dwarf;
			overviewTilesControlled2.text = dwarfTilesControlled.ToString();
			overviewWeeklyChange2.text = dwarfTilesChanged != 0 ? string.Format(changeFormat1, dwarfTilesChanged > 0 ? "+" : string.Empty, dwarfTilesChanged.ToString()) : dwarfTilesChanged.ToString();
			overviewWeeklyChange2.SetStyleColor(dwarfTilesChanged != 0 ? (dwarfTilesChanged > 0 ? PLUS_TEXT_COLOR : MINUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR);
			overviewStats2ndGold.text = string.Format(changeFormat2, dwarfGoldBuff > 0 ? "+" : string.Empty, dwarfGoldBuff, "%");
			overviewStats2ndIronite.text = string.Format(changeFormat2, dwarfIroniteBuff > 0 ? "+" : string.Empty, dwarfIroniteBuff, "%");
			
			overviewPodium2Dwarf.gameObject.SetActive(true);
			overviewPodium2Human.gameObject.SetActive(false);
			overviewPodium2Tegu.gameObject.SetActive(false);
			break;
		case Faction.HUMANS:
			widget2 = overviewPodium2Human;
			overviewTilesControlled2.text = humanTilesControlled.ToString();
			overviewWeeklyChange2.text = humanTilesChanged != 0 ? string.Format(changeFormat1, humanTilesChanged > 0 ? "+" : string.Empty, humanTilesChanged.ToString()) : humanTilesChanged.ToString();
			overviewWeeklyChange2.SetStyleColor(humanTilesChanged != 0 ? (humanTilesChanged > 0 ? PLUS_TEXT_COLOR : MINUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR);
			overviewStats2ndGold.text = string.Format(changeFormat2, humanGoldBuff > 0 ? "+" : string.Empty, humanGoldBuff, "%");
			overviewStats2ndIronite.text = string.Format(changeFormat2, humanIroniteBuff > 0 ? "+" : string.Empty, humanIroniteBuff, "%");
			
			overviewPodium2Dwarf.gameObject.SetActive(false);
			overviewPodium2Human.gameObject.SetActive(true);
			overviewPodium2Tegu.gameObject.SetActive(false);
			break;
		case Faction.TEGU:
			widget2 = overviewPodium2Tegu;
			overviewTilesControlled2.text = teguTilesControlled.ToString();
			overviewWeeklyChange2.text = teguTilesChanged != 0 ? string.Format(changeFormat1, teguTilesChanged > 0 ? "+" : string.Empty, teguTilesChanged.ToString()) : teguTilesChanged.ToString();
			overviewWeeklyChange2.SetStyleColor(teguTilesChanged != 0 ? (teguTilesChanged > 0 ? PLUS_TEXT_COLOR : MINUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR);
			overviewStats2ndGold.text = string.Format(changeFormat2, teguGoldBuff > 0 ? "+" : string.Empty, teguGoldBuff, "%");
			overviewStats2ndIronite.text = string.Format(changeFormat2, teguIroniteBuff > 0 ? "+" : string.Empty, teguIroniteBuff, "%");
			
			overviewPodium2Dwarf.gameObject.SetActive(false);
			overviewPodium2Human.gameObject.SetActive(false);
			overviewPodium2Tegu.gameObject.SetActive(true);
			break;
		}
		switch(leastTilesControlled) {
		case Faction.DWARVES:
			widget3 = overviewPodium3Dwarf;
			overviewTilesControlled3.text = dwarfTilesControlled.ToString();
			overviewWeeklyChange3.text = dwarfTilesChanged != 0 ? string.Format(changeFormat1, dwarfTilesChanged > 0 ? "+" : string.Empty, dwarfTilesChanged.ToString()) : dwarfTilesChanged.ToString();
			overviewWeeklyChange3.SetStyleColor(dwarfTilesChanged != 0 ? (dwarfTilesChanged > 0 ? PLUS_TEXT_COLOR : MINUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR);
			overviewStats3rdGold.text = string.Format(changeFormat2, dwarfGoldBuff > 0 ? "+" : string.Empty, dwarfGoldBuff, "%");
			overviewStats3rdIronite.text = string.Format(changeFormat2, dwarfIroniteBuff > 0 ? "+" : string.Empty, dwarfIroniteBuff, "%");
			
			overviewPodium3Dwarf.gameObject.SetActive(true);
			overviewPodium3Human.gameObject.SetActive(false);
			overviewPodium3Tegu.gameObject.SetActive(false);
			break;
		case Faction.HUMANS:
			widget3 = overviewPodium3Human;
			overviewTilesControlled3.text = humanTilesControlled.ToString();
			overviewWeeklyChange3.text = humanTilesChanged != 0 ? string.Format(changeFormat1, humanTilesChanged > 0 ? "+" : string.Empty, humanTilesChanged.ToString()) : humanTilesChanged.ToString();
			overviewWeeklyChange3.SetStyleColor(humanTilesChanged != 0 ? (humanTilesChanged > 0 ? PLUS_TEXT_COLOR : MINUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR);
			overviewStats3rdGold.text = string.Format(changeFormat2, humanGoldBuff > 0 ? "+" : string.Empty, humanGoldBuff, "%");
			overviewStats3rdIronite.text = string.Format(changeFormat2, humanIroniteBuff > 0 ? "+" : string.Empty, humanIroniteBuff, "%");
			
			overviewPodium3Dwarf.gameObject.SetActive(false);
			overviewPodium3Human.gameObject.SetActive(true);
			overviewPodium3Tegu.gameObject.SetActive(false);
			break;
		case Faction.TEGU:
			widget3 = overviewPodium3Tegu;
			overviewTilesControlled3.text = teguTilesControlled.ToString();
			overviewWeeklyChange3.text = teguTilesChanged != 0 ? string.Format(changeFormat1, teguTilesChanged > 0 ? "+" : string.Empty, teguTilesChanged.ToString()) : teguTilesChanged.ToString();
			overviewWeeklyChange3.SetStyleColor(teguTilesChanged != 0 ? (teguTilesChanged > 0 ? PLUS_TEXT_COLOR : MINUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR);
			overviewStats3rdGold.text = string.Format(changeFormat2, teguGoldBuff > 0 ? "+" : string.Empty, teguGoldBuff, "%");
			overviewStats3rdIronite.text = string.Format(changeFormat2, teguIroniteBuff > 0 ? "+" : string.Empty, teguIroniteBuff, "%");
			
			overviewPodium3Dwarf.gameObject.SetActive(false);
			overviewPodium3Human.gameObject.SetActive(false);
			overviewPodium3Tegu.gameObject.SetActive(true);
			break;
		}
		// Turned on before the tweens are reset, so each widget is visible at its tween's starting
		// value.
		overviewPodium1.gameObject.SetActive(true);
		overviewPodium2.gameObject.SetActive(true);
		overviewPodium3.gameObject.SetActive(true);
		overviewHeading.gameObject.SetActive(true);
		overviewStats1.gameObject.SetActive(true);
		overviewStats2.gameObject.SetActive(true);
		overviewStats3.gameObject.SetActive(true);
		overviewStats.gameObject.SetActive(true);
		
		// These GetComponent results are used without null checks, so each podium, the heading and
		// every stats widget needs the matching tween component.
		TweenPosition widgetPosTween1 = overviewPodium1.GetComponent<TweenPosition>();
		TweenPosition widgetPosTween2 = overviewPodium2.GetComponent<TweenPosition>();
		TweenPosition widgetPosTween3 = overviewPodium3.GetComponent<TweenPosition>();
		
		TweenColor widgetColorTween1 = overviewPodium1.GetComponent<TweenColor>();
		TweenColor widgetColorTween2 = overviewPodium2.GetComponent<TweenColor>();
		TweenColor widgetColorTween3 = overviewPodium3.GetComponent<TweenColor>();
		
		// The per-faction colour tweens come from the figures picked by the switches, so only the
		// figures actually shown get animated.
		TweenColor indivWidgetColorTween1 = widget1.GetComponent<TweenColor>();
		TweenColor indivWidgetColorTween2 = widget2.GetComponent<TweenColor>();
		TweenColor indivWidgetColorTween3 = widget3.GetComponent<TweenColor>();
		
		TweenAlpha widgetAlphaTween1 = overviewHeading.GetComponent<TweenAlpha>();
		TweenAlpha widgetAlphaTween3 = overviewStats1.GetComponent<TweenAlpha>();
		TweenAlpha widgetAlphaTween4 = overviewStats2.GetComponent<TweenAlpha>();
		TweenAlpha widgetAlphaTween5 = overviewStats3.GetComponent<TweenAlpha>();
		TweenAlpha widgetAlphaTween6 = overviewStats.GetComponent<TweenAlpha>();
		
		// All tweens are reset to their start first and then played forward, so the intro
		// animation replays from the beginning even if a previous run was cut off partway.
		widgetPosTween1.ResetToBeginning();
		widgetPosTween2.ResetToBeginning();
		widgetPosTween3.ResetToBeginning();
		
		widgetColorTween1.ResetToBeginning();
		widgetColorTween2.ResetToBeginning();
		widgetColorTween3.ResetToBeginning();
		
		indivWidgetColorTween1.ResetToBeginning();
		indivWidgetColorTween2.ResetToBeginning();
		indivWidgetColorTween3.ResetToBeginning();
		
		widgetAlphaTween1.ResetToBeginning();
		widgetAlphaTween3.ResetToBeginning();
		widgetAlphaTween4.ResetToBeginning();
		widgetAlphaTween5.ResetToBeginning();
		widgetAlphaTween6.ResetToBeginning();
		
		widgetPosTween1.PlayForward();
		widgetPosTween2.PlayForward();
		widgetPosTween3.PlayForward();
		
		widgetColorTween1.PlayForward();
		widgetColorTween2.PlayForward();
		widgetColorTween3.PlayForward();
		
		indivWidgetColorTween1.PlayForward();
		indivWidgetColorTween2.PlayForward();
		indivWidgetColorTween3.PlayForward();
		
		widgetAlphaTween1.PlayForward();
		widgetAlphaTween3.PlayForward();
		widgetAlphaTween4.PlayForward();
		widgetAlphaTween5.PlayForward();
		widgetAlphaTween6.PlayForward();
	}
	public void ShowMessagesTab () {
		// Stops the stats fade before currentTab changes, because the loop would otherwise keep
		// running until its next check at the top of a pass.
		StopOverviewTabCoroutines();
		if(currentTab != OverviewTab.MESSAGES) {
			// When coming from the overview tab this writes nothing, because the messages tab is
			// not yet active, so entering the messages tab never updates the last-checked time.
			ClearAppropriateNewIndicators();
		}
		Dispatcher.FireEvent<ReadBGMessagesEventArgs>(this, ReadBGMessagesEventArgs.Default);
		
		currentTab = OverviewTab.MESSAGES;
		overviewTabButton.isEnabled = true;
		messagesTabButton.isEnabled = false;
		
		overviewContainer.SetActive(false);
		messagesContainer.SetActive(true);
		
		// The list is built only on the first visit; later updates arrive through OnNewBGMessages.
		if(!systemMessagesPopulated) {
			PopulateBattlegroundMessages();
		}
		Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGOverviewMessagesTab));
	}
	
	/// <summary>
	/// Rebuilds the list as soon as new messages arrive, even while the dialog is hidden or on the
	/// overview tab, and marks the table as populated.
	/// </summary>
	private void OnNewBGMessages (object sender, NewBGMessagesEventArgs args) {
		PopulateBattlegroundMessages();
	}
	
	public void CloseDialog () {
		// Closes the dialog through the HUD manager's Hide transition, which leads to Hide on this
		// component.
		Manager.Transition(RealmViewHUDManager.Panels.BattlegroundsOverview, RealmViewHUDManager.PanelActions.Hide);
	}
	
	public void PlayPodiumSound () {
		SoundManager.PlaySoundAndForget("RV_Structure_Place");
	}
	#endregion
}
