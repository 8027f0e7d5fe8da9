/*
 * Contract producing a CaseAnswerModel for a case: answers need a rulebase sync result, and status
 * needs only the case.
 */
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public interface ICaseAnswerBuilder
    {
        CaseAnswerModel GetAnswersForCaseModel(CaseModel caseModel, Interface.IRulebaseSyncResult syncResult);
        CaseAnswerModel GetStatusForCaseModel(CaseModel caseModel);
    }
}
