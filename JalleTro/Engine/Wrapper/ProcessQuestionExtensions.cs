/*
 * Extension methods that read uuids and repeating indexes from an IProcessQuestion's main, inline
 * and navigation locators by delegating to LocatorUtils, so models can expose them without storing
 * them.
 */
using System.Linq;
using Common.Core;

namespace JalleTro.Engine.Wrapper
{
    public static class ProcessQuestionExtensions
    {
        public static bool IsWithRepeater(this IProcessQuestion question)
        {
            return LocatorUtils.IsWithRepeater(question.Locator);
        }

        public static string GetUuid(this IProcessQuestion question)
        {
            return LocatorUtils.GetLastUuid(question.Locator);
        }

        public static string GetInlineUuid(this IProcessQuestion question)
        {
            return LocatorUtils.GetLastUuid(question.InlineLocator);
        }

        public static int? GetInlineIndex(this IProcessQuestion question)
        {
            return LocatorUtils.TryToGetRepeatingIndex(question.InlineLocator);
        }

        public static int? GetNavigationIndex(this IProcessQuestion question)
        {
            return LocatorUtils.TryToGetRepeatingIndex(question.NavigationLocator);
        }

        /// <summary>
        /// The repeating index parsed from the question locator comes first. Only when the locator
        /// has none and a container is given does the method fall back to the first instance whose
        /// attribute comes from this question's uuid. It returns null when no such instance exists
        /// or no container is given.
        /// </summary>
        public static int? GetEntityRepeatingIndex(this IProcessQuestion question, DataEntityContainer entityContainer = null)
        {
            var locatorIndex = LocatorUtils.TryToGetRepeatingIndex(question.Locator);
            if (!locatorIndex.HasValue && entityContainer != null)
            {
                var questionUuid = question.GetUuid(); //Use GetUuid instead of Uuid, since we don't want the inline Uuid
                var instanceValueAttributes = entityContainer.GetInstancesWithQuestionUuidSource(questionUuid);
                return instanceValueAttributes.FirstOrDefault()?.RepeatableIndex;
            }
            return locatorIndex;
        }

        public static string GetNavigationUuid(this IProcessQuestion question)
        {
            return LocatorUtils.GetLastUuid(question.NavigationLocator);
        }
    }
}
