/*
 * String helpers for display: removing accents, turning underscore-separated enum names into
 * words, grouping digits, shortening large numbers with localized suffixes, and removing newlines
 * from names. The number formatters share one NumberFormatInfo that FormatInteger rewrites on
 * every call, and the shortening methods fall back to FormatInteger below their thresholds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GarleVel.Utils
{
    public static class Text
    {
        /// <summary>
        /// "Café" decomposes to "Cafe" plus a combining accent; the accent is dropped and "Cafe" is
        /// returned. Null text throws, and a log line is written only when the result differs
        /// beyond letter case.
        /// </summary>
        public static string RemoveDiacritics(string text)
        {
            // Decompose all accented characters into their base+accent char parts
            var normalized = text.Normalize(NormalizationForm.FormD);

            // Strip all the accent characters out of the stream
            var output = new StringBuilder();
            foreach (var letter in normalized)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(letter) != UnicodeCategory.NonSpacingMark)
                {
                    output.Append(letter);
                }
            }

            // Recompose the parts into single chars again
            var recomposed = output.ToString().Normalize(NormalizationForm.FormC);

            if (!string.Equals(text, recomposed, StringComparison.InvariantCultureIgnoreCase))
            {
                UnityEngine.Debug.Log(string.Format("RemoveDiacritics: '{0}' to '{1}'", text, recomposed));
            }

            return recomposed;
        }
        /// <summary>
        /// A mapped entry wins. Otherwise each word keeps its first character and lowercases the
        /// rest, so "GOLD_MINE" becomes "Gold Mine" while "gold_mine" stays "gold mine".
        /// </summary>
        public static string FixEnumString(string enumString)
        {
            string returnText = enumString;

            if (fixedEnumStringMap.ContainsKey(enumString))
            {
                returnText = fixedEnumStringMap[enumString];
            }
            else
            {
                // An empty segment, from an empty string, a leading or trailing underscore or
                // "A__B", makes currentWord[0] throw IndexOutOfRangeException.
                string[] words = enumString.Split('_');

                for (int i = 0; i < words.Length; i++)
                {
                    var currentWord = words[i];
                    words[i] = string.Format("{0}{1}", currentWord[0], currentWord.Substring(1).ToLower());
                }

                returnText = string.Join(" ", words);
            }

            return returnText;
        }

        private static Dictionary<string, string> fixedEnumStringMap = new Dictionary<string, string>();

        private static NumberFormatInfo nfi = new CultureInfo ("en-US", false).NumberFormat;
        /// <summary>
        /// "N" with zero decimals groups the digits by threes, so 1234567 gives "1 234 567" with
        /// the default separator.
        /// </summary>
        public static string FormatInteger(this int value, string groupSeparator = " ")
        {
            nfi.NumberGroupSeparator = groupSeparator;
            nfi.NumberDecimalDigits = 0;

            string returnString = value.ToString("N", nfi);
            return returnString;
        }

        /// <summary>
        /// Values under 1000, including all negatives, print in full. Larger values print as a
        /// float in thousands, so 1500 gives "1.5" and 1234 gives "1.234" before the suffix.
        /// </summary>
        public static string FormatIntegerByThousands(int value)
        {
            if (value < 1000)
            {
                return FormatInteger(value);
            }
            
            var modifiedValue = value / 1000f;
            return string.Format("{0}{1}", modifiedValue, Localization.Get("textFormatter.thousandsPrefix"));
        }

        /// <summary>
        /// The cutoff is ten million, not one million: 9,999,999 prints in full, and 12,500,000
        /// prints as "12.5" plus the suffix.
        /// </summary>
        public static string FormatIntegerByMillions(int value)
        {
            if (value < 10000000)
            {
                return FormatInteger(value);
            }

            var modifiedValue = value / 1000000f;
            return string.Format("{0}{1}", modifiedValue, Localization.Get("textFormatter.millionsPrefix"));
        }

        /// <summary>
        /// "0.##" rounds to at most two decimals, so 1234 gives "1.23". Because the unit is chosen
        /// before rounding, 999,999 prints as "1000" with the thousands suffix.
        /// </summary>
        public static string FormatIntegerByThousandsAndMillionsMaxChar4(int value)
        {
            if (value < 1000)
            {
                return FormatInteger(value);
            }

            float modifiedValue = value;
            string prefix = Localization.Get("textFormatter.thousandsPrefix");
            if (value < 1000000)
            {
                modifiedValue = value/1000f;
            }
            else
            {
                modifiedValue = value / 1000000f;
                prefix = Localization.Get("textFormatter.millionsPrefix");
            }

            return string.Format("{0:0.##}{1}", modifiedValue, prefix);
        }

        public static bool ShouldStripPlayerName(string name)
        {
            return !string.IsNullOrEmpty(name) && (name.Contains("\n") || name.Contains("\r"));
        }

        /// <summary>
        /// Removes every \n and \r with no replacement space; null and empty names pass through
        /// unchanged.
        /// </summary>
        public static string StripNewLines(this string name)
        {
            if ( ShouldStripPlayerName(name) )
            {
                name = name.Replace("\n", string.Empty).Replace("\r", string.Empty);
            }

            return name;
        }
    }
}
