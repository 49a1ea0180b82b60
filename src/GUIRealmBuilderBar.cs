/*
 * Drives the realm-builder editing bar: it parks buildings off the map and lets the player drag
 * them back from a scrolling row of cards. `Init` enters the mode, drops taunt buildings, makes
 * one hidden card per template and level, snapshots the live layout, and loads an editable clone
 * of it. Card drag events and the map's remove and return calls move buildings between the map and
 * the bar, keeping each card's `BuildingCount` and the visible-card counter in step. Layouts are
 * kept as a live copy, an editing copy and up to three saved slots in PlayerPrefs. `Cleanup` must
 * run on exit: it reloads the live layout and undoes every subscription made in `Init`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameData;

/// <summary>
/// `OnEnable` fetches the grid from this object, and `Realign` needs a parent with a `UIScrollView`
/// and a `UIAnchor` on this object.
/// </summary>
[RequireComponent(typeof(UIGrid))]
public class GUIRealmBuilderBar : Singleton<GUIRealmBuilderBar>
{
	/// <summary>
	/// Passed to `SetSize` for every card that `AddBuilding` creates.
	/// </summary>
	private const int CardWidth = 120;
	private const int CardHeight = 140;

	private GUIBuildingCard selected;
	/// <summary>
	/// Maps templateId to level to card, so there is at most one card per template and level pair.
	/// The card's `BuildingCount` says how many buildings of that pair are currently parked in the
	/// bar.
	/// </summary>
	private Dictionary<string, Dictionary<int, GUIBuildingCard>> buildings = new Dictionary<string, Dictionary<int, GUIBuildingCard>>();
	public UIScrollView scrollView;
	public RealmBuilderFilterController filterController;
	public RealmBuilderSaveDialog saveDialog;
	public RealmBuilderLoadDialog loadDialog;
	public RealmBuilderHelpDialog helpDialog;
	public RealmBuilderDialog welcomeDialog;
	public ELNERO_UILabel titleLabel;
	public ELNERO_UILabel promptLabel;
	/// <summary>
	/// Set by the first removal from the map. From then on the remove prompt gives way to the drag
	/// prompt.
	/// </summary>
	private bool hasShownRemovePrompt = false;
	/// <summary>
	/// Remembers whether a prompt was up, so `OnBuildingDeselected` can bring it back after a
	/// selection hid it.
	/// </summary>
	private bool promptWasShowing = false;
	private bool buildingSelected = false;

	private UIGrid grid;
	private UIScrollView.Movement defaultMoveType;

	/// <summary>
	/// Filled by `SetAndSortAllBuildings`. `Init` then drops taunt buildings, and every layout
	/// operation walks this list.
	/// </summary>
	private List<BuildingInstance> sortedBuildings;
	/// <summary>
	/// Buildings with any of these tags are taken off the map and out of the realm in `Init`, and
	/// the layouts skip them.
	/// </summary>
	private string[] ignoreTags = new string[] { "taunt_building" };

	/// <summary>
	/// Parking tile for buildings that are off the map. `RealmBuilderIsTileRemoved` compares
	/// against it exactly, and because both coordinates are negative `IsTileLocOutOfPlayOrRemoved`
	/// also treats it as out of play.
	/// </summary>
	private static Vector2 realmBuilderOutOfPlayBuildingPos = new Vector2(-999.0f, -999.0f);

	private RealmBuilderBarHUDPrefabItem _realmBuilderHud;

	/// <summary>
	/// True only while `Cleanup` reloads the live layout.
	/// </summary>
	private bool isSettingNewLayoutLive = false;

	BaseBuildingInputStateController inputController;

	/// <summary>
	/// The layout that stays in effect when the mode ends. It changes only when the player confirms
	/// in `ConfirmAndSetCurrentLayoutLive`.
	/// </summary>
	private RealmBuilderLayout currentlyLiveLayout;
	/// <summary>
	/// The working copy that saves and set-live read from, after `UpdateLayoutWithCurrentEdit`
	/// syncs it with the map.
	/// </summary>
	private RealmBuilderLayout currentlyEditingLayout;
	/// <summary>
	/// Keyed by the full `GetSlotKey` string, so the keys include the active realm's slot.
	/// </summary>
	private Dictionary<string, RealmBuilderLayout> savedLayouts = new Dictionary<string, RealmBuilderLayout>(3);

	public static string PLAYERPREFKEY_HASSEENWELCOMEDIALOG = "realmBuilder_hswd";
	public static string PLAYERPREFKEY_SAVESLOTPREFIX = "realmBuilder_";

	/// <summary>
	/// Lets `hasSeenWelcomeDialog` read PlayerPrefs once and then answer from
	/// `_hasSeenWelcomeDialog`.
	/// </summary>
	private bool hasSeenWelcomeDialogSet = false;
	private bool _hasSeenWelcomeDialog = false;

	/// <summary>
	/// Counts cards created. `totalBuildingCardsCurrentlyInInv` counts cards currently shown in the
	/// bar, not parked buildings, so two parked level-3 walls count once.
	/// </summary>
	private int totalBuildingCardCount = 0;
	private int totalBuildingCardsCurrentlyInInv = 0;

	private bool _isDirty;

	/// <summary>
	/// Four cloned walls, made once, that pulse in transparency. At most four can be shown at a
	/// time.
	/// </summary>
	private bool hasCreatedWallPaintingWalls = false;
	private Building wallPaintingWall1;
	private Building wallPaintingWall2;
	private Building wallPaintingWall3;
	private Building wallPaintingWall4;
	private GoTweenConfig wallPaintingTweenConfig;
	private ELNERO_List<AbstractGoTween> tweens = new ELNERO_List<AbstractGoTween>(4);
	/// <summary>
	/// The tween pings between this alpha of 0.9 and `wallPaintingTweenColor`'s 0.2, spending
	/// `wallPaintingTweenSecs` on each leg.
	/// </summary>
	private Color wallPaintingTweenStartColor = new Color(1.0f, 1.0f, 1.0f, 0.9f);
	private Color wallPaintingTweenColor = new Color(1.0f, 1.0f, 1.0f, 0.2f);
	private float wallPaintingTweenSecs = 0.75f;

	private Vector2 realmBuilderModeDragThreshold;
	/// <summary>
	/// Only one touch drags a card at a time. `realmBuilderModeTouchId` goes back to 99 whenever no
	/// drag is tracked.
	/// </summary>
	private UICamera.MouseOrTouch realmBuilderModeTouch;
	private int realmBuilderModeTouchId = 99;
	/// <summary>
	/// The total upward delta a touch needs before a card starts to rise, so small sideways scrolls
	/// do not lift cards.
	/// </summary>
	private float realmBuilderModeInitialThresholdYDelta = 5.0f;

	public GUIBuildingCard Selected
	{
		get
		{
			return selected;
		}
	}

	/// <summary>
	/// True until the player has removed a building from the map once.
	/// </summary>
	public bool shouldShowRemovePrompt
	{
		get
		{
			return hasShownRemovePrompt == false;
		}
	}

	/// <summary>
	/// Shown only after a removal, and only while at least one card is visible in the bar.
	/// </summary>
	public bool shouldShowDragPrompt
	{
		get
		{
			return hasShownRemovePrompt && totalBuildingCardsCurrentlyInInv > 0;
		}
	}

	public List<BuildingInstance> SortedBuildings
	{
		get
		{
			return sortedBuildings;
		}
	}

	public static Vector2 RealmBuilderOutOfPlayBuildingPos
	{
		get
		{
			return realmBuilderOutOfPlayBuildingPos;
		}
	}

	/// <summary>
	/// Looked up lazily under the `GameManager` object, including inactive children. If nothing is
	/// found the field stays null and the search repeats on the next access.
	/// </summary>
	private RealmBuilderBarHUDPrefabItem realmBuilderHud
	{
		get
		{
			if (_realmBuilderHud == null)
			{
				_realmBuilderHud = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmBuilderBarHUDPrefabItem>(true);
			}

			return _realmBuilderHud;
		}
	}

	public bool IsSettingNewLayoutLive
	{
		get
		{
			return isSettingNewLayoutLive;
		}
	}

	/// <summary>
	/// A stored value of "1" means seen. Any other value, including the empty string returned when
	/// the key is missing, means not seen.
	/// </summary>
	public bool hasSeenWelcomeDialog
	{
		get
		{
			if (!hasSeenWelcomeDialogSet)
			{
				_hasSeenWelcomeDialog = LoadFromPlayerPrefs(PLAYERPREFKEY_HASSEENWELCOMEDIALOG).Equals("1") ? true : false;
				hasSeenWelcomeDialogSet = true;
			}

			return _hasSeenWelcomeDialog;
		}
	}

	public string GetSlotKey(int slot)
	{
		// For example, with realm slot 2 and slot 1 this gives "realmBuilder_2_1", so each realm
		// keeps its own three save slots.
		return string.Format("{0}{1}_{2}", PLAYERPREFKEY_SAVESLOTPREFIX, PlayerDataManager.Instance.GetActiveRealm().data.slot, slot);
	}

	public Dictionary<string, RealmBuilderLayout> SavedLayouts
	{
		get
		{
			return savedLayouts;
		}
	}

	/// <summary>
	/// Set by `OnTileMoved`, and cleared by `LoadLayout` and by a successful save.
	/// `ConfirmLoadLayoutFromSlot` asks before discarding unsaved moves when it is set.
	/// </summary>
	public bool isDirty { get { return _isDirty; } set { _isDirty = value; } }

	public void Init()
	{
		// Resets per-session state, because the singleton can enter the mode more than once.
		isDirty = false;
		hasShownRemovePrompt = false;
		promptWasShowing = false;
		buildingSelected = false;
		totalBuildingCardCount = 0;
		totalBuildingCardsCurrentlyInInv = 0;

		Singleton<GameManager>.Instance.IsInRealmBuilderMode = true;

		// Each of these subscriptions is undone in `Cleanup`. Without `Cleanup`, the handlers keep
		// firing outside the mode.
		Dispatcher.Subscribe<BuildingUpgradedEventArgs>(UpdateBuildingCardDict);
		inputController = Singleton<InputManager>.Instance.CurrentStateController as BaseBuildingInputStateController;
		Singleton<TileMap>.Instance.TileMovedCallback += OnTileMoved;
		Singleton<GUIManager>.Instance.OnBuildingSelected += OnBuildingSelected;
		Singleton<GUIManager>.Instance.OnBuildingDeselected += OnBuildingDeselected;

		if (welcomeDialog != null && !hasSeenWelcomeDialog)
		{
			welcomeDialog.Show();
			// The seen flag is stored as soon as the dialog opens, so the welcome dialog appears
			// only once per device.
			SaveToPlayerPrefs(PLAYERPREFKEY_HASSEENWELCOMEDIALOG, "1");
			_hasSeenWelcomeDialog = true;
		}

		if (filterController != null)
		{
			filterController.ToggleFilterView();
		}

		// Saved slots are reloaded from PlayerPrefs on each entry, and `CompletelyRemoveBuilding`
		// rewrites them from this dictionary.
		GetAllLayouts();

		ShowTitleAndFade(Localization.Get("realmbuilder.title"));
		if (shouldShowRemovePrompt)
		{
			ShowPrompt(Localization.Get("realmbuilder.selecttoremove"));
			promptWasShowing = true;
		}

		// Ground and air units are hidden while editing. `Cleanup` turns them back on.
		Singleton<TileMap>.Instance.ParentGroundUnits.gameObject.SetActive(false);
		Singleton<TileMap>.Instance.ParentAirUnits.gameObject.SetActive(false);

		if (Singleton<BaseBuildingManager>.Instance.callToAction != null)
		{
			Singleton<BaseBuildingManager>.Instance.callToAction.HideAllAppropriatePopups();
		}

		SetAndSortAllBuildings();

		List<BuildingInstance> tauntsToRemove = new List<BuildingInstance>();
		Building wallToClone = null;
		// One pass picks the first wall that has a tile as the template for the painting walls.
		// The same pass removes taunt buildings from the map and the realm, and gives every other
		// on-map building a card.
		for (int i = 0; i < sortedBuildings.Count; i++)
		{
			if (sortedBuildings[i].IsWall() && sortedBuildings[i].buildingTile != null && wallToClone == null)
			{
				wallToClone = sortedBuildings[i].buildingTile;
			}
			if (sortedBuildings[i] != null && sortedBuildings[i].template.HasAnyTag(ignoreTags))
			{
				tauntsToRemove.Add(sortedBuildings[i]);
				if (sortedBuildings[i].template.HasTag("taunt_building"))
				{
					//Remove from map if it is there
					if (sortedBuildings[i].buildingTile != null)
					{
						Singleton<TileMap>.Instance.RemoveTileItemFromLocation(sortedBuildings[i].buildingTile);
						Singleton<ObjectManager>.Instance.ReturnObject(sortedBuildings[i].buildingTile.gameObject, false, true);
					}
					PlayerDataManager.Instance.GetActiveRealm().BuildingManager.RemoveBuilding(sortedBuildings[i]);
				}
				continue;
			}
			else if (sortedBuildings[i] != null && sortedBuildings[i].buildingTile != null)
			{
				AddBuilding(sortedBuildings[i].buildingTile);
			}
		}
		// Removal happens after the loop so that indices do not shift while the list is still
		// being walked.
		for (int i = 0; i < tauntsToRemove.Count; i++)
		{
			sortedBuildings.Remove(tauntsToRemove[i]);
		}

		// Snapshot of the map as the player left it. `LoadLayout` on its clone re-places every
		// building and puts anything without a valid spot into the bar.
		currentlyLiveLayout = new RealmBuilderLayout(-1, "currentlylive", sortedBuildings, ignoreTags);
		currentlyEditingLayout = currentlyLiveLayout.Clone();
		LoadLayout(currentlyEditingLayout);
		// Needs `wallToClone` from the loop above. If the realm has no wall, creation waits until
		// `GetUnunsedPaintingWall` supplies one.
		CreateWallPaintingWalls(wallToClone);
		Realign();
	}

	private void CreateWallPaintingWalls(Building wallToClone)
	{
		// Runs at most once per component. A null source wall leaves `hasCreatedWallPaintingWalls`
		// false, so a later call can retry.
		if (hasCreatedWallPaintingWalls || wallToClone == null)
		{
			return;
		}

		// With -1 iterations and PingPong looping, GoKit repeats the colour tween endlessly until
		// `HideAllWallPaintingWalls` removes it.
		wallPaintingTweenConfig = new GoTweenConfig().colorProp("color", wallPaintingTweenColor, false).setEaseType(GoEaseType.QuadInOut).setIterations(-1, GoLoopType.PingPong);
		Vector3 outOfPlayWorldPos = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(RealmBuilderOutOfPlayBuildingPos);
		// A separate `BuildingInstance` with the clone's template and level, shared by all four
		// painting walls.
		BuildingInstance wallData = new BuildingInstance(wallToClone.Data.template, wallToClone.Data.level);

		wallPaintingWall1 = CreateWallPaintingWall(wallToClone, outOfPlayWorldPos, wallData);
		wallPaintingWall2 = CreateWallPaintingWall(wallToClone, outOfPlayWorldPos, wallData);
		wallPaintingWall3 = CreateWallPaintingWall(wallToClone, outOfPlayWorldPos, wallData);
		wallPaintingWall4 = CreateWallPaintingWall(wallToClone, outOfPlayWorldPos, wallData);

		hasCreatedWallPaintingWalls = true;
	}

	private Building CreateWallPaintingWall(Building wallToClone, Vector3 worldPos, BuildingInstance wallData)
	{
		// Returns null when the instantiate fails. Otherwise returns the clone's `Building`, which
		// may be null if the prefab has none.
		GameObject wallObject = Instantiate(wallToClone.gameObject, worldPos, Quaternion.identity) as GameObject;
		if (wallObject == null)
		{
			return null;
		}

		Building wall = wallObject.GetComponent<Building>();
		if (wall != null)
		{
			wall.Data = wallData;
			wall.UpdateSpriteSizes();
			wall.TweenEndGrow();
			wall.TweenEndFade();
			// Parked at the out-of-play tile and later deactivated. An inactive wall is what
			// `ActivatePaintingWall` treats as free.
			wall.transform.localPosition = Singleton<TileMap>.Instance.GetTransformLocForTileAtLoc(wall, RealmBuilderOutOfPlayBuildingPos);
			if (wall.SelectionHalo != null)
			{
				wall.SelectionHalo.gameObject.SetActive(false);
			}
			wall.gameObject.AddComponent<WallPaintingWall>();
			if (wall.MySprite.GetComponent<Collider>() != null)
			{
				MeshCollider meshCollider = wall.MySprite.GetComponent<MeshCollider>();
				if (meshCollider != null)
				{
					// `DestroyImmediate` removes the old collider before the new `MeshCollider` is
					// added below, so the sprite ends up with a single fresh one.
					DestroyImmediate(meshCollider);
				}
			}
			wall.MySprite.gameObject.AddComponent<MeshCollider>();
			wall.gameObject.SetActive(false);
		}
		return wall;
	}

	/// <summary>
	/// Hands out the first inactive painting wall and activates it, creating the set first if
	/// needed. It returns null when all four are already shown.
	/// </summary>
	public Building GetUnunsedPaintingWall(Building wallToClone)
	{
		if (!hasCreatedWallPaintingWalls)
		{
			CreateWallPaintingWalls(wallToClone);
		}

		if (ActivatePaintingWall(wallPaintingWall1))
		{
			return wallPaintingWall1;
		}
		if (ActivatePaintingWall(wallPaintingWall2))
		{
			return wallPaintingWall2;
		}
		if (ActivatePaintingWall(wallPaintingWall3))
		{
			return wallPaintingWall3;
		}
		if (ActivatePaintingWall(wallPaintingWall4))
		{
			return wallPaintingWall4;
		}
		return null;
	}

	private bool ActivatePaintingWall(Building wall)
	{
		// `activeSelf` works as the in-use flag, so an active wall is never handed out twice.
		if (wall == null || wall.gameObject.activeSelf)
		{
			return false;
		}

		wall.gameObject.SetActive(true);
		// Resets to the starting alpha so every activation pulses from the same point.
		wall.MySprite.color = wallPaintingTweenStartColor;
		GoTween tween = new GoTween(wall.MySprite, wallPaintingTweenSecs, wallPaintingTweenConfig, null);
		Go.addTween(tween);
		tweens.Add(tween);
		return true;
	}

	public void HideAllWallPaintingWalls()
	{
		if (!hasCreatedWallPaintingWalls)
		{
			return;
		}

		// Walls go back to the parked world position before they are deactivated.
		Vector3 outOfPlayWorldPos = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(RealmBuilderOutOfPlayBuildingPos);
		HidePaintingWall(wallPaintingWall1, outOfPlayWorldPos);
		HidePaintingWall(wallPaintingWall2, outOfPlayWorldPos);
		HidePaintingWall(wallPaintingWall3, outOfPlayWorldPos);
		HidePaintingWall(wallPaintingWall4, outOfPlayWorldPos);

		for (int i = 0; i < tweens.Count; i++)
		{
			AbstractGoTween tween = tweens[i];
			if (tween != null && tween.isValid())
			{
				// The tween is wound back to its start before it is removed from Go and destroyed.
				tween.goTo(0.0f);
				Go.removeTween(tween);
				tween.destroy();
			}
		}
	}

	private void HidePaintingWall(Building wall, Vector3 worldPos)
	{
		if (wall != null && wall.gameObject.activeSelf)
		{
			wall.gameObject.transform.position = worldPos;
			wall.gameObject.SetActive(false);
		}
	}

	public Building PlaceRealWallFromWallPainting(Building buildingToCopy, Vector2 loc)
	{
		// Finds a real building of the painted wall's template and level that is parked in the
		// bar, moves it onto `loc` without starting a drag, and returns it. It returns null when
		// none is parked.
		List<BuildingInstance> building = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindAllBuildingsByTemplateID(buildingToCopy.Data.templateId);
		for (int i = 0; i < building.Count; i++)
		{
			if (building[i].buildingTile != null
					&& building[i].level == buildingToCopy.Data.level
					&& RealmBuilderIsTileRemoved(building[i].buildingTile))
			{
				ReturnBuildingToMap(building[i].buildingTile, loc, false);
				Singleton<TileMap>.Instance.SetTileItemLocation(building[i].buildingTile, loc);
				return building[i].buildingTile;
			}
		}
		return null;
	}

	public void AddBuilding(Building building)
	{
		Dictionary<int, GUIBuildingCard> levels = null;
		GUIBuildingCard card = null;

		// An existing card for this template and level ends the call, so repeated calls for
		// buildings of the same level do not create duplicates.
		if (buildings.TryGetValue(building.Data.templateId, out levels)
				&& levels != null
				&& levels.TryGetValue(building.Data.level, out card)
				&& card != null)
		{
			return;
		}

		totalBuildingCardCount++;

		GUIBuildingCard guiBuilding = GUIBuildingCard.Create();

		guiBuilding.SetSize(CardWidth, CardHeight);
		guiBuilding.DummyBuilding = building;
		guiBuilding.SetScrollView(scrollView);
		guiBuilding.SetIcon(building.Data.template);
		// New cards start hidden with a count of zero. `PlaceBuildingInBuildingBar` shows them
		// when a building of that type is parked.
		guiBuilding.BuildingCount = 0;
		guiBuilding.ShowBuildingCounter = true;
		guiBuilding.BuildingName = string.Format("{0} {1}", Localization.Get("infoDialog.title.level"), building.Data.level.ToString());
		guiBuilding.ShowBuildingNameLabel = true;
		guiBuilding.IsButton = true;
		if (guiBuilding.Button != null)
		{
			guiBuilding.Button.scaleOnPress = false;
			guiBuilding.Button.playSounds = true;
		}
		guiBuilding.IsSelected = false;

		// The card's drag events move the card and, past the threshold, put a building on the map.
		// Release restores scrolling, and a plain click only shows a hint.
		guiBuilding.DragStart += DoRealmBuilderDragStart;
		guiBuilding.DragEnd += ResetRealmBuilderModeCardAfterDrag;
		guiBuilding.Drag += DoRealmBuilderDrag;
		guiBuilding.Released += ResetDefaultDragType;
		guiBuilding.Click += DoRealmBuildingClick;

		guiBuilding.IsForRealmBuilder = true;
		guiBuilding.selectionHighlight.color = Color.white;

		guiBuilding.gameObject.SetActive(false);

		// `levels` being non-null means the template already has an inner dictionary and only this
		// level is new.
		if (levels != null)
		{
			buildings[building.Data.templateId].Add(building.Data.level, guiBuilding);
		}
		else
		{
			Dictionary<int, GUIBuildingCard> builds = new Dictionary<int, GUIBuildingCard>();
			builds.Add(building.Data.level, guiBuilding);
			buildings.Add(building.Data.templateId, builds);
		}
	}

	/// <summary>
	/// Drops the building for good: it leaves `sortedBuildings` and the bar, and its id is removed
	/// from the live layout, the editing layout and any of the three saved slots. Each saved slot
	/// that exists is written back to PlayerPrefs even when the id was absent.
	/// </summary>
	public void CompletelyRemoveBuilding(BuildingInstance building)
	{
		if (building == null)
		{
			return;
		}

		for (int i = 0; i < sortedBuildings.Count; i++)
		{
			if (building == sortedBuildings[i])
			{
				RemoveBuildingFromBuildingBar(sortedBuildings[i].buildingTile);
				sortedBuildings.RemoveAt(i);
				break;
			}
		}
		string id = RealmBuilderBuilding.GetBuildingID(building);

		if (currentlyLiveLayout.realmBuildings.ContainsKey(id))
		{
			currentlyLiveLayout.realmBuildings.Remove(id);
		}

		if (currentlyEditingLayout.realmBuildings.ContainsKey(id))
		{
			currentlyEditingLayout.realmBuildings.Remove(id);
		}

		string slot = GetSlotKey(1);
		RealmBuilderLayout otherLayout = null;
		if (savedLayouts.TryGetValue(slot, out otherLayout))
		{
			if (otherLayout.realmBuildings.ContainsKey(id))
			{
				otherLayout.realmBuildings.Remove(id);
			}
			SaveToPlayerPrefs(slot, otherLayout.EncodeToString());
		}

		slot = GetSlotKey(2);
		if (savedLayouts.TryGetValue(slot, out otherLayout))
		{
			if (otherLayout.realmBuildings.ContainsKey(id))
			{
				otherLayout.realmBuildings.Remove(id);
			}
			SaveToPlayerPrefs(slot, otherLayout.EncodeToString());
		}

		slot = GetSlotKey(3);
		if (savedLayouts.TryGetValue(slot, out otherLayout))
		{
			if (otherLayout.realmBuildings.ContainsKey(id))
			{
				otherLayout.realmBuildings.Remove(id);
			}
			SaveToPlayerPrefs(slot, otherLayout.EncodeToString());
		}
	}

	private void SetAndSortAllBuildings()
	{
		sortedBuildings = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindAllBuildings();
		// Order: summon gate, then stronghold, then larger `TileSizeX` first, then templateId.
		// Levels of one template go highest first. For example, a 3-wide template sorts before a
		// 2-wide one, and level 5 comes before level 2 of the same template.
		sortedBuildings.Sort(delegate(BuildingInstance a, BuildingInstance b)
			{
				if (a == b) {
					return 0;
				}
				else if (a.templateId != b.templateId) {
					//put summon gate first
					if (a.buildingTile != null && a.buildingTile.HasTag("summon_gate")) {
						return -1;
					}
					else if (b.buildingTile != null && b.buildingTile.HasTag("summon_gate")) {
						return 1;
					}
					//put stronghold second
					else if (a.buildingTile != null && a.buildingTile.HasTag("stronghold")) {
						return -1;
					}
					else if (b.buildingTile != null && b.buildingTile.HasTag("stronghold")) {
						return 1;
					}
					//sort remaining buildings by building size
					else if (a.buildingTile != null && b.buildingTile != null && a.buildingTile.TileSizeX > b.buildingTile.TileSizeX) {
						return -1;
					}
					else if (a.buildingTile != null && b.buildingTile != null && a.buildingTile.TileSizeX < b.buildingTile.TileSizeX) {
						return 1;
					}
					//sort by name after building size
					else
					{
						return string.Compare(a.templateId, b.templateId);
					}
				}
				else
				{
					if (a.level > b.level)
					{
						return -1;
					}
					else if (a.level < b.level)
					{
						return 1;
					}
					else
					{
						return 0;
					}
				}
			});
	}

	public void OnTileMoved(object btn, EventArgs args)
	{
		// Any tile move counts as an unsaved edit.
		isDirty = true;
	}

	public void OnBuildingSelected(Building building)
	{
		buildingSelected = true;
		// The prompt is hidden while a building is selected, so it does not cover the selection.
		if (promptLabel != null && promptLabel.gameObject.activeSelf)
		{
			promptLabel.gameObject.SetActive(false);
		}
	}

	public void OnBuildingDeselected(Building building)
	{
		buildingSelected = false;
		// The text is reused, so the prompt that was last shown comes back.
		if (promptLabel != null && !promptLabel.gameObject.activeSelf && promptWasShowing)
		{
			ShowPrompt(promptLabel.text);
		}
	}

	/// <summary>
	/// After an upgrade, cards keyed by the old level are stale. This handler destroys every card,
	/// resets both counters, rebuilds cards from the sorted list, and refills the bar with
	/// buildings that are off the map.
	/// </summary>
	public void UpdateBuildingCardDict(object sender, System.EventArgs args)
	{
		foreach (KeyValuePair<string, Dictionary<int, GUIBuildingCard>> templateLevels in buildings)
		{
			if (templateLevels.Value != null)
			{
				foreach (KeyValuePair<int, GUIBuildingCard> wrappedBuilding in templateLevels.Value)
				{
					if (wrappedBuilding.Value != null)
					{
						DestroyBuildingCard(wrappedBuilding.Value);
					}
				}
				templateLevels.Value.Clear();
			}
		}
		buildings.Clear();

		totalBuildingCardCount = 0;
		totalBuildingCardsCurrentlyInInv = 0;
		for (int i = 0; i < sortedBuildings.Count; i++)
		{
			if (sortedBuildings[i] != null && sortedBuildings[i].buildingTile != null)
			{
				AddBuilding(sortedBuildings[i].buildingTile);
				if (IsTileLocOutOfPlayOrRemoved(sortedBuildings[i].buildingTile.GetTileMapBaseLoc()))
				{
					PlaceBuildingInBuildingBar(sortedBuildings[i].buildingTile);
				}
			}
		}
	}

	public void Realign()
	{
		// Lays out the grid again and resets the parent scroll view to its start.
		grid.Reposition();
		transform.parent.GetComponent<UIScrollView>().ResetPosition();
		GetComponent<UIAnchor>().enabled = true;
	}

	private void OnEnable()
	{
		if (grid == null)
		{
			grid = GetComponent<UIGrid>();
		}

		if (scrollView == null)
		{
			scrollView = GetComponent<UIScrollView>();
		}

		if (scrollView != null)
		{
			// The scroll view's movement is recorded here so `ResetDefaultDragType` can restore it
			// after a card drag switches it to Custom.
			defaultMoveType = scrollView.movement;
		}

		Realign();
	}

	/// <summary>
	/// Leaves the mode. The live layout is loaded back first. If it fails validation, the call logs
	/// an error and returns false before any teardown, leaving the mode active. On success, cards
	/// are destroyed, scrolling is restored, units are shown, handlers are removed, painting walls
	/// are hidden, and the call returns true.
	/// </summary>
	public bool Cleanup()
	{
		if (currentlyLiveLayout != null)
		{
			if (ValidateLayoutForLive(currentlyLiveLayout))
			{
				isSettingNewLayoutLive = true;
				LoadLayout(currentlyLiveLayout);
				isSettingNewLayoutLive = false;
			}
			else
			{
				Debug.LogError("Something went wrong with maintaining your currently live realm and it is not valid. Please restart the game to resolve");
				return false;
			}
		}

		foreach (KeyValuePair<string, Dictionary<int, GUIBuildingCard>> templateLevels in buildings)
		{
			if (templateLevels.Value != null)
			{
				foreach (KeyValuePair<int, GUIBuildingCard> wrappedBuilding in templateLevels.Value)
				{
					if (wrappedBuilding.Value != null)
					{
						DestroyBuildingCard(wrappedBuilding.Value);
					}
				}
				templateLevels.Value.Clear();
			}
		}
		buildings.Clear();

		ResetDefaultDragType(null, null);

		Realign();

		Singleton<GameManager>.Instance.IsInRealmBuilderMode = false;

		Singleton<TileMap>.Instance.ParentGroundUnits.gameObject.SetActive(true);
		Singleton<TileMap>.Instance.ParentAirUnits.gameObject.SetActive(true);

		Singleton<TileMap>.Instance.TileMovedCallback -= OnTileMoved;
		Singleton<GUIManager>.Instance.OnBuildingSelected -= OnBuildingSelected;
		Singleton<GUIManager>.Instance.OnBuildingDeselected -= OnBuildingDeselected;
		Dispatcher.Unsubscribe<BuildingUpgradedEventArgs>(UpdateBuildingCardDict);

		HideAllWallPaintingWalls();

		return true;
	}

	public void PlaceBuildingInBuildingBar(Building b)
	{
		Dictionary<int, GUIBuildingCard> levels = null;
		GUIBuildingCard card = null;

		// Does nothing when no card exists yet for this template and level.
		if (b != null
			&& buildings.TryGetValue(b.Data.templateId, out levels)
			&& levels.TryGetValue(b.Data.level, out card))
		{
			// Each parked building adds one to its card's count. The card is re-parented and
			// shown, and the visible-card count rises, only when the card was hidden or detached.
			card.BuildingCount++;
			if (!card.gameObject.activeSelf || card.gameObject.transform.parent != transform)
			{
				GUIBuildingCard.SetParent(card, this.transform);
				// Records this card's resting y as the baseline the drag handlers compare against
				// and snap back to.
				RealmBuilderModeOriginalYPos = card.transform.localPosition.y;
				card.gameObject.SetActive(true);
				grid.Reposition();
				totalBuildingCardsCurrentlyInInv++;
			}
		}
	}

	public void DestroyBuildingCard(GUIBuildingCard card)
	{
		card.IsForRealmBuilder = false;
		// The card is flagged in-pool and deactivated before it is destroyed.
		card.GetComponent<PooledObjectInstance>().InPool = true;
		NGUITools.SetActive(card.gameObject, false);
		GameObject.Destroy(card.gameObject);
		grid.Reposition();
	}

	private void GetAllLayouts()
	{
		savedLayouts.Clear();
		string slot = GetSlotKey(1);
		string encodedLayout = LoadFromPlayerPrefs(slot);
		// An empty string from `LoadFromPlayerPrefs` means the slot was never saved, so it gets no
		// entry.
		if (!encodedLayout.Equals(string.Empty))
		{
			savedLayouts.Add(slot, new RealmBuilderLayout(encodedLayout));
		}

		slot = GetSlotKey(2);
		encodedLayout = LoadFromPlayerPrefs(slot);
		if (!encodedLayout.Equals(string.Empty))
		{
			savedLayouts.Add(slot, new RealmBuilderLayout(encodedLayout));
		}

		slot = GetSlotKey(3);
		encodedLayout = LoadFromPlayerPrefs(slot);
		if (!encodedLayout.Equals(string.Empty))
		{
			savedLayouts.Add(slot, new RealmBuilderLayout(encodedLayout));
		}
	}

	/// <summary>
	/// Applies a layout to the map. Every building is first taken out of the bar and parked, which
	/// clears the map. Buildings are then placed at their layout spots. Ones with no entry, an
	/// out-of-play spot or a failed placement are collected, and walls among them are fitted into
	/// free wall spots from the layout. Whatever is left goes to the bar.
	/// </summary>
	public void LoadLayout(GameData.RealmBuilderLayout layout)
	{
		if (layout == null)
		{
			return;
		}

		if (realmBuilderHud != null)
		{
			realmBuilderHud.DeselectBuildings(false);
		}

		// Parking everything first keeps a building that has not moved yet from blocking another
		// building's new spot.
		for (int j = 0; j < sortedBuildings.Count; j++)
		{
			RemoveBuildingFromBuildingBar(sortedBuildings[j].buildingTile);
			Singleton<TileMap>.Instance.SetTileItemLocation(sortedBuildings[j].buildingTile, realmBuilderOutOfPlayBuildingPos);
		}

		List<Building> buildingsThatWillNotFit = new List<Building>();
		bool walls = false;
		for (int i = 0; i < sortedBuildings.Count; i++)
		{
			if (layout.realmBuildings.ContainsKey(sortedBuildings[i].id))
			{
				if (IsTileLocOutOfPlayOrRemoved(layout.realmBuildings[sortedBuildings[i].id].loc))
				{
					// The layout itself has this building off the map, so it goes straight to the
					// bar.
					RemoveBuildingFromMap(sortedBuildings[i].buildingTile, true);
					continue;
				}

				bool placeSuccessful = Singleton<TileMap>.Instance.SetTileItemLocation(sortedBuildings[i].buildingTile, layout.realmBuildings[sortedBuildings[i].id].loc);
				if (!placeSuccessful)
				{
					buildingsThatWillNotFit.Add(sortedBuildings[i].buildingTile);
					if (sortedBuildings[i].IsWall())
					{
						walls = true;
					}
				}
			}
			else
			{
				buildingsThatWillNotFit.Add(sortedBuildings[i].buildingTile);
				if (sortedBuildings[i].IsWall())
				{
					walls = true;
				}
			}
		}

		//lower wall levels first
		buildingsThatWillNotFit.Sort(delegate(Building a, Building b)
			{
				if (a == b)
				{
					return 0;
				}
				else if (a.Data.level < b.Data.level)
				{
					return -1;
				}
				else if (a.Data.level > b.Data.level)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			});
		if (buildingsThatWillNotFit.Count > 0)
		{
			//if some still need placed try placing them down again now that the map space is clear					
			if (walls)
			{
				//lower level wall spots first
				List<RealmBuilderBuilding> gridWalls = new List<RealmBuilderBuilding>(layout.realmBuildings.Values);
				// The layout's entries, lowest level first. Only wall entries with no building at
				// their base tile are filled.
				gridWalls.Sort(delegate(RealmBuilderBuilding a, RealmBuilderBuilding b)
					{
						if (a == b)
						{
							return 0;
						}
						else if (a.level < b.level)
						{
							return -1;
						}
						else if (a.level > b.level)
						{
							return 1;
						}
						else
						{
							return 0;
						}
					});

				for (int i = 0; i < gridWalls.Count; i++)
				{
					if (gridWalls[i].IsWall() && Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(gridWalls[i].loc) == null)
					{
						for (int j = 0; j < buildingsThatWillNotFit.Count; j++)
						{
							//if building is a wall and level is at least as high, try to place it
							//if not, well that's what we have a list for!
							if (buildingsThatWillNotFit[j].IsWall && buildingsThatWillNotFit[j].Data.level >= gridWalls[i].level)
							{
								bool placeSuccess = Singleton<TileMap>.Instance.SetTileItemLocation((TileItem)buildingsThatWillNotFit[j], gridWalls[i].loc);
								if (placeSuccess)
								{
									//remove placed walls from list
									buildingsThatWillNotFit.RemoveAt(j);
								}
								// Only the first qualifying wall is tried for each spot. A wall
								// that fails to fit stays in the list for later spots.
								break;
							}
						}
					}
				}
				gridWalls.Clear();

				//take any leftovers and put them in the building bar
				for (int i = 0; i < buildingsThatWillNotFit.Count; i++)
				{
					// `force` is needed here because every building was already parked, and
					// without it `RemoveBuildingFromMap` would return early without filling the
					// bar.
					RemoveBuildingFromMap(buildingsThatWillNotFit[i], true);
				}
			}
			else
			{
				//take any leftovers and put them in the building bar
				for (int i = 0; i < buildingsThatWillNotFit.Count; i++)
				{
					RemoveBuildingFromMap(buildingsThatWillNotFit[i], true);
				}
			}
		}
		buildingsThatWillNotFit.Clear();


		// With an empty bar there is nothing to drag, so the prompt is taken down.
		if (promptLabel != null && totalBuildingCardsCurrentlyInInv <= 0)
		{
			promptLabel.gameObject.SetActive(false);
			promptWasShowing = false;
		}
		Realign();

		// The map now matches the loaded layout, so it counts as unsaved-free.
		isDirty = false;
	}

	public void SaveClicked()
	{
		if (saveDialog != null)
		{
			saveDialog.Show();
		}
	}

	public void LoadClicked()
	{
		if (loadDialog != null)
		{
			loadDialog.Show();
		}
	}

	//Getter with no side-effects
	public bool IsThereBuildingInInventory(string templateid, int level)
	{
		Dictionary<int, GUIBuildingCard> levels = null;
		GUIBuildingCard card = null;

		// True only when a card exists for this template and level and it holds at least one
		// parked building.
		if (!string.IsNullOrEmpty(templateid)
			&& buildings.TryGetValue(templateid, out levels)
			&& levels.TryGetValue(level, out card)
			&& card.BuildingCount > 0)
		{
			return true;
		}
		return false;
	}

	public bool GetBuildingInInventory(string templateid, int level)
	{
		Dictionary<int, GUIBuildingCard> levels = null;
		GUIBuildingCard card = null;

		// Makes the same check as `IsThereBuildingInInventory` and changes no count.
		if (!string.IsNullOrEmpty(templateid)
			&& buildings.TryGetValue(templateid, out levels)
			&& levels.TryGetValue(level, out card)
			&& card.BuildingCount > 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Writes each building's current base tile into the layout, adding entries for unknown ids.
	/// Buildings that still carry a broken-wall placeholder id and sit on the map are given an id
	/// derived from their tile.
	/// </summary>
	public void UpdateLayoutWithCurrentEdit(RealmBuilderLayout layout)
	{
		if (layout == null)
		{
			return;
		}
		for (int i = 0; i < sortedBuildings.Count; i++)
		{
			if (sortedBuildings[i].id.Equals(RealmBuilderBuilding.BROKEN_WALL_ID) || sortedBuildings[i].id.Equals(RealmBuilderBuilding.BROKEN_WALL_ID2))
			{
				//if it's actually on the map, then give it a real id and add it
				if (!IsTileLocOutOfPlayOrRemoved(sortedBuildings[i].buildingTile.TileMapBaseLoc))
				{
					RealmBuilderBuilding building = new RealmBuilderBuilding(sortedBuildings[i]);
					building.mId = RealmBuilderBuilding.GetBuildingWallID(sortedBuildings[i].buildingTile.TileMapBaseLoc);
					if (layout.realmBuildings.ContainsKey(sortedBuildings[i].id))
					{
						layout.realmBuildings.Remove(sortedBuildings[i].id);
					}
					if (!layout.realmBuildings.ContainsKey(building.mId))
					{
						building.loc = sortedBuildings[i].buildingTile.TileMapBaseLoc;
						layout.realmBuildings.Add(building.mId, building);
						sortedBuildings[i].id = building.mId;
					}
					else
					{
						// The derived id is already taken. That entry is re-keyed under an id
						// derived from its own stored location, and the building that owns it is
						// renamed to match. The freed key then goes to this wall. If both ids are
						// equal, nothing changes for this wall.
						layout.realmBuildings[building.mId].mId = RealmBuilderBuilding.GetBuildingWallID(layout.realmBuildings[building.mId].loc);
						if (!layout.realmBuildings.ContainsKey(layout.realmBuildings[building.mId].mId))
						{
							layout.realmBuildings.Add(layout.realmBuildings[building.mId].mId, layout.realmBuildings[building.mId]);
							for (int j = 0; j < sortedBuildings.Count; j++)
							{
								if (sortedBuildings[j].id.Equals(building.mId))
								{
									sortedBuildings[j].id = layout.realmBuildings[building.mId].mId;
									break;
								}
							}
							layout.realmBuildings.Remove(building.mId);
							building.loc = sortedBuildings[i].buildingTile.TileMapBaseLoc;
							layout.realmBuildings.Add(building.mId, building);
							sortedBuildings[i].id = building.mId;
						}
					}
					continue;
				}
			}
			if (layout.realmBuildings.ContainsKey(sortedBuildings[i].id))
			{
				// Known ids only get their location refreshed. Bar buildings receive the
				// out-of-play location here.
				layout.realmBuildings[sortedBuildings[i].id].loc = sortedBuildings[i].buildingTile.TileMapBaseLoc;
			}
			else
			{
				layout.realmBuildings.Add(sortedBuildings[i].id, new RealmBuilderBuilding(sortedBuildings[i]));
			}
		}
	}

	/// <summary>
	/// A layout can go live only if every entry sits on the map. An empty layout passes, and a null
	/// one fails.
	/// </summary>
	public bool ValidateLayoutForLive(RealmBuilderLayout layout)
	{
		if (layout == null)
		{
			return false;
		}
		foreach (string id in layout.realmBuildings.Keys)
		{
			RealmBuilderBuilding rbBuilding = layout.realmBuildings[id];
			if (IsTileLocOutOfPlayOrRemoved(rbBuilding.loc))
			{
				return false;
			}
		}
		return true;
	}

	public void TrySetLive()
	{
		// Syncs first, so validation sees where buildings are now rather than where they were at
		// the last save.
		UpdateLayoutWithCurrentEdit(currentlyEditingLayout);
		if (!ValidateLayoutForLive(currentlyEditingLayout))
		{
			realmBuilderHud.StartCoroutine<bool>(ShowPopupMessage(Localization.Get("realmbuilder.setLive"), Localization.Get("realmbuilder.setLiveAllBuildings")));
			return;
		}
		realmBuilderHud.StartCoroutine<bool>(ConfirmAndSetCurrentLayoutLive());
	}

	private IEnumerator ConfirmAndSetCurrentLayoutLive()
	{
		string titleText = Localization.Get("realmbuilder.setLive");
		string bodyText = Localization.Get("realmbuilder.setLiveConfirm");

		// The first button passed, "yes", comes back as `Button1`.
		Coroutine<PopUpDialogBox.Button> areYouSure = realmBuilderHud.StartCoroutine<PopUpDialogBox.Button>(
			                                              Singleton<DialogManager>.Instance.WaitForDialog(titleText, bodyText, Localization.Get("popup.yes"), Localization.Get("popup.no"), false));
		yield return areYouSure.coroutine;

		if (areYouSure.Value == PopUpDialogBox.Button.Button1)
		{
			// Stored as a clone, so further edits to the editing layout do not change what is
			// live.
			currentlyLiveLayout = currentlyEditingLayout.Clone();
			ShowTitleAndFade(Localization.Get("realmbuilder.setLiveNow"));
			yield return true;
		}
		yield return false;
	}

	private IEnumerator ShowPopupMessage(string title, string message)
	{
		BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;

		// Runs on `BaseBuildingManager` and only waits for the player to press OK.
		Coroutine<PopUpDialogBox.Button> okDialog = bbm.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(
			                                            title, message, Localization.Get("OK"), false));
		yield return okDialog.coroutine;

		if (okDialog.Value == PopUpDialogBox.Button.Button1)
		{
			yield return false;
		}
	}

	public void LoadLayoutFromSlot(int slot)
	{
		realmBuilderHud.StartCoroutine<bool>(ConfirmLoadLayoutFromSlot(slot));
	}

	private IEnumerator ConfirmLoadLayoutFromSlot(int slot)
	{
		string key = GetSlotKey(slot);
		RealmBuilderLayout layout = null;
		// An empty slot does nothing.
		if (!savedLayouts.TryGetValue(key, out layout))
		{
			yield return false;
			yield break;
		}

		// With unsaved moves the player must confirm first. Answering no leaves the map as it is.
		if (isDirty)
		{
			string titleText = Localization.Get("realmbuilder.loadTitle");
			string bodyText = Localization.Get("realmbuilder.loadNotSaved");

			Coroutine<PopUpDialogBox.Button> areYouSure = realmBuilderHud.StartCoroutine<PopUpDialogBox.Button>(
				                                              Singleton<DialogManager>.Instance.WaitForDialog(titleText, bodyText, Localization.Get("popup.yes"), Localization.Get("popup.no"), false));
			yield return areYouSure.coroutine;
			if (areYouSure.Value == PopUpDialogBox.Button.Button1)
			{
				LoadLayout(layout);
				if (loadDialog != null && loadDialog.gameObject.activeSelf)
				{
					loadDialog.Hide();
				}
				ShowTitleAndFade(string.Format("{0} {1}", layout.name, Localization.Get("realmbuilder.loaded")));
				yield return true;
			}
		}
		else
		{
			LoadLayout(layout);
			if (loadDialog != null && loadDialog.gameObject.activeSelf)
			{
				loadDialog.Hide();
			}
			ShowTitleAndFade(string.Format("{0} {1}", layout.name, Localization.Get("realmbuilder.loaded")));
			yield return true;
		}
		yield return false;
	}

	public void SaveCurrentLayoutToSlot(int slot, string lname)
	{
		realmBuilderHud.StartCoroutine<bool>(ConfirmSaveCurrentLayoutToSlot(slot, lname));
	}

	private IEnumerator ConfirmSaveCurrentLayoutToSlot(int slot, string lname)
	{
		string key = GetSlotKey(slot);

		// A rejected name only shows the popup. The save dialog stays open.
		if (!ValidateLayoutName(lname))
		{
			realmBuilderHud.StartCoroutine<bool>(ShowPopupMessage(Localization.Get("realmbuilder.saveTitle"),
									   Localization.Get("realmbuilder.invalidName")));
			yield return false;
			yield break;
		}

		RealmBuilderLayout layout = null;
		// An existing save in this slot needs confirmation to be overwritten.
		if (savedLayouts.TryGetValue(key, out layout))
		{
			string titleText = Localization.Get("realmbuilder.saveTitle");
			string bodyText = Localization.Get("realmbuilder.saveOverwrite");

			Coroutine<PopUpDialogBox.Button> areYouSure = realmBuilderHud.StartCoroutine<PopUpDialogBox.Button>(
				                                              Singleton<DialogManager>.Instance.WaitForDialog(titleText, bodyText, Localization.Get("popup.yes"), Localization.Get("popup.no"), false));
			yield return areYouSure.coroutine;
			if (areYouSure.Value == PopUpDialogBox.Button.Button1)
			{
				UpdateLayoutWithCurrentEdit(currentlyEditingLayout);
				currentlyEditingLayout.name = lname;
				// The dictionary keeps a clone while PlayerPrefs keeps the encoded string, so
				// later edits affect neither.
				savedLayouts[key] = currentlyEditingLayout.Clone();
				SaveToPlayerPrefs(key, currentlyEditingLayout.EncodeToString());
				if (saveDialog != null && saveDialog.gameObject.activeSelf)
				{
					saveDialog.Hide();
				}
				ShowTitleAndFade(string.Format("{0} {1}", lname, Localization.Get("realmbuilder.saved")));
				isDirty = false;
				yield return true;
			}
		}
		else
		{
			UpdateLayoutWithCurrentEdit(currentlyEditingLayout);
			currentlyEditingLayout.name = lname;
			savedLayouts[key] = currentlyEditingLayout.Clone();
			SaveToPlayerPrefs(key, currentlyEditingLayout.EncodeToString());
			if (saveDialog != null && saveDialog.gameObject.activeSelf)
			{
				saveDialog.Hide();
			}
			ShowTitleAndFade(string.Format("{0} {1}", lname, Localization.Get("realmbuilder.saved")));
			isDirty = false;
			yield return true;
		}
		yield return false;
	}

	private void ShowTitleAndFade(string title)
	{
		if (titleLabel != null)
		{
			// Alpha is reset to full and the `TweenAlpha` is re-enabled while the label is off, so
			// each new title fades from full opacity.
			titleLabel.gameObject.SetActive(false);
			titleLabel.alpha = 1.0f;
			titleLabel.text = title;
			TweenAlpha tween = titleLabel.GetComponent<TweenAlpha>();
			if (tween != null)
			{
				tween.enabled = true;
			}
			titleLabel.gameObject.SetActive(true);
		}
	}

	private void ShowPrompt(string prompt)
	{
		if (promptLabel != null)
		{
			// Runs only while one of the two prompt conditions holds. The label fades in from
			// alpha 0, and it stays hidden while a building is selected until deselection reshows
			// it.
			if (shouldShowRemovePrompt || shouldShowDragPrompt)
			{
				promptLabel.gameObject.SetActive(false);
				promptLabel.alpha = 0.0f;
				promptLabel.text = prompt;
				TweenAlpha tween = promptLabel.GetComponent<TweenAlpha>();
				if (tween != null)
				{
					tween.enabled = true;
				}
				if (!buildingSelected)
				{
					promptLabel.gameObject.SetActive(true);
				}
			}
		}
	}

	private bool ValidateLayoutName(string lname)
	{
		// Names must be non-empty, at most 20 characters, and different from the localized
		// placeholder text. For example, a 21-character name is rejected.
		if (string.IsNullOrEmpty(lname) || lname.Length > 20 || lname.Equals(Localization.Get("realmbuilder.entername")))
		{
			return false;
		}
		return true;
	}

	private void SaveToPlayerPrefs(string key, string val)
	{
		// A null or empty key is ignored.
		if (!string.IsNullOrEmpty(key))
		{
			PlayerPrefs.SetString(key, val);
		}
	}

	private string LoadFromPlayerPrefs(string key)
	{
		if (!string.IsNullOrEmpty(key))
		{
			// A missing key yields the empty string, which callers read as "nothing saved".
			return PlayerPrefs.GetString(key, string.Empty);
		}
		return string.Empty;
	}

	//Realm Builder Only code from here below:
	public float RealmBuilderModeOriginalYPos { get; set; }

	public void DoRealmBuildingClick(object btn, System.EventArgs args)
	{
		// Clicking a card only tells the player to drag it.
		ShowMessageToDragNotClickButtons();
	}

	public void ShowMessageToDragNotClickButtons()
	{
		if (Singleton<MessageDisplay>.Exists())
		{
			Singleton<MessageDisplay>.Instance.AddMessage(Localization.Get("realmbuilder.dragtoplace"), -1, null, null, null);
		}
	}

	public void DoRealmBuilderDrag(object btn, System.EventArgs args)
	{
		// Ignores touches other than the one captured in `DoRealmBuilderDragStart`, and frames
		// with no vertical movement.
		GUIBuildingCard card = btn as GUIBuildingCard;
		Vector2 delta = UICamera.currentTouch.delta;
		if (card != null
				&& realmBuilderModeTouch != null
				&& realmBuilderModeTouchId == UICamera.currentTouchID
				&& delta.y != 0)
		{
			Vector3 pos = card.transform.localPosition;
			// The card rises only once the touch has moved at least the initial threshold upward
			// and the card would not drop below its resting y.
			if (pos.y + delta.y >= RealmBuilderModeOriginalYPos
					&& UICamera.currentTouch.totalDelta.y >= realmBuilderModeInitialThresholdYDelta)
			{
				if (!card.IsSelected)
				{
					card.IsSelected = true;
				}
				if (realmBuilderHud != null)
				{
					realmBuilderHud.DeselectBuildings(false);
				}

				card.transform.localPosition = new Vector3(card.transform.localPosition.x,
																	card.transform.localPosition.y + delta.y,
																	card.transform.localPosition.z);
				//Dragged far enough to place something
				if (UICamera.currentTouch.totalDelta.y >= card.background.height * 0.6f)
				{
					ResetRealmBuilderModeCardAfterDrag(card, System.EventArgs.Empty);
					PlaceBuildingOnMapAtLocAndStartDragging(card,
							Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenToWorldPoint(UICamera.currentTouch.pos));
				}
			}
			else
			{
				// Dragging back down or sideways snaps the card to its resting y and clears the
				// highlight.
				card.transform.localPosition = new Vector3(card.transform.localPosition.x,
																	RealmBuilderModeOriginalYPos,
																	card.transform.localPosition.z);
				card.IsSelected = false;
			}
		}
	}

	public void DoRealmBuilderDragStart(object btn, System.EventArgs args)
	{
		GUIBuildingCard card = btn as GUIBuildingCard;
		// Only the first touch is captured. Others are ignored until
		// `ResetRealmBuilderModeCardAfterDrag` releases it.
		if (card != null
				&& realmBuilderModeTouch == null)
		{
			realmBuilderModeTouch = UICamera.currentTouch;
			realmBuilderModeTouchId = UICamera.currentTouchID;
		}
	}

	public void ResetRealmBuilderModeCardAfterDrag(object btn, System.EventArgs args)
	{
		GUIBuildingCard card = btn as GUIBuildingCard;
		if (card != null
				&& realmBuilderModeTouch != null
				&& realmBuilderModeTouchId == UICamera.currentTouchID)
		{
			// Releases the tracked touch so the next drag can be captured.
			realmBuilderModeTouch = null;
			realmBuilderModeTouchId = 99;

			card.transform.localPosition = new Vector3(card.transform.localPosition.x,
																RealmBuilderModeOriginalYPos,
																card.transform.localPosition.z);
			card.IsSelected = false;
			if (card.Button != null && card.Button.enabled)
			{
				card.Button.enabled = false;
				card.Button.enabled = true;
			}
			if (scrollView != null)
			{
				// Momentum is zeroed and movement set to Custom with no motion, so the bar stops
				// scrolling after a card drag. `ResetDefaultDragType` on release puts back the
				// movement saved in `OnEnable`.
				scrollView.currentMomentum = Vector3.zero;
				scrollView.customMovement = Vector2.zero;

				scrollView.movement = UIScrollView.Movement.Custom;
				scrollView.Press(false);
			}
		}
	}

	private void ResetDefaultDragType(object btn, System.EventArgs args)
	{
		if (scrollView != null)
		{
			scrollView.movement = defaultMoveType;
		}
	}

	private void PlaceBuildingOnMapAtLocAndStartDragging(GUIBuildingCard card, Vector3 loc)
	{
		if (card == null || card.DummyBuilding == null)
		{
			return;
		}
		// Uses the first parked building that matches the card's template and level.
		List<BuildingInstance> building = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindAllBuildingsByTemplateID(card.DummyBuilding.Data.templateId);
		if (building == null || building.Count < 1)
		{
			return;
		}
		for (int j = 0; j < building.Count; j++)
		{
			if (building[j].buildingTile != null
					&& building[j].level == card.DummyBuilding.Data.level
					&& RealmBuilderIsTileRemoved(building[j].buildingTile))
			{
				Vector2 tileLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(loc);
				// Multi-tile buildings are snapped to a building tile and shifted by size minus
				// one, with the sign flipped for negative coordinates. For example, a 3x3 snapped
				// to (10, 12) ends up at (12, 14).
				if (building[j].buildingTile.TileSizeX > 1)
				{
					//snap bldgs to a valid location, we still want to keep the middle of the building where the person clicked
					tileLoc = Singleton<TileMap>.Instance.SnapRegularTileLocToBuildingTileLoc((int)tileLoc.x, (int)tileLoc.y);
					int offsetX = building[j].buildingTile.TileSizeX - 1;
					int offsetY = building[j].buildingTile.TileSizeY - 1;
					//reverse negative x offset
					if (tileLoc.x < 0)
					{
						offsetX *= -1;
					}
					//reverse negative y offset
					if (tileLoc.y < 0)
					{
						offsetY *= -1;
					}
					//apply offset to snapped coords
					tileLoc.x = tileLoc.x + offsetX;
					tileLoc.y = tileLoc.y + offsetY;
				}
				// `startDragging` is true here, so the building follows the finger right away.
				ReturnBuildingToMap(building[j].buildingTile, tileLoc, true);
				break;
			}
		}
	}

	public void RemoveBuildingFromMap(TileItem tile, bool force = false)
	{
		// Without `force`, an already parked building is skipped, so its card count is not raised
		// twice.
		if (!force && RealmBuilderIsTileRemoved(tile))
		{
			return;
		}
		Singleton<TileMap>.Instance.SetTileItemLocation(tile, RealmBuilderOutOfPlayBuildingPos);
		PlaceBuildingInBuildingBar(tile as Building);

		if ((tile as Building).IsWall)
		{
			// Neighbouring wall tiles at the old location are refreshed after a wall leaves.
			Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(tile.TileMapPrevLoc);
		}

		if (promptLabel != null)
		{
			// The first removal retires the remove prompt. The drag prompt replaces it when cards
			// are visible.
			promptLabel.gameObject.SetActive(false);
			hasShownRemovePrompt = true;
			promptWasShowing = false;
			if (shouldShowDragPrompt)
			{
				promptWasShowing = true;
				ShowPrompt(Localization.Get("realmbuilder.dragtoplace"));
			}
		}
	}

	public void ReturnBuildingToMap(TileItem tile, UnityEngine.Vector2 loc, bool startDragging = true)
	{
		// Only parked buildings can be returned.
		if (!RealmBuilderIsTileRemoved(tile))
		{
			return;
		}
		Singleton<TileMap>.Instance.MoveBuildingTileToLocationWithoutSetting(tile as Building, (int)loc.x, (int)loc.y);

		if (inputController != null)
		{
			if (startDragging)
			{
				Building building = tile as Building;
				inputController.ResetAllTouchVars();
				// Falls back to finger 0 when UICamera reports a negative touch id.
				int fingerId = UICamera.currentTouchID >= 0 ? UICamera.currentTouchID : 0;
				Vector2 touchTileLoc = loc;
				if (UICamera.currentTouch != null)
				{
					Vector3 touchWorldPos = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenToWorldPoint(UICamera.currentTouch.pos);
					touchTileLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(touchWorldPos);
				}
				inputController.SelectBuildingForRealmBuilderModeFromBuildingCard(building, fingerId, touchTileLoc);
				building.IsDragging = true;
				if (UICamera.currentTouch != null)
				{
					//simulate the touch that starts dragging the building
					ClickClass click = new ClickClass();
					click.fingerId = fingerId;
					click.position = UICamera.currentTouch.pos;
					click.deltaPosition = UICamera.currentTouch.delta;
					click.inputDownSuccessful = true;
					inputController.Clicks[click.fingerId] = click;
					inputController.ClickDown(click);
					inputController.ClickDrag(click);
				}
			}
		}


		// The card's count drops whether or not a drag was started.
		RemoveBuildingFromBuildingBar(tile as Building);

		if (promptLabel != null && totalBuildingCardsCurrentlyInInv <= 0)
		{
			promptLabel.gameObject.SetActive(false);
			promptWasShowing = false;
		}
	}

	public void RemoveBuildingFromBuildingBar(Building b)
	{
		Dictionary<int, GUIBuildingCard> levels = null;
		GUIBuildingCard card = null;

		// Does nothing when no card exists for this template and level.
		if (b != null
			&& buildings.TryGetValue(b.Data.templateId, out levels)
			&& levels.TryGetValue(b.Data.level, out card))
		{
			card.BuildingCount--;
			// At zero the card is detached and hidden, and the visible-card count drops. The count
			// is clamped at 0, and the bar is realigned when it empties.
			if (card.BuildingCount < 1)
			{
				RealmBuilderModeOriginalYPos = card.transform.localPosition.y;
				card.gameObject.transform.parent = null;
				card.gameObject.SetActive(false);
				grid.Reposition();
				card.BuildingCount = 0;
				totalBuildingCardsCurrentlyInInv--;
				if (totalBuildingCardsCurrentlyInInv <= 0)
				{
					totalBuildingCardsCurrentlyInInv = 0;
					Realign();
				}
			}
		}
	}

	public bool RealmBuilderIsTileRemoved(TileItem tile)
	{
		Building b = tile as Building;
		// Anything that is not a `Building` counts as removed, as does a building whose base tile
		// equals the parking tile.
		if (b == null || b.TileMapBaseLoc.Equals(realmBuilderOutOfPlayBuildingPos))
		{
			return true;
		}
		return false;
	}

	public bool IsTileLocOutOfPlayOrRemoved(Vector2 loc)
	{
		// Any negative coordinate counts as out of play, as does the parking tile. For example,
		// (-1, 5) is true and (0, 0) is false.
		if (loc.Equals(realmBuilderOutOfPlayBuildingPos) || loc.x < 0.0f || loc.y < 0.0f)
		{
			return true;
		}
		return false;
	}
}
