/*
 * Records diagnostics in a persisted log store. At startup it trims old records, writes device
 * info once, writes software info when it changed, then opens a device session pointing at the
 * latest device and software rows. Errors from the API or the UI are stored with the latest
 * session id, the current case and rulebase from the case context, and the API name and arguments
 * most recently registered on this instance. GetAllLogRecords reads the stored data back as one
 * snapshot. TimeTracker separately times a using block and writes the elapsed milliseconds to a
 * logger.
 */
using Common.Core.Logging;
using Common.Core.Repositories;
using static JalleTro.Core.CommunicationProtocol;
using JalleTro.Domain;
using JalleTro.Engine;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions.Exceptions;
using JalleTro.Services;
using System;
using Common.Core.Extensions;
using System.Runtime.CompilerServices;
using JalleTro.Persistance.Repositories;
using System.Linq;

namespace JalleTro.Core
{
    public class LoggingManagementService : ILoggingManagementService
    {
        private readonly ILoggingPersistedService logPersistedService;
        private readonly ICaseContext caseContext;
        private readonly ICasePersistedService casePersistedService;
        private readonly IRulebasePersistedService rulebasePersistedService;
        private readonly IDeviceInfoService infoService;
        private readonly IApiErrorFactory apiErrorFactory;

        /// <summary>
        /// Set only by RegisterCurrentApi and never cleared, so LogError attaches whatever call was
        /// registered last, even if a later call registered nothing.
        /// </summary>
        private string currentApi, currentApiArgs;

        public LoggingManagementService(
            ILoggingPersistedService logPersistedService,
            ICaseContext caseContext,
            ICasePersistedService casePersistedService,
            IRulebasePersistedService rulebasePersistedService,
            IDeviceInfoService infoService,
            IApiErrorFactory apiErrorFactory)
        {
            this.infoService = infoService;
            this.caseContext = caseContext;
            this.rulebasePersistedService = rulebasePersistedService;
            this.casePersistedService = casePersistedService;
            this.logPersistedService = logPersistedService;
            this.apiErrorFactory = apiErrorFactory;
        }

        /// <summary>
        /// Builds the snapshot from current counts and database size plus every stored
        /// software-info and error log, each converted with ToApiResult.
        /// </summary>
        public LogOutputModel GetAllLogRecords() =>
            new LogOutputModel
            {
                TimeStamp = DateTime.Now.ToLocalTime(),
                DeviceInfo = logPersistedService.GetDeviceInfo().ToApiResult(),
                StatisticsInfo = new StatisticsInfo
                {
                    NumberOfCases = casePersistedService.GetCaseCount(),
                    NumberOfRulebases = rulebasePersistedService.GetRulebaseCount(),
                    DatabaseSize = infoService.GetDBSize().GetStringFromBytes() // using Common.Core.Extensions
                },
                VersionInfoLog = logPersistedService.GetMagnumInfoLogs()
                    .Select(s => s.ToApiResult()).ToList(),
                MagnumErrorList = logPersistedService.GetErrorLogs()
                     .Select(s => s.ToApiResult()).ToList(),
            };

        public void LogError(ApiErrorObject apiError)
        {
            // With no session logged yet, the error is stored with session id 0 instead of
            // failing.
            var sessionId = logPersistedService.GetLatestDeviceSession()?.Id ?? 0;
            var error = apiError.ErrorObject;
            // Joins parameters with commas, for example ["a","b"] becomes "a,b". A null or empty
            // array stores null rather than an empty string.
            var parameters = error.MessageParameters != null && error.MessageParameters.Length > 0
                ? string.Join(",", error.MessageParameters) : null;
            logPersistedService.LogMagnumError(
                new LogErrorLogEntity
                {
                    TimeStamp = DateTime.UtcNow,
                    ErrorCode = error.MessageCode,
                    ErrorMessage = error.Message,
                    StackTrace = error.FullText,
                    Parameters = parameters,
                    ScreenOrientation = error.ScreenOrientation,
                    ScreenRotation = error.ScreenRotation,
                    SessionId = sessionId,
                    RulebaseUuid = caseContext.CurrentRulebase?.RulebaseUuid,
                    CaseId = caseContext.CurrentCaseModel?.Uuid,
                    ApiMethod = currentApi ?? CommonExtensions.GetApiMethodName(),
                    MethodArguments = currentApiArgs,
                    CaseModel = apiErrorFactory.BuildEncodedCaseModel()
                }
            );
        }

