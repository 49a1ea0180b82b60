/*
 * Resolves unit, spell and character ids to sprite names through one shared table, falling back to
 * a default sprite name instead of null when an id is missing. The table holds several key
 * families: bare unit and spell ids, "portrait_" plus a unit id for the larger character art, a
 * spell id plus "_portrait" for the larger spell icon, and "char_" ids for quest characters. Each
 * public helper builds one of these keys and ends in GetIcon(string, string), which does the
 * single lookup.
 */
using System;
using System.Collections.Generic;

namespace GameData
{
	public static class IconMappings
	{
		/// <summary>
		/// Many keys share a value: the summon and portal spells of each faction reuse that
		/// faction's fireball icon, and the worker and builder entries map to the same icon under
		/// both the bare key and the "portrait_" key.
		/// </summary>
		private static readonly Dictionary<string, string> sTemplateToIcon = new Dictionary<string, string>()
		{
			{ "faction_dwarf", "FindAMatch_Dwarf" },
			{ "faction_human", "FindAMatch_Human" },
			{ "faction_tegu", "FindAMatch_Tegu" },
			
			{ "empty", "empty_1x1" },
			{ "blank_background", "blank_background" },
			{ "dwarf_worker", "icon_dwarf_worker" },
			{ "dwarf_smasher", "portrait_dwarf_smasher" },
			{ "dwarf_breaker", "portrait_dwarf_breaker" },
			{ "dwarf_archer", "portrait_dwarf_archer" },
			{ "dwarf_ranger", "portrait_dwarf_ranger" },
			{ "dwarf_bear_cavalry", "portrait_dwarf_bear_cavalry" },
			{ "dwarf_rune_guardian", "portrait_dwarf_rune_guardian" },
			{ "dwarf_mammoth", "portrait_dwarf_mammoth" },
			{ "dwarf_yeti", "portrait_dwarf_yeti" },
			{ "dwarf_background", "portrait_bg_dwarf" },
			
			{ "tegu_worker", "icon_tegu_worker" },
			{ "tegu_warrior", "portrait_tegu_warrior" },
			{ "tegu_raptor_warrior", "portrait_tegu_raptor_warrior" },
			{ "tegu_hunter", "portrait_tegu_hunter" },
			{ "tegu_bog_hunter", "portrait_tegu_bog_hunter" },
			{ "tegu_shaman", "portrait_tegu_shaman" },
			{ "tegu_shambling_mound", "portrait_tegu_shambling_mound" },
			{ "tegu_thunder_lizard", "portrait_tegu_thunder_lizard" },
			{ "tegu_siege_beast", "portrait_tegu_seige_beast" },
			{ "tegu_background", "portrait_bg_tegu" },
			
			{ "human_builder", "icon_human_builder" },
			{ "human_footman", "portrait_human_footman" },
			{ "human_knight", "portrait_human_knight" },
			{ "human_automaton", "portrait_human_automoton" },
			{ "human_wizard", "portrait_human_wizard" },
			{ "human_priest", "portrait_human_shield" },
			{ "human_golem", "portrait_human_golum" },
			{ "human_steam_knight", "portrait_human_steam_knight" },
			{ "human_battering_ram", "portrait_human_seige" },
			{ "human_background", "portrait_bg_human" },
			
			{ "orc_worker", "icon_orc_worker" },
			{ "kaibu_brawler", "icon_orc_basic_melee" },
			{ "kaibu_barbarian", "icon_orc_adv_melee" },
			{ "kaibu_assassin", "icon_orc_basic_ranged" },
			{ "kaibu_specialist", "icon_orc_adv_ranged" },
			{ "kaibu_wretched_curse", "icon_orc_toughguy" },
			{ "kaibu_ogre", "icon_orc_siege" },
			{ "kaibu_commander", "icon_orc_commander" },
			{ "kaibu_grunt", "icon_orc_swarm_minion" },
			
			{ "portrait_dwarf_worker", "icon_dwarf_worker" },
			{ "portrait_dwarf_smasher", "character_dwarf_smasher" },
			{ "portrait_dwarf_breaker", "character_dwarf_breaker" },
			{ "portrait_dwarf_archer", "character_dwarf_archer" },
			{ "portrait_dwarf_ranger", "character_dwarf_ranger" },
			{ "portrait_dwarf_bear_cavalry", "character_dwarf_bear_cavalry" },
			{ "portrait_dwarf_rune_guardian", "character_dwarf_rune_guardian" },
			{ "portrait_dwarf_mammoth", "character_dwarf_mammoth" },
			{ "portrait_dwarf_yeti", "character_dwarf_yeti" },
				
			{ "portrait_tegu_worker", "icon_tegu_worker" },
			{ "portrait_tegu_warrior", "character_tegu_warrior" },
			{ "portrait_tegu_raptor_warrior", "character_tegu_raptor_warrior" },
			{ "portrait_tegu_hunter", "character_tegu_hunter" },
			{ "portrait_tegu_bog_hunter", "character_tegu_bog_hunter" },
			{ "portrait_tegu_shaman", "character_tegu_shaman" },
			{ "portrait_tegu_shambling_mound", "character_tegu_shambling_mound" },
			{ "portrait_tegu_thunder_lizard", "character_tegu_thunder_lizard" },
			{ "portrait_tegu_siege_beast", "character_tegu_siege_beast" },
			
			{ "portrait_human_builder", "icon_human_builder" },
			{ "portrait_human_footman", "character_human_footman" },
			{ "portrait_human_knight", "character_human_knight" },
			{ "portrait_human_automaton", "character_human_automoton" },
			{ "portrait_human_wizard", "character_human_wizard" },
			{ "portrait_human_priest", "character_human_shield" },
			{ "portrait_human_golem", "character_human_golum" },
			{ "portrait_human_steam_knight", "character_human_steam_knight" },
			{ "portrait_human_battering_ram", "character_human_siege" },
			
			{ "dwarf_blast", "icon_dwarf_fireball_sml" },
			{ "dwarf_heal", "icon_dwarf_heal_sml" },
			{ "dwarf_poison", "icon_dwarf_poison_sml" },
			{ "dwarf_frenzy", "icon_frenzy_sml" },
			{ "dwarf_fireball", "icon_dwarf_fireball_sml" },
			{ "dwarf_summon", "icon_dwarf_fireball_sml" },
			{ "dwarf_portal", "icon_dwarf_fireball_sml" },
			
			{ "human_blast", "icon_human_fireball_sml" },
			{ "human_heal", "icon_human_heal_sml" },
			{ "human_poison", "icon_human_poison_sml" },
			{ "human_frenzy", "icon_frenzy_sml" },
			{ "human_fireball", "icon_human_fireball_sml" },
			{ "human_summon", "icon_human_fireball_sml" },
			{ "human_portal", "icon_human_fireball_sml" },
			
			{ "tegu_blast", "icon_tegu_fireball_sml" },
			{ "tegu_heal", "icon_tegu_heal_sml" },
			{ "tegu_poison", "icon_tegu_poison_sml" },
			{ "tegu_frenzy", "icon_frenzy_sml" },
			{ "tegu_fireball", "icon_tegu_fireball_sml" },
			{ "tegu_summon", "icon_tegu_fireball_sml" },
			{ "tegu_portal", "icon_tegu_fireball_sml" },
			
			{ "dwarf_blast_portrait", "icon_dwarf_fireball" },
			{ "dwarf_heal_portrait", "icon_dwarf_heal" },
			{ "dwarf_poison_portrait", "icon_dwarf_poison" },
			{ "dwarf_frenzy_portrait", "icon_frenzy" },
			{ "dwarf_fireball_portrait", "icon_dwarf_fireball" },
			{ "dwarf_summon_portrait", "icon_dwarf_fireball" },
			{ "dwarf_portal_portrait", "icon_dwarf_fireball" },
			
			{ "human_blast_portrait", "icon_human_fireball" },
			{ "human_heal_portrait", "icon_human_heal" },
			{ "human_poison_portrait", "icon_human_poison" },
			{ "human_frenzy_portrait", "icon_frenzy" },
			{ "human_fireball_portrait", "icon_human_fireball" },
			{ "human_summon_portrait", "icon_human_fireball" },
			{ "human_portal_portrait", "icon_human_fireball" },
			
			{ "tegu_blast_portrait", "icon_tegu_fireball" },
			{ "tegu_heal_portrait", "icon_tegu_heal" },
			{ "tegu_poison_portrait", "icon_tegu_poison" },
			{ "tegu_frenzy_portrait", "icon_frenzy" },
			{ "tegu_fireball_portrait", "icon_tegu_fireball" },
			{ "tegu_summon_portrait", "icon_tegu_fireball" },
			{ "tegu_portal_portrait", "icon_tegu_fireball" },
			
			{ "char_silhouette", "icon_char_silhouette" },
			
			{ "char_dwarf_armiger", "Quest-Char_Dwarf-Armiger" },
			{ "char_dwarf_blacksmith", "Quest-Char_Dwarf-Blacksmith" },
			{ "char_dwarf_chief", "Quest-Char_Dwarf-Chieftain" },
			{ "char_dwarf_forager", "Quest-Char_Dwarf-Forger" },
			{ "char_dwarf_warden", "Quest-Char_Dwarf-prison-Wardon" },
			{ "char_dwarf_caster", "Quest-Char_Dwarf-Rune-Caster" },
			{ "char_dwarf_thane", "Quest-Char_Dwarf-Thane" },
			{ "char_human_captain", "Quest-Char_Human-Captain-of-the-Guard" },
			{ "char_human_general", "Quest-Char_Human-General" },
			{ "char_human_merchant", "Quest-Char_Human-Murchant" },
			{ "char_human_sergeant", "Quest-Char_Human-Sergeant" },
			{ "char_human_agent", "Quest-Char_Human-Spy" },
			{ "char_human_trader", "Quest-Char_Human-Trader" },
			{ "char_human_wizard", "Quest-Char_Human-Wizard" },
			{ "char_tegu_chief", "Quest-Char_Tegu-Chief" },
			{ "char_tegu_elder", "Quest-Char_Tegu-Elder" },
			{ "char_tegu_gatherer", "Quest-Char_Tegu-Gatherer" },
			{ "char_tegu_hunter", "Quest-Char_Tegu-Hunter" },
			{ "char_tegu_scout", "Quest-Char_Tegu-Scout" },
			{ "char_tegu_shaman", "Quest-Char_Tegu-Shaman" },
			{ "char_tegu_warrior", "Quest-Char_Tegu-Warrior" },
			
			{ "char_orc_general", "Quest-Char_OrcGeneral" },
			{ "char_summoner_01", "Quest-Char_Summoner1" },
		};
				
