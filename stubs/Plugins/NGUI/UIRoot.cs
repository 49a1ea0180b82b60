// NGUI stand-in: UIRoot, the top of a UI tree; it scales the tree so that the screen is activeHeight UI units tall.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles,
	}

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	/// <summary>Height of the screen in UI units.</summary>
	public int activeHeight
	{
		get
		{
			if (scalingStyle == Scaling.Flexible) {
				int h = Screen.height;
				if (h < minimumHeight) return minimumHeight;
				if (h > maximumHeight) return maximumHeight;
				return h;
			}
			return manualHeight;
		}
	}

	/// <summary>UI units per screen pixel for a screen of the given height.</summary>
	public float GetPixelSizeAdjustment(int height)
	{
		height = Mathf.Max(2, height);
		return activeHeight / (float)height;
	}

	void Start() { UpdateScale(); }

	void Update() { UpdateScale(); }

	void UpdateScale()
	{
		int h = activeHeight;
		if (h <= 0) return;
		float size = 2f / h;
		Transform t = transform;
		Vector3 ls = t.localScale;
		if (!(Mathf.Abs(ls.x - size) <= float.Epsilon) || !(Mathf.Abs(ls.y - size) <= float.Epsilon) || !(Mathf.Abs(ls.z - size) <= float.Epsilon)) {
			t.localScale = new Vector3(size, size, size);
		}
	}
}
