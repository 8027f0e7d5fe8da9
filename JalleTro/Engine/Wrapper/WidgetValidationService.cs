/*
 * Caches validators per question UUID and runs them against the answers held by the injected
 * answers context. RegisterValidatorsForQuestion fills the caches with the factory-built widget
 * validators for each question. It also adds one DuplicateDisclosureValidator per repeating entity
 * that checks duplicates, with a map from that entity to its questions. ValidateQuestions runs the
 * widget validators, while ValidateSections and the visibility and DDF callbacks find a question's
 * section validator through the entity-to-question map. InvalidateValidators empties every cache
 * and clears the initialized flag, so registration must run again before validation finds
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using Common.Core.Resources;
using JalleTro.Engine;
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;

namespace JalleTro.Engine.Wrapper
{
    public class WidgetValidationService : IWidgetValidationService
    {
        private static readonly ILogger Logger = LogManager.GetLogger<WidgetValidationService>();

        private readonly IUserMessagesResolver messageResolver;
        /// <summary>
        /// Set by the first registration and cleared only by InvalidateValidators.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Maps a question UUID to its widget validators; only questions whose factory call
        /// returned at least one validator get an entry.
        /// </summary>
        private Dictionary<string, IList<IWidgetValidator>> widgetValidatorDictionary;
        /// <summary>
        /// Maps an entity definition UUID to the duplicate validator for that repeating section.
        /// </summary>
        private Dictionary<string, ISectionValidator> sectionValidatorDictionary;
        /// <summary>
        /// Maps an entity definition UUID to the question UUIDs registered under it;
        /// GetValidatorForQuestionUuid searches it in reverse to find a question's section.
        /// </summary>
        private Dictionary<string, IList<string>> entityToQuestionDictionary;
        /// <summary>
        /// Maps a question UUID to its attribute definition UUID, filled for every registered
        /// question even when no validator is built.
        /// </summary>
        private IDictionary<string, string> questionAttributeMap;
        private readonly IAnswersContext answersContext;

        public WidgetValidationService(IUserMessagesResolver messageResolver, IAnswersContext answersContext)
        {
            this.messageResolver = messageResolver;
            this.answersContext = answersContext;

            this.isInitialized = false;

            this.widgetValidatorDictionary = new Dictionary<string, IList<IWidgetValidator>>();
            this.sectionValidatorDictionary = new Dictionary<string, ISectionValidator>();
            this.entityToQuestionDictionary = new Dictionary<string, IList<string>>();
            this.questionAttributeMap = new Dictionary<string, string>();
        }

        public void InvalidateValidators()
        {
            this.isInitialized = false;

            this.widgetValidatorDictionary.Clear();
            this.sectionValidatorDictionary.Clear();
            this.entityToQuestionDictionary.Clear();
            this.questionAttributeMap.Clear();
        }

        public bool IsInitialized()
        {
            return this.isInitialized;
        }

        public string GetAttributeDefinitionForQuestionUuid(string questionUuid)
        {
            return this.questionAttributeMap.TryGetValue(questionUuid, out var attributeUuid) ? attributeUuid : null;
        }

        public bool RegisterValidatorsForQuestion(QuestionDefinitionModel questionDefinition, SyncResult rulebase, IDataModelLocator dataLocator, bool isInsideRepeater)
        {
            // Any registration call marks the service initialized, even when it builds no
            // validator.
            this.isInitialized = true;

            if (!this.questionAttributeMap.ContainsKey(questionDefinition.Uuid))
            {
                this.questionAttributeMap.Add(questionDefinition.Uuid, questionDefinition.AttributeDefinitionUuid);
            }

            // A question that already has widget validators returns true at once, skipping the
            // section checks below.
            if (this.widgetValidatorDictionary.ContainsKey(questionDefinition.Uuid))
            {
                return true;
            }

            bool createdSectionOrWidgetValidator = false;

            // Add default widget validators if any
            IList<IWidgetValidator> widgetValidators = WidgetValidatorFactory.BuildValidators(questionDefinition, rulebase, dataLocator);
            // A null or empty factory result adds no entry, so ValidateQuestions skips that
            // question.
            if (widgetValidators != null && widgetValidators.Any())
            {
                this.widgetValidatorDictionary.Add(questionDefinition.Uuid, widgetValidators);
                createdSectionOrWidgetValidator = true;
            }

            // Check if the question belongs to a section with a validator
            EntityDefinitionModel entityDefinition = rulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(questionDefinition.AttributeDefinitionUuid);

            // If it's a classifier, use the parent
            if (entityDefinition != null && entityDefinition.Dictionary && !entityDefinition.Repeating && !string.IsNullOrEmpty(entityDefinition.ParentClassifierTypeUuid))
            {
                // A non-repeating dictionary entity with a parent classifier type is replaced by
                // its ParentUuid entity, so classifier questions attach to the parent's section
                // validator.
                entityDefinition = rulebase.GetEntityDefinitionByUuid(entityDefinition.ParentUuid);
            }

            // Only repeating entities flagged CheckDuplicates get a section validator.
            if (entityDefinition != null && entityDefinition.CheckDuplicates && entityDefinition.Repeating)
            {
                // If there is no validator for that section, create it
                if (!this.sectionValidatorDictionary.ContainsKey(entityDefinition.Uuid))
                {
                    // One validator per entity UUID is shared by every question of that section.
                    DuplicateDisclosureValidator duplicateValidator = new DuplicateDisclosureValidator(entityDefinition.Repeating ? entityDefinition : rulebase.GetEntityDefinitionByUuid(entityDefinition.Uuid));
                    this.sectionValidatorDictionary.Add(entityDefinition.Uuid, duplicateValidator);
                }

                // Map the question to its section validator
                if (!this.entityToQuestionDictionary.ContainsKey(entityDefinition.Uuid))
                {
                    // The question list holds no duplicates, so registering a question again keeps
                    // a single entry.
                    this.entityToQuestionDictionary.Add(entityDefinition.Uuid, new List<string>() { questionDefinition.Uuid });
                }
                else if (!this.entityToQuestionDictionary[entityDefinition.Uuid].Contains(questionDefinition.Uuid))
                {
                    this.entityToQuestionDictionary[entityDefinition.Uuid].Add(questionDefinition.Uuid);
                }

                createdSectionOrWidgetValidator = true;

            }

            // True when widget validators or a section validator apply to this question.
            return createdSectionOrWidgetValidator;
        }

        public IList<DuplicateValidationModel> ValidateSections()
        {
            // The cast requires the context's rulebase to be a SyncResult; anything else throws
            // InvalidCastException.
            var rulebase = (SyncResult)this.answersContext.Rulebase;
            string navigationUuid = this.answersContext.NavigationUuid;
            var caseModel = this.answersContext.CaseModel;
            int lifeIndex = this.answersContext.LifeIndex;

            var errors = new List<DuplicateValidationModel>();

            foreach (var answer in this.answersContext.Answers)
            {
                var form = rulebase.GetFormDefinitionByUuid(navigationUuid);
                // For a section-remove answer, the UUID names a section, so a question of that
                // repeating section is picked to find the section validator. A null question finds
                // no validator, and the answer is skipped.
                string questionUuid = !answer.IsForSectionRemove() ? answer.Uuid : ((SectionDefinitionModel)form.MainSection.GetDefinitionByUuid(answer.Uuid)).GetRandomQuestionForRepeatingSection()?.Uuid;

                var sectionValidator = this.GetValidatorForQuestionUuid(questionUuid);
                if (sectionValidator != null)
                {
                    // Each answer yields at most one duplicate error; null means no duplicate.
                    var duplicate = sectionValidator.ValidateWithLifeAndRulebase(answer, caseModel, lifeIndex, this.answersContext.Rulebase, navigationUuid);

                    if (duplicate != null)
                    {
                        errors.Add(duplicate);
                    }
                }
            }

            return errors;
        }

        public IList<DuplicateValidationModel> ProcessAnswerVisibilityCallback(ProcessQuestionModelVisibility answerVisibility, ProcessQuestionModel answer, IRulebaseSyncResult rulebaseSyncResult, CaseModel caseModel, int lifeIndex, string navigationUuid)
        {
            var rulebase = rulebaseSyncResult as SyncResult;
            // The callback limits the visibility list to questions that have a section validator.
            var visibilityList = answerVisibility.GetListOfQuestionsFromSingleVisibility((questionUuid) =>
            {
                return this.GetValidatorForQuestionUuid(questionUuid) != null;
            }, caseModel, lifeIndex, rulebase, navigationUuid, answer.GetNavigationIndex());

            var errors = new List<DuplicateValidationModel>();

            foreach (var element in visibilityList)
            {
                // The last UUID in the element's locator is the question UUID used for the
                // validator lookup.
                string locator = LocatorUtils.GetLastUuid(element.Locator);

                var validator = this.GetValidatorForQuestionUuid(locator);
                // A missing validator and a null result both add nothing.
                var validationResult = validator?.ValidateVisibility(answer, element, caseModel, lifeIndex, rulebaseSyncResult, navigationUuid);

                if (validationResult != null)
                {
                    errors.Add(validationResult);
                }
            }

            return errors;
        }

        public DuplicateValidationModel ProcessAnswerDdfCallback(
                FormElementQuestion formElementQuestion,
                FormDefinitionModel formDefinition,
                string questionLocator,
                ProcessQuestionModel answer,
                DataEntity rootEntity,
                IRulebaseSyncResult rulebaseSyncResult,
                CaseModel caseModel,
                int lifeIndex)
        {
            // Only questions mapped to a section validator are checked; others return null without
            // validation.
            var validator = this.GetValidatorForQuestionUuid(formElementQuestion.Uuid);
            if (validator != null)
            {
                var error = validator.ValidateFormElement(answer, questionLocator, formElementQuestion, rootEntity, formDefinition, caseModel, lifeIndex, rulebaseSyncResult);

                return error;
            }

            return null;
        }

        private ISectionValidator GetValidatorForQuestionUuid(string questionUuid)
        {
            ISectionValidator sectionValidator;
            // Reverse lookup over every entity's question list. With Distinct then
            // SingleOrDefault, a question listed under two different entities throws
            // InvalidOperationException, while a question listed under none gives null.
            string sectionUuid = this.entityToQuestionDictionary.Where(a => a.Value.Contains(questionUuid)).Select(b => b.Key).Distinct().SingleOrDefault();
            if (!string.IsNullOrEmpty(sectionUuid) && this.sectionValidatorDictionary.TryGetValue(sectionUuid, out sectionValidator))
            {
                return sectionValidator;
            }

            return null;
        }

        public void ValidateQuestions()
        {
            // Validate each answer
            foreach (var answer in this.answersContext.Answers)
            {
                // Error state is reset on every answer, including those with no registered
                // validators, so errors from an earlier run do not carry over.
                answer.HasError = false;
                answer.ErrorText = "";

                IList<IWidgetValidator> validatorsForUuid;
                if (this.widgetValidatorDictionary.TryGetValue(answer.Uuid, out validatorsForUuid))
                {
                    if (string.IsNullOrEmpty(answer.Answer))
                    {
                        // Empty answers go in the process server.
                        continue;
                    }

                    // Validators run in list order and stop at the first one that sets HasError,
                    // so only validators up to the first failure run.
                    foreach (var validator in validatorsForUuid)
                    {
                        validator.Validate(answer, this.messageResolver);

                        if (answer.HasError)
                        {
                            break;
                        }
                    }

                    Logger.Debug(string.Format("Validating question: {0}; has error: {1}", answer.Locator, answer.HasError));
                }
            }
        }
    }
}
