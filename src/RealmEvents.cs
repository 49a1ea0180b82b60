/*
 * Defines the EventArgs payloads the game passes through its event dispatch. They cover realm
 * changes, construction, upgrades and unlocks, currency, purchases, scene and screen changes,
 * login, invites, tutorial steps, messages and client errors. Most are plain field bags filled by
 * their constructors. A few compute values on read (achievement crystals, currency differences,
 * next faction) or map one enum onto another (shop panel to screen name).
 */
using System;
using GarleVel.Player;

#region Realm-related
/// <summary>
/// Chained constructors fill in defaults: the no-argument form gives a null realm, and the
/// one-argument form gives Low priority.
/// </summary>
public class RealmChangedEventArgs : EventArgs
{
	public enum Priority
	{
		Low, High
	}
	
	public GarleVel.Realm.Realm realm;
	public Priority priority;
	
	public RealmChangedEventArgs() : this(null)
	{
	}
	
	public RealmChangedEventArgs(GarleVel.Realm.Realm realm) : this(realm, Priority.Low)
	{
	}
	
	public RealmChangedEventArgs(GarleVel.Realm.Realm realm, Priority priority)
	{
		this.realm = realm;
		this.priority = priority;
	}
}

public class BuildingConstructionCompleteEventArgs : EventArgs
{
	/// <summary>
	/// completedWithCrystals defaults to false when the caller leaves it out.
	/// </summary>
	public GameData.BuildingInstance bldg;
	public int totalOwned;
	public bool completedWithCrystals;

	public BuildingConstructionCompleteEventArgs(GameData.BuildingInstance b, int totalOwned, bool completedWithCrystals = false)
	{
		this.bldg = b;
		this.totalOwned = totalOwned;
		this.completedWithCrystals = completedWithCrystals;
	}
}


public class MultipleBuildingUpgradedEventArgs : EventArgs
{
	/// <summary>
	/// The parameterless constructor leaves bldgs null, so listeners must check for null before
	/// iterating.
	/// </summary>
	public ELNERO_List<GameData.BuildingInstance> bldgs;

	public MultipleBuildingUpgradedEventArgs()
	{
	}

	public MultipleBuildingUpgradedEventArgs(ELNERO_List<GameData.BuildingInstance> bs)
	{
		this.bldgs = bs;
	}
}

public class XPGainedEventArgs : EventArgs
{
	public int xp;
	public XPSource source;
	
	public XPGainedEventArgs(int xpGain, XPSource source)
	{
		this.xp = xpGain;
		this.source = source;
	}
}

/// <summary>
/// Both constructors chain implicitly to the base parameterless constructor, so realm is null and
/// priority is Low unless a caller sets them afterwards.
/// </summary>
public class RealmLevelUpEventArgs : RealmChangedEventArgs
{
	public int newLevel;
	public int oldLevel;
	public int xpEarned;
	/// <summary>
	/// The reward fields and milestoneLevel are not set by either constructor. They stay 0 and
	/// false unless the caller assigns them.
	/// </summary>
	public int goldReward;
	public int ironiteReward;
	public int crystalReward;
	public bool milestoneLevel;
	public XPSource source;
	
	public RealmLevelUpEventArgs()
	{
	}
	
	public RealmLevelUpEventArgs(int newLvl, int oldLvl, int xp, XPSource source)
	{
		this.newLevel = newLvl;
		this.oldLevel = oldLvl;
		this.xpEarned = xp;
		this.source = source;
	}
}


/// <summary>
/// The constraint limits T to RealmItemTemplate types. The building, unit and spell subclasses
/// below only fix T and forward to the three-argument constructor.
/// </summary>
public class UpgradedEventArgs<T> : EventArgs 
	where T : GameData.RealmItemTemplate
{
	public T template;
	public int newLevel;
	public bool completedWithCrystals;
	
	public UpgradedEventArgs()
	{
	}
	
	public UpgradedEventArgs(T t, int lvl, bool completedWithCrystals = false)
	{
		this.template = t;
		this.newLevel = lvl;
		this.completedWithCrystals = completedWithCrystals;
	}
}

public class BuildingUpgradedEventArgs : UpgradedEventArgs<GameData.BuildingTemplate>
{
	public BuildingUpgradedEventArgs(GameData.BuildingTemplate t, int level, bool completedWithCrystals) : base(t, level, completedWithCrystals)
	{
	}
}

