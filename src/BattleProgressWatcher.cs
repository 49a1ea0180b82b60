/*
 * Sends periodic battle progress to the server for live battles. SetRealm keeps two copies of the
 * player's realm: one loses units and spells as they are deployed or cast, the other stays as it
 * was at the start. SetRealm must run before any battle event arrives, because it creates the
 * copies, the WatchdogTimer and the subscriptions the handlers rely on. OnBattleStart starts the
 * timer. Each expiry either starts ReportBattleProgress when a change is pending or re-arms the
 * timer, and the coroutine re-arms it once its request completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameData;
using UnityEngine;

public class BattleProgressWatcher : ELNERO_MonoBehaviour
{
	/// <summary>
	/// Seconds between progress checks, indexed by currentUpdateCycle; cycles past the end reuse
	/// the last value.
	/// </summary>
	public int[] updateRatesSeconds = new int[] { 5, 10, 10, 15 };
	
	/// <summary>
	/// Incremented on each timer expiry before the next interval is computed, so it steps the wait
	/// through updateRatesSeconds.
	/// </summary>
	private int currentUpdateCycle = 0;
	private WatchdogTimer progressUpdateTimer;
	private string battleId;
	private RealmInstance clonedRealm;
	private RealmInstance startingClonedRealm;
	/// <summary>
	/// Set by deploys, casts and star changes, and cleared only after a successful progress
	/// request, so a failed request is tried again on a later expiry.
	/// </summary>
	private bool changeMade = false;
	/// <summary>
	/// Set once stars have been earned and a report is made; after that OnTimerExpiry starts no
	/// further reports.
	/// </summary>
	private bool hasSentWinReport = false;
	
	public BattleProgressWatcher()
	{
		debugLoggingEnabled = false;
	}
	
	private void OnDestroy()
	{
		Dispatcher.Unsubscribe<StartBattleEventArgs>(OnBattleStart);
		Dispatcher.Unsubscribe<WarbandDeployedEventArgs>(OnWarbandDeploy);
		Dispatcher.Unsubscribe<SpellCastEventArgs>(OnSpellCast);
		if (Singleton<BattleManager>.Exists())
		{
			Singleton<BattleManager>.Instance.OnBattleStarCountChanged -= OnStarCountChanged;
		}
		
		if (progressUpdateTimer != null)
		{
			progressUpdateTimer.Stop();
			progressUpdateTimer.Expired -= OnTimerExpiry;
		}
		
		StopAllCoroutines();
		
		if (clonedRealm != null)
		{
			clonedRealm.Cleanup();
		}
		clonedRealm = null;
		
		if (startingClonedRealm != null)
		{
			startingClonedRealm.Cleanup();
		}
		startingClonedRealm = null;
	}
	
	public void SetRealm(RealmInstance realm)
	{
		// The two copies are cloned separately from the source realm, so removals from clonedRealm
		// never touch startingClonedRealm.
		clonedRealm = new RealmInstance();
		clonedRealm.unitInstances = realm.CloneRealmUnits();
		clonedRealm.spellInstances = realm.CloneSpellInstances(true); //Clone spells by default
		clonedRealm.warbandInstances = realm.CloneWarbandInstances();
		
		startingClonedRealm = new RealmInstance();
		startingClonedRealm.unitInstances = realm.CloneRealmUnits();
		startingClonedRealm.spellInstances = realm.CloneSpellInstances(true); //Clone spells by default
		startingClonedRealm.warbandInstances = realm.CloneWarbandInstances();
		
		debugLoggingEnabled = true;
		hasSentWinReport = false;
		
		progressUpdateTimer = NGUITools.AddMissingComponent<WatchdogTimer>(this.gameObject);
		// Stopped here so that the timer only runs once a qualifying battle starts in
		// OnBattleStart.
		progressUpdateTimer.Stop();
		progressUpdateTimer.millisecondsUntilExpiry = calculateExpireTimeMS();
		if (progressUpdateTimer != null)
		{
			progressUpdateTimer.Expired += OnTimerExpiry;
		}
		
		Dispatcher.Subscribe<StartBattleEventArgs>(OnBattleStart);
		Dispatcher.Subscribe<WarbandDeployedEventArgs>(OnWarbandDeploy);
		Dispatcher.Subscribe<SpellCastEventArgs>(OnSpellCast);
		
		if (Singleton<BattleManager>.Exists())
		{
			Singleton<BattleManager>.Instance.OnBattleStarCountChanged += OnStarCountChanged;
		}
	}
	
	public void OnStarCountChanged(int stars)
	{
		changeMade = true;
	}

	private void OnBattleStart(object sender, StartBattleEventArgs args)
	{
		//Ignore FUX and replay battles
		if (args.attackerRealm.IsFUXFakeRealm || args.attackerRealm.IsReplayRealm || args.DontSendToServer)
		{
			return;	
		}
		
		// Skipped battles leave battleId unset and the timer stopped, so no request is built for
		// them.
		battleId = args.battleId;
		progressUpdateTimer.ResetTimer();
		progressUpdateTimer.Start();
	}
	
	private void OnWarbandDeploy(object sender, WarbandDeployedEventArgs args)
	{
		for (int i = 0; i < args.warband.members.Count; i++)
		{
			string unitInstanceId = args.warband.members[i].Data.id;
			// Deployed units drop out of the copy that is reported.
			clonedRealm.unitInstances.Remove(unitInstanceId);
		}
		
		changeMade = true;
	}
	
	private void OnSpellCast(object sender, SpellCastEventArgs args)
	{
		if (args.spell == null || args.spell.Data == null || String.IsNullOrEmpty(args.spell.Data.templateId))
		{
			return;
		}
		
		// Only the first instance with the cast template is removed, so casting one of several
		// copies of a spell removes just one.
		for (int i = 0; i < clonedRealm.spellInstances.Count; i++)
		{
			if (clonedRealm.spellInstances[i].templateId.Equals(args.spell.Data.templateId))
			{
				clonedRealm.spellInstances.RemoveAt(i);
				break;
			}
		}
		
		changeMade = true;
	}
	
	public RealmInstance GetRealmToSendToServer()
	{
		// Once any star is earned, the starting copy is reported instead of the depleted one.
		if (Singleton<BattleManager>.Exists() && Singleton<BattleManager>.Instance.BattleStarCount > 0)
		{
			return startingClonedRealm;
		}
		return clonedRealm;
	}
	
	private void OnTimerExpiry(System.Object sender, EventArgs e)
	{
		if (GetRealmToSendToServer() == null)
		{
			return;
		}
		
		currentUpdateCycle ++;
		//only send a new battle progress request if something has changed and a win hasn't already been sent
		if (changeMade && !hasSentWinReport)
		{
			if (!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.IsComplete)
			{
				StartCoroutine(ReportBattleProgress());
			}
		}
		else
		{
			// Nothing to send, so wait for the next interval: on the first expiry
			// currentUpdateCycle becomes 1, giving 10 * 1000 = 10000 ms with the default rates.
			progressUpdateTimer.millisecondsUntilExpiry = calculateExpireTimeMS();
			progressUpdateTimer.ResetTimer();
		}
	}
	
	private int calculateExpireTimeMS()
	{
		// Clamps to the last entry: with the default {5, 10, 10, 15}, cycle 0 gives 5000 ms, cycle
		// 3 gives 15000 ms and cycle 7 also gives 15000 ms.
		if (currentUpdateCycle > updateRatesSeconds.Length - 1)
		{
			return updateRatesSeconds[updateRatesSeconds.Length - 1] * 1000;
		}
		return updateRatesSeconds[currentUpdateCycle] * 1000;
	}
	
	private IEnumerator ReportBattleProgress()
	{
		// The timer stays stopped while the request is outstanding, so no expiry can start a
		// second report.
		progressUpdateTimer.Stop();
		if (battleId != null)
		{
			// The flag is set before the request goes out, so it stays set even if this request
			// fails.
			if (hasSentWinReport == false &&  Singleton<BattleManager>.Exists() && Singleton<BattleManager>.Instance.BattleStarCount > 0)
			{
				hasSentWinReport = true;
			}
			using (PvpBattleProgressRequest progressRequest = new PvpBattleProgressRequest(battleId, this.GetRealmToSendToServer()))
			{
				progressRequest.SendToServer();
				
				while(!progressRequest.IsComplete)
				{
					yield return null;
				}
				
				bool success = progressRequest.response != null && progressRequest.response.success;
				if (success)
				{
					changeMade = false;
				}
			}
		}
		
		// Re-arms using the cycle that OnTimerExpiry has already advanced.
		progressUpdateTimer.millisecondsUntilExpiry = calculateExpireTimeMS();
		progressUpdateTimer.ResetTimer();
		progressUpdateTimer.Start();
	}
}
