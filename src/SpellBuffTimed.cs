/*
 * A timed buff spell: on impact it gives each player-team entity hit a temporary attack-rate
 * effect and a temporary movement-speed effect, both reverting after the spell's duration, plus
 * the spell's hit effect. Entities on other teams are left alone. For the HUD it fills four
 * sliders and two text lines from the attributes at the current, next and maximum levels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Battle;
using GarleVel.Utils;

public class SpellBuffTimed : Spell
{	
	protected override void OnImpact (Vector2 tilePos, IList<ICombatEntity> entitiesHit)
	{
		float duration = Data.GetFloatAttributeByKey("duration");
		float modifier = Data.GetFloatAttributeByKey("attRateModifier");
		float speed = Data.GetFloatAttributeByKey("moveSpeedModifier");
		
		for(int i =0;i<entitiesHit.Count;++i)
		{
			ICombatEntity target = entitiesHit[i];
			
			if (target.GetTeam() == GameData.Team.Player)
			{
				TemporaryEffect te = TemporaryEffect.ApplyTemporaryEffect(target, TemporaryEffect.EffectType.AttackRate ,modifier);
				te.RevertAfterTime(duration);

                // In the editor only, a Tweakables setting replaces the speed modifier, and speed
                // keeps the replaced value for the remaining targets.
                if(Singleton<Tweakables>.Instance.Gameplay.overrideMovementModifier && Application.isEditor)
                {
                    Debug.Log($"Overriding speed mod. From: {speed}, to: {Singleton<Tweakables>.Instance.Gameplay.debugMovementSpeedModifier}");
                    speed = Singleton<Tweakables>.Instance.Gameplay.debugMovementSpeedModifier;
                }

                TemporaryEffect tem = TemporaryEffect.ApplyTemporaryEffect(target, TemporaryEffect.EffectType.MovementSpeed ,speed);
				tem.RevertAfterTime(duration);
				
				AddEffectToEntity(target);
			}
		}
		
	}
	
	public override void LayoutHUDData(StatsSliderBlock sliders, StatsDataBlock lines, bool isUpgrading, int currentLevel, int nextLevel)
	{
		GameData.SpellLevelAttributes attsC = Data.template.GetAttributesAtLevel(currentLevel);
		// When not upgrading, the next-level attributes are the current ones, so the difference
		// shown is zero.
		GameData.SpellLevelAttributes attsN = Data.template.GetAttributesAtLevel(isUpgrading ? nextLevel : currentLevel);
		GameData.SpellLevelAttributes attsM = Data.template.GetAttributesAtLevel(Data.template.MaxAttributeLevel);
		
		// Everything is hidden first, so an early return below leaves the panel blank; each data
		// line is switched back on as it is filled.
		sliders.HideAll();
		lines.HideAll();
		
		//
		// Sliders
		//
		
		if (sliders.sliders.Count < 4)
		{
			Debug.LogError("Must have 4 sliders to display data for SpellBuffTimed");
			return;
		}
		
		// i walks the sliders in display order. The attack-rate values are reciprocals of the
		// modifier, with 0 staying 0, so a modifier of 0.8 becomes 1.25 and shows as +25%.
		int i = 0;
		
		// Attack Rate
		
		float fCur = attsC.attributes.GetFloat("attRateModifier") != 0f ? 1f/ (float)attsC.attributes.GetFloat("attRateModifier") : 0f;
		float fNex = attsN.attributes.GetFloat("attRateModifier") != 0f ? 1f/ (float)attsN.attributes.GetFloat("attRateModifier") : 0f;
		float fMax = attsM.attributes.GetFloat("attRateModifier") != 0f ? 1f/ (float)attsM.attributes.GetFloat("attRateModifier") : 0f;
		
		SetupSlider(sliders.sliders[i++], "Spells_AttackRate", 
		            "attRateModifier", 
		            isUpgrading,
		            fCur,
		            fNex,
		            fMax,
		            showAsPerc: true
					);

		
		// Speed boost
		SetupSlider(sliders.sliders[i++], "Spells_SpeedBoost", 
		            "moveSpeedModifier", 
		            isUpgrading,
		            attsC.attributes.GetFloat("moveSpeedModifier"),
		            attsN.attributes.GetFloat("moveSpeedModifier"),
		            attsM.attributes.GetFloat("moveSpeedModifier"),
					showAsPerc: true
					);
		
		// Duration
		SetupSlider(sliders.sliders[i++], "Spells_Duration", 
		            "duration", 
		            isUpgrading,
		            attsC.attributes.GetFloat("duration"),
		            attsN.attributes.GetFloat("duration"),
		            attsM.attributes.GetFloat("duration"),
					true
					);
		
		// Ironite
		SetupSlider(sliders.sliders[i++], "Bar_Ironite", 50, 50, "cost",
		            isUpgrading,
		            attsC.buildCosts[0].cost,
		            attsN.buildCosts[0].cost,
		            attsM.buildCosts[0].cost
					);
		
		//
		// Data
		//
		
		if (lines.data.Count < 2)
		{
			// The sliders have already been filled by this point, even when the data lines are too
			// few.
			Debug.LogError("Must have 2 data lines to display data for SpellBuffTimed");
			return;
		}
		
		i = 0;
		
		// Recharge
		lines.data[i].SetName("spellsHUD.stat.recharge", true);
		// Recharge is the current level's cooldown, truncated to a whole number before formatting.
		string cd = TimeUtils.TimeDurationToString((int)attsC.cooldown);
		lines.data[i].SetData(cd);
		lines.data[i].gameObject.SetActive(true);
		i++;
		
		// Effect Type
		lines.data[i].SetName("spellsHUD.stat.effectType", true);
		// The effect type is the current level's targeting type, passed through the language
		// lookup.
		lines.data[i].SetData(LanguageManager.TryAndGetString(attsC.targetingType), false);
		lines.data[i].gameObject.SetActive(true);
		i++;
	}
}
