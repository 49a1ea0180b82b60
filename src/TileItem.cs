/*
 * TileItem is the abstract base for anything placed on the tilemap. In Awake it finds the child
 * sprite named mainSprite. InitTile then measures that sprite against the tile grid, seats it by
 * its bottom center, places the item on the TileMap and builds grow, move and fade tween configs
 * for selection. The item keeps base, previous and temporary tile locations. Footprint and
 * perimeter offsets are subtracted from the base location for hit tests, proximity checks and
 * closest-target lookups. UpdateDrawOrder sorts the main sprite, registered particles and
 * subordinate sprites by world y. Subclasses supply the footprint, offset rule, state visuals and
 * PostUpdateDrawOrder.
 */
using UnityEngine;
using System;

using GarleVel.Utils;

// Base class for all draggable items on the tilemap
public abstract class TileItem : ELNERO_MonoBehaviour
{
	public int TileSizeX = 1;
	public int TileSizeY = 1;
	
	/// <summary>
	/// InitTile briefly sets this false around its first SetTileItemLocation call and then restores
	/// it, so the value set in the inspector is what counts for the second placement.
	/// </summary>
	public bool IsPathBlocking = true;
	public bool IsWall = false;
	[HideInInspector]
	public bool isGroundItem = false;
	
	/// <summary>
	/// UpdateSpriteSizes divides this by TileMap.Instance.PixelsPerUnit, so (0, 32) at 64 pixels
	/// per unit becomes a unit offset of (0, 0.5). For a Building, a PixelOffsetOverrides entry
	/// matching its level replaces this value.
	/// </summary>
	public Vector2 pixelOffsetFromBotCenter = Vector2.zero;
	protected Vector2 unitOffsetFromBotCenter = Vector2.zero;
	
	/// <summary>
	/// Multiplied by the tilemap's tile unit size to get the baseTilesFullUnitSize values; nothing
	/// in this class assigns them.
	/// </summary>
	protected int tileBaseSizeX;
	protected int tileBaseSizeY;
	/// <summary>
	/// -1 means no start position: InitTile places the item on the TileMap only when both values
	/// are zero or more.
	/// </summary>
	protected int tileMapStartPosX = -1;
	protected int tileMapStartPosY = -1;
	
	protected float spriteFullUnitSizeWidth;
	protected float spriteFullUnitSizeHeight;
	protected float baseTilesFullUnitSizeWidth;
	protected float baseTilesFullUnitSizeHeight;
	
	protected ELNERO_Sprite mySprite;
	protected Transform mySpriteTransform;
	protected Collider myCollider;
	protected Vector2 tileMapBaseLoc;
	protected Vector2 tileMapTempLoc;
	/// <summary>
	/// Starts as UNSETLOC, and the TileMapPrevLoc setter refuses to store UNSETLOC, so this keeps
	/// the last real location.
	/// </summary>
	protected Vector2 tileMapPrevLoc = UNSETLOC;
	/// <summary>
	/// Entries are offsets from tileMapBaseLoc, and a map tile is found as tileMapBaseLoc minus the
	/// entry. Both lists stay null until a subclass fills them, and every query here handles null.
	/// </summary>
	protected ELNERO_List<Vector2> footprint;
	protected ELNERO_List<Vector2> perimeter;
	protected bool isInit = false;
	
	/// <summary>
	/// Holds one tween per child sprite, created by TweenFade and emptied by TweenEndFade or by the
	/// next TweenFade call.
	/// </summary>
	protected ELNERO_List<GoTween> tweenFade = new ELNERO_List<GoTween>();
	protected GoTween tweenGrow;
	protected GoTween tweenGrowMove;
	protected GoTweenConfig tweenConfigGrow;
	protected GoTweenConfig tweenConfigGrowMove;
	protected GoTweenConfig tweenConfigFade;
	public bool tweenGrowWhenSelected = true;
	public bool tweenFadeWhenSelected = true;
	public Vector2 tweenGrowSize = new Vector2(1.1f, 1.1f);
	public Vector2 tweenMoveDelta = new Vector2(0, 0.2f);
	public Vector2 tweenMoveDeltaForBattle = new Vector2(0, 0.35f);
	public float tweenGrowSecs = 0.1f;
	public float tweenGrowSecsForBattle = 0.2f;
	public Color tweenFadeToColor = new Color(0.6f, 0.6f, 0.6f, 1f);
	public float tweenFadeSecs = 0.75f;
	/// <summary>
	/// Captured once in Awake, including inactive children; each fade starts and ends on these.
	/// </summary>
	protected ELNERO_Sprite[] spriteTransforms;
	
