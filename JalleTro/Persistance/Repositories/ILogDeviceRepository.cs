/*
 * Stores device info and reports whether any record exists yet.
 */
using Common.Core.Device;
using Common.Core.Repositories;
using JalleTro.Domain;

namespace JalleTro.Persistance.Repositories
{
    public interface ILogDeviceRepository : IRepository<DeviceInfoEntity, IDataAccess>
    {
        bool IsEmpty();
    }
}
