/*
 * Keeps the drilldown forms of a case model in step with the repeating entity instances they
 * belong to. A form is found by life, repeating index and the entity's classifier. When its
 * instance moves, the form is relinked to the new index. When the instance goes away, the form is
 * removed, handed to the single-decision handler, or hidden by setting IsVisible to false,
 * DrilldownIndex to UNUSED_DRILLDOWN_INDEX and ActivationQuestionSource to null. The removal,
 * multiple-remove and duplicate-validation entry points each end in one of these changes, and they
 * mutate the case model and data entities in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    using Common.Core;

    public static class DrillDownRelinker
    {
        /// <summary>
        /// Both indexes must be given. The form is looked up at the old index and moved to the new
        /// one, and its navigation entry, found by the old index and the form's UUID, follows it.
        /// Returns true whenever the form was found, even if no navigation entry was found; an
        /// empty newAnswerUuid keeps the existing activation source.
        /// </summary>
        public static bool TryToSwitchIndexesForDDF(CaseModel caseModel, int lifeIndex, int? oldIndex, int? newIndex, string classifierUuid, string newAnswerUuid)
        {
            if (oldIndex != null && newIndex != null)
            {
                var modelForRelinking = caseModel.GetFormModelDDFByClassifier(lifeIndex, oldIndex, classifierUuid, false);

                if (modelForRelinking != null)
                {
                    modelForRelinking.DrilldownIndex = newIndex.Value;
                    var navigationForRelinking = caseModel.GetNavigationModelDDFByUuid(lifeIndex, oldIndex, modelForRelinking.Uuid);
                    if (navigationForRelinking != null)
                    {
                        navigationForRelinking.Index = newIndex;
                    }

                    if (!string.IsNullOrEmpty(newAnswerUuid))
                    {
                        modelForRelinking.ActivationQuestionSource = newAnswerUuid;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the drilldown form of a repeating instance and, depth-first, of every instance
        /// in its child containers, passing isFullRemove and the callback down. The returned flag
        /// is only this instance's active-DDL check; the results of the recursive calls are
        /// ignored.
        /// </summary>
        public static bool ProcessRepeatingInstanceDDFRemove(IDisclosureDependencyProcessor ddlProcessor, IConditionEvaluator conditionEvaluator, ITranslationService translationService, DataEntity repeatingInstance, DataEntityContainer repeatingContainer, IRulebaseSyncResult rulebaseSyncResult, CaseModel caseModel, int lifeIndex, bool isFullRemove, Action<FormNavigationElementDrilldownModel> visibilityCallback = null)
        {
            // The evaluator is set to this rulebase, case and life before CheckForActiveDDLs uses
            // it.
            conditionEvaluator.SetCurrentRulebaseAndCase(rulebaseSyncResult, caseModel, lifeIndex);
            var rulebase = rulebaseSyncResult as SyncResult;
            var result = ddlProcessor.CheckForActiveDDLs(conditionEvaluator, rulebase, repeatingInstance);

            // With an active DDL, sources of type Discolsed are stripped from the type attribute;
            // the cast needs Sources to be a List<DataAttributeSource>.
            if (result)
            {
                ((List<DataAttributeSource>)repeatingInstance.GetTypeAttribute().Sources).RemoveAll(s => s.SourceType == AttributeSourceType.Discolsed);
            }

            string entityClassifierTypeUuid = repeatingContainer.GetClassifierTypeForEntity(rulebase.GetRootDataModel());

            var ddfForm = caseModel.GetFormModelDDFByClassifier(lifeIndex, repeatingInstance.RepeatableIndex, entityClassifierTypeUuid, false);
            if (ddfForm != null)
            {
                RemoveDrilldownForm(ddfForm, repeatingInstance, repeatingContainer, caseModel, lifeIndex, rulebase, isFullRemove, translationService, visibilityCallback);
            }

            var drillDownContainers = repeatingInstance.ChildEntities?.Where(c => c.Type == DataEntityType.Container).OfType<DataEntityContainer>();
            if (drillDownContainers != null)
            {
                foreach (var drillDownContainer in drillDownContainers)
                {
                    foreach (var drillDownInstance in drillDownContainer.RepeatingInstances)
                    {
                        ProcessRepeatingInstanceDDFRemove(ddlProcessor, conditionEvaluator, translationService, drillDownInstance, drillDownContainer, rulebaseSyncResult, caseModel, lifeIndex, isFullRemove, visibilityCallback);
                    }
                }
            }

            // Last, the type attribute's current value and first source question are queued as a
            // changed attribute for the DDL processor. The null-conditional chain passes nulls
            // when the definition, attribute or sources are missing.
            var entityForRemove = rulebase.GetEntityDefinitionByUuid(repeatingContainer.DefinitionUuid);
            var typeAttributeDefinitionForContainer = entityForRemove?.GetTypeAttributeDefinition();
            var typeAttribute = repeatingInstance?.GetTypeAttribute();
            ddlProcessor.AddChangedAttributeToDDLQueue(typeAttributeDefinitionForContainer,
                                                                          typeAttribute?.Value,
                                                                          typeAttribute?.Sources?.FirstOrDefault()?.QuestionUuid);

            return result;
        }

        /// <summary>
        /// Three outcomes, tried in order. If the single-decision handler finds an entity, it takes
        /// over. Otherwise a full remove deletes the form from the life's navigation list.
        /// Otherwise the form stays but is hidden and unlinked.
        /// </summary>
        private static void RemoveDrilldownForm(FormNavigationElementDrilldownModel ddfForm, DataEntity repeatingInstance, DataEntityContainer repeatingContainer, CaseModel caseModel, int lifeIndex, SyncResult rulebase, bool isFullRemove, ITranslationService translationService, Action<FormNavigationElementDrilldownModel> drilldownCallback = null)
        {
            var entityWithSingleDecision = DrilldownSingleDecisionHandler.GetEntityForSingleDecision(repeatingInstance, caseModel, lifeIndex, rulebase, repeatingContainer);
            if (entityWithSingleDecision != null)
            {
                DrilldownSingleDecisionHandler.HandleRemovalWithSingleDecision(entityWithSingleDecision, ddfForm, repeatingInstance, repeatingContainer, caseModel, lifeIndex, rulebase, drilldownCallback, translationService);
                return;
            }

            if (isFullRemove)
            {
                // Single throws unless exactly one form model has this life index.
                var lifeModel = caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex);
                lifeModel.FormElementNavigation.Remove(ddfForm);
                return;
            }

            ddfForm.IsVisible = false;
            ddfForm.DrilldownIndex = EnvironmentConstants.UNUSED_DRILLDOWN_INDEX;
            ddfForm.ActivationQuestionSource = null;
        }

        public static void ProcessMultipleEntityRemove(IList<DataEntity> entitiesToRemove, DataEntityContainer containerEntity, string questionUuid, CaseModel caseModel, int lifeIndex, SyncResult rulebase)
        {
            // Walks backwards because instances may be removed from the list inside the loop;
            // counting down keeps the indexes still to visit valid.
            for (int i = containerEntity.RepeatingInstances.Count() - 1; i >= 0; i--)
            {
                var instance = containerEntity.RepeatingInstances[i];

                // Instances match on RepeatableIndex, not on reference.
                if (entitiesToRemove.Any(r => r.RepeatableIndex == instance.RepeatableIndex))
                {
                    var typeAttribute = instance.GetTypeAttribute();

                    typeAttribute.RemoveSourcesForQuestionUuid(questionUuid);
                    // An instance survives only while some other question still sources its type
                    // attribute. For example, sources from Q1 and Q2 with questionUuid Q1 leave
                    // Q2, so the instance stays and its form takes its activation source from what
                    // remains.
                    var instanceWillBeRemoved = !typeAttribute.Sources.Any();
                    if (instanceWillBeRemoved)
                    {
                        containerEntity.RepeatingInstances.Remove(instance);
                    }

                    // The form is still looked up after the instance has been removed, using that
                    // instance's own index and classifier.
                    var classifierForEntity = rulebase.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => e.Uuid.EqualsInsensitive(instance.DefinitionUuid)).ClassifierTypeUuid;
                    var ddfForm = caseModel.GetFormModelDDFByClassifier(lifeIndex, instance.RepeatableIndex, classifierForEntity, false);

                    if (ddfForm != null && !instanceWillBeRemoved)
                    {
                        ddfForm.ActivationQuestionSource = typeAttribute.GetQuestionSourceUuid();
                    }
                    else if (ddfForm != null & instanceWillBeRemoved)
                    {
                        ddfForm.IsVisible = false;
                        ddfForm.DrilldownIndex = EnvironmentConstants.UNUSED_DRILLDOWN_INDEX;
                        ddfForm.ActivationQuestionSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// For each answer with an error, hides the drilldown form of the entity instance it
        /// belongs to. This happens only when the tracked duplicate state marks the answered
        /// attribute as the type attribute.
        /// </summary>
        public static void DuplicateInvalidatedAnswerHandleDDF(IAnswersContext answersContext, IList<DuplicateValidationModel> duplicateStates)
        {
            var caseModel = answersContext.CaseModel;
            var lifeIndex = answersContext.LifeIndex;
            var rulebase = (SyncResult)answersContext.Rulebase;

            var invalidStatusAnswers = answersContext.Answers.Where(a => a.HasError);

            foreach (var answer in invalidStatusAnswers)
            {
                var entity = caseModel.DataModel.GetLife(lifeIndex).GetEntityWithUuid(answer.EntityDefinitionUuid) as DataEntityContainer;
                int? currentEntityIndex = answer.GetEntityRepeatingIndex(entity);

                // Uses the latest state for the entity definition; with no state, the answer is
                // skipped.
                var entityState = duplicateStates
                                     .LastOrDefault(e => e.EntityDefinition.Uuid.EqualsInsensitive(answer.EntityDefinitionUuid))
                                     ?.InvalidEntityTrackingList.SingleOrDefault(e => e.RepeatableIndex == currentEntityIndex);

                var attributeState = entityState?.AttributeList?.SingleOrDefault(a => a.LocatorInForm.EqualsInsensitive(answer.Locator));
                if (attributeState != null && attributeState.IsTypeAttribute)
                {
                    // With no index from the answer, falls back to the first instance that has no
                    // attributes yet. If there is no such instance, the index stays null and is
                    // passed on as null.
                    if (currentEntityIndex == null)
                    {
                        currentEntityIndex = entity.RepeatingInstances.FirstOrDefault(r => !r.Attributes.Any())?.RepeatableIndex;
                    }

                    var entityClassifierUuid = rulebase.GetClassifierForEntityUuid(answer.EntityDefinitionUuid);
                    var ddfForm = caseModel.GetFormModelDDFByClassifier(lifeIndex, currentEntityIndex, entityClassifierUuid, false);

                    if (ddfForm != null)
                    {
                        ddfForm.IsVisible = false;
                        ddfForm.DrilldownIndex = EnvironmentConstants.UNUSED_DRILLDOWN_INDEX;
                        ddfForm.ActivationQuestionSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the validation section is not inline and the validated question fills the
        /// entity's type attribute. If the answer removes the section, or itself fills the type
        /// attribute outside an inline form, and its instance index is known, the form is relinked
        /// from that index to the section's index. Otherwise the section's instance goes to
        /// ProcessValidatedTypeCallback.
        /// </summary>
        public static void DuplicateValidatedAnswerHandleDDF(IAnswersContext answersContext, IDrillDownAnswerProcessor drillDownAnswerProcessor, ProcessValidationSectionModel validationSectionModel, AttributeDuplicateHolderModel validatedQuestion, ProcessQuestionModel answer)
        {
            var rulebase = answersContext.Rulebase as SyncResult;
            var navigationForAnswer = rulebase.GetFormDefinitionByUuid(answer.NavigationUuid);
            if (string.IsNullOrEmpty(validationSectionModel.InlineLocator) && rulebase.IsQuestionFillingInTypeAttribute(validationSectionModel.GetNavigationUuid(), validatedQuestion.QuestionUuid))
            {
                var life = answersContext.CaseModel.DataModel.GetLife(answersContext.LifeIndex);
                string resolvedValue;
                var entityDefinitionUuid = navigationForAnswer.GetEntityDefinitionByQuestionUuid(rulebase, validatedQuestion.QuestionUuid, out resolvedValue)?.Uuid;
                var entity = life.GetEntityWithUuid(entityDefinitionUuid) as DataEntityContainer;
                var currentEntityIndex = answer.GetEntityRepeatingIndex(entity);

                // Handle re-linking
                if ((answer.IsForSectionRemove() || (string.IsNullOrEmpty(answer.InlineLocator) && rulebase.IsQuestionFillingInTypeAttribute(answer.NavigationUuid, answer.Uuid))) && currentEntityIndex != null)
                {
                    RelinkDrilldownFormAndBuildReply(entity, currentEntityIndex.Value, validationSectionModel.RepeatingIndex, answersContext.CaseModel, answersContext.LifeIndex, rulebase, validatedQuestion.LocatorInForm);

                    return;
                }

                // Single throws unless exactly one instance has the section's repeating index.
                var instance = entity.RepeatingInstances.Single(e => e.RepeatableIndex == validationSectionModel.RepeatingIndex);

                drillDownAnswerProcessor.ProcessValidatedTypeCallback(instance, validationSectionModel.Locator, validationSectionModel.NavigationLocator, answer);
            }
        }

        /// <summary>
        /// The question UUID for the relinked form comes from the target instance's first Discolsed
        /// type-attribute source. Failing that, it is the last element of relinkedQuestionUuid with
        /// any repeater removed, so "s.q[1]" gives "q". If no form was relinked, nothing else
        /// changes. Otherwise the original instance loses every attribute whose definition is not
        /// one of the container definition's own attribute definitions.
        /// </summary>
        public static void RelinkDrilldownFormAndBuildReply(DataEntityContainer dataEntityContainer, int originalEntityIndex, int newEntityIndex, CaseModel caseModel, int lifeIndex, SyncResult rulebase, string relinkedQuestionUuid = null)
        {
            var entityToRelink = dataEntityContainer.RepeatingInstances.SingleOrDefault(r => r.RepeatableIndex == newEntityIndex);
            var questionUuid = entityToRelink?.GetTypeAttribute()?.Sources?.FirstOrDefault(s => s.SourceType == AttributeSourceType.Discolsed)?.QuestionUuid ?? LocatorUtils.GetLastUuid(relinkedQuestionUuid);

            var classifierForEntityUuid = rulebase.GetClassifierForEntityUuid(dataEntityContainer.DefinitionUuid);
            if (!TryToSwitchIndexesForDDF(caseModel, lifeIndex, originalEntityIndex, newEntityIndex, classifierForEntityUuid, questionUuid))
            {
                return;
            }

            var entityForClearing = dataEntityContainer.RepeatingInstances.Single(e => e.RepeatableIndex == originalEntityIndex);
            // The removal below casts Attributes, so it needs that collection to be a
            // List<DataAttribute>.
            var entityDefinition = rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(dataEntityContainer.DefinitionUuid));
            ((List<DataAttribute>)entityForClearing.Attributes).RemoveAll(a => !entityDefinition.AttributeDefinitions.Any(parentAttribute => parentAttribute.Uuid.EqualsInsensitive(a.DefinitionUuid)));
        }
    }
}
