/*
 * Writes form answers into a case's data model as attribute values on data entities, and keeps
 * that model in step when rules change what the form shows. ProcessAnswers, the visibility and
 * validation callbacks, ProcessCase and the recursive form walkers all end in ProcessQuestion.
 * ProcessQuestion either clears an attribute after a validation error, splits a multi-entity
 * answer across container instances, or writes one attribute through ProcessQuestionForEntity.
 * Changed entities and attributes are queued on the calculation rule evaluator and the disclosure
 * dependency processor, and ProcessCalculationQueue later asks the evaluator to work through its
 * queues. Most public methods read the case model, life index, rulebase and answers from the
 * shared answers context, so it must be filled before they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Engine;
using JalleTro.Engine.Core;
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;
using Newtonsoft.Json;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    ///     Processes form data model, adding calculated values and disclosed attributes
    /// </summary>
    public class DataModelProcessor : IDataModelProcessor
    {
        /// <summary>
        /// Shared per-request state: case model, life index, rulebase, navigation uuid and the
        /// answer list. Every public method reads it, except ProcessAnswerVisibilityCallback and
        /// ProcessFormElements, which take these values as parameters.
        /// </summary>
        private readonly IAnswersContext answersContext;
        /// <summary>
        /// Receives changed entities and attributes. Its AddChangedEntityToQueue is handed as a
        /// callback to most root-entity and entity lookups, so entities reached through those
        /// lookups can be queued.
        /// </summary>
        private readonly ICalculationRuleEvaluator ruleEvaluator;
        private readonly IConditionEvaluator conditionEvaluator;
        /// <summary>
        /// Finds drilldown (DDL) instances for answers and form elements. It also queues changed
        /// attributes, together with their previous values, and removed container entities.
        /// </summary>
        private readonly IDisclosureDependencyProcessor ddlProcessor;
        private readonly IBootstrapFormProcessor bootstrapFormProcessor;
        private readonly ITranslationService translationService;
        private readonly IWidgetValidationService widgetValidationService;

        #region constructor

        /// <summary>
        /// Only stores the dependencies. widgetValidationService is called through a
        /// null-conditional, so if it is null the duplicate check in
        /// ProcessFormElementsWithValidation yields no model and every question is written. The
        /// other dependencies are dereferenced directly.
        /// </summary>
        public DataModelProcessor(ICalculationRuleEvaluator ruleEvaluator, 
            IConditionEvaluator conditionEvaluator, 
            IDisclosureDependencyProcessor ddlProcessor, 
            IBootstrapFormProcessor bootstrapFormProcessor,
            ITranslationService translationService, 
            IWidgetValidationService widgetValidationService, 
            IAnswersContext answersContext)
        {
            this.bootstrapFormProcessor = bootstrapFormProcessor;
            this.translationService = translationService;
            this.widgetValidationService = widgetValidationService;
            this.ddlProcessor = ddlProcessor;
            this.conditionEvaluator = conditionEvaluator;
            this.ruleEvaluator = ruleEvaluator;
            this.answersContext = answersContext;
        }

        #endregion


        #region public methods
        /// <summary>
        /// Save pass for one form of the current life, picked by navigation uuid and optional
        /// drilldown index. A custom product form is handed to the bootstrap processor. Any other
        /// form is walked from its top-level elements with no root entity.
        /// </summary>
        public void ProcessCase(string navigationUuid, int? drilldownIndex)
        {
            var caseModel = answersContext.CaseModel;
            var lifeIndex = answersContext.LifeIndex;
            // The rulebase must be a SyncResult. Otherwise the cast gives null and the definition
            // lookup below throws.
            var rulebase = answersContext.Rulebase as SyncResult;
            
            var formModel = caseModel.GetFormModelByUuidAndIndex(lifeIndex, navigationUuid, drilldownIndex);
            
            var formDefinition = rulebase.GetFormDefinitionByUuid(formModel.Uuid);

            // The products form puts each product row on the lives chosen in it.
            if (bootstrapFormProcessor.IsCustomProductForm(formDefinition))
            {
                // For each product row the callback gets the product's life index, the question
                // and the product entity. ProcessQuestion then runs against that life index and
                // entity instead of the context's life index.
                bootstrapFormProcessor.ProcessCustomFormElements(formDefinition, rulebase, caseModel, formModel, null, null,
                    (productLifeIndex, question, product) => ProcessQuestion(formDefinition, rulebase, caseModel, productLifeIndex, question, product));
                return;
            }
            
            // A null root entity means top-level questions resolve their entity from the life in
            // ProcessQuestion.
            ProcessFormElementsForSave(formModel.FormElements, caseModel, lifeIndex, formDefinition);
        }

        
        
        /// <summary>
        /// Callback that ProcessAnswers passes to DrillDownRelinker when a repeating instance is
        /// removed. It re-runs the question pass over one drilldown form against that form's root
        /// entity. The navigation locator is built as uuid plus bracketed index, so uuid "abc" with
        /// index 2 gives "abc[2]".
        /// </summary>
        public void ProcessFormElementsDdfCallback(FormNavigationElementDrilldownModel ddfModel, ProcessQuestionModel answer)
        {
            var rulebase = (SyncResult) answersContext.Rulebase;
            var caseModel = answersContext.CaseModel;
            var lifeIndex = answersContext.LifeIndex;

            var formDefinition = rulebase.GetFormDefinitionByUuid(ddfModel.Uuid);
            var ddfRootEntity = CaseDataModelRootExtensions.GetRootDataEntity("", ddfModel.Uuid + "[" + ddfModel.DrilldownIndex + "]", caseModel, lifeIndex, rulebase, formDefinition, false, null, null);

            // The placeholder's InlineLocator decides below whether locators are prefixed and
            // whether duplicate answers are cleared.
            var placeholderModel = DrillDownPlaceholderFinder.GetPlaceholderForDrilldown(
                ddfModel,
                answer.Locator,
                caseModel,
                lifeIndex,
                rulebase,
                false,
                null);

            // The drilldown form's own elements are walked, with the answer that triggered the
            // callback passed on to the validation service.
            ProcessFormElementsWithValidation(answer, formDefinition, rulebase, ddfModel.FormElements, caseModel, lifeIndex, ddfRootEntity, placeholderModel.InlineLocator);
        }
        #endregion

        /// <summary>
        /// Recursive walk over a drilldown form's elements. Each question is first checked for a
        /// duplicate by the validation service and is written with ProcessQuestion only when it is
        /// not a duplicate. Only visible sections are descended into; repeating and inline
        /// containers are not entered here.
        /// </summary>
        private void ProcessFormElementsWithValidation(ProcessQuestionModel processModel, FormDefinitionModel formDefinition, SyncResult rulebase, IList<FormElementBase> childElements, CaseModel caseModel, int lifeIndex, DataEntity ddfRootEntity, string inlineLocator)
        {
            // The flag is true exactly when an inline locator exists. It chooses the longer
            // locator and keeps duplicate answers in place instead of clearing them.
            var shouldSkipValidation = !string.IsNullOrEmpty(inlineLocator);

            foreach (FormElementBase element in childElements)
            {
                var question = element as FormElementQuestion;
                if (question != null)
                {
                    var locator = DefinitionModelLocatorResolver.BuildLocatorForElementUuid(
                        formDefinition, 
                        element.Uuid, 
                        "", 
                        null, 
                        null);

                    // Inline example: inline locator "P.S", form uuid "F", root index 3 and
                    // element locator "q" give "P.S.F[3].q".
                    var fullLocator = shouldSkipValidation
                        ? (inlineLocator + "." + (formDefinition.Uuid) + "[" + ddfRootEntity.RepeatableIndex + "]" + "." + locator)
                        : locator;
                    
                    var validationModel = widgetValidationService?.ProcessAnswerDdfCallback(question, 
                        formDefinition, 
                        fullLocator, 
                        processModel, 
                        ddfRootEntity, 
                        rulebase, 
                        caseModel, 
                        lifeIndex);

                    // A duplicate is never written to the data model. Only outside an inline form
                    // is its answer and error wiped on the form element.
                    if (validationModel != null && validationModel.IsDuplicate)
                    {
                        if (!shouldSkipValidation)
                        {
                            // The chained assignment sets both Answer and ErrorText to the empty
                            // string.
                            question.Answer = question.ErrorText = "";
                            question.HasError = false;
                        }
                    }
                    else
                    {
                        ProcessQuestion(formDefinition, rulebase, caseModel, lifeIndex, question, ddfRootEntity);
                    }
                }

                // Children of hidden sections are skipped, so their stored values are left as they
                // are.
                if (element.IsVisible)
                {
                    var section = element as FormElementSection;
                    if (section != null)
                    {
                        ProcessFormElementsWithValidation(processModel, formDefinition, rulebase, section.ChildElements, caseModel, lifeIndex, ddfRootEntity, inlineLocator);
                    }
                }
            }
        }



        /// <summary>
        /// Queues the entity itself, then each of its attributes for calculation under the
        /// context's life index. An entity with no attributes queues only the entity.
        /// </summary>
        public void AddChangedEntityToQueueCallback(DataEntity entity)
        {
            ruleEvaluator.AddChangedEntityToQueue(entity);
            foreach (DataAttribute attribute in entity.Attributes)
            {
                ruleEvaluator.AddChangedAttributeToCalculationQueue(answersContext.LifeIndex, attribute.DefinitionUuid, entity);
            }
        }

        /// <summary>
        /// Main answer loop over the context's answers. A section-add answer on a repeating section
        /// gets the next index and ends the loop. On the products form every other answer is
        /// skipped. A section-remove answer may delete a repeating instance. Any other answer is
        /// written to its drilldown instances, to the common path, or to both.
        /// </summary>
        public void ProcessAnswers()
        {
            var rulebase = answersContext.Rulebase as SyncResult;
            var caseModel = answersContext.CaseModel; 
            var lifeIndex = answersContext.LifeIndex;
            // Fetched once and used for the container lookup on removal and for the DDL instance
            // lookup.
            var life = caseModel.DataModel.GetLife(lifeIndex);
            var baseFormDefinition = rulebase.GetFormDefinitionByUuid(answersContext.NavigationUuid);
            // Answers on the products form reach the data model when the form is saved.
            bool isProductForm = bootstrapFormProcessor.IsCustomProductForm(baseFormDefinition);
           
            // The evaluator gets the rulebase before any answer below queues entities or
            // attributes on it.
            ruleEvaluator.SetCurrentRulebase(rulebase);

            foreach (ProcessQuestionModel answer in answersContext.Answers)
            {
                if (answer.IsForSectionAdd())
                {
                    SectionDefinitionModel sectionDefinition = baseFormDefinition.MainSection.GetDefinitionByUuid(answer.Uuid) as SectionDefinitionModel;
                    if (sectionDefinition != null && sectionDefinition.Repeating)
                    {
                        answer.ShouldAddFormElement = true;
                        // The answer text becomes the index, so an index of 4 yields Answer "4".
                        int nextIndex = CaseDataModelExtensions.GetNextRepeatingIndex(sectionDefinition.GetEntityDefinitionBySectionDefinition(rulebase).Uuid, caseModel, lifeIndex, null);
                        answer.Answer = nextIndex.ToString();
                        // break leaves the whole foreach, so answers after a repeating section-add
                        // are not processed in this call. A non-repeating or unknown section falls
                        // through to the checks below.
                        break;
                    }
                }

                if (isProductForm)
                {
                    // On the products form only a repeating section-add has any effect here;
                    // everything else waits for the save pass.
                    continue;
                }

                if (answer.IsForSectionRemove())
                {
                    answer.RootEntity = CaseDataModelRootExtensions.GetRootDataEntity(answer.Locator, answer.NavigationLocator, caseModel, lifeIndex, rulebase, baseFormDefinition, false, ruleEvaluator.AddChangedEntityToQueue, null);
                    // The container is looked up in the life by the root entity's definition uuid;
                    // a null root entity yields no container.
                    var parentContainerEntity = answer.RootEntity == null ? null : life.GetEntityWithUuid(answer.RootEntity.DefinitionUuid) as DataEntityContainer;
                    // Remove entity from repeating instances
                    if (parentContainerEntity != null && answer.RootEntity != null
                        && !DrillDownRelinker.ProcessRepeatingInstanceDDFRemove(
                            ddlProcessor,
                            conditionEvaluator,
                            translationService,
                            answer.RootEntity, 
                            parentContainerEntity, 
                            rulebase, 
                            caseModel, 
                            lifeIndex, 
                            true, 
                            arg => ProcessFormElementsDdfCallback(arg, answer)
                        ))
                    {
                        // The instance is removed from the container only when the relinker
                        // returns false. When it returns true the entity is left in place.
                        parentContainerEntity.RepeatingInstances.Remove(answer.RootEntity);     
                    }
                }
                else
                {
                    // Empty when the answer's locator is not inside an inline form;
                    // ProcessAnswerCommon treats that as the main form.
                    answer.InlineLocator = DefinitionModelLocatorResolver.GetInlineFormLocatorPart(baseFormDefinition, answer.Locator);
                    answer.IsMultiEntityAnswer = RulebaseExtensions.IsMultiEntityInitializingQuestion(
                         baseFormDefinition,
                        rulebase,
                        answer.Uuid
                    );

                   
                    // A null list means the answer does not target drilldown instances.
                    IList<DataEntity> ddlInstances = ddlProcessor.TryToGetDDLInstancesByAnswer(answer, life, rulebase, baseFormDefinition);

                    bool isDDF = ddlInstances != null;
                    
                    if (isDDF)
                    {
                        foreach (DataEntity entityDDL in ddlInstances)
                        {
                            ProcessAnswerDDL(answer, caseModel, lifeIndex, rulebase, entityDDL, baseFormDefinition);
                        }
                    }

                    // A multi-entity answer that also has DDL instances runs both paths: first
                    // every DDL instance, then the common path. Answers without DDL instances take
                    // only the common path.
                    if (!isDDF || answer.IsMultiEntityAnswer)
                    {
                        ProcessAnswerCommon(answer, caseModel, lifeIndex, rulebase, baseFormDefinition);
                   }
                }
            }
        }

     

        /// <summary>
        /// Works through the evaluator's life queue with the case model first, then the static
        /// attributes of new entities, in that order. The rulebase is passed on without a cast.
        /// </summary>
        public void ProcessCalculationQueue()
        {
            var caseModel = answersContext.CaseModel;
            var lifeIndex = answersContext.LifeIndex;
            var rulebase = answersContext.Rulebase;
            ruleEvaluator.ProcessLifeQueueWithCaseModel(caseModel, lifeIndex, rulebase);
            ruleEvaluator.ProcessStaticAttributesForNewDataEntitiesQueue(rulebase, lifeIndex);
        }

        /// <summary>
        /// Applies a rule-driven visibility change to one form element and then syncs the data
        /// model. The form definition is the inline one when an inline locator exists, otherwise
        /// the navigation form. A missing or unchanged element stops the call. Repeating
        /// containers, indexed sections and questions are each re-processed in their own way.
        /// </summary>
        public void ProcessAnswerVisibilityCallback(ProcessQuestionModelVisibility answerVisibility, ProcessQuestionModel answer, IRulebaseSyncResult rulebaseSyncResult, CaseModel caseModel, int lifeIndex, string navigationUuid)
        {
            SyncResult rulebase = rulebaseSyncResult as SyncResult;
            bool isInlineFlow = !string.IsNullOrEmpty(answerVisibility.InlineLocator);
            var currentUuid = (isInlineFlow ? answerVisibility.GetInlineUuid() : navigationUuid);
            var baseFormDefinition = rulebase.GetFormDefinitionByUuid(currentUuid);
            // The inline locator and its separator are cut off, case-insensitively. Locator
            // "A.B[0].C.q" with inline locator "A.B[0]" gives IndexOf 0 plus length 6 plus 1, so
            // the suffix is "C.q".
            var locatorSuffix = isInlineFlow ? answerVisibility.Locator.Substring(answerVisibility.Locator.IndexOf(answerVisibility.InlineLocator, StringComparison.OrdinalIgnoreCase) + answerVisibility.InlineLocator.Length + 1) : answerVisibility.Locator;
            var formElement = FormModelLocatorResolver.GetFormElementForLocator(caseModel, lifeIndex, answerVisibility.Locator, answerVisibility.InlineLocator, navigationUuid, answerVisibility.GetNavigationIndex());

            if (formElement == null)
            {
                Logger.Error(string.Format("Cannot find element for locator: {0}", answerVisibility.Locator));
                return;
            }

            // Same flag means nothing to do, so a repeated callback for the same state leaves the
            // model untouched.
            if (formElement.IsVisible == answerVisibility.Visibility)
            {
                //this element's visibility has already been processed -> continue;
                return;
            }

            formElement.IsVisible = answerVisibility.Visibility;
            
            // Main flow: the locator gets the navigation index appended when there is one, so "S"
            // with index 1 gives "S[1]". Inline flow: the inline locator itself is used.
            var sectionLocator = (isInlineFlow == false) ? ((answerVisibility.GetNavigationIndex()).HasValue ? string.Format("{0}[{1}]", answerVisibility.Locator, answerVisibility.GetNavigationIndex()) : answerVisibility.Locator) : answerVisibility.InlineLocator;
            
            var rootEntity = CaseDataModelRootExtensions.GetRootDataEntity(locatorSuffix, sectionLocator, caseModel, lifeIndex, rulebase, baseFormDefinition, false, ruleEvaluator.AddChangedEntityToQueue, null);
            var section = (formElement as FormElementRepeatingContainer);
            if (section != null)
            {
                // shouldSwitchIndexes is false, so entities created for this container keep their
                // form instance's repeating index (see GetEntityForRepeatingSection).
                ProcessRepeatingContainer(baseFormDefinition, rulebase, caseModel, lifeIndex, section, rootEntity, null, null, false);
            }
            var formElementSection = formElement as FormElementSection;
            // Sections with RepeatingIndex -1 only get their visibility flag changed.
            if (formElementSection != null && formElementSection.RepeatingIndex != -1)
            {
                if (formElementSection.IsVisible)
                {
                    // A shown section writes its children's answers; a hidden one runs the hiding
                    // pass, which clears values without changing visibility flags for good.
                    ProcessFormElements(baseFormDefinition, rulebase, formElementSection.ChildElements, caseModel, lifeIndex, null, rootEntity);
                }
                else
                {
                    ProcessFormElementsForHiding(baseFormDefinition, rulebase, formElementSection.ChildElements, caseModel, lifeIndex, null, rootEntity);
                }
            }

            var question = formElement as FormElementQuestion;
            if (question != null)
            {
                // True when the question is now hidden or already holds an answer. It gates
                // processing and is also passed as shouldChangeValue.
                var hasPrefillAnswer = !question.IsVisible || !string.IsNullOrEmpty(question.Answer);
                string attributeDefinitionUuid;
                var entityDefinitionForQuestion = RulebaseExtensions.GetEntityDefinitionByQuestionUuid(baseFormDefinition, rulebase, question.Uuid, out attributeDefinitionUuid);
                // Questions on non-repeating entities are always processed. On a repeating entity,
                // a newly shown empty question is left alone.
                if (!entityDefinitionForQuestion.Repeating || hasPrefillAnswer)
                {
                    ProcessQuestion(baseFormDefinition, rulebase, caseModel, lifeIndex, question, rootEntity, hasPrefillAnswer, false);
                }
            }
        }

        /// <summary>
        /// Applies one validation result: it sets the question's error state, resolves its root
        /// entity, stores that entity's repeating index on the validation model, and re-runs
        /// ProcessQuestion. The element at the locator must be a FormElementQuestion, because the
        /// cast throws otherwise.
        /// </summary>
        public void ProcessAnswerValidationCallback(ProcessValidationSectionModel answerValidation, ProcessQuestionModel answer)
        {
            var rulebase = answersContext.Rulebase as SyncResult;
            
            var baseFormDefinition = rulebase.GetFormDefinitionByUuid(answersContext.NavigationUuid);
            
            // The inline part is derived from the locator here and overwrites any value the model
            // already had.
            answerValidation.InlineLocator = DefinitionModelLocatorResolver.GetInlineFormLocatorPart(baseFormDefinition, answerValidation.Locator);
            var isInlineFlow = !string.IsNullOrEmpty(answerValidation.InlineLocator);
            // The chosen navigation locator also selects the form definition on the next line.
            answerValidation.NavigationLocator = isInlineFlow ? answerValidation.GetInlineUuid() : answer.NavigationUuid;
            var formDefinition = rulebase.GetFormDefinitionByUuid(answerValidation.NavigationLocator);

            var question = (FormElementQuestion)FormModelLocatorResolver.GetFormElementForLocator(answersContext.CaseModel, answersContext.LifeIndex, answerValidation.Locator, answerValidation.InlineLocator, answer.NavigationUuid, answer.GetNavigationIndex());

            question.HasError = !answerValidation.IsValid;
            question.ErrorText = answerValidation.ErrorText;

            // Inline flow resolves by question uuid inside the inline locator; the main flow uses
            // the locator and the answer's navigation locator.
            DataEntity rootEntity = CaseDataModelRootExtensions.GetRootDataEntity(isInlineFlow ? answerValidation.QuestionUuid : answerValidation.Locator, isInlineFlow ? answerValidation.InlineLocator : answer.NavigationLocator, answersContext.CaseModel, answersContext.LifeIndex, rulebase, formDefinition, true, ruleEvaluator.AddChangedEntityToQueue, null);
            // The root entity must carry a repeating index, since .Value throws on null.
            answerValidation.RepeatingIndex = rootEntity.RepeatableIndex.Value;
            
            bool hasPrefillAnswer = !question.IsVisible || !string.IsNullOrEmpty(question.Answer);
            ProcessQuestion(formDefinition, rulebase, answersContext.CaseModel, answersContext.LifeIndex, question, rootEntity, hasPrefillAnswer);
        }

       

        #region private methods

        /// <summary>
        /// Common path for an answer that is not handled only through drilldown instances. It picks
        /// the main or inline form definition, the document and entity locators, and a default
        /// parent entity. A popup form gets its parent from the bootstrap processor. For
        /// single-entity answers the root entity is resolved and stored on the answer before
        /// ProcessQuestion writes it.
        /// </summary>
        private void ProcessAnswerCommon(ProcessQuestionModel answer, CaseModel caseModel, int lifeIndex, SyncResult rulebase, FormDefinitionModel baseFormDefinition)
        {
            bool isMain = string.IsNullOrEmpty(answer.InlineLocator);
            var currentFormDefintition = isMain ? baseFormDefinition : rulebase.GetFormDefinitionByUuid(answer.GetInlineUuid());

             var docLocator = isMain ? answer.NavigationLocator : answer.InlineLocator;
             // Same suffix rule as the visibility callback, but the search is ordinal and
             // case-sensitive: "X[1].q" inside "X[1]" gives "q".
             var entityLocator = isMain ? answer.Locator : answer.Locator.Substring(answer.Locator.IndexOf(answer.InlineLocator, StringComparison.Ordinal) + answer.InlineLocator.Length + 1);
             // Bootstrap forms (life index -1) answer on the whole case.
             DataEntity rootEntityForNewInnerDocument = lifeIndex == -1 ? caseModel.DataModel : caseModel.DataModel.GetLife(lifeIndex);

             // Only a Popup form definition triggers the parent lookup below.
             bool isInline = currentFormDefintition.Type == JalleTro.Engine.FormDefinitionType.Popup;
             // In case of popup an entity needs to be linked to specific DDF.
             if (isInline)
             {
                 var drilldownIndex = answer.GetNavigationIndex();
                 // Single requires exactly one form model for the life index. The navigation match
                 // compares uuids case-insensitively and, for drilldown elements, also the index.
                 // No match passes null on, and more than one throws.
                 var inlinePoapup = caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex).FormElementNavigation.SingleOrDefault(
                     f =>
                         f.Uuid.EqualsInsensitive(currentFormDefintition.Uuid) &&
                         (f.Type != NavigationElementModelType.Drilldown ||
                          ((FormNavigationElementDrilldownModel)f).DrilldownIndex == drilldownIndex));
                 rootEntityForNewInnerDocument = bootstrapFormProcessor.GetRootEntity(
                         caseModel,
                         inlinePoapup as FormNavigationElementDrilldownModel);
             }

             DataEntity entityForAttribute = rootEntityForNewInnerDocument;
             //We are getting for non-multi-answers here, because for them the root entity & attribute are the same.
            
            if (!answer.IsMultiEntityAnswer)
            {
                // The entity creation flag is off while the answer has a section validation error.
                entityForAttribute = CaseDataModelRootExtensions.GetRootDataEntity(entityLocator, docLocator, caseModel, lifeIndex, rulebase, currentFormDefintition, !answer.HasSectionValidationError, ruleEvaluator.AddChangedEntityToQueue, rootEntityForNewInnerDocument);
                answer.RootEntity = entityForAttribute;
            }
            // shouldChangeValue is always true here, and the section validation error routes
            // ProcessQuestion to the clearing path.
            ProcessQuestion(currentFormDefintition, rulebase, caseModel, lifeIndex, answer, entityForAttribute, true, answer.HasSectionValidationError); 
        }

        /// <summary>
        /// Clearing path for an answer with a validation error. It only acts on a
        /// ProcessQuestionModel that already has a RootEntity. It removes that attribute, drops the
        /// entity from its container if nothing is left, and resets RootEntity. Attributes must be
        /// a List at runtime for the cast.
        /// </summary>
        private void ProcessQuestionWithValidationError(IAnswerModel answer, CaseModel caseModel, AttributeDefinitionModel attributeDefinition, int lifeIndex)
        {
            var life = caseModel.DataModel.GetLife(lifeIndex);

            var processQuestionModel = answer as ProcessQuestionModel;
            if (processQuestionModel != null && processQuestionModel.RootEntity != null)
            {
                DataEntity entity = processQuestionModel.RootEntity;
                ((List<DataAttribute>)entity.Attributes).RemoveAll(a => a.DefinitionUuid.EqualsInsensitive(attributeDefinition.Uuid));
                if (entity.IsEmpty())
                {
                    life.GetContainerForEntity(entity)?.RepeatingInstances.Remove(entity);
                }

                processQuestionModel.RootEntity = null;
            }

        }

        /// <summary>
        /// Dispatch for writing one answer. The attribute definition must match exactly once, with
        /// a case-sensitive comparison. A validation error wins over everything and clears.
        /// Multi-entity questions are split across instances. All others resolve their entity and
        /// write one attribute.
        /// </summary>
        private void ProcessQuestion(FormDefinitionModel formDefinition, SyncResult rulebase, CaseModel caseModel, int lifeIndex, IAnswerModel answer, DataEntity rootEntity, bool shouldChangeValue = true, bool hasQuestionValidationError = false)
        {
            string attributeDefinitionUuid;
            var entityDefinition = RulebaseExtensions.GetEntityDefinitionByQuestionUuid(formDefinition, rulebase, answer.Uuid, out attributeDefinitionUuid);
            var attributeDefinition = entityDefinition.AttributeDefinitions.Single(a => a.Uuid.Equals(attributeDefinitionUuid));
            // questionDefinition is dereferenced later for Optional and dictionary checks, so the
            // uuid must resolve to a QuestionDefinitionModel.
            var questionDefinition = formDefinition.MainSection.GetDefinitionByUuid(answer.Uuid) as QuestionDefinitionModel;

            bool isMultiEntityQuestion = RulebaseExtensions.IsMultiEntityInitializingQuestion(formDefinition, rulebase, answer.Uuid);

            if (hasQuestionValidationError)
            {
                ProcessQuestionWithValidationError(answer, caseModel, attributeDefinition, lifeIndex);
                return;
            }

            if (isMultiEntityQuestion)
            {
                ProcessQuestionForMultipleEntities(answer, caseModel, lifeIndex, rulebase, attributeDefinition, questionDefinition, entityDefinition, shouldChangeValue, ruleEvaluator.AddChangedEntityToQueue);
                return;
            }
           
            DataEntity entityForAttribute = CaseDataModelRootExtensions.GetEntityForAttribute(entityDefinition, attributeDefinition, caseModel, rootEntity, lifeIndex, rulebase, formDefinition, answer.Uuid, ruleEvaluator.AddChangedEntityToQueue);
            ProcessQuestionForEntity(answer, entityForAttribute, attributeDefinition, questionDefinition, rulebase, lifeIndex, shouldChangeValue); 
        }

        /// <summary>
        /// Syncs a multi-select answer with container instances that were created from this
        /// question. Instances whose type is no longer selected are removed. A selected value with
        /// no instance gets a new entity holding that value. Existing matching instances are left
        /// unchanged. A hidden form question counts as an empty answer, so all its instances are
        /// removed.
        /// </summary>
        private void ProcessQuestionForMultipleEntities(IAnswerModel answer, 
            CaseModel caseModel, 
            int lifeIndex, 
            SyncResult rulebase, 
            AttributeDefinitionModel attributeDefinition, 
            QuestionDefinitionModel questionDefinition, 
            EntityDefinitionModel entityDefinition, 
            bool shouldChangeValue, 
            Action<DataEntity> addToQueueAction)
        {

            FormElementQuestion formElement = answer as FormElementQuestion;
            var answerValue = string.IsNullOrEmpty(answer?.Answer) || (formElement != null && !formElement.IsVisible) ? "" : answer.Answer;
            // Semicolon split with empty parts dropped: "A;B;;C" gives A, B and C.
            var subsetMultiValues = answerValue.Split(';').Where(a => !string.IsNullOrEmpty(a));
            var life = caseModel.DataModel.GetLife(lifeIndex);
            var container = life.GetEntityWithUuid(entityDefinition.Uuid) as DataEntityContainer;
            var instancesWithQuestionUuid = container.GetInstancesWithQuestionUuidSource(answer.Uuid);

            // Retrieve type attributes in combined disclosed model
            var typesWithDDFDisclosedInCombinedModel = instancesWithQuestionUuid.Select(e => { return e.GetTypeAttribute()?.Value; }).Distinct().OfType<string>();
            var typesJoined = string.Join(";", typesWithDDFDisclosedInCombinedModel);

            // Remove multi entities answer no longer selected
            DrillDownRelinker.ProcessMultipleEntityRemove(instancesWithQuestionUuid.Where(e => !subsetMultiValues.Any(multiTypeValue => string.Equals(multiTypeValue, e.GetTypeAttribute()?.Value as string, StringComparison.OrdinalIgnoreCase))).ToList(), container, questionDefinition.Uuid, caseModel, lifeIndex, rulebase);

            foreach (var subsetValue in subsetMultiValues)
            {
                // An existing instance is matched to each selected value by case-insensitive type;
                // a match is not rewritten.
                DataEntity dataEntity = instancesWithQuestionUuid != null ? instancesWithQuestionUuid.FirstOrDefault(e => string.Equals(subsetValue, (e.GetTypeAttribute()?.Value as string), StringComparison.OrdinalIgnoreCase)) : null;

                var questionElement = answer as FormElementQuestion;
                bool isAnswerVisible = questionElement == null || questionElement.IsVisible;
                if (dataEntity == null && isAnswerVisible)
                {
                    dataEntity = container.CreateNewEntityForContainer(caseModel, lifeIndex, rulebase, addToQueueAction);

                    // The clone carries a single selected value. It is neither a
                    // FormElementQuestion nor a ProcessQuestionModel, so it counts as visible and
                    // gets no root entity.
                    var answerClone = new MultiAnswerSplittedModel
                    {
                        Answer = subsetValue, 
                        ErrorText = answer.ErrorText, 
                        HasError = answer.HasError, 
                        Uuid = answer.Uuid
                    };

                    ProcessQuestionForEntity(answerClone, dataEntity, attributeDefinition, questionDefinition, rulebase, lifeIndex, shouldChangeValue);

                    var processAnswer = answer as ProcessQuestionModel;
                    if (processAnswer != null)
                    {
                        // Only ProcessQuestionModel answers record the entities they created.
                        processAnswer.MultiEntitiesNewlyAdded.Add(dataEntity);
                    }
                }
            }
            // Updating MultiAnswerSourceAttribute if required
            ddlProcessor.AddChangedAttributeToDDLQueue(attributeDefinition, typesJoined, answer.Uuid);
        }

        /// <summary>
        /// Writes a drilldown-linked answer onto one DDL entity. It chooses the entity's repeating
        /// index, relinks drilldown forms to that index, and records the answer as a disclosed
        /// source on the entity's type attribute. It then drops the separate root entity that the
        /// locator resolves to. Nothing happens when no index can be found.
        /// </summary>
        private void ProcessAnswerDDL(ProcessQuestionModel answer, CaseModel caseModel, int lifeIndex, SyncResult rulebase, DataEntity entityDDL, FormDefinitionModel baseFormDefinition)
        {
            var life = caseModel.DataModel.GetLife(lifeIndex);
            var containerEntity = life.GetEntityWithUuid(answer.EntityDefinitionUuid) as DataEntityContainer;
            // The answer's index inside the container is preferred; the entity's own index is the
            // fallback.
            int? ddlIndex = answer.GetEntityRepeatingIndex(containerEntity) ?? entityDDL.RepeatableIndex;

            if (ddlIndex != null)
            {
                DataEntity rootEntity = CaseDataModelRootExtensions.GetRootDataEntity(answer.Locator, answer.NavigationLocator, caseModel, lifeIndex, rulebase, baseFormDefinition, false, ruleEvaluator.AddChangedEntityToQueue, null);
                var containerChildEntity = rulebase.GetClassifierForEntityUuid(entityDDL.DefinitionUuid);

                // The entity definition must match exactly once. For DuplicatesDecisionType.One no
                // answer uuid is passed to the relinker; otherwise this answer's uuid is.
                var isDuplicatesDecisionTypeOne = rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(entityDDL.DefinitionUuid)).DuplicatesDecisionType == DuplicatesDecisionType.One;
                // Remove switching entities for any inline instance of container
                var skipAnswersFeedback = isDuplicatesDecisionTypeOne
                    ? null
                    : answer.Uuid;
                // The relink moves from the entity's current index to ddlIndex before the entity
                // itself is renumbered.
                DrillDownRelinker.TryToSwitchIndexesForDDF(caseModel, lifeIndex, entityDDL.RepeatableIndex, ddlIndex, containerChildEntity, skipAnswersFeedback);

                // right one
                entityDDL.RepeatableIndex = ddlIndex;
                DataAttribute typeAttribute = entityDDL.GetTypeAttribute();
               
                // The phrase is computed for every answer but discarded for multi-entity answers.
                string phrase = CaseDataModelExtensions.GetDictionaryPhrase(answer.Answer, typeAttribute, rulebase);
                if (answer.IsMultiEntityAnswer)
                {
                    // for multi entity answers we do not need the phrase
                    phrase = null;
                    // The check runs before AddSource below, so the entity counts as newly added
                    // only if this question was not yet one of its sources.
                    if (! typeAttribute.Sources.Any(s => s.QuestionUuid.EqualsInsensitive(answer.Uuid)))
                    {
                        answer.MultiEntitiesNewlyAdded.Add(entityDDL);
                    }
                }

                typeAttribute.AddSource(AttributeSourceType.Discolsed, answer.Uuid, false, phrase);

                // The root entity found for the answer's locator is removed from its container in
                // the life.
                if (rootEntity != null)
                {
                    var currentLife = caseModel.DataModel.GetLife(lifeIndex);
                    var lifeContainer = currentLife.GetEntityWithUuid(rootEntity.DefinitionUuid) as DataEntityContainer;
                    lifeContainer.RepeatingInstances.Remove(rootEntity);
                }
            }
        }
        
        /// <summary>
        /// Recursive write pass. Every question is processed with shouldChangeValue true whatever
        /// its visibility, so hidden questions are cleared in ProcessQuestionForEntity. Only
        /// visible sections and repeating containers are descended into.
        /// </summary>
        public void ProcessFormElements(FormDefinitionModel formDefinition, SyncResult rulebase, IList<FormElementBase> formElements, CaseModel caseModel, int lifeIndex, IList<FormElementBase> oldFormElements, DataEntity rootEntity = null)
        {
            foreach (FormElementBase element in formElements)
            {
                var question = element as FormElementQuestion;
                if (question != null)
                {
                    ProcessQuestion(formDefinition, rulebase, caseModel, lifeIndex, question, rootEntity);
                }
                
                if (element.IsVisible)
                {
                    var section = element as FormElementSection;
                    if (section != null)
                    {
                        ProcessFormElements(formDefinition, rulebase, section.ChildElements, caseModel, lifeIndex, oldFormElements, rootEntity);
                    }
                    
                    var repeatingContainer = element as FormElementRepeatingContainer;

                    if (repeatingContainer != null)
                    {
                        ProcessRepeatingContainer(formDefinition, rulebase, caseModel, lifeIndex, repeatingContainer, rootEntity, oldFormElements);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing pass for a subtree that became hidden. Each visible question or repeating
        /// container is flagged hidden just for its own processing, which makes it clear its data,
        /// and then flagged visible again. The form keeps its visibility flags while the data model
        /// loses the values. Sections are always recursed.
        /// </summary>
        private void ProcessFormElementsForHiding(FormDefinitionModel formDefinition, SyncResult rulebase, IList<FormElementBase> formElements, CaseModel caseModel, int lifeIndex, IList<FormElementBase> oldFormElements, DataEntity rootEntity = null)
        {
            foreach (FormElementBase element in formElements)
            {
                var question = element as FormElementQuestion;
                if (question != null && question.IsVisible == true)
                {
                    // ProcessQuestionForEntity treats a hidden FormElementQuestion as one whose
                    // value must be cleared.
                    question.IsVisible = false;
                    ProcessQuestion(formDefinition, rulebase, caseModel, lifeIndex, question, rootEntity);
                    question.IsVisible = true;
                }

                var repeatingContainer = (element as FormElementRepeatingContainer);

                if (repeatingContainer != null && repeatingContainer.IsVisible)
                {
                    repeatingContainer.IsVisible = false;
                    ProcessRepeatingContainer(formDefinition, rulebase, caseModel, lifeIndex, repeatingContainer, rootEntity, oldFormElements);
                    repeatingContainer.IsVisible = true;
                }

                var section = element as FormElementSection;
                if (section != null)
                {
                    ProcessFormElementsForHiding(formDefinition, rulebase, section.ChildElements, caseModel, lifeIndex, oldFormElements, rootEntity);
                }
            }
        }

        /// <summary>
        /// Save pass. Nested sections keep the current root entity, while repeating and inline
        /// instances pass their own entity.
        /// </summary>
        private void ProcessFormElementsForSave(IList<FormElementBase> formElements, CaseModel caseModel, int lifeIndex, FormDefinitionModel formDefinition, DataEntity rootEntity = null)
        {
            var rulebase = answersContext.Rulebase as SyncResult;

            foreach (FormElementBase element in formElements)
            {
                
               // Hidden elements and everything under them are skipped in the save pass.
               if (element.IsVisible)
                {
                    var question = element as FormElementQuestion;
                    if (question != null)
                    {
                        // An answer flagged as a duplicate is blanked on the form before the
                        // checks below.
                        if (question.HasDuplicateError())
                        {
                            question.Answer = "";
                            question.ErrorText = "";
                            question.HasError = false;
                        }

                        QuestionDefinitionModel questionDefinition =
                            formDefinition.MainSection.GetDefinitionByUuid(question.Uuid) as QuestionDefinitionModel;

                        // Only optional questions without answers are written in this pass. Their
                        // attribute is kept with a null value (see ProcessQuestionForEntity).
                        if (questionDefinition.Optional && !question.HasAnswers())
                        {
                            ProcessQuestion(formDefinition, rulebase, caseModel, lifeIndex, question, rootEntity);
                        }
                    }

                    var section = element as FormElementSection;
                    if (section != null)
                    {
                        ProcessFormElementsForSave(section.ChildElements, caseModel, lifeIndex, formDefinition, rootEntity);
                    }

                    var repeatingContainer = element as FormElementRepeatingContainer;

                    if (repeatingContainer != null)
                    {
                        // May be null; every instance then gets a null entity and nothing is
                        // removed.
                        DataEntityContainer dataEntityForContainer = CaseDataModelExtensions.GetDataContainerForFormContainer(repeatingContainer, formDefinition, caseModel, lifeIndex, rulebase, bootstrapFormProcessor, rootEntity, null);

                        // for every instance of container we do processing
                        foreach (FormElementSection repeatingFormInstance in repeatingContainer.RepeatingInstances)
                        {

                            // SingleOrDefault allows at most one entity per repeating index, and
                            // throws on two.
                            DataEntity entityInstance = dataEntityForContainer?.RepeatingInstances?.SingleOrDefault(r => r.RepeatableIndex == repeatingFormInstance.RepeatingIndex);

                            ProcessFormElementsForSave(repeatingFormInstance.ChildElements, caseModel, lifeIndex, formDefinition, entityInstance);
                            // An instance that is still empty after its children were saved is
                            // dropped from the container.
                            if (entityInstance != null && entityInstance.IsEmpty())
                            {
                                dataEntityForContainer.RepeatingInstances.Remove(entityInstance);
                            }
                        }
                    }

                    var inlineContainer = element as FormElementInlineContainer;
                    if (inlineContainer != null)
                    {
                        // Each inline index selects a drilldown form model by classifier. Its
                        // definition, the entity definition whose classifier equals the form theme
                        // uuid (exactly one), and the life entity with that drilldown index
                        // together become the root for the nested save.
                        foreach(int inlineIndex in inlineContainer.InlineInstances)
                        {
                            var inlineFormModel = caseModel.GetFormModelDDFByClassifier(lifeIndex, inlineIndex, inlineContainer.ClassifierTypeUuid);
                            var inlineFormDefinition = rulebase.GetFormDefinitionByUuid(inlineFormModel.Uuid);
                            var inlineEntityDefinitionUuid = rulebase.GetRootDataModel().EntityDefinitions
                                .Single(e => inlineFormDefinition.Theme.Uuid.EqualsInsensitive(e.ClassifierTypeUuid)).Uuid;
                            DataEntity inlineFormEntity = CaseDataModelExtensions.FindEntityWithUuidAndIndex(caseModel.DataModel.GetLife(lifeIndex).ChildEntities,
                                inlineEntityDefinitionUuid, inlineFormModel.DrilldownIndex);
                            ProcessFormElementsForSave(inlineFormModel.FormElements, caseModel, lifeIndex, inlineFormDefinition, inlineFormEntity);
                        }
                    }
               }
            }
        }

        /// <summary>
        /// Syncs a repeating container's entities with its form instances. For a hidden container,
        /// the entities at the form's indexes are queued as removed, unlinked from drilldown forms
        /// and deleted. For a visible one, stale entities are removed first. Then each error-free
        /// instance gets its entity found or created, and its children are written.
        /// </summary>
        private void ProcessRepeatingContainer(
            FormDefinitionModel formDefinition, SyncResult rulebase, CaseModel caseModel,
            int lifeIndex, FormElementRepeatingContainer updatedContainer, DataEntity rootEntity,
            IList<FormElementBase> oldFormElements, string randomQuestionUuid = null, bool shouldSwitchIndexes = true)
        {
            var dataEntityContainer = CaseDataModelExtensions.GetDataContainerForFormContainer(updatedContainer, formDefinition, caseModel, lifeIndex, rulebase, bootstrapFormProcessor, rootEntity,
                randomQuestionUuid);
           
            if (dataEntityContainer == null)
            {             
                Logger.Error(string.Format("Container not found {0} in form {1}!", updatedContainer.Uuid,
                    formDefinition.Uuid));
                return;
            }

            if (dataEntityContainer?.RepeatingInstances == null) 
            { 
                // A fresh List also satisfies the List casts used for RemoveAll below and in
                // ProcessRepeatingContainerRemove.
                dataEntityContainer.RepeatingInstances = new List<DataEntity>();
            }

            if (!updatedContainer.IsVisible)
            {
                // Only entities whose index matches a form instance are removed; other entities in
                // the container stay.
                var removedInstances = dataEntityContainer.RepeatingInstances
                    .Where(i => updatedContainer.RepeatingInstances.Any(f => f.RepeatingIndex == i.RepeatableIndex)).ToList();
              
                ddlProcessor.AddRemovedContainerEntitiesToQueue(removedInstances, dataEntityContainer.DefinitionUuid);

                dataEntityContainer.ClearContainerInstancesFromDDFs(caseModel, lifeIndex, rulebase, true, removedInstances.Select(e => e.RepeatableIndex.Value).ToList());

                ((List<DataEntity>)dataEntityContainer.RepeatingInstances).RemoveAll(i => updatedContainer.RepeatingInstances.Any(f => f.RepeatingIndex == i.RepeatableIndex));
                return;
            }

            var oldContainer = CaseFormModelExtensions.GetFormElementWithUuidForList(oldFormElements, updatedContainer.Uuid) as FormElementRepeatingContainer;

            EntityDefinitionModel entityDefinitionContainer = rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(dataEntityContainer.DefinitionUuid));
            string classifierForEntityUuid = dataEntityContainer.GetClassifierTypeForEntity(rulebase.GetRootDataModel());

            // Removal runs before the loop, so index lookups below do not find entities for
            // deleted or erroneous instances.
            ProcessRepeatingContainerRemove(oldContainer, updatedContainer, dataEntityContainer);

            foreach (var repeatingFormInstance in updatedContainer.RepeatingInstances)
            {
                    // Instances with errors are not written. When the old container is found,
                    // their entities were already removed above.
                    if (!repeatingFormInstance.HasError)
                    {
                        // Find entity in form field
                        DataEntity entityInstance =
                            GetEntityForRepeatingSection(dataEntityContainer, repeatingFormInstance, caseModel, lifeIndex,
                                rulebase, classifierForEntityUuid, formDefinition, shouldSwitchIndexes);

                        if (entityInstance != null)
                        {
                            this.ProcessFormElements(formDefinition, rulebase, repeatingFormInstance.ChildElements,
                                caseModel, lifeIndex, oldFormElements, entityInstance);
                        }
                    }
            }
        }

        /// <summary>
        /// Finds or creates the entity behind one repeating form instance and lines up the two
        /// indexes. An entity already at the form's index is returned as is. Otherwise the first
        /// DDL instance is tried. With no entity and no answers, null is returned. Otherwise a new
        /// entity is created, and drilldown forms are relinked before both indexes are set to the
        /// same value.
        /// </summary>
        private DataEntity GetEntityForRepeatingSection(DataEntityContainer dataEntityContainer,
            FormElementSection formElement, CaseModel caseModel, int lifeIndex, SyncResult rulebase,
            string classifierUuid, FormDefinitionModel formDefinition, bool shouldSwitchIndexes)
        {
            var isInstanceDDL = false;
            DataEntity entityInstance =
                dataEntityContainer.RepeatingInstances.SingleOrDefault(s => s.RepeatableIndex == formElement.RepeatingIndex);

            if (entityInstance == null)
            {
                var entities = ddlProcessor.TryToGetDDLInstancesByFormElement(formElement, dataEntityContainer, rulebase.GetRootDataModel(), formDefinition);
                entityInstance = entities?.FirstOrDefault();
                isInstanceDDL = true;
            }

            // An unanswered instance with no entity gets no entity, so no empty entities are
            // created.
            if (entityInstance == null && !formElement.HasAnswers())
            {
                return null;
            }

            var sourceRepeatingIndex = entityInstance?.RepeatableIndex;
            var targetRepeatingIndex = formElement?.RepeatingIndex;

            if (entityInstance == null)
            {
                entityInstance = dataEntityContainer.CreateNewEntityForContainer(caseModel, lifeIndex, rulebase,
                    ruleEvaluator.AddChangedEntityToQueue,
                    formElement);

                // Not for DDL they could have own numbering standards

                if (!shouldSwitchIndexes)
                {
                    // Without switching, the new entity takes the form's index, so the relink
                    // below goes from an index to itself.
                    entityInstance.RepeatableIndex = formElement.RepeatingIndex;
                }

                sourceRepeatingIndex = entityInstance.RepeatableIndex;
                // With switching, the form takes the new entity's index: a new entity at 3 for
                // form index 1 relinks from 1 to 3, and both end at 3.
                targetRepeatingIndex = formElement.RepeatingIndex;
            }
            else
            {
                // Entity is fresh out of repeating container
                if (isInstanceDDL && formElement.RepeatingIndex != entityInstance.RepeatableIndex)
                {
                    // A DDL entity at 2 for form index 5 relinks from 2 to 5, and both end at 5.
                    sourceRepeatingIndex = formElement.RepeatingIndex;
                    targetRepeatingIndex = entityInstance.RepeatableIndex;
                }
                else
                {
                    // A matching index needs no relink; the form just takes the entity's index.
                    formElement.RepeatingIndex = entityInstance.RepeatableIndex;
                    return entityInstance;
                }
            }

            DrillDownRelinker.TryToSwitchIndexesForDDF(caseModel, lifeIndex, targetRepeatingIndex, sourceRepeatingIndex, classifierUuid, null);

            formElement.RepeatingIndex = entityInstance.RepeatableIndex = sourceRepeatingIndex;
            return entityInstance;
        }

        /*
         
            If we had 5 e.g. children in ER and then a source change causes us
            to do processForm with only 4 in ER then remove the 5th one that should no longer be there.
        */
        private void ProcessRepeatingContainerRemove(FormElementRepeatingContainer oldContainer,  FormElementRepeatingContainer updatedContainer, DataEntityContainer dataEntityContainer)
        {
            if (oldContainer == null)
            {
                return;
            }

            var formRemovedElements = oldContainer.RepeatingInstances.Where(r => !updatedContainer.RepeatingInstances.Any(n => n.RepeatingIndex == r.RepeatingIndex));

            var removedInstances = dataEntityContainer.RepeatingInstances.Where(childDataEntity =>
                formRemovedElements.Any(section => section.RepeatingIndex == childDataEntity.RepeatableIndex) ||
                (updatedContainer.RepeatingInstances.Any(updatedInstance => updatedInstance.RepeatingIndex == childDataEntity.RepeatableIndex && updatedInstance.HasError))
                || !childDataEntity.Attributes.Any()).ToList();

            ((List<DataEntity>)dataEntityContainer.RepeatingInstances).RemoveAll(e => removedInstances.Any(r => r.RepeatableIndex == e.RepeatableIndex));
        }

        /*
            this should be only used when processing Question, it should only be used with Question Definition Uuid and question Uuid
        */
        private void ProcessQuestionForEntity(IAnswerModel answer, DataEntity entityForAttribute, AttributeDefinitionModel attributeDefinition, QuestionDefinitionModel questionDefinition, SyncResult rulebase, int lifeIndex, bool shouldChangeValue = true)
        {
            // The attribute is matched case-sensitively; SingleOrDefault throws if the entity has
            // it twice.
            DataAttribute attributeFromEntity = entityForAttribute.Attributes.SingleOrDefault(a => a.DefinitionUuid.Equals(attributeDefinition.Uuid));
            FormElementQuestion questionElement = answer as FormElementQuestion;
            bool isAnswerInvisible = questionElement != null && !questionElement.IsVisible;
            // A Boolean answer of "EMPTY", in any case, counts as no answer, just like an empty
            // string.
            bool hasAnswer = !(string.IsNullOrEmpty(answer.Answer) || (attributeDefinition.AttributeType == AttributeType.Boolean && answer.Answer.EqualsInsensitive("EMPTY")));
            // Clear when the answer has an error, the question is hidden, or a required question
            // is unanswered.
            bool shouldClearValue = answer.HasError || isAnswerInvisible || (!hasAnswer && !questionDefinition.Optional);
            // && binds tighter than ||. A hidden question leaves alone an attribute that another
            // question also sourced. An attribute that does not exist is never created just to be
            // cleared.
            if (isAnswerInvisible && attributeFromEntity != null && attributeFromEntity.Sources.Any(s => !s.QuestionUuid.EqualsInsensitive(answer.Uuid))
                || (attributeFromEntity == null && shouldClearValue))
            {
                return;
            }

            // Reached with a missing attribute only when there is an answer, or when an optional
            // question is unanswered.
            if (attributeFromEntity == null)
            {
                attributeFromEntity = new DataAttribute
                {
                    DefinitionUuid = attributeDefinition.Uuid,
                    Name = attributeDefinition.Name,
                    DataType = attributeDefinition.GetHostAttributeType(),
                    Sources = new List<DataAttributeSource>()
                };
                entityForAttribute.Attributes.Add(attributeFromEntity);
            }

            // The third argument is true only for an optional question without an answer.
            attributeFromEntity.AddSource(AttributeSourceType.Discolsed, answer.Uuid, !hasAnswer && questionDefinition.Optional);
           
            // Captured after the source is added but before the value changes, for the change
            // check below.
            object previousValue = attributeFromEntity.Value;
            // When false, the value and phrase are left as they were, but the source above is
            // still added.
            if (shouldChangeValue)
            {
                answer.NormalizeNumericInputLeadingZeros(attributeDefinition);
                answer.NormalizeUnrecognizedDictionary(attributeDefinition, rulebase);
                // The value becomes null when clearing or unanswered; otherwise it is the answer
                // normalized for the attribute's data type.
                attributeFromEntity.Value = shouldClearValue || !hasAnswer ? null : answer.Answer.GetNormalizedDisclosureAnswer(attributeFromEntity.DataType, answer);

                // A phrase is stored only for dictionary or date questions that now hold a value.
                if ((questionDefinition.IsDictionary() || questionDefinition.IsDate()) && attributeFromEntity.Value != null)
                {
                    attributeFromEntity.ProcessPhraseForAttribute(rulebase, answer.Uuid, answer.Answer);
                }
            }

            // Removing attribute '
            if (attributeFromEntity.Value == null && shouldClearValue)
            {
                entityForAttribute.Attributes.Remove(attributeFromEntity);
            }

            // On a change, the attribute is queued for disclosure with its old value and for
            // calculation, and every source except this question is dropped. This also happens
            // when the attribute was just removed.
            if (HasValueChanged(previousValue, attributeFromEntity))
            {
                ddlProcessor.AddChangedAttributeToDDLQueue(attributeDefinition, previousValue, answer.Uuid);
                ruleEvaluator.AddChangedAttributeToCalculationQueue(lifeIndex, attributeFromEntity.DefinitionUuid, entityForAttribute);
                attributeFromEntity.RemoveSourcesExceptQuestionUuid(answer.Uuid);
            }
        }
       
        #endregion

        /// <summary>
        /// Change test by data type. Strings and references compare case-insensitively, so "abc" to
        /// "ABC" is no change, but null to "" is a change. Numbers compare as decimals, and dates
        /// use Equals. Any other type counts as changed when the references differ, so two
        /// separately boxed true values count as changed.
        /// </summary>
        private bool HasValueChanged(object previousValue, DataAttribute attribute)
        {
            object value = attribute.Value;
            switch (attribute.DataType)
            {
                case AttributeDataType.String:
                case AttributeDataType.Reference:
                    return !string.Equals(previousValue as string, value as string, StringComparison.OrdinalIgnoreCase);
                case AttributeDataType.Integer:
                case AttributeDataType.Decimal:
                    // For numbers the values are compared numerically, whatever their boxed type.
                    return previousValue.GetDecimal() != value.GetDecimal();
                case AttributeDataType.Date:
                case AttributeDataType.PartialDate:
                    return !Equals(value, previousValue);
                default:
                    return previousValue != value || !Equals(value, previousValue);
            }
        }

        /// <summary>
        /// Used only to log a missing form element or a missing data container before returning.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger<DataModelProcessor>();

        /// <summary>
        /// Carries a single split value of a multi-select answer into ProcessQuestionForEntity,
        /// with the original error state and question uuid.
        /// </summary>
        internal class MultiAnswerSplittedModel : IAnswerModel
        {
            public string Answer { get; set; }
            public string ErrorText { get; set; }
            public bool HasError { get; set; }
            public string Uuid { get; set; }
        }
    }
}
