/*
 * Filters any sequence eagerly into a new List in input order, walking it once; an empty sequence
 * yields an empty list.
 */
using System;
using System.Collections.Generic;

namespace GarleVel.Utils
{
    public static class EnumeratorUtils
    {
        public static IList<T> FindAll<T>(this IEnumerable<T> enumerator, Predicate<T> doesMatch)
        {
            var toReturn = new List<T>();
            foreach (var element in enumerator)
            {
                if (doesMatch(element))
                {
                    toReturn.Add(element);
                }
            }
            return toReturn;
        }
    }
}
