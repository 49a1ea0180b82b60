/*
 * Drives an orthographic map camera that pans, zooms by pinch or scroll wheel, flings with easing
 * and eases to target points, all while staying inside limits taken from the tile map or the quest
 * map. SingletonAwake finds the tk2d and Unity cameras and a child basemap camera. InitFromTileMap
 * or InitFromQuestMap then loads the map's zoomed-out and zoomed-in limits, places the camera and
 * measures its view extents. Zoom writes go through MyCameraZoom, which mirrors them to the
 * basemap camera. After any zoom change, UpdateCurrentRelativeCamBounds must run before
 * ContainCameraWithinBounds or ClampCameraToBounds, since both compare those cached extents
 * against the MaxCam limits. The push, bounce-back and move coroutines coordinate through the
 * shared isCamPushed, isZoomEasing and isMovingToPosition flags.
 */
using UnityEngine;
using System.Collections;


[RequireComponent(typeof(tk2dCamera))]
[ExecuteInEditMode]
public class ELNERO_TileMapCamera : Singleton<ELNERO_TileMapCamera> 
{
	/// <summary>
	/// Fallback used when Screen.dpi reports 0, so the pinch zoom scale in PinchZoom never divides
	/// by zero.
	/// </summary>
	private const float DEFAULT_DPI = 163;

	#region members
	/// <summary>
	/// When true, the MaxCam limits slide from the zoomed-out set toward the zoomed-in set as zoom
	/// rises toward zoomBoundsChange.
	/// </summary>
	public bool useZoomBoundsChange = false;
	/// <summary>
	/// Active zoom limits, copied from the tile map or quest map settings by SetCameraModeTileMap.
	/// minZoom to maxZoom is the resting range, and the stretch values are how far a gesture may
	/// overshoot it before ZoomBounceBack eases it back.
	/// </summary>
	private float minZoom = 0;
	private float maxZoom = 0;
	private float minZoomStretch = 0;
	private float maxZoomStretch = 0;
	private float zoomBoundsChange = 0;
	/// <summary>
	/// Flips the sign of scroll and pinch input, reversing which direction zooms in.
	/// </summary>
	public bool isZoomSwapped = false;

	//Non copy/paste inspector settings
	protected tk2dCamera basemapTk2dCamera;
	/// <summary>
	/// Child camera found in SingletonAwake whose zoom the MyCameraZoom setter keeps equal to the
	/// main camera's.
	/// </summary>
	protected Camera basemapUnityCamera;

	/// <summary>
	/// Main cameras and their transform, set in SingletonAwake; camTransform is what every pan,
	/// clamp and ease moves.
	/// </summary>
	protected tk2dCamera mainTk2dCamera;
	protected Camera mainUnityCamera;
	protected Transform camTransform;
	/// <summary>
	/// Start and last-known pose pairs: the tile map pair is restored by SetCamToDefaultStart and
	/// SetCamToLastKnownStart, and the quest pair by SetCamToQuestStart and
	/// SetCamToLastKnownQuestStart.
	/// </summary>
	protected Vector3 camStartPos;
	protected float camStartZoom = 0;

	protected Vector3 camLastKnownPos;
	protected float camLastKnownZoom = 0;

	protected Vector3 camQuestStartPos;
	protected float camQuestStartZoom = 1;

	protected Vector3 camLastKnownQuestPos;
	protected float camLastKnownQuestZoom = 1;

	/// <summary>
	/// Distances from the camera position to each visible edge, refreshed by
	/// UpdateCurrentRelativeCamBounds whenever zoom changes.
	/// </summary>
	protected float topBoundsCamRelative;
	protected float rightBoundsCamRelative;
	protected float botBoundsCamRelative;
	protected float leftBoundsCamRelative;

	/// <summary>
	/// World-space lines the view edges may not pass. The zoomed-out set comes from the base map
	/// and the zoomed-in set from InitFromTileMap or InitFromQuestMap; the MaxCam properties choose
	/// between them.
	/// </summary>
	protected float maxCamTopZoomedOut;
	protected float maxCamRightZoomedOut;
	protected float maxCamBotZoomedOut;
	protected float maxCamLeftZoomedOut;

	protected float maxCamTopZoomedIn;
	protected float maxCamRightZoomedIn;
	protected float maxCamBotZoomedIn;
	protected float maxCamLeftZoomedIn; 

	protected Plane[] camPlanes;

	protected Vector3 deltaWorldTouchPos;

	/// <summary>
	/// Coroutine flags: clearing isCamPushed or isZoomEasing from outside ends the matching ease on
	/// its next frame, and a set isMovingToPosition stops new pushes from starting.
	/// </summary>
	protected bool isCamPushed = false;
	protected bool isZoomEasing = false;
	protected bool isMovingToPosition = false;
	protected bool dontCancelMoveToPosition = false;

	/// <summary>
	/// Reused by the CameraBounds getter, which hands out a copy because Bounds is a struct.
	/// </summary>
	private Bounds cameraBounds = new Bounds();

	/// <summary>
	/// Set from outside; ReassessCamStartFromRealmBounds centres the start position on it and picks
	/// a start zoom from its width.
	/// </summary>
	public Bounds currentRealmBuildingBounds = new Bounds();


	public float startZoomMin = 0.55f;//zoom for larger realms
	public float startZoomMax = 1f;//zoom for smaller realms
	public float startZoomMinWidth = 13f;//max width of the realm for start zoom max width
	public float startZoomMaxWidth = 20f;//min width of realm for start zoom min width

