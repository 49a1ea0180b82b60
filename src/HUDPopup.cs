using UnityEngine;
using GameData;

/// <summary>
/// Base for popups kept by BuildingPopupManager. Setup runs when the popup is taken from the pool,
/// UpdateStatus runs each frame while attached, and CleanUp runs on removal.
/// </summary>
public class HUDPopup : ELNERO_MonoBehaviour
{
	protected Building tile;
	
	/// <summary>
	/// Determines if this popup can be clicked by the player.
	/// </summary>
	protected bool isClickable = false;

	protected Vector2 maxSpriteSize = Vector2.zero;

	protected bool clickSelectsBuilding = true;
	
	public Vector2 MaxSpriteSize
	{
		get
		{
			return maxSpriteSize;
		}
	}
	
	/// <summary>
	/// Gets whether this popup can be clicked or not.
	/// </summary>
	public bool IsClickable
	{
		get
		{
			return isClickable;
		}
	}

	public bool ClickSelectsBuilding
	{
		get
		{
			return  clickSelectsBuilding;
		}
	}
	
	public bool IsShowing
	{
		get
		{
			// Visibility is the GameObject's active state, so hiding also stops the popup's own
			// Update and coroutines.
			return gameObject.activeSelf;
		}
		
		set
		{
			// Prevent multiple updates when value isn't changed.
			if (gameObject.activeSelf == value)
			{
				return;
			}

			// Check if the popup is sitting in the pool.
			// Prevent Unity3d's setting Active(true) bug.
			PooledObjectInstance instance = GetComponent<PooledObjectInstance>();
			
			// A pooled object may only be hidden, never shown; OnShow is skipped for it too.
			if (value && instance != null && instance.InPool)
			{
				return;
			}
				
			gameObject.SetActive(value);

			if (value)
			{
				// OnShow runs only on a hidden-to-shown change, never when the value is set to
				// true again.
				OnShow();
			}
		}
	}

	protected virtual int drawLayer
	{
		get
		{
			return Singleton<TileMap>.Instance.MaxHoverDrawOrder;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		tk2dBaseSprite[] sprites = gameObject.GetComponentsInChildren<tk2dBaseSprite>(true);
		for (int i = 0; i < sprites.Length; i++)
		{
			// Shifts every child sprite by the popup's draw layer so it renders above the
			// buildings it hovers over.
			int drawOrder = drawLayer + sprites[i].SortingOrder;
			// Clamped to the signed 16-bit range used for sorting orders, so a large layer cannot
			// overflow.
			int clampedDrawOrder = Mathf.Clamp(drawOrder, -short.MaxValue, short.MaxValue);
			
			sprites[i].SortingOrder = clampedDrawOrder;
			
			// Get maximum extents for all popup sprites.
			if (sprites[i].GetBounds().extents.y * sprites[i].scale.y > maxSpriteSize.y)
			{
                maxSpriteSize.y = sprites[i].GetBounds().extents.y * sprites[i].scale.y;
            }

			if (sprites[i].GetBounds().extents.x * sprites[i].scale.x > maxSpriteSize.x)
			{
                maxSpriteSize.x = sprites[i].GetBounds().extents.x * sprites[i].scale.x;
            }
		}
	}
	
	/// <summary>
	/// Resets the popup's state/time and associates it with a building tile.
	/// This should be called when pulling the popup from the pool.
	/// </summary>
	public virtual void Setup(Building tile)
	{
		this.tile = tile;
	}
	
	/// <summary>
	/// Called every time the BuildingPopupManager updates.
	/// The popup should update its visual appearance based on its state.
	/// If the popup is complete, it should become inactive.
	/// </summary>
	public virtual void UpdateStatus(Building tile)
	{
	}

	
	/// <summary>
	/// Called when the BuildingPopupManager removes this popup from its building.
	/// </summary>
	public virtual void CleanUp()
	{
	}

	/// <summary>
	/// Called when this popup is clicked by the player.
	/// </summary>
	public virtual void Clicked()
	{
	}

	public virtual void OnShow()
	{
	}
}
