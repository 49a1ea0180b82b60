using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using GameData;
using GarleVel.Realm;
using GarleVel.Utils;

public class BattleEndHUDPrefabItem : HUDPrefabItem {

  //NOTE: This timer length is here so it can be manipulated easily without needing to manipulate the actual 
  // length of the battle.  That may be too drastic.
  const int TIMEOUT_SECONDS = 540;

  public GameObject healdeadBuyGO;
  public GameObject reputationGO;
  public GameObject healGO;
  public GameObject deadGO;
  public GameObject spellGO;
  public GameObject continueGO; // collector for new continue button (and a 'sms' and 'taunt' buttons)
  public GameObject topRightGO; // just contains achievement and chest buttons
  public Vector3 healdeadBuyPosWithSpells = new Vector3(0, -152, 0);
  public Vector3 healdeadBuyPosWithoutSpells = new Vector3(0, -200, 0);
  public UIGrid deadUnitArea;
  public UIGrid healUnitArea;
  public UIGrid buySpellArea;
  public UIGrid unitReputationArea;
  public ELNERO_UILabel victoryLabel;
  public ELNERO_UILabel totalDamageLabel;
  public ELNERO_UILabel noInjuredLabel;
  public ELNERO_UILabel noCasualtiesLabel;
  public ELNERO_UIButton healAllButton;
  public ELNERO_UILabel healAllCostLabel;
  public ELNERO_UIButton recruitButton;
  public ELNERO_UILabel recruitCostLabel;
  public ELNERO_UIButton spellButton;
  public ELNERO_UILabel spellCostLabel;
  public ELNERO_UIButton continueButton;
  public ELNERO_UIButton smsButton;
  public ELNERO_UIButton tauntButton;
  public ELNERO_UILabel healedLabel;
  public ELNERO_UILabel recruitedLabel;
  public ELNERO_UILabel refilledLabel;
  public ELNERO_UILabel academyUpdagradingLabel;
  public GameObject timerGO;
  public ELNERO_UILabel timerLabel;
  public ELNERO_UIButton finishNowButton;
  public ELNERO_UILabel finishNowCostLabel;
  public GameObject percOffGO;
  public ELNERO_UILabel percOffLabel;
  private List<GUIUnitCard> cards = new ELNERO_List<GUIUnitCard>(50);
  private UIScrollView healScrollView;
  private UIScrollView deadScrollView;
  private UIScrollView spellScrollView;
  private List<GameData.UnitInstance> recruitedUnits = new ELNERO_List<GameData.UnitInstance>();
  private ELNERO_List<Unit> damagedUnits;
  private ELNERO_List<Unit> deadUnits;
  private ELNERO_List<Spell> usedSpells;
  private int healAllCost = 0;
  private int recruitAllCost = 0;
  private int buyAllSpellCost = 0;
  private int numStars = -1;
  private BattleCompletionEventArgs currentBattleCompleteEvent;
  private GUIBattlegroundBar battlegroundBar;
  public GameObject LootGroup_pve;
  public GameObject LootGroup_pvp;
  public ELNERO_UILabel goldLootLabel_pve;
  public ELNERO_UILabel ironiteLootLabel_pve;
  public ELNERO_UILabel goldLootLabel_pvp;
  public ELNERO_UILabel ironiteLootLabel_pvp;
  public ELNERO_UILabel trophiesLabel;
  public GameObject speedBonus;
  public UITweener[] starTweeners;
  private Dictionary<UILabel, IEnumerator> deferredLootUpdates = new Dictionary<UILabel, IEnumerator>();
  private System.DateTime autoContinueTime = System.DateTime.MaxValue;
  private bool shouldTimeout;

  //BATTLEGROUNDS ADDITIONS
  public GameObject[] SecondScreenObjects = new GameObject[] { };
  public GameObject[] FirstScreenObjects = new GameObject[] { };
  public GameObject[] ScaleTweenObjects = new GameObject[] { };

  public UISprite attackerSprite;
  public UISprite defenderSprite;
  public ELNERO_UILabel PlayerNameLabel;
  public ELNERO_UILabel PlayerRankLabel;
  public UISprite PlayerRankSprite;
  public UISprite CloudBackground;
  public GameObject battleBarContainer;
  public ELNERO_UILabel PointsLabel;
  public ELNERO_UILabel VotesLabel;
  public ELNERO_UILabel VotesEarnedLabel;
  public UIWidget Votes;
  public ELNERO_UILabel ForFactionLabel;
  public GameObject pointsDoublerGO;
  public ELNERO_UILabel pointsDoublerLabel;
  public CountdownLabel TimeRemainingLabel;
  public BattlegroundsAttackResultEventArgs results;
  private BattleViewHUDManager _hudManager;
  private bool SecondScreenShowing = false;

  public event System.EventHandler<System.EventArgs> OnContinueClickReplacer;

  private BattleViewHUDManager hudManager {
    get {
      if (_hudManager == null) {
        _hudManager = gameObject.GetComponentInParents<BattleViewHUDManager>();
      }
      return _hudManager;
    }
  }

  private bool pointsDoubler = false; //special big encounters
  public bool PointsDoubler{
    get{
      return pointsDoubler;
    }
    set{
      pointsDoubler = value;
    }
  }  

  protected override void Awake() {
    base.Awake();
    bool isSmsAvail = false;
    if (Prime31.EtceteraAndroid.isSMSComposerAvailable()) {
      isSmsAvail = true;
    }
    smsButton.gameObject.SetActive(isSmsAvail);
  }
  public override void Show() {
    base.Show();
    bool isFueAndShouldHideStuff = Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_EndBattle_HideAllButStars;
    if (isFueAndShouldHideStuff) {
      if (this.reputationGO != null) {
        this.reputationGO.SetActive(false);
      }
      if (this.LootGroup_pve != null) {
        this.LootGroup_pve.SetActive(false);        
      }

      if (this.LootGroup_pvp != null) {
        this.LootGroup_pvp.SetActive(false);        
      }

      if (this.healdeadBuyGO != null) {
        this.healdeadBuyGO.SetActive(false);        
      }

      if (this.healGO != null) {
        this.healGO.SetActive(false);        
      }

      
      if (this.deadGO != null) {        
        this.deadGO.SetActive(false);        
      }
      if (this.spellGO != null) {        
        this.spellGO.SetActive(false);        
      }
      
      if (this.continueGO != null) {
        this.continueGO.SetActive(false);
      }
      
      if (this.topRightGO != null) {        
        this.topRightGO.SetActive(false);        
      }
      
    } else {
      UpdateSpellGO();
      
      if (this.healGO != null) {
        this.healGO.SetActive(true);        
      }
      
      if (this.deadGO != null) {        
        this.deadGO.SetActive(true);        
      }
      
      if (this.continueGO != null) {
        this.continueGO.SetActive(true);
      }
      
      if (this.topRightGO != null) {
        this.topRightGO.SetActive(true);
      }
      if (tauntButton != null) {
        tauntButton.gameObject.SetActive(ShouldShowTauntButton());
      }
      if (healScrollView == null) {
        healScrollView = healUnitArea.gameObject.GetComponentInParents<UIScrollView>();
      }
      if (healScrollView != null && healScrollView.panel != null) {
        healScrollView.ResetPosition();
        healUnitArea.repositionNow = true;
      }
      if (deadScrollView == null) {
        deadScrollView = deadUnitArea.gameObject.GetComponentInParents<UIScrollView>();
      }
      if (deadScrollView != null && deadScrollView.panel != null) {
        deadScrollView.ResetPosition();
        deadUnitArea.repositionNow = true;
      }
      if (spellScrollView == null) {
        spellScrollView = buySpellArea.gameObject.GetComponentInParents<UIScrollView>();
      }
      if (spellScrollView != null && spellScrollView.panel != null) {
        spellScrollView.ResetPosition();
        buySpellArea.repositionNow = true;
      }
    }

    isShowingTimer = false;
    hasTauntBeenUsed = false;

    StartCoroutine(RunEndOfBattleSequence());
  }
  public override void Hide() {
    base.Hide();
  }
  public override void OnDeactivated() {
    StopAllCoroutines();
    deferredLootUpdates.Clear();
    ReturnUnitCards();
    numStars = -1;
    base.OnDeactivated();
  }

  private void ReturnUnitCards() {
    GUIUnitCard card;
    for (int i = 0; i < cards.Count; ++i) {
      card = cards[i];
      if (card != null) {
        card.Reset();
        GUIUnitCard.Release(card);
      }
    }
    cards.Clear();
  }
  private void UpdateSpellGO() {
    if (healdeadBuyGO != null) {
      healdeadBuyGO.SetActive(true);
    }

    if(usedSpells != null && usedSpells.Count > 0) {
      if (spellGO != null) {
        spellGO.SetActive(true);
      }
      
      if (healdeadBuyGO != null) {
        healdeadBuyGO.transform.localPosition = healdeadBuyPosWithSpells;
      }
    } else {
      if(spellGO != null) {
        spellGO.SetActive(false);
      }
      
      if(healdeadBuyGO != null) {
        healdeadBuyGO.transform.localPosition = healdeadBuyPosWithoutSpells;
      }
    }
  }

