using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the main class in the daily bonus system. It loosely follows the "MonoSingleton" pattern. Initialize it
/// by calling Init() or interact with it using DailyBonusManager.Instance. It's specific to the daily bonus system
/// so there are no obligations to follow the MonoSingleton rules very strictly. We use this instead of the static
/// Singleton class so it can leverage coroutines, Monobehaviour members, etc.
/// </summary>
public class DailyBonusManager : ELNERO_MonoBehaviour
{
	private const float PromptZoom = 0.8f;
	private const float PromptMoveTime = 1f;
	private const int MinCollectionNodes = 4;
	private const int MaxCollectionNodes = 6;
	private const string CollectionPrefabName = "DailyBonusCrystal";
	private const float CollectionTimeLimit = 15f;// max seconds until crystal clumps fade away

	private BonusClaimData bonusClaimData = new BonusClaimData();
	private WaitForSeconds waitForPromptMoveTimeSecs;
	private float collectionTimeout;
	private ELNERO_List<DailyBonusCrystal> crystalClumps = new ELNERO_List<DailyBonusCrystal>();
	private DailyBonusCrystal crystalClumpPrefab;
	private HashSet<string> shownDialogs = new HashSet<string>();
	private bool isWaitingForServerResponse;
	private bool shouldShowPrompt;

