/*
 * Base combat-event listener that keeps a battle star count and raises BattleStarAwarded when that
 * count changes. Every combat callback and Initialize here does nothing. Subclasses override the
 * events they care about and update the count through the protected setter.
 */
using System;
using GarleVel.Battle;
using UnityEngine;

public class WinConditions : ICombatEntityListener
{
    private int _battleStarCount;

    public event Action<object, int> BattleStarAwarded;

    public WinConditions() {}

    public virtual void Initialize()
    {
    }

	public int BattleStarCount
	{
		get { return _battleStarCount; }
		// Assigning the current value again raises nothing. The event fires only on a real change
		// and passes the new count, so going from 2 to 3 fires with 3.
		protected set
        {
            if (value != _battleStarCount)
            {
                _battleStarCount = value;
                if (BattleStarAwarded != null) BattleStarAwarded(this, _battleStarCount);
            }
        }
	}

	public virtual void OnAttackStarted(ICombatEntity attacker, ICombatEntity target) {}
	public virtual void OnDeployed(ICombatEntity entity) {}
	public virtual void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor) {}
	public virtual void OnHeal(ICombatEntity entity, int healAmout) {}
	public virtual void OnDeath(ICombatEntity entity) {}
	public virtual void OnOrderReceived(ICombatEntity entity, Order order) {}
	public virtual void OnPlanningComplete(ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions) {}
	public virtual void OnTargetDestroyed(ICombatEntity fromEntity, ICombatEntity destroyedEntity) {}
	public virtual void ChangeCharge(ICombatEntity entity, int charge) {}
	public virtual void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect) {}
	public virtual void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect) {}
}
