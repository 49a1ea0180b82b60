/*
 * Shows one unit template's stats for the active realm. In upgrade mode it previews the next
 * level; otherwise it shows the current level alone. It can also request that upgrade. Show loads
 * the portrait atlas for the realm's faction, then SetUnitTemplate fixes the level and caches the
 * current, next and max-level combat stats. Every later setter reads those cached stats, so
 * SetUnitTemplate must run before the slider, title, trait and ability setters. IsInUpgradeMode,
 * CanUpgrade and UnitTemplate are read during Show, so they need to be set before it.
 * startUnitUpgrade sends the request through BaseBuildingManager's upgrade controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using GameData;
using GarleVel.Utils;

/// <summary>
/// This is a dialog that is part of the upgrade hud panel.
/// </summary>
public class UpgradeUnitDialog : HUDPrefabItem {

    private const int NUM_UNIT_TYPES = 10;
	/// <summary>
	/// Dwarves and humans load the same atlas path; only Tegu has its own.
	/// </summary>
	private const string DWARF_PORTRAITS = "GUI/Human_Dwarf_Portraits";
	private const string HUMAN_PORTRAITS = "GUI/Human_Dwarf_Portraits";
	private const string TEGU_PORTRAITS = "GUI/Tegu_Portraits";
    /// <summary>
    /// Indexes into viewShifter.panels. That panel's Skip flag hides the page when the unit has no
    /// bonuses or no ability to show.
    /// </summary>
    private const int COMBAT_TRAITS_PANEL_INDEX = 1;
    private const int SPECIAL_ABILITY_PANEL_INDEX = 2;
	/// <summary>
	/// Compared with the template name to double the displayed damage of that unit.
	/// </summary>
	private const string AUTOMATON_NAME = "Automaton";

	public RealmViewDirectPanelSwitch backButton;
	public ELNERO_UIButton closeButton;

    public UIAtlas portraitsAtlas;
	public UISprite portrait;
	public StatSlider unitHealthSlider;
	public StatSlider unitDamageSlider;
	public StatSlider unitIroniteSlider;
	public StatSlider unitHealingSlider;
	public ELNERO_UILabel title;
	public ELNERO_UIResourceLabel upgradePriceLabel;
	public ELNERO_UILabel baracksSpaceLabel;
	public ELNERO_UILabel targetsLabel;
	public ELNERO_UILabel recruitTimeLabel;
	public ELNERO_UILabel attackRangeLabel;
	public ELNERO_UILabel attackFreqLabel;
	public ELNERO_UILabel movementSpeedLabel;
	public ELNERO_UILabel upgradeTimeLabel;
	public UISprite upgradeTimer;
	public ELNERO_UIButton initUpgradeButton;
    public int cardDepthIncrement = 1000;
	public ELNERO_UILabel maxLevelMessageLabel;

	public GameObject experienceContainer;
    public Transform levelLabelLeftPos;
    public Transform levelLabelRightPos;
	public ELNERO_UILabel currentLevelLabel;
	public UISprite arrow;
	public ELNERO_UILabel nextLevelLabel;

	private GUIUnitCard currentUnitCard;


	[HideInInspector]
	public int UnitLevel = -1;
	private int currentLevel;

	private GarleVel.Realm.Realm realm;
	private GarleVel.Realm.TechnologyManager techMgr;
	private CombatStats currentStats;
	private CombatStats nextLevelStats;
	/// <summary>
	/// Stats at the template's MaxLevel. They are the denominator for every slider percentage and
	/// are compared by isAtMaxLevel.
	/// </summary>
	private CombatStats maxLevelStats;
	/// <summary>
	/// Faction whose atlas is currently loaded. It lets SetupPortraitAtlas skip the Resources.Load
	/// when the faction has not changed.
	/// </summary>
	private Faction portraitFaction;

	private UnitUpgradeController UpgradeController;
	private UnitTemplate currentUpgrade;

    // ---------------------------------
    // BEGIN -- Combat traits related vars
    
    public ELNERO_UIPanelShifter viewShifter;
    public ELNERO_UILabel specialAbilityDescription;
    public List<SpecialAbilityAttributeUI> specialAbilityAttributes;
    public GUICombatTrait combatTraitIconPrototype;
    public UIScrollView combatTraitScroller;
    public UIGrid combatTraitGrid;
    public ELNERO_UILabel selectedCombatTraitDescription;

    /// <summary>
    /// Pool of instantiated trait icons. Icons are reused across shows and the surplus is
    /// deactivated rather than destroyed.
    /// </summary>
    private ELNERO_List<GUICombatTrait> combatTraitIcons = new ELNERO_List<GUICombatTrait>();  // Keeps track of the icons that are being used for display
    private bool isInUnpgradeMode = true;
    private bool canUpgrade = true;
	public bool IsInUpgradeMode {
		get { return isInUnpgradeMode; }
		set { isInUnpgradeMode = value; }
	}

	public bool CanUpgrade {
		get { return canUpgrade; }
		set { canUpgrade = value; }
	}

    private bool isAtMaxLevel {
        // Uses CombatStats' == comparison between the current-level stats and the MaxLevel stats
        // cached by SetUnitTemplate.
        get { return currentStats == maxLevelStats; }
    }

    private UnitTemplate currentUnitTemplate;
    public UnitTemplate UnitTemplate {
        get { return currentUnitTemplate; } 
        set
        {
            currentUnitTemplate = value;
        }
    }
    
    // END -- Combat traits related vars
    // ---------------------------------

    public override void Show()
    {
        base.Show();
        SetupPortraitAtlas();
        if(currentUnitTemplate != null) {
			SetUnitTemplate();
		}
		// Runs even when no template is set; all stat setup is skipped in that case.
		portrait.spriteName = GameData.IconMappings.UnitPortrait(currentUnitTemplate);
        
        portrait.MakePixelPerfect();

		SetupExperienceLevel();

        // This overrides the enabled state SetUnitTemplate gave the button. It is disabled
        // whenever any unit upgrade is already in progress and enabled otherwise.
        currentUpgrade = Singleton<BaseBuildingManager>.Instance.unitUpgrade.CurrentUpgrade;
        if (currentUpgrade != null)
        {
           initUpgradeButton.isEnabled = false;
        }
        else
        {
           initUpgradeButton.isEnabled = true;
        }
		// Runs after SetUnitTemplate, so its slider and title setup is what stays visible.
		ShowUpgradeParts();
    }

	private void SetupExperienceLevel() {
		currentLevelLabel.text = string.Format(Localization.Get("upgradeUnitsHUD.unitLevelPattern"), currentLevel);
		// The next-level label and arrow appear only when an upgrade can be previewed. The level
		// block then moves to the left anchor to make room, and to the right anchor otherwise.
		NGUITools.SetActive(nextLevelLabel.gameObject, canUpgrade && IsInUpgradeMode);
		NGUITools.SetActive(arrow.gameObject, canUpgrade && IsInUpgradeMode);

		if (canUpgrade && IsInUpgradeMode) {
			experienceContainer.transform.localPosition = levelLabelLeftPos.localPosition;
			nextLevelLabel.text = (currentLevel + 1).ToString();	
		} else {
			experienceContainer.transform.localPosition = levelLabelRightPos.localPosition;
		}
	}

	private void SetupPortraitAtlas() {
		var realm = PlayerDataManager.Instance.GetActiveRealm();
		var currentFaction = realm.faction;

		// portraitFaction is updated only after a successful load, so a failed or unknown faction
		// is retried on every Show.
		if (portraitFaction == currentFaction) return;

		string resourcePath = null;
		switch (currentFaction) {
			case GameData.Faction.DWARVES:
				resourcePath = DWARF_PORTRAITS;
				break;

			case GameData.Faction.HUMANS:
				resourcePath = HUMAN_PORTRAITS;
				break;

            case GameData.Faction.TEGU:
				resourcePath = TEGU_PORTRAITS;
				break;

			default:
				Debug.LogError("No portraits atlas for faction: "+ currentFaction);
				break;
		}

		if (resourcePath != null) {
			var replacement = Resources.Load<UIAtlas>(resourcePath);
			if (replacement != null) {
				// Redirects the shared reference atlas, so every sprite using portraitsAtlas
				// switches to the faction's portraits.
				portraitsAtlas.replacement = replacement;
				portraitFaction = currentFaction;
			} else {
				Debug.LogError("Can't load UIAtlas from: "+ resourcePath);
			}
		}
	}

	private void ShowUpgradeParts() {
		// Hides the secondary (next-level) sliders at max level, replacing the earlier call from
		// SetUnitTemplate that ignored max level.
		UpdateStatSliders(isInUnpgradeMode && !isAtMaxLevel);

		NGUITools.SetActive(upgradeTimer.gameObject, canUpgrade && isInUnpgradeMode && !isAtMaxLevel);
		NGUITools.SetActive(initUpgradeButton.gameObject, canUpgrade && isInUnpgradeMode && !isAtMaxLevel);


		SetTitle();
	}

	private void SetCombatStats()
	{
		baracksSpaceLabel.text = currentUnitTemplate.storageCost.ToString();
        CombatElevation el = currentStats.targetElevation;
		targetsLabel.text = LanguageManager.TryAndGetString(el);

		int time;
		// The displayed time is the next level's upgrade time when the tech manager allows that
		// upgrade in upgrade mode, otherwise the current level's.
		if(realm.TechnologyManager.CanUpgradeToNextLevel(currentUnitTemplate) && isInUnpgradeMode)
		{
			time = currentUnitTemplate.getUpgradeTimeForLevel(currentLevel + 1);
		}
		else
		{
			time = currentUnitTemplate.getUpgradeTimeForLevel(currentLevel);
		}
		recruitTimeLabel.text = GarleVel.Utils.TimeUtils.TimeDurationToString(time);

		var combatStats = currentUnitTemplate.getCombatStatsForLevel(currentLevel);
		// Range is shown in grid cells. For example, range 30 with a snap size of 10 gives "3.0";
		// melee units always show "1.0".
		float range = (float)combatStats.range / Singleton<TileMap>.Instance.buildingGridSnapSize;

		//range of 1 on melee units is correct
		if(combatStats.attackType == AttackType.MELEE)
		{
			range = 1;
		}

		attackRangeLabel.text = range.ToString("F1");
		attackFreqLabel.text = combatStats.attackRate.ToString("F1");
		movementSpeedLabel.text = combatStats.speed.ToString("F1");
	}

    
    private void SetCombatBonuses()
    {
        // When the current level has no bonuses, the traits page is skipped and the icon pool is
        // left untouched.
        List<DamageBonus> combatBonuses = currentUnitTemplate.GetAttrsByLevel(currentLevel).combatStats.damageBonuses;
        
        if(combatBonuses.Count == 0) {
            viewShifter.panels[COMBAT_TRAITS_PANEL_INDEX].Skip = true;
            return;
        } else {
            viewShifter.panels[COMBAT_TRAITS_PANEL_INDEX].Skip = false;
        }
        
        // Sort by top value first
        combatBonuses.Sort(delegate(DamageBonus a, DamageBonus b) {
            // Compares b to a, giving descending order so the largest bonus gets the first icon.
            return b.bonus.CompareTo(a.bonus);
        });
        
        int shown = 0;
        for(int i = 0; i < combatBonuses.Count; i++) {
            // Skip if there is no actual bonus
            if(combatBonuses[i].bonus == 0.0f ) {
                continue;
            }
            GUICombatTrait combatTraitIcon;
            // First setup the combat trait icon
            if(combatTraitIcons.Count <= shown) {
                combatTraitIcon = (GUICombatTrait)Instantiate(combatTraitIconPrototype);
                combatTraitIcons.Add(combatTraitIcon);
            } else {
                combatTraitIcon = combatTraitIcons[shown];
            }
            combatTraitIcon.name = string.Format("CombatTraitIcon {0} {1}", combatBonuses[i].tag, combatBonuses[i].bonus);
            combatTraitIcon.Setup(combatBonuses[i]);
            
            combatTraitIcon.transform.parent = combatTraitGrid.transform;
            // Resets the local position, rotation and scale after reparenting so the grid's
            // Reposition lays the icons out from a clean state.
            combatTraitIcon.transform.LocalPRSReset();
            combatTraitIcon.gameObject.SetActive(true);
            
            shown++;
        }
        
        // Hide any leftover icons in the pool
        for(; shown < combatTraitIcons.Count; shown++) {
            combatTraitIcons[shown].gameObject.SetActive(false);
        }
        
        // Select the first combat trait icon
        if(combatTraitIcons.Count > 0) {
            // Selects pool entry 0, which holds the largest nonzero bonus after the descending
            // sort.
            SelectCombatTraitIcon(combatTraitIcons[0]);
        }
        
                
        RepositionCombatTraitScroller();
        // Repeats the layout when the traits page is next shown; RepositionCombatTraitScroller
        // clears this hook so it fires once.
        viewShifter.panels[COMBAT_TRAITS_PANEL_INDEX].OnShow = RepositionCombatTraitScroller;
    }

    public void RepositionCombatTraitScroller()
    {
        viewShifter.panels[COMBAT_TRAITS_PANEL_INDEX].OnShow = null;
        // Counts only active icons. For example, a cell width of 100 with 3 icons gives 300, which
        // is less than a 400-wide panel, so the content is centred; wider content pins to the top
        // left for scrolling.
        if(combatTraitGrid.cellWidth * combatTraitGrid.GetComponentsInChildren<GUICombatTrait>(false).Length < combatTraitScroller.GetComponent<UIPanel>().width){
            combatTraitScroller.contentPivot = UIWidget.Pivot.Center;
        } else {
            combatTraitScroller.contentPivot = UIWidget.Pivot.TopLeft;
        }
        
        combatTraitGrid.Reposition();
        combatTraitScroller.ResetPosition();
    }
    
    public void SelectCombatTraitIcon(GUICombatTrait icon)
    {
        // Exactly one icon ends up selected, and its description fills the shared description
        // label.
        for(int i = 0; i < combatTraitIcons.Count; i++) {
            if(combatTraitIcons[i] == icon) {
                combatTraitIcons[i].Selected = true;
            } else {
                combatTraitIcons[i].Selected = false;
            }
        }
        
        selectedCombatTraitDescription.text = icon.Description;
    }
    
    private void SetSpecialAbility()
    {
        // Only Ability1 is displayed. A null or Undefined ability skips the ability page.
        UnitAbilityTemplate specialAbility = currentUnitTemplate.GetAttrsByLevel(currentLevel).Ability1;
        if(specialAbility == null || specialAbility.AbilityType == Ability.AbilityType.Undefined) {
            viewShifter.panels[SPECIAL_ABILITY_PANEL_INDEX].Skip = true;
            return;
        } else {
            viewShifter.panels[SPECIAL_ABILITY_PANEL_INDEX].Skip = false;
        }
        specialAbilityDescription.text = specialAbility.Description;
        
        // Only set stats in upgrade mode, and don't show a delta when at max level
        UnitAbilityTemplate nextLevelAbilityStats = null;
        if(IsInUpgradeMode) {
            // No next-level ability is fetched at max level, so currentLevel+1 is never requested
            // beyond MaxLevel.
            nextLevelAbilityStats = isAtMaxLevel 
                ? null : currentUnitTemplate.GetAttrsByLevel(currentLevel+1).Ability1;
        }
        
        bool isCooldown = false;
        // Attribute slots map to ability attribute indices 1, 2, 3 and so on. The first slot whose
        // label or value is empty shows the cooldown instead, and every slot after it is hidden.
        for(int i=0;i<specialAbilityAttributes.Count;i++) {
            SpecialAbilityAttributeUI ui = specialAbilityAttributes[i];
            if(isCooldown) {
                ui.container.SetActive(false);
                continue;
            }
            
            string label = specialAbility.AttributeNameByIndex(i+1);
            string value = specialAbility.AttributeByIndex(i+1);
            
            if(string.IsNullOrEmpty(label) || string.IsNullOrEmpty(value)) {
                label = specialAbility.CooldownLabel;
                value = specialAbility.Cooldown.ToString();
                isCooldown = true;
            }
            
            // A delta appears only for regular attributes whose next-level string differs.
            // Convert.ToSingle throws if either string is not numeric.
            if(nextLevelAbilityStats != null && !isAtMaxLevel && !isCooldown) {
                string nextValue = nextLevelAbilityStats.AttributeByIndex(i+1);
                if(nextValue != value) {
                    // Both values are parsed as numbers, so fractional attributes are supported.
                    // For example, values "5" and "8" display as "5 ( +3 )".
                    float deltaValue = Convert.ToSingle(nextValue) - Convert.ToSingle(value);
                    value = string.Format("{0} ( +{1} )", value, deltaValue);
                }
            }
            
            ui.container.SetActive(true);
            ui.attrName.text = label;
            ui.attrValue.text = value;
        }
    }

	private void SetUnitTemplate () {
		realm = PlayerDataManager.Instance.GetActiveRealm();
		techMgr = realm.TechnologyManager;
		// The override level takes precedence over the tech manager's stored unit level.
		if(UnitLevel != -1) {
			currentLevel = UnitLevel;	
			UnitLevel = -1; // Reset to stop overriding
		} else {
			currentLevel = techMgr.GetUnitLevel(currentUnitTemplate);
		}
		
		currentStats = currentUnitTemplate.getCombatStatsForLevel(currentLevel);
		maxLevelStats = currentUnitTemplate.getCombatStatsForLevel(currentUnitTemplate.MaxLevel);
		// nextLevelStats stays null at max level; UpdateStatSliders then falls back to the current
		// values.
		nextLevelStats = isAtMaxLevel 
            ? null 
            : currentUnitTemplate.getCombatStatsForLevel(currentLevel + 1);
		
		// unit upgrade button is disabled at max level
		initUpgradeButton.isEnabled = !isAtMaxLevel;
		
		// Show the max level message only in upgrade mode
        bool showMaxLabel = isAtMaxLevel && isInUnpgradeMode;
        NGUITools.SetActive(maxLevelMessageLabel.gameObject, showMaxLabel);

		// Shows secondary sliders even at max level; ShowUpgradeParts later calls this again with
		// max level excluded.
		UpdateStatSliders(isInUnpgradeMode);
		SetTitle();
		SetCombatStats();
        SetCombatBonuses();
        SetSpecialAbility();
        // Called after the Skip flags are set above, so the shifter's arrows reflect which pages
        // are available.
        viewShifter.RefreshArrows();

	}

	public override void Hide()
	{
		base.Hide();
	}

	public override void OnDeactivated()
	{
        base.OnDeactivated();
	}

    public void SetBackButtonTarget(RealmViewHUDManager.Panels targetPanel)
	{
		backButton.toPanel = targetPanel;
	}

	private void UpdateStatSliders(bool showSecondary) {
		// nextLevel feeds only the ironite and heal cost sliders. It stays at currentLevel when
		// the tech manager blocks the next upgrade.
		var nextLevel = currentLevel + 1;
		if(!realm.TechnologyManager.CanUpgradeToNextLevel(currentUnitTemplate)) {
			nextLevel = currentLevel;
		}

		// Percentages are relative to max level. For example, 200 current and 400 max hit points
		// fill the slider to 0.5, and a next level of 250 shows 0.625.
		float currentPct = (float)currentStats.maxHitPoints / maxLevelStats.maxHitPoints;

		float maxDamage = maxLevelStats.damage;
		float currentDamage = currentStats.damage;
		// Doubling both values leaves the slider ratio unchanged but doubles the numbers in the
		// title. For example, damage 10 to 12 is shown as 24 with a +4 delta.
		if(currentUnitTemplate.name.Equals(AUTOMATON_NAME)) {
			//double the damage of the automaton, currentDamage is used later in the sliders
			currentDamage *= 2;
			maxDamage *= 2;
		}
	    float currentDamagePct = currentDamage / maxDamage;

	    float nextPct, nextDamagePct;
		float nextDamage = 0;
		float max = 0;
		// Outside upgrade mode, or at max level, the next values equal the current ones, so the
		// secondary bar matches the primary and the deltas are zero.
		if(nextLevelStats != null && isInUnpgradeMode) {
			nextPct = (float)nextLevelStats.maxHitPoints / maxLevelStats.maxHitPoints;
			max = nextLevelStats.maxHitPoints;
			//double the damage of the automaton
			nextDamage = nextLevelStats.damage;
			if(currentUnitTemplate.name.Equals(AUTOMATON_NAME))
			{
				nextDamage *= 2;
			}
			nextDamagePct = nextDamage / maxDamage;
		} else {
			nextPct = currentPct;
			max = currentStats.maxHitPoints;
		    nextDamagePct = currentDamagePct;
			nextDamage = currentDamage;
		}

	    float currentIroniteCost, nextIroniteCost, maxIroniteCost;
		// The title gets the target value and its increase. For example, 200 to 250 hit points
		// gives 250 and 50.
		string title = GetSliderTitle("Health", showSecondary, max, max - currentStats.maxHitPoints);
		unitHealthSlider.Set("BI_HitPoints", 
			title, currentPct, false, nextPct);
		unitHealthSlider.ShowSecondarySlider = showSecondary;
		
		title = GetSliderTitle("Damage", showSecondary, nextDamage, nextDamage - currentDamage);	
		unitDamageSlider.Set("BI_Damage", title, currentDamagePct, false, nextDamagePct);
		unitDamageSlider.ShowSecondarySlider = showSecondary;
		
		currentIroniteCost = IroniteCost (currentLevel);
		// Costs use nextLevel only in upgrade mode. Each cost slider is normalised by the MaxLevel
		// cost the same way as health.
		nextIroniteCost = IroniteCost (isInUnpgradeMode ? nextLevel : currentLevel);
		maxIroniteCost = IroniteCost (currentUnitTemplate.MaxLevel);
		title = GetSliderTitle("RecruitCost", showSecondary, nextIroniteCost, nextIroniteCost - currentIroniteCost);
		unitIroniteSlider.Set("BI_IroniteCrate", 
			title, currentIroniteCost / maxIroniteCost, false, nextIroniteCost / maxIroniteCost);
		unitIroniteSlider.ShowSecondarySlider = showSecondary;
		
		currentIroniteCost = HealCost (currentLevel);
		nextIroniteCost = HealCost (isInUnpgradeMode ? nextLevel : currentLevel);
		maxIroniteCost = HealCost (currentUnitTemplate.MaxLevel);
		title = GetSliderTitle("HealCost", showSecondary, nextIroniteCost, nextIroniteCost - currentIroniteCost);
		unitHealingSlider.Set("BI_Healing", 
			title, currentIroniteCost / maxIroniteCost, false, nextIroniteCost / maxIroniteCost);			
		unitHealingSlider.ShowSecondarySlider = showSecondary;
	}

	public void startUnitUpgrade()
	{
		UpgradeController = Singleton<BaseBuildingManager>.Instance.unitUpgrade;
		// Runs on BaseBuildingManager rather than this dialog's own GameObject, so the request is
		// not tied to this dialog staying active.
		Singleton<BaseBuildingManager>.Instance.StartCoroutine(StartUnitUpgrade());
	}
	
	private IEnumerator StartUnitUpgrade()
	{	
		Coroutine<bool> success;
		// Waits for the controller's request coroutine and reads its bool result once it finishes.
		success = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>( UpgradeController.RequestUnitUpgrade(currentUnitTemplate) );
		yield return success.coroutine;
		if(success.Value)
		{
			Debug.Log("Unit upgrade request successful. Return to main HUD.");
			// Ensure we go back to the previous HUD view otherwise we may loop around
            Manager.SwapWithNoEffects(RealmViewHUDManager.Panels.UpgradeTroopsDialog, RealmViewHUDManager.Panels.UpgradeTroops);
		}
		else
		{
			Debug.LogWarning("Failed to request upgrade for " + currentUnitTemplate.name);
		}
	}

	private void SetTitle() {
		if(isInUnpgradeMode && canUpgrade) {
			// In upgrade mode the title names the target level (currentLevel + 1); otherwise it
			// names the current level.
			var titleText = string.Format(Localization.Get("upgradeUnitDialog.title"), currentUnitTemplate.name, currentLevel + 1);
			title.text = titleText;
		} else {
			title.text = string.Format(Localization.Get("common.entity_level"), currentUnitTemplate.name, currentLevel);			
		}
		// At max level the price label is left unchanged. Otherwise it shows only the first entry
		// of the next-level costs.
		if (upgradePriceLabel != null && !isAtMaxLevel) {
			var displayCosts = techMgr.GetNextLevelUpgradeCosts(currentUnitTemplate);
			upgradePriceLabel.Cost = displayCosts[0];
		}
		// The upgrade time is written regardless of max level, straight from the tech manager.
		upgradeTimeLabel.text = TimeUtils.TimeDurationToString(techMgr.GetNextLevelUpgradeTime(currentUnitTemplate), " ");
	}

	private float IroniteCost(int level) {
		// Treats the first resource-cost entry of a level as its ironite cost.
		return currentUnitTemplate.getResourceCostsForLevel(level)[0].cost;
	}

	private float HealCost(int level) {
		return currentUnitTemplate.GetAttrsByLevel(level).healCost.cost;
	}

	private string GetSliderTitle(string baseTitleKey, bool showSecondary, float arg0, float arg1) {
		// Without the secondary slider the key gets a "Current" suffix, for example
		// "upgradeUnitDialog.Slider.HealthCurrent". The pattern receives the value as {0} and the
		// delta as {1}.
		string titleKey = string.Format("upgradeUnitDialog.Slider.{0}{1}", baseTitleKey, !showSecondary ? "Current" : string.Empty);
		return string.Format(Localization.Get(titleKey), arg0, arg1);
	}
    
    [System.Serializable]
    public class SpecialAbilityAttributeUI {
        public GameObject container;
        public ELNERO_UILabel attrName;
        public ELNERO_UILabel attrValue;
    }
}
