/*
 * Healing spell. Impact spawns a zone using the spell's range, plus a duration and heal rate that
 * fall back to 6 and 0.3 when their keys are absent. Each zone callback heals living player-team
 * entities by hp, skipped during replay. The HUD shows a derived healing total, range and cost.
 */
using GarleVel.Battle;
using System.Collections.Generic;
using UnityEngine;

public class SpellHeal : Spell
{
	#region implemented abstract members of Spell	
	protected override void OnImpact (Vector2 tilePos, IList<ICombatEntity> entitiesHit)
	{
        // This default is used when the spell data has no duration key; healPerSec below works the
        // same way.
        float duration = 6.0f;
        if (Data.DoesAttributeKeyExist("duration"))
        {
            duration = Data.GetFloatAttributeByKey("duration");
        }

        float healPerSec = 0.3f;
        if (Data.DoesAttributeKeyExist("healPerSec"))
        {
            healPerSec = Data.GetFloatAttributeByKey("healPerSec");
        }

        ZoneEffect.Create(tilePos, Data.GetAttributes().range, duration, healPerSec, ZoneHealCallback);
	}
	#endregion

    private void ZoneHealCallback(IList<ICombatEntity> hits)
    {
        // hp is read on every callback rather than once per impact.
        int healing = Data.GetIntAttributeByKey("hp");

		for (int i = 0; i < hits.Count; ++i) {
            // During replay healing is skipped, but the effect is still added.
            if (GameManager.Instance.CurrentState != GameData.GameStates.tilemap_replay_video)
            {
                if (hits[i].GetTeam() == GameData.Team.Player && hits[i].IsAlive())
                {
                    hits[i].Heal(healing);
                }
            }
			// The effect is added for every entity in the hit list, whatever its team or alive
			// state.
			AddEffectToEntity(hits[i]);
		}
    }

    public override void LayoutHUDData(StatsSliderBlock sliders, StatsDataBlock lines, bool isUpgrading, int currentLevel, int nextLevel)
    {
        GameData.SpellLevelAttributes attr = Data.template.GetAttributesAtLevel(currentLevel);
        GameData.SpellLevelAttributes nextAttr = Data.template.GetAttributesAtLevel(isUpgrading == false ? currentLevel : nextLevel);
        GameData.SpellLevelAttributes lastLevelAttr = Data.template.GetAttributesAtLevel(Data.template.MaxAttributeLevel);

        sliders.HideAll();
        lines.HideAll();

        if (sliders.sliders.Count < 3)
        {
            Debug.LogError("Must have 3 sliders to display data for SpellHeal");
            return;
        }

        // The shown value is hp / healPerSec * duration: hp 10, healPerSec 0.5 and duration 6 give
        // 120.
        SetupSlider(sliders.sliders[0], "BI_Healing", "heal_points", isUpgrading, attr.attributes.GetFloat("hp") / attr.attributes.GetFloat("healPerSec") * attr.attributes.GetFloat("duration"),
                                                                           nextAttr.attributes.GetFloat("hp") / nextAttr.attributes.GetFloat("healPerSec") * nextAttr.attributes.GetFloat("duration"),
                                                                           lastLevelAttr.attributes.GetFloat("hp") / lastLevelAttr.attributes.GetFloat("healPerSec") * lastLevelAttr.attributes.GetFloat("duration"));

        // Integer division by the grid snap size truncates: range 100 with snap 30 shows 3.
        int range = attr.range / TileMap.Instance.buildingGridSnapSize;
        int nextRange = nextAttr.range / TileMap.Instance.buildingGridSnapSize;
        int maxRange = lastLevelAttr.range / TileMap.Instance.buildingGridSnapSize;
        SetupSlider(sliders.sliders[1], "Spells_Range", 75, 85, "range", isUpgrading, range, nextRange, maxRange);

        SetupSlider(sliders.sliders[2], "Bar_Ironite", 50, 50, "cost", isUpgrading, attr.buildCosts[0].cost, nextAttr.buildCosts[0].cost, lastLevelAttr.buildCosts[0].cost);

        if (lines.data.Count < 3)
        {
            Debug.LogError("Must have 3 data lines to display data for SpellDamage");
            return;
        }

        int line = 0;

        lines.data[line].SetName("spellsHUD.stat.recharge");
        string time = GarleVel.Utils.TimeUtils.TimeDurationToString((int)attr.cooldown);
        lines.data[line].SetData(time);
        lines.data[line].gameObject.SetActive(true);
        line++;

        // The second line uses the heal_type label rather than damage_type.
        lines.data[line].SetName("spellsHUD.stat.heal_type");
        lines.data[line].SetData(LanguageManager.TryAndGetString<GameData.SpellTargetingType>(attr.targetingType));
        lines.data[line].gameObject.SetActive(true);
        line++;
    }
}
