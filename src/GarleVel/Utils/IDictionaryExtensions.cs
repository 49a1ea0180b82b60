/*
 * Extension that gives any IDictionary a one-line debug form, {key=value,...}, with entries in the
 * dictionary's key enumeration order.
 */
using System;
using System.Collections.Generic;

namespace GarleVel.Utils {

    public static class IDictionaryExtensions {
        public static string ToDebugString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary) {
            if (dictionary == null) {
                throw new ArgumentNullException ("dictionary");
            }
            var entries = new string[dictionary.Count];
            var i = 0;
            foreach (TKey key in dictionary.Keys) {
                // A null value is written as the text null instead of calling ToString on it, so
                // an entry prints as x=null.
                entries [i] = key.ToString () + "=" + (dictionary [key] != null ? dictionary [key].ToString () : "null");
                i++;
            }
            return "{" + String.Join (",", entries) + "}";
        }
    }

}
