/*
 * Routes Unity touch, mouse and scroll input each frame to one InputStateController chosen by the
 * current game state. Controllers are found among this object's children on Awake and mapped to
 * state slots by type; ChangeGameState exits the old controller, picks the new one and enters it.
 * Update handles one kind of input per frame, filtering out presses that land on blocking GUI
 * colliders, then writing finger or mouse data into the controller's Clicks array and calling its
 * down, stationary, drag or up method. A DPI-scaled dead zone decides whether a moving press still
 * counts as stationary.
 */
using System;
using UnityEngine;

public class InputManager : Singleton<InputManager>
{
	/// <summary>
	/// The dead area is compared against a squared distance, so 100 here means about 10 px of
	/// travel at 163 dpi. It is scaled by Screen.dpi / 163: on a 326 dpi screen the threshold
	/// becomes 200.
	/// </summary>
	private const float deadArea = 100f; //100 px on a 163dpi device(our base scaling), is final deadArea on all devices will be reflect DPI changes
	/// <summary>
	/// Used as the base scale and as the fallback when Screen.dpi reports 0.
	/// </summary>
	private const float DEFAULT_DPI = 163f;

	private GameData.GameStates currentState;
	private InputStateController currentStateController;
	public GameData.GameStates CurrentState
	{
		get
		{
			return currentState;
		}
	}
	public InputStateController CurrentStateController {
		get {
			return currentStateController;
		}
	}

	/// <summary>
	/// Layers raycast against when deciding whether a press landed on GUI; with the default 0 no
	/// layer is hit, so no press is treated as GUI.
	/// </summary>
	public LayerMask layerUIBitMask = 0;
	
	/// <summary>
	/// Until set, an expired inactivity timer is ignored instead of reported to
	/// SessionActivityWatcher.
	/// </summary>
	public bool loadingFinished = false;
	
	private InputStateController[] allStateControllers;
	/// <summary>
	/// each state controller needs to have their correct controller registered so to always call the right controller method to process input
	/// </summary>
	private InputStateController menuStateController;
	private InputStateController tilemapBattleAttackStateController;
	private InputStateController tilemapBattleDefendStateController;
	private InputStateController tilemapBaseBuildingStateController;
	private InputStateController tilemapBaseInitialBuildingPlacementController;
	private InputStateController tilemapViewBaseStateController;
	private InputStateController tilemapReplayVideoStateController;
	private InputStateController questMapStateController;
	private InputStateController battlegroundsMapStateController;

	private Camera GUICamera;
	private Camera errSysCamera;
	
	//deadArea related
	private Vector2 dragStart;
	/// <summary>
	/// Shared by all fingers: once any press leaves the dead zone, moves report drags until the
	/// next press down resets it.
	/// </summary>
	private bool hasLeftDeadZone = false;
	/// <summary>
	/// An int, but divided into the float DPI, so the scale keeps its fraction: 200 dpi gives about
	/// 1.23.
	/// </summary>
	private int baseDPIForDeadArea = (int)DEFAULT_DPI;
	
	/// <summary>
	/// Reused buffer for merging GUI and error-system hits; it only grows, so it may be longer than
	/// the hit count.
	/// </summary>
	private RaycastHit[] allHits;

	public static bool IsCurrentController<T>() where T : InputStateController
	{
		// Checks Exists() first so no instance is touched when none exists, then matches the
		// active controller by type, subclasses included.
		return Exists() && Instance.CurrentStateController != null && Instance.CurrentStateController is T;
	}

	public WatchdogTimer UserActivityTimer { get; private set; }

	protected override void SingletonAwake()
	{
		// Runs first so the state slots are filled before any later ChangeGameState call.
		FindStateControllers();
		
		UserActivityTimer = GetComponent<WatchdogTimer>();
		if (UserActivityTimer != null)
		{
			// Inactivity is only reported once loading has finished and a SessionActivityWatcher
			// exists.
			UserActivityTimer.Expired += (sender, e) =>
			{
				if (SessionActivityWatcher.Exists() && loadingFinished)
				{
					SessionActivityWatcher.Instance.NotifyNoUserActivityDetected();
				}
			};
		}

		GameObject go = GameObject.FindWithTag("ErrorSystem");
		if (go != null)
		{
			errSysCamera = go.GetComponent<Camera>();
		}
	}

