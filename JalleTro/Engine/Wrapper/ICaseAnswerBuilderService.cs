/*
 * Contract for building answer and status models from a case, single- or multilingual, and for the
 * display value of one attribute against a rulebase.
 */
namespace JalleTro.Engine.Wrapper
{
    public interface ICaseAnswerBuilderService
    {
        CaseAnswerModel GetAnswersForCaseModel(CaseModel caseModel, JalleTro.Engine.Interface.IRulebaseSyncResult syncResult);
        CaseAnswerModel GetStatusForCaseModel(CaseModel caseModel);
        CaseAnswerMultilangModel GetAnswersMultilangForCaseModel(CaseModel caseModel, JalleTro.Engine.Interface.IRulebaseSyncResult syncResult);
        string GetDisplayValueForAttribute(DataAttribute attribute, CaseModel caseModel, JalleTro.Engine.SyncResult rulebase);
    }
}
