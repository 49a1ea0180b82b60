/*
 * Callbacks for an observer registered through RegisterListener on a combat entity. Each method
 * receives the entity concerned, plus the attacker, aggressor, order, planned actions or effect
 * where relevant.
 */
using UnityEngine;

using GarleVel.Battle;

namespace GarleVel.Battle
{
    public interface ICombatEntityListener
    {
        void OnAttackStarted(ICombatEntity attacker, ICombatEntity target);
        void OnDeployed(ICombatEntity entity);
        void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor);
        void OnHeal(ICombatEntity entity, int healAmout);
        void OnDeath(ICombatEntity entity);
        void OnOrderReceived(ICombatEntity entity, Order order);
        /// <summary>
        /// Pairs the order that was received with the battle actions planned for it.
        /// </summary>
        void OnPlanningComplete(ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions);
        void OnTargetDestroyed(ICombatEntity fromEntity, ICombatEntity destroyedEntity);

        void ChangeCharge(ICombatEntity entity, int charge);

        void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect);
        void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect);
    }
}
