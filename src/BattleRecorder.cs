using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using MiniJSON;
using GarleVel.Battle;
using GarleVel.Battle.Replay;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;

/// <summary>
/// Listens to every combat entity and polls units and buildings each frame, building a line-based
/// text replay. Times are seconds since construction.
/// </summary>
public class BattleRecorder : ELNERO_MonoBehaviour, ICombatEntityListener {
    /// <summary>
    /// Written as the first line of the replay.
    /// </summary>
    public const string REPLAY_VERSION = "2"; // When the replay gets fundamentally changed BUMP THIS, otherwise log parsing will probably break
    
    private float startTime;
    private GameData.RealmInstance attackerRealmSnapshot;
    private GameData.RealmInstance defenderRealmSnapshot;
    private string battleId;

    public string logPath { get; private set; }

    /// <summary>
    /// Ids are "p" or "e" plus one counter shared by both teams, e.g. p1, p2, e3, so no two ids
    /// clash.
    /// </summary>
    private EntityMapping entityIds = new EntityMapping(); // Map our runtime objects to unique string id's for serialization

    private ELNERO_List<UnitRecorder> trackedUnits = new ELNERO_List<UnitRecorder>(40); // Random guestimate at what the max number of units can reasonably be - to avoid allocations
    private ELNERO_List<BuildingRecorder> trackedBuildings = new ELNERO_List<BuildingRecorder>(20); // Random guestimate at what the max number of buildings can reasonably be - to avoid allocations

    private ELNERO_List<HitEvent> hits = new ELNERO_List<HitEvent>(200); // Random guestimate at what the max number of events can reasonably be - to avoid allocations
    private ELNERO_List<ChargeEvent> charges = new ELNERO_List<ChargeEvent>(200); // Random guestimate at what the max number of events can reasonably be - to avoid allocations
    private ELNERO_List<HealEvent> heals = new ELNERO_List<HealEvent>(40); // Random guestimate at what the max number of events can reasonably be - to avoid allocations
    private ELNERO_List<AttackEvent> attacks = new ELNERO_List<AttackEvent>(200); // Random guestimate at what the max number of events can reasonably be - to avoid allocations
    
    // Battle events
    private EventLog battleEvents = new EventLog();
    
    // These are set by BattleManager
    public int GoldLootAvailable { get; set; }
    public int IroniteLootAvailable { get; set; }
    
