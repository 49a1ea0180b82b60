/*
 * Replaces the single-target hit with an area hit: every enemy of the launcher within AOERange
 * tiles of the projectile's current tile gets the ability, whether or not the aimed target is
 * still there.
 */
using UnityEngine;
using GarleVel.Utils;
using GarleVel.Battle;

public class ProjectileAOE : ProjectileBasic
{
	[HideInInspector]
	public int AOERange;
	
	protected override void ProjectileImpact(Ability ability, ICombatEntity target)
	{
		ELNERO_List<ICombatEntity> hitEntities = Singleton<TileMap>.Instance.FindEntitiesInRadiusTileBased(launcher_entity, Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(transform.position), AOERange, TileMap.CombatEntitySearchOptions.Enemy);
		foreach (ICombatEntity entity in hitEntities)
		{
			ability.Apply(launcher_entity, entity);		
			
			// Each hit entity gets its own pooled effect, parented to it at zero offset.
			if (targetEffect != string.Empty)
			{
				GameObject tarEffect = Singleton<ObjectManager>.Instance.GetObject(targetEffect);
				tarEffect.transform.parent = entity.GetGameObject().transform;			
				tarEffect.transform.localPosition = Vector3.zero;
			}		
		}
	}
}