	public static Vector2 UNSETLOC = new Vector2(-1f, -1f);
	public static string STATIC_MAINSPRITE_NAME = "mainSprite";
	
	/// <summary>
	/// Flat amounts added to a computed sorting order, so jumping units, fliers and selected items
	/// rise above their neighbours.
	/// </summary>
	public const int UNIT_JUMPING_OFFSET = 500;
	public const int FLYING_LAYER_OFFSET = 1000;
	public const int SELECTED_OFFSET = 2000;
	
	public const int TOP_TILE_ITEM_OFFSET = 3500;
	public GameData.DrawOrderings MainSpriteDrawOrdering = GameData.DrawOrderings.MAIN_SPRITES;
	public int MainSpriteOffset = 0;

	/// <summary>
	/// Filled through the Register methods; UpdateDrawOrder re-sorts every entry each time it runs.
	/// </summary>
	private ELNERO_List<SetParticleSorting> sortedParticles = new ELNERO_List<SetParticleSorting>();
	private ELNERO_List<BuildingAnimatorSpriteSubordinate> spriteSubordinates = new ELNERO_List<BuildingAnimatorSpriteSubordinate>();
	
	/// <summary>
	/// Scratch value reused by IsInFootprint for each footprint entry.
	/// </summary>
	private Vector2 _tileMapFootLoc;
	
	public Vector2 UnitOffsetFromBotCenter {
		get { return unitOffsetFromBotCenter; }
	}
	
	public int TileBaseSizeX {
		get { return tileBaseSizeX; }
	}
	
	public int TileBaseSizeY {
		get { return tileBaseSizeY; }
	}
	
	public int TileMapStartPosX {
		get { return tileMapStartPosX; }
		set { tileMapStartPosX = value; }
	}
	
	public int TileMapStartPosY {
		get { return tileMapStartPosY; }
		set { tileMapStartPosY = value; }
	}
	
	public float SpriteFullUnitSizeWidth {
		get { return spriteFullUnitSizeWidth; }
	}
	
	public float SpriteFullUnitSizeHeight {
		get { return spriteFullUnitSizeHeight; }
	}
	
	public float BaseTilesFullUnitSizeWidth {
		get { return baseTilesFullUnitSizeWidth; }
	}
	
	public float BaseTilesFullUnitSizeHeight {
		get { return baseTilesFullUnitSizeHeight; }
	}
	
	/// <summary>
	/// Looks for the main sprite again if none was found yet; this can still return null when no
	/// child carries that name.
	/// </summary>
	public ELNERO_Sprite MySprite {
		get {
			if (mySprite == null) {
				SetMainSprite();
			}
			return mySprite;
		}
	}
	
	/// <summary>
	/// Checks mySprite rather than mySpriteTransform, because SetMainSprite sets the transform only
	/// when it finds a sprite.
	/// </summary>
	public Transform MySpriteTransform {
		get {
			if (mySprite == null) {
				SetMainSprite();
			}
			return mySpriteTransform;
		}
	}
	
	public Collider MyCollider {
		get { return myCollider; }
	}
	
	public Vector2 TileMapBaseLoc {
		get { return tileMapBaseLoc; }
		// The old value goes through the TileMapPrevLoc setter, so a move from UNSETLOC leaves the
		// previous location alone. Example: first placement (-1,-1) to (3,4) keeps prev unchanged;
		// a later move to (5,4) sets prev to (3,4).
		set {
			TileMapPrevLoc = tileMapBaseLoc;
			tileMapBaseLoc = value;
		}
	}
	
	public Vector2 TileMapTempLoc {
		get { return tileMapTempLoc; }
		set { tileMapTempLoc = value; }
	}
	
