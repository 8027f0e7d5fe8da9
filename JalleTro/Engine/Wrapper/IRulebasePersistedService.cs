using System.Collections.Generic;
using JalleTro.Engine;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Storage contract for rulebase sync results, covering lookup by version and uuid, saving JSON
    /// models, listing languages, and counting or checking stored rulebases.
    /// </summary>
    public interface IRulebasePersistedService
    {
        IRulebaseSyncResult GetLatestRulebaseSync();
        /// <summary>
        /// Needs both a version and a uuid to select a rulebase.
        /// </summary>
        IRulebaseSyncResult GetRulebaseSyncByVersion(string version, string uuid);
        IRulebaseSyncResult SaveRulebaseJson(RulebaseSyncJsonModel jsonEntity);
        IList<string> GetLatestRulebaseLanguages();
        IRulebaseSyncResult GetVersion();
        int GetRulebaseCount();
        bool CheckRulebaseExists(string rulebaseUuid);
    }
}
