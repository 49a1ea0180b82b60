using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Prime31;
using GarleVel.Player;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class FacebookManager : Singleton<FacebookManager> {
    #region Declarations

    [Serializable]
    public class FacebookStoryData {
        public bool disableStories;
        public string defaultLinkURL;
        public string defaultImageFilename;
        public string actionLinkNameLocKey;
        public List<FacebookStoryProcessor.FacebookFeedStory> stories;
    }

    public enum LoginStatus {
        UNDEFINED,
        IN_PROGRESS,
        SUCCESS,
        CANCELLED,
        ERROR,
        DISCONNECTED,
    }

    #endregion
    #region Members

    #region External

    public FacebookStoryData FacebookStories;
    public IList<SocialNetworkUser> friends = new ELNERO_List<SocialNetworkUser>();

    #endregion
    #region Internal

    private LoginStatus loginStatus = LoginStatus.UNDEFINED;
    private FacebookConnectStatusCallback connectCallback;
    private FacebookDisconnectStatusCallback disconnectCallback;

    public SocialNetworkUser loggedInUser;
    private bool performedFbLogin = false;
    private bool waitingForFriendCallback;
    private FacebookStoryProcessor facebookStoryProcessor = new FacebookStoryProcessor();

    #endregion

    #endregion
    #region Properties

    public LoginStatus Status {
        get { return loginStatus; }
    }

    public bool FinishedLoadingFriends {
        get { return !this.waitingForFriendCallback; }
    }

    #endregion

    #region Behavior Methods

    protected override void SingletonAwake() {
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Stories are switched off just before they are checked, so the story processor never starts
    /// here.
    /// </summary>
    public void Init() {
        FacebookStories.disableStories = true;   // story post (copy and/or images) have not yet been defined

        if (!FacebookStories.disableStories) {
            facebookStoryProcessor.Start();
        }
        
        debugLoggingEnabled=true;
            
        debug("FacebookManager: Initializing Facebook SDK");

        FB.Init(OnInitComplete);
    }

    public void OnInitComplete() {
        debug("FacebookManager: Facebook Init complete");
        
        // Record FB App Start
        debug("Log app activated event with Facebook API");
        FB.AppEvents.LogEvent(FBAppEventName.ActivatedApp);
        
        // Now that the Facebook SDK is fully initialised we can check this log detach if the player does not want a connection.
        // We also use this point to detach Player Prefs if the Player decides to sign out from within the game.
        if (GameData.PlayerPrefsKeys.GetIntWithDefault("fb_connected", 0) == 1) {
            debug("the player has previously logged into Facebook on this device so we are safe to automatically log them in now.");
            StartCoroutine(ConnectInHomeRealm(null));
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        facebookStoryProcessor.Stop();
    }

    private IEnumerator loginToFacebook() {
        debug("FacebookManager: Start FB Login");

        loginStatus = LoginStatus.IN_PROGRESS;
        yield return null;

        FB.Login("public_profile,email,user_friends", LoginCallback);
        // LoginCallback moves the status out of IN_PROGRESS; if it never runs, this coroutine
        // waits forever and the connect callback never fires.
        while (loginStatus == LoginStatus.IN_PROGRESS) {
            yield return null;
        }

        if (loginStatus == LoginStatus.SUCCESS) {
            // There's a potential for the player to have played offline and then
            // logged into Facebook. This will cause PlayerDataManager to attempt
            // to push the player's data to the server twice, once from their login
            // and once from the session init. We need to ensure that the session has
            // already been initialized.
            while (!GameInitializer.Instance.State.IsSessionInitialized) {
                yield return null;
            }

            // Notify the Player of the successful login before updating the server
            Dispatcher.FireEvent(this, new LoginCompleteEventArg(true, GamePlatform.Facebook));

            // Flag the PlayerPrefs indicating the player is currently logged in.
            debug("FacebookManager: Save FB connection status");
            PlayerPrefs.SetInt("fb_connected", 1);
            // Install activation is sent only once per device, tracked by its own PlayerPrefs key.
            if (GameData.PlayerPrefsKeys.GetIntWithDefault("fb_install_tracked", 0) != 1) {
                FB.ActivateApp();
                PlayerPrefs.SetInt("fb_install_tracked", 1);
            }
            PlayerPrefs.Save();

            performedFbLogin = true;
            LoadSocialNetworkData();
        }
        else {
            // Notify the Player of the failure to login
            Dispatcher.FireEvent(this, new LoginCompleteEventArg(false, GamePlatform.Facebook, loginStatus.ToString()));
        }

        // Notify the caller that the login (or login failure) has completed.
        if (connectCallback != null) {
            connectCallback(loginStatus);
        }
        connectCallback = null;
    }

    public bool IsConnected() {
        debug(string.Format("FacebookManager:  Connection status:  FB: {0}, user: {1}", FB.IsLoggedIn, (loggedInUser != null ? loggedInUser.ID : "null")));
        return FB.IsLoggedIn && loggedInUser != null;
    }

    private void LoginCallback(FBResult result) {
        if (result.Error != null) {
            // There was a problem logging in.
            loginStatus = LoginStatus.ERROR;

            Debug.LogWarning("Failed to login to Facebook: " + result.Error);
        }
        else if (!FB.IsLoggedIn) {
            // If we reach here without encountering an error, the player cancelled the login
            loginStatus = LoginStatus.CANCELLED;
            Debug.LogWarning("Login cancelled by Player");
        }
        else {
            // Login successful. Just be sure not to duplicate this effort.
            if (loginStatus == LoginStatus.SUCCESS) {
                return;
            }

            loginStatus = LoginStatus.SUCCESS;
            debug("FacebookManager: FB Login was successful!");
        }
    }

    private IEnumerator ConnectInHomeRealm(FacebookConnectStatusCallback callback = null) {
        while (SceneManager.Instance.CurrentGameScene != GameScene.RealmView) {
            yield return null;
        }
        ConnectToFacebook(callback);
    }

    public void ConnectToFacebook(FacebookConnectStatusCallback callback = null) {
        connectCallback = callback;
        if (!FB.IsLoggedIn) {
            debug("FB plugin doesn't think we are logged int, perform login action");
            StartCoroutine(loginToFacebook());
        }
        else {
            debug("FacebookManager: FB plugin thinks we are already logged in, load some data");
            LoadSocialNetworkData();
            if (connectCallback != null) {
                connectCallback(LoginStatus.SUCCESS);
                connectCallback = null;
            }
        }
    }

    private void LoadSocialNetworkData() {
        bool loadFromApi = false;

        // check for reload timeout, ticks in UTC
        string refreshTickValue = GameData.PlayerPrefsKeys.GetStringWithDefault("fb_lastdataload", "0");
        long refreshTickValueLong = 0;
        if(Int64.TryParse(refreshTickValue, out refreshTickValueLong))
        {
            // A negative value skips the age check and falls back to the cache checks.
            if(refreshTickValueLong >= 0)
            {
                DateTime previousAPIAttempt = new DateTime(refreshTickValueLong, DateTimeKind.Utc);
                DateTime currentDate = DateTime.UtcNow;
                
                TimeSpan diff = currentDate - previousAPIAttempt;
                
                double totalHoursDiff = diff.TotalHours;
                
                if(totalHoursDiff > 24)
                {
                    loadFromApi=true;
                }            
            }  
        }

        // try loading from our cached copy
        if(!loadFromApi)
        {
            string userData = GameData.PlayerPrefsKeys.GetStringWithDefault("fb_userdata", null);
            if(string.IsNullOrEmpty(userData))
            {
                loadFromApi = true;
            }
            else
            {
                try {
                    debug("FacebookManager: Try and load FB user from cache");
                    Dictionary<string, object> json = MiniJSON.Json.Deserialize(userData) as Dictionary<string, object>;
                    loggedInUser = new SocialNetworkUser(GamePlatform.Facebook, json);
                    debug("FacebookManager: Logged in user is defined");
                }
                catch(Exception ex)
                {
                    debug("FacebookManager: Failed to load user data from PlayerPrefs: " + ex.Message + " - " + userData);
                    loadFromApi = true;                
                }                
            }
        }

        // try loading from our cached copy
        if(!loadFromApi)
        {
            string userFriends = GameData.PlayerPrefsKeys.GetStringWithDefault("fb_friends", null);
            // A missing friends cache is not treated as an error, so the user can be restored from
            // cache with an empty friend list.
            if(!string.IsNullOrEmpty(userFriends))
            {
                try
                {
                    debug("FacebookManager: Try and load FB friends from cache");
                    List<object> json = MiniJSON.Json.Deserialize(userFriends) as List<object>;
                    friends = SocialNetworkUser.CreateFromEncodedList(GamePlatform.Facebook, json);      
                }
                catch(Exception ex)
                {
                    debug("FacebookManager: Failed to load friend data from PlayerPrefs: " + ex.Message + " - " + userFriends);
                    loadFromApi = true;           
                }                 
            }
        }
        
        // load data from Facebook Graph API
        if(loadFromApi)
        {
            debug("FacebookManager: Try and load FB data via FB API");
        
            // Load player and friend data from Facebook
            LoadPlayerInfo();
            LoadFriends();
        
            // record the current time as last load so we can timeout the refresh cycle
            PlayerPrefs.SetString("fb_lastdataload", DateTime.UtcNow.Ticks.ToString());
            PlayerPrefs.Save();
        }
        
        // having loaded from persistant cache or via API set the total FB friends for BI tracking
        Singleton<BIManager>.Instance.SetFriendCount(GamePlatform.Facebook, friends.Count);
    }

    /// <summary>
    /// Method for getting users basic info
    /// </summary>
    private void LoadPlayerInfo() {
        Debug.Log("Loading Player Data!");
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["fields"] = "id,name,email,gender,picture.type(square)";
        try {
            FB.API("/me", Facebook.HttpMethod.GET, playerInfoCallback, parameters);
        }
        catch(Exception ex) {
            Debug.LogError("Failed to load player data: " + ex.Message);
        }
    }

    private IEnumerator AttachFbIdentityToAccount() {
        // Needs an explicit login this run plus a loaded user; an automatic restore with an
        // existing session never attaches the identity.
        if (performedFbLogin && loggedInUser != null) {
            // Attach FB Identity to Player Account
            PlayerIdentity identity = new PlayerIdentity();
            identity.id = loggedInUser.ID;
            identity.platform = GamePlatform.Facebook;

            // Skips the server call when the account already holds this identity.
            if (PlayerDataManager.Instance.GetAccount().HasIdentity(identity)) {
                yield break;
            }

            using (UpdatePlayerIdentityRequest request = new UpdatePlayerIdentityRequest(identity, false)) {
                request.SendToServer();
                while (!request.IsComplete) {
                    yield return null;
                }

                bool success = request.response != null && request.response.success;
                if (success) {
                    debug("FacebookManager: FB user successfully attached to account");
                    PlayerDataManager.Instance.GetAccount().AttachIdentity(identity);
                }
                else {
                    Debug.LogError(string.Format("Failed to update player account with identity [{0}]: {1}", identity, request.GetErrorMessage()));
                }
            }
        }
    }

    /// <summary>
    /// Method called after the Facebook data for basic info callback has finished being called.
    /// </summary>
    /// <param name="result"></param>
    private void playerInfoCallback(FBResult result) {
        // Log any errors.
        if (string.IsNullOrEmpty(result.Error) == false) {
            debug("FacebookManager: Failed to load FB user data: " + result.Error);
        }

        // if no errors, assign the user details
        if (string.IsNullOrEmpty(result.Text) == false) {
            Debug.Log("playerInfoCallback: " + result.Text);
            try {
                Dictionary<string, object> json = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result.Text);

                loggedInUser = SocialNetworkUser.CreateFromFacebookAPIData(json);

                debug("FacebookManager: loggedInuser defined");
                
                // store as cache on the device
                PlayerPrefs.SetString("fb_userdata",MiniJSON.Json.Serialize(loggedInUser.Encode()));
                PlayerPrefs.Save();                
            }
            catch(Exception ex) {
                Debug.LogError(string.Format("Failed to parse user data: {0} [{1}]", ex.Message, result.Text));
            }
            
            // Runs even if parsing failed, and then relies on whatever loggedInUser already held.
            StartCoroutine(AttachFbIdentityToAccount());
        }
        else {
            Debug.LogError("No data returned with response");
        }
    }

    /// <summary>
    /// Method for getting users friends list
    /// </summary>
    private void LoadFriends() {
        debug("FacebookManager: Facebook: Loading Friends!");
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["fields"] = "id,name,picture.type(square)";
        try {
            // Set before the call so FinishedLoadingFriends stays false until friendCallback runs;
            // if FB.API throws, the flag stays set.
            waitingForFriendCallback = true;
            FB.API("/me/friends", Facebook.HttpMethod.GET, friendCallback, parameters);
        }
        catch(Exception ex) {
            Debug.LogError("Failed to load FB friends: " + ex.Message);
        }
    }

    /// <summary>
    /// Method called after the Facebook data for friends callback has finished being called.
    /// </summary>
    /// <param name="result"></param>
    private void friendCallback(FBResult result) {
        waitingForFriendCallback = false;

        // Log any errors.
        if (string.IsNullOrEmpty(result.Error) == false) {
            debug("FacebookManager: Failed to load FB friend data: " + result.Error);
        }

        // if no errors, assign the user details
        if (string.IsNullOrEmpty(result.Text) == false) {
            Debug.Log("friendCallback: " + result.Text);

            try {
                Dictionary<string, object> json = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result.Text);

                object data = null;
                if (json.TryGetValue("data", out data)) {
                    List<object> friendData = data as List<object>;
                    // Replaces the whole list, so references to the old list do not see the new
                    // friends.
                    friends = new ELNERO_List<SocialNetworkUser>();

                    for (int i = 0; i < friendData.Count; i++) {
                        Dictionary<string, object> friendDataIndex = friendData[i] as Dictionary<string, object>;
                        if (friendDataIndex != null) {
                            this.friends.Add(SocialNetworkUser.CreateFromFacebookAPIData(friendDataIndex));
                        }

                    }

                    // now that the friend list is filled from the API, report the total FB friends for BI tracking
                    Singleton<BIManager>.Instance.SetFriendCount(GamePlatform.Facebook, friends.Count);

                    // compare against the cached copy to decide whether the server needs an update
                    if (friends.Count > 0) {
                        // load friends that we have already post up to the server
                        string cachedFriends = GameData.PlayerPrefsKeys.GetStringWithDefault("fb_friends", null);
                        bool serverUpToDate = true;
                        if (string.IsNullOrEmpty(cachedFriends)) {
                            serverUpToDate = false;
                        } else {
                            List<object> loadedEncodedFriends = MiniJSON.Json.Deserialize(cachedFriends) as List<object>;

                            // no point in going any further in determining whther changes have been made if the friend count is different
                            if (loadedEncodedFriends.Count != this.friends.Count) {
                                Debug.Log("FB friend count changed: Player Prefs: " + loadedEncodedFriends.Count + ", From FB: " + this.friends.Count);
                                serverUpToDate = false;
                            } else {

                                // decode what we've previously seen and cah ed on the server
                                IList<SocialNetworkUser> loadedFriends = SocialNetworkUser.CreateFromEncodedList(GamePlatform.Facebook, loadedEncodedFriends);

                                // add them to the lookup map
                                Dictionary<string, SocialNetworkUser> freindMap = new Dictionary<string, SocialNetworkUser>(loadedFriends.Count);
                                for (int i = 0; i < loadedFriends.Count; i++) {
                                    // Add throws on a duplicate cached ID, and the outer catch
                                    // then drops the whole update.
                                    freindMap.Add(loadedFriends[i].ID, loadedFriends[i]);

                                    // flag an update on the server if we do not have a PlayerID for any user we read in from FB
                                    if (string.IsNullOrEmpty(loadedFriends[i].PlayerID)) {
                                        serverUpToDate = false;
                                    }
                                }

                                // now update the source so that we can decide on whether to save to the server
                                for (int i = 0; i < this.friends.Count; i++) {
                                    SocialNetworkUser cachedFriend = null;
                                    // A friend missing from the cache forces a push; known friends
                                    // keep their cached PlayerID.
                                    if (!freindMap.TryGetValue(friends[i].ID, out cachedFriend) || cachedFriend == null) {
                                        serverUpToDate = false;
                                    } else {
                                        friends[i].PlayerID = cachedFriend.PlayerID;
                                    }
                                }

                            }
                        }
                        if (!serverUpToDate) {
                            this.StartCoroutine(this.pushFriendsToServer(friends));
                        }
                    }
                }

            } catch (Exception ex) {
                Debug.LogError(string.Format("Failed to parse user data: {0} [{1}]", ex.Message, result.Text));
            }
        } else {
            Debug.LogError("No data returned with response");
        }
    }

    /// <summary>
    /// The friends cache is written only when the server returns friend data, so a push with no
    /// returned friends repeats on the next load.
    /// </summary>
    private IEnumerator pushFriendsToServer(IList<SocialNetworkUser> fbFriends) {
        using (UpdateFriendRequest request = new UpdateFriendRequest(fbFriends)) {
            request.SendToServer();
            while (!request.IsComplete) {
                yield return null;
            }

            bool success = request.response != null && request.response.success;
            if (success) {
                debug("FacebookManager: Successfully updated friends on the server");

                // If more info was returned back, update our friends list
                if (request.response.friends != null && request.response.friends.Count > 0) {
                    debug("FacebookManager: Update the playerIDs of " + request.response.friends.Count + " FB friends");
                    Dictionary<string, SocialNetworkUser> cachedFriendMap = new Dictionary<string, SocialNetworkUser>(friends.Count);
                    for (int i = 0; i < friends.Count; i++) {
                        // Add throws on a duplicate ID in the fresh list, which stops the cache
                        // update.
                        cachedFriendMap.Add(friends[i].ID, friends[i]);
                    }

                    for (int i = 0; i < request.response.friends.Count; i++) {
                        SocialNetworkUser snu = request.response.friends[i];

                        SocialNetworkUser cachedUser = null;
                        // Only friends the server returns get a new PlayerID; others keep what
                        // they had.
                        if (cachedFriendMap.TryGetValue(snu.ID, out cachedUser)) {
                            cachedUser.PlayerID = snu.PlayerID;
                        }
                    }

                    // store as cache on the device
                    List<object> encodedFriends = SocialNetworkUser.CreateEncodedList(friends);

                    PlayerPrefs.SetString("fb_friends", MiniJSON.Json.Serialize(encodedFriends));
                    PlayerPrefs.Save();
                }
            } else {
                debug("FacebookManager: Failed to update friend list on the GameServer: " + request.GetErrorMessage());
            }
        }
    }

    /**
    * Brief: Removes the Facebook ID from the Player stored in the account on disconnect.
    */
    private IEnumerator DetachIdentityFromAccount() {
        // Needs the user still set, so DisconnectFromFacebook must start this before it clears
        // loggedInUser.
        if (loggedInUser != null) {
            // Detach FB Identity from Player Account
            PlayerIdentity identity = new PlayerIdentity();
            identity.id = loggedInUser.ID;
            identity.platform = GamePlatform.Facebook;

            using (UpdatePlayerIdentityRequest request = new UpdatePlayerIdentityRequest(identity, true)) {
                request.SendToServer();
                while (!request.IsComplete) {
                    yield return null;
                }

                bool success = request.response != null && request.response.success;
                if (success) {
                    debug("FacebookManager: FB user successfully removed from account");
                }
                else {
                    Debug.LogError(string.Format("Failed to remove identity [{0}]: {1} from player account", identity, request.GetErrorMessage()));
                }
            }
        }

        if (disconnectCallback != null) {
            disconnectCallback();
        }
        disconnectCallback = null;
    }

    public void DisconnectFromFacebook(FacebookDisconnectStatusCallback callback) {
        disconnectCallback = callback;
        Debug.Log("Disconnecting from FB");
        // Remove PlayerPrefs which indicate we're logged in locally.
        PlayerPrefs.DeleteKey("fb_connected");
        PlayerPrefs.DeleteKey("fb_friends");
        PlayerPrefs.DeleteKey("fb_lastdataload");
        PlayerPrefs.DeleteKey("fb_userdata");
        PlayerPrefs.Save();

        FB.Logout();

        // The coroutine runs until its first yield, copying the user's ID into the request, before
        // loggedInUser is cleared below.
        StartCoroutine(DetachIdentityFromAccount());

        debug("FacebookManager: setting logged in user to null");
        // friendCallback or playerInfoCallback may still arrive after this and fill the user or
        // friends again.
        loggedInUser = null;

        loginStatus = LoginStatus.UNDEFINED;

        // remove all the cached friends data
        this.friends.Clear();
    }

    #endregion

}
