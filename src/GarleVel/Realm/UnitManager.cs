/*
 * Tracks a realm's units and warbands. Units are held by id in a dictionary supplied by the
 * caller. Warbands are held by a prefixed id in their own map and are also sorted into player,
 * enemy and generated lists. Construction registers saved bastion and barracks warbands, sets unit
 * levels from the realm's technology, loads the faction's unit templates sorted by display order,
 * and subscribes to upgrade events so that levels refresh. The Get...Warband methods create and
 * register missing warbands on demand, and the Fill methods place units into warbands according to
 * the building each unit is located at.
 */
using System.Collections.Generic;
using GameData;
namespace GarleVel.Realm {

    public class UnitManager {
        /// <summary>
        /// A per-template warband's map key is this prefix followed by the template id, e.g.
        /// template "archer" gives "generated_archer".
        /// </summary>
        const string UNITTYPE_WARBAND_PREFIX = "generated_";
        /// <summary>
        /// The bastion and barracks keys are the prefix plus a building id, so one building id
        /// yields a different key for each kind of warband.
        /// </summary>
        public const string BASTION_WARBAND_PREFIX = "bastion_";
        public const string BARRACKS_WARBAND_PREFIX = "barracks_";

        /// <summary>
        /// Supplies technology levels, the faction, buildings and the saved warband list. Several
        /// methods fall back to the active realm when this field is null.
        /// </summary>
        Realm realm;

        /// <summary>
        /// This is the caller's dictionary, not a copy: AddUnit, RemoveUnit and
        /// ClearAllUnitsAndWarbands change it directly.
        /// </summary>
        IDictionary<string, UnitInstance> unitMap;
        /// <summary>
        /// Holds every registered warband by prefixed id. The three lists below divide the same
        /// instances by kind, so AddWarband and RemoveWarband must keep the map and the lists in
        /// step.
        /// </summary>
        IDictionary<string, WarbandInstance> warbandMap;
        
        List<WarbandInstance> allPlayerWarbands = new List<WarbandInstance>();
        List<WarbandInstance> allEnemyWarbands = new List<WarbandInstance>();
        /// <summary>
        /// AddWarband puts a warband here whenever generatedWarband is set, regardless of its team.
        /// </summary>
        List<WarbandInstance> allGeneratedWarbands = new List<WarbandInstance>();
        /// <summary>
        /// Holds the realm faction's templates sorted by displayOrder. allFactionTemplateLookup
        /// maps each template id to its index in this list, so the two must always be rebuilt
        /// together.
        /// </summary>
        ELNERO_List<UnitTemplate> allFactionTemplates = new ELNERO_List<UnitTemplate>();
        IDictionary<string, int> allFactionTemplateLookup = new Dictionary<string, int>();

        /// <summary>
        /// Only warbands flagged as barracks or bastion are registered. Every other warband is
        /// removed from the caller's list in place. The removal is batched after the loop because
        /// removing items inside the foreach would invalidate its enumerator.
        /// </summary>
        public UnitManager(Realm owner, IDictionary<string, UnitInstance> unitInstances, List<WarbandInstance> warbandInstances) {
            realm = owner;
            unitMap = unitInstances;
            warbandMap = new Dictionary<string, WarbandInstance>();

            // explicitly delete any warband that isnt a bastion, barracks, or generated warband. otherwise they get recreated and cause problems
            List<WarbandInstance> warbandsToRemove = new List<WarbandInstance>();
            foreach(WarbandInstance warband in warbandInstances) {
                if( warband.barracksWarband || warband.bastionWarband ) {
                    AddWarband(warband);
                } else {
                    warbandsToRemove.Add(warband);
                }
            }
            if( warbandsToRemove.Count > 0 ) {
                warbandInstances.RemoveAll(w => warbandsToRemove.Contains(w));
            }

            // Order matters here. Setting levels needs realm and unitMap already assigned, and
            // loading templates needs realm.faction. Subscribing last means the upgrade handler
            // only ever runs on a fully built manager.
            UpdateUnitLevels();
            LoadAllUnitTemplates();
            Subscribe();
        }
        
        /// <summary>
        /// Returns the live sorted list rather than a copy. Reordering or changing it would make
        /// allFactionTemplateLookup point at the wrong indices.
        /// </summary>
        public ELNERO_List<UnitTemplate> FactionTemplates {
            get {
                return allFactionTemplates;
            }
        }
        
