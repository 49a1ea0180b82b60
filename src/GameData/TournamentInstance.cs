/*
 * Describes one tournament read from a dictionary with short keys: id, type, status, start, cutoff
 * and end times, a version string, an enabled flag, and optional reward and scoring rules. The
 * three times are stored as raw longs. They become DateTime only when asked for, through
 * ServerTime.ParseServerTime, and are compared against ServerTime.ServerNow. The parameterless
 * constructor leaves every field at its default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
	// A TournamentInstance corresponds to a specific instance of a tournament that a player may or may not
	// be in.  Most logic will be associated with these instances - including scoring rules and reward distribution.
	
	public class TournamentInstance
	{	
		private const string ID = "id";
		private const string TYPE = "t";
		private const string STATUS = "s";
		private const string START_TIME = "start";
		private const string CUTOFF_TIME = "cut";
		private const string END_TIME = "end";
		private const string VERSION = "v";
		private const string REWARD_RULES = "rR";
		private const string SCORING_RULES = "sR";
		private const string ENABLED = "enabled";
		
		public string id;
		public TournamentType type;
		public TournamentStatus status;
		public long startTime;
		public long cutoffTime;
		public long endTime;
		public string version;
		public bool enabled;
		
		public TournamentRewardRules rewardRules;
		public TournamentScoringRules scoringRules;

		public TournamentInstance() {}
		
		public TournamentInstance(IDictionary<string, object> data)
		{
			id = DataAccessHelper.GetString(ID, data);
			type = DataAccessHelper.GetEnum<TournamentType>(TYPE, data);
			status = DataAccessHelper.GetEnum<TournamentStatus>(STATUS, data);
			startTime = DataAccessHelper.GetLong(START_TIME, data);
			cutoffTime = DataAccessHelper.GetLong(CUTOFF_TIME, data);
			endTime = DataAccessHelper.GetLong(END_TIME, data);
			version = DataAccessHelper.GetString(VERSION, data);
			enabled = DataAccessHelper.GetBool(ENABLED, data);
			// Rule objects are built only when their keys exist. Otherwise rewardRules and
			// scoringRules stay null.
			if (data.ContainsKey(REWARD_RULES))
			{
				var rRRules = DataAccessHelper.GetObject<IDictionary<string, object>>(REWARD_RULES, data);
				rewardRules = new TournamentRewardRules(rRRules);
			}
			if (data.ContainsKey(SCORING_RULES))
			{
				var sRRules = DataAccessHelper.GetObject<IDictionary<string, object>>(SCORING_RULES, data);
				scoringRules = new TournamentScoringRules(sRRules);
			}
		}
		
		/// <summary>
		/// Each time-left method parses a stored time and subtracts the current server time. The
		/// result is negative once that moment has passed.
		/// </summary>
		public TimeSpan GetTimeLeft()
		{
			DateTime endTimeParsed = ServerTime.ParseServerTime(endTime);
			return endTimeParsed - ServerTime.ServerNow;
		}
		
		public TimeSpan GetCutoffTimeLeft()
		{
			DateTime cutoffTimeParsed = ServerTime.ParseServerTime(cutoffTime);
			return cutoffTimeParsed - ServerTime.ServerNow;
		}

		public TimeSpan GetTimeToStart()
		{
			DateTime startTimeParsed = ServerTime.ParseServerTime(startTime);
			return startTimeParsed - ServerTime.ServerNow;
		}
		
		/// <summary>
		/// Active means strictly after start and strictly before end, so the exact start or end
		/// instant counts as inactive. ServerNow is read twice, once here and once inside
		/// GetTimeLeft.
		/// </summary>
		public bool IsActive()
		{
			var t = (ServerTime.ServerNow - ServerTime.ParseServerTime(startTime));
			return t.TotalSeconds > 0 && GetTimeLeft().TotalSeconds > 0;
		}
	}
}
