using System;

namespace BestHTTP.Statistics
{
    /// <summary>
    /// Besides the current statistics, you can also indicate what information you want to add. For speedup, you can create only the information you ask.
    /// </summary>
    [Flags]
    public enum StatisticsQueryFlags : byte
    {
        /// <summary>
        /// Each flag is one bit (1, 2 and 4), so flags combine with | and are tested with &amp;.
        /// </summary>
        Connections = 1 << 0,
        Cache = 1 << 1,
        Cookies = 1 << 2,

        /// <summary>
        /// 0xFF sets all eight bits of the byte, including the five no flag uses yet, so All also
        /// covers any flag added later.
        /// </summary>
        All = 0xFF
    }
}
