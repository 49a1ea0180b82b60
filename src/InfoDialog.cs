using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GarleVel.Realm;
using GarleVel;
using GarleVel.Utils;

//====================================================================================
// IMPLEMENTATION NOTES:
//
// Description boxes may have extensions so it was too multi-use to generalize all the description text layout
// (text with margins, sizes, stats, etc...) togetther. Determining the sizes of the description box's stats based
// on what it should be if it were part of the active dialog made it too hacky.
//
//=======================================================================================================
public class InfoDialog : HUDPrefabItem
{
	const string basicLabelFormat = "{0}: {1} / {2}";	// Format to represent some gettable stat: current (added) / max 
	const string productionLabelFormat = "{0}: {1} {2}";	// Format to represent some gettable stat: current (added) rate
	const string damageLabelFormat = "{0}: {1}";

	[HideInInspector]
	public GameData.BuildingInstance mBuilding;				// the selected building
	public ELNERO_UILabel title;								// title
	public UISprite buildingIconParent;						// parent for our building icon
	public StatsSliderBlock statBlock;						// building's stats to display
	public DescriptionBox simpleDescription;				// simple description of the building (holds a description and a gap between stats and description)
	public CombatDescription combatDescription;				// description of combat building
	public BarracksDescription barracksDescription;			// description of barracks
	public BastionDescription bastionDescription;			// description of bastion
	public MagicBuildingDescription magicDescription;		// description for magic buildings
	public SimpleDescriptionWithAttributes attributesDescription;	// a description with attributes (style similar to magic description)

	//====================================================================
	public override void Show()
	{
		base.Show();

		// only show info on a selected building
		if(Singleton<BaseBuildingManager>.Instance.AreBuildingsSelected)
		{
			// Only the first selected building is shown when several are selected.
			mBuilding = Singleton<BaseBuildingManager>.Instance.selectedBuildings[0];
			SetInfo();
		}
	}

	//====================================================================
	public override void Hide()
	{
		// Clear the reference so a hidden dialog keeps no building alive, and so SetInfo's null
		// check catches any later use.
		mBuilding = null;
		base.Hide();
	}

	//========================================================================
	public override void OnDeactivated()
	{
		simpleDescription.OnDeactivated();
		combatDescription.OnDeactivated();
		barracksDescription.OnDeactivated();
		bastionDescription.OnDeactivated();

		base.OnDeactivated();
	}

	//====================================================================
	// sets the title of the building
	//====================================================================
	void SetTitle()
	{
		// The level is only shown when the building can actually level up.
		if(mBuilding.template.MaxLevel > 1) {
			string levelString = string.Format(Localization.Get("common.level"), mBuilding.level);
			title.text = string.Format("{0} ({1})", mBuilding.template.name, levelString);
		}
		else {
			title.text = mBuilding.template.name;
		}
	}

	//====================================================================
	// builds the description portion depending on the types of building we have.
	//====================================================================
	void SetDescription()
	{
		// Hide every variant first, so a view left over from the previously selected building
		// never stays visible alongside the new one.
		simpleDescription.gameObject.SetActive(false);
		combatDescription.gameObject.SetActive(false);
		barracksDescription.gameObject.SetActive(false);
		bastionDescription.gameObject.SetActive(false);
		magicDescription.gameObject.SetActive(false);
		attributesDescription.gameObject.SetActive(false);

		// The order matters: a building with several matching traits gets only the first matching
		// view. For example, a magic building that can attack shows the magic description.
		if(mBuilding.template.HasTag("magic_building"))
		{
			magicDescription.gameObject.SetActive(true);
			magicDescription.SetupLabels(mBuilding);
		}
		else if(mBuilding.CanAttack())
		{
			combatDescription.gameObject.SetActive(true);
			combatDescription.description.text = mBuilding.template.description;

			GameData.CombatStats stats = mBuilding.GetCombatStats();
			combatDescription.Set(stats, false, null);
		}
		else if( mBuilding.template.HasTag("barracks") )
		{
			barracksDescription.gameObject.SetActive(true);
			barracksDescription.description.text = mBuilding.template.description;
			barracksDescription.PopulateUnits(mBuilding.id);
		}
		else if( mBuilding.template.HasTag("bastion") )
		{
			bastionDescription.gameObject.SetActive(true);
			bastionDescription.description.text = mBuilding.template.description;
			bastionDescription.PopulateUnits(mBuilding.id);
		}
		else if(mBuilding.template.HasTag("guild_hall"))
		{
			// The guild hall reuses the bastion layout, but its units come from guild data.
			// Outside a guild, the list is left unpopulated.
			bastionDescription.gameObject.SetActive(true);
			bastionDescription.description.text = mBuilding.template.description;

			if(PlayerDataManager.Instance.IsInGuild()) {
				GameData.GuildHallData guildHallData = PlayerDataManager.Instance.GetGuildHallData();
				if(guildHallData != null && guildHallData.units != null) {
					// The explicit cast selects the IList overload of PopulateUnits instead of the
					// id-based one.
					bastionDescription.PopulateUnits((IList<GameData.UnitInstance>)guildHallData.units);
				}
			}
		}
		else if(mBuilding.template.HasTag("buff_building"))
		{
			attributesDescription.gameObject.SetActive(true);
			SetupBuffBuildingDescription();
		}
		else		// plain simpleDescription only
		{
			simpleDescription.gameObject.SetActive(true);
			simpleDescription.description.text = mBuilding.template.description;
		}
	}