		/// <summary>
		/// Fallback for unit, spell and generic lookups, and the value returned for a null unit or
		/// spell template.
		/// </summary>
		public static readonly string DefaultIconSpriteName = "empty_1x1";
		
		/// <summary>
		/// Fallback used only by CharacterIcon, so a missing quest character shows this sprite.
		/// </summary>
		public static readonly string DefaultCharacterSpriteName = "icon_char_silhouette";
		/// <summary>
		/// IsIconSpriteName passes this as the default, so getting it back tells a miss from a hit.
		/// </summary>
		private static string notFoundString = "notFound";
		
		/// <summary>
		/// A null template gives the default icon instead of throwing; otherwise the template id is
		/// the key, e.g. "tegu_shaman" gives "portrait_tegu_shaman".
		/// </summary>
		public static string UnitIcon(UnitTemplate template)
		{
			if (template == null)
			{
				return DefaultIconSpriteName;
			}

			return GetIcon(template.id);
		}
		
		public static string SpellIcon(SpellTemplate template)
		{
			if (template == null)
			{
				return DefaultIconSpriteName;
			}
			
			return GetIcon(template.id);
		}
		
		/// <summary>
		/// Adds the "_portrait" suffix, e.g. "tegu_heal" becomes "tegu_heal_portrait" and gives
		/// "icon_tegu_heal"; unlike SpellIcon there is no null check, so a null template throws.
		/// </summary>
		public static string SpellPortrait(SpellTemplate template)
		{
			string id = template.id + "_portrait";
			
			return GetIcon(id);
		}
		
