/*
 * Lifecycle states, from Initial to Closed, that OnStateChangedDelegate passes as the old and new
 * state.
 */
using BestHTTP.Extensions;

namespace BestHTTP.ServerSentEvents
{
    public enum States
    {
        Initial,
        Connecting,
        Open,
        Retrying,
        Closing,
        Closed
    };

}