	private void FindStateControllers()
	{
		// Includes this object itself; GetComponentsInChildren skips inactive objects by default,
		// so controllers on inactive children get no slot.
		allStateControllers = gameObject.GetComponentsInChildren<InputStateController>();
		for (int i = 0; i < allStateControllers.Length; i++)
		{
			if (allStateControllers[i] != null)
			{
				// An if/else chain: each controller fills at most one slot, tested in this order,
				// and a later controller of the same type overwrites an earlier one. Types not
				// listed stay only in allStateControllers.
				if (allStateControllers[i] is BattleAttackInputStateController)
				{
					tilemapBattleAttackStateController = allStateControllers[i];
				}
				else if (allStateControllers[i] is BaseInitialBuildingPlacementStateController)
				{
					tilemapBaseInitialBuildingPlacementController = allStateControllers[i];
				}
				else if (allStateControllers[i] is BaseBuildingInputStateController)
				{
					tilemapBaseBuildingStateController = allStateControllers[i];
				}
				else if (allStateControllers[i] is InputStateQuestMapController)
				{
					questMapStateController = allStateControllers[i];
				}
				else if (allStateControllers[i] is ReplayMapInputStateController)
				{
					tilemapReplayVideoStateController = allStateControllers[i];				
				}
				else if (allStateControllers[i] is InputStateBattlegroundsMapController)
				{
					battlegroundsMapStateController = allStateControllers[i];
				}
				else if (allStateControllers[i] is NPCRealmViewInputStateController)
				{
					tilemapViewBaseStateController = allStateControllers[i];
				}
			}
		}
	}

	public void Start()
	{
		// IsTouchOnUILayerThatShouldNotPassThrough raycasts from this camera on every press down,
		// so input relies on Start having run.
		GUICamera = GUIManager.Instance.GetComponentInChildren<Camera>();
	}

	public void InitFromTileMap()
	{
		if (allStateControllers != null)
		{
			for (int i = 0; i < allStateControllers.Length; i++)
			{
				allStateControllers[i].InitFromTileMap();
			}
		}
	}

	public void ChangeGameState(GameData.GameStates newState, bool force = false)
	{
		// Repeating the current state does nothing unless force is set, in which case the same
		// controller is exited and entered again.
		if (currentState != newState || force)
		{
			currentState = newState;
			if(currentStateController != null)
			{
				currentStateController.ExitState();
			}
			switch(currentState)
			{
				case GameData.GameStates.tilemap_base_building:
					currentStateController = tilemapBaseBuildingStateController;
					break;
				case GameData.GameStates.tilemap_building_placement:
					currentStateController = tilemapBaseInitialBuildingPlacementController;
					break;
				case GameData.GameStates.in_menu:
					currentStateController = menuStateController;
					break;
				case GameData.GameStates.tilemap_battle_attack:
					currentStateController = tilemapBattleAttackStateController;
					break;
				case GameData.GameStates.tilemap_battle_defend:
					currentStateController = tilemapBattleDefendStateController;
					break;
				case GameData.GameStates.tilemap_view_base:
					currentStateController = tilemapViewBaseStateController;
					break;
				case GameData.GameStates.tilemap_replay_video:
					currentStateController = tilemapReplayVideoStateController;
					break;
				case GameData.GameStates.quest_map:
				{
					// The quest map's mode is read only at the moment of the state change;
					// changing the mode later does not swap controllers.
					if (QuestMap.Exists() && QuestMap.Instance.questMapMode == QuestMap.QUESTMAP_MODES.battlegrounds)
						currentStateController = battlegroundsMapStateController;
					else
						currentStateController = questMapStateController;
					break;
				}
			}
			if(currentStateController != null)
			{
				// A state whose slot is empty leaves no controller, and the Process methods then
				// return early without handling input.
				currentStateController.EnterState();
			}
		}
	}

