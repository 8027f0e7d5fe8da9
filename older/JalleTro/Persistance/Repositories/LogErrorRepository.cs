/*
 * Repository for logged error rows, adding a purge of the entries whose TimeStamp lies more than
 * one calendar month before the current UTC time.
 */
using System;
using Common.Core.Repositories;
using JalleTro.Domain;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace JalleTro.Persistance.Repositories
{
    public class LogErrorRepository : Repository<LogErrorLogEntity, IDataAccess>, ILogErrorRepository
    {
        private readonly string table = typeof(LogErrorLogEntity).Name;

        public LogErrorRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public void CheckRetentionRecords()
        {
            // AddMonths moves by calendar month and clamps the day, so the kept window spans 28 to
            // 31 days.
            var timestamp = DateTime.UtcNow.AddMonths(-1);
            UnitOfWork.Delete<LogErrorLogEntity>(s => s.TimeStamp < timestamp);
        }
    }
}
