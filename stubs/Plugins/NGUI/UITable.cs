// NGUI stand-in: UITable lays its (active) children out in columns and rows sized by their widgets' bounds.
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public enum Direction
	{
		Down,
		Up,
	}

	public delegate void OnReposition();

	public int columns = 0;
	public Direction direction = Direction.Down;
	public bool sorted = false;
	public bool hideInactive = true;
	public bool keepWithinPanel = false;
	public Vector2 padding = Vector2.zero;
	public OnReposition onReposition;

	[System.NonSerialized] protected UIPanel mPanel;
	[System.NonSerialized] protected bool mInitDone = false;
	[System.NonSerialized] protected bool mReposition = false;

	/// <summary>Setting it to true lays the table out again in its next LateUpdate.</summary>
	public bool repositionNow
	{
		get { return mReposition; }
		set
		{
			if (value) {
				mReposition = true;
				enabled = true;
			}
		}
	}

	protected virtual void Start()
	{
		mInitDone = true;
		mPanel = NGUITools.FindInParents<UIPanel>(transform);
		Reposition();
		enabled = false;
	}

	protected virtual void LateUpdate()
	{
		if (mReposition) Reposition();
		enabled = false;
	}

	/// <summary>
	/// Places the children left to right, wrapping after columns (0 = one row); each column is as wide and each row
	/// as tall as its largest child, with padding on every side; rows go down (or up).
	/// </summary>
	public virtual void Reposition()
	{
		if (Application.isPlaying && !mInitDone && NGUITools.GetActive(this)) {
			mReposition = true;
			return;
		}
		mReposition = false;
		if (!mInitDone) {
			mInitDone = true;
			mPanel = NGUITools.FindInParents<UIPanel>(transform);
		}

		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i) {
			Transform t = myTrans.GetChild(i);
			if (t != null && (!hideInactive || NGUITools.GetActive(t.gameObject))) list.Add(t);
		}
		if (sorted) list.Sort((a, b) => string.Compare(a.name, b.name, System.StringComparison.Ordinal));

		int count = list.Count;
		if (count > 0) {
			int cols = columns > 0 ? Mathf.Min(columns, count) : count;
			int rows = (count + cols - 1) / cols;
			Bounds[] bounds = new Bounds[count];
			float[] colWidth = new float[cols];
			float[] rowHeight = new float[rows];
			for (int i = 0; i < count; ++i) {
				Transform t = list[i];
				Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, !hideInactive);
				Vector3 scale = t.localScale;
				b.min = Vector3.Scale(b.min, scale);
				b.max = Vector3.Scale(b.max, scale);
				bounds[i] = b;
				colWidth[i % cols] = Mathf.Max(colWidth[i % cols], b.size.x);
				rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], b.size.y);
			}

			float yOffset = 0f;
			for (int row = 0; row < rows; ++row) {
				float xOffset = 0f;
				for (int col = 0; col < cols; ++col) {
					int i = row * cols + col;
					if (i >= count) break;
					Bounds b = bounds[i];
					Transform t = list[i];
					Vector3 pos = t.localPosition;
					pos.x = xOffset + padding.x - b.min.x;
					if (direction == Direction.Down) {
						pos.y = -(yOffset + padding.y) - b.max.y;
					} else {
						pos.y = yOffset + padding.y - b.min.y;
					}
					t.localPosition = pos;
					xOffset += colWidth[col] + padding.x * 2f;
				}
				yOffset += rowHeight[row] + padding.y * 2f;
			}
		}

		if (keepWithinPanel && mPanel != null) mPanel.ConstrainTargetToBounds(myTrans, true);
		if (onReposition != null) onReposition();
	}
}