public class UnitUpgradedEventArgs : UpgradedEventArgs<GameData.UnitTemplate>
{
	public UnitUpgradedEventArgs(GameData.UnitTemplate t, int level, bool completedWithCrystals) : base(t, level, completedWithCrystals)
	{
	}
}

/// <summary>
/// This type carries a spell and level like SpellUpgradedEventArgs, but it is a separate type
/// deriving straight from EventArgs, so listeners for upgrades do not receive purchases.
/// </summary>
public class SpellPurchasedEventArgs : EventArgs
{
	public GameData.SpellTemplate spell;
	public int level;
	public bool completedWithCrystals;
	
	public SpellPurchasedEventArgs(GameData.SpellTemplate t, int level, bool completedWithCrystals)
	{
		this.spell = t;
		this.level = level;
		this.completedWithCrystals = completedWithCrystals;
	}
};

public class SpellUpgradedEventArgs : UpgradedEventArgs<GameData.SpellTemplate>
{
	public SpellUpgradedEventArgs(GameData.SpellTemplate t, int level, bool completedWithCrystals) : base(t, level, completedWithCrystals)
	{
	}
}

public class UnitUnlockedEventArgs : EventArgs
{
	public GameData.UnitTemplate unit;
	
	public UnitUnlockedEventArgs() : base()
	{
	}
	
	public UnitUnlockedEventArgs(GameData.UnitTemplate template) : base()
	{
		this.unit = template;
	}
}

public class SpellUnlockedEventArgs : EventArgs
{
	public GameData.SpellTemplate spell;
	
	public SpellUnlockedEventArgs() : base()
	{
	}
	
	public SpellUnlockedEventArgs(GameData.SpellTemplate template) : base()
	{
		this.spell = template;
	}
}

/// <summary>
/// The list is created at construction, so earnedAchievements is empty rather than null until the
/// sender fills it.
/// </summary>
public class AchievementChangeEventArg : EventArgs
{
	public System.Collections.Generic.IList<EarnedAchievement> earnedAchievements = new ELNERO_List<EarnedAchievement>();

	public AchievementChangeEventArg()
	{
	}
}

public class AchievementClaimedEventArg : EventArgs
{
	public GameData.AchievementTemplate achievement;
	public int level;

	/// <summary>
	/// Computed on every read by indexing achievementLevels with level. level must be a valid index
	/// into that list, and achievement must be non-null. For example, level 2 reads the
	/// crystalReward of the third entry.
	/// </summary>
	public int crystalsEarned { get { return achievement.achievementLevels[level].crystalReward; } }
	
	public AchievementClaimedEventArg(GameData.AchievementTemplate a, int lvl) : base()
	{
		achievement = a;
		level = lvl;
	}
}

public class ReputationChangeEventArg : EventArgs
{
	public GameData.Faction faction;
	public int newValue;
	public int oldValue;
	
	public ReputationChangeEventArg(GameData.Faction f, int newV, int oldV) : base()
	{
		faction = f;
		newValue = newV;
		oldValue = oldV;
	}
}

/// <summary>
/// The parameterless constructor leaves the currency, both balances and reason at their defaults.
/// </summary>
public class CurrencyBalanceChangeEventArg : EventArgs
{
	public GameData.ResourceCurrency currency;
	public int prevBalance;
	public int newBalance;
	public CurrencySpend reason;
	
	public CurrencyBalanceChangeEventArg() : base()
	{
	}

	public CurrencyBalanceChangeEventArg(GameData.ResourceCurrency c, int prev, int newVal, CurrencySpend reason) : base()
	{
		currency = c;
		prevBalance = prev;
		newBalance = newVal;
		this.reason = reason;
		// a minor patch for instances where the caller assumes this field is set
		this.reason.currency = c;
	}

	// convenience methods
	public bool IsSpend() { return prevBalance > newBalance; }
	/// <summary>
	/// Together with IsSpend, this compares the two balances. For example, prev 100 and new 70 give
	/// IsSpend true, IsEarn false and Diff -30; equal balances make both false and Diff 0.
	/// </summary>
	public bool IsEarn() { return newBalance > prevBalance; }
	public int Diff() { return newBalance - prevBalance; }

};

public class SceneChangeStartEvent : EventArgs
{
	public GameScene currentScene;
	public GameScene nextScene;
	
	public SceneChangeStartEvent(GameScene currentGameScene, GameScene newScene) : base()
	{
		this.currentScene = currentGameScene;
		this.nextScene = newScene;
	}
}

