/*
 * Opens a player session with the server and sets up player data from the response. The request
 * identity is the device ID plus any player ID saved in a JSON file. If tweakables specify a UUID
 * or ask for a freshly generated one, the saved ID is dropped. On success, HandleSessionStarted
 * applies server overrides, initializes PlayerDataManager and checks for a locked realm. A locked
 * realm, a ban or any server error shows a dialog and fails the step; a clean session sets
 * IsSessionInitialized.
 */
using System.Collections;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

using GameData;

using GarleVel.Realm;
using GarleVel.Player;
using GarleVel.Utils;

using System;

using Debug = UnityEngine.Debug;

internal class PlayerDataLoadStep : LoadStep {
	public PlayerDataLoadStep() { }

	/// <summary>
	/// Set by HandleSessionStarted when a locked realm is found or forced; runInitialization reads
	/// it right afterwards to decide between FAILED and COMPLETE.
	/// </summary>
	bool hasLockedRealm;
	/// <summary>
	/// Holds the identity file contents when LoadPlayerIDFromFile loaded them; while it is
	/// non-null, SavePlayerIDToFile does not write.
	/// </summary>
	private Dictionary<string, object> playerInfoData;

	protected override IEnumerator runInitialization() {
		string playerID = LoadPlayerIDFromFile();
		string uuid = SystemInfo.deviceUniqueIdentifier;

		// A non-blank specified UUID takes priority over generateNewPlayerID; both branches clear
		// the saved player ID, so null is sent in its place.
		if (!string.IsNullOrEmpty(Singleton<Tweakables>.Instance.Server.specifyPlayerUUID.Trim()))
		{
			uuid = Singleton<Tweakables>.Instance.Server.specifyPlayerUUID.Trim();
			playerID = null;
		}
		else if (Singleton<Tweakables>.Instance.Server.generateNewPlayerID) {
			// For example "gen_" followed by 32 hex digits, because the N format drops the
			// hyphens.
			uuid = "gen_" + Guid.NewGuid().ToString("N");
			playerID = null;
		}

		PlayerIdentity userIdentity = new PlayerIdentity(GamePlatform.IOS, uuid);

		debug("initiate session to server");
		// The forced-ban tweakable fails the step before any request is sent.
		if (Singleton<Tweakables>.Instance.Errors.forceBannedPlayerDialog) {
			Singleton<ErrorSystemManager>.Instance.ShowBannedPlayerDialog();
			Status = StepStatus.FAILED;
			yield break;
		}
		using(InitiateSessionRequest request = new InitiateSessionRequest(userIdentity, playerID)) {
			request.SendToServer();
			while(!request.IsComplete) {
				yield return null;
			}

			bool success = request.response != null && request.response.success;

			if(success) {
				HandleSessionStarted(request.response);
				// On a locked realm, HandleSessionStarted has already shown the under-attack
				// dialog and returned early, so the session flag stays unset.
				if (hasLockedRealm) {
					Status = StepStatus.FAILED;
				} else {
					initializer.State.IsSessionInitialized = true;
					Status = StepStatus.COMPLETE;
				}
			} else {
				// The error dialog is shown and the step fails.
				HandleServerError(request.error);
				Status = StepStatus.FAILED;
			}
		}
	}

	/// <summary>
	/// A null error, meaning the request ended with neither a response nor an error, takes the
	/// connection-error branch.
	/// </summary>
	private void HandleServerError(GameServer.GameServerErrorEventArgs e)
	{
		if (e != null && e.errorCode == GameServer.Errors.PLAYER_IS_BANNED) {
			debug("The server reported the player is banned");
			Singleton<ErrorSystemManager>.Instance.ShowBannedPlayerDialog();
		} else {
			debug("Got a server error setting up the session: " + (e != null ? e.ToString() : "no error returned"));
			Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
		}
	}

