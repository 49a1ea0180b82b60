/*
 * Keeps every loaded game template in one map per TemplateType, each mapping template id to an
 * object built from its raw data by createTemplateObject. Single lookups go through
 * LookupTemplateByID, while the bulk lookups and id properties index allTemplateMaps directly, so
 * they throw KeyNotFoundException until their type has a map. Buyable templates are copied into a
 * ShopDatabase by RegenerateShopDatabase, which LoadVirtualGoodStore calls after replacing the
 * virtual-good map. GenerateSpellResearchItems reads the spell map, so spells must be loaded
 * before it runs.
 */
namespace GameData
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	
	public class TemplateDatabase
	{
		/// <summary>
		/// Compares TemplateType keys by value and hashes each one as its underlying int. The
		/// single shared instance is passed to the allTemplateMaps constructor.
		/// </summary>
		private class TemplateTypeComparer : IEqualityComparer<TemplateType>
		{
			public static readonly TemplateTypeComparer Comparer = new TemplateTypeComparer();
	
			public bool Equals(TemplateType t1, TemplateType t2)
			{
				return t1 == t2;
			}
	
			public int GetHashCode(TemplateType t)
			{
				return (int)t;
			}
		}
		
		/// <summary>
		/// Each key names a section of raw template data and gives the type that section fills.
		/// QUEST_TEMPLATES maps to QuestNode.
		/// </summary>
		public static readonly Dictionary<string, TemplateType> DATA_KEY_TO_TYPE_MAP = new Dictionary<string, TemplateType>();
		
		static TemplateDatabase()
		{
			DATA_KEY_TO_TYPE_MAP["BASEMAP_TEMPLATES"] = TemplateType.Basemap;
			DATA_KEY_TO_TYPE_MAP["BUILDING_TEMPLATES"] = TemplateType.Building;
			DATA_KEY_TO_TYPE_MAP["EFFECT_TEMPLATES"] = TemplateType.Effect;
			DATA_KEY_TO_TYPE_MAP["REALM_TEMPLATES"] = TemplateType.Realm;
			DATA_KEY_TO_TYPE_MAP["RESEARCH_TEMPLATES"] = TemplateType.Research;
			DATA_KEY_TO_TYPE_MAP["UNIT_TEMPLATES"] = TemplateType.Unit;
			DATA_KEY_TO_TYPE_MAP["SPELL_TEMPLATES"] = TemplateType.Spell;
			DATA_KEY_TO_TYPE_MAP["VIRTUALGOOD_TEMPLATES"] = TemplateType.VirtualGood;
			DATA_KEY_TO_TYPE_MAP["ACHIEVEMENT_TEMPLATES"] = TemplateType.Achievement;
			DATA_KEY_TO_TYPE_MAP["QUEST_TEMPLATES"] = TemplateType.QuestNode;
		}
		
		/// <summary>
		/// UNDEFINED has no entry in DATA_KEY_TO_TYPE_MAP and no case in createTemplateObject.
		/// Passing it to LoadData with at least one entry throws ArgumentException.
		/// </summary>
		public enum TemplateType
		{
			UNDEFINED = 0,
			Basemap,
			Building,
			Effect,
			Realm,
			Research,
			Unit,
			Spell,
			VirtualGood,
			Achievement,
			QuestNode
		}
		
		/// <summary>
		/// Maps are created on first need by LoadData, GetTemplateMap and LoadVirtualGoodStore.
		/// </summary>
		private Dictionary<TemplateType, Dictionary<string, object>> allTemplateMaps = new Dictionary<TemplateType, Dictionary<string, object>>(TemplateTypeComparer.Comparer);
		
		private ShopDatabase shopDatabase = new ShopDatabase();
		
		/// <summary>
		/// Throws KeyNotFoundException for a type with no map. It returns the map itself, so
		/// changes made through it are seen by every lookup.
		/// </summary>
		public Dictionary<string, object> this[TemplateType t]
		{
			get
			{
				return allTemplateMaps[t];
			}
		}
		
		public ShopDatabase ShopDatabase
		{
			get
			{
				return shopDatabase;
			}
		}
		
		/// <summary>
		/// Merges rather than replaces. Entries in initialData overwrite templates with the same
		/// id, and entries with other ids stay. For example, loading {a, b} and then {b, c} leaves
		/// a, the new b, and c.
		/// </summary>
		public void LoadData( TemplateType type, IDictionary<string, object> initialData )
		{
	
			Dictionary<string, object> initialDataForTemplateMap = null;
			if (allTemplateMaps.ContainsKey(type) == false)
			{
				initialDataForTemplateMap = new Dictionary<string, object>();
				allTemplateMaps.Add(type, initialDataForTemplateMap);
			}
			else
			{
				initialDataForTemplateMap = allTemplateMaps[type];
			}
			foreach( KeyValuePair<string, object> kvp in initialData )
			{
				// A value that is not a Dictionary<string, object> reaches the template
				// constructor as null through the as cast.
				object  templateObject = createTemplateObject( type, kvp.Value as Dictionary<string, object> );
				initialDataForTemplateMap[kvp.Key] = templateObject;
			}
		}
		
		/// <summary>
		/// Creates and registers an empty map when the type has none, so the caller can add to it
		/// before LoadData has run for that type.
		/// </summary>
		private Dictionary<string, object> GetTemplateMap( TemplateType type )
		{
			Dictionary<string, object> templateMap = null;
			if (allTemplateMaps.ContainsKey(type) == false)
			{
				templateMap = new Dictionary<string, object>();
				allTemplateMaps.Add(type, templateMap);
			}
			else
			{
				templateMap = allTemplateMaps[type];
			}
			return templateMap;
		}
	
		/// <summary>
		/// Rebuilds the shop from scratch, so it reflects only templates present right now whose
		/// Shop is not NONE.
		/// </summary>
		public void RegenerateShopDatabase()
		{
			shopDatabase.Clear();
			
			foreach(TemplateType type in allTemplateMaps.Keys)
			{
				Dictionary<string, object> map = allTemplateMaps[type];
				foreach(object templateObject in map.Values)
				{
					// Templates of every type are scanned. Only those implementing IBuyableItem
					// are candidates, whichever map holds them.
					IBuyableItem item = templateObject as IBuyableItem;
					if (item != null && item.Shop != Shop.NONE)
					{
						shopDatabase.Add(item);
					}
				}
			}
		}
		
		/// <summary>
		/// Asks each non-ignored spell of every faction for its upgrade research templates and
		/// stores them in the research map by id, creating that map if needed. Running it again
		/// overwrites entries with the same ids instead of adding copies.
		/// </summary>
		public void GenerateSpellResearchItems()
		{
			int numSpellsAdded = 0;
			var researchMap = this.GetTemplateMap( TemplateType.Research );
			var spells = this.LookupAllSpells(Faction.ALL);
			for (int i = 0; i < spells.Count; i++)
			{
				IList<ResearchTemplate> spellUpgrades = spells[i].CreateSpellUpgradeResearchTemplates();
				for (int j = 0; j < spellUpgrades.Count; j++)
				{
					researchMap[spellUpgrades[j].id] = spellUpgrades[j];
					numSpellsAdded++;
				}
			}
		}
		
		/// <summary>
		/// Replaces the whole virtual-good map with the given inventory, keyed by each template's
		/// Id, then rebuilds the shop to match. A later item with a duplicate Id overwrites the
		/// earlier one.
		/// </summary>
		public void LoadVirtualGoodStore( IList<VirtualGoodTemplate> inventory )
		{
			Dictionary<string, object> virtualGoodTemplates = null;
			if( !allTemplateMaps.TryGetValue( TemplateType.VirtualGood, out virtualGoodTemplates ) )
			{
				virtualGoodTemplates = new Dictionary<string, object>();
				allTemplateMaps[TemplateType.VirtualGood] = virtualGoodTemplates;
			}
			
			virtualGoodTemplates.Clear();
			for( int i=0; i<inventory.Count; i++ )
			{
				VirtualGoodTemplate template = inventory[i];
				virtualGoodTemplates[template.Id] = template;
			}
	
			RegenerateShopDatabase();
		}
		
		/// <summary>
		/// Only logs warnings. First it logs all research ids, sorted, in one line. Then it checks
		/// unit levels that have no research item, and unit research whose id prefix names no unit.
		/// The unit and research maps must exist, since they are read directly.
		/// </summary>
		public void RunTemplateValidation()
		{
			List<string> researchList = new List<string>();
			researchList.AddRange(ResearchIds);
			researchList.Sort();
			StringBuilder listR = new StringBuilder();
			foreach (string s in researchList)
			{
				listR.Append(s);
				listR.Append(", ");
			}
			UnityEngine.Debug.LogWarning(listR.ToString());

			IList<UnitTemplate> units = this.LookupAllUnits();
			foreach( UnitTemplate unit in units )
			{
				if (unit.faction == Faction.DWARVES ||
				    unit.faction == Faction.HUMANS ||
					unit.faction == Faction.TEGU)
				{
					// Level research is looked up as the unit id, a dot and the level, for levels
					// 1 to MaxLevel. A unit knight with MaxLevel 3 is checked against knight.1,
					// knight.2 and knight.3.
					for (int i = 1; i <= unit.MaxLevel; i++)
					{
						string researchId = unit.id + "." + i;
						ResearchTemplate research = this.LookupResearch(researchId);
						if (research == null)
						{
							UnityEngine.Debug.LogWarning("Missing unit research item: " + researchId);
						}
					}
				}	
			}
			
			IList<ResearchTemplate> research2 = this.LookupAllResearch();
			foreach( ResearchTemplate research in research2 )
			{
				if (research.type == ResearchType.UNIT_LEVEL ||
				    research.type == ResearchType.UNIT_UPGRADE)
				{
					// The part before the first dot is taken as the unit id, so research id
					// knight.2 is checked against unit knight.
					string[] splitIds = research.id.Split('.');
					string unitId = splitIds[0];
					UnitTemplate unit = this.LookupUnit(unitId);
					if (unit == null)
					{
						UnityEngine.Debug.LogWarning("Research item refers to non-existent unit: " + research.id);
					}
				}	
			}
		}
		
		/// <summary>
		/// Picks the template class for the type and builds it from the raw data. Any type without
		/// a case, such as UNDEFINED, throws.
		/// </summary>
		private object createTemplateObject( TemplateType type, IDictionary<string, object> data )
		{
			switch( type )
			{
				case TemplateType.Basemap:
					return new BasemapTemplate( data );
				case TemplateType.Building:
					var building = new BuildingTemplate( data );
					return building;
				case TemplateType.Effect:
					return new TemporalEffectTemplate( data );
				case TemplateType.Realm:
					return new RealmTemplate( data );
				case TemplateType.Research:
					var research = new ResearchTemplate( data );
					return research;
				case TemplateType.Unit:
					return new UnitTemplate( data );
				case TemplateType.Spell:
					return new SpellTemplate( data );
				case TemplateType.VirtualGood:
					return new VirtualGoodTemplate( data );
				case TemplateType.Achievement:
					return new AchievementTemplate( data );
				case TemplateType.QuestNode:
					return new QuestNodeTemplate( data );
			}
			
			throw new ArgumentException("Unhandled template type: " + type);
		}
		
		/// <summary>
		/// A type with no map throws KeyNotFoundException, and a null id throws
		/// ArgumentNullException. An id missing from an existing map returns default(T), which is
		/// null for reference types. The cast throws InvalidCastException when the stored object is
		/// not a T.
		/// </summary>
		private T LookupTemplateByID<T>( TemplateType type, string id )
		{
			Dictionary<string, object> map;
			if (!allTemplateMaps.TryGetValue( type, out map ))
				throw new KeyNotFoundException( "Template not found for type: " + type );
			
			if (map == null)
				throw new ArgumentException( "No Map for template type: " + type );
			
			if (id == null)
				throw new ArgumentNullException( "Null ID provided to lookup" );
			
			if (map.ContainsKey(id))
				return (T)map[id];
			
			return default(T);
		}
		
		// UnitTemplate
		public UnitTemplate LookupUnit(string id)
		{
			return LookupTemplateByID<UnitTemplate>( TemplateType.Unit, id );
		}
		
		/// <summary>
		/// Faction.NONE means no filter and returns every unit. Any other faction returns only
		/// units whose faction matches exactly.
		/// </summary>
		public List<UnitTemplate> LookupAllUnits(Faction faction = Faction.NONE )
		{
			
			Dictionary<string, object> map = allTemplateMaps[ TemplateType.Unit ];
			List<UnitTemplate> units = new List<UnitTemplate>();
			foreach( UnitTemplate unit in map.Values )
			{
				if (faction == Faction.NONE || unit.faction == faction)
				{
					units.Add(unit);
				}
			}
			return units;
		}
		
		/// <summary>
		/// Builds a table from core tag to unit for one faction, using the tags in
		/// Tags.CORE_UNIT_TYPES. A unit with several core tags is entered under each of them. When
		/// two units share a core tag, the one met later in map order wins.
		/// </summary>
		public Dictionary<string, UnitTemplate> LookupCoreUnitTypes(Faction faction, bool includeQuestOnly = false)
		{
			Dictionary<string, UnitTemplate> templateLookup = new Dictionary<string, UnitTemplate>();
			List<UnitTemplate> units = LookupAllUnits(faction);
			for( int i = 0; i < units.Count; i++ ) 
			{
				UnitTemplate template = units[i];
				if (!includeQuestOnly && template.HasTag("quest_only"))
					continue;
				
				for( int j = 0; j < Tags.CORE_UNIT_TYPES.Length; j++ )
				{
					if (template.HasTag(Tags.CORE_UNIT_TYPES[j]))
						templateLookup[Tags.CORE_UNIT_TYPES[j]] = template;
				}
			}
			return templateLookup;	
		}
		
		/// <summary>
		/// Results are cached per ordered faction pair, so a repeat call returns the map built
		/// first even if unit templates changed since. (A, B) and (B, A) are separate entries,
		/// because Tuple compares its items.
		/// </summary>
		private Dictionary<Tuple<Faction, Faction>, Dictionary<string, string>> factionUnitMappingCache = new Dictionary<Tuple<Faction, Faction>, Dictionary<string, string>>();
		public Dictionary<string, string> GetUnitTemplateMappingsBetweenFactions(Faction factionA, Faction factionB)
		{
			Tuple<Faction, Faction> mappingKey = new Tuple<Faction, Faction>(factionA, factionB);
			Dictionary<string, string> unitMappings = null;
			if (!factionUnitMappingCache.TryGetValue(mappingKey, out unitMappings))
			{
				unitMappings = new Dictionary<string, string>();
				List<UnitTemplate> unitTemplates = LookupAllUnits(factionA);
				Dictionary<string, UnitTemplate> unitsToMap = LookupCoreUnitTypes(factionB); // No quest units, unless specifically requested
				
				foreach (UnitTemplate template in unitTemplates)
				{
					UnitTemplate hypothesizedTarget = null;
					// The first of the unit's tags, in tag order, that names a core unit of
					// factionB picks the target. A unit with no such tag gets no mapping. For
					// example, tags [archer, ranged] map to factionB's archer entry.
					for( int tagIndex = 0; tagIndex < template.NumTags(); tagIndex++ )
					{
						string tagName = template.GetTag( tagIndex );
						if (unitsToMap.TryGetValue(tagName, out hypothesizedTarget))
							break;
					}
					
					if (hypothesizedTarget != null)
					{
						unitMappings[template.id] = hypothesizedTarget.id;
					}
				}
				factionUnitMappingCache[mappingKey] = unitMappings;
			}
			return unitMappings;
		}
		
		// BUILDINGS
		
		public BuildingTemplate LookupBuilding(string id)
		{
			return LookupTemplateByID<BuildingTemplate>( TemplateType.Building, id );
		}
		
		public List<BuildingTemplate> LookupAllBuildings(Faction faction)
		{
			return LookupAllBuildings(faction, false);
		}
		
		/// <summary>
		/// Matches the faction exactly, so Faction.ALL or NONE selects only buildings stored with
		/// that value. ShouldIgnore buildings are dropped unless includeIgnored is true.
		/// </summary>
		public List<BuildingTemplate> LookupAllBuildings(Faction faction, bool includeIgnored)
		{
			Dictionary<string, object> map = allTemplateMaps[ TemplateType.Building ];
			List<BuildingTemplate> buildings = new List<BuildingTemplate>();
			foreach( BuildingTemplate candidateBuilding in map.Values )
			{
				if( candidateBuilding.faction == faction)
				{
					if( includeIgnored || ( !candidateBuilding.ShouldIgnore ))
					{
						buildings.Add(candidateBuilding);
					}
				}
			}
			return buildings;
		}
		
		public List<BuildingTemplate> LookupAllBuildings(Faction faction, params string[] tags)
		{
			return LookupAllBuildings(faction, false, tags);
		}
		
		/// <summary>
		/// A building is kept only when it has every given tag. With null or empty tags, the
		/// faction list is returned unchanged.
		/// </summary>
		public List<BuildingTemplate> LookupAllBuildings(Faction faction, bool includeIgnored, params string[] tags)
		{
			List<BuildingTemplate> buildings = new List<BuildingTemplate>(1);
			List<BuildingTemplate> buildingsInFaction = LookupAllBuildings(faction, includeIgnored);
			if (tags != null && tags.Length > 0)
			{
				for (int buildingIndex = 0, numBuildings = buildingsInFaction.Count; buildingIndex < numBuildings; ++buildingIndex)
				{
					BuildingTemplate building = buildingsInFaction[buildingIndex];
					bool hasAllTags = true;
					
					for (int tagIndex = 0, numTags = tags.Length; tagIndex < numTags; ++tagIndex)
					{
						string tag = tags[tagIndex];
						if ( !building.HasTag( tag ) )
						{
							hasAllTags = false;
							break; // To the next building
						}
					}
					
					if (hasAllTags)
					{
						buildings.Add(building);
					}
				}
			}
			else
			{
				buildings = buildingsInFaction;
			}
			return buildings;
		}
		
		/// <summary>
		/// Expects at most one match. It returns null for none and the building for one, and throws
		/// ArgumentException for two or more. Ignored buildings are never considered.
		/// </summary>
		public BuildingTemplate LookupBuilding(Faction faction, params string[] tags)
		{
			List<BuildingTemplate> buildings = LookupAllBuildings(faction, tags);
			if (buildings.Count == 0)
			{
				return null;
			}
			else if (buildings.Count == 1)
			{
				return buildings[0];
			}
			else
			{
				throw new ArgumentException("Multiple matches found for [" + faction + ", " + string.Join(", ", tags) + "], you should use LookupAllBuildings() instead");
			}
		}
			
		// REsearch
		public ResearchTemplate LookupResearch(string id)
		{
			// Any exception from the lookup, such as a missing research map or a null id, is
			// logged and turned into null. An unknown id returns null without logging.
			try
			{
				return LookupTemplateByID<ResearchTemplate>( TemplateType.Research, id );
			}
			catch 
			{
				UnityEngine.Debug.LogError("No research found for: " + id);
				return null;
			}
		}
		
		public IList<ResearchTemplate> LookupAllResearch()
		{

			Dictionary<string, object> map = allTemplateMaps[ TemplateType.Research ];
			// Returns every research template unfiltered, in the order the map yields them.
			IList<ResearchTemplate> templates = new ELNERO_List<ResearchTemplate>();
			foreach( ResearchTemplate template in map.Values )
			{
				templates.Add(template);
			}
			return templates;
		}
		
		// TEMPORAL EFFECTS
		public TemporalEffectTemplate LookupEffect(string id)
		{
			return LookupTemplateByID<TemporalEffectTemplate>( TemplateType.Effect, id );
		}
		
		// BASEMAP
		public BasemapTemplate LookupBasemap(string id)
		{
			return LookupTemplateByID<BasemapTemplate>( TemplateType.Basemap, id );
		}

	    // REALM
	    public RealmTemplate LookupRealm( string id )
	    {
	        return LookupTemplateByID<RealmTemplate>( TemplateType.Realm, id );
	    }
		
		// SPELLS
		public SpellTemplate LookupSpell(string id)
		{
			return LookupTemplateByID<SpellTemplate>( TemplateType.Spell, id );
		}
		
		public VirtualGoodTemplate LookupVirtualGood(string id)
		{
			return LookupTemplateByID<VirtualGoodTemplate>( TemplateType.VirtualGood, id );
		}
		
		//-------------------------------------------------------------------------------------
		// properties
		public List<string> BuildingIds
		{
			get 
			{
				List<string> ids = new List<string>();
				
				ids.AddRange( allTemplateMaps[ TemplateType.Building ].Keys );
				
				return ids;
			}
		}
		
		public List<string> UnitIds
		{
			get 
			{
				List<string> ids = new List<string>();
				
				ids.AddRange( allTemplateMaps[ TemplateType.Unit ].Keys );
				
				return ids;
			}
		}
		
		public IList<string> ResearchIds
		{
			get 
			{
				var ids = new List<string>();
				
				ids.AddRange( allTemplateMaps[ TemplateType.Research ].Keys );
				
				return ids;
			}
		}
		
		// Achievements
		public AchievementTemplate LookupAchievement(string id)
		{
			// Templates marked ShouldIgnore are reported as not found, just like unknown ids.
			var template = LookupTemplateByID<AchievementTemplate>( TemplateType.Achievement, id );
			if (template != null && template.ShouldIgnore)
				template = null;
			return template;
		}
		
		public IList<AchievementTemplate> LookupAllAchievements()
		{
			var map = allTemplateMaps[ TemplateType.Achievement ];
			IList<AchievementTemplate> templates = new ELNERO_List<AchievementTemplate>();
			foreach( AchievementTemplate template in map.Values )
			{
				if( !template.ShouldIgnore )
					templates.Add(template);
			}
			return templates;
		}
			
			
		// QuestNodes
		public IList<QuestNodeTemplate> LookupAllQuestNodes()
		{

			Dictionary<string, object> map = allTemplateMaps[ TemplateType.QuestNode ];
			IList<QuestNodeTemplate> templates = new ELNERO_List<QuestNodeTemplate>();
			foreach( QuestNodeTemplate template in map.Values )
			{	
				templates.Add(template);
			}
			
			return templates;
		}	
		
		/// <summary>
		/// Quest nodes whose PlayerFaction is ALL are included for whatever faction is asked for.
		/// </summary>
		public IList<QuestNodeTemplate> LookupQuestNodesForFaction(Faction faction)
		{

			Dictionary<string, object> map = allTemplateMaps[ TemplateType.QuestNode ];
			IList<QuestNodeTemplate> templates = new ELNERO_List<QuestNodeTemplate>();
			foreach( QuestNodeTemplate template in map.Values )
			{
				if (template.PlayerFaction == faction	|| template.PlayerFaction == Faction.ALL)
				{				
					templates.Add(template);
				}
			}
			
			return templates;
		}	
		
		public QuestNodeTemplate LookupQuestNode(string questId)
		{
			return LookupTemplateByID<QuestNodeTemplate>(TemplateType.QuestNode, questId);
		}
		
		// Spells
		public IList<SpellTemplate> LookupAllSpells(Faction faction = Faction.ALL)
		{
			
			Dictionary<string, object> map = allTemplateMaps[ TemplateType.Spell ];
			IList<SpellTemplate> spells = new ELNERO_List<SpellTemplate>();
			foreach( SpellTemplate spell in map.Values )
			{
				if (faction == Faction.ALL || spell.faction == faction)
				{
					if (!spell.ShouldIgnore)
					{
						spells.Add(spell);
					}
				}
			}
			return spells;
		}
	}
}
