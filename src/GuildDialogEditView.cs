/*
 * Form for creating a guild or editing the player's current one, with a side column that swaps
 * between selectors for crest, join rule and joining requirement. Mode is recomputed from guild
 * membership on every read. Show resets the column and fills a private working GuildData, either
 * with defaults or with a copy of the player's guild. All selectors and child buttons write into
 * that copy, then call RefreshButtons to redraw the summary. The submit button sends the copy as a
 * create or update request through a coroutine. After a successful update the changed fields are
 * copied back onto the player's guild object.
 */
using System.Collections;
using UnityEngine;
using GarleVel.Realm;


public class GuildDialogEditView : ELNERO_MonoBehaviour {
	public enum ViewMode {
		CREATE,
		EDIT
	}

	public GuildDialog					guildDialog;
	public ELNERO_UILabel					factionLabel;

	public ELNERO_UIButton					editNameButton;
	public UIInput						selectedNameInput;
	public UISprite						selectedCrestSprite;
	public ELNERO_UILabel					selectedJoinRuleLabel;
	public ELNERO_UILabel					selectedLevelLabel;
	public UIInput						selectedManifestInput;
	public ELNERO_UIButton					updateGuildButton;
	public ELNERO_UILabel					updateGuildButtonLabel;
	public ELNERO_UILabel					updatedSuccessSprite;

	// These are pseudo-controllers for the detail parts of the dialog window
	public GameObject					createGuildWelcomeMessage;
	public GameObject					editGuildWelcomeMessage;
	public GameObject					crestSelector;
	public UIGrid						crestButtonTable;
	public UIScrollView					crestButtonScroller;
	public GameObject					crestButtonPrototype;
	public GameObject					joinRuleSelector;
	public GameObject					levelReqSelector;
	public UITable						levelButtonTable;
	public UIScrollView					levelButtonScroller;
	public GameObject 					levelButtonPrototype;

	// These tint when selected
	public ELNERO_UIButton					nameButton;
	public ELNERO_UIButton					crestButton;
	public ELNERO_UIButton					joinRuleButton;
	public ELNERO_UIButton					levelButton;
	public ELNERO_UIButton					manifestoButton;
	// Buttons in join rules
	public ELNERO_UIButton					joinRuleEveryoneButton;
	public ELNERO_UIButton					joinRuleInviteButton;	
	public ELNERO_UIButton					joinRuleClosedButton;	

	// Changes saved to this guild structure
	private GameData.GuildData			guild;
	public ViewMode						Mode
		{
		get { return PlayerDataManager.Instance.IsInGuild() ? ViewMode.EDIT : ViewMode.CREATE; }
		}

	public GameData.GuildData Guild {
		get {
			return guild;
		}
	}

	private void Start() {
		// Name and manifesto edits, both while typing and on submit, go through ValidateInput,
		// which keeps the working copy in step with the inputs.
		EventDelegate.Set(selectedNameInput.onChange, ValidateInput);
		EventDelegate.Set(selectedNameInput.onSubmit, ValidateInput);
		EventDelegate.Set(selectedManifestInput.onChange, ValidateInput);
		EventDelegate.Set(selectedManifestInput.onSubmit, ValidateInput);

		// Requirement and crest buttons are built once here. The crest list depends on the active
		// realm's faction at this moment.
		SetupLevelSelector();
		SetupCrestSelector();
	}
	
	//
	//
	// Setup
	//
	//
	
	// Show
	// Set up all Guild editing here, then let users edit
	public void Show() {
		// Clears the side column before the welcome message is shown, so only one panel is visible
		// in it.
		ResetInfoColumn();
		ShowWelcomeMessage();

		if (Mode == ViewMode.EDIT) {
			ShowEditGuildMode();
		}
		else {
			ShowCreateGuildMode();
		}

		ResetButtonHighlights();
	}

	private void ShowWelcomeMessage() {
		if (Mode == ViewMode.EDIT) {
			editGuildWelcomeMessage.SetActive(true);
		}
		else {
			createGuildWelcomeMessage.SetActive(true);
		}
	}

