/*
 * Maps named replay HUD panels to indices of HUD items created by the base manager and applies
 * show, hide, enable or disable requests to them. Transition scans every configured entry, so a
 * panel listed more than once is acted on once per entry.
 */
using System.Collections.Generic;
using UnityEngine;
public class ReplayViewHUDManager : HUDPrefabManager
{
	public enum PanelActions
	{
		None,
		Show,
		Hide,
		Enable,
		Disable
	};
	
	public enum Panels
	{
		None =0,
		DefenderRealmInfo,
		AttackerRealmInfo,
		Title,
		ReturnHomeButton
	};
	
	[System.Serializable]
	public class PanelObject
	{
		public Panels ID;
		public int HUDPrefabIndex;
		
		public PanelObject(Panels panelID, int prefabIndex)
		{
			ID = panelID;
			HUDPrefabIndex = prefabIndex;
		}
	}
	public List<PanelObject> panelSetup = new List<PanelObject>();

	protected override void Awake()
	{
		base.Awake();
	}
	
	private void OnEnable()
	{
	}
	
	private void OnDisable()
	{
		
	}
	public virtual void Transition(Panels requestedPanel, PanelActions action)
	{
		
		for(int i = 0, n = panelSetup.Count; i < n; ++i)
		{
			PanelObject currentObject = panelSetup[i];
			// A negative index marks an entry with no item; any other index is used directly on
			// createdObjects.
			if((currentObject.ID == requestedPanel) && currentObject.HUDPrefabIndex >= 0)
			{
				HUDPrefabItem hudItem = createdObjects[currentObject.HUDPrefabIndex];
				if(hudItem != null)
				{
					switch (action) {
						// Show activates the object before calling Show, while Hide only calls
						// Hide and leaves the object active.
						case PanelActions.Enable:
						hudItem.gameObject.SetActive(true);
					break;
					case PanelActions.Show:
						hudItem.gameObject.SetActive(true);
						hudItem.Show();
					break;
					case PanelActions.Hide:
						hudItem.Hide ();
					break;
					case PanelActions.Disable:
						hudItem.gameObject.SetActive(false);
					break;
					case PanelActions.None:
					break;		
					default:
					break;
						
					}
				}
			}
		}
	}
}
