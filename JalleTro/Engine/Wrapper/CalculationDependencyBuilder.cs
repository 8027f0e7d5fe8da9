/*
 * Builds a reverse dependency map for calculated attributes and uses it to work out which
 * calculations a change triggers. CalculateDependenciesForRulebase must run first: it fills the
 * caller's map, keyed by the UUID of an attribute that static calculation rules read, with the
 * UUIDs of the attributes those rules compute. It also fills the caller's list of dictionary
 * entity definitions. GetDependenciesForAttributeList then takes a queue of changed attributes and
 * returns the direct dependents of each, in the same context entity, once each.
 * GetStaticAttributesForEntity picks out the calculated attributes that have no inputs, which the
 * map can never reach.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine.Wrapper
{
    using Common.Core;

    using Newtonsoft.Json;

    public static class CalculationDependencyBuilder
    {
        public static void CalculateDependenciesForRulebase(SyncResult rulebase, IDictionary<string, IList<string>> attributeDependencyMap, IList<string> dictionaryEntityDefinitionList)
        {
            // Only the first data model's entity definitions are read. The map and list are
            // appended to and never cleared here, so repeated calls add to what is already there.
            foreach (var entityDefinition in rulebase.DataModels.FirstOrDefault().EntityDefinitions)
            {
                if (entityDefinition.Dictionary)
                {
                    dictionaryEntityDefinitionList.Add(entityDefinition.Uuid);
                }

                foreach (var attribute in entityDefinition.AttributeDefinitions)
                {
                    CalculateDependenciesForAttribute(attribute, attributeDependencyMap);
                }
            }
        }

        private static void CalculateDependenciesForAttribute(AttributeDefinitionModel attribute, IDictionary<string, IList<string>> attributeDependencyMap)
        {
            // Rules of any other type, and static rules with no dependency list, add nothing to
            // the map.
            if (attribute.CalculationRule != null && attribute.CalculationRule.AttributeDependencies != null
                && attribute.CalculationRule.Type == RuleType.Static)
            {
                foreach (var dependencyUuid in attribute.CalculationRule.AttributeDependencies)
                {
                    // Example: X depending on [A, B] gives A→[X] and B→[X]; a later Y depending on
                    // A gives A→[X, Y]. The Contains check keeps a dependent from being listed
                    // twice under one key.
                    if (!attributeDependencyMap.ContainsKey(dependencyUuid))
                    {
                        attributeDependencyMap.Add(dependencyUuid, new List<string> { attribute.Uuid });
                    }
                    else if (!attributeDependencyMap[dependencyUuid].Contains(attribute.Uuid))
                    {
                        attributeDependencyMap[dependencyUuid].Add(attribute.Uuid);
                    }
                }
            }
        }

        public static IList<CalculationRuleEvaluator.CalculationQueueItem> GetDependenciesForAttributeList(IList<CalculationRuleEvaluator.CalculationQueueItem> lifeQueue, IDictionary<string, IList<string>> attributeDependencyMap, IList<string> dictionaryEntityDefinitionList, SyncResult rulebase)
        {
            var dependencyQueue = new List<CalculationRuleEvaluator.CalculationQueueItem>();

            // Only one level is expanded: dependents of dependents appear only if the caller feeds
            // the returned list back in. The input items themselves are not in the result.
            foreach (var queueItem in lifeQueue)
            {
                if (attributeDependencyMap.ContainsKey(queueItem.AttributeUuid))
                {
                    foreach (var dependentAttributeUuid in attributeDependencyMap[queueItem.AttributeUuid])
                    {
                        var dependableItem = new CalculationRuleEvaluator.CalculationQueueItem(dependentAttributeUuid, queueItem.ContextEntity);

                        if (!dependencyQueue.Any(a => a.IsEqualToItem(dependableItem)) && ShouldCalculateDependencyInGivenContext(dependableItem, rulebase, dictionaryEntityDefinitionList))
                        {
                            dependencyQueue.Add(dependableItem);
                        }
                    }
                }
            }

            return dependencyQueue;
        }

        public static IList<AttributeDefinitionModel> GetStaticAttributesForEntity(SyncResult rulebase, DataEntity entity)
        {
            // Single throws unless exactly one definition matches. The child definition chosen by
            // the entity's classifier adds its own attributes to the base ones.
            var definition = rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(entity.DefinitionUuid));
            var attributes = new List<AttributeDefinitionModel>(definition.AttributeDefinitions);

            var childDefinition = definition.GetEntityChildByClassifier(rulebase, entity);

            if (childDefinition != null)
            {
                attributes.AddRange(childDefinition.AttributeDefinitions);
            }

            // Keeps attributes whose rule has a null or empty dependency list; attributes with no
            // calculation rule at all are dropped.
            return attributes.Where(a => a.CalculationRule != null && (a.CalculationRule.AttributeDependencies == null || !a.CalculationRule.AttributeDependencies.Any())).ToList();
        }

        /// <summary>
        /// Returns false only when all three hold: the context entity is of a dictionary
        /// definition, the dependent attribute's definition has a classifier, and the entity's
        /// classifier differs from it. For example, classifier C1 on the definition and C2 on the
        /// entity skips the item; every other case returns true.
        /// </summary>
        private static bool ShouldCalculateDependencyInGivenContext(CalculationRuleEvaluator.CalculationQueueItem dependency, SyncResult rulebase, IList<string> dictionaryEntityDefinitionList)
        {
            if (dependency.ContextEntity != null && dictionaryEntityDefinitionList.Contains(dependency.ContextEntity.DefinitionUuid))
            {
                var dependencyEntityDefinition = rulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(dependency.AttributeUuid);
                if (!string.IsNullOrEmpty(dependencyEntityDefinition?.ClassifierUuid))
                {
                    if (!string.Equals(dependency.ContextEntity.GetClassifierUuidForEntity(), dependencyEntityDefinition?.ClassifierUuid))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