	//Per/camera mode
	public float minZoomTileMap = 0.35f;
	public float maxZoomTileMap = 2f;
	public float minZoomStretchTileMap = 0.335f;
	public float maxZoomStretchTileMap = 2.2f;
	public float zoomBoundsChangeTileMap = 0.85f;

	public float minZoomQuestMap = 0.25f;
	public float maxZoomQuestMap = 2f;
	public float minZoomStretchQuestMap = 0.25f;
	public float maxZoomStretchQuestMap = 2.2f;
	public float zoomBoundsChangeQuestMap = -1;//set to negative so it always uses the same base boundaries
	
	private bool isInTileMapMode = true;

	/// <summary>
	/// Bounce-back duration for an overshoot that reaches the full stretch limit, and the factor
	/// applied to zoom steps that would leave the resting range; ScrollZoom and PinchZoom use this
	/// multiplier in both modes.
	/// </summary>
	public float zoomStretchDurationTileMap = 1.2f;
	public float zoomStretchMultiplierTileMap = 0.25f;

	//Pinch zoom
	public float zoomPerPixel = 0.005f;
	/// <summary>
	/// PinchZoom scales zoomPerPixel by baseDPIForZoom over the screen DPI, so equal physical
	/// finger travel gives equal zoom on any density.
	/// </summary>
	public int baseDPIForZoom = 163;
	
	//Scroll zoom
	public float mouseScrollMultiplier = 15f;

	/// <summary>
	/// PushCameraWithEasing scales fling speed by pushMaxVelocityPercent at minZoom, down to
	/// pushMinVelocityPercent at maxZoom.
	/// </summary>
	public float pushMaxVelocityPercent = 0.5f;
	public float pushMinVelocityPercent = 0.2f;

	/// <summary>
	/// Duration of a fling ease, and also the time its velocity is multiplied by to get the fling
	/// distance.
	/// </summary>
	public float pushTimeSecs = 0.75f;

	//shake
	public GameObject ShakeObject;

	#endregion

	#region properties
	
	public bool IsInTileMapMode
	{
		get { return isInTileMapMode; }
	}

	public Camera BasemapUnityCamera
	{
		get { return basemapUnityCamera; }
	}

	public tk2dCamera MainTk2dCamera
	{
		get { return mainTk2dCamera; }
	}

	public Camera MainUnityCamera
	{
		get { return mainUnityCamera; }
	}


	/// <summary>
	/// Uses the tk2d ZoomFactor when a tk2d camera exists, otherwise the Unity orthographic size.
	/// With neither camera, the getter returns -1 and the setter does nothing.
	/// </summary>
	public float MyCameraZoom
	{
		get 
		{ 
			if (mainTk2dCamera != null)
				return mainTk2dCamera.ZoomFactor;
			else if (mainUnityCamera != null)
				return mainUnityCamera.orthographicSize;
			else
				return -1;
		}
		set 
		{
			if (mainTk2dCamera != null)
			{
				mainTk2dCamera.ZoomFactor = value;
				
				// Keeps the basemap layer at the same zoom, so both cameras frame the same area.
				if (basemapTk2dCamera != null)
				{
					basemapTk2dCamera.ZoomFactor = value; 
				}
			}
			else if (mainUnityCamera != null)
			{
				mainUnityCamera.orthographicSize = value;

				if (basemapUnityCamera != null)
					basemapUnityCamera.orthographicSize = value;
			}
		}
	}

	public Vector3 MyCameraPos
	{
		get
		{
			return camTransform.position;
		}
		set
		{
			camTransform.position = value;
		}
	}

	public float CamStartZoom
	{
		get 
		{ 
			return camStartZoom; 
		}
		set 
		{ 
			camStartZoom = value; 
		}
	}

	public Bounds CameraBounds
	{
		get {
			// Built from localPosition, so the box matches world space only while the camera's
			// parent adds no offset; z is flattened to 0 to give a rectangle on the map plane.
			Vector3 botLeftPos = camTransform.localPosition - new Vector3(leftBoundsCamRelative, botBoundsCamRelative, 0);
			Vector3 topRightPos = camTransform.localPosition + new Vector3(rightBoundsCamRelative, topBoundsCamRelative, 0);
			botLeftPos.z = 0;
			topRightPos.z = 0;

			cameraBounds.SetMinMax(botLeftPos, topRightPos);
			return cameraBounds;
		}
	}

