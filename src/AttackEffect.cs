/*
 * Places an attack effect at the target or launch point with a random planar offset and plays its
 * hit sound. Then, except during tilemap replay playback, it applies the ability to the target and
 * to any entities in the attacker's splash radius. Play calls PlayDefaultFX first, so visuals and
 * sound still happen in replays while ability application is skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Battle;

public class AttackEffect : ELNERO_MonoBehaviour
{
    /// <summary>
    /// True puts the effect at the target's position; false leaves it at the launch point.
    /// </summary>
    public bool MoveToTarget;
    public float JitterRadius;
    public string HitSound;

    public AttackEffect()
    {
    }

    public virtual void Play(ICombatEntity attacker, Ability ability, Transform launchPoint, ICombatEntity target)
    {
        PlayDefaultFX(target.GetGameObject().transform.position, launchPoint.position);

        if(GameManager.Instance.CurrentState != GameData.GameStates.tilemap_replay_video)
        {
            List<ICombatEntity> affected = new List<ICombatEntity>();
            // The splash radius is truncated to whole tiles, so 1.7 becomes 1 and anything below 1
            // hits only the target.
            int splashRadius = (int)attacker.GetCombatStats().splashRadius;
            if(splashRadius > 0)
            {
                ELNERO_List<ICombatEntity> inRadius = BattleManager.Instance.FindEntitiesInRadiusTileBased(attacker, target.GetTileMapBaseLoc(), splashRadius, false, true, false, false, false, false);
                affected.AddRange(inRadius);
            }

            // The radius search may or may not return the target; the Contains check adds it
            // exactly once, so it is never hit twice.
            if(!affected.Contains(target))
            {
                affected.Add(target);
            }

            for(int i = 0; i < affected.Count; ++i)
            {
                ability.Apply(attacker, affected[i]);
            }
        }
    }

    protected void PlayDefaultFX(Vector3 targetPos, Vector3 launchPos)
    {
        //random offset within the jitter radius
        float radius = Random.Range(0.0f, JitterRadius);
        // The angle spans roughly minus pi to pi, a full circle, and the offset is applied in X
        // and Y only, leaving Z unchanged.
        float angle = Random.Range(-3.14159f, 3.14159f);
        float offsetX = radius * Mathf.Sin(angle);
        float offsetY = radius * Mathf.Cos(angle);
        Vector3 offset = new Vector3(offsetX, offsetY, 0.0f);

        if(MoveToTarget)
        {
            transform.position = targetPos + offset;
        }
        else
        {
            transform.position = launchPos + offset;
        }

        // No sound plays when HitSound is null or empty.
        if(!string.IsNullOrEmpty(HitSound))
        {
            SoundManager.PlaySoundAndForget(HitSound, 1.0f, null, 0.0f, null);
        }
    }
}
