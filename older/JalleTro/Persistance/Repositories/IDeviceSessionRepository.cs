/*
 * Stores device sessions, adding a retention check and access to the latest session.
 */
using Common.Core.Repositories;
using JalleTro.Domain;

namespace JalleTro.Persistance.Repositories
{
    public interface IDeviceSessionRepository : IRepository<DeviceSessionEntity, IDataAccess>
    {
        void CheckRetentionRecords();
        DeviceSessionEntity GetLatestSession();
    }
}
