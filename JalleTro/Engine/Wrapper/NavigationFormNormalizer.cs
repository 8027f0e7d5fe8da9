/*
 * Inserts placeholder header and footer entries around runs of consecutive drilldown entries in
 * navigation lists. A run is closed by a non-drilldown entry, by a drilldown with a different
 * classifier, or by the end of the list. A header carries the translated theme of the application
 * form's drilldown element for that classifier; a run whose title is empty gets neither a header
 * nor a footer. Lists without drilldowns are returned as they are; otherwise a serialized copy is
 * changed, unless the caller turns cloning off.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine.Interface;

#endregion

namespace JalleTro.Engine.Wrapper
{
    public static class NavigationFormNormalizer
    {
        #region implementations

        /// <summary>
        /// FormDefinition is nulled on the caller's model before any copy is made, so the input
        /// loses it even when shouldClone is true.
        /// </summary>
        public static NavigationModel EnhanceHostNavigationModels(NavigationModel navigationModel, IRulebaseSyncResult rulebaseSyncResult, string languageCode, IEngineSerializationService serializer, bool shouldClone = true)
        {
            if (!navigationModel.NavigationList.Any(n => n.Type == NavigationElementModelType.Drilldown))
            {
                return navigationModel;
            }
            var rulebase = (SyncResult)rulebaseSyncResult;
            navigationModel.FormDefinition = null;

            var navigation = shouldClone ? serializer.DeserializeFormModel<NavigationModel>(serializer.Serialize(navigationModel)) : navigationModel;
            bool isInDrilldownQueue = false;
            string currentDrilldownClassifier = null;

            // Count is read again on every pass because insertions grow the list.
            for (int i = 0; i < navigation.NavigationList.Count(); i++)
            {
                bool isDrilldown = navigation.NavigationList[i].Type == NavigationElementModelType.Drilldown;

                if (isDrilldown)
                {
                    var classifier = rulebase.GetClassifierTypeForDrilldownFormUuid(navigation.NavigationList[i].Uuid);
                    // Inside a run, a change of classifier closes the run with a footer inserted
                    // before the current drilldown. i++ steps back onto that drilldown, and
                    // because the run is now closed, the XOR test below opens a new header for it.
                    if (isInDrilldownQueue && !string.Equals(classifier, currentDrilldownClassifier))
                    {
                        // we are in a queue of drilldowns but not the end of the queue (all drilldowns)
                        // insert a drilldown footer item
                        navigation.NavigationList.Insert(i, new NavigationElementModel() { Type = NavigationElementModelType.DrilldownFooter });
                        isInDrilldownQueue = false;
                        i++;
                    }

                    currentDrilldownClassifier = classifier;
                }
                // True only when the last element is a drilldown inside an open run, so the footer
                // must be appended after it.
                var endOfList = i == navigation.NavigationList.Count() - 1 && isInDrilldownQueue && isDrilldown;
                // Example: [A, D1(x), D2(x), D3(y), B] becomes [A, H, D1, D2, F, H, D3, F, B].
                // After a header is inserted at i, the next pass looks at the same drilldown
                // again, and the run is already open.
                if (isDrilldown ^ isInDrilldownQueue || endOfList)
                {
                    // we reached the start or end of a drilldown list 
                    // insert a placeholder at the end or start of the line
                    var title = isDrilldown ? GetDrilldownPlaceholderTitle(rulebase, navigation.ApplicationFormUuid, navigation.NavigationList[i].Uuid, languageCode) : "";
                    // Skipping leaves the run unopened, so it also receives no footer.
                    if (isDrilldown && string.IsNullOrEmpty(title) && !endOfList)
                    {
                        // do not show an empty placeholder tile
                        continue;
                    }
                    // A header goes before the drilldown. A footer goes before the non-drilldown
                    // that ends the run, or after the last element.
                    navigation.NavigationList.Insert(endOfList ? i + 1 : i,
                        new NavigationElementModel()
                        {
                            Title = title,
                            Type = isDrilldown && !endOfList ? NavigationElementModelType.DrilldownHeader : NavigationElementModelType.DrilldownFooter
                        });

                    isInDrilldownQueue = !isInDrilldownQueue;
                }
            }

            return navigation;
        }

        /// <summary>
        /// The whole list is copied once when any life has a drilldown, and each entry is then
        /// changed in place without a second clone.
        /// </summary>
        public static IList<LifeNavigationModel> EnhanceLifeNavigationModels(IList<LifeNavigationModel> lifeNavigationModels, IRulebaseSyncResult rulebaseSyncResult, string languageCode, IEngineSerializationService serializer)
        {
            if (!lifeNavigationModels.Any(l => l.NavigationModel.NavigationList.Any(n => n.Type == NavigationElementModelType.Drilldown)))
            {
                return lifeNavigationModels;
            }
            var result = serializer.DeserializeFormModel<IList<LifeNavigationModel>>(serializer.Serialize(lifeNavigationModels));

            foreach (var lifeNavigation in result)
            {
                lifeNavigation.NavigationModel = EnhanceHostNavigationModels(lifeNavigation.NavigationModel, rulebaseSyncResult, languageCode, serializer, false);
            }

            return result;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Finds the application form by case-insensitive uuid; SingleOrDefault throws if the uuid
        /// occurs twice. The first drilldown element whose classifier matches gives the theme,
        /// which is translated with the rulebase's default language as the fallback.
        /// </summary>
        private static string GetDrilldownPlaceholderTitle(SyncResult rulebase, string applicationFormUuid, string navigationUuid, string languageCode)
        {
            var classifier = rulebase.GetClassifierTypeForDrilldownFormUuid(navigationUuid);
            var applicationFormDefinition = rulebase.ApplicationForms.SingleOrDefault(a => a.Uuid.EqualsInsensitive(applicationFormUuid));
            var drilldownFormElement = applicationFormDefinition?.Elements.Where(e => e.Type == ApplicationFormElementType.Drilldown
                                                                                    && !string.IsNullOrEmpty(classifier)
                                                                                    && e.DrilldownClassifierType.Uuid.EqualsInsensitive(classifier));
            return TranslationService.GetTranslation(drilldownFormElement?.FirstOrDefault()?.Theme, languageCode, rulebase.GetDefaultLanguageCode());
        }

        #endregion
    }
}
