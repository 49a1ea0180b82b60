/*
 * Formats a dictionary as a debug string such as {a=1,b=2} by joining one key=value entry per key.
 * An empty dictionary yields {}.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarleVel.Utils {

    public static class DebugUtils {

        public static void DrawBounds(Bounds bounds, Color color)
        {
        }
        
        public static string DumpDictionary<TKey, TValue> (Dictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null) {
                throw new ArgumentNullException ("dictionary");
            }
            // The array is sized to Count, so the loop fills one slot per key in enumeration
            // order. A null dictionary is rejected before this point.
            var entries = new string[dictionary.Count];
            var i = 0;
            foreach (TKey key in dictionary.Keys) {
                entries [i] = key.ToString () + "=" + dictionary [key].ToString ();
                i++;
            }
            return "{" + String.Join (",", entries) + "}";
        }
    }
}
