/*
 * Shows one realm resource's stored amount and storage capacity on a slider and two labels,
 * refreshing every frame. Setup picks a realm, falling back to the player's active realm, and when
 * startFull is set it snaps the bar straight to the current values. Update keeps calling Setup
 * until isSetup holds. After that it swaps the icon whenever resource changes and hands off to
 * UpdateNormalResource, or to UpdateCrystals for crystals. Both update paths compare against
 * lastAmount and lastCapacity, so they only redraw on a change. With fillGradually set, they step
 * lastAmount toward targetAmount over several frames.
 */
using UnityEngine;

public class GUIUpdateResourceBar : MonoBehaviour
{
	[System.Serializable]
	public class ResourceIconInfo
	{
		public GameData.ResourceCurrency resource;
		public string spriteName;
		public Vector3 position;
		
		/// <summary>
		/// The icon offset defaults to the local origin when no coordinates are given.
		/// </summary>
		public ResourceIconInfo(GameData.ResourceCurrency res, string name, float x = 0.0f, float y = 0.0f, float z = 0.0f)
		{
			resource = res;
			spriteName = name;
			position = new Vector3(x,y,z);
		}
	}
	
	public GameData.ResourceCurrency resource;
	public bool startFull = true;
	public bool fillGradually = false;
	
	public UISlider progressBar;
	public ELNERO_UILabel amountLabel;
	public ELNERO_UILabel capacityLabel;
	public UISprite resourceIcon;
	
	public ResourceIconInfo[] resourceIcons;
	/// <summary>
	/// Until the first swap this holds the enum's default value, so a bar whose resource already
	/// equals that default skips the icon swap on its first frame.
	/// </summary>
	private GameData.ResourceCurrency lastResource;

	/// <summary>
	/// Update subtracts this from the account balance, so the crystal label shows that many fewer
	/// crystals than the account holds. It is static, so every bar instance shares it.
	/// </summary>
	public static int FakeCrystalOffset = 0;
	
	/// <summary>
	/// A value of -1 means the value has not been read yet, and isSetup relies on that.
	/// </summary>
	int 	lastAmount = -1,
			targetAmount = -1,
			lastCapacity = -1;
	
	GarleVel.Realm.Realm realm = null;
	
	public GarleVel.Realm.Realm Realm
	{
		get { return realm; }
		// Assigning a realm runs Setup at once, so with startFull the bar shows the new realm's
		// values without waiting a frame.
		set
		{
			realm = value;
			Setup();
		}
	}
	
	bool isSetup
	{
		get
		{
			// With startFull off, only a realm is needed and lastAmount stays -1. The first update
			// then starts counting from -1, so with fillGradually set the bar climbs up from zero.
			return realm != null && ( !startFull || (lastAmount > -1 && lastCapacity > -1));
		}
	}
	
	void Setup()
	{
		// This only deactivates the object; the rest of Setup still runs.
		if (resource == GameData.ResourceCurrency.CRYSTAL && Singleton<FUXManager>.Exists())
		{
			//Hide in FUX
			this.gameObject.SetActive(false);
		}
		
		if (realm == null)
		{
			realm = PlayerDataManager.Instance.GetActiveRealm();
		}
		if (realm != null && startFull)
		{
			int capacity = realm.data.GetStorageCapacity(resource);
			if (capacityLabel != null)
			{
				capacityLabel.text = GarleVel.Utils.Text.FormatInteger(capacity);
			}
			
			int amount = realm.data.GetStoredQuantity(resource);
			// For example, 250 stored out of 1000 capacity gives a slider value of 0.25.
			float percentage = (float)amount / (float) capacity;
			
			if (progressBar != null)
			{
				progressBar.value = percentage;
			}
			if (amountLabel != null)
			{
				amountLabel.text = GarleVel.Utils.Text.FormatInteger(amount);
			}
			
			lastAmount = amount;
			lastCapacity = capacity;
		}
	}
	
