/*
 * Generic singleton base for the native module that the JS bridge calls. Each exported method
 * hands its work as a lambda to a Response overload. That overload checks startup state (except
 * for Startup), wraps the result, and turns any exception into a logged error result. The result
 * then converts to a JSON string. Startup must run first to set the versions, initialize the
 * platform and set isInitialized. Rulebase uploads either go chunk by chunk through syncStart,
 * syncPush and syncEnd on a Guid-keyed DbStream, or arrive whole through syncJson or
 * syncRulebaseFromPath. Every path ends in SaveRulebaseAndGetVersion.
 */
using Common.Core;
using Common.Core.Extensions;
using JalleTro.Domain;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using JalleTro.Exceptions;
using Common.Core.IoC;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions.Exceptions;
using JalleTro.Services;
using static JalleTro.Core.CommunicationProtocol;

namespace JalleTro.Core
{
    public abstract class BaseModule<T> where T : class, new()
    {
        /// <summary>
        /// Upper bound for an uploaded rulebase: 104857600 = 100 × 1024 × 1024. syncEnd and
        /// syncJson check it before the rulebase is parsed.
        /// </summary>
        private const long MaxRulebaseSize = 104857600;

        /// <summary>
        /// Becomes true only at the end of a successful Startup. While it is false, CheckState
        /// throws for every call that runs the check.
        /// </summary>
        protected bool isInitialized;
        /// <summary>
        /// Both versions are captured during Startup and reused by EraseData and
        /// SaveRulebaseAndGetVersion when they write log records.
        /// </summary>
        private string uiVersion;
        private string apiVersion;
        /// <summary>
        /// Shared by all callers through Instance(). There is one static field per closed generic
        /// type T.
        /// </summary>
        private static T instance;

        #region Abstract
        /// <summary>
        /// Platform hooks: the application version read at startup, initialization with the parsed
        /// options, jailbreak detection, database erasure, opening a rulebase file together with a
        /// hash string, and writing to the platform log.
        /// </summary>
        protected abstract string GetApplicationVersion();
        protected abstract void InitializeWithOptions(StartupOptions startupOptions);
        protected abstract bool IsJailbroken();
        protected abstract void EraseDatabase();
        protected abstract (string Hash, TextReader Reader) GetTextReaderForPath(string path);
        protected abstract void WriteToLog(string logText);
        #endregion Abstract

        #region Protected
        /// <summary>
        /// Creates the T on the first call and returns that same object afterwards. The new()
        /// constraint is what allows construction here.
        /// </summary>
        public static T Instance()
        {
            if (instance == null)
            {
                instance = new T();
            }
            return instance;
        }

        /// <summary>
        /// Virtual so a platform subclass can parse the startup JSON differently. The default maps
        /// it straight onto StartupOptions.
        /// </summary>
        protected virtual StartupOptions DeserializeStartupOptions(string startupJson)
        {
            return JsonConvert.DeserializeObject<StartupOptions>(startupJson);
        }
        #endregion Protected

        #region Called from JS
        /* these methods are menthods which can be called by js, parameters are sent trough bridges ex. Android.js*/
        [Export("startup")]
        public string Startup(string startupJson)
        {
            // Uses the Action overload with check set to false, because CheckState would reject
            // this call while isInitialized is still false.
            return Response(() =>
            {
                // A repeated startup reports success without rerunning initialization or changing
                // the stored versions.
                if (isInitialized)
                {
                    // prevent multiple startup
                    return;
                }

                // Throws MissingDbKeyException for empty JSON or a missing key, before any
                // initialization or logging happens.
                var startupOptions = ResolveStartupOptions(startupJson);
                uiVersion = startupOptions.UiVersion;
                apiVersion = GetApplicationVersion();
                WriteToLog("API: Startup initiated");
                InitializeWithOptions(startupOptions);
                // Startup is logged before the jailbreak test, so a rejected device still leaves a
                // startup record. The exception then skips setting isInitialized, so every later
                // checked call fails as not initialized.
                GetInstance<ILoggingManagementService>().LogStartup(uiVersion, apiVersion);
                if (IsJailbroken())
                {
                    throw new JailbrokenDeviceException();
                }
                // Background loading starts only when a rulebase version is already stored. The
                // task is not awaited, so Startup returns before loading ends, and a failure
                // inside it does not reach this response.
                if (GetInstance<IRulebasePersistedService>().GetVersion() != null)
                {
                    // Init concurrent rulebase loading - fast app startup!
#pragma warning disable CS4014
                    Task.Run(async () =>
                    {
                        await GetInstance<IConcurrentRulebaseLoader>().InitLatestRulebaseLoading();
                    });

#pragma warning restore CS4014
                }
                isInitialized = true;
            }, false, nameof(Startup));
        }

