/*
 * Chooses and plays a unit's idle, walk, attack and death sprite animations from its current
 * facing, and forwards trigger and completion callbacks to the wrapped sprite animator. Each play
 * request turns an animation type plus the current facing into a clip name through
 * BuildAnimationName, which also applies the sprite's horizontal flip. GetAnimationEntry resolves
 * that name into a static cache shared by every instance with the same unitId. When a facing has
 * no clip of its own, the cache points it at the mirrored facing's clip and marks it to be drawn
 * flipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Utils;

public class UnitAnimator : ELNERO_MonoBehaviour
{
    public  ELNERO_SpriteAnimator  animator;
    public  string              unitId;

    /// <summary>
    /// Set only by BuildAnimationName, and always equal to the flip it last passed to the animator.
    /// </summary>
    public bool flipped { get; private set; }

    protected GarleVel.Utils.Facing currentFacing;
    /// <summary>
    /// Updated only when the facing turns to NORTH or SOUTH, so it keeps the last facing before
    /// that turn and BuildAnimationName can fall back to it.
    /// </summary>
    protected GarleVel.Utils.Facing previousFacing;
    private GarleVel.Utils.Facing mirrorFacing;

    /// <summary>
    /// Setting the current facing again, or setting the zero value, is ignored and leaves both
    /// stored facings unchanged.
    /// </summary>
    public GarleVel.Utils.Facing Facing
    {
        get { return currentFacing; }
        set
        {
            if(currentFacing != value && value != 0)
            {
                if(value == GarleVel.Utils.Facing.NORTH || value == GarleVel.Utils.Facing.SOUTH)
                {
                    previousFacing = currentFacing;
                }
                currentFacing = value;
            }
        }
    }

    // comparers used for dictionary key lookups
    private static AnimationTypeEqualsComparer sAnimationTypeComparer = new AnimationTypeEqualsComparer();
    private static FacingEqualsComparer        sFacingTypeComparer     = new FacingEqualsComparer();
    /// <summary>
    /// Lookup path is unitId, then animation type, then facing. Entries are filled lazily from the
    /// animator of whichever instance asks first, and later instances with the same unitId reuse
    /// them.
    /// </summary>
    private static Dictionary<String, Dictionary<AnimationTypes, Dictionary<Facing, AnimationEntry>>> sAnimationNames = new Dictionary<String, Dictionary<AnimationTypes, Dictionary<Facing, AnimationEntry>>>();

    // Use this for initialization
    public void Start ()
    {
        // Goes through the setter, so previousFacing stays at its default because SE is neither
        // NORTH nor SOUTH.
        Facing = GarleVel.Utils.Facing.SE;
    }

    public void listenForTrigger(ELNERO_SpriteAnimator.TriggerDelegate cb)
    {
        animator.OnAnimationTrigger += cb;
    }

    public void stopListeningForTrigger(ELNERO_SpriteAnimator.TriggerDelegate cb)
    {
        animator.OnAnimationTrigger -= cb;
    }

    public void addCallback(ELNERO_SpriteAnimator.AnimCompleteDelegate cb)
    {
        animator.OnAnimationComplete += cb;
    }

    public void removeCallback(ELNERO_SpriteAnimator.AnimCompleteDelegate cb)
    {
        animator.OnAnimationComplete -= cb;
    }

    public void PlayAttack()
    {
        // Both names are built now from the current facing, so the idle that follows the attack
        // keeps the attack's direction.
        string[] sequence = new string[]
        {
            BuildAnimationName(AnimationTypes.attack),
            BuildAnimationName(AnimationTypes.idle)
        };

        animator.PlaySequence(sequence, null);
    }

    public void PlayAttack(Callback cb)
    {
        string[] sequence = new string[]
        {
            BuildAnimationName(AnimationTypes.attack),
            BuildAnimationName(AnimationTypes.idle)
        };

        animator.PlaySequence(sequence, cb);
    }

    public bool IsPlayingAttackAnim()
    {
        return animator.IsPlaying(BuildAnimationName(AnimationTypes.attack));
    }

    public void PlayWalk()
    {
        String animName = BuildAnimationName(AnimationTypes.walk);
        if(!animator.IsPlaying(animName))
        {
            // Only restarts walking when it is not already playing, and begins at a random point
            // within the clip's duration so each start lands at a different phase.
            animator.PlayFrom(animName, UnityEngine.Random.Range(0f, animator.GetAnimationDuration(animName)));
        }
    }

    public void PlayIdle()
    {
        String animName         = BuildAnimationName(AnimationTypes.idle);

        // Idle never interrupts an attack at the current facing or a NORTH or SOUTH attack, so an
        // attack sequence finishes before idle takes over.
        if(!animator.IsPlaying(animName) &&
           !animator.IsPlaying(BuildAnimationName(AnimationTypes.attack)) &&
           !animator.IsPlaying(BuildNorthOrSouthAttackAnimationName(true)) &&
           !animator.IsPlaying(BuildNorthOrSouthAttackAnimationName(false)))
        {
            animator.Play(animName);
        }
    }

    public void PlayDeath(Callback cb)
    {
        animator.Play(BuildAnimationName(AnimationTypes.death), cb);
    }

    public void PlayDeath()
    {
        animator.Play(BuildAnimationName(AnimationTypes.death), null);
    }

    private enum AnimationTypes
    {
        idle,
        death,
        walk,
        attack
    }

    /// <summary>
    /// Each call sets the sprite flip as a side effect, so the flip left in place comes from the
    /// last name built.
    /// </summary>
    private String BuildAnimationName(AnimationTypes type)
    {
        // If NORTH or SOUTH has no clip of this type, the facing reverts to the one held before
        // the turn. That reassignment is ignored if previousFacing is zero.
        if(Facing == Facing.NORTH || Facing == Facing.SOUTH)
        {
            if((type == AnimationTypes.attack && !HasAttackAnimForFacing(Facing)) ||
               (type == AnimationTypes.walk && !HasWalkAnimForFacing(Facing)) ||
               (type == AnimationTypes.idle && !HasIdleAnimForFacing(Facing)))
            {
                Facing = previousFacing;
            }
        }

        AnimationEntry ae = GetAnimationEntry(type, Facing);
        animator.SetSpriteXFlipped(ae.mirrored);
        flipped = ae.mirrored;

        return ae.name;
    }

    private Facing GetMirrorFacing(Facing f)
    {
        // Cardinal facings turn half a circle. NE and SW add 90 degrees and the other diagonals
        // subtract 90, so an angle of 315 becomes 405 and wraps to 45.
        float theta = DirectionUtils.determineAngleFromFacing(f);
        if(f == Facing.NORTH || f == Facing.SOUTH || f == Facing.EAST || f == Facing.WEST)
        {
            theta = theta + 180f;
        }
        else
        {
            if(f == Facing.NE || f == Facing.SW)
            {
                theta = theta + 90f;
            }
            else
            {
                theta = theta - 90f;
            }
        }

        if(theta >= 360f)
        {
            theta = theta - 360f;
        }

        return DirectionUtils.determine8WayDirection(theta);
    }

    private String BuildNorthOrSouthAttackAnimationName(bool isNorth)
    {
        // Reads the cache directly, so unlike BuildAnimationName it neither falls back on facing
        // nor changes the sprite flip.
        Facing f = isNorth ? Facing.NORTH : Facing.SOUTH;
        AnimationEntry ae = GetAnimationEntry(AnimationTypes.attack, f);

        return ae.name;
    }

    private bool HasAnimForFacing(AnimationTypes t, Facing f)
    {
        AnimationEntry ae = GetAnimationEntry(t, f);
        // A mirrored entry holds the mirror facing's name, so this checks that clip rather than
        // the facing's own.
        return animator.HasAnimation(ae.name);
    }

    public bool HasAttackAnimForFacing(Facing f)
    {
        return HasAnimForFacing(AnimationTypes.attack, f);
    }

    public bool HasWalkAnimForFacing(Facing f)
    {
        return HasAnimForFacing(AnimationTypes.walk, f);
    }

    public bool HasIdleAnimForFacing(Facing f)
    {
        return HasAnimForFacing(AnimationTypes.idle, f);
    }

    private AnimationEntry GetAnimationEntry(AnimationTypes type, Facing facing)
    {
        // find the map for this unit
        Dictionary<AnimationTypes, Dictionary<Facing, AnimationEntry>> unitAnimations = null;
        // Each missing level of the map is created and stored before descending, so later lookups
        // for the same key hit the cache.
        if(!sAnimationNames.TryGetValue(unitId, out unitAnimations))
        {
            unitAnimations = new Dictionary<AnimationTypes, Dictionary<Facing, AnimationEntry>>(sAnimationTypeComparer);
            sAnimationNames.Add(unitId, unitAnimations);
        }

        // find the animation type map within their unit's map
        Dictionary<Facing, AnimationEntry> animTypeMap = null;
        if(!unitAnimations.TryGetValue(type, out animTypeMap))
        {
            animTypeMap = new Dictionary<Facing, AnimationEntry>(sFacingTypeComparer);
            unitAnimations.Add(type, animTypeMap);
        }

        // find the specific animation we should be playing
        AnimationEntry animEntry = null;
        if(!animTypeMap.TryGetValue(facing, out animEntry))
        {
            bool mirrored   = false;
            String unitAnimName = type.ToString();

            // Death clips are named by type alone; every other type gets a facing suffix, for
            // example walk plus the facing's string form.
            if(type != AnimationTypes.death)
            {
                unitAnimName = String.Format("{0}_{1}", unitAnimName, DirectionUtils.FacingToString(facing));
            }

            // With no clip for this facing, the entry reuses the mirror facing's name and is
            // marked mirrored so it is drawn flipped.
            if(!animator.HasAnimation(unitAnimName))
            {
                mirrored = true;

                // get the mirrorFacing and ensure we have an animation in our map for that
                AnimationEntry mirrorAnimEntry  = null;
                Facing mirrorFacing          = GetMirrorFacing(facing);
                if(!animTypeMap.TryGetValue(mirrorFacing, out mirrorAnimEntry))
                {
                    // The mirror entry is cached as unmirrored under its own facing without
                    // checking that the animator has that clip.
                    mirrorAnimEntry = new AnimationEntry(String.Format("{0}_{1}", type, DirectionUtils.FacingToString(mirrorFacing)), false);
                    animTypeMap.Add(mirrorFacing, mirrorAnimEntry);
                }

                unitAnimName = mirrorAnimEntry.name;
            }

            animEntry = new AnimationEntry(unitAnimName, mirrored);
            animTypeMap.Add(facing, animEntry);
        }

        return animEntry;
    }

    private class AnimationEntry
    {
        public readonly String  name;
        public readonly bool    mirrored;

        public AnimationEntry(String n, bool m)
        {
            name = n;
            mirrored = m;
        }
    }

    #region comparers

    private class AnimationTypeEqualsComparer : IEqualityComparer<AnimationTypes>
    {
        public Boolean Equals(AnimationTypes a, AnimationTypes b)
        {
            return a == b;
        }

        public int GetHashCode(AnimationTypes a)
        {
            // Both comparers compare enum values with == and hash by their integer value.
            return (int)a;
        }
    }

    private class FacingEqualsComparer : IEqualityComparer<Facing>
    {
        public Boolean Equals(Facing a, Facing b)
        {
            return a == b;
        }

        public int GetHashCode(Facing a)
        {
            return (int)a;
        }
    }

    #endregion

}
