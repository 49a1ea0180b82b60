/*
 * Fills one flippable spell card in the realm spells screen. The front shows name, portrait, level
 * and build cost with a buy button; the back shows stats and the upgrade cost, time and button.
 * SetSpellData must be called before the buy, upgrade and update methods, because it caches the
 * template, the parent spells panel and the shared spell upgrade controller they use. It first
 * resets both faces to enabled, then disables parts according to four checks: whether the spell
 * can be made, whether any upgrade is running, whether this spell is the one upgrading, and
 * whether it is at its top level. A disabled face keeps a reason text that OnClick fades in and a
 * flip hides again.
 */
using System.Collections.Generic;
using GameData;
using GarleVel;
using GarleVel.Realm;
using UnityEngine;

public class GUISpellCard : FlippableCard
{
    public UISprite backgroundFront;

    public ELNERO_UILabel spellNameLabelFront;

    public UIImageButton flipImageButtonFront;

    public UISprite infoIconFront;

    public UISprite upgradeIcon;

    public UISprite infoButtonBackgroundFront;

    public ELNERO_UILabel itemDescriptionLabel;

    public UISprite spellPortrait;

    public GameObject upgradeTimeArea;

    public ELNERO_UILabel upgradeTimeStaticLabel;

    public ELNERO_UILabel upgradeTimeLabel;

    public GameObject upgradeTimeRemainingArea;

    public ELNERO_UILabel upgradeRemainingTimeStaticLabel;

    public ELNERO_UILabel upgradeRemainingTimeLabel;

    public ELNERO_UILabel levelLabel;

    public ELNERO_UIButton buyButton;

    public UISprite ironiteSprite;

    public ELNERO_UIResourceLabel buyCostLabel;

    public ELNERO_UILabel disabledReasonLabelFront;

    public UISprite backgroundBack;

    public ELNERO_UILabel spellNameLabelBack;

    public UIImageButton flipImageButtonBack;

    public UISprite infoIconBack;

    public StatsSliderBlock statSliderBlock;

    public StatsDataBlock statDataBlock;

    public ELNERO_UILabel upgradeStaticLabel;

    public ELNERO_UIButton upgradeButton;

    public ELNERO_UIResourceLabel upgradeCostLabel;

    public GUIResourceSprite upgradeResourceSprite;

    public ELNERO_UILabel noButtonReasonLabel;

    public ELNERO_UILabel disabledReasonLabelBack;

    /// <summary>
    /// Set in SetSpellData; while it is null, BuySpell and UpgradeSpell log a warning instead of
    /// acting.
    /// </summary>
    private HUDSpellsPrefabItem parentPanel;

    private SpellUpgradeController upgradeController;

    private SpellTemplate template;

    private GameObject disabledMessageFront;

    private GameObject disabledMessageBack;

    /// <summary>
    /// Set by DisableFront and DisableBack, and also directly in SetSpellData; OnClick reads these
    /// to decide whether to show a reason.
    /// </summary>
    private bool isFrontDisabled;

    private bool isBackDisabled;

    private RealmViewHUDManager _parent;

    private RealmViewHUDManager HUDManager
    {
        get
        {
            if (this._parent == null)
            {
                // Searched for in parent objects on first use and then cached; a failed search
                // leaves null, so the search repeats on the next access.
                this._parent = base.gameObject.GetComponentInParents<RealmViewHUDManager>();
            }
            return this._parent;
        }
    }

    private string Name
    {
        get
        {
            // Reads from the front label only, while the setter writes the same text to both
            // faces.
            return (!this.spellNameLabelFront) ? string.Empty : this.spellNameLabelFront.text;
        }
        set
        {
            if (this.spellNameLabelFront != null)
            {
                this.spellNameLabelFront.text = value;
            }
            if (this.spellNameLabelBack != null)
            {
                this.spellNameLabelBack.text = value;
            }
        }
    }

    private string Description
    {
        get
        {
            return (!this.itemDescriptionLabel) ? string.Empty : this.itemDescriptionLabel.text;
        }
        set
        {
            if (this.itemDescriptionLabel != null)
            {
                this.itemDescriptionLabel.text = value;
            }
        }
    }

