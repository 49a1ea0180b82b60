/// <summary>
/// Pairs a text label, localized once at start from an optional key, with a value label that
/// callers fill as a string or an integer.
/// </summary>
public class GUIScalableLabelAndValue : ELNERO_MonoBehaviour
{
    public ELNERO_UILabel textLabel;
    public string localizationKey;
    public ELNERO_UILabel valueLabel;

    private void Start()
    {
        if (!string.IsNullOrEmpty(localizationKey))
        {
            this.textLabel.text = LanguageManager.TryAndGetLocString(localizationKey, null);
        }

    }

    public void SetValue(int newValue)
    {
        SetValue(newValue.ToString());
    }

    public void SetValue(string newValue)
    {
        this.valueLabel.text = newValue;
    }
}