	/// <summary>
	/// Server tweakable overrides are applied before PlayerDataManager is initialized. Daily bonus
	/// data goes through the same override call with a null hash.
	/// </summary>
	private void HandleSessionStarted(SessionEventArgs e)
	{
		if (!string.IsNullOrEmpty(e.rulesData) && !string.IsNullOrEmpty(e.rulesHash)) {
			debug("Applying tweakable override data from the server: {0}", e.rulesData);
			Singleton<Tweakables>.Instance.ApplyOverrides(e.rulesData, e.rulesHash);
		}

		if (!string.IsNullOrEmpty(e.dailyBonusData)) {
			debug("Applying daily bonus data from the server: {0}", e.dailyBonusData);
			Singleton<Tweakables>.Instance.ApplyOverrides(e.dailyBonusData, null);
		}

		debug("Initialize PlayerDataManager");
		PlayerDataManager.Instance.Initialize(e.playerData, e.session.identity);

		// Fresh players skip the locked-realm check.
		if (!PlayerDataManager.Instance.IsFreshPlayer()) {
			debug("Looked for any locked realms");
			Realm lockedRealm = PlayerDataManager.Instance.FindLockedRealm();
			if (lockedRealm != null || Singleton<Tweakables>.Instance.Errors.forceLockedRealm) {
				debug("Locked realm found");
				hasLockedRealm = true;

				// When a lock is forced but none exists, the active realm gets an expiry two
				// minutes from now, so the dialog shows a span of about 2:00.
				if (Singleton<Tweakables>.Instance.Errors.forceLockedRealm && lockedRealm == null) {
					lockedRealm = PlayerDataManager.Instance.GetActiveRealm();
					lockedRealm.data.lockExpiry = DateTime.UtcNow.AddMinutes(2);
				}

				// The span is expiry minus now, so an expiry already in the past gives a negative
				// span.
				TimeSpan lockTime = lockedRealm.data.lockExpiry - DateTime.UtcNow;
				Singleton<ErrorSystemManager>.Instance.ShowUnderAttackDialog(lockTime, lockedRealm.faction);
				// Returning here skips the FUX realm lookup, saving the player ID, the
				// realm-exists flag and the BI player ID.
				return;
			}
		}

		// For a player who has not completed FUX, the FUX realm is looked up by the FUX home realm
		// ID; if the database is not loaded, playerFUXRealm is not set.
		if (FUXManager.Exists() && !FUXManager.Instance.IsComplete) {
			debug("Loading FUX realm data");
			ResourceManager.Instance.LoadFUXRealmDatabase();
			if (ResourceManager.Instance.fuxRealmDatabase != null) {
				PlayerDataManager.Instance.playerFUXRealm = ResourceManager.Instance.fuxRealmDatabase.LookupRealm(FUXManager.Instance.HomeRealm_realmId);
			}
		}

		// Runs only for sessions without a locked realm, once PlayerDataManager holds the account
		// whose id gets saved.
		SavePlayerIDToFile();

		debug("PlayerDataManager configured");

		if (PlayerDataManager.Instance.IsFreshPlayer()) {
			debug("Player account w/out realms detected - we will need to send them on a new workflow");
			initializer.State.IsPlayerRealmExists = false;
		} else {
			initializer.State.IsPlayerRealmExists = true;
		}

		Singleton<BIManager>.Instance.SetPlayerId(PlayerDataManager.Instance.GetAccount().id);
	}

    /// <summary>
    /// Waits for the network, resource manager and game content template flags; the session flag
    /// this step sets in turn gates BattlegroundsLoadStep.
    /// </summary>
    public override bool IsReadyToStart() {
		return initializer.State.IsNetworkReady && 
			initializer.State.IsResourceManagerReady && 
			initializer.State.IsGameContentTemplatesReady;
    }

    /// <summary>
    /// Returns null when the file is missing, has no playerID key, or fails to load. A non-string
    /// playerID value throws inside the try, so it is logged like any other load exception and not
    /// rethrown.
    /// </summary>
    private string LoadPlayerIDFromFile() {
        string playerID = null;

        if (File.Exists(DataPaths.PLAYER_IDENTITY_FILE_PATH))
        {
            try {
                debug("Loading player id from file: {0}", DataPaths.PLAYER_IDENTITY_FILE_PATH);
                playerInfoData = FileHelper.LoadJSONData(DataPaths.PLAYER_IDENTITY_FILE_PATH);

                if (playerInfoData.ContainsKey("playerID")) {
                    playerID = (string)playerInfoData["playerID"];
                }
            }
            catch (System.Exception ex) {
                Debug.LogException(ex);
            }
        }

        return playerID;
    }

    /// <summary>
    /// Writes only when nothing was loaded from the identity file; a write failure is logged and
    /// the session still counts as successful.
    /// </summary>
    private void SavePlayerIDToFile() {
        if (playerInfoData == null) {
            try {
                playerInfoData = new Dictionary<string, object>();
                playerInfoData["playerID"] = PlayerDataManager.Instance.GetAccount().id;
                debug("Saving player id to file: {0}", DataPaths.PLAYER_IDENTITY_FILE_PATH);
                FileHelper.SaveJSONData(DataPaths.PLAYER_IDENTITY_FILE_PATH, playerInfoData);
            }
            catch (System.Exception ex) {
                Debug.LogException(ex);
            }
        }
    }

    private IEnumerator AddTagToPlayer(PlayerAccount activePlayer, string tagToAdd)
    {
        using (UpdatePlayerTagsRequest request = new UpdatePlayerTagsRequest(tagToAdd))
        {
            request.SendToServer();
            while (!request.IsComplete)
            {
                yield return null;
            }

            bool success = request.response != null && request.response.success;

            if (!success)
            {
                Debug.LogError(string.Format("Failed to tag player with {0}: {1}", tagToAdd, request.GetErrorMessage()));
            }
        }
    }
}