	// instance refs
	private static DailyBonusManager instance;
	public static DailyBonusManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject gameObject = new GameObject("_DailyBonusManager");
				// The manager is created on first access and persists across scene loads. Init
				// still has to be called to subscribe to scene changes.
				GameObject.DontDestroyOnLoad(gameObject);
				instance = gameObject.AddComponent<DailyBonusManager>();
			}
			return instance;
		}
	}

	private void OnDestroy()
	{
		// Clearing the instance lets the next Instance access build a new manager.
		instance = null;
		Dispatcher.Unsubscribe<SceneChangeEventArg>(OnSceneTransition);
	}

	public static bool Exists()
	{
		return instance != null;
	}
	
	// instance methods //////////////////////////////////////////////////
	public void Init()
	{
		waitForPromptMoveTimeSecs = new WaitForSeconds(1.5f);
		Dispatcher.Subscribe<SceneChangeEventArg>(OnSceneTransition);
	}

	private void PrefabDownloaded(GameObject prefab, object args)
	{
		crystalClumpPrefab = prefab.GetComponent<DailyBonusCrystal>();
		if (crystalClumpPrefab == null)
		{
			Debug.LogError("Error getting DailyBonusCrystal script on collection prefab");
		}
	}

	/// <summary>
	/// Called from other GameManager.UpdateController methods to provide updated data
	/// </summary>
	/// <param name="dataFromServer">The data to use to update state information</param>
	public void UpdateBonusClaimData(BonusClaimData dataFromServer)
	{
		bonusClaimData = dataFromServer;
		// A lastClaimTime of zero means the player has never claimed, so the full prompt is queued
		// for the next realm scene instead of the gate popup.
		if (bonusClaimData.lastClaimTime == 0)
		{
			shouldShowPrompt = true;
		}
		else
		{
			ShowSummonGatePopup();
		}
	}

	/// <summary>
	/// Tells if the bonus system is in the right state for the player to click to claim daily bonus 
	/// </summary>
	public bool HasClaimed()
	{
		// While FUXManager exists the bonus is reported as claimed, so the claim button and the
		// claim request stay blocked.
		if (Singleton<FUXManager>.Exists())
		{
			return true;
		}
		SwitchToNextClaimPeriodIfPeriodExpired();
		return bonusClaimData.canClaimNow == false;
	}

	public bool ShouldShowPrompt()
	{
		return shouldShowPrompt;
	}

	private void SwitchToNextClaimPeriodIfPeriodExpired()
	{
		// Ticks here are UTC DateTime ticks (100 ns units). claimExpiryTime is compared against
		// them directly, so the server data must use the same unit.
		if (DateTime.UtcNow.Ticks > bonusClaimData.claimExpiryTime)
		{
			// If canClaimNow is still true at expiry, the player let a period lapse without
			// claiming, so they move to missedClaimPeriod and stay able to claim.
			if (bonusClaimData.canClaimNow)
			{
				// they missed the last period, so transition to the missed claim period as though it were the next period and make it so they can claim it
				bonusClaimData.claimPeriod = bonusClaimData.missedClaimPeriod;
			}
			else
			{
				// use the next period and configure the rest as normal
				bonusClaimData.claimPeriod = bonusClaimData.nextClaimPeriod;
				bonusClaimData.canClaimNow = true;
			}

			// snap the expiry time to max value so everything looks like it was expired for some time now
			bonusClaimData.claimExpiryTime = long.MaxValue;
			ShowSummonGatePopup();
		}
	}

	/// <summary>
	/// Provides the precalculated UTC time that the next bonus claim period will begin
	/// </summary>
	/// <returns>The number of UTC ticks that the next claim period starts</returns>
	public long GetNextClaimTimeTicks()
	{
		if (bonusClaimData != null)
		{
			return bonusClaimData.claimExpiryTime;
		}

		return -1;
	}

	/// <summary>
	/// Gets the current claim period. This represents the day of the week during the base case where stuff isn't
	/// messed up somehow. If they're behind for some reason then it adjusts
	/// </summary>
	/// <returns>The current claim period. Will be 1 if they're brand new to the system</returns>
	public int GetCurrentDay()
	{
		SwitchToNextClaimPeriodIfPeriodExpired();
		return bonusClaimData.claimPeriod;
	}

	public int GetLastClaimDay()
	{
		// While a claim is open, the current period counts as the day to show. The two checks
		// below step back one when lastClaimPeriod is ahead of claimPeriod, or equal to it but not
		// on the final period. The result is clamped to 1..numClaimPeriods.
		int day = bonusClaimData.canClaimNow ? bonusClaimData.claimPeriod : bonusClaimData.lastClaimPeriod;
		if (bonusClaimData.lastClaimPeriod > bonusClaimData.claimPeriod)
		{
			day = bonusClaimData.claimPeriod - 1;
		}
		else if (bonusClaimData.lastClaimPeriod == bonusClaimData.claimPeriod && bonusClaimData.lastClaimPeriod != bonusClaimData.numClaimPeriods)
		{
			day = bonusClaimData.claimPeriod - 1;
		}

		return Mathf.Clamp(day, 1, bonusClaimData.numClaimPeriods);
	}

	/// <summary>
	/// Gets the number of periods in a claim cycle
	/// </summary>
	/// <returns>The number of claim periods. Usually 7 for 7 days of claiming.</returns>
	public int GetNumDays()
	{
		return bonusClaimData.numClaimPeriods;
	}

	public bool ClaimInProgress()
	{
		return crystalClumps.Count > 0;
	}

	/// <summary>
	/// This makes the summon gate pop the dialog saying that new daily bonus is available
	/// </summary>
	public void ShowSummonGatePopup()
	{
		if (Singleton<FUXManager>.Exists() || (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode))
		{
			return;
		}

		if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building)
		{
			// get summon gate; it's not guaranteed to exist since the player might have deleted it 
			GameData.BuildingInstance summonGate = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindFirstBuildingByTag("summon_gate");
			if (summonGate == null)
			{
				return;
			}

			if (bonusClaimData.canClaimNow)
			{
				// show the popup saying that claiming is possible
				Singleton<BuildingPopupManager>.Instance.AttachNewPopup<HUDSummonGateBonusPopup>(summonGate.buildingTile, "SummonGateBonusBar");

				// show a dialog for a specific day if it exists, but don't interrupt the player's current journey
				ProcessMessageDialogs();
			}
			else
			{
				// no claim is possible, so make sure the popup is invisible
				Singleton<BuildingPopupManager>.Instance.RemovePopup<HUDSummonGateBonusPopup>(summonGate.buildingTile);
			}
		}
	}

	public void ShowPrompt()
	{
		if (!shouldShowPrompt || Singleton<FUXManager>.Exists())
		{
			return;
		}

		shouldShowPrompt = false;
		StartCoroutine(showprompt());
	}

	private IEnumerator showprompt()
	{
		RealmViewHUDManager hudman = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
		// Panel transitions are blocked during the wait so that no other panel opens before the
		// prompt.
		hudman.allowTransition = false;

		// wait the duration of the move before showing the panel, otherwise it looks awkward
		yield return waitForPromptMoveTimeSecs;

		// allow transitions now
		hudman.allowTransition = true;
		hudman.Transition(RealmViewHUDManager.Panels.DailyBonusPrompt, RealmViewHUDManager.PanelActions.Show, true);
	}

	public void ClaimDailyBonus()
	{
		if (HasClaimed() || isWaitingForServerResponse)
		{
			return;
		}

		StartCoroutine(claimloop());
	}

	private IEnumerator claimloop()
	{
		bool success = false;
		using (BonusClaimRequest request = new BonusClaimRequest())
		{
			// The flag is set before sending so that a second ClaimDailyBonus call cannot start
			// another request while this one is pending.
			isWaitingForServerResponse = true;
			request.SendToServer();

			// begin downloading the prefab
			AssetManager.Instance.GetBundledPrefabAsync(CollectionPrefabName, PrefabDownloaded);

			// wait for the server response
			while (!request.IsComplete)
			{
				yield return null;
			}
			isWaitingForServerResponse = false;

			// give the data to the manager and wait for the prefab here
			success = request.response != null && request.response.success;
			if (success)
			{
				// update the claim data
				UpdateBonusClaimData(request.response.bonusClaimData);

				// wait for prefab to be downloaded
				while (crystalClumpPrefab == null)
				{
					yield return null;
				}

				// first create the collectable crystal objects, but don't start the effects
				int crystalCount = request.response.amountClaimed;
				// Between 4 and 6 clumps, but never more clumps than crystals, so each clump gets
				// at least one. A zero amountClaimed makes numclumps 0, and the division on the
				// next line then throws.
				int numclumps = Mathf.Min(crystalCount, UnityEngine.Random.Range(MinCollectionNodes, MaxCollectionNodes + 1));
				int crystalsPerClump = crystalCount / numclumps;

				// get the starting position for the crystal collection animation: the summon gate's, or
				// each clump's own place when the player has deleted the gate.
				var summonGate = Singleton<GameManager>.Instance.CurrentRealm.BuildingManager.FindFirstBuildingByTag("summon_gate");

				// Create (numclumps) crystal objects with random positions. Assume each with have crystalsPerClump crystals
				for (int i = 0; i < numclumps; ++i)
				{
					DailyBonusCrystal clump = GameObject.Instantiate(crystalClumpPrefab) as DailyBonusCrystal;
					clump.transform.position = PickPositionForClump();
					clump.ProjectileStartPosition = summonGate != null ? summonGate.tile.transform.position : clump.transform.position;
					clump.CrystalValue = crystalsPerClump;
					crystalClumps.Add(clump);
				}

				// divvy up the remaining crystals. This ensures that all crystals get distributed
				// even if the result of the divison was not an exact integer
				int remainder = crystalCount % numclumps;
				for (int i = 0; remainder > 0; --remainder, ++i)
				{
					// no need to check i here since the remainder is always less than numclumps
					crystalClumps[i].CrystalValue += 1;
				}
				// The collection window starts only once every clump exists. Collecting a clump
				// restarts it, so clumps time out only after 15 seconds with no collection.
				collectionTimeout = Time.time + CollectionTimeLimit;
				// The balance is set to the server value right away, and this offset holds back
				// the claimed amount on the resource bar. Each collected clump subtracts its
				// share, so the bar climbs as the clumps fly into the bank.
				GUIUpdateResourceBar.FakeCrystalOffset = crystalCount;
				PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(request.response.balance);
				Dispatcher.FireEvent(this, new DailyBonusClaimedEventArgs(request.response.amountClaimed));

				// This loop keeps isWaitingForServerResponse false, so the guard in
				// ClaimDailyBonus rests on HasClaimed alone. By now the fresh claim data has set
				// canClaimNow to false.
				while (crystalClumps.Count > 0)
				{
					if (Time.time >= collectionTimeout)
					{
						CollectAllClumps(playCollectionEffects: true);
					}
					yield return null;
				}
			}
			else if (request.error != null && request.error.errorCode == GameServer.Errors.ALREADY_CLAIMED_BONUS)
			{
				// This is just related to a debug hack that allows a claim period to be redone immediately.
				// The actual hack needed to be implemented because claims didn't move off 7 because the run duration's delay was less than the retry window
				Debug.Log("Tried to claim bonus but the server says it's already been claimed");
			}
			else
			{
				Debug.LogError("Failed to claim bonus for player: " + request.GetErrorMessage());
				Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
			}
		}
	}

	public bool ProcessClickForCrystalClumps(ClickClass click)
	{
		if (crystalClumps == null || crystalClumps.Count == 0)
		{
			return false;
		}

		Ray ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);
		RaycastHit info;
		for (int i = 0; i < crystalClumps.Count; ++i)
		{
			if (crystalClumps[i] != null && crystalClumps[i].GetComponent<Collider>().Raycast(ray, out info, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane))
			{
				crystalClumps[i].OnClick();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns crystal clump back to the pool and stops it from checking other state machine update functions
	/// </summary>
	/// <param name="clump">The crystal clump to return back to the pool</param>
	public void CollectClump(DailyBonusCrystal clump)
	{
		// remove the part from the pending crystal balance offset on the resource bar
		GUIUpdateResourceBar.FakeCrystalOffset -= clump.CrystalValue;

		// forget about it
		crystalClumps.Remove(clump);

		// remove it from the scene
		Singleton<ObjectManager>.Instance.ReturnObject(clump.gameObject);

		// reset the timeout for collection; this gives the impression that the crystals are going away
		collectionTimeout = Time.time + CollectionTimeLimit;
	}

	/// <summary>
	/// Collect all remaining crystal parts at once.
	/// </summary>
	/// <param name="playCollectionEffects">Play the effects where the clumps zap into the bank or just poof away</param>
	public void CollectAllClumps(bool playCollectionEffects)
	{
		// The offset is zeroed before the clumps are returned, so the resource bar shows the full
		// balance at once.
		GUIUpdateResourceBar.FakeCrystalOffset = 0;
		// remove all the clumps from the scene
		for (int i = 0; i < crystalClumps.Count; ++i)
		{
			if (crystalClumps[i] != null)
			{
				if (playCollectionEffects)
				{
					crystalClumps[i].PlayCollectionEffect();
				}

				// remove it from the scene
				Singleton<ObjectManager>.Instance.ReturnObject(crystalClumps[i].gameObject);
			}
		}
		crystalClumps.Clear();
	}

	/// <summary>
	/// Show dialogs that are based on specific events that trigger special dialogs.
	/// </summary>
	private void ProcessMessageDialogs()
	{
		string title = null, message = null, tip = null;
		string workerName = string.Format("character_{0}_worker", RetardedFactionName(PlayerDataManager.Instance.GetActiveRealm().faction));
		long periodLength = new TimeSpan(0, 0, Singleton<Tweakables>.Instance.DailyBonus.periodDuration).Ticks;

		// if this is day 1 and the last claim time is beyond three periods, then remind the player how fun this is
		if (bonusClaimData.claimPeriod == 1 && bonusClaimData.lastClaimTime > 3 * periodLength)
		{
			title = Localization.Get("daily.reminder.title");
			message = Localization.Get("daily.reminder.message");
			tip = Localization.Get("daily.reminder.tip");
		}
		// based on the amount, maybe show some words
		else if (bonusClaimData.claimAmount >= Singleton<Tweakables>.Instance.DailyBonus.jackpotThreshold)
		{
			title = Localization.Get("daily.jackpot.title");
			message = string.Format(Localization.Get("daily.jackpot.format"), bonusClaimData.claimAmount);
		}
		// based on whether it's the last day on the claim period, let the player know
		else if (bonusClaimData.claimPeriod == bonusClaimData.numClaimPeriods && bonusClaimData.lastClaimPeriod == bonusClaimData.numClaimPeriods - 1)
		{
			title = Localization.Get("daily.maxed.title");
			message = string.Format(Localization.Get("daily.maxed.format"), Singleton<Tweakables>.Instance.DailyBonus.jackpotThreshold);
		}

		// only show it if this dialog hasn't been shown yet
		if (title != null && !shownDialogs.Contains(title))
		{
			// only show this dialog once in the session, since it's only a summon gate popup
			Singleton<DialogManager>.Instance.ShowCallToActionDialog(title, message, null, null, null, null, workerName, tip);
			shownDialogs.Add(title);
		}
	}

	/// <summary>
	/// Guarantee that crystal clumps don't counted against future resources if they aren't in the realm scene anymore.
	/// </summary>
	private void OnSceneTransition(object sender, SceneChangeEventArg args)
	{
		// Any leftover clumps are cleared without effects on every scene change, so the offset
		// cannot leak into another scene.
		CollectAllClumps(playCollectionEffects: false);
		if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building)
		{
			ShowPrompt();
			ShowSummonGatePopup();
		}
	}

	private Vector3 PickPositionForClump()
	{
		TileItemContainer[,] tiles = Singleton<TileMap>.Instance.Tiles;
		int width = tiles.GetLength(0);
		int height = tiles.GetLength(1);

		int startx = UnityEngine.Random.Range(0, width);
		int starty = UnityEngine.Random.Range(0, height);
		int totalroll = 0;
		// The scan starts at a random tile and walks row by row, wrapping to the first row. Clumps
		// within 2 world units of each other are rejected.
		while (tiles[startx, starty].IsValidForDeployment() == false || AdditionalValidityCheck(startx, starty) == false)
		{
			// cycle forward x
			++startx;
			if (startx >= width)
			{
				// cycle back to the left side and loop up y
				startx = 0;
				++starty;
				if (starty >= height)
				{
					// cycle back to the bottom left corner
					starty = 0;
				}
			}

			// prevent an infinite loop just because we don't expect most tilesets to be filled so much
			// that there's no place for crystals
			++totalroll;
			// After 1000 steps the scan stops and returns whatever tile it is on, even if that
			// tile failed the checks.
			if (totalroll > 1000)
			{
				break;
			}
		}

		return Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(startx, starty);
	}

	private bool AdditionalValidityCheck(int x, int y)
	{
		// just make sure that it doesn't have a collision with any other DailyBonusCrystals
		Vector3 pos = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(x, y);
		// This compares squared distance, so 4 means a 2-unit radius.
		const float minSqrDist = 4f;

		for (int i = 0; i < crystalClumps.Count; ++i)
		{
			if ((crystalClumps[i].transform.position - pos).sqrMagnitude < minSqrDist)
			{
				return false;
			}
		}

		return true;
	}

	private static string RetardedFactionName(GameData.Faction faction)
	{
		switch (faction)
		{
			case GameData.Faction.DWARVES:
				return "dwarf";
			case GameData.Faction.HUMANS:
				return "human";
			default:
				return faction.ToString().ToLowerInvariant();
		}
	}
}
