/*
 * A reversible stat or visual modifier, attached as a component to a unit or building. Each
 * application adds one component holding a type and an amount, applies it to the entity's combat
 * stats or sprites, and notifies the entity. Revert undoes it by applying the reciprocal or
 * default value, then destroys the component. Several effects of one type stack unless the type is
 * in CantStack, and RevertAfterTime lets Update revert the effect automatically. Shields attach a
 * listener to the entity's hit events.
 */
using GarleVel.Battle;
using UnityEngine;

[RequireComponent(typeof(ICombatEntity))]
public class TemporaryEffect : ELNERO_MonoBehaviour {
	public enum EffectType {
		MovementSpeed,
		AttackRate,
		Damage,
		Shield,
		ColourTint,
		Size,
		HP,
	}
	
	private const float MinEffectThreshold = 0.01f;

	private ICombatEntity _entity;
	/// <summary>
	/// The entity is looked up lazily, first as a Unit component, then as a Building;
	/// ApplyTemporaryEffect sets _entity directly. It stays null if neither component exists.
	/// </summary>
	private ICombatEntity entity {
		get {
			if (_entity == null) {
				var unit = GetComponent<Unit>();
				if (unit) _entity = unit;
				else {
					var building = GetComponent<Building>();
					if (building) _entity = building;
				}
			}
			return _entity;
		}
	}
	private Unit unit { get { return entity as Unit; } }
	private Building building { get { return entity as Building; } }
	private ShieldTracker shieldTracker;

	private EffectType _type;
	/// <summary>
	/// This holds a float for most types and a Color for ColourTint; the casts in Apply depend on
	/// that.
	/// </summary>
	private object _amount = 0.0f;
	
	/// <summary>
	/// Only ColourTint is listed, so a new tint replaces the previous one while other types stack.
	/// </summary>
	private static EffectType[] CantStack = new EffectType[] {
		EffectType.ColourTint,
	};

	public static bool CanStack(EffectType type) {
		for (int i = 0; i < CantStack.Length; ++i) {
			if (CantStack[i] == type) {
				return false;
			}
		}
		return true;
	}
	
	public EffectType Type {
		get { return _type; }
	}

	public object Amount {
		get { return _amount; }
	}
	
	public int ShieldAmount
	{
		get { 
			// shieldTracker exists only after a Shield effect has been applied.
			if (shieldTracker == null) {
				Debug.LogWarning("Not a shield");
				return 0;
			}
			return shieldTracker.ShieldAmount; 
		}
	}
	
	/// <summary>
	/// For non-tint types only the red channel is used as the amount.
	/// </summary>
	public static TemporaryEffect ApplyTemporaryEffect(ICombatEntity target, EffectType effectType, Color color) {
		if (effectType == EffectType.ColourTint) {
			return ApplyTemporaryEffect(target, effectType, (object) color);
		} else {
			return ApplyTemporaryEffect(target, effectType, color.r);
		}
	}
	
	public static TemporaryEffect ApplyTemporaryEffect(ICombatEntity target, EffectType effectType, float amount) {
		if (effectType == EffectType.ColourTint) {
			// Every channel, including alpha, is scaled: 0.5 gives (0.5, 0.5, 0.5, 0.5).
			return ApplyTemporaryEffect(target , effectType, Color.white * amount);
		}
		
		if (amount == 0.0f) {
			// Special case for when amount is 0.0; setting to -1 works the same way.
			amount = -1.0f;
		}
		// A negative amount is matched against existing effects of the same type that store a
		// negative amount. Each match is flipped to positive, and the new effect is applied with
		// the positive value but stored negative. With no match, the negative value is applied as
		// is.
		bool revert = false;
		if (amount < 0) {
			var effects = target.GetGameObject().GetComponents<TemporaryEffect>();
			for (int i = 0; i < effects.Length; i++) {
				var effect = effects[i];
				if (effect._type == effectType && (float)effect._amount < 0.0f) {
					effect._amount = -(float)effect._amount;
					revert = true;
				}
			}
		}
		
		if (revert) amount = -amount;
		var te = ApplyTemporaryEffect(target, effectType, (object) amount);
		if (revert) te._amount = -(float)te._amount;
		return te;
	}

