/*
 * Fills a flippable card with one realm reward and lets the player claim it. Setup clears the
 * card, stores the reward, and then fills the reason text, the reward layout, the elapsed-time
 * line with the claim state, and the message on the back, in that order. The reason and message
 * text come from the reward's attributes in the current language, then English, then a default.
 * ClaimReward disables the button and runs a coroutine. The coroutine sends a claim request and
 * waits for it to finish. On success it applies the crystals, inventory, gold and ironite, marks
 * the reward claimed, saves and fires events; on failure it shows an error dialog.
 */
using System;
using System.Collections;
using GarleVel.Utils;using GameData;
using UnityEngine;

public class GUIGiftRewardCard : FlippableCard
{
	public ELNERO_UILabel placementLabel;
	public UITable rewardTable;
	public GameObject goldGo;
	public GameObject ironiteGo;
	public GameObject crystalGo;
	public GameObject buildingGo;
	public UIBuildingSprite buildingSprite;
	public ELNERO_UILabel buildingLabel;
	public ELNERO_UILabel buildingLevelLabel;
	
	public GameObject bigCrystalGo;
	public GameObject bigBuildingGo;
	public ELNERO_UILabel bigBuildingLabel;
	public UIBuildingSprite bigBuildingSprite;
	public ELNERO_UILabel bigBuildingLevelLabel;
	
	public ELNERO_UILabel goldLabel;
	public ELNERO_UILabel ironiteLabel;
	public ELNERO_UILabel crystalLabel;
	public ELNERO_UILabel bigCrystalLabel;
	public ELNERO_UILabel timestamp;
	public ELNERO_UIButton collectButton;
	public ELNERO_UILabel collectButtonLabel;
	public ELNERO_UILabel messageLabel;
	
	/// <summary>
	/// Set by Setup and cleared by Reset; every Setup* step and the claim coroutine read it.
	/// </summary>
	private GameData.PlayerRealmReward reward;

	public void Setup(GameData.PlayerRealmReward reward)
	{
		Reset();
		this.reward = reward;
		SetupLabels();
		SetupRewards();
		SetupTimestamp();
		SetupCardBackData();
	}
	
	void SetupLabels()
	{
		placementLabel.text = getTextStringFromRewardData("reason", Localization.Get("inbox.reward.gift.defaultReason"));
	}

	/// <summary>
	/// Example: with key "reason" and language "fr", it tries "reason.fr", then "reason.en", and
	/// otherwise returns defaultValue. When the language is already "en", the English retry is
	/// skipped.
	/// </summary>
	string getTextStringFromRewardData(string key, string defaultValue)
	{

		string currentLang = LanguageManager.Instance.GetCurrentLanguage();
		string langKey = key + "." + currentLang;

		if (reward.attrs.ContainsKey(langKey) == true)
		{
			return reward.attrs.GetString(langKey, defaultValue);
		}
		else if ("en".Equals(currentLang) == false)
		{
			langKey = key + ".en";
			if (reward.attrs.ContainsKey(langKey) == true)
			{
				return reward.attrs.GetString(langKey, defaultValue);
			}
		}

		return defaultValue;
	}

	/// <summary>
	/// Picks one of three layouts. With gold 0, ironite 0, no building and 50 crystals, it shows
	/// only the big crystal with 50. With all currencies at 0 and a building, it shows only the big
	/// building. Any other mix uses the table; for example, 100 gold plus 20 crystals shows gold
	/// and crystal rows and hides ironite.
	/// </summary>
	void SetupRewards()
	{
		int gold = reward.GetRewardGold();
		int ironite = reward.GetRewardIronite();
		int crystals = reward.GetRewardCrystals();
		GameReward building = reward.GetBuildingReward();

		if (gold <= 0 && ironite <= 0 && building == null)
		{
			rewardTable.gameObject.SetActive(false);
			bigBuildingGo.SetActive(false);
			bigCrystalGo.SetActive(true);
			bigCrystalLabel.text = Text.FormatInteger(crystals);
		}
		else if (gold <= 0 && ironite <= 0 && crystals <= 0 && building != null)
		{
			rewardTable.gameObject.SetActive(false);
			bigCrystalGo.SetActive(false);
			bigBuildingGo.SetActive(true);

			BuildingTemplate t = ResourceManager.Instance.TemplateDatabase.LookupBuilding(building.tid);
			// The sprite and label are set only when the building template is found.
			if (t != null)
			{
				bigBuildingSprite.SetSprite(t, building.lvl);
				// A quantity of 3 shows "3x " before the item name; a quantity of 1 or less shows
				// the name alone.
				if (building.qty > 1)
				{
					bigBuildingLabel.text = String.Format("{0}x {1}", building.qty, t.ItemName);
				}
				else
				{
					bigBuildingLabel.text = t.ItemName;
				}
			}
		}
		else
		{
			rewardTable.gameObject.SetActive(true);
			goldLabel.text = Text.FormatInteger(gold);
			ironiteLabel.text = Text.FormatInteger(ironite);
			crystalLabel.text = Text.FormatInteger(crystals);

			// All three labels are written, but rows whose amount is zero or negative stay hidden.
			goldGo.SetActive(gold > 0);
			ironiteGo.SetActive(ironite > 0);
			crystalGo.SetActive(crystals > 0);
			bigCrystalGo.SetActive(false);
			bigBuildingGo.SetActive(false);

			buildingGo.SetActive(building != null);

			if (building != null)
			{
				BuildingTemplate t = ResourceManager.Instance.TemplateDatabase.LookupBuilding(building.tid);
				if (t != null)
				{
					buildingSprite.SetSprite(t, building.lvl);
					if (building.qty > 1)
					{
						buildingLabel.text = String.Format("{0}x {1}", building.qty, t.ItemName);
					}
					else
					{
						buildingLabel.text = t.ItemName;
					}
				}
			}
		}

		// Runs in every branch, so the table lays out its rows again after they are toggled.
		rewardTable.Reposition();
	}