public class SceneChangeEventArg : EventArgs
{
	public GameScene scene;
	public double loadTime;

	public SceneChangeEventArg(GameScene scene, double loadTimeSeconds) : base()
	{
		this.scene = scene;
		this.loadTime = loadTimeSeconds;
	}
}

public class ScreenDisplayedEventArg : EventArgs
{
	/// <summary>
	/// A static lookup from shop panel to analytics screen name, built with ShopComparer as the key
	/// comparer, so the comparer decides which Shop keys count as equal.
	/// </summary>
	private static System.Collections.Generic.Dictionary<GameData.Shop, ScreenNames> SHOP_PANEL_TO_SCREEN_NAME =
		new System.Collections.Generic.Dictionary<GameData.Shop, ScreenNames>(GameData.ShopComparer.Comparer) 
	{
		{GameData.Shop.CURRENCY,	ScreenNames.StoreTreasure},
		{GameData.Shop.DEFENCES,	ScreenNames.StoreDefenses},
		{GameData.Shop.PACKAGES,	ScreenNames.StoreGamePacks},
		{GameData.Shop.PRODUCTIVITY,ScreenNames.StoreArmy},
		{GameData.Shop.RESOURCES,	ScreenNames.StoreResources},
		{GameData.Shop.SPECIAL_OFFERS, ScreenNames.StoreDecorations},
		{GameData.Shop.SUMMON_GATES,ScreenNames.StoreProtection},
		{GameData.Shop.HALFLING,	ScreenNames.StoreHalfling}
	};
	
	public ScreenNames screen;
	
	public ScreenDisplayedEventArg(ScreenNames name) : base()
	{
		this.screen = name;
	}
	
	public ScreenDisplayedEventArg(GameData.Shop shopPanel) : base()
	{
		// The indexer throws KeyNotFoundException for any Shop value not listed in the map above.
		this.screen = SHOP_PANEL_TO_SCREEN_NAME[shopPanel];
	}
}

public class LoginCompleteEventArg : EventArgs
{
	public bool success;
	public GamePlatform platform;
	public string errorReason;
	
	/// <summary>
	/// errorReason stays null when the caller omits it, as on a successful login.
	/// </summary>
	public LoginCompleteEventArg(bool success, GamePlatform platform, string err = null) : base()
	{
		this.success = success;
		this.platform = platform;
		this.errorReason = err;
	}
}

public class NewRealmCreatedEventArg : EventArgs
{
	public GameData.Faction realmFaction;
	public int slotUsed;
	public GarleVel.Realm.Realm newRealm;
	
	public NewRealmCreatedEventArg(GameData.Faction f, int slot, GarleVel.Realm.Realm realm)
	{
		realmFaction = f;
		slotUsed = slot;
		newRealm = realm;
	}
}

public class StoreUpdatedEventArg : EventArgs
{
	public GameData.StoreDefinition storeDef;

	public StoreUpdatedEventArg(GameData.StoreDefinition storeDef)
	{
		this.storeDef = storeDef;
	}
}

public class InAppPurchaseEvent : EventArgs
{
	public string productId;
	public int crystalsPurchased;
	public int cashValueUSD;
	public TxStatus status;
	public string errorMessage;
	public string transactionId;
	public string productName;
	public string currencyCode;
	public string storeId;

	/// <summary>
	/// Copies the purchase into flat fields. transactionId stays null when the purchase has no
	/// transaction.
	/// </summary>
	public InAppPurchaseEvent(Purchase p)
	{
		productId = p.item.GetProductId();
		// The item's crystal value is multiplied by quantity. For example, 500 crystals times 2
		// gives 1000.
		crystalsPurchased = p.item.CrystalValue() * p.quantity;
		// A negative priceInCentsUSD means no store price is available, so the item's cost times
		// quantity is used instead. For example, cost 499 and quantity 2 gives 998. A non-negative
		// store price is copied as is, without multiplying by quantity.
		if (p.priceInCentsUSD < 0) 
		{
			cashValueUSD = p.item.cost.cost* p.quantity;
		} 
		else 
		{
			cashValueUSD = p.priceInCentsUSD;
		}
		
		status = p.status;
		errorMessage = p.errorMsg;
		if (p.transaction != null)
		{
			transactionId = p.transaction.productIdentifier;
		}
		productName = p.item.name;
		currencyCode = p.currencyCode;
		storeId = p.storeId;
	}
}

