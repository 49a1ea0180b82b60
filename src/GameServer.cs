/*
 * Defines the game server contract and an HTTP implementation on BestHTTP. HttpGameServer.Send
 * builds a request from a ServerRequest, adds session, version and platform headers, numbers POST
 * and PUT payloads, and records the pairing in outstandingRequests. SendToServer keeps one request
 * in flight and queues the rest, encrypting bodies with RC4 at the moment each is sent.
 * OnRequestFinished looks up the pairing, turns failures into error events, decrypts and parses
 * JSON, extends the session expiry, hands the payload to the ServerRequest and always releases the
 * next queued request.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class GameServer
{
	/// <summary>
	/// Mostly compared with the errorCode from a response payload alongside the HTTP status;
	/// CONNECTION_FAILED, SERVER_DIABLED and FAILED_TO_PARSE_RESPONSE are instead placed in
	/// statusCode by this client.
	/// </summary>
	public static class Errors
	{
		public static int CONNECTION_FAILED = 0;
		public static int SERVER_DIABLED = 1;
		public static int BAD_REQUEST_DATA = 2;
		public static int SERVER_IN_MAINTENANCE = 6;
		public static int INVALID_REQUEST_SIGNATURE = 101;
		public static int SESSION_NOT_FOUND = 102;
		public static int SESSION_EXPIRED = 103;
		public static int PLAYER_IS_BANNED = 110;
		public static int PLAYER_NOT_FOUND = 111;
		public static int PLAYER_IS_ACTIVE = 113;
		public static int REALM_NOT_FOUND = 120;
		public static int MAX_REALMS_REACHED = 121;
		public static int REALM_SLOT_IN_USE = 122;
		public static int NO_PVP_MATCH_FOUND = 124;
		public static int PLAYER_IDENTITY_IN_USE = 125;
		public static int DEFENDER_REALM_LOCKED = 126;
		public static int DEFENDER_REALM_SHIELDED = 127;
		public static int INSUFFICIENT_CURRENCY_AVAILABLE = 140;
		public static int IAP_PURCHASE_VALIDATION_ERROR = 200;
		public static int IAP_PURCHASE_FULFILLMENT_FAIL = 201;
		public static int ALREADY_CLAIMED_BONUS = 310;
		public static int FAILED_TO_PARSE_RESPONSE = 1000;
	}

	protected bool enabled = true;
	public bool encryption = true;

	/// <summary>
	/// Updated on every response that passes the maintenance check, except replies to
	/// CHAT_ROOM_STATUS requests.
	/// </summary>
	public DateTime LastResponseTime = DateTime.MinValue;

	public bool Enabled 
	{
		get { return enabled; }
		set { enabled = value; }
	}

	/// <summary>
	/// Wraps an error for broadcast through Dispatcher; sendToBI is false only for maintenance
	/// (503) replies.
	/// </summary>
	public class RequestFailureEventArgs : EventArgs
	{
		private GameServerErrorEventArgs sourceEvent;

		public bool sendToBI = true;

		public RequestFailureEventArgs( GameServerErrorEventArgs sourceEvent, bool sendToBI )
		{
			this.sourceEvent = sourceEvent;

			this.sendToBI = sendToBI;
		}

		public GameRequests RequestType
		{
			get { return sourceEvent.requestType; }
		}

		public int StatusCode
		{
			get { return sourceEvent.statusCode; }
		}

		public int ErrorCode
		{
			get { return sourceEvent.errorCode; }
		}

		public string ErrorMessage 
		{ 
			get { return sourceEvent.errorMessage; } 
		}

		/// <summary>
		/// These checks need both the HTTP status and the error code, e.g. 401 with 103 is an
		/// expiry while 401 with any other code is not; maintenance needs only status 503.
		/// </summary>
		public bool IsSessionNotFoundError()
		{
			return ( StatusCode == 404 && ErrorCode == Errors.SESSION_NOT_FOUND );
		}

		public bool IsSessionExpiryError()
		{
			return ( StatusCode == 401 && ErrorCode == Errors.SESSION_EXPIRED );
		}

		public bool IsServerInMaintenanceError()
		{
			return StatusCode == 503;
		}

		public bool IsPlayerBanned()
		{
			return StatusCode == 403 && ErrorCode == Errors.PLAYER_IS_BANNED;
		}
	}

	public class GameServerErrorEventArgs : ServerEventArgs
	{
		public GameRequests requestType;
		public string message;
		public Exception exception;
		
		public GameServerErrorEventArgs() : base()
		{
			
		}
		
		public GameServerErrorEventArgs(int statusCode, string statusMessage, Dictionary<string, object> data) 
			: base( statusCode, data )
		{
			this.message = statusMessage;
		}

		public override string ToString()
		{
			return string.Format("[GameServerErrorEventArgs]: requestType: {0}, statusCode: {1}, message: {2}", 
			                     requestType.ToString(), statusCode, message);
		}
	}

	public abstract Session ActiveSession { get; }
    public abstract void SetSession(Session session);

	public abstract void Send( ServerRequest request );

	public event EventHandler<GameServerErrorEventArgs> ServerError;

    public virtual void ClearPvPState()
    {
    }
}

public class HttpGameServer : GameServer
{
	/// <summary>
	/// ActiveSession discards the session once less than this much time is left before it expires.
	/// </summary>
	private readonly TimeSpan SESSION_REFRESH_TIME = TimeSpan.FromMinutes( 1 );

	private const string HOSTNAME_PATTERN = "https://{0}:{1}/game{2}";

	private Session mySession;
	/// <summary>
	/// Reset to 0 when a GET_SESSION request is built; each POST or PUT payload after that takes
	/// the next value as "seq".
	/// </summary>
	private int sequenceNumber;
	/// <summary>
	/// Pairs each BestHTTP request with its ServerRequest. The entry is added before SendToServer,
	/// which looks it up, and is removed when the reply arrives, so queued requests stay here until
	/// answered.
	/// </summary>
	private Dictionary<BestHTTP.HTTPRequest, ServerRequest> outstandingRequests = new Dictionary<BestHTTP.HTTPRequest, ServerRequest>();
	private bool useSequentialCommunication = true;

	private bool requestInProgress = false;
	private List<BestHTTP.HTTPRequest> requestQueue = new List<BestHTTP.HTTPRequest>();

	private string ka = "<KEY_PART_A>";
	private string kb = "<KEY_PART_B>";
	private string kc = "<KEY_PART_C>";

	private int GetOff(int i)
	{
		if (i % 4 == 0) {
			return 40003;
		} else if (i % 4 == 1) {
			return 36967;
		} else if (i % 4 == 2) {
			return 25652;
		} else if (i % 4 == 3) {
			return 43287;
		}
		return -1;
	}

	/// <summary>
	/// Produces a string of the same length, each character lowered by GetOff(i), by p and by i %
	/// 4; the char cast keeps only the low 16 bits of the result.
	/// </summary>
	private string Calc(string s, int p)
	{
		string result = string.Empty;
		for (int i = 0; i < s.Length; ++i)
		{
			result += new string((char)(s[i] - GetOff(i) - p - i % 4), 1);
		}

		return result;
	}

	/// <summary>
	/// The same key encrypts request bodies in SendToServer and decrypts success responses in
	/// OnRequestFinished.
	/// </summary>
	private string GetDataKey()
	{
		return Calc(ka, 8) + Calc(kb, 13) + Calc(kc, 137);
	}

	private string CreateGameServerUri( ServerType serverType, string path )
	{
		return string.Format( HOSTNAME_PATTERN, GameConfig.GetGameServerHost( serverType ), GameConfig.GetGameServerPort(), path ); 
	}

    public override void SetSession(Session session)
    {
		mySession = session;
    }
	
	/// <summary>
	/// Throws InvalidOperationException when there is no session or its token is empty; Send calls
	/// it only for requests that require a session.
	/// </summary>
	public void VerifySession()
	{
		if( mySession == null )
		{
			throw new InvalidOperationException( "A valid session with the game server has not been established" );
		}
		
		if( string.IsNullOrEmpty( mySession.token ) )
		{
			throw new InvalidOperationException( "A valid session with the game server has not been established: missing token" );
		}
	}
	
	private BestHTTP.HTTPRequest createHttpRequest( ServerRequest request )
	{
		if( request.RequestType() == GameRequests.GET_SESSION )
		{
			sequenceNumber = 0;
		}

		ServerRequestArgs sra = request.GetServerRequestArgs();
		BestHTTP.HTTPRequest httpRequest = new BestHTTP.HTTPRequest( new System.Uri( CreateGameServerUri( request.ServerTarget(), sra.endpoint ) ), 
				sra.httpMethod, OnRequestFinished );

		
		if( request.RequiresSession() )
		{
			// Reads mySession directly rather than ActiveSession, so the expiry is not checked
			// again here.
			httpRequest.AddHeader( "stoken", mySession.token );
		}
		
		httpRequest.AddHeader( "cVer", CurrentBundleVersion.version );
		httpRequest.AddHeader( "plat", GarleVel.Player.GamePlatform.GOOGLE.ToString() );
		
		if( sra.payload != null )
		{
			// Only POST and PUT bodies are sent; a payload on any other method is dropped. E.g.
			// after GET_SESSION, the first POST carries seq 0 and the next carries 1. The body is
			// plain JSON here and is encrypted later, when it is actually sent.
			if( sra.httpMethod == BestHTTP.HTTPMethods.Post ||
			    sra.httpMethod == BestHTTP.HTTPMethods.Put )
            {
                sra.payload["seq"] = sequenceNumber++;

                httpRequest.RawData = System.Text.Encoding.UTF8.GetBytes( MiniJSON.Json.Serialize( sra.payload ) );
            }
		}
		
		
		return httpRequest;
	}
	
	public override void Send( ServerRequest request )
	{
		if( request.RequiresSession() )
		{
			VerifySession();
		}

		BestHTTP.HTTPRequest httpRequest = createHttpRequest( request );
		// The pairing has to be stored before SendToServer, which reads it back by indexing.
		outstandingRequests.Add( httpRequest, request );
		SendToServer(httpRequest);
	}

	/// <summary>
	/// Clears the in-flight flag, then sends the oldest queued request, so queued requests go out
	/// in first-in, first-out order.
	/// </summary>
	private void SendNextQueuedMessage()
	{
		requestInProgress = false;

		if (requestQueue.Count > 0)
        {
            BestHTTP.HTTPRequest nextRequest = requestQueue[0];
			requestQueue.RemoveAt(0);
			SendToServer(nextRequest);
		}
	}
	
	/// <summary>
	/// Builds the error args, logs any transport exception, reports the error to the ServerRequest,
	/// then broadcasts a RequestFailureEventArgs through Dispatcher.
	/// </summary>
	private void HandleErrorResponse( int statusCode, string message, BestHTTP.HTTPRequest httpRequest, ServerRequest serverRequest, Dictionary<string, object> data = null, bool sendToBI = true )
	{
		GameServerErrorEventArgs args = new GameServerErrorEventArgs( statusCode, message, data );

		args.requestType = serverRequest.RequestType();
		args.success = false;
		
		if( httpRequest.Exception != null )
		{
			UnityEngine.Debug.LogException( httpRequest.Exception );
			
			args.exception = httpRequest.Exception;
		}
		
		serverRequest.SetError( args );
		
		Dispatcher.FireEvent<GameServer.RequestFailureEventArgs>( this, new RequestFailureEventArgs( args, sendToBI ) );
	}
	
	private void LogError(string message, params object[] args)
	{
		UnityEngine.Debug.LogError( string.Format(message, args));
	}
	
	private void LogDebug(string message, params object[] args)
	{
		UnityEngine.Debug.Log( string.Format(message, args));
	}

	private void OnRequestFinished( BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response )
	{
		try
		{
			// An unknown request makes the indexer throw; the outer catch logs it, and finally
			// still advances the queue.
			ServerRequest serverRequest = outstandingRequests[request];
			outstandingRequests.Remove( request );
			
			if (response == null)
			{				
                if (Singleton<Tweakables>.Instance.Server.detailedLoggingEnabled)
                    LogError("{0}: Failed to receive response from server", DateTime.Now);

                HandleErrorResponse(Errors.CONNECTION_FAILED, "Unable to connect to server", request, serverRequest);
	
				return;
			}

            if (Singleton<Tweakables>.Instance.Server.detailedLoggingEnabled)
                LogDebug("{4}: HttpGameServer: Response recv in {0}ms for {1} [{2} - {3}]", serverRequest.GetElapsedMilliseconds(), request.Uri.ToString(), response.StatusCode, response.Message, DateTime.Now);
			
			// Maintenance replies are handled before the general error branch, skip reading the
			// body and are not sent to BI.
			if (response.StatusCode == 503)
			{
                LogError("Server in maintenance mode");
				
				HandleErrorResponse(response.StatusCode, "Server in maintenance mode", request, serverRequest, null,false);
				return;
			}


            if (serverRequest.RequestType() != GameRequests.CHAT_ROOM_STATUS)
            {
                LastResponseTime = DateTime.Now;
            }
			
			string dataChange = string.Empty;
			
			Dictionary<string, object> payload = null;
			
			// Error bodies are parsed as plain JSON and are never decrypted.
			if (response.StatusCode >= 400)
			{
				if( !string.IsNullOrEmpty( response.DataAsText ) )
				{
					if (Singleton<Tweakables>.Instance.Server.detailedLoggingEnabled)
						dataChange = response.DataAsText;
					payload = (Dictionary<string, object>)MiniJSON.Json.Deserialize( response.DataAsText );
				}
				if (Singleton<Tweakables>.Instance.Server.detailedLoggingEnabled)
					LogDebug("{1}: HttpGameServer: Data {0}", dataChange, DateTime.Now.ToString() );
				HandleErrorResponse( response.StatusCode, response.Message, request, serverRequest, payload );
				return;
			}
			
			// Success bodies are decrypted unless encryption is off or the request is marked
			// NeverEncrypted; a decrypt or parse failure is reported as status 500.
			if( encryption && !serverRequest.NeverEncrypted && response.Data != null )
			{
				try
				{
                    if (Singleton<Tweakables>.Instance.Server.detailedLoggingEnabled)
                        dataChange = RC4Helper.decrypt(GetDataKey(), response.Data);
					payload = (Dictionary<string, object>)MiniJSON.Json.Deserialize( RC4Helper.decrypt( GetDataKey(), response.Data ) );
				}
				catch (Exception ex)
				{
					Debug.LogError("Failed to decrypt response: " + response.DataAsText);
					Debug.LogException(ex);
					HandleErrorResponse( 500, "Failed to decrypt response data", request, serverRequest );
					return;
				}
			}
			else if( !string.IsNullOrEmpty( response.DataAsText ) )
			{
				if (Singleton<Tweakables>.Instance.Server.detailedLoggingEnabled)
					dataChange = response.DataAsText;
				payload = (Dictionary<string, object>)MiniJSON.Json.Deserialize( response.DataAsText );
			}

			// Each 200 reply while a session exists moves its expiry to the server's current time
			// plus SessionExpireBoostMs.
			if( response.StatusCode == 200 && mySession != null ) 
			{
				DateTime expireServerTime = ServerTime.ServerNow.AddMilliseconds(GameConfig.SessionExpireBoostMs);
				mySession.expires = ServerTime.ToServerMs(expireServerTime);
			}

            if (Singleton<Tweakables>.Instance.Server.detailedLoggingEnabled)
				LogDebug ("{1}: HttpGameServer: Data {0}", dataChange, DateTime.Now.ToString ());
			
			try
			{
				serverRequest.SetResponse( response.StatusCode, payload );
				
				// A request whose timeout has already passed still gets its response set first,
				// and then OnTimeout is called.
				if( serverRequest.DidTimeout )
				{
					serverRequest.OnTimeout();
				}
			}
			catch( Exception e )
			{
				LogError("Failed to parse version response from server: {0} : Stack: {2} [DATA: {1}]", e.Message, response.DataAsText, e.StackTrace );
				HandleErrorResponse( Errors.FAILED_TO_PARSE_RESPONSE, e.Message, request, serverRequest );
			}
			return;
		}
		catch (Exception e)
		{
			Debug.LogError("Unexpected error on request response for uri: "+request.Uri.ToString()+", error: "+e);
		}
		finally
		{
			// Runs after every return above and after a caught exception, so the queue always
			// moves on when a reply arrives.
			SendNextQueuedMessage();
		}
	}

	public override Session ActiveSession
	{
		get
		{
			// Reading this property can clear the session: e.g. with 50 seconds left it sets
			// mySession to null, and Send then throws for any request that needs a session until
			// SetSession is called.
			if( mySession != null )
			{
				TimeSpan duration = ( ServerTime.ParseServerTime( mySession.expires ) - ServerTime.ServerNow );
				
				if( duration < SESSION_REFRESH_TIME )
				{
					mySession = null;
				}
			}
			
			return mySession;
		}
	}

	private void SendToServer(BestHTTP.HTTPRequest httpRequest)
	{
		ServerRequest serverRequest = outstandingRequests[httpRequest];
		
		// When communication is disabled, the request gets an error but no Dispatcher event is
		// fired, and requestInProgress is left unchanged.
		if( enabled == false )
		{
			GameServerErrorEventArgs errorArgs = new GameServerErrorEventArgs();
			
			errorArgs.message = "Server communications have been disabled";
			errorArgs.statusCode = Errors.SERVER_DIABLED;
			errorArgs.requestType = serverRequest.RequestType();
			
			serverRequest.SetError( errorArgs );
			
			return;
		}

		// With fakeNoServerResponse on, the request is dropped without sending and stays in
		// outstandingRequests.
		if (Singleton<Tweakables>.Exists() && Singleton<Tweakables>.Instance.Server.fakeNoServerResponse) {
			return;
		}
		
		if (httpRequest != null)
		{
			httpRequest.DisableRetry = false;
			httpRequest.DisableCache = true;
			// useSequentialCommunication is never changed from true, so while one request is in
			// flight each later one waits in requestQueue until OnRequestFinished releases it.
			if (useSequentialCommunication && requestInProgress)
			{
                if (Singleton<Tweakables>.Instance.Server.detailedLoggingEnabled)
				    LogDebug(DateTime.Now.ToString() + ": Enqueing request: " + serverRequest.RequestType().ToString());
				
				requestQueue.Add(httpRequest);
			}
			else
			{	
                // Logging happens before encryption, so the logged body is the plain JSON.
                logRequest(httpRequest);
				if (encryption)
				{
				    string key = GetDataKey();					 
					if (httpRequest.RawData != null) {
						httpRequest.RawData = RC4Helper.encrypt(key, httpRequest.RawData);
					}
				}
				
				requestInProgress = true;
				// The request's timeout timer starts when it is actually sent, not when it is
				// queued.
				serverRequest.StartTimeoutTimer();
                httpRequest.Send();
	
			}
		}
	}

    private void logRequest(BestHTTP.HTTPRequest request)
    {
        if (Singleton<Tweakables>.Instance.Server.detailedLoggingEnabled)
        {
            string payload = string.Empty;
            if (request.RawData != null && request.RawData.Length > 0)
            {
                payload = System.Text.Encoding.UTF8.GetString(request.RawData);
            }

            LogDebug("{3}: HttpGameServer: Send {1} {0} - {2}", request.Uri.ToString(), request.MethodType.ToString(), payload, DateTime.Now.ToString());
        }
    }

    public override void ClearPvPState()
    {
        base.ClearPvPState();

        // Also clears the PvP state held by FindMatch.
        FindMatch.ClearPvPState();
    }
}
