/*
 * Parses dotted locators whose elements may carry a bracketed repeating index, such as "a.b[2].c".
 * Several methods split on '[' and ']': "a[1].b[2]" splits into "a", "1", ".b", "2" and "", so
 * repeater values sit at the odd positions and each bracket pair adds two parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine.Wrapper
{
    public static class LocatorUtils
    {
        public static string GetLastElement(this string locator)
        {
            return locator?.Split('.').Last();
        }

        public static string GetLastElementParent(string locator)
        {
            // "a.b[2].c" gives "a.b[2]"; a locator of a single element has an empty parent.
            var lastDotIndex = locator.LastIndexOf('.');
            return lastDotIndex < 0 ? "" : locator.Substring(0, lastDotIndex);
        }

        /// <summary>
        /// Returns the locator unchanged when there is no inline locator. Otherwise the cut starts
        /// after the first case-insensitive match of the inline locator, plus one character for the
        /// dot that follows it.
        /// </summary>
        public static string GetLocatorWithInline(string locator, string inlineLocator)
        {
            if (string.IsNullOrEmpty(inlineLocator))
            {
                return locator;
            }

            // Inside an inline form the locator is taken relative to that form: "s.i.f[0].q" with
            // the inline locator "f[0]" gives "q".
            var inlineIndex = locator.IndexOf(inlineLocator, StringComparison.OrdinalIgnoreCase) + inlineLocator.Length + 1;
            return locator.Substring(inlineIndex);
        }

        public static string GetElementBeforeRepeater(string locator)
        {
            return locator?.Split('[', ']').FirstOrDefault();
        }

        /// <summary>
        /// "a.b[2]" gives "b": first the last dotted element, then the part of it before the
        /// repeater.
        /// </summary>
        public static string GetLastUuid(this string locator)
        {
            return GetElementBeforeRepeater(locator?.Split('.').Last());
        }

        public static string GetFirstUuid(string locator)
        {
            return GetElementBeforeRepeater(locator?.Split('.').First());
        }

        /// <summary>
        /// More than two parts means at least one bracket pair: "a[1]" splits into three parts,
        /// while "a" stays as one.
        /// </summary>
        public static bool IsWithRepeater(this string locator)
        {
            return !string.IsNullOrEmpty(locator) && locator.Split('[', ']').Count() > 2;
        }

        public static int GetRepeaterCount(string locator)
        {
            if (string.IsNullOrEmpty(locator))
            {
                return 0;
            }

            // The five parts of "a[1].b[2]" give 2; a locator with no brackets gives 1/2 = 0.
            return locator.Split('[', ']').Count() / 2;
        }

        public static int? TryToGetRepeatingIndex(this string locatorToParse)
        {
            if (IsWithRepeater(locatorToParse))
            {
                var splittedLocator = locatorToParse.Split('[', ']');
                int result;
                // The part before last holds the last repeater: "a[1].b[2]" gives 2 and "a[1].b"
                // gives 1. A non-numeric value there gives null.
                if (int.TryParse(splittedLocator[splittedLocator.Count() - 2], out result))
                {
                    return result;
                }

                return null;
            }

            return null;
        }

        public static IList<int> GetListOfRepeatingIndexesFromLocator(string locator)
        {
            IList<int> list = new List<int>();
            if (IsWithRepeater(locator))
            {
                var splittedLocator = locator.Split('[', ']');

                var locatorElementsCount = splittedLocator.Count();
                for (int i = 0; i < locatorElementsCount; i++)
                {
                    if (i % 2 != 0)
                    {
                        // int.Parse throws if a bracket holds something that is not a number;
                        // indexes are added in left-to-right order.
                        var rule = int.Parse(splittedLocator[i]);
                        list.Add(rule);
                    }
                }
            }

            return list;
        }
    }
}
