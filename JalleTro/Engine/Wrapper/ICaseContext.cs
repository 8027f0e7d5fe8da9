/*
 * Contract exposing the current rulebase and case model as read-only properties, with methods to
 * look up or cache either one.
 */
namespace JalleTro.Engine.Wrapper
{
    public interface ICaseContext
    {
        Interface.IRulebaseSyncResult CurrentRulebase { get; }
        CaseModel CurrentCaseModel { get; }        
        CaseModel GetCase(string caseUuid);
        Interface.IRulebaseSyncResult GetRulebase(string version, string uuid);
        void SetCachedCase(CaseModel caseModel);
        void SetCachedRulebase(Interface.IRulebaseSyncResult rulebase);
    }
}
