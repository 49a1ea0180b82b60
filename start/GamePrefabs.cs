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

		/// <summary>The prefab of the towers' template (human_tower): a building that turns to face what it shoots.</summary>
		public const string TOWER_PREFAB = "ArcherTower";

		private const string CLIPS = "EntityAnimations";

		// The sprite collection of the portrait progress bars' backgrounds.
		private const string PORTRAIT_BACKGROUNDS = "PortraitBackgrounds";

		/// <summary>The prefab of a message MessageDisplay shows.</summary>
		public const string MESSAGE_PREFAB = "MessageLabel";

		public static void Fill()
		{
			tk2dSpriteAnimation clips = Clips();

			GameObject unit = Entity<Unit>(Asset("EmptyUnit"), clips);
			unit.AddComponent<UnitAISystem>();
			// Towers find units by the collider on their sprite.
			unit.GetComponentInChildren<ELNERO_Sprite>(true).gameObject.AddComponent<SphereCollider>();

			GameObject tower = BuildingPrefab(Asset(TOWER_PREFAB), clips);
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
				prefab.layer = UILayer;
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
				NGUITools.SetLayer(prefab, UILayer);
			}
			Asset("CooldownSprite").AddComponent<UISprite>();

			// Each faction's portrait background, which the training and research bars show behind the portrait.
			SpriteCollection(PORTRAIT_BACKGROUNDS, Array.ConvertAll(new[] { Faction.DWARVES, Faction.HUMANS, Faction.TEGU }, GUIUnitCard.GetBackgroundForFaction));
			// A message of MessageDisplay: its label.
			Asset(MESSAGE_PREFAB).AddComponent<ELNERO_UILabel>();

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

		/// <summary>The layer of the interface: the GUI camera draws it, UICamera and InputManager find taps on it.</summary>
		public static int UILayer
		{
			get { return LayerMask.NameToLayer("UI"); }
		}

		/// <summary>The layer of what a tap on the tile map raycasts for (the placement's yes/no buttons, map nodes).</summary>
		public static int TileItemLayer
		{
			get { return LayerMask.NameToLayer("iTouchTileMapLayer"); }
		}

		/// <summary>
		/// A realm HUD panel prefab (named after its type unless a name is given): the panel component with its widgets,
		/// then what build adds, all on the UI layer, inactive until the HUD shows it. Built once per world.
		/// </summary>
		public static HUDPrefabItem Panel(Type type, string name = null, Action<HUDPrefabItem> build = null)
		{
			GameObject prefab = Asset(name ?? type.Name);
			HUDPrefabItem panel = (HUDPrefabItem)prefab.GetComponent(type);
			if (panel != null) {
				return panel;
			}
			prefab.SetActive(false);
			prefab.layer = UILayer;
			panel = (HUDPrefabItem)Wire(prefab.AddComponent(type));
			panel.activateOnShow = true;
			panel.deactivateOnHide = true;
			if (build != null) {
				build(panel);
			}
			NGUITools.SetLayer(prefab, UILayer);
			return panel;
		}

		/// <summary>
		/// A tappable widget: a collider for UICamera's raycast, a background sprite (a widget drawn above the panel's
		/// plain areas) unless it is a widget already, and the button component the code reads (an ELNERO_UIButton unless
		/// it has a button already), its onClick calling the target's public method if one is given.
		/// </summary>
		public static UIButton Tappable(GameObject widget, MonoBehaviour target = null, string method = null)
		{
			if (widget.GetComponent<Collider>() == null) {
				widget.AddComponent<BoxCollider>().size = new Vector3(80f, 80f, 1f);
			}
			if (widget.GetComponent<UIWidget>() == null) {
				widget.AddComponent<UISprite>().depth = 10;
			}
			UIButton button = widget.GetComponent<UIButton>() ?? widget.AddComponent<ELNERO_UIButton>();
			if (target != null) {
				button.onClick.Add(new EventDelegate(target, method));
			}
			return button;
		}

		/// <summary>A button that opens a realm HUD panel: tappable, with a RealmViewHUDTrigger showing the panel.</summary>
		public static RealmViewHUDTrigger Trigger(GameObject widget, RealmViewHUDManager.Panels panel)
		{
			Tappable(widget);
			RealmViewHUDTrigger trigger = widget.AddComponent<RealmViewHUDTrigger>();
			trigger.targetPanel = panel;
			trigger.panelAction = RealmViewHUDManager.PanelActions.Show;
			return trigger;
		}

		/// <summary>
		/// A card prefab or prototype (a store item, a list entry): its component wired, tappable, on the UI layer.
		/// </summary>
		public static T Card<T>(GameObject card) where T : Component
		{
			card.layer = UILayer;
			// The card's component comes before its button: a tap runs the card's own handler first (the tutorial's
			// shop stage finds the building that handler starts to buy).
			T component = card.AddComponent<T>();
			Tappable(card);
			Wire(component, 2);
			NGUITools.SetLayer(card, UILayer);
			return component;
		}

		/// <summary>Lays widgets apart: the first at a local position, each next one a step further.</summary>
		public static void Lay(Vector3 first, Vector3 step, params GameObject[] widgets)
		{
			for (int i = 0; i < widgets.Length; i++) {
				widgets[i].transform.localPosition = first + step * i;
			}
		}

		/// <summary>
		/// Puts a panel above the panels of a lower depth, which a touch on its widgets then does not reach: a UIPanel of
		/// that depth on its root and the clipped areas under it one above it (a touch finds the widget of the deepest
		/// panel first, then the deepest widget in it).
		/// </summary>
		public static void Above(GameObject root, int depth)
		{
			(root.GetComponent<UIPanel>() ?? root.AddComponent<UIPanel>()).depth = depth;
			foreach (UIPanel area in root.GetComponentsInChildren<UIPanel>(true)) {
				if (area.gameObject != root) {
					area.depth = depth + 1;
				}
			}
		}

		/// <summary>A clipped, draggable area (UIPanel and UIScrollView) that grids and lists sit under.</summary>
		public static UIScrollView ScrollView(GameObject parent, string name)
		{
			GameObject view = Child(parent, name);
			view.AddComponent<UIPanel>();
			return view.AddComponent<UIScrollView>();
		}

		/// <summary>A scroll view placed in its panel, showing the area of that size around its place.</summary>
		public static UIScrollView Clip(UIScrollView view, float x, float y, float width, float height)
		{
			UIPanel panel = view.GetComponent<UIPanel>() ?? view.gameObject.AddComponent<UIPanel>();
			panel.clipping = UIPanel.Clipping.SoftClip;
			panel.baseClipRegion = new Vector4(0f, 0f, width, height);
			view.transform.localPosition = new Vector3(x, y, 0f);
			return view;
		}

		/// <summary>
		/// A list or array field of widgets (filter buttons, slot buttons, tweeners...): count objects under the owner,
		/// each with the element type (or the given concrete type) wired, tappable if it is a button.
		/// </summary>
		public static void Widgets(Component owner, string field, int count, Type type = null)
		{
			FieldInfo info = owner.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			Type element = info.FieldType.IsArray ? info.FieldType.GetElementType() : info.FieldType.GetGenericArguments()[0];
			Array items = Array.CreateInstance(element, count);
			for (int i = 0; i < count; i++) {
				items.SetValue(Widget(Child(owner.gameObject, field + i), type ?? element, 2), i);
			}
			info.SetValue(owner, info.FieldType.IsArray ? items : Activator.CreateInstance(info.FieldType, items));
		}

		/// <summary>
		/// The objects in the ObjectManager's pool list of a tile-map scene, kept in the scene as inactive templates that
		/// ObjectManager pools copies of: the building the templates name by default, the popups hung over buildings
		/// (selection, mines, progress bars of construction, training and research, the daily bonus) and the amount a
		/// collection shows.
		/// </summary>
		public static List<PooledObjectSource> ScenePools(GameObject parent)
		{
			GameObject building = Child(parent, BuildingTemplate.DEFAULT_PREFAB);
			building.SetActive(false);
			BuildingPrefab(building, Asset(CLIPS).GetComponent<tk2dSpriteAnimation>());
			HUDResourcesCollected amount = Pooled<HUDResourcesCollected>(parent, Singleton<Tweakables>.Instance.HUDPopup.amountCollectedObject);
			amount.textMesh = amount.gameObject.AddComponent<ELNERO_UILabel>();
			amount.scaleTweener = amount.gameObject.AddComponent<TweenScale>();
			amount.positionTweener = amount.gameObject.AddComponent<TweenPosition>();
			return new List<PooledObjectSource> {
				building.AddComponent<PooledObjectSource>(),
				Wire(Pooled<HUDSelectionPopup>(parent, "SelectionPopup"), 1).GetComponent<PooledObjectSource>(),
				Pooled<HUDMinePopup>(parent, "GoldAvailablePopup").GetComponent<PooledObjectSource>(),
				Pooled<HUDMinePopup>(parent, "IroniteAvailablePopup").GetComponent<PooledObjectSource>(),
				ProgressBar<HUDConstructionPopup>(parent, "ConstructionProgressBar"),
				ProgressBar<HUDRecruitPopup>(parent, "RecruitUnitProgressBar"),
				ProgressBar<HUDUpgradeUnitPopup>(parent, "UpgradeUnitProgressBar"),
				ProgressBar<HUDUpgradeSpellPopup>(parent, "UpgradeSpellProgressBar"),
				ProgressBar<HUDSummonGateBonusPopup>(parent, "SummonGateBonusBar"),
				amount.GetComponent<PooledObjectSource>(),
				CallToActionPopup(parent)
			};
		}

		private static T Pooled<T>(GameObject parent, string name) where T : Component
		{
			GameObject prefab = Child(parent, name);
			prefab.SetActive(false);
			prefab.AddComponent<PooledObjectSource>();
			return prefab.AddComponent<T>();
		}

		/// <summary>
		/// A progress bar popup: the bar (HUDBuildBar with its clipped fill sprite and time label) and, for the portrait
		/// kinds (training and research), the portrait with its border and background.
		/// </summary>
		private static PooledObjectSource ProgressBar<T>(GameObject parent, string name) where T : HUDPopup
		{
			T popup = Pooled<T>(parent, name);
			HUDBuildBar bar = popup.gameObject.AddComponent<HUDBuildBar>();
			GameObject fill = Child(popup.gameObject, "Fill");
			fill.AddComponent<MeshRenderer>();
			fill.AddComponent<tk2dClippedSprite>().Collection = Resources.Load<tk2dSpriteCollectionData>("SpriteCollection");
			bar.BuildBar = fill.AddComponent<ELNERO_Sprite>();
			bar.TimeLabel = Child(popup.gameObject, "TimeLabel").AddComponent<ELNERO_UILabel>();
			HUDPortraitProgressPopupBase portrait = popup as HUDPortraitProgressPopupBase;
			if (portrait != null) {
				portrait.bg = Sprite(popup.gameObject, "Background").GetComponent<tk2dSprite>();
				portrait.bg.Collection = Asset(PORTRAIT_BACKGROUNDS).GetComponent<tk2dSpriteCollectionData>();
				portrait.portrait = Sprite(popup.gameObject, "Portrait");
				portrait.border = Sprite(popup.gameObject, "Border");
			}
			return popup.GetComponent<PooledObjectSource>();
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
			// On the tile items' layer, where a finger drawing a battle's path raycasts for its enemy.
			sprite.layer = TileItemLayer;
			sprite.AddComponent<tk2dSprite>();
			sprite.AddComponent<tk2dSpriteAnimator>().Library = clips;
			sprite.AddComponent<ELNERO_SpriteAnimator>();
			sprite.AddComponent<ELNERO_Sprite>();
			if (typeof(T) == typeof(Building)) {
				BuildingShape(prefab);
			}
			return prefab;
		}

		/// <summary>
		/// A building prefab: the entity with its controller and the basement sprite the tile-map grid and range ring
		/// are laid on when it is selected.
		/// </summary>
		public static GameObject BuildingPrefab(GameObject prefab, tk2dSpriteAnimation clips)
		{
			Entity<Building>(prefab, clips).AddComponent<BuildingController>();
			Sprite(prefab, Building.STATIC_BASEMENTSPRITE_NAME);
			return prefab;
		}

		/// <summary>A sprite collection prefab holding blank sprites of the given names.</summary>
		public static tk2dSpriteCollectionData SpriteCollection(string name, params string[] sprites)
		{
			tk2dSpriteCollectionData collection = Asset(name).AddComponent<tk2dSpriteCollectionData>();
			collection.spriteDefinitions = Array.ConvertAll(sprites, sprite => new tk2dSpriteDefinition { name = sprite });
			return collection;
		}

		/// <summary>
		/// A tk2d sprite with its renderer, a (blank) sprite collection and the game's wrapper, the way the tile map's
		/// sprites are made.
		/// </summary>
		public static ELNERO_Sprite Sprite(GameObject parent, string name)
		{
			GameObject sprite = Child(parent, name);
			sprite.AddComponent<MeshRenderer>();
			sprite.AddComponent<tk2dSprite>().Collection = Resources.Load<tk2dSpriteCollectionData>("SpriteCollection");
			return sprite.AddComponent<ELNERO_Sprite>();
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
		/// component) gets an object of its own under the component, and so on for the widgets' own fields; the widgets of
		/// a nested [Serializable] group sit under an object named after the group. Buttons and toggles are tappable; a
		/// button field takes the component's own button; a grid sits under the component's scroll view, or one of its own.
		/// </summary>
		public static T Wire<T>(T component, int depth = 3) where T : Component
		{
			WireFields(component, component.gameObject, depth);
			return component;
		}

		private static void WireFields(object target, GameObject owner, int depth)
		{
			if (depth == 0) {
				return;
			}
			List<FieldInfo> grids = new List<FieldInfo>();
			UIScrollView scrollView = null;
			foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				Type type = field.FieldType;
				object value = field.GetValue(target);
				if (value != null && !(value is UnityEngine.Object) && type.IsClass && !type.IsArray && !type.IsGenericType
					&& type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false)) {
					GameObject group = Child(owner, field.Name);
					WireFields(value, group, depth);
					if (group.transform.childCount == 0) {
						UnityEngine.Object.DestroyImmediate(group);
					}
					continue;
				}
				bool widget = type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract);
				if (!widget || (UnityEngine.Object)value != null) {
					scrollView = scrollView ?? value as UIScrollView;
					continue;
				}
				if (typeof(UIGrid).IsAssignableFrom(type) || typeof(UITable).IsAssignableFrom(type)) {
					grids.Add(field);
					continue;
				}
				UIButton own = owner.GetComponent<UIButton>();
				object wired = typeof(UIButton).IsAssignableFrom(type) && type.IsInstanceOfType(own) ? own : Widget(Child(owner, field.Name), type, depth - 1);
				field.SetValue(target, wired);
				scrollView = scrollView ?? wired as UIScrollView;
			}
			foreach (FieldInfo grid in grids) {
				GameObject parent = (scrollView ?? ScrollView(owner, grid.Name + "ScrollView")).gameObject;
				grid.SetValue(target, Widget(Child(parent, grid.Name), grid.FieldType, depth - 1));
			}
		}

		// The value a widget field holds: the object, its transform, or its wired component (tappable if a button or toggle).
		private static object Widget(GameObject child, Type type, int depth)
		{
			if (type == typeof(GameObject)) {
				return child;
			}
			if (type == typeof(Transform)) {
				return child.transform;
			}
			Component component = child.AddComponent(type);
			if (typeof(UIButton).IsAssignableFrom(type) || type.Name.EndsWith("Button") || type.Name.EndsWith("Toggle")) {
				Tappable(child);
			}
			WireFields(component, child, depth);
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
			child.layer = parent.layer;
			return child;
		}
	}
}
