using System;
using System.Collections.Generic;

namespace Common.Core
{
    public static class StringExtensions
    {
        /// <summary>
        /// Ordinal comparison ignoring case; two nulls are equal, a null and a string are not.
        /// </summary>
        public static bool EqualsInsensitive(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces every occurrence of oldValue, matched ignoring case; a null newValue removes
        /// the occurrences.
        /// </summary>
        public static string ReplaceInsensitive(this string value, string oldValue, string newValue)
        {
            return value.Replace(oldValue, newValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when both strings hold the same set of elements between separators, in any order
        /// and ignoring case, e.g. "a;b" and "B;a" with ';'. Two nulls are equal, a null and a
        /// string are not.
        /// </summary>
        public static bool HasEqualSeparatedElements(this string value, string other, char separator)
        {
            if (value == null || other == null)
            {
                return value == other;
            }

            var elements = new HashSet<string>(value.Split(separator), StringComparer.OrdinalIgnoreCase);
            return elements.SetEquals(other.Split(separator));
        }
    }
}
