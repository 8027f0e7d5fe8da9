namespace JalleTro.Engine.Wrapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Common.Core;
    using Common.Core.Logging;
    using JalleTro.Engine;
    using JalleTro.Engine.Interface;
    using JalleTro.Exceptions;

    /// <summary>
    /// Evaluates which drilldowns need to be processed based on the questions that have been updated in the provided dataset
    /// </summary>
    public class DrillDownAnswerProcessor : IDrillDownAnswerProcessor
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger<DrillDownAnswerProcessor>();

        /// <summary>
        /// The question attribute map
        /// </summary>
        /// <remarks>
        /// Key   - the Uuid of the question model
        /// Value - the Uuid of the attribute definition model
        /// </remarks>
        private IDictionary<string, string> questionAttributeMap;

        /// <summary>
        /// The form builder
        /// </summary>
        private IApplicationFormBuilder formBuilder;

        /// <summary>
        /// The condition evaluator
        /// </summary>
        private readonly IConditionEvaluator conditionEvaluator;

        /// <summary>
        /// DataModelProcessor Injection for re-using some methods
        /// </summary>
        private readonly IDataModelProcessor dataModelProcessor;

        /// <summary>
        /// The translation service
        /// </summary>
        private readonly ITranslationService translationService;

        /// <summary>
        /// The disclosure depenedency processor
        /// </summary>
        private readonly IDisclosureDependencyProcessor disclosureDepenedencyProcessor;

        /// <summary>
        /// The drilldown processor
        /// </summary>
        private readonly IDrillDownProcessor drilldownProcessor;

        /// <summary>
        /// The answers context
        /// </summary>
        private readonly IAnswersContext answersContext;
        /// <summary>
        /// Initializes a new instance of the <see cref="DrillDownAnswerProcessor" /> class.
        /// </summary>
        /// <param name="disclosureDepenedencyProcessor">The disclosure depenedency processor.</param>
        /// <param name="drilldownProcessor">The drilldown processor.</param>
        /// <param name="conditionEvaluator">The conditionEvaluator.</param>
        /// <param name="dataModelProcessor">The data Model Processor.</param>
        /// <param name="translationService">The translation service</param>
        /// <param name="answersContext">The answers context</param>
        public DrillDownAnswerProcessor(
            IDisclosureDependencyProcessor disclosureDepenedencyProcessor,
            IDrillDownProcessor drilldownProcessor,
            IConditionEvaluator conditionEvaluator,
            IDataModelProcessor dataModelProcessor,
            ITranslationService translationService,
            IAnswersContext answersContext)
        {
            this.drilldownProcessor = drilldownProcessor;
            this.disclosureDepenedencyProcessor = disclosureDepenedencyProcessor;
            this.conditionEvaluator = conditionEvaluator;
            this.dataModelProcessor = dataModelProcessor;
            this.translationService = translationService;
            this.answersContext = answersContext;
        }

        /// <summary>
        /// Clears the registered drilldown dependencies of the questions
        /// </summary>
        public void ClearDependencies()
        {
            this.questionAttributeMap = new Dictionary<string, string>();
        }

        /// <summary>
        /// Indicates whether a question is a drilldown question for a new entity, or a new attribute in an entity. This method also records the entity, or the attribute as the case may be, and the question into a dictionary for subsequent processing.
        /// </summary>
        /// <param name="questionDefinition">
        /// a QuestionDefinitionModel object, indicating the question definition
        /// </param>
        /// <param name="rulebaseSyncResult">
        /// the sync result or the current rule base
        /// </param>
        /// <returns>
        /// A boolean indicating whether the entity, or entity attribute is a drilldown question.
        /// </returns>
        public bool RegisterDrilldownDependenciesForQuestion(QuestionDefinitionModel questionDefinition, IRulebaseSyncResult rulebaseSyncResult)
        {
            bool result = false;
            // The cast assumes the rulebase result is a SyncResult; any other implementation
            // throws InvalidCastException.
            var rulebase = (SyncResult)rulebaseSyncResult;
            var entityDefinition = rulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(questionDefinition.AttributeDefinitionUuid);
            var attributeDefinition = rulebase.GetRootDataModel().GetDataModelAttributeByUuid(questionDefinition.AttributeDefinitionUuid);

            if (this.IsDDF(entityDefinition, attributeDefinition) || this.IsDDL(attributeDefinition))
            {
                // Re-registration is ignored, so the first attribute mapping for a question uuid
                // wins. This dictionary is only created by ClearDependencies, which must run
                // before registration.
                if (!this.questionAttributeMap.ContainsKey(questionDefinition.Uuid))
                {
                    this.questionAttributeMap.Add(questionDefinition.Uuid, questionDefinition.AttributeDefinitionUuid);
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Processes the provided answers and determines which drilldowns need to be processed (added or removed from the case model).
        /// </summary>
        /// <param name="formBuilder">
        /// The form Builder.
        /// </param>
        /// <returns>
        /// if there are changes in drill down relevant questions <see cref="bool"/>.
        /// </returns>
        public bool ProcessAnswers(IApplicationFormBuilder formBuilder)
        {
            var rulebase = this.answersContext.Rulebase;
            var caseModel = this.answersContext.CaseModel;
            int lifeIndex = this.answersContext.LifeIndex;
            string navigationUuid = this.answersContext.NavigationUuid;
            var answers = this.answersContext.Answers;
            this.formBuilder = formBuilder;
            this.conditionEvaluator.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);
            this.conditionEvaluator.SetContextEntity(null);

            var syncResult = (SyncResult)rulebase;
            bool drilldownRelatedChangesFound = false;

            foreach (ProcessQuestionModel processedQuestion in answers)
            {
                string answerUuid = processedQuestion.Uuid;
                string answerMainLocator = processedQuestion.Locator;

                // perform distinguish
                this.ModifiyAnswerUuidForSectionRemove(processedQuestion, syncResult, ref answerUuid, ref answerMainLocator);

                var processedVisibility = processedQuestion.GetListOfQuestionsFromVisibilityChanges(questionUuid => this.questionAttributeMap.ContainsKey(questionUuid), caseModel, lifeIndex, syncResult, navigationUuid);
                var changedValidations = processedQuestion.SectionValidationList.Where(s => this.questionAttributeMap.ContainsKey(LocatorUtils.GetLastUuid(s.Locator)));

                bool mainChanged = this.questionAttributeMap.ContainsKey(answerUuid);
                bool visChanged = processedVisibility.Any();
                bool sectionValidationsChanged = changedValidations.Any();

                if (mainChanged || visChanged || sectionValidationsChanged)
                {
                    var parameters = new DrillDownParameters(
                        answerUuid,
                        answerMainLocator,
                        processedQuestion,
                        syncResult,
                        caseModel,
                        lifeIndex,
                        navigationUuid,
                        null);

                    if (mainChanged)
                    {
                        // actual change
                        this.ProcessDrilldownAnswer(parameters);

                        ////if the question is represented by a SectionRemove - find the model for by the attribute
                        if (processedQuestion.IsForSectionRemove() && processedQuestion.RootEntity != null)
                        {
                            this.ProcessDDLsTriggeredFromEntity(processedQuestion.RootEntity, parameters);
                        }
                    }

                    // visibility
                    foreach (ProcessQuestionModelVisibility model in processedVisibility)
                    {
                        // The same parameters object is reused and mutated for each visibility and
                        // validation model. Visibility must be reset to null before the validation
                        // loop, otherwise the last visibility value would leak into validation
                        // processing.
                        parameters.answerUuid = model.GetUuid();
                        parameters.answerMainLocator = model.Locator;
                        parameters.visibility = model.Visibility;
                        this.ProcessDrilldownAnswer(parameters);
                        // Index switching for substantially-duplicate containers runs after the
                        // drilldown answer has been processed, so it works on the dataset left by
                        // that processing.
                        this.HandleContainerVisibilityChangeForDuplicatesAndSD(parameters);
                    }

                    // section validation
                    foreach (ProcessValidationSectionModel model in changedValidations)
                    {
                        parameters.answerUuid = model.GetUuid();
                        parameters.answerMainLocator = model.Locator;
                        parameters.visibility = null;
                        this.ProcessDrilldownAnswer(parameters);
                    }

                    // was changed
                    drilldownRelatedChangesFound |= mainChanged || visChanged;
                }
            }

            // Runs once after all answers, so entries marked during any iteration are removed
            // together. The DDL queue is cleared afterwards so that queued attributes do not leak
            // into the next ProcessAnswers call.
            this.CleanupRemovedDrilldownForms(caseModel, lifeIndex);
            this.disclosureDepenedencyProcessor.ClearAttributeQueue();

            return drilldownRelatedChangesFound;
        }

        /// <summary>
        /// The create ddf entity for New Case.
        /// </summary>
        /// <param name="entity">
        /// The entity.
        /// </param>
        /// <param name="caseModel">
        /// The case model.
        /// </param>
        /// <param name="lifeIndex">
        /// The life index.
        /// </param>
        /// <param name="rulebaseSyncResult">
        /// The rulebase.
        /// </param>
        public void CreateDDFForEntityInNewCase(DataEntity entity, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult rulebaseSyncResult)
        {
            // Single throws unless exactly one navigation model exists for the life.
            var formUuid = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel.ApplicationFormUuid;

            var drilldownDefinition = this.drilldownProcessor.GetDrilldownDefinitionForEntity(entity, rulebaseSyncResult, formUuid);

            if (drilldownDefinition != null)
            {
                var rulebase = (SyncResult)rulebaseSyncResult;

                string classifierTypeUuid = entity.GetClassifierTypeForEntity(rulebase.GetRootDataModel());
                string activationQuestionSource = entity.GetTypeAttribute()?.GetQuestionSourceUuid();

                // Requires entity.RepeatableIndex to have a value; a null index throws
                // InvalidOperationException.
                var ddf = this.drilldownProcessor.CreateDDFForm(drilldownDefinition, classifierTypeUuid, entity.RepeatableIndex.Value, entity, rulebase, caseModel, lifeIndex, activationQuestionSource);

                DrillDownPlaceholderFinder.CreateNavigationForDrilldown(ddf, caseModel, lifeIndex, rulebaseSyncResult, this.conditionEvaluator);
            }
        }

        /// <summary>
        /// Processes the drilldown for entity.
        /// This method is called by Constraints.
        /// </summary>
        /// <param name="validatedEntity">The validated entity</param>
        /// <param name="validatedLocator">the entity locator</param>
        /// <param name="navigationUuid">The navigation Uuid</param>
        /// <param name="answer">The answer</param>
        public void ProcessValidatedTypeCallback(DataEntity validatedEntity, string validatedLocator, string navigationUuid, ProcessQuestionModel answer)
        {
            var parameters = new DrillDownParameters(
                        validatedLocator.GetLastUuid(),
                        validatedLocator,
                        answer,
                        this.answersContext.Rulebase as SyncResult,
                        this.answersContext.CaseModel,
                        this.answersContext.LifeIndex,
                        navigationUuid,
                        null);
            this.ProcessDrilldownForEntity(validatedEntity, parameters);
        }

        /// <summary>
        /// The process drilldown for entity.
        /// </summary>
        /// <param name="entity">
        /// The entity.
        /// </param>
        /// <param name="parameters">
        /// The drilldown parameters object.
        /// </param>
        private void ProcessDrilldownForEntity(DataEntity entity, DrillDownParameters parameters)
        {
            if (entity == null)
            {
                return;
            }

            // Copies are taken before processing so attributes that ProcessDrilldown removes can
            // still be seen afterwards. Once the RemoveAll below runs, only the attributes whose
            // definition uuid no longer exists on the entity remain. Those are passed on, so the
            // DDLs they fed are re-evaluated as well.
            List<DataAttribute> initialAttributes = entity.Attributes.Select(q => DataAttribute.CreateCopy(q)).ToList();

            this.drilldownProcessor.ProcessDrilldown(
                                                        entity,
                                                        parameters.caseModel,
                                                        parameters.lifeIndex,
                                                        parameters.rulebase,
                                                        parameters.navigationUuid,
                                                        arg => this.dataModelProcessor.ProcessFormElementsDdfCallback(arg, parameters.answer),
                                                        parameters.visibility);
            // For example, if the entity had definitions A, B and C before processing and only A
            // and C after, then initialAttributes ends up holding just the copy of B.
            initialAttributes.RemoveAll(initialAttribute => entity.Attributes.Any(entityAttribute => string.Equals(initialAttribute.DefinitionUuid, entityAttribute.DefinitionUuid)));
            this.ProcessDDLsTriggeredFromEntity(entity, parameters, initialAttributes);

            this.HandleDDFVisibilityChangeForDDL(entity, parameters);
        }

        /// <summary>
        /// Distinguishes Answer For SECTION_REMOVE
        /// </summary>
        /// <param name="answer">
        /// The processed answer
        /// </param>
        /// <param name="rulebase">
        /// The rulebase
        /// </param>
        /// <param name="answerUuid">
        /// The answer uuid
        /// </param>
        /// <param name="answerLocator">
        /// The answer locator
        /// </param>
        private void ModifiyAnswerUuidForSectionRemove(ProcessQuestionModel answer, SyncResult rulebase, ref string answerUuid, ref string answerLocator)
        {
            if (!answer.IsForSectionRemove())
            {
                return;
            }

            var attribute = answer.RootEntity?.GetTypeAttribute();

            if (attribute != null)
            {
                // Throws NullReferenceException if the form or the main-section definition cannot
                // be found for the attribute.
                var questionDefinition = rulebase.GetFormDefinitionByUuid(answer.NavigationUuid).MainSection.GetDefinitionByAttributeUuid(attribute.DefinitionUuid);
                answerUuid = questionDefinition.Uuid;
                // For example, locator "L" with question uuid "Q" becomes "L.Q".
                answerLocator = string.Format("{0}.{1}", answerLocator, answerUuid);
            }
        }

        /// <summary>
        /// The process drilldown answer.
        /// </summary>
        /// <param name="parameters">
        /// The drilldown parameters object.
        /// </param>
        private void ProcessDrilldownAnswer(DrillDownParameters parameters)
        {
            var attributeDefinitionUuid = parameters.answerUuid;
            // Throws KeyNotFoundException if the uuid was never registered. Callers only pass
            // uuids already found in questionAttributeMap, because the main, visibility and
            // validation branches in ProcessAnswers each filter on ContainsKey first.
            var attributeUuid = this.questionAttributeMap[attributeDefinitionUuid];
            var entityDefinition = parameters.rulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(attributeUuid);
            var attributeDefinition = parameters.rulebase.GetRootDataModel().GetDataModelAttributeByUuid(attributeUuid);

            bool isDDF = this.IsDDF(entityDefinition, attributeDefinition);

            if (isDDF)
            {
                this.ProcessEntityDDF(entityDefinition, parameters);
            }

            if (isDDF || this.IsDDL(attributeDefinition))
            {
                this.ProcessAttributeDDLs(attributeDefinition, parameters);
            }
        }

        /// <summary>
        /// Processes an EDDF
        /// </summary>
        /// <param name="entityDefinition">
        /// the entity definition
        /// </param>
        /// <param name="parameters">
        /// The drilldown parameters object.
        /// </param>
        private void ProcessEntityDDF(EntityDefinitionModel entityDefinition, DrillDownParameters parameters)
        {
            var entitiesToProcess = this.GetDrilldownEntitiesToProcess(entityDefinition.Uuid, parameters);

            foreach (var entity in entitiesToProcess)
            {
                this.ProcessDrilldownForEntity(entity, parameters);

                // Only visibility changes cascade into child container instances. A hidden or
                // shown parent must carry its nested drilldowns along.
                if (parameters.visibility.HasValue && entity.ChildEntities != null)
                {
                    foreach (var childEntityContainer in entity.ChildEntities.Where(c => c.Type == DataEntityType.Container).OfType<DataEntityContainer>())
                    {
                        foreach (var childEntity in childEntityContainer.RepeatingInstances)
                        {
                            this.ProcessDrilldownForEntity(childEntity, parameters);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Processes the attribute DDLs
        /// </summary>
        /// <param name="attributeDefinition">
        /// the attribue definition
        /// </param>
        /// <param name="parameters">
        /// The drilldown parameters object.
        /// </param>
        private void ProcessAttributeDDLs(AttributeDefinitionModel attributeDefinition, DrillDownParameters parameters)
        {
            var repeatingIndex = parameters.answer.GetEntityRepeatingIndex();

            // use locator in case answer doesn't have an index
            var entityLocator = repeatingIndex == null ? parameters.answerMainLocator : parameters.answer.Locator;
            var result = this.disclosureDepenedencyProcessor.ProcessAnswer(
                parameters.answerUuid,
                entityLocator,
                attributeDefinition,
                this.conditionEvaluator,
                parameters.rulebase,
                parameters.caseModel,
                parameters.lifeIndex,
                parameters.navigationUuid,
                parameters.answer.GetNavigationIndex(),
                parameters.visibility);

            foreach (var activatedEntity in result.ActivatedEntites)
            {
                this.ProcessDrilldownForEntity(activatedEntity, parameters);
                this.dataModelProcessor.AddChangedEntityToQueueCallback(activatedEntity);
            }

            foreach (var deactivatedEntity in result.DeactivatedEntities)
            {
                // Visibility going false only hides the existing DDF form, which keeps its data.
                // Every other deactivation removes the repeating instance through the relinker.
                if (parameters.visibility != null
                    && !parameters.visibility.Value)
                {
                    var classifierTypeUuid = deactivatedEntity.GetClassifierTypeForEntity(parameters.rulebase.GetRootDataModel());
                    var formModel = parameters.caseModel.GetFormModelDDFByClassifier(parameters.lifeIndex, deactivatedEntity.RepeatableIndex, classifierTypeUuid);
                    if (formModel != null)
                    {
                        formModel.IsVisible = false;
                    }
                }
                else
                {
                    var entity = parameters.caseModel.DataModel.GetLife(parameters.lifeIndex).GetEntityWithUuid(deactivatedEntity.DefinitionUuid, entityLocator) as DataEntityContainer;
                    DrillDownRelinker.ProcessRepeatingInstanceDDFRemove(this.disclosureDepenedencyProcessor, this.conditionEvaluator, this.translationService, deactivatedEntity, entity, parameters.rulebase, parameters.caseModel, parameters.lifeIndex, false);
                }

                // Deactivated entities may themselves feed DDLs, so those are re-evaluated
                // recursively.
                this.ProcessDDLsTriggeredFromEntity(deactivatedEntity, parameters);
                this.dataModelProcessor.AddChangedEntityToQueueCallback(deactivatedEntity);
            }

            foreach (var removedSourceEntity in result.RemovedDDLSourceEntities)
            {
                var classifierTypeUuid = removedSourceEntity.GetClassifierTypeForEntity(parameters.rulebase.GetRootDataModel());
                var ddfFormModel = parameters.caseModel.GetFormModelDDFByClassifier(parameters.lifeIndex, removedSourceEntity.RepeatableIndex, classifierTypeUuid);
                if (ddfFormModel != null)
                {
                    // The source question is re-pointed to whatever the entity's type attribute
                    // now references. It becomes null if there is no type attribute.
                    ddfFormModel.ActivationQuestionSource = removedSourceEntity.GetTypeAttribute()?.GetQuestionSourceUuid();
                }
            }
        }

        /// <summary>
        /// Obtains and returns the drilldown entities to process
        /// </summary>
        /// <param name="entityUuid">
        /// the entity uui
        /// </param>
        /// <param name="parameters">
        /// The drilldown parameters object.
        /// </param>
        /// <returns>
        /// the entities <see cref="IList"/>.
        /// </returns>
        private IList<DataEntity> GetDrilldownEntitiesToProcess(string entityUuid, DrillDownParameters parameters)
        {
            var entitiesToProcess = new List<DataEntity>();

            if (parameters.visibility != null)
            {
                var removedEntities = this.disclosureDepenedencyProcessor.GetRemovedEntitiesForContainerWithUuid(entityUuid);
                // If the dependency processor holds no removed instances, the current repeating
                // instances of the container are used as a fallback.
                if (removedEntities == null || !removedEntities.Any())
                {
                    removedEntities = (parameters.caseModel.DataModel.GetLife(parameters.lifeIndex).GetEntityWithUuid(entityUuid) as DataEntityContainer)?.RepeatingInstances;
                }

                if (removedEntities != null)
                {
                    var answerUuid = parameters.answerUuid;
                    // The cast assumes GetInstancesWithQuestionUuidSource returns a List, and
                    // AddRange then mutates that list. Entities without a type attribute are
                    // always included.
                    var filteredAttributes = (List<DataEntity>)removedEntities.GetInstancesWithQuestionUuidSource(answerUuid);
                    filteredAttributes.AddRange(removedEntities.Where(r => r.GetTypeAttribute() == null));
                    int? currentAnswerIndex = LocatorUtils.TryToGetRepeatingIndex(parameters.answerMainLocator);
                    if (currentAnswerIndex.HasValue)
                    {
                        // SingleOrDefault throws if two filtered instances share the same
                        // repeatable index.
                        var attributeToProccess = filteredAttributes.SingleOrDefault(i => i.RepeatableIndex == currentAnswerIndex);
                        if (attributeToProccess != null)
                        {
                            entitiesToProcess.Add(attributeToProccess);
                        }

                        return entitiesToProcess;
                    }

                    return filteredAttributes;
                }

                return entitiesToProcess;
            }
            else
            {
                var container = parameters.caseModel.DataModel.GetLife(parameters.lifeIndex).GetEntityWithUuid(entityUuid) as DataEntityContainer;

                if (parameters.answer.IsMultiEntityAnswer)
                {
                    entitiesToProcess.AddRange(parameters.answer.MultiEntitiesNewlyAdded);
                }
                else
                {
                    // Locator index takes precedence. The answer's own index within the container
                    // is used only when the locator has none.
                    int? answerIndex = LocatorUtils.TryToGetRepeatingIndex(parameters.answerMainLocator) ?? parameters.answer.GetEntityRepeatingIndex(container);

                    var entity = container?.RepeatingInstances.SingleOrDefault(e => e.RepeatableIndex == answerIndex);

                    // The root entity is used only when no index could be determined at all. An
                    // index with no matching instance yields nothing.
                    if (!answerIndex.HasValue && entity == null)
                    {
                        entity = parameters.answer.RootEntity;
                    }

                    if (entity != null)
                    {
                        entitiesToProcess.Add(entity);
                    }
                }

                return entitiesToProcess;
            }
        }

        /// <summary>
        /// Processes the DDLs triggered from an entity.
        /// </summary>
        /// <param name="entity">
        /// the entity
        /// </param>
        /// <param name="parameters">
        /// The drilldown parameters object.
        /// </param>
        /// <param name="extraAttributes">
        /// Additional attributes that are provided via parameter from 
        /// are used in order to process entity's initial 
        /// attributes and to identify later on changes
        /// between initial and processed ones
        /// </param>
        public void ProcessDDLsTriggeredFromEntity(DataEntity entity, DrillDownParameters parameters, IList<DataAttribute> extraAttributes = null)
        {
            var entityDdlAttributes = new List<DataAttribute>(entity.Attributes);
            if (extraAttributes != null)
            {
                entityDdlAttributes.AddRange(extraAttributes);
            }

            foreach (var attribute in entityDdlAttributes)
            {
                // Single with case-insensitive matching throws unless exactly one definition
                // matches the entity.
                var entityDefinition = parameters.rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(entity.DefinitionUuid));
                var attributeDefinition = parameters.rulebase.GetRootDataModel().GetDataModelAttributeByUuid(attribute.DefinitionUuid);

                bool hasInstanceForValidation = entityDefinition.AttributeDefinitions.Any(a => a.Uuid.EqualsInsensitive(attributeDefinition.Uuid));
                // Only attributes that are not defined directly on this entity's definition are
                // queued. This covers extra attributes and ones that come from elsewhere.
                if (!hasInstanceForValidation && this.IsDDL(attributeDefinition))
                {
                    this.disclosureDepenedencyProcessor.AddChangedAttributeToDDLQueue(attributeDefinition, attribute.Value, attribute.GetQuestionSourceUuid());
                    this.ProcessAttributeDDLs(attributeDefinition, parameters);
                }
            }

            if (entity.ChildEntities != null && entity.ChildEntities.Any())
            {
                foreach (var childEntityOrContainer in entity.ChildEntities)
                {
                    var childEntityContainer = childEntityOrContainer as DataEntityContainer;
                    if (childEntityContainer != null)
                    {
                        foreach (var childEntity in childEntityContainer.RepeatingInstances)
                        {
                            this.ProcessDDLsTriggeredFromEntity(childEntity, parameters);
                        }
                    }

                    var childEntityDirect = childEntityOrContainer as DataEntity;
                    if (childEntityDirect != null)
                    {
                        this.ProcessDDLsTriggeredFromEntity(childEntityDirect, parameters);
                    }
                }
            }
        }

        /// <summary>
        /// If the visibility changed to false for a non unique container, attempts to switch the index with another eligible entity
        /// This is done as last step for visibility change because we need the full dataset after duplicate contamination removal
        /// and Logic Validation to start from a valid case.
        /// </summary>
        /// <param name="parameters">
        /// The drilldown parameters object.
        /// </param>
        private void HandleContainerVisibilityChangeForDuplicatesAndSD(DrillDownParameters parameters)
        {
            var attributeDefinitionUuid = parameters.answerUuid;
            // Same precondition as ProcessDrilldownAnswer: parameters.answerUuid must be a
            // registered question uuid. Only the visibility loop of ProcessAnswers calls this,
            // after that key check.
            var attributeUuid = this.questionAttributeMap[attributeDefinitionUuid];
            var entityDefinition = parameters.rulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(attributeUuid);
            var attributeDefinition = parameters.rulebase.GetRootDataModel().GetDataModelAttributeByUuid(attributeUuid);

            var isDDF = this.IsDDF(entityDefinition, attributeDefinition);
            var isSD = entityDefinition.DuplicatesDecisionType == DuplicatesDecisionType.SUBSTANTIALLY_DUPLICATE_OF;

            if (isSD && isDDF)
            {
                if (parameters.visibility.HasValue)
                {
                    if (!parameters.visibility.Value)
                    {
                        var hiddenEntities = this.GetDrilldownEntitiesToProcess(entityDefinition.Uuid, parameters);
                        var ddls = parameters.caseModel.DataModel.GetLife(parameters.lifeIndex).GetEntityWithUuid(entityDefinition.Uuid) as DataEntityContainer;

                        foreach (var hiddenEntity in hiddenEntities)
                        {
                            var typeAttributeValue = hiddenEntity.GetTypeAttribute()?.Value;
                            // Looks for another instance with the same type value but a different
                            // index, to take over the hidden entity's slot. This assumes ddls is
                            // non-null and every hidden entity has a RepeatableIndex.
                            var instanceEntity = ddls.RepeatingInstances.FirstOrDefault(i => i.RepeatableIndex != hiddenEntity.RepeatableIndex && Equals(typeAttributeValue, i.GetTypeAttribute()?.Value));
                            if (instanceEntity != null)
                            {
                                var classifierTypeUuid = ddls.GetClassifierTypeForEntity(parameters.rulebase.GetRootDataModel());
                                this.TrySwitchingIndexForEntity(instanceEntity, hiddenEntity.RepeatableIndex.Value, classifierTypeUuid, parameters.caseModel, parameters.lifeIndex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether a locator is an EDDF locator. This needs t be checked against a rulebase.
        /// </summary>
        /// <param name="entityDefinition">
        /// The entity definition
        /// </param>
        /// <param name="attributeDefinition">
        /// The attribute Definition.
        /// </param>
        /// <returns>
        /// a boolean indicating whether the locator is for a drilldown
        /// </returns>
        private bool IsDDF(EntityDefinitionModel entityDefinition, AttributeDefinitionModel attributeDefinition)
        {
            // A DDF is the "type" attribute of a repeating entity, with product and benefit
            // entities excluded. It assumes attributeDefinition is non-null whenever
            // entityDefinition is non-null.
            bool isDDF = entityDefinition != null && entityDefinition.Repeating && attributeDefinition.Name.EqualsInsensitive("type");

            bool isProductOrBenefit = entityDefinition != null && (entityDefinition.Name.EqualsInsensitive("product") || entityDefinition.Name.EqualsInsensitive("benefit"));

            return isDDF && !isProductOrBenefit;
        }

        /// <summary>
        /// Indicates whether or not a locator triggers a DDL
        /// </summary>
        /// <param name="attributeDefinition">
        /// The attribute definition
        /// </param>
        /// <returns>
        /// A boolean indicating whether the locator triggers a DDL
        /// </returns>
        private bool IsDDL(AttributeDefinitionModel attributeDefinition)
        {
            // An attribute triggers DDLs only when it has at least one disclosure dependency link.
            // A null attribute definition yields false.
            return attributeDefinition != null && attributeDefinition.DisclosureDependencyLinks != null && attributeDefinition.DisclosureDependencyLinks.Any();
        }

        /// <summary>
        /// Removes placeholders for drilldown forms that have been removed after processing.
        /// </summary>
        /// <param name="caseModel">
        /// The case Model.
        /// </param>
        /// <param name="lifeIndex">
        /// The life Index.
        /// </param>
        private void CleanupRemovedDrilldownForms(CaseModel caseModel, int lifeIndex)
        {
            // Single throws if the life has no navigation model or has more than one.
            var navigationModel = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex);

            //// Remove temporal navigations of entities that were removed
            ((List<NavigationElementModel>)navigationModel.NavigationModel.NavigationList).RemoveAll(l => l.Type == NavigationElementModelType.Drilldown && l.Index == EnvironmentConstants.UNUSED_DRILLDOWN_INDEX);

            var formNavigation = caseModel.FormModels.Single(n => n.LifeIndex == lifeIndex);
            ((List<FormNavigationElementModel>)formNavigation.FormElementNavigation).RemoveAll(l => l.Type == NavigationElementModelType.Drilldown && ((FormNavigationElementDrilldownModel)l).DrilldownIndex == EnvironmentConstants.UNUSED_DRILLDOWN_INDEX);
        }

        /// <summary>
        /// If a visibility is changed for a repeating entity (a DDL) triggered ny a DDF, switch indexes with an eligible entity if possible.
        /// </summary>
        /// <param name="dataEntity">
        /// The data entity.
        /// </param>
        /// <param name="parameters">
        /// The drilldown parameters object.
        /// </param>
        private void HandleDDFVisibilityChangeForDDL(DataEntity dataEntity, DrillDownParameters parameters)
        {
            // Unlike the other lookups, this one is guarded. The method is also reached through
            // ProcessValidatedTypeCallback and through activated DDL entities, whose answerUuid
            // may not be a registered question.
            if (!this.questionAttributeMap.ContainsKey(parameters.answerUuid))
            {
                return;
            }

            var attributeDefinitionUuid = parameters.answerUuid;
            var attributeUuid = this.questionAttributeMap[attributeDefinitionUuid];
            var entityDefinition = parameters.rulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(attributeUuid);

            var classifierTypeUuid = dataEntity.GetClassifierTypeForEntity(parameters.rulebase.GetRootDataModel());

            int? attributeRepeatingIndex = LocatorUtils.TryToGetRepeatingIndex(parameters.answerMainLocator);
            // The switch happens only when visibility turned false and the locator carries a
            // repeating index.
            var ddlVisibilityChangedFalseIndex = parameters.visibility.HasValue && parameters.visibility.Value == false && attributeRepeatingIndex.HasValue
                                                                ? attributeRepeatingIndex
                                                                : null;

            var isDDF = ddlVisibilityChangedFalseIndex.HasValue && string.Equals(classifierTypeUuid, entityDefinition.ClassifierTypeUuid);
            if (isDDF)
            {
                this.TrySwitchingIndexForEntity(dataEntity, ddlVisibilityChangedFalseIndex.Value, classifierTypeUuid, parameters.caseModel, parameters.lifeIndex);
            }
        }

        /// <summary>
        /// Attempts to switch the index of an entity with that of another entity.
        /// </summary>
        /// <param name="dataEntity">
        /// The data entity.
        /// </param>
        /// <param name="deactivatedEntityIndex">
        /// The deactivated Entity Index.
        /// </param>
        /// <param name="classifierTypeUuid">
        /// The classifier Type Uuid.
        /// </param>
        /// <param name="caseModel">
        /// The case Model.
        /// </param>
        /// <param name="lifeIndex">
        /// The life Index.
        /// </param>
        private void TrySwitchingIndexForEntity(DataEntity dataEntity, int deactivatedEntityIndex, string classifierTypeUuid, CaseModel caseModel, int lifeIndex)
        {
            // No switch is attempted when the entity already holds the deactivated index.
            if (deactivatedEntityIndex != dataEntity.RepeatableIndex)
            {
                var typeQuestion = dataEntity.GetTypeAttribute();
                string questionSource = typeQuestion?.GetQuestionSourceUuid();
                if (DrillDownRelinker.TryToSwitchIndexesForDDF(caseModel, lifeIndex, deactivatedEntityIndex, dataEntity.RepeatableIndex, classifierTypeUuid, questionSource))
                {
                    var newTabModel = caseModel.GetFormModelDDFByClassifier(lifeIndex, dataEntity.RepeatableIndex, classifierTypeUuid);
                    // Assumes the form exists after a successful switch; a null result would throw
                    // here.
                    newTabModel.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// This class is used to prevent duplicate code during DDF and DDL Processing
        /// </summary>
        public sealed class DrillDownParameters
        {
            /// <summary>
            /// The answerUuid property
            /// </summary>
            public string answerUuid { get; set; }

            /// <summary>
            /// The answerMainLocator property
            /// </summary>
            public string answerMainLocator { get; set; }

            /// <summary>
            /// The answer property
            /// </summary>
            public ProcessQuestionModel answer { get; set; }

            /// <summary>
            /// The rulebase property
            /// </summary>
            public SyncResult rulebase { get; set; }

            /// <summary>
            /// The caseModel property
            /// </summary>
            public CaseModel caseModel { get; set; }

            /// <summary>
            /// The lifeIndex property
            /// </summary>
            public int lifeIndex { get; set; }

            /// <summary>
            /// The navigationUuid property
            /// </summary>
            public string navigationUuid { get; set; }

            /// <summary>
            /// The visibility property
            /// </summary>
            public bool? visibility { get; set; }

            public DrillDownParameters(string answerUuid, string answerMainLocator, ProcessQuestionModel answer, SyncResult rulebase, CaseModel caseModel, int lifeIndex, string navigationUuid, bool? visibility)
            {
                this.answer = answer;
                this.answerUuid = answerUuid;
                this.answerMainLocator = answerMainLocator;
                this.rulebase = rulebase;
                this.caseModel = caseModel;
                this.lifeIndex = lifeIndex;
                this.navigationUuid = navigationUuid;
                this.visibility = visibility;
            }
        }
    }
}
