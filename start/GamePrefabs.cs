using System;
using System.Collections.Generic;
using System.Reflection;
using GameData;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The prefabs the game loads by name (Resources.Load, ObjectManager.GetObject), filled in on the engine's blank
	/// prefab for that name the way the prefab files hold them: the game's components and the inspector references they
	/// read, no art. Fill runs once per world, before the first scene loads. Each part of the game fills its own prefabs
	/// in GamePrefabs.<Part>.cs.
	/// </summary>
	public static partial class GamePrefabs
	{
		static partial void EconomyPrefabs();
		static partial void BattlePrefabs();
		static partial void SocialPrefabs();
		static partial void StorePrefabs();
		static partial void AccountPrefabs();
		static partial void RealmsPrefabs();

		/// <summary>The prefab of the towers' template (hum_tower): a building that turns to face what it shoots.</summary>
		public const string TOWER_PREFAB = "ArcherTower";

		private const string CLIPS = "EntityAnimations";

		public static void Fill()
		{
			tk2dSpriteAnimation clips = Clips();

			GameObject unit = Entity<Unit>(Asset("EmptyUnit"), clips);
			unit.AddComponent<UnitAISystem>();
			// Towers find units by the collider on their sprite.
			unit.GetComponentInChildren<ELNERO_Sprite>(true).gameObject.AddComponent<SphereCollider>();

			GameObject tower = Entity<Building>(Asset(TOWER_PREFAB), clips);
			tower.AddComponent<BuildingController>();
			tower.GetComponent<Building>().RotationType = Building.RotateType.EightWay;

			GameObject icon = Child(Asset("WarbandIcon"), "Sprite");
			icon.AddComponent<tk2dSprite>().Collection = Child(icon, "Icons").AddComponent<tk2dSpriteCollectionData>();
			icon.AddComponent<ELNERO_Sprite>();

			GameObject healthBar = Asset("HealthBarPooled");
			healthBar.AddComponent<PooledHealthBarPrefab>().BarSprite = Child(healthBar, "Bar").AddComponent<tk2dClippedSprite>();

			foreach (string effect in new[] { HUDResourcesCollected.goldEffectLow, HUDResourcesCollected.goldEffectMed, HUDResourcesCollected.goldEffectHigh,
				HUDResourcesCollected.ironiteEffectLow, HUDResourcesCollected.ironiteEffectMed, HUDResourcesCollected.ironiteEffectHigh }) {
				Asset(effect).AddComponent<ParticleSystem>();
			}

			// The battle bar's cards: one per warband and one per spell, with the spells' cooldown overlay.
			// The cards' sprites come from one atlas (its material and texture are what greying a card copies).
			UIAtlas icons = Asset("UnitIconAtlas").AddComponent<UIAtlas>();
			icons.spriteMaterial = new Material((Shader)null) { mainTexture = new Texture2D(2, 2) };
			foreach (string card in new[] { "UnitCardPrototype_battle", GUIUnitCard.UNIT_CARD_PREFAB }) {
				GameObject prefab = Asset(card);
				prefab.AddComponent<ELNERO_UIButton>();
				GUIUnitCard unitCard = Wire(prefab.AddComponent<GUIUnitCard>(), 1);
				foreach (UISprite sprite in prefab.GetComponentsInChildren<UISprite>(true)) {
					sprite.atlas = icons;
				}
				// The heal cost and experience sit in areas of their own, hidden until the card shows them.
				unitCard.healCostLabel.transform.parent = unitCard.healCostArea.transform;
				unitCard.healCostArea.SetActive(false);
				unitCard.experienceLabel.transform.parent = unitCard.experienceArea.transform;
				unitCard.experienceArea.SetActive(false);
			}
			Asset("CooldownSprite").AddComponent<UISprite>();

			// The battlegrounds cards the world map's dialogs take from the object manager.
			Wire(Asset("BattlegroundsHexSpriteCard").AddComponent<GUIBGHexSprite>());
			GUIBattlegroundBar bar = Wire(Asset("GUIBattlegroundBar").AddComponent<GUIBattlegroundBar>());
			bar.leftBar.gameObject.AddComponent<UISprite>();
			bar.rightBar.gameObject.AddComponent<UISprite>();

			EconomyPrefabs();
			BattlePrefabs();
			SocialPrefabs();
			StorePrefabs();
			AccountPrefabs();
			RealmsPrefabs();
		}

		/// <summary>A realm HUD panel prefab: the panel component with its widgets, inactive until the HUD shows it.</summary>
		public static HUDPrefabItem Panel(Type type)
		{
			GameObject prefab = Asset(type.Name);
			prefab.SetActive(false);
			HUDPrefabItem panel = (HUDPrefabItem)Wire(prefab.AddComponent(type));
			panel.activateOnShow = true;
			return panel;
		}

		/// <summary>
		/// The objects in the ObjectManager's pool list of a tile-map scene, kept in the scene as inactive templates that
		/// ObjectManager pools copies of: the building the templates name by default, and the popups hung over buildings.
		/// </summary>
		public static List<PooledObjectSource> ScenePools(GameObject parent)
		{
			GameObject building = Child(parent, BuildingTemplate.DEFAULT_PREFAB);
			building.SetActive(false);
			Entity<Building>(building, Asset(CLIPS).GetComponent<tk2dSpriteAnimation>()).AddComponent<BuildingController>();
			return new List<PooledObjectSource> {
				building.AddComponent<PooledObjectSource>(),
				Pooled<HUDMinePopup>(parent, "GoldAvailablePopup"),
				Pooled<HUDMinePopup>(parent, "IroniteAvailablePopup"),
				CallToActionPopup(parent)
			};
		}

		private static PooledObjectSource Pooled<T>(GameObject parent, string name) where T : Component
		{
			GameObject prefab = Child(parent, name);
			prefab.SetActive(false);
			prefab.AddComponent<T>();
			return prefab.AddComponent<PooledObjectSource>();
		}

		private static PooledObjectSource CallToActionPopup(GameObject parent)
		{
			GameObject prefab = Child(parent, "CallToActionPopup");
			prefab.SetActive(false);
			HUDCallToActionPopup popup = prefab.AddComponent<HUDCallToActionPopup>();
			popup.backgroundSprite = Child(prefab, "Background").AddComponent<UISprite>();
			popup.arrowSprite = Child(prefab, "Arrow").AddComponent<UISprite>();
			popup.textMesh = Child(prefab, "Text").AddComponent<ELNERO_UILabel>();
			return prefab.AddComponent<PooledObjectSource>();
		}

		/// <summary>
		/// A unit or building prefab: the entity component and its main sprite, which animates through the library's clips.
		/// </summary>
		public static GameObject Entity<T>(GameObject prefab, tk2dSpriteAnimation clips) where T : Component
		{
			prefab.AddComponent<T>();
			GameObject sprite = Child(prefab, TileItem.STATIC_MAINSPRITE_NAME);
			sprite.AddComponent<tk2dSprite>();
			sprite.AddComponent<tk2dSpriteAnimator>().Library = clips;
			sprite.AddComponent<ELNERO_SpriteAnimator>();
			sprite.AddComponent<ELNERO_Sprite>();
			return prefab;
		}

		/// <summary>
		/// The clips units and buildings play: idle, walk and attack for each facing, and death. An attack lands on the
		/// "hit" event of its second frame.
		/// </summary>
		public static tk2dSpriteAnimation Clips()
		{
			tk2dSpriteAnimation library = Asset(CLIPS).AddComponent<tk2dSpriteAnimation>();
			List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();
			foreach (string type in new[] { "idle", "walk", "attack" }) {
				foreach (string facing in new[] { "north", "ne", "east", "se", "south", "sw", "west", "nw", "nne", "ene", "ese", "sse", "ssw", "wsw", "wnw", "nnw" }) {
					clips.Add(Clip(type + "_" + facing, type == "attack"));
				}
			}
			clips.Add(Clip("death", false));
			library.clips = clips.ToArray();
			return library;
		}

		private static tk2dSpriteAnimationClip Clip(string name, bool hits)
		{
			tk2dSpriteAnimationClip clip = new tk2dSpriteAnimationClip();
			clip.name = name;
			clip.fps = 4;
			clip.wrapMode = hits || name == "death" ? tk2dSpriteAnimationClip.WrapMode.Once : tk2dSpriteAnimationClip.WrapMode.Loop;
			clip.frames = new[] { new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame() };
			if (hits) {
				clip.frames[1].triggerEvent = true;
				clip.frames[1].eventInfo = "hit";
			}
			return clip;
		}

		/// <summary>
		/// The inspector references of a prefab's component: each empty widget field (an object, a transform or a
		/// component) gets an object of its own under the component, and so on for the widgets' own fields.
		/// </summary>
		public static T Wire<T>(T component, int depth = 3) where T : Component
		{
			foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				Type type = field.FieldType;
				bool widget = type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract);
				if (!widget || depth == 0 || (UnityEngine.Object)field.GetValue(component) != null) {
					continue;
				}
				GameObject child = Child(component.gameObject, field.Name);
				field.SetValue(component, type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : Wire(child.AddComponent(type), depth - 1));
			}
			return component;
		}

		// The engine's blank prefab for a name, as Resources.Load gives it to the game.
		private static GameObject Asset(string name)
		{
			return (GameObject)Resources.Load(name);
		}

		private static GameObject Child(GameObject parent, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.parent = parent.transform;
			return child;
		}
	}
}
