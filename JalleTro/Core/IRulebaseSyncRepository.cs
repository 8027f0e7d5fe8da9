/*
 * Stores rulebase sync entities and adds uuid/id lookups, the current version and a count.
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
