/*
 * Contract for registering validators per question, running question and section validation,
 * reacting to visibility and drilldown changes, and invalidating what was registered.
 */
using JalleTro.Engine;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public interface IWidgetValidationService
    {
        /// <summary>
        /// Returns a bool; isInsideRepeater is passed by the caller.
        /// </summary>
        bool RegisterValidatorsForQuestion(QuestionDefinitionModel questionDefinition, SyncResult rulebase, Interface.IDataModelLocator dataLocator,
            bool isInsideRepeater);
        void ValidateQuestions();
        IList<DuplicateValidationModel> ValidateSections();
        /// <summary>
        /// Returns a list of results, while the drilldown callback below returns a single one.
        /// </summary>
        IList<DuplicateValidationModel> ProcessAnswerVisibilityCallback(ProcessQuestionModelVisibility answerVisibility, ProcessQuestionModel answer, 
            Interface.IRulebaseSyncResult rulebaseSyncResult, CaseModel caseModel, int lifeIndex, string navigationUuid);
        DuplicateValidationModel ProcessAnswerDdfCallback(FormElementQuestion formElementQuestion, FormDefinitionModel formDefinition, string questionLocator,
            ProcessQuestionModel answer, DataEntity rootEntity, Interface.IRulebaseSyncResult rulebaseSyncResult, CaseModel caseModel, int lifeIndex);
        /// <summary>
        /// Invalidating clears what GetAttributeDefinitionForQuestionUuid can return, as its own
        /// comment states.
        /// </summary>
        void InvalidateValidators();
        bool IsInitialized();
        /// <summary>
        /// The attribute of a question registered since the last invalidation; null for any other
        /// question.
        /// </summary>
        string GetAttributeDefinitionForQuestionUuid(string questionUuid);
    }
}