	/// <summary>
	/// Below zoomBoundsChange, the limit slides from the zoomed-in value toward the zoomed-out
	/// value by GetZoomBoundsChangePercent. With tile map settings (minZoom 0.35, zoomBoundsChange
	/// 0.85), zoom 0.6 gives 0.5, the midpoint, and zoom 0.35 or less gives the full zoomed-out
	/// limit.
	/// </summary>
	public float MaxCamTop
	{
		get 
		{
			//This is a trick to keep the camera from going too far into the corners when zooming in for iPad/Nook/large resolutions
			if (useZoomBoundsChange && MyCameraZoom < zoomBoundsChange)
				return maxCamTopZoomedIn + ((maxCamTopZoomedOut - maxCamTopZoomedIn) * GetZoomBoundsChangePercent());
			else if (useZoomBoundsChange)
				return maxCamTopZoomedIn;
			else
				return maxCamTopZoomedOut; 
		}
	}
	/// <summary>
	/// Same rule as MaxCamTop, applied to the right edge.
	/// </summary>
	public float MaxCamRight
	{
		get 
		{ 
			//This is a trick to keep the camera from going too far into the corners when zooming in for iPad/Nook/large resolutions
			if (useZoomBoundsChange && MyCameraZoom < zoomBoundsChange)
				return maxCamRightZoomedIn + ((maxCamRightZoomedOut - maxCamRightZoomedIn) * GetZoomBoundsChangePercent()); 
			else if (useZoomBoundsChange)
				return maxCamRightZoomedIn;
			else
				return maxCamRightZoomedOut;
		}
	}
	/// <summary>
	/// Same rule as MaxCamTop, applied to the bottom edge.
	/// </summary>
	public float MaxCamBot
	{
		get 
		{ 
			//This is a trick to keep the camera from going too far into the corners when zooming in for iPad/Nook/large resolutions
			if (useZoomBoundsChange && MyCameraZoom < zoomBoundsChange)
				return maxCamBotZoomedIn + ((maxCamBotZoomedOut - maxCamBotZoomedIn) * GetZoomBoundsChangePercent());
			else if (useZoomBoundsChange)
				return maxCamBotZoomedIn;
			else
				return maxCamBotZoomedOut; 
		}
	}
	/// <summary>
	/// Same rule as MaxCamTop, applied to the left edge.
	/// </summary>
	public float MaxCamLeft
	{
		get 
		{ 
			//This is a trick to keep the camera from going too far into the corners when zooming in for iPad/Nook/large resolutions
			if (useZoomBoundsChange && MyCameraZoom < zoomBoundsChange)
				return maxCamLeftZoomedIn + ((maxCamLeftZoomedOut - maxCamLeftZoomedIn) * GetZoomBoundsChangePercent());
			else if (useZoomBoundsChange)
				return maxCamLeftZoomedIn;
			else
				return maxCamLeftZoomedOut;
		}
	}

	public bool IsCamPushed
	{
		get { return isCamPushed; }
		set { isCamPushed = value; }
	}

	public bool IsZoomEasing
	{
		get { return isZoomEasing; }
		set { isZoomEasing = value; }
	}

	public bool IsMovingToPosition
	{
		get { return isMovingToPosition; }
	}

	/// <summary>
	/// Ends a running scripted move on its next frame unless DontCancelMoveToPosition is set.
	/// </summary>
	public void StopMovingToPosition()
	{
		isMovingToPosition = false;
	}

	/// <summary>
	/// When true, the move coroutines ignore a cleared isMovingToPosition and keep running until
	/// their own end condition.
	/// </summary>
	public bool DontCancelMoveToPosition
	{
		get { return dontCancelMoveToPosition; }
		set { dontCancelMoveToPosition = value; }
	}

	#endregion

	#region MonoBehaviour
	/// <summary>
	/// Loads the tile map zoom limits first, then scans this GameObject. Each non-null tk2dCamera
	/// becomes the main camera, so the last one wins. The later Camera scan overwrites
	/// mainUnityCamera and every start pose with the last Unity Camera on the object. Start zooms
	/// are read only after both scans, so MyCameraZoom reads the camera finally chosen.
	/// </summary>
	protected override void SingletonAwake()
	{
		SetCameraModeTileMap(true);

		tk2dCamera[] camArray = this.gameObject.GetComponents<tk2dCamera>();
		for (int i = 0; i < camArray.Length; ++i)
		{
			if (camArray[i] != null)
			{
				mainTk2dCamera = camArray[i]; 
				mainUnityCamera = mainTk2dCamera.GetComponent<Camera>();
				camTransform = mainUnityCamera.transform;
				camStartPos = camTransform.position;
				camLastKnownPos = camStartPos;
				camQuestStartPos = camStartPos;
				camLastKnownQuestPos = camQuestStartPos;
				
				if (mainTk2dCamera != null)
				{
					tk2dCamera[] subCamArray = mainTk2dCamera.GetComponentsInChildren<tk2dCamera>(true);
					for (int s = 0; s < subCamArray.Length; ++s)
					{
						// Any child camera not tagged MainCamera is taken as the basemap; when
						// there are several, the last in the list is kept.
						if (!subCamArray[s].CompareTag("MainCamera"))
						{
							basemapTk2dCamera = subCamArray[s];
							basemapUnityCamera = basemapTk2dCamera.GetComponent<Camera>();
						}
					}
				}				
			}
		}

		Camera[] unityCamArray = this.gameObject.GetComponents<Camera>();
		for (int i = 0; i < unityCamArray.Length; ++i)
		{
			if (unityCamArray[i] != null)
			{
				mainUnityCamera = unityCamArray[i];
				camTransform = mainUnityCamera.transform;
				camStartPos = camTransform.position;
				camLastKnownPos = camStartPos;
				camQuestStartPos = camStartPos;
				camLastKnownQuestPos = camQuestStartPos;
			}
		}

		camStartZoom = MyCameraZoom;
		camLastKnownZoom = MyCameraZoom;
	}
	#endregion

	#region camera math

	/// <summary>
	/// Zoomed-out limits are the base map edges. Zoomed-in limits are the tile map's top and left
	/// edges padded by four building tiles. The camera is placed and zoomed before
	/// UpdateCurrentRelativeCamBounds, so the extents match the restored zoom. Does nothing when no
	/// TileMap instance exists.
	/// </summary>
	public void InitFromTileMap(bool useLastKnownCamPos = false)
	{
		if (Singleton<TileMap>.Instance != null)
		{
			maxCamTopZoomedOut = Singleton<TileMap>.Instance.BaseMapUnitPosTop;
			maxCamRightZoomedOut = Singleton<TileMap>.Instance.BaseMapUnitPosRight;
			maxCamBotZoomedOut = Singleton<TileMap>.Instance.BaseMapUnitPosBot;
			maxCamLeftZoomedOut = Singleton<TileMap>.Instance.BaseMapUnitPosLeft;

			maxCamTopZoomedIn = Singleton<TileMap>.Instance.TileMapUnitPosTopY + (Singleton<TileMap>.Instance.BuildingTileUnitSizeHeight * 4);
			maxCamLeftZoomedIn = Singleton<TileMap>.Instance.TileMapUnitPosLeftX - (Singleton<TileMap>.Instance.BuildingTileUnitSizeWidth * 4);
			// Bottom and right are the negatives of top and left, making the zoomed-in box
			// symmetric about the origin.
			maxCamBotZoomedIn = maxCamTopZoomedIn * -1;
			maxCamRightZoomedIn = maxCamLeftZoomedIn * -1;
			if (useLastKnownCamPos)
				SetCamToLastKnownStart();
			else
				SetCamToDefaultStart();
			UpdateCurrentRelativeCamBounds();
		}
	}

