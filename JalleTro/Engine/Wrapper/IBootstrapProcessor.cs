/*
 * Contract for building case models, either empty or from a bootstrap given as a string or as a
 * BulkSubmitObject, and for validating them against a rulebase sync result.
 */
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public interface IBootstrapProcessor
    {
        /// <summary>
        /// Takes a case status and no bootstrap, unlike the two bootstrap overloads below.
        /// </summary>
        CaseModel CreateEmptyCaseModel(string caseId, string caseStatus, string languageCode, Interface.IRulebaseSyncResult rulebaseSyncResult);
        CaseModel CreateCaseModelFromBootstrap(string bootstrap, string caseId, string languageCode, Interface.IRulebaseSyncResult rulebaseModel);
        CaseModel CreateCaseModelFromBootstrap(BulkSubmitObject bootstrapModel, string caseId, string languageCode, Interface.IRulebaseSyncResult rulebaseModel);       
        void ValidateBootstrapModels(CaseModel caseModel, Interface.IRulebaseSyncResult syncResult);
    }
}
