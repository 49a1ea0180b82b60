// NGUI stand-in: UIScrollView moves a clipped panel's content by drags, keeps momentum, springs back inside its bounds.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public float momentumAmount = 35f;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
	public OnDragNotification onDragFinished;

	/// <summary>Speed (panel units per second) the content keeps moving at after a drag.</summary>
	public Vector3 currentMomentum = Vector3.zero;

	Transform mTrans;
	UIPanel mPanel;
	bool mPressed = false;
	bool mDragStarted = false;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool canMoveHorizontally
	{
		get
		{
			return movement == Movement.Horizontal || movement == Movement.Unrestricted ||
				(movement == Movement.Custom && customMovement.x != 0f);
		}
	}

	public bool canMoveVertically
	{
		get
		{
			return movement == Movement.Vertical || movement == Movement.Unrestricted ||
				(movement == Movement.Custom && customMovement.y != 0f);
		}
	}

	/// <summary>Bounds of the content's widgets in the panel's space.</summary>
	public Bounds bounds
	{
		get
		{
			Transform t = cachedTransform;
			return NGUIMath.CalculateRelativeWidgetBounds(t, t);
		}
	}

	Transform cachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}

	/// <summary>Scrolls so the content's contentPivot corner lines up with the same corner of the panel.</summary>
	public void ResetPosition()
	{
		if (!NGUITools.GetActive(this) || panel == null) return;
		Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
		SetDragAmount(pv.x, 1f - pv.y, false);
	}

	/// <summary>Scrolls to a relative place in the content: x 0 = left edge, 1 = right edge; y 0 = top, 1 = bottom.</summary>
	public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (panel == null) return;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 clip = mPanel.finalClipRegion;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float left = b.min.x + hx;
		float right = b.max.x - hx;
		float bottom = b.min.y + hy;
		float top = b.max.y - hy;
		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);
		Vector3 shift = new Vector3(canMoveHorizontally ? ox - clip.x : 0f, canMoveVertically ? oy - clip.y : 0f, 0f);
		MoveRelative(-shift);
		currentMomentum = Vector3.zero;
	}

	/// <summary>Moves the panel by the offset and its clip offset the other way, so the content moves inside the fixed window.</summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		Transform t = cachedTransform;
		t.localPosition += relative;
		if (panel != null) {
			Vector2 co = mPanel.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			mPanel.clipOffset = co;
		}
	}

	/// <summary>Brings the content back inside the panel (at once, or with a spring).</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		if (panel == null) return false;
		Bounds b = bounds;
		Vector3 constraint = mPanel.CalculateConstrainOffset(b.min, b.max);
		if (!canMoveHorizontally) constraint.x = 0f;
		if (!canMoveVertically) constraint.y = 0f;
		if (constraint.sqrMagnitude > 0.1f) {
			if (!instant && dragEffect == DragEffect.MomentumAndSpring) {
				Vector3 pos = cachedTransform.localPosition + constraint;
				pos.x = Mathf.Round(pos.x);
				pos.y = Mathf.Round(pos.y);
				SpringPanel.Begin(mPanel.gameObject, pos, 13f);
			} else {
				MoveRelative(constraint);
				currentMomentum = Vector3.zero;
			}
			return true;
		}
		return false;
	}

	/// <summary>Start (true) or end (false) of a touch on the content; the end springs back and reports the finished drag.</summary>
	public void Press(bool pressed)
	{
		if (pressed) {
			mPressed = true;
			mDragStarted = false;
			currentMomentum = Vector3.zero;
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null) sp.enabled = false;
		} else if (mPressed) {
			mPressed = false;
			if (restrictWithinPanel && dragEffect == DragEffect.MomentumAndSpring) RestrictWithinBounds(dragEffect == DragEffect.None);
			if (mDragStarted && onDragFinished != null) onDragFinished();
			mDragStarted = false;
		}
	}

	/// <summary>Moves the content by the current touch's screen delta (in UI units), along the axes it can move.</summary>
	public void Drag()
	{
		if (!mPressed || UICamera.currentTouch == null) return;
		mDragStarted = true;
		// A touch that drags the list clicks nothing once it has moved past the click threshold.
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
		Vector2 d = UICamera.currentTouch.delta;
		UIRoot root = GetComponentInParent<UIRoot>();
		float adjust = root != null ? root.GetPixelSizeAdjustment(Screen.height) : 1f;
		Vector3 offset = new Vector3(d.x * adjust, d.y * adjust, 0f);
		if (movement == Movement.Horizontal) {
			offset.y = 0f;
		} else if (movement == Movement.Vertical) {
			offset.x = 0f;
		} else if (movement == Movement.Custom) {
			offset.x *= customMovement.x;
			offset.y *= customMovement.y;
		}
		MoveRelative(offset);
		float dt = RealTime.deltaTime;
		if (dragEffect != DragEffect.None && dt > 0f) currentMomentum = offset / dt * (momentumAmount / 35f);
	}

	/// <summary>Scroll bars are not drawn; nothing to update.</summary>
	public void UpdateScrollbars(bool recalculateBounds) { }

	void LateUpdate()
	{
		if (mPressed) return;
		if (currentMomentum.sqrMagnitude > 0.0001f) {
			float dt = RealTime.deltaTime;
			MoveRelative(currentMomentum * dt);
			currentMomentum *= (float)System.Math.Exp(-9f * dt);
			if (currentMomentum.sqrMagnitude <= 0.0001f) {
				currentMomentum = Vector3.zero;
				if (restrictWithinPanel) RestrictWithinBounds(false);
			}
		}
	}
}