	private void ResetInfoColumn() {
		createGuildWelcomeMessage.SetActive(false);
		editGuildWelcomeMessage.SetActive(false);
		crestSelector.SetActive(false);
		joinRuleSelector.SetActive(false);
		levelReqSelector.SetActive(false);
	}

	// Create guild
	private void ShowCreateGuildMode() {
		// Defaults for a new guild: empty name and slogan, crest "1a", open joining, minimum level
		// 1, and the active realm's faction.
		guild = new GameData.GuildData();
		guild.name = string.Empty;
		guild.icon = "1a";
		guild.joinRule = GameData.GuildJoinRule.ALL_WELCOME;
		guild.minLevel = 1;
		guild.slogan = string.Empty;
		guild.faction = PlayerDataManager.Instance.GetActiveRealm().faction;

		// The name can be set only when creating. The edit path disables this button.
		editNameButton.isEnabled = true;

		updateGuildButtonLabel.text = Localization.Get("guild.createGuild");

		RefreshButtons();
	}

	// Update Guild
	private void ShowEditGuildMode() {
		GameData.GuildData src = PlayerDataManager.Instance.Guild;
		// Fields are copied into a new object so edits do not touch the player's stored guild
		// until the server accepts them.
		guild = new GameData.GuildData();
		guild.id = src.id;
		guild.name = src.name;
		guild.icon = src.icon;
		guild.joinRule = src.joinRule;
		guild.minLevel = src.minLevel;
		guild.minScore = src.minScore;
		guild.slogan = src.slogan;
		guild.faction = src.faction;

		editNameButton.isEnabled = false;

		updateGuildButtonLabel.text = Localization.Get("guild.updateGuild");

		RefreshButtons();
	}

	// RefreshButtons
	// Display currently selected settings in info column
	public void RefreshButtons() {
		// Nothing to show before Show has set up the working copy.
		if (guild == null) {
			return;
		}

		selectedNameInput.value = guild.name ;
		selectedCrestSprite.spriteName = guild.icon;
		selectedJoinRuleLabel.text = LanguageManager.TryAndGetString<GameData.GuildJoinRule>(guild.joinRule, null);
		selectedLevelLabel.text = guild.GetLocalizedRequirement();
		selectedManifestInput.value = guild.slogan;

		factionLabel.text = LanguageManager.GetFactionString(guild.faction);

		// Brings back the submit button and hides the success label, which undoes
		// ShowUpdateSuccessLabel as soon as anything changes.
		updateGuildButton.gameObject.SetActive(true);
		updatedSuccessSprite.gameObject.SetActive(false);
		// Submitting needs a name that is not blank after trimming, so a name of "  " keeps the
		// button disabled.
		updateGuildButton.isEnabled = !string.IsNullOrEmpty(guild.name.Trim());
	}

	private void ResetButtonHighlights() {
		SetButtonHighlight(nameButton, false);
		SetButtonHighlight(crestButton, false);
		SetButtonHighlight(joinRuleButton, false);
		SetButtonHighlight(levelButton, false);
		SetButtonHighlight(manifestoButton, false);
	}

	private void ResetJoinRuleButtonHighlights() {
		SetButtonHighlight(joinRuleEveryoneButton, guild.joinRule == GameData.GuildJoinRule.ALL_WELCOME);
		SetButtonHighlight(joinRuleInviteButton, guild.joinRule == GameData.GuildJoinRule.INVITE_ONLY);
		SetButtonHighlight(joinRuleClosedButton, guild.joinRule == GameData.GuildJoinRule.CLOSED);
	}