        public void LogStartup(string uiVersion, string apiVersion)
        {
            // Order matters because CreateSession reads the latest device and software rows, so
            // those must be written by the two steps before it.
            logPersistedService.CheckRetentionRecords();
            CheckDeviceInfoRecord();
            // At startup no rulebase hash is known, so the software row is compared and logged
            // with a null hash.
            LogSoftwareInfo(uiVersion, apiVersion, rulebaseHash: null);
            CreateSession();
        }

        public ApiErrorObject SaveErrorFromUI(string message, string errorCode, string stackTrace)
        {
            // Wrapping the UI report in a MagnumUIException lets it pass through the same factory
            // and LogError path as API errors. The built error object is returned to the caller.
            var exception = new MagnumUIException(errorCode, message);
            var apiError = apiErrorFactory.ConstructApiError(exception, stackTrace);
            LogError(apiError);
            return apiError;
        }

        private void CreateSession()
        {
            // A missing device or software row gives a foreign id of 0 rather than an exception.
            var deviceInfoId = logPersistedService.GetDeviceInfo()?.Id ?? 0;
            var softwareInfoId = logPersistedService.GetLatestSoftwareInfo()?.Id ?? 0;

            this.logPersistedService.LogSession(
                new DeviceSessionEntity()
                {
                    TimeStamp = DateTime.UtcNow,
                    DeviceInfoId = deviceInfoId,
                    SoftwareInfoId = softwareInfoId,
                    NumberOfCases = casePersistedService.GetCaseCount(),
                    NumberOfRulebases = rulebasePersistedService.GetRulebaseCount(),
                    DatabaseSize = infoService.GetDBSize().GetStringFromBytes() // using Common.Core.Extensions
                }
            );
        }

        private void CheckDeviceInfoRecord()
        {
            // Device info is written only when no record exists, so later startups keep the first
            // record even if the hardware values differ.
            if (!logPersistedService.IsDeviceInfoPresent())
            {
                var hardwareInfo = infoService.GetHardwareInfo();
                logPersistedService.LogDeviceInfo(new DeviceInfoEntity
                {
                    UniqueId = infoService.GetDeviceUniqueId(),
                    Model = hardwareInfo.Model,
                    Manufacturer = hardwareInfo.Manufacturer,
                    Platform = hardwareInfo.Platform,
                    Idiom = hardwareInfo.Idiom,
                    DeviceName = hardwareInfo.DeviceName,
                    ScreenWidth = hardwareInfo.ScreenWidth,
                    ScreenHeight = hardwareInfo.ScreenHeight,
                    ScreenDensity = hardwareInfo.ScreenDensity
                });
            }
        }


        public void LogSoftwareInfo(string uiVersion, string apiVersion, string rulebaseHash)
        {
            // A null version means no rulebase is stored, so name, version and uuid are all set to
            // "Not synced".
            var rulebaseInfo = rulebasePersistedService.GetVersion();
            var hardwareInfo = infoService.GetHardwareInfo();

            var softwareInfo = new SoftwareInfoEntity
            {
                TimeStamp = DateTime.UtcNow,
                RulebaseName = rulebaseInfo == null ? "Not synced" : rulebaseInfo.RulebaseName,
                RulebaseVersion = rulebaseInfo == null ? "Not synced" : rulebaseInfo.RulebaseVersion,
                RulebaseUuid = rulebaseInfo == null ? "Not synced" : rulebaseInfo.RulebaseUuid,
                RulebaseHash = rulebaseHash,
                ApiVersion = apiVersion,
                UiVersion = uiVersion ?? "-",
                OsVersion = hardwareInfo.OSVersion
            };

            // Writes only when the store reports a difference, so repeated startups with identical
            // values add no new row.
            if (logPersistedService.IsSoftwareInfoChanged(softwareInfo))
            {
                logPersistedService.LogSoftwareInfo(softwareInfo);
            }
        }

        public void RegisterCurrentApi(string name, string args)
        {
            currentApi = name;
            currentApiArgs = args;
        }
    }

    /// <summary>
    /// Times the span from construction to Dispose, so it is meant for a using block. For example,
    /// with caller "Load" it logs "Load takes: 120 ms" at warning level.
    /// </summary>
    public class TimeTracker : IDisposable
    {
        readonly System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        readonly ILogger logger;
        readonly string caller;

        /// <summary>
        /// When caller is omitted, the compiler fills it with the calling member's name through
        /// CallerMemberName.
        /// </summary>
        public TimeTracker(ILogger logger, [CallerMemberName] string caller = null)
        {
            this.logger = logger;
            this.caller = caller;
            sw.Start();
        }

        public void Dispose()
        {
            // The stopwatch is stopped before ElapsedMilliseconds is read, so the logged value
            // excludes the logging call itself.
            sw.Stop();
            logger.Warn($"{caller} takes: {sw.ElapsedMilliseconds} ms");
        }
    }
}
