/*
 * Lays out the grid's children in one row or column centred on the middle of a target rectangle.
 * Reposition collects the children, skipping inactive ones when hideInactive is set, optionally
 * sorts them, finds the target's centre in local space and spaces the children evenly around it.
 * Positions are set at once, or sprung to when animating during play.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("NGUI/Interaction/Centred Grid")]
public class UICentredGrid :  UIGrid
{
	public UIRect target;
	
	private List<Transform> list;

	
	/// <summary>
	/// Reposition the children.
	/// </summary>

	[ContextMenu("Execute")] public override void Reposition ()
	{
		// Before the grid has initialised in play mode, the layout is only flagged for later
		// instead of being run.
		if (Application.isPlaying && !mInitDone && NGUITools.GetActive(this))
		{
			mReposition = true;
			return;
		}
		if (!mInitDone) Init();
		
		mReposition = false;
		Transform myTrans = transform;
		// With no target assigned, the layout centres on the grid's panel.
		if (this.target == null) {
			this.target = mPanel;
		}
		
		int x = 0;
		int y = 0;
		
		// Cache all children
		if (this.list == null) {
			this.list = new List<Transform>(myTrans.childCount);
		} else {
			this.list.Clear();
		}
		int i;
		Transform t;
		for (i = 0; i < myTrans.childCount; i++) {
			t = myTrans.GetChild(i);
			if (t) {
				if (!hideInactive || NGUITools.GetActive(t.gameObject)) this.list.Add(t);
			}
		}
		
		if (sorted)
		{
			Sort(this.list);
		}

		Vector3[] corners = this.target.worldCorners;
		// Corners 0 and 2 are opposite corners, so their midpoint is the rectangle's centre.
		Vector3 centre = transform.InverseTransformPoint(0.5f * (corners [0] + corners [2]));
		float start = 0.0f;
		// Position each child
		if (this.arrangement == Arrangement.Horizontal) {

			// E.g. three children with cellWidth 100 and centre.x 0 start at -100, giving -100, 0
			// and 100.
			start = centre.x - (list.Count - 1) * cellWidth / 2;
		} else {
			// Vertical layouts start above the centre and step downward.
			start = centre.y + (list.Count - 1) * cellHeight / 2;

		}

		for (int i2 = 0, imax = list.Count; i2 < imax; ++i2)
		{
			Transform t2 = list[i2];
			float depth = t2.localPosition.z;
			Vector3 pos = (arrangement == Arrangement.Horizontal) ?
				new Vector3(start + cellWidth * x, -cellHeight * y, depth) :
					new Vector3(cellWidth * y, start - cellHeight * x, depth);
			
			if (animateSmoothly && Application.isPlaying)
			{
				SpringPosition.Begin(t2.gameObject, pos, 15f).updateScrollView = true;
			}
			else t2.localPosition = pos;
			// Only x advances and y stays 0, so every child lands on a single line.
			++x;
		}
		
		
		// Apply constraints
		if (keepWithinPanel && mPanel != null) mPanel.ConstrainTargetToBounds(myTrans, true);
		if (onReposition != null) onReposition();
	}
}
