// 2D Toolkit stand-in: tk2dCamera, drives the orthographic Camera beside it from the screen size, pixels-to-meters and zoom; reports the visible extents.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	// World units per screen pixel at zoom 1 (the game's collections are 64 pixels per meter).
	public float orthographicPixelsToMeters = 1f / 64f;

	[SerializeField]
	private float zoomFactor = 1f;

	private Rect screenExtents;

	public float ZoomFactor
	{
		get { return zoomFactor; }
		set
		{
			zoomFactor = Mathf.Max(0.01f, value);
			UpdateCameraMatrix();
		}
	}

	// The visible area in world units, relative to the camera's position.
	public Rect ScreenExtents
	{
		get { return screenExtents; }
	}

	private void Awake()
	{
		UpdateCameraMatrix();
	}

	public void UpdateCameraMatrix()
	{
		float height = Screen.height * orthographicPixelsToMeters / zoomFactor;
		float width = Screen.width * orthographicPixelsToMeters / zoomFactor;
		screenExtents = new Rect(-width * 0.5f, -height * 0.5f, width, height);
		Camera cam = GetComponent<Camera>();
		if (cam != null) {
			cam.orthographic = true;
			cam.orthographicSize = height * 0.5f;
		}
	}
}
