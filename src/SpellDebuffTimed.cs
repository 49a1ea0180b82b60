/*
 * Timed debuff spell. Each enemy-team unit hit gets damage over time plus attack-rate and
 * movement-speed multipliers, and these revert after the spell's duration. Buildings are ignored.
 * The HUD shows hp, duration and cost sliders with recharge and damage-type lines.
 */
using GarleVel.Battle;
using System.Collections.Generic;
using UnityEngine;

public class SpellDebuffTimed : Spell
{
	#region implemented abstract members of Spell
	protected override void OnImpact (Vector2 tilePos, IList<ICombatEntity> entitiesHit)
	{
        // Attributes are read once per impact and shared by every entity hit.
        float duration = Data.GetFloatAttributeByKey("duration");
        int totalHP = Data.GetIntAttributeByKey("hp");
        float attRateModifier = Data.GetFloatAttributeByKey("attRateModifier");
        float moveSpeedModifier = Data.GetFloatAttributeByKey("moveSpeedModifier");

		for(int i = 0; i < entitiesHit.Count; i++)
		{
			ICombatEntity entity = entitiesHit[i];
			
			if(entity.GetTeam() == GameData.Team.Enemy)
			{
				if(entity is Unit)
				{

                    // DamageOverTime receives the whole hp value, the duration and 1.0.
                    DamageOverTime.Add(entity, totalHP, duration, 1.0f);
                  
					// The modifier multiplies the unit's attack rate: 0.5 halves it, and reverting
					// multiplies it by 2.
					TemporaryEffect effect = TemporaryEffect.ApplyTemporaryEffect(entity, TemporaryEffect.EffectType.AttackRate, attRateModifier);
					effect.RevertAfterTime(duration);


					// This editor-only debug override reassigns the local, so every later unit in
					// this loop also gets the debug value.
					if(Tweakables.Instance.Gameplay.overrideMovementModifier && Application.isEditor)
					{
						Debug.Log(string.Format("Overriding speed mod. From: {0}, to: {1}", 
													moveSpeedModifier, Tweakables.Instance.Gameplay.debugMovementSpeedModifier));

						moveSpeedModifier = Tweakables.Instance.Gameplay.debugMovementSpeedModifier;
					}
					

					TemporaryEffect effect2 = TemporaryEffect.ApplyTemporaryEffect(entity, TemporaryEffect.EffectType.MovementSpeed, moveSpeedModifier);
					// Both effects get the same delay, so they revert together once Time.time
					// passes the current time plus duration.
					effect2.RevertAfterTime(duration);

					AddEffectToEntity(entity);
				}
			}
		}

	}

    public override void LayoutHUDData(StatsSliderBlock sliders, StatsDataBlock lines, bool isUpgrading, int currentLevel, int nextLevel)
    {
        GameData.SpellLevelAttributes attr = Data.template.GetAttributesAtLevel(currentLevel);
        GameData.SpellLevelAttributes nextAttr = Data.template.GetAttributesAtLevel(isUpgrading == false ? currentLevel : nextLevel);
        GameData.SpellLevelAttributes lastLevelAttr = Data.template.GetAttributesAtLevel(Data.template.MaxAttributeLevel);

        sliders.HideAll();
        lines.HideAll();

        // Three sliders are used below: hp, duration and cost.
        if (sliders.sliders.Count < 3)
        {
            Debug.LogError("Must have 4 sliders to display data for SpellDebuffTimed");
            return;
        }

        // Each slider gets the current, next and last-level values of one attribute; nextAttr
        // equals attr when not upgrading.
        SetupSlider(sliders.sliders[0], "BI_Damage", "hit_points", isUpgrading, attr.attributes.GetFloat("hp"), nextAttr.attributes.GetFloat("hp"), lastLevelAttr.attributes.GetFloat("hp"));
        SetupSlider(sliders.sliders[1], "Spells_Duration", "duration", isUpgrading, attr.attributes.GetFloat("duration"), nextAttr.attributes.GetFloat("duration"), lastLevelAttr.attributes.GetFloat("duration"), true);
        SetupSlider(sliders.sliders[2], "Bar_Ironite", 50, 50, "cost", isUpgrading, attr.buildCosts[0].cost, nextAttr.buildCosts[0].cost, lastLevelAttr.buildCosts[0].cost);

        if (lines.data.Count < 3)
        {
            Debug.LogError("Must have 3 data lines to display data for SpellDebuffTimed");
            return;
        }

        int line = 0;

        lines.data[line].SetName("spellsHUD.stat.recharge");
        string time = GarleVel.Utils.TimeUtils.TimeDurationToString((int)attr.cooldown);
        lines.data[line].SetData(time);
        lines.data[line].gameObject.SetActive(true);
        line++;

        lines.data[line].SetName("spellsHUD.stat.damage_type");
        lines.data[line].SetData(LanguageManager.TryAndGetString<GameData.SpellTargetingType>(attr.targetingType));
        lines.data[line].gameObject.SetActive(true);
        line++;
    }
	#endregion
}
