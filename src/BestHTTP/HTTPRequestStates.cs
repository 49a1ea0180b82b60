#pragma warning disable
namespace BestHTTP
{
    /// <summary>
    /// The life of a request. Finished, Error, Aborted and both timeout states are final.
    /// </summary>
    public enum HTTPRequestStates
    {
        // Initial state
        Initial,
        // The HTTPRequest added to the RequestQueue
        Queued,
        // The HTTPRequest sent to the server
        Processing,
        // The request finished without problem
        Finished,
        // The request finished with unrecoverable error
        Error,
        // The request aborted
        Aborted,
        // Connection closed/dropped before receiving all the expected data
        ConnectionTimedOut,
        // No response received until the specified period of time
        TimedOut
    }
}
