namespace BestHTTP.SignalR
{
    /// <summary>
    /// Message type descriptors set internally by the client connection to expedite message parsing and processing.
    /// </summary>
    public enum MessageTypes
    {
        /// <summary>
        /// Represents an empty keep-alive message.
        /// </summary>
        KeepAlive = 0,

        /// <summary>
        /// Represents all other types of messages including those originating from a hub.
        /// </summary>
        Data = 1,

        /// <summary>
        /// Represents multiple (bundled) messages.
        /// </summary>
        Multiple = 2,

        /// <summary>
        /// Result of a client invocation, which includes hub method invocation results and errors.
        /// </summary>
        Result = 3,

        /// <summary>
        /// Failure when invoking a hub method.
        /// </summary>
        Failure = 4,
        
        /// <summary>
        /// A hub method is invoked from the server.
        /// </summary>
        MethodCall = 5,

        /// <summary>
        /// Pairs with ProgressMessage for a running hub invocation. Values are explicit, so each
        /// type keeps its number if members are reordered.
        /// </summary>
        Progress = 6
    }
}
