/*
 * Thin facade over four log repositories: device info, error log, software info and device
 * sessions. Each Log method adds one record and the getters read records back.
 * CheckRetentionRecords asks three of the repositories to apply their own retention, leaving the
 * device info repository out. IsSoftwareInfoChanged compares a candidate software record with the
 * latest stored one, so callers can log it only when something differs.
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

        public LoggingPersistedSerivce(ILogDeviceRepository deviceRepository,
            ILogErrorRepository errorRepository,
            ILogMagnumInfoRepository infoRepository,
            IDeviceSessionRepository deviceSessionRepository)
        {
            this.infoRepository = infoRepository;
            this.errorRepository = errorRepository;
            this.deviceRepository = deviceRepository;
            this.deviceSessionRepository = deviceSessionRepository;
        }

        /// <summary>
        /// True when the device repository holds at least one record.
        /// </summary>
        public bool IsDeviceInfoPresent()
        {
            return !this.deviceRepository.IsEmpty();
        }

        public bool IsSoftwareInfoPresent()
        {
            return !this.infoRepository.IsEmpty();
        }

        public void LogDeviceInfo(DeviceInfoEntity deviceInfoEntity)
        {
            this.deviceRepository.Add(deviceInfoEntity);
        }

        public void LogMagnumError(LogErrorLogEntity errorLogEntity)
        {
            this.errorRepository.Add(errorLogEntity);
        }

        public void LogSoftwareInfo(SoftwareInfoEntity magnumInfoEntity)
        {
            this.infoRepository.Add(magnumInfoEntity);
        }

        /// <summary>
        /// Returns the first device record the repository yields, or null when there is none.
        /// </summary>
        public DeviceInfoEntity GetDeviceInfo()
        {
            return this.deviceRepository.GetAll().FirstOrDefault();
        }

        public IList<SoftwareInfoEntity> GetMagnumInfoLogs()
        {
            return this.infoRepository.GetAll().ToList();
        }

        /// <summary>
        /// Ordered oldest first by TimeStamp.
        /// </summary>
        public IList<LogErrorLogEntity> GetErrorLogs()
        {
            return this.errorRepository.GetAll().OrderBy(s => s.TimeStamp).ToList();
        }

        public void CheckRetentionRecords()
        {
            this.infoRepository.CheckRetentionRecords();
            this.errorRepository.CheckRetentionRecords();
            this.deviceSessionRepository.CheckRetentionRecords();
        }

        public SoftwareInfoEntity GetLatestSoftwareInfo()
        {
            return infoRepository.GetLatestMagnumInfo();
        }

        /// <summary>
        /// True when nothing is stored yet, or when any of the seven compared fields differs from
        /// the latest record. Any field not listed here is ignored, so a change in it alone gives
        /// false.
        /// </summary>
        public bool IsSoftwareInfoChanged(SoftwareInfoEntity newInfo)
        {
            var latestInfo = this.GetLatestSoftwareInfo();

            if (latestInfo == null) return true;

            return latestInfo.RulebaseName != newInfo.RulebaseName ||
                   latestInfo.RulebaseVersion != newInfo.RulebaseVersion ||
                   latestInfo.RulebaseUuid != newInfo.RulebaseUuid ||
                   latestInfo.ApiVersion != newInfo.ApiVersion ||
                   latestInfo.UiVersion != newInfo.UiVersion ||
                   latestInfo.OsVersion != newInfo.OsVersion ||
                   latestInfo.RulebaseHash != newInfo.RulebaseHash;
        }

        /// <summary>
        /// Adds the session record as given; reading back the newest one goes through
        /// GetLatestDeviceSession.
        /// </summary>
        public void LogSession(DeviceSessionEntity deviceSessionEntity)
        {
            this.deviceSessionRepository.Add(deviceSessionEntity);
        }

        public DeviceSessionEntity GetLatestDeviceSession()
        {
            return this.deviceSessionRepository.GetLatestSession();
        }
    }
}
