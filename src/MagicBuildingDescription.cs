/*
 * Fills two panels describing a magic building's defensive ability (Ability1) and offensive
 * ability (Ability2) at its current level. SetupLabels must run first because it stores the
 * building that the other setup methods read. Each ability type maps fixed attribute indices to
 * label rows and localization key suffixes. A value is shown as a raw number, as a percent derived
 * from a multiplier, or as a negated percent. In UpgradeMode the next level's ability is read too
 * and the change is appended in parentheses, and the upgrade button is tied to the upgrade panel's
 * show and hide callbacks, which OnDeactivated clears.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using GameData;

public class MagicBuildingDescription : ELNERO_MonoBehaviour {
	
	/// <summary>
	/// Index into panelShifter.panels of the panel whose show and hide callbacks toggle the upgrade
	/// button.
	/// </summary>
	private const int UPGRADE_PANEL_INDEX = 0;
	
	[System.Serializable]
	public class MagicInfoContainer {
		public ELNERO_UILabel description;
		public List<MagicInfoLabel> labels;
	}

	[System.Serializable]
	public class MagicInfoLabel {
		public UILabel attrNameLabel;
		public UILabel attrValueLabel;
		public UISprite divider;
		
		/// <summary>
		/// Toggles the parent object of the name label, not the label itself, so the whole row is
		/// hidden or shown together.
		/// </summary>
		public void SetActive(bool active) {
			attrNameLabel.transform.parent.gameObject.SetActive(active);
		}
	}

	public ELNERO_UIPanelShifter panelShifter;
	
	public MagicInfoContainer defenseInfo;
	public MagicInfoContainer offenseInfo;

	public bool UpgradeMode = false;
	public ELNERO_UIButton upgradeButton;
	public ELNERO_UILabel upgradeDescLabel;

	private BuildingInstance building;

	/// <summary>
	/// The building is stored before the two setup calls because both read it through the field.
	/// </summary>
	public void SetupLabels(BuildingInstance building) {
		this.building = building;
		SetupDefenseLabels( );
		SetupOffenseLabels( );

		if ( UpgradeMode ) {
			upgradeDescLabel.text = string.Format( Localization.Get("infoDialog.magicBuilding.upgrade.desc"), building.template.name );
			// These callbacks stay assigned until OnDeactivated clears them.
			panelShifter.panels[ UPGRADE_PANEL_INDEX ].OnShow = ShowUpgradeButton;
			panelShifter.panels[ UPGRADE_PANEL_INDEX ].OnHide = HideUpgradeButton;
		}
	}

	private void ShowUpgradeButton() {
		upgradeButton.gameObject.SetActive( true );
	}
	
	private void HideUpgradeButton() {
		upgradeButton.gameObject.SetActive( false );
	}
	
	public void OnDeactivated() {
		panelShifter.panels[ UPGRADE_PANEL_INDEX ].OnShow = null;
		panelShifter.panels[ UPGRADE_PANEL_INDEX ].OnHide = null;
		// After the callbacks are cleared, the button is left visible.
		ShowUpgradeButton();
	}

	public void SetupDefenseLabels() {
		// first disable all labels for a clean slate.
		for ( int i = 0; i < defenseInfo.labels.Count; ++i ) {
			// Rows that the ability type below does not use stay hidden, and an ability type with
			// no case leaves every row hidden.
			defenseInfo.labels[i].SetActive( false );
		}
		BuildingAbilityTemplate ability = building.template.GetAttrsByLevel( building.level ).Ability1;
		BuildingAbilityTemplate nextAbility = null;
		// nextAbility stays null outside upgrade mode or at max level, which makes the label
		// methods show only the current value.
		if ( UpgradeMode && !building.IsMaxLevel ) {
			nextAbility = building.template.GetAttrsByLevel( building.level + 1 ).Ability1;
		}
		defenseInfo.description.text = GetDefenseDescription();
		switch ( ability.AbilityType ) {
			case Ability.AbilityType.PhoenixTotemDefense:
				// The number after each label is the attribute index read from the ability; label
				// row positions must exist in the list, for example four rows for
				// RunicColumnDefense.
				SetPercentLabelForAttribute( ability, defenseInfo.labels[0], 2, "friendlyMoveSpeed", nextAbility );
				SetInvertedPercentLabelForAttribute( ability, defenseInfo.labels[1], 4, "friendlyAttackRate", nextAbility );
				break;
			case Ability.AbilityType.LightningGeneratorDefense:
				SetLabelForAttribute( ability, defenseInfo.labels[0], 2, "shieldAmount", nextAbility );
				break;
			case Ability.AbilityType.RunicColumnDefense:
				SetPercentLabelForAttribute( ability, defenseInfo.labels[0], 2, "hpBonus", nextAbility );
				SetPercentLabelForAttribute( ability, defenseInfo.labels[1], 3, "damageBonus", nextAbility );
				SetPercentLabelForAttribute( ability, defenseInfo.labels[2], 4, "friendlyMoveSpeed", nextAbility );
				SetInvertedPercentLabelForAttribute( ability, defenseInfo.labels[3], 6, "friendlyAttackRate", nextAbility );
				break;
		}
	}

	public void SetupOffenseLabels() {
		// first disable all labels for a clean slate.
		for ( int i = 0; i < offenseInfo.labels.Count; ++i ) {
			// Hides all offense rows first, so rows unused by the ability type stay hidden.
			offenseInfo.labels[i].SetActive( false );
		}
		BuildingAbilityTemplate ability = building.template.GetAttrsByLevel( building.level ).Ability2;
		BuildingAbilityTemplate nextAbility = null;
		// nextAbility stays null outside upgrade mode or at max level.
		if ( UpgradeMode && !building.IsMaxLevel ) {
			nextAbility = building.template.GetAttrsByLevel( building.level + 1 ).Ability2;
		}
		offenseInfo.description.text = GetOffenseDescription();
		switch ( ability.AbilityType ) {
			case Ability.AbilityType.PhoenixTotemOffense:
				SetLabelForAttribute( ability, offenseInfo.labels[0], 2, "damage", nextAbility );
				SetPercentLabelForAttribute( ability, offenseInfo.labels[1], 3, "enemyMoveSpeed", nextAbility );
				SetInvertedPercentLabelForAttribute( ability, offenseInfo.labels[2], 5, "enemyAttackRate", nextAbility );
				SetLabelForAttribute( ability, offenseInfo.labels[3], 7, "unitHeal", nextAbility );
				SetLabelForAttribute( ability, offenseInfo.labels[4], 8, "buildingHeal", nextAbility );
				break;
			case Ability.AbilityType.LightningGeneratorOffense:
				SetLabelForAttribute( ability, offenseInfo.labels[0], 2, "unitsHit", nextAbility );
				SetLabelForAttribute( ability, offenseInfo.labels[1], 3, "damage", nextAbility );
				break;
			case Ability.AbilityType.RunicColumnOffense:
				SetLabelForAttribute( ability, offenseInfo.labels[0], 2, "damage", nextAbility );
				SetLabelForAttribute( ability, offenseInfo.labels[1], 7, "freezeDuration", nextAbility );
				break;
		}
	}

	private void SetLabelForAttribute( BuildingAbilityTemplate ability, MagicInfoLabel labels, int attrIndex, string locKeySuffix, BuildingAbilityTemplate nextAbility = null ) {
		// A row is hidden whenever the current attribute is exactly 0, whether or not there is a
		// next level.
		if ( ((ability == null || ability.FloatAttributeByIndex(attrIndex) == 0f) && nextAbility == null) || 
			ability.FloatAttributeByIndex(attrIndex) == 0f ) {
			labels.SetActive( false );
			return;
		}
		labels.attrNameLabel.text = Localization.Get( string.Format( "infoDialog.magicBuilding.attr.{0}", locKeySuffix ) );
		if ( nextAbility != null ) {
			// Both values are rounded before subtracting; for example 12.4 and 15.6 give "12
			// (+4)", and a drop shows its own minus sign.
			int currentValue = Mathf.RoundToInt(ability.FloatAttributeByIndex(attrIndex));
			int change = Mathf.RoundToInt(nextAbility.FloatAttributeByIndex(attrIndex)) - currentValue;
			if ( change != 0 ) {
				string changeStr = change < 0 ? change.ToString() : "+" + change.ToString();
				labels.attrValueLabel.text = string.Format( "{0} ({1})", currentValue.ToString(), changeStr );
			}
			else {
				// With no change, the row shows the ability's own string form of the attribute
				// instead of the rounded number.
				labels.attrValueLabel.text = ability.AttributeByIndex( attrIndex );
			}
		}
		else {
			labels.attrValueLabel.text = ability.AttributeByIndex( attrIndex );
		}
		labels.attrNameLabel.gameObject.SetActive( true );
		labels.attrValueLabel.gameObject.SetActive( true );
		labels.SetActive( true );
	}

	private void SetPercentLabelForAttribute( BuildingAbilityTemplate ability, MagicInfoLabel labels, int attrIndex, string locKeySuffix, BuildingAbilityTemplate nextAbility = null ) {
		// A multiplier of exactly 1 means no change, so the row is hidden.
		if ( ( (ability == null || ability.FloatAttributeByIndex(attrIndex) == 1f) && nextAbility == null ) ||
			ability.FloatAttributeByIndex(attrIndex) == 1f ) {
			labels.SetActive( false );
			return;
		}
		labels.attrNameLabel.text = Localization.Get( string.Format( "infoDialog.magicBuilding.attr.{0}", locKeySuffix ) );
		if ( nextAbility != null ) {
			float currentValue = ability.FloatAttributeByIndex(attrIndex);
			float newValue = nextAbility.FloatAttributeByIndex(attrIndex);
			// For example, 1.2 now and 1.35 next gives 20 and a change of 15, shown as "+20%
			// (+15%)".
			int currentPercentValue = MultiplierToPercent( currentValue );
			int changePercentValue = MultiplierToPercent( newValue ) - currentPercentValue;
			if ( changePercentValue != 0 ) {
				labels.attrValueLabel.text = string.Format( "{0} ({1})", PercentToSignedString( currentPercentValue ), PercentToSignedString( changePercentValue ) );
			}
			else {
				labels.attrValueLabel.text = PercentToSignedString( currentPercentValue );	
			}		
		}
		else {
			int value = MultiplierToPercent( ability.FloatAttributeByIndex(attrIndex) );
			labels.attrValueLabel.text = PercentToSignedString( value );
		}
		labels.SetActive( true );
	}

	private void SetInvertedPercentLabelForAttribute( BuildingAbilityTemplate ability, MagicInfoLabel labels, int attrIndex, string locKeySuffix, BuildingAbilityTemplate nextAbility = null ) {
		// Same as the percent version, except both the value and the change are negated before
		// display.
		if ( ( (ability == null || ability.FloatAttributeByIndex(attrIndex) == 1f) && nextAbility == null ) ||
			ability.FloatAttributeByIndex(attrIndex) == 1f ) {
			labels.SetActive( false );
			return;
		}
		labels.attrNameLabel.text = Localization.Get( string.Format( "infoDialog.magicBuilding.attr.{0}", locKeySuffix ) );
		if ( nextAbility != null ) {
			float currentValue = ability.FloatAttributeByIndex(attrIndex);
			float newValue = nextAbility.FloatAttributeByIndex(attrIndex);
			int currentPercentValue = MultiplierToPercent( currentValue );
			int changePercentValue = MultiplierToPercent( newValue ) - currentPercentValue;
			if ( changePercentValue != 0 ) {
				// For example, a multiplier of 0.8 converts to -20 and is shown as "+20%"; going
				// to 0.7 changes it by -10, shown as "(+10%)".
				labels.attrValueLabel.text = string.Format( "{0} ({1})", PercentToSignedString( -currentPercentValue ), PercentToSignedString( -changePercentValue ) );
			}
			else {
				labels.attrValueLabel.text = PercentToSignedString( -currentPercentValue );	
			}		
		}
		else {
			int value = MultiplierToPercent( ability.FloatAttributeByIndex(attrIndex) );
			labels.attrValueLabel.text = PercentToSignedString( -value );
		}
		labels.SetActive( true );
	}

	/// <summary>
	/// Converts a multiplier to a signed percent offset from 1; for example 0.75 gives -25 and 1.3
	/// gives 30. Below 1, the multiplier is rounded before 100 is subtracted.
	/// </summary>
	private int MultiplierToPercent( float multiplier ) {
		int percent = 0;
		if ( multiplier < 1.0f ) {
			percent = -100 + Mathf.RoundToInt( multiplier * 100.0f );
		}
		else {
			percent = Mathf.RoundToInt( (multiplier - 1.0f) * 100.0f );
		}
		return percent;
	}
	
	private string PercentToSignedString( int percent ) {
		// Zero and positive values get a leading "+", for example "+0%"; negative ones keep their
		// own minus, for example "-20%".
		return string.Format( "{0}{1}%", (percent < 0 ? string.Empty : "+"), percent.ToString() );
	}

	private string GetDefenseDescription() {
		string desc = string.Empty;
		// A faction with no case returns an empty string.
		switch ( building.template.faction ) {
			case Faction.HUMANS:
				desc = Localization.Get("buildingselectionHUD.MagicBuildingDefensiveMessageHuman");
				break;
			case Faction.DWARVES:
				desc = Localization.Get("buildingselectionHUD.MagicBuildingDefensiveMessageDwarf");
				break;
			case Faction.TEGU:
				desc = Localization.Get("buildingselectionHUD.MagicBuildingDefensiveMessageTegu");
				break;
		}
		return desc;
	}

	private string GetOffenseDescription() {
		string desc = string.Empty;
		// A faction with no case returns an empty string.
		switch ( building.template.faction ) {
			case Faction.HUMANS:
				desc = Localization.Get("buildingselectionHUD.MagicBuildingOffensiveMessageHuman");
				break;
			case Faction.DWARVES:
				desc = Localization.Get("buildingselectionHUD.MagicBuildingOffensiveMessageDwarf");
				break;
			case Faction.TEGU:
				desc = Localization.Get("buildingselectionHUD.MagicBuildingOffensiveMessageTegu");
				break;
		}
		return desc;
	}

}
