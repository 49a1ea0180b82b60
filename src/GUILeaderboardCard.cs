/*
 * A leaderboard row that adds an attack button, real name, guild label and context menu to the
 * shared card base. Create takes a pooled instance from ObjectManager, records the anchors of the
 * context-menu and attack buttons as laid out on the prefab, then resets the card. SetType and
 * SetCurrentRealm decide whether the attack button is shown, using the Tweakables settings.
 * SetAttackButtonActive then re-anchors the context-menu button to one of the two recorded anchor
 * sets. Setting LeaderboardEntry styles the attack button, and AttackRealm checks again before
 * calling Matchmaking.
 */
using GameData;
using UnityEngine;

public class GUILeaderboardCard : GUILeaderboardCardBase
{
    /// <summary>
    /// Style names for the attack button. The disabled style only changes the look, because the
    /// LeaderboardEntry setter keeps the button enabled so a tap can still reach AttackRealm and
    /// show the reason.
    /// </summary>
    private const string BUTTON_DISABLED = "button.image";
	private const string BUTTON_ENABLED = "button.orangeCustomText";

	private const string CARD_NAME = "GUILeaderboardCard";

    public enum TabType
    {
        Global,
        National,
        Friends,
        Faction,
        Weekly,
        WeeklyHistory
    }

    public UIWidget rankWidget;
    public ELNERO_UILabel levelLabel;
    public ELNERO_UIButton attackButton;

    public ELNERO_UILabel realNameLabel;
    public UISprite disabledBackgroundSprite;
    public UISprite disabledUserBackgroundSprite;

    public GameObject guildParent;
    public UISprite guildIcon;
    public ELNERO_UILabel guildNameLabel;
    public UITable labelTable;

    /// <summary>
    /// Used to store the anchos for button so that we can reapply them as needed
    /// when a contextMenu is hidden or not shown.
    /// </summary>
    private ButtonAnchorState _leftButtonAnchors;
    /// <summary>
    /// Recorded once in Create. The left set comes from the context-menu button's own anchors and
    /// the right set from the attack button's, so applying the right set moves the context-menu
    /// button into the attack button's place.
    /// </summary>
    private ButtonAnchorState _rightButtonAnchors;
    private GameData.LeaderboardEntry leaderboardEntry;
    public TabType leaderboardType = TabType.Friends;

    /// <summary>
    /// Encapsulates an anchor point of a UIRect.
    /// </summary>
    private struct AnchorState
    {
        /// <summary>
        /// The struct stores the anchor's target, relative and absolute values, so a recorded set
        /// can be written back later.
        /// </summary>
        private Transform target;
        private float relative;
        private int absolute;

        public AnchorState(UIRect.AnchorPoint anchor)
        {
            target = anchor.target;
            relative = anchor.relative;
            absolute = anchor.absolute;
        }

        public void Apply(UIRect.AnchorPoint anchor)
        {
            anchor.target = target;
            anchor.relative = relative;
            anchor.absolute = absolute;
        }
    }

    /// <summary>
    /// Encapsulates the state of all widget anchors attached
    /// to a button.
    /// </summary>
    private struct ButtonAnchorState
    {
        private AnchorState topAnchor;
        private AnchorState bottomAnchor;
        private AnchorState leftAnchor;
        private AnchorState rightAnchor;

        public ButtonAnchorState(ELNERO_UIButton button)
        {
            var widget = button.GetComponent<UIWidget>();

            topAnchor = new AnchorState(widget.topAnchor);
            bottomAnchor = new AnchorState(widget.bottomAnchor);
            leftAnchor = new AnchorState(widget.leftAnchor);
            rightAnchor = new AnchorState(widget.rightAnchor);
        }

        public void Apply(ELNERO_UIButton button)
        {
            var widget = button.GetComponent<UIWidget>();

            topAnchor.Apply(widget.topAnchor);
            bottomAnchor.Apply(widget.bottomAnchor);
            leftAnchor.Apply(widget.leftAnchor);
            rightAnchor.Apply(widget.rightAnchor);

            // Without this call the copied anchor values would not take effect on the widget.
            widget.UpdateAnchors();
        }
    }

    public string RealName
    {
        get => realNameLabel.text;
        set => realNameLabel.text = value;
    }

    public string GuildName
    {
        get => guildNameLabel.text;
        set => guildNameLabel.text = value;
    }

