/*
 * Implements a singleton module whose exported methods form a string-returning API. Each export
 * wraps its work in Response, which checks that Startup has run, calls a service resolved from the
 * locator, and turns the result or any exception into an ApiResult. Startup must be called first:
 * it records the UI and API versions that later logging reuses and sets the flag that the other
 * exports check. A rulebase can arrive in chunks under a Guid (syncStart, syncPush, syncEnd), as
 * one JSON string, or from a path, and all three routes end in SaveRulebaseAndGetVersion.
 * Subclasses supply the version, initialization, database erase, path reading and log writing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Common.Core.IoC;
using JalleTro.Domain;
using JalleTro.Engine.Interface;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions;
using JalleTro.Exceptions.Exceptions;
using JalleTro.Services;
using Newtonsoft.Json;

namespace JalleTro.Core
{
    /// <summary>
    /// Instance creates T through its parameterless constructor, and the static instance field
    /// exists once per closed generic type, so each T gets its own singleton.
    /// </summary>
    public abstract class BaseModule<T> where T : class, new()
    {
        /// <summary>
        /// Set only as the last step of a successful Startup; while it is false CheckState throws,
        /// so an exception anywhere in Startup leaves the module uninitialized.
        /// </summary>
        protected bool isInitialized;
        /// <summary>
        /// Captured in Startup and passed to the logging service by EraseData and every rulebase
        /// sync; both are null until Startup has run.
        /// </summary>
        private string uiVersion;
        private string apiVersion;

        private static T instance;

        protected BaseModule()
        {
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static T Instance()
        {
            if (instance == null)
            {
                instance = new T();
            }

            return instance;
        }

        protected abstract string GetApplicationVersion();

        protected abstract void InitializeWithOptions(StartupOptions startupOptions);

        protected abstract void EraseDatabase();

        protected abstract System.IO.TextReader GetTextReaderForPath(string path);

        protected abstract void WriteToLog(string logText);

        /// <summary>
        /// Virtual so a subclass can parse the startup JSON its own way; the default lets Json.NET
        /// fill StartupOptions by property name.
        /// </summary>
        protected virtual StartupOptions DeserializeStartupOptions(string startupJson)
        {
            return JsonConvert.DeserializeObject<StartupOptions>(startupJson);
        }

        [Export("startup")]
        public string Startup(string startupJson)
        {
            // Passes check: false because Startup is the only export that must run before the
            // module is initialized.
            return Response(() =>
            {
                var options = DeserializeStartupOptions(startupJson);

                uiVersion = options.UiVersion;
                apiVersion = GetApplicationVersion();
                WriteToLog("API: Startup initiated");

                // InitializeWithOptions and LogStartup run before isInitialized is set, so if
                // either throws, Response returns an error and calls that check state keep failing
                // until a later Startup succeeds.
                InitializeWithOptions(options);

                GetInstance<ILoggingManagementService>().LogStartup(uiVersion, apiVersion);

                isInitialized = true;
            }, check: false);
        }

        [Export("getVersion")]
        public string GetVersion()
        {
            // The data is null when no software info has been stored yet.
            return Response(GetFullVersion);
        }

        [Export("getLanguages")]
        public string GetLanguages()
        {
            return Response(() => GetInstance<IRulebasePersistedService>().GetLatestRulebaseLanguages());
        }


        [Export("getSubmitPackage")]
        public string GetSubmitPackage(string caseId)
        {
            // The boolean chooses whether the package includes UUIDs; the WithoutUuid exports call
            // the same service method with false.
            return Response(() => GetInstance<ICaseManagementService>().GetSubmissionPackageForCase(caseId, true));
        }

        [Export("getSubmitPackageWithoutUuid")]
        public string getSubmitPackageWithoutUuid(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetSubmissionPackageForCase(caseId, false));
        }

        [Export("getCompositeSubmitPackage")]
        public string GetCompositeSubmitPackage(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetCompositeSubmissionPackageForCase(caseId, true));
        }

        [Export("getCompositeSubmitPackageWithoutUuid")]
        public string GetCompositeSubmitPackageWithoutUuid(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetCompositeSubmissionPackageForCase(caseId, false));
        }

        [Export("getCaseAnswers")]
        public string GetCaseAnswers(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetCaseAnswers(caseId));
        }

        [Export("getCaseDataModel")]
        public string GetCaseDataModel(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetDataModelForCase(caseId));
        }

        [Export("getCaseStatus")]
        public string GetCaseStatus(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetCaseStatus(caseId));
        }

        [Export("getUserData")]
        public string GetUserData(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetUserData(caseId));
        }

        [Export("getLogRecords")]
        public string GetLogRecords()
        {
            return Response(() => GetInstance<ILoggingManagementService>().GetAllLogRecords());
        }

        [Export("saveLogRecord")]
        public string SaveLogRecord(string message, string code, string stackTrace)
        {
            return Response(() =>
            {
                // If the service returns no result, an error object is built here from the UI's
                // code, message and stack trace, so the caller still receives the error back.
                var result = LocatorService.GetInstanceSilent<ILoggingManagementService>().SaveErrorFromUI(message, code, stackTrace);
                if (result == null)
                {
                    var error = new MagnumUIException(code, message);
                    result = ApiErrorFactory.ConstructSimpleApiError(error, stackTrace);
                }
                return result;
            });
        }

        [Export("setCaseStatus")]
        public string SetCaseStatus(string caseId, string caseStatus, string userData)
        {
            return Response(() => GetInstance<ICaseManagementService>().SetCaseStatus(caseId, caseStatus, userData));
        }

        [Export("setUserData")]
        public string SetUserData(string caseId, string userData)
        {
            return Response(() => GetInstance<ICaseManagementService>().SetUserData(caseId, userData));
        }

        [Export("eraseData")]
        public string EraseData()
        {
            return Response(() =>
            {
                // Clearing the case cache after the erase keeps cached cases from outliving their
                // data; startup is then logged again with the versions kept from Startup.
                EraseDatabase();
                GetInstance<ICaseManagementService>().ClearCache();

                GetInstance<ILoggingManagementService>().LogStartup(uiVersion, apiVersion);
            });
        }

        [Export("getCases")]
        public string GetCases()
        {
            return Response(() => GetInstance<ICasePersistedService>().GetCaseHeaders());
        }

        [Export("deleteCase")]
        public string DeleteCase(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().DeleteCase(caseId));
        }

        [Export("exportCase")]
        public string ExportCase(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().ExportCase(caseId));
        }

        [Export("importCase")]
        public string ImportCase(string importJson, bool overwrite)
        {
            return Response(() => GetInstance<ICaseManagementService>().ImportCase(importJson, overwrite));
        }

        [Export("startCase")]
        public string StartCaseWithBootstrap(string bootstrap, string caseId, string language)
        {
            return Response(() => GetInstance<ICaseManagementService>().StartCaseWithBootstrap(bootstrap, caseId, language));
        }

        [Export("resumeCase")]
        public string ResumeCase(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetNavigationFormForCase(caseId));
        }

        [Export("applyCase")]
        public string ApplyCase(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().ValidateBootstrapCaseAndCreateModels(caseId));
        }

        [Export("getFormForNavigation")]
        public string GetFormForNavigationUuid(string navigationUuid, string navigationIndex, string caseUuid, int lifeIndex)
        {
            return Response(() => {
                int res;
                int? navIndex;
                // navigationIndex arrives as text: "3" becomes 3, while null, empty or non-numeric
                // text becomes null and is passed on as no index.
                if (!int.TryParse(navigationIndex, out res)) {
                    navIndex = null;
                } else {
                    navIndex = res;
                }

                return GetInstance<ICaseManagementService>().GetFormDefinitionForLife(caseUuid, lifeIndex, navigationUuid, navIndex);
            });
        }

        [Export("getNavigationForLife")]
        public string GetNavigationForLife(string caseUuid, int lifeIndex)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetNavigationForLife(caseUuid, lifeIndex));
        }

        [Export("saveForm")]
        public string SaveForm(string caseNavigationJson, string caseUuid, int lifeIndex)
        {
            return Response(() => GetInstance<ICaseManagementService>().SaveCaseForm(caseUuid, lifeIndex, caseNavigationJson));
        }

        [Export("saveClosedCase")]
        public string SaveClosedCase(string caseUuid, int lifeIndex)
        {
            return Response(() => GetInstance<ICaseManagementService>().SaveClosedCase(caseUuid, lifeIndex));
        }

        [Export("processQuestions")]
        public string ProcessAnswers(string processQuestionModel, string caseUuid, int lifeIndex, string navigationUuid)
        {
            return Response(() => GetInstance<ICaseManagementService>().ProcessAnswers(processQuestionModel, caseUuid, lifeIndex, navigationUuid));
        }

        [Export("syncStart")]
        public string SyncStart()
        {
            return Response(() =>
            {
                // Clears the case cache when a chunked sync begins, as syncEnd and syncJson also
                // do before saving.
                GetInstance<ICaseManagementService>().ClearCache();
                var id = Guid.NewGuid();
                // The Guid text is the session id the client sends back to syncPush and syncEnd;
                // it names the stored parts of this upload.
                return id.ToString();
            });
        }

        [Export("syncPush")]
        public string SyncPush(Guid id, string chunk)
        {
            return Response(() =>
            {
                // Each push opens a new DbDataSource, whose first write starts at the size already
                // stored for this Guid, so chunks are appended in arrival order; disposing the
                // writer flushes the text into the stream as UTF-8 parts.
                using (var writer = OpenStream(id).ToStreamWriter())
                    writer.Write(chunk);
            });
        }

        [Export("syncEnd")]
        public string SyncEnd(Guid id)
        {
            return Response(() =>
            {
                GetInstance<ICaseManagementService>().ClearCache();
                // The new stream reads across every part stored under this Guid by the earlier
                // pushes.
                using (var stream = OpenStream(id))
                {
                    var reader = stream.ToStreamReader();
                    // The length limit passed is 104857600, that is 100 × 1024 × 1024, checked
                    // before the rulebase is deserialized.
                    InputLimitValidator.CheckInputLength(reader, 104857600L, "Rulebase");
                    return SaveRulebaseAndGetVersion(reader);
                }
            });
        }

        [Export("syncCleanup")]
        public string SyncCleanup()
        {
            // DbDataSource.Cleanup is passed as an Action, so the response carries no data; like
            // the other exports it still requires Startup to have run.
            return Response(DbDataSource.Cleanup);
        }

        [Export("syncJson")]
        public string SyncJson(string json)
        {
            return Response(() =>
            {
                // Here the limit applies to the string length in characters, and the rulebase is
                // read from memory rather than from stored parts.
                InputLimitValidator.CheckInputLength(json?.Length, 104857600L, "Rulebase");
                GetInstance<ICaseManagementService>().ClearCache();
                return SaveRulebaseAndGetVersion(new System.IO.StringReader(json));
            });
        }

        [Export("syncRulebaseFromPath")]
        public string SyncRulebaseFromPath(string path)
        {
            return Response(() =>
            {
                // The subclass supplies the reader for the path; it is disposed here once the
                // rulebase has been saved.
                using (var reader = GetTextReaderForPath(path))
                {
                    return SaveRulebaseAndGetVersion(reader);
                }
            });
        }

        /// <summary>
        /// Deserializes the rulebase, lets the preprocessor check it, saves it and logs the
        /// software info with the versions from Startup; GetFullVersion runs last, so the version
        /// it returns is read after that log call.
        /// </summary>
        protected virtual VersionInfo SaveRulebaseAndGetVersion(System.IO.TextReader reader)
        {
            var preProcessor = GetInstance<IRulebasePreprocessor>();
            var serializationService = GetInstance<IEngineSerializationService>();
            var result = serializationService.Deserialize<RulebaseSyncJsonModel>(reader);
            preProcessor.CheckRulebaseBeforeSync(result, serializationService);
            GetInstance<IRulebasePersistedService>().SaveRulebaseJson(result);
            GetInstance<ILoggingManagementService>().LogSoftwareInfo(uiVersion, apiVersion);
            return GetFullVersion();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Dispose all stream if main stream closed.")]
        private static DbStream OpenStream(Guid id)
        {
            // The data source ties the stream to the parts stored under id; nothing is read or
            // written until the stream is used.
            var adapter = new DbDataSource(new Identifier(id));
            var stream = DbStream.Open(adapter);
            return stream;
        }

        /// <summary>
        /// Resolves the service from the locator on every call; nothing is cached in the module.
        /// </summary>
        protected I GetInstance<I>() where I : class
        {
            return LocatorService.Instance<I>();
        }

        /// <summary>
        /// CheckState runs before f, so each data-returning export fails with the not-initialized
        /// error until Startup succeeds; that failure and any exception from f become an error
        /// result instead of propagating. The exports return this ApiResult as their string, so it
        /// converts implicitly to string.
        /// </summary>
        protected CommunicationProtocol.ApiResult Response<I>(Func<I> f, [CallerMemberName]string caller = null)
        {
            try
            {
                CheckState();
                return Success(f());
            }
            catch (Exception ex)
            {
                return HandleExceptionResult(ex);
            }
        }

        /// <summary>
        /// Action variant that reports success with no data; check is true for every caller except
        /// Startup.
        /// </summary>
        protected CommunicationProtocol.ApiResult Response(Action action, bool check = true, [CallerMemberName]string caller = null)
        {
            try
            {
                if (check)
                {
                    CheckState();
                }

                action();
                return Success();
            }
            catch (Exception ex)
            {
                return HandleExceptionResult(ex);
            }
        }

        private CommunicationProtocol.ApiResult HandleExceptionResult(Exception ex)
        {
            // The exception text goes to the subclass log first, so it is recorded even if
            // building or storing the error result fails afterwards; the null-conditional call
            // still returns the result when the locator yields no logging service.
            WriteToLog(ex.ToString());
            var result = Error(ex);
            var logService = LocatorService.GetInstanceSilent<ILoggingManagementService>();
            logService?.LogError(result.ApiErrorObject);
            return result;
        }

        protected VersionInfo GetFullVersion()
        {
            var latestSoftware = GetInstance<ILoggingPersistedService>().GetLatestSoftwareInfo();
            // Null when no software info has been stored yet; callers then send null data.
            if (latestSoftware == null)
            {
                return null;
            }

            return latestSoftware.ToApiResult();
        }

        protected void CheckState()
        {
            if (!isInitialized)
            {
                throw new MagnumNotInitializedException();
            }
        }

        /// <summary>
        /// Virtual so a subclass can shape the error and success results; the defaults defer to
        /// CommunicationProtocol.
        /// </summary>
        protected virtual CommunicationProtocol.ApiResult Error(Exception ex)
        {
            return CommunicationProtocol.Error(ex);
        }

        protected virtual CommunicationProtocol.ApiResult Success(object data = null)
        {
            return CommunicationProtocol.Success(data);
        }
    }


}
