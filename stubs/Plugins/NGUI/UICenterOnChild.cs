// NGUI stand-in: UICenterOnChild springs the scroll view so a child sits at the panel's centre (the nearest one after a drag).
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;

	GameObject mCenteredObject;
	UIScrollView mScrollView;

	public GameObject centeredObject { get { return mCenteredObject; } }

	void Start() { Recenter(); }

	void OnDragFinished()
	{
		if (enabled) Recenter();
	}

	UIScrollView FindScrollView()
	{
		if (mScrollView == null) {
			mScrollView = NGUITools.FindInParents<UIScrollView>(transform);
			if (mScrollView != null) mScrollView.onDragFinished = OnDragFinished;
		}
		return mScrollView;
	}

	/// <summary>Centres on the active child closest to the panel's centre.</summary>
	public void Recenter()
	{
		UIScrollView sv = FindScrollView();
		if (sv == null || sv.panel == null) return;
		Vector3[] corners = sv.panel.worldCorners;
		Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;
		float min = float.MaxValue;
		Transform closest = null;
		Transform trans = transform;
		for (int i = 0, imax = trans.childCount; i < imax; ++i) {
			Transform t = trans.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			// Distance is taken from the exact centre; NGUI first shifts that point by the scroll
			// view's remaining momentum, so a flick favours the child it is moving toward.
			float sqrDist = Vector3.SqrMagnitude(t.position - panelCenter);
			if (sqrDist < min) {
				min = sqrDist;
				closest = t;
			}
		}
		CenterOn(closest, panelCenter);
	}

	void CenterOn(Transform target, Vector3 panelCenter)
	{
		UIScrollView sv = mScrollView;
		if (target != null && sv != null && sv.panel != null) {
			Transform panelTrans = sv.panel.cachedTransform;
			mCenteredObject = target.gameObject;
			Vector3 cp = panelTrans.InverseTransformPoint(target.position);
			Vector3 cc = panelTrans.InverseTransformPoint(panelCenter);
			Vector3 localOffset = cp - cc;
			if (!sv.canMoveHorizontally) localOffset.x = 0f;
			if (!sv.canMoveVertically) localOffset.y = 0f;
			localOffset.z = 0f;
			sv.currentMomentum = Vector3.zero;
			SpringPanel.Begin(sv.panel.cachedGameObject, panelTrans.localPosition - localOffset, springStrength).onFinished = onFinished;
		} else {
			mCenteredObject = null;
		}
	}

	/// <summary>Springs the scroll view so the target ends at the panel's centre.</summary>
	public void CenterOn(Transform target)
	{
		UIScrollView sv = FindScrollView();
		if (sv != null && sv.panel != null) {
			Vector3[] corners = sv.panel.worldCorners;
			Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;
			CenterOn(target, panelCenter);
		}
	}
}