        [Export("getVersion")]
        public string GetVersion()
        {
            // GetFullVersion yields null before any software info is recorded. Success then
            // carries null data, and the serializer settings leave the Data key out.
            return Response(()  => GetFullVersion(), nameof(GetVersion));
        }

        [Export("getLanguages")]
        public string GetLanguages()
        {
            return Response(()  => GetInstance<IRulebasePersistedService>().GetLatestRulebaseLanguages(), nameof(GetLanguages));
        }

        [Export("copyLifeAnswers")]
        public string CopyLifeAnswers(string lifeExternalId, string sourceCaseId, string targetCaseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().CopyAnswers(sourceCaseId, targetCaseId, lifeExternalId), nameof(CopyLifeAnswers));
        }

        [Export("updateCaseBootstrap")]
        public string UpdateCaseBootstrap(string caseId, string bootstrapJson)
        {
            return Response(() => GetInstance<ICaseManagementService>().UpdateCaseBootstrap(caseId, bootstrapJson), nameof(UpdateCaseBootstrap));
        }

        [Export("getSubmitPackage")]
        public string GetSubmitPackage(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetSubmissionPackageForCase(caseId, true), nameof(GetSubmitPackage));
        }

        [Export("getSubmitPackageWithoutUuid")]
        public string getSubmitPackageWithoutUuid(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetSubmissionPackageForCase(caseId, false), nameof(getSubmitPackageWithoutUuid));
        }

        [Export("getCompositeSubmitPackage")]
        public string GetCompositeSubmitPackage(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetCompositeSubmissionPackageForCase(caseId, true), nameof(GetCompositeSubmitPackage));
        }

        [Export("getCompositeSubmitPackageWithoutUuid")]
        public string GetCompositeSubmitPackageWithoutUuid(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetCompositeSubmissionPackageForCase(caseId, false), nameof(GetCompositeSubmitPackageWithoutUuid));
        }

        [Export("getCaseAnswers")]
        public string GetCaseAnswers(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetCaseAnswers(caseId), nameof(GetCaseAnswers));
        }

        [Export("getCaseAnswersMultilang")]
        public string GetCaseAnswersMultilang(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetCaseAnswersMultilang(caseId), nameof(GetCaseAnswersMultilang));
        }

        [Export("getCaseDataModel")]
        public string GetCaseDataModel(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetDataModelForCase(caseId), nameof(GetCaseDataModel));
        }

        [Export("getCaseStatus")]
        public string GetCaseStatus(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetCaseStatus(caseId), nameof(GetCaseStatus));
        }

        [Export("getUserData")]
        public string GetUserData(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetUserData(caseId), nameof(GetUserData));
        }

        [Export("getLogRecords")]
        public string GetLogRecords()
        {
            return Response(() => GetInstance<ILoggingManagementService>().GetAllLogRecords(), nameof(GetLogRecords));
        }

        [Export("saveLogRecord")]
        public string SaveLogRecord(string message, string code, string stackTrace)
        {
            // When the logging service returns null for the saved UI error, a simple API error
            // built from the UI's code and message is returned instead. Either way it goes back as
            // success data.
            return Response(() => LocatorService.GetInstanceSilent<ILoggingManagementService>().SaveErrorFromUI(message, code, stackTrace) ?? ApiErrorFactory.ConstructSimpleApiError(new MagnumUIException(code, message), stackTrace), nameof(SaveLogRecord));
        }

        [Export("setCaseStatus")]
        public string SetCaseStatus(string caseId, string caseStatus, string userData)
        {
            // Wrapped as an Action, so the response carries only success or an error and no data.
            return Response(() =>
            {
                GetInstance<ICaseManagementService>().SetCaseStatus(caseId, caseStatus, userData);
            }, true, nameof(SetCaseStatus));
        }

        [Export("setUserData")]
        public string SetUserData(string caseId, string userData)
        {
            return Response(() =>
            {
                GetInstance<ICaseManagementService>().SetUserData(caseId, userData);
            }, true, nameof(SetUserData));
        }

        [Export("eraseData")]
        public string EraseData()
        {
            return Response(() =>
            {
                // Order matters. The database is erased first; then the background loader and the
                // case cache are reset, so nothing from the old data stays in memory. Last,
                // startup is logged again with the stored versions so the emptied database holds a
                // startup record.
                EraseDatabase();
                GetInstance<IConcurrentRulebaseLoader>().Reset();
                GetInstance<ICaseManagementService>().ClearCache();
                GetInstance<ILoggingManagementService>().LogStartup(uiVersion, apiVersion);
            }, true, nameof(EraseData));
        }

        [Export("getCases")]
        public string GetCases()
        {
            return Response(() => GetInstance<ICasePersistedService>().GetCaseHeaders(), nameof(GetCases));
        }

        [Export("deleteCase")]
        public string DeleteCase(string caseId)
        {
            // Passing the check flag selects the Action overload, since the Func overload takes no
            // such argument. Any value DeleteCase returns is therefore dropped, and only success
            // or an error goes back.
            return Response(() => GetInstance<ICaseManagementService>().DeleteCase(caseId), true, nameof(DeleteCase));
        }

        [Export("exportCase")]
        public string ExportCase(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().ExportCase(caseId), nameof(ExportCase));
        }

        [Export("importCase")]
        public string ImportCase(string importJson, bool overwrite)
        {
            // Same as deleteCase: the three-argument call binds to the Action overload, so the
            // import result is not returned to the UI.
            return Response(() => GetInstance<ICaseManagementService>().ImportCase(importJson, overwrite), true, nameof(ImportCase));
        }

        [Export("startCase")]
        public string StartCaseWithBootstrap(string bootstrap, string caseId, string language)
        {
            return Response(() => GetInstance<ICaseManagementService>().StartCaseWithBootstrap(bootstrap, caseId, language, null), nameof(StartCaseWithBootstrap));
        }

        [Export("resumeCase")]
        public string ResumeCase(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetNavigationFormForCase(caseId), nameof(ResumeCase));
        }

        [Export("applyCase")]
        public string ApplyCase(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().ValidateBootstrapCaseAndCreateModels(caseId), true, nameof(ApplyCase));
        }

        [Export("getFormForNavigation")]
        public string GetFormForNavigationUuid(string navigationUuid, string navigationIndex, string caseId, int lifeIndex)
        {
            // A navigationIndex that is null or not an integer becomes null instead of failing.
            // For example, "3" gives 3 and "" gives null.
            return Response(() => GetInstance<ICaseManagementService>().GetFormDefinitionForLife(caseId, lifeIndex, navigationUuid, int.TryParse(navigationIndex, out var data) ? data : (int?) null), nameof(GetFormForNavigationUuid));
        }

        [Export("getReferenceData")]
        public string GetReferenceData(string questionLocator, string navigationUuid, string caseId, int lifeIndex)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetReferenceData(questionLocator, navigationUuid, caseId, lifeIndex), nameof(GetReferenceData));
        }

        [Export("getNavigationForLife")]
        public string GetNavigationForLife(string caseId, int lifeIndex)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetNavigationForLife(caseId, lifeIndex), nameof(GetNavigationForLife));
        }

        [Export("getTranslations")]
        public string GetTranslations(string caseId)
        {
            return Response(() => GetInstance<ICaseManagementService>().GetTranslations(caseId), nameof(GetTranslations));
        }

        [Export("saveForm")]
        public string SaveForm(string caseNavigationJson, string caseId, int lifeIndex)
        {
            return Response(() => GetInstance<ICaseManagementService>().SaveCaseForm(caseId, lifeIndex, caseNavigationJson), true, nameof(SaveForm));
        }

        [Export("saveClosedCase")]
        public string SaveClosedCase(string caseId, int lifeIndex)
        {
            return Response(() => GetInstance<ICaseManagementService>().SaveClosedCase(caseId, lifeIndex), true, nameof(SaveClosedCase));
        }

        [Export("processQuestions")]
        public string ProcessAnswers(string processQuestionModel, string caseId, int lifeIndex, string navigationUuid)
        {
            return Response(() => GetInstance<ICaseManagementService>().ProcessAnswers(processQuestionModel, caseId, lifeIndex, navigationUuid), nameof(ProcessAnswers));
        }

        [Export("syncStart")]
        public string SyncStart()
        {
            // Clears the case cache and gives the UI a fresh Guid that names this upload session.
            // The same Guid has to be passed to every syncPush and to syncEnd so they address the
            // same stored data.
            return Response(() =>
            {
                GetInstance<ICaseManagementService>().ClearCache();
                return Guid.NewGuid().ToString();
            }, nameof(SyncStart)); 
        }

        [Export("syncPush")]
        public string SyncPush(Guid id, string chunk)
        {
            return Response(() =>
            {
                // Each push opens a new DbStream over the data source for this Guid and writes the
                // chunk text through a stream writer. The bytes reach the data source through
                // DbStream.Write, which hands each non-empty buffer on as one blob.
                using (var s = OpenStream(id).ToStreamWriter())
                {
                    s.Write(chunk);                    
                }                
            }, true, nameof(SyncPush));
        }

        [Export("syncEnd")]
        public string SyncEnd(Guid id)
        {
            return Response(() =>
            {
                GetInstance<ICaseManagementService>().ClearCache();
                // The case cache is cleared first. Everything pushed under this Guid is then read
                // back as one sequential stream, and its size is checked against MaxRulebaseSize
                // before the rulebase is deserialized.
                using (var s = OpenStream(id))
                {
                    var reader = s.ToStreamReader();
                    InputLimitValidator.CheckInputLength(reader, MaxRulebaseSize, "Rulebase");
                    return SaveRulebaseAndGetVersion(reader);
                }
            }, nameof(SyncEnd));
        }

        [Export("syncCleanup")]
        public string SyncCleanup()
        {
            return Response(DbDataSource.Cleanup, true, nameof(SyncCleanup));
        }

        [Export("syncJson")]
        public string SyncJson(string json)
        {
            return Response(() =>
            {
                // json?.Length passes null for a null argument, so no NullReferenceException is
                // raised here. The length check happens before the cache is cleared.
                InputLimitValidator.CheckInputLength(json?.Length, MaxRulebaseSize, "Rulebase");
                GetInstance<ICaseManagementService>().ClearCache();
                // The whole JSON is already in memory, so it is wrapped in a StringReader to share
                // the same save path as the other uploads.
                return SaveRulebaseAndGetVersion(new StringReader(json));
            }, nameof(SyncJson));
        }

        [Export("syncRulebaseFromPath")]
        public string SyncRulebaseFromPath(string path)
        {
            // The lambda returns a value, so this binds to the Func overload, which always runs
            // CheckState. The caller name is filled in by the compiler.
            return Response(() =>
            {
                // The platform returns a reader for the path plus a hash string, which is later
                // logged with the software info. The using block disposes the reader even when
                // saving throws.
                var (hash, reader) = GetTextReaderForPath(path);
                using (reader)
                {
                    GetInstance<ICaseManagementService>().ClearCache();
                    return SaveRulebaseAndGetVersion(reader, hash);
                }
            });
        }

        /// <summary>
        /// Replaces the stored rulebase and returns the resulting version. The concurrent loader is
        /// reset first so a background load of the previous rulebase does not keep running; a load
        /// in progress is only noted in the log. The input is deserialized, checked, preprocessed
        /// and saved in that order. Software info is then logged with the hash, which is null
        /// unless the path sync supplied one, and GetFullVersion reads that newest software info
        /// back.
        /// </summary>
        protected virtual VersionInfo SaveRulebaseAndGetVersion(TextReader reader, string rulebaseHash = null)
        {
            var loader = GetInstance<IConcurrentRulebaseLoader>();
            if (loader.IsLoading())
            {
                var method = CommonExtensions.GetApiMethodName();
                WriteToLog($"API call '{method}' requested to cancel rulebase loading");
            }
            loader.Reset();
            var preprocessor = GetInstance<IRulebasePreprocessor>();
            var engineJsonSerializer = GetInstance<IEngineSerializationService>();
            var input = engineJsonSerializer.Deserialize<RulebaseSyncJsonModel>(reader);
            // If the check throws, preprocessing and saving are never reached and the exception
            // becomes an error result.
            preprocessor.CheckRulebaseBeforeSync(input, engineJsonSerializer);
            preprocessor.PreprocessRulebaseBeforeSync(input, engineJsonSerializer);
            GetInstance<IRulebasePersistedService>().SaveRulebaseJson(input);
            GetInstance<ILoggingManagementService>().LogSoftwareInfo(uiVersion, apiVersion, rulebaseHash);
            return GetFullVersion();
        }

        private static DbStream OpenStream(Guid id)
        {
            // Wraps the Guid in an Identifier, so calls with the same Guid open a data source with
            // the same identifier.
            var db = new DbDataSource(new Identifier(id));
            return DbStream.Open(db);
        }

        /// <summary>
        /// Get instance from locator service
        /// </summary>
        /// <typeparam name="I">interface which impements the service</typeparam>
        protected I GetInstance<I>() where I : class
        {
            // Resolved from LocatorService on every call; nothing is cached in this class.
            return LocatorService.Instance<I>();
        }

        /// <summary>
        /// Always runs CheckState, then wraps the returned value as success data. Any exception,
        /// including the not-initialized one, becomes an error result instead of propagating to the
        /// bridge.
        /// </summary>
        protected virtual ApiResult Response<I>(Func<I> f, [CallerMemberName] string caller = null)
        {
            try
            {
                CheckState();
                return Success(f());
            }
            catch (Exception e)
            {                
                return HandleExceptionResult(e);
            }
        }

        /// <summary>
        /// The check flag lets Startup skip CheckState. On success no data is attached.
        /// </summary>
        protected virtual ApiResult Response(Action action, bool check = true, [CallerMemberName] string caller = null)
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
            catch (Exception e)
            {                
                return HandleExceptionResult(e);
            }
        }

        private ApiResult HandleExceptionResult(Exception ex)
        {
            // Writes the full exception text to the platform log and builds the error result. It
            // then stores the error object through the logging service when one can be resolved;
            // the null-conditional call skips storage otherwise.
            WriteToLog(ex.ToString());
            var error = Error(ex);
            LocatorService.GetInstanceSilent<ILoggingManagementService>()?.LogError(error.ApiErrorObject);

            return error;
        }

        protected VersionInfo GetFullVersion()
        {
            // Returns null when no software info has been stored yet.
            var softInfoModel = GetInstance<ILoggingPersistedService>().GetLatestSoftwareInfo();
            return softInfoModel?.ToApiResult();
        }

        protected void CheckState()
        {
            if (!isInitialized)
            {
                throw new MagnumNotInitializedException();
            }

        }

        /// <summary>
        /// Virtual so a subclass can shape the envelope; the defaults forward to
        /// CommunicationProtocol.
        /// </summary>
        protected virtual ApiResult Error(Exception ex)
        {
            return CommunicationProtocol.Error(ex);
        }
        protected virtual ApiResult Success(object data = null)
        {
            return CommunicationProtocol.Success(data);
        }

        private StartupOptions ResolveStartupOptions(string startupJson)
        {
            // An empty JSON string and a missing or empty DbEncryptionKey are both reported as
            // MissingDbKeyException.
            if (string.IsNullOrEmpty(startupJson))
            {
                throw new MissingDbKeyException();
            }

            var startupOptions = DeserializeStartupOptions(startupJson);

            if (string.IsNullOrEmpty(startupOptions.DbEncryptionKey))
            {
                throw new MissingDbKeyException();
            }

            return startupOptions;
        }
        #endregion Called from JS
    }
}
