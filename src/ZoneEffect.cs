/*
 * Puts a temporary object at a tile and pulses until its duration ends. Each pulse collects the
 * combat entities within a tile range of that tile and hands them to a callback. When time runs
 * out, the object destroys itself. Create sets up the component and starts the pulse coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Battle;

public class ZoneEffect : ELNERO_MonoBehaviour {

    public delegate void ZonePulseCallback(IList<ICombatEntity> entitiesHit);

    ZonePulseCallback OnPulse;

    private Vector2 sourceTile = Vector2.zero;
    private float pulselength;
    private int range;
    private float nextPulseTime;
    private float endTime;

    public static ZoneEffect Create( Vector2 sourceTile, int range, float duration, float pulselength, ZonePulseCallback callback )
    {
        GameObject go = new GameObject("Zone");
        go.transform.position = TileMap.Instance.GetWorldPosFromTileLoc( sourceTile );
        ZoneEffect z = go.AddComponent<ZoneEffect>();

        z.pulselength = pulselength;
        z.range = range;
        z.sourceTile = sourceTile;
        z.endTime = Time.time + duration;
        z.nextPulseTime = Time.time;
        z.OnPulse += callback;
        // The first pulse runs inside this StartCoroutine call, before Create returns.
        z.StartCoroutine( z.execution() );

        return z;
    }



    IEnumerator execution()
    {
        // Without a battle manager, the object is destroyed without ever calling the callback.
        if (!BattleManager.Exists())
        {
            Destroy(gameObject);
            yield break;
        }
        while(Time.time < this.endTime)
        {
            IList<ICombatEntity> entities = BattleManager.Instance.FindEntitiesInRadiusTileBased( null, this.sourceTile, this.range, false, false );
            OnPulse( entities );

            this.nextPulseTime = Time.time + this.pulselength;
            // Always waits at least one frame, so a zero pulse length still gives one pulse per
            // frame. A duration of 3 with a length of 1 gives pulses at about 0, 1 and 2 seconds.
            do { yield return null; } while(Time.time < this.nextPulseTime);

        }

        Destroy( this.gameObject );
    }
}
