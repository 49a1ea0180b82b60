/*
 * Shows one building as a pooled NGUI card. Create takes a prefab instance from the object pool,
 * SetParent attaches it hidden under a new parent, and callers then set its name, count and icon.
 * SetIcon builds a hidden dummy building from the template and clones its shop icon into itemView.
 * It then scales the icon to fit the background and picks a background for the faction. NGUI's
 * OnPress, OnClick and drag messages are raised again as C# events; press and click go through
 * only while IsButton is true. OnPress, OnClick and the IsButton setter share the pressed and hold
 * flags.
 */
using UnityEngine;
using GameData;
using System;

public class GUIBuildingCard : ELNERO_MonoBehaviour
{
	private const string BUILDING_CARD_PREFAB = "BuildingCardPrototype";

	public UIWidget mainWidget;
	public GameObject itemView;
	public UISprite background;
	public ELNERO_UILabel buildingCountLabel;
	public ELNERO_UILabel buildingNameLabel;

	private int buildingCount;
	private string buildingName;
	private Building dummyBuilding;
	private bool isForRealmBuilder;

	// Selectable
	public UISprite selectionHighlight;

	// Button
	private ELNERO_UIButton button;

	private bool isCurrentlyPressed;
	private bool holdEventTriggered;
	private Vector3 holdLastPosition;

	private UIDragScrollView dragScrollView;
	
	#region Event Handlers
	public event EventHandler<System.EventArgs> Click;
	public event EventHandler<System.EventArgs> Pressed;
	public event EventHandler<System.EventArgs> Released;
	public event EventHandler<System.EventArgs> Hold;
	public event EventHandler<System.EventArgs> Selected;
	public event EventHandler<System.EventArgs> Deselected;
	public event EventHandler<System.EventArgs> DragStart;
	public event EventHandler<System.EventArgs> DragEnd;
	public event EventHandler<System.EventArgs> Drag;
	#endregion

	#region Properties

	public Building DummyBuilding
	{
		get { return dummyBuilding; }
		set { dummyBuilding = value; }
	}

	public bool IsForRealmBuilder
	{
		get { return isForRealmBuilder; }
		set { isForRealmBuilder = value; }
	}

	public ELNERO_UIButton Button
	{
		get { return button; }
	}

	public bool ShowBuildingCounter
	{
		get { return buildingCountLabel != null && buildingCountLabel.gameObject.activeInHierarchy; }
		set
		{
			if (buildingCountLabel != null)
			{
				buildingCountLabel.gameObject.SetActive(value);
			}
		}
	}

	public int BuildingCount
	{
		get { return buildingCount; }
		set
		{
			buildingCount = value;
			if (buildingCountLabel != null)
			{
				// The label reads as a multiplier, so a count of 3 shows "x3".
				buildingCountLabel.text = string.Format("x{0}", buildingCount);
			}
		}
	}

	public bool ShowBuildingNameLabel
	{
		get { return buildingNameLabel != null && buildingNameLabel.gameObject.activeInHierarchy; }
		set
		{
			if (buildingNameLabel != null)
			{
				buildingNameLabel.gameObject.SetActive(value);
			}
		}
	}

	public string BuildingName
	{
		get { return buildingName; }
		set
		{
			buildingName = value;
			if (buildingNameLabel != null)
			{
				buildingNameLabel.text = string.Format("{0}", buildingName);
			}
		}
	}

	#endregion
	#region Methods

	protected override void Awake()
	{
        base.Awake();

		button = GetComponent<ELNERO_UIButton>();
	}
	
	/// <summary>
	/// Returns null if the pool gives nothing or the object lacks this component; in that second
	/// case the object is handed back to the pool rather than kept.
	/// </summary>
	public static GUIBuildingCard Create()
	{
		GameObject cardObject = Singleton<ObjectManager>.Instance.GetObject(BUILDING_CARD_PREFAB);
		GUIBuildingCard card = null;
		if (cardObject != null)
		{
			card = cardObject.GetComponent<GUIBuildingCard>();
			if (card == null)
			{
				Singleton<ObjectManager>.Instance.ReturnObject(cardObject);
			}
		}
		return card;
	}

	public static GUIBuildingCard Create(Transform parent)
	{
		GUIBuildingCard card = Create();
		SetParent(card, parent);
		return card;
	}

	/// <summary>
	/// The card is deactivated before reparenting, so callers must activate it themselves. The
	/// layer is copied from the parent, so parent must be non-null whenever card is.
	/// </summary>
	public static void SetParent(GUIBuildingCard card, Transform parent)
	{
		if(card != null)
		{
			card.gameObject.SetActive(false);
			card.transform.parent = parent;
			card.transform.LocalPRSReset();
			card.gameObject.layer = parent.gameObject.layer;
		}
	}

