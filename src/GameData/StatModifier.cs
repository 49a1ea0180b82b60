/*
 * Records a change to one combat stat and whether it came from research or a temporal effect. A
 * static table maps short attribute names such as "dmg" and "hp" to stat types. The values are
 * fixed at construction and only read afterward.
 */
using System.Collections.Generic;

namespace GameData
{
	public class StatModifier
	{
		public enum Source
		{
			RESEARCH,
			TEMPORAL_EFFECT
		}

		public static readonly Dictionary<string, StatType> STAT_NAME_MAPPINGS = new Dictionary<string, StatType>();
		static StatModifier()
		{
			STAT_NAME_MAPPINGS["att"] = StatType.ATTACK_RATE;
			STAT_NAME_MAPPINGS["dmg"] = StatType.DAMAGE;
			STAT_NAME_MAPPINGS["hp"] = StatType.HIT_POINTS;
			STAT_NAME_MAPPINGS["speed"] = StatType.MOVE_SPEED;
			STAT_NAME_MAPPINGS["range"] = StatType.RANGE;
		}

		protected float _modifier;
		protected StatType _type;
		protected Source _source;

		public StatModifier(StatType t, float m, Source src)
		{
			_type = t;
			_modifier = m;
			_source = src;
		}

		public float modifier { get { return _modifier; } }
		public StatType type { get { return _type; } }
		public Source source { get { return _source; } }
	}
}
