/*
 * Describes one spending of game resources: a reason from the Reason enum, an optional currency, a
 * list of resource costs and a string-to-string metadata map keyed by the MetaData constants. The
 * constructors chain so that each sets the reason first and then adds up to three metadata pairs,
 * turning each value into a string. Spend applies the costs to the player's active realm and
 * passes itself along, so SpendResource receives the reason and metadata.
 */
using System.Collections.Generic;

public class CurrencySpend
{
  public enum Reason
  {
    Undefined,
    DoNotTrack,

    SpeedUpConstruction,
    SpeedUpBuildingUpgrade,
    SpeedUpUnitTraining,
    SpeedUpUnitUpgrade,
    SpeedUpSpellUpgrade,

    Gold,
    Ironite,
    FreeUpWorker,
    Workshop,
    Protection,
    Advisor,
    VGPackage,
    BGRealmSwitch,
    BGBattle,
    BGBattleBoost,
    RecruitUnitBarracks,
    UpgradeUnit,
    HealUnits,
    BuyBuilding,
    UpgradeBuilding,
    BuySpell,
    UpgradeSpell,
    PvpBattle,
    Looted,
    RefillCharge,
    MakeWish,
    CollectedFromMine,
    RecruitUnitAtEndBattle,
    BuySpellAtEndBattle,
    FinishRecruitUnitAtEndBattle,

    ClaimTournamentReward,
    ClaimBGReward,
    
    RecruitUnitBastion,
    /// <summary>
    /// NumReasons follows the last real reason, so its value equals the number of reasons before
    /// it.
    /// </summary>
    NumReasons
  }

  public class MetaData
  {
    public const string CURRENT_LEVEL      = "curLvl";
    public const string NEXT_LEVEL         = "nxtLvl";
    public const string COUNT              = "count";
    public const string BUILDING_TEMPLATE  = "bldgTmpID";
    public const string BUILDING_INSTANCE  = "bldgInstID";
    public const string UNIT_TEMPLATE      = "unitTmpID";
    public const string UNIT_INSTANCE      = "unitInstID";
    public const string SPELL_TEMPLATE     = "spellTmpID";
    public const string SPELL_INSTANCE     = "spellInstID";

    public const string FACTION            = "faction";
    public const string MISSING_RESOURCE   = "missResource";
    public const string RESOURCE_AMOUNT    = "resourceAmt";
    public const string CORE_REASON        = "coreReason";
  }

  protected GameData.ResourceCurrency mCurrency;
  protected Reason mReason;
  protected Dictionary<string, string> mMetaData;
  protected IList<GameData.ResourceCost> mCosts;

  public GameData.ResourceCurrency currency { get { return mCurrency; } set { mCurrency = value; } }
  public Reason reason { get { return mReason; } set { mReason = value; } }
  /// <summary>
  /// Stays null until the first AddMetaData call, so a spend built without metadata returns null
  /// here rather than an empty map.
  /// </summary>
  public Dictionary<string,string> metaData { get { return mMetaData; } }
  public IList<GameData.ResourceCost> costs { get { return mCosts; } set { mCosts = value; } }

  /// <summary>
  /// These are shared static instances, so setting currency, reason or costs on one changes it for
  /// every caller that uses it.
  /// </summary>
  public static CurrencySpend DoNotTrack = new CurrencySpend(Reason.DoNotTrack);
  public static CurrencySpend Undefined = new CurrencySpend(Reason.Undefined);

  /// <summary>
  /// An empty spend for the one who fills it (RealmController.StartAttack sets the reason and costs).
  /// </summary>
  public CurrencySpend() : this(Reason.Undefined)
  {
  }

  public CurrencySpend(Reason reason)
  {
    mReason = reason;
  }

  public CurrencySpend(GameData.ResourceCurrency currency, Reason reason) : this(reason)
  {
    mCurrency = currency;
  }

  public CurrencySpend(Reason reason, string metaDataKey, object metaDataValue) : this(reason)
  {
    // ToString is called on the value, so a null value throws NullReferenceException before
    // anything is stored.
    AddMetaData(metaDataKey, metaDataValue.ToString());
  }

  public CurrencySpend(Reason reason, string metaDataKey1, object metaDataValue1, string metaDataKey2, object metaDataValue2)
      : this(reason, metaDataKey1, metaDataValue1)
  {
    AddMetaData(metaDataKey2, metaDataValue2.ToString());
  }

  public CurrencySpend(Reason reason, string metaDataKey1, object metaDataValue1, string metaDataKey2, object metaDataValue2, string metaDataKey3, object metaDataValue3)
      : this(reason, metaDataKey1, metaDataValue1, metaDataKey2, metaDataValue2)
  {
    AddMetaData(metaDataKey3, metaDataValue3.ToString());
  }

  /// <summary>
  /// Takes the costs from the player's active realm, each never below zero.
  /// </summary>
  public void Spend()
  {
    GameData.RealmInstance data = PlayerDataManager.Instance.GetActiveRealm().data;
    // mCosts must be set before this call. Costs are applied in list order, with one SpendResource
    // call for each.
    for (int i = 0; i < mCosts.Count; ++i)
    {
      data.SpendResource(mCosts[i].resource, mCosts[i].cost, this);
    }
  }

  public void AddMetaData(string key, string value)
  {
    if ( mMetaData == null )
    {
      // Created lazily with capacity 2, which fits the one- or two-pair constructors; it grows if
      // more pairs are added.
      mMetaData = new Dictionary<string, string>(2);
    }

    // Dictionary.Add throws ArgumentException on a duplicate key, so the same key cannot be stored
    // twice, even through the chained constructors.
    mMetaData.Add(key, value);
  }
}
