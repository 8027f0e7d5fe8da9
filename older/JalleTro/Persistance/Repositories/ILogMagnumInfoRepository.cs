/*
 * Stores software info, adding an emptiness test, a retention check and a lookup of the latest
 * record.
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