    public string GuildIcon
    {
        get => guildIcon.spriteName;
        set 
        {
            if (string.IsNullOrEmpty(value))
            {
                guildIcon.gameObject.SetActive(false);
            }
            else
            {
                guildIcon.spriteName = value;
                guildIcon.gameObject.SetActive(true);
            }
        }
    }

    public GameData.LeaderboardEntry LeaderboardEntry
    {
        get => leaderboardEntry;
        set
        {
            leaderboardEntry = value;

            // Whether the style is enabled depends on CanAttackRealm, which reads the button's
            // activeInHierarchy and the current leaderboardType, so the result depends on SetType
            // having run first.
            attackButton.isEnabled = true;
            attackButton.SetStyle(CanAttackRealm() == false ? BUTTON_DISABLED : BUTTON_ENABLED);
        }
    }

    public void SetType(TabType type)
    {
		// Every tab except Friends hides the player icon and anchors the rank widget's right edge
		// to the faction icon with relative 0 and an absolute offset of -10.
		switch (type)
		{
			case TabType.WeeklyHistory:
			case TabType.Global:
			case TabType.National:
			case TabType.Faction:
			case TabType.Weekly:
				playerIcon.gameObject.SetActive(false);
				rankWidget.rightAnchor.target = factionIcon.transform;
                rankWidget.rightAnchor.Set(0, -10);
				break;
			case TabType.Friends:
				break;
		}

        UpdateAttackButton(type);

		// UpdateAttackButton receives the type as a parameter, but CanAttackRealm reads this
		// field, so it updates the stored type for later attack checks.
		leaderboardType = type;
	}
	
	public static GUILeaderboardCard Create()
	{
		GameObject instance = Singleton<ObjectManager>.Instance.GetObject(CARD_NAME);

		if(instance == null)
		{
			UnityEngine.Debug.LogError("Error creating GUILeaderboardCard: Prefab not found in ObjectManager");
		}
		
		GUILeaderboardCard card = instance.GetComponent<GUILeaderboardCard>();

		if(card == null)
		{
			UnityEngine.Debug.LogError("GUILeaderboardCard script not found on prefab");
		}
		
        // The anchors must be recorded before Reset, because Reset runs SetCurrentRealm, which
        // applies a recorded set through SetAttackButtonActive.
        card._leftButtonAnchors = new ButtonAnchorState(card.contextMenuButton);
        card._rightButtonAnchors = new ButtonAnchorState(card.attackButton);

		card.Reset();
		return card;
	}
	
	public void AttackRealm()
	{
		if(LeaderboardEntry == null)
		{
			UnityEngine.Debug.LogError("LeaderboardEntry is null");
			Singleton<MessageDisplay>.Instance.AddMessage(Localization.Get("leader.attackRealm.unavailable"));
			return;
		}
		
		// The tap reaches this check even when the button looks disabled, so the entry's fail
		// reason is shown as a message.
		if(CanAttackRealm() == false)
		{
			Singleton<MessageDisplay>.Instance.AddMessage(LeaderboardEntry.GetAttackFailReason());
			return;
		}
		
		// The realm id and player name come from the base class fields.
		Matchmaking.AttackRealm(realmId, playerName, attackButton, this, isFromLeaderboard: true, doShieldTest: false, hideTooltip: true);
	}

	private bool CanAttackRealm()
	{
	    // Weekly tabs also need the tournament's targeted-attack permission on top of the general
	    // checks.
	    if (leaderboardType == TabType.Weekly || leaderboardType == TabType.WeeklyHistory)
	    {
	        if (TournamentsManager.Instance.CanUseTargetedAttack() == false)
	            return false;
	    }

	    // A hidden button (hidden for the current realm or by tab settings) makes the realm
	    // unattackable.
	    return attackButton.gameObject.activeInHierarchy
			&& LeaderboardEntry.IsAttackable();
	}

    protected override void SetPlayerOwned(bool owned)
    {
        base.SetPlayerOwned(owned);

        // The player's own row cannot attack.
        attackButton.isEnabled = !owned;
    }

    protected override void SetCurrentRealm(bool currentRealm)
    {
        base.SetCurrentRealm(currentRealm);
        // The current realm's row hides the attack button on top of the base class hiding the
        // context menu.
        UpdateAttackButton(leaderboardType, show: !currentRealm);
    }