    /// <summary>
    /// Must be built while a battle is set up: it reads BattleManager's enemy realm and battle id,
    /// and the start time here is the zero point for every recorded time.
    /// </summary>
    public BattleRecorder() {
        startTime = Time.time;
        
        BattleManager bm = BattleManager.Instance;
        Realm opp = bm.EnemyRealm;
        
        // These are used later to reconstruct battles, so we make sure that we clone any _data_ object that
        // may be modified during battle so we're sure to have correct values to replay.
        defenderRealmSnapshot = opp.data.CloneForReplay();
        
        // Post-battles for brand new players the data journal doesn't exist, so make sure to use the data from the PlayerDataManager which will have all the correct data (in this case all default). 
        attackerRealmSnapshot = PlayerDataManager.Instance.GetActiveRealm().data.CloneForReplay();
        
        battleId = bm.BattleId;
        
        // Resolves to a Temp folder two levels above the streaming assets folder, with a file name
        // like battle.<battleId>.txt.
        logPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Application.streamingAssetsPath, ".."), ".."), "Temp"), string.Format("battle.{0}.txt", battleId));
    }
    
    
    /// <summary>
    /// Call once with every entity. Registering as listener and assigning ids both happen here, so
    /// entities added later have no id and are not tracked.
    /// </summary>
    public void Initialize(IDictionary<GameData.Team, ELNERO_List<ICombatEntity>> combatEntities) {
        int entityCount = 0;
        // Loop through all the entities and generate unique id's for each.
        foreach (KeyValuePair<GameData.Team, ELNERO_List<ICombatEntity>> pair in combatEntities) {
            ELNERO_List<ICombatEntity> entities = pair.Value;
            for (int i = 0; i < entities.Count; ++i) {
                ICombatEntity entity = entities[i];
                entity.RegisterListener(this);
                
                if (pair.Key == GameData.Team.Player) {
                    entityIds.Add(entity, "p" + ++entityCount);
                } else {
                    entityIds.Add(entity, "e" + ++entityCount);
                }
                
                if (entity is Unit) {
                    UnitRecorder u = new UnitRecorder(this, entity as Unit);
                    trackedUnits.Add(u);
                } else if (entity is Building) {
                    BuildingRecorder b = new BuildingRecorder(this, entity as Building);
                    trackedBuildings.Add(b);
                }
            }
        }
    }
    
    public void RecordStars(int newCount) {
        battleEvents.Add(new BattleStarEvent(Elapsed, newCount));    
    }
    
    public void RecordLootCapture(GameData.ResourceCurrency resource, int amount) {
        battleEvents.Add(new LootEvent(Elapsed, resource, amount));
    }
    
    public void RecordRealmDamage(float percentDamaged) {
        battleEvents.Add(new RealmDamagedEvent(Elapsed, percentDamaged));
    }
    
    /// <summary>
    /// Subtracting the spell's delay moves the event back to the moment of the cast. With a 1.5 s
    /// delay recorded at 10 s, the event is stored at 8.5 s.
    /// </summary>
    public void RecordSpell(Spell spell, Vector2 pos, IList<ICombatEntity> entitiesHit) {
        // Spell events are recorded after the spell effect goes off, so we want to mark the actual start of it
        battleEvents.Add(new SpellEvent(Elapsed - spell.Data.delay, spell, pos, entitiesHit));
    }
    
    
    
    // strings are better for Unity because they don't have to be converted from UTF8 at runtime, but TextWriter is useful in that it lets
    // us just have a writer object that informs whether we want to write to a file or in memory or compressed etc without other code needing to care.
    public void Serialize(bool saveRealmSnapshots) {
        using (var file = File.CreateText(logPath)) {
            Serialize(file, saveRealmSnapshots);
        }
    }
    
    public void Serialize() {
        Serialize(true);
    }
    

    /// <summary>
    /// Writes one "key:value" line per section. List sections are joined with ';' and have no
    /// trailing separator, so an empty list gives just "hits:" and an empty line body.
    /// </summary>
    public void Serialize(TextWriter file, bool saveRealmSnapshots) {
        string appVersion = "notset";
        if (NetworkManager.Exists() && NetworkManager.Instance.VersionInfo != null) {
            appVersion = NetworkManager.Instance.VersionInfo.CurrentAppVersion;
        } 
        
        // It's JSON's fault that we have to make the format this non-standard - JSON requires either an object or array at the top level but
        // that would balloon the save size making it infeasible to transmit the replay via APN's.
        file.WriteLine( "version:{0}", REPLAY_VERSION );
        file.WriteLine( "gameversion:{0}", appVersion );

        if (saveRealmSnapshots) {
            file.WriteLine("attacker:{0}", Json.Serialize(attackerRealmSnapshot.Encode(true))); // We encode it for replay so that multiplier values are consistent with what they should be. 
            file.WriteLine("defender:{0}", Json.Serialize(defenderRealmSnapshot.Encode(true)));
        }
        file.WriteLine("loot:{0},{1}", GoldLootAvailable, IroniteLootAvailable );
        // Elapsed is read while writing, so this gives the battle length only if called when the
        // battle ends.
        file.WriteLine("duration:{0:F2}", Elapsed ); // Note this needs to come at the end of the battle
        file.WriteLine( "entity_map:{0}", entityIds.ToString() );
        
        file.Write( "attacks:" );
        for (int i = 0; i < attacks.Count; ++i) {
            file.Write( "{0}{1}", attacks[i].ToString( entityIds ), (i + 1 >= attacks.Count) ? string.Empty : ";" );
        }
        file.WriteLine();
        
        file.Write( "hits:" );
        for (int j = 0; j < hits.Count; ++j) {
            file.Write( "{0}{1}", hits[j].ToString( entityIds ), (j + 1 >= hits.Count) ? string.Empty : ";" );
        }
        file.WriteLine();
        
        file.Write( "heals:" );
        for (int j = 0; j < heals.Count; ++j) {
            file.Write( "{0}{1}", heals[j].ToString( entityIds ), (j + 1 >= heals.Count) ? string.Empty : ";" );
        }
        file.WriteLine();
        
        file.Write( "charges:" );
        for (int j = 0; j < charges.Count; ++j) {
            file.Write( "{0}{1}", charges[j].ToString( entityIds ), (j + 1 >= charges.Count) ? string.Empty : ";" );
        }
        file.WriteLine();
        
        file.WriteLine( "events:{0}", battleEvents.ToString( entityIds ) );
        
        // Each active unit gets a final state stamped at the current time before its log is
        // written, so a replay knows where it stood at the end.
        for (int i = 0; i < trackedUnits.Count; ++i) {
            UnitRecorder u = trackedUnits[i];
            if (u.unit.gameObject.activeSelf) {
                u.actionLog.Add(new ActionState(Elapsed, u.unit));    
            }
            file.WriteLine( string.Format( "{0}:{1}", entityIds[u.unit], u.actionLog.ToString( entityIds ) ) );
        }
        
        for (int i = 0; i < trackedBuildings.Count; ++i) {
            BuildingRecorder b = trackedBuildings[i];
            // Buildings whose log is empty get no line at all.
            if (b.facingLog.Count > 0) {
                file.WriteLine( "{0}:{1}", entityIds[b.building], b.facingLog.ToString( entityIds ) );    
            }
        }
    }
    /// <summary>
    /// With compress true, the UTF-8 bytes are gzipped and base64-encoded; otherwise the plain text
    /// is returned.
    /// </summary>
    public string Encode(bool compress) {
        string riv;
        
        using (var buffer = new StringWriter()) {
            Serialize(buffer, true);
            riv = buffer.GetStringBuilder().ToString();
        }
        
        if (compress) {
            byte[] encodedAsUtf8 = Encoding.UTF8.GetBytes(riv);
            using (MemoryStream compressed = new MemoryStream( riv.Length )) {
                using (GZipOutputStream writer = new GZipOutputStream( compressed, riv.Length )) { // start with as much space as the uncompressed string
                    // Keeps the MemoryStream open after the gzip stream is disposed; disposing the
                    // gzip stream flushes the data before the buffer is read.
                    writer.IsStreamOwner = false;
                    writer.Write( encodedAsUtf8, 0, encodedAsUtf8.Length );
                }
                // GetBuffer can be longer than the data, so only the first Length bytes are
                // encoded.
                riv = Convert.ToBase64String( compressed.GetBuffer(), 0, (int) compressed.Length );
            }
        }
                
        return riv;
    }
    
    void OnDestroy() {
        Cleanup();
    }

    /// <summary>
    /// Nulls every collection, so the recorder cannot be serialized or updated after this;
    /// OnDestroy also runs it.
    /// </summary>
    public void Cleanup() {
        entityIds.Clear(); entityIds = null;
        
        for (int i = 0; i < trackedUnits.Count; ++i) {
            if (trackedUnits[i] != null) {
                trackedUnits[i].Cleanup();
            }
        }
        trackedUnits.Clear(); trackedUnits = null;
        
        for (int i = 0; i < trackedBuildings.Count; ++i) {
            if (trackedBuildings[i] != null) {
                trackedBuildings[i].Cleanup();
            }
        }
        trackedBuildings.Clear(); trackedBuildings = null;

        hits.Clear(); hits = null;
        charges.Clear(); charges = null;
        heals.Clear(); heals = null;
        attacks.Clear(); attacks = null;
        battleEvents.Clear(); battleEvents = null;

        attackerRealmSnapshot.Cleanup(); attackerRealmSnapshot = null;
        defenderRealmSnapshot.Cleanup(); defenderRealmSnapshot = null;
    }
    
    void Update() {
        for (int i = 0; i < trackedUnits.Count; ++i) {
            trackedUnits[i].Update();
        }
        for (int i = 0; i < trackedBuildings.Count; ++i) {
            trackedBuildings[i].Update();
        }
    }

    private float Elapsed {
        get { return Time.time - startTime; }
    }
    
    /// <summary>
    /// Follows one unit's AI and logs a state every time its current action changes, plus a deploy
    /// entry when it first turns active.
    /// </summary>
    private class UnitRecorder {
        public Unit unit;
        public BattleAction lastAction;
        public ActionLog actionLog = new ActionLog();
        private BattleRecorder owner;
        private bool deployed;

        public UnitRecorder(BattleRecorder recorder, Unit entity) {
            owner = recorder;
            unit = entity;
            deployed = false;
            // Units with AI log their current action at once; others are logged as deployed only
            // if already active.
            if (unit.AiSystem != null) {
                LogAction(unit.AiSystem.CurrentAction);    
            } else if (unit.GetGameObject().activeInHierarchy) {
                LogAction(null);
                deployed = true;
            }
        }
        
        public void Update() {
            if (!deployed && unit.GetGameObject().activeInHierarchy) { // 'deployed is here to avoid update calling GetGameObject every time'
                LogAction(null);
                deployed = true;
            }
            
            if (unit.AiSystem != null) {
                BattleAction action = unit.AiSystem.CurrentAction;

                if (action != lastAction) {
                    LogAction(unit.AiSystem.CurrentAction);    
                } else if (lastAction is MoveAction && actionLog.Count > 0 /* First log is deploy, no MoveActionState  */) {
                    // Not complete, but potential fix for some known move bugs - this doesn't detect two orders in the same frame, but might at least make those replay as random movement instead of not moving at all
                    // More robust would be to make the override order action just call a function on the order system that clears the current action, forcing the ai system to fetch a new one, instead of doing it after orders are given,
                    // or even more robust if the onOrder function did the same thing.
                    MoveAction m = (MoveAction)lastAction;
                    MoveActionState logState = actionLog[actionLog.Count - 1] as MoveActionState;
                    Vector2 movementTarget = m.CurrentTarget;
                    if (logState != null && logState.moveTarget != movementTarget && movementTarget.x != float.MinValue && movementTarget.x != float.MinValue) {
                        LogAction(lastAction);
                    }
                }
            }
        }

        /// <summary>
        /// Null is logged as a deploy. A special ability with no ability, or an action of another
        /// type, is not logged, yet still becomes lastAction so it is not tried again each frame.
        /// </summary>
        private void LogAction(BattleAction action) {
            if (action == null) {
                // Log as Deploy
                actionLog.Add(new ActionState(owner.Elapsed, unit));
            } else if (action is MoveAction) {
                MoveAction m = action as MoveAction;
                actionLog.Add(new MoveActionState(owner.Elapsed, m));
            } else if (action is AttackAction) {
                actionLog.Add(new AttackActionState(owner.Elapsed, action as AttackAction));
            } else if (action is JumpAction) {
                actionLog.Add(new JumpActionState(owner.Elapsed, action as JumpAction));
            } else if (action is SpecialAbilityAction) {
                SpecialAbilityAction special = action as SpecialAbilityAction;
                if (special.ability != null) {
                    actionLog.Add(new SpecialAbilityActionState(owner.Elapsed, special));
                }
            }

            lastAction = action;
        }

        public void Cleanup() {
            actionLog.Clear();
        }
    }
    
    /// <summary>
    /// Polls a building's animator and logs changes of facing, each start of an attack, and changes
    /// of the magic "On"/"Defensive" flags.
    /// </summary>
    private class BuildingRecorder {
        public Building building;
        public BuildingAnimator animator;
        public EventLog facingLog = new EventLog();
        private BattleRecorder owner;
        private Animator magicBuildingAnimator;
        
        private Facing lastFacing;
        private bool wasAttacking = false;
        
        private bool isMagicAnimationOn = false;
        private bool isMagicAnimationDefensive = false;

        public BuildingRecorder(BattleRecorder recorder, Building entity) {
            owner = recorder;
            building = entity;
            lastFacing = Facing.NONE;
            animator = building.gameObject.GetComponent<BuildingAnimator>();
            if (animator != null) {
                lastFacing = animator.Facing;
            }
            
            if(building.HasTag("magic_building"))
            {
                magicBuildingAnimator = building.gameObject.GetComponent<Animator>();
            }
        }
        
        public void Update() {
            if (building != null && building.IsAlive() && animator != null) {
                Facing newFacing = animator.Facing;

                if (newFacing != lastFacing) {
                    facingLog.Add(new FacingActionState(owner.Elapsed, newFacing));
                    lastFacing = newFacing;
                }
                
                bool attacking = animator.CurrentAnimation == BuildingAnimator.AnimationTypes.Attack;
                // Only the rising edge is logged, so one attack animation gives one entry however
                // many frames it lasts.
                if (attacking && !wasAttacking) {
                    facingLog.Add(new BuildingAttackAction(owner.Elapsed));
                }
                wasAttacking = attacking;
                
                // LOG MAGIC BUILDING
                if(magicBuildingAnimator != null)
                {
                    bool isMagicOn = magicBuildingAnimator.GetBool("On");
                    bool isMagicDefensive = magicBuildingAnimator.GetBool("Defensive");
                    
                    if(isMagicOn != isMagicAnimationOn || isMagicDefensive != isMagicAnimationDefensive)
                    {
                        isMagicAnimationOn = isMagicOn;
                        isMagicAnimationDefensive = isMagicDefensive;
                        facingLog.Add(new BuildingMagicActiveAction(owner.Elapsed, isMagicOn, isMagicDefensive));
                    }
                }
            } else if( building != null && ! building.IsAlive() && magicBuildingAnimator != null) {
                // Magics active when this happens so make sure it gets recorded
                bool isMagicOn = magicBuildingAnimator.GetBool("On");
                bool isMagicDefensive = magicBuildingAnimator.GetBool("Defensive");
                if (isMagicOn != isMagicAnimationOn || isMagicDefensive != isMagicAnimationDefensive) {
                    isMagicAnimationOn = isMagicOn;
                    isMagicAnimationDefensive = isMagicDefensive;
                    facingLog.Add(new BuildingMagicActiveAction(owner.Elapsed, isMagicOn, isMagicDefensive));
                }
            }
        }

        public void Cleanup() {
            facingLog.Clear();
        }
    }
    
    /// <summary>
    /// Adds a deploy state to the matching unit; entities that are not tracked units are ignored.
    /// </summary>
    public void OnDeployed(ICombatEntity entity) {
        for (int i = 0; i < trackedUnits.Count; ++i) {
            UnitRecorder u = trackedUnits[i];
            if (u.unit == entity as Unit) {
                u.actionLog.Add(new ActionState(Elapsed, u.unit));
                break;
            }
        }
    }
    public void OnAttackStarted(ICombatEntity entity, ICombatEntity target) {
        attacks.Add(new AttackEvent(Elapsed, entity, target));
    }
    public void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor) {
        hits.Add(new HitEvent(Elapsed, aggressor, entity, damage));
    }
    public void OnHeal(ICombatEntity entity, int healAmount) {
        heals.Add(new HealEvent(Elapsed, entity, healAmount));
    }
    
    public void OnDeath(ICombatEntity entity) {
        if (entity is Unit) {
            Unit unit = entity as Unit;
            if (unit.Data.damageTaken < unit.Data.maxHitPoints) {
            }
        }
    }
    public void OnOrderReceived(ICombatEntity entity, Order order) {
    }
    public void OnPlanningComplete(ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions) {
    }
    public void OnTargetDestroyed(ICombatEntity fromEntity, ICombatEntity destroyedEntity) {
    }
    
    public void ChangeCharge(ICombatEntity entity, int charge) {
        charges.Add(new ChargeEvent(Elapsed, entity, charge));
    }
    
    public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect) {
        battleEvents.Add(new TempEffectEvent(Elapsed, entity, effect, false));
    }
    
    public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect) {
        battleEvents.Add(new TempEffectEvent(Elapsed, entity, effect, true));
    }
}
