/*
 * Shows progress through the current realm level on a slider, plus labels for total XP and the
 * level. The bar's range is the XP gap between the current level's requirement and the next
 * level's, and its value is the XP earned past the current requirement. Setup and Update follow
 * the same pattern as the resource bar: Update calls Setup until ready, then redraws on change,
 * stepping gradually if fillGradually is set. While the component is enabled, Dispatcher level-up
 * events refresh the level label and play a sound. ExecuteInEditMode makes Update run in the
 * editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GUIUpdateXPBar : MonoBehaviour
{
	public bool startFull = true;
	public bool fillGradually = false;
	
	public UISlider progressBar;
	public ELNERO_UILabel amountLabel;
	public ELNERO_UILabel levelLabel;
	
	int 	lastAmount = -1,
			targetAmount = -1,
			lastCapacity = -1;
	
	GarleVel.Realm.Realm realm = null;
	
	public GarleVel.Realm.Realm Realm
	{
		get { return realm; }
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
			// With startFull off, only a realm is needed, and lastAmount starts at -1.
			return realm != null && ( !startFull || (lastAmount > -1 && lastCapacity > -1));
		}
	}
	
	void OnDisable()
	{
		// This pairs with the subscription in OnEnable, so a disabled bar receives no level-up
		// callbacks.
		Dispatcher.Unsubscribe<RealmLevelUpEventArgs>(OnLevelUp);
	}
	
	void OnEnable()
	{
		Dispatcher.Subscribe<RealmLevelUpEventArgs>(OnLevelUp);
	}
	
	void Setup()
	{
		if (realm == null)
		{
			realm = PlayerDataManager.Instance.GetActiveRealm();
		}
		if (realm != null && startFull)
		{
			int levelReq = realm.getCurLevelXPRequirement();
			int nextLevelReq = realm.GetXPForNextLevel();
			int currentXP = (int)realm.GetXP();
			// Example: a current requirement of 1000, a next requirement of 1500 and 1200 XP give
			// a capacity of 500 and an amount of 200, so the slider shows 0.4.
			int capacity = (int)(nextLevelReq - levelReq);
			int amount = (int)(currentXP - realm.getCurLevelXPRequirement());
			
			float percentage = (float)amount / (float) capacity;
			
			if (progressBar != null)
			{
				progressBar.value = percentage;
			}
			if (amountLabel != null)
			{
				// The label shows total XP, not the XP gained inside the current level.
				amountLabel.text = GarleVel.Utils.Text.FormatInteger(currentXP);
			}
			
			lastAmount = amount;
			lastCapacity = capacity;
			
			levelLabel.text = GarleVel.Utils.Text.FormatInteger((int)realm.data.level);
		}
	}
	
	void OnLevelUp(object sender, RealmLevelUpEventArgs args)
	{
		// This only redraws the level label; the slider catches up on the next Update through the
		// capacity check.
		if (levelLabel != null && realm != null)
		{
			levelLabel.text = GarleVel.Utils.Text.FormatInteger((int)realm.data.level);
		}
		SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp");
	}
	
	void Update()
	{
		
		if (!isSetup)
		{
			Setup();
			return ;
		}
		
		int levelReq = realm.getCurLevelXPRequirement();
		int nextLevelReq = realm.GetXPForNextLevel();
		int currentXP = (int)realm.GetXP();
		int capacity = (int)(nextLevelReq - levelReq);
		
		bool updateProgressBar = false;
		// Capacity changes when a level is gained, which forces a redraw even if the in-level
		// amount happens to match.
		if (capacity != lastCapacity)
		{
			lastCapacity = capacity;
			updateProgressBar = true;
		}
		
		targetAmount = (int)(currentXP - realm.getCurLevelXPRequirement());
		if (targetAmount != lastAmount || updateProgressBar)
		{	
			// After a level-up the target usually falls below lastAmount. The gradual step then
			// becomes the positive minimum, and the clamp drops the bar directly to the new
			// target, for example from 480 to 30.
			int increment = targetAmount - lastAmount;
			if (fillGradually)
			{
				int tweakableCutoff = (int)((targetAmount - lastAmount) * Singleton<Tweakables>.Instance.Gameplay.resourceBarPercentage);
				tweakableCutoff = Mathf.Max(Singleton<Tweakables>.Instance.Gameplay.resourceBarMinIncrease, tweakableCutoff);
				increment = tweakableCutoff;
			}
			
			int amount = lastAmount + increment;
			amount = Mathf.Clamp(amount, 0, targetAmount);
			float percentage = (float)amount / (float) capacity;
			
			if (progressBar != null)
			{
				progressBar.value = percentage;
			}
			if (amountLabel != null)
			{
				amountLabel.text = GarleVel.Utils.Text.FormatInteger(currentXP);
			}
			
			lastAmount = amount;
		}
	}
}