    public void SetSpellData(SpellTemplate t, Realm realm)
    {
        TechnologyManager technologyManager = realm.TechnologyManager;
        this.template = t;
        this.parentPanel = (this.HUDManager.GetPanel(RealmViewHUDManager.Panels.Spells) as HUDSpellsPrefabItem);
        this.upgradeController = Singleton<BaseBuildingManager>.Instance.spellUpgrade;
        Flipped += this.OnCardFlip;

        if (this.disabledReasonLabelFront != null)
        {
            // Each reason label sits inside a message object, its parent, which is what gets shown
            // and hidden; both messages start hidden.
            this.disabledMessageFront = this.disabledReasonLabelFront.transform.parent.gameObject;
            NGUITools.SetActive(this.disabledMessageFront, false);
        }
        if (this.disabledReasonLabelBack != null)
        {
            this.disabledMessageBack = this.disabledReasonLabelBack.transform.parent.gameObject;
            NGUITools.SetActive(this.disabledMessageBack, false);
        }
        // The current research level drives the level label, the build cost, and the next level's
        // upgrade time and cost below.
        int researchLevel = realm.TechnologyManager.GetResearchLevel<SpellTemplate>(template);
        this.Name = this.template.name;
        this.Description = this.template.description;
        this.spellPortrait.spriteName = IconMappings.SpellPortrait(this.template);
        // Both faces start enabled and the upgrade widgets visible, so the checks below begin from
        // a known state whatever an earlier call left behind.
        this.DisableFront(false, null);
        this.DisableBack(false, null);
        NGUITools.SetActive(this.upgradeTimeArea, false);
        NGUITools.SetActive(this.upgradeTimeRemainingArea, false);
        NGUITools.SetActive(this.upgradeStaticLabel.gameObject, true);
        NGUITools.SetActive(this.upgradeButton.gameObject, true);

        this.ShowUpgradeIcon(true);
        bool flag = this.upgradeController.CanMakeSpell(this.template);
        if (!flag)
        {
            // The localized requirement text takes the building level needed for this spell as its
            // single format argument.
            string localizedReason = string.Format(LanguageManager.TryAndGetLocString("spellsHUD.requirements"), this.upgradeController.GetBuildingLevelForTemplate(this.template));
            this.DisableFront(true, localizedReason);
        }

        // flag2 means some spell is upgrading, flag3 means it is this spell, and flag4 means this
        // spell cannot go up another level.
        bool flag2 = this.upgradeController.CurrentUpgrade != null;
        bool flag3 = flag2 && this.upgradeController.CurrentUpgrade.id == this.template.id;
        bool flag4 = !technologyManager.CanUpgradeToNextLevel<SpellTemplate>(this.template);
        // While any upgrade runs, the upgrade button is off and the back is marked disabled by the
        // flag alone, without the grey styling DisableBack would apply, so a click on the back
        // still shows why.
        if (flag2)
        {
            this.upgradeButton.isEnabled = false;
            if (this.disabledReasonLabelBack != null)
            {
                this.isBackDisabled = true;
                if (flag3)
                {
                    this.disabledReasonLabelBack.text = LanguageManager.TryAndGetLocString("spellsHUD.currentlyUpgrading");
                }
                else
                {
                    this.disabledReasonLabelBack.text = LanguageManager.TryAndGetLocString("spellsHUD.notAvailable");
                }
            }
            if (flag3)
            {
                NGUITools.SetActive(this.upgradeTimeRemainingArea, true);
                // Remaining time is floored to whole seconds before formatting; for example, 125.7
                // becomes 125.
                this.upgradeRemainingTimeLabel.text = GarleVel.Utils.TimeUtils.TimeDurationToString(Mathf.FloorToInt(this.upgradeController.RemainingUpgradeTime));
            }
            else
            {
                NGUITools.SetActive(this.upgradeTimeArea, true);
            }
        }

        // Upgrade time and cost are read for the next level, researchLevel + 1, so this block is
        // skipped when flag4 says no further level is available.
        if (!flag4)
        {
            SpellLevelAttributes attributesAtLevel = template.GetAttributesAtLevel(researchLevel + 1);
            SetUpgradeTime(attributesAtLevel.upgradeTime);
            if (flag3)
            {
                // When this spell is the one upgrading, the button is turned back on and priced in
                // crystal at the cost of completing the running upgrade, replacing the normal
                // upgrade cost.
                upgradeButton.isEnabled = true;
                ResourceCost upgradeCost = new ResourceCost(ResourceCurrency.CRYSTAL, this.upgradeController.CrystalCostToCompleteUpgrade);
                SetUpgradeCost(upgradeCost);
            }
            else
            {
                SetUpgradeCost(attributesAtLevel.upgradeCosts);
            }
        }
        bool flag5 = this.upgradeController.AreUpgradeRequirementsMet(this.template);
        // Reasons are chosen in this order: top level first, then an upgrade that cannot start,
        // otherwise unmet building requirements.
        if (!flag5 || flag4)
        {
            string localizedReason;
            if (flag4)
            {
                // At the top level, the info icon replaces the upgrade icon, and the upgrade label
                // and button are hidden.
                this.ShowUpgradeIcon(false);
                NGUITools.SetActive(this.upgradeStaticLabel.gameObject, false);
                NGUITools.SetActive(this.upgradeButton.gameObject, false);
                localizedReason = LanguageManager.TryAndGetLocString("spellsHUD.fullyUpgraded");
            }
            else if (!this.upgradeController.CanStartUpgrade())
            {
                localizedReason = LanguageManager.TryAndGetLocString("spellsHUD.buildingUpgrading");
            }
            else
            {
                localizedReason = string.Format(LanguageManager.TryAndGetLocString("spellsHUD.requirements"), this.upgradeController.GetBuildingLevelForTemplate(this.template));
            }
            this.ShowUpgradeWidgets(false);
            this.DisableBack(true, localizedReason);
        }
        else if (!flag2)
        {
            this.ShowUpgradeWidgets(true);
        }
        this.SetLevel(researchLevel);
        // The buy cost is the buffed build cost at the current level, reduced to one entry by
        // CheckCosts.
        this.SetBuildCost(this.template.GetAttributesAtLevel(researchLevel).GetBuffedBuildCosts());
        bool isUpgrading = !flag4;
        this.SetupCardBack(researchLevel, isUpgrading, realm);
    }

