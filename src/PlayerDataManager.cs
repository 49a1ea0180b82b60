/*
 * Holds the client-side copy of a player's account, realms, inbox, guild and battlegrounds state,
 * and answers queries about it for the rest of the game. Initialize fills the account and realm
 * dictionary from a server payload, then request coroutines and inbox updates keep those fields
 * current. The active realm is tracked by id plus a lazily filled cached Realm, and most guild,
 * battlegrounds and PlayerPrefs helpers read through GetActiveRealm. Per-realm PlayerPrefs keys
 * for bot protection and revenge embed the active realm's slot, so those helpers need an active
 * realm to exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel;
using GarleVel.Player;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;

/*
 * Manages the data structure for a players account.
 * 
 * The Player data should be considered the source of truth for the client and
 * when mutating data on the server will be refreshed through the server manager
 * 
 */
public class PlayerDataManager : ELNERO_MonoBehaviour {

    /// <summary>
    /// Cap on the remembered matched-realm ids; once reached, the oldest id is dropped for each new
    /// one.
    /// </summary>
    private const int kMaxAlreadyMatchedRealms = 30;
    /// <summary>
    /// Prefix for PlayerPrefs keys holding bot realm protection expiry ticks, completed by the
    /// active slot and the bot realm id.
    /// </summary>
    private const string kPlayerPrefsKeyBase_BRIDProtection = "BRID_PROTECTION_";
    private const string kPlayerPrefsKeyBase_PlayerRevenge = "PLAYERREVENGE_";

    /// <summary>
    /// Backing field for the lazily created singleton; Exists reads it without creating a new
    /// manager.
    /// </summary>
    private static PlayerDataManager instance;

    private PlayerIdentity playerIdentity;
    /// <summary>
    /// Starts as an empty account so GetAccount does not return null before Initialize replaces it
    /// with server data.
    /// </summary>
    private PlayerAccount account = new PlayerAccount();
    private AchievementProcessor achievementProcessor;
    private LocalMessageProcessor localMessageProcessor = new LocalMessageProcessor();
    private BattlegroundsMessageProcessor bgMessageProcessor;
    /// <summary>
    /// When set, GetActiveRealm returns this realm instead of the player's own realms while the FUX
    /// manager exists and is not complete.
    /// </summary>
    public Realm playerFUXRealm; // needed for TCP where server returns an empty realm

    // A realm the player owns and has added to their account
    private Dictionary<string, Realm> playerRealms = new Dictionary<string, Realm>();
    public Realm _activeRealm; // Store our active realm instead of always relying on loooping through our player realms
    /// <summary>
    /// Only the setter of activeRealmId changes this after Initialize, so the cached _activeRealm
    /// is reset whenever the id changes.
    /// </summary>
    private string _activeRealmId;

    private IList<GameData.BattleInboxMessage> battleInboxMessages = new ELNERO_List<GameData.BattleInboxMessage>();
    private IList<GameData.SystemInboxMessage> systemInboxMessages = new ELNERO_List<GameData.SystemInboxMessage>();
    private IList<GameData.PlayerRealmReward> realmRewards = new ELNERO_List<GameData.PlayerRealmReward>();
    private IList<GameData.PlayerInboxMessage> playerInboxMessages = new ELNERO_List<GameData.PlayerInboxMessage>();

    private GameData.GuildData guild;

	/// <summary>
	/// Assigned from outside this class; null means no battlegrounds data, and every battlegrounds
	/// helper here then falls back to no buff or an empty history.
	/// </summary>
	public GameData.BattlegroundsInstance battlegrounds;

    /// <summary>
    /// Capacity is preallocated to the cap, and AddRealmIdToAlreadyMatchedList keeps the count at
    /// or below it.
    /// </summary>
    private ELNERO_List<string> realmIdsAlreadyMatched = new ELNERO_List<string>(kMaxAlreadyMatchedRealms);

    public string dataChangeFileBase;
    public bool showInConsole;

