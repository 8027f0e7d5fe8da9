/*
 * Repository for stored device info rows. IsEmpty counts the rows in the table named after
 * DeviceInfoEntity and returns true only when that count is zero.
 */
using Common.Core.Repositories;
using JalleTro.Domain;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace JalleTro.Persistance.Repositories
{
    public class LogDeviceRepository : Repository<DeviceInfoEntity, IDataAccess>, ILogDeviceRepository
    {
        private readonly string table = typeof(DeviceInfoEntity).Name;

        public LogDeviceRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public bool IsEmpty()
        {
            return UnitOfWork.PerformScalarQuery($"SELECT COUNT(*) FROM {table}") < 1;
        }
    }
}
