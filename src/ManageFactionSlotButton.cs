/*
 * One slot button in the faction dialog, which shows a realm, an open slot or a locked slot and
 * tracks its selection highlight. SetRealm, SetAvailable and SetLocked set Status, and
 * ManageFactionDialog.SelectRealm reads it to decide what to do. Awake records the button's colors
 * so that Selected can swap the resting color between them.
 */
using UnityEngine;

using GarleVel.Realm;

public class ManageFactionSlotButton : ELNERO_MonoBehaviour
{
	public int slotNumber;
	
	public ELNERO_UILabel slotLabel;
	public ELNERO_UILabel factionLabel;
	public ELNERO_UILabel levelLabel;
	public GameObject selectionHighlight;
	
	private Color selectedColor;
	private Color defaultColor;
	
	public GameObject levelBadge;
	public ELNERO_UILabel availableSubtext;
	public NewItemDetector newItemDetector;

	public GameObject BGIcon;
	
	private Realm realm;
	private bool selected;
	
	public enum SlotStatus
	{
		REALM,
		AVAILABLE,
		LOCKED,
	}
	
	/// <summary>
	/// Starts as AVAILABLE until one of the setters runs.
	/// </summary>
	private SlotStatus status = SlotStatus.AVAILABLE;
	public SlotStatus Status { get {return status;}}
	
	public Realm Realm
	{ 
		get{ return realm;}
		set{this.SetRealm(value);}
	}
	
	/// <summary>
	/// Toggles the highlight and sets the button's resting color to the color captured in Awake,
	/// then forces a color update. Without an ELNERO_UIButton, only the highlight changes.
	/// </summary>
	public bool Selected
	{
		get{ return selected;}
		set{ 
			selectionHighlight.SetActive(value);
			selected = value;
			
			ELNERO_UIButton button = this.GetComponent<ELNERO_UIButton>();
			if(button != null)
			{
				if(selected){
					button.defaultColor = this.selectedColor;
				}else{
					button.defaultColor = this.defaultColor;
				}
				button.UpdateColor(button.isEnabled, true);
			}
		}
	}
	
	/// <summary>
	/// Takes the button's pressed color as the selected color and keeps its default color. The
	/// new-item marker is hidden until SetRealm turns it on.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		ELNERO_UIButton button = this.GetComponent<ELNERO_UIButton>();
		if(button != null)
		{
			selectedColor = button.pressed;
			defaultColor = button.defaultColor;
		}
		
		this.newItemDetector.gameObject.SetActive(false);
	}

	public void SetRealm(Realm realm)
	{
		this.realm = realm;
		status = SlotStatus.REALM;
		factionLabel.text = Localization.Get("faction." + realm.faction);
		// The label uses the realm's own slot value rather than slotNumber.
		slotLabel.text = string.Format("{0} {1}", Localization.Get("manageFactionDialog.slot"), realm.data.slot);
		this.levelLabel.text = Realm.data.level.ToString();
		levelBadge.SetActive(true);

		// The battlegrounds icon is shown only on the player's current battlegrounds realm.
		if(realm.data.id.Equals(PlayerDataManager.Instance.GetAccount().bgRealmId))
		{
			if(this.BGIcon!=null)
			{
				this.BGIcon.SetActive(true);
			}
		}
		else
		{
			if(this.BGIcon!=null)
			{
				this.BGIcon.SetActive(false);
			}
		}
		this.availableSubtext.gameObject.SetActive(false);
		
		// The new-item marker is turned on only for realms other than the active one and is told
		// which realm to watch.
		if(realm.id != PlayerDataManager.Instance.GetActiveRealm().id)
		{
			newItemDetector.realmId = realm.id;
			newItemDetector.gameObject.SetActive(true);
		}
	}
	
	public void SetAvailable()
	{
		status = SlotStatus.AVAILABLE;
		factionLabel.text = Localization.Get("manageFactionDialog.available");
		slotLabel.text = string.Format("{0} {1}", Localization.Get("manageFactionDialog.slot"), slotNumber);
		this.availableSubtext.text = Localization.Get("manageFactionDialog.newRealm");
		levelBadge.SetActive(false);

		if(this.BGIcon!=null)
		{
			this.BGIcon.SetActive(false);
		}
		this.availableSubtext.gameObject.SetActive(true);
	}
	
	public void SetLocked()
	{
		this.status = SlotStatus.LOCKED;
		this.factionLabel.text = Localization.Get("manageFactionDialog.locked");
		this.slotLabel.text = string.Format("{0} {1}", Localization.Get("manageFactionDialog.slot"), this.slotNumber);
		this.availableSubtext.text = Localization.Get("manageFactionDialog.lockedsubtext");
		// Disables the button so a locked slot cannot be clicked; neither SetRealm nor
		// SetAvailable enables it again.
		this.GetComponent<UIButton>().isEnabled = false;
		levelBadge.SetActive(false);
		
		if(this.BGIcon!=null)
		{
			this.BGIcon.SetActive(false);
		}
		this.availableSubtext.gameObject.SetActive(true);
	}
}
