/*
 * Runs a PvP match-finding panel with three faction filter toggles (human, dwarf, tegu). Show
 * reads the active realm's match cost into a label, clears the game server's PvP state, builds one
 * unit card per faction as a clickable face for its toggle, and restores the toggle states from
 * PlayerPrefs. A card click reaches its toggle through the card's UserData. StartFindAMatch needs
 * at least one Active toggle before it starts the FindAMatch coroutine and saves the filters.
 * OnDeactivated has to undo SetupButtons: each checkbox goes back to its original parent before
 * its card is released.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GameData;

public partial class QuestSelectionHUDPrefabItem : HUDPrefabItem 
{
	public HUDSpringPosition HUDSlider;
	public HUDQuestLabel singlePlayerLabel;
	public ELNERO_UILabel matchCostLabel;
	private QuestMapHUDPrefabItem infoHud;
	private QuestMapHUDPrefabItem battleHud;
	private BattlegroundsDashboard battlegroundsDashboard;
	
	public GUIButtonToggle humanButtonParent;
	public GUIButtonToggle dwarfButtonParent;
	public GUIButtonToggle teguButtonParent;
	
	public Transform humanCheckBox;
	public Transform dwarfCheckbox;
	public Transform teguCheckBox;
	
	Transform humanInitialBtnParent;
	Transform dwarfInitialBtnParent;
	Transform teguInitialBtnParent;
	
	GUIUnitCard humanCard;
	GUIUnitCard dwarfCard;
	GUIUnitCard teguCard;
	
	public ELNERO_UIButton findMatchBtn;
	public ELNERO_UILabel findMatchLabel;
	public ELNERO_UILabel findMatchLabel_searching1;

	public float delayBeforeShowSearching = 2f;
	
	/// <summary>
	/// While true, StartFindAMatch ignores every request.
	/// </summary>
	bool isWaitingForPvPRealm = false;
	
	ELNERO_List<GameData.Faction> factionFilter = new ELNERO_List<GameData.Faction>(4);
	/// <summary>
	/// Filled on each Show from Tweakables for the active realm.
	/// </summary>
	IList<ResourceCost> matchCost;
	
	public override void Show()
	{
		SetupButtons();
		matchCost = Singleton<Tweakables>.Instance.GetPvPMatchCost(PlayerDataManager.Instance.GetActiveRealm());
		
		if(matchCostLabel != null)
		{
			// Only the first entry's amount is shown, and an empty cost list would throw here.
			matchCostLabel.text = matchCost[0].cost.ToString();
		}
		
		if(NetworkManager.Instance.GameServer != null)
		{
			// Skipped when GameServer is null.
			NetworkManager.Instance.GameServer.ClearPvPState();
		}
		
		// Toggle states are restored before base.Show, so the panel opens with the saved filters.
		LoadFactionFiltersFromPlayerPrefs();
		base.Show();
		
		if(singlePlayerLabel != null)
			singlePlayerLabel.ResetLabel();
	}
	
	/// <summary>
	/// Runs on every Show and creates three new cards, which OnDeactivated releases. Each toggle is
	/// stored as its card's UserData for TemplateButtonClicked. Each checkbox's original parent is
	/// recorded so it can be put back before the card goes away.
	/// </summary>
	void SetupButtons()
	{
		// human
		humanCard = GUIUnitCard.Create(humanButtonParent.transform, "UnitCardPrototype");
		humanCard.SetIcon(humanCard.unitIcon.atlas, IconMappings.GetIcon("faction_human"));
		humanCard.UnitName = Localization.Get("faction.HUMANS");
		humanCard.UserData = humanButtonParent;
		prepButton(humanCard);
		humanInitialBtnParent = humanCheckBox.parent;
		// From here on, the checkbox is parented to the card's background sprite.
		humanCheckBox.parent = humanCard.backgroundSprite.transform;
		
		// dwarf	
		dwarfCard = GUIUnitCard.Create(dwarfButtonParent.transform, "UnitCardPrototype");
		dwarfCard.SetIcon(dwarfCard.unitIcon.atlas, IconMappings.GetIcon("faction_dwarf"));
		dwarfCard.UnitName = Localization.Get("faction.DWARVES");
		dwarfCard.UserData = dwarfButtonParent;
		prepButton(dwarfCard);
		dwarfInitialBtnParent = dwarfCheckbox.parent;
		dwarfCheckbox.parent = dwarfCard.backgroundSprite.transform;
		
		// tegu	
		teguCard = GUIUnitCard.Create(teguButtonParent.transform, "UnitCardPrototype");
		teguCard.SetIcon(teguCard.unitIcon.atlas, IconMappings.GetIcon("faction_tegu"));
		teguCard.UnitName = Localization.Get("faction.TEGU");
		teguCard.UserData = teguButtonParent;
		prepButton(teguCard);
		teguInitialBtnParent = teguCheckBox.parent;
		teguCheckBox.parent = teguCard.backgroundSprite.transform;
	}
	
	/// <summary>
	/// Reduces the card to icon and name, raises its depth by 20 and makes it a plain clickable
	/// button. The Click subscription made here is removed in ReturnCard.
	/// </summary>
	void prepButton(GUIUnitCard card)
	{
		card.ShowLevel = false;
		card.ShowHealingCost = false;
		card.ShowUnitName = true;
		card.ShowReputation = false;
		card.SetButtonType(GUIUnitCard.ButtonType.None);
		card.ShowUnitCounter = false;
		card.IncrementDepth(20);
		card.IsSelected = false;
		card.IsButton = true;
		card.Click += TemplateButtonClicked;
		card.DoesPlaySounds = false;
	}

	/// <summary>
	/// Lets a card act as the face of the toggle stored in its UserData, so clicking the card flips
	/// that faction filter.
	/// </summary>
	void TemplateButtonClicked(object sender, System.EventArgs e)
	{
		GUIUnitCard card = sender as GUIUnitCard;
		
		if(card != null && card.UserData != null)
		{
			GUIButtonToggle toggle = card.UserData as GUIButtonToggle;
			toggle.OnClick();
		}
	}
	
	public override void OnDeactivated()
	{
		// The checkboxes are restored first because they still sit inside the cards that
		// ReturnCard is about to release.
		humanCheckBox.parent = humanInitialBtnParent;
		dwarfCheckbox.parent = dwarfInitialBtnParent;
		teguCheckBox.parent = teguInitialBtnParent;
		
		ReturnCard(humanCard);
		ReturnCard(dwarfCard);
		ReturnCard(teguCard);
		base.OnDeactivated();
	}
	
	/// <summary>
	/// Removes this panel's handlers, resets the card and re-enables its icon before handing it to
	/// GUIUnitCard.Release.
	/// </summary>
	void ReturnCard(GUIUnitCard card)
	{
		card.Click -= TemplateButtonClicked;
		card.Hold -= TemplateButtonClicked;
		card.Reset();
		card.unitIcon.enabled = true;		
		GUIUnitCard.Release(card);
	}

	public void Toggle()
	{
		HUDSlider.Toggle();
	}

	/// <summary>
	/// With no toggle Active, only the NoneSelected message is shown and no search starts.
	/// </summary>
	public void StartFindAMatch()
	{
		if(!isWaitingForPvPRealm)
		{
			if(humanButtonParent.State == GUIButtonToggle.ToggleState.Active || dwarfButtonParent.State == GUIButtonToggle.ToggleState.Active || teguButtonParent.State == GUIButtonToggle.ToggleState.Active)
			{
				Manager.StartCoroutine(FindAMatch());
				// Filters are saved only when a search is actually started.
				SaveFactionFiltersToPlayerPrefs();
			}
			else
			{
				Singleton<MessageDisplay>.Instance.AddMessage(Localization.Get("questSelectionHUD.NoneSelected"));
			}
		}
	}
	
	/// <summary>
	/// A key is written only when the toggle differs from the stored value, and a missing key
	/// counts as Active. Example: with no stored human key and human Active, nothing is written,
	/// and a later load still yields Active.
	/// </summary>
	void SaveFactionFiltersToPlayerPrefs()
	{
		if(humanButtonParent.State != (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_human", GUIButtonToggle.ToggleState.Active.ToString())))
		{
			PlayerPrefs.SetString("lastbattlefilter_human", humanButtonParent.State.ToString());
		}
		
		if(dwarfButtonParent.State != (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_dwarf", GUIButtonToggle.ToggleState.Active.ToString())))
		{
			PlayerPrefs.SetString("lastbattlefilter_dwarf", dwarfButtonParent.State.ToString());
		}
		
		if(teguButtonParent.State != (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_tegu", GUIButtonToggle.ToggleState.Active.ToString())))
		{
			PlayerPrefs.SetString("lastbattlefilter_tegu", teguButtonParent.State.ToString());
		}
	}
	
	/// <summary>
	/// Missing keys default to Active, so on first use all three factions are selected. A stored
	/// string that is not a ToggleState name makes Enum.Parse throw.
	/// </summary>
	void LoadFactionFiltersFromPlayerPrefs()
	{
		humanButtonParent.State = (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_human", GUIButtonToggle.ToggleState.Active.ToString()));
		dwarfButtonParent.State = (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_dwarf", GUIButtonToggle.ToggleState.Active.ToString()));
		teguButtonParent.State = (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_tegu", GUIButtonToggle.ToggleState.Active.ToString()));
	}
}
