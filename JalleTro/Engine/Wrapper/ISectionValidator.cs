using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Contract with three validation entry points, for a question, for a visibility change and for
    /// a single form element. Each takes the case, life index and rulebase sync result and returns
    /// one DuplicateValidationModel.
    /// </summary>
    public interface ISectionValidator
    {
        DuplicateValidationModel ValidateWithLifeAndRulebase(ProcessQuestionModel model, CaseModel caseModel, int lifeIndex, Interface.IRulebaseSyncResult syncResult, string navigationUuid);
        DuplicateValidationModel ValidateVisibility(ProcessQuestionModel questionModel, ProcessQuestionModelVisibility visibilityModel, CaseModel caseModel, int lifeIndex, Interface.IRulebaseSyncResult syncResult, string navigationUuid);
        /// <summary>
        /// Receives the form element, its locator, the root entity and the form definition, so it
        /// can validate an element outside the question path.
        /// </summary>
        DuplicateValidationModel ValidateFormElement(ProcessQuestionModel processQuestion, string questionLocator, FormElementQuestion formElement, DataEntity rootEntity, FormDefinitionModel formDefinition, CaseModel caseModel, int lifeIndex, Interface.IRulebaseSyncResult syncResult);
    }
}
