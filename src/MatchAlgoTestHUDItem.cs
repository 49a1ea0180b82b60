/*
 * Rates the difficulty of the current match and then starts the next one. A click sends a
 * RateMatchRequest for the enemy realm and, alongside it, a new search. The search is a
 * battlegrounds attack when in battlegrounds and a FindMatch in real PvP. Both run as coroutines
 * on the parent BattleViewHUDManager, so they are tied to that object's lifetime. A progress
 * dialog appears if a request takes at least two seconds. The PvP search hides all HUD panels and
 * shows again those that were active if no match is found.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameData;

public class MatchAlgoTestHUDItem : HUDPrefabItem
{
    private BattleViewHUDManager _hudManager;
    /// <summary>
    /// The parent manager is found on first use and then cached.
    /// </summary>
    private BattleViewHUDManager hudManager
    {
        get
        {
            if (_hudManager == null)
            {
                _hudManager = gameObject.GetComponentInParents<BattleViewHUDManager>();
            }
            return _hudManager;
        }
    }
    /// <summary>
    /// Rebuilt from PlayerPrefs before each PvP search.
    /// </summary>
    private ELNERO_List<Faction> factionFilter = new ELNERO_List<Faction>(4);
    /// <summary>
    /// Holds the panels that were active before a PvP search hid them, so that they can be shown
    /// again on failure.
    /// </summary>
    private ELNERO_List<BattleViewHUDManager.Panels> panelsToReshowOnFail = new ELNERO_List<BattleViewHUDManager.Panels>();


    /// <summary>
    /// Each button reports its rating and starts the next match search at once; the report goes on beside it.
    /// </summary>
    public void EasyClicked()
    {
        Debug.Log("Easy!");
        ReportFeedback(GameData.BattlegroundsDifficulty.EASY);
        NextMatch();
    }

    public void MediumClicked()
    {
        Debug.Log("Medium!!");
        ReportFeedback(GameData.BattlegroundsDifficulty.MEDIUM);
        NextMatch();
    }

    public void HardClicked()
    {
        Debug.Log("Hard!!!");
        ReportFeedback(GameData.BattlegroundsDifficulty.HARD);
        NextMatch();
    }

    private void ReportFeedback(GameData.BattlegroundsDifficulty feedback)
    {
        // In battlegrounds the report uses the BG type, the account's battlegrounds difficulty and
        // the enemy's originalRealmId. Otherwise it uses PVP, UNDEFINED and the realm id.
        RateMatchRequest.MatchType mt = 
            Singleton<BattleManager>.Instance.IsBattlegroundsBattle ?
                RateMatchRequest.MatchType.BG : RateMatchRequest.MatchType.PVP;
        BattlegroundsDifficulty bgDiff = 
            Singleton<BattleManager>.Instance.IsBattlegroundsBattle ?
                PlayerDataManager.Instance.GetAccount().bgDifficulty : BattlegroundsDifficulty.UNDEFINED;
        string enemyRealmId =
            Singleton<BattleManager>.Instance.IsBattlegroundsBattle ?
                Singleton<BattleManager>.Instance.EnemyRealm.data.originalRealmId : Singleton<BattleManager>.Instance.EnemyRealm.id;

        // The coroutine runs on the HUD manager rather than on this item.
        hudManager.StartCoroutine(GiveMatchFeedback(enemyRealmId, mt, bgDiff, feedback));
    }

    IEnumerator GiveMatchFeedback(string realmId, RateMatchRequest.MatchType matchType, BattlegroundsDifficulty bgDiff, BattlegroundsDifficulty feedback)
    {
        // The using block disposes the request once the result has been checked.
        using (var report = new RateMatchRequest(realmId, matchType, feedback, bgDiff))
        {
            report.SendToServer();
            // Polls once per frame until the server replies.
            while (!report.IsComplete)
            {
                yield return null;
            }

            if (report.response == null || report.response.success == false)
            {
                Debug.LogError("Reporting failed: " + report.GetErrorMessage());
            }
        }
    }

    private void NextMatch()
    {
        // In a battle that is neither battlegrounds nor real PvP, no search starts.
        if (Singleton<BattleManager>.Instance.IsBattlegroundsBattle)
        {
            hudManager.StartCoroutine( FindNextBGMatch());
        }
        else if (Singleton<BattleManager>.Instance.IsRealPVPBattle)
        {
            hudManager.StartCoroutine( FindNextPvPMatch());
        }
    }

    IEnumerator FindNextBGMatch()
    {
        var combatInstance = Singleton<BattleManager>.Instance.BattlegroundsCombatData;

        var playerFaction = PlayerDataManager.Instance.GetAccount().bgFaction;
        // The target is whichever of the first two combat factions is not the player's. For
        // example, with Factions [HUMANS, DWARVES] and a HUMANS player, the target is DWARVES.
        var targetFaction = combatInstance.Factions[0] == playerFaction ? combatInstance.Factions[1] : combatInstance.Factions[0];

        var startedTime = Time.time;
        bool showingProgDialog = false;


        using (var report = new BattlegroundsAttackRequest(combatInstance, targetFaction, PlayerDataManager.Instance.GetAccount().bgDifficulty, 
            false))
        {
            report.SendToServer();
            while (!report.IsComplete)
            {
                // The in-progress dialog is shown once, the first time at least two seconds have
                // passed.
                if (!showingProgDialog && Time.time >= startedTime + 2.0f)
                {
                    ErrorSystemManager.Instance.ShowInProgressDialog(
                        Localization.Get("errdialog.manageRealms.inprogress.title"),
                        Localization.Get("loadscreen.msg.loading"),
                        false);
                    showingProgDialog = true;
                }
                yield return null;
            }

            if (report.response == null || report.response.success == false)
            {
                Debug.LogError("Start combat failed: " + report.GetErrorMessage());

                if (showingProgDialog)
                {
                    ErrorSystemManager.Instance.HideInProgressDialog();
                }

                // Unity treats the yielded false as a one-frame wait, and the coroutine then ends.
                yield return false;
            }
            else
            {
                var ri = report.response.opposingRealm;
                var terrain = combatInstance.TileInstance.terrain;
                // The opposing realm is remapped to the target faction. Its real id is kept in
                // originalRealmId, which ReportFeedback reads in battlegrounds.
                var riAsTarget = ri.MapToNewFactionForBattlegrounds(targetFaction);
                riAsTarget.originalRealmId = ri.id;
                // The layout template is chosen from the tile's terrain and the target faction.
                riAsTarget.templateId = BattlegroundsHelper.GetRealmTemplateIdForTileType(terrain, targetFaction);

                GarleVel.Realm.Realm targetRealm = new GarleVel.Realm.Realm();
                targetRealm.initialize(riAsTarget);

                SceneManager.Instance.TransitionToBattle(targetRealm, BattleTrigger.BattleGrounds, combatInstance);
            }
        }
    }

    IEnumerator FindNextPvPMatch()
    {
        ErrorSystemManager errSys = ErrorSystemManager.Instance;
        Tweakables tweaks = Tweakables.Instance;

        float startedTime = Time.time;

        //hide displaypanels (for all panels currently showing)
        foreach (var panel in (BattleViewHUDManager.Panels[])System.Enum.GetValues(typeof(BattleViewHUDManager.Panels)))
        {
            if (panel != BattleViewHUDManager.Panels.None)
            {
                HUDPrefabItem panelItem = hudManager.FindPanel(panel);
                if (panelItem != null && panelItem.gameObject.activeInHierarchy)
                {
                    panelsToReshowOnFail.Add(panel);
                }

                hudManager.Transition(panel, BattleViewHUDManager.PanelActions.Hide);
            }
        }

        LoadFactionFiltersFromPlayerPrefs();
        using (var finder = new FindMatch(factionFilter, false))
        {
            finder.SendToServer();

            bool usedProgressDialog = false;
            while (!finder.IsComplete)
            {
                yield return null;
                // The wait comes before the check, so the dialog test first runs one frame after
                // the request was sent.
                if (!usedProgressDialog && Time.time >= startedTime + 2.0f)
                {
                    // The same title key serves as both title and message.
                    errSys.ShowInProgressDialog(LanguageManager.TryAndGetLocString("errdialog.findmatch.inprogress.title"),
                                                                                    LanguageManager.TryAndGetLocString("errdialog.findmatch.inprogress.title"), 
                                                                                    false);
                    usedProgressDialog = true;
                }
            }

            // The dialog is hidden before either outcome is acted on.
            if (usedProgressDialog)
            {
                errSys.HideInProgressDialog();
            }

            bool success = (finder.response != null && finder.response.opposingRealm != null);
            // A tweakable can force the no-match path even when a realm came back.
            success &= !tweaks.Errors.forceNoMatchFound;

            if (success)
            {
                SceneManager.Instance.TransitionToBattle(finder.response.opposingRealm, BattleTrigger.Match, null);
            }
            else 
            {
                // show the display panels again!
                for (int i = 0; i < panelsToReshowOnFail.Count; i++)
                {
                    hudManager.Transition(panelsToReshowOnFail[i], BattleViewHUDManager.PanelActions.Show);
                }
            }
        }
    }

    private void LoadFactionFiltersFromPlayerPrefs()
    {
        factionFilter.Clear();
        // A missing pref defaults to Active, so the faction is included. Enum.Parse throws if the
        // stored string is not a ToggleState name.
        if (
           (GUIButtonToggle.ToggleState)System.Enum.Parse(typeof(GUIButtonToggle.ToggleState),
           PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_human",
           GUIButtonToggle.ToggleState.Active.ToString()))
           == GUIButtonToggle.ToggleState.Active)
        {
            factionFilter.Add(Faction.HUMANS);
        }
        if (
           (GUIButtonToggle.ToggleState)System.Enum.Parse(typeof(GUIButtonToggle.ToggleState),
           PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_dwarf",
           GUIButtonToggle.ToggleState.Active.ToString()))
           == GUIButtonToggle.ToggleState.Active)
        {
            factionFilter.Add(Faction.DWARVES);
        }

        if (
           (GUIButtonToggle.ToggleState)System.Enum.Parse(typeof(GUIButtonToggle.ToggleState),
           PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_tegu",
           GUIButtonToggle.ToggleState.Active.ToString()))
           == GUIButtonToggle.ToggleState.Active)
        {
            factionFilter.Add(Faction.TEGU);
        }
    }

}
