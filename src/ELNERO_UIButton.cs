using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("GarleVel/UI/Button")]
public class ELNERO_UIButton : UIButton, IClosable
{
    public bool useCustomSounds = false;                                           // Flag to use mouse sounds override.
    public bool allowHoldMultipleClick = false;                                    // Flag to allow button to generate multiple onClicks if held down.

    [SerializeField]
    private bool setupStandardBtnDone = false;
    private ELNERO_UILabel buttonLabel = null;                                        // the label of this button - if it has all the standard button label properties
    private ELNERO_UILabel buttonLabelShadow = null;                                  // the labels shadow

    private IEnumerator holdTracker = null;                                        // holds enumerator for hold tracker while button is held down.                                   
    private bool isGreyedOut;                                                      // whether this button is greyed out.
    private bool allowDisabledClick;                                               // Flag to allow 'disabled' (greyed out) to be clicked.
    private string originalSpriteName = null;
    private const string RED_BUTTON_STYLE = "button.red";
    private const string RED_BUTTON_SPRITE = "ui2_button_rock_red";
    private const string DEFAULT_ORGINAL_BUTTON_SPRITE = "ui2_button_rock";
    private UIImageButton imageButtonRef = null;
    [SerializeField]
    public int selectedStyleIndex = -1;
    private int standardColorIndex = -1;
    private int disabledColorIndex = -1;
    private int textStyleIndex = -1;
    private int textShadowStyleIndex = -1;

    public bool scaleOnPress = true;
    public bool playSounds = true;
    public string mouseDownSound = string.Empty;
    public string mouseUpSound = string.Empty;
    public string mouseClickSound = string.Empty;
    private EventHandler<EventArgs> disabledClick;
    public event EventHandler<EventArgs> DisabledClick
    {
        add { disabledClick += value; }
        remove { disabledClick -= value; }
    }

    // Use this for initialization
    public void Start()
    {
        imageButtonRef = GetComponent<UIImageButton>();
        UISprite uiSprite = tweenTarget.GetComponent<UISprite>();
        if(uiSprite != null) {
            // A sprite already showing the red variant is remembered as the default sprite, so
            // switching to a non-red style later restores the plain sprite rather than keeping
            // red.
            if (uiSprite.spriteName.Equals(RED_BUTTON_SPRITE)) {
                originalSpriteName = DEFAULT_ORGINAL_BUTTON_SPRITE;
            } else {
                originalSpriteName = uiSprite.spriteName;
            }
        }
        // Order matters: cached indices are cleared first so UpdateLabelStyles re-runs the label
        // lookup against the style that UpdateButtonStyle has just applied.
        ResetLabelStyles();
        UpdateButtonStyle();
        UpdateLabelStyles();
    }

    /// <summary>
    /// Negative means not held; OnPress sets it to zero to start counting and sets it back to
    /// negative on release, which ends the repeat loop.
    /// </summary>
    private float holdDuration = float.MinValue;
    /// <summary>
    /// Resolves the button's style names into 1-based label text and colour indices once, caching
    /// them until ResetLabelStyles clears the done flag.
    /// </summary>
    private void SetupStandardButtonLabelStuff()
    {
        if (setupStandardBtnDone)
        {
            // the setup for the standard stuff has been done
            return;
        }
       
        // get the button label
        if (tweenTarget != null)
        {
            buttonLabel = tweenTarget.GetComponentInChildren<ELNERO_UILabel>(true);
            if (buttonLabel != null)
            {
                buttonLabelShadow = buttonLabel.GetShadow();
            }
            else
            {
                // Without a label the done flag stays false, so every later UpdateLabelStyles call
                // searches again.
                return;
            }
        }
        else
        {
            return;
        }

        // its got at least a label so set up its standard essentials
        if (selectedStyleIndex > Singleton<LabelTextStyles>.Instance.UIButtonStyles.Length && buttonLabel != null)
        {
            Debug.LogError(gameObject.name + ": style index out of range: " + selectedStyleIndex);
            return;
        }

        // set up the button standard label colour and code to style it
        if (selectedStyleIndex > 0)
        {
            UIButtonStyle style = Singleton<LabelTextStyles>.Instance.UIButtonStyles[selectedStyleIndex-1];
            // If several entries share a name the last match wins; a name that is not found leaves
            // its index at -1, and that label setting is then left unchanged.
            for (int i=0; i < Singleton<LabelTextStyles>.Instance.UILabelTextStyles.Length; i++)
            {
                if (string.Equals(Singleton<LabelTextStyles>.Instance.UILabelTextStyles[i].name, style.textStyle))
                {
                    textStyleIndex = i + 1;
                }
               
                if (string.Equals(Singleton<LabelTextStyles>.Instance.UILabelTextStyles[i].name, style.textShadowStyle))
                {
                    textShadowStyleIndex = i + 1;
                }
            }

            for (int i=0; i < Singleton<LabelTextStyles>.Instance.UILabelColorStyles.Length; i++)
            {
                if (string.Equals(Singleton<LabelTextStyles>.Instance.UILabelColorStyles[i].name, style.textColorStyle))
                {
                    standardColorIndex = i + 1;
                }
                if (string.Equals(Singleton<LabelTextStyles>.Instance.UILabelColorStyles[i].name, style.disabledTextColorStyle))
                {
                    disabledColorIndex = i + 1;
                }
            }
            // Only marked done when a style was applied, so a button with no style keeps trying
            // each time.
            setupStandardBtnDone = true;
        }
    }