	/// <summary>
	/// Needs both a TileMap instance and a QuestMap. Both limit sets are the quest base map edges,
	/// so the zoom-dependent sliding in the MaxCam properties has no effect here.
	/// </summary>
	public void InitFromQuestMap(bool useLastKnownCamPos = false)
	{
		if (Singleton<TileMap>.Instance != null && Singleton<QuestMap>.Exists())
		{
			maxCamTopZoomedOut = Singleton<QuestMap>.Instance.BaseMapUnitPosTop;
			maxCamRightZoomedOut = Singleton<QuestMap>.Instance.BaseMapUnitPosRight;
			maxCamBotZoomedOut = Singleton<QuestMap>.Instance.BaseMapUnitPosBot;
			maxCamLeftZoomedOut = Singleton<QuestMap>.Instance.BaseMapUnitPosLeft;
			
			maxCamTopZoomedIn = maxCamTopZoomedOut;
			maxCamLeftZoomedIn = maxCamLeftZoomedOut;
			maxCamBotZoomedIn = maxCamBotZoomedOut;
			maxCamRightZoomedIn = maxCamRightZoomedOut;
			
			if (useLastKnownCamPos)
				SetCamToLastKnownQuestStart();
			else
				SetCamToQuestStart();
			UpdateCurrentRelativeCamBounds();
		}
	}

	/// <summary>
	/// Centres the start position on the realm bounds, leaving z unchanged, and picks a start zoom
	/// from their width. It only updates stored values, so SetCamToDefaultStart is needed to apply
	/// them. With defaults, a width of 16.5 lies halfway between 13 and 20, so EasingUtils.Linear
	/// gets start 1, change -0.45 and fraction 0.5.
	/// </summary>
	public void ReassessCamStartFromRealmBounds()
	{
		//Reposition the start position
		float widthOfMap = currentRealmBuildingBounds.max.x - currentRealmBuildingBounds.min.x;
		camStartPos.x = currentRealmBuildingBounds.center.x;
		camStartPos.y = currentRealmBuildingBounds.center.y;

		//Try to keep the widest points of the city in a certain range
		if (widthOfMap <= startZoomMinWidth)
			camStartZoom = startZoomMax;
		else if (widthOfMap >= startZoomMaxWidth)
			camStartZoom = startZoomMin;
		else
			camStartZoom = EasingUtils.Linear(startZoomMax, (startZoomMin - startZoomMax), (widthOfMap - startZoomMinWidth) / (startZoomMaxWidth - startZoomMinWidth));
	}

	public void SetCamToDefaultStart()
	{
		MyCameraZoom = camStartZoom;
		camTransform.position = camStartPos;
	}

	/// <summary>
	/// Clamps the saved zoom into minZoom..maxZoom, so an overshoot left in the stretch zone is not
	/// restored later; the position is saved unclamped.
	/// </summary>
	public void SaveLastKnownCamPos()
	{
		camLastKnownZoom = MyCameraZoom;
		camLastKnownPos = camTransform.position;

		if (camLastKnownZoom < minZoom)
			camLastKnownZoom = minZoom;

		if (camLastKnownZoom > maxZoom)
			camLastKnownZoom = maxZoom;
	}

	public void SetCamToLastKnownStart()
	{
		MyCameraZoom = camLastKnownZoom;
		camTransform.position = camLastKnownPos;
	}

	public void SetCamToQuestStart()
	{
		MyCameraZoom = camQuestStartZoom;
		camTransform.position = camQuestStartPos;
	}

	/// <summary>
	/// Quest map counterpart of SaveLastKnownCamPos, clamped against the currently active zoom
	/// limits.
	/// </summary>
	public void SaveLastKnownQuestCamPos()
	{
		camLastKnownQuestZoom = MyCameraZoom;
		camLastKnownQuestPos = camTransform.position;

		if (camLastKnownQuestZoom < minZoom)
			camLastKnownQuestZoom = minZoom;

		if (camLastKnownQuestZoom > maxZoom)
			camLastKnownQuestZoom = maxZoom;
	}
	
	public void SetCamToLastKnownQuestStart()
	{
		MyCameraZoom = camLastKnownQuestZoom;
		camTransform.position = camLastKnownQuestPos;
	}

	/// <summary>
	/// Changes only x and y of the saved quest pose, keeping its z and zoom; it takes effect on the
	/// next SetCamToLastKnownQuestStart.
	/// </summary>
	public void SetQuestCamStartPoint(Vector3 newQuestCamPos)
	{
		camLastKnownQuestPos.x = newQuestCamPos.x;
		camLastKnownQuestPos.y = newQuestCamPos.y;
	}

	public void SetQuestCamDefaultZoom()
	{
		camLastKnownQuestZoom = camQuestStartZoom;
	}

