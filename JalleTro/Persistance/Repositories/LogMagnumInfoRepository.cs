/*
 * Repository for software info records: it tells whether any exist, fetches the newest one, and
 * deletes those older than thirty days.
 */
using System;
using System.Linq;
using JalleTro.Domain;
using Common.Core.Repositories;

namespace JalleTro.Persistance.Repositories
{
    public class LogMagnumInfoRepository : Repository<SoftwareInfoEntity, IDataAccess>, ILogMagnumInfoRepository
    {
        private readonly string table = nameof(SoftwareInfoEntity);

        public LogMagnumInfoRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public bool IsEmpty()
        {
            return (UnitOfWork.PerformScalarQuery("SELECT COUNT(*) FROM " + table) < 1);
        }

        public SoftwareInfoEntity GetLatestMagnumInfo()
        {
            // Returns the newest row by TimeStamp, or null when the table is empty;
            // ApiErrorFactory handles the null with ?. before ToApiResult.
            return UnitOfWork.Query<SoftwareInfoEntity>($"SELECT * FROM {table} ORDER BY TimeStamp DESC LIMIT 1").FirstOrDefault();
        }

        public void CheckRetentionRecords()
        {
            // The cutoff is thirty days back in UTC, and older rows are removed.
            var retention = DateTime.UtcNow.AddDays(-30);
            UnitOfWork.Delete<SoftwareInfoEntity>(s => s.TimeStamp < retention);
        }
    }
}
