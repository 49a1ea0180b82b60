using System;
using System.Linq;

namespace BestHTTP.Extensions
{
    /// <summary>
    /// Objects that need a periodic update should inherit from this interface and register themself to the Heartbeats.
    /// </summary>
    public interface IHeartbeat
    {
        /// <summary>
        /// This function will be called when the HeartbeatManager's thread don't have much work to do on update.
        /// </summary>
        /// <param name="dif">Difference of the last heartbeat HeartbeatManager is called.</param>
        void OnHeartbeatUpdate(TimeSpan dif);
    }
}
