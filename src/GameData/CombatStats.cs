/*
 * Holds the base combat stats of a troop or building, parsed from a data dictionary with a default
 * for most keys and written back by Encode under the same keys. Every property is virtual, so a
 * subclass can serve adjusted values while code keeps reading through this type. Damage against a
 * given target adds the bonuses whose tags the target carries, scaled by the current damage.
 */
using System;
using System.Collections.Generic;
using LitJson;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
	/// <summary>
	/// Defines the "inherent" battle stats for a given entity (troop or building) in Dantris.
	/// This forms the basis for computing the actual value for a stat based on various bonuses
	/// and penalties.
	/// </summary>
	[System.Serializable]
	public class CombatStats : DictionaryEncodable
	{
		/// <summary>
		/// Speed is multiplied by this value on load and divided by it on encode, so the stored
		/// speed round-trips; at 1, it has no effect.
		/// </summary>
		private const float GlobalMovementModifier = 1;

		protected AttackType _attackType;
		protected int _range;
		protected float _attackRate;
		protected CombatElevation _targetElevation;
		protected int _damage;
		protected int _maxHitPoints;
		protected List<DamageBonus> _damageBonuses = new List<DamageBonus>();
		protected float _speed;
		protected CombatElevation _elevation;
		protected float _minRange;
		protected float _splashRadius;

		public CombatStats()
		{
		}

		public CombatStats(IDictionary<string,object> data)
		{
			_attackType = DataAccessHelper.GetEnum<AttackType>("attackType", data, AttackType.NONE);
			_range = DataAccessHelper.GetInt("range", data, 0);
			// A missing attack rate defaults to one attack per second, and a missing splash radius
			// defaults to 1.
			_attackRate = DataAccessHelper.GetFloat("attackRate", data, 1.0f);
			_damage = DataAccessHelper.GetInt("damage", data, 0);
			_maxHitPoints = DataAccessHelper.GetInt("maxHitPoints", data, 0);
			_targetElevation = DataAccessHelper.GetEnum<CombatElevation>("targetElevation", data);
			if (data.ContainsKey("damageBonuses"))
			{
				_damageBonuses = DamageBonus.createFromArray(data["damageBonuses"] as List<object>);
			}
			_speed = (float)DataAccessHelper.GetFloat("speed", data) * GlobalMovementModifier;
			_elevation = DataAccessHelper.GetEnum<CombatElevation>("elevation", data, CombatElevation.Ground);
			_minRange = DataAccessHelper.GetFloat("minRange", data);
			_splashRadius = DataAccessHelper.GetFloat("splashRadius", data, 1.0f);
		}

		public IDictionary<string,object> Encode()
		{
			IDictionary<string,object> map = new Dictionary<string,object>();
			map.Add("attackType", _attackType.ToString());
			map.Add("range", _range);
			map.Add("attackRate", _attackRate);
			map.Add("damage", _damage);
			map.Add("maxHitPoints", _maxHitPoints);
			map.Add("targetElevation", _targetElevation.ToString());
			// An empty bonus list is left out, which decodes back to the same empty list.
			if (_damageBonuses != null && _damageBonuses.Count > 0)
			{
				List<object> result = new List<object>();
				foreach (DamageBonus stat in _damageBonuses)
				{
					result.Add(stat.Encode());
				}
				// This is written under "damageBonuses" and elevation under "elevation". The
				// constructor reads "damageBonuses" and "elevation", so these values
				// round-trip.
				map.Add("damageBonuses", result);
			}
			map.Add("speed", _speed / GlobalMovementModifier);
			map.Add("elevation", _elevation.ToString());
			map["minRange"] = _minRange;
			map["splashRadius"] = _splashRadius;
			return map;
		}

		public virtual AttackType attackType
		{
			get
			{
				return _attackType;
			}
			set
			{
				_attackType = value;
			}
		}

		public virtual int range
		{
			get
			{
				return _range;
			}
			set
			{
				_range = value;
			}
		}

		/// <summary>
		/// Attacks per second.
		/// </summary>
		public virtual float attackRate
		{
			get
			{
				return _attackRate;
			}
			set
			{
				_attackRate = value;
			}
		}

		public virtual CombatElevation targetElevation
		{
			get
			{
				return _targetElevation;
			}
			set
			{
				_targetElevation = value;
			}
		}

		public virtual int damage
		{
			get
			{
				return _damage;
			}
			set
			{
				_damage = value;
			}
		}

		public virtual int maxHitPoints
		{
			get
			{
				return _maxHitPoints;
			}
			set
			{
				_maxHitPoints = value;
			}
		}

		public virtual List<DamageBonus> damageBonuses
		{
			get 
			{
				return _damageBonuses;
			}
			set 
			{
				_damageBonuses = value;
			}
		}

		public virtual float speed
		{
			get
			{
				return _speed;
			}
			set
			{
				_speed = value;
			}
		}

		public virtual CombatElevation elevation
		{
			get
			{
				return _elevation;
			}
			set
			{
				_elevation = value;
			}
		}

		public virtual float minRange
		{
			get
			{
				return _minRange;
			}
			set
			{
				_minRange = value;
			}
		}

		public virtual float splashRadius
		{
			get
			{
				return _splashRadius;
			}
			set
			{
				_splashRadius = value;
			}
		}

		/// <summary>
		/// Sums the bonus fractions of every entry whose tag the target has, multiplies the sum by
		/// damage and rounds up. For example, damage 45 with one matching bonus of 0.5 gives 22.5,
		/// which becomes 23. It reads the virtual damage and damageBonuses, so a subclass's
		/// adjusted damage is what gets scaled.
		/// </summary>
		public int GetDamageBonus(GarleVel.Battle.ICombatEntity target)
		{
			float bonusMultiplier = 0;
			if (damageBonuses.Count > 0)
			{
				for (int i = 0; i < damageBonuses.Count; i++)
				{
					if (target.HasTag(damageBonuses[i].tag))
					{
						bonusMultiplier += damageBonuses[i].bonus;
					}
				}
			}

			return (int)System.Math.Ceiling(bonusMultiplier * damage);
		}

		public int damageVsTarget(GarleVel.Battle.ICombatEntity target)
		{
			// With damage 45 and the bonus above, the total is 45 + 23 = 68.
			return this.damage + this.GetDamageBonus(target);
		}
	}
}
