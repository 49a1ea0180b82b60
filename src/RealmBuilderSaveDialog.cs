/*
 * Lets the player choose one of three realm-builder slots and save the current layout there. Show
 * labels each slot with the saved layout's name from the GUIRealmBuilderBar singleton, or a
 * localized name prompt for an empty one, and unlike the load dialog enables all three slot
 * buttons, so empty slots can be chosen as well. Selecting a slot highlights it and enables the
 * main save button.
 */
using UnityEngine;

public class RealmBuilderSaveDialog : HUDPrefabItem 
{
	public ELNERO_UIButton mainSaveButton;
	public ELNERO_UILabel saveNameLabel1;
	public ELNERO_UILabel saveNameLabel2;
	public ELNERO_UILabel saveNameLabel3;
	public ELNERO_UIButton saveBtn1;
	public ELNERO_UIButton saveBtn2;
	public ELNERO_UIButton saveBtn3;
	public GameObject highlight1;
	public GameObject highlight2;
	public GameObject highlight3;
	public ELNERO_UILabel textLabel;
	
	private int activeSaveSlot = -1;	//-1 == none selected, 1-3 are the save slots
	
	public override void Show()
	{
		mainSaveButton.isEnabled = false;
		
		highlight1.SetActive(false);
		highlight2.SetActive(false);
		highlight3.SetActive(false);
		
		
		textLabel.text = string.Format(Localization.Get("realmbuilder.saveDialog"), Localization.Get ("realmbuilder.save"));
		
		// Reset so a selection from an earlier showing cannot be saved to.
		activeSaveSlot = -1;

		if(Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts != null)
		{
			GameData.RealmBuilderLayout temp = null;
			if(Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts.TryGetValue(Singleton<GUIRealmBuilderBar>.Instance.GetSlotKey(1), out temp)) 
			{ saveNameLabel1.text = temp.name; } 
			else { saveNameLabel1.text = Localization.Get("realmbuilder.entername"); }

			if(Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts.TryGetValue(Singleton<GUIRealmBuilderBar>.Instance.GetSlotKey(2), out temp)) 
			{ saveNameLabel2.text = temp.name; }
			else { saveNameLabel2.text = Localization.Get("realmbuilder.entername"); }

			if(Singleton<GUIRealmBuilderBar>.Instance.SavedLayouts.TryGetValue(Singleton<GUIRealmBuilderBar>.Instance.GetSlotKey(3), out temp)) 
			{ saveNameLabel3.text = temp.name; }
			else { saveNameLabel3.text = Localization.Get("realmbuilder.entername"); }
		}
		
		saveBtn1.isEnabled = true;
		saveBtn2.isEnabled = true;
		saveBtn3.isEnabled = true;
		
		
		base.Show ();
	}
	
	
	/// <summary>
	/// No check for an existing layout: any slot, filled or empty, can be chosen.
	/// </summary>
	public void OnSaveSlot1Clicked()
	{
		highlight1.SetActive(true);
		highlight2.SetActive(false);
		highlight3.SetActive(false);
		activeSaveSlot = 1;
		mainSaveButton.isEnabled = true;
	}
	
	public void OnSaveSlot2Clicked()
	{
		highlight1.SetActive(false);
		highlight2.SetActive(true);
		highlight3.SetActive(false);
		activeSaveSlot = 2;
		mainSaveButton.isEnabled = true;
	}
	
	public void OnSaveSlot3Clicked()
	{
		highlight1.SetActive(false);
		highlight2.SetActive(false);
		highlight3.SetActive(true);
		activeSaveSlot = 3;
		mainSaveButton.isEnabled = true;
	}
	
	public void CancelClicked()
	{
		Hide();
	}
	
	/// <summary>
	/// The slot label's current text becomes the layout name, so an empty slot passes the localized
	/// prompt; with no selection the slot is -1 and the name stays empty. The dialog is not hidden
	/// here.
	/// </summary>
	public void SaveClicked()
	{	
		if(Singleton<GUIRealmBuilderBar>.Exists()) 
		{
			string name = string.Empty;
			if(activeSaveSlot == 1) { name = saveNameLabel1.text; }
			else if(activeSaveSlot == 2) { name = saveNameLabel2.text; }
			else if(activeSaveSlot == 3) { name = saveNameLabel3.text; }
			
			Singleton<GUIRealmBuilderBar>.Instance.SaveCurrentLayoutToSlot(activeSaveSlot, name);
		}
	}
}
