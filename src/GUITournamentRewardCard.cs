/*
 * Shows one realm reward on a flippable card and lets the player claim it; the reward comes either
 * from a weekly tournament or from a battlegrounds event, depending on its source. Setup clears
 * the card, stores the reward, and then fills in the labels, reward icons, timestamp and stats,
 * all read from that stored reward's attrs. Whether the reward is a BG_EVENT decides which title,
 * stats block and header sprites are shown. ClaimReward disables the button and starts a coroutine
 * that sends a claim request and waits for it. On success it applies the returned crystal balance
 * and inventory plus the gold and ironite, marks the reward claimed, and fires events; on failure
 * it re-enables the button and shows an error dialog.
 */
using UnityEngine;
using System;
using System.Collections;
using GarleVel.Utils;

public class GUITournamentRewardCard : FlippableCard {

    public ELNERO_UILabel placementLabel;
    public UITable rewardTable;
    public GameObject goldGo;
    public GameObject ironiteGo;
    public GameObject crystalGo;
    public GameObject buildingGo;
    public UIBuildingSprite buildingSprite;
    public ELNERO_UILabel buildingLabel;
    public ELNERO_UILabel buildingLevelLabel;
    public GameObject bigCrystalGo;
    public GameObject bigBuildingGo;
    public ELNERO_UILabel bigBuildingLabel;
    public UIBuildingSprite bigBuildingSprite;
    public ELNERO_UILabel bigBuildingLevelLabel;
    
    public ELNERO_UILabel goldLabel;
    public ELNERO_UILabel ironiteLabel;
    public ELNERO_UILabel crystalLabel;
    public ELNERO_UILabel bigCrystalLabel;
    public ELNERO_UILabel timestamp;
    public ELNERO_UIButton collectButton;
    public ELNERO_UILabel collectButtonLabel;

    public ELNERO_UILabel battlesLabel;
    public ELNERO_UILabel winsLabel;
    public ELNERO_UILabel lossesLabel;
    public ELNERO_UILabel totalTrophiesLabel;
    public ELNERO_UILabel trophiesWonLabel;
    public ELNERO_UILabel trophiesLostLabel;

    public ELNERO_UILabel vpPointsLabel;

    public GameObject tournamentOnlyGO;
    public GameObject BGEventOnlyGO;

    public ELNERO_UILabel titleLabel;
    public ELNERO_UILabel subtitleLabel;

    public UISprite tournamentsSprite;
    public UISprite BGSprite;
    public UISprite orcSprite;
    public UISprite goblinSprite;


    /// <summary>
    /// Set by Setup and cleared by Reset; every property and Setup helper below reads it, so they
    /// are only valid after Setup has stored a reward.
    /// </summary>
    private GameData.PlayerRealmReward reward;
    
    public bool IsForBGEvent {
        get {
            return reward.source == GameData.RewardSource.BG_EVENT;
        }
    }

    public GameData.BattlegroundsEventType BGEventType {
        get {
            // Falls back to NONE when the attrs carry no "event.type", which leads to no creature
            // sprite and an empty title.
            return reward.attrs.getEnum("event.type", GameData.BattlegroundsEventType.NONE);
        }
    }

    /// <summary>
    /// Reset runs first because SetupTimestamp only ever disables the collect button, for claimed
    /// rewards. Without it, a card reused after a claimed reward would keep a disabled button and
    /// the "claimed" label.
    /// </summary>
    public void Setup(GameData.PlayerRealmReward reward) {
        Reset();
        this.reward = reward;
        SetupLabels ();
        SetupRewards();
        SetupTimestamp();
        SetupStats();

        if (IsForBGEvent) {
            SetupBGEventSprites();
        } else {
            RemoveBGEventSprites();
        }
    }