	public void Update()
	{
		//This if and else if clauses are used to make sure we only process one type of input per frame
		//finger touches take the highest priority, mouse inputs only come into affect if no finger touches are on screen.
		if (Input.touchCount > 0)
		{
			ProcessFingerTouches();
		}
		else if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
		{
			ProcessMouseTouches();
		}
		else if (Input.GetAxis("Mouse ScrollWheel") != 0)
		{
			ProcessMouseScrolls();
		}
		else
		{
			ProcessNoInput();
		}
	}
	
	private bool IsTouchOnUILayerThatShouldNotPassThrough(Vector2 touchPos) {
		// Casts against the GUI camera out to its far clip plane, filtered by layerUIBitMask.
		Ray ray = GUICamera.ScreenPointToRay(touchPos);
		RaycastHit[] hits = Physics.RaycastAll(ray, GUICamera.farClipPlane, layerUIBitMask);
		int count = hits.Length;
		
		if (errSysCamera != null)
		{
			Ray errRay = errSysCamera.ScreenPointToRay(touchPos);
			RaycastHit[] errSysHits = Physics.RaycastAll(errRay, errSysCamera.farClipPlane, layerUIBitMask);
			
			// Error-system hits go first in allHits and GUI hits follow: 2 error hits and 3 GUI
			// hits fill slots 0-1 and 2-4.
			if (errSysHits.Length > 0)
			{
				count += errSysHits.Length;
				if (allHits == null || allHits.Length < count)
				{
					allHits = new RaycastHit[count];
				}
				
				// merge the two Raycastall results
				System.Array.Copy(errSysHits, allHits, errSysHits.Length);
				System.Array.Copy(hits, 0, allHits, errSysHits.Length, hits.Length);
				hits = allHits;
			}
		}
		if (count > 0)
		{
			// Loops to count, not hits.Length, because the reused allHits buffer may hold stale
			// entries beyond it.
			for (int i = 0; i < count; i++)
			{
				if (hits[i].collider.gameObject != null)
				{
					GUITouchPassThrough passThrough = hits[i].collider.gameObject.GetComponent<GUITouchPassThrough>();
					// Any hit without GUITouchPassThrough blocks the press; it passes only when
					// every hit has that component.
					if (passThrough == null)
					{
						return true;
					}
				}
			}
		}
		else
		{
			return false;
		}
		return false;
	}

	private static float GetScreenDPI()
	{
		// Screen.dpi is 0 when Unity cannot determine it, so the base 163 is used and the
		// dead-zone scale becomes 1.
		return Screen.dpi != 0 ? Screen.dpi : DEFAULT_DPI;
	}

