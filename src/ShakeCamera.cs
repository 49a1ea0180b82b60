/*
 * Shakes the tile map camera once per enable, after delay seconds, using the configured magnitude
 * and duration.
 */
using UnityEngine;

public class ShakeCamera : ELNERO_MonoBehaviour
{
    public float delay = 0f;
    public float magnitude = 1f;
    public float duration = 2f;
    public bool affectMap = true;
    public bool affectUI = false;

    private float shakeTime;
    private bool shaken = false;

    void OnEnable()
    {
        shakeTime = Time.time + delay;
        shaken = false;
    }

    void Update()
    {
        // The shaken flag limits each enable to a single shake.
        if (!shaken && Time.time > shakeTime)
        {
            Singleton<ELNERO_TileMapCamera>.Instance.Shake(magnitude, duration);

            shaken = true;
        }
    }
}