	/// <summary>
	/// Resets the saved quest zoom to minZoomQuestMap, whereas SetQuestCamDefaultZoom uses
	/// camQuestStartZoom.
	/// </summary>
	public void SetQuestCamStartPointToDefault()
	{
		camLastKnownQuestPos.x = camQuestStartPos.x;
		camLastKnownQuestPos.y = camQuestStartPos.y;
		camLastKnownQuestZoom = minZoomQuestMap;
	}


	/// <summary>
	/// With tk2d, UpdateCameraMatrix runs first so that ScreenExtents reflect the zoom just set.
	/// Otherwise the edges come from the frustum planes.
	/// </summary>
	public void UpdateCurrentRelativeCamBounds()
	{
		if (mainTk2dCamera != null)
		{
			mainTk2dCamera.UpdateCameraMatrix();
			topBoundsCamRelative = Mathf.Abs(mainTk2dCamera.ScreenExtents.yMax);
			rightBoundsCamRelative = Mathf.Abs(mainTk2dCamera.ScreenExtents.xMax);
			botBoundsCamRelative = Mathf.Abs(mainTk2dCamera.ScreenExtents.yMin);
			leftBoundsCamRelative = Mathf.Abs(mainTk2dCamera.ScreenExtents.xMin);
		}
		else if (mainUnityCamera != null)
		{
			Vector3 currentPlaneIntersection;
			// -9999 marks a slot not yet filled. Only the first two planes found for each axis are
			// kept, and any slot still unfilled after the loop becomes 0.
			float cachedMaxPlanePosX = -9999;
			float cachedMinPlanePosX = -9999;
			float cachedMaxPlanePosY = -9999;
			float cachedMinPlanePosY = -9999;

			camPlanes = GeometryUtility.CalculateFrustumPlanes(mainUnityCamera);

			for (int i = 0; i < camPlanes.Length; ++i)
			{
				// For a plane with dot(normal, p) + distance = 0, -normal * distance is the
				// plane's point nearest the origin. A nonzero x marks a left or right plane and a
				// nonzero y a top or bottom plane. For a camera facing along z, the near and far
				// planes give zero x and y and are skipped.
				currentPlaneIntersection = -camPlanes[i].normal * camPlanes[i].distance;

				if (currentPlaneIntersection.x != 0)
				{
					if (cachedMaxPlanePosX == -9999)
						cachedMaxPlanePosX = currentPlaneIntersection.x;
					else if (cachedMinPlanePosX == -9999)
						cachedMinPlanePosX = currentPlaneIntersection.x;
				}
				else if (currentPlaneIntersection.y != 0)
				{
					if (cachedMaxPlanePosY == -9999)
						cachedMaxPlanePosY = currentPlaneIntersection.y;
					else if (cachedMinPlanePosY == -9999)
						cachedMinPlanePosY = currentPlaneIntersection.y;
				}
			}
			if (cachedMaxPlanePosX == -9999)
				cachedMaxPlanePosX = 0;
			if (cachedMinPlanePosX == -9999)
				cachedMinPlanePosX = 0;
			if (cachedMaxPlanePosY == -9999)
				cachedMaxPlanePosY = 0;
			if (cachedMinPlanePosY == -9999)
				cachedMinPlanePosY = 0;

			// Mathf.Max and Mathf.Min decide which cached value is the upper or lower edge, since
			// the order of the planes does not.
			topBoundsCamRelative = Mathf.Max(cachedMaxPlanePosY, cachedMinPlanePosY) - camTransform.position.y;
			rightBoundsCamRelative = Mathf.Max(cachedMaxPlanePosX, cachedMinPlanePosX) - camTransform.position.x;
			botBoundsCamRelative = camTransform.position.y - Mathf.Min(cachedMaxPlanePosY, cachedMinPlanePosY);
			leftBoundsCamRelative = camTransform.position.x - Mathf.Min(cachedMaxPlanePosX, cachedMinPlanePosX);
		}
	}

	/// <summary>
	/// Moves the camera back so no view edge passes its MaxCam limit, using the extents cached by
	/// UpdateCurrentRelativeCamBounds. Checks run top, bottom, right, left, so when the view
	/// exceeds the allowed span, the bottom and left corrections apply last.
	/// </summary>
	public void ContainCameraWithinBounds()
	{
		if (camTransform.position.y + topBoundsCamRelative >= MaxCamTop)
		{
			deltaWorldTouchPos = new Vector3(0, (camTransform.position.y + topBoundsCamRelative) - MaxCamTop, 0);
			camTransform.position -= deltaWorldTouchPos;
		}

		if (camTransform.position.y - botBoundsCamRelative <= MaxCamBot)
		{
			// The shift is |bottom edge| + MaxCamBot; for example, limit -10 and bottom edge -12
			// give a shift of 2, which puts the edge on the limit.
			deltaWorldTouchPos = new Vector3(0, Mathf.Abs(camTransform.position.y - botBoundsCamRelative) + MaxCamBot, 0);
			camTransform.position += deltaWorldTouchPos;
		}

		if (camTransform.position.x + rightBoundsCamRelative >= MaxCamRight)
		{
			deltaWorldTouchPos = new Vector3((camTransform.position.x + rightBoundsCamRelative) - MaxCamRight, 0, 0);
			camTransform.position -= deltaWorldTouchPos;
		}

		if (camTransform.position.x - leftBoundsCamRelative <= MaxCamLeft)
		{
			deltaWorldTouchPos = new Vector3(Mathf.Abs(camTransform.position.x - leftBoundsCamRelative) + MaxCamLeft, 0, 0);
			camTransform.position += deltaWorldTouchPos;
		}
	}
	#endregion

