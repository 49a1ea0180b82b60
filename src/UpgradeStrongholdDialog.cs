using UnityEngine;
using GameData;
using GarleVel.Realm;

/// <summary>
///  Displays stronghold level up information.
/// </summary>
public class UpgradeStrongholdDialog : UpgradeDialog 
{
	public ELNERO_UILabel upgradeDescription;
	public UISprite portrait;

	private string descriptionText = string.Empty;
	private string descriptionTextStripped = string.Empty;

	public override void Show()
	{ 
		// The sorter must be set before Show(mBuilding), because SetDescription passes it to
		// PopulateStrongholdUnlockables.
		unlockedBuildingSorter = SortByDescriptionText;
		
		// get building info for player's race
		Realm activeRealm = PlayerDataManager.Instance.GetActiveRealm();
		// This always targets the realm's first stronghold and ignores any current selection.
		mBuilding = activeRealm.BuildingManager.FindFirstBuildingByTag("stronghold");

		// get description text for this type of stronghold
		string upgradeDescKey = string.Format("localinbox.stronghold_upgrade.{0}.format", mBuilding.level);
		if ( Localization.Exists(upgradeDescKey) )
		{
			string descFormat = Localization.Get(upgradeDescKey);

			// format description text, colorize and insert extra formatting args
			descriptionText = string.Format(descFormat,
           		Singleton<LabelTextStyles>.Instance.GetColorStyle("color.heading.yellow").GetNGUIColorMarkup(),
                "[-]");
			
			// store stripped version of string for icon sorting
			descriptionTextStripped = NGUIText.StripSymbols(descriptionText);


		}else{
			Debug.LogWarning("Localization key not found: " + upgradeDescKey );
		}
		
		Show(mBuilding);
		
		// update view
		if ( upgradeDescription != null  )
		{
			upgradeDescription.text = descriptionText;
		}
		
		if ( portrait != null )
		{
			portrait.spriteName = GetPortraitName(activeRealm.faction);
		}
	}
	
	// sets no title
	protected override void SetTitle()
	{
		
	}
	
	// determine which portrait to use
	private static string GetPortraitName( GameData.Faction faction )
	{
		switch ( faction )
		{
			case GameData.Faction.DWARVES: return "icon_char_dwarf_recruiter";
			case GameData.Faction.HUMANS:  return "icon_char_human_recruiter";
			case GameData.Faction.TEGU:    return "icon_char_tegu_recruiter";
		}

		return string.Empty;
	}

	// general sorter for this class that matches icon order preferences to order listed within description
	// text assigned above
	private int SortByDescriptionText(BuildingTemplate a, BuildingTemplate b)
	{
		string aItemNameString  = a.ItemName;
		string bItemNameString  = b.ItemName;

		int aStringSearchIndex = descriptionTextStripped.IndexOf(aItemNameString,System.StringComparison.OrdinalIgnoreCase);
		int bStringSearchIndex = descriptionTextStripped.IndexOf(bItemNameString,System.StringComparison.OrdinalIgnoreCase);

		// if unit isn't listed within description text, then sort by it's default shop order param
		aStringSearchIndex = aStringSearchIndex != -1 ? 
			int.MinValue + aStringSearchIndex :
			a.shopOrder;
			
		bStringSearchIndex = bStringSearchIndex != -1 ? 
			int.MinValue + bStringSearchIndex :
			b.shopOrder;
	
		return aStringSearchIndex.CompareTo(bStringSearchIndex);		
	}
}
