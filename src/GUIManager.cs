using System;
using UnityEngine;
using GameData;

/// <summary>
/// Root of the NGUI hierarchy. Shows the GUI states that belong to the game state, passes building
/// selection on to whoever listens (and opens the building dashboard for it), and holds the
/// colours of each button type.
/// </summary>
public class GUIManager : Singleton<GUIManager>
{
	public delegate void BuildingSelectedDelegate(Building building);

	[Serializable]
	public class ButtonColors
	{
		public Color normal = Color.white;
		public Color hover = Color.white;
		public Color pressed = Color.white;
		public Color disabled = Color.grey;
	}

	[Serializable]
	public class ButtonColorInfo
	{
		public string buttonType;
		public ButtonColors colors = new ButtonColors();
	}

	public ButtonColorInfo[] buttonColors = new ButtonColorInfo[0];

	/// <summary>
	/// Invoked directly by Building.Select / Deselect and ConstructionController; listeners add
	/// and remove themselves with += and -=.
	/// </summary>
	public BuildingSelectedDelegate OnBuildingSelected;
	public BuildingSelectedDelegate OnBuildingDeselected;

	private BuildingSelectedDialog buildingSelectedDialog;

	protected override void SingletonAwake()
	{
		base.SingletonAwake();

		OnBuildingSelected += ShowBuildingDashboard;
		OnBuildingDeselected += HideBuildingDashboard;
	}

	/// <summary>
	/// Activates the GUI state controllers made for newState and hides all the others.
	/// </summary>
	public void ChangeGameState(GameStates newState)
	{
		GUIStateController[] controllers = GetComponentsInChildren<GUIStateController>(true);
		for (int i = 0; i < controllers.Length; i++) {
			controllers[i].ShowController(controllers[i].GameState == newState);
		}
	}

	/// <summary>
	/// Drops the selection of the current input state: the base-building state places and
	/// deselects its buildings, the placement state drops the building being placed.
	/// </summary>
	public void DeselectBuildings()
	{
		if (!Singleton<InputManager>.Exists()) {
			return;
		}

		InputStateController inputStateController = Singleton<InputManager>.Instance.CurrentStateController;
		BaseBuildingInputStateController baseState = inputStateController as BaseBuildingInputStateController;
		if (baseState != null) {
			baseState.DeselectBuildings();
			return;
		}

		BaseInitialBuildingPlacementStateController placementState = inputStateController as BaseInitialBuildingPlacementStateController;
		if (placementState != null) {
			placementState.DeselectBuilding();
			return;
		}

		NPCRealmViewInputStateController npcState = inputStateController as NPCRealmViewInputStateController;
		if (npcState != null) {
			npcState.DeselectBuildings();
		}
	}

	private BuildingSelectedDialog Dashboard
	{
		get {
			if (buildingSelectedDialog == null) {
				buildingSelectedDialog = GetComponentInChildren<BuildingSelectedDialog>(true);
			}
			return buildingSelectedDialog;
		}
	}

	private void ShowBuildingDashboard(Building building)
	{
		// The dashboard only acts on the player's own buildings while building the home realm.
		if (Dashboard == null || building == null || building.Data == null) {
			return;
		}
		if (!Singleton<GameManager>.Exists() || Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_base_building) {
			return;
		}

		Dashboard.Show(building.Data);
	}

	private void HideBuildingDashboard(Building building)
	{
		if (Dashboard == null || building == null) {
			return;
		}

		if (Dashboard.Building == building.Data) {
			Dashboard.Hide();
		}
	}
}
