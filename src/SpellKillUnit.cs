/*
 * Kill spell. It hits every enemy-team unit for int.MaxValue, with its corpse effect name cleared
 * and its death animation turned off. Buildings are skipped and no HUD stats are shown.
 */
using GarleVel.Battle;
using System.Collections.Generic;
using UnityEngine;

public class SpellKillUnit : Spell
{
	#region implemented abstract members of Spell	
	protected override void OnImpact (Vector2 tilePos, IList<ICombatEntity> entitiesHit)
	{
		for(int i = 0; i < entitiesHit.Count; i++)
		{
			ICombatEntity entity = entitiesHit[i];
			
			if( !(entity is Unit) ||  entity.GetTeam() != GameData.Team.Enemy)
			{
				continue;
			}

            Unit unit = entity as Unit;
            // These flags are set before the hit, and also in replay, where only the Hit is
            // skipped.
            unit.CorpseDisappearEffectName = string.Empty;			        
			unit.PlayDeathAnimation = false;

            if (GameManager.Instance.CurrentState != GameData.GameStates.tilemap_replay_video)
            {
                entity.Hit(int.MaxValue);
            }
			
			AddEffectToEntity(entity);
		}
	}

    public override void LayoutHUDData(StatsSliderBlock sliders, StatsDataBlock lines, bool isUpgrading, int currentLevel, int nextLevel)
    {
        sliders.HideAll();
        lines.HideAll();
    }

	#endregion
}
