// NGUI stand-in: UIWidget keeps colour, size, pivot and depth of a UI element and draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	[System.NonSerialized] protected UIPanel mPanel;
	[System.NonSerialized] protected bool mChanged = true;

	public Color color
	{
		get { return mColor; }
		set
		{
			if (mColor != value) {
				mColor = value;
				mChanged = true;
			}
		}
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			if (mColor.a != value) {
				mColor.a = value;
				mChanged = true;
			}
		}
	}

	/// <summary>Alpha with the panels above it applied.</summary>
	public float finalAlpha { get { return CalculateFinalAlpha(Time.frameCount); } }

	public override float CalculateFinalAlpha(int frameID)
	{
		UIRect p = parent;
		return p != null ? p.CalculateFinalAlpha(frameID) * mColor.a : mColor.a;
	}

	/// <summary>Changing the pivot keeps the widget where it is on screen by moving its transform.</summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			Vector3 before = worldCorners[0];
			mPivot = value;
			Vector3 after = worldCorners[0];
			cachedTransform.position += before - after;
			mChanged = true;
		}
	}

	/// <summary>Sets the pivot without moving the widget's transform.</summary>
	public Pivot rawPivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot != value) {
				mPivot = value;
				mChanged = true;
			}
		}
	}

	public Vector2 pivotOffset { get { return GetPivotOffset(mPivot); } }

	public virtual int width
	{
		get { return mWidth; }
		// This setter, like the height setter below, stores any value, unlike NGUI, which first
		// raises it to the widget's minimum size.
		set
		{
			if (mWidth != value) {
				mWidth = value;
				mChanged = true;
			}
		}
	}

	public virtual int height
	{
		get { return mHeight; }
		set
		{
			if (mHeight != value) {
				mHeight = value;
				mChanged = true;
			}
		}
	}

	public virtual int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value) {
				mDepth = value;
				mChanged = true;
			}
		}
	}

	public float aspectRatio { get { return mHeight != 0 ? mWidth / (float)mHeight : 1f; } }

	public virtual Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponentInParent<UIPanel>();
			return mPanel;
		}
		set { mPanel = value; }
	}

	/// <summary>
	/// This stub looks only for a BoxCollider, unlike NGUI, which also counts a BoxCollider2D.
	/// </summary>
	public bool hasBoxCollider { get { return GetComponent<BoxCollider>() != null; } }

	/// <summary>
	/// On a plain widget this setter and the material and shader setters below ignore the value in
	/// this stub, unlike NGUI, which throws NotImplementedException.
	/// </summary>
	public virtual Texture mainTexture { get { return null; } set { } }

	public virtual Material material { get { return null; } set { } }

	public virtual Shader shader { get { return null; } set { } }

	/// <summary>The quad in local space: (left, bottom, right, top).</summary>
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
		}
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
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

	public static Vector2 GetPivotOffset(Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == Pivot.Top || pv == Pivot.Center || pv == Pivot.Bottom) v.x = 0.5f;
		else if (pv == Pivot.TopRight || pv == Pivot.Right || pv == Pivot.BottomRight) v.x = 1f;
		if (pv == Pivot.Left || pv == Pivot.Center || pv == Pivot.Right) v.y = 0.5f;
		else if (pv == Pivot.TopLeft || pv == Pivot.Top || pv == Pivot.TopRight) v.y = 1f;
		return v;
	}

	public void SetDimensions(int w, int h)
	{
		if (mWidth != w || mHeight != h) {
			mWidth = w;
			mHeight = h;
			mChanged = true;
		}
	}

	/// <summary>Places the widget so that its rectangle (in parent space) is x, y, w, h.</summary>
	public virtual void SetRect(float x, float y, float width, float height)
	{
		Vector2 po = pivotOffset;
		float fx = Mathf.Lerp(x, x + width, po.x);
		float fy = Mathf.Lerp(y, y + height, po.y);
		int finalWidth = Mathf.FloorToInt(width + 0.5f);
		int finalHeight = Mathf.FloorToInt(height + 0.5f);
		if (po.x == 0.5f) finalWidth = ((finalWidth >> 1) << 1);
		if (po.y == 0.5f) finalHeight = ((finalHeight >> 1) << 1);
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Floor(fx + 0.5f);
		pos.y = Mathf.Floor(fy + 0.5f);
		if (finalWidth < 2) finalWidth = 2;
		if (finalHeight < 2) finalHeight = 2;
		t.localPosition = pos;
		SetDimensions(finalWidth, finalHeight);
	}

	public override void MarkAsChanged()
	{
		// Only the flag is set here, unlike NGUI, which also has the widget's panel rebuild its
		// geometry.
		mChanged = true;
	}

	public override void ParentHasChanged()
	{
		base.ParentHasChanged();
		mPanel = null;
	}

	protected override void OnEnable()
	{
		mPanel = null;
		base.OnEnable();
	}

	protected override void OnInit()
	{
		UpdateAnchors();
	}

	/// <summary>Rounds the position to whole pixels.</summary>
	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		t.localPosition = pos;
		Vector3 ls = t.localScale;
		t.localScale = new Vector3(Mathf.Sign(ls.x), Mathf.Sign(ls.y), 1f);
	}

	/// <summary>Fills the geometry buffers; the stand-in draws nothing, so the base adds no vertices.</summary>
	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }

	/// <summary>Moves the edges that have an anchor target onto that target's rectangle (relative point plus absolute pixels).</summary>
	protected override void OnAnchor()
	{
		Transform t = cachedTransform;
		Transform p = t.parent;
		Vector3 pos = t.localPosition;
		Vector2 po = pivotOffset;
		float lt = pos.x - po.x * mWidth;
		float rt = lt + mWidth;
		float bt = pos.y - po.y * mHeight;
		float tt = bt + mHeight;

		if (leftAnchor.target != null) lt = GetAnchorEdge(leftAnchor, p, true);
		if (rightAnchor.target != null) rt = GetAnchorEdge(rightAnchor, p, true);
		if (bottomAnchor.target != null) bt = GetAnchorEdge(bottomAnchor, p, false);
		if (topAnchor.target != null) tt = GetAnchorEdge(topAnchor, p, false);

		int w = Mathf.FloorToInt(rt - lt + 0.5f);
		int h = Mathf.FloorToInt(tt - bt + 0.5f);
		pos.x = lt + po.x * (rt - lt);
		pos.y = bt + po.y * (tt - bt);
		t.localPosition = pos;
		SetDimensions(w, h);
	}

	static float GetAnchorEdge(AnchorPoint ap, Transform parentSpace, bool horizontal)
	{
		UIRect rect = ap.target.GetComponent<UIRect>();
		Vector3 a;
		Vector3 b;
		if (rect != null) {
			Vector3[] wc = rect.worldCorners;
			a = wc[0];
			b = wc[2];
		} else {
			a = ap.target.position;
			b = a;
		}
		if (parentSpace != null) {
			a = parentSpace.InverseTransformPoint(a);
			b = parentSpace.InverseTransformPoint(b);
		}
		float from = horizontal ? a.x : a.y;
		float to = horizontal ? b.x : b.y;
		return Mathf.Lerp(from, to, ap.relative) + ap.absolute;
	}
}
