/*
 * Repository for persisted device info that adds a check for whether any row exists.
 */
using JalleTro.Domain;
using Common.Core.Repositories;

namespace JalleTro.Persistance.Repositories
{
    public class LogDeviceRepository : Repository<DeviceInfoEntity, IDataAccess>, ILogDeviceRepository
    {
        private readonly string table = nameof(DeviceInfoEntity);

        public LogDeviceRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public bool IsEmpty()
        {
            // A COUNT(*) below one means zero rows, so this is true only for an empty table.
            return UnitOfWork.PerformScalarQuery("SELECT COUNT(*) FROM " + table) < 1;
        }
    }
}
