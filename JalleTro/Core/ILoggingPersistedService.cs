using System.Collections.Generic;
using JalleTro.Domain;

namespace JalleTro.Core
{
    /// <summary>
    /// Persistence for device, software, session and error logs. The getters document empty results
    /// instead of null.
    /// </summary>
    public interface ILoggingPersistedService
    {
        /// <summary>
        /// Returns True if DeviceInfo is in the database.
        /// </summary>
        /// <returns></returns>
        bool IsDeviceInfoPresent();

        /// <summary>
        /// Returns True if SoftwareInfo is in the database.
        /// </summary>
        /// <returns></returns>
        bool IsSoftwareInfoPresent();

        /// <summary>
        /// Returns True if it the software info is diffrent from the saved one.
        /// </summary>
        /// <param name="newInfo">The full new info. Possibly with the hash.</param>
        /// <returns></returns>
        bool IsSoftwareInfoChanged(SoftwareInfoEntity newInfo);

        /// <summary>
        /// Stores or updates a device session.
        /// </summary>
        /// <param name="deviceSessionEntity"></param>
        void LogSession(DeviceSessionEntity deviceSessionEntity);

        /// <summary>
        /// Saves new device info.
        /// </summary>
        /// <param name="deviceInfoEntity"></param>
        void LogDeviceInfo(DeviceInfoEntity deviceInfoEntity);

        /// <summary>
        /// Saves new software info.
        /// </summary>
        /// <param name="magnumInfoEntity"></param>
        void LogSoftwareInfo(SoftwareInfoEntity magnumInfoEntity);

        /// <summary>
        /// Stores an error.
        /// </summary>
        /// <param name="errorLogEntity"></param>
        void LogMagnumError(LogErrorLogEntity errorLogEntity);

        /// <summary>
        /// Deletes records older than the retention date from LogErrorLogEntity and MagnumInfoEntity if magnum core.
        /// </summary>
        void CheckRetentionRecords();

        /// <summary>
        /// Returns device info or empty instance if not found.
        /// </summary>
        /// <returns></returns>
        DeviceInfoEntity GetDeviceInfo();

        /// <summary>
        /// Returns the latest software info or empty instance if not found.
        /// </summary>
        /// <returns></returns>
        SoftwareInfoEntity GetLatestSoftwareInfo();

        /// <summary>
        /// Returns the latest recorded device session or empty item if not found
        /// </summary>
        /// <returns></returns>
        DeviceSessionEntity GetLatestDeviceSession();

        /// <summary>
        /// Returns magnum informations or empty IList if no infos.
        /// </summary>
        /// <returns></returns>
        IList<SoftwareInfoEntity> GetMagnumInfoLogs();

        /// <summary>
        /// Returns a collection of all error logs.
        /// </summary>
        /// <returns></returns>
        IList<LogErrorLogEntity> GetErrorLogs();
    }
}
