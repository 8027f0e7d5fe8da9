using System;

namespace JalleTro.Engine
{
    /// <summary>
    /// Platform-specific device and app details, supplied by the host.
    /// </summary>
    public interface IDeviceInfoService
    {
        /// <summary>
        /// Get the database disk size
        /// </summary>
        /// <returns>Disk size in bytes</returns>
        long GetDBSize();

        /// <summary>
        /// Retrieve a unique device id
        /// </summary>
        /// <returns></returns>
        string GetDeviceUniqueId();

        /// <summary>
        /// Retrieve hardware Info
        /// </summary>
        /// <returns></returns>
        HardwareInfo GetHardwareInfo();

        /// <summary>
        /// Retrieve application info: Version, installation info, build info, ...
        /// </summary>
        /// <returns></returns>
        AppInfo GetAppInfo();
    }
}