        public void Subscribe() {
            Dispatcher.Subscribe<UnitUpgradedEventArgs>(UnitUpgraded);
        }
        
        public void Unsubscribe() {
            Dispatcher.Unsubscribe<UnitUpgradedEventArgs>(UnitUpgraded);
        }

        ~UnitManager() {
            Unsubscribe();
        }
        
        //##############################################################################
        //##############################################################################
        // Unit levels depend on the upgrades the player purchased in the Tavern which are
        // stored in the UpgradeDatabase
        //
        // Event is sent when an Upgrade and Level is unlocked.
        //##############################################################################
        public void UnitUpgraded(object sender, UnitUpgradedEventArgs args) {
            //##############################################################################
            // UpdateUnitLevels will iterate over each unit's Upgrade list, and determine that
            // units current level.  It uses the UpgradeDatabase instance as the guide of
            // research levels and compares it to the given unit upgrade list.
            //##############################################################################
            if(unitMap != null)
                UpdateUnitLevels();
        }

        /// <summary>
        /// Units with disableUpgrades keep the level they already have. Every other unit takes the
        /// level the technology manager reports for its template, so all upgradable units of one
        /// template end up at the same level.
        /// </summary>
        void UpdateUnitLevels() {
            foreach(UnitInstance inst in unitMap.Values) {
                if(inst.disableUpgrades)
                    continue;

                inst.level = realm.TechnologyManager.GetUnitLevel(inst.template);
            }
        }

        void LoadAllUnitTemplates() {
            // Takes every entry in the unit template database and keeps those whose faction
            // matches the realm's faction.
            var db = ResourceManager.Instance.TemplateDatabase[TemplateDatabase.TemplateType.Unit];
            
            allFactionTemplates.Clear();
            foreach(var obj in db.Values) {
                var template = obj as UnitTemplate;
                if(template.faction == realm.faction) {
                    allFactionTemplates.Add(template);
                }
            }
            // Sorting has to happen before the lookup is built, because the lookup stores
            // positions. For example, templates with displayOrder 3, 1 and 2 end up at indices 0,
            // 1 and 2 in the order 1, 2, 3.
            allFactionTemplates.Sort((a,b) => {return a.displayOrder.CompareTo(b.displayOrder);});
            
            allFactionTemplateLookup.Clear();
            for( int i = 0; i < allFactionTemplates.Count; ++i ) {
                // Dictionary.Add throws on a repeated key, so template ids within one faction must
                // be unique.
                allFactionTemplateLookup.Add(allFactionTemplates[i].id, i);
            }
        }

        /// <summary>
        /// Gets the counts of each unit template in the realm. Includes all faction unit
        /// </summary>
        /// <returns>List of tuples mapping unit templates to counts</returns>
        public List<Tuple<UnitTemplate, int>> GetUnitCounts(IList<UnitInstance> units = null) {
            // Starts with one (template, 0) pair per faction template, in display order, and then
            // tallies units against them. For example, three footmen and one archer give 3 and 1,
            // and every other template stays at 0.
            int tcount = allFactionTemplates.Count;
            List<Tuple<UnitTemplate, int>> counts = new List<Tuple<UnitTemplate, int>>(tcount);
            // Maps each template reference to its position in counts, so each unit can be tallied
            // without searching the list.
            Dictionary<UnitTemplate, int> lookup = new Dictionary<UnitTemplate, int>(tcount); // should get the template's referenced index much faster

            for( int i = 0, n = tcount; i < n; ++i ) {
                counts.Add(new Tuple<UnitTemplate, int>(allFactionTemplates[i], 0));
                lookup.Add(allFactionTemplates[i], i);
            }

            // When no list is given, every unit in unitMap is counted.
            IList<UnitInstance> allUnits = (units) != null ? units : GetAllUnits();
            for( int i = 0, n = allUnits.Count; i < n; ++i ) {
                UnitInstance ui = allUnits[i];
                // Units whose template belongs to another faction are skipped here; without this
                // check, indexing the lookup would throw KeyNotFoundException.
                if( allFactionTemplates.Contains(ui.template) ) {
                    counts[lookup[ui.template]].Second += 1;
                }
            }

            return counts;
        }
        