	#region methods
	/// <summary>
	/// Keeps the world point under the cursor fixed, so scrollZoomWorldLoc must be that point's
	/// world position taken before the zoom. Skipped while FUXManager disables map zooming.
	/// </summary>
	public void ScrollZoom(float zoomDistance, Vector3 scrollZoomWorldLoc, Vector2 scrollZoomScreenPoint)
	{
		if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_DisableMapZooming == true)
			return;

		if (isZoomSwapped)
			zoomDistance *= -1;

		zoomDistance *= mouseScrollMultiplier;

		// Steps that would leave the resting range are cut by zoomStretchMultiplierTileMap and
		// capped at the stretch limit. For example, zoom 0.4 with step -0.1 and minZoom 0.35 gives
		// step -0.025 and zoom 0.375.
		if ((MyCameraZoom + zoomDistance) < minZoom)
		{
			zoomDistance *= zoomStretchMultiplierTileMap;
			if ((MyCameraZoom + zoomDistance) < minZoomStretch)
				MyCameraZoom = minZoomStretch;
			else
				MyCameraZoom += zoomDistance;
		}
		else if ((MyCameraZoom + zoomDistance) > maxZoom)
		{
			zoomDistance *= zoomStretchMultiplierTileMap;
			if ((MyCameraZoom + zoomDistance) > maxZoomStretch)
				MyCameraZoom = maxZoomStretch;
			else
				MyCameraZoom += zoomDistance;
		}
		else
		{
			MyCameraZoom += zoomDistance;
		}

		// After zooming, the same screen point maps to a new world point. Moving the camera by the
		// difference brings the original point back under the cursor, and the extents are
		// refreshed before containment.
		Vector3 worldTouchPos2 = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenToWorldPoint(scrollZoomScreenPoint);
		camTransform.position -= (worldTouchPos2 - scrollZoomWorldLoc);