    private void SetupCardBack(int currentLevel, bool isUpgrading, Realm realm)
    {
        TechnologyManager technologyManager = realm.TechnologyManager;
        // Builds a spell instance at the current level so it can lay out its stats in the back
        // face's blocks.
        SpellInstance data = new SpellInstance(this.template, currentLevel);
        Spell spell = Spell.CreateSpell(data, realm);
        bool flag = !technologyManager.CanUpgradeToNextLevel<SpellTemplate>(this.template);
        // Compares the current level with the next one, for example level 3 against 4, or with
        // itself at the top level, where isUpgrading is forced to false.
        int upgradeLevel = (flag) ? currentLevel : (currentLevel + 1);
        if (flag)
        {
            isUpgrading = false;
        }
        // When CreateSpell gives null, the stat blocks are left unchanged.
        if (spell != null)
        {
            spell.LayoutHUDData(this.statSliderBlock, this.statDataBlock, isUpgrading, currentLevel, upgradeLevel);
        }
    }

    public void UpdateBuyButton(bool areSlotsAvailable)
    {
        // Buying needs both the spell to be makeable and a free slot, which the caller reports.
        this.buyButton.isEnabled = (this.upgradeController.CanMakeSpell(this.template) && areSlotsAvailable);
    }

    private void ShowUpgradeIcon(bool showUpgrade)
    {
        // Exactly one of the info icon and the upgrade icon is shown.
        NGUITools.SetActive(this.infoIconFront.gameObject, !showUpgrade);
        NGUITools.SetActive(this.upgradeIcon.gameObject, showUpgrade);
    }

    private void OnClick()
    {
        // Only the face being shown is checked, and a reason that is already showing is not faded
        // in again.
        if (this.ShowingFront)
        {
            if (this.isFrontDisabled)
            {
                if (!this.disabledMessageFront.activeInHierarchy)
                {
                    this.FadeInMessage(this.disabledMessageFront);
                }
            }
        }
        else if (this.isBackDisabled && !this.disabledMessageBack.activeInHierarchy)
        {
            this.FadeInMessage(this.disabledMessageBack);
        }
    }

    private void OnCardFlip(object sender, FlippableCard.FlipEventArgs e)
    {
        // Entering one face hides the other face's reason, so a message never carries over after a
        // flip.
        if (this.Flip == FlippableCard.FlipState.EnteringFront)
        {
            NGUITools.SetActive(this.disabledMessageBack, false);
        }
        else if (this.Flip == FlippableCard.FlipState.EnteringBack)
        {
            NGUITools.SetActive(this.disabledMessageFront, false);
        }
    }

    private void FadeInMessage(GameObject message)
    {
        NGUITools.SetActive(message, true);
        // If the message has an alpha tween, it is restarted from its beginning so the fade plays
        // each time.
        TweenAlpha component = message.GetComponent<TweenAlpha>();
        if (component != null)
        {
            component.ResetToBeginning();
            component.PlayForward();
        }
    }

