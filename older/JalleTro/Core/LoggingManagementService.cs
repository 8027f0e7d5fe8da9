/*
 * Builds the app's diagnostic records (device hardware, software versions, device sessions and
 * errors) and hands each one to ILoggingPersistedService for storage. LogStartup runs a fixed
 * sequence. It stores device info once if none exists and adds a software info row only when some
 * version differs from the latest. It then opens a session that points at those rows and finally
 * applies retention checks. Each error is tied to the latest session id and the current case uuid
 * from ICaseContext. GetAllLogRecords gathers device info, case and rulebase counts, database
 * size, version history and the error list into one output model.
 */
using System;
using System.Linq;
using Common.Core.Extensions;
using static JalleTro.Core.CommunicationProtocol;
using JalleTro.Domain;
using JalleTro.Engine;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions.Exceptions;
using JalleTro.Services;

namespace JalleTro.Core
{
    public class LoggingManagementService : ILoggingManagementService
    {
        private readonly ILoggingPersistedService logPersistedService;
        /// <summary>
        /// Supplies the current case model, whose uuid is stamped on each logged error; it is null
        /// when no case is loaded.
        /// </summary>
        private readonly ICaseContext caseContext;
        private readonly ICasePersistedService casePersistedService;
        private readonly IRulebasePersistedService rulebasePersistedService;
        private readonly IDeviceInfoService infoService;
        private readonly IApiErrorFactory apiErrorFactory;

        public LoggingManagementService(ILoggingPersistedService logPersistedService,
            ICaseContext caseContext, ICasePersistedService casePersistedService,
            IRulebasePersistedService rulebasePersistedService, IDeviceInfoService infoService,
            IApiErrorFactory apiErrorFactory)
        {
            this.infoService = infoService;
            this.caseContext = caseContext;
            this.rulebasePersistedService = rulebasePersistedService;
            this.casePersistedService = casePersistedService;
            this.logPersistedService = logPersistedService;
            this.apiErrorFactory = apiErrorFactory;
        }

        public LogOutputModel GetAllLogRecords()
        {
            // The report stamp is local time, unlike the UTC stamps written on each stored record;
            // counts and database size are read fresh on every call.
            return new LogOutputModel
            {
                TimeStamp = DateTime.Now.ToLocalTime(),
                DeviceInfo = logPersistedService.GetDeviceInfo().ToApiResult(),
                StatisticsInfo = new StatisticsInfo()
                {
                    NumberOfCases = casePersistedService.GetCaseCount(),
                    NumberOfRulebases = rulebasePersistedService.GetRulebaseCount(),
                    DatabaseSize = infoService.GetDBSize().GetStringFromBytes()
                },
                VersionInfoLog = logPersistedService.GetMagnumInfoLogs().Select(s => s.ToApiResult()).ToList(),
                MagnumErrorList = logPersistedService.GetErrorLogs().Select(s => s.ToApiResult()).ToList()
            };
        }

        public void LogError(ApiErrorObject apiError)
        {
            // If no session has been logged yet, the id is null and the error is stored with
            // SessionId 0.
            var deviceSessionId = logPersistedService.GetLatestDeviceSession()?.Id;
            var error = apiError.ErrorObject;
            // A null or empty array leaves Parameters null rather than an empty string; otherwise
            // values are joined with commas, so {"a","b"} becomes "a,b".
            var parameterString = (error.MessageParameters == null || error.MessageParameters.Length == 0) ? null
                : string.Join(",", error.MessageParameters);

            // StackTrace is filled from the error's FullText, and ErrorCode from its MessageCode.
            logPersistedService.LogMagnumError(new LogErrorLogEntity
            {
                TimeStamp = DateTime.UtcNow,
                ErrorCode = error.MessageCode,
                ErrorMessage = error.Message,
                StackTrace = error.FullText,
                Parameters = parameterString,
                SessionId = deviceSessionId ?? 0,
                CaseId = caseContext.CurrentCaseModel?.Uuid,
                ScreenOrientation = error.ScreenOrientation,
                ScreenRotation = error.ScreenRotation
            });
        }

