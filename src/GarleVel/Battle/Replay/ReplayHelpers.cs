/*
 * Turns battle events into compact comma-separated text and rebuilds them for replay.
 * EntityMapping gives each combat entity a string key and can dump those keys as
 * "key=type.template.location" entries. ReverseEntityMapping.Parse reads such a dump back,
 * matching each key to a Unit or Building component currently under the tile map. Each TimedEvent
 * subclass has a recording constructor, a ToString(EntityMapping) that writes entities as keys,
 * and, where entities are involved, a string constructor that reads them back through a
 * ReverseEntityMapping, so that mapping must be parsed before those events are rebuilt. Most
 * formats put a one-letter type code first and the start time second.
 */
namespace GarleVel.Battle.Replay {
	using System;
	using System.Collections.Generic;
	using System.Text;

	using UnityEngine;

	using GameData;

	/// <summary>
	/// Maps live entities to keys assigned by whoever fills the dictionary; on read-back the first
	/// character of a key picks the team, 'p' meaning Player and anything else Enemy.
	/// </summary>
	public class EntityMapping : Dictionary<ICombatEntity, string> {
		public EntityMapping() {

		}

		/// <summary>
		/// Writes one entry per unit ("u", template, location) or building ("b", template, id),
		/// separated by ';'. Other entity types get no entry. For example, a unit keyed "p1" with
		/// template "T" at location "L" becomes "p1=u.T.L".
		/// </summary>
		public override string ToString() {
			StringBuilder str = new StringBuilder(1024);

			foreach (var kvp in this) {
				string key = kvp.Value;
				ICombatEntity entity = kvp.Key;

				string type = null;
				string template = null;
				string loc = null;

				if (entity is Unit) {
					type = "u";
					template = ((Unit)entity).Data.templateId;
					loc = ((Unit)entity).Data.location;

				}
				else if (entity is Building) {
					type = "b";
					template = ((Building)entity).Data.templateId;
					loc = ((Building)entity).Data.id;
				}

				if (type != null) {
					str.AppendFormat("{0}={1}.{2}.{3};", key, type, template, loc);
				}
			}

			// Removes the separator after the last entry; an empty map yields an empty string.
			if (str.Length > 0) {
				str.Remove(str.Length - 1, 1);
			}

			return str.ToString();
		}
	}

	/// <summary>
	/// The inverse of EntityMapping: it maps a key to a live entity and is rebuilt from
	/// EntityMapping.ToString output.
	/// </summary>
	public class ReverseEntityMapping : Dictionary<string, ICombatEntity> {
		public ReverseEntityMapping() {

		}

		/// <summary>
		/// Matches entries against components under TileMap.Instance, inactive ones included. Units
		/// must match template, location and team; buildings match on id alone. Entries that are
		/// malformed, of unknown type or without a match are skipped without any message.
		/// </summary>
		public void Parse(RealmInstance attackerRealm, RealmInstance defenderRealm, string mapStr) {
			// The candidates are kept in sets and each match is removed, so no component is
			// claimed by two keys. Two same-team units with equal template and location therefore
			// get different keys, in enumeration order.
			HashSet<Unit> units = new HashSet<Unit>(TileMap.Instance.gameObject.GetComponentsInChildren<Unit>(true));
			HashSet<Building> buildings = new HashSet<Building>(TileMap.Instance.gameObject.GetComponentsInChildren<Building>(true));

			string[] kvs = mapStr.Split(';');

			for (int i = 0, ii = kvs.Length; i < ii; i++) {
				string str = kvs[i];
				string[] kv = str.Split('=');

				if (kv.Length != 2 || string.IsNullOrEmpty(kv[0]) ) continue; // Length guard against malformed strings

				string key = kv[0];

				// The team is derived from the key but is checked only for units, not buildings.
				Team checkTeam = key[0] == 'p' ? Team.Player : Team.Enemy;

				// Exactly three dot-separated parts are required, so a template or location that
				// contains '.' makes the entry unreadable.
				string[] vs = kv[1].Split('.');

				if (vs.Length != 3) {
					continue;
				}

				ICombatEntity ce = null;

				if (vs[0] == "u") {
					foreach (Unit u in units) {
						UnitInstance ud = u.Data;

						if (ud.templateId == vs[1] && ud.location == vs[2] && u.GetTeam() == checkTeam) {
							ce = u;
							break;
						}
					}

					if (ce != null) {
						units.Remove(ce as Unit);
					}
				}
				else if (vs[0] == "b") {
					foreach (Building b in buildings) {
						BuildingInstance bd = b.Data;

						if (bd.id == vs[2]) {
							ce = b;
							break;
						}
					}

					if (ce != null) {
						buildings.Remove(ce as Building);
					}
				}
				if (!string.IsNullOrEmpty(key) && ce != null) {
					Add(key, ce);
				}
			}
		}
	}