	//====================================================================
	// sets the description and stats for a buff building
	//====================================================================
	void SetupBuffBuildingDescription()
	{
		attributesDescription.Reset();

		attributesDescription.description.text = mBuilding.template.description;

		string bonusString = mBuilding.template.GetLocalizedBuffAttribute(mBuilding.level);
		attributesDescription.SetInfo(0, LanguageManager.TryAndGetLocString("buffBuildingInfo.attribute", null), bonusString);
	}

	//====================================================================
	// grabs a building's icon for our dialog.
	//====================================================================
	void SetImage()
	{
		// cull old icons
		if(buildingIconParent.transform.childCount > 0) {
			// Only the first child is destroyed, so one icon is expected under the parent at any
			// time. Destroy is deferred to the end of the frame, so the old icon still exists
			// while the new one is created.
			GameObject.Destroy(buildingIconParent.transform.GetChild(0).gameObject);
		}

		// make a new icon
		GameObject newIcon = ShopIconDatabase.MakeIconGroupFromBuilding(mBuilding.tile as Building, buildingIconParent.transform, true, false);    // use the tile; it has the modifedWorld position and scale
		if(newIcon != null)
		{

			UISprite mainSprite = newIcon.GetComponent<UISprite>();
			if(mainSprite != null)
			{
				// place above the icon (with icon behind us)
				NGUITools.AdjustDepth(mainSprite.gameObject, buildingIconParent.depth - mainSprite.depth + 1);

				// see how big the sprite would be
				Rect mainSpriteBounds = ShopIconDatabase.GetSpriteBounds(mainSprite.gameObject);
				// The icon is only shrunk to 85% of the parent height when it is too tall, never
				// enlarged. The clamp keeps the factor within 0.1–2.
				if(mainSpriteBounds.height > buildingIconParent.height * 0.85f)
				{
					float scale = Mathf.Clamp((0.85f * buildingIconParent.height) / mainSpriteBounds.height, 0.1f, 2f);
					newIcon.transform.localScale *= scale;
				}
			}
		}
	}

