/*
 * Sets a widget's depth from the button state. A disabled button gives selectedSort, otherwise
 * deselectSort is used. This runs at Start and on every enable after Start.
 */
using UnityEngine;

[RequireComponent(typeof(ELNERO_UIButton))]
public class LeaderboardTab : ELNERO_MonoBehaviour
{
	ELNERO_UIButton btn;

	public UIWidget sortTarget;
	
	public int selectedSort = 18;
	public int deselectSort = 18;

	void Start()
	{
		btn = GetComponent<ELNERO_UIButton>();
		ReSort();
	}

	/// <summary>
	/// btn is still null on the first enable, before Start has run, so Start does the first sort.
	/// </summary>
	void OnEnable()
	{
		if (btn)
		{
			ReSort();
		}
	}

	public void ReSort()
	{
		if (btn != null && btn.isEnabled == false)
		{
			sortTarget.depth = selectedSort;
		}
		else
		{
			sortTarget.depth = deselectSort;
		}
	}
}