	/// <summary>
	/// The base of every replay record. startTime is the battle time of the record and is written
	/// with two decimals, e.g. 3.456 becomes "3.46".
	/// </summary>
	public class TimedEvent {
		public float startTime;

		public TimedEvent(float t) {
			startTime = t;
		}

		public virtual string ToString(EntityMapping map) {
			return string.Format("XXXX,{0:F2}", startTime);
		}
	}

	/// <summary>
	/// The format is "M,time,template,level,x,y" followed by one key per entity hit, so the length
	/// of the record varies with the hit count.
	/// </summary>
	public class SpellEvent : TimedEvent {
		public Spell spell;
		public Vector2 pos;
		public IList<ICombatEntity> entitiesHit;

		public SpellEvent(float t, Spell spell, Vector2 position, IList<ICombatEntity> entities) : base(t) {
			this.spell = spell;
			pos = position;
			entitiesHit = entities;
		}

		/// <summary>
		/// Rebuilds the spell from its template and level through Spell.CreateSpell. Hit keys
		/// missing from the map are logged and dropped, so entitiesHit can be shorter than the
		/// recorded list.
		/// </summary>
		public SpellEvent(string evt, ReverseEntityMapping map) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length < 6) {
				Debug.LogError("Invalid spell event");
			}

			float.TryParse( bits[1], out startTime );
			string templateId = bits[2];
			int level;
			int.TryParse(bits[3], out level);

			SpellTemplate template = ResourceManager.Instance.TemplateDatabase.LookupSpell(templateId);
			SpellInstance data = new SpellInstance(template, level);
			spell = Spell.CreateSpell( data, null );

			float x;
			float.TryParse(bits[4], out x);
			float z;
			float.TryParse(bits[5], out z);
			// The second coordinate is read as z but stored in pos.y, which matches what ToString
			// writes.
			pos = new Vector2(x, z);

			entitiesHit = new ELNERO_List<ICombatEntity>();

