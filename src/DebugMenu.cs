/*
 * Holds the scene references for a debug menu with menu, console, tweakables and story views. No
 * behavior is defined here.
 */
using UnityEngine;

public class DebugMenu : HUDPrefabItem
{
	private enum DebugView
	{
		Menu = 0,
		Console = 1,
		Tweakables = 2,
		FacebookStories = 3,
		/// <summary>
		/// DebugViewMax counts the views rather than naming one.
		/// </summary>
		DebugViewMax = 4
	}

	public UIPopupList realmList;

	public ELNERO_UILabel selectedRealm;

	public GameObject guiMenu;

	public GameObject performanceLogContainer;

	public GameObject tweakblesMenu;

	public GameObject facebookStoriesMenu;

	public UILabel performanceLog;

	public UIGrid tweakblesGrid;

	public GameObject facebookButtonprototype;

	public UIGrid facebookStoryGrid;
}
