/*
 * Lets the player pick one of three saved realm-builder layouts and load it. Show reads the
 * layouts dictionary held by the GUIRealmBuilderBar singleton, labels each slot with its saved
 * name and enables only slots that hold one. A slot click highlights that slot, records it in
 * activeSaveSlot and enables the main load button, which hands the slot number to the bar.
 */
using UnityEngine;

public class RealmBuilderLoadDialog : HUDPrefabItem 
{
	public ELNERO_UIButton mainLoadButton;
	public ELNERO_UILabel loadNameLabel1;
	public ELNERO_UILabel loadNameLabel2;
	public ELNERO_UILabel loadNameLabel3;
	public ELNERO_UIButton loadBtn1;
	public ELNERO_UIButton loadBtn2;
	public ELNERO_UIButton loadBtn3;
	public GameObject highlight1;
	public GameObject highlight2;
	public GameObject highlight3;
	public ELNERO_UILabel textLabel;
	
	private int activeSaveSlot = -1;	//-1 == none selected, 1-3 are the save slots
	
	public override void Show()
	{
		// Show clears any earlier selection, so the load button stays disabled until a filled slot
		// is clicked.
		mainLoadButton.isEnabled = false;
		
		highlight1.SetActive(false);
		highlight2.SetActive(false);
		highlight3.SetActive(false);
		
		
		textLabel.text = string.Format(Localization.Get("realmbuilder.loadDialog"), Localization.Get ("realmbuilder.load"));
		
		activeSaveSlot = -1;
		
		//load layout data
		if(Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts != null)
		{
			GameData.RealmBuilderLayout temp = null;
			// Slots are looked up by GetSlotKey(n) for n from 1 to 3; an empty slot shows the
			// localized name prompt and its button is disabled. If the bar or its dictionary is
			// absent, labels and buttons keep their earlier state.
			if(Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts.TryGetValue(Singleton<GUIRealmBuilderBar>.Instance.GetSlotKey(1), out temp)) 
			{ 
				loadNameLabel1.text = temp.name;
				loadBtn1.isEnabled = true;
			} 
			else
			{
				loadNameLabel1.text = Localization.Get("realmbuilder.entername");
				loadBtn1.isEnabled = false;
			}
			
			if(Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts.TryGetValue(Singleton<GUIRealmBuilderBar>.Instance.GetSlotKey(2), out temp)) 
			{ 
				loadNameLabel2.text = temp.name;
				loadBtn2.isEnabled = true;
			}
			else
			{
				loadNameLabel2.text = Localization.Get("realmbuilder.entername");
				loadBtn2.isEnabled = false;
			}
			
			if(Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts.TryGetValue(Singleton<GUIRealmBuilderBar>.Instance.GetSlotKey(3), out temp)) 
			{ 
				loadNameLabel3.text = temp.name;
				loadBtn3.isEnabled = true;
			}
			else
			{
				loadNameLabel3.text = Localization.Get("realmbuilder.entername");
				loadBtn3.isEnabled = false;
			}
		}
		
		base.Show ();
	}
	
	
	/// <summary>
	/// Re-checks that slot 1 still holds a layout and ignores the click if not; the check is
	/// skipped, and the slot selected, when the bar or its dictionary is absent. Slots 2 and 3
	/// follow the same pattern.
	/// </summary>
	public void OnSaveSlot1Clicked()
	{
		if(Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts != null)
		{
			GameData.RealmBuilderLayout temp = null;
			if(!Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts.TryGetValue(Singleton<GUIRealmBuilderBar>.Instance.GetSlotKey(1), out temp)) 
			{ return; }
		}
		
		highlight1.SetActive(true);
		highlight2.SetActive(false);
		highlight3.SetActive(false);
		activeSaveSlot = 1;
		mainLoadButton.isEnabled = true;
	}
	
	public void OnSaveSlot2Clicked()
	{
		if(Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts != null)
		{
			GameData.RealmBuilderLayout temp = null;
			if(!Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts.TryGetValue(Singleton<GUIRealmBuilderBar>.Instance.GetSlotKey(2), out temp)) 
			{ return; }
		}
		
		highlight1.SetActive(false);
		highlight2.SetActive(true);
		highlight3.SetActive(false);
		activeSaveSlot = 2;
		mainLoadButton.isEnabled = true;
	}
	
	public void OnSaveSlot3Clicked()
	{
		if(Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts != null)
		{
			GameData.RealmBuilderLayout temp = null;
			if(!Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts.TryGetValue(Singleton<GUIRealmBuilderBar>.Instance.GetSlotKey(3), out temp)) 
			{ return; }
		}
		
		highlight1.SetActive(false);
		highlight2.SetActive(false);
		highlight3.SetActive(true);
		activeSaveSlot = 3;
		mainLoadButton.isEnabled = true;
	}
	
	public void CancelClicked()
	{
		Hide();
	}
	
	/// <summary>
	/// Passes the selected slot, or -1 if none; the dialog is not hidden here.
	/// </summary>
	public void LoadClicked()
	{	
		if(Singleton<GUIRealmBuilderBar>.Exists()) 
		{
			Singleton<GUIRealmBuilderBar>.Instance.LoadLayoutFromSlot(activeSaveSlot);
		}
	}
}
