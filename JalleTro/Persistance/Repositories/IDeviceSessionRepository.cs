/*
 * Stores device sessions, trims them by retention and returns the most recent one.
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
