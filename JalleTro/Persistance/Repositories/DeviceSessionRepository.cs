/*
 * Stores device sessions, trims those older than thirty days and fetches the newest one.
 */
using System;
using System.Linq;
using JalleTro.Domain;
using Common.Core.Repositories;

namespace JalleTro.Persistance.Repositories
{
    public class DeviceSessionRepository : Repository<DeviceSessionEntity, IDataAccess>, IDeviceSessionRepository
    {
        private readonly string table = nameof(DeviceSessionEntity);

        public DeviceSessionRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public void CheckRetentionRecords()
        {
            // The cutoff is in UTC: a row stamped 31 days ago is deleted, and one from 29 days ago
            // stays.
            var retention = DateTime.UtcNow.AddDays(-30);
            UnitOfWork.Delete<DeviceSessionEntity>(s => s.TimeStamp < retention);
        }

        public DeviceSessionEntity GetLatestSession()
        {
            // FirstOrDefault gives null when the table is empty.
            return UnitOfWork.Query<DeviceSessionEntity>($"SELECT * FROM {table} ORDER BY TimeStamp DESC LIMIT 1").FirstOrDefault();
        }
    }
}
