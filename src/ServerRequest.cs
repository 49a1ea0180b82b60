/*
 * Defines the common lifecycle of every game server request: build arguments, send through the
 * GameServer, then finish by a response, an error or a timeout. Subclasses supply the endpoint and
 * payload through GetServerRequestArgs and turn the reply into a ServerEventArgs through
 * SetResponse, and they may override the send, the session requirement and the timeout reaction.
 * Completion is polled through IsComplete, and the timeout clock only counts after
 * StartTimeoutTimer has been called.
 */
using System;
using System.Collections.Generic;

public abstract class ServerRequest : IDisposable
{
	public GameServer.GameServerErrorEventArgs error;
	protected ServerEventArgs internalResponse;
	protected GameServer gameServer;
	private DateTime startTime = new DateTime();
	private bool started = false;
	/// <summary>
	/// One shared error object, built once when the type is first used, so its serverTime records
	/// that moment rather than each failed send.
	/// </summary>
	private static readonly GameServer.GameServerErrorEventArgs NO_SERVER;
	public bool NeverEncrypted = false;

	static ServerRequest() {
		NO_SERVER = new GameServer.GameServerErrorEventArgs();
		NO_SERVER.statusCode = 0;
		NO_SERVER.message = "No server";
		NO_SERVER.requestType = GameRequests.GET_SESSION;
		NO_SERVER.serverTime = ServerTime.LocalTimeToServerMs(DateTime.UtcNow);
	}

	public ServerRequest() {
		gameServer = NetworkManager.Instance.GameServer;
	}

    public bool DidTimeout {

        get {
			// Before StartTimeoutTimer, startTime is the default DateTime, so this reads true;
			// IsComplete guards it with the started flag.
			return DateTime.UtcNow - startTime > this.timeOut;
        }
    }

    public virtual bool IsComplete
	{
		get {
			// Complete as soon as any of the three ends has happened: an error, a response, or a
			// started request older than timeOut.
			return error != null || internalResponse != null || (started && DidTimeout);
		}
	}

	public virtual ServerType ServerTarget()
	{
		return ServerType.GAME_SERVER;
	}

	public abstract ServerRequestArgs GetServerRequestArgs();
	public abstract void SetResponse( int statusCode, Dictionary<string,object> jsonData );
	public virtual GameRequests RequestType()
	{
		return GameRequests.UNDEFINED;
	}

	/// <summary>
	/// Each request owns one argument object, and GetServerRequestArgs fills it in place, so
	/// repeated calls overwrite the same payload keys.
	/// </summary>
	protected ServerRequestArgs serverRequestArgs = new ServerRequestArgs();
	/// <summary>
	/// 35 seconds by default; subclasses may change it because the field is protected.
	/// </summary>
	protected TimeSpan timeOut = new TimeSpan(0, 0, 35);
	
	public void StartTimeoutTimer()
	{
		startTime = DateTime.UtcNow;
		started = true;
	}

	public long GetElapsedMilliseconds()
	{
		return (long)(DateTime.UtcNow - startTime).TotalMilliseconds;
	}

	public virtual void SendToServer()
	{
		if ( gameServer != null ) {
			gameServer.Send( this );
		}
		else {
			// With no server, the request completes at once with the shared "No server" error,
			// status code 0.
			error = NO_SERVER;
		}
	}

	public void SetMockResponse( ServerEventArgs responseArgs )
	{
		internalResponse = responseArgs;
	}

	public void SetError( GameServer.GameServerErrorEventArgs err ) {
		error = err;
	}

	public virtual bool RequiresSession() {
		return true;
	}

	public virtual void Dispose()
	{
	}

	public virtual string GetErrorMessage() {
		if ( internalResponse != null ) {
			// Prefers the response's error details over the transport error, for example "[500] -
			// errNo 12: message".
			return string.Format("[{0}] - errNo {1}: {2}", internalResponse.statusCode, internalResponse.errorCode, internalResponse.errorMessage );
		}
		else if ( error != null ) {
			return string.Format("[{0}] - errNo {1}: {2}", error.statusCode, error.errorCode, error.errorMessage ); 
		}
		return "unknown error";
	}

	/// <summary>
	/// Called when the request times out.
	/// </summary>
	public virtual void OnTimeout()
	{

	}
}