/// <summary>
/// crystalCost is stored exactly as passed in; it is not multiplied by quantity here.
/// </summary>
public class VGPurchaseEvent : EventArgs
{
	public GameData.VirtualGoodTemplate item;
	public string storeId;
	public int quantity;
	public int crystalCost;

	public VGPurchaseEvent(string storeId, GameData.VirtualGoodTemplate item, int qty, int cost)
	{
		this.storeId = storeId;
		this.item = item;
		this.quantity = qty;
		this.crystalCost = cost;
	}
}

public class AdHocCrystalSpendEvent : EventArgs
{
	public int numCrystalsSpent;
	public CurrencySpend type;
	
	public AdHocCrystalSpendEvent(int crystals, CurrencySpend type)
	{
		this.numCrystalsSpent = crystals;
		this.type = type;
	}
}
#endregion

/// <summary>
/// Reports completion of one tutorial step with its duration. The optional string and bool fields
/// are only filled for the steps they concern.
/// </summary>
public class FUXStepCompleteEventArgs : EventArgs
{
	public enum Step
	{
		/// <summary>
		/// The steps use implicit consecutive values starting at 0 for UNDEFINED. Inserting,
		/// removing or reordering a member changes the numeric value of every member after it.
		/// </summary>
		UNDEFINED,

		// Movie & faction selection
		StartMovie,
		FinishMovie,
		StartChooseFaction,
		FactionPicked,

		// First battle
		StartFirstBattle,
		CommandArmyClicked,
		DeployWarband, 				// tip
		DrawWarpath,
		SpellDialogue,				// tip
		UseSpell,					// tip
		DeploySiegeUnit,
		BattleSummary,				// tip
		CompleteFirstBattle,

		// Base init / clean-up
		StartRealmInit,

		// Dialogue 1: the Summon Game
		SummonGameDialogueClicked,
		TapSummonGate,

		// Dialogue 2: Stronghold, recruit defenders
		StrongholdDialogueClicked,

		// Dialogue 3: Construction site, resume construction
		ConstructionSiteDialogueClicked,

		// Dialogue 4: Bastion, recruit warband
		BastionDialogueClicked,
		BastionClicked,
		BastionUnitsButtonClicked,
		RecruitAllBastionUnits,

		// Dialogue 5: Training battle
		SurpriseAttackDialogue,
		ThatWasCloseDialogue,
		WarbandDialogue,  					// tip Warband Formation Window
		BarracksClicked,
		BarracksUnitButtonClicked,			// tip War Sugar insight window line 2
		RecruitAllBarracksUnits,			// Confirm

		// Dialogue 6: Deploy warband
		BattleDialogue,

		// Dialogue 7: Quest Tome
		QuestButtonClicked,

		// Dialogue 8: Siege quest
		FirstQuestClicked,
		FirstQuestAttackButtonClicked,
		FirstQuestBattleStart,

		// Dialogue 10: Home realm protection
		DefeatOrcsDialogueClicked,

		// Tip: deploy warband
		QuestBattleDeployWarband,			// tip
		QuestBattleSummary,					// tip
		QuestBattleComplete,

		// Dialogue 11: Protection spell
		StartHomeRealmProtection,
		ProtectionDialogueClicked,
		ClickProtectionButton,				// tip

		// Dialogue 12: Farewell
		FarewellDialogueClicked,

		// Dialogue 14: Faction selection, not used anymore
		FactionConfirmationDialogueClicked,	 // deprecated in March 2014

		// Dialogue 15: Name player
		EnterNameDialogueComplete,
	
		// Final step
		CreatePlayerRealm,					// Faction picker actions end here (created realm with faction + name)
		EndFUX,								// Relegated to a "last ditch" clean-out of stuff, only invoked if createRealm threw an exception
	}

	public Step step;
	public double durationSeconds;
	// skip button hit?
	public bool skipped = false;
	// skip button hit in movie, which is implied when "FinishMovie" step is returned
	public bool skippedMovie = false;
	// which faction did the sap pick? captured with the first event enum
	public string factionPickedAtStart;
	// helps with step "QuestBattleSummary", "none" if not clicked, "confirm" if Yes selected in dialog box
	public string questBattleHealAllClicked;
	// click "Yes" or "No" on the dialog boxes that ask you confirm your faction choice
	public string factionConfirmYesNoClicked;

