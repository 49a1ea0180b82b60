// NGUI stand-in: UIPanel, a widget group with depth, alpha and an optional clip rectangle; it draws nothing.
using UnityEngine;

public class UIPanel : UIRect
{
	public enum Clipping
	{
		None,
		TextureMask,
		SoftClip,
		ConstrainButDontClip,
	}

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] Clipping mClipping = Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public override float CalculateFinalAlpha(int frameID)
	{
		UIRect p = parent;
		return p != null ? p.CalculateFinalAlpha(frameID) * mAlpha : mAlpha;
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	/// <summary>The clip rectangle before the offset: centre x, y and size z, w.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>Shift of the clip rectangle, moved opposite to the panel when a scroll view moves it.</summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// <summary>The area the panel shows, in its local space: centre x, y and size z, w.</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping != Clipping.None) {
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
			}
			Vector2 size = GetViewSize();
			return new Vector4(mClipOffset.x, mClipOffset.y, size.x, size.y);
		}
	}

	public float width { get { return GetViewSize().x; } }

	public float height { get { return GetViewSize().y; } }

	/// <summary>The clip size, or the screen in UI units when the panel does not clip.</summary>
	public Vector2 GetViewSize()
	{
		if (mClipping != Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
		Vector2 size = new Vector2(Screen.width, Screen.height);
		UIRoot root = GetComponentInParent<UIRoot>();
		if (root != null) size *= root.GetPixelSizeAdjustment(Screen.height);
		return size;
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - 0.5f * cr.z;
			float y0 = cr.y - 0.5f * cr.w;
			float x1 = x0 + cr.z;
			float y1 = y0 + cr.w;
			return new Vector3[] {
				new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			Transform t = cachedTransform;
			for (int i = 0; i < 4; ++i) corners[i] = t.TransformPoint(corners[i]);
			return corners;
		}
	}

	/// <summary>Whether a world-space point lies inside the panel's shown area.</summary>
	public bool IsVisible(Vector3 worldPos)
	{
		if (mAlpha < 0.001f) return false;
		if (mClipping == Clipping.None || mClipping == Clipping.ConstrainButDontClip) return true;
		Vector3 pos = cachedTransform.InverseTransformPoint(worldPos);
		Vector4 cr = finalClipRegion;
		return pos.x >= cr.x - 0.5f * cr.z && pos.x <= cr.x + 0.5f * cr.z &&
			pos.y >= cr.y - 0.5f * cr.w && pos.y <= cr.y + 0.5f * cr.w;
	}

	/// <summary>Whether the widget's rectangle overlaps the panel's shown area (a widget with alpha 0 is not visible).</summary>
	public bool IsVisible(UIWidget w)
	{
		if (w == null || !w.enabled || w.alpha < 0.001f) return false;
		if (mAlpha < 0.001f) return false;
		if (mClipping == Clipping.None || mClipping == Clipping.ConstrainButDontClip) return true;
		Vector3[] corners = w.worldCorners;
		Vector4 cr = finalClipRegion;
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		for (int i = 0; i < 4; ++i) {
			Vector3 p = cachedTransform.InverseTransformPoint(corners[i]);
			minX = Mathf.Min(minX, p.x);
			minY = Mathf.Min(minY, p.y);
			maxX = Mathf.Max(maxX, p.x);
			maxY = Mathf.Max(maxY, p.y);
		}
		return maxX >= cr.x - 0.5f * cr.z && minX <= cr.x + 0.5f * cr.z &&
			maxY >= cr.y - 0.5f * cr.w && minY <= cr.y + 0.5f * cr.w;
	}

	/// <summary>Takes the widget out of this panel (it draws nothing, so only the widget's panel link is cleared).</summary>
	public void RemoveWidget(UIWidget w)
	{
		if (w != null && w.panel == this) w.panel = null;
	}

	/// <summary>The offset that brings the min-max rectangle (panel space) inside the shown area.</summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		float hx = cr.z * 0.5f;
		float hy = cr.w * 0.5f;
		Vector2 minRect = new Vector2(min.x, min.y);
		Vector2 maxRect = new Vector2(max.x, max.y);
		Vector2 minArea = new Vector2(cr.x - hx, cr.y - hy);
		Vector2 maxArea = new Vector2(cr.x + hx, cr.y + hy);
		return NGUIMath.ConstrainRect(minRect, maxRect, minArea, maxArea);
	}

	/// <summary>Moves the target so its widgets lie inside the panel (at once, or by a spring).</summary>
	public bool ConstrainTargetToBounds(Transform target, bool immediate)
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(cachedTransform, target);
		Vector3 offset = CalculateConstrainOffset(b.min, b.max);
		if (offset.sqrMagnitude > 0f) {
			if (immediate) {
				target.localPosition += offset;
			} else {
				SpringPosition sp = SpringPosition.Begin(target.gameObject, target.localPosition + offset, 13f);
				sp.ignoreTimeScale = true;
				sp.worldSpace = false;
			}
			return true;
		}
		return false;
	}

	protected override void OnAnchor() { }
}
