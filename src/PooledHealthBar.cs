/*
 * Shows a building's or unit's health as a pooled bar above it. Hits and heals refresh the bar,
 * which is filled to one minus the damage taken over maximum hit points. The bar's colour type is
 * chosen when the bar is taken from the pool, based on whether the entity is a building or a unit
 * and on the unit's team. As with the charge bar, Update hands the bar back to the pool after its
 * fade, and death hands it back immediately.
 */
using GarleVel.Battle;
using UnityEngine;

[RequireComponent(typeof(TileItem))]
public class PooledHealthBar : ELNERO_MonoBehaviour, ICombatEntityListener
{
    const string PrefabName = "HealthBarPooled";
    
    private ICombatEntity entity;
    private PooledHealthBarPrefab bar;
    private Building building;
	private Unit unit;
    [HideInInspector]
    public Vector3 HealthBarPosition = Vector3.zero;
    private float cleanupTime = -1;
    
    void Start() {
        building = GetComponent<Building>();
		unit = GetComponent<Unit>();
		
        // The building is checked first, so an object with both a Building and a Unit is treated
        // as a building.
        if (building != null) {
            entity = building;
            HealthBarPosition.y += building.MySprite.GetBounds().extents.y * building.MySprite.GetScale().y;
        } else if (unit != null) {
            entity = unit;
            HealthBarPosition.y += unit.MySprite.GetBounds().extents.y * unit.MySprite.GetScale().y;
        }
        
        entity.RegisterListener(this);
    }

    void OnDestroy() {
        if (entity != null) {
            entity.UnregisterListener(this);
        }
    }

    public void SetPercentage()
    {
		// This stays 0 for entities that are neither a Unit nor a Building, which gives a full
		// bar.
		int damageTaken = 0;
		if (entity is Unit) {
			damageTaken = (entity as Unit).Data.damageTaken;
		} else if (entity is Building) {
			damageTaken = (entity as Building).Data.damageTaken; 
		}
		
        if (bar == null) {
            GameObject o = Singleton<ObjectManager>.Instance.GetObject(PrefabName);
            o.transform.parent = transform;
            o.transform.LocalPRSReset();
            o.transform.localPosition = HealthBarPosition;
            bar = o.GetComponent<PooledHealthBarPrefab>();
            
            // The type is set only when a bar is fetched. A unit on neither the Player nor the
            // Enemy team keeps whatever DisplayBarType the pooled bar already had.
            if (building != null) {
                bar.DisplayBarType = PooledHealthBarPrefab.BarType.Building;
            } else if (unit != null) {
                if (unit.GetTeam() == GameData.Team.Player) {
                    bar.DisplayBarType = PooledHealthBarPrefab.BarType.PlayerUnit;
                } else if (unit.GetTeam() == GameData.Team.Enemy) {
                    bar.DisplayBarType = PooledHealthBarPrefab.BarType.EnemyUnit;
                }
            }
        }
		// For example, damageTaken 30 with maxHitPoints 120 gives 1 - 0.25 = 0.75. Results outside
		// 0..1 are clamped by the prefab.
		bar.SetPercentage(1 - (float)damageTaken / entity.GetCombatStats().maxHitPoints);
        // The deadline lands when the prefab's delayed fade finishes, 2.5 seconds from now. Each
        // hit or heal extends it.
        cleanupTime = Time.time + PooledHealthBarPrefab.TweenDuration + PooledHealthBarPrefab.TweenStartDelay;
    }

    void Update() {
        if (bar != null && Time.time > cleanupTime && cleanupTime > 0) {
            Singleton<ObjectManager>.Instance.ReturnObject(bar.gameObject);
            bar = null;
        }
    }
	
    /// <summary>
    /// Both hits and heals recompute the bar from the entity's current damage taken rather than
    /// from the amount passed in.
    /// </summary>
    public void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor) {
        SetPercentage();
    }

    public void OnHeal(ICombatEntity entity, int healAmout) {
        SetPercentage();
    }

    public void OnOrderReceived(ICombatEntity entity, Order order) {
    }

    public void OnPlanningComplete(ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions) { 
    }

    public void OnTargetDestroyed(ICombatEntity fromEntity, ICombatEntity destroyedEntity) { 
    }

    public void OnAttackStarted(ICombatEntity attacker, ICombatEntity target) {
    }

    public void OnDeployed(ICombatEntity entity){
    }
	
    /// <summary>
    /// Hands the bar back right away rather than waiting for the cleanup time.
    /// </summary>
    public void OnDeath(ICombatEntity entity) {
        if (bar != null) {
            Singleton<ObjectManager>.Instance.ReturnObject(bar.gameObject);
            bar = null;
        }
    }

    public void ChangeCharge(ICombatEntity entity, int charge) { 
    }
	
    public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect) {
    }

    public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect) {
    }
}
