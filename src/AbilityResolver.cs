using UnityEngine;
using System.Collections.Generic;
using GameData;
using GarleVel.Battle;


// This slightly crazy class uses the strategy pattern to resolve abilities (eg. heal, damage, magic shields) for different unit (and player?)
// characters throughout the codebase

// See example implementations at AbilityDamageResolver, AbilityHealResolver
public abstract class AbilityResolver
{
    public abstract bool usesAttackAnim();

    public abstract bool canUse(ICombatEntity source, Ability ability, out ICombatEntity target);

    protected abstract void resolve(ICombatEntity source, Ability ability, ICombatEntity target, GameObject effect);

    // Hooking them up with an existing game event enumeration from Ability.cs feels a bit redundant. Probably more refactoring has to be done here

    private static Dictionary<Ability.AbilityType, AbilityResolver> resolvers = new Dictionary<Ability.AbilityType, AbilityResolver>()
    {
        { Ability.AbilityType.Damage, new AbilityDamageResolver() }, 
        { Ability.AbilityType.Heal, new AbilityHealResolver() }, 
        { Ability.AbilityType.Shield, new AbilityShieldResolver() },
        { Ability.AbilityType.LightningGeneratorOffense, new AbilityLGOffensiveResolver() },
		{ Ability.AbilityType.RunicColumnOffense, new AbilityRCOffensiveResolver() } // Frost Spike
    };

    public static bool UseAttackAnimation(Ability ability)
    {
        // Default to using the attack animation vs. another animation if the ability type isn't handled
        AbilityResolver resolver = GetResolver(ability.Type);
        // When no resolver is found, the attack animation is used.
        return (resolver == null || resolver.usesAttackAnim());
    }

    public static bool CanUse(ICombatEntity source, Ability ability, out ICombatEntity target)
    {
        AbilityResolver resolver = GetResolver(ability.Type);

        if (resolver != null)
        {
            return resolver.canUse(source, ability, out target);
        }
        
        target = null;
        return false;
    }

    public static void Resolve(ICombatEntity source, Ability ability, ICombatEntity target, GameObject effect)
    {
        AbilityResolver resolver = GetResolver(ability.Type);

        if (resolver != null)
        {
            resolver.resolve(source, ability, target, effect);
        }
    }

    private static AbilityResolver GetResolver(Ability.AbilityType type)
    {
        AbilityResolver resolver;
        if (resolvers.TryGetValue(type, out resolver))
        {
            return resolver;
        } 
        else
        {
            Debug.LogError("No resolver for " + type + " found in resolver list. Please implement a resolver and/or add that resolver to the list in AbilityResolver.cs");
        }

        return null;
    }
}
