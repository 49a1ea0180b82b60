#pragma warning disable

namespace BestHTTP
{
    /// <summary>
    /// Represents the state of an under-construction or already in use low level connection.
    /// </summary>
    enum HTTPConnectionStates
    {
        /// <summary>
        /// The starting state, before any processing.
        /// </summary>
        Initial,
        /// <summary>
        /// Connection is under processing. 
        /// </summary>
        Processing,
        /// <summary>
        /// The connection is redirected to a new location.
        /// </summary>
        Redirected,
        /// <summary>
        /// The protocol successfully upgraded to to another one. (WebSocket)
        /// </summary>
        Upgraded,
        /// <summary>
        /// The protocol wants to shut down itself. (WebSocket after a close message sent over the wire)
        /// </summary>
        WaitForProtocolShutdown,
        /// <summary>
        /// The processing is over. Lingering installed protocols get its HandleEvents called so they
        /// have a chance to do a proper shutdown. In this state the HTTPConnection. The connection can be 
        /// removed from the active connections list, but only the protocol reports that it fulfilled the request.
        /// </summary>
        WaitForRecycle,
        /// <summary>
        /// The connection is free to use. It can be removed from the connections list.
        /// </summary>
        Free,
        /// <summary>
        /// Abort is requested. This is only used to inform the protocols.
        /// </summary>
        AbortRequested,
        /// <summary>
        /// This connection is timed out and will be closed.
        /// </summary>
        TimedOut,
        /// <summary>
        /// This connection cannot process any more request.
        /// </summary>
        Closed
    }
}
