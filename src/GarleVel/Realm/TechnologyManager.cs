/*
 * Tracks a realm's completed research as an index from template id to research type to the highest
 * level reached, built from stored research ids at construction and written back to
 * realm.data.completedResearch after each completion. Level-1 research for units and spells is
 * granted automatically whenever the realm meets its requirements, on reset and whenever a
 * barracks, bastion, stronghold or academy is upgraded or finished, firing unlock events in the
 * latter case. Other queries derive current levels, look up the next level's research template,
 * sum unit stat modifiers and list trainable units and buildable spells. GetStrongholdUnlocks
 * compares building limits and requirements between two stronghold levels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using GameData;

namespace GarleVel.Realm
{
	/// <summary>
	/// This class handles managing and researching technologies or unit improvements.
	/// </summary>
    public class TechnologyManager
    {
		/// <summary>
		/// Positions in a research id split on '.': "archer.armor.2" gives template id, type and
		/// level, while a two-part id like "archer.3" has its level at position 1.
		/// </summary>
		private const int TEMPLATE_ID_IDX = 0;
		private const int TYPE_IDX = 1;
		private const int LEVEL_IDX = 2;
		/// <summary>
		/// Type key used for basic "id.level" research, which records the item's own level rather
		/// than an improvement.
		/// </summary>
		private const string LEVEL_TYPE = "level";
		
       /// <summary>
       /// Template id to (type to highest level); e.g. "archer.3" and "archer.armor.2" give
       /// researchIndex["archer"] = { level: 3, armor: 2 }.
       /// </summary>
       private Dictionary<string, Dictionary<string, int>> researchIndex = new Dictionary<string, Dictionary<string, int>>();
 
		private Realm realm;

		public TechnologyManager(Realm owner, IList<string> completedResearch)
		{
			this.realm = owner;
			foreach (string completed in completedResearch) {	
				this.indexResearchItem(completed);
			}

			// Subscribes only after the index is filled, so building events handled from here on
			// see the stored research.
			this.Subscribe();
		}

		public void Subscribe() {
			Dispatcher.Subscribe<BuildingUpgradedEventArgs>(new Dispatcher.Event<BuildingUpgradedEventArgs>.Handler(this.OnBuildingUpgrade));
			Dispatcher.Subscribe<BuildingConstructionCompleteEventArgs>(new Dispatcher.Event<BuildingConstructionCompleteEventArgs>.Handler(this.OnBuildingComplete));
		}

		public void Unsubscribe() {
			Dispatcher.Unsubscribe<BuildingUpgradedEventArgs>(new Dispatcher.Event<BuildingUpgradedEventArgs>.Handler(this.OnBuildingUpgrade));
			Dispatcher.Unsubscribe<BuildingConstructionCompleteEventArgs>(new Dispatcher.Event<BuildingConstructionCompleteEventArgs>.Handler(this.OnBuildingComplete));
		}

		~TechnologyManager() {
			this.Unsubscribe();
		}

		public void OnBuildingUpgrade(System.Object sender, BuildingUpgradedEventArgs args) {
			// Only these building kinds can change level-1 requirements, so other upgrades skip
			// the re-check.
			if( args.template.HasAnyTag(new string[] { "barracks", "bastion", "stronghold", "academy" }) ) {
				this.VerifyBaseTechnologies(true);
			}
		}

		public void OnBuildingComplete(System.Object sender, BuildingConstructionCompleteEventArgs args) {
			if( args.bldg.template.HasAnyTag(new string[] { "barracks", "bastion", "stronghold", "academy" }) ) {
				this.VerifyBaseTechnologies(true);
			}
		}

		/// <summary>
		/// Reset the technology tree.
		/// </summary>
		public void ResetTechnologies() {
			// Only base level-1 research for currently met requirements comes back; unlock events
			// are not fired here.
			this.researchIndex.Clear();
			VerifyBaseTechnologies();
		}

		/// <summary>
		/// Validates the base technologies from the templates.
		/// </summary>
		/// <param name="trackUnlocks">Whether to fire unlock events for newly available units and spells.</param>
		public void VerifyBaseTechnologies(bool trackUnlocks = false) {
			IList<UnitTemplate> allUnits = ResourceManager.Instance.TemplateDatabase.LookupAllUnits(this.realm.faction);
			VerifyBaseUnitTechnology(allUnits, trackUnlocks);
			
			IList<SpellTemplate> spells = ResourceManager.Instance.TemplateDatabase.LookupAllSpells(this.realm.faction);
			VerifyBaseSpellTechnology(spells, trackUnlocks);
		}

		private void VerifyBaseUnitTechnology(IList<UnitTemplate> templates, bool trackUnlocks) {
			IList<UnitTemplate> newUnits = new ELNERO_List<UnitTemplate>();
			for( int i = 0; i < templates.Count; ++i) {
				UnitTemplate u = templates[i];
				// Eligibility is decided by the level-1 requirements only; an item already at
				// level 1 or higher counts as researched and is neither re-indexed nor reported.
				if( this.realm.CheckRequirements(u.GetAttrsByLevel(1).requirements ) ) {				
					String researchId = createBasicResearchId(u.id, 1);
					if( !this.IsResearched(researchId) ) {
						newUnits.Add(u);
						this.indexResearchItem(researchId);
					}
				}
			}

			// Events fire after the loop, so handlers querying the index see every newly unlocked
			// unit.
			if( trackUnlocks && newUnits.Count > 0 ) {
				for( int i = 0; i < newUnits.Count; ++i) {
					Dispatcher.FireEvent<UnitUnlockedEventArgs>(this, new UnitUnlockedEventArgs(newUnits[i]));
				}
			}
		}

		/// <summary>
		/// Same rule as for units, applied to the faction's spells and firing spell unlock events.
		/// </summary>
		private void VerifyBaseSpellTechnology(IList<SpellTemplate> templates, bool trackUnlocks) {
			IList<SpellTemplate> newSpells = new ELNERO_List<SpellTemplate>();
			for( int i = 0; i < templates.Count; ++i) {
				SpellTemplate t = templates[i];
				if( this.realm.CheckRequirements(t.GetAttributesAtLevel(1).requirements ) ) {				
					String researchId = createBasicResearchId(t.id, 1);
					if( !this.IsResearched(researchId) ) {
						newSpells.Add(t);
						this.indexResearchItem(researchId);
					}
				}
			}

			if( trackUnlocks && newSpells.Count > 0 ) {
				for( int i = 0; i < newSpells.Count; ++i) {
					Dispatcher.FireEvent<SpellUnlockedEventArgs>(this, new SpellUnlockedEventArgs(newSpells[i]));
				}
			}
		}
		
		/// <summary>
		/// Adds the research item to the research index and maintains the highest level of research completed for each key. 
		/// </summary>
		/// <returns><c>true</c>, if research was indexed, <c>false</c> otherwise.</returns>
		/// <param name="researchId">Research identifier.</param>
        private bool indexResearchItem(string researchId) {
			bool result = false;
			// Expects at least one dot; any part count other than three is read as a basic id with
			// the level in part 1.
			string[] parts = researchId.Split('.');
			
			Dictionary<string, int> subtypes = null;
			if( researchIndex.ContainsKey(parts[TEMPLATE_ID_IDX]) ) {
				subtypes = researchIndex[parts[TEMPLATE_ID_IDX]];
			} else {
				subtypes = new Dictionary<string, int>();
				researchIndex[parts[TEMPLATE_ID_IDX]] = subtypes;
			}
			
			String nextType = (parts.Length != 3) ? LEVEL_TYPE : parts[TYPE_IDX];
			int nextLevel = -1; // no pre-existing level
			
			// A non-numeric level throws, so stored research ids must end in an integer.
			if( !int.TryParse( ( (parts.Length != 3) ? parts[1] : parts[LEVEL_IDX]), out nextLevel) ) {
				throw new ArgumentException("Unable to parse research item ID: " + researchId);
			}
			
			int prevLevel = -1; // no pre-existing research
			if( subtypes.TryGetValue(nextType, out prevLevel) ) {				
				// Keeps only the highest level: "archer.4" over a stored 3 returns true, while
				// "archer.2" logs a warning and returns false.
				if( prevLevel < nextLevel ) { // overwrite only if it's an upgrade
					subtypes[nextType] = nextLevel;
					result = true;
				}else {
					Debug.LogWarning("Trying to downgrade research: " + nextType + " from " + prevLevel + " to " + nextLevel);
				}
			} else {
				// new entry
				subtypes[nextType] = nextLevel;
				result = true;
			}
			
			return result;
		}

		/// <summary>
		/// Rebuilds the persisted list from the index, one id per template and type at its highest
		/// level, e.g. { level: 3, armor: 2 } becomes "archer.3" and "archer.armor.2"; order
		/// follows dictionary enumeration.
		/// </summary>
		private IList<string> condenseResearchToList() {
			IList<string> result = new ELNERO_List<string>();
			foreach( string key in this.researchIndex.Keys) {
				foreach( string type in researchIndex[key].Keys) {
					if( type.Equals(LEVEL_TYPE) ) {
						result.Add( createBasicResearchId(key, this.researchIndex[key][type]) );
					}else {
						result.Add( createAdvancedResearchId(key, type, this.researchIndex[key][type]) );
					}
				}				
			}
			return result;
		}

		private string createBasicResearchId(string key, int level) {
			return key + "." + level;
		}

		private string createAdvancedResearchId(string key, string type, int level) {
			return key + "." + type + "." + level;
		}

		public bool CompleteResearch(ResearchTemplate item) {
			// Returns false, with the same log, both for a null item and for research that does
			// not raise the stored level.
			if( item != null && this.indexResearchItem(item.id) ) {
				this.realm.data.completedResearch = this.condenseResearchToList();
				return true;
			}
			
			Debug.LogError("CompleteResearch, research item is null");
			return false;
		}

		public bool IsResearched(string researchItemId) 
		{
			if( string.IsNullOrEmpty(researchItemId) ) {
				throw new ArgumentException("Bad research ID provided: " + researchItemId);
			}
			
			string[] parts = researchItemId.Split('.');
			
			string key = parts[TEMPLATE_ID_IDX];
			if( researchIndex.ContainsKey(key) ) { // does this template have technologies at all?
				String type = ( parts.Length != 3 ) ? LEVEL_TYPE : parts[TYPE_IDX];	
				// int.Parse throws a FormatException for a non-numeric level, unlike the
				// ArgumentException from indexResearchItem.
				int level = int.Parse( ( parts.Length != 3 ) ? parts[1] : parts[LEVEL_IDX] );
				if( researchIndex[key].ContainsKey(type) ) { // does it have this type of technologies?					
					int prevLevel = researchIndex[key][type];
					// A higher stored level implies the lower ones: stored archer level 3 makes
					// "archer.2" true and "archer.4" false.
					if( prevLevel >= level ) { // is it at least as high as this research item?
						return true;
					}
				}
			}
				
			return false;
		}

		public List<ResourceCost> GetNextLevelUpgradeCosts<T>(T template) where T : RealmItemTemplate {
			// Builds the same basic id as createBasicResearchId; with the stored level at 3 it
			// looks up "archer.4", and gives null when the database has no such research.
			string researchId = template.id + "." + (this.GetResearchLevel<T>(template) + 1);
			ResearchTemplate research = ResourceManager.Instance.TemplateDatabase.LookupResearch(researchId);
			if( research != null ) {
				return research.costs;
			}
			return null;
		}
		
		public int GetNextLevelUpgradeTime<T>(T template) where T : RealmItemTemplate {
			string researchId = createBasicResearchId(template.id, this.GetResearchLevel<T>(template) + 1);
			ResearchTemplate research = ResourceManager.Instance.TemplateDatabase.LookupResearch(researchId);
			if( research != null ) {
				return research.researchTime;
			}		
			// -1 means the database has no research for the next level.
			return -1;
		}

		public ResearchTemplate GetResearchForNextLevel<T>(T template) where T : RealmItemTemplate {
			string researchId = createBasicResearchId(template.id, this.GetResearchLevel<T>(template) + 1);
			ResearchTemplate research = ResourceManager.Instance.TemplateDatabase.LookupResearch(researchId);
			return research;
		}

		public bool CanUpgradeToNextLevel<T>(T template) where T : RealmItemTemplate {
			// True only when the next level's research exists and carries non-null requirements.
			return (this.GetNextLevelUpgradeRequirements<T>(template) != null);
		}
		
		public int GetResearchLevel<T>(T template) where T : RealmItemTemplate {
			Dictionary<string, int> techTree;
			if( this.researchIndex.TryGetValue(template.id, out techTree) ) {
				// Defaults to level 1 both when the template has no entry and when it has only
				// improvement types.
				int researchLevel = 1;
				if( techTree.TryGetValue(LEVEL_TYPE, out researchLevel) ) {			
					return researchLevel;
				}
			}
			return 1;
		}
		
		public Requirements GetNextLevelUpgradeRequirements<T>(T template) where T : RealmItemTemplate {
			ResearchTemplate research = this.GetResearchForNextLevel<T>(template);
			if( research != null ) {
				return research.requirements;
			}
			return null;
		}

		public void CompleteResearch<T>(T template, int level) where T : RealmItemTemplate {
			string researchId = createBasicResearchId(template.id, level);
			// Does nothing when the level is not higher than the stored one, so the realm is not
			// marked dirty.
			if( this.indexResearchItem(researchId) ) {
				this.realm.data.completedResearch = this.condenseResearchToList();
				this.realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);
			}
		}

		public bool IsResearchAvailable<T>(T template) where T : RealmItemTemplate {
			Dictionary<string, int> techTree;
			// Any recorded basic level counts as unlocked; VerifyBaseTechnologies records level 1
			// once the requirements are met.
			return ( researchIndex.TryGetValue(template.id, out techTree) && techTree.ContainsKey(LEVEL_TYPE) );
		}

		public ResearchTemplate GetResearchForUnit(UnitTemplate unit) {
			return this.GetResearchForNextLevel<UnitTemplate>(unit);
		}

		public int GetUnitLevel(UnitTemplate unit) {
			return this.GetResearchLevel<UnitTemplate>(unit);
		}

		public IList<StatModifier> GetUnitImprovements(UnitTemplate unit) {
			ELNERO_List<StatModifier> mods = new ELNERO_List<StatModifier>();
			Dictionary<string, int> techTree = null;
			if( researchIndex.TryGetValue(unit.id, out techTree) ) {
				foreach( string type in techTree.Keys) { // only get technologies
					if( !LEVEL_TYPE.Equals(type) ) {
						// Each improvement type contributes only the modifiers of its highest
						// researched level, and a research template must exist for that id.
						string researchId = unit.id + "." + type + "." + techTree[type];
						ResearchTemplate research = ResourceManager.Instance.TemplateDatabase.LookupResearch(researchId);
						if( research.statModifiers.Count > 0 ) {
							mods.AddRange(	research.statModifiers);
						}
					}
				}
			}
			return mods;			
		}		

		public UnitTemplate GetUnitTemplateForResearchItem(ResearchTemplate rsrch) {
			if( rsrch.type == ResearchType.UNIT_LEVEL || rsrch.type == ResearchType.UNIT_UPGRADE ) {
				string[] parts = rsrch.id.Split('.');
				// The unit id is the text before the first dot of the research id; other research
				// types give null.
				string unitId = parts[0];	
				UnitTemplate unit = ResourceManager.Instance.TemplateDatabase.LookupUnit(unitId);
				return unit;
			}
			
			return null;
		}

        public bool CanTrainUnit(UnitTemplate unit) {
			return this.IsResearchAvailable<UnitTemplate>(unit);
		}

       public IList<UnitTemplate> GetTrainableUnitTypes()
        {
			IList<UnitTemplate> allUnits = ResourceManager.Instance.TemplateDatabase.LookupAllUnits(this.realm.faction);
			
			IList<UnitTemplate> trainable = new ELNERO_List<UnitTemplate>();
			for( int i = 0; i < allUnits.Count; ++i ) {
				UnitTemplate unit = allUnits[i];
				// Workers are left out even when unlocked.
				if( this.CanTrainUnit(unit) && !unit.HasTag("worker") ) {
					trainable.Add( unit );
				}				
			}			
			
			return trainable;
		}		
		
		public IList<SpellTemplate> GetBuildableSpells() {
			IList<SpellTemplate> allSpells = ResourceManager.Instance.TemplateDatabase.LookupAllSpells(this.realm.faction);
			
			IList<SpellTemplate> buildable = new ELNERO_List<SpellTemplate>();
			for( int i = 0; i < allSpells.Count; ++i ) {
				SpellTemplate spell = allSpells[i];
				
				if( this.IsResearchAvailable<SpellTemplate>(spell) ) {
					buildable.Add( spell );
				}				
			}
			
			return buildable;
		}
		
		
		public bool CanBarracksTrainUnit(int barracksLevel, UnitTemplate unit) {
			if( !CanTrainUnit(unit) ) {
				return false;
			}
			
			UnitLevelAttributes levelOne = unit.GetAttrsByLevel(1);
			Requirements reqs = levelOne.requirements;
			
			// The unit must be unlocked and the barracks level must reach its level-1 barracks
			// requirement.
			bool result = (barracksLevel >= reqs.barracksLevel);
			
			return result;
		}
		
		public bool CanMagicAcademyMakeSpell(int academyLevel, SpellTemplate spell) {
			if( !IsResearchAvailable<SpellTemplate>(spell) ) {
				return false;
			}
			
			Requirements reqs = spell.GetAttributesAtLevel(1).requirements;
			// Same rule for spells, using the level-1 magic academy requirement.
			return (academyLevel >= reqs.magicAcademyLevel);
		}

		public IList<BuildingUnlock> GetStrongholdUnlocks(int level) {
            IList<BuildingUnlock> unlocks = new ELNERO_List<BuildingUnlock>();
			
			if( level < 1 ) {
				// The parameter name passed is "level", matching this method's argument.
				throw new ArgumentOutOfRangeException(LEVEL_TYPE, level, "Unable to test a level < 1");
			}
			if( level == 1 ) {
				return unlocks; // can't unlock first level
			}
			
			int prevLevel = level - 1;
			
			// go thorugh buildings to see what is unlocked
			IList<BuildingTemplate> templates = ResourceManager.Instance.TemplateDatabase.LookupAllBuildings(this.realm.faction);
			for( int i = 0; i < templates.Count; ++i) {
				BuildingTemplate b = templates[i];
				// Build unlocks compare limits at the previous and requested stronghold levels: a
				// limit of 2 at level 3 and 4 at level 4 gives a BUILD unlock with quantity 2.
				int currMax = b.GetBuildLimit(prevLevel);
				int nextMax = b.GetBuildLimit(level);
				
				// new build unlocks
				if( nextMax > currMax ) {
					BuildingUnlock unlock = new BuildingUnlock();
					unlock.building = b;
					unlock.type = BuildingUnlock.UnlockType.BUILD;
					unlock.quantity = nextMax - currMax;
					unlocks.Add(unlock);
				}
				
				// upgrade unlock
				for( int j = 1; j < b.MaxLevel; j++) {
					// At most one UPGRADE per building, the lowest level j below MaxLevel whose
					// requirements name exactly this stronghold level.
					if( b.GetRequirements(j).strongholdLevel == level ) {
						BuildingUnlock unlock = new BuildingUnlock();
						unlock.building = b;
						unlock.type = BuildingUnlock.UnlockType.UPGRADE;
						unlock.level = j;
						unlocks.Add(unlock);
						break;
					}
				}
			}
			
			return unlocks;
		}
	}
	
	/// <summary>
	/// Describes one unlock from GetStrongholdUnlocks: level is set for UPGRADE and quantity for
	/// BUILD, while the other stays 0; ToString needs a non-null building.
	/// </summary>
	public class BuildingUnlock {
		public enum UnlockType { UNDEFINED, UPGRADE, BUILD }
		
		public BuildingTemplate building;
		public int level = 0;
		public int quantity = 0;
		
		public UnlockType type = UnlockType.UNDEFINED;
		
		public BuildingUnlock() {}
		
		public override string ToString ()
		{
			return string.Format ("[{0},{1},{2},{3}]", building.id, type, level, quantity);
		}
		
	}
}