	public Vector2 TileMapPrevLoc {
		get { return tileMapPrevLoc; }
		set {
			// sometimes we want to temporarily reset our location (no need to remember this in prevLoc)
			if (!value.Equals(UNSETLOC)) {
				tileMapPrevLoc = value;
			}
		}
	}

	public ELNERO_List<Vector2> Footprint {
		get { return footprint; }
		set { footprint = value; }
	}
	
	public ELNERO_List<Vector2> Perimeter {
		get { return perimeter; }
		set { perimeter = value; }
	}
	
	public bool IsInit {
		get { return isInit; }
	}

	/**
	 * returns the sprite to treat as the top visible part of the object
	 */
	public ELNERO_Sprite FindMainSprite() {
		// Includes inactive children. Returns the first child named STATIC_MAINSPRITE_NAME, or
		// null if there is none.
		ELNERO_Sprite[] childSprites = gameObject.GetComponentsInChildren<ELNERO_Sprite>(true);
		for (int i = 0; i < childSprites.Length; i++) {
			if (childSprites[i] != null && childSprites[i].name == STATIC_MAINSPRITE_NAME) {
				return childSprites[i];
			}
		}
		return null;
	}

	// called before TileMap starts up
	protected override void Awake() {
		// Stays null when the object has no Collider.
		myCollider = gameObject.GetComponent<Collider>();
		
		// Writes the field directly instead of using the setter, so the previous location is not
		// touched.
		tileMapBaseLoc = new Vector2(-1f, -1f);
		TileMapTempLoc = tileMapBaseLoc;

		SetMainSprite();
		spriteTransforms = GetComponentsInChildren<ELNERO_Sprite>(true);
	}
	
	public void SetMainSprite() {
		mySprite = FindMainSprite();
		if (mySprite != null) {
			mySpriteTransform = mySprite.transform;
		}
	}

	public void InitTile() {
		// just in case something happened to change our scale since we woke up
		UpdateSpriteSizes();
	
		// The first placement runs with path blocking off, before the footprint is rebuilt. A
		// second placement, with the real flag, happens only after CreateFootprintAndPerimeter and
		// only for path-blocking items.
		bool pathBlocking = IsPathBlocking;
		// defer setting tilemap location since we might need to recalculate sprite sizes
		IsPathBlocking = false;
		if (TileMap.Instance != null && tileMapStartPosX >= 0 && tileMapStartPosY >= 0) {
			TileMap.Instance.SetTileItemLocation(this, tileMapStartPosX, tileMapStartPosY);
		}
		IsPathBlocking = pathBlocking;
		
		// recreate footprint and perimeter with updated tile size
		CreateFootprintAndPerimeter();
		if (pathBlocking && TileMap.Instance != null && tileMapStartPosX >= 0 && tileMapStartPosY >= 0) {
			TileMap.Instance.SetTileItemLocation(this, tileMapStartPosX, tileMapStartPosY);
		}
		
		// Needs to run after placement and sizing, because the move tween targets the sprite's
		// final localPosition.
		UpdateSpriteTweeningConfig();
		
		// UpdateDrawOrder pins dead buildings to debris order only once this is set.
		isInit = true;
	}

	/// <summary>
	/// Re-measures after the swap because a new sprite frame can have different bounds, which
	/// changes its bottom-center position.
	/// </summary>
	public void SetSprite(string spriteName) {
		if (mySprite != null) {
			mySprite.SetSprite (spriteName);
		}
		UpdateSpriteSizes();
	}
	
	public void SetSprite(int spriteId) {
		if (mySprite != null) {
			mySprite.SetSprite (spriteId);
		}
		UpdateSpriteSizes();
	}

