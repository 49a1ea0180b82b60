/*
 * Shows a row of icons for the operating buildings that share a tag, and keeps one of them as the
 * selected building. UpdateBuildingScroller rebuilds the icons, names each one after its building
 * id, and asks the grid to reposition. The grid's reposition handler then centers the selected
 * building's icon. When the centering component finishes, IconChanged maps the centered icon's
 * name back to a building. It then calls Setup to refresh the labels and level stars, moves the
 * input selection to that building and raises BuildingSwitched. UpdateLevel reads the selected
 * building's id, so Setup has to run first.
 */
using GarleVel.Realm;
using UnityEngine;

public class BuildingSelectionContainer : ELNERO_MonoBehaviour
{
	public delegate void BuildingSelectedAction();

	public UIWidget buildingIconParent;

	public ELNERO_UILabel selectBuildingLabel;

	public ELNERO_UILabel buildingNameLabel;

	public BoxCollider dragScrollerCollider;

	public System.Collections.Generic.List<GameObject> levelStars = new System.Collections.Generic.List<GameObject>();

	private GameData.BuildingInstance selectedBuilding;

	private UIGrid iconGrid;

	private UICenterOnChild centerer;

	private BuildingSelectedAction onBuildingSwitched;

	/// <summary>
	/// Icon scale shared by every icon. The value -1 means it has not been computed yet; the first
	/// icon that gets a sprite sets it for the life of this component.
	/// </summary>
	private float scale = -1f;

	public GameData.BuildingInstance SelectedBuilding
	{
		get
		{
			return selectedBuilding;
		}
	}

	/// <summary>
	/// The Synchronized attribute makes the add and remove accessors lock on this instance while
	/// they change the delegate.
	/// </summary>
	public event BuildingSelectedAction BuildingSwitched
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add
		{
			onBuildingSwitched += value;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove
		{
			onBuildingSwitched -= value;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Needs a UIGrid on the icon parent, and looks for the centerer on that same object.
		iconGrid = buildingIconParent.GetComponent<UIGrid>();
		centerer = iconGrid.GetComponent<UICenterOnChild>();
		// The centerer is optional here, and the reposition handler below checks for it.
		if (centerer != null)
		{
			centerer.onFinished = IconChanged;
		}
		// After each grid layout pass, centers on the selected building's icon. The icon is found
		// by child name because AddImage names icons after building ids.
		iconGrid.onReposition = delegate
		{
			if (selectedBuilding != null && centerer != null)
			{
				centerer.CenterOn(buildingIconParent.transform.Find(selectedBuilding.id));
			}
		};
	}

	private void OnDestroy()
	{
		// Unhooks the closure so the grid stops calling back into this destroyed component.
		iconGrid.onReposition = null;
	}

	public void Setup(GameData.BuildingInstance building)
	{
		selectedBuilding = building;
		selectBuildingLabel.text = string.Format(Localization.Get("bastion.selectBuilding"), building.template.name);
		buildingNameLabel.text = string.Format(Localization.Get("common.entity_level"), building.template.name, building.level);
		UpdateLevel();
	}

	public void UpdateBuildingScroller(string buildingTag)
	{
		ReturnIcons();
		// Hides the prompt and turns off dragging until a second operating building means there is
		// something to scroll to.
		selectBuildingLabel.gameObject.SetActive(false);
		dragScrollerCollider.enabled = false;
		int num = 0;
		System.Collections.Generic.IList<GameData.BuildingInstance> buildingsWithTag = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.GetBuildingsWithTag(buildingTag);
		int i = 0;
		for (int count = buildingsWithTag.Count; i < count; i++)
		{
			if (buildingsWithTag[i].status == GameData.BuildingInstance.Status.Operating)
			{
				AddImage(buildingsWithTag[i]);
				// num counts the icons already added, so this runs exactly when the second icon
				// goes in. One building leaves scrolling off; two or more turn it on.
				if (num == 1)
				{
					selectBuildingLabel.gameObject.SetActive(true);
					dragScrollerCollider.enabled = true;
				}
				num++;
			}
		}
		// Leaves the layout to the grid, whose onReposition handler then centers the selected
		// icon.
		iconGrid.repositionNow = true;
	}

	private void ReturnIcons()
	{
		// Destroys every sprite's GameObject under the parent. Unity's Destroy takes effect at the
		// end of the frame, not at once.
		UISprite[] componentsInChildren = buildingIconParent.GetComponentsInChildren<UISprite>();
		UISprite[] array = componentsInChildren;
		foreach (UISprite uISprite in array)
		{
			UnityEngine.Object.Destroy(uISprite.gameObject);
		}
	}

	private void AddImage(GameData.BuildingInstance building)
	{
		GameObject gameObject = ShopIconDatabase.MakeIconGroupFromBuilding(building.tile as Building, buildingIconParent.transform);
		if (gameObject != null)
		{
			UISprite component = gameObject.GetComponent<UISprite>();
			if (component != null)
			{
				// AdjustDepth shifts the icon and its children by the given amount so the icon
				// sits one above the parent. For example, parent depth 10 and icon depth 3 add 8,
				// giving 11.
				NGUITools.AdjustDepth(component.gameObject, buildingIconParent.depth - component.depth + 1);
				Rect spriteBounds = ShopIconDatabase.GetSpriteBounds(component.gameObject);
				if (scale == -1f)
				{
					// Fits the sprite to 85% of the parent height: a parent 100 high and a sprite
					// 170 high give 0.5. The clamp keeps the result between 0.1 and 2.
					scale = Mathf.Clamp(0.85f * buildingIconParent.height / spriteBounds.height, 0.1f, 2f);
				}
				if (scale != -1f)
				{
					gameObject.transform.localScale *= scale;
				}
			}
			// This name links the icon back to its building, both for transform.Find in the
			// reposition handler and for FindBuilding in IconChanged.
			gameObject.name = building.id;
		}
	}

	public void UpdateLevel()
	{
		Realm instance = PlayerDataManager.Instance.GetActiveRealm();
		// Stars follow the rounded unit strength of the selected building. A strength of 2.6
		// rounds to 3 and lights the first three stars, and 0 or less lights none. Null slots in
		// the list are skipped.
		int num = Mathf.RoundToInt(instance.UnitManager.GetUnitStrengthForBuilding(selectedBuilding.id));
		for (int i = 0; i < levelStars.Count; i++)
		{
			if (levelStars[i] != null)
			{
				levelStars[i].SetActive(i + 1 <= num);
			}
		}
	}

	public void IconChanged()
	{
		if (!(centerer != null))
		{
			return;
		}
		GameObject centeredObject = centerer.centeredObject;
		if (!(centeredObject != null))
		{
			return;
		}
		GameData.BuildingInstance buildingInstance = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindBuilding(centeredObject.name);
		// Only a change of building triggers a reaction, so centering again on the current icon
		// after a reposition does nothing.
		if (buildingInstance != null && buildingInstance != selectedBuilding)
		{
			// The labels update first. Then the input state controller drops its current selection
			// and selects the new building's tile, and only after that are listeners told.
			Setup(buildingInstance);
			((BaseBuildingInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DeselectBuildings(false);
			((BaseBuildingInputStateController)Singleton<InputManager>.Instance.CurrentStateController).SelectBuilding(buildingInstance.buildingTile, false);
			onBuildingSwitched();
		}
	}
}
