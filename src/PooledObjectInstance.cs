using UnityEngine;
using GarleVel.Utils;

public class PooledObjectInstance : ELNERO_MonoBehaviour
{
    [HideInInspector]
    public int id;
    // Used for debugging
    [HideInInspector]
    public bool InPool;

    private const float particleStartDelay = 0.05f;

    // These are used to reset the object to its original transform before being saved in the pool
    bool variablesSet = false;
    Vector3 startpos;
    Quaternion startrot;
    Vector3 startscale;
    Vector3 startSpriteScale;
    ELNERO_Sprite sprite;

    private ELNERO_List<ParticleSystem> particles = new ELNERO_List<ParticleSystem>();

    /// <summary>
    /// Captures the transform and sprite scale only on the first trip out of the pool, so every
    /// later return restores that first state.
    /// </summary>
    public void OnEnterScene()
    {
        if (!variablesSet)
        {
            startpos = transform.position;
            startrot = transform.rotation;
            startscale = transform.localScale;
            sprite = GetComponent<ELNERO_Sprite>();
            if (sprite)
            {
                startSpriteScale = sprite.GetScale();
            }

            variablesSet = true;
        }
    }

    /// <summary>
    /// Does nothing if the object never left the pool. Entries for destroyed particle systems are
    /// dropped, and i steps back so the next entry is not skipped.
    /// </summary>
    public void OnReturnToPool()
    {
        if (variablesSet)
        {
            transform.position = startpos;
            transform.rotation = startrot;
            transform.localScale = startscale;
            if (sprite)
            {
                sprite.SetScale(startSpriteScale);
            }

            // Reset and stop all particle systems
            for(int i = 0; i < particles.Count; i++)
            {
                if(particles[i] != null)
                {
                    particles[i].Clear();
                    particles[i].Stop();
                }
                // Clean up any existing particle systems that no longer exist (such as when a dynamically created system is enabled and destroyed first).
                else
                {
                    particles.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// World-space systems that play on awake get a start delay of at least 0.05 seconds. Larger
    /// delays are kept.
    /// </summary>
    public void SetupParticles()
    {
        ParticleSystem[] p_arr = gameObject.GetComponentsInChildren<ParticleSystem>(true);
        foreach(ParticleSystem p in p_arr)
        {
            particles.Add(p);
            if (p.playOnAwake && p.simulationSpace == ParticleSystemSimulationSpace.World && p.startDelay < particleStartDelay)
            {
                p.startDelay = particleStartDelay;
            }
        }
    }
}