    void Reset()
    {
        disabledColor = Color.white;
        hover = Color.white;
        pressed = Color.white;
        tweenTarget.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Flag to allow 'disabled' state to be clicked and generate OnClick event. Used when button is being used as a class with custom colours, etc.
    /// </summary>
    public bool AllowDisabledClick
    {
        set
        {
            allowDisabledClick = value;
            // Re-running the isEnabled setter with its own value applies the collider and colour
            // handling below for the new flag.
            isEnabled = isEnabled;       
        }
    }

    /// <summary>
    /// Whether or not the button is currently enabled (not greyed out).
    /// </summary>
    public override bool isEnabled
    {
        get
        {
            return !isGreyedOut;
        }
        set
        {            
            // The greyed-out flag is kept separately from the base enabled state so OnClick can
            // tell a disabled click apart when allowDisabledClick is set.
            isGreyedOut = !value;
            
            if (imageButtonRef == null)
			{
				imageButtonRef = GetComponent<UIImageButton>();
			}

			if (imageButtonRef != null)
			{
				imageButtonRef.isEnabled = value;
			}

            base.isEnabled = value;

            // if button is disabled ensure it visually reset to avoid button pressed visual state persisting
            if (!base.isEnabled)
            {
                // Scales back to normal size and stops the repeat coroutine, so a button disabled
                // while pressed keeps neither a shrunk look nor a stream of clicks.
                TweenScale.Begin(tweenTarget, Singleton<Tweakables>.Instance.UI.button.pressScaleDuration, Vector3.one);
                if (holdTracker is IEnumerator)
                {
                    StopCoroutine(holdTracker);
                    holdTracker = null;
                }
            }

            // if allowing 'disabled' state to be clicked could lead to cases where the color toggle of the button is out of sync.
            // during normal operations the button is self enabling/disabling based on collider toggling that occurs through mouse interactions.
            // to avoid this changing when the button has the disabling click bypass enabled then we toggle the colors here when manually being enabled/disabled.
            if (allowDisabledClick)
            {
                Collider buttonCollider = GetComponent<Collider>();
                if(buttonCollider != null)
                {
                    // Keeps the collider on so a greyed-out button still receives the clicks that
                    // raise DisabledClick.
                    buttonCollider.enabled = true;
                }

                UpdateColor(value, true);
            }
            UpdateLabelStyles();
        }
    }

    /// <summary>
    /// Method called when button is activated.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        TweenScale ts = tweenTarget != null ? tweenTarget.GetComponent<TweenScale>() : null;
        if (ts != null)
        {
            ts.from = Vector3.one;
            ts.to = Vector3.one;
        }

        Transform t = transform;
        if (tweenTarget != null)
        {
            t = tweenTarget.transform;
        }
        t.localScale = Vector3.one;
        
        // Buttons wired to one of the HUDPrefabItem closing methods register themselves through
        // OnShow, the counterpart of OnHide in OnDisable.
        for (int i = 0; i < onClick.Count; i++)
        {
            EventDelegate ed = onClick[i];
            if (ed.target is HUDPrefabItem)
            {
                for (int j = 0; j < ClosingFunctionNames.Count; j++)
                {
                    string fName = ClosingFunctionNames[j];
                    if (ed.methodName == fName)
                    {
                        this.OnShow();
                    }
                }
            }
        }
    }

    private static readonly List<string> ClosingFunctionNames = new List<string>
    {
        "Hide", 
        "CloseImmediately",
        "ExitRealmBuilderView",
        "CloseDialog"
    };

