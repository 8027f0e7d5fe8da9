/*
 * Keeps one case and one rulebase in memory so that repeated lookups in the same context skip the
 * persistence services. A lookup for a different case or rulebase loads it and replaces the cached
 * one.
 */
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;

namespace JalleTro.Engine.Wrapper
{
    public class CaseContext : ICaseContext
    {
        private readonly ICasePersistedService caseService;
        private readonly IRulebasePersistedService rulebaseService;

        public IRulebaseSyncResult CurrentRulebase { get; private set; }

        public CaseModel CurrentCaseModel { get; private set; }


        public CaseContext(ICasePersistedService caseService, IRulebasePersistedService rulebaseService)
        {
            this.caseService = caseService;
            this.rulebaseService = rulebaseService;
        }

        /// <summary>
        /// Returns the cached case when its Uuid matches; otherwise it loads the case, throwing
        /// CaseNotFoundException when the service returns null, and caches the result.
        /// </summary>
        public CaseModel GetCase(string caseUuid)
        {
            if (CurrentCaseModel != null && string.Equals(CurrentCaseModel.Uuid, caseUuid))
            {
                return CurrentCaseModel;
            }

            var caseModel = caseService.GetCaseByUuid(caseUuid);

            if (caseModel == null)
            {
                throw new CaseNotFoundException(caseUuid);
            }

            return CurrentCaseModel = caseModel;
        }

        public IRulebaseSyncResult GetRulebase(string version, string uuid)
        {
            // A cache hit needs both the version and the uuid to match the cached rulebase.
            if((CurrentRulebase?.RulebaseVersion.Equals(version) ?? false) && string.Equals(CurrentRulebase.RulebaseUuid, uuid))
            {
                return CurrentRulebase;
            }

            // A null or empty version ignores the uuid and fetches the latest sync.
            var rulebase = string.IsNullOrEmpty(version) ?
                rulebaseService.GetLatestRulebaseSync() :
                rulebaseService.GetRulebaseSyncByVersion(version, uuid);

            // A missing rulebase throws instead of returning null.
            if (rulebase == null)
            {
                throw new MagnumSyncNeededException();
            }

            return CurrentRulebase = rulebase;
        }

        /// <summary>
        /// Replaces the cache directly, with no lookup or null check.
        /// </summary>
        public void SetCachedCase(CaseModel caseModel)
        {
            CurrentCaseModel = caseModel;
        }

        public void SetCachedRulebase(IRulebaseSyncResult rulebase)
        {
            CurrentRulebase = rulebase;
        }
    }
}
