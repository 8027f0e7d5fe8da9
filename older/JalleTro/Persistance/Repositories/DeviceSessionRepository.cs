/*
 * Gives data access to device session rows on top of the generic Repository, adding an age-based
 * purge and a lookup of the newest row.
 */
using System;
using System.Linq;
using Common.Core.Repositories;
using JalleTro.Domain;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace JalleTro.Persistance.Repositories
{
    public class DeviceSessionRepository : Repository<DeviceSessionEntity, IDataAccess>, IDeviceSessionRepository
    {
        private readonly string table = typeof(DeviceSessionEntity).Name;

        public DeviceSessionRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public void CheckRetentionRecords()
        {
            // The cutoff is one calendar month before the current UTC time, so stored TimeStamp
            // values must be UTC for the comparison to match.
            var timestamp = DateTime.UtcNow.AddMonths(-1);
            UnitOfWork.Delete<DeviceSessionEntity>(s => s.TimeStamp < timestamp);
        }

        public DeviceSessionEntity GetLatestSession()
        {
            // Sorting by TimeStamp in descending order with LIMIT 1 picks the newest session;
            // FirstOrDefault yields null when the table is empty.
            return this.UnitOfWork.Query<DeviceSessionEntity>($"SELECT * FROM {table} ORDER BY TimeStamp DESC LIMIT 1").FirstOrDefault();
        }
    }
}