        /// <summary>
        /// The order matters: CreateSession reads the ids of the device row and the latest software
        /// row, so those are written first, or the session would store 0 for them.
        /// </summary>
        public void LogStartup(string apiVersion, string uiVersion)
        {
            CheckDeviceInfoRecord();
            LogSoftwareInfo(apiVersion, uiVersion);
            CreateSession();
            // Retention runs after this startup's rows are written, so the new software and
            // session records are already in place when it runs.
            logPersistedService.CheckRetentionRecords();
        }

        /// <summary>
        /// Wraps the UI's code and message in a MagnumUIException and lets the factory build the
        /// API error with the UI's stack trace. It then stores that error and returns the same
        /// object to the caller.
        /// </summary>
        public ApiErrorObject SaveErrorFromUI(string message, string errorCode, string stackTrace)
        {
            var exception = new MagnumUIException(errorCode, message);
            var responseModel = apiErrorFactory.ConstructApiError(exception, stackTrace);
            LogError(responseModel);
            return responseModel;
        }

        /// <summary>
        /// Links the session to the first device row and the latest software row, with 0 for either
        /// one when it is missing. It also takes a snapshot of case and rulebase counts and
        /// database size at the time it runs.
        /// </summary>
        private void CreateSession()
        {
            var deviceId = logPersistedService.GetDeviceInfo()?.Id;
            var softwareInfoId = logPersistedService.GetLatestSoftwareInfo()?.Id;

            logPersistedService.LogSession(new DeviceSessionEntity
            {
                TimeStamp = DateTime.UtcNow,
                DeviceInfoId = deviceId ?? 0,
                SoftwareInfoId = softwareInfoId ?? 0,
                NumberOfCases = casePersistedService.GetCaseCount(),
                NumberOfRulebases = rulebasePersistedService.GetRulebaseCount(),
                DatabaseSize = infoService.GetDBSize().GetStringFromBytes()
            });
        }

        /// <summary>
        /// Device info is written only when the table is empty, so later startups keep the first
        /// record even if hardware details change.
        /// </summary>
        private void CheckDeviceInfoRecord()
        {
            if (!logPersistedService.IsDeviceInfoPresent())
            {
                var info = infoService.GetHardwareInfo();
                logPersistedService.LogDeviceInfo(new DeviceInfoEntity
                {
                    UniqueId = infoService.GetDeviceUniqueId(),
                    Model = info.Model,
                    Manufacturer = info.Manufacturer,
                    Platform = info.Platform,
                    Idiom = info.Idiom,
                    DeviceName = info.DeviceName,
                    ScreenWidth = info.ScreenWidth,
                    ScreenHeight = info.ScreenHeight,
                    ScreenDensity = info.ScreenDensity
                });
            }
        }

        /// <summary>
        /// With no synced rulebase, all three rulebase fields read "Not synced", and a null UI
        /// version is stored as "-".
        /// </summary>
        public void LogSoftwareInfo(string uiVersion, string apiVersion)
        {
            var rulebaseInfo = rulebasePersistedService.GetVersion();
            var hardwareInfo = infoService.GetHardwareInfo();
            var appInfo = infoService.GetAppInfo();

            var info = new SoftwareInfoEntity
            {
                TimeStamp = DateTime.UtcNow,
                RulebaseName = rulebaseInfo == null ? "Not synced" : rulebaseInfo.RulebaseName,
                RulebaseVersion = rulebaseInfo == null ? "Not synced" : rulebaseInfo.RulebaseVersion,
                RulebaseUuid = rulebaseInfo == null ? "Not synced" : rulebaseInfo.RulebaseUuid,
                ApiVersion = apiVersion,
                UiVersion = uiVersion ?? "-",
                OsVersion = hardwareInfo.OSVersion
            };

            // Appending only on change means repeated startups with identical versions and OS add
            // no rows; the timestamp is not part of the comparison.
            if (logPersistedService.IsSoftwareInfoChanged(info))
            {
                logPersistedService.LogSoftwareInfo(info);
            }
        }

    }
}
