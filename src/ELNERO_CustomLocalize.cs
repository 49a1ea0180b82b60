using UnityEngine;

/// <summary>
/// Requires a UILocalize component as well and will set it's Localization Key
/// using the key(s) set in it's fields.
/// </summary>
[RequireComponent(typeof(UILocalize))]
public class ELNERO_CustomLocalize : ELNERO_MonoBehaviour {
    public string DefaultKey;
    /// <summary>
    /// Only this key is applied; the Amazon and Game Center keys are never read.
    /// </summary>
    public string GooglePlayKey;
    public string AmazonGameCirclesKey;
    public string IOSGameCenterKey;

    protected override void Awake() {
        UILocalize loc = GetComponent<UILocalize>();
        loc.key = DefaultKey;

        SetString(loc, GooglePlayKey);
    }

    private void SetString(UILocalize target, string str) {
        if (!string.IsNullOrEmpty(str)) {
            target.key = str;
        }
    }
}
