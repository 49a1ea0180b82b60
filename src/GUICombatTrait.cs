/*
 * Shows one damage bonus as an icon, a percentage label and a localized description. Icon clicks
 * go to the UpgradeUnitDialog, which marks a trait selected through the Selected setter by
 * recoloring its border.
 */
using UnityEngine;

public class GUICombatTrait : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel amountLabel;
	public UISprite iconSprite;
	public UpgradeUnitDialog dialog;
	public UISprite border;
	private string description;


	/// <summary>
	/// The border is black by default and green when selected.
	/// </summary>
	private static readonly Color defaultBorderColor = new Color(0f, 0f, 0f, 1f);
	private static readonly Color selectedBorderColor = new Color(0.2f, 1f, 0.2f, 1f);

	public string Description
	{
		get { return description; }
	}

	public bool Selected
	{
		set 
		{ 
			if (value)
			{
				border.color = selectedBorderColor;
			}
			else
			{
				border.color = defaultBorderColor;
			}
		}
	}

	public void Setup(GameData.DamageBonus bonus)
	{
		// Zero counts as an increase. A bonus of 0.25 with tag t gives "+25%" and
		// icon_bonus_t_pos, while -0.1 gives "-10%", with the sign coming from the number, and
		// icon_bonus_t_neg; the reduce description uses the absolute 10.
		if (bonus.bonus >= 0f)
		{
			description = string.Format(Localization.Get("upgradeUnitDialog.traitDesc.increase"),
				Mathf.RoundToInt(bonus.bonus * 100), LanguageManager.GetTagStringPlural(bonus.tag));
			iconSprite.spriteName = string.Format("icon_bonus_{0}_pos", bonus.tag);
			amountLabel.text = "+" + Mathf.RoundToInt(bonus.bonus*100) + "%";
		}
		else
		{
			description = string.Format(Localization.Get("upgradeUnitDialog.traitDesc.reduce"),
				Mathf.RoundToInt(Mathf.Abs(bonus.bonus) * 100), LanguageManager.GetTagStringPlural(bonus.tag));
			iconSprite.spriteName = string.Format("icon_bonus_{0}_neg", bonus.tag);
			amountLabel.text = Mathf.RoundToInt(bonus.bonus * 100) + "%";
		}

	}

	public void IconClicked()
	{
		dialog.SelectCombatTraitIcon(this);
	}
}