	// called anytime our orientation changes
	public void UpdateSpriteSizes() {
		// When the TileMap or the sprite is missing, the sizes and unit offset keep their earlier
		// values.
		if (TileMap.Instance != null && mySprite != null) {
			spriteFullUnitSizeWidth = (mySprite.GetBounds().size.x);
			spriteFullUnitSizeHeight = (mySprite.GetBounds().size.y);
			baseTilesFullUnitSizeWidth = tileBaseSizeX * TileMap.Instance.TileUnitSizeWidth;
			baseTilesFullUnitSizeHeight = tileBaseSizeY * TileMap.Instance.TileUnitSizeHeight;
			
			Vector2 pixelOffset = pixelOffsetFromBotCenter;
			if (this is Building) {
				Building bld = this as Building;
				for (int i = 0; i < bld.PixelOffsetOverrides.Length; i++) {
					if (bld.PixelOffsetOverrides[i].level == bld.Data.level) {
						pixelOffset = bld.PixelOffsetOverrides[i].offset;
						break;
					}
				}
			}
			
			// Example: a Building whose override for its level is (10, -20) at 100 pixels per unit
			// gets (0.1, -0.2).
			unitOffsetFromBotCenter = pixelOffset / TileMap.Instance.PixelsPerUnit;
		}
		
		// Sets the sprite's local y so its bottom lines up with the bottom of the base tiles.
		// Example: a 3-unit-tall sprite on a 1-unit-tall base with no offset gets y = 1.5 - 0.5 =
		// 1.0, so its bottom sits at -0.5, the base's bottom edge.
		if (mySprite != null && OffsetsFromBottom()) {
			// now position our sprite based on where its bottom center is
			mySpriteTransform.localPosition = new Vector3(unitOffsetFromBotCenter.x,
			                                              spriteFullUnitSizeHeight/2 - baseTilesFullUnitSizeHeight/2 + unitOffsetFromBotCenter.y,
			                                              0);
		}
		
		// The move tween bakes in the sprite position just computed, so it has to be rebuilt after
		// every resize.
		UpdateSpriteTweeningConfig();
	}
	
	/// <summary>
	/// Ending the tweens first sends them back to their starting values, so the ScaleProp and
	/// localPosition read below are resting values. A value caught mid-tween would otherwise become
	/// the new baseline.
	/// </summary>
	public void UpdateSpriteTweeningConfig() {
		// make sure to end any active tween
		TweenEndGrow();
		TweenEndFade();
		
		int tweenIterations = 2; // pingpong
		Vector2 moveDelta = tweenMoveDelta;
		// Battle mode applies to a Building during an attack, or to any item during a defend.
		// Selection then loops without end and moves further instead of playing one ping-pong.
		if ((this is Building && GameManager.Instance.CurrentState == GameData.GameStates.tilemap_battle_attack) ||
			GameManager.Instance.CurrentState == GameData.GameStates.tilemap_battle_defend) {
			tweenIterations = -1;
			moveDelta = tweenMoveDeltaForBattle;
		}
		
		if (mySprite != null) {
			// The scale tween is relative and adds the gap to the target size. Example: a current
			// scale of 1 gives a delta of 0.1, so the sprite grows to 1.1 and back.
			Vector2 growVal = new Vector2(tweenGrowSize.x - mySprite.ScaleProp.x, tweenGrowSize.y - mySprite.ScaleProp.y);
			tweenConfigGrow = new GoTweenConfig()
				.vector3Prop("ScaleProp", new Vector3(growVal.x, growVal.y, 0f), true)
				.setEaseType(GoEaseType.QuadInOut)
				.setIterations(tweenIterations, GoLoopType.PingPong);
			
			// The move tween goes to an absolute point: the current local position plus moveDelta.
			tweenConfigGrowMove = new GoTweenConfig()
				.localPosition(new Vector3(mySpriteTransform.localPosition.x + moveDelta.x,
		                                   mySpriteTransform.localPosition.y + moveDelta.y,
		                                   0f), false)
				.setEaseType(GoEaseType.QuadInOut)
				.setIterations(tweenIterations, GoLoopType.PingPong);
			
			// The fade always loops without end, whatever the game state.
			tweenConfigFade = new GoTweenConfig()
				.colorProp("color", tweenFadeToColor, false)
				.setEaseType(GoEaseType.QuadInOut)
				.setIterations(-1, GoLoopType.PingPong);
		}
	}
	
	/**
	 * allows the subclass to veto the superclass from being selected
	 * returns false on failure to be selected
	 * this is useful when a subclass has child objects that are also managed as tile items
	 */
	public virtual bool PreSelect() {
		return true;
	}
	
