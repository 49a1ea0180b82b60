/*
 * Runs the last steps of the FUX flow: a faction confirmation popup, a nickname popup and a
 * skip-tutorial popup. Each popup is a coroutine that waits on the shared fuxDialogBox and hands
 * back the clicked button. Confirming the faction leads to name entry. A name that passes local
 * checks and a server lookup is saved and starts CreateNewRealm, which asks the server for a
 * realm, moves starter units from the FUX realm into the new realm's buildings, carries over
 * first-quest rewards and goes to the home realm. The object survives scene loads but destroys
 * itself at Start unless an unfinished FUXManager exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameData;
using GarleVel.Realm;

using UnityEngine;

public class FUXEndDialogManager : Singleton<FUXEndDialogManager> {
	/// <summary>
	/// Inclusive bounds on the cleaned nickname's length, checked in IsNameValid after the
	/// profanity check; a 2-character name fails as short and a 15-character name fails as long.
	/// </summary>
	private const int NAME_MIN_CHARS = 3;
	private const int NAME_MAX_CHARS = 14;
	private const string INVALID_TITLE_KEY = "fux.name_invalid.title";
	private const string INVALID_MESG_KEY = "fux.name_invalid.message";
	private const string INVALID_BUTN_KEY = "fux.name_invalid.button";
	private const string UNAVAILABLE_TITLE_KEY = "fux.name_unavailable.title";
	private const string UNAVAILABLE_MESG_KEY = "fux.name_unavailable.message";
	private const string UNAVAILABLE_BUTN_KEY = "fux.name_unavailable.button";

	/// <summary>
	/// First quest node id for each faction, chosen by getFirstQuestIdForFaction so first-quest
	/// rewards can be carried into the new realm.
	/// </summary>
	private const string QUEST1ID_DWARVES = "NODEv2_0";
	private const string QUEST1ID_HUMANS = "NODEv2_50";
	private const string QUEST1ID_TEGU = "NODEv2_100";

	/// <summary>
	/// Shared popup used by every routine here; when it is null, showing, hiding and button
	/// toggling do nothing.
	/// </summary>
	public FUXPopupDialogBox fuxDialogBox;
	public UISprite dimPanel;

	/// <summary>
	/// The label and the input are written together whenever a random name is filled in, so they
	/// show the same text.
	/// </summary>
	public ELNERO_UILabel nicknameField;
	public UIInput nicknameInput;
	
	
	/// <summary>
	/// Keeps the manager alive across scene loads so its popups and realm-creation coroutines
	/// continue through transitions.
	/// </summary>
	protected override void SingletonAwake() {
		DontDestroyOnLoad(gameObject);
	}
	
	public void Start() {
		// The manager is kept only while an unfinished FUX is running; if FUXManager is missing or
		// already complete, the object is destroyed.
		if(Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete) {
		}
		else {
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Shows or hides the popup and sets the dim panel to match; without a dialog box it returns
	/// early, so the dim panel is left as it is.
	/// </summary>
	private void ShowFUXPopupDialog( bool show ) {
		if( fuxDialogBox == null ) {
			return;
		}
		
		if( show ) {
			fuxDialogBox.Show();
		} else {
			fuxDialogBox.Hide();
		}
		
		if( dimPanel != null ) {
			dimPanel.gameObject.SetActive(show);
		}
	}
	
	public void Hide() {
		ShowFUXPopupDialog(false);
	}
	
	/// <summary>
	/// Refreshes the player session before the name popup coroutine starts; that coroutine also
	/// shows the dialog once it has been set up.
	/// </summary>
	public void ShowEnterName() {
		if(PlayerDataManager.Instance != null) {
			PlayerDataManager.Instance.RefreshPlayerSession();
		}
		StartCoroutine(EnterNamePopup());
		ShowFUXPopupDialog(true);
	}
	
	public void ShowConfirmFaction() {
		StartCoroutine(ConfirmFactionPopup());
		ShowFUXPopupDialog(true);	
	}
	
	public void ShowConfirmSkipTutorial() {
		StartCoroutine(ConfirmSkipTutorialPopup());
		ShowFUXPopupDialog(true);	
	}
	
	/// <summary>
	/// Both buttons share one handler, so buttonClicked records whichever button is pressed.
	/// </summary>
	private IEnumerator WaitForFactionConfirmDialog(string title, string body, string buttonText1, string buttonText2) {
		FUXPopupDialogBox.Button buttonClicked = FUXPopupDialogBox.Button.Undefined;
		FUXPopupDialogBox.ButtonClicked clickedDelegate = (sender, args) => {
			buttonClicked = args.buttonPressed;
		};
		
		if( fuxDialogBox != null ) {
			fuxDialogBox.Init(title, body, buttonText1, clickedDelegate, buttonText2, clickedDelegate);
			ShowFUXPopupDialog(true);
		}
		
		// Polled once per frame; the loop ends as soon as a handler writes a button value.
		while(buttonClicked == FUXPopupDialogBox.Button.Undefined) {
			yield return null;
		}
		
		// This final yield is what callers read back as result.Value.
		yield return buttonClicked;
	}
	
	/// <summary>
	/// Button1 confirms the name and ends the wait. Button2 rerolls a random name from FUXManager
	/// and resets its own flag so the next press is seen again.
	/// </summary>
	public IEnumerator WaitForNameDialog(string title, string body1) {
		FUXPopupDialogBox.Button button1Clicked = FUXPopupDialogBox.Button.Undefined;
		FUXPopupDialogBox.Button button2Clicked = FUXPopupDialogBox.Button.Undefined;
		
		FUXPopupDialogBox.ButtonClicked clicked1Delegate = (sender, args) => {
			button1Clicked = args.buttonPressed;
		};
		
		FUXPopupDialogBox.ButtonClicked clicked2Delegate = (sender, args) => {
			button2Clicked = args.buttonPressed;
		};
		
		if( fuxDialogBox != null ) {
			fuxDialogBox.Init(title, body1, clicked1Delegate, clicked2Delegate);
			// The field is prefilled only when empty, so a name kept from an earlier attempt stays
			// when EnterNamePopup reopens after a rejected name.
			if (nicknameField != null && string.IsNullOrEmpty(nicknameField.text))
			{
				nicknameField.text = Singleton<FUXManager>.Instance.GetNextRandomName();
				nicknameField.labelText = nicknameField.text;
				nicknameInput.value = nicknameField.text;
			}
			ShowFUXPopupDialog(true);
		}
		
		while(button1Clicked == FUXPopupDialogBox.Button.Undefined) {
			
			if (button2Clicked == FUXPopupDialogBox.Button.Button2)
			{
				if (nicknameField != null)
				{
					nicknameField.text = Singleton<FUXManager>.Instance.GetNextRandomName();
					nicknameField.labelText = nicknameField.text;
					nicknameInput.value = nicknameField.text;
				}
				// Without this reset the name would be rerolled on every frame after a single
				// press.
				button2Clicked = FUXPopupDialogBox.Button.Undefined;
			}
				
			yield return null;
		}
		
		yield return button1Clicked;
	}
	
	/// <summary>
	/// The title and body are format strings filled with the localized faction name, looked up as
	/// "faction." plus FUXFaction. Yes records the BI step and moves on to the name popup; No sets
	/// doingFinalFactionSelect and returns to faction selection.
	/// </summary>
	private IEnumerator ConfirmFactionPopup() {
		Coroutine<FUXPopupDialogBox.Button> result = StartCoroutine<FUXPopupDialogBox.Button>(
			WaitForFactionConfirmDialog(
				string.Format(Localization.Get("fux.homerealm17title"), Localization.Get("faction." + Singleton<FUXManager>.Instance.FUXFaction.ToString())),
				string.Format(Localization.Get("fux.homerealm17dialog"), Localization.Get("faction." + Singleton<FUXManager>.Instance.FUXFaction.ToString())),
				Localization.Get("popup.yes"),
				Localization.Get("popup.no")
				)
			);
		
		yield return result.coroutine;
		
		if(result.Value == FUXPopupDialogBox.Button.Button1) {
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.FactionConfirmationDialogueClicked, false, false, null, null, "Yes");
			Hide();
			ShowEnterName();
		}
		else {
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.FactionConfirmationDialogueClicked, false, false, null, null, "No");
			Singleton<FUXManager>.Instance.doingFinalFactionSelect = true;
			SceneManager.Instance.TransitionFactionSelect(1);
			yield return false;
		}
	}
	
	/// <summary>
	/// Yes records the skip and ends the FUX through FinishFUX(true); No only hides the popup.
	/// </summary>
	private IEnumerator ConfirmSkipTutorialPopup() {
		Coroutine<FUXPopupDialogBox.Button> result = StartCoroutine<FUXPopupDialogBox.Button>(
			WaitForFactionConfirmDialog(
				Localization.Get("fux.skip"),
				Localization.Get("fux.skipdialog"),
				Localization.Get("popup.yes"),
				Localization.Get("popup.no")
				)
			);
		
		yield return result.coroutine;
		
		if(result.Value == FUXPopupDialogBox.Button.Button1) {
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.UNDEFINED, true, false, null, null, null);
			Singleton<FUXManager>.Instance.FinishFUX(true);
			yield return true;

		}
		else {
			Hide ();
			yield return false;
		}
	}

	/// <summary>
	/// After Button1, OnNameEntered validates the name and checks whether it is free. If that
	/// fails, this routine starts a fresh copy of itself, so the popup reappears until a name is
	/// accepted. Any other button value is only logged.
	/// </summary>
	private IEnumerator EnterNamePopup() {
		Coroutine<FUXPopupDialogBox.Button> result = StartCoroutine<FUXPopupDialogBox.Button>(
			WaitForNameDialog(
				Localization.Get("fux.nickname_setter.title"),
				Localization.Get("fux.nickname_setter.message2")
				)
			);
		
		yield return result.coroutine;
		
		if(result.Value == FUXPopupDialogBox.Button.Button1) {
			Coroutine<bool> validator = StartCoroutine<bool>( OnNameEntered() );
			yield return validator.coroutine;
			
			if( validator.Value ) {
				Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.EnterNameDialogueComplete, false, false, null, null, null);
				yield return true;
			}
			else {
				StartCoroutine(EnterNamePopup());
				yield return false;
			}
		}
		else {
			Debug.Log(result.Value);
			yield return false;
		}
	}
	
	/// <summary>
	/// Each wrapper starts CreateNewRealm for one faction; OnNameEntered chooses among them by
	/// FUXFaction.
	/// </summary>
	private void CreateDwarfRealm() {
		StartCoroutine(CreateNewRealm(GameData.Faction.DWARVES));
	}
	
	private void CreateHumanRealm() {
		StartCoroutine(CreateNewRealm(GameData.Faction.HUMANS));
	}

	private void CreateTeguRealm() {
		StartCoroutine(CreateNewRealm(GameData.Faction.TEGU));
	}
	
	/// <summary>
	/// Sets isEnabled on every ELNERO_UIButton under the dialog box, inactive ones included.
	/// CreateNewRealm calls it with false before sending its request.
	/// </summary>
	private void setGUIEnabled(bool enabled) {
		if( fuxDialogBox == null ) {
			return;
		}
		ELNERO_UIButton[] buttons = fuxDialogBox.gameObject.GetComponentsInChildren<ELNERO_UIButton>(true);
		if (buttons == null)
			return;

		for( int i = 0; i < buttons.Length; i++ ) {
			buttons[i].isEnabled = enabled;
		}
	}
	
	/// <summary>
	/// Sends a CreateRealmRequest for SceneManager's newRealmSlotNumber and polls each frame until
	/// it completes. On success it fires NewRealmCreatedEventArg, groups the FUX realm's units by
	/// building, deletes the FUX realm, installs the new realm as active, places the units, applies
	/// rewards and goes home. On failure it shows a restart dialog.
	/// </summary>
	private IEnumerator CreateNewRealm (GameData.Faction faction) {
		setGUIEnabled(false);
		int slot = SceneManager.Instance.newRealmSlotNumber;
		Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.CreatePlayerRealm, false, false, null, null, null);
		
		using(CreateRealmRequest realmCreation = new CreateRealmRequest(faction, slot) ) {
			realmCreation.SendToServer();
			
			while(!realmCreation.IsComplete) {
				yield return null;
			}
			
			bool success = ( realmCreation.response != null && realmCreation.response.success );
			
			if( success ) {
				Dispatcher.FireEvent(this, new NewRealmCreatedEventArg(faction, slot, realmCreation.response.realm));
				
				// Lets figure out what the units in each structure are
				Realm fuxRealm = PlayerDataManager.Instance.GetActiveRealm();
				IList<UnitInstance> units = fuxRealm.UnitManager.GetAllAvailablePlayerUnits();
				ELNERO_List<UnitInstance> bastionUnits = new ELNERO_List<UnitInstance>();
				ELNERO_List<UnitInstance> barracksUnits = new ELNERO_List<UnitInstance>();
				BuildingInstance bastion = fuxRealm.BuildingManager.FindFirstBuildingByTag("bastion");
				List<BuildingInstance> barracks = fuxRealm.BuildingManager.FindAllBuildingsByTag("barracks");
				
				// A unit whose location matches the bastion id joins bastionUnits; otherwise its
				// location is compared with each barracks id.
				if (units != null && units.Count > 0) {
					for (int i = 0; i < units.Count; ++i) {
						if (bastion != null && string.Equals(units[i].location, bastion.id)) {
							bastionUnits.Add(units[i]);
						} else if (barracks != null) {
							for (int j = 0; j < barracks.Count; ++j) {
								if ((barracks[j] != null) && string.Equals(units[i].location, barracks[j].id)) {
									barracksUnits.Add(units[i]);
								}
							}
						}
					}
				}
				
				// If either group is empty, the barracks units are dropped and both groups are
				// topped up with new faction units to 5 in the bastion and 36 in the barracks.
				// Example: 2 bastion units and none in the barracks give 41 - 2 = 39 new units;
				// the first 3 fill the bastion and the other 36 go to the barracks.
				if (bastionUnits.Count < 1 || barracksUnits.Count < 1) {
					barracksUnits.Clear();
					
					int maxBastionUnitCount = 5;
					int maxBarracksCount = 36;
					
					UnitTemplate template = null;
					if (fuxRealm.faction == Faction.DWARVES) {
						template = ResourceManager.Instance.TemplateDatabase.LookupUnit("dwarf_smasher");
					} else if (fuxRealm.faction == Faction.HUMANS) {
						template = ResourceManager.Instance.TemplateDatabase.LookupUnit("human_footman");
					} else if (fuxRealm.faction == Faction.TEGU) {
						template = ResourceManager.Instance.TemplateDatabase.LookupUnit("tegu_warrior");
					}
					
					// A faction other than these three leaves template null, and no units are
					// made.
					if (template != null) {
						int unitsToMake = (maxBastionUnitCount + maxBarracksCount) - (bastionUnits.Count + barracksUnits.Count);
						for (int i = 0; i < unitsToMake; ++i) {
							UnitInstance newUnit = new UnitInstance(template, 1);
							
							if (bastionUnits.Count < maxBastionUnitCount) {
								bastionUnits.Add(newUnit);
							} else {
								barracksUnits.Add(newUnit);
							}
						}
					}
				}
				
				// Applies FUXManager.defaultStartCrystals to the account balance without tracking
				// it as a spend.
				PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(Singleton<FUXManager>.Instance.defaultStartCrystals, CurrencySpend.DoNotTrack);
				
				// Clean up FUX Realm to free the Singleton
				PlayerDataManager.Instance.DeleteRealm(fuxRealm.id);
				// The FUX realm's units were collected into the local lists above, before the
				// realm is deleted here.
				Singleton<FUXManager>.Instance.ProcessCompleteFUX();
				
				// Assign the new realm to the PlayerDataManager
				PlayerDataManager.Instance.AddRealm((GarleVel.Realm.Realm)realmCreation.response.realm);
				PlayerDataManager.Instance.SetActiveRealm((GarleVel.Realm.Realm)realmCreation.response.realm);
				// add new realm id to account
				PlayerDataManager.Instance.GetAccount().realmIdentifiers.Add(realmCreation.response.realm.id, realmCreation.response.realm.data.identifier.Clone());
				
				// Move the units into the buildings
				BuildingInstance newbastion = realmCreation.response.realm.BuildingManager.FindFirstBuildingByTag("bastion");
				List<BuildingInstance> newbarracks = realmCreation.response.realm.BuildingManager.FindAllBuildingsByTag("barracks");
				
				// The bastion's warband is added to the realm's warband list if it is not already
				// there. Each unit the bastion accepts gets its location set, is registered with
				// the unit manager and joins the warband; units the bastion rejects are skipped.
				if (newbastion != null) {
					WarbandInstance warband_inst = realmCreation.response.realm.UnitManager.GetBastionWarband(newbastion.id);
					if (!realmCreation.response.realm.data.warbandInstances.Contains(warband_inst)) {
						realmCreation.response.realm.data.warbandInstances.Add(warband_inst);
					}
					
					for (int i = 0; i < bastionUnits.Count; ++i) {
						if (newbastion.AddUnitToStore(bastionUnits[i])) {
							bastionUnits[i].location = newbastion.id;
							realmCreation.response.realm.UnitManager.AddUnit(bastionUnits[i]);
							warband_inst.AddUnit(bastionUnits[i].id);
						}
					}
				}
				
				if (newbarracks != null) {
					// barracksUnitsIndex carries across barracks, so each barracks takes the next
					// run of units up to its own capacity. Example: two barracks of capacity 20
					// and 36 units give indices 0-19 to the first and 20-35 to the second. The
					// index moves past a unit even when AddUnitToStore rejects it.
					int barracksUnitsIndex = 0;
					for (int i = 0; i < newbarracks.Count; ++i) {
						if (newbarracks[i] != null) {
							WarbandInstance warband_inst = realmCreation.response.realm.UnitManager.GetBarracksWarband(newbarracks[i].id, true);
							if (!realmCreation.response.realm.data.warbandInstances.Contains(warband_inst)) {
								realmCreation.response.realm.data.warbandInstances.Add(warband_inst);
							}
						
							int start = barracksUnitsIndex;
							for (int j = barracksUnitsIndex; (j < barracksUnits.Count) && ((j - start) < newbarracks[i].GetUnitCapacity()); ++j) {
								if (newbarracks[i].AddUnitToStore(barracksUnits[j])) {
									barracksUnits[j].location = newbarracks[i].id;
									realmCreation.response.realm.UnitManager.AddUnit(barracksUnits[j]);
									warband_inst.AddUnit(barracksUnits[j].id);
								}
								
								barracksUnitsIndex = j + 1;
							}
						}
					}
				}
				
				// Give the quest rewards
				string firstQuestId = getFirstQuestIdForFaction(faction);
				// Rewards carry over only if the quest template exists and at least one star was
				// earned. The gold and ironite already earned are added now, and the remainder
				// goes to UpdateQuestState: RewardGold 100 with 40 earned passes 60.
				QuestNodeTemplate firstQuest = ResourceManager.Instance.TemplateDatabase.LookupQuestNode(firstQuestId);
				if( firstQuest != null && Singleton<FUXManager>.Instance.FirstQuestStarsEarned > 0 ) {
					// Give resource rewards
					realmCreation.response.realm.data.AddResource(ResourceCurrency.GOLD, Singleton<FUXManager>.Instance.FirstQuestGoldEarned);
					realmCreation.response.realm.data.AddResource(ResourceCurrency.IRONITE, Singleton<FUXManager>.Instance.FirstQuestIroniteEarned);
					
					int goldRemaining = firstQuest.BattleInfo.RewardGold - Singleton<FUXManager>.Instance.FirstQuestGoldEarned;
					int ironiteRemaining = firstQuest.BattleInfo.RewardIronite - Singleton<FUXManager>.Instance.FirstQuestIroniteEarned;
					// Update quest state
					realmCreation.response.realm.CampaignManager.UpdateQuestState(firstQuestId, Singleton<FUXManager>.Instance.FirstQuestStarsEarned,
						goldRemaining, ironiteRemaining, true);
				}

				// Reset technologies
				if (realmCreation.response.realm != null && realmCreation.response.realm.TechnologyManager != null) {
					realmCreation.response.realm.TechnologyManager.ResetTechnologies();
				}

				// Marks the new realm dirty at high priority after all edits, then sets up and
				// evaluates its achievements before the BI end step and the move to the home
				// realm.
				realmCreation.response.realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);

				PlayerDataManager.Instance.AchievementProcessor.SetupInitialAchievementStatsForRealm(realmCreation.response.realm);
				PlayerDataManager.Instance.AchievementProcessor.EvaluateAchievements();

				Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.EndFUX, false, false, null, null, null);
				SceneManager.Instance.TransitionToHomeRealm();
			} else {
				// Each localized text falls back to the given English string passed as the second
				// argument.
				Debug.LogError("Failed to create new realm: " + realmCreation.error);
				
				string title = LanguageManager.TryAndGetLocString("errdialog.createrealm.fail.title", "Realm creation failed");
				string message = LanguageManager.TryAndGetLocString("errdialog.createrealm.fail.msg", "There was an error creating the new realm. Please restart and try again. Sorry!");
				string button = LanguageManager.TryAndGetLocString("errdialog.restart.button", "Restart");
				
				Singleton<ErrorSystemManager>.Instance.ShowRestartDialog(title, message, button, false);
			}
		}
	}
	
	/// <summary>
	/// Any other faction logs a warning.
	/// </summary>
	private string getFirstQuestIdForFaction( GameData.Faction faction ) {
		switch(faction) {
		case GameData.Faction.DWARVES:
			return QUEST1ID_DWARVES;
		case GameData.Faction.HUMANS:
			return QUEST1ID_HUMANS;
		case GameData.Faction.TEGU:
			return QUEST1ID_TEGU;
		default:
			Debug.LogWarning("No first quest for " + faction);
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Cleans the field text, checks it locally, then asks the server through IsAvailable. An
	/// accepted name is stored on the account and in PlayerPrefs and starts realm creation for
	/// FUXFaction before yielding true. An invalid or taken name shows a dialog and yields false,
	/// and without a DialogManager the routine still ends on false.
	/// </summary>
	private IEnumerator OnNameEntered() {
		string nickname = string.Empty;
		if (nicknameField != null)
		{
			nickname = CleanNickname(nicknameField.text);
		}
		
		string invalidReason;
		if( IsNameValid(nickname, out invalidReason) ) {
			//local name valid, tell the server to check it.
			Coroutine<bool> result = StartCoroutine<bool>( IsAvailable(nickname) );
			yield return result.coroutine;
			
			if( result.Value ) {
				//save name
				PlayerDataManager.Instance.GetAccount().name = nickname;
				SetPlayerNameSyncPlayerPref(nickname);
				
				//create our home realm.
				switch(Singleton<FUXManager>.Instance.FUXFaction) {
				case GameData.Faction.HUMANS:
					CreateHumanRealm();
					break;
				case GameData.Faction.DWARVES:
					CreateDwarfRealm();
					break;
				case GameData.Faction.TEGU:
					CreateTeguRealm();
					break;
				default:
					break;
				}
				
				yield return true;
			} else if( Singleton<DialogManager>.Exists() ) {
				Singleton<DialogManager>.Instance.ShowDialog(UNAVAILABLE_TITLE_KEY, UNAVAILABLE_MESG_KEY, UNAVAILABLE_BUTN_KEY);
				yield return false;
			}
		}
		else if( Singleton<DialogManager>.Exists() ) {
			Singleton<DialogManager>.Instance.ShowDialog(INVALID_TITLE_KEY, invalidReason, INVALID_BUTN_KEY);
			yield return false;
		}
		
		yield return false;
	}
	
	/// <summary>
	/// Stores the name locally, together with a flag of 1 marking that it still has to be synced to
	/// the server.
	/// </summary>
	private void SetPlayerNameSyncPlayerPref(string nickname) {
		PlayerPrefs.SetString("fux_playername", nickname);
		PlayerPrefs.SetInt("fux_playernameneedsserversync", 1);
	}
	
	/// <summary>
	/// Newlines and '#' become spaces and then the ends are trimmed, so " Bob#1\n" becomes "Bob 1".
	/// </summary>
	private string CleanNickname(string dirtyName) {
		return dirtyName.Replace('\n', ' ').Replace('#', ' ').Trim();
	}
	
	/// <summary>
	/// Checks, in order, for an empty name, profanity, too short and too long, and reports only the
	/// first failure as a localized reason, with the length bound filled into the message.
	/// </summary>
	private static bool IsNameValid(string nickname, out string reason) {
		bool result = true;
		reason = null;
		
		if( string.IsNullOrEmpty(nickname) ) {
			result = false;
			reason = Localization.Get(INVALID_MESG_KEY);
		} else if (LanguageManager.Instance.IsProfanity(nickname)) {
			result = false;
			reason = Localization.Get("fux.name_invalid.profanity");
		} else if( nickname.Length < NAME_MIN_CHARS ) {
			result = false;
			reason = string.Format(Localization.Get("fux.name_invalid.short"), NAME_MIN_CHARS);
		} else if( nickname.Length > NAME_MAX_CHARS ) {
			result = false;
			reason = string.Format(Localization.Get("fux.name_invalid.long"), NAME_MAX_CHARS);
		}
		
		return result;
	}
	
	/// <summary>
	/// Shows a progress dialog while a PlayerAccountLookupRequest runs. A successful lookup means
	/// the name is taken and yields false; a 404 error means the name is free and yields true;
	/// other errors yield false. On timeout a connection error dialog is shown and the routine ends
	/// on false.
	/// </summary>
	private IEnumerator IsAvailable(string nickname) {
		using( PlayerAccountLookupRequest nameCheck = new PlayerAccountLookupRequest(nickname) ) {
			Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("fux.name_check.title"),
				Localization.Get("fux.name_check.msg"), false);
			
			nameCheck.SendToServer();
			
			while(!nameCheck.IsComplete) {
				yield return null;
			}
			
			Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
			if( !nameCheck.DidTimeout ) {
				if( nameCheck.response != null && nameCheck.response.success ) {
					//found a name match.
					yield return false;
				}
				else if(nameCheck.error.statusCode == 404) {
					//did not find a name match
					yield return true;
				}
				else {
					//restart
					yield return false;
				}
			} else if( Singleton<ErrorSystemManager>.Exists() ) {
				Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
			}
		}
		
		yield return false;
	}
}