    public override void Reset() 
    {
		base.Reset();

	    // base.Reset sets PlayerOwned to false, which re-enables the attack button through
	    // SetPlayerOwned, so this line must come after it. The button then stays disabled until
	    // LeaderboardEntry is set.
	    attackButton.isEnabled = false;
	
	    RealName = null;
	    disabledBackgroundSprite.gameObject.SetActive(false);
	    disabledUserBackgroundSprite.gameObject.SetActive(false);
	}
    
    private void UpdateAttackButton(TabType type, bool show = true)
    {
        // Faction has no case and keeps true, and WeeklyHistory never shows the button. For
        // example, Global with AllowGlobalLeaderboardAttacks off hides the button whatever show
        // says.
        var shouldAttack = true;

        switch (type)
        {
            case TabType.Global:
                shouldAttack = Singleton<Tweakables>.Instance.PVPMatchCosts.AllowGlobalLeaderboardAttacks;
                break;
            case TabType.National:
                shouldAttack = Singleton<Tweakables>.Instance.PVPMatchCosts.AllowNationalLeaderboardAttacks;
                break;
            case TabType.Friends:
                shouldAttack = Singleton<Tweakables>.Instance.PVPMatchCosts.AllowFriendLeaderboardAttacks;
                break;
            case TabType.Weekly:
                shouldAttack = Singleton<Tweakables>.Instance.PVPMatchCosts.AllowWeeklyLeaderboardAttacks;
                break;
            case TabType.WeeklyHistory:
                shouldAttack = false;
                break;
        }

        SetAttackButtonActive(shouldAttack && show);
    }

    /// <summary>
    /// Hides/shows the attack button and swaps the anchors that are applied
    /// to the contextMenu button so that a long names won't overlap the contextMenu.
    /// </summary>
    private void SetAttackButtonActive(bool active)
    {
        // The context-menu button is hidden on the current realm in both branches. Only the anchor
        // set differs, so the context-menu button takes the attack button's slot when that button
        // is hidden.
        if (active)
        {
            attackButton.gameObject.SetActive(true);
            contextMenuButton.gameObject.SetActive(!CurrentRealm);
            _leftButtonAnchors.Apply(contextMenuButton);
        }
        else
        {
            attackButton.gameObject.SetActive(false);
            contextMenuButton.gameObject.SetActive(!CurrentRealm);
            _rightButtonAnchors.Apply(contextMenuButton);
        }
    }

    public void SetDisabled()
    {
        // Both normal backgrounds are hidden. The player's own row gets the disabled user
        // background and other rows get the plain disabled one.
        backgroundSprite.gameObject.SetActive(false);
        userBackgroundSprite.gameObject.SetActive(false);
        if (disabledBackgroundSprite != null)
        {
            disabledBackgroundSprite.gameObject.SetActive(!PlayerOwned);
        }
        if (disabledUserBackgroundSprite != null)
        {
            disabledUserBackgroundSprite.gameObject.SetActive(PlayerOwned);
        }
    }

    public void ShowContextMenu()
    {
        Singleton<ContextMenuDisplay>.Instance.ShowOnLeaderboard(contextMenuButton.gameObject, leaderboardEntry);
    }

    protected override void Awake()
    {
        base.Awake();
        // Each time the table repositions, TextRepositioned re-centres it vertically.
        labelTable.onReposition = TextRepositioned;
    }

    public void RefreshLabelPositions()
    {
        // Hiding empty guild or real-name entries lets the table close the gap. repositionNow
        // makes the table lay out again, which then calls TextRepositioned.
        guildParent.gameObject.SetActive(!string.IsNullOrEmpty(guildNameLabel.text));
        realNameLabel.gameObject.SetActive(!string.IsNullOrEmpty(realNameLabel.text));
        labelTable.repositionNow = true;
    }

    private void TextRepositioned()
    {
        // The label bounds are measured relative to the table. The table is moved up by half their
        // height with its x kept and z set to 0, for example bounds from -30 to 10 give a height
        // of 40 and a y of 20.
        var labelBounds = NGUIMath.CalculateRelativeWidgetBounds(labelTable.transform);

        var minY = labelBounds.min.y;
        var maxY = labelBounds.max.y;
        var height = maxY - minY;

        labelTable.transform.localPosition = new Vector3(
            labelTable.transform.localPosition.x,
            height / 2,
            0);
    }
}
