using UnityEngine;

using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace GarleVel.Utils
{
	/// <summary>
	/// Helper class to record timing data of code. Has the ability to record and restart a Stopwatch and will keep track of the 
	/// amount of time taken by many calls with the same description.
	/// </summary>
	public class CodeTimingData
	{
		/// <summary>
		/// Code timing record.
		/// </summary>
		private class CodeTiming
		{
			public string desc;
			/// <summary>
			/// Total milliseconds summed over every record made with this description.
			/// </summary>
			public long time;
		}
		private Dictionary<string, CodeTiming>  timings = new Dictionary<string, CodeTiming>();
		private Dictionary<string, int>         counts = new Dictionary<string, int>();

        /// <summary>
        /// Records the time taken by the Stopwatch since it was last restarted and sticks
		/// the timing with a descriptoin. If this description has been recorded previously then
		/// the time is added to the total amount of time spent on this description.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="watch"></param>
        public void recordAndRestartStopwatch(string desc, Stopwatch watch)
        {
            CodeTiming timing = null;
            if (timings.ContainsKey(desc))
            {
                timing = timings[desc];
            }
            else
            {
                timing = new CodeTiming();
                timing.desc = desc;
                timings[desc] = timing;
            }

            // The watch is stopped before reading so the elapsed time does not grow while being
            // read. Restarting it lets consecutive calls time consecutive sections.
            watch.Stop();

            // Only whole milliseconds are added, so an interval of 0.9 ms adds 0.
            timing.time += watch.ElapsedMilliseconds;

            watch.Reset();
            watch.Start();
        }

		/// <summary>
		/// Increments the count by one for a description, or creates a count of 1.
		/// </summary>
		/// <param name="desc">Description.</param>
		public void incrementCount(string desc)
		{
			if (counts.ContainsKey(desc))
			{ counts[desc]++; }
			else
			{ counts[desc] = 1; }
		}

        /// <summary>
        /// Returns a pretty formatted string of all of the added time values stored in this class.
        /// </summary>
        /// <returns></returns>
        public string TimingsToString()
        {
            StringBuilder result = new StringBuilder();
            foreach (CodeTiming timing in timings.Values)
            {
                // Entries appear in dictionary enumeration order, and the string keeps a trailing
                // ", ".
                result.Append(string.Format("{0} - {1} ms, ", timing.desc, timing.time));
            }
            return result.ToString();
        }

		/// <summary>
		/// Returns a pretty formatted string of all of the counts gathered up
		/// </summary>
		/// <returns>The to string.</returns>
		public string CountsToString()
		{
			StringBuilder result = new StringBuilder();
			foreach (string desc in counts.Keys)
			{
				result.Append(string.Format("{0} = {1}, ", desc, counts[desc]));
			}
			return result.ToString();
		}

		/// <summary>
		/// Resets all of the timing values
		/// </summary>
		public void Reset()
		{
			// Clears both totals and counts. Stopwatches passed in earlier are not touched.
			timings.Clear();
			counts.Clear();
		}
	}
}
