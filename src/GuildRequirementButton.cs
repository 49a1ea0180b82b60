/*
 * One choice in the joining-requirement list: either a minimum stronghold level or a minimum
 * trophy score. It writes that choice into the editor's working guild. Setting one kind clears the
 * other, so a guild has only one active requirement. Clicks on a disabled button still arrive
 * through DisabledClick and explain why the player cannot choose it.
 */
using System;
using UnityEngine;
using GarleVel.Realm;


public class GuildRequirementButton : ELNERO_MonoBehaviour {

	public enum RequirementType
		{
		STRONGHOLD,
		TROPHIES
		}

	public ELNERO_UIButton				button;
	public ELNERO_UILabel				label;
	public RequirementType			requirementType;

	private GuildDialogEditView 	editor;
	public int						minimum;

	private void Start() {
		// Lets disabled buttons raise DisabledClick, so OnDisabledButtonClick can explain why the
		// choice is not available.
		button.AllowDisabledClick = true;
		button.DisabledClick += OnDisabledButtonClick;
	}
	private void OnDestroy() {
		button.DisabledClick -= OnDisabledButtonClick;
	}

	public void Setup(GuildDialogEditView editor, RequirementType type, int minimum) {
		this.requirementType = type;
		this.editor = editor;
		this.minimum = minimum;

		switch (requirementType) {
		case RequirementType.STRONGHOLD:
			// A level minimum of 1 is shown as "no requirement".
			if (minimum == 1) {
				label.text = string.Format(LanguageManager.TryAndGetLocString("guild.edit.levelReq.none", null));
			}
			else {
				label.text = string.Format(LanguageManager.TryAndGetLocString("guild.edit.levelReq.minLevel", "{0}"), minimum);
			}
			break;
		case RequirementType.TROPHIES:
			label.text = string.Format(LanguageManager.TryAndGetLocString("guild.edit.levelReq.minScore", "{0}"), GarleVel.Utils.Text.FormatInteger(minimum));
			break;
		default:
			Debug.LogError("Localization not set up for this type of requirement");
			break;
		}
	}

	public void Clicked() {
		if (editor == null || editor.Guild == null) {
			return;
		}

		switch (requirementType) {
		case RequirementType.STRONGHOLD:
			editor.Guild.minLevel = minimum;
			// Picking a level clears the trophy minimum, and picking a trophy score resets the
			// level to 1. ResetLevelButtonHighlights relies on this.
			editor.Guild.minScore = 0;
			break;
		case RequirementType.TROPHIES:
			editor.Guild.minLevel = 1;
			editor.Guild.minScore = minimum;
			break;
		default:
			Debug.LogError("Button not set up for this type of requirement");
			break;
		}

		editor.RefreshButtons();
		// The summary label is redrawn and then the highlights are moved to this button.
		editor.ResetLevelButtonHighlights();
	}

	public void OnDisabledButtonClick(object sender, EventArgs args) {
		switch (requirementType) {
		case RequirementType.STRONGHOLD:
			Singleton<MessageDisplay>.Instance.AddMessage(string.Format(Localization.Get("guild.edit.levelReq.minLevel.fail"), minimum));
			break;
		case RequirementType.TROPHIES:
			Singleton<MessageDisplay>.Instance.AddMessage(string.Format(Localization.Get("guild.edit.levelReq.minScore.fail"), minimum));
			break;
		default:
			Debug.LogError("Button not set up for this type of requirement");
			break;
		}
	}

	// ShouldEnable
	// Requirement is only valid if the player is equal or is higher than the requirement level or score
	public bool ShouldEnable() {
		GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		if (requirementType == RequirementType.STRONGHOLD) {
			// A level choice is allowed when the active realm's stronghold level is at least the
			// minimum. A trophy choice is allowed when the realm's score is at least the minimum.
			return realm.BuildingManager.GetStrongholdLevel() >= minimum;
		}
		else if (requirementType == RequirementType.TROPHIES) {
			return realm.data.score >= minimum;
		}
		else {
			return false;
		}
	}
	
} // end class
