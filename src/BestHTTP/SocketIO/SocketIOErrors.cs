namespace BestHTTP.SocketIO
{
    /// <summary>
    /// Possible error codes received from the server.
    /// </summary>
    public enum SocketIOErrors
    {
        /// <summary>
        /// Unknown transport.
        /// </summary>
        UnknownTransport,
        /// <summary>
        /// Unknown sid.
        /// </summary>
        UnknownSid,
        /// <summary>
        /// Bad handshake method.
        /// </summary>
        BadHandshakeMethod,
        /// <summary>
        /// Bad request.
        /// </summary>
        BadRequest,

        /// <summary>
        /// Internal plugin error.
        /// </summary>
        Internal,

        /// <summary>
        /// Error raised by the user.
        /// </summary>
        User
    }
}