        //##########################################################################
        //##########################################################################
        // Creates a WarbandInstance used for storing each faction unit type
        //##########################################################################
        WarbandInstance CreateUnitTypeWarband(UnitTemplate template) {
            // The warband is named with a plural of the template name. "Footman" and "Bear
            // Cavalry" are special cases; any other name gets "s" appended, so "Archer" becomes
            // "Archers". Because it is flagged as generated, AddWarband files it under the
            // generated list.
            var wb = new WarbandInstance();
            wb.id = UnitTypeWarbandKey(template);
            if( template.name == "Footman" ) {
                wb.name = "Footmen";
            } else if( template.name == "Bear Cavalry" ) {
                wb.name = "Bear Cavalry";
            } else {
                wb.name = template.name + "s";
            }
            wb.generatedWarband = true;
            wb.bastionWarband = false;
            wb.icon = IconMappings.GetIcon(template.id);
            wb.Team = Team.Player;
            return wb;
        }

        WarbandInstance CreateBastionWarband(string bastionid) {
            // The Enemy team plus the non-generated flag put this warband into allEnemyWarbands
            // when it is added.
            var wb = new WarbandInstance();
            wb.id = BastionWarbandKey(bastionid);
            wb.name = wb.id; // not used
            wb.generatedWarband = false;
            wb.bastionWarband = true;
            wb.barracksWarband = false;
            wb.Team = Team.Enemy;
            
            return wb;
        }

        /// <summary>
        /// Creates a player-team barracks warband and picks its crest icon.
        /// </summary>
        WarbandInstance CreateBarracksWarband(string barracksId) {
            var wb = new WarbandInstance();
            wb.id = BarracksWarbandKey(barracksId);
            wb.generatedWarband = false;
            wb.bastionWarband = false;
            wb.barracksWarband = true;
            wb.Team = Team.Player;

            // find a random crest not being used by other barracks
            ELNERO_List<string> availableCrests = CrestFactionMappings.GetCrestsForFaction(Faction.ALL);
            var barracks = realm.BuildingManager.GetBuildingsWithTag("barracks");
            foreach( var bld in barracks ) {
                // Stops removing once a single crest remains, so removals never empty the list.
                // Several barracks may then share that last crest.
                if( availableCrests.Count <= 1 ) {
                    break;
                }
                if( bld.id == barracksId ) {
                    continue;
                }

                // Passes false so that looking up a sibling barracks never creates its warband.
                // Creating it would re-enter this method from inside itself.
                var otherwb = GetBarracksWarband(bld.id, false);

                if( otherwb != null ) {
                    availableCrests.Remove(otherwb.icon);
                }
            }
            
            wb.icon = availableCrests[0];
            
            return wb;
        }

        /// <summary>
        /// Returns null for a null id or an unknown id. Only the null case is logged.
        /// </summary>
        public WarbandInstance LookupWarband(string id) {
            WarbandInstance wb = null;

            if( id == null ) {
                UnityEngine.Debug.LogWarning("Can't lookup warband with null id");
                return wb;
            }

            if( !warbandMap.TryGetValue(id, out wb) ) {
                return wb;
            }

            return wb;
        }

        /// <summary>
        /// Puts the warband into exactly one list, checking in this order: generated, then enemy
        /// team, otherwise player.
        /// </summary>
        public void AddWarband(WarbandInstance wb) {
            if( wb == null ) {
                UnityEngine.Debug.LogWarning("Can't add null warband");
                return;
            }

            if( wb.generatedWarband ) {
                allGeneratedWarbands.Add(wb);
            } else if( wb.Team == Team.Enemy ) {
                allEnemyWarbands.Add(wb);
            } else {
                allPlayerWarbands.Add(wb);
            }

            // A repeated id is still added to its list above but keeps the earlier map entry, so
            // the map and the list can disagree.
            if( !warbandMap.ContainsKey(wb.id) ) {
                warbandMap.Add(wb.id, wb);
            } else {
                UnityEngine.Debug.LogWarning("Warband id already in map: " + wb.id);
            }

            // Also records the warband in the realm's saved warband list, unless it is already
            // there.
            if( !realm.data.warbandInstances.Contains(wb) ) {
                realm.data.warbandInstances.Add(wb);
            }
        }

        /// <summary>
        /// Finds the list to remove from with the same precedence AddWarband used to choose it.
        /// Nothing is removed from the realm's saved warband list here.
        /// </summary>
        public void RemoveWarband(string id) {
            if( id == null ) {
                UnityEngine.Debug.LogWarning("can't remove null warband");
                return;
            }

            var wb = LookupWarband(id);
            if( wb == null ) {
                return;
            }
            if( wb.generatedWarband ) {
                allGeneratedWarbands.Remove(wb);
            } else if( wb.Team == Team.Enemy ) {
                allEnemyWarbands.Remove(wb);
            } else {
                allPlayerWarbands.Remove(wb);
            }

            warbandMap.Remove(id);
        }