	public FUXStepCompleteEventArgs(Step fuxPhase, double durationSeconds, bool skipped = false, bool skippedMovie = false, 
										string factionPicked = null, string healAllClicked = null, string factionConfirmYesNo = null) : base()
	{
		this.step = fuxPhase;
		this.durationSeconds = durationSeconds;
		this.skipped = skipped;
		this.skippedMovie = skippedMovie;
		this.factionPickedAtStart = factionPicked;
		this.questBattleHealAllClicked = healAllClicked;
		this.factionConfirmYesNoClicked = factionConfirmYesNo;
	}
}

/// <summary>
/// This message event carries no data, so the shared Default instance can be passed on every fire;
/// the three classes after it follow the same pattern.
/// </summary>
public class NewBGMessagesEventArgs : System.EventArgs
{
	public static readonly NewBGMessagesEventArgs Default = new NewBGMessagesEventArgs();
}

public class ReadBGMessagesEventArgs : System.EventArgs
{
	public static readonly ReadBGMessagesEventArgs Default = new ReadBGMessagesEventArgs();
}

public class NewInboxMessagesEventArgs : System.EventArgs
{
	public static readonly NewInboxMessagesEventArgs Default = new NewInboxMessagesEventArgs();
}

public class ReadInboxMessagesEventArgs : System.EventArgs
{
	public static readonly ReadInboxMessagesEventArgs Default = new ReadInboxMessagesEventArgs();
}

public class RealmSwitchEventArgs : EventArgs
{
	public GarleVel.Realm.Realm newRealm;
	
	public RealmSwitchEventArgs() : base()
	{
	}

	public RealmSwitchEventArgs(GarleVel.Realm.Realm r) : base()
	{
		this.newRealm = r;
	}

	/// <summary>
	/// Computed on each read; when newRealm is null it returns Faction.NONE instead of throwing.
	/// </summary>
	public GameData.Faction nextFaction { get { return newRealm == null ? GameData.Faction.NONE : newRealm.faction; } }
}

public class PlayerStatsChangedEventArgs : EventArgs
{
	public GarleVel.Player.PlayerAccount account;
	
	public PlayerStatsChangedEventArgs() : base()
	{
	}
	
	public PlayerStatsChangedEventArgs(GarleVel.Player.PlayerAccount acct) : base()
	{
		this.account = acct;
	}
}

public class GameRatedEventArgs : System.EventArgs
{
	/// <summary>
	/// No constructor sets this value, so the sender assigns it after construction.
	/// </summary>
	public string ratingValue { get; set; }

	public GameRatedEventArgs() : base()
	{
	}
}

public class InviteSentEventArgs : EventArgs
{
	public enum InviteType
	{
		Undefined, SMS, Facebook
	}
	
	public InviteType type;
	public int targetCount;
	public ScreenNames screenName;

	public InviteSentEventArgs()
	{
	}

	/// <summary>
	/// targets defaults to 1. FriendInvite passes -1 when the Facebook response cannot be read.
	/// </summary>
	public InviteSentEventArgs(InviteType t, int targets = 1, ScreenNames screen = ScreenNames.Undefined) : base()
	{
		this.type = t;
		this.targetCount = targets;
		this.screenName = screen;
	}
}

public class DailyBonusClaimedEventArgs : EventArgs
{
	public int crystalsAwarded;

	public DailyBonusClaimedEventArgs()
	{
	}

	public DailyBonusClaimedEventArgs(int crystals)
	{
		crystalsAwarded = crystals;
	}
}

public class GameClientErrorEventArgs : EventArgs
{
	public enum ErrorType
	{
		Undefined,
		ContentUnpackError,
		AMBundleListDLFailure,
		AMBundleDLFailure,
		AMManifestDLFailure,
		ResourceCapacityOverflow,
		UnitUpgradeError,
		IAPProductListFailure,
		BundleLoadFailure,
		ClientError,
		ClientException,
		Counter
	}
	
	public ErrorType type;
	public string message;
	
	public GameClientErrorEventArgs(ErrorType type, string message)
	{
		this.type = type;
		this.message = message;
	}
}

/// <summary>
/// Event args for battlegrounds endpoint
/// </summary>
public class BattlegroundsDataUpdateEventArgs : System.EventArgs
{
	/// <summary>
	/// The values are explicit, so they stay the same if members are reordered.
	/// </summary>
	public enum UpdateType
	{
		Undefined = 0,
		All = 1,
		Combat = 2,
		Voting = 3,
		CombatAndVoting = 4,
		Points = 5
	}

	public UpdateType type;

	public BattlegroundsDataUpdateEventArgs(UpdateType type)
	{
		this.type = type;
	}
}
