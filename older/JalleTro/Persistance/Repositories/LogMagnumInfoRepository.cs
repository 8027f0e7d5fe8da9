/*
 * Repository for stored software info rows. It adds an emptiness check, a lookup of the newest row
 * and a one-month purge, all against the table named after SoftwareInfoEntity.
 */
using System;
using System.Linq;
using Common.Core.Repositories;
using JalleTro.Domain;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace JalleTro.Persistance.Repositories
{
    public class LogMagnumInfoRepository : Repository<SoftwareInfoEntity, IDataAccess>, ILogMagnumInfoRepository
    {
        private readonly string table = typeof(SoftwareInfoEntity).Name;

        public LogMagnumInfoRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public bool IsEmpty()
        {
            return UnitOfWork.PerformScalarQuery($"SELECT COUNT(*) FROM {table}") < 1;
        }

        public SoftwareInfoEntity GetLatestMagnumInfo()
        {
            // FirstOrDefault yields null on an empty table, so callers must handle a missing row.
            return this.UnitOfWork.Query<SoftwareInfoEntity>($"SELECT * FROM {table} ORDER BY TimeStamp DESC LIMIT 1").FirstOrDefault();
        }

        public void CheckRetentionRecords()
        {
            // The cutoff is taken in UTC, so rows are compared against UTC time whatever the
            // device's zone.
            var timestamp = DateTime.UtcNow.AddMonths(-1);
            UnitOfWork.Delete<SoftwareInfoEntity>(s => s.TimeStamp < timestamp);
        }
    }
}
