/*
 * Keeps chat messages per room for one scene-wide controller, fetching them from the server in a
 * coroutine and merging new ones by id. RequestMessages prevents overlapping polls and skips rooms
 * that hold a placeholder message. SendAndRequestMessages posts an optional message, merges into
 * or replaces the room's list, and raises MessageArrived. While listening, the WatchdogTimer set
 * up in SingletonAwake triggers a fetch every pollingPeriod seconds; while not listening, Update
 * only asks every 30 seconds whether newer messages exist. The lazily built placeholder messages
 * are compared by reference to tell whether a room is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;

public class ChatController : Singleton<ChatController>
{
    private const string CHAT_ADMIN_KEY = "chat.administrator";
    private const string CHAT_DISABLED_KEY = "chat.message.disabled";
    private const string CHAT_BANNED_KEY = "chat.message.banned";
    private const string CHAT_ACCESS_DENIED_KEY = "chat.message.access_denied";
    private const string CHAT_WRONG_BGREALM_KEY = "chat.message.wrong_realm";
    private const string CHAT_NO_GUILD_KEY = "chat.message.no_guild";
    private const string CHAT_NO_GUILD_REQ_SH_LEVEL_KEY = "chat.message.no_guild_req_level";

    // The max number of news messages we will retrieve from the server.
    public const int MESSAGE_COUNT = 20;
    public const string GLOBAL_ROOM = "global";
    /// <summary>
    /// SendAndRequestMessages never sends this room to the server; it answers it with the
    /// invalid-channel error instead.
    /// </summary>
    public const string NO_GUILD_ROOM = "gld-none";

    public float pollingPeriod = 10;

    /// <summary>
    /// Messages by room name. Each list is re-sorted by time after a merge, and a list holding any
    /// placeholder below marks its room as disabled.
    /// </summary>
    private Dictionary<string, List<ChatMessage>> rooms = new Dictionary<string, List<ChatMessage>>();

    /// <summary>
    /// Each placeholder is built on first use and cached, so it keeps one id and one reference for
    /// the life of the controller. IsRoomDisabled and GetMessages depend on that identity.
    /// </summary>
    private ChatMessage _SERVER_ERROR;
    private ChatMessage SERVER_ERROR
    {
        get
        {
            if (this._SERVER_ERROR == null)
            {
                this._SERVER_ERROR = new ChatMessage(
                    Guid.NewGuid().ToString("N"),
                    string.Empty,
                    Localization.Get(CHAT_ADMIN_KEY),
                    string.Empty,
                    -1,
                    -1,
                    Localization.Get(CHAT_DISABLED_KEY),
                    ServerTime.LocalTimeToServerMs(ServerTime.ServerNow));
            }
            return this._SERVER_ERROR;
        }
    }

    private ChatMessage _CLIENT_BANNED;
    private ChatMessage CLIENT_BANNED
    {
        get 
        {
            if (this._CLIENT_BANNED == null)
            {
                this._CLIENT_BANNED = new ChatMessage(
                    Guid.NewGuid().ToString("N"),
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    -1,
                    -1,
                    Localization.Get(CHAT_BANNED_KEY),
                    int.MinValue); 
            }
            return this._CLIENT_BANNED;
        }
    }

    private ChatMessage _ACCESS_DENIED;
    private ChatMessage ACCESS_DENIED
    {
        get
        {
            if (this._ACCESS_DENIED == null)
            {
                this._ACCESS_DENIED = new ChatMessage(
                    Guid.NewGuid().ToString("N"),
                    string.Empty,
                    Localization.Get(CHAT_ADMIN_KEY),
                    string.Empty,
                    -1,
                    -1,
                    Localization.Get(CHAT_ACCESS_DENIED_KEY),
                    int.MinValue);
            }
            return this._ACCESS_DENIED;
        }
    }

    private ChatMessage _WRONG_BGREALM;
    private ChatMessage WRONG_BGREALM
    {
        get
        {
            if (this._WRONG_BGREALM == null)
            {
                this._WRONG_BGREALM = new ChatMessage(
                    Guid.NewGuid().ToString("N"),
                    string.Empty,
                    Localization.Get(CHAT_ADMIN_KEY),
                    string.Empty,
                    -1,
                    -1,
                    Localization.Get(CHAT_WRONG_BGREALM_KEY),
                    int.MinValue);
            }
            return this._WRONG_BGREALM;
        }
    }

    private ChatMessage _NO_GUILD;
    private ChatMessage NO_GUILD
    {
        get
        {
            string noGuildMessage = null;

            if (this._NO_GUILD == null)
            {
                // The stronghold-level text is used only when the resource, player and realm data
                // are ready and a guild hall template exists for the active realm's faction;
                // otherwise the plain no-guild text is used. Because the message is cached,
                // whichever text is built first stays.
                if (ResourceManager.Instance != null && 
                    PlayerDataManager.Exists() && PlayerDataManager.Instance.GetActiveRealm() != null)
                {
                    GameData.BuildingTemplate guildhallTemplate = ResourceManager.Instance.TemplateDatabase.LookupBuilding(
                        PlayerDataManager.Instance.GetActiveRealm().faction, "guild_hall");
                    if (guildhallTemplate != null)
                    {
                        int reqSHLevel = guildhallTemplate.GetRequirements(1).strongholdLevel;
                        noGuildMessage = string.Format(Localization.Get(CHAT_NO_GUILD_REQ_SH_LEVEL_KEY), reqSHLevel);
                    }
                }
                if (string.IsNullOrEmpty(noGuildMessage))
                {
                    noGuildMessage = Localization.Get(CHAT_NO_GUILD_KEY);
                }
                this._NO_GUILD = new ChatMessage(
                    Guid.NewGuid().ToString("N"),
                    string.Empty,
                    Localization.Get(CHAT_ADMIN_KEY),
                    string.Empty,
                    -1,
                    -1,
                    noGuildMessage,
                    int.MinValue);
            }
            return this._NO_GUILD;
        }
    }

    /// <summary>
    /// Synthetic error with status 403 and code 601, the same pair SendAndRequestMessages maps to
    /// ACCESS_DENIED, so a rejected channel shows the access denied placeholder.
    /// </summary>
    GameServer.GameServerErrorEventArgs _INVALID_CHANNEL_ERROR;
    GameServer.GameServerErrorEventArgs INVALID_CHANNEL_ERROR
    {
        get 
        {
            if (this._INVALID_CHANNEL_ERROR == null)
            {
                this._INVALID_CHANNEL_ERROR = new GameServer.GameServerErrorEventArgs();
                this._INVALID_CHANNEL_ERROR.statusCode = 403;
                this._INVALID_CHANNEL_ERROR.errorCode = 601;
                this._INVALID_CHANNEL_ERROR.errorMessage = "CLIENT_TRAP: No such channel";
            }
            return this._INVALID_CHANNEL_ERROR;
        }
    }

    /// <summary>
    /// Replaces the room's messages with the single wrong-realm placeholder, creating the room if
    /// needed, and notifies listeners. The room then counts as disabled, so RequestMessages stops
    /// fetching it.
    /// </summary>
    public void InjectWrongBGRealmMessage(string chatRoom)
    {
        List<ChatMessage> messages;

        if (this.rooms.TryGetValue(chatRoom, out messages) == false)
        {
            messages = new List<ChatMessage>();
            this.rooms.Add(chatRoom, messages);
        }
        messages.Clear();
        messages.Add(this.WRONG_BGREALM);

        if(MessageArrived != null)
        {
            MessageArrived(this, this.evtArgs);
        }
    }

    /// <summary>
    /// Same as InjectWrongBGRealmMessage, but with the no-guild placeholder.
    /// </summary>
    public void InjectNoGuildMessage(string chatRoom)
    {
        List<ChatMessage> messages;

        if (this.rooms.TryGetValue(chatRoom, out messages) == false)
        {
            messages = new List<ChatMessage>();
            this.rooms.Add(chatRoom, messages);
        }
        messages.Clear();
        messages.Add(this.NO_GUILD);

        if(MessageArrived != null)
        {
            MessageArrived(this, this.evtArgs);
        }
    }

    /// <summary>
    /// Set from the status request in DoCheckForNewMessages and cleared by StartListening.
    /// </summary>
    public bool hasNewMessages;

    public string room;

    /// <summary>
    /// True while a fetch coroutine runs; it is cleared only at the end of SendAndRequestMessages.
    /// </summary>
    private bool waiting;

    private WatchdogTimer pollTimer;

    /// <summary>
    /// Seconds left until Update runs the next status check. It starts at 0, so the first frame
    /// while not listening checks at once.
    /// </summary>
    private float nextUpdate;

    private readonly ChatMessageEventArgs evtArgs = new ChatMessageEventArgs();

    /// <summary>
    /// Attributes for the next non-empty message. SendGuildNotification fills them, and
    /// SendAndRequestMessages takes them and puts a fresh map in their place.
    /// </summary>
    private GarleVel.Utils.AttributeMap nextMessageAttrs = new GarleVel.Utils.AttributeMap();

#region properties

    public bool disabled
    {
        get
        {
            return IsRoomDisabled(room);
        }
    }
    public bool banned
    {
        get { return PlayerDataManager.Instance.GetAccount().IsBannedFromChat(); }
    }

    public bool listening
    {
        get;
        private set;
    }
#endregion

#region public methods
    /// <summary>
    /// Returns the stored list itself, so callers see later merges, and any change they make alters
    /// the stored data. A null or empty room means the current room, and an unknown room gives
    /// null. For a banned account, the banned placeholder is appended once (found by id) and filled
    /// with the active realm's player data, which also makes the room count as disabled.
    /// </summary>
    public IList<ChatMessage> GetMessages(string chatRoom)
    {

        if(string.IsNullOrEmpty(chatRoom))
        {
            chatRoom = this.room;
        }

        List<ChatMessage> result;
        if (this.rooms.TryGetValue(chatRoom, out result))
        {
            if (this.banned == true)
            {
                bool isBanned = false;
                for (int i = 0; i < result.Count; i++)
                {
                    if (result[i].id == this.CLIENT_BANNED.id)
                    {
                        isBanned = true;
                        break;
                    }
                }

                if (isBanned == false)
                {
                    GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
                    this.CLIENT_BANNED.realmId = realm.id;
                    this.CLIENT_BANNED.realmLevel = (int)realm.data.level;
                    this.CLIENT_BANNED.senderId = realm.data.playerId;
                    this.CLIENT_BANNED.senderName = realm.data.playerName;
                    result.Add(this.CLIENT_BANNED);
                }
            }
            return result;
        }

        return null;
    }

    /// <summary>
    /// Send a message to the server.
    /// Users CAN send an empty message to the server; this let's them know if they've been banned.
    /// </summary>
    /// <param name="message"></param>
    public void SendChatMessage(string chatRoom, string message)
    {
        this.RequestMessages(chatRoom, message);
        this.pollTimer.Poke();
    }

    public void SendChatMessage(string message)
    {
        SendChatMessage(this.room, message);
    }

    /// <summary>
    /// Start listening for new messages.
    /// Until this has been called, we assume the user doesn't care about new messages
    /// and so we won't process/update anything about news messages we've received
    /// but this user hasn't seen.
    /// </summary>
    public void StartListening()
    {
        this.hasNewMessages = false;

        this.listening = true;
        // Fetches at once rather than waiting for the first poll.
        this.RequestMessages(this.room, null);
        this.pollTimer.Start();
        this.pollTimer.ResetTimer();
    }

    /// <summary>
    /// Stop listening for new messages. Until this has been called, the server will be polled
    /// for new messages every <see cref="pollingPeriod"/>.
    /// </summary>
    public void StopListening()
    {
        this.listening = false;
        this.pollTimer.Stop();
    }

    public event EventHandler<ChatMessageEventArgs> MessageArrived;
#endregion

#region Initialization
    // Use this for initialization
    protected override void SingletonAwake()
    {
        base.SingletonAwake();

        // The timer is created stopped, and StartListening starts it. A pollingPeriod of 10 gives
        // 10000 ms.
        this.pollTimer = this.gameObject.AddMissingComponent<WatchdogTimer>();
        this.pollTimer.millisecondsUntilExpiry = Mathf.RoundToInt(this.pollingPeriod * 1000);
        this.pollTimer.Stop();
        this.pollTimer.Expired += this.OnPollTriggered;

        // The global room exists from the start, sized for MESSAGE_COUNT messages.
        this.rooms[ChatController.GLOBAL_ROOM] = new List<ChatMessage>(MESSAGE_COUNT);
    }
#endregion

#region Event Handlers
    /// <summary>
    /// Each expiry fetches the current room and re-arms the timer, so polls repeat while listening.
    /// </summary>
    void OnPollTriggered(object source, EventArgs args)
    {
        this.RequestMessages(this.room, null);
        this.pollTimer.ResetTimer();
    }

    void RequestMessages(string chatRoom, string message)
    {
        // A disabled room is never fetched. A poll is skipped while another fetch runs, but a
        // non-empty message still starts its own coroutine, so two can run at once and the first
        // to finish clears waiting.
        if (this.IsRoomDisabled(chatRoom) == false && (this.waiting == false || string.IsNullOrEmpty(message) == false))
        {
            this.waiting = true;
            this.StartCoroutine(this.SendAndRequestMessages(chatRoom, message));
        }
    }

    IEnumerator SendAndRequestMessages(string chatRoom, string message)
    {
        
        GarleVel.Utils.AttributeMap attrs = null;
        // Attributes go only with real messages. A poll sends none and leaves the pending map for
        // the next message.
        if (string.IsNullOrEmpty(message) == false)
        {
            attrs = this.nextMessageAttrs;
            this.nextMessageAttrs = new GarleVel.Utils.AttributeMap();
        }

        // Banned accounts send null text, so their post still fetches messages without posting
        // anything. The request carries the room's newest stored timestamp and MESSAGE_COUNT.
        using (ChatRequest request = new ChatRequest(
            chatRoom,
            new ChatMessage(LanguageManager.Instance.RemoveProfanity(this.banned == false ? message : null), attrs),
            LastMessageTime(chatRoom), MESSAGE_COUNT))
        {
            // These room names are not sent. The invalid-channel error is set instead, which leads
            // to the access denied placeholder below.
            if (chatRoom != "bg-none" && chatRoom != NO_GUILD_ROOM)
            {
                request.SendToServer();

                while (request.IsComplete == false)
                {
                    yield return null;
                }
            }
            else
            {
                request.error = this.INVALID_CHANNEL_ERROR;
            }

            // A missing response counts as a failure.
            bool success = request.response != null && request.response.success;

            if (success == true)
            {
                if (string.IsNullOrEmpty(message) == false)
                {
                    // fire an event to let other controllers know their messages posted to chat
                    Dispatcher.FireEvent(this, new ChatMessagePostedEventArgs(chatRoom));
                }

                ChatRequestArgs response = request.response;

                // if we have messages, record them and let any listeners know about them
                if (response.messages != null && response.messages.Count > 0)
                {
                    List<ChatMessage> messages = null;

                    // Merges under the room named in the response rather than the requested one.
                    if (this.rooms.TryGetValue(response.room, out messages) == false)
                    {
                        messages = new List<ChatMessage>();
                        this.rooms.Add(response.room, messages);
                    }

                    bool hasNew = false;
                    // Adds each received message whose id is not already stored. For example, with
                    // stored ids a and b and received b and c, only c is added.
                    for (int i = 0; i < response.messages.Count; i++)
                    {
                        bool isNew = true;
                        for (int j = 0; j < messages.Count; j++)
                        {
                            if (response.messages[i].id == messages[j].id)
                            {
                                isNew = false;
                                break;
                            }
                        }

                        if (isNew == true)
                        {
                            messages.Add(response.messages[i]);
                            hasNew = true;
                        }
                    }

                    if (hasNew == true)
                    {
                        // Sorting and the event happen only when something was added, so a poll
                        // that returns only known messages raises nothing.
                        messages.Sort(ChatMessage.TimeComparer);

                        // fire an event so listeners know that there are new news items available
                        if (MessageArrived != null)
                        {
                            MessageArrived(this, this.evtArgs);
                        }
                    }
                }
            }
            else
            {
                List<ChatMessage> messages;

                if (this.rooms.TryGetValue(chatRoom, out messages) == false)
                {
                    messages = new List<ChatMessage>();
                    this.rooms.Add(chatRoom, messages);
                }

                // Any failure replaces the room's messages with one placeholder, which disables
                // the room for later fetches. Status 403 with code 601 gives ACCESS_DENIED; any
                // other failure gives SERVER_ERROR.
                messages.Clear();
                if (request.error != null)
                {
                    if (request.error.statusCode == 403 
                        && request.error.errorCode == 601)
                    {
                        messages.Add(this.ACCESS_DENIED);
                    }
                    else
                    {
                        messages.Add(this.SERVER_ERROR);
                    }
                }
                else
                {
                    messages.Add(this.SERVER_ERROR);
                }

                if (MessageArrived != null)
                {
                    MessageArrived(this, this.evtArgs);
                }
            }
        }

        // Stores the newest timestamp so DoCheckForNewMessages has a time to compare against. It
        // is DateTime.MinValue when the room is unknown or empty.
        Singleton<SessionActivityWatcher>.Instance.lastChatMessage = LastMessageTime(chatRoom);
        this.waiting = false;
    }

    /// <summary>
    /// Returns the latest message timestamp in the room, ignoring DateTime.MaxValue entries. Null,
    /// empty or unknown rooms give DateTime.MinValue. For times 10:00, 10:05 and MaxValue, the
    /// result is 10:05.
    /// </summary>
    DateTime LastMessageTime(string room)
    {
        DateTime result = DateTime.MinValue;
        List<ChatMessage> messages;
        if (string.IsNullOrEmpty(room) == false && this.rooms.TryGetValue(room, out messages) == true)
        {
            for (int i = 0; i < messages.Count; i++)
            {
                DateTime messageTime = messages[i].timestamp;
                if (messageTime != DateTime.MaxValue && messageTime > result)
                {
                    result = messages[i].timestamp;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns true when the room's list holds any placeholder, compared by reference; an unknown
    /// room gives false. Calling the getters here builds any placeholder that does not yet exist,
    /// including NO_GUILD with its text.
    /// </summary>
    public bool IsRoomDisabled(string chatRoom)
    {
        bool hasServerError = true;
        List<ChatMessage> messages;
        if (this.rooms.TryGetValue(chatRoom, out messages) == true)
        {
            for (int i = 0; i < messages.Count; i++)
            {
                if (messages[i] == this.SERVER_ERROR
                    || messages[i] == this.CLIENT_BANNED
                    || messages[i] == this.ACCESS_DENIED
                    || messages[i] == this.WRONG_BGREALM
                    || messages[i] == this.NO_GUILD)
                {
                    hasServerError = false;
                    break;
                }
            }
        }

        return !hasServerError;
    }

    public void RequestGuildUnits(string chatRoom)
    {
        // Records the request time on the account before sending.
        PlayerDataManager.Instance.GetAccount().lastRequestUnitsTime = ServerTime.ServerNow;
        SendGuildNotification(chatRoom, ChatMessage.NotificationType.REQUEST_UNITS, PlayerDataManager.Instance.GetAccount().name);
    }

    public void SendGuildNotification(string chatRoom, ChatMessage.NotificationType notificationtype, string playerName)
    {

        // These attributes attach to the next non-empty message. The enum name sent below is that
        // message, so they go with it.
        this.nextMessageAttrs["note"] = notificationtype;
        this.nextMessageAttrs["noteText"] = playerName;
        this.nextMessageAttrs["hideGuild"] = true;
        this.nextMessageAttrs["bigCrest"] = true;

        this.SendChatMessage(chatRoom, notificationtype.ToString());
    }

    public void CheckForNewMessages()
    {
        this.StartCoroutine(DoCheckForNewMessages());
    }

    IEnumerator DoCheckForNewMessages()
    {
        // DateTime.MinValue means no fetch has stored a time yet, so there is nothing to compare
        // against and the check is skipped.
        DateTime lastMessage = Singleton<SessionActivityWatcher>.Instance.lastChatMessage;

        if (lastMessage == DateTime.MinValue)
        {
            yield break;
        }

        using (ChatRoomStatusRequest request = new ChatRoomStatusRequest(lastMessage, new string[] { this.room } ))
        {
            request.SendToServer();

            while (request.IsComplete == false)
            {
                yield return null;
            }

            bool success = request.response != null && request.response.success;

            if (success == true)
            {
                // On failure, hasNewMessages keeps its old value and the error is logged.
                this.hasNewMessages = request.response.HasNewMessages();
            }
            else
            {
                Debug.LogError("Failed to get chat messages: " + request.GetErrorMessage());
            }
        }
    }

    void Update()
    {
        // Counts down every frame but checks only while not listening, since polling already
        // covers new messages while listening. After a check, the next one comes 30 seconds later.
        nextUpdate -= Time.deltaTime;
        if(nextUpdate <= 0 && !listening)
        {
            CheckForNewMessages();
            nextUpdate = 30f;
        }
    }

#endregion

    /// <summary>
    /// Carries no data; the same instance is passed with every MessageArrived.
    /// </summary>
    public class ChatMessageEventArgs : EventArgs
    {

    }
}
