using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Player;
using System;
using UnityEngine.SocialPlatforms;
using MiniJSON;
using GooglePlayGames;

/**
 * Manager to handle all of the Game Center actions.
 */
public class ELNERO_GameCenterManager : Singleton<ELNERO_GameCenterManager>{
	/// <summary>
	/// Set at the end of Init and reset in Start; OnSceneTransition only starts Init while this is
	/// false, so Init runs once per instance.
	/// </summary>
	public bool hasInitCompleted = false;
	/// <summary>
	/// Stops a re-entrant call to Init from starting a second authentication while one Init is
	/// still running.
	/// </summary>
	private bool isInitingNow = false;
	public GameObject GameCirclePrefab;
	
	/// <summary>
	/// Set to GOOGLEPLAY in Init; this is the platform used for the identity lookup and linking in
	/// HandlePostSocialAuth.
	/// </summary>
	private GamePlatform socPlatform;

	public IList<SocialNetworkUser> friends = new ELNERO_List<SocialNetworkUser>();
	
	/**
	 * Indicates whether or not to do any account processing using the Game Center information.
	 * This property is intended to prevent the Game Center from doing automatic logins when a player
	 * might not necessarily be expecting them to happen, and the account processing can be deferred.
	 */
	public bool authProcessingEnabled = false;
	
	/// <summary>
	/// Turned on only after the player account exists, and turned off again by a wrong-account
	/// match or a declined switch; friends load only while it is true.
	/// </summary>
	private bool socialEnabled = false;

	// Stop multiple attempts to authenticate.
	private bool authenticationHandled = false;

	public bool SocialEnabled
	{
		get { return socialEnabled; }
	}
	
	/// <summary>
	/// Authentication is requested only when "gc_disabled" is not 1 and the user is not already
	/// signed in. The result arrives later through playerAuthenticated.
	/// </summary>
	public void Init() {
		if(isInitingNow) {
			return;
		}
		isInitingNow = true;
		Debug.Log("Social: Google Play");
		// Android: Enable debugging output (only recommended for development builds)
		PlayGamesPlatform.DebugLogEnabled = true;
		
		// Android: Activate the Google Play Games platform
		PlayGamesPlatform.Activate();
		
		socPlatform = GamePlatform.GOOGLEPLAY;
		
		// check if the gamecenter functionality has been disabled.
		bool isGcDisabled = GameData.PlayerPrefsKeys.GetIntWithDefault("gc_disabled", 0) == 1;
		if (!isGcDisabled)
		{
			// Only authenticate when the user is not authenticated yet
			if(!IsUserAuthenticated())
			{
				Social.localUser.Authenticate(playerAuthenticated);
			}
		}

		// Set even when authentication was skipped, so a later scene change does not call Init
		// again.
		hasInitCompleted = true;
		isInitingNow = false;
	}
	
	// Use this for initialization
	void Start() {	
		// Kept across scene loads so that authentication callbacks and the coroutines started here
		// keep running after a scene change.
		DontDestroyOnLoad(this);	
		hasInitCompleted = false;

		// Paired with the Unsubscribe in OnDestroy so the dispatcher keeps no handler on a
		// destroyed object.
		Dispatcher.Subscribe<SceneChangeEventArg>(OnSceneTransition);
	}

	protected override void OnDestroy()
	{
		Dispatcher.Unsubscribe<SceneChangeEventArg>(OnSceneTransition);
		base.OnDestroy();
	}
	
