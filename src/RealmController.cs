using System;
using GarleVel.Realm;

/// <summary>
/// Starts and aborts the player's attacks on other realms. Starting an attack prices it at the
/// PvP match cost and drops the attacker's running shield; aborting gives the cost back and, when
/// asked to, gives the attacker its shield back.
/// </summary>
public class RealmController
{
	private static RealmController instance;

	public static RealmController Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new RealmController();
			}
			return instance;
		}
	}

	// The shield the attacker had when the attack started; MinValue when it had none.
	private DateTime droppedShieldExpiry = DateTime.MinValue;

	/// <summary>
	/// Fills spend with the match cost of the player's active realm; the caller commits it with
	/// spend.Spend(). An attacker cannot stay protected, so a running shield ends here.
	/// </summary>
	public void StartAttack(CurrencySpend spend)
	{
		Realm attacker = PlayerDataManager.Instance.GetActiveRealm();
		spend.reason = CurrencySpend.Reason.PvpBattle;
		spend.costs = Singleton<Tweakables>.Instance.GetPvPMatchCost(attacker, BattleTrigger.Match);

		droppedShieldExpiry = DateTime.MinValue;
		if (attacker.data.shieldExpiry > ServerTime.ServerNow)
		{
			droppedShieldExpiry = attacker.data.shieldExpiry;
			attacker.data.shieldExpiry = DateTime.MinValue;
			attacker.MarkDirty(this, RealmChangedEventArgs.Priority.Low);
		}
	}

	/// <summary>
	/// Gives back what the spend took. With returnActor the attacker also gets back the shield
	/// StartAttack dropped, if it has not run out meanwhile.
	/// </summary>
	public void AbortAttack(CurrencySpend spend, bool returnActor)
	{
		Realm attacker = PlayerDataManager.Instance.GetActiveRealm();
		attacker.data.AddResources(spend.costs, spend);

		if (returnActor && droppedShieldExpiry > ServerTime.ServerNow)
		{
			attacker.data.shieldExpiry = droppedShieldExpiry;
			attacker.MarkDirty(this, RealmChangedEventArgs.Priority.Low);
		}
		droppedShieldExpiry = DateTime.MinValue;
	}
}
