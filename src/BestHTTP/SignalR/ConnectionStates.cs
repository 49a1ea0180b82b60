namespace BestHTTP.SignalR
{
    /// <summary>
    /// Initial is pinned to 0, so an unset field reads as Initial. The rest count up to Closed at
    /// 6, and Authenticating applies only when a provider is set.
    /// </summary>
    public enum ConnectionStates
    {
		/// <summary>
		/// Initial state. Transport in not set.
		/// </summary>
        Initial = 0,
        
		/// <summary>
		/// Authentication provider is set then first authenticating by the assigned <see cref="BestHTTP.SignalR.Authentication.IAuthenticationProvider"/>.
		/// </summary>
		Authenticating,
        
		/// <summary>
		/// Issue the /negotiate requests.
		/// </summary>
		Negotiating,

		/// <summary>
		/// Transport is sending the start request.
		/// </summary>
		Connecting,

		/// <summary>
		/// Started request is processed, the connection is setup, ready to send and/or receive messages.
		/// </summary>
		Connected,

		/// <summary>
		/// Trying to reconnect after a connection error.
		/// </summary>
		Reconnecting,

		/// <summary>
		/// The connection is ended.
		/// </summary>
		Closed
	}
}