	private void ProcessFingerTouches()
	{
		if (UserActivityTimer != null)
		{
			// Poked before the controller check, so touches count as activity even with no active
			// controller.
			UserActivityTimer.Poke();
		}

		if (currentStateController == null) return;

		// Each touch is handled by its phase; fingerIds that ClicksFingerIdIsValid rejects,
		// outside the Clicks array, are skipped.
		for (int i = 0; i < Input.touches.Length; i++)
		{
			Touch touch = Input.touches[i];
			switch (touch.phase)
			{
				case TouchPhase.Began:
					//ignore all touches on GUI
					if (IsTouchOnUILayerThatShouldNotPassThrough(touch.position))
					{
						// A press on blocking GUI is not recorded, so later phases of this finger
						// find no successful down and fall through to ProcessNoInput.
						ProcessNoInput();
					}
					else
					{
						if (currentStateController.ClicksFingerIdIsValid(touch.fingerId))
						{
							currentStateController.Clicks[touch.fingerId] = new ClickClass();
							currentStateController.Clicks[touch.fingerId].fingerId = touch.fingerId;
							currentStateController.Clicks[touch.fingerId].position = touch.position;
							currentStateController.Clicks[touch.fingerId].deltaPosition = touch.deltaPosition;
							currentStateController.Clicks[touch.fingerId].inputDownSuccessful = true;
							// Counted after this click is stored, so it includes the new finger: a
							// second finger down gives 2.
							currentStateController.TouchCount = currentStateController.GetValidTouchCount();
							currentStateController.ClickDown(currentStateController.Clicks[touch.fingerId]);
							// Each new press resets the dead zone around its own start point, even
							// while other fingers are still down.
							hasLeftDeadZone = false;
							dragStart = touch.position;
						}
						
					}
					break;
				case TouchPhase.Canceled:
				case TouchPhase.Ended:
					if (currentStateController.ClicksFingerIdIsValid(touch.fingerId))
					{
						//handle processing for what happens if the user drags their finger off the iPhone screen so that touchPhase never returns a phase for that fingerId
						if (currentStateController.Clicks[touch.fingerId] == null)
						{
							// A finger with no stored click gets a blank one whose
							// inputDownSuccessful is false, which sends it to ProcessNoInput
							// below.
							currentStateController.Clicks[touch.fingerId] = new ClickClass();
							currentStateController.Clicks[touch.fingerId].fingerId = touch.fingerId;
						}
						if (currentStateController.Clicks[touch.fingerId].inputDownSuccessful)
						{
							currentStateController.TouchCount = currentStateController.GetValidTouchCount();
							// The ending click still counts as valid in GetValidTouchCount, so one
							// is subtracted: two fingers down, one lifts, 2 becomes 1.
							currentStateController.TouchCount -= 1;
							currentStateController.Clicks[touch.fingerId].deltaPosition = touch.deltaPosition;
							currentStateController.Clicks[touch.fingerId].position = touch.position;
							// A tap that ends the state (placement's yes) hands over to a controller that may hold no click.
							ClickClass click = currentStateController.Clicks[touch.fingerId];
							currentStateController.ClickUp(click);
							// Cleared through the held reference after ClickUp so this click is
							// reset even if ClickUp changed currentStateController.
							click.inputDownSuccessful = false;
						}
						else
						{
							ProcessNoInput();
						}
					}
					break;
				case TouchPhase.Moved:
					if (currentStateController.ClicksFingerIdIsValid(touch.fingerId))
					{
						//handle processing for what happens if the user drags their finger off the iPhone screen so that touchPhase never returns a phase for that fingerId
						if (currentStateController.Clicks[touch.fingerId] == null)
						{
							currentStateController.Clicks[touch.fingerId] = new ClickClass();
							currentStateController.Clicks[touch.fingerId].fingerId = touch.fingerId;
						}
						if (currentStateController.Clicks[touch.fingerId].inputDownSuccessful)
						{
							// Delta is measured from the last position stored here, not taken from
							// touch.deltaPosition as in the other phases.
							currentStateController.Clicks[touch.fingerId].deltaPosition = touch.position - currentStateController.Clicks[touch.fingerId].position;
							currentStateController.Clicks[touch.fingerId].position = touch.position;
							// Threshold is the squared distance (dpi / 163) * 100: at 163 dpi, a
							// move of 6 px across and 8 px up from dragStart gives 36 + 64 = 100,
							// not below 100, so it already counts as a drag.
							if (!hasLeftDeadZone && (touch.position - dragStart).sqrMagnitude < ((GetScreenDPI() / baseDPIForDeadArea) * deadArea))
							{
								currentStateController.ClickStationary(currentStateController.Clicks[touch.fingerId]);
							}
							else
							{
								hasLeftDeadZone = true;
								currentStateController.ClickDrag(currentStateController.Clicks[touch.fingerId]);
							}
						}
						else
						{
							ProcessNoInput();
						}
					}
					break;
				case TouchPhase.Stationary:
					if (currentStateController.ClicksFingerIdIsValid(touch.fingerId))
					{
						//handle processing for what happens if the user drags their finger off the iPhone screen so that touchPhase never returns a phase for that fingerId
						if (currentStateController.Clicks[touch.fingerId] == null)
						{
							currentStateController.Clicks[touch.fingerId] = new ClickClass();
							currentStateController.Clicks[touch.fingerId].fingerId = touch.fingerId;
						}
						if (currentStateController.Clicks[touch.fingerId].inputDownSuccessful)
						{
							// Stationary touches report ClickStationary with no dead-zone check.
							currentStateController.Clicks[touch.fingerId].deltaPosition = touch.deltaPosition;
							currentStateController.Clicks[touch.fingerId].position = touch.position;
							currentStateController.ClickStationary(currentStateController.Clicks[touch.fingerId]);
						}
						else
						{
							ProcessNoInput();
						}
					}
					break;
			}
		}
	}

