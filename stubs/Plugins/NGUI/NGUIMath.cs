// NGUI stand-in: NGUIMath, bounds of widget trees and the offset that keeps a rectangle inside an area.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>Bounds of the active widgets under the transform, in its local space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform trans) { return CalculateRelativeWidgetBounds(trans, trans, false); }

	public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive) { return CalculateRelativeWidgetBounds(trans, trans, considerInactive); }

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content) { return CalculateRelativeWidgetBounds(relativeTo, content, false); }

	/// <summary>
	/// Bounds, in relativeTo's local space, of the widget corners under content (inactive or disabled widgets only when
	/// considerInactive). Empty bounds at the origin when there is no widget.
	/// </summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(considerInactive);
		bool found = false;
		Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		for (int i = 0; i < widgets.Length; ++i) {
			UIWidget w = widgets[i];
			if (!considerInactive && !w.enabled) continue;
			Vector3[] corners = w.worldCorners;
			for (int j = 0; j < 4; ++j) {
				Vector3 v = relativeTo.InverseTransformPoint(corners[j]);
				vMin = Vector3.Min(v, vMin);
				vMax = Vector3.Max(v, vMax);
				found = true;
			}
		}
		if (!found) return new Bounds(Vector3.zero, Vector3.zero);
		Bounds b = new Bounds(vMin, Vector3.zero);
		b.Encapsulate(vMax);
		return b;
	}

	/// <summary>
	/// The shift that puts the rectangle inside the area; a rectangle larger than the area on an axis is shifted
	/// only until it covers the area on that axis.
	/// </summary>
	public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		return new Vector2(ConstrainAxis(minRect.x, maxRect.x, minArea.x, maxArea.x),
			ConstrainAxis(minRect.y, maxRect.y, minArea.y, maxArea.y));
	}

	static float ConstrainAxis(float minRect, float maxRect, float minArea, float maxArea)
	{
		if (maxRect - minRect > maxArea - minArea) {
			if (minRect > minArea) return minArea - minRect;
			if (maxRect < maxArea) return maxArea - maxRect;
			return 0f;
		}
		if (minRect < minArea) return minArea - minRect;
		if (maxRect > maxArea) return maxArea - maxRect;
		return 0f;
	}

	/// <summary>One frame of a spring: moves from toward to by 1 - e^(-strength * deltaTime) of the distance.</summary>
	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		float t = 1f - (float)System.Math.Exp(-strength * deltaTime);
		return from + (to - from) * t;
	}

	public static Vector2 GetPivotOffset(UIWidget.Pivot pv) { return UIWidget.GetPivotOffset(pv); }
}
