/*
 * Lets the player move units from their active realm into a chosen guild member's guild hall. Each
 * unit template gets a pair of cards, one in the available grid and one in the donated grid. Each
 * click shifts one unit between the pair, and totalDonationSize tracks the storage this adds, so
 * the cap label and donate button are checked against the member's capacity. When only a member id
 * is set, Show first fetches the guild from the server; either way both grids are then rebuilt.
 * Donating sends all queued units in one request; on success they leave the realm and an animation
 * plays, during which every click handler returns early.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using GameData;
using GarleVel.Realm;

public class DonateUnitsDialog : HUDPrefabItem
{
    RealmViewHUDManager.Panels backButtonTarget;
    /// <summary>
    /// Panel the back button returns to; setting None hides the back button.
    /// </summary>
    public RealmViewHUDManager.Panels BackButtonTarget
    {
        get { return backButtonTarget; }
        set
        {
            backButtonTarget = value;
            backButton.gameObject.SetActive(value != RealmViewHUDManager.Panels.None);
        }
    }

    public ELNERO_UIButton backButton;
    public ELNERO_UIButton donateButton;
    public ELNERO_UILabel unitCapLabel;
    public ELNERO_UILabel targetMemberNameLabel;
    public ELNERO_UIButton nextMemberButton;
    public ELNERO_UIButton prevMemberButton;

    /// <summary>
    /// One plus-button card per template, created on first need and then reused; its count is the
    /// realm's units of that template minus those queued for donation.
    /// </summary>
    Dictionary<GameData.UnitTemplate, GUIUnitCard> availableUnitCards = new Dictionary<UnitTemplate,GUIUnitCard>();
    public UIGrid availableUnitsGrid;
    public UIScrollView availableUnitsScroller;

    /// <summary>
    /// Minus-button twin of each available card. AddDonation looks up both dictionaries by indexer,
    /// so every template that gets an available card also needs an entry here. A donated card is
    /// hidden while its count is zero.
    /// </summary>
    Dictionary<GameData.UnitTemplate, GUIUnitCard> donatedUnitCards = new Dictionary<GameData.UnitTemplate, GUIUnitCard>();
    public UIGrid donatedUnitsGrid;
    public UIScrollView donatedUnitsScroller;

    /// <summary>
    /// Id of the member to donate to; LookupTargetMember resolves it into targetMember from freshly
    /// fetched guild data.
    /// </summary>
    string targetMemberId;
    GameData.GuildMemberData targetMember;
    /// <summary>
    /// Members the next and previous buttons cycle through, in guild order, together with the index
    /// of the current target in that list.
    /// </summary>
    List<string> otherMemberIds = new List<string>();
    int currentMemberIndex;

    /// <summary>
    /// Storage taken by the queued units: the sum of storageCost times count, so three units
    /// costing 2 each give 6.
    /// </summary>
    int totalDonationSize;

    /// <summary>
    /// True from PlayDonateAnimation until AnimationFinished; every click handler returns early
    /// while it is set.
    /// </summary>
    bool animating;

    public override void Show()
    {
        base.Show();

        // A null member means only an id was given, so the guild has to be fetched before anything
        // can be drawn; otherwise the cached guild is enough.
        if (targetMember == null)
        {
            StartCoroutine(LookupTargetMember());
        }
        else
        {
            UpdateOtherMemberIDs(PlayerDataManager.Instance.Guild.members);
            Reset();
        }
    }

    IEnumerator LookupTargetMember()
    {
        // Display the "wait" dialog
        ErrorSystemManager.Instance.ShowInProgressDialog(Localization.Get("guild.wait.title"), Localization.Get("guild.wait.message"), false);

        // Send the request
        using (GuildLookupRequest request = new GuildLookupRequest(PlayerDataManager.Instance.Guild.id))
        {
            request.SendToServer();

            // Polls once per frame until the request finishes.
            while (!request.IsComplete)
            {
                yield return null;
            }

            bool success = request.response != null && request.response.success;

            if (success)
            {
                // Close the alert
                ErrorSystemManager.Instance.HideInProgressDialog();

                // A member id not found in the guild gives null, which closes this panel;
                // UpdateOtherMemberIDs and Reset then return early because the target is still
                // null.
                SetTargetMember(request.response.guildData.GetMember(targetMemberId));
                UpdateOtherMemberIDs(request.response.guildData.members);
                Reset();
            }
            else
            {
                // Show an error dialog
                ErrorSystemManager.Instance.HideInProgressDialog();
                Debug.LogError("Could not get guild: " + request.GetErrorMessage());
                // The coroutine waits for the player to acknowledge the error before it ends.
                Coroutine<bool> userActionResult = MonoBehaviorExt.StartCoroutine<bool>(this, ErrorSystemManager.Instance.ShowAcknowledgementDialog(
                    LanguageManager.TryAndGetLocString("guild.fail.title"),
                    LanguageManager.TryAndGetLocString("guild.fail.message"),
                    LanguageManager.TryAndGetLocString("OK"), true));
                yield return userActionResult.coroutine;
            }
        }
    }

    void UpdateOtherMemberIDs(IList<GameData.GuildMemberData> members)
    {
        // Cleared first so a null member list leaves no stale ids behind.
        otherMemberIds.Clear();

        if (members == null)
        {
            return;
        }

        if (targetMember == null)
        {
            Debug.LogError("No point of reference because current selected player is null");
            return;
        }

        // The target is always kept, even when its guild hall is full, so it can be found again
        // below. The local player is left out, and other members count only when their guild hall
        // data exists and is not full. For members A (the player), B (target), C (full) and D, the
        // list is B, D with index 0.
        for (int i = 0; i < members.Count; i++)
        {
            if (members[i].pId == targetMember.pId)
            {
                otherMemberIds.Add(members[i].pId);
            }
            else if (members[i].pId != PlayerDataManager.Instance.GetAccount().id)
            {
                if (members[i].ghd != null && !members[i].ghd.IsFull())
                {
                    otherMemberIds.Add(members[i].pId);
                }
            }
        }

        // Gives -1 if the target is missing; NextMemberClicked then moves to index 0 and
        // PreviousMemberClicked to the last entry.
        currentMemberIndex = otherMemberIds.IndexOf(targetMember.pId);
    }

    void Reset()
    {
        if (targetMember == null)
        {
            return;
        }

        // Cycling only makes sense when there is a second candidate besides the target.
        nextMemberButton.isEnabled = otherMemberIds.Count > 1;
        prevMemberButton.isEnabled = otherMemberIds.Count > 1;

        backButton.gameObject.SetActive(BackButtonTarget != RealmViewHUDManager.Panels.None);

        PopulateAvailableUnits();
        ResetDonatedUnits(); // This must come after populating the available units !!!!!
        RefreshDonateButton();
        RefreshUnitCapLabel();
    }

    public void NextMemberClicked()
    {
        if (animating)
            return;

        if (otherMemberIds.Count <= 1)
        {
            return;
        }

        int index = currentMemberIndex + 1;

        // Wraps around: with three candidates, next from index 2 goes to 0.
        if (index >= otherMemberIds.Count)
        {
            index = 0;
        }

        SetTargetMember(index);
    }

    public void PreviousMemberClicked()
    {
        if (animating)
            return;

        if (otherMemberIds.Count <= 1)
        {
            return;
        }

        int index = currentMemberIndex - 1;

        // Wraps around: with three candidates, previous from index 0 goes to 2.
        if (index < 0)
        {
            index = otherMemberIds.Count - 1;
        }

        SetTargetMember(index);
    }

    void SetTargetMember(int index)
    {
        // Only the id changes here; the old member data stays shown until LookupTargetMember
        // returns and replaces it.
        targetMemberId = otherMemberIds[index];
        StartCoroutine(LookupTargetMember());
    }

    public void BackButtonClicked()
    {
        if (animating)
            return;

        // Swaps straight to the stored panel with no transition effect.
        Manager.SwapWithNoEffects(RealmViewHUDManager.Panels.DonateUnitsDialog, BackButtonTarget);
    }

    public void CloseButtonClicked()
    {
        if (animating)
            return;

        Manager.Transition(RealmViewHUDManager.Panels.DonateUnitsDialog, RealmViewHUDManager.PanelActions.Hide);
    }

    public void ResetDonatedUnits()
    {
        Realm realm = PlayerDataManager.Instance.GetActiveRealm();

        // Hide the cards for (almost) all units
        List<Tuple<UnitTemplate, int>> unitCounts = realm.UnitManager.GetUnitCounts(null);
        for (int i = 0; i < unitCounts.Count; i++)
        {
            UnitTemplate uTemplate = unitCounts[i].First;
            GUIUnitCard card;
            // Cards are created once per template and reused, wired to RemoveUnitClicked for both
            // click and hold, so each event returns one unit.
            if (donatedUnitCards.TryGetValue(unitCounts[i].First, out card) == false)
            {
                card = GUIUnitCard.Create("UnitCardPrototype");
                card.gameObject.name = string.Format("{0}. {1}", i, "UnitCardPrototype");
                card.gameObject.transform.parent = donatedUnitsGrid.transform;
                card.transform.LocalPRSReset();
                card.SetIcon(uTemplate);
                card.ShowUnitCounter = true;
                card.ShowLevel = true;
                card.IsButton = true;
                card.SetButtonType(GUIUnitCard.ButtonType.Minus);
                card.UserData = uTemplate as System.Object;
                card.Click += RemoveUnitClicked;
                card.Hold += RemoveUnitClicked;
                donatedUnitCards[uTemplate] = card;
            }

            // Every donated card starts hidden at zero with the unit's current technology level,
            // which DoDonateUnits later uses for the units it sends.
            card.UnitCount = 0;
            card.Level = realm.TechnologyManager.GetUnitLevel(uTemplate);
            card.gameObject.SetActive(false);
        }
        donatedUnitsGrid.Reposition();
        donatedUnitsScroller.ResetPosition();

        // With nothing queued, the donate button stays off and the storage total starts over.
        donateButton.isEnabled = false;
        totalDonationSize = 0;
    }

    public void PopulateAvailableUnits()
    {
        Realm realm = PlayerDataManager.Instance.GetActiveRealm();

        // Create cards for all of the player's available units
        List<Tuple<UnitTemplate, int>> unitCounts = realm.UnitManager.GetUnitCounts(realm.UnitManager.GetAllAvailablePlayerUnits());

        // The faction's guild hall template supplies the building name for the "not enough room"
        // text shown on cards whose unit no longer fits.
        BuildingTemplate guildCenterETemplate = ResourceManager.Instance.TemplateDatabase.LookupBuilding(PlayerDataManager.Instance.GetActiveRealm().faction, "guild_hall");
        string lockedString = string.Format(Localization.Get("buildUnitsDialog.notEnoughRoom"), guildCenterETemplate.name);

        for (int i = 0; i < unitCounts.Count; i++)
        {
            UnitTemplate unitTemplate = unitCounts[i].First;
            int unitCount = unitCounts[i].Second;

            // Units tagged hero or ignore can't be donated and get no card.
            if (unitTemplate.HasAnyTag("hero", "ignore"))
                continue;

            GUIUnitCard card;
            if (availableUnitCards.TryGetValue(unitCounts[i].First, out card) == false)
            {
                // Create a new card for this unit
                card = GUIUnitCard.Create("UnitCardPrototype");
                card.gameObject.name = string.Format("{0}. {1}", i, "UnitCardPrototype");
                card.gameObject.transform.parent = availableUnitsGrid.transform;
                card.transform.LocalPRSReset();
                card.SetIcon(unitTemplate);
                card.ShowUnitCounter = true;
                card.ShowLevel = true;
                card.IsButton = true;
                card.SetButtonType(GUIUnitCard.ButtonType.Plus);
                card.UserData = unitTemplate as System.Object;
                card.Click += AddUnitClicked;
                card.Hold += AddUnitClicked;

                // The locked text is set once here; RefreshDonateButton only shows or hides it.
                card.buildingLevelLabel.text = lockedString;

                availableUnitCards.Add(unitTemplate, card);
            }

            // Overwrites the count with the realm total, which drops any units moved to the
            // donated side. The donated counts must therefore return to zero as well, so that each
            // pair still sums to what the realm holds.
            card.UnitCount = unitCount;
            card.Level = realm.TechnologyManager.GetUnitLevel(unitTemplate);
        }

        availableUnitsGrid.Reposition();
        availableUnitsScroller.ResetPosition();

        RefreshDonateButton();
    }

    void AddUnitClicked(object sender, System.EventArgs args)
    {
        if (animating)
            return;

        GUIUnitCard card = sender as GUIUnitCard;

        // Exit if the card is grayed out
        if (card.GetGreyedOut())
        {
            // A greyed-out card either has no units left or its unit doesn't fit in the guild
            // hall, so clicks on it do nothing.
            return;
        }

        if (card != null && card.UserData is UnitTemplate)
        {
            UnitTemplate template = (UnitTemplate)card.UserData;
            AddDonation(template, 1);
        }
    }

    void RemoveUnitClicked(object sender, System.EventArgs args)
    {
        if (animating)
            return;

        GUIUnitCard card = sender as GUIUnitCard;

        // No capacity check is needed to take a unit back, since removing a unit only frees
        // storage.
        if (card != null && card.UserData is UnitTemplate)
        {
            UnitTemplate template = (UnitTemplate)card.UserData;
            AddDonation(template, -1);
        }
    }

    void AddDonation(UnitTemplate template, int amount)
    {
        // amount is +1 from the available side or -1 from the donated side; the same count moves
        // in opposite directions on the two cards.
        GUIUnitCard donatedCard = donatedUnitCards[template];
        GUIUnitCard availableCard = availableUnitCards[template];

        donatedCard.UnitCount += amount;
        availableCard.UnitCount -= amount;

        // A donated card is shown only while it holds units, and it acts as a button only while
        // shown.
        donatedCard.gameObject.SetActive(donatedCard.UnitCount > 0);
        donatedCard.IsButton = donatedCard.isActiveAndEnabled;
        donatedUnitsGrid.Reposition();

        // For storageCost 4, two adds give 8 and one removal brings it back to 4.
        totalDonationSize += template.storageCost * amount;

        RefreshUnitCapLabel();
        RefreshDonateButton();
    }

    public void SetTargetMember(string targetMemberId)
    {
        // Clearing the cached member makes the next Show fetch the guild and resolve this id.
        targetMember = null;
        this.targetMemberId = targetMemberId;
    }

    public void SetTargetMember(GameData.GuildMemberData targetMember)
    {
        this.targetMember = targetMember;

        // With no member found, the panel closes and a not-in-guild dialog appears instead.
        if (targetMember == null)
        {
            Manager.Transition(RealmViewHUDManager.Panels.DonateUnitsDialog, RealmViewHUDManager.PanelActions.Hide);
            Singleton<DialogManager>.Instance.ShowDialog("guild.units.donateUnits", "guild.error.notInGuild", "OK");
            return;
        }

        targetMemberNameLabel.text = targetMember.name;
        RefreshUnitCapLabel();
    }

    void RefreshUnitCapLabel()
    {
        // Shows used plus queued storage over capacity: used 10, queued 6 and capacity 20 read
        // "16/20". Requires targetMember and its guild hall data to be set.
        unitCapLabel.text = string.Format("{0}/{1}", totalDonationSize + targetMember.ghd.GetUsedStorage(), targetMember.ghd.GetUnitCapacity());
    }

    void RefreshDonateButton()
    {
        // Enabled only when the queued units fit and at least one donated card is active, since
        // GetComponentsInChildren without arguments skips inactive objects.
        donateButton.isEnabled = ((totalDonationSize + targetMember.ghd.GetUsedStorage()) <= targetMember.ghd.GetUnitCapacity()) &&
            (donatedUnitsGrid.GetComponentsInChildren<GUIUnitCard>().Length > 0);

        foreach (KeyValuePair<UnitTemplate, GUIUnitCard> cards in availableUnitCards)
        {
            UnitTemplate template = cards.Key;
            GUIUnitCard card = cards.Value;

            // Locked because Guild Hall is out of storage
            if (totalDonationSize + targetMember.ghd.GetUsedStorage() > targetMember.ghd.GetUnitCapacity() - template.storageCost)
            {
                // A card locks when one more of its unit would overflow the hall. With used 10,
                // queued 6 and capacity 20, a unit costing 5 locks (16 > 15), while one costing 4
                // does not (16 > 16 is false).
                card.SetGreyedOut(true);
                card.ShowBuildingLevelLabel = true;
            }
            else
            {
                // Otherwise a card is greyed out only when it is empty, and its locked text is
                // hidden.
                card.SetGreyedOut(card.UnitCount <= 0);
                card.ShowBuildingLevelLabel = false;
            }
        }
    }

    public void DonateClicked()
    {
        if (animating)
            return;

        StartCoroutine(DoDonateUnits());
    }

    IEnumerator DoDonateUnits()
    {
        string guildId = PlayerDataManager.Instance.Guild.id;
        // Turned off first so further clicks can't submit the same batch while the request is
        // pending.
        donateButton.isEnabled = false;
        List<UnitInstance> units = new List<UnitInstance>();

        foreach (KeyValuePair<GameData.UnitTemplate, GUIUnitCard> kv in donatedUnitCards)
        {
            UnitTemplate template = kv.Key;
            GUIUnitCard card = kv.Value;

            // One new instance per queued unit, at the level shown on its card; templates with a
            // zero count add nothing.
            for (int i = 0; i < card.UnitCount; i++)
            {
                UnitInstance u = new UnitInstance(template, card.Level);
                units.Add(u);
            }
        }

        using (GuildUnitContributionRequest request = new GuildUnitContributionRequest(guildId, targetMember.rId, units))
        {
            request.SendToServer();

            while (!request.IsComplete)
            {
                yield return null;
            }

            bool success = request.response != null && request.response.success;

            if (success)
            {
                // The available cards already show the reduced counts, so only the realm and the
                // member's guild hall data need updating before the animation clears the donated
                // side.
                RemoveUnits();
                targetMember.ghd = request.response.guildHall;
                PlayDonateAnimation();

                Dispatcher.FireEvent(this, new GuildUnitsDonatedEventArgs(targetMember, units));
                PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);
            }
            else if (request.response != null && request.response.statusCode == 200 && request.response.errorCode == 1)
            {
                // A 200 response with errorCode 1 leads to the guild-hall-full dialog. The
                // server's guild hall data is taken over, the queued units are dropped and the
                // available cards are rebuilt, without waiting for the acknowledgement.
                targetMember.ghd = request.response.guildHall;
                ResetDonatedUnits();
                RefreshDonateButton();
                RefreshUnitCapLabel();
                PopulateAvailableUnits();

                MonoBehaviorExt.StartCoroutine<bool>(this, ErrorSystemManager.Instance.ShowAcknowledgementDialog(
                    LanguageManager.TryAndGetLocString("guild.guildHall.full.title"),
                    LanguageManager.TryAndGetLocString("guild.guildHall.full.message"),
                    LanguageManager.TryAndGetLocString("OK"), true));
            }
            else
            {
                // Re-enables the button if the queued units still fit, so the player can try
                // again.
                RefreshDonateButton();
                Debug.LogError("Could not donate units: " + request.GetErrorMessage());
                Coroutine<bool> userActionResult = MonoBehaviorExt.StartCoroutine<bool>(this, ErrorSystemManager.Instance.ShowAcknowledgementDialog(
                    LanguageManager.TryAndGetLocString("guild.create.fail.title"),
                    LanguageManager.TryAndGetLocString("guild.update.fail.message"),
                    LanguageManager.TryAndGetLocString("OK"), true));
                yield return userActionResult.coroutine;
            }
        }
    }

    void RemoveUnits()
    {
        Realm realm = PlayerDataManager.Instance.GetActiveRealm();
        IList<UnitInstance> allUnitInstanes = realm.UnitManager.GetAllAvailablePlayerUnits();

        foreach (KeyValuePair<GameData.UnitTemplate, GUIUnitCard> kv in donatedUnitCards)
        {
            UnitTemplate template = kv.Key;
            GUIUnitCard card = kv.Value;

            // Remove units based on count
            for (int i = 0, count = 0; i < allUnitInstanes.Count; i++)
            {
                // Stops once card.UnitCount instances of this template are gone, so the first
                // matching units in the realm's list are the ones removed; count tracks removals
                // for the current template only.
                if (count >= card.UnitCount)
                    break;

                if (allUnitInstanes[i].template == template)
                {
                    realm.UnitManager.RemoveUnit(allUnitInstanes[i]);
                    count += 1;
                }
            }
        }
    }

    void PlayDonateAnimation()
    {
        // Blocks all handlers until AnimationFinished runs.
        animating = true;

        SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp");

        // Only active donated cards, meaning those holding units, get animated.
        GUIUnitCard[] cards = donatedUnitsGrid.GetComponentsInChildren<GUIUnitCard>();

        for (int i = 0; i < cards.Length; i++)
        {
            // All tweens last 0.5 seconds, so the first card's finish callback covers the whole
            // set; EventDelegate.Set replaces earlier callbacks rather than adding to them.
            TweenScale donationAnimationtween = TweenScale.Begin(cards[i].gameObject, 0.5f, Vector3.zero);
            TweenRotation.Begin(cards[i].gameObject, 0.5f, new Quaternion(0, 0, 360, 0));

            //Only need to schedule once
            if (i == 0)
                EventDelegate.Set(donationAnimationtween.onFinished, AnimationFinished);
        }
    }

    private void AnimationFinished()
    {
        // Reset them all
        GUIUnitCard[] cards = donatedUnitsGrid.GetComponentsInChildren<GUIUnitCard>(true);
        // Passing true includes inactive cards, so every card has its tweens reset, not just the
        // ones just animated.
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i].gameObject.SetActive(false);
            TweenScale scaletween = cards[i].gameObject.GetComponent<TweenScale>();
            if (scaletween != null)
            {
                // Disabling and rewinding the tweens lets the cards appear at normal size the next
                // time they are shown.
                scaletween.enabled = false;
                scaletween.ResetToBeginning();
            }
            TweenRotation rotationtween = cards[i].gameObject.GetComponent<TweenRotation>();
            if (rotationtween != null)
            {
                rotationtween.enabled = false;
                rotationtween.ResetToBeginning();
            }
        }

        // Zeroes the queued storage, so the cap label now reflects only the guild hall data
        // returned by the server.
        ResetDonatedUnits();
        RefreshDonateButton();
        RefreshUnitCapLabel();

        animating = false;
    }
}
