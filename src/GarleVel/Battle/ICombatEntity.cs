/*
 * Contract for anything that fights. Health changes through Hit and Heal. It also covers team
 * membership, tile position and range checks, tags and stats, orders and targeting rules, warband
 * membership and temporary effects. Observers are added and removed with RegisterListener and
 * UnregisterListener.
 */
using UnityEngine;

using GarleVel.Battle;

namespace GarleVel.Battle
{
    public interface ICombatEntity
    {
        bool IsAlive();
        /// <summary>
        /// The aggressor is optional and defaults to null when the caller does not give one.
        /// </summary>
        void Hit(int damage, ICombatEntity aggressor = null);
        void Heal(int healAmount, bool allowRevive = false);
        void TargetDestroyed(ICombatEntity destroyedEntity);
        GameData.Team GetTeam();
        void SetTeam(GameData.Team team);

        GameObject GetGameObject();
        bool IsInCombatRange(Target target, int fromTileX = -1, int fromTileY = -1);
        Vector2 GetTileMapBaseLoc();
        string GetName();
        bool HasTag(string tag);
        GameData.CombatStats GetCombatStats();

        void RegisterListener(ICombatEntityListener listener);
        void UnregisterListener(ICombatEntityListener listener);

        void AddOrder(Order order);
        GameData.TargetingRules GetTargetingRules();

        int getSightRadius();

        ELNERO_List<Warband> GetWarbands();
        void AddWarband(Warband warband);
        void RemoveWarband(Warband warband);

        bool IsRecentAggressor(ICombatEntity entity);
        void AttackStarted(ICombatEntity target);

        void TemporaryEffectApplied(TemporaryEffect effect);
        void TemporaryEffectReverted(TemporaryEffect effect);
    }
}
