/// <summary>
/// Names the game's screens, normal ones first, then BG, chat and later additions, with Undefined
/// as zero and NumScreenNames closing the list.
/// </summary>
public enum ScreenNames
{
	Undefined = 0,

	// Normal Screens
	RealmView,
	BattleView,
	PreBattle,
	BattleGameplay,
	BattleSummary,
	MapView,
	SplashScreen,
	LoadingScreen,
	IntroMovie,
	SelectFaction,
	ManageFactions,
	StoreHub,
	StoreDecorations,
	StoreResources,
	StoreTreasure,
	StoreProtection,
	StoreDefenses,
	StoreGamePacks,
	StoreArmy,
	Settings,
	LeaderboardGlobalTab,
	LeaderboardNationalTab,
	LeaderboardFriendTab,
	InboxDefenseTab,
	InboxOffenceTab,
	InboxMessagesTab,
	UpgradeBuilding,
	ManageBasion,
	ManageBarracks,
	QuestMap,
	QuestMapLocationInfo,
	QuestMapQuestInfo,

	HelpScreen,
	FriendsScreen,
	BuildingInfo,
	ManageWarbands,
	ManageElders,
	UpgradeUnits,
	ManageSpells,

	// BG Screens
	BGOverviewOverviewTab,
	BGOverviewBattlesTab,
	BGOverviewMessagesTab,
	BGMap,
	BGWelcome,
	BGSelectFaction,
	BGRealmSwitch,
	BGSelectDifficulty,
	BGLeaderboardAllTab,
	BGLeaderboardHumansTab,
	BGLeaderboardTeguTab,
	BGLeaderboardDwarvesTab,
	BGLegend,
	BGTutoriaMapView,
	BGTurorialScoringView,
	BGTurorialVotingView,
	BGBattleView,
	BGVoteView,
	BGBattleSummary,

	//Chat Screens
	Chat,

	//Red Blue Screens
	RBView,

	/// <summary>
	/// Placed after RBView, these take values that leave every earlier entry's value unchanged.
	/// </summary>
	LeaderboardWeeklyTab, //BL-3858
	LeaderboardWeeklyHistory, //BL-3970
	InboxRewardsTab, //BL-3858

	StoreHalfling, //BL-4062
	Inventory, //BL-4058
	GuildOptionsDialog, //BL-4252

	BGEventStats, //BL-4418
	BGEventLeader, //BL-4418
	BGEventPrizes, //BL-4418
	BGEventPrevious, //BL-4418

	/// <summary>
	/// Because every entry after Undefined takes the next integer, NumScreenNames equals the number
	/// of entries before it, counting Undefined; inserting an entry anywhere above shifts every
	/// later value and this count.
	/// </summary>
	NumScreenNames,
}
