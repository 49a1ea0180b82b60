// NGUI stand-in: UIPopupList, a drop-down choice; a click opens or closes it, choosing a value closes it and runs onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
	/// <summary>The popup list whose onChange delegates are running.</summary>
	public static UIPopupList current;

	public bool isLocalized = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mSelectedItem;

	bool mOpen = false;

	public bool isOpen { get { return mOpen; } }

	/// <summary>The chosen item; setting it closes the list and runs onChange when it changed.</summary>
	public string value
	{
		get { return mSelectedItem; }
		set
		{
			mOpen = false;
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			if (mSelectedItem == null) return;
			if (current == null) {
				current = this;
				try {
					EventDelegate.Execute(onChange);
				} finally {
					current = null;
				}
			}
		}
	}

	void OnClick()
	{
		if (enabled) mOpen = !mOpen;
	}

	void OnDisable() { mOpen = false; }
}
