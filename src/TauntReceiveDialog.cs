/*
 * Shows a received taunt from a building and lets the player strike back. Setup must run first,
 * because it stores the taunter's realm id and name. RevengeClicked uses them to record the
 * revenge time and start the attack.
 */
using UnityEngine;
using GarleVel.Utils;
using System;

public class TauntReceiveDialog : HUDPrefabItem
{
	public ELNERO_UILabel titleLabel;
	public ELNERO_UILabel messageLabel;
	public ELNERO_UILabel timestampLabel;

	public ELNERO_UIButton revengeButton;

	private string taunterRealmId;
	private string taunterName;
	
	public void RevengeClicked()
	{
		DateTime now = DateTime.UtcNow;
		PlayerDataManager.Instance.SavePlayerRevengeStatus(taunterRealmId, now);

		Matchmaking.AttackRealm(taunterRealmId, taunterName, this.revengeButton, this, true, false);
	}
	
	public void Setup(GameData.BuildingInstance building)
	{
		taunterRealmId = building.GetTaunterRealmId();
		taunterName = building.GetTaunterName();	
		
		titleLabel.text = string.Format(Localization.Get("tauntDialog.from"), taunterName);
		
		messageLabel.text = building.GetTauntMessage();
		
		// Age of the taunt in whole seconds, measured against server time. For example, a taunt
		// sent 90 seconds ago yields 90, which is then formatted with a space separator.
		long secondsAgo = (long) (ServerTime.ServerNow - building.GetTauntTime()).TotalSeconds;
		string timeAgoString = TimeUtils.TimeDurationToString((int) secondsAgo, " ");
		
		timestampLabel.text = string.Format(Localization.Get("time.when"), timeAgoString);
	}
}
