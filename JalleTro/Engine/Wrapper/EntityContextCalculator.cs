/*
 * Chooses the data entity that serves as context when a condition on a form element is evaluated,
 * given a trigger entity or trigger string. The target element is mapped to an entity definition.
 * GetContextDefinitionForTriggerAndTarget then walks parent links up toward the life definition
 * and keeps whichever of target and trigger is the other's ancestor, falling back to life.
 * GetContextBasedOnTrigger turns that definition back into an instance: the life entity, the
 * trigger, or the target-typed entity on the path down to the trigger.
 */
using Common.Core;
using JalleTro.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine.Wrapper
{
    public static class EntityContextCalculator
    {
        public static DataEntity GetContextBasedOnTrigger(
            ConditionFormElementModel targetDefinition,
            object triggerContext,
            FormDefinitionModel formDefinition,
            SyncResult rulebase,
            CaseModel caseModel,
            int lifeIndex,
            string navigationLocator,
            string inlineLocator)
        {
            var lifeEntity = caseModel.DataModel.GetLife(lifeIndex);
            // A DataEntity trigger is used as is. Anything else is passed as a string, which is
            // null for other types, to resolve a root data entity.
            var trigger = triggerContext as DataEntity ?? CaseDataModelRootExtensions.GetRootDataEntity(
                              triggerContext as string,
                              navigationLocator,
                              caseModel,
                              lifeIndex,
                              rulebase,
                              formDefinition);

            var targetEntityUuid = GetTargetEntityUuidForFormElement(targetDefinition, formDefinition, rulebase, caseModel, lifeIndex, inlineLocator);

            var triggerDefinition = trigger?.DefinitionUuid;
            var contextDefinition = GetContextDefinitionForTriggerAndTarget(rulebase, targetEntityUuid, triggerDefinition);

            // Checked in this order: the life definition, then the trigger's, then the target's. A
            // target-typed entity is found only if it lies on the path from the life entity down
            // to the trigger; otherwise the life entity is returned.
            if (string.Equals(contextDefinition?.Uuid, lifeEntity?.DefinitionUuid))
            {
                return lifeEntity;
            }

            if (string.Equals(contextDefinition?.Uuid, trigger?.DefinitionUuid))
            {
                return trigger;
            }

            if (string.Equals(contextDefinition?.Uuid, targetEntityUuid))
            {
                // SingleOrDefault throws if more than one entity on that path has the target
                // definition.
                var parentDataEntity = GetListWithParentEntities(lifeEntity, trigger)
                    ?.SingleOrDefault(p => p is DataEntity d && string.Equals(d.DefinitionUuid, targetEntityUuid)) as DataEntity;
                if (parentDataEntity != null)
                {
                    return parentDataEntity;
                }
            }
            
            return lifeEntity;
        }

        /// <summary>
        /// Returns the chain of descendants from rootEntity (excluded) down to targetEntity
        /// (included), matched with ==, or null when the target is not below the root. For example,
        /// life → policy → cover with cover as target gives [policy, cover]. An empty child list
        /// also yields null.
        /// </summary>
        private static List<DataEntityBase> GetListWithParentEntities(DataEntityBase rootEntity, DataEntity targetEntity)
        {
            var returnedList = new List<DataEntityBase>();
            var childList = rootEntity.GetChildElements();

            if (childList == null)
                return null;

            foreach (var child in childList)
            {
                if (child == targetEntity)
                {
                    returnedList.Add(child);
                    return returnedList;
                }

                var result = GetListWithParentEntities(child, targetEntity);
                if (result != null)
                {
                    returnedList.Add(child);
                    returnedList.AddRange(result);
                }
            }

            return returnedList.Any() ? returnedList : null;

        }

        private static string GetTargetEntityUuidForFormElement(FormElementDefinitionModel targetDefinition,
            FormDefinitionModel formDefinition, SyncResult rulebase,
            CaseModel caseModel, int lifeIndex, string inlineLocator)
        {
            // Questions map to the entity definition that owns their attribute.
            if (targetDefinition is QuestionDefinitionModel question)
            {
                var attributeUuid = question.AttributeDefinitionUuid;
                return rulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(attributeUuid)?.Uuid;
            }

            var targetEntityUuid = (targetDefinition as SectionDefinitionModel)?.EntityDefinitionUuid;
            // A section without its own entity, or another element type, takes the entity of the
            // last section that has one in its parent-definition list. When that list is null, the
            // inline drilldown's classifier type is tried instead, keeping the previous value if
            // the lookup yields null.
            if (string.IsNullOrEmpty(targetEntityUuid) && targetDefinition != null)
            {
                var list = formDefinition.MainSection.GetListWithParentDefinitions(targetDefinition.Uuid);
                if (list != null)
                {
                    targetEntityUuid = list.OfType<SectionDefinitionModel>().ToList()
                        .LastOrDefault(p => !string.IsNullOrEmpty(p?.EntityDefinitionUuid))?.EntityDefinitionUuid;
                }
                else if (!string.IsNullOrEmpty(inlineLocator))
                {
                    var item = caseModel.GetFormModelElementForNavigationLocator(lifeIndex, inlineLocator) as FormNavigationElementDrilldownModel;
                    targetEntityUuid = rulebase.GetEntityDefinitionForClassifier(item.ClassifierTypeUuid) ?? targetEntityUuid;
                }
            }

            return targetEntityUuid;
        }

        private static EntityDefinitionModel GetContextDefinitionForTriggerAndTarget(SyncResult rulebase, string targetUuid, string triggerUuid)
        {
            var dataModel = rulebase.GetRootDataModel();
            // Single requires exactly one entity definition named life, in any letter case.
            var lifeDefinition = dataModel.EntityDefinitions.Single(e => e.Name.EqualsInsensitive("life"));
            var targetDefinition = rulebase.GetEntityDefinitionByUuid(targetUuid);
            var triggerDefinition = rulebase.GetEntityDefinitionByUuid(triggerUuid);

            // If either side is unknown, no relation can be found, so the context is life.
            if (targetDefinition == null || triggerDefinition == null)
            {
                return lifeDefinition;
            }

            // The first walk goes up from the target. Meeting the trigger means the trigger is the
            // target or its ancestor, so the broader trigger is the context. Example: target
            // Cover, parent Policy, parent Life, with trigger Policy, gives Policy.
            var currentDefinition = targetDefinition;
            while (currentDefinition != lifeDefinition && currentDefinition != null)
            {
                if (string.Equals(currentDefinition?.Uuid, triggerDefinition.Uuid))
                {
                    return triggerDefinition;
                }

                currentDefinition = dataModel.EntityDefinitions.SingleOrDefault(e => e.Uuid.EqualsInsensitive(currentDefinition.ParentUuid));
            }

            // The second walk goes up from the trigger looking for the target. Both walks stop at
            // life or at a missing parent. Parent lookup ignores case, while the match itself is
            // ordinal.
            currentDefinition = triggerDefinition;
            while (currentDefinition != lifeDefinition && currentDefinition != null)
            {
                if (string.Equals(currentDefinition?.Uuid, targetDefinition.Uuid))
                {
                    return targetDefinition;
                }

                currentDefinition = dataModel.EntityDefinitions.SingleOrDefault(e => e.Uuid.EqualsInsensitive(currentDefinition.ParentUuid));
            }

            // Unrelated definitions, such as two siblings under life, fall back to life.
            return lifeDefinition;
        }
    }
}