	//====================================================================
	// updates our stats: damage, health, capacity rewards, etc
	//====================================================================
	void SetStats()
	{
		statBlock.HideAll();
		// Each stat added takes the next slot in statBlock, in the order below. The number of rows
		// a building can fill depends on statBlock having that many slots.
		int numUsedStats = 0;

		string label;												// text to show on the label
		string highlightMarkup = Singleton<LabelTextStyles>.Instance.GetColorStyle("color.heading.yellow").GetNGUIColorMarkup();
		string colorFormat = "{0} {1}+{2}[-]";

		#region Stats
		// Summon gates show no hit points; their first row is unit capacity instead.
		if(!mBuilding.template.HasTag("summon_gate"))
		{
			int baseHealth = mBuilding.MaxHPForLevel(mBuilding.level);
			// The bonus is what the current max HP has above the base value for this level. A
			// value of zero or less shows only the base number, with no highlight.
			int healthBonus = mBuilding.CurrentMaxHP() - baseHealth;
			// Example: base 1200 and current max 1500 shows "1200 <yellow>+300" with the color
			// closed by "[-]".
			string valueText = healthBonus <= 0 ? "" + baseHealth : string.Format(colorFormat, baseHealth, highlightMarkup, healthBonus);
			label = string.Format(damageLabelFormat, Localization.Get("infoDialog.stat.hitPoints"), valueText);
			statBlock[numUsedStats++].Set("BI_HitPoints", label, 1f);
		}

		// show gold storage
		numUsedStats = UpdateResourceStat(numUsedStats, GameData.ResourceCurrency.GOLD, "BI_GoldBag");

		// show ironite storage
		numUsedStats = UpdateResourceStat(numUsedStats, GameData.ResourceCurrency.IRONITE, "BI_IroniteCrate");

		// production per resource (with bonus)
		if(mBuilding.DoesProduction(GameData.ResourceCurrency.GOLD)) 
		{
			float productionRate = mBuilding.ProductionRatePerHour(GameData.ResourceCurrency.GOLD);

			// add all mine bonuses
			float bonusRate = 0f;
			ELNERO_List<BuffBuildingManager.BuffData> buffs = GameManager.Instance.CurrentRealm.BuffBuildingManager.GetBuffsForBuilding(mBuilding);
			for(int i = 0; i < buffs.Count; i ++)
			{
				// Only mine-yield buffs whose end time is still in the future count. Each one adds
				// a percentage of the base rate, so two buffs of 0.2 on 100/h add 40, not 44.
				if(buffs[i].BuffType == GameData.BuffBuildingType.MINE_YIELD && buffs[i].BuildingEndTime > ServerTime.ServerNow) {
					bonusRate += productionRate * buffs[i].BuffAmount;
				}
			}
			productionRate += bonusRate;

			// for the max, we can assume we are max level.
			float productionRateMAX = mBuilding.template.buildLevelAttrs[mBuilding.template.MaxLevel].resourceProduction.goldRate * 3600f;
			float fillAmount = productionRate / productionRateMAX;
			// The highlighted form splits the total back into base and bonus, so the numbers add
			// up to the rate used for the fill.
			string highlightText = bonusRate <= 0 ? "" + productionRate : string.Format(colorFormat, productionRate - bonusRate, highlightMarkup, bonusRate);
			label = string.Format(productionLabelFormat, Localization.Get("infoDialog.stat.production"), highlightText, Localization.Get("infoDialog.stat.perHour"));
			statBlock[numUsedStats++].Set("BI_Gold", label, fillAmount);
		}
		else if(mBuilding.DoesProduction(GameData.ResourceCurrency.IRONITE)) 
		{
			float productionRate = mBuilding.ProductionRatePerHour(GameData.ResourceCurrency.IRONITE);

			// add all mine bonuses
			float bonusRate = 0f;
			ELNERO_List<BuffBuildingManager.BuffData> buffs = GameManager.Instance.CurrentRealm.BuffBuildingManager.GetBuffsForBuilding(mBuilding);
			for(int i = 0; i < buffs.Count; i ++)
			{
				if(buffs[i].BuffType == GameData.BuffBuildingType.MINE_YIELD && buffs[i].BuildingEndTime > ServerTime.ServerNow) {
					bonusRate += productionRate * buffs[i].BuffAmount;
				}
			}
			productionRate += bonusRate;


			// This mirrors the gold branch; the two are exclusive, so a building producing both
			// resources shows only gold.
			float productionRateMAX = mBuilding.template.buildLevelAttrs[mBuilding.template.MaxLevel].resourceProduction.ironiteRate * 3600f;

			float fillAmount = productionRate / productionRateMAX;
			string highlightText = bonusRate <= 0 ? "" + productionRate : string.Format(colorFormat, productionRate - bonusRate, highlightMarkup, bonusRate);
			label = string.Format(productionLabelFormat, Localization.Get("infoDialog.stat.production"), highlightText, Localization.Get("infoDialog.stat.perHour"));
			statBlock[numUsedStats++].Set("Bar_Ironite", label, fillAmount);
		}

		// max damage
		if(mBuilding.CanAttack())
		{
			int buildDamage = mBuilding.GetCombatStats().damage;
			// The bar compares damage at the current level with damage at max level.
			int damageMAX = mBuilding.GetCombatStats(mBuilding.template.MaxLevel).damage;
			float fillAmount = buildDamage / (float)damageMAX;

			label = string.Format(damageLabelFormat, Localization.Get("infoDialog.stat.damage"), buildDamage);
			statBlock[numUsedStats++].Set("BI_Damage", label, fillAmount);
		}

		// Special tags

		// remaining time on temporary building
		if(mBuilding.template.HasTag("temp_building"))
		{
			// This can go negative once removeAtTime has passed. The bar's 100% is the level-1
			// BuildingDuration, whatever the building's current level.
			int secondsRemaining = (int)(mBuilding.removeAtTime - ServerTime.ServerNow).TotalSeconds;
			float percentRemaining =  secondsRemaining / (float)(mBuilding.template.GetAttrsByLevel(1).BuildingDuration);
			label = string.Format(damageLabelFormat, Localization.Get("battlegrounds.battleDialog.remainingTime"),
				TimeUtils.TimeDurationToString(secondsRemaining, " ", "time.none"));
			statBlock[numUsedStats++].Set( "Spells_Duration", label, percentRemaining);
		}

		// unit capacity
		if(mBuilding.template.HasAnyTag(new string[]{ "barracks", "bastion", "guild_hall" }))
		{
			// Bastions and guild halls share one icon; plain barracks use the sword.
			bool isBastion = mBuilding.template.HasAnyTag(new string[]{ "bastion", "guild_hall" });

			// how many total units we store
			int currentUnits = 0;
			// When the player is in a guild, the count comes from the guild hall data for
			// barracks, bastions and guild halls alike. Otherwise the building's own stored units
			// are used.
			if(PlayerDataManager.Instance.IsInGuild()) {
				GameData.GuildHallData guildHallData = PlayerDataManager.Instance.GetGuildHallData();
				if(guildHallData != null && guildHallData.units != null) {
					currentUnits = guildHallData.GetUsedStorage();
				}
			}
			else {
				currentUnits = mBuilding.StoredUnitsSize;
			}

			int maxCapacity = mBuilding.GetUnitCapacity();
			// A capacity of 0 yields NaN or Infinity rather than an exception.
			float fillAmount = currentUnits /  (float)maxCapacity;

			label = string.Format(basicLabelFormat, Localization.Get("infoDialog.stat.unitCapacity"), currentUnits, maxCapacity);
			statBlock[numUsedStats++].Set(!isBastion ? "BI_Sword" : "BI_Bastion", label, fillAmount);
		}
		// healing discount
		else if(mBuilding.template.HasTag("healing"))
		{
			// can / max
			// Highest possible healing discount = the same as if we were max level
			float discount = mBuilding.template.GetAttrsByLevel(mBuilding.template.MaxLevel).attrs.GetFloat("heal.discount");
			// The value is a 0–1 fraction shown as a whole percentage, so 0.25 becomes "25%".
			string discountMAX = (discount * 100).ToString("F0") + "%";
			
			// Next healing discount if we were to level up.
			float nextLevelDiscount = mBuilding.template.GetAttrsByLevel(mBuilding.level).attrs.GetFloat("heal.discount");
			string currentDiscount = (nextLevelDiscount * 100).ToString("F0") + "%";

			float fillAmount = nextLevelDiscount / discount;
			label = string.Format(basicLabelFormat, Localization.Get("infoDialog.stat.healDiscount"), currentDiscount, discountMAX);
			statBlock[numUsedStats++].Set("BI_Healing", label, fillAmount);
		}
		// build speed
		else if(mBuilding.template.HasTag("workshop"))
		{
			float speedMAX = mBuilding.template.GetBuildSpeedBonus(mBuilding.template.MaxLevel);
			float speed = mBuilding.GetBuildSpeedBonus();
			float fillAmount = speed / speedMAX;

			label = string.Format(basicLabelFormat, Localization.Get("upgradeDialog.stat.buildSpeed"), (speed * 100) + "%", (speedMAX * 100) + "%");
			statBlock[numUsedStats++].Set("BI_Hammer", label, fillAmount);
		}
		// bounty
		else if(mBuilding.template.HasTag("summon_gate"))
		{
			// capacity
			int currentCapacity = PlayerDataManager.Instance.GetActiveRealm().UnitManager.GetTotalUnitCapacityUsed();
			int maxCapacity = PlayerDataManager.Instance.GetActiveRealm().UnitManager.GetTotalUnitCapacity();
			label = string.Format(basicLabelFormat, Localization.Get("infoDialog.stat.totalCapacity"), currentCapacity, maxCapacity);
			// This is realm-wide unit capacity, not this building's own.
			statBlock[numUsedStats++].Set("BI_Sword", label, ((currentCapacity * 1f) / (maxCapacity * 1f)) * 1f);

			// bounty
			float fillAmount = DailyBonusManager.Instance.GetCurrentDay() * 1f / (DailyBonusManager.Instance.GetNumDays() * 1f);
			label = string.Format(basicLabelFormat, Localization.Get("infoDialog.stat.bounty"), DailyBonusManager.Instance.GetCurrentDay(), DailyBonusManager.Instance.GetNumDays());
			statBlock[numUsedStats++].Set("Bar_Crystal", label, fillAmount);
		}
		// spell slots
		else if(mBuilding.template.HasTag("academy"))
		{
			int numSpellSlots = mBuilding.template.GetAvailableSpellSlots(mBuilding.level);
			int spellsUsed = PlayerDataManager.Instance.GetActiveRealm().SpellManager.FindAllSpells().Count();
			// Every spell the realm has counts against the slots, so this can exceed 1.
			float fillAmount = spellsUsed / (float)numSpellSlots;

			label = string.Format(basicLabelFormat, LanguageManager.TryAndGetLocString("infoDialog.stat.numSpellSlots", null), spellsUsed.ToString(), numSpellSlots.ToString());
			statBlock[numUsedStats++].Set("BD_Spells", label, fillAmount);
		}
		// other magic buildings
		else if(mBuilding.template.HasTag("magic_building"))
		{
			int maxCharges = mBuilding.template.GetMaximumCharge(mBuilding.level);
			int charges = mBuilding.charge;
			float fillAmount = charges / (float)maxCharges;

			label = string.Format(basicLabelFormat, LanguageManager.TryAndGetLocString("infoDialog.stat.maxCharge", null), charges.ToString(), maxCharges.ToString());
			statBlock[numUsedStats++].Set("BI_Charge", label, fillAmount);
		}

		#endregion
	}

