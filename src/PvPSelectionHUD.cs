/*
 * Builds the PvP faction picker: each Show creates three unit cards under the human, dwarf and
 * tegu toggles, moves each checkbox onto its card, and restores the saved toggle states from
 * PlayerPrefs. Clicking a card forwards to its toggle, so the toggles hold the selection.
 * StartFindAMatch needs at least one active toggle before it starts FindAMatch on Manager and
 * saves the choice. OnDeactivated undoes Show by restoring the checkbox parents and releasing the
 * cards, so the two must stay paired.
 */
using System;
using UnityEngine;

public partial class PvPSelectionHUD : HUDPrefabItem
{
    public ELNERO_UILabel matchCostLabel;
    public GUIButtonToggle humanButtonParent;
    public GUIButtonToggle dwarfButtonParent;
    public GUIButtonToggle teguButtonParent;
    private Transform humanInitialBtnParent;
    private Transform dwarfInitialBtnParent;
    private Transform teguInitialBtnParent;

    private GUIUnitCard humanCard;
    private GUIUnitCard dwarfCard;
    private GUIUnitCard teguCard;

    public ELNERO_UIButton findMatchBtn;
    public ELNERO_UILabel findMatchLabel;
    public ELNERO_UILabel findMatchLabel_searching1;
    public float delayBeforeShowSearching = 2f;
    public Transform humanCheckBox;
    public Transform dwarfCheckbox;
    public Transform teguCheckBox;
    
    private bool isWaitingForPvPRealm = false;
    private ELNERO_List<GameData.Faction> factionFilter = new ELNERO_List<GameData.Faction>(4);

    public override void Show()
    {
        SetupButtons();
        if (matchCostLabel != null)
        {
            // Displays only the cost from entry [0] of the active realm's PvP match cost list.
            matchCostLabel.text = Singleton<Tweakables>.Instance.GetPvPMatchCost(PlayerDataManager.Instance.GetActiveRealm())[0].cost.ToString();
        }

        if(NetworkManager.Instance.GameServer != null)
        { 
            // Clears leftover PvP state on the game server connection; this is skipped when no
            // server exists.
            NetworkManager.Instance.GameServer.ClearPvPState();
        }
        
        // Runs after the cards exist and before base.Show, so the panel appears with the saved
        // selection already applied.
        LoadFactionFiltersFromPlayerPrefs();
        base.Show();
    }