	public void ResetLevelButtonHighlights() {
		// Without the includeInactive flag only buttons in the active hierarchy are found, so this
		// needs levelReqSelector to be on.
		GuildRequirementButton[] requirementButtons = levelButtonTable.GetComponentsInChildren<GuildRequirementButton>();
		for (int i = 0; i < requirementButtons.Length; i++) {
			bool highlighted = false;
			// Level and trophy requirements exclude each other. Level buttons light up only while
			// no trophy minimum is set. Example: minLevel 1 with minScore 500 lights only the
			// trophy button whose minimum is 500.
			if (requirementButtons[i].requirementType == GuildRequirementButton.RequirementType.STRONGHOLD &&
				guild.minScore == 0) {
				highlighted = guild.minLevel == requirementButtons[i].minimum;
			}
			else if (requirementButtons[i].requirementType == GuildRequirementButton.RequirementType.TROPHIES) {
				highlighted = guild.minScore == requirementButtons[i].minimum;
			}
			SetButtonHighlight(requirementButtons[i].button, highlighted);
		}
	}

	//
	//
	// Button callbacks - Handle selectors
	//
	//

	// EnableNameSelector
	// Focus on name editing
	public void EnableNameSelector() {
		ResetButtonHighlights();
		SetButtonHighlight(nameButton, true);
		ResetInfoColumn();
		ShowWelcomeMessage();

		// Puts keyboard focus in the name field.
		selectedNameInput.isSelected = true;
	}

	// EnableCrestSelector
	public void EnableCrestSelector() {
		ResetButtonHighlights();
		SetButtonHighlight(crestButton, true);
		ResetInfoColumn();
		crestSelector.SetActive(true);
	}

	// EnableJoinRuleSelector
	public void EnableJoinRuleSelector() {
		ResetButtonHighlights();
		ResetJoinRuleButtonHighlights();
		SetButtonHighlight(joinRuleButton, true);
		ResetInfoColumn();
		joinRuleSelector.SetActive(true);
	}

	// EnableMinLevelSelector
	public void EnableMinLevelSelector() {
		ResetButtonHighlights();
		SetButtonHighlight(levelButton, true);
		ResetInfoColumn();

		// Inactive buttons are included because the selector may still be hidden at this point.
		GuildRequirementButton[] requirementButtons = levelButtonTable.GetComponentsInChildren<GuildRequirementButton>(true);
		// Start i on the second req. button, since the first one, the no-level req., is never disabled
		// Need to do this before we reset button highlights
		for (int i=1; i<requirementButtons.Length; i++) {
			// Whether a button is enabled must be set before highlighting, because
			// SetButtonHighlight gives disabled buttons the "Disabled" style whatever their
			// selection.
			requirementButtons[i].button.isEnabled = requirementButtons[i].ShouldEnable();
		}

		// Activated before the highlight reset, which only finds active buttons.
		levelReqSelector.SetActive(true);
		ResetLevelButtonHighlights();

		levelButtonTable.Reposition();
		levelButtonScroller.ResetPosition();
	}

	private void SetupLevelSelector() {
		int[] strongholdReqs = Tweakables.Instance.Social.guildStrongholdRequirementChoices;
		for (int i = 0; i < strongholdReqs.Length; i++) {
			GameObject reqBtnObj = (GameObject) GameObject.Instantiate(levelButtonPrototype);
			reqBtnObj.transform.parent = levelButtonTable.transform;
			reqBtnObj.transform.LocalPRSReset();
			GuildRequirementButton reqBtn = reqBtnObj.GetComponent<GuildRequirementButton>();
			// All level-requirement buttons are added first and trophy buttons after them, both in
			// the order of their Tweakables arrays.
			reqBtn.Setup(this, GuildRequirementButton.RequirementType.STRONGHOLD, strongholdReqs[i]);
			reqBtnObj.SetActive(true);
		}
		int[] trophyReqs = Tweakables.Instance.Social.guildTrophyRequirementChoices;
		for (int i = 0; i < trophyReqs.Length; i++) {
			GameObject reqBtnObj = (GameObject)GameObject.Instantiate(levelButtonPrototype);
			reqBtnObj.transform.parent = levelButtonTable.transform;
			reqBtnObj.transform.LocalPRSReset();
			GuildRequirementButton reqBtn = reqBtnObj.GetComponent<GuildRequirementButton>();
			reqBtn.Setup(this, GuildRequirementButton.RequirementType.TROPHIES, trophyReqs[i]);
			reqBtnObj.SetActive(true);
		}

		levelButtonTable.Reposition();
		levelButtonScroller.ResetPosition();
	}

