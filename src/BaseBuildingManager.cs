/*
 * Owns one set of base controllers for the current realm: resources, construction, unit training,
 * unit upgrades, spell upgrades and call-to-action popups. It sorts the realm's buildings into
 * those controllers by tag and status, and ticks them from Update. Init rebuilds everything only
 * when the player's active realm has changed; otherwise it just re-adds training popups.
 * InitForBattle prepares only the training side. Nothing is ticked until one of the two init paths
 * sets isActivelyProcessing, and ExitState clears it again. The selection list is kept in step
 * with the GUIManager building events that Init subscribes to.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using GarleVel.Realm;
using GarleVel.Player;
using GameData;
using GarleVel;

public class BaseBuildingManager : Singleton<BaseBuildingManager>
{
	// Members
	Realm currentRealm;
	/// <summary>
	/// Gates Update: controllers are ticked only while this is true. It is set at the end of Init
	/// and InitForBattle and cleared by ExitState.
	/// </summary>
	bool isActivelyProcessing = false;
	/// <summary>
	/// Set by Init and InitForBattle and never cleared in this class.
	/// </summary>
	bool isInitialized = false;
	
	// Systems
	ResourceController resourceController = new ResourceController();
	/// <summary>
	/// When Init sees a new realm, it replaces the construction, unit upgrade and spell upgrade
	/// controllers with new instances. The resource and training controllers are instead emptied in
	/// place by ClearControllers.
	/// </summary>
	ConstructionController constructionController = new ConstructionController();
	UnitTrainingController trainingController = new UnitTrainingController();
	UnitUpgradeController unitUpgradeController = new UnitUpgradeController();
	SpellUpgradeController spellUpgradeController = new SpellUpgradeController();
	CallToActionController callToActionController = new CallToActionController();
    
    // Reference copy of stronghold instance
    BuildingInstance stronghold;

	/// <summary>
	/// Holds the data records of buildings the GUI reports as selected; BuildingSelected and
	/// BuildingDeselected keep each record at most once.
	/// </summary>
	private List<BuildingInstance> mSelectedBuildings = new List<BuildingInstance>();

	[HideInInspector]
	public bool ignoreKeyboard = false;
	
	public Realm CurrentRealm
	{
		get {
			return currentRealm;
		}
	}

	/// <summary>
	/// Returns the live list, not a copy, so changes made by callers alter the selection itself.
	/// </summary>
	public List<BuildingInstance> selectedBuildings
	{
		get {
			return mSelectedBuildings;
		}
	}

	public bool AreBuildingsSelected
	{
		get {
			return mSelectedBuildings.Count > 0;
		}
	}

	public bool IsBuildingSelected(BuildingInstance building)
	{
		return mSelectedBuildings.Contains(building);
	}

	// Systems
	public ResourceController resources
	{
		get {
			return resourceController;
		}
	}

	public ConstructionController constructor
	{
		get {
			return constructionController;
		}
	}

	public UnitTrainingController trainer
	{
		get {
			return trainingController;
		}
	}

	public UnitUpgradeController unitUpgrade
	{
		get {
			return unitUpgradeController;
		}
	}

    public SpellUpgradeController spellUpgrade
	{
		get {
			return spellUpgradeController;
		}
	}

	public CallToActionController callToAction
	{
		get {
			return callToActionController;
		}
	}
	
	public bool IsActivelyProcessing
	{
		get {
			return isActivelyProcessing;
		}
	}
	
	public bool IsInitialized
	{
		get {
			return isInitialized;
		}
	}
	
	/// <summary>
	/// Returns 0 with a warning when no realm is set or when AddBuilding has not yet seen a
	/// stronghold-tagged building.
	/// </summary>
	public int GetStrongholdLevel()
	{
		int strongholdLevel = 0;
		// Requires Realm to be set and there to be a Stronghold on the map
		if (currentRealm != null && stronghold != null)
		{
			strongholdLevel = stronghold.level;
		}
		else
		{
			Debug.LogWarning("Realm not set or no Stronghold on map.");
		}
		return strongholdLevel;
	}
	
	/// <summary>
	/// Sets up training for a battle. Only bastion-tagged buildings are handed to the trainer; the
	/// stronghold reference and the other controllers are not refilled here.
	/// </summary>
	public void InitForBattle()
	{
		// Must come before ClearControllers, which reads CurrentRealm.data.
		currentRealm = Singleton<GameManager>.Instance.CurrentRealm;
		
		// Clear existing data
		ClearControllers();
		
		// Replaces the realm data that ClearControllers just set with the data of the player's
		// active realm.
		resourceController.RealmData = PlayerDataManager.Instance.GetActiveRealm().data;
		
		isInitialized = true;
		 
		List<GameData.BuildingInstance> allBuildings = (Singleton<GameManager>.Instance.CurrentRealm.BuildingManager.FindAllBuildings());
		for (int i = 0; i < allBuildings.Count; ++i)
		{
			GameData.BuildingInstance building = allBuildings[i];
			// A negative tile coordinate on either axis marks a building as off the map, and it is
			// removed from the realm before the bastions are collected.
			if (building.mapTilePosX < 0 || building.mapTilePosY <0)
			{
				Singleton<GameManager>.Instance.CurrentRealm.BuildingManager.RemoveBuildingById(building.id);
			}
		}
		
		List<BuildingInstance> bastionBuildings = Singleton<GameManager>.Instance.CurrentRealm.BuildingManager.FindAllBuildingsByTag("bastion");
		for (int i = 0; i < bastionBuildings.Count; ++i)
		{
			trainer.AddBuilding(bastionBuildings[i]);
		}
		
		trainer.StartTraining();
		
		isActivelyProcessing = true;
	}
	
	/// <summary>
	/// Handlers are added on every call; the Contains checks in BuildingSelected and
	/// BuildingDeselected keep repeated events from duplicating selection entries. The full rebuild
	/// runs only when the active realm differs from the stored one.
	/// </summary>
	public void Init()
	{
		GUIManager.Instance.OnBuildingSelected += BuildingSelected;
		GUIManager.Instance.OnBuildingDeselected += BuildingDeselected;

		Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		if (realm != currentRealm)
		{
			// Assigned before ClearControllers so that its reset of RealmData uses the new realm.
			currentRealm = realm;
			
			// Clear existing data
			ClearControllers();
			constructionController = new ConstructionController();
			unitUpgradeController = new UnitUpgradeController();
			spellUpgradeController = new SpellUpgradeController();
			stronghold = null;
			mSelectedBuildings.Clear();
			
			// Initialize...
			List<BuildingInstance> allBuildings = (currentRealm.BuildingManager.FindAllBuildings());

			for (int i = 0; i < allBuildings.Count; i++)
			{
				BuildingInstance building = allBuildings[i];
				// The first pass registers finished buildings with the controllers. Of the
				// buildings still in progress, only upgrading academies are registered now, along
				// with gold-only or ironite-only storage buildings that are upgrading or
				// repairing.
				if (building.status != BuildingInstance.Status.Upgrading && 
				    building.status != BuildingInstance.Status.Constructing)
				{
					AddBuilding(building);
				}
				else if (building.status == BuildingInstance.Status.Upgrading && building.template.HasTag("academy"))
				{
					AddBuilding(building);
				}
                if (building.OnlyHasStorage(ResourceCurrency.GOLD) || building.OnlyHasStorage(ResourceCurrency.IRONITE))
                {
                    if (building.status == BuildingInstance.Status.Upgrading || building.IsRepairing)
                        AddBuilding(building);
                }
			}
			
			// Second pass resumes timers for buildings still in progress; decorations, workshops and
			// halflings under construction pass false as the decrement flag, as they take no worker.
			for (int i = 0; i < allBuildings.Count; i++)
			{
				BuildingInstance building = allBuildings[i];
				if (building.status == BuildingInstance.Status.Upgrading)
				{
					constructor.StartUpgrading(building, true);
				}
				else if (building.status == BuildingInstance.Status.Constructing)
				{
					bool decrement = true;
					if (building.template.HasTag("decoration") || building.template.HasTag("workshop") || building.template.HasTag("halfling"))
					{
						decrement = false;
					}
					constructor.StartConstruction(building, decrement);
				}
			}

			// Started after the first pass so that all collectors registered through AddBuilding
			// begin together.
			resourceController.StartAllCollectors();

			// Spend all pending spells/units/hero that this player has.
			PlayerAccount account = PlayerDataManager.Instance.GetAccount();
			if (account != null && account.PendingFulfillments != null)
			{
				IList<VirtualGoodFulfillment> fulfils = account.PendingFulfillments;
				for(int i = 0; i < fulfils.Count; ++i)
				{
					VirtualGoodFulfillment vgf = fulfils[i];
					// Only fulfillments for this realm are performed; the others are skipped here.
					if (vgf.realmId == currentRealm.id)
					{
						vgf.PerformAutomaticFulfillments();
					}
				}
			}
		}
		else
		{
			// Otherwise just add popups for existing buildings
			trainingController.AddPopupsToBuildings();
		}
		
		// Runs on both the rebuild path and the same-realm path.
		callToAction.Start();
		callToAction.ShowAllAppropriatePopups(false);

		isInitialized = true;
		isActivelyProcessing = true;
	}

	void BuildingSelected(Building building)
	{
		if (!IsBuildingSelected(building.Data))
		{
			mSelectedBuildings.Add(building.Data);
		}
	}

	void BuildingDeselected(Building building)
	{
		if (IsBuildingSelected(building.Data))
		{
			mSelectedBuildings.Remove(building.Data);
		}
	}
	
	/// <summary>
	/// Routes one building to a controller by the first matching rule, in this order: gold
	/// producer, ironite producer, workshop, training_center, academy, barracks/bastion/guild_hall,
	/// stronghold. A producer that is repairing falls through to the tag checks. The taunt_building
	/// check after the chain is separate and runs for any building.
	/// </summary>
	public void AddBuilding(BuildingInstance b)
	{
		if (b.DoesProduction(ResourceCurrency.GOLD) && !b.IsRepairing)
		{
			resourceController.AddGoldCollector(b);
		}
		else if (b.DoesProduction(ResourceCurrency.IRONITE) && !b.IsRepairing)
		{
			resourceController.AddIroniteCollector(b);
		}
		else if (b.template.HasTag("workshop"))
		{
			constructor.AddWorkshop(b);
		}
		else if (b.template.HasTag("training_center"))
		{
			unitUpgrade.AddBuilding(b);
		}
		else if (b.template.HasTag("academy"))
		{
			spellUpgrade.AddBuilding(b);
		}
		else if (b.template.HasAnyTag("barracks", "bastion", "guild_hall"))
		{
			IList<UnitInstance> units = currentRealm.UnitManager.FindUnitsByLocation(b.id);

			// The bulk store is tried first. On failure, units of the realm's faction are added
			// one by one, and adding stops at the first unit the store rejects, leaving the rest
			// out.
			bool added = b.AddUnitsToStore (units);

			if (!added)
			{
				Debug.LogError (string.Format ("Failed to add {0} units to building! Trying one at a time...", units.Count));
				UnitInstance unit;
				bool a = true;
				for (int i = 0, max = units.Count; i < max; ++i)
				{
					unit = units [i];
					if (unit.template.faction == currentRealm.faction)
					{
						a = b.AddUnitToStore (unit);

						if (!a)
						{
							break;
						}
					}
				}
			}
			
			// Guild halls get a warband but no trainer. StartTraining is called again for each
			// building added here.
			if (!b.template.HasTag("guild_hall"))
			{
				trainer.AddBuilding(b);
				trainer.StartTraining();
			}
			// Barracks request their warband with true as the second argument; bastions and guild
			// halls use GetBastionWarband instead.
			if (b.template.HasTag("barracks"))
			{
				currentRealm.UnitManager.GetBarracksWarband(b.id, true);
			}
			else
			{
				currentRealm.UnitManager.GetBastionWarband(b.id);
			}
		}
		else if (b.template.HasTag("stronghold"))
		{
            // A second stronghold with a different id is logged, yet the reference is still
            // replaced, so the last one added wins.
            if (stronghold != null && b.id != stronghold.id)
            {
                Debug.LogError("Stronghold already added to realm. Id: " + b.id);
            }
		    stronghold = b;
		}
		
		// special case for tauntCry, these don't get requests of their own

        if (b.template.HasTag("taunt_building"))
        {
            // only have it animate in since depth management was too much of a hassle
            HUDTauntCryPopup hud = (HUDTauntCryPopup)Singleton<BuildingPopupManager>.Instance.AttachNewPopup<HUDTauntCryPopup>(b.buildingTile, HUDTauntCryPopup.PrefabName());

			// The PlayerPrefs flag starts at 0, so the tutorial dialog below shows for the first
			// taunt building only, after which the flag is set to 1.
			hud.Mode = HUDTauntCryPopup.PopupMode.CRY;
			
			// show dialog the first time player receives a taunt.
			if(PlayerPrefs.GetInt("taunt.receiveTutorialComplete", 0) == 0)
			{
				Singleton<DialogManager>.Instance.ShowDialog(
					"tauntDialog.tutorial.title", 
					"tauntDialog.tutorial.receiving",
					"OK");
				// only show once
				PlayerPrefs.SetInt("taunt.receiveTutorialComplete", 1);
			}
        }
	}
	
	
	/// <summary>
	/// Collectors are stopped before they are removed, and training is stopped before trainers are
	/// cleared. RealmData is reset from CurrentRealm.data, so currentRealm must already be set.
	/// </summary>
	void ClearControllers()
	{
		resourceController.StopAllCollectors();
		resourceController.RemoveAllCollectors();
		resourceController.RealmData = CurrentRealm.data;
		
		trainer.StopAllTraining();
		trainer.ClearTrainers();
	}
	
	public void ExitState()
	{
		isActivelyProcessing = false;
	}

	/// <summary>
	/// Ticks all five timed controllers each frame while active. In the tilemap_battle_attack
	/// state, any running training is stopped on every frame.
	/// </summary>
	void Update()
	{
		if (isActivelyProcessing)
		{
			resources.Update();
			constructionController.Update();
			trainer.Update();
			unitUpgradeController.Update();
			spellUpgradeController.Update();
			
			if (Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_attack)
			{
				if (trainer.IsTraining)
				{
					trainer.StopAllTraining();
				}
			}
		}
	}
	
	/// <summary>
	/// Coroutine that sends a crystal change to the server and polls once per frame until the
	/// request completes. The sign of delta picks the transaction: delta = -25 gives SPEND with an
	/// amount of 25, delta = 40 gives ADD with 40, and 0 is sent as a SPEND of 0. Its last yielded
	/// value is true on success and false otherwise.
	/// </summary>
	System.Collections.IEnumerator UpdateCrystalsOnSever(int delta)
	{
		int absAmount = 0;
		CurrencyTransactionType type;
		if(delta > 0)
		{
			type = CurrencyTransactionType.ADD;
			absAmount = delta;
		}
		else
		{
			type = CurrencyTransactionType.SPEND;
			absAmount = -delta;
		}
		
		using(UpdateCurrencyRequest updater = new UpdateCurrencyRequest(
			GameData.ResourceCurrency.CRYSTAL,
			absAmount,
			type
		))
		{
			updater.SendToServer();
			while(!updater.IsComplete)
			{
				yield return null;
			}
			
			bool success = updater.response != null && updater.response.success;
			
			if(success)
			{
				PlayerAccount acct = PlayerDataManager.Instance.GetAccount();
				// Only spends update the crystal.spent stat; the balance is taken from the
				// response for both types.
				if(type == CurrencyTransactionType.SPEND)
				{
					acct.stats["crystal.spent"] = updater.response.totalSpent;
				}
				acct.UpdateCrystalBalance(updater.response.balance, CurrencySpend.Undefined);
				yield return true;
			}
			else
			{
				Debug.LogError(string.Format ("Failed to spend crystals: errCode={0}", updater.response != null ? (object)updater.response.errorCode : "no response"));
				yield return false;
			}
		}
	}

	/// <summary>
	/// Stops the call-to-action controller before the base singleton teardown.
	/// </summary>
	protected override void OnDestroy ()
	{
		callToAction.Stop ();
		
		base.OnDestroy ();
	}
}