	private static TemporaryEffect ApplyTemporaryEffect(ICombatEntity target, EffectType effectType, object amt) {
		// Only the first existing effect of the type is reverted before the new one is added.
		if (!CanStack(effectType)) {
			var effect = GetEffect(target, effectType);
			if (effect != null) {
				effect.Revert();
			}
		}
		
		TemporaryEffect te = target.GetGameObject().AddComponent<TemporaryEffect>();
		// _entity is set directly, so the lazy lookup is skipped.
		te._entity = target;

		te._type = effectType;
		te._amount = amt;

		te.Apply();

		return te;
	}

	public static void RemoveAllEffects(ICombatEntity target) {
		// Each Revert destroys its component; the array is fetched once, before the loop.
		var effects = target.GetGameObject().GetComponents<TemporaryEffect>();
			for (int i = 0; i < effects.Length; i++) {
			var effect = effects[i];
			effect.Revert();
		}
	}
	  
	public static bool HasEffect(ICombatEntity entity, EffectType effectType) {
		return GetEffect(entity, effectType) != null;
	}

	/// <summary>
	/// Returns the first component of the given type, or null.
	/// </summary>
	public static TemporaryEffect GetEffect(ICombatEntity entity, EffectType effectType) {
		var effects = entity.GetGameObject().GetComponents<TemporaryEffect>();
		for (int i = 0; i < effects.Length; i++) {
			if (effects[i].Type == effectType) {
				return effects[i];
			}
		}
		return null;
	}

	public void Apply() {
		Apply(false);
	}

	private void Apply(bool reverting) {
		GameData.CombatStats info = entity.GetCombatStats();
		Unit unit = this.unit;
		Building building = this.building;

		switch (_type) {
		case EffectType.MovementSpeed: {
			info.speed *= (float)_amount;
			break;
		}
		case EffectType.AttackRate: {
			info.attackRate *= (float)_amount;
			break;
		}
		case EffectType.Damage: {
			// Damage is truncated to int: 15 scaled by 0.5 becomes 7.
			info.damage = (int)((float) _amount * info.damage);
			break;
		}
		case EffectType.Shield: {
			shieldTracker = new ShieldTracker(this);
			entity.RegisterListener(shieldTracker);
			// Convert.ToInt32 rounds the stored amount to the nearest integer.
			shieldTracker.ShieldAmount = System.Convert.ToInt32(_amount);
			break;
		}
		case EffectType.ColourTint: {
			if (unit != null) {
				var sprite = unit.MySprite;
				sprite.color = (Color)_amount;
			} else if (building != null) {
				var sprite = building.MySprite;
				// For buildings, every tk2dBaseSprite under the building's sprite is tinted.
				var subsprites = sprite.GetComponentsInChildren<tk2dBaseSprite>();
				foreach (var subsprite in subsprites) {
					subsprite.color = (Color)_amount;
				}
			}
			break;
		}
		case EffectType.Size: {
			if (unit != null) {
				var sprite = unit.MySprite;
				// Scale is tweened linearly with a duration of 1 rather than set at once.
				TweenScale(sprite, sprite.Scale * (float)_amount);
			} else if (building != null) {
				var sprite = building.MySprite;
				TweenScale(sprite, sprite.Scale * (float)_amount);
			}
			break;
		}
		case EffectType.HP: {
			// Dead entities are left unchanged.
			if (!entity.IsAlive()) break;
			info.maxHitPoints = (int)(info.maxHitPoints * (float)_amount);
			// damageTaken is capped one below the new maximum: max 100 scaled by 0.5 gives 50, and
			// 60 taken becomes 49.
			if (building != null && building.Data.damageTaken >= info.maxHitPoints) {
				building.Data.damageTaken = info.maxHitPoints - 1;
			}
			if (unit != null && unit.Data.damageTaken >= info.maxHitPoints) {
				unit.Data.damageTaken = info.maxHitPoints - 1;
			}
			break;
		}
		}
		
		// Revert passes true, so only its own reversal notice is sent.
		if (!reverting)
			entity.TemporaryEffectApplied(this);
		
	}
	
	private void TweenScale(System.Object obj, Vector3 endValue) {
		var config = new GoTweenConfig().vector3Prop("Scale", endValue).setEaseType(GoEaseType.Linear);
		var tween = new GoTween(obj, 1, config);
		Go.addTween(tween);
	}