	private void SetupCrestSelector() {
		GameData.Faction faction = PlayerDataManager.Instance.GetActiveRealm().faction;
		ELNERO_List<string> crestsForFaction = GameData.CrestFactionMappings.GetCrestsForFaction(faction);
		int crestNumber = 0;
		for (int i = 0; i < crestsForFaction.Count; i++) {
			GameObject crestObj = (GameObject)GameObject.Instantiate(crestButtonPrototype);
			crestObj.transform.parent = crestButtonTable.transform;
			crestObj.transform.LocalPRSReset();
			GuildEditCrestButton crest = crestObj.GetComponent<GuildEditCrestButton>();
			crest.Setup(this, crestsForFaction[i]);
			// Only names starting with "crest_" count toward the unlock cost, which grows with the
			// square of their position. With a base of 100, the first such crest costs 100, the
			// second 400 and the third 900. Other crests keep a cost of 0.
			if (crestsForFaction[i].StartsWith("crest_")) {
				crestNumber++;
				crest.SetPointsRequired(crestNumber * crestNumber * Tweakables.Instance.Battlegrounds.guildCrestUnlockPointsRequiredBase);
			}
			crestObj.SetActive(true);
		}
		
	}

	// EnableManifestoSelector
	public void EnableManifestoSelector() {
		ResetButtonHighlights();
		SetButtonHighlight(manifestoButton, true);
		ResetInfoColumn();
		ShowWelcomeMessage();

		// Puts keyboard focus in the manifesto field.
		selectedManifestInput.isSelected = true;
	}


	//
	//
	// GUILD
	// "Create Guild" / "Update Guild" button
	//

	public void CreateGuildButtonClicked() {
		// Trimmed here so that surrounding spaces are never sent, even though the inputs may still
		// show them.
		guild.name = guild.name.Trim();
		guild.slogan = guild.slogan.Trim();
		if (Mode == ViewMode.EDIT) {
			StartCoroutine(DoUpdateGuild());
		}
		else {
			StartCoroutine(DoCreateGuild());
		}
	}

	private IEnumerator DoCreateGuild() {
		// Disabled for as long as the request is pending, so repeated clicks cannot send another
		// one. It is enabled again only on failure.
		updateGuildButton.isEnabled = false;

		Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("guild.wait.title"), Localization.Get("guild.wait.message"), false);