    /// <summary>
    /// Method called when button deactivated
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        if (holdTracker is IEnumerator)
        {
            StopCoroutine(holdTracker);
            holdTracker = null;
        }
        this.OnHide();
    }

    /// <summary>
    /// Event handler for press state.
    /// </summary>
    /// <param name="isPressed">True if button pressed</param>
    protected override void OnPress(bool isPressed)
    {   
        // The component's own enabled flag, not isEnabled; a disabled component ignores press
        // events completely.
        if (!enabled) return; 

        base.OnPress(isPressed);

        if (isPressed)
        {
            if ( scaleOnPress )
            {
                TweenScale.Begin(tweenTarget, Singleton<Tweakables>.Instance.UI.button.pressScaleDuration, Vector3.one * Singleton<Tweakables>.Instance.UI.button.pressScaleAmount);
            }

            PlayMouseDownSound();
            if (allowHoldMultipleClick)
            {
                holdDuration = 0;
                // Replaces the stored enumerator without stopping an earlier one; the old loop
                // still ends once holdDuration goes negative on release.
                holdTracker = MultiplePressTracker();
                StartCoroutine(holdTracker);
            }
        }
        else
        {
            if (scaleOnPress )
            {
                TweenScale.Begin(tweenTarget, Singleton<Tweakables>.Instance.UI.button.pressScaleDuration, Vector3.one);
            }
            
            PlayMouseUpSound();
            holdDuration = float.MinValue;
        }
    }

    /// <summary>
    /// Event handler for onClick event.
    /// </summary>
    protected override void OnClick()
    {        
        // DisabledClick is raised before the base click handling, and the normal click path below
        // still runs afterwards.
        if(isGreyedOut && allowDisabledClick)
        {
            if(disabledClick is EventHandler<EventArgs>)
            {
                disabledClick(this, EventArgs.Empty);
            }
        }

        base.OnClick();
        if (enabled && playSounds)
        {
            // With custom sounds on, an empty custom name is passed on as-is rather than falling
            // back to the default sound.
            string s = useCustomSounds == true ? mouseClickSound : Singleton<Tweakables>.Instance.UI.button.defaultMouseClickSound;
            SoundManager.PlaySoundAndForget(s);
        }
    }

    /// <summary>
    /// Plays the mouse down sound if button is enabled.
    /// </summary>
    public void PlayMouseDownSound()
    {
        if (enabled && playSounds)
        {
            string s = useCustomSounds == true ? mouseDownSound : Singleton<Tweakables>.Instance.UI.button.defaultMouseDownSound;
            SoundManager.PlaySoundAndForget(s);
        }
    }

    /// <summary>
    /// Plays the mouse up sound if button is enabled.
    /// </summary>
    public void PlayMouseUpSound()
    {
        if (enabled && playSounds)
        {
            string s = useCustomSounds == true ? mouseUpSound : Singleton<Tweakables>.Instance.UI.button.defaultMouseUpSound;
            SoundManager.PlaySoundAndForget(s);
        }
    }

    /// <summary>
    /// Takes the first style whose name matches, stores it as a 1-based index and reapplies the
    /// sprite, colours and labels; an unknown name only logs a warning and changes nothing.
    /// </summary>
    public void SetStyle(string styleName)
    {
        for (int i = 0; i < Singleton<LabelTextStyles>.Instance.UIButtonStyles.Length; i++)
        {
            if (Singleton<LabelTextStyles>.Instance.UIButtonStyles[i].name == styleName)
            {
                selectedStyleIndex = i + 1;

                UpdateButtonStyle();
                ResetLabelStyles();
                UpdateLabelStyles();
                return;
            }
        }

        Debug.LogWarning("style '" + styleName + "' not found");
    }

    public void ResetLabelStyles()
    {
        setupStandardBtnDone = false;
        standardColorIndex = -1;
        disabledColorIndex = -1;
        textStyleIndex = -1;
        textShadowStyleIndex = -1;
    }

    public void UpdateButtonStyle() 
    {
        if (!Singleton<LabelTextStyles>.Exists())
        {
            Debug.LogError("LabelTextStyles singleton does not exist");
            return;
        }

        if (selectedStyleIndex > Singleton<LabelTextStyles>.Instance.UIButtonStyles.Length)
        {
            Debug.LogError(gameObject.name + ": style index out of range: " + selectedStyleIndex);
            return;
        }

        // set up the button standard label colour and code to style it
        if (selectedStyleIndex > 0)
        {
            // Convert the 1-based selectedStyleIndex to a 0-based array index.
            int idx = selectedStyleIndex - 1;
            GameObject t = tweenTarget;
            if (t != null)
            {
                UIWidget tw = t.GetComponent<UIWidget>();
                if (tw != null)
                {
                    tw.color = Singleton<LabelTextStyles>.Instance.UIButtonStyles[idx].normalColor;
                    NGUITools.SetDirty(tw);
                }
            }

            // Hover uses the normal colour, so hovering causes no tint change.
            defaultColor = Singleton<LabelTextStyles>.Instance.UIButtonStyles[idx].normalColor;
            hover = Singleton<LabelTextStyles>.Instance.UIButtonStyles[idx].normalColor;
            pressed = Singleton<LabelTextStyles>.Instance.UIButtonStyles[idx].pressedColor;
            disabledColor = Singleton<LabelTextStyles>.Instance.UIButtonStyles[idx].disabledColor;

            // Only the red style swaps in the red sprite; any other style puts back the remembered
            // original sprite, which is why the red sprite is never recorded as the original.
            if (Singleton<LabelTextStyles>.Instance.UIButtonStyles[idx].name == RED_BUTTON_STYLE) {
                UISprite uiSpriteCheck = tweenTarget.GetComponent<UISprite>();
                if (uiSpriteCheck != null) {
                    if (uiSpriteCheck.spriteName.Equals(RED_BUTTON_SPRITE)) {
                        if (string.IsNullOrEmpty(originalSpriteName)) {
                            originalSpriteName = DEFAULT_ORGINAL_BUTTON_SPRITE;
                        }
                    } else {
                        originalSpriteName = uiSpriteCheck.spriteName;
                    }
                    uiSpriteCheck.spriteName = RED_BUTTON_SPRITE;
                }
            } else {
                UISprite uiSpriteCheck = tweenTarget.GetComponent<UISprite>();
                if (uiSpriteCheck != null) {
                    if (uiSpriteCheck.spriteName.Equals(RED_BUTTON_SPRITE)) {
                        if (string.IsNullOrEmpty(originalSpriteName)) {
                            originalSpriteName = DEFAULT_ORGINAL_BUTTON_SPRITE;
                        }
                    } else {
                        originalSpriteName = uiSpriteCheck.spriteName;
                    }
                    if (!string.IsNullOrEmpty(originalSpriteName)) {
                        uiSpriteCheck.spriteName = originalSpriteName;
                    }
                }
            }
        }
        UpdateColor( isEnabled, false );
    }

    public void UpdateLabelStyles()
    {
        if (!Singleton<LabelTextStyles>.Exists())
        {
            Debug.LogError("LabelTextStyles singleton does not exist");
            return;
        }

        if (!setupStandardBtnDone)
        {
            SetupStandardButtonLabelStuff();
        }
        
        // only try and update the label styles if the main label has been created
        if (buttonLabel != null)
        {
            if (textStyleIndex > 0)
            {
                buttonLabel.selectedStyleIndex = textStyleIndex;
            }
            
            if (standardColorIndex > 0 && disabledColorIndex > 0)
            {
                // Label colour follows the base enabled state, and is only changed when both the
                // normal and disabled colour names were found.
                buttonLabel.selectedColorIndex = base.isEnabled == false ? disabledColorIndex : standardColorIndex;
            }
            buttonLabel.InitELNERO_UILabel();
        }

        // if there is a shadow label then we need to update that too
        if (buttonLabelShadow != null)
        {
            if (textShadowStyleIndex > 0)
            {
                buttonLabelShadow.selectedStyleIndex = textShadowStyleIndex;
            }


            if (standardColorIndex > 0 && disabledColorIndex > 0)
            {
                buttonLabelShadow.selectedColorIndex = base.isEnabled == false ? disabledColorIndex : standardColorIndex;
            }
            buttonLabelShadow.InitELNERO_UILabel();
        }

        UpdateColor(isEnabled, false);
    }

    /// <summary>
    /// Mechanism to generate multiple onClicks if the button is held down and the AllowHoldMultipleClick property is true.
    /// </summary>
    /// <returns>IEnumerator</returns>
    private IEnumerator MultiplePressTracker()
    {
        // Each frame, fires one OnClick for every repeat count reached between the previous and
        // the new hold time, so a long frame can produce several clicks at once; the loop ends
        // when release sets holdDuration negative.
        while (holdDuration >= 0)
        {
            int prevClickCount = Tweakables.GetButtonHoldRepeatCount((float)holdDuration);

            holdDuration += Time.deltaTime;

            int currClickCount = Tweakables.GetButtonHoldRepeatCount((float)holdDuration);

            for (int i = prevClickCount; i < currClickCount; i++)
            {
                OnClick();
            }

            yield return null;
        }
    }

    /// <summary>
    /// Closes this button. Needed for these buttons to be treateded as IClosable objects.
    /// </summary>
    public void Close()
    {
        // Closing is done as a click, so whatever the onClick handlers do also runs on close.
        OnClick();
    }

    [Serializable]
    public class UIButtonStyle
    {
        public string name;
        public string textStyle;
        public string textShadowStyle;
        public Color normalColor;
        public Color pressedColor;
        public string textColorStyle;
        public Color disabledColor;
        public string disabledTextColorStyle;
    }
}
