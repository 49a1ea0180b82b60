/*
 * Lists the active realm's unit types as cards for upgrading, and shows any running upgrade in a
 * separate card with a countdown and finish-early cost. Show calls SetupPanel, which reads the
 * current upgrade, rebuilds every card through PopulateTemplates and setupButton, shows the
 * faction's trainer sprite, then switches to the upgrading or idle layout. Cancelling and
 * finishing early run manager coroutines and call SetupPanel again only when they report success.
 * Update refreshes the timer labels about once a second while isUpgrading is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using GarleVel.Realm;
using GarleVel.Utils;
using Input = UnityEngine.Input;

public class UpgradeUnitsPanel : HUDPrefabItem
{
	public UIScrollView templatesScrollView = null;		// Templates of the anatomy grid.
	public UIGrid templatesGrid = null;					// Templates of the anatomy grid.
	public Vector2 templateCardSize = Vector2.zero;		// The size that each card should render at.
	
	public GUIUnitCard currentlyUpgradingCard = null;	// If there is a current upgrade, this is the card object.
	
	[HideInInspector]
	public GUIUnitCard selectedCard = null;				// The currently selected card.
	
	/// <summary>
	/// Cards are kept across Show calls and reused by index, so new cards are created only when
	/// more are needed than were made before.
	/// </summary>
	ELNERO_List<GUIUnitCard> templateCards = new ELNERO_List<GUIUnitCard>(8);	// Temporary list of templates.
	/// <summary>
	/// Passed to IncrementDepth every time a card is set up.
	/// </summary>
	int depthOffset = 100;												// The depth to offset the characters by.
	
	GameData.BuildingInstance building = null;	// The building that this panel is upgrading.
	
	public UISprite dwarfEmptyOrFullSprite = null; //these will be used for the ridiculous animations
	public UISprite humanEmptyOrFullSprite = null;
	public UISprite teguEmptyOrFullSprite = null;
	
	public GameObject TimeRemainingParent = null;
	public ELNERO_UILabel timeRemaining = null;	// The time remainingLabel label
	public ELNERO_UILabel timeRemainingTitle = null;
	
	public UISprite HourGlass = null;
	
	public ELNERO_UILabel finishEarlyTitle = null;
	public ELNERO_UIButton finishEarlyBtn = null;
	public ELNERO_UILabel finishEarlyCostLabel = null;
	
	public ELNERO_UILabel upgradePromptLabel = null;
	
	GameData.UnitTemplate currentUnitUpgrade = null;	// The unit upgrade we are currently doing.
	
	/// <summary>
	/// Seconds accumulated since the last timer refresh.
	/// </summary>
	float lastUpdate = 0.0f;
	
	GarleVel.Realm.Realm realm = null;
	
	/// <summary>
	/// Gates the per-second refresh in Update; set by ShowCurrentlyUpgrading and cleared by
	/// NotCurrentlyUpgrading.
	/// </summary>
	bool isUpgrading = false;
	
	public override void Show ( )
	{
		base.Show ();
		
		SetupPanel ();
	}
	
	
	void SetupPanel ()
	{
		// Must be read before PopulateTemplates, because setupButton greys out every card while
		// this is non-null.
		currentUnitUpgrade = BaseBuildingManager.Instance.unitUpgrade.CurrentUpgrade;
			
		PopulateTemplates ();
		
		showTrainer();
		
		if (currentUnitUpgrade != null)
		{
			ShowCurrentlyUpgrading ();
			
			SetupCurrentUpgradeCard ();
		}
		else
		{
			NotCurrentlyUpgrading ();
			
			DeactivateCurrentUpgradeCard ();
		}
	}
	
	
	void SetupCurrentUpgradeCard ()
	{
		// Returns early when the card already holds this upgrade, so depth is not incremented
		// again and CancelUpgrade is not subscribed a second time.
		if (currentUnitUpgrade == (currentlyUpgradingCard.UserData as GameData.UnitTemplate)) return;
		
		NGUITools.SetActive (currentlyUpgradingCard.gameObject, true);
		
		currentlyUpgradingCard.IncrementDepth (depthOffset);
		currentlyUpgradingCard.IsButton = true;
		currentlyUpgradingCard.SetIcon (currentUnitUpgrade);
		currentlyUpgradingCard.unitIcon.enabled = true;
		currentlyUpgradingCard.UserData = currentUnitUpgrade;
		currentlyUpgradingCard.SetGreyedOut (false);
		currentlyUpgradingCard.SetButtonType (GUIUnitCard.ButtonType.Minus);
		currentlyUpgradingCard.ShowLevel = true;
		currentlyUpgradingCard.ShowInfoIcon = false;
		currentlyUpgradingCard.Level = realm.TechnologyManager.GetUnitLevel (currentUnitUpgrade);
		
		// Removed again in DeactivateCurrentUpgradeCard.
		currentlyUpgradingCard.Click += this.CancelUpgrade;

		// The card takes its parent's layer, and MarkParentAsChanged lets NGUI re-resolve its
		// panel after the card was re-activated.
		NGUITools.SetLayer(currentlyUpgradingCard.gameObject, currentlyUpgradingCard.transform.parent.gameObject.layer);
		NGUITools.MarkParentAsChanged(currentlyUpgradingCard.gameObject);
	}
	 
	void DeactivateCurrentUpgradeCard ()
	{
		currentlyUpgradingCard.Click -= this.CancelUpgrade;

		currentlyUpgradingCard.UserData = null;
		
		NGUITools.SetActive (currentlyUpgradingCard.gameObject, false);
	}
		
	
	void CancelUpgrade (object sender, EventArgs e)
	{
		StartCoroutine (startCancelling ());
	}
	
	
	IEnumerator startCancelling ()
	{
		Coroutine<bool> result;
	
		// The wrapper's coroutine is awaited, then Value holds the manager's answer. On false the
		// panel is left as it is.
		result = this.StartCoroutine<bool> (BaseBuildingManager.Instance.unitUpgrade.TryCancelUpgrade ());
		
		yield return result.coroutine;
		
		if (result.Value == true)
		{
			// Deactivating clears UserData and the click handler before the rebuild, so a later
			// upgrade of the same unit passes the early-return check in SetupCurrentUpgradeCard.
			DeactivateCurrentUpgradeCard ();
			
			SetupPanel ();
		}
	}
	
	
	void ShowCurrentlyUpgrading ()
	{
		isUpgrading = true;
		
		TimeRemainingParent.SetActive(true);
		timeRemainingTitle.gameObject.SetActive(true);
		HourGlass.gameObject.SetActive(true);
		finishEarlyTitle.gameObject.SetActive(true);
		finishEarlyBtn.gameObject.SetActive(true);
			
		// Only the card whose template is the current upgrade is changed here. setupButton has
		// already greyed out the others because an upgrade is running.
		for (int i = 0; i < templateCards.Count; ++i)
		{
			GUIUnitCard card = templateCards [i];
			GameData.UnitTemplate template = card.UserData as GameData.UnitTemplate;
			
			if (template != null && template == currentUnitUpgrade)
			{
				card.SetGreyedOut (true);
				card.IsButton = false;
				card.SetButtonType (GUIUnitCard.ButtonType.None);
				card.ShowBuildingLevelLabel = true;
				card.buildingLevelLabel.text = Localization.Get("upgradeUnitsHUD.alreadyUpgrading");
				card.ShowHealingCost = false;
				
				int level = realm.TechnologyManager.GetUnitLevel (template);
				card.Level = level;
				card.LevelHeight = GUIUnitCard.LevelPosition.Low;
				card.ShowLevel = true;
			}
		}
		
		// Fills the labels at once instead of waiting up to a second for Update.
		UpdateTimers();

		// The localized format takes the unit name as {0} and its current level as {1}.
		string label = string.Format (Localization.Get ("upgradeUnitsHUD.status"), currentUnitUpgrade.name, realm.TechnologyManager.GetUnitLevel(currentUnitUpgrade));
		upgradePromptLabel.text = label;
	}
	
	
	void NotCurrentlyUpgrading ()
	{
		isUpgrading = false;
		
		TimeRemainingParent.SetActive(false);
		timeRemainingTitle.gameObject.SetActive(false);
		HourGlass.gameObject.SetActive(false);
		finishEarlyTitle.gameObject.SetActive(false);
		finishEarlyBtn.gameObject.SetActive(false);
		
		int count = 0;
		// Every card is first re-enabled as a Plus button. setupButton then reapplies the
		// per-template rules, which can disable it again for max level or a missing training hall
		// level. The template is looked up again by id from the realm.
		for (int i = 0; i < templateCards.Count; ++i)
		{
			GUIUnitCard card = templateCards [i];
			
			card.SetGreyedOut (false);
			card.IsButton = true;
			card.SetButtonType (GUIUnitCard.ButtonType.Plus);
			
			GameData.UnitTemplate template = card.UserData as GameData.UnitTemplate;
			setupButton (card, this.realm.UnitManager.LookupUnitTemplate (template.id), count++);
		}

		string label = Localization.Get ("UpgradeTrainingHallLabel.PromptToUpgrade");
		upgradePromptLabel.text = label;
	}
	
	
	// Updates the labels in the current upgrade.
	void UpdateTimers ()
	{
		GameData.TrainJob job = BaseBuildingManager.Instance.unitUpgrade.currentJob;
		
		// Without a job the timer shows zero. The int cast truncates, so 59.9 seconds is shown as
		// 59.
		float newTime = (job == null) ? 0.0f : job.RemainingTime;

		this.timeRemaining.text = GarleVel.Utils.TimeUtils.TimeDurationToString ((int)newTime, " ");
		
		// The cost is read from the manager on every refresh rather than kept.
		int cost = BaseBuildingManager.Instance.unitUpgrade.CrystalCostToCompleteUpgrade;
		this.finishEarlyCostLabel.text = Text.FormatInteger (cost, " ");
	}
	
	
	void PopulateTemplates ()
	{
		// Caches the realm that setupButton, ShowCurrentlyUpgrading and NotCurrentlyUpgrading use,
		// so this method must run before them.
		realm = PlayerDataManager.Instance.GetActiveRealm ();
		
		var items = realm.UnitManager.GetUnitCounts(null);

		float maxWidth = this.templatesGrid.cellWidth, maxHeight = this.templatesGrid.cellHeight;
		int count = 0;
		
		for (int i = 0, iLen = items.Count; i < iLen; ++i)
		{
			GameData.UnitTemplate charTemplate = items[i].First;
			
			// Skipped templates do not use up a count slot, so the card indices stay contiguous.
			if(charTemplate.HasAnyTag("hero", "ignore")) continue;
			
			GUIUnitCard card;
			
			// For example, if the first Show made 5 cards and a later Show needs 5, all are reused
			// and reset instead of being created again.
			if (this.templateCards.Count <= count)
			{
				card = GUIUnitCard.Create(this.templatesGrid.transform, "UnitCardPrototype");
				this.templateCards.Add(card);
			}
			else
			{
				card = this.templateCards[count];
				card.Reset();
			}
			
			// Info, click and hold all open the same upgrade dialog.
			card.InfoButtonClicked += TemplateButtonClicked;
			card.Click += TemplateButtonClicked;
			card.Hold += TemplateButtonClicked;
			
			setupButton(card, charTemplate, count++);
			
			// Cell size only grows from the grid's current size. A 120-wide cell and a 140-wide
			// card give a 140 cell.
			if (card.Width > maxWidth) maxWidth = card.Width;
			if (card.Height > maxHeight) maxHeight = card.Height;
		}
		
		templatesGrid.cellWidth = maxWidth;
		templatesGrid.cellHeight = maxHeight;
		
		// This callback runs once: after the grid lays out, it resets the scroll view and then
		// removes itself.
		templatesGrid.onReposition = () => {
			templatesScrollView.ResetPosition();
			templatesGrid.onReposition = null;
		};
		templatesGrid.repositionNow = true;
	}
	
	
	void setupButton(GUIUnitCard newCard, GameData.UnitTemplate charTemplate, int count)
	{
		// When the template can be upgraded, trainingBuildings[0] is read below, so at least one
		// training_center building must exist in that case.
		List<GameData.BuildingInstance> trainingBuildings = this.realm.data.buildingInstances.FindAll(b => b.template.HasTag("training_center"));
		
		bool canUpgrade = this.realm.TechnologyManager.CanUpgradeToNextLevel<GameData.UnitTemplate>(charTemplate);
		
		NGUITools.SetActive(newCard.gameObject, true);
		
		int level = realm.TechnologyManager.GetUnitLevel (charTemplate);
		newCard.Level = level;
		newCard.LevelHeight = GUIUnitCard.LevelPosition.Low;
		newCard.ShowLevel = true;
		newCard.Width = (int)templateCardSize.x;
		newCard.Height = (int)templateCardSize.y;
		
		newCard.UserData = charTemplate;
		newCard.IncrementDepth(depthOffset);
		newCard.ShowInfoIcon = true;
		
		newCard.SetIcon(charTemplate);
		
		// While any upgrade runs, every template card is greyed out and not clickable.
		if (this.currentUnitUpgrade == null)
		{
			newCard.IsButton = true;
			newCard.SetGreyedOut (false);
			newCard.SetButtonType (GUIUnitCard.ButtonType.Plus);
			newCard.LevelHeight = GUIUnitCard.LevelPosition.High;
			
			if(canUpgrade)
			{
				List<GameData.ResourceCost> costs = this.realm.TechnologyManager.GetNextLevelUpgradeCosts<GameData.UnitTemplate>(charTemplate);
				
				// Only the first cost is shown, in the card's healing-cost slot.
				if(costs.Count > 0)
				{
					newCard.ShowHealingCost = true;
					newCard.HealCost = costs[0];
				}
			}
		}
		else
		{
			newCard.IsButton = false;
			newCard.SetGreyedOut(true);
			newCard.SetButtonType (GUIUnitCard.ButtonType.None);
		}
		
		// Names are zero-padded, so count 7 becomes "007" and name order matches card order.
		newCard.gameObject.name = count.ToString("D3");
		
		// Cleared first because the card may carry this state from an earlier setup.
		newCard.NeedsTrainingHallUpgrade (false, 0);
		
		if(canUpgrade)
		{
			var li = this.realm.TechnologyManager.GetNextLevelUpgradeRequirements<GameData.UnitTemplate>(charTemplate);
			
			// Compares only against the first training center's level. For example, a requirement
			// of 3 with a hall at level 2 blocks the card and shows the needed level 3.
			if(li.trainingCenterLevel > trainingBuildings[0].level)
			{
				newCard.NeedsTrainingHallUpgrade (true, li.trainingCenterLevel);
				
				newCard.IsButton = false;
				
				newCard.SetButtonType (GUIUnitCard.ButtonType.None);
				
				newCard.SetGreyedOut(true);
				
				newCard.ShowHealingCost = false;
				
				newCard.LevelHeight = GUIUnitCard.LevelPosition.Low;
			}
		}
		else
		{
			// A template that cannot be upgraded is treated as at max level. It stays un-greyed
			// but is not clickable.
			newCard.buildingLevelLabel.text = LanguageManager.TryAndGetLocString("upgradeUnitsHUD.atMaxLevel", "At Max Level");
			newCard.ShowBuildingLevelLabel = true;
			newCard.IsButton = false;
			newCard.SetButtonType (GUIUnitCard.ButtonType.None);
			
			newCard.SetGreyedOut(false);
			
			newCard.ShowHealingCost = false;
			newCard.Level = realm.TechnologyManager.GetUnitLevel (charTemplate);
			newCard.ShowLevel = true;
			
			newCard.LevelHeight = GUIUnitCard.LevelPosition.Low;
		}
	}
	
	
	void TemplateButtonClicked (object sender, EventArgs e)
	{
		// The sender is the card, and its UserData holds the template set by setupButton.
		selectedCard = sender as GUIUnitCard;

		if (selectedCard != null && selectedCard.UserData != null)
		{
			GameData.UnitTemplate template = selectedCard.UserData as GameData.UnitTemplate;
			
			if (template != null)
			{
				Manager.UnitInfoAndUpgradeDialog.UnitTemplate = template;
				Manager.UnitInfoAndUpgradeDialog.IsInUpgradeMode = true;
				// Follows whether the card is still a button, so it is false for cards blocked by
				// setupButton or ShowCurrentlyUpgrading.
				Manager.UnitInfoAndUpgradeDialog.CanUpgrade = selectedCard.IsButton;
				
				Manager.UnitInfoAndUpgradeDialog.SetBackButtonTarget (RealmViewHUDManager.Panels.UpgradeTroops);
				
				// Replaces this panel with the dialog, and the back button set above returns here.
				Manager.SwapWithNoEffects (RealmViewHUDManager.Panels.UpgradeTroops, RealmViewHUDManager.Panels.UpgradeTroopsDialog);
			}
		}
	}
	
	public override void OnDeactivated()
	{
		base.OnDeactivated();
	}
	
	// this will show the anatomy trainer that matches the faction
	void showTrainer()
	{
		//deactivate everything
		this.dwarfEmptyOrFullSprite.gameObject.SetActive(false);
		this.humanEmptyOrFullSprite.gameObject.SetActive(false);
		this.teguEmptyOrFullSprite.gameObject.SetActive(false);
		
		var faction = PlayerDataManager.Instance.GetActiveRealm().faction;

		// A faction other than these three leaves all trainer sprites hidden.
		switch (faction)
		{
			case GameData.Faction.DWARVES:
				this.dwarfEmptyOrFullSprite.gameObject.SetActive(true);
				break;
			case GameData.Faction.HUMANS:
				this.humanEmptyOrFullSprite.gameObject.SetActive(true);
				break;
			case GameData.Faction.TEGU:
				this.teguEmptyOrFullSprite.gameObject.SetActive(true);
				break;
		}
	}
	
		
	//will update every second if we are actually upgrading
	void Update ()
	{
		// RealTime.deltaTime is NGUI's unscaled delta, so the countdown keeps ticking when the
		// time scale is zero. It also accumulates while idle, so the first refresh after an
		// upgrade starts can come at once.
		lastUpdate += RealTime.deltaTime;
		
		if (isUpgrading && lastUpdate > 1f)
		{
			this.UpdateTimers();
			
			lastUpdate = 0.0f;
		}
	}
	
	public void OnCompleteUpgradePressed()
	{
		// Runs on BaseBuildingManager, so the coroutine is not stopped if this panel's GameObject
		// is deactivated.
		BaseBuildingManager.Instance.StartCoroutine(initUpgradePurchase());
	}
	
	IEnumerator initUpgradePurchase()
	{
		Coroutine<bool> success = BaseBuildingManager.Instance.StartCoroutine<bool>(BaseBuildingManager.Instance.unitUpgrade.TryCompleteUpgrade());
		
		yield return success.coroutine;
		
		if(success.Value)
		{
			this.SetupPanel();
		}
	}
}