	private void ProcessMouseTouches()
	{
		if (UserActivityTimer != null)
		{
			UserActivityTimer.Poke();
		}
		if (currentStateController == null) return;

		if (Input.GetMouseButtonDown(0))
		{
			if (IsTouchOnUILayerThatShouldNotPassThrough(Input.mousePosition))
			{
				ProcessNoInput();
				return;
			}
			else 
			{
				// The mouse always uses slot 0 as finger 0 and sets TouchCount to 1 directly
				// instead of counting clicks.
				currentStateController.TouchCount = 1;
				currentStateController.Clicks[0] = new ClickClass();
				currentStateController.Clicks[0].fingerId = 0;
				currentStateController.Clicks[0].position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				currentStateController.Clicks[0].deltaPosition = Vector2.zero;
				currentStateController.Clicks[0].inputDownSuccessful = true;
				currentStateController.ClickDown(currentStateController.Clicks[0]);
				dragStart = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				hasLeftDeadZone = false;
			}
		}
		else if (Input.GetMouseButton(0))
		{
			if (currentStateController.Clicks[0] == null)
			{
				currentStateController.Clicks[0] = new ClickClass();
				currentStateController.Clicks[0].fingerId = 0;
			}
			if (currentStateController.Clicks[0].inputDownSuccessful)
			{
				Vector2 mousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				
				currentStateController.Clicks[0].deltaPosition = mousePosition - currentStateController.Clicks[0].position;
				currentStateController.Clicks[0].position = mousePosition;
				// A held button that has not moved since the last frame reports stationary even
				// after leaving the dead zone; otherwise the same dead-zone test as touches
				// applies.
				if (currentStateController.Clicks[0].deltaPosition == Vector2.zero ||
				    (!hasLeftDeadZone && (mousePosition - dragStart).sqrMagnitude < ((GetScreenDPI() / baseDPIForDeadArea) * deadArea)))
				{
					currentStateController.ClickStationary(currentStateController.Clicks[0]);
				}
				else
				{
					hasLeftDeadZone = true;
					currentStateController.ClickDrag(currentStateController.Clicks[0]);
				}
			}
			else
			{
				ProcessNoInput();
				return;
			}
		}
		else if (Input.GetMouseButtonUp(0))
		{
			// Zeroed before the release check, so TouchCount is 0 even when the release goes to
			// ProcessNoInput.
			currentStateController.TouchCount = 0;
			if (currentStateController.Clicks[0] == null)
			{
				currentStateController.Clicks[0] = new ClickClass();
				currentStateController.Clicks[0].fingerId = 0;
			}
			if (currentStateController.Clicks[0].inputDownSuccessful)
			{
				Vector2 mousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				currentStateController.Clicks[0].deltaPosition = mousePosition - currentStateController.Clicks[0].position;
				currentStateController.Clicks[0].position = mousePosition;
				currentStateController.ClickUp(currentStateController.Clicks[0]);
				// Cleared after ClickUp so held frames or releases without a new press go to
				// ProcessNoInput.
				currentStateController.Clicks[0].inputDownSuccessful = false;
			}
			else
			{
				ProcessNoInput();
				return;
			}
		}
	}
	
	private void ProcessMouseScrolls()
	{
		if (UserActivityTimer != null)
		{
			UserActivityTimer.Poke();
		}
		
		if (currentStateController == null)
		{
			return;
		}
		
		currentStateController.MouseScroll();
	}

	/// <summary>
	/// This method is used to let the current state controller know when there is no input on the screen so that it can calculate inertia
	/// </summary>
	private void ProcessNoInput()
	{
		if (currentStateController == null)
		{
			return;
		}
		
		// Called both on frames with no input and when a press is skipped or blocked by GUI.
		currentStateController.ProcessNoInput();
	}
}