	public bool IsUserAuthenticated()
	{
		if(Social.localUser.authenticated)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// Called after a platform module has attempted to process the authentication request.
	/// @param success Indicates whether the login was successful.  A user can cancel the login and return false,
	/// but still have a valid login (i.e. false, but still authenticated).	
	public void playerAuthenticated(bool success)
	{
		// Let player complete authentication first
		if(!authenticationHandled && success != false && IsUserAuthenticated())
		{
			// Set before anything else, so a later successful callback does not run the account
			// processing a second time.
			authenticationHandled = true;
			
			// check android player login first before continue
			string authenticatedPlayerId = Social.localUser.id;
			// With an empty id no account processing runs, but the login event below still fires.
			if (string.IsNullOrEmpty(authenticatedPlayerId))
			{
				//in android, we would like to wait for the player login again to get player id
			}
			else if(authProcessingEnabled)
			{
				StartCoroutine(HandlePostSocialAuth(authenticatedPlayerId));
			}
			
			// Listeners receive GamePlatform.GameCenter here, not socPlatform.
			Dispatcher.FireEvent<LoginCompleteEventArg>(this, new LoginCompleteEventArg(true, GamePlatform.GameCenter, null));
		}
		// new code for when they dont want to sign in, so we use it as a flag.
		else
		{
			// disable GC functionality so we don't repeatedly ask for authentication each time the app launches.
			PlayerPrefs.SetInt("gc_disabled", 1);
		}
	}
	
	/// <summary>
	/// Waits for the session and account, then works out one of three cases: not linked, linked to
	/// this id, or linked to a different id.
	/// </summary>
	private IEnumerator HandlePostSocialAuth(string authenticatedPlayerId) {
		//Wait until GameInitializer has started.
		while(!GameInitializer.Instance.State.IsSessionInitialized) {
			yield return null;
		}
		
		PlayerAccount account = PlayerDataManager.Instance.GetAccount();
		// With no account, socialEnabled stays unchanged and friends are not loaded.
		if(account == null) {
			// Error...something is really wrong here
			yield break;
		}
		
		// Set before the checks below, which can turn it off again.
		socialEnabled = true;
		
		// Determine if the player connecting to Game Center has:
		// (a) a TinyRealms account linked to the Game Center ID
		// (b) no TinyRealms accounts linked
		// (c) a TinyRealms account linked to a different Game Center ID
		
		if(!account.HasIdentity(socPlatform))
		{
			PlayerIdentity socIdentity = new PlayerIdentity(socPlatform, authenticatedPlayerId);
			
			// check if there is an entry for this player on the server
			PlayerAccount socAccount = null;
			using(PlayerAccountLookupRequest request = new PlayerAccountLookupRequest(socIdentity)) {
				request.SendToServer();
				while(!request.IsComplete) {
					yield return null;
				}

				// A null or failed response leaves socAccount null, and the code then takes the
				// linking branch below.
				bool success = request.response != null && request.response.success;
				if(success) {
					socAccount = request.response.account;
				}
			}
			
			// process result of whether account ID matched identity of authenticated user
			if(socAccount != null)
			{
				// An account is already linked to this identity: offer to switch to it
				Coroutine<bool> processResult = MonoBehaviorExt.StartCoroutine<bool>(this, HandleAccountSwitch(account, socAccount));
				yield return processResult.coroutine;
				// The decline path of HandleAccountSwitch yields false, which turns social
				// features off here.
				socialEnabled = processResult.Value;
			}
			else
			{
				// match not found on server. validate authentication by assigning id to account
				PlayerIdentity identity = new PlayerIdentity();
				identity.id = authenticatedPlayerId;
				identity.platform = socPlatform;
				using(UpdatePlayerIdentityRequest request = new UpdatePlayerIdentityRequest(identity, false)) {
					request.SendToServer();
					while(!request.IsComplete) {
						yield return null;
					}

					bool success = request.response != null && request.response.success;
					if(success) {
						// The identity is attached locally only after the server accepts it, so
						// the local account matches what the server stored.
						account.AttachIdentity(identity);
					}
				}
			}
		}
		else if(!account.HasIdentity(socPlatform, authenticatedPlayerId)) {
			// player does not have account match for authenticated Game Center ID: log error and do not assign Game Center friends.
			playerFailedToAuthenticate(socPlatform + " player ID does not match player account");
			
			// Disable Game Center since it is authenticated on a different account
			socialEnabled = false;
			// Allow informational message to be shown only once since its purpose is to simply inform, no player decisions need to be made
			bool hasBeenWarned = GameData.PlayerPrefsKeys.GetIntWithDefault("gc_warn_wrong_account_shown", 0) == 1;
			// The warning only informs the player, so it is shown at most once per install.
			if(!hasBeenWarned)
			{
				string msg = Localization.Get("errdialog.wrongGooglePlay.msg");
				StartCoroutine(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(Localization.Get("errdialog.wrongGameCenter.title"), msg, Localization.Get("errdialog.continue.button"), true));
				// The flag is written as soon as the dialog coroutine starts, not when the player
				// acknowledges it.
				PlayerPrefs.SetInt("gc_warn_wrong_account_shown", 1);
			}
		}
		
		// Only load friends once the user's account is fully set and validated
		if(socialEnabled)
		{
			Social.localUser.LoadFriends(friendsLoaded);
		}
	}

	private void playerFailedToAuthenticate(string error)
	{
		Dispatcher.FireEvent<LoginCompleteEventArg>(this, new LoginCompleteEventArg(false, GamePlatform.GameCenter, error));
	}
	
	private void playerLoggedOut()
	{
	}
	
	/// <summary>
	/// Only profiles flagged isFriend are kept. PlayerID comes from the cached list or from the
	/// server, never from the platform.
	/// </summary>
	private void friendsLoaded(bool success)
	{
		if(IsUserAuthenticated())
		{
			if(success && Social.localUser.friends != null)
			{
				for(int i = 0, count = Social.localUser.friends.Length; i < count; ++i)
				{
					IUserProfile friend = Social.localUser.friends[i];
					if(friend.isFriend)
					{
						SocialNetworkUser fd = new SocialNetworkUser();
						fd.Platform = GamePlatform.GameCenter;
						fd.ID = friend.id;
						fd.Name = friend.userName;
						fd.PictureURL = string.Empty;
						
						friends.Add(fd);
					}
				}
				
								
				// An empty list skips the cache check and the server push, but the count of 0 is
				// still reported below.
				if(friends.Count > 0) {
					// Check against previously saved Game Center friend data (so we dont have to do to server each time)
					string jsonFriends = GameData.PlayerPrefsKeys.GetStringWithDefault("gc_friends", null);
					bool isFriendListSame = true;
					if(string.IsNullOrEmpty(jsonFriends)) {
						isFriendListSame = false;
					} else {
						List<object> encodedFriends = Json.Deserialize(jsonFriends) as List<object>;
						// Different counts mean the list changed, so the full list is pushed
						// again.
						if(encodedFriends.Count != friends.Count) {
							isFriendListSame = false;
						} else {
							IList<SocialNetworkUser> cachedFriends = SocialNetworkUser.CreateFromEncodedList(GamePlatform.GameCenter, encodedFriends);
							Dictionary<string, SocialNetworkUser> cachedFriendMap = new Dictionary<string, SocialNetworkUser>(cachedFriends.Count);
							for(int i = 0; i < cachedFriends.Count; ++i) {
								// Dictionary.Add throws if the cache holds the same ID twice.
								cachedFriendMap.Add(cachedFriends[i].ID, cachedFriends[i]);
								// An entry without a PlayerID means an earlier push did not
								// resolve it, so the whole list is pushed again.
								if(String.IsNullOrEmpty(cachedFriends[i].PlayerID)) {
									// bad data like: new PlayerID (can happen when failed to update friends to server)
									isFriendListSame = false;
								}
							}
							
							for(int i = 0; i < friends.Count; ++i) {
								SocialNetworkUser cachedFriend;
								if(!cachedFriendMap.TryGetValue(friends[i].ID, out cachedFriend) || cachedFriend == null) {
									// bad data, adding new friend (can occur if loading new friend or friend correction didn't complete), so treat it as a mismatch:
									isFriendListSame = false;
								} else {
									// A cached PlayerID is copied even when the lists differ.
									// Example: cached [A,B] and current [A,C] have equal counts, C
									// is missing so the list is pushed, and A keeps its cached
									// PlayerID.
									friends[i].PlayerID = cachedFriend.PlayerID;
								}
							}
						}
					}
					
					// Pushing only on a mismatch avoids a server call on every load.
					if(!isFriendListSame) {
						// Step 1)  Push the current list of GameCenter friends to the server, which will return back the corrected list with Player Ids associated with the friends
						StartCoroutine(pushFriendsToServer(friends));
					}
				}
				
				Singleton<BIManager>.Instance.SetFriendCount(GamePlatform.GameCenter, friends.Count);
			}
			
		}
	}
	
	/// <summary>
	/// The cache is written only when the server returns a non-empty list. Otherwise the old cache
	/// stays, and the next load compares against it.
	/// </summary>
	private IEnumerator pushFriendsToServer(IList<SocialNetworkUser> gcFriends) {
		using(UpdateFriendRequest request = new UpdateFriendRequest(gcFriends)) {
			request.SendToServer();
			while(!request.IsComplete) {
				yield return null;
			}
			
			bool success = request.response != null && request.response.success;
			if(success) {
				if(request.response.friends != null && request.response.friends.Count > 0) {
					// Step 2: Now update info in cached gcFriends, update it, and then save local
					Dictionary<string, SocialNetworkUser> cachedFriendMap = new Dictionary<string, SocialNetworkUser>(gcFriends.Count);
					for(int i = 0; i < gcFriends.Count; ++i) {
						cachedFriendMap.Add(gcFriends[i].ID, gcFriends[i]);
					}
					
					int friendServerCount = request.response.friends.Count;
					for(int i = 0; i < friendServerCount; ++i) {
						SocialNetworkUser snu = request.response.friends[i];
						SocialNetworkUser cachedUser = null;
						// Server entries whose ID is not in gcFriends are ignored.
						if(cachedFriendMap.TryGetValue(snu.ID, out cachedUser)) {
							cachedUser.PlayerID = snu.PlayerID;
						}
					}
					
					// Every entry is saved, including those the server did not return. Their
					// PlayerID may be empty, which forces another push on the next load.
					List<object> encodedFriends = SocialNetworkUser.CreateEncodedList(gcFriends);
					PlayerPrefs.SetString("gc_friends", Json.Serialize(encodedFriends));
					// Flushes to disk now, so the cache survives if the app is killed.
					PlayerPrefs.Save();
				}
			}
		}
	}
	
	private void loadPlayerDataFailed(string error)
	{
	}
	
	private void profilePhotoLoaded(string path)
	{
	}

	private void profilePhotoFailed(string error)
	{
	}
	
	/**
	 * Handles the case where the currently authenticated Game Center account does not match the currently
	 * logged into TinyRealms account by prompting the user and offering to switch TinyRealms accounts so
	 * the user can have their existing progress.
	 */
	private IEnumerator HandleAccountSwitch(PlayerAccount currentAccount, PlayerAccount gcAccount) {
		// 1) Wait until we are back in the Lobby or the hero selection screen if this is for new account creation
		while(SceneManager.Instance.CurrentGameScene != GameScene.RealmView && 
			  SceneManager.Instance.CurrentGameScene != GameScene.CreateFactionView)
		{
			// The prompt is only shown in the realm view or the faction creation view, polling
			// once per frame until one is active.
			yield return null;
		}

		// 2) Prompt the player to ask about switching accounts   
		GameInitializer.Instance.PauseInitialization();
		
		// Subscribed before the alert is shown so that no click is missed. The handler removes
		// itself after one click.
		Prime31.EtceteraAndroidManager.alertButtonClickedEvent += EtceteraAlertButtonClicked;
		// Reset so that a result left over from an earlier prompt is not read as this answer.
		promptResult = DialogPromptResult.Undefined;
		string title = LanguageManager.TryAndGetLocString("errdialog.accountswitch.prompt.title", "Existing Account Detected");
		string msg = "We have found an existing Tiny Realms account linked to your Game Center account.  Would you like to use that account instead?";
		msg = LanguageManager.TryAndGetLocString("errdialog.accountswitch.prompt.googlePlay", msg);
		// Kept in a field because the click handler identifies Yes by comparing against this
		// label.
		okButton = LanguageManager.TryAndGetLocString("errdialog.accountswitch.prompt.ok.button", "Yes");
		noButton = LanguageManager.TryAndGetLocString("errdialog.accountswitch.prompt.no.button", "No");
		Prime31.EtceteraAndroid.showAlert(title, msg, okButton, noButton);	
		
		while(promptResult == DialogPromptResult.Undefined) {
			yield return null;
		}

		// On Yes, initialization stays paused and only a restart dialog follows.
		// ResumeInitialization is called only on the No path.
		if(promptResult == DialogPromptResult.Yes) {
			// 3) do Account Switch and WAIT
			using(AccountSwitchRequest request = new AccountSwitchRequest(currentAccount, gcAccount)) {
				request.SendToServer();
				while(!request.IsComplete) {
					yield return null;
				}
				
				bool success = request.response != null && request.response.success;
				if(success)	{
					title = LanguageManager.TryAndGetLocString("errdialog.accountswitch.title", "Account Switch");
					msg = LanguageManager.TryAndGetLocString("errdialog.accountswitch.msg", "Your Tiny Realms account has been updated.  Please restart the game for the changes to take effect");
					string button = LanguageManager.TryAndGetLocString("errdialog.restart.button", "Restart!");
					// show success dialog
					Singleton<ErrorSystemManager>.Instance.ShowRestartDialog(title, msg, button, true);
				} else {
					//Should simply restart the game.  
					title = LanguageManager.TryAndGetLocString("errdialog.accountswitch.fail.title", "Account Switch");
					msg = LanguageManager.TryAndGetLocString("errdialog.accountswitch.fail.msg", "There was an error while updating your account.  Please restart the game and try again.  Sorry!");
					string button = LanguageManager.TryAndGetLocString("errdialog.restart.button", "Restart!");
					// show initial failure dialog
					Singleton<ErrorSystemManager>.Instance.ShowRestartDialog(title, msg, button, false);
				}
			}
		} else {			
			// 4) Otherwise, resume initialization and keep Game Center disabled
			GameInitializer.Instance.ResumeInitialization();
			// Declining also stops future launches from authenticating at all.
			PlayerPrefs.SetInt("gc_disabled", 1);
			PlayerPrefs.Save();
			yield return false;
		}
	}
	
	// The button labels of the current dialog prompt
	private string okButton;
	private string noButton;
	
	// Indicate which button was pushed
	private enum DialogPromptResult { Yes, No, Undefined};

	private DialogPromptResult promptResult = DialogPromptResult.Undefined;
	
	/// <summary>
	/// Removing the handler first means only the first click after showAlert counts.
	/// </summary>
	private void EtceteraAlertButtonClicked(string button) {
		Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= EtceteraAlertButtonClicked;
		
		// Matching is case-insensitive. Any other label, including noButton, counts as No.
		if(okButton.Equals(button, StringComparison.OrdinalIgnoreCase)) {
			promptResult = DialogPromptResult.Yes;
		} else {
			promptResult = DialogPromptResult.No;
		}
	}
	
	/// <summary>
	/// Only one update coroutine runs at a time. The flag is cleared at the end of
	/// updateachievements.
	/// </summary>
	public void UpdateAchievements()
	{
		if(!achievementCoroutineActive)
		{
		   achievementCoroutineActive = true;
		   StartCoroutine(updateachievements());
		}
	}

	private bool achievementsLoadingStarted = false;
	private bool achievementsLoaded = false;
	private bool achievementCoroutineActive = false;
	private IEnumerator updateachievements()
	{
		// Until the user is authenticated this keeps waiting every frame, so the flag stays set
		// and further calls do nothing.
		while(!achievementsLoaded)
		{
			if(!achievementsLoadingStarted)
			{
				if(UnityEngine.Social.localUser.authenticated)
				{
				   TryLoadAchievements();
				}
			}
			yield return null;
		}
		
		
		IList<GameData.AchievementTemplate> allCheevoTemplates = ResourceManager.Instance.TemplateDatabase.LookupAllAchievements();

		for(int i = 0; i < allCheevoTemplates.Count; i++)
		{
			GameData.AchievementTemplate template = allCheevoTemplates[i];

			// Levels are read at indexes 1 to 3, so achievementLevels must have at least four
			// entries.
			for(int level = 1; level <= 3; level++)
			{
				GameData.AchievementLevelInfo info = template.achievementLevels[level];
				string id = info.ID();
				// Levels with an empty ID have no platform achievement and are skipped.
				if(id != string.Empty)
				{	
					IAchievement cheevo;
					// Achievements the platform did not return are created fresh with 0% progress.
					if(SocialAchievementData.ContainsKey(id) == false)
					{
						cheevo = UnityEngine.Social.CreateAchievement();
						cheevo.id = id;
					}
					else
					{
						cheevo = SocialAchievementData[id];
					}

					GarleVel.Player.PlayerAccount account = PlayerDataManager.Instance.GetAccount();
					int curStatValue = account.stats.GetInt(template.statKey, 0);
					int neededStatValue = info.requiredValue;
					
					// Example: a stat of 30 against a required 120 gives 25. A stat of 200 clamps
					// to 100. A required value of 0 with a positive stat gives +Infinity, which
					// clamps to 100.
					float percent = Mathf.Clamp(((float)curStatValue * 100) / neededStatValue, 0, 100);
					
					// Unchanged progress and zero progress are never reported.
					if(percent != cheevo.percentCompleted && percent != 0)
					{
						cheevo.percentCompleted = 0;
					    cheevo.ReportProgress((bool b)=>{CheevoCallback();});
						cheevo.percentCompleted = percent;
					    cheevo.ReportProgress((bool b)=>{CheevoCallback();});
					}
				}
			}
			
		}	

		achievementCoroutineActive = false;
	}
	
	public void CheevoCallback()
	{
	}
	
	private void TryLoadAchievements()
	{
		if(!achievementsLoaded)
		{
		   if(UnityEngine.Social.localUser.authenticated)
		   {
			  // Set before the request so the polling loop does not request again on the next
			  // frame.
			  achievementsLoadingStarted = true;
		      UnityEngine.Social.LoadAchievements(AchievementloadCallback);
		   }	
		}
	}
	
	private IDictionary<string, IAchievement> SocialAchievementData = new Dictionary<string, IAchievement>();
	
	/// <summary>
	/// A null array still marks loading as done, so every achievement is then created fresh.
	/// </summary>
	private void AchievementloadCallback(IAchievement[] achievements)
	{
		if(achievements != null)
		{
		  for(int i = 0; i < achievements.Length; i++)
		  {
			// The indexer overwrites a repeated ID instead of throwing.
			SocialAchievementData[achievements[i].id] = achievements[i];
		  }
		}
		
		achievementsLoaded = true;
	}	

    /// <summary>
    /// Init is triggered by a scene change only before the first Init, when the FUX manager is
    /// absent or complete, and in the base-building state.
    /// </summary>
    public void OnSceneTransition(object sender, SceneChangeEventArg args)
    {
        if (!hasInitCompleted && (!Singleton<FUXManager>.Exists() || (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.IsComplete))
            && Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building)
        {
            StartCoroutine(InitFromCoroutine());
        }
    }

    private IEnumerator InitFromCoroutine()
    {
        Init();
        yield return null;
    }
}
