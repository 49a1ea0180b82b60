namespace BestHTTP.SignalR
{
    /// <summary>
    /// HTTP request types used by SignalR.
    /// </summary>
    public enum RequestTypes
    {
        /// <summary>
        /// The type is passed to OnPrepareRequest and IAuthenticationProvider.PrepareRequest so
        /// handlers can branch on it. Implicit values run from Negotiate 0 to Ping 7.
        /// </summary>
        Negotiate,
        Connect,
        Start,
        Poll,
        Send,
        Reconnect,
        Abort,
        Ping
    }
}
