/*
 * Extends the NGUI label so that font, size, effect and colours come from shared style tables in
 * the LabelTextStyles singleton, picked by one-based indices where zero or less means no style.
 * InitELNERO_UILabel applies the stored indices, and the SetStyle and SetStyleColor overloads turn
 * names into indices and apply them. A label can have a shadow label, which is the first label
 * found under it or, when useShadow is set, a child created on demand with the style named after
 * its own plus ".shadow" and drawn one depth lower. Text, enable state, size and pivot set on the
 * main label are passed on to that shadow.
 */
using System;
using UnityEngine;

[AddComponentMenu("GarleVel/UI/Label")]
[ExecuteInEditMode]
public class ELNERO_UILabel : UILabel
{
    /// <summary>
    /// One named text style entry; SetStyle(int) copies its font, size, layout and effect fields
    /// onto the label, and copies offset only when it is not zero.
    /// </summary>
    [Serializable]
    public class UILabelContainer
    {
        public string name;

        public string comment;
        public Vector3 offset;
        public Material material;
        public UIFont bitmapFont;
        public Font trueTypeFont;
        public int fontSize;
        public FontStyle fontStyle;
        public string text;
        public NGUIText.Alignment alignment;
        public Crispness keepCrisp;
        public int spacingX; 
        public int spacingY;        
        public bool supportEncoding;
        public bool applyGradient;
        public Effect effectStyle;
        public Vector2 effectDistance;
    }

    /// <summary>
    /// One named colour entry. SetStyleColor(int) uses fontColor and outlineColor, or shadowColor
    /// for both colour and effect colour when the label's effect is Shadow.
    /// </summary>
    [Serializable]
    public class UILabelColorContainer
    {
        public string name;
        public Color fontColor; 
        public Color outlineColor;
        public Color shadowColor;

        /// <summary>
        /// Converting to Color32 turns each channel into 0–255, so it formats as two hex digits in
        /// NGUI's [RRGGBB] tag; alpha is dropped. Pure white gives "[FFFFFF]".
        /// </summary>
        public string GetNGUIColorMarkup()
        {
            Color32 col = fontColor;
            return String.Format("[{0:X2}{1:X2}{2:X2}]", col.r, col.g, col.b);
        }
    }

    public string labelText;
    public bool useShadow;
    private ELNERO_UILabel childShadow;

    /// <summary>
    /// One-based index into UILabelTextStyles: 3 means entry 2, and 0 or below, or past the end,
    /// means no style.
    /// </summary>
    [SerializeField]
    public int selectedStyleIndex;

    /// <summary>
    /// One-based index into UILabelColorStyles, with the same rules as selectedStyleIndex.
    /// </summary>
    [SerializeField]
    public int selectedColorIndex;

    /// <summary>
    /// When the Tweakables flag showTextStyleName is on, the label shows its style name, or
    /// "(none)", instead of the given text. Shadow labels strip NGUI symbols so colour tags do not
    /// tint the shadow. The text is then passed on to the shadow label.
    /// </summary>
    public virtual string text
    {
        get
        {
            return base.text;
        }

        set
        {
            String userText = value;

            if (Singleton<Tweakables>.Instance.UI.showTextStyleName)
            {                
                string styleName = this.GetStyle();
                userText = !String.IsNullOrEmpty(styleName) ? styleName : "(none)";
            }

            if (IsShadow())
            {
                userText = NGUIText.StripSymbols(userText);
            }

            base.text = userText;
            // The this != null check uses Unity's destroyed-object test. GetShadow may create a
            // child here if useShadow is set.
            if (childShadow == null && this != null && gameObject != null)
            {
                childShadow = GetShadow();
            }
            if (childShadow != null)
            {
                if (Singleton<Tweakables>.Instance.UI.showTextStyleName)
                {                    
                    string styleName = childShadow.GetStyle();
                    userText = !String.IsNullOrEmpty(styleName) ? styleName : "(none)";
                }

                // This runs the same setter on the shadow, so the shadow strips symbols itself
                // when its own style name ends in "shadow".
                childShadow.text = userText;
            }
        }
    }

    /// <summary>
    /// Decided only by the style name: "title.shadow" gives true, and a label with no style gives
    /// false.
    /// </summary>
    private bool IsShadow()
    {
        string currentStyle = GetStyle();
        return !string.IsNullOrEmpty(currentStyle) && currentStyle.EndsWith("shadow");
    }

    /// <summary>
    /// The shadow is found or created and sized to this label before the styles are applied, and
    /// all of this happens before NGUI's own Awake.
    /// </summary>
    public void Awake()
    {
        childShadow = GetShadow();
        if (childShadow != null)
        {
            childShadow.width = width;
            childShadow.height = height;
        }

        InitELNERO_UILabel();

        base.Awake();
    }

