/*
 * Repository for rulebase rows that adds raw SQL lookups to the generic Repository base: by
 * external RulebaseUuid, by row id, and for the newest version. The table name comes from the
 * entity class name.
 */
using System;
using System.Linq;
using Common.Core.Repositories;
using JalleTro.Engine.Interface;

namespace JalleTro.Core
{
    public class RulebaseSyncRepository : Repository<RulebaseSyncEntity, IDataAccess>, IRulebaseSyncRepository
    {
        private readonly string table = typeof(RulebaseSyncEntity).Name;

        public RulebaseSyncRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public int GetIdByUuid(string uuid)
        {
            // Matches on the external RulebaseUuid, not the internal uuid column. A result of zero
            // or less becomes -1.
            const string query = "SELECT id FROM {0} WHERE RulebaseUuid=?";

            var id =  UnitOfWork.PerformScalarQuery(string.Format(query, table), uuid);

            if (id <= 0)
                return -1;

            return id;
        }

        public Guid? GetInternalUuidById(int id)
        {
            const string query = "SELECT uuid FROM {0} WHERE id=?";

            // Returns the internal Guid that names the rulebase's form stream, or null when no row
            // has this id.
            return UnitOfWork.PerformQuery<RulebaseSyncEntity>(string.Format(query, table), id).SingleOrDefault()?.Uuid;
        }

        public IRulebaseSyncResult GetVersion()
        {
            // Only the newest row's name, version and RulebaseUuid are read into a VersionResult;
            // the result is null when the table is empty.
            const string query = "SELECT RulebaseName, RulebaseVersion, RulebaseUuid FROM {0} ORDER BY CreateDate DESC LIMIT 1";

            return UnitOfWork.Query<VersionResult>(string.Format(query, table)).FirstOrDefault();
        }

        public int GetRulebaseCount()
        {
            const string query = "SELECT COUNT(*) FROM {0}";

            return UnitOfWork.PerformScalarQuery(string.Format(query, table));
        }
    }

    /// <summary>
    /// Lightweight IRulebaseSyncResult that holds just the three version columns read by
    /// GetVersion.
    /// </summary>
    public class VersionResult : IRulebaseSyncResult
    {
        public string RulebaseName { set; get; }

        public string RulebaseUuid { set; get; }

        public string RulebaseVersion { set; get; }
    }
}
