/*
 * Translates battlegrounds map data between enum values and the compact characters and codes used
 * in map strings, and picks the colours and sprite names used to draw tiles. The static two-way
 * mappings pair each code with an enum value by array position, and the Conversions methods are
 * thin wrappers over them. The colour and sprite methods read a tile's owner, terrain, special and
 * event state to decide what is drawn, and several build sprite names from the faction word
 * returned by FactionString. The fake-data methods use the same converters to build a "bgMap"
 * string of a two-digit width, a two-digit height and four characters per tile, and
 * LoadDataFromFile reads a JSON map from disk instead.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using System.Text;
using System.IO;
using UnityEngine;

namespace GameData
{
	#region battleground helper
	
	public static class BattlegroundsHelper
	{
		/// <summary>
		/// Order matters: each entry is paired by index with the character at the same position in
		/// CharToTerrain, so '_' maps to UNDEFINED, 'i' to IMPASSABLE and 'u' to URBAN. It must
		/// stay declared above CharToTerrain, because static initializers run in textual order and
		/// a later declaration would still be null when the mapping is built.
		/// </summary>
		public static readonly BattlegroundsTerrain[] EditableTerrain =
		{
			BattlegroundsTerrain.UNDEFINED,
			BattlegroundsTerrain.IMPASSABLE,
			BattlegroundsTerrain.WATER,
			BattlegroundsTerrain.PLAINS,
			BattlegroundsTerrain.FOREST,
			BattlegroundsTerrain.SWAMP,
			BattlegroundsTerrain.MOUNTAINS,
			BattlegroundsTerrain.URBAN
		};
		
		/// <summary>
		/// Paired by index with the twenty two-letter codes in StringToSpecial, so reordering or
		/// inserting here without changing that array shifts every code, for example "G1" would no
		/// longer mean GOLD_OUTPOST_1.
		/// </summary>
		public static readonly BattlegroundsSpecialTile[] EditableSpecials =
		{
			BattlegroundsSpecialTile.NONE,
			
			BattlegroundsSpecialTile.SUMMON_GATE,
			
			BattlegroundsSpecialTile.GOLD_OUTPOST_1,
			BattlegroundsSpecialTile.GOLD_OUTPOST_2,
			BattlegroundsSpecialTile.GOLD_OUTPOST_3,
			
			BattlegroundsSpecialTile.IRONITE_OUTPOST_1,
			BattlegroundsSpecialTile.IRONITE_OUTPOST_2,
			BattlegroundsSpecialTile.IRONITE_OUTPOST_3,
			
			BattlegroundsSpecialTile.DWARF_HOME_1,
			BattlegroundsSpecialTile.DWARF_HOME_2,
			BattlegroundsSpecialTile.DWARF_HOME_3,
			
			BattlegroundsSpecialTile.HUMAN_HOME_1,
			BattlegroundsSpecialTile.HUMAN_HOME_2,
			BattlegroundsSpecialTile.HUMAN_HOME_3,

			BattlegroundsSpecialTile.TEGU_HOME_1,
			BattlegroundsSpecialTile.TEGU_HOME_2,
			BattlegroundsSpecialTile.TEGU_HOME_3,
			
			BattlegroundsSpecialTile.ORC_HOME_1,
			BattlegroundsSpecialTile.ORC_HOME_2,
			BattlegroundsSpecialTile.ORC_HOME_3
		};
		
		#region 2-way mappings
		
		/// <summary>
		/// Maps terrain enum to single letter abbreviation used in map description files and back
		/// </summary>
		public static TwoWayMapping<char, BattlegroundsTerrain> CharToTerrain =
			new TwoWayMapping<char, BattlegroundsTerrain>(
				new char[] { '_', 'i', 'w', 'p', 'f', 's', 'm', 'u' },
				EditableTerrain);
		
		
		/// <summary>
		/// Maps specials enum to its two-letter abbreviation used in map description files and back
		/// </summary>
		public static TwoWayMapping<string, BattlegroundsSpecialTile> StringToSpecial =
			new TwoWayMapping<string, BattlegroundsSpecialTile>(
				new string[] { "__", "SG", "G1", "G2", "G3", "I1", "I2", "I3", "D1", "D2", "D3", "H1", "H2", "H3", "T1", "T2", "T3", "O1", "O2", "O3" },
				EditableSpecials);

		/// <summary>
		/// Maps region enum to its single-letter abbreviation
		/// </summary>
		public static TwoWayMapping<char, WorldMapRegions> CharToRegion =
			new TwoWayMapping<char, WorldMapRegions>(
				new char[] { '_', 'I', 'V', 'M', 'F', 'U', 'B', 'A', 'O', 'D' },
				(WorldMapRegions[])Enum.GetValues(typeof(WorldMapRegions))
			);

		/// <summary>
		/// Maps zone enum to its single-letter abbreviation
		/// </summary>
		public static TwoWayMapping<char, WorldMapZones> CharToZone =
			new TwoWayMapping<char, WorldMapZones>(
				new char[] { '_', 'N', 'E', 'S', 'W', 'C' },
				(WorldMapZones[])Enum.GetValues(typeof(WorldMapZones))
			);

		#endregion
		
		/// <summary>
		/// Shared alpha for the terrain, editor faction and region colours; it is public and
		/// mutable, so a change affects every colour built afterwards, and the default 0.4 keeps
		/// those overlays partly see-through.
		/// </summary>
		public static float colourAlpha = .4f;
		
		#region Conversions
		
		public static BattlegroundsTerrain TerrainFromChar(char terrain)
		{
			// A character missing from the mapping is logged as an error by the mapping and comes
			// back as the default enum value.
			return CharToTerrain.BFromA(terrain);
		}
		
		public static BattlegroundsSpecialTile SpecialTileFromString(string tileCode)
		{
			// Expects the two-letter code, for example "I2" gives IRONITE_OUTPOST_2.
			return StringToSpecial.BFromA(tileCode);
		}

		public static string StringFromSpecialTile(BattlegroundsSpecialTile tile)
		{
			return StringToSpecial.AFromB(tile);
		}
		
		public static char CharFromTerrain(BattlegroundsTerrain terrain)
		{
			return CharToTerrain.AFromB(terrain);
		}
		
		/// <summary>
		/// Inverse of CharFromFaction for the four battlegrounds factions and '_'.
		/// </summary>
		public static Faction FactionFromChar(char factionChar)
		{
			switch(factionChar)
			{
				case 'h':
					return Faction.HUMANS;
				case 'd':
					return Faction.DWARVES;
				case 't':
					return Faction.TEGU;
				case 'o':
					return Faction.ORCS;
				case '_':
					return Faction.NONE;
				// An unknown character is logged but returns NONE, so callers get the same result
				// as for '_'.
				default:
					Debug.LogError("Unsupported faction char: " + factionChar);
					return Faction.NONE;
			}
		}
		
		public static char CharFromFaction(Faction faction)
		{
			switch(faction)
			{
				case Faction.DWARVES:
					return 'd';
				case Faction.HUMANS:
					return 'h';
				case Faction.TEGU:
					return 't';
				case Faction.ORCS:
					return 'o';
				case Faction.NONE:
					return '_';
				// Returns the null character for factions such as ELVES, which callers appending
				// to a map string would write as is.
				default:
					Debug.LogError("Faction not supported by battleground: " + faction);
					return '\0';
			}
		}
		#endregion
		
		public static string TerrainString(BattlegroundsTerrain terrain)
		{
			// Looks up a localized name keyed by the enum and passes the enum's own name as the
			// fallback text.
			return LanguageManager.TryAndGetString(terrain, terrain.ToString());
			
		}
		
		#region colours
		
		/// <summary>
		/// Gets the color for terrain.
		/// </summary>
		/// <returns>
		/// The color for terrain.
		/// </returns>
		/// <param name='terrain'>
		/// Terrain.
		/// </param>
		public static Color GetColorForTerrain(BattlegroundsTerrain terrain)
		{
			switch(terrain)
			{
				case BattlegroundsTerrain.IMPASSABLE:
					return new Color(0f, 0f, 0f, colourAlpha);
				case BattlegroundsTerrain.WATER:
					return new Color(0f, 0.1f, 0.9f, colourAlpha);
				case BattlegroundsTerrain.PLAINS:
					return new Color(0.55f, 0.64f, 0f, colourAlpha);
				case BattlegroundsTerrain.FOREST:
					return new Color(0f, 0.4f, 0.05f, colourAlpha);
				case BattlegroundsTerrain.SWAMP:
					return new Color(0.65f, 0.9f, 0.58f, colourAlpha);
				case BattlegroundsTerrain.MOUNTAINS:
					return new Color(0.4f, 0.35f, 0.42f, colourAlpha);
				case BattlegroundsTerrain.URBAN:
					return new Color(1f, 0.8f, 0.8f, colourAlpha);
				// UNDEFINED shares the default branch and gets opaque magenta, unlike the other
				// terrains, which all use colourAlpha.
				case BattlegroundsTerrain.UNDEFINED:
				default:
					return Color.magenta;
			}
		}
		
		/// <summary>
		/// Takes the whole tile rather than just the faction because orc colouring depends on the
		/// tile's event state.
		/// </summary>
		public static Color GetColorForFaction(BattlegroundsTileInstance tile)
		{
			Faction faction = tile.owner;
			byte alpha = 128;
			switch(faction)
			{
				case Faction.DWARVES:
					return new Color32(0, 235, 250, alpha);
				case Faction.HUMANS:
					return new Color32(188, 57, 0, alpha);
				case Faction.TEGU:
					return new Color32(179, 212, 26, alpha);
				case Faction.ORCS:
					// Orc tiles are tinted dark grey only while the tile is part of an orc
					// invasion event; otherwise they are drawn with no tint.
					if(tile.IsInvolvedInEvent(BattlegroundsEventType.ORC_INVASION))
					{
						return new Color32(51, 51, 51, alpha);
					}
					else
					{
						return Color.clear;
					}
				case Faction.NONE:
					return Color.clear;
				default:
					return Color.magenta;
			}
		}
		
		/// <summary>
		/// Opaque variants of the faction colours; orcs and NONE get no highlight at all.
		/// </summary>
		public static Color GetHighlightColorForFaction(Faction faction)
		{ 
			byte alpha = 255;
			switch(faction)
			{
				case Faction.DWARVES:
					return new Color32(118, 247, 249, alpha);
				case Faction.HUMANS:
					return new Color32(255, 148, 49, alpha);
				case Faction.TEGU:
					return new Color32(218, 252, 1, alpha);
				case Faction.NONE:
				case Faction.ORCS:
					return Color.clear;
				default:
					return Color.magenta;
			}
		}
		
		/// <summary>
		/// Gets the color for faction.
		/// </summary>
		/// <returns>
		/// The color for faction.
		/// </returns>
		/// <param name='faction'>
		/// Faction.
		/// </param>
		public static Color GetEditorColorForFaction(Faction faction)
		{
			switch(faction)
			{
				case Faction.DWARVES:
					return new Color(0.1f, 0.1f, 1f, colourAlpha);
				case Faction.HUMANS:
					return new Color(1f, 0.1f, 0.1f, colourAlpha);
				case Faction.TEGU:
					return new Color(1f, 1f, 0.1f, colourAlpha);
				case Faction.ORCS:
					return new Color(0.3f, 0.3f, 0.3f, colourAlpha);
				case Faction.NONE:
					return Color.clear;
				default:
					return Color.magenta;
			}
		}
		
		/// <summary>
		/// UNDEFINED and any unlisted region return clear, so tiles without a region show no editor
		/// tint.
		/// </summary>
		public static Color GetEditorColorForRegion(WorldMapRegions region)
		{
			switch(region)
			{
				case WorldMapRegions.ICEMOOR:
					return new Color(0.1f, 0.1f, 0.3f, colourAlpha);
				case WorldMapRegions.IRONVALE:
					return new Color(0.1f, 0.3f, 0.1f, colourAlpha);
				case WorldMapRegions.MURA_GAR:
					return new Color(0.3f, 0.1f, 0.1f, colourAlpha);
				case WorldMapRegions.FREYDELL:
					return new Color(0.1f, 0.3f, 0.3f, colourAlpha);
				case WorldMapRegions.ULIMA:
					return new Color(0.3f, 0.1f, 0.3f, colourAlpha);
				case WorldMapRegions.BLACKCREST:
					return new Color(0.3f, 0.3f, 0.1f, colourAlpha);
				case WorldMapRegions.AGRAYLLA:
					return new Color(0.6f, 0.3f, 0.6f, colourAlpha);
				case WorldMapRegions.FALLOAK:
					return new Color(0.3f, 0.6f, 0.6f, colourAlpha);
				case WorldMapRegions.DESOLATE_PLAINS:
					return new Color(0.6f, 0.6f, 0.6f, colourAlpha);
				case WorldMapRegions.UNDEFINED:
				default:
					return Color.clear;
			}
		}
		
		/// <summary>
		/// Gets the color for special.
		/// </summary>
		/// <returns>
		/// The color for special.
		/// </returns>
		/// <param name='special'>
		/// Special.
		/// </param>
		public static Color GetColorForSpecial(BattlegroundsSpecialTile special)
		{
			// Every special other than NONE, including those not listed here such as the orc
			// homes, falls through to white.
			switch(special)
			{
				case BattlegroundsSpecialTile.NONE:
					return Color.clear;
				case BattlegroundsSpecialTile.SUMMON_GATE:
				case BattlegroundsSpecialTile.GOLD_OUTPOST_1:
				case BattlegroundsSpecialTile.GOLD_OUTPOST_2:
				case BattlegroundsSpecialTile.GOLD_OUTPOST_3:
				case BattlegroundsSpecialTile.IRONITE_OUTPOST_1:
				case BattlegroundsSpecialTile.IRONITE_OUTPOST_2:
				case BattlegroundsSpecialTile.IRONITE_OUTPOST_3:
				case BattlegroundsSpecialTile.DWARF_HOME_1:
				case BattlegroundsSpecialTile.DWARF_HOME_2:
				case BattlegroundsSpecialTile.DWARF_HOME_3:
				case BattlegroundsSpecialTile.HUMAN_HOME_1:
				case BattlegroundsSpecialTile.HUMAN_HOME_2:
				case BattlegroundsSpecialTile.HUMAN_HOME_3:
				default:
					return Color.white;
			}
		}

		#endregion

		/// <summary>
		/// Appends the faction word to the effect name only for the four battlegrounds factions;
		/// for example DWARVES gives "battlegrounds_tile_taken_dwarf", while NONE keeps
		/// "battlegrounds_tile_taken".
		/// </summary>
		public static string GetTileTakenEffectForFaction(Faction faction)
        {
			string result = "battlegrounds_tile_taken";
			if (IsBattlegroundsFaction(faction))
            {
				result = string.Format("{0}_{1}", result, FactionString(faction));
            }
			return result;
        }

		/// <summary>
		/// Extension method, so it can be called as faction.BarColourForFaction(); any faction
		/// outside the four gets opaque magenta.
		/// </summary>
		public static Color BarColourForFaction(this Faction f)
		{
			switch(f)
			{
				case Faction.DWARVES:
					return new Color32(118, 247, 249, 255);
				case Faction.HUMANS:
					return new Color32(255, 148, 49, 255);
				case Faction.TEGU:
					return new Color32(218, 252, 1, 255);
				case Faction.ORCS:
					return new Color32(119, 189, 76, 255);
				default:
					return new Color(1f, 0f, 1f);
			}
		}

        /// <summary>
        /// True only for DWARVES, HUMANS, TEGU and ORCS; NONE, ELVES and anything else return
        /// false.
        /// </summary>
        public static bool IsBattlegroundsFaction(Faction faction)
        {
            switch (faction)
			{
				case Faction.DWARVES:
				case Faction.HUMANS:
				case Faction.TEGU:
				case Faction.ORCS:
					return true;
				default:
					return false;
			}
		}
		#region sprite handling
		
		/// <summary>
		/// Lower-case faction word used to build effect and sprite names; any other faction gives
		/// an empty string rather than null, so concatenations still produce a string.
		/// </summary>
		private static string FactionString(Faction faction)
		{
			string factionString = null;
			switch(faction)
			{
				case Faction.HUMANS:
					factionString = "human";
					break;
				case Faction.DWARVES:
					factionString = "dwarf";
					break;
				case Faction.TEGU:
					factionString = "tegu";
					break;
				case Faction.ORCS:
					factionString = "orc";
					break;
				default:
					factionString = string.Empty;
					break;
			}
			return factionString;
		}
		
		/// <summary>
		/// Defaults to the plain filled hex with no tint, and then checks for two cases.
		/// </summary>
		public static void GetSpritenameAndColorForTile(BattlegroundsTileInstance tile, out string spriteName, out Color hexColor)
		{
			spriteName = "hex_filled";
			hexColor = Color.clear;
			
			// display home town, even if taken over
			if (tile.IsSpecial(BattlegroundsSpecialTile.HOME_3) && tile.owner != Faction.ORCS)
			{
				// A home tile owned by any faction other than orcs shows that owner's hex sprite
				// untinted; the early return keeps the orc invasion tint from being applied to it.
				spriteName = GetSpritenameForFaction(tile.owner);
				hexColor = Color.white;
				return;
			}
			if(tile.IsInvolvedInEvent(BattlegroundsEventType.ORC_INVASION) && tile.owner == Faction.ORCS)
			{
				// Orc tiles in an invasion event keep the filled hex but get a dark grey tint at
				// alpha 51 out of 255.
				hexColor = new Color32(51, 51, 51, 51);
			}
		}
		
		/// <summary>
		/// For example HUMANS gives "hex_human"; orcs, elves and everything else use the plain
		/// filled hex.
		/// </summary>
		public static string GetSpritenameForFaction(Faction faction)
		{
			string factionSpriteName = string.Empty;
			switch(faction)
			{
				case Faction.DWARVES:
				case Faction.HUMANS:
				case Faction.TEGU:
					factionSpriteName = "hex_" + FactionString(faction);
					break;
					
				case Faction.ELVES:
				case Faction.ORCS:
				default:
					factionSpriteName = "hex_filled";
					break;
			}
			
			return factionSpriteName;
		}
		
		/// <summary>
		/// Gets the faction icon.
		/// Icons are in PvpAssets/PvP_Icons texture.
		/// </summary>
		/// <returns>
		/// The faction icon.
		/// </returns>
		/// <param name='faction'>
		/// Faction.
		/// </param>
		public static string GetSmallFactionIcon(Faction faction)
		{
			// Starts from the filled hex so that unsupported factions still return a usable sprite
			// name after the error is logged; ORCS, for example, gives "prog_meter_orc_icon".
			string factionSpriteName = "hex_filled";
			switch(faction)
			{
				case Faction.DWARVES:
				case Faction.HUMANS:
				case Faction.TEGU:
				case Faction.ORCS:
					factionSpriteName = "prog_meter_" + FactionString(faction) + "_icon";
					break;
					
				case Faction.ELVES:
				default:
					Debug.LogError("No battlegrounds small icons for faction: " + faction);
					break;
			}
			
			return factionSpriteName;
		}

		public static string GetFactionIcon(Faction faction)
		{
			// Same fallback as GetSmallFactionIcon; TEGU, for example, gives "hex_tegu_icon".
			string factionSpriteName = "hex_filled";
			switch(faction)
			{
				case Faction.DWARVES:
				case Faction.HUMANS:
				case Faction.TEGU:
				case Faction.ORCS:
					factionSpriteName = "hex_" + FactionString(faction) + "_icon";
					break;
					
				case Faction.ELVES:
				default:
					Debug.LogError("No battlegrounds icons for faction: " + faction);
					break;
			}
			
			return factionSpriteName;
		}
		
		/// <summary>
		/// Only plains, forest, swamp and mountains have terrain icons; all other terrains return
		/// an empty string, which ShouldShowTerrainIcon treats as no icon.
		/// </summary>
		public static string GetSpritenameForTerrain(BattlegroundsTileInstance tile)
		{
			string terrainSprite = string.Empty;
			switch(tile.terrain)
			{
				case BattlegroundsTerrain.PLAINS:
				case BattlegroundsTerrain.FOREST:
				case BattlegroundsTerrain.SWAMP:
				case BattlegroundsTerrain.MOUNTAINS:
					// Combines owner word and lower-case terrain name, for example a tegu-owned
					// SWAMP tile gives "icon_tegu_swamp"; an unowned PLAINS tile gives
					// "icon__plains" because FactionString returns an empty string.
					terrainSprite = "icon_" + FactionString(tile.owner) + "_" + tile.terrain.ToString().ToLower();
					break;		
				case BattlegroundsTerrain.UNDEFINED:
				case BattlegroundsTerrain.IMPASSABLE:
				case BattlegroundsTerrain.WATER:
				case BattlegroundsTerrain.URBAN:
				default:
					terrainSprite = string.Empty;
					break;
			}
			
			return terrainSprite;
		}
		
		public static bool IsTerrainFightable(BattlegroundsTerrain terrain)
		{
			// BattlegroundsTerrain is tested as a bit set: the terrain is fightable when it shares
			// at least one bit with the PLAYABLE value.
			return (terrain & BattlegroundsTerrain.PLAYABLE) != 0;
		}
		
		/// <summary>
		/// A terrain icon is shown only when the terrain has one, the tile shows no special icon
		/// and the tile is not orc-owned, so the special icon always takes priority.
		/// </summary>
		public static bool ShouldShowTerrainIcon(BattlegroundsTileInstance tile)
		{
			
			bool showTerrainIcon = GetSpritenameForTerrain(tile) != string.Empty;
			if (showTerrainIcon)
			{
				// Orc-owned tiles never show a terrain icon, whatever their terrain.
				if (ShouldShowSpecialIcon(tile) || tile.owner == Faction.ORCS)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Summon gates, every outpost level and level-3 homes of dwarves, humans and tegu show a
		/// special icon; levels 1 and 2 of those homes are covered by ShouldShowDefensiveIcon
		/// instead, and orc homes by neither.
		/// </summary>
		public static bool ShouldShowSpecialIcon(BattlegroundsTileInstance tile)
		{
			bool showSpecialIcon = false;
			switch (tile.special)
			{
				case BattlegroundsSpecialTile.SUMMON_GATE:
				
				case BattlegroundsSpecialTile.GOLD_OUTPOST_1:
				case BattlegroundsSpecialTile.GOLD_OUTPOST_2:
				case BattlegroundsSpecialTile.GOLD_OUTPOST_3:
				
				case BattlegroundsSpecialTile.IRONITE_OUTPOST_1:
				case BattlegroundsSpecialTile.IRONITE_OUTPOST_2:
				case BattlegroundsSpecialTile.IRONITE_OUTPOST_3:
				
				case BattlegroundsSpecialTile.DWARF_HOME_3:
				case BattlegroundsSpecialTile.HUMAN_HOME_3:
				case BattlegroundsSpecialTile.TEGU_HOME_3:
					showSpecialIcon = true;
					break;
				default:
					showSpecialIcon = false;
					break;
			}
			return showSpecialIcon;
		}
		
		/// <summary>
		/// Complements ShouldShowSpecialIcon: only home levels 1 and 2 of dwarves, humans and tegu
		/// show a defensive icon.
		/// </summary>
		public static bool ShouldShowDefensiveIcon(BattlegroundsTileInstance tile)
		{
			bool showDefenseIcon = false;
			switch (tile.special)
			{
				case BattlegroundsSpecialTile.DWARF_HOME_1:
				case BattlegroundsSpecialTile.DWARF_HOME_2:
				
				case BattlegroundsSpecialTile.HUMAN_HOME_1:
				case BattlegroundsSpecialTile.HUMAN_HOME_2:
				
				case BattlegroundsSpecialTile.TEGU_HOME_1:
				case BattlegroundsSpecialTile.TEGU_HOME_2:
					showDefenseIcon = true;
					break;
				default:
					showDefenseIcon = false;
					break;
			}
			return showDefenseIcon;
		}
		
		/// <summary>
		/// Sprite name is the faction word plus the home level, for example HUMAN_HOME_2 gives
		/// "icon_human_2"; orc homes and all non-home specials give an empty string.
		/// </summary>
		public static string GetDefenseLevelSpriteForSpecial(BattlegroundsSpecialTile special)
		{
			switch (special)
			{
				case BattlegroundsSpecialTile.DWARF_HOME_1:
					return "icon_dwarf_1";
				case BattlegroundsSpecialTile.DWARF_HOME_2:
					return "icon_dwarf_2";
				case BattlegroundsSpecialTile.DWARF_HOME_3:
					return "icon_dwarf_3";
					
				case BattlegroundsSpecialTile.HUMAN_HOME_1:
					return "icon_human_1";
				case BattlegroundsSpecialTile.HUMAN_HOME_2:
					return "icon_human_2";
				case BattlegroundsSpecialTile.HUMAN_HOME_3:
					return "icon_human_3";

				case BattlegroundsSpecialTile.TEGU_HOME_1:
					return "icon_tegu_1";
				case BattlegroundsSpecialTile.TEGU_HOME_2:
					return "icon_tegu_2";
				case BattlegroundsSpecialTile.TEGU_HOME_3:
					return "icon_tegu_3";
				default:
					return string.Empty;
			}
		}
		
		/// <summary>
		/// All three levels of one faction's home share a single icon, while outposts have one
		/// sprite per level.
		/// </summary>
		public static string GetSpritenameForSpecial(BattlegroundsSpecialTile special)
		{
			switch (special)
			{
				case BattlegroundsSpecialTile.NONE:
					return "hex_filled";
					
				case BattlegroundsSpecialTile.GOLD_OUTPOST_1:
					return "hex_Gold_1";
				case BattlegroundsSpecialTile.GOLD_OUTPOST_2:
					return "hex_Gold_2";
				case BattlegroundsSpecialTile.GOLD_OUTPOST_3:
					return "hex_Gold_3";
					
				case BattlegroundsSpecialTile.IRONITE_OUTPOST_1:
					return "hex_Ironite_1";
				case BattlegroundsSpecialTile.IRONITE_OUTPOST_2:
					return "hex_Ironite_2";
				case BattlegroundsSpecialTile.IRONITE_OUTPOST_3:
					return "hex_Ironite_3";
					
				case BattlegroundsSpecialTile.DWARF_HOME_1:
				case BattlegroundsSpecialTile.DWARF_HOME_2:
				case BattlegroundsSpecialTile.DWARF_HOME_3:
					return "hex_dwarf_icon";
					
				case BattlegroundsSpecialTile.HUMAN_HOME_1:
				case BattlegroundsSpecialTile.HUMAN_HOME_2:
				case BattlegroundsSpecialTile.HUMAN_HOME_3:
					return "hex_human_icon";

				case BattlegroundsSpecialTile.TEGU_HOME_1:
				case BattlegroundsSpecialTile.TEGU_HOME_2:
				case BattlegroundsSpecialTile.TEGU_HOME_3:
					return "hex_tegu_icon";

				case BattlegroundsSpecialTile.SUMMON_GATE:
					return "hex_SummonGate";

				// Values not listed, such as the orc home levels, log an error and fall back to
				// the blank hex.
				default:
					Debug.LogError("Unknown special " + special + ". Returning blank tile");
					return "hex_filled";
			}
		}
		#endregion
		
		#region fake data to test with
		
		/// <summary>
		/// Makes fake data in the form of a EventData dictionary. Used to test the incoming data parsing routines quickly
		/// Date generated as 25/7/2013
		/// </summary>
		/// <returns>
		/// The fake data.
		/// </returns>
		/// <param name='width'>
		/// Width.
		/// </param>
		/// <param name='height'>
		/// Height.
		/// </param>
		public static Dictionary<string, object> MakeFakeData(int width, int height)
		{
			// Capacity is exact: four header digits plus four characters per tile, one terrain
			// letter, one faction letter and a two-letter special code.
			StringBuilder sb = new StringBuilder(width * height * 4 + 4);
		 	// The "00" format pads to two digits, so width 3 and height 2 start the string with
		 	// "0302"; the reader of this string takes the first four characters as the size.
		 	sb.Append(width.ToString("00")); // prepend width and height: 2 digits each
	    	sb.Append(height.ToString("00"));
		    // Rows are written one after another with no separators; with width 3 and height 2 the
		    // string is "0302" followed by six copies of "fo__", 28 characters in total.
		    for (int i = 0; i < height; i++)
		    {
		       	for (int j = 0; j < width; j++)
		        {
		       		// orcs and no special for the time being
					sb.Append(CharFromTerrain(BattlegroundsTerrain.FOREST));
					sb.Append(CharFromFaction(Faction.ORCS));
					sb.Append(StringFromSpecialTile(BattlegroundsSpecialTile.NONE));
		        }
		    }
	 	 
		    Dictionary<string, object> eventData = new Dictionary<string, object>();
		    eventData.Add("bgMap", sb.ToString());
				
			return eventData;
		}
		
		/// <summary>
		/// Makes the fake data!
		/// Enumerates on factions, terrains, and specials so there is an example of each tile and then some!
		/// Date generated 25/7/2013
		/// </summary>
		/// <returns>
		/// The fake data.
		/// </returns>
		public static Dictionary<string, object> MakeFakeData()
		{
			// Faction order fixes the row blocks: the first group of rows is unowned, then
			// dwarves, humans, tegu and orcs.
			Faction[] factions = new Faction[] 
			{ 
				Faction.NONE, 
				Faction.DWARVES, 
				Faction.HUMANS, 
				Faction.TEGU, 
				Faction.ORCS
			};

			// Every value of both enums is used, not just the editable arrays, so the grid covers
			// each defined terrain and special.
			BattlegroundsTerrain[] terrains = (BattlegroundsTerrain[])Enum.GetValues(typeof(BattlegroundsTerrain));
			BattlegroundsSpecialTile[] specials = (BattlegroundsSpecialTile[])Enum.GetValues(typeof(BattlegroundsSpecialTile));
			
			// One column per special, and one row per faction and terrain pair; for example 5
			// factions and 9 terrains would give 45 rows.
			int width = specials.Length; // allow display of all special tiles and all outposts
			int height = (factions.Length * terrains.Length);
			
			// The header holds only two digits per dimension, so sizes above 99 cannot be written
			// and the method returns null instead of a map.
			if (width > 99 || height > 99)
			{
				Debug.LogError(string.Format("Width ({0}) or height ({1}) greater than 99. Bailing", width, height));
				return null;
			}

			StringBuilder sb = new StringBuilder(width * height * 4 + 4);
		 	sb.Append(width.ToString("00")); // prepend width and height: 2 digits each
	    	sb.Append(height.ToString("00"));
		    // Nested order makes the special vary fastest, so each row holds one faction and
		    // terrain combined with every special, left to right in enum order.
		    foreach(Faction faction in factions)
		    {
		       	foreach(BattlegroundsTerrain terrain in terrains)
		        {
		        	foreach(BattlegroundsSpecialTile special in specials)
		        	{
						sb.Append(CharFromTerrain(terrain));
						sb.Append(CharFromFaction(faction));
						sb.Append(StringFromSpecialTile(special));
					}
		        }
		    }
             
		    Dictionary<string, object> eventData = new Dictionary<string, object>();
		    eventData.Add("bgMap", sb.ToString());
				
			return eventData;
		}
		#endregion
		
		#region Parsing routines for map
		/// <summary>
		/// Loads the event data from file.
		/// </summary>
		/// <returns>
		/// The event data from file.
		/// </returns>
		/// <param name='file'>
		/// File.
		/// </param>
		public static Dictionary<string, object> LoadDataFromFile(string file)
		{
			// Map files are looked up in a Battlegrounds folder under the project's data path, and
			// file is resolved relative to that folder.
			string mapsFolder = Path.Combine(Application.dataPath, "Battlegrounds");
			string path = Path.Combine(mapsFolder, file);
			
			if(File.Exists(path) == false)
			{
				// log error and return here
				Debug.LogError(path + " doesn't exist.");
				// A missing file is logged and returns null, so callers must handle null before
				// reading map data.
				return null;
            }
			
			using(StreamReader sr = new StreamReader(path))
			{
				string rawJsonData = sr.ReadToEnd();
				// The "as" cast yields null when the JSON's top level is not an object; the using
				// block closes the reader on every path, including this return.
				return MiniJSON.Json.Deserialize(rawJsonData) as Dictionary<string, object>;
			}
		}

		#endregion

		/// <summary>
		/// Terrain decides the realm template for the four terrains listed, overriding the passed
		/// owner: mountains use dwarves, swamp tegu, plains orcs and forest humans.
		/// </summary>
		public static string GetRealmTemplateIdForTileType(BattlegroundsTerrain terrain, Faction owner)
		{
			switch(terrain)
			{
				case BattlegroundsTerrain.MOUNTAINS:
					owner = Faction.DWARVES;
					break;
				case BattlegroundsTerrain.SWAMP:
					owner = Faction.TEGU;
					break;
				case BattlegroundsTerrain.PLAINS:
					owner = Faction.ORCS;
					break;
				case BattlegroundsTerrain.FOREST:
					owner = Faction.HUMANS;
					break;
				// Every other terrain keeps the owner passed in by the caller.
				default:
					break;
			}
			// The faction's template string is formatted into "{0}_standard_player_realm" to form
			// the template id.
			return string.Format("{0}_standard_player_realm", RealmInstance.TemplateFactionString(owner));
		}
	}
	
	#endregion
}