		using (GuildCreateRequest createGuild = new GuildCreateRequest(guild)) {
			createGuild.SendToServer();
			while (!createGuild.IsComplete) {
				yield return null;
			}

			Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();

			bool success = createGuild.response != null && createGuild.response.success;
			if (success) {
				// On success the player's guild is replaced with the server's version and
				// GuildCreatedEventArgs is fired. The dialog then re-lays its tabs, since the
				// player is now in a guild, before switching to the my-guild panel.
				PlayerDataManager.Instance.UpdateGuild(createGuild.response.guild);
				Dispatcher.FireEvent(this, new GuildCreatedEventArgs());

				guildDialog.RefreshTabs();
				guildDialog.ShowMyGuild();

				RefreshDashboard();
			}
			else {
				updateGuildButton.isEnabled = true;
				Debug.LogError("Could not create guild: " + createGuild.GetErrorMessage());
				// The error text comes from the request. The coroutine waits until the player
				// acknowledges the dialog.
				Coroutine<bool> userActionResult = this.StartCoroutine<bool>(ErrorSystemManager.Instance.ShowAcknowledgementDialog(
					LanguageManager.TryAndGetLocString("guild.createGuild", null),
					createGuild.GetUserErrorMessage(),
					LanguageManager.TryAndGetLocString("OK", null),
					true));
				yield return userActionResult.coroutine;
			}
		}
	}

	private IEnumerator DoUpdateGuild() {
		updateGuildButton.isEnabled = false;
		Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("guild.wait.title"), Localization.Get("guild.wait.message"), false);

		using (GuildUpdateRequest updateGuild = new GuildUpdateRequest(guild)) {
			updateGuild.SendToServer();
			while (!updateGuild.IsComplete) {
				yield return null;
			}

			Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();

			bool success = updateGuild.response != null && updateGuild.response.success;
			if (success) {
				// Update new guild info
				GameData.GuildData playerGuild = PlayerDataManager.Instance.Guild;
				playerGuild.icon = guild.icon;
				playerGuild.joinRule = guild.joinRule;
				playerGuild.minLevel = guild.minLevel;
				playerGuild.minScore = guild.minScore;
				playerGuild.slogan = guild.slogan;

				// The button stays hidden behind the success label until the next RefreshButtons.
				ShowUpdateSuccessLabel();
				RefreshDashboard();

			}
			else {
				updateGuildButton.isEnabled = true;
				Debug.LogError("Could not update guild: " + updateGuild.GetErrorMessage());
				Coroutine<bool> userActionResult = this.StartCoroutine<bool>(ErrorSystemManager.Instance.ShowAcknowledgementDialog(
					LanguageManager.TryAndGetLocString("guild.create.fail.title", null),
					LanguageManager.TryAndGetLocString("guild.update.fail.message", null),
					LanguageManager.TryAndGetLocString("OK", null),
					true));
				yield return userActionResult.coroutine;
			}
				
		}
	}

	// ShowUpdateSuccessLabel
	// Show message that guild was updated
	private void ShowUpdateSuccessLabel() {
		updateGuildButton.gameObject.SetActive(false);
		updatedSuccessSprite.gameObject.SetActive(true);
	}


	//
	// JoinRuleAllWelcomeClicked / Invite Only / Closed
	// Select join rule
	//
	public void JoinRuleAllWelcomeClicked() {
		guild.joinRule = GameData.GuildJoinRule.ALL_WELCOME;
		// RefreshButtons redraws the join-rule label, and the highlight reset then marks the
		// chosen rule among the three buttons.
		RefreshButtons();
		ResetJoinRuleButtonHighlights();
	}

	public void JoinRuleInviteOnlyClicked() {
		guild.joinRule = GameData.GuildJoinRule.INVITE_ONLY;
		RefreshButtons();
		ResetJoinRuleButtonHighlights();
	}

	public void JoinRuleClosedClicked() {
		guild.joinRule = GameData.GuildJoinRule.CLOSED;
		RefreshButtons();
		ResetJoinRuleButtonHighlights();
	}

	//
	// SetSelectorButtonHighlight
	// Highlight button to show it is being displayed in the info column
	//
	private void SetButtonHighlight(ELNERO_UIButton button, bool highlighted) {
		// Buttons without a WidgetGroupStyleSwapper keep their current look and only log a
		// warning.
		WidgetGroupStyleSwapper swapper = button.GetComponent<WidgetGroupStyleSwapper>();
		if (swapper == null) {
			Debug.LogWarning("Button does not have Widget Group Style Swapper component");
			return;
		}

		if (!button.isEnabled) {
			swapper.Apply("Disabled");
		}
		else {
			swapper.Apply(highlighted ? "Selected" : "Default");
		}
	}

	public void ValidateInput() {
		// Profanity is stripped from both inputs on every change before the values are copied into
		// the working guild.
		selectedNameInput.value = LanguageManager.Instance.RemoveProfanity(selectedNameInput.value);
		selectedManifestInput.value = LanguageManager.Instance.RemoveProfanity(selectedManifestInput.value);

		if (guild != null) {
			guild.name = selectedNameInput.value;
			guild.slogan = selectedManifestInput.value;
		}

		RefreshButtons();
	}

	//
	// RefreshDashboard
	// Refresh the realm dashboard to show any changes to guild name or crest
	public void RefreshDashboard() {
		// Looks under the GUIManager, inactive children included. If no dashboard is found,
		// nothing happens.
		BuildingSelectedDialog dashboard = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<BuildingSelectedDialog>(true);
		if (dashboard != null) {
			dashboard.Refresh();
		}
	}

		
} // end class