	void Update()
	{
		if (!isSetup)
		{
			Setup();
			return ;
		}
		
		// Only the first entry that matches is applied. If none match, the icon keeps its old
		// sprite, but lastResource is still updated, so the search is not repeated.
		if (resource != lastResource && resourceIcon != null)
		{
			for(int i = 0, end = resourceIcons.Length; i < end; i++) 
			{
				ResourceIconInfo info = resourceIcons[i];
				if (info.resource == resource)
				{			
					resourceIcon.spriteName = info.spriteName;
					// The icon takes the atlas sprite's own size; if the sprite is not in the
					// atlas, the previous dimensions stay.
					UISpriteData spriteData = resourceIcon.atlas.GetSprite(info.spriteName);
					if(spriteData != null)
					{
						resourceIcon.width = spriteData.width;
						resourceIcon.height = spriteData.height;
					}

					resourceIcon.transform.localPosition = info.position;
					break;
				}
			}
				
			lastResource = resource;
		}
		
		if (resource == GameData.ResourceCurrency.CRYSTAL)
		{
			UpdateCrystals();
		}
		else
		{
			UpdateNormalResource();
		}
	}
	
	void UpdateNormalResource()
	{
		int capacity = realm.data.GetStorageCapacity(resource);
		
		bool updateProgressBar = false;
		// A capacity change forces the bar to redraw even when the stored amount is unchanged,
		// because the percentage depends on both values.
		if (capacity != lastCapacity && capacityLabel != null)
		{
			capacityLabel.text = GarleVel.Utils.Text.FormatInteger(capacity);
			lastCapacity = capacity;
			
			updateProgressBar = true;
		}
		
		targetAmount = realm.data.GetStoredQuantity(resource);
		if (targetAmount != lastAmount || updateProgressBar)
		{	
			int increment = targetAmount - lastAmount;
			if (fillGradually)
			{
				// Example: lastAmount 100, target 200, percentage 0.1 and minimum 5 give max(5,
				// 10) = 10, so the bar moves to 110. When the amount drops, the scaled step is
				// negative, the minimum wins, and the clamp below snaps straight down to the
				// target.
				int tweakableCutoff = (int)((targetAmount - lastAmount) * Singleton<Tweakables>.Instance.Gameplay.resourceBarPercentage);
				tweakableCutoff = Mathf.Max(Singleton<Tweakables>.Instance.Gameplay.resourceBarMinIncrease, tweakableCutoff);
				increment = tweakableCutoff;
			}
			
			int amount = lastAmount + increment;
			// The upper bound stops the last step from overshooting: with last 195, target 200 and
			// a step of 10, the result 205 becomes 200.
			amount = Mathf.Clamp(amount, 0, targetAmount);
			float percentage = (float)amount / (float) capacity;
			
			if (progressBar != null)
			{
				progressBar.value = percentage;
			}
			if (amountLabel != null)
			{
				amountLabel.text = GarleVel.Utils.Text.FormatInteger(amount);
			}
			
			lastAmount = amount;
		}
	}
	
	void UpdateCrystals()
	{
		// Crystals only update the amount label; the slider and capacity label are left alone.
		targetAmount = PlayerDataManager.Instance.GetAccount().GetCrystalBalance() - FakeCrystalOffset;
		
		if (targetAmount != lastAmount)
		{
			int increment = targetAmount - lastAmount;
			if (fillGradually)
			{
				int tweakableCutoff = (int)((targetAmount - lastAmount) * Singleton<Tweakables>.Instance.Gameplay.resourceBarPercentage);
				tweakableCutoff = Mathf.Max(Singleton<Tweakables>.Instance.Gameplay.resourceBarMinIncrease, tweakableCutoff);
				increment = tweakableCutoff;
			}
			
			int amount = lastAmount + increment;
			amount = Mathf.Clamp(amount, 0, targetAmount);
			
			if (amountLabel != null)
			{
				amountLabel.text = GarleVel.Utils.Text.FormatInteger(amount);
			}
			
			lastAmount = amount;
		}
	}
}
