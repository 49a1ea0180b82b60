/*
 * Edits one warband: its name through an NGUI input added at runtime onto a label, its crest
 * through a centered carousel of sprites, and its strength as stars. PreloadCards fills crestMap
 * from the faction's crest names. SetWarband then binds the input and centers on the warband's
 * crest. When centering finishes, IconChanged writes the centered crest back to the warband. Name
 * and crest changes are pushed to the BuildingSelectedDialog and the building's selection popup.
 * PreloadCards should run before SetWarband, since crests are found only through crestMap.
 */
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Realm;
using GarleVel.Utils;
using Text = GarleVel.Utils.Text;


/// <summary>
/// A container of warband config elements: name input, crest grid, stat panel.
/// </summary>
public class WarbandConfigContainer : ELNERO_MonoBehaviour
{
	/// <summary>
	/// Box to input the warband name into.
	/// </summary>
	public ELNERO_UILabel itemNameLabel;
	/// <summary>
	/// Created in SetWarband and null until then, which is why the name handlers check it.
	/// </summary>
	UIInput itemNameInput;

	/// <summary>
	/// Container for the crest cards.
	/// </summary>
	public UIGrid crestsGrid;
	
	/// <summary>
	/// Prototype/model to clone for each crest.
	/// </summary>
	public GameObject crestPrototype;
	
	/// <summary>
	/// Title of the crest carousel.
	/// </summary>
	public ELNERO_UILabel crestSelectTitle;
	
	/// <summary>
	/// "Tap to Name" label.
	/// </summary>
	public ELNERO_UILabel tapToNameLabel;

	/// <summary>
	/// The caret color on warband name input when selected.
	/// </summary>
	public Color editTextCaretColor;

	/// <summary>
	/// The selection color on warband name input when selected.
	/// </summary>
	public Color editTextSelectionColor;

	/// <summary>
	/// The maximum number of characters to allow in warband name box.
	/// </summary>
	public int editTextCharacterLimit;
	
	/// <summary>
	/// List of GameObjects with stars that denote a strength level.
	/// </summary>
	public List<GameObject> levelStars = new List<GameObject>(); 


	/// <summary>
	/// A reference to the already initialized BuildingSelectedDialog.
	/// </summary>
	BuildingSelectedDialog cachedBuildingSelectedDialog;
	
	[HideInInspector]
	public GameData.BuildingInstance building;
	GameData.WarbandInstance activeWarband;	
	UICenterOnChild centerer;
	/// <summary>
	/// Maps a crest sprite name to its object in the grid. IconChanged also searches it in reverse.
	/// </summary>
	Dictionary<string, GameObject> crestMap = new Dictionary<string, GameObject>();

	
	public void PreloadCards()
	{
		if (crestsGrid != null && crestPrototype != null)
		{
			UISprite proto = crestPrototype.GetComponent<UISprite>();
			
			if (proto != null)
			{
				GameData.Faction faction = PlayerDataManager.Instance.GetActiveRealm().faction;
				
				ELNERO_List<string> crests = GameData.CrestFactionMappings.GetCrestsForFaction(faction);
				
				// An empty crest list returns before clearing, so the earlier map is kept.
				if (crests.Count < 1)
					return;
				crestMap.Clear();
			
				// The prototype itself becomes the first crest, so 4 crest names give the
				// prototype plus 3 clones.
				proto.spriteName = crests[0];
				crestMap.Add(crests[0], proto.gameObject);
				
				for (int i = 1; i < crests.Count; ++i)
				{
					string crestName = crests[i];
				
					GameObject go = Instantiate(crestPrototype) as GameObject;
					UISprite crestSprite = go.GetComponent<UISprite>();
					
					go.transform.parent = crestsGrid.transform;
					go.transform.LocalPRSReset();
					
					crestSprite.spriteName = crestName;
					
					// Dictionary.Add throws on a repeated key, so a faction's crest names must be
					// distinct.
					crestMap.Add(crestName, go);
				}
			}
		}
	}
	
	
	protected override void Awake()
	{
		base.Awake();
		
		if (this.crestsGrid != null)
		{
			this.crestsGrid.repositionNow = true;
			
			this.centerer = crestsGrid.GetComponent<UICenterOnChild>();
			
			if (this.centerer != null)
			{
				// IconChanged runs whenever the centering spring settles, so swiping to a crest
				// selects it.
				centerer.onFinished = new SpringPanel.OnFinished(this.IconChanged);
			}
			
			// Runs once, after the first layout, when crest positions are known: it centers on the
			// warband's crest and then removes itself.
			crestsGrid.onReposition = () => {
				string iconName = null;
				if (activeWarband != null)
				{
					iconName = activeWarband.icon;
				}
				
				if (! string.IsNullOrEmpty(iconName) && crestMap.ContainsKey(iconName) && centerer != null)
				{
					centerer.CenterOn(crestMap[iconName].transform);
				}

				crestsGrid.onReposition = null;
			};
		}
		
		// The true argument includes inactive children in the search.
		cachedBuildingSelectedDialog = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<BuildingSelectedDialog>(true);  //this object is disabled
	}
	
	public void UpdateLevel ()
	{
		Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		
		// For example, a strength of 2.6 rounds to 3 and lights stars 0 to 2, since star i is
		// shown when i + 1 <= num.
		int num = Mathf.RoundToInt(realm.UnitManager.GetUnitStrengthForBuilding(building.id));
		
		for (int i = 0, iLen = levelStars.Count; i < iLen; ++i)
		{
			if (levelStars[i] != null)
			{
				levelStars[i].SetActive(i + 1 <= num);
			}
		}
	}
	
