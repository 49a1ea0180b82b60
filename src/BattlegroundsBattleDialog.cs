/*
 * Drives the dialog for a Battlegrounds battle on one hex tile: it shows the contesting factions,
 * their points, tile bonuses and a countdown, and starts the fight when the player confirms.
 * SetData fills the widgets from the combat and tile, starts a once-per-second timer coroutine on
 * the manager and subscribes to Battlegrounds data updates. Cleanup undoes both, and runs at the
 * start of SetData, on cancel, on destroy and before leaving for battle. FightClicked runs
 * FightOnTile, which checks crystals, units, the realm shield and the match cost, then sends the
 * attack request and moves to the battle scene on success.
 */
using GameData;
using GarleVel;
using GarleVel.Player;
using GarleVel.Utils;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class BattlegroundsBattleDialog : HUDPrefabItem
{
    /// <summary>
    /// True when the player's own faction is one of the combatants; this picks which of the two
    /// faction areas is shown.
    /// </summary>
    private bool isFactionBattle = true;
    
    public ELNERO_UILabel title;
    public ELNERO_UILabel description;
    
    public GameObject hexIconParent;
    private GUIBGHexSprite mHexIcon;

    /// <summary>
    /// Created on first use from the object manager, parented under hexIconParent and given
    /// LocalPRSReset, then reused.
    /// </summary>
    private GUIBGHexSprite hexIcon
    {
        get
        {
            if (mHexIcon == null)
            {
                mHexIcon = Singleton<ObjectManager>.Instance.GetObject("BattlegroundsHexSpriteCard").GetComponent<GUIBGHexSprite>();
                mHexIcon.transform.parent = hexIconParent.transform;
                mHexIcon.transform.LocalPRSReset();
            }
            
            return mHexIcon;
        }
    }

    public ELNERO_UILabel matchCostLabel;
    
    public BattlegroundsFactionArea factionBattleArea;
    public BattlegroundsFactionArea otherBattleArea;
    /// <summary>
    /// Points at whichever of the two faction areas SetData made visible, so the label code writes
    /// to that one only.
    /// </summary>
    private BattlegroundsFactionArea activeArea;

    public UITable statTable;

    public GameObject line1;
    public ELNERO_UILabel line1Label;
    public ELNERO_UILabel line1Value;
    
    public GameObject line2;
    public ELNERO_UILabel line2Label;
    public ELNERO_UILabel line2Value;

    public GameObject line3;
    public ELNERO_UILabel line3Label;
    public ELNERO_UILabel line3Value;
    
    public GameObject conqBonus;
    public ELNERO_UILabel conqBonusLabel;
    public ELNERO_UILabel conqBonusTime;

    public GameObject battleBarContainer;
    private GUIBattlegroundBar battlegroundBar;

    private BattlegroundsCombatData combatInstance;
    public BattlegroundsCombatData CombatInstance
    {
        get
        {
            return combatInstance;
        }
    }
    private BattlegroundsTileInstance tileData;
    
    /// <summary>
    /// Seconds left before the battle, as last read from the combat; the timer coroutine keeps
    /// looping while this is above -1.
    /// </summary>
    private int remainingSeconds;
    private Coroutine<bool> remainingTimeCR;
    /// <summary>
    /// Kept in a field so the timer loop reuses one wait object instead of creating a new one every
    /// second.
    /// </summary>
    private WaitForSeconds updateReaminingTimeWait = new WaitForSeconds(1);

    public void SetData(BattlegroundsCombatData combat, BattlegroundsTileInstance tile)
    {
        // Cleanup first drops any earlier subscription and timer, so calling SetData again does
        // not leave two handlers or two coroutines running.
        Cleanup();
        
        combatInstance = combat;
        tileData = tile;

        // If the player's faction is one of the two combatants, the faction area is shown and the
        // other hidden; otherwise the reverse.
        isFactionBattle = combat.InvolvesFaction(PlayerDataManager.Instance.GetAccount().bgFaction);
        NGUITools.SetActive(factionBattleArea.gameObject, isFactionBattle);
        NGUITools.SetActive(otherBattleArea.gameObject, !isFactionBattle);
        if (isFactionBattle) activeArea = factionBattleArea;
        else activeArea = otherBattleArea;
        
        // UpdateBars runs before UpdateLabels because UpdateLabels sets the timer, and that step
        // is skipped while the bar does not yet exist.
        UpdateBars();
        UpdateLabels();
        hexIcon.Setup(combatInstance.TileInstance.terrain, combatInstance.TileInstance.owner, true, true);
        UpdateStats();
        
        // Started after UpdateLabels has set remainingSeconds, so the loop's first check sees the
        // real value. It runs on the manager, not on this object, so it must be cancelled
        // explicitly.
        remainingTimeCR = Manager.StartCoroutine<bool>(UpdateRemainingTime());
        
        Dispatcher.Subscribe<BattlegroundsDataUpdateEventArgs>(DataUpdated);
    }
    
    private void UpdateLabels()
    {
        string format = LanguageManager.TryAndGetLocString("battlegrounds.battleDialog.title", "{0} {1}");
        string zone = LanguageManager.TryAndGetString(tileData.zone);
        string region = LanguageManager.TryAndGetString(tileData.region);
        title.text = string.Format(format, zone, region);

        Faction attacker = combatInstance.GetAttacker();
        Faction defender = combatInstance.GetDefender();
        // The percentage shown is the share of points the attacker needs to win.
        int winPercentage = combatInstance.GetFactionWinPercentage(attacker);

        format = LanguageManager.TryAndGetLocString("battlegrounds.battleDialog.versus", "{0} need {1}% of the points to win the Battle.");
        description.text = string.Format(format, LanguageManager.GetFactionString(attacker), winPercentage);
        
        UpdateRemainingTimeLabel();

        if (matchCostLabel != null)
        {
            // Only the first entry of the match cost list is shown.
            matchCostLabel.text = Singleton<Tweakables>.Instance.GetPvPMatchCost(PlayerDataManager.Instance.GetActiveRealm(), BattleTrigger.BattleGrounds)[0].cost.ToString();
        }

        activeArea.faction1Label.text = LanguageManager.GetFactionString(attacker);
        activeArea.faction2Label.text = LanguageManager.GetFactionString(defender);

        activeArea.faction1Value.text = combatInstance.GetFactionStandingsFor(attacker).Points.ToString();
        activeArea.faction2Value.text = combatInstance.GetFactionStandingsFor(defender).Points.ToString();
    }

    /// <summary>
    /// Hides every stat line so that only the lines UpdateStats turns back on stay visible.
    /// </summary>
    private void ResetStats()
    {
        line1.SetActive(false);
        line2.SetActive(false);
        line3.SetActive(false);
        conqBonus.SetActive(false);
    }
    
    private void UpdateStats()
    {
        ResetStats();
        
        Faction owner = combatInstance.TileInstance.owner;
        string ownerName = LanguageManager.GetFactionString(owner);
        
        Faction playerFaction = PlayerDataManager.Instance.GetAccount().bgFaction;
        string playerFactionName = LanguageManager.GetFactionString(playerFaction);
        
        // The occupier line is always shown; the other lines appear only when their condition
        // holds.
        line1Label.text = LanguageManager.TryAndGetLocString("battlegrounds.occupiedBy.label");
        line1Value.text = ownerName;
        line1.SetActive(true);

        string format = LanguageManager.TryAndGetLocString("battlegrounds.homeBonus.label", "{0} Home Tile Bonus:");
        line2Label.text = string.Format(format, LanguageManager.GetFactionString(tileData.owner));
        // The home bonus applies only when the tile is a faction's home tile and is held by that
        // same faction.
        if ((tileData.IsSpecial(BattlegroundsSpecialTile.DWARF_HOME) && tileData.owner == Faction.DWARVES) ||
            (tileData.IsSpecial(BattlegroundsSpecialTile.HUMAN_HOME) && tileData.owner == Faction.HUMANS) ||
            (tileData.IsSpecial(BattlegroundsSpecialTile.TEGU_HOME) && tileData.owner == Faction.TEGU))
        {
            // The occupier modifier is shown without its sign, so a modifier of -10 reads as 10%.
            line2Value.text = string.Format("{0}%", Mathf.Abs(Singleton<BattlegroundsRules>.Instance.GetSpecialRule(tileData.special).occupierMods[tileData.owner]));
            line2.SetActive(true);
        }

        line3Label.text = string.Format(LanguageManager.TryAndGetLocString("battlegrounds.adjacentBonus.label"), playerFactionName);
        // Counts neighbouring tiles held by the player's faction; with 2 such tiles and an
        // adjacent modifier of 5 the line reads 2 x 5%.
        int friendlyTiles = Singleton<AxialHexGrid>.Instance.GetTileNeighbours(tileData.hexGridPos).FindAll((BattlegroundsTileInstance t) => t.owner == playerFaction).Count;
        if (friendlyTiles > 0)
        {
            line3Value.text = friendlyTiles.ToString() + " x " + Singleton<BattlegroundsRules>.Instance.GeneralRules.AdjacentTileSupportMod + "%";
            line3.SetActive(true);
        }
        
        if (tileData.ConquerorBonusExpiry > System.TimeSpan.Zero)
        {
            conqBonus.SetActive(true);
            conqBonusLabel.text = string.Format(LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.conqBonusTimeleft.label"), LanguageManager.GetFactionString(tileData.owner));
            
            // Truncated to whole seconds, so an expiry of 90.7 seconds is shown as 90 seconds.
            int totalSeconds = (int)tileData.ConquerorBonusExpiry.TotalSeconds;
            conqBonusTime.text = TimeUtils.TimeDurationToString(Mathf.Clamp(totalSeconds, 0, totalSeconds), " ");
        }
        
        // Lines were shown or hidden above, so the table is flagged to lay itself out again.
        statTable.repositionNow = true;
    }
    
    private void UpdateBars()
    {
        // The bar is built once, on the first update, and reused when SetData runs again.
        if (battlegroundBar == null)
        {
            battlegroundBar = GUIBattlegroundBar.Create(GUIBattlegroundBar.BattlegroundBarSize.LARGE);
            battlegroundBar.transform.parent = battleBarContainer.transform;
            battlegroundBar.transform.LocalPRSReset();
            // A large bordered bar with portraits and a timer, and no victory points.
            battlegroundBar.Style = GUIBattlegroundBar.BattlegroundBarStyle.BORDER;
            battlegroundBar.ShowPortraits = true;
            battlegroundBar.ShowTimer = true;
            battlegroundBar.ShowVictoryPoints = false;
        }
        
        battlegroundBar.UpdateBars(combatInstance);
    }
    
    private void UpdateRemainingTimeLabel()
    {
        // Reads the countdown from the combat and pushes it to the bar when the bar exists; the
        // timer loop calls this every second.
        remainingSeconds = combatInstance.GetSecondsLeftToBattle();
        
        if (battlegroundBar != null)
        {
            battlegroundBar.SetTimer(remainingSeconds);
        }
    }

    private IEnumerator UpdateRemainingTime()
    {
        // The loop keeps going through zero and stops only once the combat reports -1 or less. It
        // then pushes that last value to the bar and hides the world map's battle button.
        while (remainingSeconds > -1)
        {
            yield return updateReaminingTimeWait;
            UpdateRemainingTimeLabel();
        }
        
        battlegroundBar.SetTimer(remainingSeconds);
        Singleton<AxialHexGrid>.Instance.ShowBattleButton = false;
    }
    
    private void DataUpdated(object sender, BattlegroundsDataUpdateEventArgs e)
    {
        // Points and voting updates are ignored. Any other update fetches the combat again by id
        // and rebuilds the dialog only if the combat is still on the same tile.
        if (e.type != BattlegroundsDataUpdateEventArgs.UpdateType.Points
            && e.type != BattlegroundsDataUpdateEventArgs.UpdateType.Voting)
        {
            BattlegroundsCombatData updatedCombat = PlayerDataManager.Instance.battlegrounds.GetCombatByInstanceId(combatInstance.ID);
            if (updatedCombat != null && updatedCombat.Tile == tileData.id)
            {
                Cleanup();
                SetData(updatedCombat, tileData);
            }
        }
    }
    
    private void OnDestroy()
    {
        // The timer coroutine lives on the manager and the dispatcher holds DataUpdated, so both
        // are released when this object is destroyed.
        Cleanup();
    }
    
    private void Cleanup()
    {
        Dispatcher.Unsubscribe<BattlegroundsDataUpdateEventArgs>(DataUpdated);
        
        if (remainingTimeCR != null)
        {
            remainingTimeCR.Cancel();
            remainingTimeCR = null;
        }
    }

    public void CancelClicked()
    {
        Cleanup();
        
        // Closes whatever panel the world map HUD has open and hides the battle button on the hex
        // grid.
        WorldMapHUDManager world = Manager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
        world.CloseCurrentPanel();

        Singleton<AxialHexGrid>.Instance.ShowBattleButton = false;
    }

    public float delayBeforeShowLoadingDialog = 2f;
    private bool isFightButtonProcessing = false;

    public void FightClicked(bool doublePoints = false)
    {
        // The flag is set at the start of FightOnTile and cleared when it finishes or gives up, so
        // repeated clicks while a fight is being set up start nothing new.
        if (!isFightButtonProcessing)
        {
            Manager.StartCoroutine<bool>(FightOnTile(doublePoints));
        }
    }
    
    public bool IsFightButtonProcessing
    {
        get { return isFightButtonProcessing; }
        set { isFightButtonProcessing = value; }
    }
    
    private WaitForSeconds fightDoubleCostWait = new WaitForSeconds(0.8f);

    private IEnumerator FightOnTile(bool doublePoints = false)
    {
        IsFightButtonProcessing = true;
        
        // The boost is paid in crystals on top of the match cost. Only the balance is checked
        // here; after a successful request the crystal balance is taken from the server response.
        if (doublePoints)
        {
            ResourceController resourceController = Singleton<BaseBuildingManager>.Instance.resources;
            int amount = Singleton<BattlegroundsRules>.Instance.GeneralRules.BattleBoostCrystalCost;
            
            if (resourceController.GetAvailableResource(ResourceCurrency.CRYSTAL) < amount)
            {
                Coroutine<PopUpDialogBox.Button> result;

                // When the currency shop is already open the player only gets a notice; otherwise
                // they are asked whether to open the shop.
                if (Manager.GetPanelState(RealmViewHUDManager.Panels.Shop_Currency) == RealmViewHUDManager.PanelState.Visible)
                {
                    result = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(
                        Singleton<DialogManager>.Instance.WaitForDialog(
                            "popup.construction.needMoreCrystal",
                            "popup.construction.needMoreCrystal",
                            "popup.ok", true));
                }
                else
                {
                    result = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(
                        Singleton<DialogManager>.Instance.WaitForDialog(
                            "popup.construction.needMoreCrystal",
                            "popup.construction.openShop",
                            "popup.yes",
                            "popup.no", true));
                }

                yield return result.coroutine;

                // Button1 opens the currency shop and waits for it; a false result from the shop
                // closes this dialog.
                if (result.Value == PopUpDialogBox.Button.Button1)
                {
                    Coroutine<bool> panelResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(Manager.ShowPanelWaitForResult(RealmViewHUDManager.Panels.Shop_Currency, true));
                    yield return panelResult.coroutine;
                    
                    if (!panelResult.Value)
                    {
                        IsFightButtonProcessing = false;
                        CancelClicked();
                        
                        yield return false;
                    }
                }
                else
                {
                    Debug.LogError("Purchase rejected :(");
                    IsFightButtonProcessing = false;
                    CancelClicked();
                    
                    yield return false;
                }
            }
        }
        
        // With no available units there is nothing to fight with, so a notice is shown and the
        // dialog closes.
        IList<UnitInstance> available = PlayerDataManager.Instance.GetActiveRealm().UnitManager.GetAllAvailablePlayerUnits();
        if (available.Count <= 0)
        {
            Coroutine<PopUpDialogBox.Button> dialog = Manager.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(
                "questSelectionHUD.NoUnits.Title",
                "questSelectionHUD.NoUnits.Message",
                "popup.ok", true));

            yield return dialog.coroutine;
            IsFightButtonProcessing = false;
            CancelClicked();
        }
        else
        {
            GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
        
            // An active shield on the player's realm has to be dropped before attacking. Declining
            // or cancelling closes the dialog; accepting sets the expiry to DateTime.MinValue and
            // marks the realm dirty at high priority.
            if (realm.data.shieldExpiry > System.DateTime.UtcNow)
            {
                var removeprotectiondialogue = Manager.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog("disableSummonGateDialog.title", "disableSummonGateDialog.body", "disableSummonGateDialog.yes", "disableSummonGateDialog.no", true));
                yield return removeprotectiondialogue.coroutine;
                if (removeprotectiondialogue.Value == PopUpDialogBox.Button.Button2 || removeprotectiondialogue.Value == PopUpDialogBox.Button.Cancel)
                {
                    IsFightButtonProcessing = false;
                    CancelClicked();

                    yield return false;
                }
                else
                {
                    realm.data.shieldExpiry = System.DateTime.MinValue;
                    realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);
                }
            }
            
            IList<ResourceCost> cost = Singleton<Tweakables>.Instance.GetPvPMatchCost(realm, BattleTrigger.BattleGrounds);
            CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.BGBattle);
            // The match cost is spent through the resource controller before the request is sent;
            // a failed spend closes the dialog.
            Coroutine<bool> result = Manager.StartCoroutine<bool>(Singleton<BaseBuildingManager>.Instance.resources.TrySpendResources(cost, reason, false));
            yield return result.coroutine;
            bool canAttack = result.Value;

            if (!canAttack)
            {
                Debug.LogWarning("Insufficient gold and crystals to pay for a Battlegrounds battle");
                IsFightButtonProcessing = false;
                CancelClicked();
                
                yield return false;
            }
            
            Faction playerFaction = PlayerDataManager.Instance.GetAccount().bgFaction;
            // The target is whichever of the two combat factions is not the player's. With
            // factions HUMANS and DWARVES and the player on HUMANS, the target is DWARVES; if the
            // player is in neither slot, Factions[0] is chosen.
            Faction targetFaction = (combatInstance.Factions[0] == playerFaction) ? combatInstance.Factions[1] : combatInstance.Factions[0];

            float startedTime = Time.time;
            bool showingProgDialog = false;
            // The request is disposed when the using block ends.
            using (BattlegroundsAttackRequest report = new BattlegroundsAttackRequest(combatInstance, targetFaction, PlayerDataManager.Instance.GetAccount().bgDifficulty, doublePoints))
            {
                report.SendToServer();
                // Polled once per frame. After delayBeforeShowLoadingDialog seconds (2 by default)
                // a loading dialog is shown, only once, and hidden again when the request
                // completes.
                while (!report.IsComplete)
                {
                    if (!showingProgDialog && Time.time >= startedTime + delayBeforeShowLoadingDialog)
                    {
                        Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("errdialog.manageRealms.inprogress.title"), Localization.Get("loadscreen.msg.loading"));
                        showingProgDialog = true;
                    }
                    yield return null;
                }
                
                if (report.response == null || !report.response.success)
                {
                    // An invalid battle closes the dialog, and a crystal shortfall closes it only
                    // if a boost was requested. Every failure also logs the error, hides the
                    // loading dialog and re-enables the fight button.
                    if (report.error.errorCode == (int)GarleVel.Web.Api.ApiInfo.ApiErrors.BATTLEGROUNDS_INVALID_BATTLE)
                    {
                        Debug.LogWarning("Combat instance no longer valid");
                        IsFightButtonProcessing = false;
                        CancelClicked();
                    }
                    else if (report.error.errorCode == (int)GarleVel.Web.Api.ApiInfo.ApiErrors.BATTLEGROUNDS_INSUFFICIENT_CRYSTAL_BOOST)
                    {
                        if (doublePoints)
                        {
                            Debug.LogWarning("Insufficient crystals to pay for a BattleBoost");
                            IsFightButtonProcessing = false;
                            CancelClicked();
                        }
                    }
                    
                    Debug.LogError("Start combat failed: " + report.GetErrorMessage());
                    if (showingProgDialog)
                    {
                        Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
                    }
                    IsFightButtonProcessing = false;
                    yield return false;
                }
                else
                {
                    if (canAttack)
                    {
                        if (showingProgDialog)
                        {
                            Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
                        }
                        
                        if (doublePoints)
                        {
                            int amount = Singleton<BattlegroundsRules>.Instance.GeneralRules.BattleBoostCrystalCost;
                            PlayerAccount player = PlayerDataManager.Instance.GetAccount();
                            // The crystal.spent stat is created on the first boost and added to
                            // afterwards; 20 already spent plus a cost of 10 becomes 30.
                            if (player.stats.ContainsKey("crystal.spent"))
                            {
                                player.stats["crystal.spent"] = player.stats.GetInt("crystal.spent") + amount;
                            }
                            else
                            {
                                player.stats["crystal.spent"] = amount;
                            }
                            CurrencySpend reason2 = new CurrencySpend(CurrencySpend.Reason.BGBattleBoost);
                            player.UpdateCrystalBalance(report.response.balance, reason2);
                            Dispatcher.FireEvent<AdHocCrystalSpendEvent>(this, new AdHocCrystalSpendEvent(amount, reason2));

                            // Records in player prefs that a boosted battle has been fought.
                            PlayerPrefs.SetInt("bg.doublepoints_set", 1);
                            PlayerPrefs.Save();

                            WorldMapHUDManager worldHUD = Manager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
                            // The x2 bubble animation and sound play only while the hex grid
                            // exists and the attack button has a bubble, and are followed by a 0.8
                            // second pause before the scene change.
                            if (Singleton<AxialHexGrid>.Exists() && worldHUD.attackButton.x2Bubble != null)
                            {
                                TweenScale tween = worldHUD.attackButton.x2Bubble.GetComponent<TweenScale>();
                                if (tween != null)
                                {
                                    tween.PlayForward();
                                }
                                SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp");
                                yield return fightDoubleCostWait;
                            }
                        }
                        
                        Singleton<AxialHexGrid>.Instance.ShowBattleButton = false;
                        
                        RealmInstance ri = report.response.opposingRealm;
                        GarleVel.Realm.Realm targetRealm = new GarleVel.Realm.Realm();

                        // A real player's realm is used as sent. Other realms are remapped to the
                        // target faction, and for orcs the template is chosen from the tile's
                        // terrain. Either way originalRealmId keeps the id the server sent.
                        if (ri.realmType == RealmInstance.RealmType.REAL_PLAYER)
                        {
                            ri.originalRealmId = ri.id;
                            targetRealm.initialize(ri);
                        }
                        else
                        {
                            RealmInstance riAsTarget = ri.MapToNewFactionForBattlegrounds(targetFaction);

                            if (targetFaction == Faction.ORCS)
                            {
                                riAsTarget.templateId = BattlegroundsHelper.GetRealmTemplateIdForTileType(tileData.terrain, targetFaction);
                            }

                            riAsTarget.originalRealmId = ri.id;
                            targetRealm.initialize(riAsTarget);
                        }

                        // The quest map is hidden, and this dialog's timer and subscription are
                        // released, before moving to the battle scene.
                        Singleton<QuestMap>.Instance.gameObject.SetActive(false);
                        Cleanup();
                        IsFightButtonProcessing = false;
                        SceneManager.Instance.TransitionToBattle(targetRealm, BattleTrigger.BattleGrounds, combatInstance);
                    }
                }
            }
        }
    }
}
