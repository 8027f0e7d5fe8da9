using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;

namespace JalleTro.Engine.Wrapper
{
    public static class DrilldownSingleDecisionHandler
    {
        /// <summary>
        /// Checks whether the repeating instance's entity should have single duplicate decision.
        /// This applies when there are duplicate type instances that can be replaced with the
        /// current instance.
        /// <para>When we cannot replace with a duplicate, this should not be a single decision
        /// entity instance, for example:</para>
        /// <para>When the entity instance has more than 1 type source,</para>
        /// <para>When the entity instance has a child visibility/disclose DDF with status Active.</para>
        /// <para>When it is a duplicate and there are no more duplicates that can be replaced with.</para>
        /// </summary>
        /// <param name="caseModel">Case Model</param>
        /// <param name="lifeIndex">Life Index</param>
        /// <param name="dataEntity">The repeating entity in focus of the action. This could be a yet
        /// to create instance in Discover, otherwise can also be an entity in a repeating container</param>
        /// <param name="rulebase">Rulebase</param>
        /// <param name="isVisibilityActivated">Evaluates as true when, in Discover, a visibility question
        /// was set Yes</param>
        /// <returns>True if the entity should have single decision, otherwise false</returns>
        public static bool IsSingleDecisionDuplicateEntity(DataEntity dataEntity, CaseModel caseModel, int lifeIndex, SyncResult rulebase, bool? isVisibilityActivated)
        {
            var dataEntityDefinition = rulebase.GetRootDataModel()
                .EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(dataEntity.DefinitionUuid));

            // Only TypeSeek entity definitions can ever be single-decision; all others return
            // false.
            if (dataEntityDefinition.DuplicatesDecisionType == DuplicatesDecisionType.TypeSeek)
            {
                var currentEntityInstanceParent = caseModel.DataModel.GetLife(lifeIndex)
                    .GetEntityWithUuid(dataEntityDefinition.Uuid) as DataEntityContainer;
                var nextDuplicateEntity = GetSingleDecisionNextDuplicateEntity(currentEntityInstanceParent, dataEntity, rulebase);
                // No type attribute counts as zero sources.
                var typeAttributesCount = dataEntity.GetTypeAttribute()?.Sources.Count ?? 0;

                // visibility is activated when the question in visibility is answered as YES
                // null value means that the instance is being discovered
                var childVisibilityDDF = isVisibilityActivated.HasValue && caseModel.GetFormModelDDFByClassifier(lifeIndex, dataEntity.RepeatableIndex, dataEntity.GetClassifierTypeForEntity(rulebase.GetRootDataModel())) != null;
                var isCurrentUnrecognized = IsEntityUnrecognized(dataEntity, rulebase);
                // Unrecognized entities are never single-decision; otherwise it needs a
                // replaceable sibling without an active child drilldown, and at most one type
                // source.
                return (!isCurrentUnrecognized && nextDuplicateEntity != null && !childVisibilityDDF && typeAttributesCount <= 1);
            }

            return false;
        }

        /// <summary>
        /// Get next entity instance to which 'current' entity should replaced and should have
        /// single duplicate decision.
        /// </summary>
        /// <param name="repeatingInstance">Entity being seek-ed</param>
        /// <param name="caseModel">Case Model</param>
        /// <param name="lifeIndex">Life Index</param>
        /// <param name="repeatingContainer">Optional, the container holding the 'repeatingInstance'.
        /// When null, this method should try to retrieve the container with the 'ddfForm'</param>
        /// <param name="ddfForm">Optional, required while the container is null</param>
        /// <returns>Replaced entity if there is one available that can replace the current entity,
        /// otherwise null</returns>
        public static DataEntity GetEntityForSingleDecision(DataEntity repeatingInstance, CaseModel caseModel, int lifeIndex, SyncResult rulebase, DataEntityContainer repeatingContainer = null, FormNavigationElementDrilldownModel ddfForm = null)
        {
            if (repeatingContainer != null && repeatingContainer.IsSingleDuplicateDecision)
            {
                // In Processing state, the container would not be single duplicate decision.
                return GetSingleDecisionNextDuplicateEntity(repeatingContainer, repeatingInstance, rulebase);
            }

            if (repeatingContainer == null && ddfForm != null)
            {
                // When we cant get the container, we then need to access via repeatingInstance's parent.
                repeatingContainer = caseModel.DataModel.GetLife(lifeIndex)
                    .GetEntityWithUuid(repeatingInstance.DefinitionUuid) as DataEntityContainer;

                // When a drilldown form is given, the type to match comes from the form's
                // classifier rather than from the entity's own type attribute.
                if (repeatingContainer.IsSingleDuplicateDecision)
                {
                    var classifierTypeValue = rulebase.GetDictionaryEntityClassifierByDrilldownFormUuid(
                        ddfForm.ClassifierTypeUuid, ddfForm.Uuid);
                    return GetSingleDecisionNextDuplicateEntity(repeatingContainer, repeatingInstance, rulebase, classifierTypeValue);
                }
            }

            return null;
        }