	char ValidateWarbandName (string currentName, int currentIndex, char addedCharacter)
	{
		if (addedCharacter == '\n')
			return '\0'; // allow the return key to be pressed to commit changes
		return addedCharacter;   
	}
	
	public void WarbandNameChanged ()
	{
		if (activeWarband != null && itemNameInput != null)
		{
			// On change, the trimmed name is stored but the input text keeps its spaces.
			// WarbandNameSubmitted writes the trimmed text back.
			activeWarband.name = itemNameInput.value.Trim();

			tapToNameLabel.gameObject.SetActive(string.IsNullOrEmpty(activeWarband.name));
		}
		
		cachedBuildingSelectedDialog.RefreshWarbandCrest();
		
		UpdatePopupCrest();
	}
	
	public void WarbandNameSubmitted ()
	{
		if (activeWarband != null && itemNameInput != null)
		{
			string newName = itemNameInput.value.Trim();
			
			activeWarband.name = newName;
			itemNameInput.value = newName;
			
			tapToNameLabel.gameObject.SetActive(string.IsNullOrEmpty(activeWarband.name));
		}
		
		cachedBuildingSelectedDialog.RefreshWarbandCrest();
		
		UpdatePopupCrest();
	}
	
	public void SetWarband (GameData.WarbandInstance warband)
	{
		this.activeWarband = warband;
		
		crestsGrid.gameObject.SetActive(true);
		
		crestSelectTitle.gameObject.SetActive(true);
		
		if (this.itemNameLabel != null)
		{
			// AddMissingComponent reuses an existing UIInput on later calls. EventDelegate.Set
			// replaces the handlers, so repeated SetWarband calls do not stack them.
			itemNameInput = NGUITools.AddMissingComponent<UIInput>(itemNameLabel.gameObject);
			
			if (itemNameInput != null)
			{
				itemNameInput.activeTextColor = itemNameLabel.color;
				itemNameInput.caretColor = editTextCaretColor;
				itemNameInput.selectionColor = editTextSelectionColor;
				itemNameInput.characterLimit = editTextCharacterLimit;
				itemNameInput.label = itemNameLabel;
				
				itemNameInput.value = warband.name;
				
				itemNameInput.onValidate = this.ValidateWarbandName;
				
				EventDelegate.Set(itemNameInput.onChange, this.WarbandNameChanged);
				EventDelegate.Set(itemNameInput.onSubmit, this.WarbandNameSubmitted);
			}
		}
		
		tapToNameLabel.gameObject.SetActive(string.IsNullOrEmpty(warband.name));
		
		//select the correct crest
		string crestToCenterOn = null;
		
		// A missing or unknown icon falls back to the first key enumerated from crestMap, which is
		// saved onto the warband. It becomes null if the map is empty.
		if(activeWarband.icon != null && crestMap.ContainsKey(activeWarband.icon))
		{
			crestToCenterOn = activeWarband.icon;
		}
		else
		{
			foreach(string key in crestMap.Keys)
			{
				crestToCenterOn = key;
				break;
			}
			
			activeWarband.icon = crestToCenterOn;
		}
		
		if (! string.IsNullOrEmpty(crestToCenterOn) && centerer != null)
		{
			centerer.CenterOn(crestMap[crestToCenterOn].transform);
		}
		
		UpdateLevel();
	}

	public void IconChanged ()
	{
		// find the active icon and set the warband to show it
		if (centerer != null)
	    {
	        GameObject selected = centerer.centeredObject;
	
	        // The map is keyed by name, so finding the name for the centered object needs a scan
	        // over its pairs.
	        if (crestMap.ContainsValue(selected))
	        {
	            foreach (var pair in crestMap)
	            {
	                if (pair.Value == selected)
	                {
	                    if (activeWarband != null)
	                    {
	                        activeWarband.icon = pair.Key;
							
							UpdatePopupCrest();
							
							cachedBuildingSelectedDialog.RefreshWarbandCrest();
							
							if (QualityManager.ShouldShowRealmUnits())
							{
								// The realm's unit icon is changed only when the quality settings
								// show realm units.
								Singleton<RealmUnitManager>.Instance.ChangeIcon(building.id, pair.Key);
							}
	                    }
	                    
	                    break;
	                }
	            }
	        }
	    }
	}
	
	/// <summary>
	/// Schedules a one-shot scroll view reset for after the grid's next layout.
	/// </summary>
	void ResetGrid(UIGrid grid)
	{
		grid.onReposition = () => {
                grid.gameObject.GetComponentInParents<UIScrollView>().ResetPosition();
                grid.onReposition = null;
		};
        grid.repositionNow = true;
	}
	
	void UpdatePopupCrest()
	{
		HUDPopup popup = Singleton<BuildingPopupManager>.Instance.GetPopup<HUDSelectionPopup>(building.buildingTile);
		
		if (popup != null)
		{
			HUDSelectionPopup cast = (HUDSelectionPopup)popup;
			
			// Falls back to the building template's name when the warband has no name. This needs
			// activeWarband, so SetWarband must have run first.
			cast.SetName(!string.IsNullOrEmpty(activeWarband.name) ? activeWarband.name : building.template.name);
			
			cast.SetCrest(activeWarband.icon);
		}
	}
}