	/// <summary>
	/// The configs are null while there is no main sprite, so in that case nothing starts.
	/// </summary>
	public void TweenGrow(bool alwaysShowOverride = false) {
		if (tweenGrowWhenSelected || alwaysShowOverride) {
			// allow to overwrite an already in-progress tween
			TweenEndGrow();
			
			float tweenSeconds = tweenGrowSecs;
			if ((this is Building && GameManager.Instance.CurrentState == GameData.GameStates.tilemap_battle_attack) ||
				GameManager.Instance.CurrentState == GameData.GameStates.tilemap_battle_defend) {
				tweenSeconds = tweenGrowSecsForBattle;
			}
				
			// start a new tween in correct direction
			if (tweenConfigGrow != null) {
				tweenGrow = new GoTween(mySprite, tweenSeconds, tweenConfigGrow);
				Go.addTween(tweenGrow);
			}
			
			if (tweenConfigGrowMove != null) {
				tweenGrowMove = new GoTween(mySpriteTransform, tweenSeconds, tweenConfigGrowMove);
				Go.addTween(tweenGrowMove);
			}
		}
	}

	/// <summary>
	/// Each tween jumps back to time zero before it is removed, so the sprite keeps no partial
	/// scale or offset.
	/// </summary>
	public void TweenEndGrow() {
		// make sure to end any in-process tweens
		if (tweenGrow != null && tweenGrow.isValid()) {
			tweenGrow.goTo(0f);
			Go.removeTween(tweenGrow);
			tweenGrow.destroy();
		}
		
		if (tweenGrowMove != null && tweenGrowMove.isValid()) {
			tweenGrowMove.goTo(0f);
			Go.removeTween(tweenGrowMove);
			tweenGrowMove.destroy();
		}
	}
	
	/// <summary>
	/// Every child sprite gets its own tween, and all of them share the single fade config.
	/// </summary>
	public void TweenFade(bool alwaysShowOverride = false) {
		if (tweenFadeWhenSelected || alwaysShowOverride) {
			if (tweenConfigFade != null) {
				// end any in-process fading
				for (int i = 0; i < tweenFade.Count; i++) {
					GoTween tween = tweenFade[i];
					if (tween != null && tween.isValid()) {
						tween.goTo(0f);
						Go.removeTween(tween);
						tween.destroy();
					}
				}
				tweenFade.Clear();
				
				if (spriteTransforms != null) {
					for (int i = 0; i < spriteTransforms.Length; i++) {
						GoTween fade = new GoTween(spriteTransforms[i], tweenFadeSecs, tweenConfigFade);
						Go.addTween(fade);
						tweenFade.Add(fade);
					}
				}
			}
		}
	}
	
	public void TweenEndFade() {
		// With no sprites captured, it returns before resetting colors or clearing tweenFade.
		if (spriteTransforms == null) {
			return;
		}
		
		for (int i = 0; i < spriteTransforms.Length; i++) {
			// Sets colors straight to white instead of rewinding each tween, which also covers
			// sprites whose tween is no longer valid.
			spriteTransforms[i].color = Color.white;
		}
	
		// make sure to end any in-process tweens
		for (int i = 0; i < tweenFade.Count; i++) {
			GoTween tween = tweenFade[i];
			if (tween != null && tween.isValid()) {
				Go.removeTween(tween);
				tween.destroy();
			}
		}
		tweenFade.Clear();
	}

	protected abstract bool OffsetsFromBottom();
	
	public abstract void CreateFootprintAndPerimeter();
	
	public abstract void SetStaticValid();
	
	public abstract void SetStaticInvalid();
	
	public abstract void SetStaticNormal();
	
	public abstract void SetNewPosition();
	
