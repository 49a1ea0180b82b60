/*
 * Formats a second count as localized day, hour, minute and second parts joined by a separator.
 * Output starts at the largest nonzero unit and includes at most the next unit below it. All
 * overloads end in the three-argument one, which reuses one static StringBuilder.
 */
using System;
using System.Text;

namespace GarleVel.Utils
{
    public static class TimeUtils
    {
        private static StringBuilder builder = new StringBuilder();

        /// <summary>
        /// Passes an empty separator, so the parts run together, and through the next overload
        /// "time.instant" as the zero text.
        /// </summary>
        public static string TimeDurationToString(int seconds)
        {
            return TimeDurationToString(seconds, string.Empty);
        }

        public static string TimeDurationToString(this int seconds, string separator)
        {
            return TimeDurationToString(seconds, separator, "time.instant");
        }

        /// <summary>
        /// 90061 seconds is 1 day 1 h 1 min 1 s and prints days and hours only, while 3725 prints
        /// hours and minutes. Negative input has no positive part and returns an empty string.
        /// </summary>
        public static string TimeDurationToString(int seconds, string separator, string zeroKey)
        {
            if (seconds == 0)
            {
                // Zero uses the zeroKey text, or a literal "0" when the key is null or empty.
                return string.IsNullOrEmpty(zeroKey) ? "0" : Localization.Get(zeroKey);
            }

            TimeSpan span = new TimeSpan(0, 0, seconds);

            // Clearing the shared builder first keeps the previous call's text out of this result.
            builder.Remove(0, builder.Length);

            bool isFilled = false;

            if (span.Days > 0)
            {
                builder.AppendFormat("{0}{1}", span.Days, Localization.Get("time.abbrev.days"));
                isFilled = true;
            }
            if (span.Hours > 0)
            {
                if (isFilled)
                {
                    builder.Append(separator);
                }

                builder.AppendFormat("{0}{1}", span.Hours, Localization.Get("time.abbrev.hours"));
                isFilled = true;
            }
            if (span.Minutes > 0 && span.Days == 0)
            {
                if (isFilled)
                {
                    builder.Append(separator);
                }

                builder.AppendFormat("{0}{1}", span.Minutes, Localization.Get("time.abbrev.minutes"));
                isFilled = true;
            }
            if (span.Seconds > 0 && span.Days == 0 && span.Hours == 0)
            {
                if (isFilled)
                {
                    builder.Append(separator);
                }

                builder.AppendFormat("{0}{1}", span.Seconds, Localization.Get("time.abbrev.seconds"));
            }

            return builder.ToString();
        }
    }
}
