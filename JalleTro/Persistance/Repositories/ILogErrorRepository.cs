/*
 * Stores error log entries and trims them by a retention check.
 */
using Common.Core.Repositories;
using JalleTro.Domain;

namespace JalleTro.Persistance.Repositories
{
    public interface ILogErrorRepository : IRepository<LogErrorLogEntity, IDataAccess>
    {
        void CheckRetentionRecords();
    }
}
