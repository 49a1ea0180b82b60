/*
 * Renders one daily-bonus day tile. Setting Day clamps it to the configured periods and updates
 * the title, the reward text, and which highlight and crystal sprites are shown. Awake applies the
 * initial day, so the tile is drawn even before anything sets it.
 */
using UnityEngine;

public class SummonGateInfoDialogDailyBonusInfo : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel title;
	public ELNERO_UILabel amount;

	public UISprite backgroundSprite;
	public UISprite crystalSprite;
	public UISprite largeCrystalSprite;
	public UISprite overlay;
	public UISprite rimNormal;
	public UISprite rimSelected;

	private int day = 1;
	public int Day
	{
		get
		{
			return this.day;
		}

		set
		{
			Tweakables.DailyBonusSettings dailyBonusSettings = Singleton<Tweakables>.Instance.DailyBonus;
			DailyBonusManager dailyBonusManager = DailyBonusManager.Instance;

			// Clamped to 1..periods.Length: with 7 periods, 9 becomes 7 and 0 becomes 1.
			this.day = Mathf.Clamp(value, 1, dailyBonusSettings.periods.Length);
			int periodIndex = this.day - 1;

			// Marks the tile that matches the manager's last claimed day.
			bool isLastClaimDay = (this.day == dailyBonusManager.GetLastClaimDay());
			bool isLastDay = (this.day >= dailyBonusSettings.periods.Length);

			if (this.title)
			{
				this.title.text = string.Format(
					Localization.Get("daily.dayinfo.title.format"),
					this.day
				);
			}

			if (this.amount)
			{
				int amount = (
					periodIndex >= 0
					&& periodIndex < dailyBonusSettings.periods.Length
				) ? dailyBonusSettings.periods[periodIndex].minimumReward : -this.day;

				// Both formats receive the period's minimumReward and the jackpot threshold. The
				// last day uses its own format and may wrap to two lines.
				this.amount.maxLineCount = isLastDay ? 2 : 1;
				this.amount.text = string.Format(
					Localization.Get(isLastDay ? "daily.dayinfo.lastbonus.format" : "daily.dayinfo.bonus.format"),
					amount,
					dailyBonusSettings.jackpotThreshold
				);
			}

			if (this.backgroundSprite)
			{
				this.backgroundSprite.enabled = isLastClaimDay;
			}

			if (this.overlay)
			{
				// The last claimed day and the final day are shown without the overlay and with
				// the selected rim. Only the last claimed day drops the normal rim.
				this.overlay.gameObject.SetActive(!(
					isLastClaimDay
					|| isLastDay
				));
			}

			if (this.rimNormal)
			{
				this.rimNormal.gameObject.SetActive(!(
					isLastClaimDay
				));
			}

			if (this.rimSelected)
			{
				this.rimSelected.gameObject.SetActive(
					isLastClaimDay
					|| isLastDay
				);
			}

			if (this.crystalSprite)
			{
				// The final day swaps the small crystal for the large one.
				this.crystalSprite.enabled = !(
					isLastDay
				);
			}

			if (this.largeCrystalSprite)
			{
				this.largeCrystalSprite.enabled = (
					isLastDay
				);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Reapplies the default day of 1 through the setter so that every label and sprite is
		// initialized.
		this.Day = this.day;
	}
}
