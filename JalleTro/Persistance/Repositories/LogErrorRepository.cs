/*
 * Repository for logged errors that deletes entries older than thirty days.
 */
using JalleTro.Domain;
using Common.Core.Repositories;
using System;

namespace JalleTro.Persistance.Repositories
{
    public class LogErrorRepository : Repository<LogErrorLogEntity, IDataAccess>, ILogErrorRepository
    {
        private readonly string table = nameof(LogErrorLogEntity);

        public LogErrorRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public void CheckRetentionRecords()
        {
            // The cutoff uses UTC, so timestamps must be stored in UTC for the thirty-day window
            // to hold.
            var retention = DateTime.UtcNow.AddDays(-30);
            UnitOfWork.Delete<LogErrorLogEntity>(s => s.TimeStamp < retention);
        }
    }
}
