using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Locators are dot-separated UUID paths with optional bracketed repeat indexes, as in a.b[2].
    /// </summary>
    public static class LocatorUtils
    {
        public static string GetLastElement(string locator)
        {
            return locator?.Split('.').Last();
        }

        public static string GetElementBeforeRepeater(string locator)
        {
            // "b[2]" gives "b"; a locator with no brackets comes back unchanged.
            return locator?.Split('[', ']').FirstOrDefault();
        }

        public static string GetLastUuid(string locator)
        {
            return GetElementBeforeRepeater(locator?.Split('.').Last());
        }

        public static string GetFirstUuid(string locator)
        {
            return GetElementBeforeRepeater(locator?.Split('.').First());
        }

        public static bool IsWithRepeater(string locator)
        {
            // Splitting "a[2]" gives "a", "2", "" (three parts), so more than two parts means at
            // least one bracket pair.
            return !string.IsNullOrEmpty(locator) && locator.Split('[', ']').Count() > 2;
        }

        public static int GetRepeaterCount(string locator)
        {
            if (string.IsNullOrEmpty(locator))
            {
                return 0;
            }

            // "a[1].b[2]" splits into five parts, and 5 / 2 = 2 repeaters.
            return locator.Split('[', ']').Count() / 2;
        }

        public static int? TryToGetRepeatingIndex(string locatorToParse)
        {
            if (IsWithRepeater(locatorToParse))
            {
                var splittedLocator = locatorToParse.Split('[', ']');
                int result;
                // The second-to-last part is the last bracketed index: "a[1].b[2]" gives 2; a
                // non-numeric index gives null.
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
                    // Odd positions hold bracket contents: "a[1].b[2]" yields [1, 2]. int.Parse
                    // throws on non-numeric contents.
                    if (i % 2 != 0)
                    {
                        var rule = int.Parse(splittedLocator[i]);
                        list.Add(rule);
                    }
                }
            }

            return list;
        }
    }
}
