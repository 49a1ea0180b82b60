/*
 * Once network and version info are ready, starts Game Center authentication when a new player ID
 * is wanted or the player has no active realm ID; it completes without waiting for authentication.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using GarleVel.Utils;
using Debug = UnityEngine.Debug;

public class GameCenterInitStep : LoadStep
{
    public GameCenterInitStep() { }

    protected override IEnumerator runInitialization()
    {
        // && binds tighter than ||, so this reads as (tweakables exist and generateNewPlayerID is
        // set) or (player data exists and activeRealmId is null or empty).
        if (Singleton<Tweakables>.Exists() && Singleton<Tweakables>.Instance.Server.generateNewPlayerID ||
            (PlayerDataManager.Exists() && string.IsNullOrEmpty(PlayerDataManager.Instance.activeRealmId)))
        {
            Debug.Log("Initiate authentication with GameCenter");
            Singleton<ELNERO_GameCenterManager>.Instance.Init();
        }

        Status = StepStatus.COMPLETE;
        yield break;
    }

    public override bool IsReadyToStart()
    {
        return initializer.State.IsNetworkReady && 
            initializer.State.IsVersionLoaded;
    }
}
