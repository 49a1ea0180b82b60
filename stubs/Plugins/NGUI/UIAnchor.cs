// NGUI stand-in: UIAnchor places its object at a side of a container widget or of the camera's view.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Camera uiCamera = null;
	public GameObject container = null;
	public Side side = Side.Center;
	public bool runOnlyOnce = true;
	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;

	void Update()
	{
		Vector3 bl;
		Vector3 tr;
		UIRect rect = container != null ? container.GetComponent<UIRect>() : null;
		if (rect != null) {
			Vector3[] wc = rect.worldCorners;
			bl = wc[0];
			tr = wc[2];
		} else {
			Camera cam = uiCamera != null ? uiCamera : NGUITools.FindCameraForLayer(gameObject.layer);
			if (cam == null) return;
			bl = cam.ViewportToWorldPoint(new Vector3(0f, 0f, 0f));
			tr = cam.ViewportToWorldPoint(new Vector3(1f, 1f, 0f));
		}

		float fx = 0.5f;
		float fy = 0.5f;
		if (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft) fx = 0f;
		else if (side == Side.BottomRight || side == Side.Right || side == Side.TopRight) fx = 1f;
		if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight) fy = 0f;
		else if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight) fy = 1f;
		fx += relativeOffset.x;
		fy += relativeOffset.y;

		Transform t = transform;
		Vector3 pos = new Vector3(Mathf.Lerp(bl.x, tr.x, fx), Mathf.Lerp(bl.y, tr.y, fy), t.position.z);
		t.position = pos;
		if (pixelOffset != Vector2.zero) {
			Vector3 lp = t.localPosition;
			lp.x += pixelOffset.x;
			lp.y += pixelOffset.y;
			t.localPosition = lp;
		}
		if (runOnlyOnce && Application.isPlaying) enabled = false;
	}
}