	//====================================================================
	void SetInfo()
	{
		if(mBuilding == null) {
			Debug.LogError("No building set for InfoDialog. No building selected?");
			return;
		}

		// The order matters: SetDescription and SetStats both branch on the same tags and must
		// agree with the building shown.
		SetTitle();
		SetDescription();
		SetImage();
		SetStats();
	}

	//=================================================================
	/// <summary>
	/// Updates the resource stat.
	/// </summary>
	/// <returns>The index of the next free stat.</returns>
	/// <param name="currentStat">Current stat.</param>
	/// <param name="resource">Resource.</param>
	/// <param name="iconName">Icon name.</param>
	int UpdateResourceStat(int currentStat, GameData.ResourceCurrency resource, string iconName)
	{
		GameData.RealmInstance realm = PlayerDataManager.Instance.GetActiveRealm().data;
		if(mBuilding.HasStorage(resource))
		{
			// get the amounts the building can store, etc..
			int storeAmount;
			int capacity = mBuilding.GetStorageCapacity(resource);
			int realmStored = realm.GetStoredQuantity(resource, false);
			// Find returns null when the realm has no building tagged "stronghold", and the
			// chained GetStorageCapacity call would then throw. This runs for every building that
			// stores the resource, not only storage buildings.
			int maxStronghold = realm.buildingInstances.Find( (GameData.BuildingInstance b) => {
				return b.template.HasTag("stronghold");
			}).GetStorageCapacity(resource);

			// the stronghold stores the shared resources. Each other building of this type has an even amount after the amount above stronghold
			if(mBuilding.template.HasTag("storage"))		// this is a storage building
			{
				// The stronghold fills first, so a storage building shows nothing until the realm
				// total is over the stronghold's capacity.
				if(realmStored <= maxStronghold)
					storeAmount = 0;
				else
				{
					List<GameData.BuildingInstance> storageBuildings = realm.buildingInstances.FindAll( (GameData.BuildingInstance b) => {
						return b.HasStorage(resource) && b.template.HasTag("storage");
					});
					// Split the realm's stock above the stronghold's share evenly across every
					// storage building holding this resource. Integer division drops the
					// remainder: 2500 over the stronghold's share across 3 buildings gives 833
					// each. The count is never zero here, because this building matches the same
					// filter.
					storeAmount = (realmStored - maxStronghold) / storageBuildings.Count;

					// don't let us go over by force
					if(storeAmount > capacity)
						storeAmount = capacity;
				}
			}
			else if(mBuilding.template.HasTag("stronghold"))	// this is this building
			{
				// The stronghold shows the realm total, capped at its own capacity; anything above
				// that is counted in the storage buildings.
				if(realmStored >= maxStronghold)
					storeAmount = maxStronghold;
				else
					storeAmount = realmStored;
			}
			else		// this building is not a stronghold or storage building (theoretically could have different tags)
			{
				storeAmount = mBuilding.GetStoredAmount(resource);
			}

			// With a capacity of 0 this gives NaN or Infinity, since float division does not
			// throw.
			float fillAmount = storeAmount / (float)capacity;
			string label = string.Format(basicLabelFormat, Localization.Get("infoDialog.stat.storage"), storeAmount, capacity);
			statBlock[currentStat++].Set(iconName, label, fillAmount);
		}
		// Returns the next free stat index. It is only advanced when this building stores the
		// resource, so callers chain it to keep the rows contiguous.
		return currentStat;
	}
}