        /// <summary>
        /// Returns a fresh list, so callers may add or remove entries without affecting the map.
        /// The warband objects themselves are shared.
        /// </summary>
        public List<WarbandInstance> GetAllWarbands() {
            var wbs = new List<WarbandInstance>();
            wbs.AddRange(warbandMap.Values);
            return wbs;
        }

        /// <summary>
        /// Get-or-create: the first call for a template builds and registers its generated warband,
        /// and later calls return that same instance.
        /// </summary>
        public WarbandInstance GetUnitTypeWarband(UnitTemplate template) {
            string id = UnitTypeWarbandKey(template);
            
            WarbandInstance wb = null;
            if( !warbandMap.TryGetValue(id, out wb) ) {
                wb = CreateUnitTypeWarband(template);
                AddWarband(wb);
            }
            return wb;
        }

        /// <summary>
        /// Same get-or-create pattern, keyed by bastion id; a new bastion warband is on the Enemy
        /// team.
        /// </summary>
        public WarbandInstance GetBastionWarband(string bastionid) {
            string id = BastionWarbandKey(bastionid);
            
            WarbandInstance wb = null;
            if( !warbandMap.TryGetValue(id, out wb) ) {
                wb = CreateBastionWarband(bastionid);
                AddWarband(wb);
            }
            return wb;
        }

        /// <summary>
        /// With createIfNotFound false, a missing barracks warband comes back as null instead of
        /// being created.
        /// </summary>
        public WarbandInstance GetBarracksWarband(string barracksId, bool createIfNotFound = true) {
            string id = BarracksWarbandKey(barracksId);

            WarbandInstance wb = null;
            if( !warbandMap.TryGetValue(id, out wb) ) {
                if( createIfNotFound ) {
                    wb = CreateBarracksWarband(barracksId);
                    AddWarband(wb);
                }
            }
            return wb;
        }

        /// <summary>
        /// Looks up the barracks key first and then the bastion key, and never creates a warband. A
        /// location with both kinds gets its barracks warband.
        /// </summary>
        public WarbandInstance GetWarbandForLocation(string locationId) {
            WarbandInstance wb = null;

            string key = BarracksWarbandKey(locationId);
            if( !warbandMap.TryGetValue(key, out wb) ) {
                key = BastionWarbandKey(locationId);
                if( !warbandMap.TryGetValue(key, out wb) ) {
                    wb = null;
                }
            }

            return wb;
        }

        /// <summary>
        /// Returns the internal list itself; changes made through it bypass warbandMap.
        /// </summary>
        public List<WarbandInstance> GetPlayerWarbands() {
            return allPlayerWarbands;
        }

        public List<WarbandInstance> GetEnemyWarbands() {
            return allEnemyWarbands;
        }

        public List<WarbandInstance> GetGeneratedWarbands() {
            return allGeneratedWarbands;
        }

        public void FillPlayerWarbands() {

            // Get the available units and put them in the warband buckets
            FillPlayerWarbandsFromBarracks();
        }

        /// <summary>
        /// Gathers the units at bastions and guild halls and gives each one to the bastion warband
        /// keyed by its location.
        /// </summary>
        public void FillEnemyWarbands() {
            FillEnemyWarbands(GetAllAvailableEnemyUnits());
        }

        //##############################################################################
        //##############################################################################
        // Fills all player warbands which correspond with an "Active" barracks location
        // with those found in that barracks location
        //##############################################################################
        private void FillPlayerWarbandsFromBarracks()
        {
            // Uses the active realm when this manager has no realm.
            var realm = this.realm ?? PlayerDataManager.Instance.GetActiveRealm();

            var barracks = realm.BuildingManager.GetBuildingsWithTag("barracks");

            // When realm units are shown, bastion buildings join the locations, so units at
            // bastions are also placed in their bastion warbands.
            if(QualityManager.ShouldShowRealmUnits())
            {
                var bastions = realm.BuildingManager.GetBuildingsWithTag("bastion");
                //Concatenate Bastions to Barracks.
                for (int bstindex = 0; bstindex < bastions.Count; bstindex++)
                {
                    barracks.Add(bastions[bstindex]);
                }
            }

            IList<UnitInstance> units;
            for (int i = 0; i < barracks.Count; i++)
            {
                string location = barracks[i].id;
                units = this.FindUnitsByLocation(location);

                // Only warbands that already exist are filled, because GetWarbandForLocation never
                // creates one. Nothing is cleared first, so the units are added on top of any
                // already listed.
                WarbandInstance bastion = GetWarbandForLocation(location);
                if (bastion != null && units != null && units.Count > 0)
                {
                    for (int u = 0, ucount = units.Count; u < ucount; u++)
                    {
                        bastion.AddUnit(units[u].id);
                    }
                }
            }
        }