    private void SetLevel(int level)
    {
        if (this.levelLabel != null)
        {
            // The localized pattern takes the level as its format argument.
            this.levelLabel.text = string.Format(Localization.Get("spellsHUD.spellLevelPattern"), level);
        }
    }

    private void SetUpgradeTime(int seconds)
    {
        if (this.upgradeTimeLabel != null)
        {
            this.upgradeTimeLabel.text = GarleVel.Utils.TimeUtils.TimeDurationToString(seconds, " ");
        }
    }

    private void ChangeLabelColour(ELNERO_UILabel label, Color newColour)
    {
        if (label == null)
        {
            return;
        }
        // The widget is activated just long enough to change it and is then returned to its
        // earlier active state; the three helpers below do the same.
        bool activeSelf = label.gameObject.activeSelf;
        NGUITools.SetActive(label.gameObject, true);
        label.color = newColour;
        if (!activeSelf)
        {
            NGUITools.SetActive(label.gameObject, activeSelf);
        }
    }

    private void ChangeSprite(UISprite sprite, string newSprite)
    {
        if (sprite == null)
        {
            return;
        }
        bool activeSelf = sprite.gameObject.activeSelf;
        NGUITools.SetActive(sprite.gameObject, true);
        sprite.spriteName = newSprite;
        if (!activeSelf)
        {
            NGUITools.SetActive(sprite.gameObject, activeSelf);
        }
    }

    private void ChangeSprite(UISprite sprite, Color newColor)
    {
        if(sprite == null)
        {
            return;
        }
        bool activeSelf = sprite.gameObject.activeSelf;
        NGUITools.SetActive(sprite.gameObject, true);
        sprite.color = newColor;
        if(!activeSelf)
        {
            NGUITools.SetActive(sprite.gameObject, activeSelf);
        }
    }

    private void ChangeImageButton(UIImageButton button, string newSprite)
    {
        if (button != null)
        {
            bool activeSelf = button.gameObject.activeSelf;
            NGUITools.SetActive(button.gameObject, true);
            // All four button states get the same sprite, so the button looks the same whether
            // hovered, pressed or disabled.
            button.pressedSprite = (button.hoverSprite = (button.normalSprite = (button.disabledSprite = newSprite)));
            if (!activeSelf)
            {
                NGUITools.SetActive(button.gameObject, activeSelf);
            }
        }
    }

    public void DisableFront(bool shouldDisable, string localizedReason)
    {
        this.isFrontDisabled = shouldDisable;
        if (shouldDisable && this.disabledReasonLabelFront != null)
        {
            this.disabledReasonLabelFront.text = localizedReason;
        }
        // The enabled and disabled looks are fixed colours and sprite names; the disabled
        // backgrounds use the _BW sprite variants.
        Color newColour = (!shouldDisable) ? new Color(1f, 0.84706f, 0f, 1f) : Color.gray;
        Color newColour2 = (!shouldDisable) ? new Color(1f, 0.93333f, 0.85098f, 1f) : Color.white;
        Color newColour3 = (!shouldDisable) ? new Color(0.42353f, 0.23529f, 0.23529f, 1f) : new Color(0.32549f, 0.32549f, 0.32549f, 1f);
        string newSprite = (!shouldDisable) ? "Achievements_ItemBG03" : "Achievements_ItemBG03_BW";
        string newSprite2 = (!shouldDisable) ? "btn_blue_small" : "ui_button_small";
        // The whole card is activated while its widgets change, and is set back to inactive
        // afterwards if it was inactive.
        bool activeSelf = base.gameObject.activeSelf;
        NGUITools.SetActive(base.gameObject, true);
        this.ChangeSprite(this.backgroundFront, newSprite);
        this.ChangeLabelColour(this.spellNameLabelFront, newColour);
        this.ChangeLabelColour(this.upgradeTimeLabel, newColour2);
        this.ChangeSprite(this.infoButtonBackgroundFront, newSprite2);
        this.ChangeImageButton(this.flipImageButtonFront, newSprite2);
        if (this.buyButton != null)
        {
            bool activeSelf2 = this.buyButton.gameObject.activeSelf;
            NGUITools.SetActive(this.buyButton.gameObject, true);
            // The buy button's enabled state follows the front's state, and its active state is
            // restored afterwards.
            this.buyButton.isEnabled = !shouldDisable;
            if (!activeSelf2)
            {
                NGUITools.SetActive(this.buyButton.gameObject, activeSelf2);
            }
        }
        this.ChangeLabelColour(this.buyCostLabel, newColour3);
        if (!activeSelf)
        {
            NGUITools.SetActive(base.gameObject, activeSelf);
        }
    }

