/*
 * Top-level tournament data: a list of per-realm entries under key r, and the weekly previous,
 * current and next tournaments under week. Both sections are optional. When absent, the list stays
 * empty and weeklyTournaments stays null.
 */
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
	public class TournamentsData
	{
		private const string WEEKLY_INSTANCES = "week";
		private const string REALM_TOURNAMENT_DATAS = "r";

		public WeeklyTournamentsData weeklyTournaments;
		public List<RealmTournamentData> realmTournamentData = new List<RealmTournamentData>();

		public TournamentsData()
		{
		}

		public TournamentsData(IDictionary<string, object> data)
		{
			if (data.ContainsKey(REALM_TOURNAMENT_DATAS))
			{
				var tournaments = DataAccessHelper.GetList(REALM_TOURNAMENT_DATAS, data);
				for (int i=0;i<tournaments.Count;++i)
				{
					// An entry that is not a dictionary becomes null through the as cast, and
					// RealmTournamentData then keeps all its defaults.
					RealmTournamentData tournament = new RealmTournamentData(tournaments[i] as IDictionary<string, object>);
					realmTournamentData.Add(tournament);
				}
			}
			
			if (data.ContainsKey(WEEKLY_INSTANCES))
			{
				weeklyTournaments = new WeeklyTournamentsData(DataAccessHelper.GetObject<IDictionary<string, object>>(WEEKLY_INSTANCES, data));
			}
		}

		public TournamentInstance ActiveTournament
		{
			get
			{
				//ignore upcoming tournaments as for now
				if (weeklyTournaments != null)
				{
					return weeklyTournaments.current;
				}

				return null;
			}
		}

		/// <summary>
		/// Linear search returning the first entry whose id matches. A miss is logged rather than
		/// thrown, and returns null.
		/// </summary>
		public RealmTournamentData GetRealmTournamentData(string tournamentID)
		{
			for (int i=0;i<realmTournamentData.Count;++i)
			{
				if (realmTournamentData[i].id == tournamentID)
				{
					return realmTournamentData[i];
				}
			}

			Debug.Log("No realm data for tournament " + tournamentID);
			return null;
		}
	}
}
