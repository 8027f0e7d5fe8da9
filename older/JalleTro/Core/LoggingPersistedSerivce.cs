/*
 * Stores and reads diagnostic logs by forwarding each call to one of four repositories: device
 * info, errors, software info and device sessions. Most methods either add one entity or read
 * records back. The only logic of its own is IsSoftwareInfoChanged, which compares a candidate
 * software record with the latest stored one. CheckRetentionRecords hands retention to the
 * software info, error and session repositories, but not to the device repository.
 */
using System.Collections.Generic;
using System.Linq;
using JalleTro.Domain;
using JalleTro.Persistance.Repositories;

namespace JalleTro.Core
{
    public class LoggingPersistedSerivce : ILoggingPersistedService
    {
        private readonly ILogDeviceRepository deviceRepository;
        private readonly ILogErrorRepository errorRepository;
        private readonly ILogMagnumInfoRepository infoRepository;
        private readonly IDeviceSessionRepository deviceSessionRepository;

        public LoggingPersistedSerivce(ILogDeviceRepository deviceRepository, ILogErrorRepository errorRepository,
            ILogMagnumInfoRepository infoRepository, IDeviceSessionRepository deviceSessionRepository)
        {
            this.infoRepository = infoRepository;
            this.errorRepository = errorRepository;
            this.deviceRepository = deviceRepository;
            this.deviceSessionRepository = deviceSessionRepository;
        }

        public bool IsDeviceInfoPresent()
        {
            return !deviceRepository.IsEmpty();
        }

        public bool IsSoftwareInfoPresent()
        {
            return !infoRepository.IsEmpty();
        }

        public void LogDeviceInfo(DeviceInfoEntity deviceInfoEntity)
        {
            deviceRepository.Add(deviceInfoEntity);
        }

        public void LogMagnumError(LogErrorLogEntity errorLogEntity)
        {
            errorRepository.Add(errorLogEntity);
        }

        public void LogSoftwareInfo(SoftwareInfoEntity magnumInfoEntity)
        {
            infoRepository.Add(magnumInfoEntity);
        }

        /// <summary>
        /// Returns the first device row, or null when none exists; callers turn a null id into 0.
        /// </summary>
        public DeviceInfoEntity GetDeviceInfo()
        {
            return deviceRepository.GetAll().FirstOrDefault();
        }

        public IList<SoftwareInfoEntity> GetMagnumInfoLogs()
        {
            // ToList materializes every stored software info row into a new list.
            return infoRepository.GetAll().ToList();
        }

        public IList<LogErrorLogEntity> GetErrorLogs()
        {
            // ToList materializes every stored error row into a new list.
            return errorRepository.GetAll().ToList();
        }

        public void CheckRetentionRecords()
        {
            infoRepository.CheckRetentionRecords();
            errorRepository.CheckRetentionRecords();
            deviceSessionRepository.CheckRetentionRecords();
        }

        public SoftwareInfoEntity GetLatestSoftwareInfo()
        {
            return infoRepository.GetLatestMagnumInfo();
        }

        /// <summary>
        /// A missing latest record counts as a change, so the first software row is always logged.
        /// </summary>
        public bool IsSoftwareInfoChanged(SoftwareInfoEntity newInfo)
        {
            var latestInfo = GetLatestSoftwareInfo();

            if (latestInfo == null)
                return true;

            // Any one of the six fields differing triggers a new row, while the timestamp is
            // ignored. For example, identical versions with a new OS version return true. Strings
            // compare by value, so two nulls are equal.
            return latestInfo.RulebaseName != newInfo.RulebaseName
                || latestInfo.RulebaseVersion != newInfo.RulebaseVersion
                || latestInfo.RulebaseUuid != newInfo.RulebaseUuid
                || latestInfo.ApiVersion != newInfo.ApiVersion
                || latestInfo.UiVersion != newInfo.UiVersion
                || latestInfo.OsVersion != newInfo.OsVersion;
        }

        public void LogSession(DeviceSessionEntity deviceSessionEntity)
        {
            deviceSessionRepository.Add(deviceSessionEntity);
        }

        public DeviceSessionEntity GetLatestDeviceSession()
        {
            return deviceSessionRepository.GetLatestSession();
        }
    }
}