		/// <summary>
		/// Looks up quest character ids such as "char_tegu_elder", and returns the silhouette
		/// sprite name for ids not in the table.
		/// </summary>
		public static string CharacterIcon(string iconId)
		{
			return GetIcon(iconId, DefaultCharacterSpriteName);
		}
		
		/// <summary>
		/// Prefixes "portrait_", e.g. "dwarf_yeti" becomes "portrait_dwarf_yeti" and gives
		/// "character_dwarf_yeti"; ids with no portrait entry, such as "dwarf_background", give the
		/// default icon.
		/// </summary>
		public static string UnitPortrait(string iconId)
		{
			string id = "portrait_" + iconId;			
			return GetIcon(id);
		}
		
		/// <summary>
		/// Reads the template id directly, so a null template throws here rather than giving the
		/// default.
		/// </summary>
		public static string UnitPortrait(UnitTemplate template)
		{
			return UnitPortrait(template.id);
		}
		
		public static string GetIcon(string iconId)
		{
			return GetIcon(iconId, DefaultIconSpriteName);
		}
				
		/// <summary>
		/// Holds the only table read in this class; the string lookup is case-sensitive, and a null
		/// iconId makes TryGetValue throw ArgumentNullException.
		/// </summary>
		public static string GetIcon(string iconId, string defaultIcon)
		{
			string iconSpriteName;
			
			if (!sTemplateToIcon.TryGetValue(iconId, out iconSpriteName))
			{
				return defaultIcon;
			}

			return iconSpriteName;
		}
	
		/// <summary>
		/// Returns true only when spritename is a key of the table, not a value: "dwarf_smasher"
		/// gives true, while "portrait_bg_dwarf", which appears only as a value, gives false.
		/// </summary>
		public static bool IsIconSpriteName(string spritename)
		{
			if(notFoundString.Equals(GetIcon(spritename, notFoundString)))  return false;
			
			return true;
		}
	}
}