    void SetupButtons()
    {
        humanCard = GUIUnitCard.Create(humanButtonParent.transform, "UnitCardPrototype");
        humanCard.SetIcon(humanCard.unitIcon.atlas, GameData.IconMappings.GetIcon("faction_human"));
        humanCard.UnitName = Localization.Get("faction.HUMANS");
        // UserData carries the toggle that TemplateButtonClicked forwards the click to.
        humanCard.UserData = humanButtonParent;
        prepButton(humanCard);
        // Remembers where the checkbox lived so OnDeactivated can put it back, then parents it to
        // the card background so it moves with the card.
        humanInitialBtnParent = humanCheckBox.parent;
        humanCheckBox.parent = humanCard.backgroundSprite.transform;

        dwarfCard = GUIUnitCard.Create(dwarfButtonParent.transform, "UnitCardPrototype");
        dwarfCard.SetIcon(dwarfCard.unitIcon.atlas, GameData.IconMappings.GetIcon("faction_dwarf"));
        dwarfCard.UnitName = Localization.Get("faction.DWARVES");
        dwarfCard.UserData = dwarfButtonParent;
        prepButton(dwarfCard);
        dwarfInitialBtnParent = dwarfCheckbox.parent;
        dwarfCheckbox.parent = dwarfCard.backgroundSprite.transform;

        teguCard = GUIUnitCard.Create(teguButtonParent.transform, "UnitCardPrototype");
        teguCard.SetIcon(teguCard.unitIcon.atlas, GameData.IconMappings.GetIcon("faction_tegu"));
        teguCard.UnitName = Localization.Get("faction.TEGU");
        teguCard.UserData = teguButtonParent;
        prepButton(teguCard);
        teguInitialBtnParent = teguCheckBox.parent;
        teguCheckBox.parent = teguCard.backgroundSprite.transform;
    }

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
        card.Click += new EventHandler<EventArgs>(TemplateButtonClicked);
        card.DoesPlaySounds = false;
    }

    void TemplateButtonClicked(object sender, EventArgs e)
    {
        GUIUnitCard card = sender as GUIUnitCard;
        if (card != null && card.UserData != null)
        {
            GUIButtonToggle toggle = card.UserData as GUIButtonToggle;
            // The toggle, not the card, holds the selected state that StartFindAMatch and
            // SaveFactionFiltersToPlayerPrefs read.
            toggle.OnClick();
        }
    }

    public override void OnDeactivated()
    {
        // Checkboxes are moved off the cards before the cards are released, so they stay with this
        // HUD and are found at their original parents on the next Show.
        humanCheckBox.parent = humanInitialBtnParent;
        dwarfCheckbox.parent = dwarfInitialBtnParent;
        teguCheckBox.parent = teguInitialBtnParent;

        ReturnCard(humanCard);
        ReturnCard(dwarfCard);
        ReturnCard(teguCard);

        base.OnDeactivated();
    }

    void ReturnCard(GUIUnitCard card)
    {
        // Unhooks the handler added in prepButton, so the released card no longer calls into this
        // HUD.
        card.Click -= new EventHandler<EventArgs>(TemplateButtonClicked);
        card.Hold -= new EventHandler<EventArgs>(TemplateButtonClicked);
        card.Reset();
        card.unitIcon.enabled = true;
        GUIUnitCard.Release(card);
    }

    public void StartFindAMatch()
    {
        if (!isWaitingForPvPRealm)
        {
            // The filters are saved only after the coroutine is started, so a selection is stored
            // only for searches that actually begin.
            if (humanButtonParent.State == GUIButtonToggle.ToggleState.Active || dwarfButtonParent.State == GUIButtonToggle.ToggleState.Active || teguButtonParent.State == GUIButtonToggle.ToggleState.Active)
            {
                Manager.StartCoroutine(FindAMatch());
                SaveFactionFiltersToPlayerPrefs();
            }
            else
            {
                Singleton<MessageDisplay>.Instance.AddMessage(Localization.Get("questSelectionHUD.NoneSelected"), -1);
            }
        }
    }

    void SaveFactionFiltersToPlayerPrefs()
    {
        // Writes a key only when the toggle differs from the stored value, with Active passed as
        // the default. For example, with nothing stored and human Active, nothing is written,
        // while any other state writes its enum name. Enum.Parse throws ArgumentException if a
        // stored string names no ToggleState member.
        if (humanButtonParent.State != (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_human", GUIButtonToggle.ToggleState.Active.ToString())))
        {
            PlayerPrefs.SetString("lastbattlefilter_human", humanButtonParent.State.ToString());
        }

        if (dwarfButtonParent.State != (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_dwarf", GUIButtonToggle.ToggleState.Active.ToString())))
        {
            PlayerPrefs.SetString("lastbattlefilter_dwarf", dwarfButtonParent.State.ToString());
        }

        if (teguButtonParent.State != (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_tegu", GUIButtonToggle.ToggleState.Active.ToString())))
        {
            PlayerPrefs.SetString("lastbattlefilter_tegu", teguButtonParent.State.ToString());
        }
    }

    void LoadFactionFiltersFromPlayerPrefs()
    {
        // A toggle becomes Active whenever the default is used, so a first-time player starts with
        // all three factions selected.
        humanButtonParent.State = (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_human", GUIButtonToggle.ToggleState.Active.ToString()));
        dwarfButtonParent.State = (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_dwarf", GUIButtonToggle.ToggleState.Active.ToString()));
        teguButtonParent.State = (GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_tegu", GUIButtonToggle.ToggleState.Active.ToString()));
    }
}