		UpdateCurrentRelativeCamBounds();
		ContainCameraWithinBounds();
	}

	private static float GetScreenDPI()
	{
		return (Screen.dpi != 0) ? Screen.dpi : DEFAULT_DPI;
	}

	/// <summary>
	/// Applies the same resting and stretch rules and the same anchor correction as ScrollZoom, but
	/// the step is pinchDistance in pixels scaled for screen density.
	/// </summary>
	public void PinchZoom(float pinchDistance, Vector3 pinchCenterWorldLoc, Vector2 pinchCenterScreenPoint)
	{
		if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_DisableMapZooming == true)
			return;

		if (isZoomSwapped)
			pinchDistance *= -1;

		float finalCameraDelta;
		// At 326 DPI with the defaults, each pixel gives 0.5 * 0.005 = 0.0025 zoom, so a 100-pixel
		// pinch adds 0.25.
		float screenDistanceMultiplier = (baseDPIForZoom / GetScreenDPI()) * zoomPerPixel;
		finalCameraDelta = pinchDistance * screenDistanceMultiplier;
		
		if ((MyCameraZoom + finalCameraDelta) < minZoom)
		{
			finalCameraDelta *= zoomStretchMultiplierTileMap;
			if ((MyCameraZoom + finalCameraDelta) < minZoomStretch)
				MyCameraZoom = minZoomStretch;
			else
				MyCameraZoom += finalCameraDelta;
		}
		else if ((MyCameraZoom + finalCameraDelta) > maxZoom)
		{
			finalCameraDelta *= zoomStretchMultiplierTileMap;
			if ((MyCameraZoom + finalCameraDelta) > maxZoomStretch)
				MyCameraZoom = maxZoomStretch;
			else
				MyCameraZoom += finalCameraDelta;
		}
		else
		{
			MyCameraZoom += finalCameraDelta;
		}
		
		Vector3 worldTouchPos2 = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenToWorldPoint(pinchCenterScreenPoint);
		camTransform.position -= (worldTouchPos2 - pinchCenterWorldLoc);
		
		UpdateCurrentRelativeCamBounds();
		ContainCameraWithinBounds();
	}

	/// <summary>
	/// Eases zoom back to the nearest resting limit, with duration scaled by overshoot depth. For
	/// example, tile map zoom 0.3425 is half of the 0.015-wide stretch below 0.35, giving 0.5 * 1.2
	/// = 0.6 s. Within the resting range, the duration stays 0 and nothing starts.
	/// </summary>
	public void ZoomBounceBack()
	{
		if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_DisableMapZooming == true)
			return;

		float targetZoom = 0;
		float zoomStretchDuration = 0;

		if (MyCameraZoom < minZoom)
		{
			targetZoom = minZoom;
			zoomStretchDuration = (((MyCameraZoom - minZoom) / (minZoom - minZoomStretch)) * zoomStretchDurationTileMap);
		}
		else if (MyCameraZoom > maxZoom)
		{
			targetZoom = maxZoom;
			zoomStretchDuration = (((maxZoom - MyCameraZoom) / (maxZoomStretch - maxZoom)) * zoomStretchDurationTileMap);
		}

		zoomStretchDuration = Mathf.Abs(zoomStretchDuration);

		if (zoomStretchDuration != 0)
			StartCoroutine(ZoomWithEasing(targetZoom, zoomStretchDuration));
	}

	/// <summary>
	/// Refreshes the extents and contains the camera every frame, because each zoom step moves the
	/// view edges.
	/// </summary>
	protected IEnumerator ZoomWithEasing(float targetZoom, float duration)
	{
		isZoomEasing = true;

		float zoomTime = 0;
		float startZoom = MyCameraZoom;
		float currentZoom = startZoom;
		float deltaZoom = targetZoom - currentZoom;

		// Runs until the duration has elapsed or isZoomEasing is cleared from
		// outside. MoveCameraToPositionAndZoomAndStop clears it each frame.
		while (isZoomEasing && zoomTime < duration)
		{
			// Capping at duration keeps the easing time from running past its end on the final
			// frame.
			zoomTime = Mathf.Min(zoomTime + Time.deltaTime, duration);
			currentZoom = EasingUtils.EaseOutQuad(startZoom, deltaZoom, zoomTime, duration);
			MyCameraZoom = currentZoom;

			UpdateCurrentRelativeCamBounds();
			ContainCameraWithinBounds();

			yield return 0;
		}
	}
	
	/// <summary>
	/// Pans by subtracting delta from the camera position and returns the movement applied. Each
	/// axis is all-or-nothing: if the move would put either edge of that axis on or past its limit,
	/// that axis is zeroed rather than shortened, so (1, 2, 0) blocked vertically becomes (1, 0,
	/// 0).
	/// </summary>
	public Vector3 DragCam(Vector3 delta)
	{
		if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_DisableMapPanning == true)
			return Vector3.zero;

		if (camTransform.position.y - delta.y + topBoundsCamRelative >= MaxCamTop || camTransform.position.y - delta.y - botBoundsCamRelative <= MaxCamBot)
		{
			delta.y = 0;
		}
		
		if (camTransform.position.x - delta.x + rightBoundsCamRelative >= MaxCamRight || camTransform.position.x - delta.x - leftBoundsCamRelative <= MaxCamLeft)
		{
			delta.x = 0;
		}
		
		if (delta != Vector3.zero)
		{
			camTransform.position -= delta;

			return delta;
		}
		return Vector3.zero;
	}




	/// <summary>
	/// Scales the drag velocity by where zoom sits in minZoom..maxZoom. With tile map settings,
	/// zoom 0.35 gives 0.2 + 1 * 0.3 = 0.5 and zoom 2 gives 0.2, so flings travel less at larger
	/// zoom values. The fling distance is that velocity times pushTimeSecs.
	/// </summary>
	public void PushCameraWithEasing(Vector3 dragDistanceDelta, float dragTimeSecs)
	{
		if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_DisableMapPanning == true)
			return;

		Vector3 currentVelocity = dragDistanceDelta / dragTimeSecs;
		float maxMapZoomPercent = 1f;
		if (mainTk2dCamera != null)
			maxMapZoomPercent -= (mainTk2dCamera.ZoomFactor - minZoom) / (maxZoom - minZoom);
		else if (mainUnityCamera != null)
			maxMapZoomPercent -= (mainUnityCamera.orthographicSize - minZoom) / (maxZoom - minZoom);
		
		maxMapZoomPercent *= pushMaxVelocityPercent - pushMinVelocityPercent;
		maxMapZoomPercent = pushMinVelocityPercent + maxMapZoomPercent;
		currentVelocity *= maxMapZoomPercent;
		
		Vector3 deltaPos = currentVelocity * pushTimeSecs;	
		StartCoroutine(PushCamAndEaseToStop(deltaPos, pushTimeSecs));
	}
	
	/// <summary>
	/// Eases toward startPos - deltaPos, clamping every frame. It does not start during a scripted
	/// move. It ends when the time passes duration, when deltaPos is zero, or when isCamPushed is
	/// cleared, which the move coroutines do every frame.
	/// </summary>
	protected IEnumerator PushCamAndEaseToStop(Vector3 deltaPos, float duration)
	{
		if (isMovingToPosition == true)
			yield break;
		
		isCamPushed = true;
		
		bool isPushing = true;
		
		float pushTime = 0;
		Vector3 startPos = camTransform.position;
		Vector3 currentPos = startPos;
		
		while (isCamPushed && pushTime <= duration)
		{
			pushTime += Time.deltaTime;
			
			//Calculate end point based on how far it traveled based on the current velocity
			currentPos.x = EasingUtils.EaseOutQuad(startPos.x, -deltaPos.x, pushTime, duration);
			currentPos.y = EasingUtils.EaseOutQuad(startPos.y, -deltaPos.y, pushTime, duration);
			
			bool clamped = false;
			Vector3 clampedPos = ClampCameraToBounds(currentPos, out clamped);
			
			//Kill the easing if the x and y deltapos is zero (no movement required)
			if (deltaPos.x == 0 && deltaPos.y == 0)
				isPushing = false;
			
			camTransform.position = clampedPos;
			
			if (isPushing == false)//the camera has stopped, done!
			{
				isCamPushed = false;
				break;
			}				
			
			yield return 0;
		}
	}
	
	/// <summary>
	/// Snaps any edge that passes its limit onto that limit and reports whether any snap happened.
	/// Bottom is checked after top and left after right, so those win when the view is larger than
	/// the allowed span.
	/// </summary>
	protected Vector3 ClampCameraToBounds(Vector3 newPosition, out bool hasClamped)
	{
		hasClamped = false;
		Vector3 clamped = newPosition;

		if (clamped.y + topBoundsCamRelative >= MaxCamTop)
		{
			clamped.y = MaxCamTop - topBoundsCamRelative;
			hasClamped = true;
		}
		if (clamped.y - botBoundsCamRelative <= MaxCamBot)
		{
			clamped.y = MaxCamBot + botBoundsCamRelative;
			hasClamped = true;
		}
		if (clamped.x + rightBoundsCamRelative >= MaxCamRight)
		{
			clamped.x = MaxCamRight - rightBoundsCamRelative;
			hasClamped = true;
		}
		if (clamped.x - leftBoundsCamRelative <= MaxCamLeft)
		{
			clamped.x = MaxCamLeft + leftBoundsCamRelative;
			hasClamped = true;
		}

		return clamped;
	}



	/// <summary>
	/// Starts an eased pan that StopMovingToPosition can end, unless DontCancelMoveToPosition is
	/// set.
	/// </summary>
	public void MoveCameraToPosition(Vector3 targetPosition, float time)
	{
		StartCoroutine(MoveCameraToPositionAndStop(targetPosition, time));
	}

	/// <summary>
	/// Clears isCamPushed each frame to cancel any fling. On the first frame the eased position
	/// would need clamping, it stops without moving, leaving the camera at the last unclamped
	/// position. Zoom is not changed here, so the cached extents stay valid.
	/// </summary>
	protected IEnumerator MoveCameraToPositionAndStop(Vector3 targetPos, float duration)
	{		
		isMovingToPosition = true;

		Vector3 startPos = camTransform.position;
		Vector3 delta = targetPos - startPos;
		Vector3 currentPos = startPos;

		float elapsedTime = 0;
		while (elapsedTime <= duration)
		{
			if (isMovingToPosition == false && dontCancelMoveToPosition == false)
				break;

			isCamPushed = false;

			elapsedTime += Time.deltaTime;			
			currentPos.x = EasingUtils.EaseOutQuad(startPos.x, delta.x, elapsedTime, duration);
			currentPos.y = EasingUtils.EaseOutQuad(startPos.y, delta.y, elapsedTime, duration);
			
			bool clamped = false;
			Vector3 clampedPos = ClampCameraToBounds(currentPos, out clamped);

			//Kill the easing if we hit a wall
			if (clamped)
				break;

			camTransform.position = clampedPos;

			yield return 0;
		}
	}



	public void MoveCameraToPositionAndZoom(Vector3 targetPosition, float targetZoom, float time)
	{
		StartCoroutine(MoveCameraToPositionAndZoomAndStop(targetPosition, targetZoom, time));
	}
	
	/// <summary>
	/// Unlike MoveCameraToPositionAndStop, this keeps going when clamped, and it clears
	/// isZoomEasing so a running bounce-back stops. The clamp uses extents from the previous
	/// frame's zoom, because UpdateCurrentRelativeCamBounds runs after the new zoom is set.
	/// </summary>
	protected IEnumerator MoveCameraToPositionAndZoomAndStop(Vector3 targetPos, float targetZoom, float duration)
	{		
		isMovingToPosition = true;

		Vector3 startPos = camTransform.position;
		Vector3 deltaPos = targetPos - startPos;
		Vector3 currentPos = startPos;

		float startZoom = MyCameraZoom;
		float deltaZoom = targetZoom - startZoom;
		float currentZoom = startZoom;


		float elapsedTime = 0;
		while (elapsedTime <= duration)
		{
			if (isMovingToPosition == false && dontCancelMoveToPosition == false)
				break;

			isCamPushed = false;
			isZoomEasing = false;

			elapsedTime += Time.deltaTime;			
			currentPos.x = EasingUtils.EaseOutQuad(startPos.x, deltaPos.x, elapsedTime, duration);
			currentPos.y = EasingUtils.EaseOutQuad(startPos.y, deltaPos.y, elapsedTime, duration);
			currentZoom = EasingUtils.EaseOutQuad(startZoom, deltaZoom, elapsedTime, duration);
			
			bool clamped = false;
			Vector3 clampedPos = ClampCameraToBounds(currentPos, out clamped);

			camTransform.position = clampedPos;
			MyCameraZoom = currentZoom;

			UpdateCurrentRelativeCamBounds();

			yield return 0;
		}
	}

	
	/// <summary>
	/// Returns the fraction of the way from zoomBoundsChange down to minZoom: 0 at
	/// zoomBoundsChange, and 1 at minZoom or below, since any zoom under minZoom is treated as
	/// minZoom.
	/// </summary>
	protected float GetZoomBoundsChangePercent()
	{
		float totalZoomRange = zoomBoundsChange - minZoom;
		float currentZoomInThatRange = MyCameraZoom - minZoom;
		if (currentZoomInThatRange < 0)
			currentZoomInThatRange = 0;

		return (totalZoomRange - currentZoomInThatRange) / totalZoomRange;
	}

	/// <summary>
	/// Copies one mode's zoom settings into the active fields used by every zoom, clamp and save
	/// method. Map limits are loaded separately by InitFromTileMap or InitFromQuestMap.
	/// </summary>
	public void SetCameraModeTileMap(bool isTileMapMode)
	{
		if (isTileMapMode == true)
		{
			isInTileMapMode = true;

			minZoom = minZoomTileMap;
			maxZoom = maxZoomTileMap;
			minZoomStretch = minZoomStretchTileMap;
			maxZoomStretch = maxZoomStretchTileMap;
			zoomBoundsChange = zoomBoundsChangeTileMap;
		}
		else
		{
			isInTileMapMode = false;

			minZoom = minZoomQuestMap;
			maxZoom = maxZoomQuestMap;
			minZoomStretch = minZoomStretchQuestMap;
			maxZoomStretch = maxZoomStretchQuestMap;
			zoomBoundsChange = zoomBoundsChangeQuestMap;
		}
	}

	/// <summary>
	/// Adds a position shake tween of the given amount and duration on ShakeObject's transform
	/// through Go.addTween, so ShakeObject must be assigned.
	/// </summary>
	public void Shake(float amount, float duration)
	{
		GoTweenConfig cfg = new GoTweenConfig();
		cfg.shake(-Vector3.one * amount, GoShakeType.Position);

		GoTween tween = new GoTween(ShakeObject.transform, duration, cfg);
		
		Go.addTween(tween);

	}

	#endregion
}
