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
			// The quest map's markers: a battle node with a pin in each enemy faction's colour and its three stars; an
			// info node with its place's name and region. The map finds a touched node above the object hit, so the pins take
			// the touch: a battle pin, its sprite and an info node's pin have colliders of the node's size in world units, on
			// their node only; a battle pin's sprite's stays on when the game turns a locked node's pin off.
			QuestMapBattleUINode battle = QuestNode<QuestMapBattleUINode>("QuestMapBattlePrototype");
			foreach (HUDImageButton pin in new[] { battle.blueSprite, battle.greenSprite, battle.redSprite, battle.yellowSprite }) {
				pin.target = Sprite(pin.gameObject, "Sprite").GetComponent<tk2dSprite>();
				pin.GetComponent<BoxCollider>().size = battle.GetComponent<BoxCollider>().size;
				pin.target.gameObject.AddComponent<BoxCollider>().size = battle.GetComponent<BoxCollider>().size;
			}
			battle.starImages = new ELNERO_Sprite[3];
			for (int i = 0; i < battle.starImages.Length; i++) {
				battle.starImages[i] = Sprite(battle.gameObject, "Star" + (i + 1));
			}
			QuestMapInfoUINode info = QuestNode<QuestMapInfoUINode>("QuestMapInfoPrototype");
			info.pinSprite.AddComponent<BoxCollider>().size = info.GetComponent<BoxCollider>().size;

			// The battlegrounds' cards: a realm's standing on the leaderboard and on the event's, and a battle fought with
			// its reward to claim. A standing's context menu button is a widget of the card, above its middle (the card hides
			// it on the player's own realm).
			Battlegrounds_GUILeaderboardCard standing = Card<Battlegrounds_GUILeaderboardCard>(Asset("Battlegrounds_GUILeaderboardCard"));
			standing.gameObject.AddComponent<PooledObjectSource>();
			standing.contextMenuButton = Tap(standing, "ContextMenu", "ShowContextMenu");
			standing.contextMenuButton.transform.localPosition = new Vector3(0f, 60f, 0f);
			// The rank's progress bar is a sprite the card moves with the guild's name.
			standing.rankProgressBar.gameObject.AddComponent<UISprite>();
			BattlegroundsEventLeaderboardCard eventStanding = Card<BattlegroundsEventLeaderboardCard>(Asset("Battlegrounds_GUIEventLeaderboardCard"));
			eventStanding.gameObject.AddComponent<PooledObjectSource>();
			eventStanding.contextMenuButton = Tap(eventStanding, "ContextMenu", "ShowContextMenu");
			eventStanding.contextMenuButton.transform.localPosition = new Vector3(0f, 60f, 0f);
			eventStanding.rankProgressBar.gameObject.AddComponent<UISprite>();
			GUIBGBattleCard battleCard = Card<GUIBGBattleCard>(Asset(GUIBGBattleCard.PREFAB_NAME));
			battleCard.gameObject.AddComponent<PooledObjectSource>();
			// In the inbox's rewards row, it passes drags to the row.
			battleCard.gameObject.AddComponent<UIDragScrollView>();
			battleCard.frontSideItems = new List<GameObject>();
			battleCard.backSideItems = new List<GameObject>();
			battleCard.bothSideItems = new List<GameObject>();
			Tappable(battleCard.claimButton.gameObject, battleCard, "ClaimReward");
			// The card's small bar of the two factions' points.
			GUIBattlegroundBar bar = Wire(Asset("GUIBattlegroundBar_Small").AddComponent<GUIBattlegroundBar>());
			bar.leftBar.gameObject.AddComponent<UISprite>();
			bar.rightBar.gameObject.AddComponent<UISprite>();

			foreach (string card in new[] { "UnitCardPrototype_battle", GUIUnitCard.UNIT_CARD_PREFAB }) {
				// Cards are pooled (the battle bar marks a hidden card as back in its pool) and tapped through a collider.
				Asset(card).AddComponent<PooledObjectSource>();
				Asset(card).AddComponent<BoxCollider>().size = new Vector3(60f, 60f, 1f);
				foreach (UISprite sprite in Asset(card).GetComponentsInChildren<UISprite>(true)) {
					sprite.atlas = sprite.atlas ?? icons;
				}
			}
			// A warband card passes drags to the battle bar's row it sits in.
			Asset("UnitCardPrototype_battle").AddComponent<UIDragScrollView>();
		}

		/// <summary>
		/// A quest map node's marker, pooled by the object manager: the node component with its pin, tapped through a
		/// collider on the tile items' layer.
		/// </summary>
		private static T QuestNode<T>(string name) where T : QuestMapUINode
		{
			GameObject prefab = Asset(name);
			prefab.AddComponent<PooledObjectSource>();
			prefab.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.1f);
			T node = Wire(prefab.AddComponent<T>(), 1);
			NGUITools.SetLayer(prefab, TileItemLayer);
			return node;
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