    private void DisableBack(bool shouldDisable, string localizedReason)
    {
        this.isBackDisabled = shouldDisable;
        if (shouldDisable && this.disabledReasonLabelBack != null)
        {
            this.disabledReasonLabelBack.text = localizedReason;
        }
        Color newColour = (!shouldDisable) ? new Color(1f, 0.84706f, 0f, 1f) : Color.gray;
        string newSprite = (!shouldDisable) ? "Achievements_ItemBG03" : "Achievements_ItemBG03_BW";
        string newSprite2 = (!shouldDisable) ? "Xp_InfoBG" : "Xp_InfoBG_BW";
        bool activeSelf = base.gameObject.activeSelf;
        NGUITools.SetActive(base.gameObject, true);
        this.ChangeSprite(this.backgroundBack, newSprite);
        this.ChangeLabelColour(this.spellNameLabelBack, newColour);
        this.ChangeImageButton(this.flipImageButtonBack, newSprite2);
        if (this.upgradeButton != null)
        {
            bool activeSelf2 = this.upgradeButton.gameObject.activeSelf;
            NGUITools.SetActive(this.upgradeButton.gameObject, true);
            // DisableBack(false) re-enables the upgrade button, so SetSpellData calls it before
            // the checks that may turn the button off.
            this.upgradeButton.isEnabled = !shouldDisable;
            if (!activeSelf2)
            {
                NGUITools.SetActive(this.upgradeButton.gameObject, activeSelf2);
            }
        }
        if (!activeSelf)
        {
            NGUITools.SetActive(base.gameObject, activeSelf);
        }
    }

    private void ShowUpgradeWidgets(bool show)
    {
        NGUITools.SetActive(this.upgradeTimeArea, show);
        // The time area's visibility and the upgrade button's enabled state change together.
        this.upgradeButton.isEnabled = show;
    }

    private void SetUpgradeCost(ResourceCost upgradeCost)
    {
        this.upgradeCostLabel.Cost = upgradeCost;
        // Setting resource on the GUIResourceSprite makes it swap its icon on its next update.
        this.upgradeResourceSprite.resource = upgradeCost.resource;
    }

    private void SetUpgradeCost(IList<ResourceCost> costs)
    {
        ResourceCost upgradeCost = this.CheckCosts(costs);
        this.SetUpgradeCost(upgradeCost);
    }

    private void SetBuildCost(IList<ResourceCost> costs)
    {
        ResourceCost resourceCost = this.CheckCosts(costs);
        this.buyCostLabel.Cost = resourceCost;
    }

    private ResourceCost CheckCosts(IList<ResourceCost> costs)
    {
        ResourceCost result;
        // A missing or empty list logs an error and yields a cost of 999999999 ironite; with two
        // or more entries, the first is used and a warning is logged.
        if (costs == null || costs.Count == 0)
        {
            Debug.LogError("No cost for spell " + this.template.name + " setting to huge cost!");
            result = new ResourceCost(ResourceCurrency.IRONITE, 999999999);
        }
        else if (costs.Count > 1)
        {
            Debug.LogWarning(this.template.name + " has more than one cost.");
            result = costs[0];
        }
        else
        {
            result = costs[0];
        }
        return result;
    }

    private void SetCostLabel(ELNERO_UILabel label, ResourceCost cost)
    {
        ResourceController resources = Singleton<BaseBuildingManager>.Instance.resources;
        // Shows the amount formatted with a space separator and coloured by whether the base's
        // resources cover it; nothing happens if the label or the cost is null.
        if (label != null && cost != null)
        {
            label.text = GarleVel.Utils.Text.FormatInteger(cost.cost, " ");
            bool flag = resources.HasResourcesAvailable(cost);
            if (flag)
            {
                label.color = Singleton<Tweakables>.Instance.UI.canAffordColour;
            }
            else
            {
                label.color = Singleton<Tweakables>.Instance.UI.cantAffordColour;
            }
        }
    }

    public void BuySpell()
    {
        // Both actions hand the cached template to the spells panel found in SetSpellData.
        if (this.parentPanel != null)
        {
            this.parentPanel.BuySpell(this.template);
        }
        else
        {
            Debug.LogWarning("Can't buy spell. No HUDSpellPrefabItem found");
        }
    }

    public void UpgradeSpell()
    {
        if (this.parentPanel != null)
        {
            this.parentPanel.UpgradeSpell(this.template);
        }
        else
        {
            Debug.LogWarning("Can't upgrade spell. No HUDSpellPrefabItem found");
        }
    }
}
