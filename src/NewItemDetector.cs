/*
 * Keeps a count badge on a UI element current by adding up pending items from the enabled sources:
 * buildings still buyable in tracked shops, new inbox entries, unclaimed achievements,
 * battleground battles and messages, and inventory items. Start finds or clones a NewItemIndicator
 * and subscribes to the dispatcher events of each enabled source. Every handler only sets
 * updateRequired, and the next Update recounts all enabled sources at once and shows the badge
 * when the total is above zero. The shop count also decides whether the badge bounces; Update
 * starts and stops the IndicatorBouncer coroutine for that. OnDestroy unsubscribes the handlers
 * that Start registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameData;

// This is a rather tricky implementation.  Not all actions are symmetrical, so you can't just watch, for example,
// inbox messages being added and removed.  Some events only tell you that a list was added but don't tell you what and how many items were
// added and removed.  So instead, rather than tracking the individual items we instead are just using the event as a cue to go check
// how many things there are in total (of the kind being tracked) and set the indicator based on that total.


public class NewItemDetector : ELNERO_MonoBehaviour
{
    // ======================================================================

    public enum BGMessageType
    {
        /// <summary>
        /// BATTLE counts battle history entries and MESSAGE counts battleground inbox messages, as
        /// CountBattlegroundsMessages reads them.
        /// </summary>
        BATTLE,
        MESSAGE,
    }

    // ======================================================================

    public enum InboxMessageType
    {
        /// <summary>
        /// Inbox sources CountInboxMessages can add: MSG system messages, ATT and DEF battle
        /// reports split by direction, REWARD realm rewards and PLAYER player messages.
        /// </summary>
        MSG,
        ATT,
        DEF,
        REWARD,
        PLAYER
    }

    // ======================================================================

    public List<Shop> shopTypes;
    /// <summary>
    /// A source is counted only when its list is non-null and non-empty, as the Should properties
    /// below test; shopTypes works the same way for shop items.
    /// </summary>
    public List<InboxMessageType> inboxMessageTypes;
    public List<BGMessageType> battlegroundsMessageTypes;

    /// <summary>
    /// Start and OnDestroy both test these properties and flags, so changing the lists or flags
    /// between the two calls leaves subscriptions unbalanced.
    /// </summary>
    public bool ShouldCountShopItems { get { return shopTypes != null && shopTypes.Count > 0; } }
    public bool ShouldCountInboxMessages { get { return inboxMessageTypes != null && inboxMessageTypes.Count > 0; } }
    public bool ShouldCountBGMessages { get { return battlegroundsMessageTypes != null && battlegroundsMessageTypes.Count > 0; } }
    /// <summary>
    /// Achievements and inventory have no type filter, so plain flags switch them on.
    /// </summary>
    public bool ShouldCountAchievements;
    public bool ShouldCountInventoryItems;

    // ======================================================================

    public UIWidget aboveMe;
    /// <summary>
    /// Filled by Update from the active realm when it is empty. Once set it is kept, so the inbox
    /// and battleground counts stay tied to that realm, while the shop and inventory counts always
    /// read the active realm.
    /// </summary>
    [HideInInspector]
    public string realmId;

    /// <summary>
    /// Dirty flag. It starts true so the first Update counts, every event handler sets it, and
    /// Update clears it when it recounts, so several events in one frame cause a single recount.
    /// </summary>
    private bool updateRequired = true;

    /// <summary>
    /// Either a NewItemIndicator on this object or a clone of the parent HUD's prototype made in
    /// Start; while it is null, Update does nothing.
    /// </summary>
    private NewItemIndicator indicator;
    /// <summary>
    /// Set only by CountShopItems: true when a pending fulfillment for this realm holds items for a
    /// tracked shop.
    /// </summary>
    private bool shouldBounce;
    /// <summary>
    /// Handle of the running IndicatorBouncer, or null when not bouncing. Update, OnDisable and the
    /// coroutine's own exit clear it.
    /// </summary>
    private IEnumerator bouncer;
    private WaitForSeconds waitForPauseSecs;

    /// <summary>
    /// Scratch lists that are cleared and refilled on each inbox count with the realm's battle
    /// messages, split into attacks and defences.
    /// </summary>
    public ELNERO_List<BattleInboxMessage> offenseBattleMessages = new ELNERO_List<BattleInboxMessage>();
    public ELNERO_List<BattleInboxMessage> defenseBattleMessages = new ELNERO_List<BattleInboxMessage>();

    // ======================================================================

    private void OnDisable()
    {
        // Stopping the bounce here and clearing the handle lets the next Update, after the forced
        // recount, start a fresh bounce if it is still wanted.
        if ( bouncer != null )
        {
            StopCoroutine( bouncer );
            bouncer = null;
            updateRequired = true;  // Setting our position back to zero so this may change the count-> bubble visibility 
        }
    }

    // ======================================================================

    private void Start()
    {
        // Built once from the tweakable pause, so every bounce cycle reuses the same yield
        // instruction.
        waitForPauseSecs = new WaitForSeconds( Singleton<Tweakables>.Instance.UI.newItemBouncePauseSecs );

        // Prefer an indicator already on this object; only without one is a clone made from the
        // HUD.
        indicator = GetComponent<NewItemIndicator>();

        if ( indicator == null )
        {
            RealmViewHUDManager[] parentHuds = gameObject.GetComponentsInParents<RealmViewHUDManager>();

            // A clone is made only when exactly one RealmViewHUDManager is found among the parents
            // and it has a prototype; otherwise indicator stays null and this detector never
            // updates.
            if ( parentHuds != null && parentHuds.Length == 1 && parentHuds[0].newItemIndicatorPrototype != null )
            {
                GameObject indicatorInstance = Instantiate( parentHuds[0].newItemIndicatorPrototype.gameObject ) as GameObject;
                indicator = indicatorInstance.GetComponent<NewItemIndicator>();
                // The clone starts hidden, is parented to this object and has its local transform
                // reset with LocalPRSReset; Update shows it once the count is above zero.
                indicator.gameObject.SetActive( false );
                indicator.transform.parent = transform;
                indicator.transform.LocalPRSReset();

                if ( aboveMe != null )
                {
                    // Sets the clone's NGUI depth to two above aboveMe, so the badge draws over
                    // that widget.
                    NGUITools.AdjustDepth( indicatorInstance, aboveMe.depth + 2 );
                }
            }
        }

        // Forces a count on the first Update even if no event ever arrives.
        updateRequired = true;

        // Each enabled source subscribes only to the events that can change its count, and
        // OnDestroy removes the same handlers under the same tests.
        if ( ShouldCountShopItems )
        {
            Dispatcher.Subscribe<RealmChangedEventArgs>( RealmChanged );
        }

        if ( ShouldCountInboxMessages )
        {
            Dispatcher.Subscribe<NewInboxMessagesEventArgs>( InboxUpdated );
            Dispatcher.Subscribe<ReadInboxMessagesEventArgs>( InboxRead );
            Dispatcher.Subscribe<RewardClaimedEventArgs>( RewardClaimed );
        }

        if ( ShouldCountAchievements )
        {
            Dispatcher.Subscribe<AchievementChangeEventArg>( AchievementsChanged );
            Dispatcher.Subscribe<AchievementClaimedEventArg>( AchievementClaimed );
        }

        if ( ShouldCountBGMessages )
        {
            Dispatcher.Subscribe<BattlegroundsDataUpdateEventArgs>( BattlegroundsUpdated );
            Dispatcher.Subscribe<ReadBGMessagesEventArgs>( BGMessageRead );
        }

        if ( ShouldCountInventoryItems )
        {
            Dispatcher.Subscribe<InventoryUpdatedEventArgs>( InventoryUpdated );
        }
    }

    // ======================================================================

    private void OnDestroy()
    {
        if ( ShouldCountShopItems )
        {
            Dispatcher.Unsubscribe<RealmChangedEventArgs>( RealmChanged );
        }

        if ( ShouldCountInboxMessages )
        {
            Dispatcher.Unsubscribe<NewInboxMessagesEventArgs>( InboxUpdated );
            Dispatcher.Unsubscribe<ReadInboxMessagesEventArgs>( InboxRead );
            Dispatcher.Unsubscribe<RewardClaimedEventArgs>( RewardClaimed );
        }

        if ( ShouldCountAchievements )
        {
            Dispatcher.Unsubscribe<AchievementChangeEventArg>( AchievementsChanged );
            Dispatcher.Unsubscribe<AchievementClaimedEventArg>( AchievementClaimed );
        }

        if ( ShouldCountBGMessages )
        {
            Dispatcher.Unsubscribe<BattlegroundsDataUpdateEventArgs>( BattlegroundsUpdated );
            Dispatcher.Unsubscribe<ReadBGMessagesEventArgs>( BGMessageRead );
        }

        if ( ShouldCountInventoryItems )
        {
            Dispatcher.Unsubscribe<InventoryUpdatedEventArgs>( InventoryUpdated );
        }
    }

    // ======================================================================

    private void Update()
    {
        // Skipped entirely while there is no indicator, and updateRequired then stays true.
        if ( indicator != null && updateRequired )
        {
            if ( string.IsNullOrEmpty( realmId ) )
            {
                realmId = PlayerDataManager.Instance.GetActiveRealm().id;
            }

            // Cleared before counting, so a handler that fires after this point schedules another
            // pass.
            updateRequired = false;

            // Sum of all enabled sources, e.g. 3 buyable shop items plus 2 new inbox entries gives
            // a badge of 5.
            int indicatorValue = 0;

            if ( ShouldCountShopItems )
            {
                indicatorValue += CountShopItems();
            }

            if ( ShouldCountInboxMessages )
            {
                indicatorValue += CountInboxMessages( realmId );
            }

            if ( ShouldCountAchievements )
            {
                indicatorValue += CountAchievements();
            }

            if ( ShouldCountBGMessages )
            {
                indicatorValue += CountBattlegroundsMessages( realmId );
            }
            
            if ( ShouldCountInventoryItems )
            {
                indicatorValue += CountInventoryItems();
            }

            // The badge is hidden at zero, but its value is still written.
            indicator.gameObject.SetActive( indicatorValue > 0 );
            indicator.Value = indicatorValue;

            // Starts the bounce when CountShopItems asked for it and none is running. Otherwise it
            // stops a running bounce and puts the badge back at rest. shouldBounce stays false
            // when shop items are not counted.
            if ( shouldBounce && bouncer == null )
            {
                bouncer = IndicatorBouncer();
                StartCoroutine( bouncer );
            }
            else if ( ! shouldBounce && bouncer != null )
            {
                StopCoroutine( bouncer );
                bouncer = null;
                indicator.transform.LocalPRSReset();
            }
        }
    }

    // ======================================================================

    private int CountShopItems()
    {
        // Counts the buildings that can still be bought from the tracked shops in the active
        // realm, using each template's build limit.
        int count = 0;
    
        // Reset on each pass; only the fulfillment scan below can set it again.
        shouldBounce = false;

        GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
        Dictionary<BuildingTemplate, RealmInstance.BuildLimit> buildingLimits = realm.data.GetBuildLimits();
        
        foreach ( KeyValuePair<BuildingTemplate, RealmInstance.BuildLimit> bl in buildingLimits )
        {
            BuildingTemplate template = bl.Key;
            RealmInstance.BuildLimit limit = bl.Value;

            // A building counts only when it belongs to a shop, that shop is in shopTypes, and the
            // realm allows at least one.
            bool sell = template.Shop != Shop.NONE && shopTypes.Contains( template.Shop ) && limit.maximum > 0;

            if ( sell )
            {
                // Walls add at most one however many slots remain, e.g. 40 of 100 built adds 1.
                // Other buildings add every remaining slot, e.g. maximum 3 with 1 built adds 2.
                if ( template.HasTag( "wall" ) && limit.built < limit.maximum )
                {
                    count += 1;
                }
                else
                {
                    count += limit.maximum - limit.built;
                }
            }
        }

        // Anything we still can't sell (we're at the maximum) may also count as "new" if it's arrived in a
        // virtual good fulfillment - for example, completing an achievement, getting a new beta key.
        if ( count > 0 )
        {
            // Scanned only when something is still buyable. The outer loop stops at the first
            // fulfillment for this realm that has pending items in a tracked shop, and the inner
            // break ends that fulfillment's item scan.
            IList<VirtualGoodFulfillment> fulfillments = PlayerDataManager.Instance.GetAccount().PendingFulfillments;

            for ( int g = 0; g < fulfillments.Count && !shouldBounce; ++g )
            {
                VirtualGoodFulfillment fulfilles = fulfillments[ g ];

                if ( fulfilles.realmId == realm.id )
                {
                    IList<VirtualGoodTemplate.VirtualGoodFulfillmentItem> fulfillmentItems = fulfilles.GetShopItems();

                    for ( int i = 0; i < fulfillmentItems.Count; ++i )
                    {
                        VirtualGoodTemplate.VirtualGoodFulfillmentItem item = fulfillmentItems[ i ];

                        if ( item.HasPendingItems() && shopTypes.Contains( item.Shop ) )
                        {
                            shouldBounce = true;
                            break;
                        }
                    }
                }
            }
        }

        return count;
    }

    // ======================================================================
    
    // Inbox counts cause the indicator value to increase as and when a message arrives that it's we haven't yet seen, but only decreases
    // (by going back to zero) when the InvboxScreen is shown.  There's one exception; if there are no battle inbox messages then the
    // ATT and DEF indicators switch back off because they have no information to show the player at all.
    
    private int CountInboxMessages( string realmId )
    {
        // Total across the enabled inbox types. Each type compares item times against its own
        // saved last-checked time, stored as a string of UTC ticks in PlayerPrefs.
        int count = 0;

        // Messages that are neither attack nor defence messages are dropped from both lists.
        IList<BattleInboxMessage> battleMessages = PlayerDataManager.Instance.GetInboxBattleMessages( realmId );
        offenseBattleMessages.Clear();
        defenseBattleMessages.Clear();

        for ( int i = 0; i < battleMessages.Count; i++ )
        {
            if ( battleMessages[i].IsAttackMsg() )
            {
                offenseBattleMessages.Add( battleMessages[i] );
            }
            else if( battleMessages[i].IsDefenceMsg() )
            {
                defenseBattleMessages.Add( battleMessages[i] );
            }
        }

        // Fetch the three possible times we might compare against

        DateTime offenseLastChecked = DateTime.MinValue;
        DateTime defenseLastChecked = DateTime.MinValue;
        DateTime messagesLastChecked = DateTime.MinValue;

        // Count the number of new offense battles

        if ( inboxMessageTypes.Contains( InboxMessageType.ATT ) && offenseBattleMessages.Count > 0 )
        {
            // Reads the realm's own key first, then falls back to the global key, then to
            // DateTime.MinValue ticks, so a realm never checked counts every attack.
            string offenseTicksString = PlayerPrefs.GetString( "inbox.offense_last_checked", DateTime.MinValue.ToUniversalTime().Ticks.ToString() );
            string realmOffenseTicksString = PlayerPrefs.GetString( PlayerPrefsKeys.InboxOffenseLastCheckedKey( realmId ), offenseTicksString );

            // TryParse overwrites offenseTicks; when parsing fails, offenseLastChecked stays at
            // DateTime.MinValue and every attack counts.
            long offenseTicks = offenseLastChecked.Ticks;

            if ( long.TryParse( realmOffenseTicksString, out offenseTicks ) )
            {
                offenseLastChecked = new DateTime( offenseTicks, DateTimeKind.Utc );
            }

            for ( int i = 0; i < offenseBattleMessages.Count; i++ )
            {
                // Only times strictly after the saved time count as new; a battle at exactly the
                // saved tick does not.
                if ( offenseBattleMessages[i].battleTime > offenseLastChecked )
                {
                    count += 1;
                }
            }
        }

        // Count the number of new defense battles

        if ( inboxMessageTypes.Contains(InboxMessageType.DEF) && defenseBattleMessages.Count > 0 )
        {
            // Same lookup chain as for attacks, using the defence keys.
            string defenseTicksString = PlayerPrefs.GetString( "inbox.defense_last_checked", DateTime.MinValue.ToUniversalTime().Ticks.ToString() );
            string realmDefenseTicksString = PlayerPrefs.GetString( PlayerPrefsKeys.InboxDefenseLastCheckedKey( realmId ), defenseTicksString );

            long defenseTicks = defenseLastChecked.Ticks;

            if ( long.TryParse( realmDefenseTicksString, out defenseTicks ) )
            {
                defenseLastChecked = new DateTime( defenseTicks, DateTimeKind.Utc );
            }

            for ( int i = 0; i < defenseBattleMessages.Count; i++ )
            {
                if ( defenseBattleMessages[i].battleTime > defenseLastChecked )
                {
                    count += 1;
                }
            }
        }

        // Count the number of new SystemInboxMessages

        if ( inboxMessageTypes.Contains( InboxMessageType.MSG ) )
        {
            // System messages use a single global key rather than a per-realm one.
            string messagesTicksString = PlayerPrefs.GetString( "inbox.messages_last_checked", DateTime.MinValue.ToUniversalTime().Ticks.ToString() );
            long messagesTicks = messagesLastChecked.Ticks;

            if ( long.TryParse( messagesTicksString, out messagesTicks ) )
            {
                messagesLastChecked = new DateTime( messagesTicks, DateTimeKind.Utc );
            }

            IList<SystemInboxMessage> systemInboxMessages = PlayerDataManager.Instance.GetInboxSystemMessages();

            if (systemInboxMessages != null)
            {
                for ( int i = 0; i < systemInboxMessages.Count; i++ )
                {
                    if ( ! systemInboxMessages[i].showNewItemIndicator || ! systemInboxMessages[i].IsVisibleToUser(ServerTime.ServerNow, PlayerDataManager.Instance.GetAccount(), PlayerDataManager.Instance.GetActiveRealm()) )
                    {
                        // Skip messages that aren't set to show the indicator and messages that the user won't be able to see right now
                        continue;
                    }
                    
                    // Uses the message's startTime, not when it arrived, for the comparison.
                    if ( systemInboxMessages[i].startTime > messagesLastChecked )
                    {
                        count += 1;
                    }
                }
            }
        }

        // Count the number of new Player messages

        if ( inboxMessageTypes.Contains( InboxMessageType.PLAYER ) )
        {
            // Player messages have their own global key and count as new when added after that
            // time.
            string messagesTicksString = PlayerPrefs.GetString("inbox.player_msgs_last_checked", DateTime.MinValue.ToUniversalTime().Ticks.ToString());
            long messagesTicks = messagesLastChecked.Ticks;

            if (long.TryParse(messagesTicksString, out messagesTicks))
            {
                messagesLastChecked = new DateTime(messagesTicks, DateTimeKind.Utc);
            }

            IList<PlayerInboxMessage> playerInboxMessages = PlayerDataManager.Instance.GetInboxPlayerMessages();

            if (playerInboxMessages != null)
            {
                for (int i = 0; i < playerInboxMessages.Count; i++)
                {
                    if (playerInboxMessages[i].addTime > messagesLastChecked)
                    {
                        count += 1;
                    }
                }
            }
        }

        // Count the number of not-redeemed-and-new AR rewards
        if (inboxMessageTypes.Contains(InboxMessageType.REWARD))
        {
            // Rewards use a per-realm key with no global fallback.
            string messagesTicksString = PlayerPrefs.GetString(PlayerPrefsKeys.InboxRewardsLastCheckedKey(realmId), DateTime.MinValue.ToUniversalTime().Ticks.ToString());
            long messagesTicks = messagesLastChecked.Ticks;

            if ( long.TryParse( messagesTicksString, out messagesTicks ) )
            {
                messagesLastChecked = new DateTime( messagesTicks, DateTimeKind.Utc );
            }

            var realmRewards = PlayerDataManager.Instance.GetRealmRewards(realmId);

            if (realmRewards != null)
            {
                for (int i = 0; i < realmRewards.Count; ++i)
                {
                    // An unclaimed reward always counts, and a claimed one counts only if it is
                    // newer than the last check; e.g. two unclaimed plus one claimed since the
                    // check adds 3.
                    if (!realmRewards[i].HasBeenClaimed() || realmRewards[i].time > messagesLastChecked)
                    {
                        count += 1;
                    }
                }
            }
        }


        return count;
    }

    // ======================================================================

    private int CountAchievements()
    {
        // Achievements completed but not yet claimed, e.g. 12 completed and 9 claimed gives 3.
        GarleVel.Player.PlayerAccount account = PlayerDataManager.Instance.GetAccount();
        return account.GetCompletedAchievementCount() - account.GetClaimedAchievementCount();
    }

    // ======================================================================

    private int CountBattlegroundsMessages( string realmId )
    {
        int count = 0;

        // Only the realm registered for battlegrounds on the account gets a count; for any other
        // realm the result is 0.
        string bgRealmId = PlayerDataManager.Instance.GetAccount().bgRealmId;

        if ( string.IsNullOrEmpty(bgRealmId) || bgRealmId != realmId )
        {
            // Don't show for realms that aren't registered for the battlegrounds
            return 0;
        }

        // Shared by both sections; the MESSAGE section reloads it from its own key before use.
        DateTime lastChecked = DateTime.MinValue;

        // Count the number of completed but as-yet-unviewed battles

        if ( battlegroundsMessageTypes.Contains( BGMessageType.BATTLE ) )
        {
            string battleTicksString = PlayerPrefs.GetString( "bg.battle_last_checked", DateTime.MinValue.ToUniversalTime().Ticks.ToString() );
            long battleTicks = lastChecked.Ticks;

            if ( long.TryParse( battleTicksString, out battleTicks ) )
            {
                lastChecked = new DateTime( battleTicks, DateTimeKind.Utc );
            }

            ELNERO_List<BattlegroundsBattleHistory> battleHistoryList = PlayerDataManager.Instance.GetBattlegroundsBattleHistory( false );

            if ( battleHistoryList != null )
            {
                for ( int i = 0; i < battleHistoryList.Count; i++ )
                {
                    BattlegroundsPlayerCombatData combatData = PlayerDataManager.Instance.battlegrounds.GetPlayerCombatDataByInstanceId( battleHistoryList[i].Instance );

                    // Each history entry counts once. A win whose combat data still has an
                    // unclaimed reward counts whatever its age; any other entry counts only if its
                    // timestamp is after the saved check.
                    bool victoryNotClaimed = battleHistoryList[i].Result == BattlegroundsBattleHistory.CombatResult.WIN && combatData.HasUnclaimedReward;

                    if ( victoryNotClaimed )
                    {
                        count++;
                    }
                    else if ( battleHistoryList[i].TimeStamp > lastChecked )
                    {
                        count += 1;
                    }
                }
            }
        }

        // Count the number of new messages

        if ( battlegroundsMessageTypes.Contains( BGMessageType.MESSAGE ) )
        {
            string messagesTicksString = PlayerPrefs.GetString( "bg.messages_last_checked", DateTime.MinValue.ToUniversalTime().Ticks.ToString() );
            long messagesTicks = lastChecked.Ticks;

            if ( long.TryParse( messagesTicksString, out messagesTicks ) )
            {
                lastChecked = new DateTime( messagesTicks, DateTimeKind.Utc );
            }

            var inboxMessages = PlayerDataManager.Instance.LocalMessages.BattlegroundsInboxMessages;
            if (inboxMessages != null && inboxMessages.Count > 0)
            {
                for (int i = 0; i < inboxMessages.Count; i++)
                {
                    // A message needs both a start time after the check and its indicator flag
                    // set.
                    if ( inboxMessages[i].startTime > lastChecked && inboxMessages[i].showNewItemIndicator)
                    {
                        count += 1;
                    }
                }
            }
        }

        return count;
    }

    // ======================================================================

    private int CountInventoryItems()
    {
        // Every inventory item counts; nothing tracks whether an item has been seen.
        GarleVel.Realm.InventoryManager inventoryManager = PlayerDataManager.Instance.GetActiveRealm().InventoryManager;
        return inventoryManager.ItemCount;
    }

    // ======================================================================

    private void RealmChanged( object sender, RealmChangedEventArgs args )
    {
        // Each handler below ignores its arguments and only marks the count stale for the next
        // Update.
        updateRequired = true;
    }
    
    // ======================================================================

    private void InboxUpdated( object sender, NewInboxMessagesEventArgs args )
    {
        updateRequired = true;
    }

    // ======================================================================

    private void InboxRead( object sender, ReadInboxMessagesEventArgs args )
    {
        updateRequired = true;
    }

    // ======================================================================

    private void RewardClaimed( object sender, RewardClaimedEventArgs args )
    {
        updateRequired = true;
    }

    // ======================================================================

    private void InventoryUpdated( object sender, InventoryUpdatedEventArgs args )
    {
        updateRequired = true;
    }

    // ======================================================================
    
    private void AchievementsChanged( object sender, AchievementChangeEventArg args )
    {
        updateRequired = true;
    }

    // ======================================================================
    
    private void AchievementClaimed( object sender, AchievementClaimedEventArg args )
    {
        updateRequired = true;
    }

    // ======================================================================
    
    private void BattlegroundsUpdated( object sender, BattlegroundsDataUpdateEventArgs args )
    {
        updateRequired = true;
    }

    // ======================================================================
    
    private void BGMessageRead( object sender, ReadBGMessagesEventArgs args )
    {
        updateRequired = true;
    }

    // ======================================================================

    private IEnumerator IndicatorBouncer()
    {
        // Bounces the badge up and down while shouldBounce holds. Each cycle is one eased segment
        // of newItemBounceDurationSecs with EaseInQuad, a second segment of the same length with
        // EaseOutQuad, a return to zero and then the cached pause.
        Tweakables.UITweaks tw = Singleton<Tweakables>.Instance.UI;

        float duration = tw.newItemBounceDurationSecs;
        float start = 0.0f;
        float end = tw.newItemBounceAmountPixs;

        Transform t = indicator.transform;

        // shouldBounce is only rechecked between cycles, so a cycle in progress finishes unless
        // Update stops the coroutine.
        while ( shouldBounce )
        {
            float endTime = Time.time + duration;

            while ( Time.time < endTime )
            {
                // The time argument is the time left in the segment, so it runs from the duration
                // down toward zero.
                t.localPosition = new Vector3( 0.0f, EasingUtils.EaseInQuad( end, -end, endTime - Time.time, duration ), 0.0f );
                yield return null;
            }

            // Extends from the planned end of the first segment rather than the current time, so
            // frame overshoot shortens the second segment.
            endTime += duration;

            while ( Time.time < endTime )
            {
                t.localPosition = new Vector3( 0.0f, EasingUtils.EaseOutQuad( start, end, endTime - Time.time, duration ), 0.0f );
                yield return null;
            }

            t.localPosition = Vector3.zero;
            yield return waitForPauseSecs;
        }

        // Clearing the handle on a normal exit lets Update start a new bouncer later.
        bouncer = null;
    }
}
