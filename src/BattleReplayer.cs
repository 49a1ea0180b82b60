/*
 * Plays back a recorded battle against the live attacker and defender realms, driving units,
 * buildings, effects and the HUD from logged events rather than from simulation. Initialize
 * (directly, or through Decode or the TextReader overload) copies the ReplayData into fields and
 * resets the HUD counters, and must run before BeginPlayback, which resolves the encoded strings
 * into event lists and per-unit action queues. Each Update then advances one shared elapsedTime
 * clock and uses separate cursor indices to dispatch every event whose startTime has passed.
 * FinishPlayback stops the clock, restores normal speed and raises ReplayComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using GarleVel.Battle;
using GarleVel.Battle.Replay;
using GarleVel.Realm;
using GarleVel.Utils;

using UnityEngine;


public class BattleReplayer : ELNERO_MonoBehaviour
{

	/// <summary>
	/// Each value doubles as the Time.timeScale multiplier, so Paused freezes scaled time and
	/// Quadruple runs it four times faster.
	/// </summary>
	public enum Speed : int
	{
		Paused   = 0,
		Normal   = 1,
		Double   = 2,
		Quadruple= 4
	}

	public ELNERO_UILabel defenderXP;
	public ELNERO_UILabel defenderName;
	public ELNERO_UILabel defenderGold;
	public ELNERO_UILabel defenderIronite;
	public ELNERO_UILabel defenderDamage;
	public ELNERO_UILabel remainingTimeLabel;
	public HUDDisplayShields liveBattleStars;
	public ELNERO_UILabel attackerXP;
	public ELNERO_UILabel attackerName;
	public ELNERO_UILabel attackerGold;
	public ELNERO_UILabel attackerIronite;
	public bool compressed = false;

	// Mirror these values from ReplayData, but make them public for inspection
	// during development.
	public string replayVersion;
	public string replayGameVersion;

	private Realm attacker;
	private Realm defender;
	private int hitIndex;
	private int healIndex;
	private int chargeIndex;
	private int attackIndex;
	private int eventIndex;

	private float _percentDamage;
	private int _goldLootAvailable;
	private int _ironiteLootAvailable;
	private int _goldLooted;
	private int _ironiteLooted;
	private int _starsGained;

	private float _duration;

	private BattleReplayer.Speed speed = Speed.Normal;
	private ReverseEntityMapping entityMap = new ReverseEntityMapping();
	private ELNERO_List<UnitPlayer> trackedUnits = new ELNERO_List<UnitPlayer>();
	private ELNERO_List<BuildingPlayer> trackedBuildings = new ELNERO_List<BuildingPlayer>();
	private ELNERO_List<HitEvent> hits = new ELNERO_List<HitEvent>();
	private ELNERO_List<HealEvent> heals = new ELNERO_List<HealEvent>();
	private ELNERO_List<ChargeEvent> charges = new ELNERO_List<ChargeEvent>();
	private ELNERO_List<AttackEvent> attacks = new ELNERO_List<AttackEvent>();
	private EventLog battleEvents = new EventLog();

	private ELNERO_List<HitEvent> hitsThisFrame = new ELNERO_List<HitEvent>();
	private ELNERO_List<HealEvent> healsThisFrame = new ELNERO_List<HealEvent>();

	private string entityMapData = string.Empty;
	private string eventData =     string.Empty;
	private string[] hitData =     new string[0];
	private string[] healData =    new string[0];
	private string[] chargeData =  new string[0];
	private string[] attackData =  new string[0];

	private Dictionary<string, string> logs = new Dictionary<string, string>();

	public event EventHandler<EventArgs> ReplayComplete;

	public Speed ReplaySpeed
	{
		get
		{
			return speed;
		}
		set
		{
			if (value != speed)
			{
				// Quadruple becomes 4f. Time.timeScale also scales Time.deltaTime, which Update
				// adds to elapsedTime, and Time.time, which TriggerSpellLogic polls, so the whole
				// replay speeds up or pauses together.
				float multiplier = (int)value;
				Time.timeScale = multiplier;
				speed = value;
			}
		}
	}

	public float elapsedTime { get; private set; }

	/// <summary>
	/// Never negative: with a duration of 180 and an elapsed time of 181.2 this gives 0. Update
	/// ends playback when the value reaches exactly 0f.
	/// </summary>
	public float remainingTime
	{
		get
		{
			return Mathf.Clamp(_duration - elapsedTime, 0f, float.MaxValue);
		}
	}

	public bool IsPlaying { get; private set; }

	/// <summary>
	/// True once Initialize has assigned both realms. ResolveEntities dereferences both of them.
	/// </summary>
	public bool IsInitialized
	{
		get
		{
			return attacker != null && defender != null;
		}
	}

	/// <summary>
	/// The setter mirrors the realm's player name and level onto whichever labels are wired, and
	/// clears them when the realm is null.
	/// </summary>
	public Realm Attacker
	{
		get
		{
			return attacker;
		}
		private set
		{
			attacker = value;
			if (attackerName!=null)
			{
				attackerName.text = (attacker==null ? string.Empty : attacker.data.playerName);
			}
			if (attackerXP!=null)
			{
				attackerXP.text = (attacker==null ? string.Empty : attacker.data.level.ToString());
			}
		}
	}

	public Realm Defender
	{
		get
		{
			return defender;
		}
		private set
		{
			defender = value;
			if (defenderName!=null)
			{
				defenderName.text = (defender==null ? string.Empty : defender.data.playerName);
			}
			if (defenderXP!=null)
			{
				defenderXP.text = (defender==null ? string.Empty : defender.data.level.ToString());
			}
		}
	}

	/// <summary>
	/// Like the other three loot setters, this writes its label only when the value changes and
	/// does not null-check the label, so that label must be assigned.
	/// </summary>
	public int GoldLootAvailable
	{
		get
		{
			return _goldLootAvailable;
		}
		set
		{
			if (_goldLootAvailable != value)
			{
				_goldLootAvailable = value;
				defenderGold.text = Text.FormatInteger(_goldLootAvailable, " ");
			}
		}
	}

	public int IroniteLootAvailable
	{
		get
		{
			return _ironiteLootAvailable;
		}
		set
		{
			if (_ironiteLootAvailable != value)
			{
				_ironiteLootAvailable = value;
				defenderIronite.text = Text.FormatInteger(_ironiteLootAvailable, " ");
			}
		}
	}

	public int GoldLooted
	{
		get
		{
			return _goldLooted;
		}
		set
		{
			if (_goldLooted != value)
			{
				_goldLooted = value;
				attackerGold.text = Text.FormatInteger(_goldLooted, " ");
			}
		}
	}

	public int IroniteLooted
	{
		get
		{
			return _ironiteLooted;
		}
		set
		{
			if (_ironiteLooted != value)
			{
				_ironiteLooted = value;
				attackerIronite.text = Text.FormatInteger(_ironiteLooted, " ");
			}
		}
	}

	public int StarsGained
	{
		get
		{
			return _starsGained;
		}
		set
		{
			if (_starsGained != value)
			{
				_starsGained = value;
				if (liveBattleStars!=null)
				{
					liveBattleStars.SetShieldCount(_starsGained);
				}
			}
		}
	}

	/// <summary>
	/// Only the label compares rounded values, so 41.6 then 41.8 (both 42) skips the text update.
	/// The raw value is still stored on every set.
	/// </summary>
	public float PercentDamageDone
	{
		get
		{
			return _percentDamage;
		}
		set
		{
			int current = Mathf.RoundToInt(value);
			int old = Mathf.RoundToInt(_percentDamage);
			if (current != old)
			{
				defenderDamage.text = string.Format("{0}%", current);
			}
			_percentDamage = value;
		}
	}

	public void Decode(string b64compressedData)
	{
		this.Initialize(ReplayData.Decode(b64compressedData));
	}

	public void Initialize(TextReader reader)
	{
		this.Initialize(ReplayData.Parse(reader));
	}

	/// <summary>
	/// Zeroes the counters and sets a 180-second default duration before copying the replay's
	/// values, which then replace them. Elapsed time restarts at 0, so the label shows the full
	/// duration.
	/// </summary>
	public void Initialize(ReplayData data)
	{
		StarsGained = 0;
		GoldLootAvailable = 0;
		IroniteLootAvailable = 0;
		GoldLooted = 0;
		IroniteLooted = 0;
		PercentDamageDone = 0f;
		_duration = 180;

		replayVersion = data.replayVersion;
		replayGameVersion = data.replayGameVersion;
		Attacker = data.attacker;
		Defender = data.defender;
		GoldLootAvailable = data.goldLootAvailable;
		IroniteLootAvailable = data.ironiteLootAvailable;

		_duration = data.duration;

		entityMapData = data.entityMapData;
		eventData = data.eventData;
		hitData = data.hitData;
		healData = data.healData;
		chargeData = data.chargeData;
		attackData = data.attackData;

		logs = data.logs;

		elapsedTime = 0;

		if (remainingTimeLabel!=null)
		{
			remainingTimeLabel.text = TimeUtils.TimeDurationToString(Mathf.FloorToInt(remainingTime), " ", "time.zero");
		}
	}

	/// <summary>
	/// Clears every cursor, list and the entity map so playback can be restarted from the same
	/// loaded data. Requires Initialize to have run first.
	/// </summary>
	public void BeginPlayback()
	{
		elapsedTime = 0;
		StarsGained = 0;
		hitIndex = healIndex = chargeIndex = attackIndex = eventIndex = 0;
		hits.Clear(); heals.Clear(); charges.Clear(); attacks.Clear();
		trackedUnits.Clear(); trackedBuildings.Clear();
		battleEvents = new EventLog();
		entityMap = new ReverseEntityMapping();

		ResolveEntities();

		for (int i = 0, count = trackedUnits.Count; i < count; i++)
		{
			UnitPlayer player = trackedUnits[i];

			Unit unit = player.unit;
			var ai = unit.GetComponent<UnitAISystem>();
			var an = unit.gameObject.GetComponent<UnitAnimator>();

			// A single ReplayOrder is shared by all of this unit's actions.
			Order order = new ReplayOrder();
			ai.QueueOrder(order, false);

			ActionLog actions = player.actionLog;
			// Each recorded ActionState becomes the matching replay action and is appended to the
			// AI queue in log order. Any unrecognised state type is replayed as idle. The special
			// ability action takes its unit and animator from its state instead of from here.
			for (int k = 0; k < actions.Count; k++)
			{
				ActionState a = actions[k];
				BattleAction action = null;
				if (a is JumpActionState)
				{
					ReplayJumpAction jumpAction = new ReplayJumpAction(ai, a as JumpActionState);
					jumpAction.unit = unit;
					jumpAction.order = order;
					jumpAction.animator = an;
					action = jumpAction;
				}
				else if (a is MoveActionState)
				{
					ReplayMoveAction moveAction = new ReplayMoveAction(ai, a as MoveActionState);
					moveAction.unit = unit;
					moveAction.order = order;
					moveAction.animator = an;
					action = moveAction;
				}
				else if (a is AttackActionState)
				{
					ReplayAttackAction attackAction = new ReplayAttackAction(ai, a as AttackActionState);
					attackAction.unit = unit;
					attackAction.order = order;
					attackAction.animator = an;
					action = attackAction;
				}
				else if (a is SpecialAbilityActionState)
				{
					ReplaySpecialAbilityAction specialAction = new ReplaySpecialAbilityAction(ai, a as SpecialAbilityActionState);
					specialAction.order = order;
					action = specialAction;
				}
				else
				{
					ReplayIdleAction idleAction = new ReplayIdleAction(ai, a);
					idleAction.unit = unit;
					idleAction.order = order;
					idleAction.animator = an;
					action = idleAction;
				}

				if (action != null)
				{
					ai.ActionQueue.AddLast(action);
				}
			}
		}

		IsPlaying = true;
		SoundManager.PlayMusic("Music/Music_Battle", false);
	}

	/// <summary>
	/// The entity map is parsed first because every event constructor and log parser resolves its
	/// references through it. Empty strings are skipped.
	/// </summary>
	private void ResolveEntities()
	{
		// Resolve all reference entities in hit events.
		entityMap.Parse(attacker.data, defender.data, entityMapData);

		for (int i = 0, count = hitData.Length; i < count; i++)
		{
			if (!string.IsNullOrEmpty(hitData[i]))
			{
				hits.Add(new HitEvent(hitData[i], entityMap));
			}
		}

		for (int i = 0; i < healData.Length; i++)
		{
			if (!string.IsNullOrEmpty(healData[i]))
			{
				heals.Add(new HealEvent(healData[i], entityMap));
			}
		}

		for (int i = 0; i < chargeData.Length; i++)
		{
			if (!string.IsNullOrEmpty(chargeData[i]))
			{
				charges.Add(new ChargeEvent(chargeData[i], entityMap));
			}
		}

		for (int i = 0, count = attackData.Length; i < count; i++)
		{
			if (!string.IsNullOrEmpty(attackData[i]))
			{
				attacks.Add(new AttackEvent(attackData[i], entityMap));
			}
		}

		battleEvents.Parse(eventData, entityMap);

		// Resolve references to entity targets in the entity log.
		foreach (KeyValuePair<string, string> pair in logs)
		{
			string referenceId = pair.Key;
			string encoding = pair.Value;

			ICombatEntity entity = null;

			if (entityMap.TryGetValue(referenceId, out entity))
			{
				if (entity is Unit)
				{
					UnitPlayer player = new UnitPlayer(entity as Unit, encoding, entityMap);
					trackedUnits.Add(player);
				}
				else if (entity is Building)
				{
					BuildingPlayer player = new BuildingPlayer();
					player.building = entity as Building;
					player.animator = player.building.gameObject.GetComponent<BuildingAnimator>();
					// Only buildings tagged magic_building get an Animator, which
					// BuildingPlayer.Update uses for its On and Defensive flags.
					if (player.building.HasTag("magic_building"))
					{
						player.magicBuildingAnimator = player.building.GetComponent<Animator>();
					}

					player.facingLog.Parse(encoding, entityMap);

					trackedBuildings.Add(player);
				}
			}
		}
	}

	/// <summary>
	/// Per frame, in this order: units, buildings, attacks, hits and heals, charges, battle events,
	/// the completion check, then the clock advance. Events are tested against elapsedTime before
	/// it grows, so events at time 0 fire on the first frame.
	/// </summary>
	private void Update()
	{
		if (IsPlaying)
		{
			bool done = true;
			if (remainingTimeLabel!=null)
			{
				// Shows the timer again if the end of an earlier playback hid its parent.
				if (!remainingTimeLabel.gameObject.activeInHierarchy)
				{
					remainingTimeLabel.transform.parent.gameObject.SetActive(true);
				}
				remainingTimeLabel.text = TimeUtils.TimeDurationToString(Mathf.FloorToInt(remainingTime), " ", "time.zero");
			}

			for (int i = 0, count = trackedUnits.Count; i < count; i++)
			{
				trackedUnits[i].Update(elapsedTime);
				// done stays true only if every tracked unit has reached its last action.
				done &= !trackedUnits[i].IsPlaying;
			}

			for (int i = 0, count = trackedBuildings.Count; i < count; i++)
			{
				trackedBuildings[i].Update(elapsedTime);
			}

			// Earlier attacks that did not resolve yet are retried every frame. Resolved ones are
			// nulled so they are skipped afterwards.
			for (int i = 0; i < attackIndex; i++)
			{
				AttackEvent evt = attacks[i];
				if (evt != null && evt.ResolveAttack())
				{
					attacks[i] = null;
				}
			}

			// Each cursor loop stops at the first event still in the future, so events are
			// consumed in list order. An event is dispatched no earlier than the events listed
			// before it.
			while (attackIndex < attacks.Count && attacks[attackIndex].startTime <= elapsedTime)
			{
				AttackEvent evt = attacks[attackIndex];
				if (evt.ResolveAttack())
				{
					attacks[attackIndex] = null;
				}
				attackIndex++;
			}

			hitsThisFrame.Clear();
			healsThisFrame.Clear();

			while (hitIndex < hits.Count && hits[hitIndex].startTime <= elapsedTime)
			{
				HitEvent hit = hits[hitIndex];

				// In older versions of replays, ignore actual damage and just do whatever is in the log.
				if (!string.IsNullOrEmpty(replayVersion))
				{
					switch (replayVersion)
					{
					case "1":
					{
						ICombatEntityExtensions.Attack(hit.attacker, hit.target, hit.damage);
						hit.target.Hit(hit.damage, hit.attacker);
						hitIndex++;
						continue;
					}
					case "2":
						break;
					}
				}

				hitsThisFrame.Add(hit);

				hitIndex++;
			}

			while (healIndex < heals.Count && heals[healIndex].startTime <= elapsedTime)
			{
				HealEvent heal = heals[healIndex];
				healsThisFrame.Add(heal);

				healIndex++;
			}

			// A heal and the first hit on the same target in the same frame are netted. For
			// example, heal 30 and hit 50 give -20, so Hit(20) from the hit's attacker. Heal 50
			// and hit 30 give Heal(20). Equal amounts do nothing.
			for (int i = 0; i < healsThisFrame.Count; i++)
			{
				HealEvent heal = healsThisFrame[i];
				int amount = heal.amount;
				HitEvent converted = hitsThisFrame.Find(e => e.target == heal.target); // Hit event in this frame converted to heal.
				if (converted != null)
				{
					hitsThisFrame.Remove(converted);
					amount -= converted.damage;
				}

				if (amount < 0)
				{
					heal.target.Hit(amount * -1, converted.attacker);
				}
				else if (amount > 0)
				{
					heal.target.Heal(amount, false);
				}
			}

			// Hits left unpaired are applied after all heals.
			for (int i = 0; i < hitsThisFrame.Count; i++)
			{
				HitEvent hit = hitsThisFrame[i];
				hit.target.Hit(hit.damage, hit.attacker);
			}

			while (chargeIndex < charges.Count && charges[chargeIndex].startTime <= elapsedTime)
			{
				ChargeEvent charge = charges[chargeIndex];

				// The logged change is negated before spending: a chargeChange of -1 becomes
				// SpendCharge(1).
				if (charge.building != null && charge.building is Building)
				{
					(charge.building as Building).SpendCharge(-1 * charge.chargeChange);
				}
				chargeIndex++;
			}

			// Loot moves the amount from the defender's available total to the attacker's looted
			// total. Damage percentage and star count are set to absolute values.
			while( eventIndex < battleEvents.Count && battleEvents[eventIndex].startTime <= elapsedTime )
			{
				TimedEvent evt = battleEvents[eventIndex++];
				if (evt is LootEvent)
				{
					LootEvent loot = evt as LootEvent;
					switch (loot.currency)
					{
						case GameData.ResourceCurrency.GOLD:
							GoldLootAvailable -= loot.amount;
							GoldLooted += loot.amount;
						break;

						case GameData.ResourceCurrency.IRONITE:
							IroniteLootAvailable -= loot.amount;
							IroniteLooted += loot.amount;
						break;
					}
				}
				else if (evt is RealmDamagedEvent)
				{
					RealmDamagedEvent damaged = evt as RealmDamagedEvent;
					PercentDamageDone = damaged.percentDamaged;
				}
				else if (evt is BattleStarEvent)
				{
					BattleStarEvent star = evt as BattleStarEvent;
					StarsGained = star.count;
				}
				else if (evt is SpellEvent)
				{
					SpellEvent spell = evt as SpellEvent;
					PlaySpellEvent(spell);
				}
				else if (evt is TempEffectEvent)
				{
					(evt as TempEffectEvent).Apply();
				}
			}

			// Attacks and battle events are not counted here: only units, hits, heals and charges
			// decide completion, unless time runs out first.
			done &= (hitIndex >= hits.Count) & (healIndex >= heals.Count) & (chargeIndex >= charges.Count);
			if (done || remainingTime == 0f)
			{
				// Hides the timer's parent object. The next playback's Update shows it again.
				FinishPlayback();
				if (remainingTimeLabel!=null)
				{
					remainingTimeLabel.transform.parent.gameObject.SetActive(false);
				}
			}

			// Time.deltaTime is scaled by Time.timeScale, so the Paused speed adds 0 and Double
			// adds twice the real frame time.
			elapsedTime += Time.deltaTime;
		}
	}

	/// <summary>
	/// The visual effect spawns now, and the spell's gameplay follows after its data delay. The
	/// coroutine is started by its method name, so renaming TriggerSpellLogic requires changing
	/// this string.
	/// </summary>
	private void PlaySpellEvent(SpellEvent evt)
	{
		evt.spell.SpawnEffect(TileMap.Instance.GetWorldPosFromTileLoc(evt.pos));
		StartCoroutine("TriggerSpellLogic", new Tuple<SpellEvent, float>(evt, Time.time + evt.spell.Data.delay));
	}

	/// <summary>
	/// Polls scaled Time.time once per frame until the deadline. If playback has finished in the
	/// meantime, nothing is spawned.
	/// </summary>
	private IEnumerator TriggerSpellLogic(Tuple<SpellEvent, float> data)
	{
		while (Time.time < data.Second)
		{
			yield return null;
		}

		if (IsPlaying)
		{
			data.First.spell.SpawnForReplay(data.First.entitiesHit, data.First.pos);
		}
	}

	/// <summary>
	/// Resetting ReplaySpeed restores Time.timeScale to 1 only when the speed was not already
	/// Normal, because that setter acts on change only.
	/// </summary>
	public void FinishPlayback()
	{
		IsPlaying = false;
		ReplaySpeed = Speed.Normal;

		if( ReplayComplete != null )
		{
			ReplayComplete(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Builds a fresh list on every call from the units of the tracked players.
	/// </summary>
	public IList<Unit> GetUnitsInBattle()
	{
		ELNERO_List<Unit> units = new ELNERO_List<Unit>();
		for( int i = 0; i < trackedUnits.Count; i++ )
			units.Add(trackedUnits[i].unit);
		return units;
	}

	/// <summary>
	/// Steps one unit through its parsed ActionLog. Marking a step elapsed is what completes the
	/// matching replay action in the unit's AI queue. deployAction is the log index at which the
	/// hidden unit is activated.
	/// </summary>
	class UnitPlayer
	{
		private int        deployAction;
		public int         lastActionIndex = -1;
		public float       lastTime;
		public Unit        unit;
		public ActionLog   actionLog = new ActionLog();

		public UnitPlayer(Unit unit, string actions, ReverseEntityMapping map)
		{
			this.unit = unit;
			actionLog.Parse(actions, map);

			// Empty log: never deploy. One entry starting at Vector2.one: never, otherwise index
			// 0. Two entries with the first not at Vector2.one: index 0. Otherwise the index of
			// the last leading plain ActionState at Vector2.one; for example [ActionState@one,
			// ActionState@one, Move] gives 1, and a non-matching first entry leaves 0.
			if (actionLog.Count == 0)
			{
				deployAction = int.MaxValue;
			}
			else if (actionLog.Count == 1)
			{
				if (actionLog[0].startLocation == Vector2.one)
				{
					deployAction = int.MaxValue;
				}
			}
			else if (actionLog.Count == 2 && actionLog[0].startLocation != Vector2.one)
			{
				deployAction = 0;
			}
			else
			{
				for (int i = 0; i < actionLog.Count; i++)
				{
					if (actionLog[i].GetType() == typeof(ActionState) && actionLog[i].startLocation == Vector2.one)
					{
						deployAction = i;
					}
					else break;
				}
			}
		}

		/// <summary>
		/// Advances at most one action per call, so several due actions catch up over consecutive
		/// frames. The unit snaps to the start location on the first action and whenever the action
		/// type changes.
		/// </summary>
		public void Update(float elapsed)
		{
			int actionIndex = lastActionIndex + 1;
			if (actionIndex < actionLog.Count && actionLog[actionIndex].startTime <= elapsed)
			{
				if (lastActionIndex >= 0)
				{
					actionLog[lastActionIndex].elapsed = true; // mark action complete.
				}

				bool shouldJump = actionIndex == 0 || actionLog[lastActionIndex].GetType() != actionLog[actionIndex].GetType();
				lastActionIndex = actionIndex;

				if (shouldJump)
				{
					TileMap.Instance.SetTileItemLocation(unit, actionLog[lastActionIndex].startLocation);
				}

			}

			lastTime = elapsed;

			// While lastActionIndex is -1 this never passes, because deployAction is at least 0.
			// An int.MaxValue deployAction keeps the unit hidden for the whole replay.
			if (lastActionIndex >= deployAction && !unit.gameObject.activeInHierarchy)
			{
				TileMap.Instance.SetTileItemLocation(unit, actionLog[lastActionIndex].startLocation);

				unit.gameObject.SetActive(true);
				unit.UpdateDrawOrder();

				// Check if bastion needs warband/barracks deploy fx
				// We need to replicate Unit.DeployToBattleMode logic

				CheckIfWarbandDeployEffectNeeded(unit.realm, unit.GetTeam(), unit.Data.location);
			}
		}

		/// <summary>
		/// Plays the deploy effect only once every unit sharing this location id is active. The
		/// effect is centred on their bounding box and scaled to its width plus 1: tiles at x 2 and
		/// 5 and y 1 and 3 give centre (3.5, 2) and scale 4. A single unit keeps its own tile
		/// position and scale Vector3.one.
		/// </summary>
		private void CheckIfWarbandDeployEffectNeeded(Realm realm, GameData.Team team, string locationId)
		{
			IList<GameData.UnitInstance> loc = null;
			if (realm != null)
			{
				loc = realm.UnitManager.FindUnitsByLocation(locationId);
			}

			if (loc != null)
			{
				if (loc.Count > 0 && loc[0].tile != null)
				{
					bool allUnitsInLocationAreDeployed = true;
					Vector3 pos = loc[0].tile.transform.position;
					float minX = pos.x, maxX = pos.x, minY = pos.y, maxY = pos.y;
					bool first = true;

					for (int i = 0; i < loc.Count; i++)
					{
						if (loc[i].tile == null || !loc[i].tile.gameObject.activeInHierarchy)
						{
							allUnitsInLocationAreDeployed = false;
							break;
						}

						if (first)
						{
							first = false;
							pos = loc[i].tile.transform.position;
							minX = pos.x;
							maxX = pos.x;
							minY = pos.y;
							maxY = pos.y;
						}
						else
						{
							if (loc[i].tile.transform.position.x < minX)
							{
								minX = loc[i].tile.transform.position.x;
							}
							if (loc[i].tile.transform.position.x > maxX)
							{
								maxX = loc[i].tile.transform.position.x;
							}
							if (loc[i].tile.transform.position.y < minY)
							{
								minY = loc[i].tile.transform.position.y;
							}
							if (loc[i].tile.transform.position.y > maxY)
							{
								maxY = loc[i].tile.transform.position.y;
							}
						}
					}

					if (allUnitsInLocationAreDeployed)
					{
						Vector3 deployFXPos = Vector3.one;
						if (loc.Count > 1)
						{
							pos = new Vector3(minX + ((maxX - minX)/2), minY + ((maxY - minY)/2), pos.z);

							float uniformScale = (maxX - minX) + 1;
							deployFXPos = new Vector3(uniformScale, uniformScale, uniformScale);
						}

						if (team == GameData.Team.Enemy && loc[0].tile is Unit)
						{
							// in PVP battles, the unit calls this method logic before the pve code
							// so this logic should exist only in unit's pve replay logic, and not pvp replay logic
							// this is bad and ideally we should (at a minimum) share this logic between the 2
							GameObject bastionarriveFX = ObjectManager.Instance.GetObject(((Unit)loc[0].tile).BastionDeployFXName);
							bastionarriveFX.transform.localScale = deployFXPos;
							bastionarriveFX.transform.position = pos;
						}
						else if (team == GameData.Team.Player && loc[0].tile is Unit)
						{
							GameObject unitDeployFX = ObjectManager.Instance.GetObject(((Unit)loc[0].tile).DeployFXName);
							unitDeployFX.transform.localScale = deployFXPos;
							unitDeployFX.transform.position = pos;
						}
					}
				}
			}
		}

		/// <summary>
		/// An empty log gives -1 &lt; -1, which is false, so that unit counts as finished at once.
		/// </summary>
		public bool IsPlaying
		{
			get
			{
				return lastActionIndex < actionLog.Count - 1;
			}
		}
	}

	/// <summary>
	/// Replays one building's facing log, at most one event per Update. Rotation and attack need
	/// the BuildingAnimator. Magic flags are set only when they differ, and a sound plays only when
	/// the building switches on: the shield sound in MAGIC_DEFENSIVE mode, the offensive sound
	/// otherwise.
	/// </summary>
	class BuildingPlayer
	{
		public int lastActionIndex = -1;
		public float lastTime;
		public Building building;
		public BuildingAnimator animator;
		public Animator magicBuildingAnimator;
		public EventLog facingLog = new EventLog();

		public void Update(float elapsed)
		{
			int eventIndex = lastActionIndex + 1;
			if( eventIndex < facingLog.Count && facingLog[eventIndex].startTime <= elapsed )
			{
				TimedEvent log = facingLog[eventIndex];

				if( animator != null )
				{
					if( log is FacingActionState )
					{
						animator.PlayRotate( (log as FacingActionState).facing );
					}
					else if( log is BuildingAttackAction )
					{
						building.FindLaunchPoint();
						animator.PlayAttack( null );
					}
				}

				if (magicBuildingAnimator != null)
				{
					if (log is BuildingMagicActiveAction)
					{
						BuildingMagicActiveAction magicAction = log as BuildingMagicActiveAction;
						if (magicBuildingAnimator.GetBool("Defensive") != magicAction.isDefensive)
						{
							magicBuildingAnimator.SetBool("Defensive", magicAction.isDefensive);
						}

						if (magicBuildingAnimator.GetBool("On") != magicAction.isOn)
						{
							magicBuildingAnimator.SetBool("On", magicAction.isOn);

							if (magicAction.isOn && building.Data.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE)
							{
								SoundManager.PlaySoundAndForget("global_magicbuilding_shield");
							}
							else if (magicAction.isOn)
							{
								SoundManager.PlaySoundAndForget("global_magicbuilding_offensive");
							}
						}
					}
				}

				// The cursor advances even when no animator handled the event, so unhandled events
				// are skipped rather than retried.
				lastActionIndex = eventIndex;
			}
			lastTime = elapsed;
		}
	}
}