	void SetupTimestamp()
	{
		// Elapsed time from the reward's time to server now, truncated to whole seconds, placed
		// into the localized "time.when" template.
		int seconds = (int)(ServerTime.ServerNow - this.reward.time).TotalSeconds;
		string timeString = TimeUtils.TimeDurationToString(seconds);
		timeString = String.Format(Localization.Get("time.when"), timeString);
		timestamp.text = timeString;
		// This only ever disables the button. Reset, which Setup calls first, re-enables it, so a
		// reused card doesn't keep the disabled state of a previous reward.
		if (reward.HasBeenClaimed())
		{
			collectButtonLabel.text = Localization.Get("battlegrounds.battleHistory.rewardClaimed");
			collectButton.isEnabled = false;
		}
	}

	void SetupCardBackData()
	{
		messageLabel.text = getTextStringFromRewardData("msg", string.Empty);
	}
	
	/// <summary>
	/// Returns the button to its enabled "collect" state and drops the reward.
	/// </summary>
	public void Reset()
	{
		this.reward = null;
		this.collectButton.isEnabled = true;
		this.collectButtonLabel.text = Localization.Get("battlegrounds.battleHistory.collect");
	}
	
	/// <summary>
	/// Returns the GUIGiftRewardCard component of the object that ObjectManager returns for this
	/// name, and logs an error when either the object or the component is missing.
	/// </summary>
	public static GUIGiftRewardCard Create()
	{
		GameObject prefab = Singleton<ObjectManager>.Instance.GetObject("GUIGiftRewardCard");
		
		if(prefab == null)
		{
			Debug.LogError("Error creating GUIGiftRewardCard: Prefab not found in ObjectManager");
		}
		
		GUIGiftRewardCard g = prefab.GetComponent<GUIGiftRewardCard>();
		
		if(g == null)
		{
			Debug.LogError("GUIGiftRewardCard script not found on prefab");
		}
		
		return g;
	}

	/// <summary>
	/// Disabling before the coroutine starts stops a second tap from sending another claim while
	/// one is pending; the failure branch re-enables the button.
	/// </summary>
	public void ClaimReward()
	{
		collectButton.isEnabled = false;
		StartCoroutine(DoClaimReward());
	}

	IEnumerator DoClaimReward()
	{
		Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(
				Localization.Get("errdialog.achieve.inprogress.title"),
				Localization.Get("errdialog.achieve.inprogress.msg"),
				false);
		
		// The using block disposes the request once the coroutine finishes, on both the success
		// and the failure path.
		using (ClaimRewardRequest claimedReward = new ClaimRewardRequest(PlayerDataManager.Instance.GetActiveRealm().id, this.reward.id))
		{
			claimedReward.SendToServer();
			while (!claimedReward.IsComplete)
			{
				yield return null;
			}
			
			Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
			
			// A missing response counts as a failure, the same as a response whose success flag is
			// false.
			bool success = claimedReward.response != null && claimedReward.response.success;
			
			if (success)
			{
				CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.ClaimTournamentReward);
				// The crystal balance is replaced with the server's value, while gold and ironite
				// below are added locally from the reward's amounts.
				PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(claimedReward.response.balance, reason);
				
				GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
				
				// The inventory is reloaded only when the server returned at least one inventory
				// entry.
				if (realm != null && claimedReward.response.inventory.Count > 0)
				{
					debug("Load Realm inventory data");
					realm.InventoryManager.LoadInventory(claimedReward.response.inventory);
				}

				realm.data.AddResource(GameData.ResourceCurrency.GOLD, this.reward.GetRewardGold(), reason);
				realm.data.AddResource(GameData.ResourceCurrency.IRONITE, this.reward.GetRewardIronite(), reason);

				// The claimed status is set on the reward and in PlayerDataManager before
				// MarkDirty, so the forced save includes it.
				this.reward.sts = GameData.RewardStatus.CLAIMED;
				PlayerDataManager.Instance.UpdateRealmRewardStatus(this.reward.id, this.reward.sts);

				SoundManager.PlaySoundAndForget("RV_Resource_Collection_Crystal");
				
				// Force save realm data so that the reward claimed status persists if user restarts app.
				realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);

				Dispatcher.FireEvent(this, ReadInboxMessagesEventArgs.Default);
				
				Dispatcher.FireEvent(this, new RewardClaimedEventArgs(this.reward));
				
				collectButtonLabel.text = Localization.Get("battlegrounds.battleHistory.rewardClaimed");
			}
			else
			{
				//enable button to collect the data again
				collectButton.isEnabled = true;
				Debug.LogError("Could not claim reward: " + claimedReward.GetErrorMessage());
				
				Coroutine<bool> userActionResult = this.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
					LanguageManager.TryAndGetLocString("errdialog.achieve.error.title"),
					LanguageManager.TryAndGetLocString("errdialog.achieve.error.msg"),
					LanguageManager.TryAndGetLocString("errdialog.achieve.error.button"),
					true));

				// The coroutine ends only after the acknowledgement dialog's coroutine completes.
				yield return userActionResult.coroutine;
			}
		}
	}
}
