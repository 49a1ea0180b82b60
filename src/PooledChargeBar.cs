/*
 * Shows a building's charge as a pooled bar above it. A charge change fetches a bar from the
 * ObjectManager pool if none is showing, and sets its fill to charge divided by maximum charge. It
 * then sets a deadline that Update uses to hand the bar back once the bar's own fade has finished.
 * Death hands the bar back at once. Objects without a Building component never display a bar,
 * because SetPercentage returns early for them.
 */
using GarleVel.Battle;
using UnityEngine;

[RequireComponent(typeof(TileItem))]
public class PooledChargeBar : ELNERO_MonoBehaviour, ICombatEntityListener
{
    const string PrefabName = "HealthBarPooled";
    
    private ICombatEntity entity;
    private PooledHealthBarPrefab bar;
    private Building building;
    
    [HideInInspector]
    public Vector3 ChargeBarPosition = new Vector3(0, 0.2f, 0);
    /// <summary>
    /// A value of -1 means no bar has been scheduled yet; Update only acts once this has been set
    /// to a positive time.
    /// </summary>
    private float cleanupTime = -1;
    
    void Start() {
        building = GetComponent<Building>();
		
        if (building != null) {
            entity = building;
            // Lifts the bar by the sprite's half-height times its scale. For example, extents.y
            // 0.5 and scale.y 2 give y = 0.2 + 1.0 = 1.2.
            ChargeBarPosition.y += building.MySprite.GetBounds().extents.y * building.MySprite.GetScale().y;
        }
        
        entity.RegisterListener(this);
    }

    void OnDestroy() {
        if (entity != null) {
            entity.UnregisterListener(this);
        }
    }

    public void SetPercentage() {
        if (building == null)
        {
            return;
        }
        
        // Reuses the bar already on screen, so repeated charge changes inside the visible window
        // update one bar rather than taking more from the pool.
        if (bar == null) {
            GameObject o = Singleton<ObjectManager>.Instance.GetObject(PrefabName);
            o.transform.parent = transform;
            o.transform.LocalPRSReset();
            o.transform.localPosition = ChargeBarPosition;
            bar = o.GetComponent<PooledHealthBarPrefab>();
            bar.DisplayBarType = PooledHealthBarPrefab.BarType.BuildingCharge;
        }
		
        // The cast to float avoids integer division. For example, charge 3 with a maximum of 4
        // gives 0.75 instead of 0.
        bar.SetPercentage((float)building.Data.charge / building.Data.template.GetMaximumCharge(building.Data.level));
        // The deadline is now + 1.0 + 1.5 = 2.5 seconds, which is when the prefab's fade ends.
        // Each new charge change pushes the deadline back.
        cleanupTime = Time.time + PooledHealthBarPrefab.TweenDuration + PooledHealthBarPrefab.TweenStartDelay;
    }
    void Update() {
        // Clearing the field makes the next SetPercentage fetch a fresh bar from the pool.
        if (bar != null && Time.time > cleanupTime && cleanupTime > 0) {
            Singleton<ObjectManager>.Instance.ReturnObject(bar.gameObject);
            bar = null;
        }
    }
    public void ChangeCharge(ICombatEntity entity, int charge) {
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
    /// Returns the bar at once instead of waiting for the cleanup deadline.
    /// </summary>
    public void OnDeath(ICombatEntity entity) {
        if (bar != null && bar.gameObject != null) {
            Singleton<ObjectManager>.Instance.ReturnObject(bar.gameObject);
            bar = null;
        }
    }

    public void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor) { 
    }

    public void OnHeal(ICombatEntity entity, int healAmout) {
    }

    public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect)
    {
    }

    public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect) 
    {
    }
}
