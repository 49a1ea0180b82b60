namespace BestHTTP.SignalR
{
    /// <summary>
    /// This delegate is used in the Connection's OnClosed event. It is called when SignalR connection is gracefully closed.
    /// </summary>
    /// <param name="connection">The connection that the event fired on.</param>
    public delegate void OnClosedDelegate(Connection connection);

    /// <summary>
    /// This delegate is used in the Connection's OnConnected event. OnConnectedDelegate is called when a new connection successfully connected to the server.
    /// </summary>
    /// <param name="connection">The connection that the event fired on.</param>
    public delegate void OnConnectedDelegate(Connection connection);

    /// <summary>
    /// OnErrorDelegate is called when any internal errors happen. Such as connection and parsing errors.
    /// </summary>
    /// <param name="connection">The connection that the event fired on.</param>
    /// <param name="error">Textual description the error.</param>
    public delegate void OnErrorDelegate(Connection connection, string error);

    /// <summary>
    /// Represents a callback for the Connection's OnNonHubMessage event. Called for non-hub messages over persistent connections.
    /// </summary>
    /// <param name="connection">The connection that the event fired on.</param>
    /// <param name="data">The data received from the connection.</param>
    public delegate void OnNonHubMessageDelegate(Connection connection, object data);

    /// <summary>
    /// Called before the plugin sends a start, send or abort request to the server. It's passed the <see cref="HTTPRequest"/> about to be sent. 
    /// The application can use this callback to replace the default authentication mechanism (adding headers to the request).
    /// </summary>
    /// <param name="connection">The connection that this request is part of.</param>
    /// <param name="req">The request about to being sent.</param>
    /// <param name="type">The type of the connection operation. Could be Start, Reconnect, Send and Abort.</param>
    public delegate void OnPrepareRequestDelegate(Connection connection, HTTPRequest req, RequestTypes type);

    /// <summary>
    /// <see cref="BestHTTP.SignalR.Connection.OnStateChanged"/> event handler's delegate type.
    /// </summary>
    /// <param name="connection">The connection that the event fired on.</param>
    /// <param name="oldState">The connection's previous state.</param>
    /// <param name="newState">The connection's new state.</param>
    public delegate void OnStateChanged(Connection connection, ConnectionStates oldState, ConnectionStates newState);
}
