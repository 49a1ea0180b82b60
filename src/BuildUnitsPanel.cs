/*
 * Runs the unit-training panel for one selected barracks or bastion. Show binds to that building's
 * build queue, subscribes to its four events and fills three card areas: trainable templates, the
 * queue (a reused head card plus up to five more), and units already stationed in the building.
 * Queue events adjust or rebuild those cards, card clicks go to the trainer or remove stationed
 * units after a confirmation dialog, and Update refreshes the timer labels about once a second.
 * displayedUnitCards links each queued template to its card so the event handlers can find it.
 * CleanUp must run before another building is bound, because it detaches the queue events and
 * releases every card.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;
using GarleVel.Realm;

public class BuildUnitsPanel : HUDPrefabItem
{
	public ELNERO_UILabel title;
	public WarbandConfigContainer warbandConfigPanel;
	public BuildingSelectionContainer buildingSelectionPanel;
	
	public GameObject buildQueueArea;
	public GameObject recruitedUnitsArea;
	public UIScrollView recruitsScrollView;
	public UIGrid recruitsGrid;
	public ELNERO_UILabel noRecruitedUnitsLabel;
	/// <summary>
	/// Set to true on each Show. The first confirmed removal sets it to false, so later removals
	/// skip the dialog until the panel is shown again.
	/// </summary>
	private bool shouldConfirmUnitRemoval;
	
	public UIScrollView templatesScrollView;
	public UIGrid templatesGrid;
	public Vector2 templateCardSize;
	public GameObject templateAreaBarracksFull;
	public ELNERO_UILabel availableUnitsLabel;
	public ELNERO_UILabel redFullLabel;
	
	public UIWidget emptyOrFullArea;
	public ELNERO_UILabel emptyOrFullLabel;
	public UISprite dwarfEmptyOrFullSprite;
	public UISprite humanEmptyOrFullSprite;
	public UISprite teguEmptyOrFullSprite;
	/// <summary>
	/// Localization key for the label shown when the queue is empty but the building still has
	/// storage.
	/// </summary>
	public string queueEmptyKey;
	/// <summary>
	/// Localization format string whose {0} receives the building template's name. It is used by
	/// both the empty-or-full label and redFullLabel.
	/// </summary>
	public string barracksFullKey;
	
	public UIWidget buildingArea;
	public BarracksBuildQueue buildQueueGrid;
	public UIScrollView buildQueueContainer;
	public GameObject currentlyBuildingParent;
	/// <summary>
	/// Card for the head job of the queue. SetBuildAreaVisibility creates it when needed.
	/// ReturnCard only hides it, so it is released only in CleanUp or when the build area is
	/// hidden.
	/// </summary>
	private GUIUnitCard currentlyBuilding;
	/// <summary>
	/// While true, SetupCard skips currentlyBuilding, so its Click and Hold handlers are not added
	/// a second time. ReturnCard clears the flag.
	/// </summary>
	private bool isCurrentlyBuildingSetup = false;
	
	public ELNERO_UILabel unitRemainingTime;
	public ELNERO_UILabel totalRemainingTime;
	public ELNERO_UILabel finishAllCost;
	
	public UnitTrainingController Trainer { get { return trainer; } }
	public GameData.BuildingInstance Building { get { return building; } }

	/// <summary>
	/// Maps each template in the queue area to its card, including currentlyBuilding for the head
	/// job. The job handlers use it to update counts or to find the card to return.
	/// </summary>
	private Dictionary<GameData.UnitTemplate, GUIUnitCard> displayedUnitCards = new Dictionary<GameData.UnitTemplate, GUIUnitCard>(5);
	
	static readonly string TITLE_LOC = "buildUnitsDialog.title";
	private UnitTrainingController trainer;
	private GameData.BuildingInstance building;
	private GameData.WarbandInstance warband;
	private BuildQueue buildQueue;
	/// <summary>
	/// Counts down from the value set in Show. It names new queue cards as eight-digit strings: the
	/// first is "10000000", the next "09999999".
	/// </summary>
	private int nextCardIndex;
	/// <summary>
	/// Accumulates RealTime.deltaTime until it passes one second, then Update resets it.
	/// </summary>
	private float lastUpdate;
	/// <summary>
	/// Mirrors which of buildingArea and emptyOrFullArea is active. CleanUp resets it to false, so
	/// the next PopulateBuildArea shows the area again.
	/// </summary>
	private bool buildQueueShowing = false;
	/// <summary>
	/// True from Show until OnShowFinished. While it is set, Update repositions the queue grid
	/// every frame.
	/// </summary>
	private bool isShowTransitioning = false;
	public ELNERO_UIButton XButton;
	public ELNERO_UIButton FinishButton;
	public ELNERO_UILabel FinishAllLabel;
	
	/// <summary>
	/// Operating buildings that share the current building's template id, used by the next and
	/// previous buttons. It is only filled for barracks.
	/// </summary>
	private List<GameData.BuildingInstance> otherBuildings;
	public GameObject nextBuildingButton;
	public GameObject prevBuildingButton;

	
	private ELNERO_List<GUIUnitCard> templateCards = new ELNERO_List<GUIUnitCard>(12);
	/// <summary>
	/// Guards TemplateButtonClicked. It is cleared before that method returns, so it only rejects
	/// calls that arrive while RequestTrainUnit is still running.
	/// </summary>
	private bool isAddUnitProcessing = false;
	private bool isRemoveUnitProcessing = false;
	public ELNERO_List<GUIUnitCard> TemplateCards { get { return templateCards; } }

	/// <summary>
	/// Added through IncrementDepth to every template and queue card.
	/// </summary>
	private int depthOffset = 100;
	
	public override void Show()
	{
        nextCardIndex = 10000000; //number the ID's of the cards in build queue to be able to show the first one first
		shouldConfirmUnitRemoval = true;
		// The trainer and building are bound only while buildings are selected. Otherwise the
		// fields keep whatever they held before.
		if(Singleton<BaseBuildingManager>.Instance.AreBuildingsSelected)
		{
			trainer = Singleton<BaseBuildingManager>.Instance.trainer;
			if (Singleton<BaseBuildingManager>.Instance.AreBuildingsSelected)
			{
				SetSelectedBuilding(Singleton<BaseBuildingManager>.Instance.selectedBuildings[0]);
                isShowTransitioning = true;
			}
			else
			{
				Debug.LogError("No building selected!");
			}
		}

        // Opens on the queue tab, hiding the recruits tab.
        ViewQueueClicked();

        base.Show();        
	}

	private void SetSelectedBuilding(GameData.BuildingInstance b)
	{
		building = b;
		// The warband is chosen by building tag. A building with neither tag leaves the warband
		// from the previous building.
		Realm a = PlayerDataManager.Instance.GetActiveRealm();
		if (building.template.HasTag("barracks"))
		{
			warband = a.UnitManager.GetBarracksWarband(building.id, true);
		}
		else if (building.template.HasTag("bastion"))
		{
			warband = a.UnitManager.GetBastionWarband(building.id);
		}
    
        buildQueue = Singleton<BaseBuildingManager>.Instance.trainer.GetBuildQueueForBuilding(building);

		// All three Populate calls read buildQueue or building, so they run only when a queue
		// exists. Their order is templates, then build area, then recruited units.
		if (buildQueue != null)
        {
            // Be sure to unsubscribe during cleanup!
            buildQueue.CurrentJobChanged += HandleCurrentJobChanged;
            buildQueue.JobCreated += HandleJobCreated;
            buildQueue.JobUpdated += HandleJobUpdated;
            buildQueue.JobDeleted += HandleJobDeleted;

            PopulateTemplates();
            PopulateBuildArea();
            PopulateRecruitedUnits();
        }
        else
        {
            Debug.LogError("No buildQueue for building: " + building);
        }
		
		//setup barracks paging, except if in the FUX
		if (building.template.HasTag("barracks"))
		{
			// The paging buttons appear only when more than one operating building of this
			// template exists and no incomplete FUXManager is present.
			otherBuildings = a.BuildingManager.FindAllBuildingsByTemplateID(building.templateId, GameData.BuildingInstance.Status.Operating);
			if(otherBuildings.Count > 1 && (!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.IsComplete))
			{
				nextBuildingButton.SetActive(true);
				prevBuildingButton.SetActive(true);
			}
			else
			{
				nextBuildingButton.SetActive(false);
				prevBuildingButton.SetActive(false);
			}
		}
		else
		{
			nextBuildingButton.SetActive(false);
			prevBuildingButton.SetActive(false);
		}
		
		//initialize the warband stats panels
		if(warband != null)
		{
			// Passing true also returns inactive children, so stats panels that are currently
			// hidden still get the warband's values.
			WarbandStatsPanel[] warbandStatsPanels = gameObject.GetComponentsInChildren<WarbandStatsPanel>(true);
			if(warbandStatsPanels != null)
			{
				for(int i = 0; i < warbandStatsPanels.Length; i++)
				{
					warbandStatsPanels[i].SetStatsFromWarband(warband);
				}
			}
		}
	}
	
	public override void Initialize()
	{
		base.Initialize();
		// Preloading runs only when the warband config panel is assigned.
		if(warbandConfigPanel != null)
			warbandConfigPanel.PreloadCards();
	}
	
	protected override void Awake()
	{
		base.Awake();
		// Paired with the unsubscribe in OnDestroy. The building selection panel raises this when
		// the player picks another bastion.
		buildingSelectionPanel.BuildingSwitched += SwitchBuilding;
	}
	
	private void OnDestroy()
	{
		buildingSelectionPanel.BuildingSwitched -= SwitchBuilding;
	}

	private void SwitchBuilding()
	{
		// CleanUp must come first so the old queue's events are detached and its cards released
		// before the new building binds.
		CleanUp();
		SetSelectedBuilding(buildingSelectionPanel.SelectedBuilding);
	}
	
	/// SpecialBuildingSetup will be called in OnSHowFinished to display all the special building stuff
	/// until it animates in properly
	private void SpecialBuildingSetup()
	{
		if(buildingSelectionPanel == null || warbandConfigPanel == null)
			return;
			
		// Bastions show the building selection panel and hide the warband config. Every other
		// building does the reverse.
		if(building.template.HasTag("bastion"))
		{
			GameObject buildingSelectionGO = buildingSelectionPanel.gameObject;
			if(buildingSelectionGO.activeSelf == false)
			{
				// Begin with duration 0 and alpha 0 makes the panel transparent, then the tween is
				// reconfigured to fade from 0 to 1 over one second. Only a panel that was inactive
				// fades in; one already visible keeps its opacity.
				TweenAlpha ta = TweenAlpha.Begin(buildingSelectionGO, 0, 0);
				ta.from = 0;
				ta.to = 1;
				ta.duration = 1;
				ta.ResetToBeginning();
				ta.PlayForward();
				buildingSelectionGO.SetActive(true);
			}
			warbandConfigPanel.gameObject.SetActive(false);
			buildingSelectionPanel.Setup(building);
			buildingSelectionPanel.UpdateBuildingScroller("bastion");
		}
		else
		{
			GameObject warbandConfigGO = warbandConfigPanel.gameObject;
			if(warbandConfigGO.activeSelf == false)
			{
				TweenAlpha ta = TweenAlpha.Begin(warbandConfigGO, 0, 0);
				ta.from = 0;
				ta.to = 1;
				ta.duration = 1;
				ta.ResetToBeginning();
				ta.PlayForward();
				warbandConfigGO.SetActive(true);
			}
			buildingSelectionPanel.gameObject.SetActive(false);
			// The building is assigned before SetWarband so the config panel has it when the
			// warband is applied.
			warbandConfigPanel.building = building;
			warbandConfigPanel.SetWarband(warband);
		}
	}
		
	
	public override void Hide()
	{
		base.Hide();
		// Both side panels are turned off here, and SpecialBuildingSetup turns the right one back
		// on at the next OnShowFinished.
		buildingSelectionPanel.gameObject.SetActive(false);
		warbandConfigPanel.gameObject.SetActive(false);
		Singleton<BaseBuildingManager>.Instance.callToAction.ShowAllAppropriatePopups(false);
	}
	
	private void CleanUp()
	{
		// The handlers are detached first, so queue events can no longer reach cards that are
		// being returned.
		if(buildQueue != null)
		{
			buildQueue.CurrentJobChanged -= HandleCurrentJobChanged;
			buildQueue.JobCreated -= HandleJobCreated;
			buildQueue.JobUpdated -= HandleJobUpdated;
			buildQueue.JobDeleted -= HandleJobDeleted;
		}
		
		ReturnCards(recruitsGrid.gameObject);
		ReturnCards(buildQueueGrid.gameObject);
		// ReturnCard only hides the head card, so it is released explicitly here and the field is
		// cleared so it is created again later.
		if(currentlyBuilding != null)
		{
			ReturnCard(currentlyBuilding);
			GUIUnitCard.Release(currentlyBuilding);
			currentlyBuilding = null;
		}		
		ReturnCards(templatesGrid.gameObject);
		templateCards.Release();

        // Every card it referenced has just been returned, so the map is emptied to match.
        displayedUnitCards.Clear();

        // Hides both areas and clears buildQueueShowing, so the next PopulateBuildArea goes
        // through SetBuildAreaVisibility again.
        NGUITools.SetActive(emptyOrFullArea.gameObject, false);
        NGUITools.SetActive(buildingArea.gameObject, false);
		buildQueueShowing = false;
		NGUITools.SetActive(templateAreaBarracksFull, false);
	}
	
	public override void OnShowFinished()
	{
		// Ends the per-frame queue repositioning that Show started.
		isShowTransitioning = false;
		if (building != null) //this is nessary to avoid strange null refs on load
		{
			SpecialBuildingSetup();
		}
		base.OnShowFinished();		
	}
	
	public override void OnDeactivated()
	{
		// Releases cards and detaches queue events whenever the panel is deactivated.
		CleanUp();
		base.OnDeactivated();
	}
	
	private void Update()
	{
		if (isShowTransitioning)
		{
			// While the show animation runs, the grid is laid out and the scroll view reset on
			// every frame.
			buildQueueGrid.Reposition();
			buildQueueContainer.ResetPosition();
		}
		lastUpdate += RealTime.deltaTime;
		// Checks for more than one second. For example, at 1.02 s the timers update and the
		// counter drops to 0, so the extra 0.02 s is discarded.
		if(lastUpdate > 1f)
		{
			UpdateTimers();
			lastUpdate = 0;
		}
	}
	
	/// <summary>
	/// Template cards are updated in place, while recruit cards are all returned first because
	/// PopulateRecruitedUnits always creates new ones.
	/// </summary>
	private void UpdateAll()
	{
		UpdateTemplates();
		PopulateBuildArea();
		ReturnCards(recruitsGrid.gameObject);
		PopulateRecruitedUnits();
	}
	
	private void UpdateTimers()
	{
		// The check is needed because Update can call this before any queue has been bound.
		if (buildQueue == null)
		{
			Debug.LogWarning("buildQueue is null!");
			return;
		}
		totalRemainingTime.text = TimeUtils.TimeDurationToString(buildQueue.TotalRemainingTime, " ");
		unitRemainingTime.text = TimeUtils.TimeDurationToString(buildQueue.UnitRemainingTime, " ");
		// Shows the cost of finishing every job in this building, with a space as the thousands
		// separator.
		finishAllCost.text = Text.FormatInteger(trainer.FinishAllCost(building).cost, " ");
	}
	
	public void FinishAllClicked()
	{
		// The panel refreshes at once instead of waiting for the queue events.
		trainer.RequestFinishAll(building, false);
		UpdateAll();
	}
	
	public void ViewRecruitsClicked()
	{
		buildQueueArea.SetActive(false);
		recruitedUnitsArea.SetActive(true);
		recruitsScrollView.ResetPosition();
	}
	
	public void ViewQueueClicked()
	{
		buildQueueArea.SetActive(true);
		recruitedUnitsArea.SetActive(false);
		buildQueueContainer.ResetPosition();
	}

	private void HandleJobDeleted(object sender, BuildQueue.BuildQueueEventArgs e)
	{
        GUIUnitCard unitCard;
        // If the removed job was the head, its card is currentlyBuilding, and ReturnCard only
        // hides it.
        if (displayedUnitCards.TryGetValue(e.template, out unitCard))
        {
            ReturnCard(unitCard);
            buildQueueGrid.repositionNow = true;
            displayedUnitCards.Remove(e.template);
        }
        else
        {
            Debug.LogError("HandleJobDeleted. No displayedUnitCard for template: " + e.template.name);
        }
        // Rebuilds the templates, queue and recruits after a job is gone.
        UpdateAll();
    }

	private void HandleJobUpdated(object sender, BuildQueue.BuildQueueEventArgs e)
	{
		GameData.UnitTemplate unitTemplate = e.template;
		GameData.BuildJob job = buildQueue.GetJob(unitTemplate);

        GUIUnitCard unitCard;
        if (displayedUnitCards.TryGetValue(e.template, out unitCard))
        {
            // Only the count on the existing card changes. The queue cards are not rebuilt, and
            // recruit cards are recreated.
            displayedUnitCards[unitTemplate].UnitCount = job.Count;
        }
        else
        {
            Debug.LogWarning("HandleJobUpdated. No displayedUnitCard for template: " + unitTemplate.name);
        }

		UpdateTimers();
		UpdateTemplates();
		ReturnCards(recruitsGrid.gameObject);
		PopulateRecruitedUnits();
		SetTitle();
	}
	
	private void HandleJobCreated(object sender, BuildQueue.BuildQueueEventArgs e)
	{
		UpdateAll();
	}
	
	private void HandleCurrentJobChanged(object sender, BuildQueue.BuildQueueEventArgs e)
	{
        GameData.UnitTemplate unitTemplate = e.template;

        // A template that already has a card is handled as a deletion first, which also runs
        // UpdateAll, before it becomes the head job.
        if (displayedUnitCards.ContainsKey(unitTemplate))
        {
            HandleJobDeleted(sender, e);
        }

        Realm realm = Singleton<BaseBuildingManager>.Instance.CurrentRealm;
		GameData.BuildJob job = buildQueue.GetJob(e.template);
		int upgradeLevel = realm.TechnologyManager.GetUnitLevel(unitTemplate);
		int unitCount = job.Count;

		// When the build area is hidden and jobs exist, it is shown, which creates
		// currentlyBuilding, and then configured. Otherwise the existing head card is relabeled in
		// place.
		if (!buildQueueShowing && buildQueue.Count > 0)
		{
            SetBuildAreaVisibility(true);
            SetupCard(currentlyBuilding, unitTemplate, upgradeLevel, unitCount);
		}
		else
		{
			currentlyBuilding.Level = upgradeLevel;
			currentlyBuilding.UnitCount = unitCount;
			currentlyBuilding.UserData = unitTemplate;
		}
        // NOTE displayedUnitCards had not been updated in the case of buying more of the same unit and
        // there was no current job, so we don't have a condition for updating that here

        if (!displayedUnitCards.ContainsKey(unitTemplate))
        {
            displayedUnitCards.Add(unitTemplate, currentlyBuilding);
        }

		UpdateTimers();
		UpdateTemplates();
		SetTitle();
	}
	
	private void ReturnCard(GUIUnitCard card)
	{
		// Removes every handler that any card role attaches, so a card can later serve as
		// template, queue or recruit card. Removing a handler that was never attached does
		// nothing.
		card.InfoButtonClicked -= HandleInfoButtonClicked;
		card.Click -= BuildButtonClicked;
		card.Click -= TemplateButtonClicked;
		card.Click -= RemoveUnitFromBuilding;
		card.Hold -= BuildButtonClicked;
		card.Hold -= TemplateButtonClicked;
		card.Reset();
		card.unitIcon.enabled = true;

		// The head card is hidden and marked unconfigured so the next SetupCard sets it up again.
		// All other cards are released.
		if (currentlyBuilding != null && card == currentlyBuilding)
		{
			NGUITools.SetActive(currentlyBuilding.gameObject, false);
			isCurrentlyBuildingSetup = false;
		}
		else
		{
			GUIUnitCard.Release(card);
		}
	}
		
	private void ReturnCards(GameObject go)
	{
		if (go != null)
		{
			// Passing true also collects inactive cards.
			GUIUnitCard[] remainingCards = go.GetComponentsInChildren<GUIUnitCard>(true);
			for(int i = 0, iMax = remainingCards.Length; i < iMax; ++i)
			{
				ReturnCard(remainingCards[i]);
			}
		}
	}
	
	/// <summary>
	/// Stops the card sending train or stop requests, while its info button stays wired.
	/// </summary>
	public void DisableTemplateButton(GUIUnitCard card)
	{
		if (card == null) return;
		card.Click -= TemplateButtonClicked;
		card.Hold -= TemplateButtonClicked;
		card.Click -= BuildButtonClicked;
		card.Hold -= BuildButtonClicked;
	}	
	
	private void TemplateButtonClicked(object sender, System.EventArgs e)
	{
		if (isAddUnitProcessing)
		{
			Debug.LogWarning("Barracks is already processing add");
			return;
		}
		isAddUnitProcessing = true;
		
		GUIUnitCard unitCard = sender as GUIUnitCard;

		if (unitCard != null && unitCard.UserData != null)
		{
			GameData.UnitTemplate template = unitCard.UserData as GameData.UnitTemplate;
			if(template != null)
			{
				// Trains at the level shown on the card, which PopulateTemplates set from the
				// realm's technology level.
				trainer.RequestTrainUnit(building, template, unitCard.Level);
				UpdateTimers();
			}
		}
		isAddUnitProcessing = false;
	}
	
	private void BuildButtonClicked(object sender, System.EventArgs e)
	{
		if (isRemoveUnitProcessing)
		{
			Debug.LogWarning(building.template.name + " is already processing remove");
			return;
		}
		isRemoveUnitProcessing = true;
		
		GUIUnitCard unitCard = sender as GUIUnitCard;
		if (unitCard != null && unitCard.UserData != null)
		{
			GameData.UnitTemplate template = unitCard.UserData as GameData.UnitTemplate;
			if(template != null)
			{
				// The minus button on a queue card stops training that template in this building.
				trainer.RequestStopTraining(building, template);
			}
		}
		isRemoveUnitProcessing = false;
	}
	
	private void RemoveUnitFromBuilding(object sender, System.EventArgs e)
	{
		GUIUnitCard unitCard = sender as GUIUnitCard;
		// The coroutine runs through the HUD manager found in the parent hierarchy.
		HUD.StartCoroutine(ConfirmAndRemoveUnit(unitCard));		
	}
	
	private System.Collections.IEnumerator ConfirmAndRemoveUnit(GUIUnitCard card)
	{
		bool deleteUnit = !shouldConfirmUnitRemoval;
		
		if(shouldConfirmUnitRemoval)
		{
			Coroutine<PopUpDialogBox.Button> removeprotectiondialogue = HUD.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog("buildUnitsDialog.confirmDelete.title", "buildUnitsDialog.confirmDelete.msg", "Yes", "Cancel", true));
			yield return removeprotectiondialogue.coroutine;

			// Only the first dialog button, labelled "Yes", confirms. Any other result leaves the
			// units in place.
			deleteUnit = (removeprotectiondialogue.Value == PopUpDialogBox.Button.Button1);
		}
		
		if(deleteUnit)
		{
			Realm realm = PlayerDataManager.Instance.GetActiveRealm();
			
			shouldConfirmUnitRemoval = false;
			if (card != null && card.UserData != null)
			{
				GameData.UnitTemplate template = card.UserData as GameData.UnitTemplate;
				// Each confirmation removes a single stationed unit of the card's template. A card
				// showing 3 drops to 2; a card showing 1 is returned and the grid is re-laid out.
				IList<GameData.UnitInstance> units = realm.UnitManager.FindUnitsByLocation(building.id);
				for (int i = 0; i < units.Count; i++)
				{
					if (units[i].templateId == template.id)
					{
						realm.UnitManager.RemoveUnit(units[i]);
						UpdateTemplates();
                        UpdateEmptyOrFullLabel();
						UpdateNoRecruitsLabel();
						
						if(card.UnitCount > 1)
						{
							card.UnitCount -= 1;
						}
						else 						
						{
							ReturnCard(card);
							recruitsGrid.repositionNow = true;
						}
                        SetTitle();
                        break;
					}
				}
			}
		}
	}
	
	private void SetBuildAreaVisibility(bool queueIsShowing)
	{
		// The two areas are mutually exclusive: the queue area when jobs exist, the empty-or-full
		// message otherwise.
		NGUITools.SetActive(emptyOrFullArea.gameObject, !queueIsShowing);
		NGUITools.SetActive(buildingArea.gameObject, queueIsShowing);
		buildQueueShowing = queueIsShowing;
        if (buildQueueShowing)
        {
            // The head card is created lazily under its own parent, not in the queue grid.
            if (currentlyBuilding == null)
            {
                currentlyBuilding = GUIUnitCard.Create(currentlyBuildingParent.transform);
            }
        }
        else if (currentlyBuilding != null)
		{
			ReturnCard(currentlyBuilding);
            GUIUnitCard.Release(currentlyBuilding);
			currentlyBuilding = null;
		}
	}
			
	private void DeactivateBuildArea()
	{
		// Runs only for an empty queue; otherwise it logs and changes nothing.
		if (buildQueue.Count > 0)
		{
			Debug.LogWarning("Build queue isn't empty.");
			return;
		}

		if (currentlyBuilding != null)
		{
			// The head card is returned before SetBuildAreaVisibility(false) releases it.
			ReturnCard(currentlyBuilding);
		}

        SetBuildAreaVisibility(false);

		dwarfEmptyOrFullSprite.gameObject.SetActive(false);
		humanEmptyOrFullSprite.gameObject.SetActive(false);
		teguEmptyOrFullSprite.gameObject.SetActive(false);
		// Exactly one faction art sprite is shown for the three handled factions, and none for any
		// other faction.
		switch (PlayerDataManager.Instance.GetActiveRealm().faction)
		{
			case GameData.Faction.DWARVES: dwarfEmptyOrFullSprite.gameObject.SetActive(true); break;
			case GameData.Faction.HUMANS: humanEmptyOrFullSprite.gameObject.SetActive(true); break;
			case GameData.Faction.TEGU: teguEmptyOrFullSprite.gameObject.SetActive(true); break;
        }
        UpdateEmptyOrFullLabel();
    }

    private void UpdateEmptyOrFullLabel()
    {
        // Any free storage means the queue is simply empty. Zero storage shows the full message
        // with the building's name.
        if (building.AvailableUnitStorage() > 0)
        {
            emptyOrFullLabel.text = Localization.Get(queueEmptyKey);
        }
        else
        {
            emptyOrFullLabel.text = string.Format(Localization.Get(barracksFullKey), building.template.name);
        }
    }

    /// <summary>
    /// Determines if the given realm has enough resources to build a unit.
    /// </summary>
    /// <param name="realm">the realm</param>
    /// <param name="template">the unit template</param>
    /// <returns>whether the given realm has enough resources</returns>
    private bool CanAffordUnit(Realm realm, GameData.UnitTemplate template)
	{
		// Checks every resource cost at the realm's current unit level. The &= keeps the result
		// false once any cost exceeds the stored amount, and an empty cost list returns true.
		bool canAfford = true;
		int level = realm.TechnologyManager.GetUnitLevel(template);
		List<GameData.ResourceCost> resourceCosts = template.getResourceCostsForLevel(level);
		for (int i = 0; i < resourceCosts.Count; i++)
		{
			GameData.ResourceCost resourceCost = resourceCosts[i];
			canAfford &= resourceCost.cost <= realm.data.GetStoredQuantity(resourceCost.resource);
		}
		return canAfford;
	}

    private bool CanBuildUnit(Realm realm, GameData.UnitTemplate template)
    {
        // Both conditions must hold. For example, with 3 free storage and a storageCost of 4, the
        // unit cannot be built even if the barracks level allows it.
        bool canBuildUnit = realm.TechnologyManager.CanBarracksTrainUnit(building.level, template);
        canBuildUnit &= building.AvailableUnitStorage() >= template.storageCost;
        return canBuildUnit;
    }
    
    /// <summary>
    /// Represents the trainable units (displayed in blue in the UI). 
    /// </summary>
    private void PopulateTemplates()
	{
		Realm realm = PlayerDataManager.Instance.GetActiveRealm();					
		// Passing null returns a list of template and count pairs. Only the template from each
		// pair is used here.
		List<Tuple<GameData.UnitTemplate, int>> ownedUnits = realm.UnitManager.GetUnitCounts(null);
		float width = templatesGrid.cellWidth;
		float height = templatesGrid.cellHeight;
		int index = 0;

		for (int i = 0, count = ownedUnits.Count; i < count; ++i)
		{
			GameData.UnitTemplate unitTemplate = ownedUnits[i].First;
            // Heroes can't be built at barracks; 'ignore' tag denotes units that can't be built in the game at all
			if (unitTemplate.HasAnyTag("hero", "ignore"))
				continue;
			// Bastions skip templates tagged "no_bastion".
			if(building.template.HasTag("bastion") && unitTemplate.HasTag("no_bastion"))
				continue;
			// While an FUXManager exists and is incomplete, the loop stops after the first card,
			// so only one template is offered.
			if(Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete && templateCards.Count > 0)
				break;
			GUIUnitCard card = GUIUnitCard.Create(templatesGrid.transform);
			card.Width = (int) templateCardSize.x;
			card.Height = (int) templateCardSize.y;
			card.UserData = unitTemplate;
			templateCards.Add(card);
			card.SetIcon(unitTemplate);
			card.IsButton = false;
			card.ShowInfoIcon = true;
			card.InfoButtonClicked += HandleInfoButtonClicked;
			card.Click += TemplateButtonClicked;
			card.Hold += TemplateButtonClicked;
			card.IncrementDepth(depthOffset);
            // Names the cards "000", "001" and so on, in creation order.
            card.name = index++.ToString("D3");

            // Level
            int level = realm.TechnologyManager.GetUnitLevel(unitTemplate);
            card.Level = level;
            card.LevelHeight = GUIUnitCard.LevelPosition.High;
            card.ShowLevel = true;
 
            // Heal cost
            List<GameData.ResourceCost> healCosts = unitTemplate.GetAttrsByLevel(level).buildCosts;
            if (healCosts.Count > 0)
            {
                card.HealCost = healCosts[0];
            }

            // Sets the initial state. UpdateTemplates later switches the same cards between
            // enabled and greyed out.
            if (CanBuildUnit(realm, unitTemplate))
			{
				card.IsButton = true;
                card.SetButtonType(GUIUnitCard.ButtonType.Plus);
                card.ShowHealingCost = true;
			}
			else
			{
				card.SetGreyedOut(true);
				if(!realm.TechnologyManager.CanBarracksTrainUnit(building.level, unitTemplate))
				{				
					card.NeedsBuildingUpgrade(true, building.template.name, unitTemplate.GetRequiredBarracksLevel());
                    card.ShowHealingCost = false;
                    card.ShowLevel = false;
                }
				//No room in the barracks for this unit
				else if(building.AvailableUnitStorage() < unitTemplate.storageCost)
                {
                    card.ShowHealingCost = false;
                    card.ShowLevel = false;
                    card.buildingLevelLabel.text = string.Format(Localization.Get("buildUnitsDialog.notEnoughRoom"), building.template.name);
                    card.ShowBuildingLevelLabel = true;
                }
			}

			// The grid cell grows to the largest card, but never shrinks below its configured
			// size.
			if (card.Width > width)
				width = card.Width;

			if (card.Height > height)
				height = card.Height;
		}
		
		templatesGrid.cellWidth = width;
		templatesGrid.cellHeight = height;
		SetTemplatesBarracksFull();
		
		// A one-shot callback resets the scroll view after the grid has been laid out, then
		// removes itself.
		templatesGrid.onReposition = delegate() {
			templatesScrollView.ResetPosition();
			templatesGrid.onReposition = null;
		};
		templatesGrid.repositionNow = true;
	}
	
	private void HandleInfoButtonClicked(object sender, System.EventArgs e)
	{
		GUIUnitCard card = sender as GUIUnitCard;

		if (card != null && card.UserData != null)
		{
			GameData.UnitTemplate template = card.UserData as GameData.UnitTemplate;
			if (template != null)
			{
				// The dialog opens in view mode rather than upgrade mode, and its back button
				// returns to the Training panel.
				UpgradeUnitDialog upgradeDlg = Manager.UnitInfoAndUpgradeDialog;
				if (upgradeDlg != null)
				{
					upgradeDlg.UnitTemplate = template;
					upgradeDlg.IsInUpgradeMode = false;
					upgradeDlg.SetBackButtonTarget(RealmViewHUDManager.Panels.Training);
					Manager.SwapWithNoEffects(RealmViewHUDManager.Panels.Training, RealmViewHUDManager.Panels.UpgradeTroopsDialog);
				}
			}
		}
	}
	
	private void SetTemplatesBarracksFull()
	{
		// The overlay appears only when storage is exactly 0. Unity's conversion to bool skips
		// redFullLabel when it is not assigned.
		if (building.AvailableUnitStorage() == 0)
		{
			NGUITools.SetActive(templateAreaBarracksFull, true);
			availableUnitsLabel.gameObject.SetActive(false);
			if(redFullLabel)
				redFullLabel.text = string.Format(Localization.Get(barracksFullKey), building.template.name);
		}
		else
		{
			if(NGUITools.GetActive(templateAreaBarracksFull))
				NGUITools.SetActive(templateAreaBarracksFull, false);

			availableUnitsLabel.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Updates the trainable units (displayed in blue in the UI).
	/// These cards separated from the queue and recruited units to simplify lifetime management.
	/// </summary>
	private void UpdateTemplates()
	{
		GUIUnitCard card;
		 
		Realm realm = Singleton<BaseBuildingManager>.Instance.CurrentRealm;
		for(int i = 0, count = templateCards.Count; i < count; i++)
		{
			card = templateCards[i];
			GameData.UnitTemplate template = card.UserData as GameData.UnitTemplate;
			if (template != null)
			{
                if (CanBuildUnit(realm, template))
                {
                    // A buildable card is re-enabled unless an FUXManager exists with
                    // FUX_DontReenableUnitCards set and the card is already greyed out. In that
                    // case it falls through and stays greyed.
                    if (!Singleton<FUXManager>.Exists() || !Singleton<FUXManager>.Instance.FUX_DontReenableUnitCards || !card.GetGreyedOut()) // for FUX, unit should not be clickable once the player can can't afford it and they needed to buy a new unit
                    {
                        card.SetGreyedOut(false);
                        card.IsButton = true;
                        card.SetButtonType(GUIUnitCard.ButtonType.Plus);
                        card.NeedsBuildingUpgrade(false, building.template.name);
                        card.ShowLevel = true;
                        card.ShowHealingCost = true;
                        continue;
                    }
                }

                // Reached for cards that cannot be built or are held greyed by the FUX rule. The
                // latter get no reason label, because both checks below pass for them.
                card.SetGreyedOut(true);
				card.IsButton = false;
                card.SetButtonType(GUIUnitCard.ButtonType.None);
                if (!realm.TechnologyManager.CanBarracksTrainUnit(building.level, template))
                {
                    card.NeedsBuildingUpgrade(true, building.template.name, template.GetRequiredBarracksLevel());
                    card.ShowHealingCost = false;
                    card.ShowLevel = false;
                }
                //No room in the barracks for this unit
                else if (building.AvailableUnitStorage() < template.storageCost)
                {
                    card.ShowHealingCost = false;
                    card.ShowLevel = false;
                    card.buildingLevelLabel.text = string.Format(Localization.Get("buildUnitsDialog.notEnoughRoom"), building.template.name);
                    card.ShowBuildingLevelLabel = true;
                }
            }
		}
		// Keeps the barracks-full overlay in step with the storage used by the cards above.
		SetTemplatesBarracksFull();
	}

	/// <summary>
	/// Represents the buildable units in the currently building section (displayed in orange in the UI).
	/// </summary>
	private void SetupCard(GUIUnitCard card, GameData.UnitTemplate template, int level, int count)
	{
		// Handlers are added with +=, so this skip keeps the reused head card from getting
		// duplicate Click and Hold subscriptions.
		if (card == currentlyBuilding && isCurrentlyBuildingSetup)
			return;
		card.Width = (int) templateCardSize.x;
		card.Height = (int) templateCardSize.y;
		card.SetBackground(template);
		card.SetIcon(template);
		card.IsSelected = false;
		card.Level = level;
		card.ShowLevel = true;
		card.IsButton = true;
        card.SetButtonType(GUIUnitCard.ButtonType.Minus);
        card.Click += BuildButtonClicked;
		card.Hold += BuildButtonClicked;
		card.UserData = template;
		card.ShowUnitCounter = true;
		card.ShowInfoIcon = false;
		card.UnitCount = count;
		card.IncrementDepth(depthOffset);

		if (card == currentlyBuilding)
		{
			card.LevelHeight = GUIUnitCard.LevelPosition.High;
			// While an FUXManager exists and is incomplete, the head card cannot be clicked.
			if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete)
			{
				card.SetButtonType(GUIUnitCard.ButtonType.None);
				card.IsButton = false;
			}
			NGUITools.SetActive(currentlyBuilding.gameObject, true);
			isCurrentlyBuildingSetup = true;
		}
	}

	private void SetTitle()
	{
		// For example, a capacity of 10 with 4 free slots gives a title such as "<title> 6/10".
		int unitCount = building.GetUnitCapacity() - building.AvailableUnitStorage();	//current recruited units
		string temp = string.Format("{0} {1}/{2}", Localization.Get(TITLE_LOC), unitCount,building.GetUnitCapacity());
		title.text = temp;
	}
	
	/// <summary>
	/// Represents all the units in the build queue (displayed in orange in the UI).
	/// </summary>
	private void PopulateBuildArea()
	{
		BarracksBuildQueue grid = buildQueueGrid;
		Realm realm = PlayerDataManager.Instance.GetActiveRealm();
        
		SetTitle();

		UpdateTimers();
		 
		// An empty queue switches to the empty-or-full message instead of showing cards.
		if (buildQueue.Count == 0)
		{	
			DeactivateBuildArea();
        }
		else
		{
			// Index 0 is the head job, and it always goes on currentlyBuilding.
			GameData.BuildJob job = buildQueue[0];

			GameData.UnitTemplate unitTemplate = job.Template;
			int upgradeLevel = realm.TechnologyManager.GetUnitLevel(unitTemplate);
			int unitCount = job.Count;
			if (!buildQueueShowing)
			{
				SetBuildAreaVisibility(true);
			}
			SetupCard(currentlyBuilding, unitTemplate, upgradeLevel, unitCount);
			
			// The first card has been set up so track it
			if (!displayedUnitCards.ContainsKey(unitTemplate))
			{
				displayedUnitCards.Add(unitTemplate, currentlyBuilding);
			}
			
			// Set up the next cards in the queue, but only bother showing the first 6. The rest will port in as the BuildQueue shrinks
			int maxVisibleItems = 6;
			int buildQueueCount = buildQueue.Count;
			// Starts at 1 because the head job is already shown, so at most five more cards
			// appear. A queue of 9 shows indices 1 to 5.
			for (int i = 1, iMax = Mathf.Min(maxVisibleItems, buildQueueCount); i < iMax; ++i)
			{
				job = buildQueue[i];
				unitTemplate = job.Template;
				unitCount = job.Count;

				GUIUnitCard card = null;

				// See if we've seen this card before
				if (displayedUnitCards.TryGetValue(unitTemplate, out card)) // this means that we're creating a duplicate
                {
					card.UnitCount = unitCount;
                    // When a card already exists for the template, the counter restarts just below
                    // that card's number. For a card named "09999998", the next new card becomes
                    // "09999997".
                    nextCardIndex = int.Parse(card.gameObject.name)-1;	//we need the duplicates on the right ID so that the first in the queue is first
				}
				else
				{
					card = GUIUnitCard.Create(grid.transform);
					card.gameObject.name = nextCardIndex.ToString("D8");
					upgradeLevel = realm.TechnologyManager.GetUnitLevel(unitTemplate);
					SetupCard(card, unitTemplate, upgradeLevel, unitCount);
					displayedUnitCards.Add(unitTemplate, card);
					nextCardIndex -= 1;
					// A new card means a new layout is needed.
					buildQueueGrid.Reposition();
                    buildQueueContainer.ResetPosition();
                }
			}
		}
	}
	
	/// <summary>
	/// Represents actually recruited units (displayed in green UI).
	/// </summary>
	public void PopulateRecruitedUnits()
	{
		Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		
		IList<GameData.UnitInstance> recruitedUnits = realm.UnitManager.FindUnitsByLocation(building.id);
		
		// Counts stationed units per template. Every entry is at least 1, so each card shows its
		// counter.
		Dictionary<GameData.UnitTemplate, int> amounts = new Dictionary<GameData.UnitTemplate, int>();
		for( int i = 0; i < recruitedUnits.Count; ++i )
		{
			if ( amounts.ContainsKey(recruitedUnits[i].template) )
			{
				amounts[recruitedUnits[i].template] += 1;
			}
			else
			{
				amounts[recruitedUnits[i].template] = 1;
			}
		}
		
		UpdateNoRecruitsLabel();

		float width = templateCardSize.x;
		foreach (KeyValuePair<GameData.UnitTemplate, int> pair in amounts)
		{
            GameData.UnitTemplate template = pair.Key;
			GUIUnitCard card = GUIUnitCard.Create(recruitsGrid.transform);
			card.UserData = template;
			card.SetIcon(template);
			// While an FUXManager exists and is incomplete, recruit cards are read-only. Otherwise
			// their minus button starts the removal dialog.
			if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete)
			{
				card.IsButton = false;
				card.ShowInfoIcon = false;
                card.SetButtonType(GUIUnitCard.ButtonType.None);
			}
			else
			{
				card.IsButton = true;
				card.ShowInfoIcon = false;
                card.SetButtonType(GUIUnitCard.ButtonType.Minus);
                card.Click += RemoveUnitFromBuilding;
			}
			// The level is shown only for templates the realm can currently train.
			if (realm.TechnologyManager.CanTrainUnit(template))
			{
				card.Level = realm.TechnologyManager.GetUnitLevel(template);
				card.ShowLevel = true;
			}
			// With at least one recruit, the cell width becomes the card width plus 10. With none,
			// it stays at the card width.
			width = templateCardSize.x + 10;
			card.SetSize((int)templateCardSize.x, (int)templateCardSize.y);
			int amount = pair.Value;
			if (amount > 0)
			{
				card.UnitCount = amount;
				card.ShowUnitCounter = true;
			}
		}
		recruitsGrid.cellWidth = width;
		recruitsGrid.repositionNow = true;
		recruitsScrollView.ResetPosition();
	}
	
	private void UpdateNoRecruitsLabel()
	{
		Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		 
		// Queries the realm again rather than reusing a count, so it is also correct right after a
		// removal.
		IList<GameData.UnitInstance> recruitedUnits = realm.UnitManager.FindUnitsByLocation(building.id);
		if(recruitedUnits.Count == 0)
		{
			noRecruitedUnitsLabel.gameObject.SetActive(true);
			noRecruitedUnitsLabel.text = string.Format(Localization.Get("buildUnitsDialog.storageEmpty"), building.template.name);
		}
		else
			noRecruitedUnitsLabel.gameObject.SetActive(false);
	}

    private RealmViewHUDManager _hud = null;
    private RealmViewHUDManager HUD
    {
        get
        {
            // The HUD is looked up from the parent hierarchy the first time it is needed, then
            // cached.
            if (_hud == null)
            {
                _hud = this.GetComponentInParent<RealmViewHUDManager>();
            }
            return _hud;
        }
    }

    public void SelectNextBuilding()
    {
		// Wraps to the first building after the last one. If the current building is not in the
		// list, IndexOf returns -1 and the first building is chosen.
		int nextIndex = otherBuildings.IndexOf(building) + 1;
		if(nextIndex >= otherBuildings.Count)
			nextIndex = 0;
		CleanUpAndSelect(otherBuildings[nextIndex]);
    }

    public void SelectPreviousBuilding()
    {
		// Wraps to the last building before the first one. With 3 buildings and the current one at
		// index 0, index 2 is chosen. A building not in the list also lands on the last entry.
		int nextIndex = otherBuildings.IndexOf(building) - 1;
		if(nextIndex < 0)
			nextIndex = otherBuildings.Count - 1;
		CleanUpAndSelect(otherBuildings[nextIndex]);
    }


	/// <summary>
	/// Selects the barrack
	/// </summary>
	/// <param name='b'>
	/// b is barrack
	/// </param>
	private void CleanUpAndSelect(GameData.BuildingInstance b)
	{
		//deselect the old building
		((BaseBuildingInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DeselectBuildings(false);
		//select the new one
		((BaseBuildingInputStateController)Singleton<InputManager>.Instance.CurrentStateController).SelectBuilding(b.buildingTile, false);
		// The input controller's selection is switched first, then the panel tears down and
		// rebinds. SpecialBuildingSetup is called directly because there is no Show transition to
		// trigger it.
		CleanUp();
		SetSelectedBuilding(b);
		SpecialBuildingSetup();
	}
}
