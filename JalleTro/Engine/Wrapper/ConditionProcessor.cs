using System.Linq;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    public class ConditionProcessor : IConditionProcessor
    {
        private readonly IConditionEvaluator conditionEvaluator;
        private readonly IConditionFormBuilder conditionBuilder;
        private readonly ITranslationService translationService;
        private readonly IWidgetValidationService validationService;
        private readonly IDuplicateAnswerProcessor duplicateAnswerProcessor;
        private readonly IAnswersContext answerContext;

        public ConditionProcessor(IConditionEvaluator conditionEvaluator, IConditionFormBuilder conditionBuilder, ITranslationService translationService, 
            IWidgetValidationService validationService, IDuplicateAnswerProcessor duplicateAnswerProcessor, IAnswersContext answerContext)
        {
            this.duplicateAnswerProcessor = duplicateAnswerProcessor;
            this.validationService = validationService;
            this.translationService = translationService;
            this.conditionBuilder = conditionBuilder;
            this.conditionEvaluator = conditionEvaluator;
            this.answerContext = answerContext;
        }

        /// <summary>
        /// Returns true when any processed answer reports a visibility change, which means
        /// visibility of dependent elements changed.
        /// </summary>
        public bool EvaluateConditionsForQuestions(IDataModelProcessor dmProcessor, IApplicationFormBuilder formBuilder)
        {
            var rulebase = answerContext.Rulebase;
            var caseModel = answerContext.CaseModel;
            var lifeIndex = answerContext.LifeIndex;
            var navigationUuid = answerContext.NavigationUuid;
            var answers = answerContext.Answers;

            // Must run before the builder evaluates, so that conditions resolve against this
            // rulebase, case and life.
            conditionEvaluator.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);
            // the visibility callback raises allows inheritors to evaluate other conditions on other case model levels
            conditionBuilder.EvaluateConditionFormVisibility(answers, navigationUuid, rulebase, caseModel, lifeIndex, conditionEvaluator, translationService, (processModel, visibility) =>
            {
                // this callback is called for each processed answer and allows to set the validation state based on the now accuired visiblility state
                duplicateAnswerProcessor.ProcessVisibility(visibility, processModel);
                // we need to add the resulting validation ids to our processed answer
                var validationModels = validationService.ProcessAnswerVisibilityCallback(visibility, processModel, rulebase, caseModel, lifeIndex, navigationUuid);

                // Validation results are fed back as answers before the data model callback runs
                // for the same answer.
                duplicateAnswerProcessor.ProcessAnswers(validationModels, dmProcessor);
                // process other answers dependendant on this answer
                dmProcessor.ProcessAnswerVisibilityCallback(visibility, processModel, rulebase, caseModel, lifeIndex, navigationUuid);
            });

            return answers.Any(m => m.VisibilityChanges.Any());
        }
    }
}