  public void OnBattleEnded(object sender, BattleEndedEventArgs args) {
    //turn off doubling points in playerprefs
    if(PlayerPrefs.GetInt("bg.doublepoints_set",0) == 1){
      PlayerPrefs.SetInt("bg.doublepoints_set",0);
      PlayerPrefs.Save();
      PointsDoubler = true;
    }
    hasTauntBeenUsed = false;
    for(int i = 0; i< FirstScreenObjects.Length;i++){
      FirstScreenObjects[i].gameObject.SetActive(true);
    }
    for(int i = 0; i< SecondScreenObjects.Length;i++){
      SecondScreenObjects[i].gameObject.SetActive(false);
    }

    usedSpells = args.usedSpells;
    UpdateSpellGO();

    this.currentBattleCompleteEvent = new BattleCompletionEventArgs(args);

    bool isPvp = args.trophyCount != 0;
    shouldTimeout = false;
    bool isFueAndShouldHideStuff = Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_EndBattle_HideAllButStars;
    if (!isFueAndShouldHideStuff) {
      if (isPvp) {
        LootGroup_pve.SetActive(false);
        LootGroup_pvp.SetActive(true);

        // zero the tally while the battle stars are showing
        this.goldLootLabel_pvp.text = 0.ToString();
        this.ironiteLootLabel_pvp.text = 0.ToString();

        if (args.trophyBonus > 0) {
          this.trophiesLabel.text = string.Format("{0} [FFD800]+{1}[-]", args.trophyCount, args.trophyBonus);
          ELNERO_UILabel gold = this.trophiesLabel.GetShadow();
          if (gold != null) {
            gold.text = string.Format("{0} +{1}", args.trophyCount, args.trophyBonus);
          } else {
            UnityEngine.Debug.LogError("Speed bonus shadow null");
          }
          if (speedBonus != null) {
            speedBonus.SetActive(true); 
          }
            

        } else {
          this.trophiesLabel.text = args.trophyCount.ToString();
        }
        // start a timer for auto-continuing the battle
        autoContinueTime = System.DateTime.UtcNow.AddSeconds(TIMEOUT_SECONDS - args.battleDurationSeconds);
        shouldTimeout = true;


      } else {
        LootGroup_pve.SetActive(true);
        LootGroup_pvp.SetActive(false);

        // zero the tally while the battle stars are showing
        this.goldLootLabel_pve.text = 0.ToString();
        this.ironiteLootLabel_pve.text = 0.ToString();

        // autoContinueTime will never be reached for PVE
      }

      this.deferredLootUpdates.Clear();
      int lootCount = args.lootGained.Count;
      for (int i = 0; i < lootCount; ++i) {
        ResourceCost loot = args.lootGained[i];
        UILabel lootLabel = null;
        switch (loot.resource) {
          case ResourceCurrency.GOLD: {
              if (isPvp) {
                lootLabel = this.goldLootLabel_pvp;
              } else {
                lootLabel = this.goldLootLabel_pve;
              }
              break;
            }
          case ResourceCurrency.IRONITE: {
              if (isPvp) {
                lootLabel = this.ironiteLootLabel_pvp;
              } else {
                lootLabel = this.ironiteLootLabel_pve;
              }
              break;
            }
          default:
            break;
        }
        if (lootLabel != null) {
          this.deferredLootUpdates.Add(lootLabel, LootTallyCoroutine(lootLabel, loot));
        }
      } // end for each loot
      UpdateHealUnits(args.damagedPlayerUnits, args.totalPlayerUnits);
      UpdateDeadUnits(args.deadPlayerUnits, args.totalPlayerUnits);
      UpdateBuySpells(args.usedSpells);
      
      int totalRecruitTime = args.GetTotalRecruitTime();
      int totalSpellCost = args.GetTotalSpellCost();
      Tweakables tweak = Singleton<Tweakables>.Instance;
      
      
    }
    if (args.starsWon > 0) {
      SoundManager.PlayMusic("Music/Music_Battle_Victory");
      if (this.victoryLabel != null) {
        this.victoryLabel.text = Localization.Get("battlesummary.victory");
      }
    } else if (Singleton<GUIBattleState>.Instance.GetState() != GUIBattleState.BattleState.Prestart) {
      SoundManager.PlayMusic("Music/Music_Battle_Defeat");
      if (this.victoryLabel != null) {
        this.victoryLabel.text = Localization.Get("battlesummary.defeat");
      }
    }
    string totalDamageText = Localization.Get("battlesummary.totalDamage");
    int percDestroyed = Mathf.CeilToInt(Singleton<BattleManager>.Instance.DamagePercentage * 100);
    this.totalDamageLabel.text = totalDamageText + " " + percDestroyed.ToString() + "%";
    numStars = args.starsWon;

    args.attackerRealm.UnitManager.ClearDeadUnits(true); // don't remove from view yet
    args.phase = BattleEventMessagePhase.BATTLE_ENDED;
    Dispatcher.FireEvent<BattleCompletionEventArgs>(this, this.currentBattleCompleteEvent);

  }

  private void UpdateHealUnits(ELNERO_List<Unit> damagedUnits, ELNERO_List<Unit> allUnits) {
    this.damagedUnits = damagedUnits;
    Dictionary<GameData.UnitTemplate, int> units = CollateUnits(damagedUnits);
    Dictionary<GameData.UnitTemplate, ELNERO_List<GameData.UnitInstance>> unitInstances = GroupUnitInstances(damagedUnits);
    Dictionary<GameData.UnitTemplate, int> allUnitCount = CollateUnits(allUnits);
    int numUnits = units.Count;

    EnsureAreaHasCards(healUnitArea.transform, numUnits);

    GUIUnitCard[] cards = this.healUnitArea.GetComponentsInChildren<GUIUnitCard>(true);
    int cardsCount = cards.Length;
    int idx = 0;

    healAllCost = 0;
    foreach (var kvp in units) {
      GUIUnitCard card = cards[idx];
      GameObject go = card.gameObject;
      go.SetActive(idx < numUnits);
      if (go.activeSelf) {
        card.UnitCountStyle = GUIUnitCard.UnitCountDisplayStyle.xX;
        card.UnitCountPos = GUIUnitCard.UnitCountPosition.TopRight;
        card.UnitCount = kvp.Value;
        card.UnitCountMax = allUnitCount[kvp.Key];
        card.ShowUnitCounter = true;

        card.ShowHealingCost = true;
        card.ShowLevel = false;
        int cost = 0;
        for (int i = 0; i < unitInstances[kvp.Key].Count; ++i) {
          cost += unitInstances[kvp.Key][i].CalculateHealCost();
        } // end healing cost
        card.HealCost = new GameData.ResourceCost(GameData.ResourceCurrency.IRONITE, cost);

        healAllCost += cost;

        card.UserData = unitInstances[kvp.Key];

        card.IsButton = true;
        card.Click += OnHealButtonClick;

        card.SetSize(96, 108);
        card.SetBackground(kvp.Key.faction);
        card.SetIcon(kvp.Key);

      } // end if positive damaged count
      idx++;
    } // end for each unit

    for (int i = idx; i < cardsCount; ++i) {
      GameObject go = cards[i].gameObject;
      go.SetActive(false);
    }
    healUnitArea.repositionNow = true;
    UpdateHealAllButton(healAllCost);
    if (numUnits < 1) {
      if (this.noInjuredLabel != null) {
        noInjuredLabel.gameObject.SetActive(true);
      }
      healAllButton.gameObject.SetActive(false);
    }
  }
  private void UpdateDeadUnits(ELNERO_List<Unit> deadUnits, ELNERO_List<Unit> allUnits) {
    this.deadUnits = deadUnits;
    GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
    Dictionary<GameData.BuildingInstance, int> spaceRequirements = new Dictionary<BuildingInstance, int>();
    for (int j = 0; j < deadUnits.Count; ++j) {
      GameData.UnitInstance data = deadUnits[j].Data;
      GameData.BuildingInstance building = realm.BuildingManager.FindBuilding(data.location);
      if (building != null) {
        if (!spaceRequirements.ContainsKey(building)) {
          //NOTE: since all units from this battle have already been removed, 
          //this will actually contain the capacity WITHOUT this battle's dead units
          spaceRequirements[building] = building.StoredUnitsSize;
        }
        spaceRequirements[building] -= data.template.storageCost;
        if (spaceRequirements[building] < 0) {
          spaceRequirements[building] = 0;
        }
      }
    }

    ELNERO_List<Unit> removals = new ELNERO_List<Unit>();
    removals.AddRange(deadUnits);
    for (int i = 0; i < deadUnits.Count; ++i) {
      GameData.UnitInstance data = deadUnits[i].Data;
      GameData.BuildingInstance building = realm.BuildingManager.FindBuilding(data.location);
      if (building != null) {
        if (spaceRequirements[building] + data.template.storageCost > building.GetUnitCapacity()) {
          removals.Remove(deadUnits[i]);
        } else {
          spaceRequirements[building] += data.storageCost;
        }
      }
    } // end for each dead unit
    this.deadUnits = removals;


    Dictionary<GameData.UnitTemplate, int> units = CollateUnits(this.deadUnits);
    Dictionary<GameData.UnitTemplate, ELNERO_List<GameData.UnitInstance>> unitInstances = GroupUnitInstances(this.deadUnits);
    Dictionary<GameData.UnitTemplate, int> allUnitCount = CollateUnits(allUnits);
    int numUnits = units.Count;

    EnsureAreaHasCards(deadUnitArea.transform, numUnits);

    GUIUnitCard[] cards = this.deadUnitArea.GetComponentsInChildren<GUIUnitCard>(true);
    int cardsCount = cards.Length;
    int idx = 0;

    recruitAllCost = 0;
    foreach (var kvp in units) {

      GUIUnitCard card = cards[idx];
      GameObject go = card.gameObject;
      go.SetActive(idx < numUnits);
      if (go.activeSelf) {
        card.UnitCountStyle = GUIUnitCard.UnitCountDisplayStyle.xX;
        card.UnitCountPos = GUIUnitCard.UnitCountPosition.TopRight;
        card.UnitCount = kvp.Value;
        card.UnitCountMax = allUnitCount[kvp.Key];
        card.ShowUnitCounter = true;

        card.ShowHealingCost = true;
        card.ShowLevel = false;

        int level = PlayerDataManager.Instance.GetActiveRealm().TechnologyManager.GetUnitLevel(kvp.Key);
        List<GameData.ResourceCost> costs = kvp.Key.GetAttrsByLevel(level).buildCosts;

        // iterate over all resource costs
        int cost = 0;
        for (int k = 0; k < costs.Count; k++) {
          if (costs[k].resource == GameData.ResourceCurrency.IRONITE) {
            cost += (costs[k].cost * kvp.Value);
          }
        } // end for each resource

        card.HealCost = new GameData.ResourceCost(GameData.ResourceCurrency.IRONITE, cost);

        recruitAllCost += cost;

        card.UserData = unitInstances[kvp.Key];

        card.IsButton = true;
        card.Click += OnRecruitButtonClick;


        card.SetSize(96, 108);
        card.SetBackground(kvp.Key.faction);
        card.SetIcon(kvp.Key);

      } // end if positive damaged count
      idx++;
    } // end for each unit

    for (int i = idx; i < cardsCount; ++i) {
      GameObject go = cards[i].gameObject;
      go.SetActive(false);
    }

    deadUnitArea.repositionNow = true;
    UpdateRecruitDeadButton(recruitAllCost);
    if (numUnits < 1) {
      if (this.noCasualtiesLabel != null) {
        noCasualtiesLabel.gameObject.SetActive(true);
      }
      recruitButton.gameObject.SetActive(false);
    }
  }
  private void UpdateBuySpells(ELNERO_List<Spell> spells) {
    if (PlayerDataManager.Exists()
        && PlayerDataManager.Instance.GetActiveRealm() != null
        && PlayerDataManager.Instance.GetActiveRealm().BuildingManager != null) {
      //if academy is upgrading bail
      BuildingInstance academy = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindFirstBuildingByTag("academy");
      if (academy != null && academy.status == GameData.BuildingInstance.Status.Upgrading) {
        UpdateBuySpellButton(0);

        if (academyUpdagradingLabel != null) {
          academyUpdagradingLabel.gameObject.SetActive(true);
        }
        return;
      }
    }

    usedSpells = spells;
    int numUnits = usedSpells.Count;

    EnsureAreaHasCards(buySpellArea.transform, numUnits);

    GUIUnitCard[] cards = this.buySpellArea.GetComponentsInChildren<GUIUnitCard>(true);
    int cardsCount = cards.Length;
    int idx = 0;

    buyAllSpellCost = 0;
    for (int i = 0; i < spells.Count; ++i) {
      Spell spell = spells[i];
      GUIUnitCard card = cards[idx];
      GameObject go = card.gameObject;
      go.SetActive(idx < cardsCount);
      if (go.activeSelf) {
        card.SetSize(96, 96);

        card.transform.localPosition = Vector3.zero;
        card.transform.localScale = Vector3.one;

        card.SetIcon(string.Empty);
        card.ShowUnitName = false;

        card.UnitCountStyle = GUIUnitCard.UnitCountDisplayStyle.xX;
        card.UnitCountPos = GUIUnitCard.UnitCountPosition.TopRight;
        card.UnitCount = 1;
        card.UnitCountMax = 1;
        card.ShowUnitCounter = true;

        card.UserData = spell;

        card.IsButton = true;
        card.Click += OnSpellButtonClick;

        card.SetIcon(IconMappings.SpellIcon(spell.Data.template));
        card.ShowHealingCost = true;

        List<ResourceCost> buildCosts = spell.Data.template.GetAttributesAtLevel(spell.Data.level).GetBuffedBuildCosts();
        int cost = 0;
        for (int j = 0; j < buildCosts.Count; ++j) {
          if (buildCosts[j].resource == ResourceCurrency.IRONITE) {
            cost += buildCosts[j].cost;
          }
        }
        card.HealCost = new ResourceCost(ResourceCurrency.IRONITE, cost);
        buyAllSpellCost += cost;
      } // end if positive damaged count
      idx++;
    } // end for each unit

    for (int i = idx; i < cardsCount; ++i) {
      GameObject go = cards[i].gameObject;
      go.SetActive(false);
    }
    buySpellArea.repositionNow = true;
    UpdateBuySpellButton(buyAllSpellCost);
  }
  private void UpdateUnitReputationChanges(IDictionary<Faction, int> reputations) {
    int numUnits = reputations.Count;

    EnsureAreaHasCards(unitReputationArea.transform, numUnits);

    GUIUnitCard[] cards = this.unitReputationArea.GetComponentsInChildren<GUIUnitCard>(true);
    int cardsCount = cards.Length;
    int idx = 0;

    foreach (var kvp in reputations) {
      GUIUnitCard card = cards[idx];
      GameObject go = card.gameObject;
      go.SetActive(idx < numUnits);
      if (go.activeSelf) {

        int replevel = kvp.Value;
        card.Reputation = replevel;
        card.ShowReputation = true;

        card.SetSize(63, 72);
      }
      idx++;
    } // end for each unit

    for (int i = idx; i < cardsCount; ++i) {
      GameObject go = cards[i].gameObject;
      go.SetActive(false);
    }

    unitReputationArea.repositionNow = true;

    float width = (numUnits - 1) * unitReputationArea.cellWidth;
    unitReputationArea.transform.localPosition = new Vector3(-width / 2, 0, 0);
  }

