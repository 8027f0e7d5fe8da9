/*
 * Contract for answer validation at three points: a question with its life and rulebase, a
 * question together with a visibility change, and a form element within its root entity and form
 * definition. Each returns a DuplicateValidationModel.
 */
namespace JalleTro.Engine.Wrapper
{
    public interface IDuplicateValidator
    {
        DuplicateValidationModel ValidateWithLifeAndRulebase(ProcessQuestionModel model, CaseModel caseModel,
            int lifeIndex, JalleTro.Engine.Interface.IRulebaseSyncResult syncResult, string navigationUuid);

        DuplicateValidationModel ValidateVisibility(ProcessQuestionModel questionModel,
            ProcessQuestionModelVisibility visibilityModel, CaseModel caseModel, int lifeIndex, JalleTro.Engine.Interface.IRulebaseSyncResult syncResult, string navigationUuid);

        DuplicateValidationModel ValidateFormElement(ProcessQuestionModel processQuestion, string questionLocator,
            FormElementQuestion formElement, DataEntity rootEntity, FormDefinitionModel formDefinition, CaseModel caseModel,
            int lifeIndex, JalleTro.Engine.Interface.IRulebaseSyncResult syncResult);
    }
}
