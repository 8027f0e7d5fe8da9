using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine;
using JalleTro.Exceptions;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Extension helpers that turn form and data definitions into dotted element paths. A path
    /// segment is a uuid or name, and a repeating section is followed by its index, as in
    /// "a.b[0].c".
    /// </summary>
    public static class DefinitionModelLocatorResolver
    {
        /// <summary>
        /// Gets the inline form locator part.
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="locator">The locator.</param>
        /// <returns></returns>
        public static string GetInlineFormLocatorPart(this FormDefinitionModel formDefinition, string locator)
        {
            // Walks the locator one segment per level, starting from the main section, and stops
            // at the first inline section reached.
            var locatorParts = locator.Split('.');

            FormElementDefinitionModel formElement = formDefinition.MainSection;

            foreach (string locatorPart in locatorParts)
            {
                // Each segment may carry an index, so only its last uuid is matched against the
                // children.
                var elementUuid = LocatorUtils.GetLastUuid(locatorPart);
                if (formElement is SectionDefinitionModel)
                {
                    var sectionDefinition = (SectionDefinitionModel)formElement;
                    // The segment that lands on an inline section is returned as it stands, index
                    // included.
                    if (sectionDefinition.InLine)
                    {
                        return locatorPart;
                    }

                    // Zero matches gives null, which ends the descent. A duplicate uuid among
                    // siblings makes SingleOrDefault throw.
                    formElement =
                        sectionDefinition.ChildDefinitions.SingleOrDefault(
                            c => c.Uuid.EqualsInsensitive(elementUuid));
                }
                else
                {
                    // Once a non-section is reached, every later segment sees null and the method
                    // ends up returning null.
                    formElement = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the attribute definition for a locator.
        /// </summary>
        /// <param name="rulebase">A rulebase to be seached for.</param>
        /// <param name="locator"></param>
        /// <returns>An attribute defined within sought locator.</returns>
        /// <exception cref="MagnumJSCalculationException"></exception>
        public static AttributeDefinitionModel GetAttributeDefinitionForLocator(this SyncResult rulebase, string locator)
        {
            // The last segment is the attribute name and the one before it is the entity name, so
            // "life.smoker" looks up entity "life" and attribute "smoker".
            var locatorList = locator.Split('.');
            var dataModel = rulebase.GetRootDataModel();

            // Fewer than two segments leaves no entity to look up, so error "006" is thrown with
            // the locator as its parameter.
            if (locatorList.Count() < 2)
            {
                var exception =
                    new MagnumJSCalculationException("006",
                        $"Cannot get attribute for locator '{locator}' – should be at least 2 elements!");
                exception.Parameters = new[]
                {
                    locator
                };
                throw exception;
            }
            var entityName = locatorList[locatorList.Count() - 2];
            // Entity names are matched case-insensitively and should be unique, since a duplicate
            // makes SingleOrDefault throw.
            var entityDefinition = dataModel.EntityDefinitions.SingleOrDefault(e => e.Name.EqualsInsensitive(entityName));
            if (entityDefinition == null)
            {
                return null;
            }

            var attributes = entityDefinition.AttributeDefinitions;

            // Yields null when the entity has no attribute list or no attribute matches the name.
            return attributes?.SingleOrDefault(a => a.Name.EqualsInsensitive(locatorList.Last()));
        }

        /// <summary>
        /// Gets the list with parent definitions.
        /// </summary>
        /// <param name="sectionDefinition">The section definition.</param>
        /// <param name="targetElementUuid">The target element uuid.</param>
        /// <returns></returns>
        public static List<FormElementDefinitionModel> GetListWithParentDefinitions(this SectionDefinitionModel sectionDefinition, string targetElementUuid)
        {
            // Depth-first search that returns the chain of sections from this section down to the
            // target, target last. For main > A > B > target the result is [A, B, target], and the
            // section it is called on is never included.
            var result = new List<FormElementDefinitionModel>();

            foreach (var childDefinition in sectionDefinition.ChildDefinitions)
            {
                var isFound = childDefinition.Uuid.EqualsInsensitive(targetElementUuid);

                // A direct child match returns at once, so anything collected from earlier
                // siblings is returned along with it.
                if (isFound == true)
                {
                    result.Add(childDefinition);
                    return result;
                }

                var sectionChildDefinition = childDefinition as SectionDefinitionModel;
                if (sectionChildDefinition != null)
                {
                    var childResult = GetListWithParentDefinitions(sectionChildDefinition, targetElementUuid);
                    if (childResult != null)
                    {
                        result.Add(sectionChildDefinition);
                        result.AddRange(childResult);
                    }
                }
            }

            // Null, not an empty list, means the target lies nowhere under this section. Callers
            // that enumerate the result rely on it being found.
            if (result.Any() == false)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Builds the locator for attribute.
        /// </summary>
        /// <param name="rulebase">The Magnum rulebase.</param>
        /// <param name="attributeUuid">The attribute uuid.</param>
        /// <returns></returns>
        public static string BuildLocatorForAttribute(this SyncResult rulebase, string attributeUuid)
        {
            // A null rulebase gives an empty locator rather than an exception.
            var result = "";

            if (rulebase == null)
            {
                return result;
            }

            var dataModel = rulebase.GetRootDataModel();

            // Exactly one entity must own the attribute, otherwise Single throws.
            var parentEntity = dataModel.EntityDefinitions.Single(e => e.AttributeDefinitions.Any(a => a.Uuid.EqualsInsensitive(attributeUuid)));
            // Climbs through ParentUuid and puts each parent name in front, so Case > Life gives
            // "Case.Life". The result names entities only, never the attribute itself.
            while (parentEntity != null)
            {
                result = string.IsNullOrEmpty(result) ? parentEntity.Name : $"{parentEntity.Name}.{result}";
                parentEntity = dataModel.EntityDefinitions.SingleOrDefault(e => e.Uuid.EqualsInsensitive(parentEntity.ParentUuid));
            }

            return result;
        }

        /// <summary>
        /// Builds the locator for an entity from its name and the names of its parents, as in
        /// "Case.Life". An unknown entity gives an empty locator.
        /// </summary>
        public static string BuildLocatorForEntity(this SyncResult rulebase, string entityUuid)
        {
            var result = "";
            var dataModel = rulebase.GetRootDataModel();

            var entity = dataModel.EntityDefinitions.SingleOrDefault(e => e.Uuid.EqualsInsensitive(entityUuid));
            while (entity != null)
            {
                result = string.IsNullOrEmpty(result) ? entity.Name : $"{entity.Name}.{result}";
                entity = dataModel.EntityDefinitions.SingleOrDefault(e => e.Uuid.EqualsInsensitive(entity.ParentUuid));
            }

            return result;
        }

        /// <summary>
        /// Builds the multiple locators for element uuid.
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="formNavigationModel">The form navigation model.</param>
        /// <param name="targetElementUuid">The target element uuid.</param>
        /// <param name="initialLocator">The initial locator.</param>
        /// <param name="inlineLocator">The inline locator.</param>
        /// <returns></returns>
        public static IList<string> BuildMultipleLocatorsForElementUuid(this FormDefinitionModel formDefinition,
            FormNavigationElementModel formNavigationModel, string targetElementUuid,
            string initialLocator, string inlineLocator = null)
        {
            // An inline locator always resolves to a single path. Without one, every repeating
            // instance is listed.
            if (string.IsNullOrEmpty(inlineLocator) == false)
            {
                IList<string> result = new List<string>
                {
                    BuildLocatorForInlineElementUuid(formDefinition, targetElementUuid, initialLocator, inlineLocator)
                };
                return result;
            }

            return BuildMultipleLocatorsForCommonElementUuid(formDefinition, formNavigationModel, targetElementUuid,
                initialLocator);
        }

        /// <summary>
        /// Builds the locator for element uuid.
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="targetElementUuid">The target element uuid.</param>
        /// <param name="initialLocator">The initial locator.</param>
        /// <param name="inlineLocator">The inline locator.</param>
        /// <param name="targetIndex">Index of the target element.</param>
        /// <returns>
        ///   <br />
        /// </returns>
        public static string BuildLocatorForElementUuid(this FormDefinitionModel formDefinition, 
            string targetElementUuid, string initialLocator, string inlineLocator = null, int? targetIndex = null)
        {
            // A non-empty inline locator takes the inline route and targetIndex is ignored.
            if (string.IsNullOrEmpty(inlineLocator) == false)
            {
                return BuildLocatorForInlineElementUuid(formDefinition, targetElementUuid, initialLocator, inlineLocator);
            }

            return BuildLocatorForCommonElementUuid(formDefinition, targetElementUuid, initialLocator, targetIndex);
        }

        /// <summary>
        /// Builds the multiple locators for common element uuid.
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="formNavigationModel">The form navigation model.</param>
        /// <param name="targetElementUuid">The target element uuid.</param>
        /// <param name="initialLocator">The initial locator.</param>
        /// <returns></returns>
        private static IList<string> BuildMultipleLocatorsForCommonElementUuid(this FormDefinitionModel formDefinition,
            FormNavigationElementModel formNavigationModel, string targetElementUuid, string initialLocator)
        {
            var result = new List<string>();

            // The locator carries the indexes taken from initialLocator, which may cover fewer
            // repeating levels than the definition has.
            var locator = BuildLocatorForCommonElementUuid(formDefinition, targetElementUuid, initialLocator);
            var parentsList =
                GetListWithParentDefinitions(formDefinition.MainSection, targetElementUuid)
                    .Where(f => !string.Equals(f.Uuid, targetElementUuid, StringComparison.OrdinalIgnoreCase));

            // The number of repeating ancestors is compared with the number of indexes already in
            // the locator to decide whether the path is fully indexed.
            var repeatableCount = parentsList.Count(p => (p as SectionDefinitionModel)?.Repeating == true);
            var localRepeaterCount = LocatorUtils.GetRepeaterCount(locator);

            if (repeatableCount <= localRepeaterCount)
            {
                // existing indexes found; example: mortage.debtors.debtors[0].occupation[0]
                result.Add(locator); // [0] -> the provided full locator
            }
            else
            {
                // if indexes not found - add all possible indexes; example: life.lifeAssured.lifeAssured[?].smoker[?]
                var definitionParent =
                    parentsList
                        .Last(p => (p as SectionDefinitionModel)?.Repeating == true);

                // The start of the locator segment that belongs to the parent is used as the split
                // point, since each parent contributes one dotted segment in order.
                var definitionParentPosition = parentsList.ToList().IndexOf(definitionParent);
                var definitionParentUuidIndex = string.Join(".", locator.Split('.').Take(definitionParentPosition)).Length + (definitionParentPosition > 0 ? 1 : 0);

                var sectionPath = locator.Substring(0, definitionParentUuidIndex + definitionParent.Uuid.Length); //life.lifeAssured[1].lifeAssured[?]
                var parentFormElement = formNavigationModel?.GetElementForLocator(sectionPath) as FormElementRepeatingContainer;

                // The +1 skips the dot that follows the parent uuid.
                var remainingPath = locator.Substring(definitionParentUuidIndex + definitionParent.Uuid.Length + 1);

                // When there is no navigation model or container, or no instances, only the
                // unindexed path is returned.
                if (parentFormElement?.RepeatingInstances != null)
                {
                    foreach (var instance in parentFormElement.RepeatingInstances)
                    {
                        // For instances 0 and 1 this gives "s[0].rest" and "s[1].rest", and
                        // "s.rest" is added after them.
                        var instanceLocator = $"{sectionPath}[{instance.RepeatingIndex}].{remainingPath}";
                        result.Add(instanceLocator);
                    }
                }

                // the base locator without index is added as well
                var newInstanceLocator = $"{sectionPath}.{remainingPath}";
                result.Add(newInstanceLocator);
            }

            return result;
        }

        /// <summary>
        /// Builds the locator for inline element uuid.
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="targetElementUuid">The target element uuid.</param>
        /// <param name="initialLocator">The initial locator.</param>
        /// <param name="inlineLocator">The inline locator.</param>
        /// <returns></returns>
        private static string BuildLocatorForInlineElementUuid(this FormDefinitionModel formDefinition, 
            string targetElementUuid, string initialLocator, string inlineLocator)
        {
            // Points just past the first case-insensitive occurrence of inlineLocator in
            // initialLocator. If it is absent, IndexOf returns -1 and the offsets go wrong.
            var inlineIndex = initialLocator.IndexOf(inlineLocator, StringComparison.OrdinalIgnoreCase) + inlineLocator.Length;
            // The part after the inline locator is resolved as an ordinary path relative to the
            // form.
            var processInlineLocator = initialLocator.Substring(inlineIndex + 1); // +1: # skip .

            var inlineElementLocator = BuildLocatorForCommonElementUuid(formDefinition, targetElementUuid, processInlineLocator);

            // The inline prefix is kept exactly as given and the resolved path is appended after a
            // dot.
            var restLocator = initialLocator.Substring(0, inlineIndex);
            return $"{restLocator}.{inlineElementLocator}";
        }

        /// <summary>
        /// Builds the locator for common element uuid.
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="targetElementUuid">The target element uuid.</param>
        /// <param name="initialLocator">The initial locator.</param>
        /// <param name="targetIndex">Index of the target element, which should be added to the end of the locator (new instance case).</param>
        /// <returns>
        ///   <br />
        /// </returns>
        private static string BuildLocatorForCommonElementUuid(this FormDefinitionModel formDefinition, 
            string targetElementUuid, string initialLocator, int? targetIndex = null)
        {
            // Splitting on both brackets puts every index at an odd position. "a[0].b[2]" splits
            // into {"a", "0", ".b", "2", ""}, which gives indexes {0, 2}.
            var initialElements = string.IsNullOrEmpty(initialLocator) 
                ? new string[] { } 
                : initialLocator.Split(new[] { '[', ']' }); // example: mortage.debtors[0]. debtorsDetails[0].debtorsAddress[2]; output: path {mortage, debtors}, indexes {0, 0, 2}
            var indexes = new List<int>();
            for (var i = 1; i < initialElements.Count() ; i += 2) // i = 1: skip first resolved name, increment by 2: index is always on odd position
            {
                int index;
                // Odd parts that do not parse as integers, such as a "?" placeholder, are skipped.
                if (int.TryParse(initialElements[i], out index))
                {
                    indexes.Add(index);
                }
            }

            // targetIndex is used only when there is no initial locator, so it becomes the sole
            // index.
            if (targetIndex.HasValue && string.IsNullOrEmpty(initialLocator))
            {
                indexes.Add(targetIndex.Value);
            }

            var locator = "";
            var parentsList = GetListWithParentDefinitions(formDefinition.MainSection, targetElementUuid);
            // Throws if the target is not found, because the parent search returns null.
            foreach (var formElement in parentsList)
            {
                locator = string.IsNullOrEmpty(locator) ? formElement.Uuid : $"{locator}.{formElement.Uuid}";

                var sectionDefinition = formElement as SectionDefinitionModel;
                // Indexes are used in order, one per repeating section from the outermost inward.
                // Extra indexes are ignored, and once they run out the remaining repeating
                // sections get no index.
                if (indexes.Any() && sectionDefinition != null && sectionDefinition.Repeating)
                {
                    locator = $"{locator}[{indexes.First()}]";
                    indexes.RemoveAt(0); // First!!!!
                }
            }
            return locator;
        }
    }
}
