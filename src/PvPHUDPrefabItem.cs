/*
 * Drives the PvP match-finding HUD and its three faction filter toggles. Show builds three pooled
 * unit cards as clickable faction buttons, moves each checkbox onto its card, and shows the first
 * match cost. It also clears the server's PvP state and restores the toggles from PlayerPrefs.
 * Clicking a card forwards the click to its toggle. StartFindAMatch needs at least one active
 * toggle before it starts the FindAMatch coroutine and saves the filters. OnDeactivated undoes
 * Show: it returns the checkboxes to their original parents and releases the cards, so each Show
 * needs a matching deactivation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Realm;
using UnityEngine;

public partial class PvPHUDPrefabItem : HUDPrefabItem
{
	public ELNERO_UILabel matchCostLabel;

	public GUIButtonToggle humanButtonParent;
	public GUIButtonToggle dwarfButtonParent;
	public GUIButtonToggle teguButtonParent;

	public Transform humanCheckBox;
	public Transform dwarfCheckbox;
	public Transform teguCheckBox;

	private Transform humanInitialBtnParent;
    private Transform dwarfInitialBtnParent;
	private Transform teguInitialBtnParent;

	private GUIUnitCard humanCard;
	private GUIUnitCard dwarfCard;
	private GUIUnitCard teguCard;

	public ELNERO_UIButton findMatchBtn;
	public ELNERO_UILabel findMatchLabel;
	public ELNERO_UILabel findMatchLabel_searching1;

	private bool isWaitingForPvPRealm = false;
	private IList<GameData.ResourceCost> matchCost;

    public float delayBeforeShowSearching = 2f;

	private ELNERO_List<GameData.Faction> factionFilter = new ELNERO_List<GameData.Faction>(4);

	public override void Show()
	{
		// Returning here also skips base.Show, so the HUD stays hidden while the first-time guide
		// keeps the quest selection HUD off.
		if (Singleton<FUXManager>.Exists () && !Singleton<FUXManager>.Instance.FUX_ShowQuestSelectionHUDAboveMap)
			return;

		SetupButtons ();
		matchCost = Singleton<Tweakables>.Instance.GetPvPMatchCost(PlayerDataManager.Instance.GetActiveRealm(), BattleTrigger.Match);

		if (matchCostLabel != null) {
			// Only the first cost entry is displayed.
			matchCostLabel.text = matchCost[0].cost.ToString ();
		}

		if (NetworkManager.Instance.GameServer != null) {
			NetworkManager.Instance.GameServer.ClearPvPState();
		}

		LoadFactionFiltersFromPlayerPrefs ();

		base.Show();
	}

	private void SetupButtons()
	{
		humanCard = GUIUnitCard.Create(humanButtonParent.transform, "UnitCardPrototype");
		humanCard.SetIcon (humanCard.unitIcon.atlas, GameData.IconMappings.GetIcon("faction_human"));
		humanCard.UnitName = Localization.Get ("faction.HUMANS");
		humanCard.UserData = humanButtonParent;
		prepButton (humanCard);

		// The original parent is saved so OnDeactivated can put the checkbox back before the card
		// returns to the pool.
		humanInitialBtnParent = humanCheckBox.parent;
		humanCheckBox.parent = humanCard.backgroundSprite.transform;

		dwarfCard = GUIUnitCard.Create(dwarfButtonParent.transform, "UnitCardPrototype");
		dwarfCard.SetIcon (dwarfCard.unitIcon.atlas, GameData.IconMappings.GetIcon("faction_dwarf"));
		dwarfCard.UnitName = Localization.Get ("faction.DWARVES");
		dwarfCard.UserData = dwarfButtonParent;
		prepButton (dwarfCard);

        dwarfInitialBtnParent = dwarfCheckbox.parent;
		dwarfCheckbox.parent = dwarfCard.backgroundSprite.transform;

		teguCard = GUIUnitCard.Create(teguButtonParent.transform, "UnitCardPrototype");
		teguCard.SetIcon (teguCard.unitIcon.atlas, GameData.IconMappings.GetIcon("faction_tegu"));
		teguCard.UnitName = Localization.Get ("faction.TEGU");
		teguCard.UserData = teguButtonParent;
		prepButton (teguCard);
		teguInitialBtnParent = teguCheckBox.parent;
		teguCheckBox.parent = teguCard.backgroundSprite.transform;
	}

	private void prepButton(GUIUnitCard card)
	{
		card.ShowLevel			= false;
		card.ShowHealingCost	= false;
		card.ShowUnitName		= true; 
		card.ShowReputation		= false;
		card.SetButtonType(GUIUnitCard.ButtonType.None);
		card.ShowUnitCounter 	= false;
		card.IncrementDepth(20);

		card.IsSelected = false;
		card.IsButton = true;
		// ReturnCard removes this handler before the card is released, so a reused card does not
		// fire into a stale HUD.
		card.Click += new EventHandler<EventArgs>(TemplateButtonClicked);
		card.DoesPlaySounds = false;
	}

	private void TemplateButtonClicked(object sender, EventArgs e){
		GUIUnitCard card = sender as GUIUnitCard;
		if(card != null && card.UserData != null)
		{
			// UserData was set in SetupButtons to the card's own toggle, so clicking anywhere on
			// the card flips that faction's filter.
			GUIButtonToggle temp = card.UserData as GUIButtonToggle;
			temp.OnClick();
		}
	}

	public override void OnDeactivated()
	{
		// The checkboxes are reparented before the cards are released; otherwise they would stay
		// under the pooled cards.
		humanCheckBox.parent = humanInitialBtnParent;
		dwarfCheckbox.parent = dwarfInitialBtnParent;
		teguCheckBox.parent = teguInitialBtnParent;

		ReturnCard (humanCard);
		ReturnCard (dwarfCard);
		ReturnCard (teguCard);

		base.OnDeactivated();
	}

	private void ReturnCard(GUIUnitCard card)
	{
		card.Click -= TemplateButtonClicked;
		card.Hold -= TemplateButtonClicked;
		card.Reset ();
		card.unitIcon.enabled = true;
		GUIUnitCard.Release (card);
	}

    public void StartFindAMatch() {
        // While isWaitingForPvPRealm is true, repeated presses are ignored.
        if (!isWaitingForPvPRealm) {
			if (humanButtonParent.State == GUIButtonToggle.ToggleState.Active || 
				dwarfButtonParent.State == GUIButtonToggle.ToggleState.Active || 
				teguButtonParent.State == GUIButtonToggle.ToggleState.Active) {
					Manager.StartCoroutine(FindAMatch());
					SaveFactionFiltersToPlayerPrefs ();
			}
			else {
				// With no faction selected, the player only gets a message and no search starts.
				Singleton<MessageDisplay>.Instance.AddMessage(Localization.Get("questSelectionHUD.NoneSelected"));
			}
        }
    }

	private void SaveFactionFiltersToPlayerPrefs() {
		// Each key is written only when the current state differs from the stored one. An absent
		// key reads as Active.
		if (humanButtonParent.State != GetToggleState ("lastbattlefilter_human")) {
			PlayerPrefs.SetString ("lastbattlefilter_human", humanButtonParent.State.ToString ());
		}

		if (dwarfButtonParent.State != GetToggleState ("lastbattlefilter_dwarf")) {
			PlayerPrefs.SetString ("lastbattlefilter_dwarf", dwarfButtonParent.State.ToString ());
		}

		if (teguButtonParent.State != GetToggleState ("lastbattlefilter_tegu")) {
			PlayerPrefs.SetString ("lastbattlefilter_tegu", teguButtonParent.State.ToString ());
		}
	}

	private void LoadFactionFiltersFromPlayerPrefs() {
		humanButtonParent.State = GetToggleState ("lastbattlefilter_human");
		dwarfButtonParent.State = GetToggleState ("lastbattlefilter_dwarf");
		teguButtonParent.State = GetToggleState ("lastbattlefilter_tegu");
	}

	private static GUIButtonToggle.ToggleState GetToggleState(string key) {
		// A key that was never saved defaults to Active, so on first use all three factions start
		// selected.
		string val = GameData.PlayerPrefsKeys.GetStringWithDefault (key, GUIButtonToggle.ToggleState.Active.ToString());
		return (GUIButtonToggle.ToggleState)Enum.Parse (typeof(GUIButtonToggle.ToggleState), val);
	}
}