    protected override void OnEnable()
    {
        if(childShadow!=null)
        {
            childShadow.enabled = true;
        }
        
        base.OnEnable();
    }
    protected override void OnDisable()
    {
        if(childShadow!=null)
        {
            childShadow.enabled = false;
        }
        
        base.OnDisable();
    }

    /// <summary>
    /// Turns the one-based index into a table name. An index of 0, or one past the end, gives an
    /// empty string.
    /// </summary>
    public string GetStyle()
    {
        int styleIndex = selectedStyleIndex - 1;
        if (styleIndex >= 0 && (Singleton<LabelTextStyles>.Instance != null) && styleIndex < Singleton<LabelTextStyles>.Instance.UILabelTextStyles.Length)
        {
            return Singleton<LabelTextStyles>.Instance.UILabelTextStyles[styleIndex].name;
        }

        return String.Empty;
    }

    /// <summary>
    /// Matches the name exactly with string.Equals. If nothing matches, it logs the hierarchy path
    /// and leaves the style as it was.
    /// </summary>
    public void SetStyle(string styleName)
    {
        int labelStyleIndex = this.FindLabelStyleIndex(styleName);
        if (labelStyleIndex >= 0)
        {
            this.SetStyle(labelStyleIndex);
        }
        else
        {
            Debug.LogError(NGUITools.GetHierarchy(this.gameObject) + " couldn't use style " + styleName);
        }
    }

    /// <summary>
    /// Applies the text style before the colour, because SetStyleColor reads effectStyle, which the
    /// text style sets. Each index out of range is skipped on its own.
    /// </summary>
    public virtual void InitELNERO_UILabel()
    {
        int labelStyleIndex = selectedStyleIndex - 1;
        if (labelStyleIndex >= 0 && (Singleton<LabelTextStyles>.Instance != null) && labelStyleIndex < Singleton<LabelTextStyles>.Instance.UILabelTextStyles.Length)
        {
            this.SetStyle(labelStyleIndex);
        }

        int colorStyleIndex = selectedColorIndex - 1;
        if (colorStyleIndex >= 0 && (Singleton<LabelTextStyles>.Instance != null) && colorStyleIndex < Singleton<LabelTextStyles>.Instance.UILabelColorStyles.Length)
        {
            this.SetStyleColor(colorStyleIndex);
        }

    }

    /// <summary>
    /// Takes a zero-based index and stores it one-based. If the current language needs a bundled
    /// bitmap font, the replacement font is used, and when none exists the current font stays. The
    /// other fields are always copied.
    /// </summary>
    private void SetStyle(int adjustedIndex)
    {
        selectedStyleIndex = adjustedIndex + 1;
        UILabelContainer container = Singleton<LabelTextStyles>.Instance.UILabelTextStyles[adjustedIndex];
        if (Singleton<Tweakables>.Exists() && (LanguageManager.Exists() && Singleton<Tweakables>.Instance.UI.RequiresBundledBitmapFont(LanguageManager.Instance.GetCurrentLanguage())))
        {
            UIFont font = Singleton<LabelTextStyles>.Instance.GetReplacementFontForLang(LanguageManager.Instance.GetCurrentLanguage());
            if (font != null)
            {
                this.material = font.material;
                this.bitmapFont = font;
                this.trueTypeFont = null;                
            }
        }
        else
        {
            this.material = container.material;
            this.bitmapFont = container.bitmapFont;
            this.trueTypeFont = container.trueTypeFont;
        }


        this.fontSize = container.fontSize;
        this.fontStyle = container.fontStyle;        
        this.alignment = container.alignment;
        this.keepCrispWhenShrunk = container.keepCrisp;
        this.spacingX = container.spacingX;
        this.spacingY = container.spacingY;
        this.supportEncoding = container.supportEncoding;
        this.applyGradient = container.applyGradient;
        this.effectStyle = container.effectStyle;
        this.effectDistance = container.effectDistance;

        // A zero offset means the current position is kept, so a style cannot move a label to
        // exactly the origin.
        if (container.offset != Vector3.zero)
        {
            this.gameObject.transform.localPosition = container.offset;
        }
    }

    /// <summary>
    /// Takes a zero-based index, which must be in range. Call it after the text style so
    /// effectStyle is already set.
    /// </summary>
    public void SetStyleColor(int adjustedIndex)
    {

        if (this.effectStyle == Effect.Shadow)
        {
            this.effectColor = Singleton<LabelTextStyles>.Instance.UILabelColorStyles[adjustedIndex].shadowColor;
            this.color = Singleton<LabelTextStyles>.Instance.UILabelColorStyles[adjustedIndex].shadowColor;

        }
        else
        {
            this.effectColor = Singleton<LabelTextStyles>.Instance.UILabelColorStyles[adjustedIndex].outlineColor;            
            this.color = Singleton<LabelTextStyles>.Instance.UILabelColorStyles[adjustedIndex].fontColor;
        }
        selectedColorIndex = adjustedIndex + 1;
    }

