/*
 * Shows information for the first selected building: one row per daily bonus period and a
 * faction-specific worker portrait. Show picks the building and calls SetInfo. SetInfo matches the
 * row objects under the prototype's parent to the configured period count and numbers each row by
 * day. Hide clears the building.
 */
using UnityEngine;

public class SummonGateInfoDialog : HUDPrefabItem
{
	[HideInInspector]
	public GameData.BuildingInstance mBuilding = null;

	public ELNERO_UILabel title;
	public ELNERO_UILabel description;

	public UISprite portrait;
	public SummonGateInfoDialogDailyBonusInfo rewardPrototype;

	public UIAtlas[] portraitAtlases;

	public override void Show()
	{
		base.Show();

		if ( Singleton<BaseBuildingManager>.Instance.AreBuildingsSelected )
		{
			mBuilding = Singleton<BaseBuildingManager>.Instance.selectedBuildings[0];
			SetInfo();
		}
	}

	public override void Hide()
	{
		mBuilding = null;
		base.Hide();
	}

	private void SetInfo()
	{
		if (mBuilding == null)
		{
			Debug.LogError("No building set for InfoDialog. No building selected?");
			return;
		}

		bool autosort = false;

		Tweakables.DailyBonusSettings dailyBonusSettings = Singleton<Tweakables>.Instance.DailyBonus;
		Transform prototypeParent = rewardPrototype.transform.parent;

		// Inactive children are included, and the prototype itself is among them because it sits
		// under the same parent.
		SummonGateInfoDialogDailyBonusInfo[] dailyBonusInfo = prototypeParent.GetComponentsInChildren<SummonGateInfoDialogDailyBonusInfo>(true);
		// Loops to the larger of the two counts. For example, 7 periods and 5 rows clone new rows
		// for i = 5 and 6, while 5 periods and 7 rows pass entries 5 and 6 to Destroy and give
		// them no day.
		for (int i = 0; i < Mathf.Max(dailyBonusSettings.periods.Length, dailyBonusInfo.Length); ++i)
		{
			SummonGateInfoDialogDailyBonusInfo row = null;

			if (i >= dailyBonusInfo.Length)
			{
				row = (GameObject.Instantiate(rewardPrototype.gameObject) as GameObject).GetComponent<SummonGateInfoDialogDailyBonusInfo>();
				row.transform.parent = prototypeParent;
				row.transform.LocalPRSReset();

				autosort = true;

				if (i == dailyBonusSettings.periods.Length - 1)
				{
					// The row for the final period gets its depth raised by 30.
					NGUITools.AdjustDepth(row.gameObject, 30);
				}
			}
			else if (i >= dailyBonusSettings.periods.Length)
			{
				Destroy(dailyBonusInfo[i]);
			}
			else
			{
				row = dailyBonusInfo[i];
			}

			if (row != null)
			{
				// Day is 1-based, so index i becomes day i + 1.
				row.Day = i + 1;
			}
		}

		// The grid is repositioned only when rows were cloned.
		if (autosort)
		{
			var grid = prototypeParent.GetComponent<UIGrid>();
			if (grid)
			{
				grid.Reposition();
			}
		}

		string portraitName = this.GetPortraitName();
		
		if (portrait != null && !string.IsNullOrEmpty(portraitName) && portraitAtlases != null)
		{
			// The first atlas that contains the sprite is used; if none does, the portrait keeps
			// its previous atlas and sprite.
			for (int i = 0; i < this.portraitAtlases.Length; i++) 
			{
				if (this.portraitAtlases[i].GetSprite(portraitName) != null)
				{
					this.portrait.atlas = this.portraitAtlases[i];
					this.portrait.spriteName = portraitName;
					break;
				}
			}
		}
	}
	
	private string GetPortraitName()
	{
		// Any faction other than HUMANS and TEGU falls through to the default sprite.
		switch (PlayerDataManager.Instance.GetActiveRealm().faction)
		{
			case GameData.Faction.HUMANS:
				return "character_human_worker";
			case GameData.Faction.TEGU:
				return "character_tegu_worker";
			default:
				return "character_dwarf_worker";
		}
	}
}