        //##############################################################################
        //##############################################################################
        // Fills Realm's player warbands with available player units
        //##############################################################################
        void FillPlayerWarbands(IList<UnitInstance> availableUnits) {

            // First clear the units in each warband.
            for( int i = 0; i < allGeneratedWarbands.Count; ++i ) {
                // Generated warbands are emptied first because every unit left over after the
                // template quotas is added back to them at the end.
                allGeneratedWarbands[i].unitIds.Clear();
            }

            if( availableUnits == null || availableUnits.Count < 1 ) {
                // available units is empty, we are done
                return;
            }

            // Fill bastion warbands with matching units (accounting for unit count)
            for( int i = 0; i < allPlayerWarbands.Count; ++i ) {

                // Each player warband takes, for each template id, up to its unitTemplates count
                // of matching units from availableUnits. For example, a quota of 2 footmen with 3
                // available takes two and leaves one.
                WarbandInstance wb = allPlayerWarbands[i] as WarbandInstance;
                if( wb == null )
                    continue;

                wb.unitIds.Clear();

                IDictionary<string, int> wbtemplatecounts = wb.unitTemplates;
                foreach( KeyValuePair<string, int> unitcount in wbtemplatecounts ) {
                    string templateid = unitcount.Key;

                    if( !string.IsNullOrEmpty(templateid) ) {
                        bool urfound = false;
                        int count = unitcount.Value;
                        // Repeats the scan until the quota is used up or no matching unit remains.
                        do // count unitcount value in case this warband has more than 1 of a unit
						{
                            urfound = false;

                            for( int j = 0; j < availableUnits.Count; ++j ) {
                                UnitInstance ur = availableUnits[j];
                                if( ur != null && ur.template.id == templateid ) {
                                    wb.AddUnit(ur.id);
                                    // Taking a unit removes it from the pool, so no unit fills two
                                    // slots. Breaking right after RemoveAt keeps the index valid,
                                    // and the next pass scans again from 0.
                                    availableUnits.RemoveAt(j);
                                    urfound = true;
                                    --count;
                                    break;
                                }
                            } // end j ( available units )
                        } while( urfound && count > 0 );
                    }
                }
            } // end i ( bastion warbands )

            // use a loop with no variables to compare to because in this scenario its fine to trust the server not to fubar itself
            while( availableUnits.Count > 0 ) {
                // Each leftover unit goes into its template's generated warband, which is created
                // on first use. The loop ends because every pass removes one entry, and the
                // caller's list is empty on return.
                WarbandInstance unitTypeWarband = GetUnitTypeWarband(availableUnits[0].template);
                unitTypeWarband.AddUnit(availableUnits[0].id);
                availableUnits.RemoveAt(0);
            }
        }
        //##############################################################################
        //##############################################################################
        // Fills Realm's enemy warbands with available enemy units
        //##############################################################################
        void FillEnemyWarbands(IList<UnitInstance> availableUnits) {
            // A null or empty list leaves every warband unchanged.
            if( availableUnits == null || availableUnits.Count < 1 )
                return;

            for( int i = 0; i < availableUnits.Count; ++i ) {
                UnitInstance u = availableUnits[i];
                // Units with an empty location are skipped. Any other location gets a
                // bastion-keyed warband created on demand, including guild hall locations.
                if (u.location == string.Empty)
                    continue;

                WarbandInstance wb = GetBastionWarband(u.location);
                wb.AddUnit(u.id);
            }
        }
        /// <summary>
        /// A null id returns null without logging, unlike the other lookups.
        /// </summary>
        public UnitInstance LookupUnit(string id) {
            if( id == null ) {
                return null;
            }

            UnitInstance unit = null;
            unitMap.TryGetValue(id, out unit);
            return unit;
        }

