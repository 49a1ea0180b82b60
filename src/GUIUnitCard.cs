using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIUnitCard : ELNERO_MonoBehaviour
{
    public const string UNIT_CARD_PREFAB = "UnitCardPrototype";
    private const string CAN_AFFORD_STYLE = "color.text.default";
    private const string CANT_AFFORD_STYLE = "color.text.red";
    private const string EXPERIENCE_LABEL_ENABLED = "color.heading.yellow";
    private const string EXPERIENCE_LABEL_DISABLED = "color.text.disabled";

    public UIWidget mainWidget;
    public UISprite unitIcon;
    public UIImageButton infoButton;
    public UISprite selectionHighlight;
    public UISprite backgroundSprite;
    public UISprite backgroundHighlightSprite;
    public ELNERO_UILabel unitCountLabel;
    public GameObject healCostArea;
    public ELNERO_UIResourceLabel healCostLabel;
    public ELNERO_UILabel reputationLabel;
    public ELNERO_UILabel unitNameLabel;
    public ELNERO_UILabel buildingLevelLabel;
    public GameObject experienceArea;
    public ELNERO_UILabel experienceLabel;
    public bool allowHoldAndDrag;
    public bool allowHoldAfterDrag;
    public UISprite[] alwaysColoured;
    [HideInInspector]
    public int reputationGainedStyleIndex;
    [HideInInspector]
    public int reputationLostStyleIndex;

    public enum ButtonType
    {
        None = 0,
        Plus = 1,
        Minus = 2,
    };

    public enum LevelPosition
    {
        Low = 18,
        High = 45,
        // for bigger cards
        Higher = 50,
        Higher2 = 60,
        TinyCardLow = 52,
        MediumCardLow = 40
    };

    public enum UnitCountDisplayStyle
    {
        xX = 0,     // IE: x5
        XofY = 1    // IE: 5/10
    };
    public enum UnitCountPosition
    {
        TopCenter = 0,
        TopRight = 1,
        MiddleCenter = 2,
        BottomCenter = 3,
        TinyCardTopRight = 4
    };

    private Transform mTrans;
    private int naturalWidth;
    private int naturalHeight;
    private Vector2 scale;
    private int depthOffset;
    private UnitCountDisplayStyle unitCountStyle;
    private int unitCount;
    private int maxUnitCount = -1;
    private UIImageButton plusMinusButton;
    private int reputation;
    private string unitName = string.Empty;
    private LevelPosition levelPosition = LevelPosition.Low;
    private UnitCountPosition countPosition = UnitCountPosition.TopRight;
    private ELNERO_UIButton button;
    private UISprite[] childSprites;

    private Vector3 unitCountInitialPos;
    private Color unitCountColour;

    private Dictionary<UnitCountPosition, Vector2> unitCountStylePositions = new Dictionary<UnitCountPosition, Vector2>(4)
    {
        { UnitCountPosition.TopCenter, new Vector2(0, 44) },
        { UnitCountPosition.TopRight, new Vector2(28, 44) },
        { UnitCountPosition.MiddleCenter, new Vector2(0, -11) },
        { UnitCountPosition.BottomCenter, new Vector2(0, -40) },
        { UnitCountPosition.TinyCardTopRight, new Vector2(14, 18) },
    };

    private bool isCurrentlyPressed;
    private float holdDuration;
    private bool holdEventTriggered;
    private Vector3 holdLastPosition;
    private bool hasDragged;

    public event EventHandler<EventArgs> InfoButtonClicked;
    public event EventHandler<EventArgs> Click;
    public event EventHandler<EventArgs> Pressed;
    public event EventHandler<EventArgs> Released;
    public event EventHandler<EventArgs> Hold;
    public event EventHandler<EventArgs> Selected;
    public event EventHandler<EventArgs> Deselected;

    private int xpLevel;

    private Dictionary<GameData.Faction, string> factionBackground = new Dictionary<GameData.Faction, string>(4)
    {
        { GameData.Faction.NONE, "blank_background" },
        { GameData.Faction.DWARVES, "dwarf_background" },
        { GameData.Faction.HUMANS, "human_background" },
        { GameData.Faction.TEGU, "tegu_background" },
    };

    /// <summary>
    /// Gets the plus/minus button.
    /// </summary>
    /// <value>
    /// The plus/minus button.
    /// </value>
    public UIImageButton PlusMinusButton
    {
        get
        {
            return this.plusMinusButton;
        }
    }

    /// <summary>
    /// This GUI Unit Card does not use the UserData property. Any user supplied data can be set here.
    /// </summary>
    public object UserData
    {
        get;
        set;
    }

    protected override void Awake()
    {
        base.Awake();

        this.mTrans = base.transform;
        this.button = this.GetComponent<ELNERO_UIButton>();
        this.plusMinusButton = this.GetComponent<UIImageButton>();
        this.depthOffset = 0;
        // This is captured from the prefab before Reset. Reset calls SetSize with these values,
        // which defines scale 1.
        this.naturalWidth = this.mainWidget.width;
        this.naturalHeight = this.mainWidget.height;
        this.scale = Vector2.one;
        // This is captured before Reset so that UpdateUnitCountPos keeps this z value.
        this.unitCountInitialPos = this.unitCountLabel.transform.localPosition;

        //Remove "Exceptions" to height from "Child Sprite" List
        ELNERO_List<UISprite> spriteList = new ELNERO_List<UISprite>(this.gameObject.GetComponentsInChildren<UISprite>(true));
        for (int i = 0, max = this.alwaysColoured.Length; i < max; i++)
        {
            UISprite sprite = this.alwaysColoured[i];
            spriteList.Remove(sprite);
        }
        //Assigns alloweed components to "Child Sprite" List
        this.childSprites = spriteList.ToArray();

        // A new card goes through the same Reset as a pooled one, so both start in the same state.
        this.Reset();
    }

    /// <summary>
    /// Gets or sets a value indicating whether [show level].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show level]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowLevel
    {
        get
        {
            // These visibility getters report activeInHierarchy, so they return false while the
            // whole card is inactive even if the area itself is switched on.
            return null != this.experienceArea && this.experienceArea.activeInHierarchy;
        }
        set
        {
            if (null != this.experienceArea)
            {
                this.experienceArea.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [show reputation].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show reputation]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowReputation
    {
        get
        {
            return null != this.reputationLabel && this.reputationLabel.gameObject.activeInHierarchy;
        }
        set
        {
            if (null != this.reputationLabel)
            {
                this.reputationLabel.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [show healing cost].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show healing cost]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowHealingCost
    {
        get
        {
            return null != this.healCostArea && this.healCostArea.activeInHierarchy;
        }
        set
        {
            if (null != this.healCostArea)
            {
                this.healCostArea.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [show unit counter].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show unit counter]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowUnitCounter
    {
        get
        {
            return null != this.unitCountLabel && this.unitCountLabel.gameObject.activeInHierarchy;
        }
        set
        {
            if (null != this.unitCountLabel)
            {
                this.unitCountLabel.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [show unit name].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show unit name]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowUnitName
    {
        get
        {
            return null != this.unitNameLabel && this.unitNameLabel.gameObject.activeInHierarchy;
        }
        set
        {
            if (null != this.unitNameLabel)
            {
                this.unitNameLabel.gameObject.SetActive(value);
            }
        }
    }

    public bool ShowBuildingLevelLabel
    {
        get
        {
            return null != this.buildingLevelLabel && this.buildingLevelLabel.gameObject.activeInHierarchy;
        }
        set
        {
            // This is a no-op unless both unitNameLabel and buildingLevelLabel are assigned.
            if (null != this.unitNameLabel && null != this.buildingLevelLabel)
            {
                this.buildingLevelLabel.gameObject.SetActive(value);
                this.UpdateExperienceLabelStyle();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [show information icon].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show information icon]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowInfoIcon
    {
        get
        {
            return null != this.infoButton && this.infoButton.gameObject.activeInHierarchy;
        }
        set
        {
            if (null != this.infoButton)
            {
                NGUITools.SetActive(this.infoButton.gameObject, value);
                if (value)
                {
                    // Toggling the info button overwrites any earlier UnitCountPos. Set a custom
                    // position after ShowInfoIcon.
                    this.UnitCountPos = UnitCountPosition.TopCenter;
                }
                else
                {
                    this.UnitCountPos = UnitCountPosition.TopRight;
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the level.
    /// </summary>
    /// <value>
    /// The level.
    /// </value>
    public int Level
    {
        get
        {
            return this.xpLevel;
        }
        set
        {
            this.xpLevel = value;
            if (null != this.experienceLabel)
            {
                // "common.level" is used as a format string with the level as {0}.
                this.experienceLabel.text = string.Format(LanguageManager.TryAndGetLocString("common.level", null), this.xpLevel);
                UpdateExperienceLabelStyle();
            }
        }
    }

    /// <summary>
    /// Updates the experience label style for use with 'DisabledLabel' prefab.
    /// </summary>
    private void UpdateExperienceLabelStyle()
    {
        if (experienceLabel == null)
        {
            return;
        }

        if (GetGreyedOut())
        {
            experienceLabel.SetStyleColor(EXPERIENCE_LABEL_DISABLED);
        }
        else
        {
            experienceLabel.SetStyleColor(EXPERIENCE_LABEL_ENABLED);
        }
    }

    /// <summary>
    /// Gets or sets the level height.
    /// </summary>
    /// <value>
    /// The level height.
    /// </value>
    public LevelPosition LevelHeight
    {
        get
        {
            return this.levelPosition;
        }
        set
        {
            this.levelPosition = value;
            Vector3 vector = this.experienceArea.transform.localPosition;
            // The enum value is the y of the experience area in local units; for example, High
            // puts it at 45. It is not multiplied by the card scale.
            vector.y = (int)this.levelPosition;
            this.experienceArea.transform.localPosition = vector;
        }
    }

    /// <summary>
    /// Gets or sets the scale of the level.
    /// </summary>
    /// <value>
    /// The scale of the level.
    /// </value>
    public Vector3 LevelScale
    {
        get
        {
            return this.experienceArea.transform.localScale;
        }
        set
        {
            this.experienceArea.transform.localScale = value;
        }
    }

    /// <summary>
    /// Gets or sets the unit count style.
    /// </summary>
    /// <value>
    /// The unit count style.
    /// </value>
    public UnitCountDisplayStyle UnitCountStyle
    {
        get
        {
            return this.unitCountStyle;
        }
        set
        {
            this.unitCountStyle = value;
            this.SetUnitCountText();
        }
    }

    /// <summary>
    /// Gets or sets the unit count.
    /// </summary>
    /// <value>
    /// The unit count.
    /// </value>
    public int UnitCount
    {
        get
        {
            return this.unitCount;
        }
        set
        {
            this.unitCount = value;
            this.SetUnitCountText();
        }
    }

    /// <summary>
    /// Gets or sets the unit count maximum.
    /// </summary>
    /// <value>
    /// The unit count maximum.
    /// </value>
    public int UnitCountMax
    {
        get
        {
            return this.maxUnitCount;
        }
        set
        {
            this.maxUnitCount = value;
            this.SetUnitCountText();
        }
    }

    /// <summary>
    /// Gets or sets the unit count position.
    /// </summary>
    /// <value>
    /// The unit count position.
    /// </value>
    public UnitCountPosition UnitCountPos
    {
        get
        {
            return this.countPosition;
        }
        set
        {
            this.countPosition = value;
            this.UpdateUnitCountPos();
        }
    }

    /// <summary>
    /// Gets or sets the color of the unit count.
    /// </summary>
    /// <value>
    /// The color of the unit count.
    /// </value>
    public Color UnitCountColour
    {
        get
        {
            return this.unitCountLabel.color;
        }
        set
        {
            this.unitCountLabel.color = value;
        }
    }

    /// <summary>
    /// Gets or sets the unit count scale.
    /// </summary>
    /// <value>
    /// The unit count scale.
    /// </value>
    public Vector3 UnitCountScale
    {
        get
        {
            return this.unitCountLabel.transform.localScale;
        }
        set
        {
            this.unitCountLabel.transform.localScale = value;
        }
    }

    /// <summary>
    /// Gets the heal cost amount.
    /// </summary>
    /// <value>
    /// The heal cost amount.
    /// </value>
    public int HealCostAmount
    {
        get
        {
            // Unlike HealCost, this and CanAfford require healCostLabel to be assigned.
            return this.healCostLabel.Amount;
        }
    }

    /// <summary>
    /// Gets or sets the heal cost.
    /// </summary>
    /// <value>
    /// The heal cost.
    /// </value>
    public GameData.ResourceCost HealCost
    {
        get
        {
            if (null != this.healCostLabel)
            {
                return this.healCostLabel.Cost;
            }
            return null;
        }
        set
        {
            if (null != this.healCostLabel)
            {
                this.healCostLabel.Cost = value;
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance can afford.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can afford; otherwise, <c>false</c>.
    /// </value>
    public bool CanAfford
    {
        get
        {
            return this.healCostLabel.CanAfford;
        }
    }

    /// <summary>
    /// Gets or sets the reputation.
    /// </summary>
    /// <value>
    /// The reputation.
    /// </value>
    public int Reputation
    {
        get
        {
            return this.reputation;
        }
        set
        {
            this.reputation = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the unit.
    /// </summary>
    /// <value>
    /// The name of the unit.
    /// </value>
    /// <remarks>
    /// If null value is set to string.Empty
    /// </remarks>
    public string UnitName
    {
        get
        {
            return this.unitName;
        }
        set
        {
            // null is stored as string.Empty, so the getter never returns null.
            this.unitName = value ?? string.Empty;
            if (null != this.unitNameLabel)
            {
                this.unitNameLabel.text = this.unitName;
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is selected.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
    /// </value>
    /// <remarks>
    /// Selectin state only applies if there is a sprite assigned to the selection highlight.
    /// </remarks>
    public bool IsSelected
    {
        get
        {
            return this.selectionHighlight != null && this.selectionHighlight.gameObject.activeSelf;
        }
        set
        {
            // Events fire only on a real change. Without a selectionHighlight the card can never
            // be selected and nothing fires.
            if (IsSelected != value && null != this.selectionHighlight)
            {
                this.selectionHighlight.gameObject.SetActive(value);
                if (value)
                {
                    if (null != this.Selected)
                    {
                        this.Selected(this, EventArgs.Empty);
                    }
                }
                else if (null != this.Deselected)
                {
                    this.Deselected(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is a button.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is a button; otherwise, <c>false</c>.
    /// </value>
    public bool IsButton
    {
        get
        {
            return null != this.button && this.button.isEnabled;
        }
        set
        {
            if (null != this.button)
            {
                this.button.isEnabled = value;
                // Disabling the button mid-press drops the hold state. Update stops repeating, and
                // the next click is not swallowed by a leftover holdEventTriggered.
                if (false == value
                    && this.isCurrentlyPressed)
                {
                    this.isCurrentlyPressed = false;
                    this.holdDuration = 0f;
                    this.holdEventTriggered = false;
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [does plays sounds].
    /// </summary>
    /// <value>
    /// <c>true</c> if [does plays sounds]; otherwise, <c>false</c>.
    /// </value>
    /// <remarks>
    /// Intended to be used in conjuction with IsButton. If the UnitCard is any button type, setting this value
    /// to false will suppress the default button sounds.
    /// </remarks>
    public bool DoesPlaySounds
    {
        get
        {
            return this.button.playSounds;
        }
        set
        {
            this.button.playSounds = value;
        }
    }

    public void SetBackground(GameData.UnitTemplate template)
    {
        this.SetBackground(template.faction);
    }

    public void SetBackground(GameData.Faction faction)
    {
        if (null != this.backgroundSprite)
        {
            string spriteName = factionBackground[GameData.Faction.NONE];
            factionBackground.TryGetValue(faction, out spriteName);
            this.backgroundSprite.spriteName = GameData.IconMappings.GetIcon(spriteName);
        }
    }

    public void SetIcon(UIAtlas atlas, string spriteName)
    {
        if (null != this.unitIcon)
        {
            this.unitIcon.atlas = atlas;
            this.unitIcon.spriteName = spriteName;
        }
    }

    public void SetIcon(UISprite sprite)
    {
        if (null != this.unitIcon)
        {
            this.unitIcon.atlas = sprite.atlas;
            this.unitIcon.spriteName = sprite.spriteName;
        }
    }

    public void SetIcon(string spriteName)
    {
        if (null != this.unitIcon)
        {
            this.unitIcon.spriteName = spriteName;
        }
    }

    public void SetIcon(GameData.UnitTemplate template, bool setBackground)
    {
        if (null != this.unitIcon)
        {
            string iconName = GameData.IconMappings.UnitIcon(template);
            this.SetIcon(iconName);
            if (setBackground)
            {
                this.SetBackground(template.faction);
            }
        }
    }

    public void SetIcon(GameData.UnitTemplate template)
    {
        this.SetIcon(template, false);
    }

    public void SetIconToDefault()
    {
        if (null != this.unitIcon)
        {
            this.SetIcon(GameData.IconMappings.DefaultIconSpriteName);
        }
    }
    /// <summary>
    /// Sets the type of the button.
    /// </summary>
    /// <param name="type">The type.</param>
    public void SetButtonType(ButtonType type)
    {
        if (null != this.plusMinusButton && null != this.plusMinusButton.target)
        {
            bool shouldShow = type != ButtonType.None;
            if (shouldShow)
            {
                // Normal, hover and disabled share the unpressed sprite; only pressed differs.
                this.plusMinusButton.normalSprite =
                    this.plusMinusButton.hoverSprite =
                    this.plusMinusButton.disabledSprite = GetIconName(type, false);
                this.plusMinusButton.pressedSprite = GetIconName(type, true);
                this.plusMinusButton.target.spriteName = this.plusMinusButton.normalSprite;
            }
            // With None the target is hidden but keeps its last sprite names.
            this.plusMinusButton.target.gameObject.SetActive(shouldShow);
        }
    }

    /// <summary>
    /// Sets the size.
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    /// <remarks>
    /// Rules for sizing. The controls on the card are laid out for a natural size of 177 x 256.
    /// Controls like labels and buttons are anchored to their parents in NGUI and will scale accordingly.
    /// Other controls need to be specifically scaled:
    /// * Background sprites which should scale correctly;
    /// * Spaning label W, H, X-Offset and Y-Offset (see the span label call);
    /// * Unit Count label XY Position;
    /// * Unit Level label Scale and Y-Offset;
    /// * Temple type icons (IE: Human/Dwarf/Tegu);
    /// * Skull and Crossbones required building level icon;
    /// 
    /// Naturally, the card will size correctly for anything smaller the the annointed size.
    /// Assets for the card sizes are bundled up in one large texture atlas. Using a size larger then the
    /// card size marked as natural will not look correct.
    /// </remarks>
    public void SetSize(int width, int height)
    {
        if (null != this.mainWidget)
        {
            this.mainWidget.width = width;
            this.mainWidget.height = height;
            // Only SetSize updates scale. Setting Width or Height directly leaves the count label
            // at its old position.
            this.scale.x = (float)width / (float)this.naturalWidth;
            this.scale.y = (float)height / (float)this.naturalHeight;
            this.UpdateUnitCountPos();
        }
    }

    /// <summary>
    /// Gets the size.
    /// </summary>
    /// <returns>Rect</returns>
    /// <remarks>
    /// x will always be zero.
    /// y will always be zero.
    /// w will be equal to the current calculated width of the card.
    /// h will be equal to the current calculated height of the card.
    /// </remarks>
    public Rect GetSize()
    {
        if (null != this.mainWidget)
        {
            return new Rect(0f, 0f, (float)this.mainWidget.width, (float)this.mainWidget.height);
        }
        return new Rect(0f, 0f, 0f, 0f);
    }

    /// <summary>
    /// Gets or sets the width.
    /// </summary>
    /// <value>
    /// The width.
    /// </value>
    /// <remarks>
    /// If this value is set to anything other then the Natural Size (177) the contents of the card 
    /// will not scale correctly.
    /// </remarks>
    public int Width
    {
        get
        {
            if (null != this.mainWidget)
            {
                return this.mainWidget.width;
            }
            return 0;
        }
        set
        {
            if (null != this.mainWidget)
            {
                this.mainWidget.width = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the height.
    /// </summary>
    /// <value>
    /// The height.
    /// </value>
    /// <remarks>
    /// If this value is set to anything other then the Natural Size (256) the contents of the card 
    /// will not scale correctly.
    /// </remarks>
    public int Height
    {
        get
        {
            if (null != this.mainWidget)
            {
                return this.mainWidget.height;
            }
            return 0;
        }
        set
        {
            if (null != this.mainWidget)
            {
                this.mainWidget.height = value;
            }
        }
    }


    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="unit">The unit.</param>
    public void SetData(GameData.UnitInstance unit)
    {
        this.Reputation = 0;
        this.Level = 0;
        this.UnitCount = 1;
    }

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="units">The units.</param>
    public void SetData(IEnumerable<GameData.UnitInstance> units)
    {
        int count = 0;
        float reputation = 0;
        float xpLevel = 0;
        int healCost = 0;
        // The sequence is enumerated once.
        foreach (GameData.UnitInstance inst in units)
        {
            healCost += inst.CalculateHealCost();
            ++count;
            xpLevel += inst.level;
        }
        this.UnitCount = count;
        this.UnitCountMax = count;
        this.HealCost = new GameData.ResourceCost(GameData.ResourceCurrency.IRONITE, healCost);
        // An empty collection shows a count of zero and a zero IRONITE heal cost, but leaves Level
        // and Reputation as they were.
        if (count > 0)
        {
            this.Reputation = Mathf.RoundToInt(reputation / count);
            // Level is the rounded mean of the unit levels. Mathf.RoundToInt sends halves to the
            // even integer, so levels 2 and 3 (mean 2.5) show as 2, and levels 3 and 4 (mean 3.5)
            // show as 4.
            this.Level = Mathf.RoundToInt(xpLevel / count);
        }
    }

    public void SetGreyedOut(bool isGreyedOut)
    {
        // All child sprites are assumed to share one grey state, which is read from the first. The
        // call does nothing when the requested state already matches.
        if (null != this.childSprites && isGreyedOut != this.GetGreyedOut())
        {
            for (int i = 0; i < this.childSprites.Length; i++)
            {
                UISprite sprite = this.childSprites[i];
                sprite.SetGreyedOut(isGreyedOut);
                // After the first sprite changes, GetGreyedOut already reports the new state, so
                // the experience label colour follows it.
                this.UpdateExperienceLabelStyle();
            }
        }
    }

    public bool GetGreyedOut()
    {
        // With no child sprites the card always reports not greyed out.
        return childSprites != null
            && childSprites.Length > 0
            && childSprites[0].IsGreyedOut();
    }

    public void NeedsBuildingUpgrade(bool show, string buildingName, int requiredLevel = 0)
    {
        if (show)
        {
            this.ShowBuildingLevelLabel = true;
            // {0} is the required level and {1} the building name. The text is written even when
            // the show flag could not be applied, so buildingLevelLabel must be assigned.
            this.buildingLevelLabel.text = string.Format(Localization.Get("buildUnitsDialog.unitButton.upgradeBarracks"), requiredLevel, buildingName);
        }
        else
        {
            this.ShowBuildingLevelLabel = false;
        }
    }

    public void NeedsTrainingHallUpgrade(bool show, int requiredHallLevel = 0)
    {
        if (show)
        {
            this.ShowBuildingLevelLabel = true;
            // {0} is the required hall level. As above, buildingLevelLabel must be assigned.
            this.buildingLevelLabel.text = string.Format(Localization.Get("upgradeUnitsHUD.unitButton.upgradeTrainingHall"), requiredHallLevel);
        }
        else
        {
            this.ShowBuildingLevelLabel = false;
        }
    }

    /// <summary>
    /// Increments the depth.
    /// </summary>
    /// <param name="d"></param>
    /// <remarks>
    /// This method simply wraps NGUI's IncrementDepth function. The wrapper is helpful so that the base NGUI
    /// class is not used directly within any of our classes. The NGUI class also wraps UIPanel.InAllChildren which has
    /// known issues and is unreliable.
    /// </remarks>
    public void IncrementDepth(int d)
    {
        // Keeps the net offset so that Reset can undo it.
        this.depthOffset += d;
        this.gameObject.IncrementDepth(d);
    }

    /// <summary>
    /// This also clears all event handlers, so listeners from a previous use are not kept.
    /// </summary>
    private void OnReturnedToObjectPool()
    {
        this.Reset();
    }

    /// <summary>
    /// Resets this instance.
    /// </summary>
    public void Reset()
    {
        // Undoes every IncrementDepth since the last reset, returning the widgets to their prefab
        // depths and depthOffset to zero.
        this.IncrementDepth(-this.depthOffset);

        // Set Defaults
        ShowLevel = false;
        ShowReputation = false;
        ShowHealingCost = false;
        ShowUnitCounter = false;
        ShowUnitName = false;
        ShowBuildingLevelLabel = false;

        // Clear any selection state
        this.IsSelected = false;

        // Set to non-button type
        this.IsButton = false;
        this.SetButtonType(ButtonType.None);
        // ShowInfoIcon also moves the count label, so it runs before UnitCountPos is reset.
        this.ShowInfoIcon = false;

        // Reset Configurable Settings. Items that are set in the Inspector like
        // sprite and label settings should not be reset.

        this.UnitCount = 0;
        this.UnitCountMax = 0;
        // Like Awake, these require unitCountLabel to be assigned.
        this.UnitCountColour = Color.white;
        this.UnitCountPos = UnitCountPosition.TopRight;
        this.UnitCountStyle = UnitCountDisplayStyle.xX;
        this.UnitCountScale = Vector3.one;
        // scale is still from the previous size here. SetSize below repositions the label again.
        this.UpdateUnitCountPos();

        this.Reputation = 0;
        this.Level = 0;
        // LevelHeight and LevelScale touch experienceArea without a null check, so every prefab
        // using this card needs it assigned.
        this.LevelHeight = LevelPosition.Low;
        this.LevelScale = Vector3.one;

        this.UserData = null;

        this.SetGreyedOut(false);
        this.SetBackground(GameData.Faction.NONE);
        this.SetIcon(GameData.IconMappings.DefaultIconSpriteName);

        // Set back to the natural size
        this.SetSize(this.naturalWidth, this.naturalHeight);
        this.isCurrentlyPressed = false;
        this.holdDuration = 0f;
        this.holdEventTriggered = false;
        // DoesPlaySounds has no null check, so a ELNERO_UIButton must sit on the same object as
        // the card.
        this.DoesPlaySounds = true;

        // Handlers are cleared last. A card reset while selected still raises Deselected to its
        // previous listeners.
        this.InfoButtonClicked = null;
        this.Click = null;
        this.Pressed = null;
        this.Released = null;
        this.Hold = null;
        this.Selected = null;
        this.Deselected = null;
    }

    private void Update()
    {
        // No hold timing happens unless a Hold handler is attached and the card is a button.
        if (this.IsButton && null != this.Hold && this.isCurrentlyPressed)
        {
            if (!this.allowHoldAndDrag)
            {
                // Without allowHoldAndDrag, any movement of the card in world space, for example
                // inside a scrolling list, restarts the hold timer and skips this frame. The hold
                // only counts while the card stays still.
                Vector3 position = this.mTrans.position;
                if (Vector3.SqrMagnitude(position - this.holdLastPosition) > 1e-06f)
                {
                    this.holdDuration = 0f;
                    this.holdLastPosition = position;
                    return;
                }

                this.holdLastPosition = position;
            }
            // Hold fires once for each repeat step that Tweakables.GetButtonHoldRepeatCount
            // crosses this frame. If the count goes from 2 to 4 during one long frame, Hold is
            // raised twice while the press sound plays only once.
            int startCount = Tweakables.GetButtonHoldRepeatCount(holdDuration);
            this.holdDuration += Time.deltaTime;
            int endCount = Tweakables.GetButtonHoldRepeatCount(holdDuration);

            // No need to spam hold events or sounds.
            if (endCount > startCount)
            {
                // This is set even when the events below are suppressed after a drag, so OnClick
                // still swallows the click for this press.
                this.holdEventTriggered = true;
                if (!this.hasDragged
                    || this.hasDragged && this.allowHoldAndDrag)
                {
                    if (null != this.button)
                    {
                        this.button.PlayMouseDownSound();
                    }
                    for (int i = startCount; i < endCount; i++)
                    {
                        this.Hold(this, EventArgs.Empty);
                    }
                }
            }
        }
    }

    public void OnInfoButtonClick()
    {
        if (null != this.InfoButtonClicked)
        {
            this.InfoButtonClicked(this, EventArgs.Empty);
        }
    }

    private string UnitCountFormat(int current, int total)
    {
        string res;
        switch (this.unitCountStyle)
        {
            // Unknown styles format as xX. The total is used only by XofY.
            default:
            case UnitCountDisplayStyle.xX:
                {
                    res = string.Format("x{0}", current);
                    break;
                }
            case UnitCountDisplayStyle.XofY:
                {
                    res = string.Format("{0}/{1}", current, total);
                    break;
                }
        }
        return res;
    }

    private void UpdateUnitCountPos()
    {
        // Positions in unitCountStylePositions are for the natural size and are multiplied by the
        // current scale. At half the natural width and height, TopRight (28, 44) becomes (14, 22).
        // The label keeps the z it had in the prefab.
        Vector2 pos = this.unitCountStylePositions[this.countPosition];
        Vector3 posV3 = this.unitCountInitialPos;
        posV3.x = pos.x * this.scale.x;
        posV3.y = pos.y * this.scale.y;
        this.unitCountLabel.transform.localPosition = posV3;
    }

    private void SetUnitCountText()
    {
        if (null != this.unitCountLabel)
        {
            this.unitCountLabel.text = UnitCountFormat(this.unitCount, this.maxUnitCount);
        }
    }

    /// <summary>
    /// This could be considered and ugly hack, but it works and its the only way to get a proper hold event.
    /// </summary>
    /// <param name="isPressed"></param>
    private void OnPress(bool isPressed)
    {
        if (this.IsButton)
        {
            // Press state is only tracked while the card is a button, so a plain card never starts
            // a hold.
            this.isCurrentlyPressed = isPressed;
            if (isPressed && null != this.Pressed)
            {
                this.Pressed(this, EventArgs.Empty);
            }
            else if (!isPressed)
            {
                if (null != this.Released)
                {
                    this.Released(this, EventArgs.Empty);
                }
                // Drag state lasts for one press only.
                this.hasDragged = false;
            }
        }
    }

    private void OnClick()
    {
        if (this.IsButton)
        {
            // A press that produced a hold repeat does not also raise Click.
            if (null != this.Click && !holdEventTriggered)
            {
                this.Click(this, EventArgs.Empty);
            }
            // Hold state is cleared only once the press has ended, so the next press starts timing
            // from zero.
            if (!isCurrentlyPressed)
            {
                holdDuration = 0f;
                holdEventTriggered = false;
            }
        }
    }

    private void OnDrag(Vector2 delta)
    {
        // Only drags during a press count. Update uses hasDragged to decide whether hold repeats
        // still fire.
        if (this.isCurrentlyPressed)
        {
            this.hasDragged = true;
        }
    }

    /// <summary>
    /// Creates the specified prefab name.
    /// </summary>
    /// <param name="prefabName">Name of the prefab.</param>
    /// <returns></returns>
    public static GUIUnitCard Create(string prefabName = UNIT_CARD_PREFAB)
    {
        // Returns null when the pool has no object for the name. It also returns null when the
        // object has no GUIUnitCard, in which case the object goes back to the pool.
        GameObject go = Singleton<ObjectManager>.Instance.GetObject(prefabName);
        GUIUnitCard card = null;
        if (null != go)
        {
            card = go.GetComponent<GUIUnitCard>();
            if (null == card)
            {
                Singleton<ObjectManager>.Instance.ReturnObject(go);
            }
        }
        return card;
    }

    /// <summary>
    /// Creates the specified parent.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="prefabName">Name of the prefab.</param>
    /// <returns></returns>
    public static GUIUnitCard Create(Transform parent, string prefabName = UNIT_CARD_PREFAB)
    {
        GUIUnitCard card = GUIUnitCard.Create(prefabName);
        if (null != card)
        {
            // parent must not be null. The card takes the parent's layer, and NGUI is told its
            // parent changed so the widgets pick up the new panel.
            card.transform.parent = parent;
            card.transform.LocalPRSReset();
            NGUITools.SetLayer(card.gameObject, parent.gameObject.layer);
            NGUITools.MarkParentAsChanged(card.gameObject);
        }
        return card;
    }

    /// <summary>
    /// Releases the specified card.
    /// </summary>
    /// <param name="card">The card.</param>
    public static void Release(GUIUnitCard card)
    {
        // The GameObject is destroyed, not given back to ObjectManager.
        Destroy(card.gameObject);
    }

    private static string GetIconName(ButtonType type, bool isPressed)
    {
        // Plus gives "Small_Plus" and "Small_PlusPressed".
        return String.Format("Small_{0}{1}", type.ToString(), isPressed ? "Pressed" : String.Empty);
    }

    /// <summary>
    /// Gets the background for faction.
    /// </summary>
    /// <param name="faction">The faction.</param>
    /// <returns></returns>
    public static string GetBackgroundForFaction(GameData.Faction faction)
    {
        switch (faction)
        {
            // NONE and any unlisted faction get the dwarf background.
            default:
            case GameData.Faction.DWARVES:
                {
                    return "portrait_bg_dwarf";
                }
            case GameData.Faction.HUMANS:
                {
                    return "portrait_bg_human";
                }
            case GameData.Faction.TEGU:
                {
                    return "portrait_bg_tegu";
                }
        }
    }
}
