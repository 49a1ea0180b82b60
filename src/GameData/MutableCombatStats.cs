/*
 * Layers modifiers over a base set of combat stats. Modifiers are grouped by stat type, and after
 * each change updateStats recomputes the inherited fields from the unchanged base. The overridden
 * getters serve those recomputed fields, or read the base directly for stats that modifiers never
 * touch. The batch methods skip recalculation per item and recompute once at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;



using LitJson;
using GarleVel.Utils;

namespace GameData
{
	public class MutableCombatStats : CombatStats
	{
		/// <summary>
		/// Never modified here; every derived value is recomputed from it, so removing all
		/// modifiers restores the base values.
		/// </summary>
		CombatStats baseStats;
		private Dictionary<StatType, ELNERO_List<StatModifier>> modifiers = new Dictionary<StatType, ELNERO_List<StatModifier>>();

		public MutableCombatStats(CombatStats initStats)
		{
			baseStats = initStats;
			updateStats();
		}

		/// <summary>
		/// Attack type, target elevation, damage bonuses and elevation come straight from the base,
		/// so no modifier changes them.
		/// </summary>
		public override AttackType attackType
		{
			get
			{
				return baseStats.attackType;
			}
		}

		public override int range
		{
			get
			{
				return _range;
			}
		}

		public override float minRange
		{
			get
			{
				return _minRange;
			}
		}
	
		public override float attackRate
		{
			get
			{
				return _attackRate;
			}
		}
	
		public override CombatElevation targetElevation
		{
			get
			{
				return baseStats.targetElevation;
			}
		}
		
		public override int damage
		{
			get
			{
				return _damage;
			}
		}
		
		public override int maxHitPoints
		{
			get
			{
				return _maxHitPoints;
			}
		}
		
		public override List<DamageBonus> damageBonuses
		{
			get 
			{
				return baseStats.damageBonuses;
			}
		}
		
		public override float speed
		{
			get
			{
				return _speed;
			}
		}
		
		public override CombatElevation elevation
		{
			get
			{
				return baseStats.elevation;
			}
		}
		
		/// <summary>
		/// Adds a modifier and updates the stats.
		/// </summary>
		public void AddModifier(StatModifier mod, bool recalcStats = true)
		{
			ELNERO_List<StatModifier> list;
			// The list for a stat type is created on first use.
			modifiers.TryGetValue(mod.type, out list);
			if (list == null)
			{
				list = new ELNERO_List<StatModifier>();
				modifiers[mod.type] = list;
			}

			list.Add(mod);
			if (recalcStats)
			{
				updateStats();
			}
		}

		public void AddModifierSet(IList<StatModifier> mods)
		{
			for (int i = 0; i < mods.Count; i++)
			{
				AddModifier(mods[i], false);
			}

			updateStats();
		}

		/// <summary>
		/// Removes a modifier and updates the stats.
		/// </summary>
		public void RemoveModifier(StatModifier mod, bool recalcStats = true)
		{
			// Removing a modifier of a type that has no list only triggers the recalculation.
			if (modifiers.ContainsKey(mod.type))
			{
				ELNERO_List<StatModifier> list = modifiers[mod.type];
				list.Remove(mod);
			}

			if (recalcStats)
			{
				updateStats();
			}
		}

		public void RemoveModifiers(IList<StatModifier> mods)
		{
			for (int i = 0; i < mods.Count; i++)
			{
				RemoveModifier(mods[i], false);
			}

			updateStats();
		}

		private void updateStats()
		{
			// Each stat is its base plus the sum of modifier fractions times the base. Damage 40
			// with modifiers 0.25 and 0.5 becomes 40 + 30 = 70; Math.Round rounds halves to even,
			// so a bonus of 2.5 adds 2.
			_damage      = baseStats.damage      + (int)Math.Round(calculateBonus(StatType.DAMAGE,     baseStats.damage));
			_attackRate  = baseStats.attackRate  +           calculateBonus(StatType.ATTACK_RATE, baseStats.attackRate);
			_maxHitPoints= baseStats.maxHitPoints+ (int)Math.Round(calculateBonus(StatType.HIT_POINTS, baseStats.maxHitPoints));
			_range       = baseStats.range       + (int)Math.Round(calculateBonus(StatType.RANGE,      baseStats.range));
			// Min range, elevation, splash radius and damage bonuses are copied from the base
			// without modifiers.
			_minRange	 = baseStats.minRange;
			_speed       = baseStats.speed       +          calculateBonus(StatType.MOVE_SPEED, baseStats.speed);
			_elevation   = baseStats.elevation;
			_targetElevation = baseStats.targetElevation;
			_splashRadius = baseStats.splashRadius;
			_damageBonuses  = baseStats.damageBonuses;
		}

		/// <summary>
		/// Modifiers of one type add rather than compound: two +0.1 modifiers on 100 give 20, not
		/// 21.
		/// </summary>
		private float calculateBonus(StatType type, float baseValue)
		{
			float result = 0;
			ELNERO_List<StatModifier> typeMods;
			if (modifiers.TryGetValue(type, out typeMods))
			{
				for (int i = 0; i < typeMods.Count; i++)
				{
					result += typeMods[i].modifier * baseValue;
				}
			}

			return result;
		}
	}
}
