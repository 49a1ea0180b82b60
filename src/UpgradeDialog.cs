/*
 * Fills an upgrade panel for one building and starts its upgrade when asked. Show takes the first
 * selected building, or a given one, stores it in mBuilding and calls SetInfo. SetInfo then fills
 * the title, the description panel, the preview icon, the stat bars, the cost button and the
 * upgrade time, in that order. Each fill step reads mBuilding, which Hide clears. Each stat bar
 * shows the current and next-level values as fractions of the max-level value.
 */
using UnityEngine;
using GameData;
using System.Collections.Generic;

/// <summary>
/// Manages the upgrade menu for building upgrades
/// </summary>
public class UpgradeDialog : HUDPrefabItem
{
	/// <summary>
	/// Stat label layout: stat name, current value, then either the gain at the next level or the
	/// max-value text.
	/// </summary>
	private const string basicLabelFormat = "{0}: {1} ({2})";
	/// <summary>
	/// Used for spell-slot and charge rows when there is no gain. The third argument passed with it
	/// is dropped, because the format has only two placeholders.
	/// </summary>
	private const string noDiffUpgradeFormat = "{0}: {1}";
	
    /// <summary>
    /// The building on display. Show sets it, Hide clears it, and every Set* step reads it.
    /// </summary>
    [HideInInspector]
    public GameData.BuildingInstance mBuilding;

    /// <summary>
    /// Cached preview instance one level above mBuilding. SetImage builds it on high quality and
    /// reuses it while its template and level still match.
    /// </summary>
    [HideInInspector]
    public GameData.BuildingInstance mUpgradedBuilding;

	public ELNERO_UILabel title;
	public UISprite buildingIconParent;
	public ELNERO_UILabel timeLabel;
	public GameObject timeGUI;

    public ELNERO_UIButton upgradeButton;
	public ELNERO_UILabel upgradeButtonLabel;
	public GUIResourceSprite upgradeButtonIcon;
    public ELNERO_UILabel upgradeWarningLabel;

    public StatsSliderBlock statBlock;
    public DescriptionBox simpleDescription;
    public CombatDescription combatDescription;
	public UnlocksDescription unlocksDescription;
	public MagicBuildingDescription magicDescription;

	/// <summary>
	/// Reused buffer for the icon parent's children, so they can be destroyed without walking a
	/// child list that shrinks underneath the loop.
	/// </summary>
	private ELNERO_List<Transform> tempChildren = new ELNERO_List<Transform>();

	// Default sort order of buildings as they appear shop screen
	protected System.Comparison<BuildingTemplate> unlockedBuildingSorter;

    /// <summary>
    /// Does nothing while no building is shown; otherwise the construction controller carries out
    /// the upgrade. The dialog is not refreshed here.
    /// </summary>
    public void UpgradeClicked()
    {
        if (mBuilding != null)
        {
            ConstructionController constructor = Singleton<BaseBuildingManager>.Instance.constructor;

            constructor.UpgradeBuilding(mBuilding);
        }
    }

    /// <summary>
    /// Only the first selected building is shown. With nothing selected, base.Show is never reached
    /// and nothing is displayed.
    /// </summary>
    public override void Show()
    {
		if (Singleton<BaseBuildingManager>.Instance.AreBuildingsSelected)
			Show (Singleton<BaseBuildingManager>.Instance.selectedBuildings [0]);
    }

