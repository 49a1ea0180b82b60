// NGUI stand-in: UIGrid lays its (active) children out in cells, in rows or columns, optionally sorted by name.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnReposition();

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool animateSmoothly = false;
	public bool sorted = false;
	public bool hideInactive = true;
	public bool keepWithinPanel = false;

	/// <summary>Called at the end of every Reposition.</summary>
	public OnReposition onReposition;

	[System.NonSerialized] protected bool mReposition = false;
	[System.NonSerialized] protected UIPanel mPanel;
	[System.NonSerialized] protected bool mInitDone = false;

	/// <summary>Setting it to true lays the grid out again in its next Update.</summary>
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

	protected virtual void Init()
	{
		mInitDone = true;
		mPanel = NGUITools.FindInParents<UIPanel>(transform);
	}

	protected virtual void Start()
	{
		if (!mInitDone) Init();
		bool smooth = animateSmoothly;
		animateSmoothly = false;
		Reposition();
		animateSmoothly = smooth;
		enabled = false;
	}

	protected virtual void Update()
	{
		if (mReposition) Reposition();
		enabled = false;
	}

	protected static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name, System.StringComparison.Ordinal); }

	/// <summary>Orders the children before they are placed (by name).</summary>
	protected virtual void Sort(List<Transform> list) { list.Sort(SortByName); }

	/// <summary>
	/// Places the children cell by cell: along the arrangement's axis, wrapping after maxPerLine (0 = never), at
	/// (cellWidth * column, -cellHeight * row) keeping each child's z. Before the grid has started, only marks it.
	/// </summary>
	public virtual void Reposition()
	{
		if (Application.isPlaying && !mInitDone && NGUITools.GetActive(this)) {
			mReposition = true;
			return;
		}
		if (!mInitDone) Init();
		mReposition = false;

		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i) {
			Transform t = myTrans.GetChild(i);
			if (t != null && (!hideInactive || NGUITools.GetActive(t.gameObject))) list.Add(t);
		}
		if (sorted) Sort(list);

		int x = 0;
		int y = 0;
		for (int i = 0; i < list.Count; ++i) {
			Transform t = list[i];
			float depth = t.localPosition.z;
			Vector3 pos = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, depth) :
				new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (animateSmoothly && Application.isPlaying) {
				SpringPosition.Begin(t.gameObject, pos, 15f).updateScrollView = true;
			} else {
				t.localPosition = pos;
			}
			if (++x >= maxPerLine && maxPerLine > 0) {
				x = 0;
				++y;
			}
		}

		if (keepWithinPanel && mPanel != null) mPanel.ConstrainTargetToBounds(myTrans, true);
		if (onReposition != null) onReposition();
	}
}
