/// <summary>
/// The states a purchase transaction goes through, with fulfillment handled as its own steps after
/// the purchase.
/// </summary>
public enum TxStatus
{
	/// <summary>
	/// Unknown is 0, so a default value reads as Unknown.
	/// </summary>
	Unknown = 0,
	InProgress,
	Success,
	Failure,
	Cancelled,
	AwaitConfirmation,
	FulfillmentInProgress,
	FulfillmentFailure
}

/// <summary>
/// The progress of one step in a multi-step process.
/// </summary>
public enum StepStatus
{
	NOT_STARTED,
	IN_PROGRESS,
	COMPLETE,
	FAILED,
}

/// <summary>
/// Identifies each kind of request sent to the game, chat and battlegrounds servers. UNDEFINED
/// comes first, so it is the default value.
/// </summary>
public enum GameRequests
{
	UNDEFINED,
	GET_SESSION,
	LOAD_REALM,
	CREATE_REALM,
	GET_VERSION,
	UPDATE_REALM,
	LOAD_BULK_REALMS,
	UPDATE_CURRENCY,
	LOOKUP_ACCOUNT,
	IAP_FULFILLMENT,
	SECONDARY_DATA_LOAD,
	UPDATE_ACCOUNT_IDENTITY,
	DELETE_ACCOUNT_IDENTITY,
	UPDATE_ACCOUNT_DEMOGRAPHICS,
	REQUEST_LEADERBOARD,
	FIND_MATCH,
	START_BATTLE,
	END_BATTLE,
	ACCOUNT_SWITCH,
	LOAD_REPLAY,
	UPDATE_ACCOUNT_ACTIVE_REALM,
	GET_INBOX_MESSAGES,
	GET_NEW_INBOX_MESSAGES,
	UPDATE_FRIENDS,
	UPDATE_PLAYER_STATS,
	UPDATE_PLAYER_ACHIEVEMENTS,
	CLAIM_ACHIEVEMENT_REWARD,
	UPDATE_BATTLE,
	CLAIM_BONUS,
	CHAT_MESSAGE,
	CHAT_REPORT,
	CHAT_ROOM_STATUS,
	BATTLEGROUNDS_DATA,
	BATTLEGROUNDS_REQUEST_LEADERBOARD,
	BATTLEGROUNDS_EVENT_LEADERBOARD,
	REGISTER_PUSH_TOKEN,
	BATTLEGROUNDS_JOIN,
	BATTLEGROUNDS_VOTING,
	GET_BG_MESSAGES,
	GET_NEW_BG_MESSAGES,
	BATTLEGROUNDS_ATTACK,
	BATTLEGROUNDS_ATTACK_RESULT,
	BATTLEGROUNDS_SWITCHREALM,
	BATTLEGROUNDS_DIFFICULTY,
	BATTLEGROUNDS_CLAIM_REWARD,
	FLAG_REALM,
	PLAYER_RANDOM_NAMES,
	DEBUG_RATE_MATCH,
	FIND_PVP_TARGETS,
	GENERATE_ACCT_LINK_TOKEN,
	UPDATE_PLAYER_TAGS,
	LOAD_STORE_DATA,
	ABORT_BATTLE,
	GET_TOURNAMENTS_STATUS,
	CLAIM_REWARD,
	SECONDARY_DATA_LOAD_LITE,
	USE_INVENTORY_ITEM,
	GUILD_CREATE,
	GUILD_LEAVE,
	GUILD_ROLE_CHANGE,
	GUILD_LOOKUP,
	GUILD_UNIT_CONTRIBUTION,
	GUILD_DONATE,
	GUILD_KICK_MEMBER,
	GUILD_PROCESS_JOIN,
	GUILD_REMOVE_GUILD_HALL_UNITS,
	GUILD_REQUEST_TO_JOIN,
	GUILD_UPDATE,
	GUILD_INVITE,
	GUILD_LIST,
	GUILD_MESSAGE,
	INBOX_DELETE,
}

/// <summary>
/// Whether a currency change removes or adds funds.
/// </summary>
public enum CurrencyTransactionType
{
	SPEND,
	ADD
}

/// <summary>
/// Where a crystal award came from. Undefined is the default value.
/// </summary>
internal enum CrystalAwardSource
{
	Undefined,
	/// <summary>
	/// Defines that this reward came from completing an Achievement
	/// </summary>
	Achievement,
	/// <summary>
	/// Defines this reward came from Daily Bonus
	/// </summary>
	DailyBonus,
	/// <summary>
	/// Defines that this reward came from an In-App purchase, (e.g. purchased Crystals directly)
	/// </summary>
	InAppPurchase,
	/// <summary>
	/// Defines that this reward came by winning a Tournament
	/// </summary>
	TournamentReward,
	/// <summary>
	/// Defines that this reward came as a Battlegrounds Reward
	/// </summary>
	 BGReward,
}

/// <summary>
/// Where an XP award came from. Undefined is the default value.
/// </summary>
public enum XPSource
{
	Undefined,
	/// <summary>
	/// Defines that this reward came from completing an Achievement
	/// </summary>
	Achievement,
	DebugTool,
	/// <summary>
	/// Defines that this reward came from winning a normal PVP battle
	/// </summary>
	PVPBattle,
	Quest,
	/// <summary>
	/// Defines that this reward came from winning a battle on the Battlegrounds
	/// </summary>
	BattleGroundsBattle,
	/// <summary>
	/// Rewarded when building a building in the game, (Research, Training..etc)
	/// </summary>
	BuildingConstruction,
	/// <summary>
	/// Rewarded when upgrading a building in the game, (Research, Training..etc)
	/// </summary>
	BuildingUpgrade
}


/// <summary>
/// What led to a battle. Undefined is the default, kept apart from an explicit None.
/// </summary>
public enum BattleTrigger
{
	Undefined,
	None,
	FUX,
	Match,
	Leaderboard,
	Revenge,
	ViewRealm,
	BattleGrounds
}

/// <summary>
/// Which backend server a request is sent to.
/// </summary>
public enum ServerType
{
	GAME_SERVER,
	CHAT_SERVER,
	BATTLEGROUNDS_SERVER
}
