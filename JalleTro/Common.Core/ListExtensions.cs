using System;
using System.Collections.Generic;

namespace Common.Core
{
    public static class ListExtensions
    {
        /// <summary>
        /// Removes, in place, every item that matches the predicate, for any IList; returns how
        /// many were removed.
        /// </summary>
        public static int RemoveAll<T>(this IList<T> list, Func<T, bool> predicate)
        {
            var removed = 0;
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }

            return removed;
        }
    }
}
