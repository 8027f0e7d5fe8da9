using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Core.Engine.Interface.Extension;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// A class specialized in the resolution of data model locators.
    /// </summary>
    public static class DataModelLocatorResolver
    {
        /// <summary>
        /// Find all context entities for a given data model locator.
        /// </summary>
        /// <param name="locator">The locator to use for the search.</param>
        /// <param name="contextEntity">The context entity from which to search in (the locator can be relative to the context entity or absolute).</param>
        /// <param name="caseModel">The case data model. It should be used in searches that start from the beginning - ex. case.life.policy.persons. This search will return the policy data entities.</param>
        /// <param name="lifeIndex">The index of the life entity inside the case data model which will be used in resolving the locator.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <returns>List of context entities.</returns>
        public static IList<DataEntity> FindContextEntitesByLocator(string locator, DataEntity contextEntity, CaseModel caseModel, int lifeIndex, SyncResult rulebase, bool isForEntitySearch)
        {
            // Locator parts are lowercased here, but entity names are compared case-insensitively
            // below, so the lowering changes no match.
            List<string> locatorParts = locator.ToLower().Split('.').ToList();
            // A bare "case" locator short-circuits to the root, whatever the context or life
            // index.
            if (locator.EqualsInsensitive("case"))
            {
                return new List<DataEntity> { caseModel.DataModel };
            }
            DataEntity currentContextEntity = GetCurrentContextEntityForLocator(locator, contextEntity, caseModel, lifeIndex, rulebase, isForEntitySearch);

            List<DataEntity> contextEntities = new List<DataEntity> { currentContextEntity };
            // currentContextEntity can be any entity in the chain. we need to search where int the locator is that entity and search from there.
            string locatorPart = locatorParts.LastOrDefault(lp => LocatorUtils.GetElementBeforeRepeater(lp).EqualsInsensitive(currentContextEntity.Name));
            // Matching resumes after the last locator part that names the start entity, brackets
            // aside. If no part names it, IndexOf returns -1 and the walk starts from the first
            // part.
            for (int locatorIndex = locatorParts.IndexOf(locatorPart) + 1; locatorIndex < locatorParts.Count; locatorIndex++)
            {
                // Only the bare name is used for navigation. The bracket text, as in "persons[0]"
                // or "persons[gender=M]", is handled by the filter below.
                string currentEntityName = locatorParts[locatorIndex].Split('[', ']').First().Trim();

                // SingleOrDefault throws when two children share a name and yields null when none
                // match. Those nulls are dropped before the cast and Type access below.
                List<DataEntityBase> childEntities = contextEntities
                    .Select(arg => arg.ChildEntities
                        .SingleOrDefault(e => e.Name.EqualsInsensitive(currentEntityName)))
                    .Where(arg => arg != null)
                    .ToList();

                // A container is flattened into its repeating instances, so one locator step can
                // fan out to many entities. For example, two policies with three persons each give
                // six entities at the next step.
                contextEntities = childEntities.Any()
                    ? childEntities.SelectMany(arg => arg.Type == DataEntityType.Container
                        ? (IList<DataEntity>)((DataEntityContainer)arg).RepeatingInstances
                        : new List<DataEntity> { (DataEntity)arg }).ToList()
                    : childEntities.OfType<DataEntity>().ToList();
                //filter by square brackets filters
                if (isForEntitySearch)
                {
                    // Filters are applied after each step, so an index selects within the entities
                    // gathered at that step and not within one parent's instances.
                    contextEntities = FilterListBySquareBracketPart(locatorParts[locatorIndex], contextEntities, rulebase);
                }
            }

            return contextEntities;
        }

        /// <summary>
        /// Applies the bracket filters of one locator part in order. "name=value" keeps entities
        /// whose attribute matches the normalized value, and a bare integer keeps the single entity
        /// at that position in the current filtered list. Any other text is ignored.
        /// </summary>
        private static List<DataEntity> FilterListBySquareBracketPart(string locatorPart, List<DataEntity> entityList, SyncResult rulebase)
        {
            string[] locatorPartSplits = locatorPart.Split('[', ']');
            //if there is no part, that means there is no filter
            if (locatorPartSplits.Count() <= 1)
            {
                //return the unfiltered list
                return entityList;
            }

            //split filters using delimiter
            string[] squareBracketContent = locatorPartSplits[1].Split(',',';');

            List<DataEntity> filteredList = entityList;
            foreach (string squareBracketPart in squareBracketContent)
            {
                string[] squareBracketKeyValue = squareBracketPart.Split('=');
                if (squareBracketKeyValue.Count() > 1)
                {
                    string attributeNameToFilter = squareBracketKeyValue.First().Trim();
                    // With "a=b=c", First and Last give "a" and "c", and the middle part is
                    // dropped.
                    string attributeValueToFilter = squareBracketKeyValue.Last().Trim();
                    // Normalization uses the first entity of the unfiltered list, so an empty list
                    // skips the filter. All entities are assumed to share one definition.
                    if (!filteredList.Any())
                    {
                        continue;
                    }
                    string normalizedValue = GetNormalizedAttributeValueFromLocator(entityList.First().DefinitionUuid, attributeNameToFilter, attributeValueToFilter, rulebase);
                    filteredList = filteredList.Where(e =>
                        e.Attributes.Any(a => a.Name.EqualsInsensitive(attributeNameToFilter)
                            && normalizedValue.EqualsInsensitive(a.Value as string)))
                        .ToList();
                }
                //numeric filter on the entity list
                else
                {
                    int entityIndex;
                    // The index is read untrimmed, so "[ 1]" fails to parse and is silently
                    // skipped.
                    if (Int32.TryParse(squareBracketKeyValue.First(), out entityIndex))
                    {
                        //validate index and get appropriate entity
                        if (entityIndex >= 0 && entityIndex < filteredList.Count)
                        {
                            // Filters chain. In "[type=A,1]" the index 1 counts within the
                            // entities already matched by type=A.
                            filteredList = new List<DataEntity> { filteredList[entityIndex] };
                        }
                        else
                        {
                            // An out-of-range index empties the list. This clears the list that
                            // was passed in, which is the caller's list when no attribute filter
                            // ran first.
                            filteredList.Clear();
                        }
                    }
                }
            }
            return filteredList;
        }

        /// <summary>
        /// For root attributes normalized value will be value for attribute (value in locator). For all other attributes normalization will be tried in order:
        /// 1. Opposite Side (if matches, attribute value for opposite side name will be taken)
        /// 2. Lookup group (if it's lookup group locator, attribute value for that definition will be taken)
        /// </summary>
        private static string GetNormalizedAttributeValueFromLocator(string entityUuid, string attributeName, string attributeValue, SyncResult rulebase)
        {
            // gets attribute definition for provided entity uuid
            AttributeDefinitionModel attribute = rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(entityUuid)).AttributeDefinitions
                .SingleOrDefault(a => a.Name.EqualsInsensitive(attributeName));

            // didn't found attribute, so we are now looking for it inside opposite sided buddy
            if (attribute == null)
            {
                // if selected entityUuid isn't looking well, we will try to find opposite sided instance of same defintionUuid
                IEnumerable<EntityDefinitionModel> oppositeSidedEntities =
                    rulebase.GetRootDataModel().EntityDefinitions.Where(e => e.ParentUuid.EqualsInsensitive(entityUuid) && e.AttributeDefinitions.Any(a => a.Name.EqualsInsensitive(attributeName)));

                // When several child definitions carry the attribute, the first one wins.
                if (oppositeSidedEntities.Any())
                {
                    attribute = oppositeSidedEntities.First().AttributeDefinitions.Single(a => a.Name.EqualsInsensitive(attributeName));
                }
            }

            if (attribute != null && attribute.AttributeType == AttributeType.LookupGroup)
            {
                // get getReference model for provided attribute
                ReferenceDataModel referenceDataCode = rulebase.GetReferenceModelForAttribute(attribute).ReferenceData.SingleOrDefault(d => d.Code.EqualsInsensitive(attributeValue));

                if (referenceDataCode != null)
                {
                    // we found reference with provided value, so we will pass it's uuid as value
                    return referenceDataCode.Uuid;
                }
            }

            // When no lookup group matches, the literal locator text is compared as it stands.
            return attributeValue;
        }

        /// <summary>
        /// Gets the context entity for the locator. That entity could be any entity in the searched locator chain.
        /// </summary>
        /// <param name="locator">The locator.</param>
        /// <param name="contextEntity">The context entity.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="rulebase">The rulebase.</param>
        private static DataEntity GetCurrentContextEntityForLocator(string locator, DataEntity contextEntity, CaseModel caseModel, int lifeIndex, SyncResult rulebase, bool isForEntitySearch)
        {
            // perform locator search in a non iterator context (no context entity visible here)
            if (isForEntitySearch)
            {
                // Entity searches ignore the context entity's position: they start at the case
                // root for "case…" locators, otherwise at the life at lifeIndex. contextEntity
                // may be null, in which case a non-"case" locator starts at the life.
                return locator.StartsWith("case", StringComparison.OrdinalIgnoreCase) || (contextEntity != null && contextEntity.Name.EqualsInsensitive("case"))
                    ? caseModel.DataModel
                    : caseModel.DataModel.GetLife(lifeIndex);
            }

            // this is not an entity search, so we can start from wherever we want
            List<string> locatorParts = locator.ToLower().Split('.').ToList();
            // The name test is a substring test, so a context entity named "person" also matches
            // the part "persons".
            bool isLocatorInContextEntityChain = contextEntity != null && locatorParts.Any(l => l.Contains(contextEntity.Name.ToLower()));
            DataEntity currentContextEntity = isLocatorInContextEntityChain ? contextEntity : caseModel.DataModel.GetLife(lifeIndex);

            if (!isLocatorInContextEntityChain)
            {
                // get the locator for current context entity
                List<string> currentVirtualLocatorParts = GetCurrentContextVirtualLocator(rulebase, contextEntity).Split('.').ToList();

                // find the first locator part that matches the context entity chain (i.e., the largest context entity we can skip). Will be something like "PRPOSAL" in case of a "QLIB.PROPOSAL.PERSON" locator
                // normally that locator should be "LIFE.PROPOSAL.PERSON" because we don't support abbreviated locators, but we do support them.
                string locatorPartInContextEntityChain = "";
                // The scan runs from the deepest definition upward, so the deepest shared name is
                // chosen. It is lowercased before it is compared against the locator parts.
                for (int i = currentVirtualLocatorParts.Count - 1; i >= 0; i--)
                {
                    if (locatorParts.Contains(currentVirtualLocatorParts[i].ToLower()))
                    {
                        locatorPartInContextEntityChain = currentVirtualLocatorParts[i];
                        break;
                    }
                }

                // if locator is absolute and the locatorPartInContextEntityChain is LIFE or CASE all is good, we can perform a normal search, otherwise we need to move our initial context entity to the first locatorPartInContextEntityChain
                if (!locatorPartInContextEntityChain.EqualsInsensitive("life") && !locatorPartInContextEntityChain.EqualsInsensitive("case"))
                {
                    // If the definition chain has no "life" part, FindIndex returns -1 and the
                    // descent starts at index 0.
                    for (int locatorPartIndex = currentVirtualLocatorParts.FindIndex(p => p.EqualsInsensitive("life")) + 1; locatorPartIndex < currentVirtualLocatorParts.Count; locatorPartIndex++)
                    {
                        string currentLocator = currentVirtualLocatorParts[locatorPartIndex];
                        DataEntityBase child = currentContextEntity.ChildEntities.SingleOrDefault(c => c.Name.EqualsInsensitive(currentLocator));
                        DataEntityContainer container = child as DataEntityContainer;
                        if (container != null)
                        {
                            // Among repeating instances, only the one that has the context entity
                            // somewhere beneath it is followed, so the descent stays on the
                            // context entity's own branch.
                            foreach (var e in container.RepeatingInstances)
                            {
                                if (CanFindEntityInInstance(e, contextEntity))
                                {
                                    currentContextEntity = e;
                                    break;
                                }
                            }
                        }
                        DataEntity entity = child as DataEntity;
                        if (entity != null)
                        {
                            currentContextEntity = entity;
                        }
                        // The descent stops once it reaches the shared name. If that name is
                        // empty, the descent runs through the whole definition chain.
                        if (currentLocator.Equals(locatorPartInContextEntityChain))
                        {
                            break;
                        }
                    }
                }
            }

            return currentContextEntity;
        }

        /// <summary>
        /// Depth-first search of every descendant, through both containers and plain entities, for
        /// an instance equal to contextEntity. The cost grows with the subtree size.
        /// </summary>
        private static bool CanFindEntityInInstance(DataEntity entity, DataEntity contextEntity)
        {
            if (entity.ChildEntities != null)
            {
                foreach (var instance in entity.ChildEntities)
                {
                    var container = instance as DataEntityContainer;
                    if (container != null)
                    {
                        foreach (var ins in container.RepeatingInstances)
                        {
                            if (ins.Equals(contextEntity) || CanFindEntityInInstance(ins, contextEntity))
                            {
                                return true;
                            }
                        }
                    }
                    var entityInstance = instance as DataEntity;
                    if (entityInstance != null)
                    {
                        if (entityInstance.Equals(contextEntity) || CanFindEntityInInstance(entityInstance, contextEntity))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static string GetCurrentContextVirtualLocator(SyncResult rulebase, DataEntity contextEntity)
        {
            string locatorResult = "";
            if (contextEntity != null)
            {
                DataModel dataModel = rulebase.GetRootDataModel();
                EntityDefinitionModel parentEntity =
                    dataModel.EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(contextEntity.DefinitionUuid));
                while (parentEntity != null)
                {
                    // Definition names are prepended while walking up through ParentUuid, which
                    // gives a root-first dotted path such as "case.life.proposal". An empty result
                    // means there is no context entity.
                    locatorResult = string.IsNullOrEmpty(locatorResult) ? parentEntity.Name : string.Format("{0}.{1}", parentEntity.Name, locatorResult);
                    parentEntity = dataModel.EntityDefinitions.SingleOrDefault(e => e.Uuid.EqualsInsensitive(parentEntity.ParentUuid));
                }
            }
            return locatorResult;
        }
    }
}