    private void SetupBGEventSprites() {

        // Only one of the orc and goblin sprites is shown, and neither for any other event type.
        // The battlegrounds header replaces the tournament one in every case.
        if (BGEventType == GameData.BattlegroundsEventType.ORC_INVASION) {
            orcSprite.gameObject.SetActive(true);
            goblinSprite.gameObject.SetActive(false);
        }
        else if (BGEventType == GameData.BattlegroundsEventType.GOBLIN_INSURRECTION) {
            orcSprite.gameObject.SetActive(false);
            goblinSprite.gameObject.SetActive(true);
        }
        else {
            orcSprite.gameObject.SetActive(false);
            goblinSprite.gameObject.SetActive(false);
        }
        
        BGSprite.gameObject.SetActive(true);
        tournamentsSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reverse of SetupBGEventSprites: both creature sprites and the battlegrounds header are
    /// hidden and the tournament header is shown. Reset uses it too, as the default state.
    /// </summary>
    private void RemoveBGEventSprites() {
        orcSprite.gameObject.SetActive(false);
        goblinSprite.gameObject.SetActive(false);
        BGSprite.gameObject.SetActive(false);
        tournamentsSprite.gameObject.SetActive(true);
    }
    
    private void SetupLabels() {
        // A missing "finalRank" gives 0, which is still passed through GetRankString and the
        // "rank.place" format.
        int place = reward.attrs.GetInt("finalRank", 0);
        placementLabel.text = string.Format(Localization.Get("rank.place"), LanguageManager.GetRankString(place));

        if (IsForBGEvent) {
            
            if (BGEventType == GameData.BattlegroundsEventType.ORC_INVASION) {
                titleLabel.text = Localization.Get("battlegrounds.battlegrounds.titleorcs");
            } else if (BGEventType == GameData.BattlegroundsEventType.GOBLIN_INSURRECTION) {
                titleLabel.text = Localization.Get("battlegrounds.battlegrounds.titlegoblins");
            } else {
                titleLabel.text = string.Empty;
            }
            
            subtitleLabel.gameObject.SetActive(true);
            // The localization key is built from the reward type's enum name. A missing "type"
            // attr gives "battlegrounds.events.rewards.subtitle.NONE".
            subtitleLabel.text = Localization.Get(string.Format("battlegrounds.events.rewards.subtitle.{0}", reward.attrs.getEnum("type", GameData.BattlegroundsEventRewardType.NONE)));
        }
        else {
            titleLabel.text = Localization.Get("inbox.reward.weeklyTourny");
            subtitleLabel.gameObject.SetActive(false);
        }
    }
    
    private void SetupRewards() {
        int gold = reward.GetRewardGold();
        int ironite = reward.GetRewardIronite();
        int crystals = reward.GetRewardCrystals();
        GameData.GameReward buildingRewards = reward.GetBuildingReward();

        // Three layouts. With no gold, no ironite and no building, the big crystal view is used,
        // even if crystals is 0. For example, gold 0, ironite 0, crystals 50 and no building shows
        // a big "50". A building-only reward gets the big building view. Anything else uses the
        // table.
        if (gold <= 0 && ironite <= 0 && buildingRewards == null) {
            rewardTable.gameObject.SetActive(false);
            bigBuildingGo.SetActive(false);
            bigCrystalGo.SetActive(true);
            bigCrystalLabel.text = Text.FormatInteger(crystals, " ");
        }
        else if (gold <= 0 && ironite <= 0 && crystals <= 0 && buildingRewards != null) {
            rewardTable.gameObject.SetActive(false);
            bigCrystalGo.SetActive(false);
            bigBuildingGo.SetActive(true);
            // If the template lookup returns null, the big building object is still shown, but its
            // sprite and label are left as they were.
            GameData.BuildingTemplate building = ResourceManager.Instance.TemplateDatabase.LookupBuilding(buildingRewards.tid);
            if (building != null) {
                bigBuildingSprite.SetSprite(building, buildingRewards.lvl);
                // A quantity above one prefixes a count, so qty 3 gives "3x " followed by the item
                // name.
                if (buildingRewards.qty > 1) {
                    bigBuildingLabel.text = string.Format("{0}x {1}", buildingRewards.qty, building.ItemName);
                }
                else {
                    bigBuildingLabel.text = building.ItemName;
                }
            }
        }
        else {
            rewardTable.gameObject.SetActive(true);
            goldLabel.text = Text.FormatInteger(gold, " ");
            ironiteLabel.text = Text.FormatInteger(ironite, " ");
            crystalLabel.text = Text.FormatInteger(crystals, " ");
            // Each table row shows only for a positive amount. For gold 100, ironite 0 and
            // crystals 20, the gold and crystal rows show and the ironite row is hidden.
            goldGo.SetActive(gold > 0);
            ironiteGo.SetActive(ironite > 0);
            crystalGo.SetActive(crystals > 0);
            bigCrystalGo.SetActive(false);
            bigBuildingGo.SetActive(false);
            buildingGo.SetActive(buildingRewards != null);
            if (buildingRewards != null) {
                GameData.BuildingTemplate building = ResourceManager.Instance.TemplateDatabase.LookupBuilding(buildingRewards.tid);
                if (building != null) {
                    buildingSprite.SetSprite(building, buildingRewards.lvl);
                    if (buildingRewards.qty > 1) {
                        buildingLabel.text = string.Format("{0}x {1}", buildingRewards.qty, building.ItemName);
                    }
                    else {
                        buildingLabel.text = building.ItemName;
                    }
                }
            }
        }

        // Runs in all three branches so the table lays itself out again after rows are toggled.
        rewardTable.Reposition();
    }

    private void SetupTimestamp() {
        // Age is measured against the server clock and truncated to whole seconds before
        // formatting into the "time.when" text.
        TimeSpan span = ServerTime.ServerNow - reward.time;
        int elapsed = (int)span.TotalSeconds;
        string message = TimeUtils.TimeDurationToString(elapsed, " ");
        message = string.Format(Localization.Get("time.when"), message);
        timestamp.text = message;

        // Already-claimed rewards get the claimed label and a disabled button. Unclaimed ones keep
        // the state Reset gave them.
        if (reward.HasBeenClaimed()) {
            collectButtonLabel.text = Localization.Get("battlegrounds.battleHistory.rewardClaimed");
            collectButton.isEnabled = false;
        }
    }

    private void SetupStats()
    {
        
        if (IsForBGEvent) {
            // Battlegrounds rewards store results under "wins" and "losses". Battles is their sum,
            // so 3 wins and 2 losses show 5.
            int numWins = reward.attrs.GetInt("wins", 0);
            int numLosses = reward.attrs.GetInt("losses", 0);

            winsLabel.text = numWins.ToString();
            lossesLabel.text = numLosses.ToString();
            battlesLabel.text = (numWins + numLosses).ToString();

            tournamentOnlyGO.SetActive(false);
            BGEventOnlyGO.SetActive(true);

            vpPointsLabel.text = reward.attrs.GetInt("vp", 0).ToString();
        }
        else {
            // Tournament rewards use the short keys "w" and "l" instead, with the same sum for
            // battles.
            int numWins = reward.attrs.GetInt("w", 0);
            int numLosses = reward.attrs.GetInt("l", 0);
            winsLabel.text = numWins.ToString();
            lossesLabel.text = numLosses.ToString();
            battlesLabel.text = (numWins + numLosses).ToString();
            
            tournamentOnlyGO.SetActive(true);
            BGEventOnlyGO.SetActive(false);

            // Trophy keys are "tw" and "tl", and the total shown is "finalScore". Any missing key
            // shows 0.
            trophiesWonLabel.text = reward.attrs.GetInt("tw", 0).ToString();
            trophiesLostLabel.text = reward.attrs.GetInt("tl", 0).ToString();
            totalTrophiesLabel.text = reward.attrs.GetInt("finalScore", 0).ToString();
        }
    }
    
    /// <summary>
    /// Restores the unclaimed button state and the tournament header, and drops the stored reward.
    /// </summary>
    public void Reset() {

        reward = null;

        collectButton.isEnabled = true;
        collectButtonLabel.text = Localization.Get("battlegrounds.battleHistory.collect");
        
        RemoveBGEventSprites();
    }
    
    /// <summary>
    /// Fetches a pooled or instantiated card object by name from ObjectManager and returns its
    /// component. Failures are only logged.
    /// </summary>
    public static GUITournamentRewardCard Create() {
        GameObject cardGo = ObjectManager.Instance.GetObject("GUITournamentRewardCard");
        if (cardGo == null) {
            Debug.LogError("Error creating GUITournamentRewardCard: Prefab not found in ObjectManager");
        }

        var comp = cardGo.GetComponent<GUITournamentRewardCard>();
        if (comp == null) {
            Debug.LogError("GUITournamentRewardCard script not found on prefab");
        }

        return comp;
    }

    /// <summary>
    /// The button is disabled before the coroutine starts so a second tap cannot send another claim
    /// while the request is pending.
    /// </summary>
    public void ClaimReward() {
        collectButton.isEnabled = false;
        StartCoroutine(DoClaimReward());
    }

    private IEnumerator DoClaimReward() {

        // The blocking in-progress dialog stays up until the request completes.
        ErrorSystemManager.Instance.ShowInProgressDialog(Localization.Get("errdialog.achieve.inprogress.title"), Localization.Get("errdialog.achieve.inprogress.msg"), false);

        // The request names the active realm and this reward. The using block disposes it when the
        // coroutine leaves, on either branch.
        using (ClaimRewardRequest r = new ClaimRewardRequest(PlayerDataManager.Instance.GetActiveRealm().id, reward.id)) {
            r.SendToServer();
            while (!r.IsComplete) yield return null;

            ErrorSystemManager.Instance.HideInProgressDialog();

            // Success needs both a response object and its success flag.
            bool success = r.response != null && r.response.success;
            if (success) {
                var spend = new CurrencySpend(CurrencySpend.Reason.ClaimTournamentReward);
                // The crystal balance is replaced with the server's value rather than adding the
                // reward's crystals locally.
                PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(r.response.balance, spend);

                // Update inventory (if there is some)
                var realm = PlayerDataManager.Instance.GetActiveRealm();
                // Inventory is reloaded only when a realm exists and the response carries at least
                // one entry.
                if (realm != null && r.response.inventory.Count > 0) {
                    debug("Load Realm inventory data");
                    realm.InventoryManager.LoadInventory(r.response.inventory);
                }

                // Gold and ironite come from the reward's own amounts, since the response only
                // supplies the crystal balance and inventory.
                realm.data.AddResource(GameData.ResourceCurrency.GOLD, reward.GetRewardGold(), spend);
                realm.data.AddResource(GameData.ResourceCurrency.IRONITE, reward.GetRewardIronite(), spend);

                // The claimed status is written both on this reward object and in
                // PlayerDataManager's record for the same reward id.
                reward.sts = GameData.RewardStatus.CLAIMED;
                PlayerDataManager.Instance.UpdateRealmRewardStatus(reward.id, reward.sts);
                SoundManager.PlaySoundAndForget("RV_Resource_Collection_Crystal");
                // The realm is flagged changed with high priority, and inbox and reward-claimed
                // listeners are notified.
                realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);

                Dispatcher.FireEvent(this, ReadInboxMessagesEventArgs.Default);
                Dispatcher.FireEvent(this, new RewardClaimedEventArgs(reward));
            }
            else {
                // The button is re-enabled on failure so the player can try the claim again.
                collectButton.isEnabled = true;
                Debug.LogError("Could not claim reward: " + r.GetErrorMessage());
                Coroutine<bool> userActionResult = this.StartCoroutine<bool>(ErrorSystemManager.Instance.ShowAcknowledgementDialog(
                    LanguageManager.TryAndGetLocString("errdialog.achieve.error.title"),
                    LanguageManager.TryAndGetLocString("errdialog.achieve.error.msg"),
                    LanguageManager.TryAndGetLocString("errdialog.achieve.error.button"),
                    true
                    ));

                // The coroutine does not finish until the player acknowledges the error dialog.
                yield return userActionResult.coroutine;
            }
        }
    }

}
