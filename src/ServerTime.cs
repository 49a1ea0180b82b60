using System;
using UnityEngine;

/// <summary>
/// should only be used for displaying times
/// </summary>
public static class ServerTime {
    private static DateTime mServerTime;
    private static DateTime mLocalTime;
    private static TimeSpan mLocalToServerDiff;

    public static readonly DateTime ServerEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static DateTime ParseServerTime(long serverTime) {
        return ServerEpoch + new TimeSpan(serverTime * MS_TO_TICKS);
    }

    /// <summary>
    /// Example: 1,500 ms gives 15,000,000 ticks.
    /// </summary>
    const long MS_TO_TICKS = 10000;

    public static long ToServerMs(DateTime serverTime) {
        return (serverTime - ServerEpoch).Ticks / MS_TO_TICKS;
    }

    /// <summary>
    /// Computed during static initialization, while MaxServerMs is still 0, so the MaxValue guard
    /// below is skipped on that first call.
    /// </summary>
    public static readonly long MaxServerMs = LocalTimeToServerMs(DateTime.MaxValue);

    public static long LocalTimeToServerMs(DateTime localTime) {
        return ToServerMs(LocalTimeToServerTime(localTime));
    }

    /// <summary>
    /// Synchronizes the client DateTime with the server DateTime 
    /// </summary>
    public static void Sync(long serverTime) {
        mLocalTime = DateTime.UtcNow;
        mServerTime = ParseServerTime(serverTime);

        mLocalToServerDiff = mServerTime - mLocalTime;
    }

    /// <summary>
    /// Projects the last synced server time forward by local elapsed time; it should equal UtcNow
    /// plus the offset, and a mismatch is logged.
    /// </summary>
    public static DateTime ServerNow {
        get {
            var utcNow = DateTime.UtcNow;
            var timeDiff = utcNow - mLocalTime;
            var usingMServer = mServerTime + timeDiff;
            var usingUtc = utcNow + mLocalToServerDiff;

            if( usingMServer != usingUtc ) {
                Debug.LogError( string.Format("Time calcs are different by {0} ticks", Math.Abs(usingMServer.Ticks - usingUtc.Ticks)) );
            }

            return usingMServer;
        }
    }

    /// <summary>
    /// True when the new server time moved within acceptableDrift seconds of local elapsed time
    /// since the last sync.
    /// </summary>
    public static bool ValidateServerTime(long newServerTime, double acceptableDrift = 10) {
        var newServerTimeDt = ParseServerTime(newServerTime);
        var localTimeNow = DateTime.UtcNow;

        var serverTimeDiff = newServerTimeDt - mServerTime;
        var localTimeDiff = localTimeNow - mLocalTime;
        if( Math.Abs((serverTimeDiff - localTimeDiff).TotalSeconds) < acceptableDrift ) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Computes the local time as if it were server time. 
    /// This is useful for using server provided time strings in local time calculations
    /// and allows accurate date time comparisons
    /// </summary>
    /// <param name="localTime"></param>
    /// <returns></returns>
    public static DateTime LocalTimeToServerTime(DateTime localTime) {
        if( localTime == DateTime.MaxValue && MaxServerMs != 0 ) {
            Debug.LogWarning("Attempting to convert DateTime.MaxValue to server time.");
            // Returns MaxValue without the offset, so adding a positive offset cannot overflow.
            return localTime.ToUniversalTime();
        }

        return localTime.ToUniversalTime() + mLocalToServerDiff;
    }

    /// <summary>
    /// Converts server time, milliseconds since 1970 UTC into local time
    /// </summary>
    public static DateTime ServerTimeToLocalTime(long serverTime) {
        return ParseServerTime(serverTime) - mLocalToServerDiff;
    }

    public static string LocalTimeToServerMsTimeString(DateTime localTime) {
        return ToServerMs(LocalTimeToServerTime(localTime)).ToString();
    }
}
