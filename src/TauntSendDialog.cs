/*
 * Lets the player leave a taunt on an enemy realm after a battle, either by picking one of several
 * predefined localized messages or by typing a custom one. Setting Type switches the dialog
 * between the two views. ApplyTaunt then builds the taunt building for the enemy realm from the
 * active view's input, closes the dialog through the parent HUD manager and tells the battle
 * summary panel that a taunt was placed. EnemyRealm must be assigned before ApplyTaunt, since both
 * creation paths pass it to the building helper.
 */
using UnityEngine;

using System.Collections.Generic;

using GarleVel.Realm;

public class TauntSendDialog : HUDPrefabItem {
	public ELNERO_UILabel titleLabel;
	public GameObject predefinedMessageView;
	public GameObject customMessageView;
	public ELNERO_UIButton applyTauntButton;
	public GUIPredefinedTauntOption tauntOptionPrototype;
	public UIGrid grid;
	public ELNERO_UILabel fromLabel;
	public UIInput customMessageInput;

	[HideInInspector]
	public GarleVel.Realm.Realm EnemyRealm;

	/// <summary>
	/// Option widgets cloned from the prototype. They are filled on the first switch to the
	/// predefined view and reused on later switches.
	/// </summary>
	private ELNERO_List<GUIPredefinedTauntOption> predefinedOptions = new  ELNERO_List<GUIPredefinedTauntOption>();
	private GUIPredefinedTauntOption selectedOption;
	private TauntSendDialog.TauntType type;
	private BattleViewHUDManager _hudManager;

	/// <summary>
	/// Setting the type is what shows the matching view, so assign it only after the serialized
	/// references are wired. NONE also takes the predefined branch.
	/// </summary>
	public TauntSendDialog.TauntType Type {
		get { return this.type; }
		set {
			this.type = value;
			if (this.type == TauntSendDialog.TauntType.CUSTOM) {
				this.SetToCustomMessageInput ();
			} else {
				this.SetToPredefinedMessageSelector ();
			}
		}
	}

	/// <summary>
	/// Looked up once from the parent hierarchy and cached, so later reads return the same manager.
	/// </summary>
	private BattleViewHUDManager hudManager {
		get {
			if (this._hudManager == null) {
				this._hudManager = gameObject.GetComponentInParents<BattleViewHUDManager>();
			}

			return this._hudManager;
		}
	}

	private void SetToPredefinedMessageSelector()
	{
		this.predefinedMessageView.SetActive (true);
		this.customMessageView.SetActive (false);

		this.titleLabel.text = Localization.Get("tauntDialog.title.selectMessage");

		// Options are built only the first time. Afterwards the existing widgets and the current
		// selection are kept.
		if (this.predefinedOptions.Count == 0) {
			List<string> localizationKeys = Tweakables.Instance.Taunts.predefinedMessageLocalizationKeys;
			for (int i = 0; i < localizationKeys.Count; ++i) {
				GUIPredefinedTauntOption option = null;
				GameObject cardGo = GameObject.Instantiate (this.tauntOptionPrototype.gameObject) as GameObject;
				option = cardGo.GetComponent<GUIPredefinedTauntOption> ();
				option.transform.parent = this.grid.transform;
				option.transform.LocalPRSReset();
				option.Setup (localizationKeys [i]);
				option.gameObject.SetActive (true);
				this.predefinedOptions.Add (option);
			}
			
			this.grid.Reposition ();
			// The first option starts selected, which also enables the apply button.
			this.SetSelectedOption (this.predefinedOptions[0]);
		}
	}

	private void SetToCustomMessageInput()
	{
		this.predefinedMessageView.SetActive (false);
		this.customMessageView.SetActive (true);

		this.titleLabel.text = Localization.Get ("tauntDialog.title.reviewMessage");
		this.fromLabel.text = string.Format(Localization.Get("tauntDialog.from"), PlayerDataManager.Instance.GetAccount().name);

		// EventDelegate.Set replaces earlier handlers, so repeated switches to this view do not
		// stack ValidateInput calls. Each edit or submit runs the profanity filter.
		EventDelegate.Set (this.customMessageInput.onChange, ValidateInput);
		EventDelegate.Set (this.customMessageInput.onSubmit, ValidateInput);

		this.customMessageInput.isSelected = true;
	}

	public void ApplyTaunt()
	{
		GameData.BuildingInstance building = null;
		
		// NONE reaches the default branch, logs an error and leaves building null, so nothing else
		// happens.
		switch (this.type) {
		case TauntType.PREDEFINED:
			building = this.CreatePredefinedTauntBuilding ();
			break;
		case TauntType.CUSTOM:
			building = this.CreateCustomTauntBuilding ();
			break;
		default:
			Debug.LogError("Unknown taunt type " + this.type);
			break;
		}
		
		// A null building means the custom text was blank or no option was selected. In that case
		// the dialog stays open and the summary is untouched.
		if (building != null) {
			this.hudManager.Transition(BattleViewHUDManager.Panels.SendTauntDialog, BattleViewHUDManager.PanelActions.Disable);
			BattleEndHUDPrefabItem battleSummaryView = (BattleEndHUDPrefabItem)this.hudManager.FindPanel(BattleViewHUDManager.Panels.BattleSummaryScreen);
			
			string customMessage = this.customMessageInput.value.Trim();
			if (string.IsNullOrEmpty (customMessage) && this.type == TauntType.CUSTOM) {
				customMessage = "none";
			}
			
			battleSummaryView.TauntPlaced(this.type, building);
			battleSummaryView.tauntButton.isEnabled = false;
		}
	}

	private GameData.BuildingInstance CreatePredefinedTauntBuilding()
	{
		if (this.selectedOption == null) {
			Debug.LogError("No option selected");
			return null;
		}

        GameData.BuildingInstance building = GameData.TauntMessageHelper.CreateTauntBuildingOrGetOldest(this.EnemyRealm);

		building.SetPredefinedTauntMessage(PlayerDataManager.Instance.GetAccount().name, PlayerDataManager.Instance.GetActiveRealm().id, this.selectedOption.localizationKey);
		
		
		return building;
	}

	private GameData.BuildingInstance CreateCustomTauntBuilding()
	{
		// Whitespace-only input trims to empty and returns null, so no building is taken from the
		// helper.
		string customMessage = this.customMessageInput.value.Trim ();
		
		if (string.IsNullOrEmpty (customMessage)) {
			return null;
		}

		GameData.BuildingInstance building = GameData.TauntMessageHelper.CreateTauntBuildingOrGetOldest(this.EnemyRealm);

		building.SetCustomTauntMessage (PlayerDataManager.Instance.GetAccount ().name, PlayerDataManager.Instance.GetActiveRealm ().id, customMessage);
		
		return building;
	}

	public void ValidateInput()
	{
		// Writes the filtered text back into the input on each change or submit.
		this.customMessageInput.value = LanguageManager.Instance.RemoveProfanity (this.customMessageInput.value);
	}

	/// <summary>
	/// Clears every option's highlight before marking the given one, so exactly one shows as
	/// selected. It also enables the apply button.
	/// </summary>
	public void SetSelectedOption(GUIPredefinedTauntOption option) 
	{
		for (int i = 0; i < this.predefinedOptions.Count; ++i) {
			this.predefinedOptions[i].Selected = false;
		}

		this.selectedOption = option;
		this.selectedOption.Selected = true;

		this.applyTauntButton.isEnabled = true;
	}

	public enum TauntType 
	{
		NONE = 0,
		PREDEFINED = 1,
		CUSTOM = 2
	}
}