        /// <summary>
        /// Finds only templates of the realm's faction, through the index built in
        /// LoadAllUnitTemplates.
        /// </summary>
        public UnitTemplate LookupUnitTemplate(string id) {
            if( id == null ) {
                UnityEngine.Debug.LogWarning("Can't lookup null unit template");
                return null;
            }

            UnitTemplate tmp = null;
            int index = -1;
            if( allFactionTemplateLookup.TryGetValue(id, out index) ) {
                tmp = allFactionTemplates[index];
            }

            return tmp;
        }

        //##############################################################################
        //##############################################################################
        // Returns a list of Units at a given building location
        //##############################################################################
        public IList<UnitInstance> FindUnitsByLocation(string locationId) {
            // Scans a snapshot of all units and compares locations by string equality, returning a
            // new list. A null locationId matches units whose location is null.
            IList<UnitInstance> units = GetAllUnits();
            ELNERO_List<UnitInstance> filtered = new ELNERO_List<UnitInstance>();
            for (int i = 0; i < units.Count; ++i) {
                if (units[i].location == locationId) {
                    filtered.Add(units[i]);
                }
            }
            return filtered; 
        }

        /// <summary>
        /// If the id is already present, the stored unit stays and the new instance is ignored.
        /// </summary>
        public void AddUnit(UnitInstance unit) {
            if( unit == null ) {
                UnityEngine.Debug.LogWarning("Can't add null unit");
                return;
            }

            if( !unitMap.ContainsKey(unit.id) ) {
                unitMap.Add(unit.id, unit);
            }
        }

        /// <summary>
        /// When realm units are shown, the unit is also removed from the RealmUnitManager singleton
        /// before being removed from the map.
        /// </summary>
        public void RemoveUnit(UnitInstance unit) {
            if( unit == null ) {
                UnityEngine.Debug.LogWarning("Can't remove null unit");
                return;
            }

            if(QualityManager.ShouldShowRealmUnits()) {
                Singleton<RealmUnitManager>.Instance.RemoveUnit(unit);
            }

            unitMap.Remove(unit.unitId);
        }

        /// <summary>
        /// Copies the values, so callers such as ClearDeadUnits can remove units from the map while
        /// iterating the result.
        /// </summary>
        public IList<UnitInstance> GetAllUnits() {
            return new ELNERO_List<UnitInstance>(unitMap.Values);
        }

        /// <summary>
        /// Collects units located at any barracks; units at bastions are not included.
        /// </summary>
        public IList<UnitInstance> GetAllAvailablePlayerUnits() {
            var realm = this.realm ?? PlayerDataManager.Instance.GetActiveRealm();
            
            var barracks = realm.BuildingManager.GetBuildingsWithTag("barracks");

            ELNERO_List<UnitInstance> result = new ELNERO_List<UnitInstance>();
            for (int i = 0; i < barracks.Count; ++i) {
                result.AddRange(FindUnitsByLocation(barracks[i].id));
            }

            return result;
        }

        /// <summary>
        /// Adds up each barracks' own unit capacity.
        /// </summary>
        public int GetTotalUnitCapacity() {
            var realm = this.realm ?? PlayerDataManager.Instance.GetActiveRealm();

            var barracks = realm.BuildingManager.GetBuildingsWithTag("barracks");
            int sum = 0;
            for (int i = 0; i < barracks.Count; ++i) {
                sum += barracks[i].GetUnitCapacity();
            }

            return sum;
        }

        /// <summary>
        /// Adds up StoredUnitsSize across barracks. Together with GetTotalUnitCapacity, this gives
        /// the remaining barracks space as the difference.
        /// </summary>
        public int GetTotalUnitCapacityUsed() {
            var realm = this.realm ?? PlayerDataManager.Instance.GetActiveRealm();

            var barracks = realm.BuildingManager.GetBuildingsWithTag("barracks");
            int sum = 0;
            for (int i = 0; i < barracks.Count; ++i) {
                sum += barracks[i].StoredUnitsSize;
            }

            return sum;
        }

