using System.Collections.Generic;
using UnityEngine;

namespace GameStart
{
	/// <summary>The battle part of the game's prefabs.</summary>
	public static partial class GamePrefabs
	{
		// A building stands on two by two building tiles; its placeholder art covers that ground on the realms' basemap
		// (tiles of 0.5 x 0.375 units), the art's bottom at the bottom corner of its base.
		private const int BUILDING_TILES = 2;
		private const float TILE_WIDTH = 0.5f;
		private const float TILE_HEIGHT = 0.375f;

		static partial void BattlePrefabs()
		{
			// The unit cards' sprites draw from the unit icons' atlas, whose texture a greyed-out card copies into a grey atlas.
			UIAtlas icons = Asset("UnitIconAtlas").GetComponent<UIAtlas>();
			icons.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
			foreach (string card in new[] { "UnitCardPrototype_battle", GUIUnitCard.UNIT_CARD_PREFAB }) {
				// Cards are pooled: the battle bar marks a hidden card as back in its pool.
				Asset(card).AddComponent<PooledObjectSource>();
				foreach (UISprite sprite in Asset(card).GetComponentsInChildren<UISprite>(true)) {
					sprite.atlas = sprite.atlas ?? icons;
				}
			}
		}

		/// <summary>
		/// A building prefab's size in building tiles and its main sprite's mesh, the outline of the placeholder art:
		/// a building copied from the factory's prototype takes its footprint from the tiles inside that outline.
		/// </summary>
		private static void BuildingShape(GameObject prefab)
		{
			Building building = prefab.GetComponent<Building>();
			building.TileSizeX = building.TileSizeY = BUILDING_TILES;
			float width = BUILDING_TILES * 2 * TILE_WIDTH / 2f;
			float height = BUILDING_TILES * 2 * TILE_HEIGHT;
			Mesh art = new Mesh();
			art.vertices = new[] { new Vector3(0f, 0f, 0f), new Vector3(width, height / 2f, 0f), new Vector3(0f, height, 0f), new Vector3(-width, height / 2f, 0f) };
			building.GetComponentInChildren<ELNERO_Sprite>(true).gameObject.AddComponent<MeshFilter>().sharedMesh = art;
		}
	}
}