	/// <summary>
	/// Looks up the colour by exact name. If nothing matches, it logs the hierarchy path and leaves
	/// the colour unchanged.
	/// </summary>
	public void SetStyleColor(string colorName)
	{
		int labelColorStyleIndex = this.FindColorStyleIndex(colorName);
		if (labelColorStyleIndex >= 0)
		{
			this.SetStyleColor(labelColorStyleIndex);
		}
		else
		{
			Debug.LogError(NGUITools.GetHierarchy(this.gameObject) + " couldn't use color " + colorName);
		}
	}		

	/// <summary>
	/// Returns the colour style name for selectedColorIndex, or an empty string when no valid index
	/// is set.
	/// </summary>
	public string GetStyleColor()
	{
		int styleIndex = selectedColorIndex - 1;
		if (styleIndex >= 0 && (Singleton<LabelTextStyles>.Instance != null) && styleIndex < Singleton<LabelTextStyles>.Instance.UILabelColorStyles.Length)
		{
			return Singleton<LabelTextStyles>.Instance.UILabelColorStyles[styleIndex].name;
		}

		return String.Empty;
	}	

	/// <summary>
	/// Keeps the shadow's size matching the main label on every update, but only when useShadow is
	/// set.
	/// </summary>
	protected override void OnUpdate()
    {
        base.OnUpdate();
        if (useShadow)
        {
            ELNERO_UILabel sl = GetShadow();

            if (sl != null)
            {
                sl.width = width;
                sl.height = height;
            }
        }
    
    }

    /// <summary>
    /// Checks in order: the cached shadow, then the first label under this object, then a newly
    /// created one if useShadow is set; otherwise it returns null.
    /// </summary>
    public ELNERO_UILabel GetShadow()
    {
        ELNERO_UILabel shadowLabel = childShadow;

        if (shadowLabel == null)
        {
            shadowLabel = FindLabelInChild(gameObject);
        }

        if (shadowLabel == null)
        {
            if (useShadow)
            {
                var go = new GameObject(name);
                go.transform.parent = transform;
                go.transform.LocalPRSReset();

                go.layer = gameObject.layer;
                // The object is made inactive so the new label's Awake, which calls
                // InitELNERO_UILabel, waits until its indices, depth and localization key are set.
                // The new label has useShadow off, so it makes no shadow of its own.
                go.SetActive(false);

                shadowLabel = go.AddComponent<ELNERO_UILabel>();
                // A label styled "title" asks for "title.shadow", and an unstyled one asks for
                // ".shadow". A missing style only logs an error.
                shadowLabel.SetStyle(string.Format("{0}.shadow", GetStyle()));
                shadowLabel.selectedColorIndex = this.selectedColorIndex;
                shadowLabel.depth = this.depth - 1;
                shadowLabel.alignment = this.alignment;
                shadowLabel.rawPivot = this.rawPivot;
                shadowLabel.overflowMethod = this.overflowMethod;

                UILocalize myUILocalize = GetComponent<UILocalize>();
                if (myUILocalize)
                {
                    UILocalize shadowUILocalize = go.AddComponent<UILocalize>();
                    shadowUILocalize.key = myUILocalize.key;
                }
                go.SetActive(true);
            }
        }
        return shadowLabel;
    }

    /// <summary>
    /// GetComponentsInChildren also returns the parent's own labels and includes inactive ones, so
    /// labels on the parent are skipped and the first other one is returned.
    /// </summary>
    private static ELNERO_UILabel FindLabelInChild(GameObject parent)
    {
        ELNERO_UILabel result = null;

        if (parent == null)
        {
            return result;
        }

        ELNERO_UILabel[] labels = parent.GetComponentsInChildren<ELNERO_UILabel>(true);
        for (int i = 0; i < labels.Length; i++)
        {
            if (labels[i] != null && labels[i].gameObject != parent)
            {
                result = labels[i];
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns a zero-based index, or -1 when no entry has exactly this name.
    /// </summary>
    private int FindLabelStyleIndex(string styleName)
    {
        for (int i = 0; i < Singleton<LabelTextStyles>.Instance.UILabelTextStyles.Length; i++)
        {
            if (Singleton<LabelTextStyles>.Instance.UILabelTextStyles[i].name.Equals(styleName))
            {
                return i;
            }
        }
        return -1;
    }

    private int FindColorStyleIndex(string colorName)
    {
        for (int i = 0; i < Singleton<LabelTextStyles>.Instance.UILabelColorStyles.Length; i++)
        {
            if (Singleton<LabelTextStyles>.Instance.UILabelColorStyles[i].name.Equals(colorName))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Gives the shadow the same pivot and then reapplies its style, which also reapplies its style
    /// offset.
    /// </summary>
    public void SetPivot(UIWidget.Pivot pivot)
    {        
        this.pivot = pivot;
        ELNERO_UILabel shadowLabel = GetShadow();
        if ( shadowLabel != null)
        {
            shadowLabel.pivot = pivot;
            shadowLabel.InitELNERO_UILabel();                
        }
    }

    
}