        /// <summary>
        /// Units at bastions come first in the result, followed by units at guild halls.
        /// </summary>
        public IList<UnitInstance> GetAllAvailableEnemyUnits() {
            var realm = this.realm ?? PlayerDataManager.Instance.GetActiveRealm();
            
            var bastions = realm.BuildingManager.GetBuildingsWithTag("bastion");

            ELNERO_List<UnitInstance> result = new ELNERO_List<UnitInstance>();
            for (int i = 0; i < bastions.Count; ++i)
                result.AddRange(FindUnitsByLocation(bastions[i].id));

            var guildHalls = realm.BuildingManager.GetBuildingsWithTag("guild_hall");
            for (int i = 0; i < guildHalls.Count; ++i)
                result.AddRange(FindUnitsByLocation(guildHalls[i].id));

            return result;
        }

        /// <summary>
        /// Sums storageCost times count for each template entry, with each template found by linear
        /// search. Ids that are not faction templates add nothing. For example, 3 units of cost 2
        /// plus 1 unit of cost 5 give 11.
        /// </summary>
        public int GetUsedCapacity(WarbandInstance wb) {
            int count = 0;
            foreach( KeyValuePair<string, int> pair in wb.unitTemplates ) {
                UnitTemplate ut = null;
                for( int i = 0; i < allFactionTemplates.Count; ++i ) {
                    if( allFactionTemplates[i].id == pair.Key ) {
                        ut = allFactionTemplates[i];
                        break;
                    }
                }
                if( ut != null ) {
                    count += (ut.storageCost * pair.Value);
                }
            }

            return count;
        }

        /// <summary>
        /// Capacity is unbounded: the warband argument is ignored and Int32.MaxValue is returned.
        /// </summary>
        public int GetMaximumCapacity(WarbandInstance wb) {
            return System.Int32.MaxValue;
        }

        static string UnitTypeWarbandKey(UnitTemplate template) {
            return UNITTYPE_WARBAND_PREFIX + template.id;
        }

        static string BastionWarbandKey(string bastionid) {
            return BASTION_WARBAND_PREFIX + bastionid;
        }

        static string BarracksWarbandKey(string barracksId) {
            return BARRACKS_WARBAND_PREFIX + barracksId;
        }
        
        // remove injured, dead units
        public void ClearDeadUnits(bool includeInjuredUnits) {

            // Iterates a copy taken from GetAllUnits, so RemoveUnit can change unitMap during the
            // loop.
            IList<UnitInstance> units = GetAllUnits();

            for( int i = 0; i < units.Count; ++i ) {
                if( units[i].IsDead() || (includeInjuredUnits && units[i].IsInjured()) ) {
                    RemoveUnit(units[i]);
                }
            }
        }

        /// <summary>
        /// Also empties the unit dictionary shared with the caller. The template list and the
        /// realm's saved warband list are left as they are.
        /// </summary>
        public void ClearAllUnitsAndWarbands() {
            if( unitMap != null ) {
                unitMap.Clear();
            }

            if( warbandMap != null ) {
                warbandMap.Clear();
            }

            if( allGeneratedWarbands != null ) {
                allGeneratedWarbands.Clear();
            }

            if( allPlayerWarbands != null ) {
                allPlayerWarbands.Clear();
            }

            if( allEnemyWarbands != null ) {
                allEnemyWarbands.Clear();
            }
        }

        /// <summary>
        /// Returns the average technology level per unit, weighted by count. For example, 2 units
        /// at level 3 and 1 at level 6 give (6 + 6) / 3 = 4. Unknown templates are ignored, and an
        /// empty warband gives 0.
        /// </summary>
        public float GetWarbandStrength(WarbandInstance wb) {
            int strsum = 0;
            int ccount = 0;
            foreach( var uc in wb.unitTemplates ) {
                var template = LookupUnitTemplate(uc.Key);
                if( template != null ) {
                    strsum += realm.TechnologyManager.GetUnitLevel(template) * uc.Value;
                    ccount += uc.Value;
                }
            }

            return ccount > 0 ? (float)strsum / (float)ccount : 0;
        }

        /// <summary>
        /// Returns the average level of units at a building. The loop index doubles as the unit
        /// count, so a unit without a template raises the count but adds nothing to the sum.
        /// </summary>
        public float GetUnitStrengthForBuilding(string locationId) {
            int strvals = 0;
            int ccount = 0;

            var units = FindUnitsByLocation(locationId);
            for( ccount = 0; ccount < units.Count; ++ccount ) {
                var template = units[ccount].template;
                if( template != null ) {
                    strvals += realm.TechnologyManager.GetUnitLevel(template);
                }
            }

            return ccount > 0 ? (float)strvals / (float)ccount : 0;
        }
    }
}
