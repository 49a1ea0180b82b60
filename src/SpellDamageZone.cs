/*
 * Zone damage spell. Impact spawns a zone whose pulses hit each enemy-team entity for 2, skipped
 * during replay. It shows no HUD stats.
 */
using GarleVel.Battle;
using System.Collections.Generic;
using UnityEngine;

public class SpellDamageZone : Spell
{
	#region implemented abstract members of Spell

	protected override void OnImpact (Vector2 tilePos, IList<ICombatEntity> entitiesHit)
	{
		// The fixed 4, 10 and 2 stand where SpellHeal passes its range, duration and heal rate.
		ZoneEffect.Create( tilePos, 4, 10.0f, 2.0f, OnZonePulse );
	}
	#endregion
	

	private void OnZonePulse( IList<ICombatEntity> entitiesHit )
	{
		for(int i = 0; i < entitiesHit.Count; i++)
		{
			ICombatEntity entity = entitiesHit[i];
			
			if(entity.GetTeam() == GameData.Team.Enemy)
			{	
                if (GameManager.Instance.CurrentState != GameData.GameStates.tilemap_replay_video)
				{
					entity.Hit(2);
				}
			}
		}
	}

    public override void LayoutHUDData(StatsSliderBlock sliders, StatsDataBlock lines, bool isUpgrading, int currentLevel, int nextLevel)
    {
        sliders.HideAll();
        lines.HideAll();
    }

}
