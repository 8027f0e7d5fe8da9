/*
 * Contract for reading database size, a device id, and hardware and app details.
 */
using JalleTro.Engine.Wrapper;

namespace JalleTro.Engine
{
    public interface IDeviceInfoService
    {
        long GetDBSize();
        string GetDeviceUniqueId();
        HardwareInfo GetHardwareInfo();
        AppInfo GetAppInfo();
    }
}
