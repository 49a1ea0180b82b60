using System;
using UnityEngine;
using GameData;

/// <summary>
/// INGAME tournaments control => attacks, events, etc.
/// </summary>
public class TournamentsManager : ELNERO_MonoBehaviour
{
	private static TournamentsManager instance;
	private TournamentsData tournamentsData;

	/// <summary>
	/// Created lazily on first access and kept across scene loads.
	/// </summary>
	public static TournamentsManager Instance {
		get {
			if(instance == null)
			{
				var go = new GameObject("_TournamentsManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<TournamentsManager>();
			}
			return instance;
		}
	}
	
	public static bool Exists ()
	{
		return (instance != null);
	}

	public void Init()
	{

	}

	/// <summary>
	/// Clearing the instance lets the next access create a fresh manager.
	/// </summary>
	void OnDestroy()
	{
		instance = null;
	}

	public void UpdateTournamentsData(TournamentsData data)
	{
		tournamentsData = data;
	}

	public TournamentInstance ActiveTournament
    {
		get
        {
			// A tournament with an empty id counts as no active tournament.
			if (this.tournamentsData == null || String.IsNullOrEmpty(this.tournamentsData.ActiveTournament.id))
				return null;

			return this.tournamentsData.ActiveTournament;
		}
	}

	public RealmTournamentData RealmTournamentData
    {
		get
        {
			if (ActiveTournament == null) 
				return null;

			return this.tournamentsData.GetRealmTournamentData(ActiveTournament.id);
		}
	}

	/// <summary>
	/// Check if player's rank is within the ranks ("rewards" region) based on the supplied rank bar (not counting non-participants)
	/// </summary>
	/// <returns><c>true</c>, if the realm is within the top ranks, <c>false</c> otherwise.</returns>
	/// <param name="topRank">Rank bar of rewarding players</param>
	public bool IsRealmInTop(int topRank)
	{
		if (ActiveTournament != null)
		{
			var rtd = RealmTournamentData;
			if (rtd != null)
			{
				// Shortest way to check if this realm IS a participant, or not:
				var w = rtd.Wins;
				var l = rtd.Losses;
				var r = rtd.Rank;

				// Each participant participated at least once
				return (w + l > 0 && r >= 1 && r <= topRank);
			}
		}
		return false;
	}

	/// <summary>
	/// Gets the current rank (position of the realm in the list of participants) of the realm.
	/// </summary>
	/// <value>The current rank.</value>
	public int CurrentRank
	{
		get 
		{
			if (ActiveTournament != null)
			{
				var rtd = RealmTournamentData;
				if (rtd != null)
				{
					return rtd.Rank;
				}
			}
			// 0 means no active tournament or no data for this realm.
			return 0;
		}
	}

	/// <summary>
	/// Gets the previous tournament id.
	/// </summary>
	/// <returns>The previous tournament identifier.</returns>
	public string GetPreviousTournamentId() {
		// Returns an empty string and logs an error when there is none, so callers should check
		// HasPreviousTournament first.
		if (!HasPreviousTournament()) {
			Debug.LogError("No previous tournament found");
			return string.Empty;
		}
		
		return this.tournamentsData.weeklyTournaments.previous.id;
	}
	
	/// <summary>
	/// Determines whether this instance has previous tournament.
	/// </summary>
	/// <returns><c>true</c> if this instance has previous tournament; otherwise, <c>false</c>.</returns>
	public bool HasPreviousTournament() {
		
		return this.tournamentsData != null && 
			this.tournamentsData.weeklyTournaments != null &&
				this.tournamentsData.weeklyTournaments.previous != null &&
					this.tournamentsData.weeklyTournaments.previous.type != TournamentType.UNDEFINED;
	}

	/// <summary>
	/// Sets last "this realm attacked"
	/// </summary>
	public void SetLastTargetAttackTime() {
        DateTime serverNow = ServerTime.ServerNow;
        var r = PlayerDataManager.Instance.GetActiveRealm();
        // Stored in the realm stats as server milliseconds under "t.ta".
        r.data.stats["t.ta"] = ServerTime.ToServerMs(serverNow);
	}

	/// <summary>
	/// Gets last "this realm attacked"
	/// </summary>
	/// <returns>The last target attack time.</returns>
	public DateTime GetLastTargetAttackTime() {
		var r = PlayerDataManager.Instance.GetActiveRealm();
		// -1 marks that no attack has been recorded. That case maps to DateTime.MinValue, so the
		// cooldown has already passed.
		long serverNow = r.data.stats.GetLong("t.ta", -1);
		if (serverNow < 0)
			return DateTime.MinValue;
		else
			return ServerTime.ParseServerTime(serverNow);

	}

	/// <summary>
	/// Gets the time left until targeted attack is possible.
	/// </summary>
	/// <returns>The targeted attack time left.</returns>
	public TimeSpan GetTargetedAttackTimeLeft() {
		// The result is negative once the cooldown is over. For example, an attack 5h ago with a
		// 24h cooldown gives about 19h.
		return GetLastTargetAttackTime().AddHours(Singleton<Tweakables>.Instance.tournaments.targetAttackCooldownHours) - ServerTime.ServerNow;
	}

	/// <summary>
	/// Determines whether this realm can perform a targeted attack (is out of cooldown) on anyone.
	/// </summary>
	/// <returns><c>true</c> if this instance can use targeted attack; otherwise, <c>false</c>.</returns>
	public bool CanUseTargetedAttack() {
		return ServerTime.ServerNow > GetLastTargetAttackTime().AddHours(Singleton<Tweakables>.Instance.tournaments.targetAttackCooldownHours);
	}
}