	public void SetIcon(BuildingTemplate bt)
	{
		// The dummy is rebuilt only when there is none or its template differs from bt, so repeat
		// calls with the same template reuse it. A failure is logged and the previous dummy,
		// possibly null, is kept.
		if (dummyBuilding == null || bt.id != dummyBuilding.Data.templateId)
		{
			try
			{
				BuildingInstance instance = new BuildingInstance(bt, 1);
				dummyBuilding = Singleton<GameDataLoader>.Instance.MyBuildingFactory.CreateBuilding(instance);
				dummyBuilding.gameObject.SetActive(false);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		if (itemView.transform.childCount > 0)
		{
			// Only the first child of itemView is removed, and Unity's Destroy is deferred to the
			// end of the frame.
			GameObject.Destroy(itemView.transform.GetChild(0).gameObject);
		}

		GameObject clone = null;
		
		try
		{
			clone = ShopIconDatabase.MakeIconGroupFromBuilding(dummyBuilding, itemView.transform, false, false);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}

		if (clone != null)
		{
			clone.transform.localPosition = Vector3.zero;
			clone.transform.localRotation = Quaternion.identity;

			Rect bounds = ShopIconDatabase.GetSpriteBounds(clone);
			// Cannon and mortar icons are capped at 60% of the background width and all others at
			// 90%; icons only shrink, never grow. On a 200-wide background, a 300-wide cannon gets
			// scale 120/300 = 0.4 and any other building 180/300 = 0.6.
			if (bt.HasTag("cannon") || bt.HasTag("mortar"))
			{
				if (bounds.width > background.width * 0.6f)
				{
					float scale = (0.6f * background.width) / bounds.width;
					clone.transform.localScale = clone.transform.localScale * scale;
				}
			}
			else
			{
				if (bounds.width > background.width * 0.9f)
				{
					float scale = (0.9f*background.width) / bounds.width;
					clone.transform.localScale = clone.transform.localScale * scale;
				}
			}

			UISprite sprite = clone.GetComponent<UISprite>();
			if(sprite != null)
			{
				// Shifts the clone's widget depths so its sprite ends 5 above the background: with
				// background depth 10 and sprite depth 2 the offset is 13, which puts the sprite
				// at 15. The clone is shown only when its root carries a UISprite.
				NGUITools.AdjustDepth(clone, background.depth - sprite.depth + 5);
				clone.SetActive(true);
			}
		}

		// The faction background is applied even when icon creation failed.
		background.spriteName = GetBackgroundForFaction(bt.faction);
	}

	/// <summary>
	/// The dwarf background is also the fallback for any faction not listed.
	/// </summary>
	public static string GetBackgroundForFaction(Faction faction)
	{
		switch(faction)
		{
		case Faction.DWARVES:
			return "portrait_building_bg_dwarf";
		case Faction.HUMANS:
			return "portrait_building_bg_human";
		case Faction.TEGU:
			return "portrait_building_bg_tegu";
		default:
			return "portrait_building_bg_dwarf";
		}
	}

	/// <summary>
	/// Drags on the card then scroll the given view; nothing happens if the card has no
	/// UIDragScrollView.
	/// </summary>
	public void SetScrollView(UIScrollView scrollView)
	{
		dragScrollView = GetComponent<UIDragScrollView>();
		if(dragScrollView != null)
		{
			dragScrollView.scrollView = scrollView;
		}
	}

	public bool IsSelected
	{
		get { return selectionHighlight != null && selectionHighlight.gameObject.activeSelf; }
		set
		{
			// Selected or Deselected fires only on a real change and only when a highlight exists,
			// so setting the same value twice raises nothing.
			if (IsSelected != value && selectionHighlight != null)
			{
				selectionHighlight.gameObject.SetActive(value);
				if (value)
				{
					if (Selected != null)
					{
						Selected(this, System.EventArgs.Empty);
					}
				}
				else if (Deselected != null)
				{
					Deselected(this, System.EventArgs.Empty);
				}
			}
		}
	}

	public bool IsButton
	{
		get { return button != null && button.isEnabled; }
		set
		{
			if (button != null)
			{
				button.isEnabled = value;
				// Disabling clears the pressed and hold flags so a later OnClick doesn't see a
				// stale press.
				if (!value && isCurrentlyPressed)
				{
					isCurrentlyPressed = false;
					holdEventTriggered = false;
				}
			}
		}
	}

	public void SetSize(int width, int height)
	{
		if(mainWidget != null)
		{
			mainWidget.width = width;
			mainWidget.height = height;
		}
	}

	void OnPress(bool isPressed)
	{
		if (IsButton)
		{
			// The press state is recorded only while the button is enabled.
			isCurrentlyPressed = isPressed;

			if (isPressed && Pressed != null)
			{
				Pressed(this, System.EventArgs.Empty);
			}
			else if (!isPressed && Released != null)
			{
				Released(this, System.EventArgs.Empty);
			}
		}
	}

	void OnClick()
	{
		if (IsButton)
		{
			// Click is suppressed while holdEventTriggered is set, and that flag is cleared only
			// once the press has ended.
			if (Click != null && !holdEventTriggered)
			{
				Click(this, System.EventArgs.Empty);
			}
			if(!isCurrentlyPressed)
				holdEventTriggered = false;
		}
	}

	/// <summary>
	/// Drag events fire whether or not IsButton is true, and the delta is not passed on.
	/// </summary>
	void OnDrag(Vector2 delta)
	{
		if(Drag != null)
		{
			Drag(this, System.EventArgs.Empty);
		}
	}

	void OnDragStart()
	{
		if(DragStart != null)
		{
			DragStart(this, System.EventArgs.Empty);
		}
	}

	void OnDragEnd()
	{
		if (DragEnd != null)
		{
			DragEnd(this, System.EventArgs.Empty);
		}
	}
	#endregion
}
