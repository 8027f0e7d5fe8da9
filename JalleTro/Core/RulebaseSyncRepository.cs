/*
 * Raw SQL helpers over the RulebaseSyncEntity table. They map a rulebase uuid to its row id and an
 * id to its internal stream Guid, read the newest version fields, and count rows. VersionResult
 * carries just the three fields of that version query.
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

        /// <summary>
        /// Searches by RulebaseUuid, not the internal Uuid; any result of zero or below becomes -1.
        /// </summary>
        public int GetIdByUuid(string uuid)
        {
            var id = UnitOfWork.PerformScalarQuery($"SELECT id FROM {this.table} WHERE RulebaseUuid=?", uuid);

            return id <= 0 ? -1 : id;
        }

        /// <summary>
        /// Null when no row has that id.
        /// </summary>
        public Guid? GetInternalUuidById(int id)
        {
            var rulebases = UnitOfWork.PerformQuery<RulebaseSyncEntity>($"SELECT uuid FROM {this.table} WHERE id=?", id);

            return rulebases.SingleOrDefault()?.Uuid;
        }

        /// <summary>
        /// Reads only the newest row by CreateDate and never loads Forms or Languages; null when
        /// the table is empty.
        /// </summary>
        public IRulebaseSyncResult GetVersion()
        {
            return UnitOfWork
                .Query<VersionResult>(
                    $"SELECT RulebaseName, RulebaseVersion, RulebaseUuid FROM {this.table} ORDER BY CreateDate DESC LIMIT 1"
                )
                .FirstOrDefault();
        }

        public int GetRulebaseCount()
        {
            return UnitOfWork.PerformScalarQuery($"SELECT COUNT(*) FROM {this.table}");
        }
    }

    public class VersionResult : IRulebaseSyncResult
    {
        public string RulebaseName { get; set; }

        public string RulebaseUuid { get; set; }

        public string RulebaseVersion { get; set; }
    }
}
