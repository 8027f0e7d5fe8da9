/*
 * Stores error log entries and adds a retention check over them.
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
