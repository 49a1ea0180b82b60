/*
 * Builds localized inbox messages from game events such as building upgrades, unit unlocks,
 * battlegrounds notices and achievements. Start subscribes the handlers to the Dispatcher and Stop
 * removes them. Each handler picks a localization key from the event and faction, then calls
 * GenerateInboxMessage, whose Mode flags route the message to the local list, the battlegrounds
 * list, a passive-message event, or several of these. Both lists live in memory, are saved to
 * PlayerPrefs as JSON keyed by realm id after each add or removal, and are reloaded for the active
 * realm by LoadMessages. Some one-shot notices are tracked by PlayerPrefs flags so they appear
 * once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using GarleVel.Realm;

using GameData;

#region Message Processor

public class LocalMessageProcessor
{
    private const string LEADER = "leader";
    private const string COMMANDER = "commander";
    private const string WORKER = "worker";
    /// <summary>
    /// Caps how many messages SaveMessages writes per realm. The in-memory lists can grow past it
    /// until they are reloaded.
    /// </summary>
    private const int MAX_MESSAGES = 25;

    /// <summary>
    /// Holds messages for the active realm only, stored under PlayerPrefs key "LocalInbox". The
    /// battlegrounds list below uses "BattlegroundsInbox".
    /// </summary>
    private ELNERO_List<SystemInboxMessage> localInboxMessages = new ELNERO_List<SystemInboxMessage>();
    private ELNERO_List<SystemInboxMessage> bgInboxMessages = new ELNERO_List<SystemInboxMessage>();

    public event EventHandler<PassiveMessageEventArgs> NewPassiveMessage;
    public event EventHandler<PassiveMessageEventArgs> NewBattlegroundsPassiveMessage;

    /// <summary>
    /// Null when PlayerDataManager does not exist or there is no active realm. Load then leaves the
    /// lists empty and Save writes nothing.
    /// </summary>
    private string ActiveRealmId
    {
        get
        {
            string realmId = null;
            if (PlayerDataManager.Exists())
            {
                GarleVel.Realm.Realm activeRealm = PlayerDataManager.Instance.GetActiveRealm();
                realmId = (activeRealm == null) ? null : activeRealm.id;
            }
            return realmId;
        }
    }


    /// <summary>
    /// The setter writes only when given true. Assigning false does nothing, so once a flag is set
    /// it stays set.
    /// </summary>
    private bool buildWorkshopsEventFired
    {
        get { return PlayerPrefs.GetInt("LocalMessages.BuildWorkshopsEventFired", 0) != 0; }
        set { if (value) { PlayerPrefs.SetInt("LocalMessages.BuildWorkshopsEventFired", 1); } }
    }

    private bool upgradeStrongholdEventFired
    {
        get { return PlayerPrefs.GetInt("LocalMessages.UpgradeStrongholdEventFired", 0) != 0; }
        set { if (value) { PlayerPrefs.SetInt("LocalMessages.UpgradeStrongholdEventFired", 1); } }
    }

    private bool buildHealingBuildingEventFired
    {
        get { return PlayerPrefs.GetInt("LocalMessages.BuildHealingBuildingEventFired", 0) != 0; }
        set { if (value) { PlayerPrefs.SetInt("LocalMessages.BuildHealingBuildingEventFired", 1); } }
    }

    public ELNERO_List<GameData.SystemInboxMessage> LocalInboxMessages
    {
        get { return this.localInboxMessages; }
    }

    public ELNERO_List<GameData.SystemInboxMessage> BattlegroundsInboxMessages
    {
        get { return bgInboxMessages; }
    }

    public LocalMessageProcessor()
    {
    }

    /// <summary>
    /// Stop removes exactly these five handlers, so any handler added here must also be removed
    /// there.
    /// </summary>
    public void Start()
    {
        // We want to watch for all building upgrade completions
        Dispatcher.Subscribe<BuildingUpgradedEventArgs>(BuildingUpgradeComplete);
        Dispatcher.Subscribe<MultipleBuildingUpgradedEventArgs>(MultipleBuildingUpgradesComplete);
        Dispatcher.Subscribe<UnitUnlockedEventArgs>(UnitUnlocked);
        Dispatcher.Subscribe<BattlegroundsMessageEventArgs>(BattlegroundsMessage);
        Dispatcher.Subscribe<AchievementChangeEventArg>(AchievementEarned);
    }

    public void Stop()
    {
        Dispatcher.Unsubscribe<BuildingUpgradedEventArgs>(BuildingUpgradeComplete);
        Dispatcher.Unsubscribe<MultipleBuildingUpgradedEventArgs>(MultipleBuildingUpgradesComplete);
        Dispatcher.Unsubscribe<UnitUnlockedEventArgs>(UnitUnlocked);
        Dispatcher.Unsubscribe<BattlegroundsMessageEventArgs>(BattlegroundsMessage);
        Dispatcher.Unsubscribe<AchievementChangeEventArg>(AchievementEarned);
    }

    /// <summary>
    /// Checks the academy tag before training_center, so a template with both tags gets only the
    /// academy message. Every construction then runs the stronghold check.
    /// </summary>
    private void ConstructionComplete(object sender, BuildingConstructionCompleteEventArgs args)
    {
        Faction faction = PlayerDataManager.Instance.GetActiveRealm().faction;
        string messageType = null;
        string spriteName = GameData.InboxMessageIconMappings.GetSprite(COMMANDER, faction);

        // Determine which welcome message we're dealing with (academy or training)
        if (args.bldg.template.HasTag("academy"))
        {
            messageType = "academy_built";
        }
        else if (args.bldg.template.HasTag("training_center"))
        {
            messageType = "training_built";
        }

        if (messageType != null)
        {
            GenerateInboxMessage(GetTitle(messageType), GetFactionMessage(messageType, faction), spriteName, Mode.Both);
        }
        CheckUpgradeStronghold();
    }

    private void BuildingUpgradeComplete(object sender, BuildingUpgradedEventArgs args)
    {
        HandleBuildingUpgraded(args.template, args.newLevel);
    }

    private void MultipleBuildingUpgradesComplete(object sender, MultipleBuildingUpgradedEventArgs args)
    {
        // Each instance's current level is passed as its new level.
        ELNERO_List<BuildingInstance> buildings = args.bldgs;
        for (int i = 0; i < buildings.Count; i++)
        {
            HandleBuildingUpgraded(buildings[i].template, buildings[i].level);
        }
    }

    private void UnitUnlocked(object sender, UnitUnlockedEventArgs args)
    {
        UnitTemplate unit = args.unit;
        string unitName = null;
        // Siege and monster units share a generic display name, while other units look up
        // "unit.<id>.name". The message body is always keyed by unit id, e.g. id "x" gives
        // "localinbox.unit_unlock.x".
        if (unit.HasTag("siege"))
        {
            unitName = Localization.Get("localinbox.unit.siege");
        }
        else if (unit.HasTag("monster"))
        {
            unitName = Localization.Get("localinbox.unit.monster");
        }
        else
        {
            unitName = Localization.Get(string.Format("unit.{0}.name", unit.id));
        }

        string title = string.Format(Localization.Get("localinbox.unit_unlock.title"), unitName);
        string message = Localization.Get(string.Format("localinbox.unit_unlock.{0}", unit.id));

        // get faction icon
        string faction_icon = GameData.InboxMessageIconMappings.GetSprite(COMMANDER, unit.faction);

        GenerateInboxMessage(title, message, faction_icon, Mode.Both);
    }

    private void BattlegroundsMessage(object sender, BattlegroundsMessageEventArgs args)
    {
        // Title and body are localization keys. The body's format arguments are also localized
        // inside GetFactionMessage. isPassive chooses between the battlegrounds passive event and
        // the battlegrounds inbox.
        GenerateInboxMessage(
            GetTitle(args.title),
            GetFactionMessage(args.body, args.faction, args.bodyFormatArgs),
            GameData.InboxMessageIconMappings.GetSprite(LEADER, args.faction),
            args.isPassive ? Mode.BattleGroundsPassive : Mode.BattleGroundsInbox,
            args.startTime,
            args.endTime
        );
    }

    private void AchievementEarned(object sender, AchievementChangeEventArg args)
    {
        GarleVel.Player.PlayerAccount acct = PlayerDataManager.Instance.GetAccount();
        int claimedAchieveCount = acct.GetClaimedAchievementCount();
        int completedAchieveCount = acct.GetCompletedAchievementCount();
        // For example, 5 completed and 3 claimed gives 2 unseen.
        int unseenAchieves = completedAchieveCount - claimedAchieveCount;

        // The session flag limits the dialog to once per processor instance, and DialogManager
        // must exist.
        if (!hasShownAchievementDialogThisSession && Singleton<DialogManager>.Exists())
        {
            if (claimedAchieveCount == 0)
            {
                // Needs at least one earned achievement in the event. The title comes from the
                // achievement type's levels, indexed by the earned level.
                EarnedAchievement achieve = args.earnedAchievements[0];

                ELNERO_UILabel.UILabelColorContainer yellowContainer = Singleton<LabelTextStyles>.Instance.GetColorStyle("color.heading.yellow");
                string yellowColor = yellowContainer == null ? "[FF00FF]" : yellowContainer.GetNGUIColorMarkup();

                Singleton<DialogManager>.Instance.ShowCallToActionDialog(
                    Localization.Get("achieve.popup.title"),
                    string.Format(Localization.Get("achieve.popup.body1.format"), yellowColor, "[-]", achieve.type.achievementLevels[achieve.level].title),
                    Localization.Get("achieve.popup.button"),
                    OpenAchievementsHUD, null, null, "recruiter", null, false);
                hasShownAchievementDialogThisSession = true;
            }
            // We have more than one unseen achievement
            else if (claimedAchieveCount > 0 && unseenAchieves >= 2)
            {
                Singleton<DialogManager>.Instance.ShowCallToActionDialog("achieve.popup.title", "achieve.popup.body2.format", "achieve.popup.button",
                    OpenAchievementsHUD, null, null, "recruiter", null, true);
                hasShownAchievementDialogThisSession = true;
            }
        }
    }

    /// <summary>
    /// Not persisted, so it resets only when a new processor is created.
    /// </summary>
    private bool hasShownAchievementDialogThisSession = false;

    private void OpenAchievementsHUD(object sender, PopUpDialogBox.PopUpDialogEventArgs e)
    {
        // Open the achievements window
        RealmViewHUDManager hud = Singleton<GameManager>.Instance.GetComponentInChildren<RealmViewHUDManager>();

        // Clears the other panels before showing the Achievements panel.
        hud.ResetPanels();
        hud.Transition(RealmViewHUDManager.Panels.Achievements, RealmViewHUDManager.PanelActions.Show);
    }

    private void HandleBuildingUpgraded(BuildingTemplate template, int newLevel)
    {
        GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
        // Covers every building of the realm's faction, because a stronghold level can unlock any
        // of them.
        List<BuildingTemplate> bldgTemplates = ResourceManager.Instance.TemplateDatabase.LookupAllBuildings(realm.faction);

        // Check to see if we unlocked a bunch of stuff from stronghold upgrade
        if (newLevel > 1 && template.HasTag("stronghold"))
        {
            // This is a stronghold, so we need to check to see if we just unlocked some buildings
            for (int i = 0; i < bldgTemplates.Count; i++)
            {
                BuildingTemplate bldg = bldgTemplates[i];
                // buildLimits is indexed by stronghold level, and the newLevel > 1 guard keeps the
                // lower index at least 1. For example, an upgrade to level 3 with buildLimits[2] =
                // 0 and buildLimits[3] = 1 counts as an unlock. The array must be longer than
                // newLevel.
                int prevMaxLimit = bldg.buildLimits[newLevel - 1];
                int maxLimit = bldg.buildLimits[newLevel];

                // If this building was just unlocked
                if (prevMaxLimit == 0 && maxLimit > 0)
                {
                    string messageType = null;
                    string spriteName = GameData.InboxMessageIconMappings.GetSprite(COMMANDER, realm.faction);

                    // Only academies, training centers and walls produce a message. Any other
                    // newly unlocked building is ignored.
                    if (bldg.HasTag("academy"))
                    {
                        messageType = "academy_unlocked";
                    }
                    else if (bldg.HasTag("training_center"))
                    {
                        messageType = "training_unlocked";
                    }
                    else if (bldg.HasTag("wall"))
                    {
                        messageType = "walls_unlocked";
                    }

                    if (messageType != null)
                    {
                        GenerateInboxMessage(GetTitle(messageType), GetFactionMessage(messageType, realm.faction), spriteName, Mode.Both);
                    }
                }
            }
        }
        // Runs after every upgrade, not only stronghold ones.
        CheckUpgradeStronghold();
    }


    public void CheckOneShotNotifications()
    {
        GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
        GarleVel.Player.PlayerAccount account = PlayerDataManager.Instance.GetAccount();
        GameData.Faction faction = realm.faction;

        // Measures time since the account was created.
        TimeSpan logInTime = DateTime.UtcNow - account.creationDate;

        // Count the number of workshops
        int numWorkshops = realm.data.buildingInstances.FindAll(x => x.template.HasTag("workshop")).Count;

        // Workshops built
        if (!buildWorkshopsEventFired && logInTime.TotalHours > 12 && numWorkshops == 1)
        {
            // Reached only when the account is older than 12 hours and there is exactly one
            // workshop. With zero or several workshops the flag stays unset, so later calls check
            // again.
            GenerateInboxMessage(GetTitle("build_workshops"), GetFactionMessage("build_workshops", faction), GameData.InboxMessageIconMappings.GetSprite(WORKER, faction), Mode.Inbox);
            buildWorkshopsEventFired = true;
        }
    }

    private void CheckUpgradeStronghold()
    {
        // The flag is set after the first check whatever the level. A stronghold already above
        // level 1 at that moment means this notice is never shown.
        if (!upgradeStrongholdEventFired)
        {
            GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();

            int strongholdLvl = realm.BuildingManager.GetStrongholdLevel();
            if (strongholdLvl == 1)
            {
                GameData.Faction faction = realm.faction;
                GenerateInboxMessage(GetTitle("upgrade_stronghold"), GetFactionMessage("upgrade_stronghold", faction), GameData.InboxMessageIconMappings.GetSprite(COMMANDER, faction), Mode.Both);
            }
            upgradeStrongholdEventFired = true;
        }
    }

    /// <summary>
    /// Add an entry to the system inbox
    /// </summary>
    public void GenerateInboxMessage(string title, string message, string icon, Mode msgMode, DateTime startTime = default(DateTime), DateTime endTime = default(DateTime))
    {
        GameData.LocalInboxMessage msg = new GameData.LocalInboxMessage();

        msg.iconName = icon;
        // Wraps the title in heading markup with the body in a following paragraph.
        msg.message = string.Format("<p><font face=h2 color=yellow>{0}</font></p><p>{1}</p>", title, message);

        // default(DateTime) means "not given", so the message keeps its own start and end values.
        if (startTime != default(DateTime))
        {
            msg.startTime = startTime;
        }

        if (endTime != default(DateTime))
        {
            msg.endTime = endTime;
        }

        // The new-item indicator is off only when the Passive bit is set. Mode.Both (3) gives
        // false, while Mode.BattleGroundsPassive (8) gives 8 & 1 = 0 and so true.
        msg.showNewItemIndicator = ((msgMode & Mode.Passive) != Mode.Passive);

        // Each bit is checked on its own, so one call can store the message and also announce it,
        // using the same message instance for every target.
        if ((msgMode & Mode.Inbox) == Mode.Inbox)
        {
            msg.source = "LocalInbox";
            AddMessage(msg);
        }

        if ((msgMode & Mode.BattleGroundsInbox) == Mode.BattleGroundsInbox)
        {
            msg.source = "BattlegroundsInbox";
            AddBattlegroundsMessage(msg);
        }

        // Events are raised only when something has subscribed.
        if ((msgMode & Mode.Passive) == Mode.Passive && NewPassiveMessage != null)
        {
            NewPassiveMessage(this, new PassiveMessageEventArgs(msg));
        }

        if ((msgMode & Mode.BattleGroundsPassive) == Mode.BattleGroundsPassive && NewBattlegroundsPassiveMessage != null)
        {
            NewBattlegroundsPassiveMessage(this, new PassiveMessageEventArgs(msg));
        }
    }

    private string GetTitle(string messageType)
    {
        // For example, "academy_unlocked" becomes the key "localinbox.academy_unlocked.title".
        return Localization.Get(string.Format("localinbox.{0}.title", messageType));
    }

    private string GetFactionMessage(string messageType, Faction faction)
    {
        // Appends the faction name, e.g. "localinbox.upgrade_stronghold.message.<Faction>".
        return Localization.Get(string.Format("localinbox.{0}.message.{1}", messageType, faction.ToString()));
    }

    private string GetFactionMessage(string messageType, Faction faction, params object[] args)
    {
        string theString = GetFactionMessage(messageType, faction);
        if (args != null && args.Length > 0)
        {
            for (int i = 0; i < args.Length; i++)
            {
                // Each argument is treated as a localization key and replaced in the passed array
                // by its localized text before formatting.
                args[i] = Localization.Get(args[i].ToString());
            }
            theString = string.Format(theString, args);
        }

        return theString;
    }

    public void LoadMessages()
    {
        LoadMessages("LocalInbox", localInboxMessages);
        LoadMessages("BattlegroundsInbox", bgInboxMessages);
    }

    private void LoadMessages(string inboxKey, ELNERO_List<SystemInboxMessage> messageList)
    {
        string realmId = ActiveRealmId;
        // Cleared first, so missing or unreadable data leaves the list empty rather than stale.
        messageList.Clear();

        string inboxData = PlayerPrefs.GetString(inboxKey, null);

        if (!string.IsNullOrEmpty(inboxData) && !string.IsNullOrEmpty(realmId))
        {
            // The stored JSON is an object mapping realm id to an array of encoded messages.
            object inboxObj = MiniJSON.Json.Deserialize(inboxData);
            IDictionary<string, object> inboxDict = inboxObj as IDictionary<string, object>;

            object storedMessagesObj = null;
            IList<object> messageArray = null;
            if (inboxDict != null)
            {
                if (inboxDict.TryGetValue(realmId, out storedMessagesObj))
                {
                    // A realm entry that is not an array is ignored without logging.
                    if ((messageArray = storedMessagesObj as IList<object>) != null)
                    {
                        for (int i = 0; i < messageArray.Count; i++)
                        {
                            IDictionary<string, object> messageDict = messageArray[i] as IDictionary<string, object>;
                            if (messageDict != null)
                            {
                                GameData.LocalInboxMessage localInboxMessage = new GameData.LocalInboxMessage(messageDict);
                                // Tagging the source lets RemoveMessage pick the matching list
                                // later.
                                localInboxMessage.source = inboxKey;
                                messageList.Add(localInboxMessage);
                            }
                            else
                            {
                                Debug.LogError("Local Inbox Message Type: " + (messageArray[i] == null ? "null" : messageArray[i].GetType().Name));
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("Local Inbox Message List Type: " + (inboxObj == null ? "null" : inboxObj.GetType().Name));
                // A top-level value that is not an object is replaced with an empty string, so the
                // next load skips parsing.
                PlayerPrefs.SetString(inboxKey, string.Empty);
            }
        }
    }

    private void SaveMessages()
    {
        // Saves only the local list.
        SaveMessages("LocalInbox", localInboxMessages);
    }

    private void SaveMessages(string inboxKey, ELNERO_List<SystemInboxMessage> messages)
    {
        string realmId = ActiveRealmId;
        if (string.IsNullOrEmpty(realmId))
        {
            return;
        }

        // Re-reads the whole dictionary so other realms' lists survive. If the stored data cannot
        // be parsed as an object, a new dictionary replaces it and those lists are dropped.
        string inboxData = PlayerPrefs.GetString(inboxKey, null);
        IDictionary<string, object> inboxDict = null;

        if (!string.IsNullOrEmpty(inboxData))
        {
            inboxDict = MiniJSON.Json.Deserialize(inboxData) as IDictionary<string, object>;
        }
        if (inboxDict == null)
        {
            inboxDict = new Dictionary<string, object>();
        }

        List<object> messagesToEncode = new List<object>();

        // Sorts in place newest first, which also reorders the in-memory list. For example, 30
        // messages with 3 expired leave the 25 newest of the 27 unexpired.
        messages.Sort(MessageReverseTimeSort);

        for(int i=0; i<messages.Count; i++)
        {
            if (messagesToEncode.Count >= MAX_MESSAGES)
            {
                break;
            }

            // Messages whose endTime is before server time are dropped. An endTime equal to now is
            // kept.
            if (ServerTime.ServerNow <= messages[i].endTime)
            {
                messagesToEncode.Add(messages[i].Encode());
            }
        }

        inboxDict[realmId] = messagesToEncode;

        string dataToSave = MiniJSON.Json.Serialize(inboxDict);

        PlayerPrefs.SetString(inboxKey, dataToSave);
    }

    public void AddMessage(LocalInboxMessage message)
    {
        // Saves immediately, then fires NewInboxMessagesEventArgs so listeners refresh.
        localInboxMessages.Add(message);

        SaveMessages("LocalInbox", localInboxMessages);
        Dispatcher.FireEvent(this, NewInboxMessagesEventArgs.Default);
    }

    public void AddBattlegroundsMessage(LocalInboxMessage message)
    {
        bgInboxMessages.Add(message);

        SaveMessages("BattlegroundsInbox", bgInboxMessages);
        Dispatcher.FireEvent(this, NewInboxMessagesEventArgs.Default);
    }

    public void RemoveMessage(LocalInboxMessage message)
    {
        RemoveMessage(message.id, message.source);
    }

    /// <summary>
    /// An empty key defaults to "LocalInbox", and any key other than "BattlegroundsInbox" uses the
    /// local list.
    /// </summary>
    public void RemoveMessage(string id, string inboxKey)
    {
        if (string.IsNullOrEmpty(inboxKey))
        {
            inboxKey = "LocalInbox";
        }
        ELNERO_List<SystemInboxMessage> list = localInboxMessages;
        if (inboxKey == "BattlegroundsInbox")
        {
            list = bgInboxMessages;
        }

        // Removal is deferred through a coroutine run on PlayerDataManager.
        PlayerDataManager.Instance.StartCoroutine(RemoveLocalInboxMessageAsync(inboxKey, id, list));
    }

    IEnumerator RemoveLocalInboxMessageAsync(string inboxKey, string id, ELNERO_List<SystemInboxMessage> messages)
    {
        // Waits one frame before touching the list.
        yield return null;
        for (int i = 0; i < messages.Count; i++)
        {
            // Removes only the first message with a matching id. The event fires even when nothing
            // matched.
            if (messages[i].id == id)
            {
                messages.RemoveAt(i);
                SaveMessages(inboxKey, messages);
                break;
            }
        }
        Dispatcher.FireEvent(this, NewInboxMessagesEventArgs.Default);
    }

    public static int MessageReverseTimeSort(SystemInboxMessage p1, SystemInboxMessage p2)
    {
        // Compares p2 to p1 to sort in descending order, so a message starting at 11:00 sorts
        // before one starting at 10:00.
        return p2.startTime.CompareTo(p1.startTime);
    }

    /// <summary>
    /// Single bits 1, 2, 4 and 8. Both is Passive|Inbox = 3, and BattlegroundsBoth is 4|8 = 12.
    /// </summary>
    [Flags]
    public enum Mode
    {
        Passive = 1 << 0,
        Inbox = 1 << 1,
        BattleGroundsInbox = 1 << 2,
        BattleGroundsPassive = 1 << 3,
        Both = Passive | Inbox,
        BattlegroundsBoth = BattleGroundsInbox | BattleGroundsPassive,
    }

    public class PassiveMessageEventArgs : EventArgs
    {
        /// <summary>
        /// The same instance that GenerateInboxMessage may also have added to an inbox list.
        /// </summary>
        public LocalInboxMessage message;

        public PassiveMessageEventArgs(LocalInboxMessage msg)
        {
            this.message = msg;
        }
    }
}

#endregion
