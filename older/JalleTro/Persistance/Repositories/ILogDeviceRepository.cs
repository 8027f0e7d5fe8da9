/*
 * Stores device info and can report whether any rows exist.
 */
using Common.Core.Repositories;
using JalleTro.Domain;

namespace JalleTro.Persistance.Repositories
{
    public interface ILogDeviceRepository : IRepository<DeviceInfoEntity, IDataAccess>
    {
        bool IsEmpty();
    }
}