	public void Revert() {
		entity.TemporaryEffectReverted(this);

		switch (_type) {
		case EffectType.MovementSpeed:
		case EffectType.AttackRate:
		case EffectType.Damage:
		case EffectType.Size:
		case EffectType.HP: {
			float amount = (float) _amount;
			// The reciprocal is applied, so 0.5 is undone with 2. The stored amount is then
			// restored, so Type and Amount still read the original values.
			_amount = 1.0f / amount;
			Apply(true);
			_amount = amount;
			break;
		}
		case EffectType.Shield: {
			entity.UnregisterListener(shieldTracker);
			break;
		}
		case EffectType.ColourTint: {
			var color = (Color) _amount;
			// The tint is undone by applying white.
			_amount = Color.white;
			Apply(true);
			_amount = color;
			break;
		}
		}

		Destroy(this);
	}

	/// <summary>
	/// Returns false for non-units, for a speed effect at or below 0.01, and for an attack-rate
	/// effect above 100 or below 0.01.
	/// </summary>
	private static bool AllowedAsLeadUnit(ICombatEntity entity) {
		if (!(entity is Unit)) {
			return false;
		}

		Unit unit = entity as Unit;
		TemporaryEffect[] curEffects = unit.GetComponents<TemporaryEffect>();
		for (int i = 0; i < curEffects.Length; i++) {
			if (curEffects[i]._type == EffectType.MovementSpeed && (float)curEffects[i]._amount <= MinEffectThreshold) {
				return false;
			} else if (curEffects[i]._type == EffectType.AttackRate) {
				if ( (float)curEffects[i]._amount > 100 || (float)curEffects[i]._amount < MinEffectThreshold) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// -1 means no timed revert; Update checks this value every frame.
	/// </summary>
	float endTime = -1;
	public void RevertAfterTime(float delay) {
		endTime = Time.time + delay;
	}

	void Update() {
		if (endTime > 0 && Time.time >= endTime) {
			Revert();
		}
	}

	public override string ToString() {
		return string.Format("[TemporaryEffect: Type={0}, Amount={1}]", Type, Amount);
	}

	private class ShieldTracker : ICombatEntityListener {
		private TemporaryEffect owner;

		public int ShieldAmount;

		public ShieldTracker(TemporaryEffect te) {
			this.owner = te;
		}

		#region ICombatEntityListener implementation

		public void OnHit (ICombatEntity entity, int damage, ICombatEntity aggressor)
		{
			int hpGained = 0;
			Unit unit = entity as Unit;
			if(unit != null) {
				// This uses the entity's accumulated damageTaken, not the damage argument.
				// Example: shield 30 with 20 taken heals 20 and leaves 10. A later hit with 15
				// taken heals 10 and leaves -5, which reverts the shield.
				hpGained = Mathf.Min(ShieldAmount, unit.Data.damageTaken);
				ShieldAmount -= unit.Data.damageTaken;
			}
			Building building = entity as Building;
			if(building != null) {
				hpGained = Mathf.Min(ShieldAmount, building.Data.damageTaken);
				ShieldAmount -= building.Data.damageTaken;
			}

            // The shield still counts down in replay; only the heal is skipped.
            if (GameManager.Instance.CurrentState != GameData.GameStates.tilemap_replay_video)
            {
                entity.Heal(hpGained, true);
            }

			if (ShieldAmount <= 0) {
				owner.Revert();
			}
		}

		/// <summary>
		/// The remaining listener callbacks do nothing.
		/// </summary>
		public void OnAttackStarted (ICombatEntity attacker, ICombatEntity target)
		{
		}

		public void OnDeployed (ICombatEntity entity)
		{
		}

		public void OnHeal (ICombatEntity entity, int healAmout)
		{
		}

		public void OnDeath (ICombatEntity entity)
		{
		}

		public void OnOrderReceived (ICombatEntity entity, Order order)
		{
		}

		public void OnPlanningComplete (ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions)
		{
		}

		public void OnTargetDestroyed (ICombatEntity fromEntity, ICombatEntity destroyedEntity)
		{
		}

		public void ChangeCharge (ICombatEntity entity, int charge)
		{
		}

		public void OnTemporaryEffectApplied (ICombatEntity entity, TemporaryEffect effect)
		{
		}

		public void OnTemporaryEffectReverted (ICombatEntity entity, TemporaryEffect effect)
		{
		}

		#endregion
	}
}