        /// <summary>
        /// True only when the rulebase defines an unrecognized reference value for the type
        /// attribute and the entity's type equals it, ignoring case.
        /// </summary>
        private static bool IsEntityUnrecognized(DataEntity dataEntity, SyncResult rulebase)
        {
            var typeAttribute = dataEntity.GetTypeAttribute();
            var typeAttributeDefinition = rulebase.GetAttributeByUuid(typeAttribute?.DefinitionUuid);
            var unrecognizedReferenceDataUuid = rulebase.GetUnrecognizedReferenceUuidForAttribute(typeAttributeDefinition);

            if (!String.IsNullOrEmpty(unrecognizedReferenceDataUuid))
            {
                return String.Equals(unrecognizedReferenceDataUuid, typeAttribute?.Value as string, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// Returns the seek-ed entity's replacing sibling. As we are not able to change
        /// the type for unrecognized type entities, they would not be the replacing entity
        /// and as such this method should return null.
        /// </summary>
        /// <param name="container">The seek-ed entity's parent</param>
        /// <param name="entity">The seek-ed repeating instance</param>
        /// <returns>Entity with updated type that can replace currently seek-ed entity</returns>
        private static DataEntity GetSingleDecisionNextDuplicateEntity(DataEntityContainer container, DataEntity entity, SyncResult rulebase, string typeValue = null)
        {
            // An explicit type value takes precedence over the entity's own type attribute.
            var typeAttributeValue = typeValue ?? entity.GetTypeAttribute()?.Value;
            var uuid = rulebase.GetUnrecognizedReferenceForEntityUuid(container.DefinitionUuid);
            if (String.Equals(typeAttributeValue as string, uuid, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // Returns the first sibling, excluding the entity itself, whose type value equals the
            // sought one; Equals compares object values and is case-sensitive for strings.
            return container.RepeatingInstances.Where(i => i.RepeatableIndex != entity.RepeatableIndex && Equals(i.GetTypeAttribute()?.Value, typeAttributeValue)).FirstOrDefault();
        }

        public static void HandleReplacementWithSingleDecision(DataEntity duplicateEntity, FormNavigationElementDrilldownModel movedDDF, IEnumerable<DataAttribute> nonParentAttributes)
        {
            ((List<DataAttribute>)duplicateEntity.Attributes).AddRange(nonParentAttributes);

            // The duplicate must have a repeat index, or reading Value throws.
            var newIndex = duplicateEntity.RepeatableIndex.Value;

            if (movedDDF != null)
            {
                // The moved drilldown form is re-pointed to the surviving duplicate's index and
                // type-question source.
                movedDDF.DrilldownIndex = newIndex;
                movedDDF.ActivationQuestionSource = duplicateEntity.GetTypeAttribute()?.GetQuestionSourceUuid();
                
                movedDDF.UpdateDrilldownFormTitle(duplicateEntity, null, null, null, null, defaultTitle: movedDDF.DisclosedTitle);
            }
        }

        public static void HandleRemovalWithSingleDecision(DataEntity duplicateEntity, FormNavigationElementDrilldownModel ddfForm, DataEntity repeatingInstance, DataEntityContainer repeatingContainer, CaseModel caseModel, int lifeIndex, SyncResult rulebase, Action<FormNavigationElementDrilldownModel> drilldownCallback, ITranslationService translationService)
        {
            ddfForm.UpdateDrilldownFormTitle(duplicateEntity, rulebase.GetFormDefinitionByUuid(ddfForm.Uuid), rulebase, caseModel.Language, rulebase.GetDefaultLanguageCode(), translationService, ddfForm.DisclosedTitle);
            // Relinks forms from the removed instance's index to the duplicate's index; both
            // indices must be set.
            DrillDownRelinker.RelinkDrilldownFormAndBuildReply(repeatingContainer, repeatingInstance.RepeatableIndex.Value, duplicateEntity.RepeatableIndex.Value, caseModel, lifeIndex, rulebase);
            drilldownCallback?.Invoke(ddfForm);
        }
    }
}
