/*
 * Shows the player's realm slots, lets them pick one, and then either plays that realm, starts a
 * new realm in an empty slot, or pays crystals to move their battlegrounds allegiance to it. On
 * Show, any realm listed on the account but not yet cached is fetched in one bulk request, and
 * then PopulateSlotButtons sets each slot button to a realm, an open slot or a locked slot.
 * Clicking a slot goes through SelectRealm to SetSelectedRealm or SelectNone, which toggle the
 * info panels and start the SetBackground coroutine to swap the faction scenery. The switch flow
 * chains SwitchRealm, TrySwitchRealm and TrySpendSwitchCrystals as coroutines that confirm the
 * spend, check the balance, call the server, update the account and refresh the slots.
 * selectedRealm survives Hide, so a reopened dialog selects the last chosen realm again rather
 * than the active one.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using GameData;
using GarleVel.Realm;
using GarleVel.Player;
using Debug = UnityEngine.Debug;

public class ManageFactionDialog : HUDPrefabItem
{
	/// <summary>
	/// Inspector references for the detail panel, which SelectRealm, SetSelectedRealm and
	/// SelectNone show, hide and fill.
	/// </summary>
	[System.Serializable]
	public class Info
	{
		public ELNERO_UILabel 		selectedFactionLabel;
		public ELNERO_UILabel 		selectedFactionLocationLabel;
		public GameObject 		selectedFactionGuildContainer;
		public UISprite 		selectedFactionGuildSprite;
		public ELNERO_UILabel 		selectedFactionGuildLabel;
		public GUIUpdateXPBar 	xpBar;
		public GUIUpdateResourceBar	goldBar;
		public GUIUpdateResourceBar ironiteBar;
		public GUIUpdateResourceBar crystalBar;
		public ELNERO_UILabel		trophiesLabel;
		public GameObject 		playRealmInfoBox;
		public GameObject 		newRealmInfoBox;
		public GameObject 		selectedRealmXPResources;
		public GameObject 		startingRealmXPResources;
		public GameObject 		joinBGRealm;
		public GameObject 		switchBGRealm;
		public GameObject 		currentBGRealm;
		public ELNERO_UILabel		bgSwitchLabel;
	}
	
	/// <summary>
	/// One scenery object per faction plus a neutral one; after SetBackground finishes, only the
	/// chosen one is active.
	/// </summary>
	[System.Serializable]
	public class Backgrounds
	{
		public GameObject human;
		public GameObject dwarf;
		public GameObject tegu;
		public GameObject none;
	}

	/// <summary>
	/// Compared against the list index in PopulateSlotButtons, not slotNumber: with five buttons,
	/// empty ones at indices 0 to 2 become open slots and those at indices 3 and 4 become locked.
	/// </summary>
	private const int AVAILABLE_SLOTS = 3;

	public List<ManageFactionSlotButton> slotButtons;
	public Info info;
	public Backgrounds backgrounds;
	/// <summary>
	/// Slot number of the last clicked button, passed on by NewRealm; it stays 0 until a slot is
	/// clicked.
	/// </summary>
	private int selectedSlot;
	private Realm selectedRealm = null;
	private RealmViewHUDManager _hudManager;
	/// <summary>
	/// Looks up the HUD manager under GameManager on first use and caches it, looking it up again
	/// if the cached object has been destroyed.
	/// </summary>
	private RealmViewHUDManager hudManager { 
		get { 
			if(_hudManager == null) {
				_hudManager = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
			}
			return _hudManager;
		}
	}
	
	/// <summary>
	/// Stays false until the first SetBackground run completes, and the snowfall target reset in
	/// SetBackground is skipped until then.
	/// </summary>
	private bool shownOnce = false;
	public Realm SelectedRealm{get {return selectedRealm;}}

	/// <summary>
	/// Returns false at the first non-null identifier whose realm is not cached. Null entries are
	/// skipped, so an account with no identifiers, or only null ones, counts as fully loaded.
	/// </summary>
	private bool AllRealmsLoaded()
	{
		foreach(RealmIdentifier realmId in PlayerDataManager.Instance.GetAccount().realmIdentifiers.Values) {
			if(realmId == null) {
				continue;
			}

			if(PlayerDataManager.Instance.FindRealm(realmId.id) == null) {
				//decide when we don't have all the realms
				return false;
			}
		}
		
		return true;
	}
	
	public override void Show ()
	{
		base.Show();

		// On this path the buttons keep their previous state until LoadAllRealms finishes and
		// calls PopulateSlotButtons.
		if(!AllRealmsLoaded()) {
			StartCoroutine(LoadAllRealms());
		}
		else {
			//if all realms are cached, do not hold them up
			PopulateSlotButtons();
		}
		
		// Fires at once, even while the realm fetch is still running.
		Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.ManageFactions));
	}
	
	public void Refresh()
	{
		PopulateSlotButtons();
	}
	
	/// <summary>
	/// Finds the clicked slot through UIButton.current, so it only works when called from a button
	/// click handler. All highlights are cleared first so that only one slot stays selected.
	/// </summary>
	public void SelectRealm()
	{
		for(int i = 0;i < slotButtons.Count;++i){
			slotButtons[i].Selected = false;
		} //for (i)
		
		ManageFactionSlotButton btn = UIButton.current.GetComponent<ManageFactionSlotButton>();
		btn.Selected = true;
		
		this.selectedSlot = btn.slotNumber;
		
		// An open slot shows the new-realm box and the starting resources, a locked slot only
		// clears the panel, and a realm slot fills the panel from that realm.
		if(btn.Status == ManageFactionSlotButton.SlotStatus.AVAILABLE)
		{
			SelectNone();
			info.playRealmInfoBox.SetActive(false);
			info.newRealmInfoBox.SetActive(true);
			info.selectedRealmXPResources.SetActive(false);
			info.startingRealmXPResources.SetActive(true);
		}
		else if(btn.Status == ManageFactionSlotButton.SlotStatus.LOCKED)
		{
			SelectNone();
		}
		else if(btn.Status == ManageFactionSlotButton.SlotStatus.REALM)
		{
			SetSelectedRealm(btn.Realm);
		}
	}
	
	/// <summary>
	/// Clears the slot highlights but keeps selectedRealm, so the next Show can select it again.
	/// </summary>
	public override void Hide()
	{
		for( int i = 0; i < slotButtons.Count; ++i)
		{
			slotButtons[i].Selected = false;
		}
		
		base.Hide();
	}
	
	/// <summary>
	/// Hides the dialog first and stops there if the chosen realm is already active. Otherwise it
	/// fires the switch event, makes the realm active, records its id on GameManager and starts the
	/// scene transition, in that order.
	/// </summary>
	public void Play()
	{
		this.Hide();
		
		// Tell player data manager to switch this realm to the active realm
		PlayerDataManager manager = PlayerDataManager.Instance;

		//determine if this is the active realm:
		if(manager.IsActiveRealm(selectedRealm))
		{
			//dont do anything!
			return;
		}

		// Fire edge case event
		Dispatcher.FireEvent<RealmSwitchEventArgs>(this, new RealmSwitchEventArgs(selectedRealm));
		
		manager.SetActiveRealm(selectedRealm);

		//Update Gamemanager
		Singleton<GameManager>.Instance.CurrentHomeRealmId = manager.GetActiveRealm().id;

		//Change zone and load new map
		SceneManager.Instance.TransitionToHomeRealm();
	}
	
	/// <summary>
	/// Sends the clicked slot number to the faction-select scene so the new realm is created in
	/// that slot.
	/// </summary>
	public void NewRealm()
	{
		SceneManager.Instance.TransitionFactionSelect(selectedSlot);
	}

	/// <summary>
	/// Fills the detail panel for a realm slot and chooses which battlegrounds control to show:
	/// join, current or switch.
	/// </summary>
	private void SetSelectedRealm(Realm realm)
	{
		selectedRealm = realm;
		
		StartCoroutine(SetBackground(realm.faction, realm));
		
		info.selectedFactionLabel.gameObject.SetActive(true);
		info.selectedFactionLocationLabel.gameObject.SetActive(true);
		
		info.playRealmInfoBox.SetActive(true);

		// Join is offered only when the account has no battlegrounds realm and has never switched.
		// An account with an empty bgRealmId but at least one switch goes on to the id comparison
		// below.
		if(PlayerDataManager.Instance.GetAccount().bgRealmId==string.Empty && PlayerDataManager.Instance.GetAccount().bgSwitchCount<1)
		{
			info.joinBGRealm.SetActive(true);
			info.switchBGRealm.SetActive(false);
			info.currentBGRealm.SetActive(false);
		}
		else if(realm.data.id.Equals(PlayerDataManager.Instance.GetAccount().bgRealmId))
		{
			info.joinBGRealm.SetActive(false);
			info.switchBGRealm.SetActive(false);
			info.currentBGRealm.SetActive(true);
		}
		else
		{
			info.joinBGRealm.SetActive(false);
			info.switchBGRealm.SetActive(true);
			if(info.bgSwitchLabel!=null)
			{
				// Shows the price for the next switch. For example, with a base price of 100 and
				// two earlier switches, the label reads 400.
				info.bgSwitchLabel.text = GetBGSwitchCost().ToString();
			}
			info.currentBGRealm.SetActive(false);
		}
		
		info.newRealmInfoBox.SetActive(false);
		info.selectedRealmXPResources.SetActive(true);
		info.startingRealmXPResources.SetActive(false);
		
		GuildData guild = PlayerDataManager.Instance.Guild;
		// The guild badge appears only when the player has a guild and that guild contains this
		// realm.
		if(guild != null && guild.ContainsRealm(realm.id)){
			info.selectedFactionGuildSprite.spriteName = guild.icon;
			info.selectedFactionGuildLabel.text = guild.name;
			info.selectedFactionGuildContainer.SetActive(true);
		}
		else {
			info.selectedFactionGuildContainer.SetActive(false);
		}

		// The keys are built from the enum name, giving keys such as "faction.HUMANS" and
		// "faction.location.HUMANS".
		info.selectedFactionLabel.text = Localization.Get(string.Format("faction.{0}", realm.faction));
		info.selectedFactionLocationLabel.text = Localization.Get(string.Format("faction.location.{0}", realm.faction));
		info.xpBar.Realm = selectedRealm;
		info.goldBar.Realm = selectedRealm;
		info.ironiteBar.Realm = selectedRealm;
		info.crystalBar.Realm = selectedRealm;
		info.trophiesLabel.text = selectedRealm.data.score.ToString();
	}
	
	/// <summary>
	/// Shows the neutral scenery and hides the faction and guild labels. selectedRealm is left
	/// unchanged.
	/// </summary>
	private void SelectNone()
	{
		StartCoroutine(SetBackground(GameData.Faction.NONE, null));
		
		info.selectedFactionLabel.gameObject.SetActive(false);
		info.selectedFactionLocationLabel.gameObject.SetActive(false);
		
		info.selectedFactionGuildContainer.SetActive(false);
	}
	
	/// <summary>
	/// Coroutine that waits a frame, turns all four backgrounds off, waits another frame and turns
	/// on the one for the faction. For a realm that is not the player's battlegrounds realm, once
	/// shownOnce is set, it turns the FactionScreen target off and on again. It then renders the
	/// child camera once.
	/// </summary>
	private IEnumerator SetBackground(GameData.Faction faction, Realm realm)
	{
		// Wait one frame for snowfall to stop
		yield return null;
		
		backgrounds.human.SetActive(false);
		backgrounds.dwarf.SetActive(false);
		backgrounds.tegu.SetActive(false);
		backgrounds.none.SetActive(false);
		
		//Refresh the faction camera to make sure snowfall works properly
		switch(faction)
		{
		case GameData.Faction.HUMANS:
			yield return null;
			backgrounds.human.SetActive(true);
			
			//Refresh faction screen to make sure snowfall works properly
			FactionScreen humanFactionScreen = backgrounds.human.GetComponentInChildren<FactionScreen>();
			// The target is toggled only after the first completed run, and never for the player's
			// current battlegrounds realm.
			if(humanFactionScreen && shownOnce &&
				realm!=null && !realm.data.id.Equals(PlayerDataManager.Instance.GetAccount().bgRealmId))
			{
				humanFactionScreen.target.gameObject.SetActive(false);
				humanFactionScreen.target.gameObject.SetActive(true);
			}
						
			Camera humanCam = backgrounds.human.GetComponentInChildren<Camera>();
			if(humanCam)
			{
				humanCam.Render();
			}
			break;
		case GameData.Faction.DWARVES:
			yield return null;
			backgrounds.dwarf.SetActive(true);

			//Refresh faction screen to make sure snowfall works properly
			FactionScreen dwarfFactionScreen = backgrounds.dwarf.GetComponentInChildren<FactionScreen>();
			if(dwarfFactionScreen && shownOnce &&
				realm != null && !realm.data.id.Equals(PlayerDataManager.Instance.GetAccount().bgRealmId))
			{
				dwarfFactionScreen.target.gameObject.SetActive(false);
				dwarfFactionScreen.target.gameObject.SetActive(true);
			}
						
			Camera dwarfCam = backgrounds.dwarf.GetComponentInChildren<Camera>();
			if(dwarfCam)
			{
				dwarfCam.Render();
			}
			break;
		case GameData.Faction.TEGU:
			yield return null;
			backgrounds.tegu.SetActive(true);

			//Refresh faction screen to make sure snowfall works properly
			FactionScreen tiguFactionScreen = backgrounds.tegu.GetComponentInChildren<FactionScreen>();
			if(tiguFactionScreen && shownOnce &&
				realm != null && !realm.data.id.Equals(PlayerDataManager.Instance.GetAccount().bgRealmId))
			{
				tiguFactionScreen.target.gameObject.SetActive(false);
				tiguFactionScreen.target.gameObject.SetActive(true);
			}
						
			Camera tiguCam = backgrounds.tegu.GetComponentInChildren<Camera>();
			if(tiguCam)
			{
				tiguCam.Render();
			}
			break;
		// NONE and any other faction value fall here and use the neutral background, with no
		// target reset.
		default:
			yield return null;
			backgrounds.none.SetActive(true);
			
			Camera noneCam = backgrounds.none.GetComponentInChildren<Camera>();
			if(noneCam)
			{
				noneCam.Render();
			}
			break;
		}			

		shownOnce = true;
	}
	
	/// <summary>
	/// Fills each button from the realm stored under its slotNumber. When nothing is selected, the
	/// active realm's button is highlighted and shown. Otherwise the remembered realm is found
	/// again by reference comparison and shown. This method clears no highlights.
	/// </summary>
	private void PopulateSlotButtons()
	{
		for(int i = 0;i < slotButtons.Count;++i){
			int slot = slotButtons[i].slotNumber;
			
			Realm realm = PlayerDataManager.Instance.FindRealmInSlot(slot);
			
			if(realm != null){
				//populate realm data into the button
				slotButtons[i].Realm = realm;
				
				if(this.selectedRealm == null && realm.id == PlayerDataManager.Instance.GetActiveRealm().id)
				{
					slotButtons[i].Selected = true;
					SetSelectedRealm(PlayerDataManager.Instance.GetActiveRealm());
				}
				else if(this.selectedRealm != null && realm == this.selectedRealm)
				{
					slotButtons[i].Selected = true;
					SetSelectedRealm(this.selectedRealm);
				}
			}
			else{
				// Uses the list index i, so the order of slotButtons decides which empty slots are
				// locked.
				if(i >= AVAILABLE_SLOTS) {
					//change slot button to be locked
					slotButtons[i].SetLocked();
				}
				else {
					//change slot button to be available
					slotButtons[i].SetAvailable();
				}
			}
		}
	}

	/// <summary>
	/// Gathers every uncached realm id into one BulkRealmRequest, polls it each frame until it
	/// completes and adds the returned realms to PlayerDataManager. When nothing is missing, no
	/// request is sent. The request is disposed at the end of the using block, and the slots are
	/// filled again whether the fetch worked or failed.
	/// </summary>
	private IEnumerator LoadAllRealms()
	{
		using(BulkRealmRequest bulkRequest = new BulkRealmRequest())
		{
			ELNERO_List<string> usedRealms = new ELNERO_List<string>();
			foreach(RealmIdentifier realmId in PlayerDataManager.Instance.GetAccount().realmIdentifiers.Values) {
				if(realmId == null) {
					continue;
				}

				if(PlayerDataManager.Instance.FindRealm(realmId.id) == null) {
					usedRealms.Add(realmId.id);
					bulkRequest.AddRealmId(realmId.id);
				}
			}
			
			// usedRealms only counts the ids queued, so an empty list skips the server call.
			if(usedRealms.Count > 0) {
				bulkRequest.SendToServer();
				
				while(!bulkRequest.IsComplete) {
					yield return null;
				}
				
				if(!bulkRequest.Result) {
					Debug.LogError("Failed to retrieve all realms.\nerrCode=" + bulkRequest.GetErrorMessage());
				}
				else {
					bulkRequest.response.realms.ForEach(PlayerDataManager.Instance.AddRealm);
				}
			}
		}
		
		PopulateSlotButtons();
	}
	
	/// <summary>
	/// Reads selectedRealm.id and faction, so a realm must already be selected. The cost is worked
	/// out at the time of the click.
	/// </summary>
	public void SwitchRealm()
	{
		StartCoroutine(TrySwitchRealm(GetBGSwitchCost(),selectedRealm.id, selectedRealm.faction));
	}
	
	/// <summary>
	/// Doubles the base crystal price from BattlegroundsRules for each earlier switch. For a base
	/// price P, 0 switches costs P, 1 switch costs 2P and 3 switches cost 8P.
	/// </summary>
	private int GetBGSwitchCost()
	{
		int price = Singleton<BattlegroundsRules>.Instance.GeneralRules.FactionSwitchCrystalCost;
		int cost = price;
		
		//cost = price * 2^switchCount
		int switchCount = PlayerDataManager.Instance.GetAccount().bgSwitchCount;
		if(switchCount > 0)
		{
			cost = (int)Mathf.Pow(2,switchCount) * price;
		}
		
		return cost;
	}
	
	/// <summary>
	/// Asks for confirmation, where Button1 is the "yes" button. Only after a confirmed and
	/// successful spend does it fire AdHocCrystalSpendEvent for the HUD and refresh the slots.
	/// </summary>
	private IEnumerator TrySwitchRealm(int crystalsCost, string bgRealmId, GameData.Faction bgFaction)
	{
		BaseBuildingManager buildingMgr = Singleton<BaseBuildingManager>.Instance;
	
		// Confirm spend of crystals
		string titleText = Localization.Get("battlegrounds.switchconfirm.title");
		string bodyText = Localization.Get("battlegrounds.switchconfirm.msg");
		// The body template receives the cost and the localized crystal currency name.
		bodyText = string.Format(bodyText,crystalsCost,LanguageManager.TryAndGetResourceString(ResourceCurrency.CRYSTAL, null));

		// Runs the dialog as a typed coroutine on BaseBuildingManager. Its Value holds the button
		// that was pressed once the wait ends.
		Coroutine<PopUpDialogBox.Button> areYouSure = buildingMgr.StartCoroutine<PopUpDialogBox.Button>(
			Singleton<DialogManager>.Instance.WaitForDialog(
				titleText, 
				bodyText, 
				Localization.Get("popup.yes"), 
				Localization.Get("popup.no"), 
				false
				));
		yield return areYouSure.coroutine;
		if(areYouSure.Value == PopUpDialogBox.Button.Button1)
		{
			// User has confirmed crystals can be spent
			CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.BGRealmSwitch, "faction", bgFaction);
			Coroutine<bool> result = buildingMgr.StartCoroutine<bool>(TrySpendSwitchCrystals(crystalsCost, bgRealmId, bgFaction, reason));
			
			yield return result.coroutine;
			if(result.Value){
				// update HUD
				Dispatcher.FireEvent(this, new AdHocCrystalSpendEvent(crystalsCost, reason));
				
				// update ui and change slot info
				CompleteSwitchRealm();
				
				yield return true;
			}
		}

		//Switch realm failed, return
		yield return false;
	}
	
	/// <summary>
	/// Checks the crystal balance, offering the currency shop if it is short. It then sends the
	/// battlegrounds switch request, copies the server's results onto the account and removes guild
	/// halls from the realm being left. TrySwitchRealm reads this coroutine's yielded result
	/// through the typed Coroutine wrapper.
	/// </summary>
	public IEnumerator TrySpendSwitchCrystals(int amount, string bgRealmId, GameData.Faction bgFaction, CurrencySpend reason)
	{
		BaseBuildingManager buildingMgr = Singleton<BaseBuildingManager>.Instance;		
		ResourceController resourceController = buildingMgr.resources;

		// If insufficient crystals, do nothing!
		if(resourceController.GetAvailableResource(ResourceCurrency.CRYSTAL) < amount)
		{
			Coroutine<PopUpDialogBox.Button> result;
			// When the currency shop is already visible, only an OK notice is shown. Otherwise the
			// player is asked whether to open the shop.
			if(hudManager.GetPanelState(RealmViewHUDManager.Panels.Shop_Currency) == RealmViewHUDManager.PanelState.Visible)
			{
				// Shop currency panel is already open, so just say "try again"
				result = buildingMgr.StartCoroutine<PopUpDialogBox.Button>(
					Singleton<DialogManager>.Instance.WaitForDialog(
						"popup.construction.needMoreCrystal",
						"popup.construction.needMoreCrystal",
						"popup.ok", true));
			}
			else {
				// Shop currency panel is not yet open
				result = buildingMgr.StartCoroutine<PopUpDialogBox.Button>(
					Singleton<DialogManager>.Instance.WaitForDialog(
						"popup.construction.needMoreCrystal",
						"popup.construction.openShop",
						"popup.yes",
						"popup.no", true));
			}
	
	        yield return result.coroutine;

	        // When the shop is already open, OK is Button1, so it also leads to the panel call.
	        if(result.Value == PopUpDialogBox.Button.Button1) {
				// Open up the currency panel to create the opportunity to purchase
				Coroutine<bool> panelResult = buildingMgr.StartCoroutine<bool>(hudManager.ShowPanelWaitForResult(RealmViewHUDManager.Panels.Shop_Currency, true));
				yield return panelResult.coroutine;
				if(!panelResult.Value) {
					//error showing panel, do not proceed with transaction
					yield return false;
				}
			}
			else {
				Debug.LogError("Purchase rejected :(");
				// No crystals were purchased, inform of cancel
				yield return false;
			}
		}
		
		// Crystal spends are money, so we must use a HUD and block the user from exiting
		// this dialog in case we need to redirect them to the server.
		// Only do it when the amount being spent is more than 40 crystals.
		bool blockCrystalSpend = (amount > 40);
		// Start time used to keep the progress dialog up for at least purchasePopupMinTime.
		DateTime start = DateTime.UtcNow;
		
		if(blockCrystalSpend)
		{
			string title = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.title", "Please wait");
			string msg = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.msg", "Spending crystals...");
			Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg, false);
		}
		
		//Perform the actual request
		bool serverUpdateResult = false;
		using(BattlegroundsSwitchRealmRequest switchRequest = new BattlegroundsSwitchRealmRequest(bgRealmId,bgFaction))
		{
			// Read before sending, because a successful response replaces bgRealmId, and the guild
			// hall sweep below must target the realm being left.
			string oldBgRealm = PlayerDataManager.Instance.GetAccount().bgRealmId;
			switchRequest.SendToServer();
			while(!switchRequest.IsComplete)
			{
				yield return null;
			}
			// A missing response counts as a failure.
			bool success = (switchRequest.response != null && switchRequest.response.success);
			if(success)
			{
				PlayerAccount player = PlayerDataManager.Instance.GetAccount();

				//Update crystals.spent stats
				if(player.stats.ContainsKey("crystal.spent"))
				{
					// Adds to the running "crystal.spent" stat, and creates it on the first spend.
					player.stats["crystal.spent"] = player.stats.GetInt("crystal.spent") + amount;
				}
				else
				{
					player.stats["crystal.spent"] = amount;
				}
				
				//Update crystal balance and game manager
				player.UpdateCrystalBalance(switchRequest.response.balance, reason);
				
				//Update account info that changed
				if(switchRequest.response.player != null)
				{
					// The server's values replace the local battlegrounds fields, including
					// bgSwitchCount, which sets the next switch price in GetBGSwitchCost.
					player.bgRealmId = switchRequest.response.player.bgRealmId;
					player.bgFaction = switchRequest.response.player.bgFaction;
					
					player.bgRank = switchRequest.response.player.bgRank;
					player.bgPoints = switchRequest.response.player.bgPoints;
					player.bgWins = switchRequest.response.player.bgWins;
					player.bgLosses = switchRequest.response.player.bgLosses;
					player.bgSwitchCount = switchRequest.response.player.bgSwitchCount;
					player.bgVotes = switchRequest.response.player.bgVotes;
				}
				
				//Clear guild info
				PlayerDataManager.Instance.ClearGuildData();	//Clear guild id on realms
				this.info.selectedFactionGuildContainer.SetActive(false);
				
				//Sweep for Guild hall and remove it from client and server
				Realm bgRealm = PlayerDataManager.Instance.FindRealm(oldBgRealm);
				// Skipped when the old battlegrounds realm is not cached, for example when there
				// was none. Halls in the active realm that have a tile are removed through the
				// tile, and all others through the realm's building manager.
				if(bgRealm != null)
				{
					IList<BuildingInstance> guildHalls = bgRealm.BuildingManager.GetBuildingsWithTag("guild_hall");
					
					for(int i =0; i < guildHalls.Count; i++)
					{
						if(PlayerDataManager.Instance.IsActiveRealm(oldBgRealm) && guildHalls[i].buildingTile != null)
						{
							//recall current active guild halls
							guildHalls[i].buildingTile.RemoveBuilding();
						}
						else 
						{
							bgRealm.BuildingManager.RemoveBuilding(guildHalls[i]);
						}
					}
				}

				//END: SWITCH STUFF
				serverUpdateResult = true;
			}
			else
			{
				Debug.LogError("Failed to switch BG realm and spend crystals: errCode=" + switchRequest.GetErrorMessage());
				
				// Keeps the progress dialog up for the minimum time before the error popup. For
				// example, with a minimum of 2 seconds and a failure after 0.5 seconds, it waits
				// 1.5 seconds.
				if(blockCrystalSpend)
				{
					TimeSpan diff = DateTime.UtcNow - start;
					if(diff.TotalSeconds < Singleton<Tweakables>.Instance.Server.purchasePopupMinTime)
					{
						float remainder = Singleton<Tweakables>.Instance.Server.purchasePopupMinTime-(float)diff.TotalSeconds;
						yield return new WaitForSeconds(remainder);
					}
					Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
				}
				string titleText = Localization.Get("errdialog.bgswitchrealmfail.title");
				string bodyText = Localization.Get("errdialog.bgswitchrealmfail.msg");
						
				Coroutine<PopUpDialogBox.Button> okDialog = buildingMgr.StartCoroutine<PopUpDialogBox.Button>(
					Singleton<DialogManager>.Instance.WaitForDialog(
						titleText, 
						bodyText, 
						Localization.Get("errdialog.achieve.error.button"),
						false
						));
				yield return okDialog.coroutine;
				if(okDialog.Value == PopUpDialogBox.Button.Button1)
				{
					yield return false;
				}
			}
		}
		
		// wait for hud to disappear
		if (blockCrystalSpend)
		{
			TimeSpan diff = DateTime.UtcNow - start;
			
			if(diff.TotalSeconds < Singleton<Tweakables>.Instance.Server.purchasePopupMinTime)
			{
				float remainder = Singleton<Tweakables>.Instance.Server.purchasePopupMinTime-(float)diff.TotalSeconds;
				yield return new WaitForSeconds(remainder);
			}
			Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
		}
			
		yield return serverUpdateResult;
	}

	/// <summary>
	/// Repopulating the slots updates the battlegrounds icons and the switch price from the new
	/// account values.
	/// </summary>
	private void CompleteSwitchRealm()
	{
		//Show server results
		Refresh();
	}
}
