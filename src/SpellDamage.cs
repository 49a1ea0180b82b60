/*
 * Damage spell. On impact it hits each enemy-team entity with an amount reduced by the entity's
 * distance from the impact tile, using unit, storage or building damage values. It also fills the
 * spell stats HUD with damage, range and cost sliders plus recharge and damage-type lines.
 */
using GarleVel.Battle;
using System.Collections.Generic;
using UnityEngine;

public class SpellDamage : Spell
{	
	#region implemented abstract members of Spell
	protected override void OnImpact (Vector2 tilePos, IList<ICombatEntity> entitiesHit)
	{
		int enemyHP = Data.GetIntAttributeByKey("hp");
        int buildingDmg = Data.GetIntAttributeByKey("buildingDmg");
        int storageDmg = Data.GetIntAttributeByKey("storageDmg");
        // When dmgReduction is 0, the percent below is 0 and every target takes the full amount.
        int dmgReduction = Data.GetIntAttributeByKey("dmgReduction", 0);

		for(int i = 0; i < entitiesHit.Count; i++)
		{
			ICombatEntity entity = entitiesHit[i];
			
			if(entity.GetTeam() == GameData.Team.Enemy)
			{	
                // In replay only the Hit is skipped; the effect is still added below.
                if (GameManager.Instance.CurrentState != GameData.GameStates.tilemap_replay_video)
                {
                    float distance = GetDistance(entity, tilePos);
                    // Example: distance 2 and dmgReduction 10 give 0.2. A unit with hp 100 then
                    // takes 80, and a building with buildingDmg 50 takes 40.
                    float percent = distance * dmgReduction * 0.01f;
                    if (entity is Unit)
                    {
                        int hpLess = Mathf.RoundToInt(percent * enemyHP);
                        entity.Hit(enemyHP - hpLess);
                    }
                    else
                    {
                        int dmgToEntity = buildingDmg;
                        // Entities tagged storage take storageDmg instead of buildingDmg, reduced
                        // the same way.
                        if (entity.HasTag("storage"))
                        {
                            dmgToEntity = storageDmg;
                        }

                        int dmg = Mathf.RoundToInt(percent * dmgToEntity);
                        entity.Hit(dmgToEntity - dmg);
                    }
                }
				AddEffectToEntity(entity);
			}
		}
	}
    public override void LayoutHUDData(StatsSliderBlock sliders, StatsDataBlock lines, bool isUpgrading, int currentLevel, int nextLevel)
    {
        GameData.SpellLevelAttributes attr = Data.template.GetAttributesAtLevel(currentLevel);
        // When not upgrading, the next values equal the current ones. The last-level values are
        // passed as the maximum.
        GameData.SpellLevelAttributes nextAttr = Data.template.GetAttributesAtLevel(isUpgrading == false ? currentLevel : nextLevel);
        GameData.SpellLevelAttributes lastLevelAttr = Data.template.GetAttributesAtLevel(Data.template.MaxAttributeLevel);

        // Everything is hidden first, so only what this method sets up is shown, and an early
        // return leaves the rest hidden.
        sliders.HideAll();
        lines.HideAll();

        if (sliders.sliders.Count < 3)
        {
            Debug.LogError("Must have 3 sliders to display data for SpellDamage");
            return;
        }


        int buildingDmg = attr.attributes.GetInt("buildingDmg");
        int buildingDmgNext = nextAttr.attributes.GetInt("buildingDmg");
        int buildingDmgMax = lastLevelAttr.attributes.GetInt("buildingDmg");
		SetupSlider(sliders.sliders[0],"BI_Damage","hit_points",isUpgrading,buildingDmg,buildingDmgNext,buildingDmgMax);

        // This is integer division by the grid snap size: a range of 100 with snap 30 shows 3.
        int range = attr.range / TileMap.Instance.buildingGridSnapSize;
        int nextRange = nextAttr.range / TileMap.Instance.buildingGridSnapSize;
        int maxRange = lastLevelAttr.range / TileMap.Instance.buildingGridSnapSize;
        SetupSlider(sliders.sliders[1], "Spells_Range", 75, 85, "range", isUpgrading, range, nextRange, maxRange);

        // Cost comes from the first build-cost entry at each level.
        SetupSlider(sliders.sliders[2], "Bar_Ironite", 50, 50, "cost", isUpgrading, attr.buildCosts[0].cost, nextAttr.buildCosts[0].cost, lastLevelAttr.buildCosts[0].cost);

        if (lines.data.Count < 3)
        {
            Debug.LogError("Must have 3 data lines to display data for SpellDamage");
            return;
        }

        // line indexes the next data row; two rows are filled.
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
