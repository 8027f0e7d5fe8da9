/*
 * Stores rulebase sync records, adding uuid-to-id lookup, the synced version, a nullable internal
 * uuid by id, and a count.
 */
using Common.Core.Repositories;
using JalleTro.Engine.Interface;
using System;

namespace JalleTro.Core
{
    public interface IRulebaseSyncRepository : IRepository<RulebaseSyncEntity, IDataAccess>
    {
        int GetIdByUuid(string uuid);

        IRulebaseSyncResult GetVersion();

        Guid? GetInternalUuidById(int id);

        int GetRulebaseCount();
    }
}