  /// <summary>
  /// The Units are stored as instances; when it comes to selling, I just need
  /// to know how many of each template there are.
  /// </summary>
  /// <param name="units">The units to be collated by template</param>
  /// <returns>A dictionary mapping UnitTemplate to count</returns>
  private static Dictionary<GameData.UnitTemplate, int> CollateUnits(ELNERO_List<Unit> units) {
    Dictionary<GameData.UnitTemplate, int> unitCounts = new Dictionary<UnitTemplate, int>();
    Unit unit = null;
    for (int i = 0; i < units.Count; ++i) {
      unit = units[i];
      if (!unitCounts.ContainsKey(unit.Data.template)) {
        unitCounts.Add(unit.Data.template, 0);
      }
      unitCounts[unit.Data.template]++;
    }
    return unitCounts;
  }
  private static Dictionary<GameData.UnitTemplate, ELNERO_List<GameData.UnitInstance>> GroupUnitInstances(ELNERO_List<Unit> units) {
    Dictionary<GameData.UnitTemplate, ELNERO_List<GameData.UnitInstance>> instances = new Dictionary<UnitTemplate, ELNERO_List<UnitInstance>>();
    for (int i = 0; i < units.Count; ++i) {
      ELNERO_List<GameData.UnitInstance> values;
      if (instances.ContainsKey(units[i].Data.template)) {
        values = instances[units[i].Data.template];
      } else {
        values = new ELNERO_List<GameData.UnitInstance>();
        instances[units[i].Data.template] = values;
      }
      values.Add(units[i].Data);
    }
    return instances;
  }

  private void EnsureAreaHasCards(Transform parent, int count) {
    UIScrollView scrollView = parent.gameObject.GetComponentInParents<UIScrollView>();
    GUIUnitCard[] cards =
        parent.GetComponentsInChildren<GUIUnitCard>(true);
    for (int i = cards.Length; i < count; ++i) {
      GUIUnitCard card = GUIUnitCard.Create(parent, "UnitCardPrototype");
      GameObject go = card.gameObject;
      this.cards.Add(card);
      UIDragScrollView dragScrollView = go.GetComponent<UIDragScrollView>();
      if (dragScrollView != null && scrollView != null) {
        dragScrollView.scrollView = scrollView;
      }
      go.SetActive(false);
    }
  }

  private bool starsAnimationFinished = true;
  private int currentStar = 0;
  private WaitForSeconds starWait = new WaitForSeconds(0.5f);
  public void StartStarAnimation() {
    bool doStarAnimation = numStars > 0 && currentStar < numStars;
    if (doStarAnimation) {
      UITweener tweener = this.starTweeners[currentStar];

      switch (currentStar) {
        case (0): SoundManager.PlaySoundAndForget("BV_Reward_1Star"); break;
        case (1): SoundManager.PlaySoundAndForget("BV_Reward_2Star"); break;
        case (2): SoundManager.PlaySoundAndForget("BV_Reward_3Star"); break;
      }

      currentStar++;
      if (!tweener.gameObject.activeInHierarchy) {
        tweener.gameObject.SetActive(true);
      }
      tweener.ResetToBeginning();
      tweener.PlayForward();
    } else {
      starsAnimationFinished = true;
    }
  }


  ////////////BUTTONS - INTERNAL WORK
  #region button UI
  private void UpdateHealAllButton(int newHealCost) {
    if (healAllCostLabel == null) {
      //look for heal all cost label on healAllbutton
      ELNERO_UILabel[] labels = this.healAllButton.GetComponentsInChildren<ELNERO_UILabel>(true);
      for (int i = 0; i < labels.Length; i++) {
        if (labels[i].name.Equals("HealAllCostLabel")) {
          healAllCostLabel = labels[i];
          break;
        }
      }
    }
    healAllCostLabel.text = Text.FormatInteger(newHealCost);

    if (newHealCost == 0) {
      healAllButton.isEnabled = false;
    } else {
      healAllButton.isEnabled = true;
    }
  }

  private void UpdateRecruitDeadButton(int recruitCost) {
    if (recruitCostLabel == null) {
      //look for cost label on recruitButton
      ELNERO_UILabel[] labels = this.recruitButton.GetComponentsInChildren<ELNERO_UILabel>(true);
      for (int i = 0; i < labels.Length; i++) {
        if (labels[i].name.Equals("CostLabel")) {
          recruitCostLabel = labels[i];
          break;
        }
      }
    }
    recruitCostLabel.text = Text.FormatInteger(recruitCost);

    recruitButton.isEnabled = recruitCost > 0 ? true : false;

    GUIUnitCard[] cards = deadUnitArea.GetComponentsInChildren<GUIUnitCard>();
    foreach (GUIUnitCard card in cards) {
      card.SetGreyedOut(recruitCost <= 0);
    }
  }

  private void UpdateBuySpellButton(int buyCost) {
    if (spellCostLabel == null) {
      //look for cost label on spellButton
      ELNERO_UILabel[] labels = this.spellButton.GetComponentsInChildren<ELNERO_UILabel>(true);
      for (int i = 0; i < labels.Length; i++) {
        if (labels[i].name.Equals("CostLabel")) {
          spellCostLabel = labels[i];
          break;
        }
      }
    }
    spellCostLabel.text = Text.FormatInteger(buyCost);

    spellButton.isEnabled = buyCost > 0 ? true : false;

    GUIUnitCard[] cards = buySpellArea.GetComponentsInChildren<GUIUnitCard>();
    foreach (GUIUnitCard card in cards) {
      card.SetGreyedOut(buyCost <= 0);
    }
  }