			for (int i = 6, ii = bits.Length; i < ii; i++) {
				ICombatEntity ce;
				if (map.TryGetValue(bits[i], out ce)) {
					entitiesHit.Add(ce);
				}
				else {
					Debug.Log("Unable to find " + bits[i] + " in reverse mapping");
				}
			}
		}

		public override string ToString(EntityMapping map) {
			string bits = string.Format("M,{0:F2},{1},{2},{3},{4}", startTime, spell.Data.templateId, spell.Data.level, pos.x, pos.y);

			for (int i = 0, ii = entitiesHit.Count; i < ii; i++) {
				// Every hit entity needs a key in map, because the Dictionary indexer throws for a
				// missing key.
				bits += "," + map[entitiesHit[i]];
			}

			return bits;
		}
	}

	/// <summary>
	/// The format is "time,attacker,target,damage" with no type code. A null attacker is written as
	/// "-1"; that key is not in the map, so attacker comes back null.
	/// </summary>
	public class HitEvent : TimedEvent {
		public ICombatEntity target;
		public ICombatEntity attacker;
		public int damage;

		public HitEvent(float t, ICombatEntity a, ICombatEntity d, int x) : base(t) {
			attacker = a;
			target = d;
			damage = x;
		}

		public HitEvent(string evt, ReverseEntityMapping map) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			// Any other field count leaves every field at its default.
			if (bits.Length == 4) {
				float.TryParse(bits[0], out startTime);
				int.TryParse(bits[3], out damage);


				ICombatEntity entity;
				if (map.TryGetValue(bits[1], out entity)) {
					attacker = entity;
				}

				if (map.TryGetValue(bits[2], out entity)) {
					target = entity;
				}
				else {
					Debug.LogError("Unable to find target key: " + bits[2]);
				}
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("{0:F2},{1},{2},{3}", startTime, attacker == null ? "-1" : map[attacker], map[target], damage);
		}
	}

	public class HealEvent : TimedEvent {
		public ICombatEntity target;
		public int amount;

		public HealEvent(float t, ICombatEntity target, int amount) : base(t) {
			this.target = target;
			this.amount = amount;
		}

		/// <summary>
		/// The format is "time,target,amount". A target key not in the map leaves target null
		/// without a log entry.
		/// </summary>
		public HealEvent(string evt, ReverseEntityMapping map) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 3) {
				float.TryParse(bits[0], out startTime);
				map.TryGetValue(bits[1], out target);
				int.TryParse(bits[2], out amount);
			}
			else {
				Debug.LogError("Invalid format for Heal Event");
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("{0:F2},{1},{2}", startTime, map[target], amount);
		}
	}

	/// <summary>
	/// Records a change in a building's charge as "time,key,change"; a record with a wrong field
	/// count is ignored without a message.
	/// </summary>
	public class ChargeEvent : TimedEvent {
		public ICombatEntity building;
		public int chargeChange;

		public ChargeEvent(float t, ICombatEntity b, int x) : base(t) {
			building = b;
			chargeChange = x;
		}

		public ChargeEvent(string evt, ReverseEntityMapping map) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 3) {
				float.TryParse(bits[0], out startTime);
				map.TryGetValue(bits[1], out building);
				int.TryParse(bits[2], out chargeChange);
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("{0:F2},{1},{2}", startTime, map[building], chargeChange);
		}
	}

	public class AttackEvent : TimedEvent {
		public ICombatEntity target;
		public ICombatEntity attacker;

		public AttackEvent(float t, ICombatEntity a, ICombatEntity d) : base(t) {
			attacker = a;
			target = d;
		}

		/// <summary>
		/// Looks up each key separately and logs each miss, leaving that side null.
		/// </summary>
		public AttackEvent(string evt, ReverseEntityMapping map) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 3) {
				float.TryParse(bits[0], out startTime);

				ICombatEntity entity;
				if (map.TryGetValue(bits[1], out entity)) {
					attacker = entity;
				}
				else {
					Debug.LogError("Unable to find attacker key: " + bits[1]);
				}

				if (map.TryGetValue(bits[2], out entity)) {
					target = entity;
				}
				else {
					Debug.LogError("Unable to find target key: " + bits[2]);
				}
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("{0:F2},{1},{2}", startTime, map[attacker], map[target]);
		}

		/// <summary>
		/// Performs the recorded attack on live objects. A Unit with an active ability uses it only
		/// when IsAbilityReady allows; otherwise it does nothing and returns false. Units without
		/// an active ability, and non-unit entities, make a plain Attack. Returns whether an action
		/// was issued.
		/// </summary>
		public bool ResolveAttack() {
			bool success = false;

			Unit unit = attacker as Unit;

			Ability ability = unit != null ? unit.GetActiveAbility() : null;

			if (ability != null) {
				if (unit.IsAbilityReady(ability)) {
					attacker.UseAbility(ability, target);
					success = true;
				}
			}
			else {
				attacker.Attack(target);
				success = true;
			}

			return success;
		}
	}

	public class BattleStarEvent : TimedEvent {
		public int count;

		public BattleStarEvent(float t, int n) : base(t) {
			count = n;
		}

		/// <summary>
		/// Parses "S,time,count"; the code at index 0 is not checked here, as in the other prefixed
		/// parsers.
		/// </summary>
		public BattleStarEvent(string evt) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 3) {
				float.TryParse(bits[1], out startTime);
				int.TryParse(bits[2], out count);
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("S,{0:F2},{1}", startTime, count);
		}
	}

	public class LootEvent : TimedEvent {
		public ResourceCurrency currency;
		public int amount;

		public LootEvent(float t, ResourceCurrency r, int a) : base(t) {
			currency = r;
			amount = a;
		}

		public LootEvent(string evt) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 4) {
				float.TryParse(bits[1], out startTime);
				string cCode = bits[2];

				switch (cCode) {
					case "G":
						currency = ResourceCurrency.GOLD;
						break;
					case "I":
						currency = ResourceCurrency.IRONITE;
						break;
					default:
						currency = ResourceCurrency.UNDEFINED;
						break;
				}

				int.TryParse(bits[3], out amount);
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("L,{0:F2},{1},{2}", startTime, CurrencyCode(currency), amount);
		}

		/// <summary>
		/// Any currency other than GOLD or IRONITE is written as "U", which the parser reads back
		/// as UNDEFINED.
		/// </summary>
		private static string CurrencyCode(ResourceCurrency r) {
			switch (r) {
				case ResourceCurrency.GOLD:
					return "G";
				case ResourceCurrency.IRONITE:
					return "I";
				default:
					return "U";
			}
		}
	}

	public class RealmDamagedEvent : TimedEvent {
		public float percentDamaged;

		public RealmDamagedEvent(float t, float percentDamaged) : base(t) {
			this.percentDamaged = percentDamaged;
		}

		public RealmDamagedEvent(string evt) : base(0f) {
			string[] bits = evt.Split(new char[] { ',' });

			if (bits.Length == 3) {
				float.TryParse(bits[1], out startTime);
				float.TryParse(bits[2], out percentDamaged);
			}
		}
		/// <summary>
		/// Keeps one decimal of the percentage, e.g. 47.26 becomes "47.3".
		/// </summary>
		public override string ToString(EntityMapping map) {
			return string.Format("D,{0:F2},{1:F1}", startTime, percentDamaged);
		}
	}

	/// <summary>
	/// Records applying or reverting a TemporaryEffect. effectAmount holds a Color for ColourTint
	/// and a number otherwise.
	/// </summary>
	public class TempEffectEvent : TimedEvent {
		public ICombatEntity target;
		public TemporaryEffect.EffectType effectType;
		public object effectAmount;
		public bool isReverting;

		public TempEffectEvent(float t, ICombatEntity a, TemporaryEffect effect, bool isReverting) : base(t) {
			target = a;
			effectType = effect.Type;
			effectAmount = effect.Amount;

			this.isReverting = isReverting;
		}

		public TempEffectEvent(string evt, ReverseEntityMapping map) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 5) {
				isReverting = bits[0].StartsWith("t");
				float.TryParse(bits[1], out startTime);
				ICombatEntity target;
				if (map.TryGetValue(bits[2], out target)) {
					this.target = target;
				}
				else {
					Debug.LogError("Unable to find target key: " + bits[2]);
				}
				// The effect type is stored by enum name; a name that is not a member makes
				// Enum.Parse throw.
				effectType = (TemporaryEffect.EffectType)System.Enum.Parse(typeof(TemporaryEffect.EffectType), bits[3]);
				switch (effectType) {
					case TemporaryEffect.EffectType.ColourTint:
						// The amount is eight hex digits in r, g, b, a order, e.g. "ff800040"
						// gives r 255, g 128, b 0, a 64.
						Color32 c32 = new Color32() {
							r = byte.Parse(bits[4].Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
							g = byte.Parse(bits[4].Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
							b = byte.Parse(bits[4].Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
							a = byte.Parse(bits[4].Substring(6, 2), System.Globalization.NumberStyles.HexNumber),
						};
						this.effectAmount = (Color)c32;
						break;
					default:
						this.effectAmount = float.Parse(bits[4]);
						break;
				}
			}
		}

		public override string ToString(EntityMapping map) {
			string amounts;

			switch (effectType) {
				case TemporaryEffect.EffectType.ColourTint:
					Color c = (Color)effectAmount;
					Color32 c32 = (Color32)c;
					// Converting through Color32 brings each channel to 0–255, so each one fits in
					// two hex digits.
					amounts = string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", c32.r, c32.g, c32.b, c32.a);
					break;

				case TemporaryEffect.EffectType.Shield:
					// Shield amounts are written as integers; on read-back they go through the
					// default float branch.
					int i = Convert.ToInt32(effectAmount);
					amounts = string.Format("{0}", i);
					break;

				default:
					float f = Convert.ToSingle(effectAmount);
					amounts = f.ToString();
					break;
			}

			// A lower-case "t" marks a revert, which matches the StartsWith("t") test in the
			// parser; "T" reads back as not reverting.
			return string.Format(
				"{0},{1:F2},{2},{3},{4}",
				isReverting ? "t" : "T",
				startTime,
				map[target],
				effectType,
				amounts
				);
		}

		/// <summary>
		/// For a revert, only the first child TemporaryEffect of the same type is reverted, and
		/// nothing happens if there is none. Otherwise a new effect is applied with the stored
		/// amount.
		/// </summary>
		public void Apply() {
			if (isReverting) {
				TemporaryEffect[] effects = target.GetGameObject().GetComponentsInChildren<TemporaryEffect>();
				for (int i = 0, ii = effects.Length; i < ii; i++) {
					TemporaryEffect te = effects[i];
					if (te.Type == effectType) {
						te.Revert();
						break;
					}
				}
			}
			else {
				switch (effectType) {
					case TemporaryEffect.EffectType.ColourTint:
						TemporaryEffect.ApplyTemporaryEffect(target, effectType, (Color)effectAmount);
						break;
					default:
						TemporaryEffect.ApplyTemporaryEffect(target, effectType, (float)effectAmount);
						break;
				}
			}
		}
	}

	/// <summary>
	/// A snapshot of a unit action with its tile-map start location. The base format is
	/// "I,time,x,y"; subclasses reuse the string constructor for indices 1–3 and append their own
	/// fields from index 4.
	/// </summary>
	public class ActionState : TimedEvent {
		public Vector2 startLocation;

		/// <summary>
		/// Not set in this file; ReplayJumpAction reports completion from this flag.
		/// </summary>
		public bool elapsed;

		public ActionState(float t, Unit unit) : base(t) {
			startLocation = unit.GetTileMapBaseLoc();
		}

		public ActionState(string evt) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length >= 4) {
				float.TryParse(bits[1], out startTime);
				float loc_x;
				float.TryParse(bits[2], out loc_x);
				float loc_y;
				float.TryParse(bits[3], out loc_y);

				startLocation = new Vector2(loc_x, loc_y);
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("I,{0:F2},{1},{2}", startTime, startLocation.x, startLocation.y);
		}
	}

	public class MoveActionState : ActionState {
		public Vector2 moveTarget;

		public MoveActionState(float t, MoveAction action) : base(t, action.unit) {
			var moveTo = action.CurrentTarget;
			// A float.MinValue coordinate means there is no destination, so the unit is recorded
			// as moving to where it already stands.
			if (moveTo.x == float.MinValue || moveTo.y == float.MinValue) {
				moveTarget = startLocation;
			}
			else {
				moveTarget = moveTo;
			}
		}

		public MoveActionState(string evt) : base(evt) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 6) {
				float dest_x;
				float.TryParse(bits[4], out dest_x);
				float dest_y;
				float.TryParse(bits[5], out dest_y);

				moveTarget = new Vector2(dest_x, dest_y);
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("M,{0:F2},{1},{2},{3},{4}", startTime, startLocation.x, startLocation.y, moveTarget.x, moveTarget.y);
		}
	}

	public class SpecialAbilityActionState : ActionState {
		public Unit source;
		public Ability ability;
		public ICombatEntity target;

		public SpecialAbilityActionState(float t, SpecialAbilityAction action) : base(t, action.unit) {
			source = action.unit;
			ability = action.ability;
			target = action.target;
		}

		/// <summary>
		/// Expects seven fields. The ability is stored as its index on the source unit, so the
		/// source key must resolve to a Unit before IndexToAbility can restore it.
		/// </summary>
		public SpecialAbilityActionState(string evt, ReverseEntityMapping map) : base(evt) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length != 7) {
				Debug.LogError("Error reading in SpecialAbilityActionState");
			}
			else {
				source = map[bits[4]] as Unit;
				int abilityId;
				if (int.TryParse(bits[5], out abilityId)) {
					ability = Ability.IndexToAbility(source, abilityId);
				}
				else {
					Debug.LogError("Ability not found on " + source.name);
				}

				// "-1" in place of a target key means there is no entity target; any other key
				// must exist in the map, because the indexer throws otherwise.
				if (bits[6] != "-1") { // Fire and forget spells don't have an entity target.
					target = map[bits[6]];
				}
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("S,{0:F2},{1},{2},{3},{4},{5}",
				startTime,
				startLocation.x,
				startLocation.y,
				map[source],
				Ability.AbilityToIndex(source, ability),
				target == null ? "-1" : map[target]);
		}
	}

	public class AttackActionState : ActionState {
		public ICombatEntity attackTarget;

		/// <summary>
		/// The action's target is resolved to its entity at recording time and written as
		/// "A,time,x,y,key".
		/// </summary>
		public AttackActionState(float t, AttackAction action) : base(t, action.unit) {
			attackTarget = action.target.GetEntity();
		}

		public AttackActionState(string evt, ReverseEntityMapping map) : base(evt) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 5) {
				attackTarget = map[bits[4]];
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("A,{0:F2},{1},{2},{3}", startTime, startLocation.x, startLocation.y, map[attackTarget]);
		}
	}

	public class JumpActionState : ActionState {
		public Vector2 jumpTarget;

		/// <summary>
		/// Replaces the base start location with the tile under the jump's world start point, and
		/// converts the landing point the same way.
		/// </summary>
		public JumpActionState(float t, JumpAction action) : base(t, action.unit) {
			startLocation = TileMap.Instance.GetTileLocationFromWorldPos(action.jumpStartLocation);
			jumpTarget = TileMap.Instance.GetTileLocationFromWorldPos(action.jumpTargetLocation);
		}

		public JumpActionState(string evt) : base(evt) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 6) {
				float dest_x;
				float.TryParse(bits[4], out dest_x);
				float dest_y;
				float.TryParse(bits[5], out dest_y);

				jumpTarget = new Vector2(dest_x, dest_y);
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("J,{0:F2},{1},{2},{3},{4}", startTime, startLocation.x, startLocation.y, jumpTarget.x, jumpTarget.y);
		}
	}

	public class FacingActionState : TimedEvent {
		public Utils.Facing facing;

		public FacingActionState(float t, Utils.Facing direction) : base(t) {
			facing = direction;
		}

		/// <summary>
		/// Accepts the one-letter codes and, as a fallback, a full enum name; any other text
		/// becomes NONE.
		/// </summary>
		public FacingActionState(string evt) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 3) {
				float.TryParse(bits[1], out startTime);
				string facingString = bits[2];
				switch (facingString) {
					case "N":
						facing = Utils.Facing.NORTH;
						break;
					case "E":
						facing = Utils.Facing.EAST;
						break;
					case "S":
						facing = Utils.Facing.SOUTH;
						break;
					case "W":
						facing = Utils.Facing.WEST;
						break;
					// Convert full facing names to the enum value.
					default:
						try {
							facing = (Utils.Facing)System.Enum.Parse(typeof(Utils.Facing), facingString);
						}
						catch (Exception) {
							facing = Utils.Facing.NONE;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Names longer than three characters are cut to their first letter, e.g. NORTH becomes "N"
		/// and EAST becomes "E".
		/// </summary>
		public override string ToString(EntityMapping map) {
			string f = facing.ToString();
			if (f.Length > 3) {
				f = f.Substring(0,1);
			}

			return string.Format("F,{0:F2},{1}", startTime, f);
		}
	}

	public class BuildingAttackAction : TimedEvent {
		public BuildingAttackAction(float t) : base(t) { }

		/// <summary>
		/// This record carries only a time: "A,time".
		/// </summary>
		public BuildingAttackAction(string evt) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 2) {
				float.TryParse(bits[1], out startTime);
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("A,{0:F2}", startTime);
		}
	}

	public class BuildingMagicActiveAction : TimedEvent {

		[Flags]
		private enum Posture {
			OFF = 0,
			ON = 1,
			DEFENSIVE = 2,
			ALL = 3 // on | defensive
		}

		/// <summary>
		/// Both flags share this bit field, which is written as an integer: on alone is 1,
		/// defensive alone is 2 and both are 3.
		/// </summary>
		private Posture posture;

		public BuildingMagicActiveAction(float t, bool isOn, bool isDefensive) : base(t) {
			this.isOn = isOn;
			this.isDefensive = isDefensive;
		}

		public BuildingMagicActiveAction(string evt) : base(0f) {
			string[] bits = evt.Split(new char[] {','});

			if (bits.Length == 3) {
				float.TryParse(bits[1], out startTime);
				int pos = 0;
				int.TryParse(bits[2], out pos);

				// Masking with ALL drops any other bits, e.g. 7 reads back as 3.
				posture = (Posture)(pos & (int)Posture.ALL);
			}
		}

		public bool isOn {
			 get { return (posture & Posture.ON) == Posture.ON; }
			private set {
				if (value) {
					posture |= Posture.ON;
				}
				else {
					posture &= (~Posture.ON);
				}
			}
		}

		public bool isDefensive {
			get { return (posture & Posture.DEFENSIVE) == Posture.DEFENSIVE; }
			private set {
				if (value) {
					posture |= Posture.DEFENSIVE;
				}
				else {
					posture &= (~Posture.DEFENSIVE);
				}
			}
		}

		public override string ToString(EntityMapping map) {
			return string.Format("P,{0:F2},{1}", startTime, (int)posture);
		}
	}
}
