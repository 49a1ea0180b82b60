// NGUI stand-in: UIRect, the base of widgets and panels: anchors, alpha, corners and the init/start/update hooks.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint() { }

		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	protected GameObject mGo;
	protected Transform mTrans;
	[NonSerialized] protected bool mStarted = false;
	[NonSerialized] protected UIRect mParent;
	[NonSerialized] bool mParentFound = false;

	public GameObject cachedGameObject { get { if (mGo == null) mGo = gameObject; return mGo; } }

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public bool isAnchored
	{
		get
		{
			return (leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null);
		}
	}

	/// <summary>The nearest UIRect above this one.</summary>
	public UIRect parent
	{
		get
		{
			if (!mParentFound) {
				mParentFound = true;
				Transform p = cachedTransform.parent;
				mParent = p != null ? p.GetComponentInParent<UIRect>() : null;
			}
			return mParent;
		}
	}

	public abstract float alpha { get; set; }

	public abstract float CalculateFinalAlpha(int frameID);

	public abstract Vector3[] localCorners { get; }

	public abstract Vector3[] worldCorners { get; }

	public virtual void Invalidate(bool includeChildren) { }

	public virtual void ParentHasChanged()
	{
		mParentFound = false;
	}

	public virtual void MarkAsChanged() { }

	protected virtual void Awake()
	{
		mGo = gameObject;
		mTrans = transform;
	}

	protected virtual void OnEnable()
	{
		mParentFound = false;
		if (mStarted) OnInit();
	}

	protected virtual void OnDisable() { }

	protected void Start()
	{
		mStarted = true;
		OnInit();
		OnStart();
	}

	protected void Update()
	{
		// In this stub anchors are applied only from OnInit and SetAnchor, unlike NGUI, whose
		// default anchor update also re-applies them in Update every frame.
		OnUpdate();
	}

	protected virtual void OnInit() { }

	protected virtual void OnStart() { }

	protected virtual void OnUpdate() { }

	/// <summary>Places this rectangle by its anchors (widgets move and resize to their anchor targets).</summary>
	public void UpdateAnchors()
	{
		if (isAnchored) OnAnchor();
	}

	protected abstract void OnAnchor();

	public void SetAnchor(Transform t)
	{
		leftAnchor.target = t;
		rightAnchor.target = t;
		topAnchor.target = t;
		bottomAnchor.target = t;
		leftAnchor.Set(0f, 0f);
		rightAnchor.Set(1f, 0f);
		bottomAnchor.Set(0f, 0f);
		topAnchor.Set(1f, 0f);
		UpdateAnchors();
	}
}
