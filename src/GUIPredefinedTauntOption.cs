using UnityEngine;

/// <summary>
/// One preset taunt in TauntSendDialog's grid: shows the localized text of its key and highlights
/// when it is the selected one. Tapping it selects it in the dialog.
/// </summary>
public class GUIPredefinedTauntOption : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel messageLabel;
	public GameObject selectedHighlight;

	[HideInInspector]
	public string localizationKey;

	private bool selected;

	public bool Selected
	{
		get { return selected; }
		set {
			selected = value;
			if (selectedHighlight != null) {
				selectedHighlight.SetActive(selected);
			}
		}
	}

	public void Setup(string localizationKey)
	{
		this.localizationKey = localizationKey;
		if (messageLabel != null) {
			messageLabel.text = Localization.Get(localizationKey);
		}
		Selected = false;
	}

	void OnClick()
	{
		TauntSendDialog dialog = gameObject.GetComponentInParents<TauntSendDialog>();
		if (dialog != null) {
			dialog.SetSelectedOption(this);
		}
	}
}
