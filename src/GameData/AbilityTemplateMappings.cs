using System.Collections.Generic;
using UnityEngine;

namespace GameData {
    /// <summary>
    /// Holds a dictionary mapping the units ability id to a simple abstracted Ability.AbilityType (a fairly high level type).
    /// Could be extended such that each ability maps directly to a ability type id for additional higher details
    /// </summary>
    public static class AbilityTemplateMappings {
        private static readonly Dictionary<string, Ability.AbilityType> abilityIdToType = new Dictionary<string, Ability.AbilityType> {
            { "runecaster_shield", Ability.AbilityType.Shield },
            { "yeti_smash", Ability.AbilityType.Damage },
            { "wizard_shield", Ability.AbilityType.Shield },
            { "priest_heal", Ability.AbilityType.Heal },
            { "golem_strike", Ability.AbilityType.Damage },
            { "shaman_heal", Ability.AbilityType.Heal },
            { "tree_slam", Ability.AbilityType.Damage },
            { "hulk_smash", Ability.AbilityType.Damage },
            { "phoenix_defense", Ability.AbilityType.PhoenixTotemDefense},
            { "phoenix_offense", Ability.AbilityType.PhoenixTotemOffense},
            { "runic_defense", Ability.AbilityType.RunicColumnDefense},
            { "runic_offense", Ability.AbilityType.RunicColumnOffense},
            { "generator_defense", Ability.AbilityType.LightningGeneratorDefense},
            { "generator_offense", Ability.AbilityType.LightningGeneratorOffense}
        };

        /// <summary>
        /// A null id throws from TryGetValue rather than returning Undefined.
        /// </summary>
        public static Ability.AbilityType GetAbilityType(string id) {
            Ability.AbilityType type;
            if( !abilityIdToType.TryGetValue(id, out type) ) {
                type = Ability.AbilityType.Undefined;
                
                // Should never happen
                Debug.LogError("Ability type not mapped for " + id);
            }
            return type;
        }
    }
}