	/// <summary>
	/// Example: with base (10,8), footprint entry (1,0) covers map tile (9,8). Returns false when
	/// the footprint is null.
	/// </summary>
	public bool IsInFootprint(Vector2 tileLoc) {
		if (footprint == null) {
			return false;
		}
		
		for (int i = 0; i < footprint.Count; i++) {
			// our footprint entries are represented with 0,0 as upper left
			// i.e. the center tileLoc, so we need to translate those into
			// center tileMap locations
			_tileMapFootLoc = tileMapBaseLoc - footprint[i];	
			if (tileLoc.x == _tileMapFootLoc.x && tileLoc.y == _tileMapFootLoc.y) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// The test is a square around each footprint tile. Example: the tile (9,8) within 2 matches
	/// (11,6) but not (12,8).
	/// </summary>
	public bool IsWithinXTilesFromFootprint(Vector2 tileLoc, int xTileDistance) {
		if (footprint == null) {
			return false;
		}
		
		Vector2 center;
		for (int i = 0; i < footprint.Count; i++) {
			center = tileMapBaseLoc - footprint[i];
		
			if (Math.Abs(tileLoc.x - center.x) <= xTileDistance &&
			   	Math.Abs(tileLoc.y - center.y) <= xTileDistance) {
				return true;
			}
		}
		return false;
	}
	
	// used as a target loc from a source, we need to select an object's
	// perimeter that is the closest to a source loc
	public Vector2 FindClosestPerimeter(Vector2 sourceTile) {
		if (perimeter != null && perimeter.Count > 0) {
			int closest = -1;
			Vector2 result = Vector2.zero;
			
			for (int i = 0; i < perimeter.Count; i++) {
				Vector2 node = tileMapBaseLoc - perimeter[i];
				int distance = TileMapUtils.DistanceTileBased(sourceTile, node);
				
				if (closest == -1 || distance < closest) {
					closest = distance;
					result = node;
				}
			}
			
			return result;
		}
		throw new InvalidOperationException("No perimeter defined for this item");
	}

	public void UpdateDrawOrder() {
		if (mySprite != null && TileMap.Instance != null) {
		
			Unit itemAsUnit = this as Unit;
			// Units only: flying means a Unit that is not a ground item. Buildings are never
			// treated as flying or jumping here.
			bool flying = itemAsUnit && !itemAsUnit.isGroundItem;
			bool jumping = itemAsUnit && itemAsUnit.IsJumping;
			
			Building building = this as Building;
			bool selected = building && building.IsSelected;
			
			int result = CalculateDrawOrder(this.transform.position, MainSpriteDrawOrdering, selected, jumping, flying) + MainSpriteOffset;

			// A dead building gets the fixed debris order in place of the computed value and
			// MainSpriteOffset.
			if (building != null && !building.IsAlive() && isInit) {
				// make dead buildings always lowest order, since rebuild/selling will likely flip this value again
				result = (int)GameData.DrawOrderings.BUILDING_DEBRIS;
			}

			mySprite.SortingOrder = result;
			
			// selection particles always needs to be positioned front above non-selected items
			int elementSelectedOffset = (selected ? SELECTED_OFFSET : 0);
			for (int i = 0; i < sortedParticles.Count; i++) {
				SetParticleSorting elementParticle = sortedParticles[i];
				// Only particles using these three orderings are re-sorted. When the item is
				// selected they move to the SELECTED_BUILDINGS band with SELECTED_OFFSET added to
				// their own offset.
				if (elementParticle.sortingOrder == GameData.DrawOrderings.MAIN_SPRITES ||
					elementParticle.sortingOrder == GameData.DrawOrderings.GROUND_PARTICLES ||
					elementParticle.sortingOrder == GameData.DrawOrderings.AIR_PARTICLES) {
					// particles should be rendered above most other particles
					if (selected) {
						elementParticle.UpdateDrawOrder(GameData.DrawOrderings.SELECTED_BUILDINGS,
						                                elementParticle.sortOffset + elementSelectedOffset,
						                                true);
					} else {
						elementParticle.UpdateDrawOrder(elementParticle.sortingOrder,
						                                elementParticle.sortOffset + elementSelectedOffset,
						                                false);
					}
				}
			}
			
			for (int i = 0; i < spriteSubordinates.Count; i++) {
				if (spriteSubordinates[i] == null || spriteSubordinates[i].Sprite == null) {
					continue;
				}
				
				// Each subordinate sprite uses the same position and flags as the main sprite, but
				// with its own base ordering and offset.
				spriteSubordinates[i].Sprite.SortingOrder = CalculateDrawOrder(this.transform.position, spriteSubordinates[i].DrawOrder, selected, jumping, flying) + spriteSubordinates[i].SortingOffset;
			}
		}
		
		// Runs even when there is no sprite or no TileMap, so subclasses always get the hook.
		PostUpdateDrawOrder();
	}
	
	/// <summary>
	/// Position only matters for hovering items and MAIN_SPRITES; other orderings return the base
	/// value. Example: a grid height of 10 and y = 2 give (10 - 7) * 100 = 300, so a higher y gives
	/// a lower order. Jump and flying offsets are added last.
	/// </summary>
	public static int CalculateDrawOrder(Vector3 pos, GameData.DrawOrderings baseOrder = GameData.DrawOrderings.MAIN_SPRITES, bool hoverAbove = false, bool jumping = false, bool flying = false) {
		// to avoid precision rounding, need to convert this to a workable int
		int positionalModifier = (int)((TileMap.Instance.baseGridUnitSizeHeight - (pos.y + TileMap.Instance.baseGridUnitSizeHeight / 2)) * 100);
		// hovers go to highest region, so gameplay materials (decals, particles) can go behind them
		// otherwise return base order + pos offset
		int result;
		if (hoverAbove) {
			result = -26767 + positionalModifier;
		} else if (baseOrder == GameData.DrawOrderings.MAIN_SPRITES) {
			result = (int)baseOrder + positionalModifier;
		} else {
			result = (int)baseOrder;
		}
		
		// jumping and larger fliers still need to appear above other units
		// because of rotation or transparency
		if (jumping) {
			result += UNIT_JUMPING_OFFSET;
		}
		if (flying) {
			result += FLYING_LAYER_OFFSET;
		}
		
		return result;
	}

	/// <summary>
	/// Builds a grid sized to the largest x and y plus one, filling it with (-1000,-1000) for empty
	/// cells. Example: (0,0), (1,0), (1,1) give a 2x2 grid whose (0,1) cell stays empty. Negative
	/// entries are dropped, and a repeated cell keeps the last entry.
	/// </summary>
	protected Vector2[,] Convert1DFootprintTo2DSortedArray(Vector2[] array) {
		if (array == null)
			return null;
		
		int sizeX = 0;
		int sizeY = 0;
		Vector2 tempVect;
		for (int i = 0; i < array.Length; i++) {
			tempVect = array[i];
			if (tempVect.x > sizeX) {
				sizeX = (int)tempVect.x;
			}
			if (tempVect.y > sizeY) {
				sizeY = (int)tempVect.y;
			}
		}
		
		Vector2[,] result = new Vector2[sizeX+1, sizeY+1];
		for (int ii = 0; ii < result.GetLength(0); ii++) {
			for (int jj = 0; jj < result.GetLength(1); jj++) {
				result[ii,jj] = new Vector2(-1000f, -1000f);
			}
		}
		
		for (int s = 0; s < array.Length; s++) {
			tempVect = array[s];
			// go ahead an double check these values so we don't propogate
			// bad values throughout the tilemap
			if (tempVect.x >= 0 && tempVect.x < result.GetLength(0) &&
				tempVect.y >= 0 && tempVect.y < result.GetLength(1)) {
				
				result[(int)tempVect.x, (int)tempVect.y] = tempVect;
			}
		}
		
		return result;
	}

	/// <summary>
	/// Re-sorts at once so the new particles pick up the current order; deregistering does not
	/// re-sort.
	/// </summary>
	public void RegisterSortedParticles(SetParticleSorting particles) {
		sortedParticles.Add(particles);
		UpdateDrawOrder();
	}
	
	public void DeregisterSortedParticles(SetParticleSorting particles) {
		sortedParticles.Remove(particles);
	}
	
	public void RegisterSortedSprite(BuildingAnimatorSpriteSubordinate spriteSub) {
		spriteSubordinates.Add(spriteSub);
		UpdateDrawOrder();
	}
	
	public void DeregisterSortedSprite(BuildingAnimatorSpriteSubordinate spriteSub) {
		spriteSubordinates.Remove(spriteSub);
	}
	
	public abstract void PostUpdateDrawOrder();
}
