/*
 * Lets a unit use one ready non-damage ability. Think picks the ability and its target once; Act
 * triggers the cooldown and then either plays the attack animation, applying the ability on the
 * "hit" trigger, or applies it at once. cleanup resets every field and clears IsInUse, which is
 * what makes IsComplete report true. The action therefore finishes when its animation completes,
 * when it fires without animation, when nothing is usable, or when cancelled.
 */
using UnityEngine;
using GarleVel.Battle;

public class SpecialAbilityAction : BattleAction
{
    public Unit unit;
    protected UnitAnimator animator;

    private bool isListening;
    /// <summary>
    /// Keeps repeated Act calls from firing the ability again until cleanup resets it.
    /// </summary>
    private bool hastriggered;

    public SpecialAbilityAction(IActionManager m) : base(m) { }

    public Ability ability { get; protected set; }
    public ICombatEntity target { get; protected set; }

    /// <summary>
    /// Selection only happens while ability is null; after that Think keeps returning true until
    /// cleanup clears it.
    /// </summary>
    public override bool Think()
    {
        if(ability == null)
        {
            animator = unit.GetComponentInChildren<UnitAnimator>();

            ELNERO_List<Ability> abilitiesByCooldown = new ELNERO_List<Ability>();
            for(int i = 0; i < unit.Abilities.Length; ++i)
            {
                if(unit.Abilities[i].Type != Ability.AbilityType.Damage 
                   && unit.Abilities[i].IsReady())
                {
                    abilitiesByCooldown.Add(unit.Abilities[i]);
                }
            }

            // Usable abilities are sorted with Ability.CooldownSort and scanned from the end, so
            // the last one in sorted order is tried first; CanUse supplies the target.
            abilitiesByCooldown.Sort(Ability.CooldownSort);

            for(int i = abilitiesByCooldown.Count - 1; i >= 0; --i)
            {
                ICombatEntity destination;

                if(abilitiesByCooldown[i].CanUse(unit, out destination))
                {
                    target = destination;
                    ability = abilitiesByCooldown[i];
                    return true;
                }
            }

            // No ready ability can be used now, so the action is reset and immediately reads as
            // complete.
            cleanup();
            return false;
        }

        return true;
    }

    public override void Act()
    {
        if(ability == null) { return; }

        if(hastriggered) { return; }

        animator = unit.GetComponentInChildren<UnitAnimator>();
        hastriggered = true;

        // The cooldown starts before any animation plays, so the ability is no longer ready for
        // later checks during the swing.
        ability.TriggerCooldown();

        if(ability.UsesAttackAnimation())
        {
            if(target != null)
            {
                TileItem atar = target as TileItem;
                GarleVel.Utils.Facing dir = TileMap.Instance.GetDirection8Ways(unit.GetTileMapBaseLoc(), target.GetTileMapBaseLoc()
                                                                      - new Vector2(atar.TileSizeX / 2.0f, atar.TileSizeY / 2.0f));
                if(dir == GarleVel.Utils.Facing.NORTH || dir == GarleVel.Utils.Facing.SOUTH)
                {
                    if(animator.HasAttackAnimForFacing(dir))
                    {   
                        animator.Facing = TileMap.Instance.GetDirection(unit.GetTileMapBaseLoc(), target.GetTileMapBaseLoc()
                                                                        - new Vector2(atar.TileSizeX / 2.0f, atar.TileSizeY / 2.0f));
                        animator.Facing = dir;
                    }
                    else
                    {
                        animator.Facing = TileMap.Instance.GetDirection(unit.GetTileMapBaseLoc(), target.GetTileMapBaseLoc()
                                                                        - new Vector2(atar.TileSizeX / 2.0f, atar.TileSizeY / 2.0f));
                    }
                }
                else
                {
                    animator.Facing = TileMap.Instance.GetDirection(unit.GetTileMapBaseLoc(), target.GetTileMapBaseLoc()
                                                                    - new Vector2(atar.TileSizeX / 2.0f, atar.TileSizeY / 2.0f));
                }
            }
            
            //play the animation
            animator.listenForTrigger(OnAttackHit);
            // OnAttackHit applies the ability on each "hit" event, and AnimComplete finishes the
            // action when the animation ends.
            animator.addCallback(AnimComplete);
            animator.PlayAttack();
            isListening = true;
        }
        else
        {
            // Without an attack animation the ability fires at once and the action completes in
            // the same Act.
            FireAbility();
            cleanup();
        }
    }

    private void OnAttackHit(string animName, string eventInfo, int eventInt, float eventFloat)
    {
        if(eventInfo == "hit" && unit.IsAlive())
        {
            unit.UseAbility(ability, target);
        }
    }

    private void FireAbility()
    {
        unit.UseAbility(ability, target);
    }

    private void AnimComplete(string animname)
    {
        cleanup();
    }

    /// <summary>
    /// Hooks are removed only when they were added, then every field is reset; clearing IsInUse is
    /// what ends the action.
    /// </summary>
    private void cleanup()
    {
        if(isListening)
        {
            animator.removeCallback(AnimComplete);
            animator.stopListeningForTrigger(OnAttackHit);
        }

        hastriggered = false;
        isListening = false;
        IsInUse = false;
        target = null;
        ability = null;
        animator = null;
    }

    public override bool IsComplete()
    {
        // Completion is read from IsInUse, which only cleanup clears here.
        return IsInUse == false;
    }

    public override void Cancel()
    {
        cleanup();
    }
}
