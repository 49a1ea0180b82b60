namespace BestHTTP.SignalR.Authentication
{
    /// <summary>
    /// Interface for Authentication Providers. <see cref="Connection.AuthenticationProvider"/>.
    /// </summary>
    public interface IAuthenticationProvider
    {
        /// <summary>
        /// This event is called when the authentication succeeds.
        /// </summary>
        event OnAuthenticationSuccededDelegate OnAuthenticationSucceded;

        /// <summary>
        ///  Called when the authentication fails or there is some internal error within the authentication.
        /// </summary>
        event OnAuthenticationFailedDelegate OnAuthenticationFailed;

        /// <summary>
        /// Set to true if the authentication needs one request.
        /// </summary>
        bool IsPreAuthRequired
        {
            // This is read-only. When it is true, authentication needs a request, and the provider
            // must finish by raising OnAuthenticationSucceded or OnAuthenticationFailed. Those
            // events are the only way this interface reports the outcome of StartAuthentication.
            get;
        }

        /// <summary>
        /// Starts the authentication.
        /// </summary>
        void StartAuthentication();

        /// <summary>
        /// This function is called on every HTTP request to the server (not to any other URIs). See <see cref="BestHTTP.SignalR.Connection.OnPrepareRequest"/>.
        /// </summary>
        /// <param name="request">The HTTP request</param>
        /// <param name="type">The type of the request. User can differentiate between <see cref="BestHTTP.SignalR.RequestTypes"/> so the authentication provider can use different authentication mechanism, or authenticate only once, on the first request.</param>
        void PrepareRequest(HTTPRequest request, RequestTypes type);
    }
}
