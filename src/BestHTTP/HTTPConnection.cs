namespace BestHTTP
{
    /// <summary>
    /// Describes the supported protocols either to access the remote server or the protocol used for message exchanges after an Upgrade request.
    /// </summary>
    public enum SupportedProtocols
    {
        /// <summary>
        /// The protocol is not known.
        /// </summary>
        Unknown,

        /// <summary>
        /// Plain old HTTP/HTTPS.
        /// </summary>
        HTTP,

        /// <summary>
        /// WebSocket protocol.
        /// </summary>
        WebSocket,

        /// <summary>
        /// Server-Sent Events communication.
        /// </summary>
        ServerSentEvents
    };

    /// <summary>
    /// This interface represents an installable protocol implementation. After the client and the server agree 
    /// on using a different protocol via the Upgrade mechanism, new protocol is represented by this interface.
    /// <see cref="BestHTTP.SupportedProtocols"/>, <see cref="BestHTTP.WebSocket.WebSocketResponse"/>, <see cref="BestHTTP.ServerSentEvents.EventSourceResponse"/>
    /// </summary>
    public interface IProtocol
    {
        /// <summary>
        /// True if the protocol already closed. The owning connection can drop the instance.
        /// </summary>
        bool IsClosed { get; }

        /// <summary>
        /// This function will be called in every loop of the connection's processing to give a chance to do periodical 
        /// work, read incoming data, etc.
        /// </summary>
        void HandleEvents();
    }
}