	/// <summary>
	/// base.Show runs first, then the building is stored and the content filled. The screen event
	/// fires only after everything is populated.
	/// </summary>
	protected void Show(BuildingInstance building)
    {
		base.Show ();

        mBuilding = building;
		SetInfo ();


		Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.UpgradeBuilding));
    }

	public override void Hide()
	{
		// Clearing the building turns a later UpgradeClicked into a no-op.
		mBuilding = null;
		
		base.Hide ();
	}

	public override void OnDeactivated()
	{
		// Each description panel that is assigned gets deactivated before the base class runs.
		if(simpleDescription)
			simpleDescription.OnDeactivated();
	
		if(unlocksDescription)
			unlocksDescription.OnDeactivated();
	
		if(combatDescription)
			combatDescription.OnDeactivated();
		
		if(magicDescription)
			magicDescription.OnDeactivated();
	
		base.OnDeactivated();
	}
	
	protected virtual void SetTitle()
	{
		// At max level a fixed title is used. Otherwise the next level number is shown, e.g. a
		// level 3 building reads as level 4.
		if (mBuilding.IsMaxLevel)
		{
			title.text = Localization.Get("upgradeDialog.title.max");
		}
		else
		{
			title.text = string.Format(Localization.Get("upgradeDialog.title.level"), mBuilding.template.name, mBuilding.level + 1);
		}
	}
	
	private void SetDescription()
	{
		// All panels are hidden first so that at most one is shown. Branch order sets priority:
		// magic, then attack-capable, stronghold, barracks or bastion, academy, and finally the
		// plain description. A magic_building that can also attack gets the magic panel. An
		// unassigned panel reference falls through to the next branch.
		if(simpleDescription)
			simpleDescription.gameObject.SetActive(false);
		
		if(combatDescription)
			combatDescription.gameObject.SetActive(false);
		
		if(unlocksDescription)
			unlocksDescription.gameObject.SetActive(false);
				
		if(magicDescription)
			magicDescription.gameObject.SetActive(false);
				
		if(magicDescription && mBuilding.template.HasTag( "magic_building" ))
		{
			magicDescription.SetupLabels(mBuilding);
			magicDescription.gameObject.SetActive(true);
		}
		else if(combatDescription && mBuilding.CanAttack()) 
		{
			combatDescription.gameObject.SetActive(true);
			combatDescription.description.text = mBuilding.template.description;

			CombatStats combatStats = mBuilding.GetCombatStats();
			
			combatDescription.Set(combatStats, true, mBuilding);
		}
		else if(unlocksDescription && mBuilding.template.HasTag( "stronghold" ))
		{
			unlocksDescription.gameObject.SetActive(true);
			// unlockedBuildingSorter has no initializer and is not assigned in this class, so it
			// stays null unless a subclass sets it.
			unlocksDescription.PopulateStrongholdUnlockables( mBuilding, unlockedBuildingSorter );
		}
		else if(unlocksDescription && mBuilding.template.HasAnyTag( "barracks", "bastion" ))
		{
			unlocksDescription.gameObject.SetActive(true);
			unlocksDescription.PopulateBarracksUnlockables( mBuilding );
		}
		else if(unlocksDescription && mBuilding.template.HasTag( "academy" ))
		{
			unlocksDescription.gameObject.SetActive(true);
			unlocksDescription.PopulateMagicAcademyUnlockables( mBuilding );
		}
		else if(simpleDescription)
		{
			simpleDescription.gameObject.SetActive(true);
			simpleDescription.description.text = mBuilding.template.description;
		}
	}
	
	private void SetImage()
	{
		if (buildingIconParent == null)
		{
			return;
		}

		// remove any lingering old images
		this.tempChildren.Clear();
		// The children are copied out first, because destroying while indexing by childCount would
		// shift the indices. DestroyImmediate leaves the new icon as the only child straight away.
		for (int i=0; i < this.buildingIconParent.transform.childCount; ++i)
		{
			this.tempChildren.Add( this.buildingIconParent.transform.GetChild(i) );
		}
		for (int i=0; i < this.tempChildren.Count; ++i)
		{
			DestroyImmediate(this.tempChildren[i].gameObject);
		}
		this.tempChildren.Clear();


		// Drops the cached preview if the shown building changed. Example: a preview at template X
		// level 4 is no longer valid once mBuilding is X level 4, because the preview must be
		// level 5.
		if (mUpgradedBuilding != null)
		{
			if (mUpgradedBuilding.template != mBuilding.template || mUpgradedBuilding.level != mBuilding.level + 1)
			{
				mUpgradedBuilding = null;
			}
		}

		GameObject icon = null;
		
		// Only do nice icon on higher-end phones
		if ( QualityManager.Level == QualityManager.QualityLevel.High )
		{
			// Builds the next-level instance through the building factory and keeps its object
			// inactive so it is never seen in the world. Walls have UpdateWallVisual called before
			// the icon is made from them.
			if (mUpgradedBuilding == null)
			{
				mUpgradedBuilding = new BuildingInstance(mBuilding.template, mBuilding.level + 1);
				
				Building b = Singleton<GameDataLoader>.Instance.MyBuildingFactory.CreateBuilding(mUpgradedBuilding);
				mUpgradedBuilding.tile = b;

				b.gameObject.SetActive(false);

				if (mUpgradedBuilding.IsWall())
				{
					b.UpdateWallVisual();
				}
			}
	
			icon = ShopIconDatabase.MakeIconGroupFromBuilding((mUpgradedBuilding.tile as Building), buildingIconParent.transform, true, false); 
		}
		else
		{
			// Lower quality levels make the icon from the current building's own tile and leave
			// the preview cache alone.
			icon = ShopIconDatabase.MakeIconGroupFromBuilding((mBuilding.tile as Building), buildingIconParent.transform, true, false); 
		}
		if (icon != null)
		{
			UISprite iconSprite = icon.GetComponent<UISprite>();
			if (iconSprite != null)
			{
				// The depth offset is parent depth minus sprite depth plus one, so the icon draws
				// one layer above its parent.
				NGUITools.AdjustDepth(iconSprite.gameObject, buildingIconParent.depth - iconSprite.depth + 1);
				
				Rect spriteBounds = ShopIconDatabase.GetSpriteBounds(iconSprite.gameObject);
				// Example: parent height 100 and sprite height 170 give a threshold of 85 and a
				// scale of 0.5. This branch runs only when the sprite is over 85%, so the factor
				// is always below 1. Because of the 0.1 floor, a sprite taller than 8.5 times the
				// parent is not shrunk all the way.
				if (spriteBounds.height > buildingIconParent.height*.85f) 
				{
					// icon too big for parent object, resize now
					float os = Mathf.Clamp(buildingIconParent.height*.85f / spriteBounds.height, .1f, 2); // don't let sprite go above 85%
					icon.transform.localScale *= os;
				}
			}
		}
	}
	
	/// <summary>
	/// Handles at most one upgrade cost. Zero costs show the free text with a gold icon. Two or
	/// more throw, which also stops SetInfo before SetUpgradeTime runs.
	/// </summary>
	private void SetButton()
	{
		if (mBuilding != null)
		{
			// get cost to upgrade
			List<ResourceCost> costs = mBuilding.GetUpgradeCosts();

			if (costs.Count > 1)
				throw new System.ArgumentOutOfRangeException("This dialog cannot handle buildings with multiple upgrade costs");

			if (costs.Count == 0)
			{
				upgradeButtonLabel.text = Localization.Get("upgradeDialog.button.free");
				upgradeButtonIcon.resource = global::GameData.ResourceCurrency.GOLD;
			}
			else
			{
				ResourceCost cost = costs[0];
				upgradeButtonIcon.resource = cost.resource;
				upgradeButtonLabel.text = GarleVel.Utils.Text.FormatInteger(cost.cost," ");
			}
			
			// The out values give the required levels. The stronghold requirement takes precedence
			// when both are above zero. If neither is above zero while the requirements are still
			// unmet, the warning keeps whatever text it had before.
			int requiredStrongholdLevel;
            int requiredBarracksLevel;

            // make sure building meets reqs
            bool reqsMet = Singleton<BaseBuildingManager>.Instance.constructor.AreUpgradeReqsMet(mBuilding, out requiredStrongholdLevel, out requiredBarracksLevel );
	
            if (upgradeWarningLabel != null)
            {
                if (!reqsMet)
                {
                    upgradeWarningLabel.gameObject.SetActive(true);

					// show which stronghold/barracks requirement is not met
                    if (requiredStrongholdLevel > 0)
                    {
                        upgradeWarningLabel.text = string.Format(Localization.Get("upgradeDialog.label.failStrongholdReq"), requiredStrongholdLevel);
                    }
                    else if (requiredBarracksLevel > 0)
                    {
                        upgradeWarningLabel.text = string.Format(Localization.Get("upgradeDialog.label.failBarracksReq"), requiredBarracksLevel);
                    }
                }
                else {
                    upgradeWarningLabel.gameObject.SetActive(false);
                }
            }
            // Only the requirements enable the button. Affordability changes just the label
            // colour, so an upgrade the player cannot afford stays clickable.
            upgradeButton.isEnabled = reqsMet;

			bool canAfford = Singleton<BaseBuildingManager>.Instance.resources.HasResourcesAvailable(costs);
			if ( canAfford && reqsMet != false )
			{
				upgradeButtonLabel.color = Singleton<Tweakables>.Instance.UI.canAffordColour;
			}
			else
			{
				upgradeButtonLabel.color = Singleton<Tweakables>.Instance.UI.cantAffordColour;
			}
		}	
	}

	/// <summary>
	/// Raises a current fraction below 0.05 to 0.05 so the bar stays visible. In that case, when
	/// the value grows, the next fraction becomes 0.09. Example: current 0.02, next 0.04, diff 10
	/// gives 0.05 and 0.09. When current is already 0.05 or more, nothing changes. The HP and
	/// damage rows skip this step.
	/// </summary>
	private void normalizePercentValues(int diff, ref float percent1, ref float percent2)
	{
		if (percent1 < 0.05f)
		{
			percent1 = 0.05f;
			if (diff > 0)
			{
				percent2 = 0.09f;
			}
		}	
	}

    /// <summary>
    /// Each row claims the next statBlock slot in the order written here, so only the stats that
    /// apply are packed from slot 0.
    /// </summary>
    private void SetStats()
    {
		if (statBlock == null)
		{
			return;
		}
		
		statBlock.HideAll();

        int statIndex = 0;

        int buildMaxLevel = mBuilding.template.MaxLevel;
        // Clamps the next level to the maximum, e.g. max 10 at level 10 stays 10, so next-level
        // lookups stay in range.
        int buildUpgradeLevel = System.Math.Min(mBuilding.level + 1, buildMaxLevel);

        string labelText = string.Empty;
		string maxText = Localization.Get("upgradeDialog.stat.maxVal");

        // HP
        {
			int currentHP = mBuilding.MaxHPForLevel(mBuilding.level);
            int maxHP = mBuilding.MaxHPForLevel(buildMaxLevel);

			// When HP already equals the max-level HP, the row shows a full bar and the max text.
			if(currentHP == maxHP)
			{
				labelText = string.Format(
						basicLabelFormat, 
						Localization.Get("infoDialog.stat.hitPoints"), 
						currentHP,
						maxText );
        	    statBlock[statIndex++].Set("BI_HitPoints", labelText, 1f, true, 0f);
			}
			else
			{
                // Example: current 400, max 1000, next 500 gives bars of 0.4 and 0.5 and a label
                // of "+100".
                float hpDisplayPercent = (float)(currentHP) / (float)(maxHP);

				int nextHP = mBuilding.MaxHPForLevel(buildUpgradeLevel);
				
                float hpNextPercent = (float)(nextHP) / (float)(maxHP);

				int hpDiff = nextHP - currentHP;
                // show change in statistics
                labelText = string.Format(
					basicLabelFormat, 
					Localization.Get("infoDialog.stat.hitPoints"), 
					currentHP,
					mBuilding.IsMaxLevel || hpDiff == 0? 
                        maxText : 
                        "+" + hpDiff );

        	    statBlock[statIndex++].Set("BI_HitPoints", labelText, hpDisplayPercent, true, hpNextPercent);
        	}

        }

        // Damage
        if (mBuilding.CanAttack())
        {
			// Current damage comes from the instance, while the max and next values come from the
			// level tables. If maxDamage is zero, float division yields NaN or infinity instead of
			// throwing.
			int displayDamage = mBuilding.GetCombatStats().damage;
			int maxDamage = mBuilding.GetCombatStats(buildMaxLevel).damage;
			
			int damageAtNextLvl = mBuilding.template.getCombatStatsForLevel(buildUpgradeLevel).damage;
			
			float damageDisplayPercent = (float)(displayDamage) / (float)(maxDamage);
			float damagePerecent = (float)(damageAtNextLvl) / (float)(maxDamage);
			
			int damageDiff = damageAtNextLvl - displayDamage;
			labelText = string.Format(
				basicLabelFormat, 
				Localization.Get("infoDialog.stat.damage"), 
				displayDamage,
				mBuilding.IsMaxLevel || damageDiff == 0?
								maxText :
								"+" + damageDiff );
			
			statBlock[statIndex++].Set("BI_Damage", labelText, damageDisplayPercent, true, damagePerecent);
        }
		
		// Storage
        // Gold
        if (mBuilding.HasStorage(ResourceCurrency.GOLD))
        {
			// Current capacity comes from the instance; the max and next values come from the
			// template's level attributes.
			int maxStorageForLevel = mBuilding.template.GetAttrsByLevel(buildMaxLevel).storage.GetCapacity(ResourceCurrency.GOLD);
			
			int currentStorage = mBuilding.GetStorageCapacity(ResourceCurrency.GOLD);
	        
			int nextStorage = mBuilding.template.GetAttrsByLevel(buildUpgradeLevel).storage.GetCapacity(ResourceCurrency.GOLD);
			
			int diff = nextStorage - currentStorage;
			
			float currentStoragePercent = (float)(currentStorage) / (float)(maxStorageForLevel);
			float nextStoragePercent = (float)(nextStorage) / (float)(maxStorageForLevel);
		
			normalizePercentValues(diff, ref currentStoragePercent, ref nextStoragePercent);
				
            labelText = string.Format(
				basicLabelFormat, 
				Localization.Get("infoDialog.stat.storage"), 
				currentStorage,
				mBuilding.IsMaxLevel || diff == 0?
                        maxText :
                        "+" + diff );
            statBlock[statIndex++].Set("BI_GoldBag", labelText, currentStoragePercent, true, nextStoragePercent);
        }

        // Ironite
        if (mBuilding.HasStorage(ResourceCurrency.IRONITE))
        {   
			int maxStorageForLevel = mBuilding.template.GetAttrsByLevel(buildMaxLevel).storage.GetCapacity(ResourceCurrency.IRONITE);
			
			int currentStorage = mBuilding.GetStorageCapacity(ResourceCurrency.IRONITE);
	        
			int nextStorage = mBuilding.template.GetAttrsByLevel(buildUpgradeLevel).storage.GetCapacity(ResourceCurrency.IRONITE);
			
			float currentStoragePercent = (float)(currentStorage) / (float)(maxStorageForLevel);
			float nextStoragePercent = (float)(nextStorage) / (float)(maxStorageForLevel);
			
			int diff = nextStorage - currentStorage;
		
			normalizePercentValues(diff, ref currentStoragePercent, ref nextStoragePercent);
		
            labelText = string.Format(
				basicLabelFormat, 
				Localization.Get("infoDialog.stat.storage"), 
				currentStorage,
				mBuilding.IsMaxLevel || diff == 0?
								maxText :
								"+" + diff );            
			statBlock[statIndex++].Set("BI_IroniteCrate", labelText,  currentStoragePercent, true, nextStoragePercent);
        }

        // Resource Production
        // Gold
        if (mBuilding.DoesProduction(ResourceCurrency.GOLD))
        {
			// Template rates are multiplied by 3600 to match the per-hour current rate, and
			// buildLevelAttrs is indexed directly by level. This label has no diff==0 check, so a
			// level with an unchanged rate shows "+0".
			float currentRate = mBuilding.ProductionRatePerHour(ResourceCurrency.GOLD);
			float maxRate = mBuilding.template.buildLevelAttrs[buildMaxLevel].resourceProduction.goldRate * 3600;
			
			float nextRate = mBuilding.template.buildLevelAttrs[buildUpgradeLevel].resourceProduction.goldRate * 3600;

			float currentDisplayPercent = (float)(currentRate) / (float)(maxRate);
			float nextDisplayPercent = (float)(nextRate) / (float)(maxRate);
		
			// Floors the gain, e.g. next 1250.7 minus current 1000 shows "+250".
			int diff = (int)System.Math.Floor(nextRate - currentRate);
			
			normalizePercentValues(diff, ref currentDisplayPercent, ref nextDisplayPercent);
			
			labelText = string.Format(
				basicLabelFormat,
				Localization.Get("infoDialog.stat.production"), 
				currentRate,
				mBuilding.IsMaxLevel ? 
						maxText :
						"+" + diff );
	        statBlock[statIndex++].Set("BI_Gold", labelText, currentDisplayPercent, true, nextDisplayPercent);
        }
        else if (mBuilding.DoesProduction(ResourceCurrency.IRONITE))
        {
			// Checked only when the building does not produce gold, so at most one production row
			// appears.
			float currentRate = mBuilding.ProductionRatePerHour(ResourceCurrency.IRONITE);
            float maxRate = mBuilding.template.buildLevelAttrs[buildMaxLevel].resourceProduction.ironiteRate * 3600;
			
            float nextRate = mBuilding.template.buildLevelAttrs[buildUpgradeLevel].resourceProduction.ironiteRate * 3600;

			float currentDisplayPercent = (float)(currentRate) / (float)(maxRate);
			float nextDisplayPercent = (float)(nextRate) / (float)(maxRate);
		
			int diff = (int)System.Math.Floor(nextRate - currentRate);
			
			normalizePercentValues(diff, ref currentDisplayPercent, ref nextDisplayPercent);
			
            labelText = string.Format(
					basicLabelFormat,
					Localization.Get("infoDialog.stat.production"), 
					currentRate,
					mBuilding.IsMaxLevel ? 
								maxText : 
								"+" + diff );
            statBlock[statIndex++].Set("Bar_Ironite", labelText, currentDisplayPercent, true, nextDisplayPercent);
        }

		// Unit capacity row. The bastion icon is used for both bastion and guild_hall tags, and
		// the sword icon otherwise.
		if ( mBuilding.template.HasAnyTag( 
		    	"barracks", 
				"bastion", 
				"guild_hall" ))
		{

			bool isBastion = mBuilding.template.HasAnyTag(
							"bastion",
							"guild_hall" );

			int maxUnitStorage = mBuilding.template.GetAttrsByLevel(buildMaxLevel).storage.Units;
			
		    int currentUnitStorage = mBuilding.GetUnitCapacity();
	        
			int nextUnitStorage = mBuilding.template.GetAttrsByLevel(buildUpgradeLevel).storage.Units;
			
			float currentStoragePercent = (float)(currentUnitStorage) / (float)(maxUnitStorage);
			float nextStoragePercent = (float)(nextUnitStorage) / (float)(maxUnitStorage);
			
			int diff = nextUnitStorage - currentUnitStorage;
		
			normalizePercentValues(diff, ref currentStoragePercent, ref nextStoragePercent);
		
            labelText = string.Format(
				basicLabelFormat, 
				Localization.Get("infoDialog.stat.unitCapacity"), 
				currentUnitStorage,
				mBuilding.IsMaxLevel || diff == 0?
						maxText :
						"+" + diff );

			statBlock[statIndex++].Set(!isBastion ? "BI_Sword" : "BI_Bastion", labelText, currentStoragePercent, true, nextStoragePercent);
		}

        // Workshop build speed
        if (mBuilding.template.HasTag( "workshop" ))
        {
            // The first bar value is current/max, and the second is current/max plus next/max.
            // Example: current 0.1, next 0.2, max 0.4 gives 0.25 and 0.75. The label reads "10%"
            // and "+10%".
            float maxBuildSpeedBonus = mBuilding.template.GetBuildSpeedBonus(buildMaxLevel);
            float currentBuildSpeedBonus = mBuilding.GetBuildSpeedBonus();
            float buildSpeedBonusAtNextLevel = mBuilding.template.GetBuildSpeedBonus(buildUpgradeLevel);

            float buildSpeedBonusNormalizedDuringUpgrade = currentBuildSpeedBonus / maxBuildSpeedBonus;
            float buildSpeedBonusDisplayPercent = buildSpeedBonusAtNextLevel / maxBuildSpeedBonus;

            float buildSpeedBonusDiff = buildSpeedBonusAtNextLevel - currentBuildSpeedBonus;
            labelText = string.Format(
				basicLabelFormat, 
				Localization.Get("upgradeDialog.stat.buildSpeed"), 
				(currentBuildSpeedBonus * 100f) + "%",
				mBuilding.IsMaxLevel || buildSpeedBonusDiff == 0?
							maxText :
							// current level + the percentage we're adding
							"+" + (buildSpeedBonusDiff * 100f) + "%" );


            statBlock[statIndex++].Set("BI_Hammer", labelText, buildSpeedBonusNormalizedDuringUpgrade, true, buildSpeedBonusNormalizedDuringUpgrade + buildSpeedBonusDisplayPercent);
        }
		
        // Healing
        if (mBuilding.template.HasTag( "healing" ))
        {    
			// Reads the heal.discount attribute at the max, current and next levels and rounds
			// percentages with F0. With no gain the row shows the max percentage rather than the
			// max text.
			float maxVal = mBuilding.template.GetAttrsByLevel(mBuilding.template.MaxLevel).attrs.GetFloat("heal.discount");
			string maxString = (maxVal * 100.0f).ToString("F0") + "%";
			
			float currentVal = mBuilding.template.GetAttrsByLevel(mBuilding.level).attrs.GetFloat("heal.discount");
			string currentString = (currentVal * 100.0f).ToString("F0") + "%";
			
			float upgradeVal = mBuilding.template.GetAttrsByLevel(buildUpgradeLevel).attrs.GetFloat("heal.discount");

			float currentDisplayPercent = currentVal / maxVal;
			float nextDisplayPercent = upgradeVal / maxVal;

			float diff = upgradeVal - currentVal;	
			labelText = string.Format(
				basicLabelFormat, 
				Localization.Get("infoDialog.stat.healDiscount"), 
				currentString,
				mBuilding.IsMaxLevel || diff == 0?
						maxString :
						"+" + (diff * 100.0f).ToString("F0") + "%" );

            statBlock[statIndex++].Set("BI_Healing", labelText,  currentDisplayPercent, true, nextDisplayPercent);
        }

		if (mBuilding.template.HasTag( "academy" ))
		{
			// spells
			int maxSlotsVal		= mBuilding.template.GetAvailableSpellSlots( mBuilding.template.MaxLevel );	
			// The next slot count is looked up at level+1 only while below max slots. Rows without
			// a gain use the two-placeholder format, and this row passes false to Set where the
			// earlier rows pass true.
			int currentSlotsVal = mBuilding.template.GetAvailableSpellSlots( mBuilding.level );
			int nextSlotVal 	= maxSlotsVal;

			if ( currentSlotsVal != maxSlotsVal )
			{
				nextSlotVal = mBuilding.template.GetAvailableSpellSlots(mBuilding.level + 1);
			}
			
			int diff = nextSlotVal - currentSlotsVal;

			float currentDisplayPercent = (float)currentSlotsVal/(float)maxSlotsVal;
			float nextDisplayPercent	= (float)nextSlotVal/(float)maxSlotsVal;
			
			
			if ( diff == 0 || mBuilding.IsMaxLevel )
			{
				labelText = string.Format(
					noDiffUpgradeFormat, 
					LanguageManager.TryAndGetLocString("infoDialog.stat.numSpellSlots"), 
					currentSlotsVal.ToString(),
					maxSlotsVal.ToString() );
			}
			else
			{
				labelText = string.Format(
					basicLabelFormat, 
					LanguageManager.TryAndGetLocString("infoDialog.stat.numSpellSlots"), 
					currentSlotsVal.ToString(),
					"+" + diff.ToString() );
			}

	        statBlock[statIndex++].Set("BD_Spells", labelText, currentDisplayPercent, false, nextDisplayPercent);
		}

		if ( mBuilding.template.HasTag( "magic_building" ))
		{
			// Same pattern as the spell slots: the next charge is looked up only while current
			// charge is below the max-level charge.
			int maxMagicCharge 		= mBuilding.template.GetMaximumCharge( mBuilding.template.MaxLevel );
			int currentMagicCharge	= mBuilding.template.GetMaximumCharge(mBuilding.level);
			int nextMagicCharge 	= maxMagicCharge;
			if ( currentMagicCharge != maxMagicCharge )
			{
				nextMagicCharge = mBuilding.template.GetMaximumCharge(mBuilding.level + 1);
			}
			
			int diff = nextMagicCharge - currentMagicCharge;

			float currentDisplayPercent = (float)currentMagicCharge/(float)maxMagicCharge;
			float nextDisplayPercent	= (float)nextMagicCharge/(float)maxMagicCharge;

			if ( diff == 0 || mBuilding.IsMaxLevel )
			{
				labelText = string.Format(
					noDiffUpgradeFormat, 
					LanguageManager.TryAndGetLocString("infoDialog.stat.maxCharge"), 
					currentMagicCharge.ToString(),
					maxMagicCharge.ToString() );
			}
			else
			{
				labelText = string.Format(
					basicLabelFormat, 
					LanguageManager.TryAndGetLocString("infoDialog.stat.maxCharge"), 
					currentMagicCharge.ToString(),
					"+" + diff.ToString() );
			}
		
	        statBlock[statIndex++].Set("BI_Charge", labelText, currentDisplayPercent, false, nextDisplayPercent);
		}
	}

	private void SetUpgradeTime()
	{
		// Hidden first so that a max-level building shows no time. Below max, it shows the upgrade
		// time from the level+1 attributes.
		timeGUI.SetActive (false);
	
		if (!mBuilding.IsMaxLevel)
		{
			BuildingLevelAttributes attr = mBuilding.template.GetAttrsByLevel(mBuilding.level + 1);
			timeLabel.text = GarleVel.Utils.TimeUtils.TimeDurationToString(attr.upgradeTime, " ");
				
			timeGUI.SetActive(true);
		}
	}

    protected void SetInfo()
    {		
		// Logs and stops if no building is stored. The steps all read mBuilding, and SetImage
		// compares the cached preview against it, so it must be set before this runs.
		if(mBuilding == null)
		{
			Debug.LogError("No building set for Upgrade Dialog. No building selected?");
			return;
		}

		SetTitle();

        SetDescription();

        SetImage();

        SetStats();

        SetButton();

		SetUpgradeTime();
    }
}
