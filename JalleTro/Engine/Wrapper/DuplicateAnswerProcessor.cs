/*
 * Reconciles duplicate-validation state for the current answer, taken as the first answer in the
 * shared answers context. For each duplicate state, ProcessAnswers moves each invalid attribute
 * into the valid tracking list one at a time. It keeps the attribute there only if that does not
 * make its entity a duplicate of another valid entity. A kept attribute has its duplicate error
 * cleared, the data-model processor callback runs, and drilldowns are relinked. After every state
 * is handled, drilldowns tied to answers that are still invalid are processed. ProcessVisibility
 * clears duplicate errors on questions that a visibility change hides.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Core;

namespace JalleTro.Engine.Wrapper
{
    public class DuplicateAnswerProcessor : IDuplicateAnswerProcessor
    {
        private readonly IDrillDownAnswerProcessor drilldownAnswerProcessor;
        private readonly IConditionEvaluator conditionEvaluator;
        private readonly IApplicationFormBuilder formBuilder;
        private readonly IEngineSerializationService serializer;
        private readonly IAnswersContext answersContext;

        public DuplicateAnswerProcessor(IDrillDownAnswerProcessor drilldownAnswerProcessor, IConditionEvaluator conditionEvaluator, IApplicationFormBuilder formBuilder, IEngineSerializationService serializer, IAnswersContext answersContext)
        {
            this.serializer = serializer;
            this.formBuilder = formBuilder;
            this.conditionEvaluator = conditionEvaluator;
            this.drilldownAnswerProcessor = drilldownAnswerProcessor;
            this.answersContext = answersContext;
        }

        public void ProcessAnswers(IList<DuplicateValidationModel> duplicateStates, IDataModelProcessor dataModelProcessor)
        {
            // Only the first answer in the context receives the cleared errors and drilldown
            // changes.
            var answer = answersContext.Answers.FirstOrDefault();

            // With no states, the method returns before any drilldown handling for invalidated
            // answers.
            if (!duplicateStates.Any())
            {
                return;
            }

            foreach (var duplicateState in duplicateStates)
            {
                foreach (var invalidEntityState in duplicateState.InvalidEntityTrackingList)
                {
                    ValidateDuplicateState(invalidEntityState, duplicateState, answer, dataModelProcessor);
                }
            }

            // This runs after the loops, so it reads the final valid and invalid tracking lists.
            DrillDownRelinker.DuplicateInvalidatedAnswerHandleDDF(answersContext, duplicateStates);
        }

        public void ProcessVisibility(ProcessQuestionModelVisibility visibilityModel, ProcessQuestionModel questionModel)
        {
            // Only hiding needs work, because questions that become visible keep their state.
            if (visibilityModel.Visibility) return;
            // The predicate accepts every question under this visibility.
            var questions = visibilityModel.GetListOfQuestionsFromSingleVisibility(
                   questionUuid => true,
                   answersContext.CaseModel, answersContext.LifeIndex,
                   answersContext.Rulebase as SyncResult, visibilityModel.GetNavigationUuid(), questionModel.GetNavigationIndex()
               );
            foreach (var visibilityQuestion in questions)
            {
                var questionInUi = answersContext.CaseModel.GetFormModelElementForNavigationLocator(answersContext.LifeIndex, visibilityQuestion.NavigationLocator).GetElementForLocator(visibilityQuestion.Locator) as FormElementQuestion;
                if (questionInUi.HasDuplicateError())
                {
                    // Clears the answer and error on the UI element, then reports an empty answer
                    // and a cleared duplicate error for the locator.
                    questionInUi.Answer = questionInUi.ErrorText = "";
                    questionInUi.HasError = false;
                    questionModel.AnswerChanges.Add(new ProcessAnswerUpdate(visibilityQuestion.Locator, ""));
                    questionModel.AddDuplicateValidationError(visibilityQuestion.Locator, "", true);
                }
            }
        }

        private void ValidateDuplicateState(EntityDuplicateHolderModel invalidEntityState, DuplicateValidationModel duplicateState, ProcessQuestionModel answer, IDataModelProcessor dataModelProcessor)
        {
            // Processes partial Discover and validation, valid questions has already been validated and can be ignored
            var validEntityHolder = duplicateState.ValidEntityTrackingList.SingleOrDefault(e => e.RepeatableIndex == invalidEntityState.RepeatableIndex);
            if (validEntityHolder == null)
            {
                // A new valid holder copies the invalid entity's index and form locator.
                validEntityHolder = new EntityDuplicateHolderModel(invalidEntityState.RepeatableIndex, invalidEntityState.EntityLocatorInForm);
                duplicateState.ValidEntityTrackingList.Add(validEntityHolder);
            }
            
            // The loop runs backwards because accepted attributes are removed from this list
            // inside it. Example: with three items, removing item 2 leaves items 0 and 1 in place.
            for (var i = invalidEntityState.AttributeList.Count - 1; i >= 0; i--)
            {
                var invalidEntityAttributeState = invalidEntityState.AttributeList[i];
                // Attributes already in the valid holder are skipped and also stay in the invalid
                // list.
                if (validEntityHolder.AttributeList.Any(a => a.Uuid.EqualsInsensitive(invalidEntityAttributeState.Uuid))) continue;
                // The attribute is added on trial, and the duplicate check below decides whether
                // it stays.
                validEntityHolder.AttributeList.Add(invalidEntityAttributeState);

                // check for duplicates in the set of valid answers to see if this answer should be treated as invalid
                var duplicatesInValidAnswers = DuplicateDisclosureValidator
                    .GetDuplicatesForListAndDefinition(duplicateState.ValidEntityTrackingList, duplicateState.EntityDefinition)
                    .Any(d => d.RepeatableIndex == validEntityHolder.RepeatableIndex);
                
                // The attribute is withdrawn if the trial add makes this entity match another
                // valid entity, so it remains invalid.
                if (duplicatesInValidAnswers)
                {
                    // here we know that we have a valid answer handled with a duplicate validation error - 
                    // we need to remove the answer from the valid answer list and process it as an invalid answer
                    validEntityHolder.AttributeList.Remove(invalidEntityAttributeState);
                }
                else
                {
                    // An accepted attribute has its error cleared and then leaves the invalid
                    // list.
                    HandleValidatedDisclosure(invalidEntityAttributeState, answer, dataModelProcessor); 
                    invalidEntityState.AttributeList.Remove(invalidEntityAttributeState);
                }
            }
        }

        /// <summary>
        /// Adds a cleared duplicate error (empty text, true) for the question's locator. The
        /// returned section model is passed to the processor callback and then to drilldown
        /// relinking, so it must be created first.
        /// </summary>
        private void HandleValidatedDisclosure(AttributeDuplicateHolderModel validatedQuestion, ProcessQuestionModel answer, IDataModelProcessor dataModelProcessor)
        {
            var processSectionModel = answer.AddDuplicateValidationError(validatedQuestion.LocatorInForm, "", true);
            dataModelProcessor.ProcessAnswerValidationCallback(processSectionModel, answer);
            DrillDownRelinker.DuplicateValidatedAnswerHandleDDF(answersContext, drilldownAnswerProcessor, processSectionModel, validatedQuestion, answer);
        }
    }
}
