/*
 * Stores software-info log entries, reports emptiness, trims by retention and returns the latest
 * entry.
 */
using Common.Core.Repositories;
using JalleTro.Domain;

namespace JalleTro.Persistance.Repositories
{
    public interface ILogMagnumInfoRepository : IRepository<SoftwareInfoEntity, IDataAccess>
    {
        bool IsEmpty();

        void CheckRetentionRecords();
        SoftwareInfoEntity GetLatestMagnumInfo();
    }
}
