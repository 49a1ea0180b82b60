using UnityEngine;
using GarleVel.Realm;
using GarleVel.Utils;
using Text = GarleVel.Utils.Text;

/// <summary>
/// A collections of labels on a panel that show a warband's stats.
/// 
/// You must call SetStatsFromWarband if you want to see them.
/// </summary>
public class WarbandStatsPanel : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel battlesLabel;
	public ELNERO_UILabel winsLabel;
	public ELNERO_UILabel killsLabel;
	public ELNERO_UILabel lossesLabel;

	/// <summary>
	/// Set's the stats panel based upon the provided warband.
	/// </summary>
	public void SetStatsFromWarband (GameData.WarbandInstance wb)
	{
		int battles = wb.GetStatistic<int>("battles");	//total battles
		int victories = wb.GetStatistic<int>("victories");	//victories
		
		this.SetStat(wb, battles, this.battlesLabel);
		// Barracks warbands show victories here; other warbands show battles minus victories, e.g.
		// 10 battles and 3 victories shows 7.
		SetStat(wb, (wb.barracksWarband) ? victories : (battles - victories), this.winsLabel);
		
		SetStat(wb, wb.GetStatistic<int>("kills"), this.killsLabel);
		SetStat(wb, wb.GetStatistic<int>("deaths"), this.lossesLabel);
	}
	
	void SetStat (GameData.WarbandInstance wb, int stat, ELNERO_UILabel label)
	{
		if (label != null)
		{
			label.text = Text.FormatInteger (stat, ",");
		}
	}
}