  public void OnHealAllButtonClick() {
    if(Singleton<FUXManager>.Exists() && (!Singleton<FUXManager>.Instance.IsComplete)) {
      Singleton<FUXManager>.Instance.healButtonClicked = true;
    }

    ResourceCost cost = new ResourceCost(ResourceCurrency.IRONITE, this.healAllCost);
    if (UserHasIronite(cost.cost)) {
      CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.HealUnits);
      StartCoroutine(CostRemovalCoroutine(cost, reason));
      HealAllUnits();
    } else if (UserHasCrystalsForIronite(cost.cost)) {
			StartCoroutine(TrySpendCrystalsForHeal(GetCrystalCostForIronite(cost.cost), cost.cost, null, true));
    } else {
      StartCoroutine(NotEnoughIroniteOrCrystals("popup.resources.notenoughResourceHeal"));
    }
  }
  public void OnRecruitDeadUnitsClick() {
    ResourceCost cost = new ResourceCost(ResourceCurrency.IRONITE, this.recruitAllCost);
    if (UserHasIronite(cost.cost)) {
      CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.RecruitUnitAtEndBattle);
      StartCoroutine(CostRemovalCoroutine(cost, reason));
      RecruitDeadUnits();
    } else if (UserHasCrystalsForIronite(cost.cost)) {
			StartCoroutine(TrySpendCrystalsForRecruiting(GetCrystalCostForIronite(cost.cost), cost.cost, null, true));
    } else {
      StartCoroutine(NotEnoughIroniteOrCrystals("popup.resources.notenoughResourceRecruit"));
    }
  }
  public void OnBuyAllSpellsClick() {
    ResourceCost cost = new ResourceCost(ResourceCurrency.IRONITE, this.buyAllSpellCost);
    if (UserHasIronite(cost.cost)) {
      CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.BuySpellAtEndBattle);
      StartCoroutine(CostRemovalCoroutine(cost, reason));
      BuyAllSpells();
    } else if (UserHasCrystalsForIronite(cost.cost)) {
			StartCoroutine(TrySpendCrystalsForBuySpell(GetCrystalCostForIronite(cost.cost), cost.cost, null, true));
    } else {
      StartCoroutine(NotEnoughIroniteOrCrystals("popup.resources.notenoughResourceSpell"));
    }
  }

  public void OnFinishRecruitClick() {
    if (!recruitsFinished) {
      int cost = GetFinishAllCrystalCost();
      StartCoroutine(TrySpendCrystalsForFinishAllRecruit(cost));
    }
  }
  private void OnHealButtonClick(object sender, System.EventArgs e) {
    GUIUnitCard card = (GUIUnitCard)sender;
    ResourceCost cost = new ResourceCost(ResourceCurrency.IRONITE, (card.HealCostAmount));
    if (UserHasIronite(cost.cost)) {
      CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.HealUnits);
      StartCoroutine(CostRemovalCoroutine(cost, reason));
      HealUnitsForCard(card, cost.cost);
    } else if (UserHasCrystalsForIronite(cost.cost)) {
			StartCoroutine(TrySpendCrystalsForHeal(GetCrystalCostForIronite(cost.cost), cost.cost, card, false));
    } else {
      StartCoroutine(NotEnoughIroniteOrCrystals("popup.resources.notenoughResourceHeal"));
    }
  }
  private void HealAllUnits() {
    GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
    for (int i = 0; i < damagedUnits.Count; i++) {
      currentBattleCompleteEvent.numUnitsHealed++;
      damagedUnits[i].Data.damageTaken = 0;
      realm.UnitManager.AddUnit(damagedUnits[i].Data);
    }
    GUIUnitCard[] cards = healUnitArea.GetComponentsInChildren<GUIUnitCard>(false/*only active*/);
    for (int i = 0; i < cards.Length; i++) {
      cards[i].Click -= OnHealButtonClick;
      cards[i].gameObject.SetActive(false);
    }
    healAllCost = 0;
    UpdateHealAllButton(healAllCost);
    if (healedLabel != null) {
      healedLabel.gameObject.SetActive(true);
    }
  }
  private void OnRecruitButtonClick(object sender, System.EventArgs e) {
    GUIUnitCard card = (GUIUnitCard)sender;
    ResourceCost cost = new ResourceCost(ResourceCurrency.IRONITE, (card.HealCostAmount));
    if (UserHasIronite(cost.cost)) {
      CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.RecruitUnitAtEndBattle);
      StartCoroutine(CostRemovalCoroutine(cost, reason));
      RecruitUnitsForCard(card, cost.cost);
    } else if (UserHasCrystalsForIronite(cost.cost)) {
			StartCoroutine(TrySpendCrystalsForRecruiting(GetCrystalCostForIronite(cost.cost), cost.cost, card, false));
    } else {
      StartCoroutine(NotEnoughIroniteOrCrystals("popup.resources.notenoughResourceRecruitSingle"));
    }
  }

  private void RecruitDeadUnits() {
    GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
    for (int i = 0; i < deadUnits.Count; i++) {
      GameData.UnitInstance instance = deadUnits[i].Data;
      GameData.UnitTemplate template = instance.template;
      GameData.BuildingInstance building = realm.BuildingManager.FindBuilding(instance.location);
      if (building != null) {
        IList<BuildJob> buildQueue = building.unitBuildQueue;
        BuildJob job = GetJob(buildQueue, template);
        if (job != null) {
          job.Count += 1;
        } else {
          int level = PlayerDataManager.Instance.GetActiveRealm().TechnologyManager.GetUnitLevel(template);
          List<GameData.ResourceCost> costs = template.GetAttrsByLevel(level).buildCosts;
          job = new BuildJob(instance.template, 1, costs, building.id);
          job.StartTime = buildQueue.Count == 0 ? ServerTime.ServerNow : System.DateTime.MaxValue;

          buildQueue.Add(job);
        }
        recruitedUnits.Add(deadUnits[i].Data);
      }
    } // end for each unit
    if (currentBattleCompleteEvent != null) {
      currentBattleCompleteEvent.rerecruitUsed++;
    }
    UpdateRecruitDeadButton(0);
    if (recruitedLabel != null) {
      recruitedLabel.gameObject.SetActive(true);

      ShowFinishRecruitButton();
    }

    GUIUnitCard[] cards = deadUnitArea.GetComponentsInChildren<GUIUnitCard>(false/*only active*/);
    for (int i = 0; i < cards.Length; i++) {
      cards[i].Click -= OnRecruitButtonClick;
      cards[i].gameObject.SetActive(false);
    }
  }
  private void BuyAllSpells() {
    GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
    for (int i = 0; i < usedSpells.Count; i++) {
      realm.SpellManager.AddSpell(usedSpells[i].Data.template);
    }
    UpdateBuySpellButton(0);
    if (refilledLabel != null) {
      refilledLabel.gameObject.SetActive(true);
    }

    GUIUnitCard[] cards = buySpellArea.GetComponentsInChildren<GUIUnitCard>(false/*only active*/);
    for (int i = 0; i < cards.Length; i++) {
      cards[i].Click -= OnSpellButtonClick;
      cards[i].gameObject.SetActive(false);
    }
  }

  private void OnSpellButtonClick(object sender, System.EventArgs e) {
    GUIUnitCard card = (GUIUnitCard)sender;
    ResourceCost cost = new ResourceCost(ResourceCurrency.IRONITE, card.HealCostAmount);
    if (UserHasIronite(cost.cost)) {
      CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.BuySpellAtEndBattle);
      StartCoroutine(CostRemovalCoroutine(cost, reason));
      BuySpellForCard(card, cost.cost);
    } else if (UserHasCrystalsForIronite(cost.cost)) {
			StartCoroutine(TrySpendCrystalsForBuySpell(GetCrystalCostForIronite(cost.cost), cost.cost, card, false));
    } else {
      StartCoroutine(NotEnoughIroniteOrCrystals("popup.resources.notenoughResourceSpellSingle"));
    }
  }
  #endregion

  private static BuildJob GetJob(IList<BuildJob> queue, UnitTemplate template) {
    for (int i = 0; i < queue.Count; ++i) {
      if (queue[i].Template == template) {
        return queue[i];
      }
    }
    return null;
  }
  private void HealUnitsForCard(GUIUnitCard card, int ironiteCost) {
    ELNERO_List<GameData.UnitInstance> units = card.UserData as ELNERO_List<GameData.UnitInstance>;
    card.Click -= OnHealButtonClick;
    GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
    for (int i = 0; i < units.Count; i++) {
      currentBattleCompleteEvent.numUnitsHealed++;
      units[i].damageTaken = 0;
      realm.UnitManager.AddUnit(units[i]);
    }
    damagedUnits.RemoveAll(u => units.Contains(u.Data));
    card.gameObject.SetActive(false);
    healAllCost -= ironiteCost;
    UpdateHealAllButton(healAllCost);
    if (healAllCost == 0) {
      if (healedLabel != null) {
        healedLabel.gameObject.SetActive(true);
      }
    }
    healUnitArea.repositionNow = true;
  }
  private void RecruitUnitsForCard(GUIUnitCard card, int ironiteCost) {
    ELNERO_List<GameData.UnitInstance> units = card.UserData as ELNERO_List<GameData.UnitInstance>;
    card.Click -= OnRecruitButtonClick;
    GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
    for (int i = 0; i < units.Count; i++) {
      GameData.UnitInstance instance = units[i];
      GameData.UnitTemplate template = instance.template;
      GameData.BuildingInstance building = realm.BuildingManager.FindBuilding(instance.location);
      if (building != null) {

        IList<BuildJob> buildQueue = building.unitBuildQueue;
        BuildJob job = GetJob(buildQueue, template);
        if (job != null) {
          job.Count += 1;
        } else {
          int level = PlayerDataManager.Instance.GetActiveRealm().TechnologyManager.GetUnitLevel(template);
          List<GameData.ResourceCost> costs = template.GetAttrsByLevel(level).buildCosts;
          job = new BuildJob(instance.template, 1, costs, building.id);
          job.StartTime = buildQueue.Count == 0 ? ServerTime.ServerNow : System.DateTime.MaxValue;
          buildQueue.Add(job);
        }
        realm.UnitManager.RemoveUnit(units[i]);
        recruitedUnits.Add(units[i]);
      }
    }

    if (units.Count > 0) {
      //remove the card's units from the recruit list and the deadUnits list:
      List<Unit> unitmatches = new List<Unit>();
      for (int i = 0; i < deadUnits.Count; i++) {
        if (units.Contains(deadUnits[i].Data)) {
          unitmatches.Add(deadUnits[i]);
        }
      }
      for (int i = 0; i < unitmatches.Count; i++) {
        deadUnits.Remove(unitmatches[i]);
      }
      unitmatches.Clear();
    }


    if (currentBattleCompleteEvent != null) {
      currentBattleCompleteEvent.rerecruitUsed++;
    }

    card.gameObject.SetActive(false);
    recruitAllCost -= ironiteCost;
    UpdateRecruitDeadButton(recruitAllCost);
    if (recruitAllCost == 0) {
      if (recruitedLabel != null) {
        recruitedLabel.gameObject.SetActive(true);

        ShowFinishRecruitButton();
      }
    }
    deadUnitArea.repositionNow = true;
  }
  private void BuySpellForCard(GUIUnitCard card, int ironiteCost) {
    Spell spell = card.UserData as Spell;
    card.Click -= OnSpellButtonClick;
    GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
    realm.SpellManager.AddSpell(spell.Data.template);
    card.gameObject.SetActive(false);
    buyAllSpellCost -= ironiteCost;
    UpdateBuySpellButton(buyAllSpellCost);
    if (buyAllSpellCost == 0) {
      if (refilledLabel != null) {
        refilledLabel.gameObject.SetActive(true);
      }
    }
    buySpellArea.repositionNow = true;


    if (spell != null) {
      ELNERO_List<Spell> removals = new ELNERO_List<Spell>();
      for (int i = 0; i < usedSpells.Count; i++) {
        if (usedSpells[i] == spell) {
          removals.Add(usedSpells[i]);
        }
      }
      for (int i = 0; i < removals.Count; i++) {
        usedSpells.Remove(removals[i]);
      }
      removals.Clear();
    }
  }

  private int GetFinishAllCrystalCost() {
    float discountMultiplier = Singleton<Tweakables>.Instance.recruitUnitsEBDiscount.GetDiscountMultiplier();
    return Mathf.CeilToInt(discountMultiplier *
           Singleton<Tweakables>.Instance.GetCrystalsForTime(Mathf.CeilToInt((float)(timerCrystalCostEndTime - ServerTime.ServerNow).TotalSeconds)));
  }
  //Timer fields
  private System.DateTime timerEndTime;
  private System.DateTime timerCrystalCostEndTime;
  private bool recruitsFinished = false;
  private bool isShowingTimer = false;

  private bool hasTauntBeenUsed;
  private void UpdateTimer() {
    if (timerLabel != null) {
      timerLabel.text = TimeUtils.TimeDurationToString(Mathf.CeilToInt((float)(timerEndTime - ServerTime.ServerNow).TotalSeconds));
    }
    if (finishNowCostLabel != null) {
      finishNowCostLabel.text = Text.FormatInteger(GetFinishAllCrystalCost());
    }
  }
  private void ShowFinishRecruitButton() {
    bool isFueInProg = Singleton<FUXManager>.Exists() && (!Singleton<FUXManager>.Instance.IsComplete);
    
    if(isFueInProg) {
      if(recruitButton != null) {
        recruitButton.isEnabled = false;
      }
      //don't call it out
      return;
    }

    Dictionary<string, int> buildTimesByBuilding = new Dictionary<string, int>();
    for (int i = 0; i < recruitedUnits.Count; ++i) {
      string location = recruitedUnits[i].location;
      if (!buildTimesByBuilding.ContainsKey(location)) {
        GameData.BuildingInstance building = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindBuilding(location);
        float total = 0;
        for (int j = 0; j < building.unitBuildQueue.Count; ++j) {
          BuildJob job = building.unitBuildQueue[j];
          total += job.JobRemainingBuildTime;
        }
        buildTimesByBuilding[location] = Mathf.Max((int)total, 0);
      }
    }
    int maxBuildTime = 0;
    int totalBuildTime = 0;
    foreach (var kvp in buildTimesByBuilding.Values) {
      totalBuildTime += kvp;
      if (kvp > maxBuildTime) {
        maxBuildTime = kvp;
      }
    }
    buildTimesByBuilding.Clear();

    this.timerEndTime = ServerTime.ServerNow.AddSeconds(maxBuildTime);
    this.timerCrystalCostEndTime = ServerTime.ServerNow.AddSeconds(totalBuildTime);
    if (timerGO != null) {
      timerGO.SetActive(true);
      isShowingTimer = true;
      UpdateTimer();
    }
    if (recruitButton != null) {
      recruitButton.gameObject.SetActive(false);
    }
    if (finishNowButton != null) {
      if (percOffLabel != null) {
        percOffLabel.text = string.Format(Localization.Get("battlesummary.25percOff"), Singleton<Tweakables>.Instance.recruitUnitsEBDiscount.GetDiscountPrintablePercentValue());
      }
      finishNowButton.gameObject.SetActive(true);
      if (percOffGO != null) {
        percOffGO.SetActive(true);
      }
    }
  }
  private void HideFinishRecruitButton() {
    if (timerGO != null) {
      timerGO.SetActive(false);
      isShowingTimer = false;
    }
    if (finishNowButton != null) {
      if (finishNowCostLabel != null) {
        finishNowCostLabel.text = "0";
      }
      finishNowButton.isEnabled = false;
      if (percOffGO != null) {
        percOffGO.SetActive(false);
      }
    }
  }


  //CURRENCY ACTIONS
  private IEnumerator NotEnoughIroniteOrCrystals(string messageKey) {
    Coroutine<PopUpDialogBox.Button> result = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(
    Singleton<DialogManager>.Instance.WaitForDialog(
    Localization.Get("popup.resources.notEnoughIronite"),
    string.Format(Localization.Get(messageKey),
            LanguageManager.TryAndGetResourceString(GameData.ResourceCurrency.IRONITE, null),
            LanguageManager.TryAndGetResourceString(GameData.ResourceCurrency.CRYSTAL, null)),
    Localization.Get("popup.ok"),
    false));

    yield return result.coroutine;
  }
  /// <summary>
  /// Try to give the user the resource for the given crystals
  /// </summary>
  /// <param name="totalCrystals">Crystals to spend</param>
  /// <param name="ironiteCost">Ironite cost of the heal</param>
  /// <param name="card">Card whose units are healed, if not healing all</param>
  private IEnumerator TrySpendCrystalsForHeal(int totalCrystals, int ironiteCost, GUIUnitCard card, bool forAll) {
    if (card != null) {
      card.IsButton = false;
    }
    Coroutine<PopUpDialogBox.Button> result = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(
    Singleton<DialogManager>.Instance.WaitForDialog(
    Localization.Get("popup.resources.notEnoughIronite"),
    string.Format(Localization.Get("popup.resources.missingResourceHeal"),
    ironiteCost - PlayerDataManager.Instance.GetActiveRealm().data.StoredIronite,
    LanguageManager.TryAndGetResourceString(GameData.ResourceCurrency.IRONITE, null)),
    totalCrystals, GameData.ResourceCurrency.CRYSTAL, false));

    yield return result.coroutine;

    if (result.Value != PopUpDialogBox.Button.Cancel) {
      CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.HealUnits);
      Coroutine<bool> spendResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(
      TrySpendCrystals(totalCrystals, reason));
      yield return spendResult.coroutine;
      if (spendResult.Value) {
        GameData.RealmInstance realm = PlayerDataManager.Instance.GetActiveRealm().data;
        realm.SpendResource(ResourceCurrency.IRONITE, PlayerDataManager.Instance.GetActiveRealm().data.StoredIronite, reason);
        if (!forAll && card != null) {
          HealUnitsForCard(card, ironiteCost);
        } else {
          HealAllUnits();
        }
        yield return true;
      }
    } else {
      if (card != null) {
        card.IsButton = true;
      }
    }
  }
  private IEnumerator TrySpendCrystalsForRecruiting(int totalCrystals, int ironiteCost, GUIUnitCard card, bool forAll) {
    if (card != null) {
      card.IsButton = false;
    }
    Coroutine<PopUpDialogBox.Button> result = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(
    Singleton<DialogManager>.Instance.WaitForDialog(
    Localization.Get("popup.resources.notEnoughIronite"),
    string.Format(Localization.Get("popup.resources.missingResourceRecruit"),
    ironiteCost - PlayerDataManager.Instance.GetActiveRealm().data.StoredIronite,
    LanguageManager.TryAndGetResourceString(GameData.ResourceCurrency.IRONITE, null)),
    totalCrystals, GameData.ResourceCurrency.CRYSTAL, false));

    yield return result.coroutine;

    if (result.Value != PopUpDialogBox.Button.Cancel) {
      CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.RecruitUnitAtEndBattle);
      Coroutine<bool> spendResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(
      TrySpendCrystals(totalCrystals, reason));
      yield return spendResult.coroutine;
      if (spendResult.Value) {
        GameData.RealmInstance realm = PlayerDataManager.Instance.GetActiveRealm().data;
        realm.SpendResource(ResourceCurrency.IRONITE, PlayerDataManager.Instance.GetActiveRealm().data.StoredIronite, reason);
        if (!forAll && card != null) {
          RecruitUnitsForCard(card, ironiteCost);
        } else {
          RecruitDeadUnits();
        }
        yield return true;
      }
    } else {
      recruitButton.isEnabled = true;
    }
  }
  private IEnumerator TrySpendCrystalsForBuySpell(int totalCrystals, int ironiteCost, GUIUnitCard card, bool forAll) {
    if (card != null) {
      card.IsButton = false;
    }
    Coroutine<PopUpDialogBox.Button> result = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(
    Singleton<DialogManager>.Instance.WaitForDialog(
    Localization.Get("popup.resources.notEnoughIronite"),
    string.Format(Localization.Get("popup.resources.missingResourceBuySpell"),
    ironiteCost - PlayerDataManager.Instance.GetActiveRealm().data.StoredIronite,
    LanguageManager.TryAndGetResourceString(GameData.ResourceCurrency.IRONITE, null)),
    totalCrystals, GameData.ResourceCurrency.CRYSTAL, false));

    yield return result.coroutine;

    if (result.Value != PopUpDialogBox.Button.Cancel) {
      CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.BuySpellAtEndBattle);
      Coroutine<bool> spendResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(
      TrySpendCrystals(totalCrystals, reason));
      yield return spendResult.coroutine;
      if (spendResult.Value) {
        GameData.RealmInstance realm = PlayerDataManager.Instance.GetActiveRealm().data;
        realm.SpendResource(ResourceCurrency.IRONITE, PlayerDataManager.Instance.GetActiveRealm().data.StoredIronite, reason);
        if (!forAll && card != null) {
          BuySpellForCard(card, ironiteCost);
        } else {
          BuyAllSpells();
        }
        yield return true;
      }
    } else {
      spellButton.isEnabled = true;
    }
  }
  private IEnumerator TrySpendCrystalsForFinishAllRecruit(int crystalsCost) {
    bool result = false;
    if (PlayerDataManager.Instance.GetActiveRealm().data.CanSpendResource(ResourceCurrency.CRYSTAL, crystalsCost)) {
      string titleText = Localization.Get("popup.resources.areYouSure.title");
      string bodyText = string.Format(Localization.Get("popup.resources.finishRecruit"), crystalsCost);

      Coroutine<PopUpDialogBox.Button> areYouSure = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(
      Singleton<DialogManager>.Instance.WaitForDialog(titleText, bodyText, Localization.Get("popup.yes"), Localization.Get("popup.no"), false));
      yield return areYouSure.coroutine;
      if (areYouSure.Value == PopUpDialogBox.Button.Button1) {
        recruitsFinished = true;
        Coroutine<bool> spendResult = null;
        CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.FinishRecruitUnitAtEndBattle);
        if (!Singleton<BattleManager>.Instance.EnemyRealm.data.IsQuestRealm) {
          spendResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(
            TrySpendCrystalsLocallyWithoutSendingToServer(crystalsCost, reason));
        } else {
          spendResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(
            TrySpendCrystals(crystalsCost, reason));
        }
        yield return spendResult.coroutine;
        if (spendResult.Value) {
          GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
          for (int i = 0; i < this.recruitedUnits.Count; ++i) {
            if ((this.recruitedUnits[i].tile != null)) {
              this.recruitedUnits[i].tile.gameObject.SetActive(false);
            }
            recruitedUnits[i].damageTaken = 0;
            realm.UnitManager.AddUnit(recruitedUnits[i]);
            UnitTemplate template = this.recruitedUnits[i].template;
            GameData.BuildingInstance instance = realm.BuildingManager.FindBuilding(this.recruitedUnits[i].location);
            if (instance != null) {
              IList<BuildJob> buildQueue = instance.unitBuildQueue;
              BuildJob job = GetJob(buildQueue, template);
              if (job != null) {
                job.Count -= 1;
                if (job.Count <= 0) {
                  buildQueue.Remove(job);
                }
              }
            }
          }
          HideFinishRecruitButton();
          result = true;
        }
      }
    } else {
      Coroutine<PopUpDialogBox.Button> newResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(
      Singleton<DialogManager>.Instance.WaitForDialog(Localization.Get("popup.construction.needMoreCrystal"), string.Format(Localization.Get("popup.resources.notenoughcrystalsrecruit"), new object[0]), Localization.Get("popup.ok"), false));
      yield return newResult.coroutine;
    }
    yield return result;
  }
  private IEnumerator TrySpendCrystals(int amount, CurrencySpend reason) {
    bool progressShowing = amount > 40;
    System.DateTime start = System.DateTime.UtcNow;
    string title = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.title", "Please wait");
    string msg = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.msg", "Spending crystals...");
    if (progressShowing) {
			Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg, false);
    }

    bool serverUpdateResult = false;
    using (UpdateCurrencyRequest updater = new UpdateCurrencyRequest(ResourceCurrency.CRYSTAL,
        amount, CurrencyTransactionType.SPEND, null, null)) {
      updater.SendToServer();
      while (!updater.IsComplete) {
        System.TimeSpan diff = System.DateTime.UtcNow - start;
        if (!progressShowing && diff.TotalSeconds > Singleton<Tweakables>.Instance.Server.purchasePopupMinTime) {
          progressShowing = true;
          Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg, false);

        }
        yield return null;
      }
      bool success = updater.response != null && updater.response.success;
      if (success) {
        PlayerDataManager.Instance.GetAccount().stats["crystal.spent"] = updater.response.totalSpent;

        // Update balance only after notifying to stat tracking system
        PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(updater.response.balance, reason);
        Dispatcher.FireEvent(this, new AdHocCrystalSpendEvent(amount, reason));

        serverUpdateResult = true;
      } else {
        UnityEngine.Debug.LogError("Failed to spend crystals: errCode=" + updater.GetErrorMessage());
      }
    }
    if (progressShowing) {
      System.TimeSpan diff = System.DateTime.UtcNow - start;
      if (diff.TotalSeconds < Singleton<Tweakables>.Instance.Server.purchasePopupMinTime) {
        float remainder = Singleton<Tweakables>.Instance.Server.purchasePopupMinTime - (float)diff.TotalSeconds;
        yield return new WaitForSeconds(remainder);
      }
      Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
    }
    yield return serverUpdateResult;
  }
  private IEnumerator TrySpendCrystalsLocallyWithoutSendingToServer(int amount, CurrencySpend reason) {
    bool progressShowing = amount > 40;
    System.DateTime start = System.DateTime.UtcNow;
    string title = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.title", "Please wait");
    string msg = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.msg", "Spending crystals...");
    if (progressShowing) {
			Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg, false);
    }

    

    int currentBalance = PlayerDataManager.Instance.GetAccount().GetCrystalBalance();
    currentBalance -= amount;
    if (currentBalance < 0) {
      currentBalance = 0;
    }
    PlayerDataManager.Instance.GetAccount().stats["crystal.spent"] = amount;
    PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(currentBalance, reason);
    if (currentBattleCompleteEvent != null && currentBattleCompleteEvent.battleArgs != null) {
      reason.AddMetaData("battleId", this.currentBattleCompleteEvent.battleArgs.battleId);
      currentBattleCompleteEvent.battleArgs.currencySpend = new CurrencySpendAction(ResourceCurrency.CRYSTAL, amount, reason);
    }

    bool result = true;
    if (progressShowing) {
      System.TimeSpan diff = System.DateTime.UtcNow - start;
      if (diff.TotalSeconds < Singleton<Tweakables>.Instance.Server.purchasePopupMinTime) {
        float remainder = Singleton<Tweakables>.Instance.Server.purchasePopupMinTime - (float)diff.TotalSeconds;
        yield return new WaitForSeconds(remainder);
      }
      Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
    }
    yield return result;
  }


  //LOOT COUNTING
  int numberOfRunningLootIncrementers = 0;
  private void StartResourceIncrementers() {
    if (gameObject.activeInHierarchy) {
      foreach (var kvp in this.deferredLootUpdates) {
        if (!kvp.Key.gameObject.activeInHierarchy) {
          kvp.Key.gameObject.SetActive(true);
        }
        numberOfRunningLootIncrementers++;
        StartCoroutine(kvp.Value);
      }
      this.deferredLootUpdates.Clear();
    }
  }
  private IEnumerator LootTallyCoroutine(UILabel label, ResourceCost amount) {
    int targetValue = amount.cost;
    int currentValue = 0;

    float t = -1;
    Tweakables tweaks = Singleton<Tweakables>.Instance;

    GameData.RealmInstance realmData = PlayerDataManager.Instance.GetActiveRealm().data;
    int prevBalance = realmData.GetStoredQuantity(amount.resource);

    while (currentValue < targetValue) {
      yield return null;
      if (t == -1) {
        t = Time.time;
      }

      float newValueF = Mathf.Max(
          Mathf.Lerp(0, targetValue, (Time.time - t) / tweaks.UI.endBattleLootTallyDuration),
          currentValue + Time.deltaTime * tweaks.Gameplay.resourceBarMinIncrease);
      int newValue = Mathf.Clamp(Mathf.RoundToInt(newValueF), 0, targetValue);

      int difference = newValue - currentValue;
      currentValue = newValue;
      label.text = Text.FormatInteger(currentValue);

      realmData.AddResource(amount.resource, difference, CurrencySpend.DoNotTrack);
      UpdateHealingAvailability();

    }

    int curBalance = realmData.GetStoredQuantity(amount.resource);
    CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.Looted);
    Dispatcher.FireEvent<CurrencyBalanceChangeEventArg>(
      realmData, new CurrencyBalanceChangeEventArg(amount.resource, prevBalance, curBalance, reason));
    numberOfRunningLootIncrementers--;
  }
  private IEnumerator CostRemovalCoroutine(ResourceCost amount, CurrencySpend reason) {
    Tweakables tweaks = Singleton<Tweakables>.Instance;
    GameData.RealmInstance realmData = PlayerDataManager.Instance.GetActiveRealm().data;

    int prevBalance = realmData.GetStoredQuantity(amount.resource);
    int currentValue = amount.cost;

    float t = -1;
    object lockobj = GetContinuationLock();
    while (currentValue > 0) {
      yield return null;
      if (t == -1) {
        t = Time.time;
      }

      float newValueF = Mathf.Min(
          Mathf.Lerp(amount.cost, 0, (Time.time - t) / tweaks.UI.endBattleLootTallyDuration),
          currentValue - Time.deltaTime * tweaks.Gameplay.resourceBarMinIncrease);
      int newValue = Mathf.Clamp(Mathf.FloorToInt(newValueF), 0, amount.cost);

      int difference = currentValue - newValue;
      currentValue = newValue;
      realmData.SpendResource(amount.resource, difference, CurrencySpend.DoNotTrack);
    }

    int curBalance = realmData.GetStoredQuantity(amount.resource);
    Dispatcher.FireEvent<CurrencyBalanceChangeEventArg>(
      realmData, new CurrencyBalanceChangeEventArg(amount.resource, prevBalance, curBalance, reason));
    ReturnContinuationLock(lockobj);
  }


  //BUTTON MGMT
  #region button/continue control
  private void AllowContinue(bool allow) {
    continueButton.isEnabled = allow;
    tauntButton.isEnabled = CanTaunt();
    if (tauntButton.isEnabled && PlayerPrefs.GetInt("taunt.sendTutorialComplete", 0) == 0) {
      Singleton<DialogManager>.Instance.ShowDialog("tauntDialog.tutorial.title", "tauntDialog.tutorial.sending", "OK");
      PlayerPrefs.SetInt("taunt.sendTutorialComplete", 1);
    }
  }
  private IEnumerator RunEndOfBattleSequence() {
    object lockobj = GetContinuationLock();
    starsAnimationFinished = false;
    currentStar = 0;

    if (numStars > 0) {
      yield return starWait;
    }

    this.StartStarAnimation();

    bool isFueAndShouldHideStuff = Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_EndBattle_HideAllButStars;
    if (!isFueAndShouldHideStuff) {
      this.StartResourceIncrementers();
    }

    while (!starsAnimationFinished || numberOfRunningLootIncrementers > 0) {
      yield return null;
    }
    ReturnContinuationLock(lockobj);
  }
  #endregion

  public void OnContinueClick() {
    if (OnContinueClickReplacer != null) {
      OnContinueClickReplacer(this, System.EventArgs.Empty);
      return;
    }
    if (!SecondScreenShowing && Singleton<BattleManager>.Instance.IsBattlegroundsBattle) {
      // we have 2 oncontinue clicks for different animations. one normal, one extra stuff
      // this skips to the extra stuff part
      ShowSecondaryScreen();
      LockContinueButtonForTime(0.5f);
      return;
    }
    if (!battleExitInProgress) {
      battleExitInProgress = true;
      StartCoroutine(SendEndReportPhase2());
    }
  }
  private bool battleExitInProgress = false;
  //COMMUNICATION ACTION
  private IEnumerator SendEndReportPhase2() {
    bool showedInProgDialog = false;
    Stopwatch sw = Stopwatch.StartNew();
    while (!Singleton<ChangeWatcher>.Instance.BattleEndReportResponseReceived) {
      if (!showedInProgDialog && sw.ElapsedMilliseconds > 1000L) {
        showedInProgDialog = true;
        string title = LanguageManager.TryAndGetLocString("errdialog.battleEnd.inprogress.title");
        string msg = LanguageManager.TryAndGetLocString("errdialog.battleEnd.inprogress.msg");
        Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg);
      }
      yield return null;
    }
    if (showedInProgDialog) {
      Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
    }

    this.currentBattleCompleteEvent.battleArgs.phase = BattleEventMessagePhase.HEAL_AND_TAUNT;

    if (currentBattleCompleteEvent != null
        && currentBattleCompleteEvent.battleArgs != null
        && currentBattleCompleteEvent.battleArgs.currencySpend != null
        && currentBattleCompleteEvent.battleArgs.currencySpend.currency == GameData.ResourceCurrency.CRYSTAL) {
      Dispatcher.FireEvent(this, new AdHocCrystalSpendEvent(currentBattleCompleteEvent.battleArgs.currencySpend.amount, currentBattleCompleteEvent.battleArgs.currencySpend.reason));
    }

    Dispatcher.FireEvent<BattleCompletionEventArgs>(this, this.currentBattleCompleteEvent);
    SceneManager.Instance.TransitionToScene(GameScene.RealmView);
  }

  private void UpdateHealingAvailability() {
    GUIUnitCard[] cards = this.healUnitArea.GetComponentsInChildren<GUIUnitCard>();
    foreach (GUIUnitCard card in cards) {
      card.IsButton = true;
    }
    UpdateHealAllButton(healAllCost);
  }

  private bool UserHasIronite(int amount) {
    return PlayerDataManager.Instance.GetActiveRealm().data.CanSpendResource(ResourceCurrency.IRONITE, amount);
  }
  private bool UserHasCrystalsForIronite(int ironiteAmount) {
    return PlayerDataManager.Instance.GetActiveRealm().data.CanSpendResource(
      ResourceCurrency.CRYSTAL, GetCrystalCostForIronite(ironiteAmount));
  }
  private int GetCrystalCostForIronite(int ironiteAmount) {
    int ironiteShortage = ironiteAmount - PlayerDataManager.Instance.GetActiveRealm().data.StoredIronite;
    return Singleton<Tweakables>.Instance.GetCrystalsForResource(ironiteShortage);
  }

  private void Update() {
    if ((shouldTimeout) &&
          (autoContinueTime!= System.DateTime.MaxValue) &&
        (System.DateTime.UtcNow >= autoContinueTime)) {
      shouldTimeout = false;
      OnContinueClick();
    }
    if (isShowingTimer) {
      if (timerEndTime <= ServerTime.ServerNow) {
        HideFinishRecruitButton();
      } else {
        UpdateTimer();
      }
    }
  }


  //Button Lock Code:
  List<object> continuationLockObjects = new List<object>();
  /// <summary>
  /// All locks must expire before the user can continue
  /// </summary>
  /// <returns>The lock associated with this battle summary</returns>
  public object GetContinuationLock() {
    object result = new object();
    this.continuationLockObjects.Add(result);
    this.AllowContinue(false);
    return result;
  }
  public void ReturnContinuationLock(object obj) {
    this.continuationLockObjects.Remove(obj);
    if (continuationLockObjects.Count == 0) {
      AllowContinue(true);
    }
  }
  private bool CanContinue() {
    return this.continuationLockObjects.Count == 0;
  }

  public void LockContinueButtonForTime(float time) {
    StartCoroutine("Lockfortime", time);
  }
  private IEnumerator Lockfortime(float time) {
    object lockobj = GetContinuationLock();
    float endtime = Time.time + time;
    while (Time.time < endtime) {
      yield return null;
    }
    ReturnContinuationLock(lockobj);
  }

  //BATTLEGROUNDS
  public int BattlegroundsPointValue{
    get{
      return _battlegroundpoints;
    }
    set{
      _battlegroundpoints = value;

      // assign the label; a negative value carries its own sign
      string symbol = "";
      if (value > 0) {
        symbol = "+";
      }
      
      PointsLabel.text = string.Format("{0}{1}",symbol, _battlegroundpoints);
    }
  }

  private int _battlegroundpoints;

  public int BattlegroundsVoteValue {
    get {
      return _battlegroundvotes;
    }
    set {
      _battlegroundvotes = value;

      // assign the label
      VotesLabel.text = string.Format("{0}", _battlegroundvotes);
    }
  }

  private int _battlegroundvotes;

  public void ShowSecondaryScreen() {
    GameData.Faction faction_attacker = Singleton<BattleManager>.Instance.PlayerRealm.faction;
    GameData.Faction faction_defender = Singleton<BattleManager>.Instance.EnemyRealm.faction;

    // turn off first screen..
    for(int i = 0; i< FirstScreenObjects.Length;i++){
      FirstScreenObjects[i].SetActive(false);
    }
    for(int i = 0; i< SecondScreenObjects.Length;i++){
      SecondScreenObjects[i].SetActive(true);
    }
		if(Singleton<BattleManager>.Instance.BattlegroundsCombatData.GetAttacker()== PlayerDataManager.Instance.GetAccount().bgFaction){
			attackerSprite.spriteName = BattlegroundFactionIconName(faction_attacker,Singleton<BattleManager>.Instance.BattleStarCount > 0);
			defenderSprite.spriteName = BattlegroundFactionIconName(faction_defender,Singleton<BattleManager>.Instance.BattleStarCount == 0);
		}else{
			attackerSprite.spriteName = BattlegroundFactionIconName(faction_defender,Singleton<BattleManager>.Instance.BattleStarCount == 0);
			defenderSprite.spriteName = BattlegroundFactionIconName(faction_attacker,Singleton<BattleManager>.Instance.BattleStarCount > 0);
		}
    attackerSprite.MakePixelPerfect();
    defenderSprite.MakePixelPerfect();

    foreach(UITweener t in attackerSprite.gameObject.GetComponentsInParent<UITweener>()){
      t.PlayForward();
    }
    attackerSprite.gameObject.GetComponent<UITweener>().PlayForward();

    foreach(UITweener t in defenderSprite.gameObject.GetComponentsInParent<UITweener>()){
      t.PlayForward();
    }
    defenderSprite.gameObject.GetComponent<UITweener>().PlayForward();

    // grow the rest of the elements for the second screen
    
    GoTweenConfig tween;
    GoTween goTween;
    for(int i = 0; i < ScaleTweenObjects.Length;i++){
      tween = new GoTweenConfig()
        .scale(ScaleTweenObjects[i].transform.localScale)
          .setEaseType(GoEaseType.BounceOut);
      
      ScaleTweenObjects[i].transform.localScale = Vector3.zero;
      goTween = new GoTween(ScaleTweenObjects[i].transform, Random.Range(0.6f,0.8f), tween);
      Go.addTween(goTween);
    }

    if(CloudBackground != null){
      CloudBackground.gameObject.SetActive(true);
    }
    // fill stuff on the second screen..
    // player name

    PlayerNameLabel.text = PlayerDataManager.Instance.GetAccount().name;


    // player rank
    int rank = PlayerDataManager.Instance.GetAccount().bgRank;
    if (rank < 1) {
#if UNITY_EDITOR
      UnityEngine.Debug.LogWarning("Player " + PlayerNameLabel.text + " has invalid rank " + rank);
#endif
      rank = 1;
    }
    PlayerRankLabel.text = Singleton<BattlegroundsRules>.Instance.GetRankById(rank).Title;
    PlayerRankSprite.spriteName = GameData.MedalIconMappings.GetSprite(rank);
    PlayerRankSprite.MakePixelPerfect();
    // faction points
    int totalGain = Singleton<BattlegroundsRules>.Instance.rankDefinitions[rank].PointsForStars(Singleton<BattleManager>.Instance.BattleStarCount);
    if (pointsDoubler) {
      totalGain *= Singleton<BattlegroundsRules>.Instance.GeneralRules.BattleBoostPointMultiplier;
    }

    GameData.BattlegroundsPlayerCombatData playerCombatData = PlayerDataManager.Instance.battlegrounds.GetPlayerCombatDataByInstanceId(Singleton<BattleManager>.Instance.BattlegroundsCombatData.ID);
    // compute initial personal points and votes
    int votesEarnedAlready = (playerCombatData != null) ? playerCombatData.VotesEarned * Singleton<BattlegroundsRules>.Instance.GeneralRules.BaseVotePointCost : 0;
    int priorPoints = (playerCombatData != null) ? playerCombatData.Points + totalGain : totalGain;
    this.BattlegroundsVoteValue = (int)((priorPoints - votesEarnedAlready) / (float)Singleton<BattlegroundsRules>.Instance.GeneralRules.BaseVotePointCost);
    if ((VotesEarnedLabel != null) && (BattlegroundsVoteValue == 1))
      VotesEarnedLabel.text = Localization.Get("battlegrounds.voteearned.text");      
    else if ((VotesEarnedLabel != null) && (BattlegroundsVoteValue > 1))
      VotesEarnedLabel.text = Localization.Get("battlegrounds.votesearned.text");

    if ((Votes != null) && (BattlegroundsVoteValue > 0)) {
      Votes.gameObject.SetActive(true);
    }

    // recompute new points and votes
    totalGain = Singleton<BattlegroundsRules>.Instance.rankDefinitions[rank].PointsForStars(Singleton<BattleManager>.Instance.BattleStarCount);
    tween = new GoTweenConfig()
      .intProp("BattlegroundsPointValue", totalGain)
        .setEaseType(GoEaseType.Linear)
        ;
    goTween = new GoTween(this, 1.5f, tween);
    Go.addTween(goTween);
    
    //factionpoints
    
    int attackerFactionStandingPoints = 0;
    int defenderFactionStandingPoints = 0;
    
    for(int i = 0; i< Singleton<BattleManager>.Instance.BattlegroundsCombatData.FactionStandings.Count;i++){
      GameData.BattlegroundsCombatFactionData fd = Singleton<BattleManager>.Instance.BattlegroundsCombatData.FactionStandings[i];
      if(fd.Faction == faction_attacker){
        attackerFactionStandingPoints = (int)fd.Points;
      }
      else if(fd.Faction == faction_defender){
        defenderFactionStandingPoints = (int)fd.Points;
      }
    }
    
    if(pointsDoubler){
      if(pointsDoublerLabel != null){
        pointsDoublerLabel.text = string.Format("x{0}",Singleton<BattlegroundsRules>.Instance.GeneralRules.BattleBoostPointMultiplier.ToString());
      }
      
      totalGain *= Singleton<BattlegroundsRules>.Instance.GeneralRules.BattleBoostPointMultiplier;
      if(totalGain<10 && pointsDoublerGO != null){
        pointsDoublerGO.gameObject.transform.localPosition = new Vector3(pointsDoublerGO.gameObject.transform.localPosition.x+40,pointsDoublerGO.gameObject.transform.localPosition.y,pointsDoublerGO.gameObject.transform.localPosition.z);
      }
      if (pointsDoublerGO != null) {
        pointsDoublerGO.SetActive(true);
      }
    }
    
    attackerFactionStandingPoints += totalGain;
    
    if(Singleton<BattleManager>.Instance.BattlegroundsCombatData.GetAttacker() == PlayerDataManager.Instance.GetAccount().bgFaction){
      UpdateBars(faction_attacker,attackerFactionStandingPoints,faction_defender,defenderFactionStandingPoints);
    }
    else{
      UpdateBars(faction_defender,defenderFactionStandingPoints,faction_attacker,attackerFactionStandingPoints);
    }
    
    ForFactionLabel.text = GetPointsLocalizationString(faction_attacker);
    TimeRemainingLabel.Endtime = System.DateTime.UtcNow.AddSeconds((double)Singleton<BattleManager>.Instance.BattlegroundsCombatData.GetSecondsLeftToBattle());
    
    SecondScreenShowing = true;
  }
  
  public void TriggerPointsDoublingEffects(){
    SoundManager.PlaySoundAndForget("BV_Reward_1Star");
    BattlegroundsPointValue *= Singleton<BattlegroundsRules>.Instance.GeneralRules.BattleBoostPointMultiplier;
    if(PointsLabel != null){
      TweenScale anim = PointsLabel.GetComponent<TweenScale>();
      if(anim != null) anim.PlayForward();
    }
  }
  
  private void UpdateBars(GameData.Faction faction1, int faction1Points, GameData.Faction faction2, int faction2Points)
  {
    if (battlegroundBar == null)
    {
      battlegroundBar = GUIBattlegroundBar.Create(GUIBattlegroundBar.BattlegroundBarSize.LARGE);
      battlegroundBar.transform.parent = battleBarContainer.transform;
      battlegroundBar.transform.LocalPRSReset();
      battlegroundBar.Style = GUIBattlegroundBar.BattlegroundBarStyle.SEMITRANSPARENT;
    }
    float pointsForWin = Singleton<BattleManager>.Instance.BattlegroundsCombatData.WinConditions[faction1].PercentToWin*0.01f;
    GameData.Faction playerfaction = PlayerDataManager.Instance.GetAccount().bgFaction;

    battlegroundBar.UpdateBars(playerfaction, faction1, faction1Points, faction2, faction2Points, pointsForWin);
  }
  	#region button ShowSecondScreen
  	public static string BattlegroundFactionIconName(GameData.Faction faction, bool win)
  	{
  		string factionStr = string.Empty;
  		switch (faction)
  		{
        case GameData.Faction.DWARVES:
          factionStr = "Dwarf";
          break;
        case GameData.Faction.HUMANS:
          factionStr = "Human";
          break;
        case GameData.Faction.TEGU:
          factionStr = "Tegu";
          break;
        case GameData.Faction.ORCS:
          factionStr = "Orc";
          break;
  		}
  
  		string resultStr = (win == false) ? "Lose" : "Win";
  
  		return "BattlegroundSummary_" + factionStr + "_" + resultStr;
  	}
  
  	#endregion
  
  	#region PointsString
  	private static string GetPointsLocalizationString(GameData.Faction f)
  	{
  		switch (f)
  		{
        case GameData.Faction.DWARVES:
          return Localization.Get("battlegrounds.battleend.factionpoints.dwarf");
        case GameData.Faction.HUMANS:
          return Localization.Get("battlegrounds.battleend.factionpoints.human");
        case GameData.Faction.TEGU:
          return Localization.Get("battlegrounds.battleend.factionpoints.tegu");
        default:
          return "!";
  		}
  	}
  	#endregion

  private string GetInviteMessage()  {
    string message;
    
    if (Singleton<BattleManager>.Instance.IsBattlegroundsBattle) {
      GameData.Faction playerFaction = PlayerDataManager.Instance.GetActiveRealm().faction; 
      message = string.Format(Localization.Get("recruitFriends.message"),LanguageManager.GetFactionString(playerFaction), LanguageManager.GetFactionHashtag(playerFaction));
    } else {
      message = Localization.Get("inviteFriends.message");
    }
    return message;
  }
  
  public void InviteSMSFriends() {
    FriendInvite.InviteFriends(this, 
      InviteSentEventArgs.InviteType.SMS, 
      GetInviteMessage(),
      null,
      ScreenNames.BattleSummary);
  }

  public void InviteFacebookFriends() {
    FriendInvite.InviteFriends(this,
      InviteSentEventArgs.InviteType.Facebook,
      GetInviteMessage(),
      Localization.Get("recruitFriends.title"),
      ScreenNames.BattleSummary);
  }

  private void ContinueAfterConnectionError(object sender, PopUpDialogBox.PopUpDialogEventArgs e) {
    OnContinueClick();
  }
  public void TauntClicked() {
    var enemyRealm = currentBattleCompleteEvent.battleArgs.defenderRealm;
    TauntSendDialog dialog = (TauntSendDialog)hudManager.FindPanel(BattleViewHUDManager.Panels.SendTauntDialog);
    dialog.EnemyRealm = enemyRealm;

    bool attackerisfriend = Singleton<SocialNetworkManager>.Instance.GetFriendByPlayerID(enemyRealm.data.playerId) != null;

    if(attackerisfriend){
      dialog.Type = TauntSendDialog.TauntType.CUSTOM;
    }
    else {
      dialog.Type = TauntSendDialog.TauntType.PREDEFINED;
    }
    
    hudManager.Transition(BattleViewHUDManager.Panels.SendTauntDialog, BattleViewHUDManager.PanelActions.Show);
  }

  public bool ShouldShowTauntButton() {
    return Singleton<BattleManager>.Instance.IsPVPBattle
        && !Singleton<BattleManager>.Instance.EnemyRealm.data.IsQuestRealm
        && !hasTauntBeenUsed
      && (!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.IsComplete);
  }

  public bool CanTaunt() {
    if (currentBattleCompleteEvent != null && currentBattleCompleteEvent.battleArgs != null) {
      var enemyRealm = currentBattleCompleteEvent.battleArgs.defenderRealm;
      return ShouldShowTauntButton()
          && currentBattleCompleteEvent.battleArgs.starsWon >= Singleton<Tweakables>.Instance.Taunts.starsRequiredToTaunt
          && (TauntMessageHelper.CanFitTauntBuilding(enemyRealm) || TauntMessageHelper.ContainsTauntBuilding(enemyRealm));
    }
    return false;
  }
  public void TauntPlaced(TauntSendDialog.TauntType type, BuildingInstance building) {
    hasTauntBeenUsed = true;
    this.currentBattleCompleteEvent.tauntType = type;
    if (type == TauntSendDialog.TauntType.CUSTOM) {
      this.currentBattleCompleteEvent.customTaunt =  TauntMessageHelper.GetTauntMessage(building);
    }
    currentBattleCompleteEvent.battleArgs.tauntBuilding = building;
  }
}
