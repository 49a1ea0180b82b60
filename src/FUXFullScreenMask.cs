/*
 * Darkens the screen behind tutorial steps in one of two modes: a full-screen dark panel, or a
 * second panel with a circular opening placed at a screen position or a tile. The full-screen size
 * is worked out on demand from the parent UIRoot and the device screen, then cached.
 * SetDefaultDarkenedBG chooses the mode and switches one panel on and the other off.
 * SetCustomDarkenedBG instead moves the whole mask object and does not switch panels.
 */
using UnityEngine;

public class FUXFullScreenMask : HUDPrefabItem
{
	public UIWidget darkPanelfullscreen = null;
	public GameObject darkPanelWithCircleGO = null;
	
	/// <summary>
	/// Ratio of UIRoot virtual height to real screen height, cached together with the scaled sizes.
	/// </summary>
	private float screenRatio;
	private int fullScreenWidth;
    private int fullScreenHeight;
	private UIRoot root = null;
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	/// <summary>
	/// Computes the sizes once, while either is still 0. For example, with activeHeight 720 on a
	/// 1920x1080 screen, the ratio is 720/1080 ≈ 0.667, giving 1280x720. If no UIRoot is found, the
	/// sizes stay 0 and the next call tries again.
	/// </summary>
	private void SetupScreenSizes()
	{
		if (root == null){
			root = gameObject.GetComponentInParents<UIRoot>();
		}
		if (root != null)
		{
			if (fullScreenWidth == 0 || fullScreenHeight == 0)
			{
		        screenRatio = (float)root.activeHeight / Screen.height;
		        fullScreenWidth = Mathf.RoundToInt(Screen.width * screenRatio);
		        fullScreenHeight = Mathf.RoundToInt(Screen.height * screenRatio);
			}
		}
	}
	
	public void SetDefaultDarkenedBG(FUXScreenPoint circle)
	{
		if (darkPanelfullscreen == null || darkPanelWithCircleGO == null)
		{
			return;
		}
		
		SetupScreenSizes();
		
		// With no circle, the dark panel is stretched to the virtual screen size, and a box
		// collider, if present, is resized to match its area.
		if (circle == null)
		{
			darkPanelfullscreen.SetDimensions(fullScreenWidth, fullScreenHeight);
			if (darkPanelfullscreen.hasBoxCollider &&  darkPanelfullscreen.GetComponent<Collider>() != null){
				((BoxCollider)darkPanelfullscreen.GetComponent<Collider>()).size = new Vector3(fullScreenWidth, fullScreenHeight, 1);
			}
			darkPanelfullscreen.transform.localPosition = Vector3.zero;
			darkPanelfullscreen.gameObject.SetActive(true);
			darkPanelWithCircleGO.SetActive(false);
		}
		else
		{
			if (circle != null){
				// If neither flag is set, nothing moves and neither panel is toggled.
				if (circle.useScreenPos || circle.useTileMapTilePos)
				{
					if (circle.useScreenPos){
						// In screen mode, circleSize's x and y are used directly as the panel's
						// local position.
						darkPanelWithCircleGO.transform.localPosition = new Vector3(circle.circleSize.x, circle.circleSize.y, 0);
					}
					else if (Singleton<TileMap>.Exists()){
						// Tile to world position, then to viewport through the tile-map camera,
						// then back to world through the NGUI camera for the panel's layer. The
						// local z is then reset to 0. Without a TileMap the panel is not moved,
						// but the toggles below still run.
						Vector3 vec = Singleton<ELNERO_TileMapCamera>.Instance.GetComponent<Camera>().WorldToViewportPoint(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(circle.tileMapTilePos));
						vec = NGUITools.FindCameraForLayer(darkPanelfullscreen.gameObject.layer).ViewportToWorldPoint(vec);
						darkPanelWithCircleGO.transform.position = vec;
						darkPanelWithCircleGO.transform.localPosition = new Vector3(darkPanelWithCircleGO.transform.localPosition.x, darkPanelWithCircleGO.transform.localPosition.y, 0);
					}
					darkPanelfullscreen.gameObject.SetActive(false);
					darkPanelWithCircleGO.SetActive(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Uses the same position rules as the circle mode, but applies them to this mask's own
	/// transform.
	/// </summary>
	public void SetCustomDarkenedBG(FUXScreenPoint loc)
	{
		if (loc != null){
			if (loc.useScreenPos || loc.useTileMapTilePos)
			{
				if (loc.useScreenPos){
					gameObject.transform.localPosition = new Vector3(loc.circleSize.x, loc.circleSize.y, 0);
				}
				else if (Singleton<TileMap>.Exists())
				{
					Vector3 vec = Singleton<ELNERO_TileMapCamera>.Instance.GetComponent<Camera>().WorldToViewportPoint(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(loc.tileMapTilePos));
					vec = NGUITools.FindCameraForLayer(darkPanelfullscreen.gameObject.layer).ViewportToWorldPoint(vec);
					gameObject.transform.position = vec;
					gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, 0);
				}
			}
		}
	}
	
	/// <summary>
	/// Destroys the whole mask object, including both panels.
	/// </summary>
	public void RemoveGameObject()
	{
        Destroy(gameObject);
	}
}
