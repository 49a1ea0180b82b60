/*
 * Polls the server for battlegrounds data on a repeating coroutine. StartUpdates launches
 * ContinuousRequests, which runs RequestData, waits updateTime seconds and repeats until a request
 * fails. RequestData chooses a full or a combat-and-voting update, waits for the request to
 * finish, loads it into a BattlegroundsInstance, stores that in PlayerDataManager and fires the
 * update event. RefreshData restarts the loop, and a restarted loop always begins with a full
 * request.
 */
using GameData;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BattlegroundsManager : ELNERO_MonoBehaviour {

    public float updateTime = 20;
    
    // Use this for initialization
    public void Start () {
        // Built once here and reused on every loop pass, so changing updateTime after Start does
        // not change the wait.
        waitForUpdateTimeSecs = new WaitForSeconds(updateTime);
    }

    public void StartUpdates()
    {
        bgDataRequest = this.StartCoroutine<bool>(ContinuousRequests());
    }

    public void StopUpdates()
    {
        if (bgDataRequest != null)
        {
            bgDataRequest.Cancel();
        }
    }

    public void RefreshData()
    {
        // Cancelling first keeps only one loop running; the new loop resets hasDoneFullRequest, so
        // its first request is a full one.
        StopUpdates();
        StartUpdates();
    }

    IEnumerator ContinuousRequests()
    {
        hasDoneFullRequest = false;
        while (true)
        {
            Coroutine<bool> currentRequest = this.StartCoroutine<bool>(RequestData());
            yield return currentRequest.coroutine;
            // The loop ends on the first failed request, and polling stays stopped until
            // StartUpdates or RefreshData is called again.
            if(currentRequest.Value == false)
            {
                break;
            }
            yield return waitForUpdateTimeSecs;
        }
    }

    WaitForSeconds waitForUpdateTimeSecs;
    Coroutine<bool> bgDataRequest;
    /// <summary>
    /// Cleared at the start of each loop run so that run's first request asks for all data.
    /// </summary>
    bool hasDoneFullRequest = false;

    IEnumerator RequestData()
    {
        bool success = false;

        BattlegroundsInstance bgInst = PlayerDataManager.Instance.battlegrounds;
        if(bgInst == null)
        {
            bgInst = new BattlegroundsInstance();
        }

        BattlegroundsDataUpdateEventArgs updateType = new BattlegroundsDataUpdateEventArgs(BattlegroundsDataUpdateEventArgs.UpdateType.CombatAndVoting);

        DateTime mostRecentExpiry = bgInst.GetMostRecentCombatOrVotingExpiryTime();
        DateTime mostRecentResolve = bgInst.GetMostRecentCombatOrVotingResolutionTime();
        DateTime mostRecent = (mostRecentExpiry > mostRecentResolve) ? mostRecentExpiry : mostRecentResolve;

        // A full request is also sent when a combat or vote ended after the last full request.
        // Example: last full request at 10:00 and a combat resolved at 10:05 gives mostRecent
        // 10:05, so the type becomes All.
        if(!hasDoneFullRequest || mostRecent > BattlegroundsDataRequest.LastFullDataRequest)
        {
            updateType.type = BattlegroundsDataUpdateEventArgs.UpdateType.All;
            hasDoneFullRequest = true;
        }

        using (BattlegroundsDataRequest request = new BattlegroundsDataRequest(updateType))
        {
            request.SendToServer();

            while(!request.IsComplete)
            {
                yield return null;
            }

            // A missing response counts as failure, which ends the polling loop.
            success = request.response != null && request.response.success;
            if(success)
            {
                success = bgInst.LoadDataFromRequest(request);
                if (success)
                {
                    if(Application.isEditor)
                    {
                        Debug.Log(string.Format("Updated Battlegrounds {0} data at: {1}", updateType.type.ToString(), DateTime.UtcNow));
                    }

                    // The instance is stored and the event fired only after a successful load,
                    // with the update type that was actually requested.
                    PlayerDataManager.Instance.battlegrounds = bgInst;
                    Dispatcher.FireEvent(this, updateType);
                }
            }
        }

        yield return success;
    }
}