    static public PlayerDataManager Instance {
        get {
            if (instance == null) {
                // The manager lives on its own GameObject marked DontDestroyOnLoad, so its data
                // survives scene changes.
                GameObject go = new GameObject("_PlayerDataManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<PlayerDataManager>();
            }
            return instance;
        }
    }

    static public bool Exists() {
        return (instance != null);
    }

    public AchievementProcessor AchievementProcessor {
        get { return achievementProcessor; }
    }
    public LocalMessageProcessor LocalMessages {
        get { return localMessageProcessor; }
    }
	public BattlegroundsMessageProcessor BattlegroundMessages {
        get { return bgMessageProcessor; }
    }

	public IDictionary<string, Realm> PlayerRealms {
		get { return playerRealms; }
	}

    public string activeRealmId {
        get { return _activeRealmId; }
        private set {
            // Setting the same id again returns early, so there is no repeated PlayerPrefs save or
            // server request; string.Compare treats two nulls as equal.
            if (string.Compare(_activeRealmId, value) == 0) {
                return;
            }

            _activeRealmId = value;
            // Clearing the cache forces GetActiveRealm to look the new id up in playerRealms on
            // its next call.
            _activeRealm = null;

            // Only normal realm ids are written to the account, PlayerPrefs and the server; other
            // ids only change the local id.
            if (RealmID.IsNormalRealmId(value)) {
                account.activeRealm = value;
                PlayerPrefs.SetString("ActiveRealm", value);
                PlayerPrefs.Save();
                StartCoroutine(UpdatePlayerActiveRealm(value));
            }
        }
    }

    public GameData.GuildData Guild {
        get { return guild; }
    }

    public ELNERO_List<string> RealmIdsAlreadyMatched {
        get { return realmIdsAlreadyMatched; }
    }

    public void AddRealmIdToAlreadyMatchedList(string realmId) {
        // With 30 ids already stored, the first (oldest) is removed before appending, so the list
        // holds the 30 most recent entries; a repeated id is stored again.
        if (realmIdsAlreadyMatched.Count >= kMaxAlreadyMatchedRealms) {
            realmIdsAlreadyMatched.RemoveAt(0);
        }
        realmIdsAlreadyMatched.Add(realmId);
    }

    public void ClearRealmIdsAlreadyMatched() {
        realmIdsAlreadyMatched.Clear();
    }

    private void OnApplicationQuit() {
        // Stops the local message processor that Initialize started.
        localMessageProcessor.Stop();
    }

    public void Initialize(IDictionary<string, object> playerData, PlayerIdentity pId)
    {
        // The identity is kept for RefreshPlayerSession, which reuses it for a new session
        // request.
        playerIdentity = pId;
        debug("PlayerDataManager: Setup account data");
        account = new PlayerAccount(playerData["account"] as IDictionary<string, object>);
        localMessageProcessor.Start();

        // The processor is built from the account just parsed, so it must come after the account
        // is replaced.
        achievementProcessor = new AchievementProcessor(account);

        // The field is set directly rather than through the activeRealmId setter, so restoring the
        // saved id does not trigger a save or a server update; the account's value is the fallback
        // when nothing was saved.
        _activeRealmId = PlayerPrefs.GetString("ActiveRealm");
        if(string.IsNullOrEmpty(_activeRealmId))
            _activeRealmId = account.activeRealm;
        
        debug("PlayerDataManager: parse realms");
        if (playerData.ContainsKey("realms"))
        {
            List<object> allPlayerRealmData = playerData["realms"] as List<object>;
            debug(string.Format("PlayerDataManager: {0} realms to load", allPlayerRealmData.Count));
            try
            {
                // Realms are consumed from the front of the payload list and removed once parsed,
                // so the list passed in is empty afterwards and each parsed entry can be
                // collected.
                while (allPlayerRealmData.Count > 0)
                {
                    Dictionary<string, object> rData = (Dictionary<string, object>)allPlayerRealmData[0];
                    Realm r = new Realm();
                    GameData.RealmInstance rd = new GameData.RealmInstance(rData, true);
                    r.initialize(rd);
                    playerRealms[r.id] = r;
                    debug(string.Format("PlayerDataManager: Realm {0} configured", r.id));
                    // Only when no saved or account id exists does the first loaded realm become
                    // active, and this goes through the setter, which persists it and informs the
                    // server.
                    if (string.IsNullOrEmpty(activeRealmId)) {
                        activeRealmId = r.id;
                    }

                    allPlayerRealmData.RemoveAt(0);
                    GC.Collect();
                }
            }
            catch(Exception e)
            {
                Debug.LogError(string.Format("Exception loading realm data: {0} / {1}", e.Message, e.ToString()));
                // The exception is logged and then rethrown, so a bad realm entry aborts
                // Initialize before guild, name and battlegrounds setup.
                throw e;
            }
            debug( "PlayerDataManager:  done loading realms");
        } else if (playerData.ContainsKey("realm")) {
            // OD and TCP only
            Dictionary<string,object> odRealm = playerData["realm"] as Dictionary<string,object>;
            Realm r = new Realm();
            GameData.RealmInstance rd = new GameData.RealmInstance(odRealm, true);
            r.initialize(rd);
            playerRealms[r.id] = r;
            debug(string.Format("PlayerDataManager: Realm {0} configured", r.id));
            if (string.IsNullOrEmpty(activeRealmId)) {
                activeRealmId = r.id;
            }

             GC.Collect();
        }

        // A name needing stripping is corrected on the server in the background; account is
        // replaced only if that request succeeds.
        if(Text.ShouldStripPlayerName(account.name))
        {
            StartCoroutine(RemoveNewLinesFromPlayerName());
        }

		// Built last, from the faction of the account parsed above.
		bgMessageProcessor = new BattlegroundsMessageProcessor(account.bgFaction);

    }

    public PlayerAccount GetAccount() {
        return account;
    }
    
    public Realm GetActiveRealm() {
        // During the first-time flow the FUX realm takes precedence over every owned realm.
        if(this.playerFUXRealm != null && Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete) {
            return this.playerFUXRealm;
        }
        if(this.activeRealmId != null) {
            // A lookup that finds nothing leaves the cache null, so the next call searches again.
            if(this._activeRealm == null) {
                _activeRealm = FindRealm(activeRealmId);
            }
            return _activeRealm;
        }
        return null;
    }

	public void RefreshPlayerSession() {
		StartCoroutine(RefreshPlayerSessionCoroutine());
	}

	private IEnumerator RefreshPlayerSessionCoroutine() {
		// The request is disposed by the using block only after it completes, and the coroutine
		// yields once per frame while waiting.
		using(InitiateSessionRequest request = new InitiateSessionRequest(playerIdentity, null)) {
			request.SendToServer();
			
			while(!request.IsComplete) {
				yield return null;
			}
		}
	}

	public float GetProductionBuffForPlayer(GameData.ResourceCurrency res)
	{
		float buff = 1.0f;

		GameData.Faction playerFaction = GetAccount().bgFaction;
		string playerFactionRealmId = GetAccount().bgRealmId;

		// The buff applies only when battlegrounds data exists, the player's battlegrounds realm
		// is the active realm and the faction has entry data; otherwise 1.0, meaning no change.
		if(this.battlegrounds != null && this.GetActiveRealm() != null && playerFactionRealmId == this.GetActiveRealm().id && 
	   		this.battlegrounds.factions.ContainsKey(playerFaction))
		{
			buff = GetBattlegroundsProductionBuff(res, playerFaction);
		}

		return buff;
	}

	public float GetBattlegroundsProductionBuff(GameData.ResourceCurrency res, GameData.Faction faction)
	{
		float buff = 1.0f;

		if(this.battlegrounds != null)
		{
			// Reads the faction entry without a key check; GetProductionBuffForPlayer checks
			// ContainsKey before calling this.
			GameData.BattlegroundsFactionData factionData = this.battlegrounds.factions[faction];

			if(res == GameData.ResourceCurrency.IRONITE)
			{
				// A stored rate is added to 1 to form a multiplier: a rate of 0.15 gives 1.15;
				// resources other than ironite and gold keep 1.0.
				buff = 1 + factionData.GetBuff("ironRate");
			}
			else if(res == GameData.ResourceCurrency.GOLD)
			{
				buff = 1 + factionData.GetBuff("goldRate");
			}
		}

		return buff;
	}

	public int GetBattlegroundsProductionBuffPercentage(GameData.ResourceCurrency res, GameData.Faction faction)
	{
		float buff = GetBattlegroundsProductionBuff(res, faction);

		// Converts the multiplier back to a whole percent: 1.15 gives round(0.15 * 100) = 15, and
		// no buff gives 0.
		return (int)Math.Round((buff - 1.0f) * 100);
	}

	public int GetPlayersBattlegroundsProductionBuffPercentage(GameData.ResourceCurrency res)
	{
		float buff = GetProductionBuffForPlayer(res);
        // Same conversion as above, but on the player-specific buff, so it is 0 whenever the
        // player's realm or faction conditions fail.
        return (int)Math.Round((buff - 1.0f) * 100);
	}
	
	public ELNERO_List<GameData.BattlegroundsBattleHistory> GetBattlegroundsBattleHistory(bool withRewardsOnly = true)
	{
		// A fresh list is returned every time, so callers can keep or change it without touching
		// battlegrounds data.
		ELNERO_List<GameData.BattlegroundsBattleHistory> battleHistoryToShow = new ELNERO_List<GameData.BattlegroundsBattleHistory>();

		// Battle history is only valid if battlegrounds is valid
		if(this.battlegrounds == null)
		{
			return battleHistoryToShow;
		}

		// If they have switched realms their battle history is no longer valid
		if(this.GetAccount().bgRealmId != this.activeRealmId)
		{
			return battleHistoryToShow;
		}

		IList<GameData.BattlegroundsBattleHistory> battleHistory = this.battlegrounds.GetBattleHistory(this.GetAccount().bgFaction);

		for(int i = 0; i < battleHistory.Count; i++)
		{
			// Entries are skipped when the player has no combat data for that instance, when
			// OtherBattle is missing, or, if withRewardsOnly is set, when no reward is attached.
			GameData.BattlegroundsPlayerCombatData combatData = this.battlegrounds.GetPlayerCombatDataByInstanceId(battleHistory[i].Instance);

			if(combatData == null)
			{
				continue;
			}

			if(battleHistory[i].OtherBattle == null)
			{
				continue;
			}

			if(withRewardsOnly)
			{
				if(!combatData.HasReward) { continue; }
			}

			battleHistoryToShow.Add(battleHistory[i]);
		}

		return battleHistoryToShow;
	}

	public void SetActiveRealm(Realm realm)
	{

		if (realm == null) {
			throw new System.ArgumentNullException("Unable to set active realm to null");
		}

		// Goes through the activeRealmId setter, so the change is persisted and sent to the
		// server; the realm need not already be in playerRealms.
		activeRealmId = realm.id;
		
	}

    public bool IsActiveRealm(Realm realm)
    {
        if (realm == null)
        {
            return false;
        }

        return realm.id == activeRealmId;
    }

    public bool IsActiveRealm(string realmId)
    {
        // An empty or null id is never reported as active, even if the active id is also empty.
        if (string.IsNullOrEmpty(realmId))
        {
            return false;
        }

        return realmId == activeRealmId;
    }

    public bool IsPlayerRealm(string realmId)
    {
        return playerRealms.ContainsKey(realmId);
    }

    public Realm FindRealm(string id)
    {
        if (playerRealms.ContainsKey(id))
        {
            return playerRealms[id];
        }
        return null;
    }

    public Realm FindRealmInSlot(int slot)
    {
        // Returns the first realm found in dictionary enumeration order whose slot matches, or
        // null.
        foreach (Realm r in Instance.PlayerRealms.Values)
        {
            if (r.data.slot == slot)
            {
                return r;
            }
        }

        return null;
    }

    public Realm FindLockedRealm()
    {
        foreach(Realm r in Instance.PlayerRealms.Values) {
            // A realm counts as locked while its lock expiry is later than the server clock; the
            // first such realm is returned.
            if (r.data.lockExpiry > ServerTime.ServerNow) {
                return r;
            }
        }
        return null;
    }

    public void AddRealm(Realm r) {

        if (r == null) {
            throw new System.ArgumentNullException("Unable to add a null realm to this manager");
        }
		
        // The first realm added to an empty manager becomes the active one through the setter.
        if (playerRealms.Count == 0)
        {
            activeRealmId = r.id;
        }

        // Dictionary.Add throws if a realm with the same id is already stored.
        playerRealms.Add(r.id, r);
    }

    public void DeleteRealm(string realmId) {

        if (playerRealms.ContainsKey(realmId)) {

            if (activeRealmId == realmId) {
                // Deleting the active realm leaves no active realm, so GetActiveRealm returns null
                // until another is set.
                activeRealmId = null;
            }

            playerRealms.Remove(realmId);
        }
    }
	
	public void UpdateRealmScore(Realm realm, int scoreChange) {
        // The local score is changed and clamped at zero only for owned realms: score 5 with a
        // change of -8 becomes 0; the account is updated in every case.
        if (playerRealms.ContainsKey(realm.id)){
            realm.data.score += scoreChange;
            if (realm.data.score < 0) {
                realm.data.score = 0;
            }
        }

		account.UpdateRealmScore(realm.id, scoreChange);
    }

    public bool IsFreshPlayer()
    {
        return (playerRealms.Count == 0);
    }

    public int RealmCount()
    {
        return playerRealms.Count;
    }

    public void UpdateInboxMessages(InboxDataArgs inbox) {
        // Nothing changes unless the server reports new messages; in that case all four lists are
        // replaced wholesale, not merged.
        if (inbox == null || !inbox.hasNewMessages) {
            return;
        }

        battleInboxMessages = inbox.battleMessages;
        systemInboxMessages = inbox.systemMessages;
        realmRewards = inbox.realmRewards;
        playerInboxMessages = inbox.playerMessages;
        // Guild state is derived from the new player messages before listeners are told about the
        // new inbox.
        UpdateGuild(playerInboxMessages);

		localMessageProcessor.LoadMessages();

		Dispatcher.FireEvent(this, NewInboxMessagesEventArgs.Default);
    }

    public void RemoveInboxMessage(GameData.PlayerInboxMessage inboxMessage)
    {
        playerInboxMessages.Remove(inboxMessage);
        Dispatcher.FireEvent(this, NewInboxMessagesEventArgs.Default);
    }

    public IList<GameData.BattleInboxMessage> GetInboxBattleMessages(string playerRealmId = null) {
        IList<GameData.BattleInboxMessage> inboxMessages = new ELNERO_List<GameData.BattleInboxMessage>();

        for (int i = 0; i < battleInboxMessages.Count; i++) {

			// A null or empty realm id returns every battle message; otherwise only messages for
			// that realm are copied.
			if (!string.IsNullOrEmpty(playerRealmId)) {

				if (battleInboxMessages[i].playerRealmId != playerRealmId) {
					continue;
				}
			}

            inboxMessages.Add(battleInboxMessages[i]);
		}
        
        return inboxMessages;
    }

    public IList<GameData.SystemInboxMessage> GetInboxSystemMessages()
    {
        // Server and locally generated system messages are merged into a new list, so sorting does
        // not reorder the stored lists.
        List<GameData.SystemInboxMessage> allSysMsgs = new List<GameData.SystemInboxMessage>(systemInboxMessages);
        allSysMsgs.AddRange(localMessageProcessor.LocalInboxMessages);
        allSysMsgs.Sort(delegate(GameData.SystemInboxMessage a, GameData.SystemInboxMessage b)
        {
            return b.addTime.CompareTo(a.addTime); // reverse the message categories (newest first)
        });

        return allSysMsgs;
    }

    public IList<GameData.PlayerInboxMessage> GetInboxPlayerMessages()
    {
        List<GameData.PlayerInboxMessage> allMessages = new List<GameData.PlayerInboxMessage>(playerInboxMessages);
        allMessages.Sort(delegate(GameData.PlayerInboxMessage a, GameData.PlayerInboxMessage b)
        {
            return b.addTime.CompareTo(a.addTime); // reverse the message categories (newest first)
        });

        return allMessages;
    }

    public void UpdateRealmRewardStatus(string rewardId, GameData.RewardStatus status)
    {
        // Every reward with the given id is updated, not only the first.
        for (int i = 0; i < realmRewards.Count; i++)
        {
            if (realmRewards[i].id == rewardId)
            {
                realmRewards[i].sts = status;
            }
        }
    }

    public ELNERO_List<GameData.PlayerRealmReward> GetRealmRewards(string realmId)
    {
        // Collects this realm's rewards into a new list, newest first by time.
        ELNERO_List<GameData.PlayerRealmReward> rewards = new ELNERO_List<GameData.PlayerRealmReward>();
        for (int i = 0; i < realmRewards.Count; i++)
        {
            if (!realmRewards[i].realmId.Equals(realmId))
            {
                continue;
            }
            rewards.Add(realmRewards[i]);
        }
        rewards.Sort(delegate(GameData.PlayerRealmReward a, GameData.PlayerRealmReward b)
        {
            return b.time.CompareTo(a.time); // reverse the message categories (newest first)
        });

        return rewards;
    }

    private IEnumerator UpdatePlayerActiveRealm(string realmId) {
        // Waits one frame before sending the active realm update.
        yield return null;
        using (ActiveRealmUpdateRequest request = new ActiveRealmUpdateRequest(realmId))
        {
            request.SendToServer();

            while (!request.IsComplete)
            {
                yield return null;
            }

            // A failure is only logged, and only when an error object exists; the local active
            // realm id is kept either way.
            bool success = request.response != null && request.response.success;
            if (!success && request.error != null) {
                Debug.Log("Failed to update active realm ID on current player account: errno:" + request.error.errorCode + " - " + request.error.errorMessage);
            }

        }
    }

    public void UpdateGuild(IList<GameData.PlayerInboxMessage> inboxMessages) {
        // Messages are scanned in list order and the scan stops after the first change it applies.
        for (int i = 0; i < inboxMessages.Count; i++) {
            GameData.PlayerInboxMessage pim = inboxMessages[i];
            // A join acceptance creates guild data from the message only when no guild is set;
            // otherwise the scan goes on.
            if (pim.Type == GameData.InboxMessage.MessageType.G_JRA) {
                // JOIN request accepted
                if (!IsInGuild()) {
                    // If we already are in a guild then no-op
                    GameData.GuildData gData = new GameData.GuildData();
                    gData.id = pim.guildId;
                    gData.name = pim.guildName;
                    gData.icon = pim.iconId;
                    gData.room = pim.GuildChatRoom;
                    UpdateGuild(gData);
                    break;
                }
            } else if (pim.Type == GameData.InboxMessage.MessageType.G_KCK) {
                // Kicked from guild
                if (IsInGuild() && guild.id == pim.guildId && i == 0) {
					// Get most recent message only
                    ClearGuildData();
                    break;
                }
            }

        }

    }


    public void UpdateGuild(GameData.GuildData guildData)
    {
        guild = guildData;
    }

    public void ClearGuildData()
    {
        // Must remove player guild hall units
        Realm activeRealm = GetActiveRealm();
        if (activeRealm != null) {
            // Guild hall units are removed from the active realm before the guild is cleared.
            activeRealm.RemoveGuildHallUnits();
        }
        guild = null;
    }

    public bool IsInGuild()
    {
        return !(guild == null);
    }
    public bool CanRequestGuildUnits() {

        if (guild == null) {
            return false;
        }

        if (!IsInGuildRealm()) {
            // You can't request units if your not in the guild realm
            return false;
        }

        GameData.GuildHallData ghd = GetGuildHallData();
        // Requests need a guild hall that exists and is not full, and the cooldown must have
        // passed: a last request at 10:00:00 with a 600 second cooldown allows the next one after
        // 10:10:00 server time.
        return ghd != null && !ghd.IsFull() && GetAccount().lastRequestUnitsTime.AddSeconds(Singleton<Tweakables>.Instance.Social.guildRequestUnitsCooldownSeconds) < ServerTime.ServerNow;
    }

    public bool IsInGuildRealm() {
        if (IsInGuild() && Guild.members != null) {
            for (int i = 0; i < Guild.members.Count; i++) {
                // The player is in the guild realm when the active realm id matches any member's
                // realm id.
                if (Guild.members[i].rId == activeRealmId) {
                    return true;
                }
            }
        }
        return false;
    }

    public GameData.GuildHallData GetGuildHallData() {
        if (!IsInGuild()) {
            return null;
        }

        GameData.GuildHallData ghd = null;
        GameData.GuildMemberData member = guild.GetMember(GetAccount().id);
        // The player's own member entry supplies guild hall data when it has any; otherwise the
        // active realm's data is used, so this then needs an active realm.
        if(member != null && member.ghd != null) {
            ghd = member.ghd;
        } else {
            ghd = instance.GetActiveRealm().data.guildHallData;
        }

        return ghd;
    }

    public bool CanEditGuild() {
        if (guild == null) {
            return false;
        }

        if (guild.members == null)
        {
            return false;
        }

        for (int i = 0; i < guild.members.Count; i++) {
            // The first member whose id matches the account decides: only LEADER and CO_LEADER may
            // edit.
            if (guild.members[i].pId == GetAccount().id) {
                return (guild.members[i].role == GameData.GuildMemberRole.CO_LEADER || guild.members[i].role == GameData.GuildMemberRole.LEADER);
            }
        }

        return false;
    }

    public bool CanSendGuildInvitation()
    {
        // Invitations are allowed for every join rule except CLOSED.
        return guild != null && guild.joinRule != GameData.GuildJoinRule.CLOSED;
    }

    public void SaveBotRealmProtection(string botRealmId, DateTime shieldProtection)
    {
        // A missing or past expiry, checked against UtcNow, removes the stored protection instead
        // of saving it.
        if (shieldProtection == DateTime.MinValue || shieldProtection <= DateTime.UtcNow)
        {
            // if expiry time is in the past or equal to min value, delete the protection prefs
            DeleteBotRealmProtection(botRealmId);
            return;
        }
        string key = GetBotRealmProtectionPlayerPrefKey(botRealmId);
        // Expiry is stored as its tick count in string form and read back by
        // GetBotRealmProtection.
        PlayerPrefs.SetString(key, string.Format("{0}", shieldProtection.Ticks));
    }

    // Gets this players protection from specified bot - when reaches or passes current time, is deleted
    public DateTime GetBotRealmProtection(string botRealmId)
    {
        string key = GetBotRealmProtectionPlayerPrefKey(botRealmId);
        // A missing key reads as DateTime.MinValue ticks, so no protection comes back as
        // DateTime.MinValue.
        DateTime expiryTime = new DateTime(Convert.ToInt64(GameData.PlayerPrefsKeys.GetStringWithDefault(key, 
            string.Format("{0}", DateTime.MinValue.Ticks))));
        if (expiryTime != DateTime.MinValue && expiryTime <= DateTime.UtcNow)
        {
            // if expiry time is in the past or equal to min value, delete the protection prefs
            DeleteBotRealmProtection(botRealmId);
        }
        // An expired value is deleted from prefs but still returned, so callers must compare it
        // with the current time themselves.
        return expiryTime;
    }

    public void DeleteBotRealmProtection(string botRealmId)
    {
        string key = GetBotRealmProtectionPlayerPrefKey(botRealmId);
        // only delete preference if it exists to avoid flush
        if (Convert.ToInt64(GameData.PlayerPrefsKeys.GetStringWithDefault(key, string.Format("{0}", DateTime.MinValue.Ticks))) != DateTime.MinValue.Ticks)
        {
            PlayerPrefs.DeleteKey(key);
        }
    }

    public string GetBotRealmProtectionPlayerPrefKey (string botRealmId)
    {
        // Keys are scoped by the active realm's slot: slot 2 with bot id abc gives the prefix
        // followed by "2_abc"; this needs a non-null active realm.
        return kPlayerPrefsKeyBase_BRIDProtection + string.Format("{0}_{1}", GetActiveRealm().data.slot, botRealmId);
    }

    // Saves this players revenge status against specified player
    // - when a player is attacked by another player, this function will typically be called to update player prefs
    public void SavePlayerRevengeStatus(string attackRealmId, DateTime revenageAttackTime)
    {
        // if no timestamp or if invalid, delete key
        if (revenageAttackTime == DateTime.MinValue)
        {
            // if no time stamp, delete the revenge prefs & OUT
            DeletePlayerRevengeStatus(attackRealmId);
            return;
        }

        string key = GetPlayerRevengePlayerPrefKey(attackRealmId);
        PlayerPrefs.SetString(key, string.Format("{0}", revenageAttackTime.Ticks));
    }

    // Gets this players revenge status against specified player - when player is resolved (player.wasAttackedAt < key.timestamp) then prefs are deleted
    public DateTime GetPlayerRevengeStatus(string attackRealmId, DateTime playerWasAttackedAt)
    {
        string key = GetPlayerRevengePlayerPrefKey(attackRealmId);
        DateTime revengeTimeStamp = new DateTime(Convert.ToInt64(GameData.PlayerPrefsKeys.GetStringWithDefault(key,
            string.Format("{0}", DateTime.MinValue.Ticks))));

        // check to see if attacker was attacked again - this implies current attacked has been resolved - indicated player is no longer on players revenge list
        if (revengeTimeStamp != DateTime.MinValue 
            && playerWasAttackedAt > revengeTimeStamp) // if player's attacked at occurred AFTER this players last attack time against player realm id - reflects player has been resolved
        {
            DeletePlayerRevengeStatus(attackRealmId);
        }

        return revengeTimeStamp;
    }

    public void DeletePlayerRevengeStatus(string attackRealmId)
    {
        string key = GetPlayerRevengePlayerPrefKey(attackRealmId);
        // only delete preference if it exists to avoid flush
        if (Convert.ToInt64(GameData.PlayerPrefsKeys.GetStringWithDefault(key, string.Format("{0}", DateTime.MinValue.Ticks))) != DateTime.MinValue.Ticks)
        {
            PlayerPrefs.DeleteKey(key);
        }
    }

    public string GetPlayerRevengePlayerPrefKey (string attackRealmId)
    {
        // Uses the same slot-scoped layout as the bot protection key, with the revenge prefix.
        return kPlayerPrefsKeyBase_PlayerRevenge + string.Format("{0}_{1}", GetActiveRealm().data.slot, attackRealmId);
    }

    private IEnumerator RemoveNewLinesFromPlayerName()
    {
        // Strip the new lines off our name
        string name = Text.StripNewLines(account.name);
        using(UpdatePlayerNameRequest updater = new UpdatePlayerNameRequest(name))
        {
            updater.SendToServer();

            while(!updater.IsComplete)
            {
                yield return null;
            }

            // The account is replaced with the server's copy only when the request neither timed
            // out nor failed and returned an account; otherwise the current account, with its name
            // unchanged, is kept.
            if(!updater.DidTimeout && updater.error == null && updater.response != null && updater.response.account != null)
            {
                account = updater.response.account;
            }
        }
    }
}
