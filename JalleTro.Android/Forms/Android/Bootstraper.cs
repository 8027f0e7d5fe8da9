/*
 * Fills the process-wide TinyIoC container with the app's services and points LocatorService at
 * it, so code resolving through the locator gets these registrations. Initialize first derives the
 * database path from the application context. It then registers connection info carrying the
 * encryption key from the startup options. Next it initializes the embedded SQLite library and
 * creates the Android data access. Only after that does it register repositories, persisted
 * services, engine processors, evaluators, tracking, logging and crypto services.
 * Module.InitializeWithOptions is the caller, and it passes its StartupOptions straight through.
 */
using System.IO;
using TinyIoC;
using JalleTro.Core;
using JalleTro.Engine.Wrapper;
using JalleTro.Engine;
using JalleTro.Engine.Evaluator;
using JalleTro.Engine.Interface;
using JalleTro.Engine.JS;
using JalleTro.Services;
using Common.Core.IoC;
using Common.Core.Repositories;
using Common.DataAccess;
using Common.DataAccess.Android;
using Common.Core;
using Common.Core.Extensions;
using JalleTro.Core.Android;
using JalleTro.Persistance.Repositories;

namespace JalleTro.Forms.Android
{
    public static class Bootstraper
    {
        /// <summary>
        /// GetDatabasePath resolves this name inside the app's private database directory.
        /// </summary>
        public const string DbName = "JALDERIX.db";

		public static void Initialize(StartupOptions opt)
		{
            var container = TinyIoCContainer.Current;
            // Wrapping the container here lets locator users such as Module.EraseDatabase resolve
            // from these registrations.
            LocatorService.LocatorInstance = new TinyServiceLocatorProvider(container);
            
			// This absolute path is shared by the connection info and the device info service, so
			// both refer to the same file.
			string path = global::Android.App.Application.Context.GetDatabasePath(DbName).AbsolutePath;

            var dataAccessProvider = new DbConnectionInfoProvider
            {
                FileName = Path.GetFileName(path),
                FilePath = path,
                EncryptionKey = opt.DbEncryptionKey,
            };
			container.Register<IDbConnectionInfoProvider>(dataAccessProvider);

            // Sets the encrypting SQLite provider before the first connection is opened.
            new LinkerPleasePleaseInclude();
            // A single data access object is built here. The factory registered below returns this
            // same object on every resolve.
            var dataAccess = new SQLiteDataAccessAndroid(dataAccessProvider);
            container.Register<IDataAccess>((c, s) => dataAccess);

            container.Register<IDbManager, DbManager>();
            
            // Given the database path so that GetDBSize reports this database file.
            container.Register<IDeviceInfoService>(new AndroidDeviceInfoService(path));

            container.Register<IRulebaseSyncRepository, RulebaseSyncRepository>();
            container.Register<IRulebasePersistedService, RulebasePersistedService>();

            container.Register<ICaseRepository, CaseRepository>();
            container.Register<ICasePersistedService, CasePersistedService>();

            // Calls with .AsSingleton() share one instance for the container's lifetime. State
            // held by these services, such as the case and answers contexts, is therefore shared
            // app-wide.
            container.Register<ICaseManagementService, CaseManagementService>()
                     .AsSingleton();

            container.Register<IConcurrentRulebaseLoader, ConcurrentRulebaseLoader>()
                     .AsSingleton();
            container.Register<ICaseContext, CaseContext>()
                     .AsSingleton();
            container.Register<IAnswersContext, AnswersContext>()
                     .AsSingleton();
            container.Register<IEngineSerializationService, EngineSerializationService>()
                     .AsSingleton();
            container.Register<IDataModelProcessor, DataModelProcessor>();
            container.Register<IBootstrapProcessor, BootstrapProcessor>()
                     .AsSingleton();
            container.Register<IBootstrapFormValidator, BootstrapFormValidator>();
            container.Register<IBootstrapProductValidator, BootstrapProductValidator>();
            container.Register<IDefinitionPropertiesValidator, DefinitionPropertiesValidator>();

            container.Register<IApplicationFormBuilder, ApplicationFormBuilder>().AsSingleton();
            container.Register<IUserMessagesResolver, UserMessagesResolver>();
            container.Register<IWidgetValidationService, WidgetValidationService>();
            container.Register<IDataModelLocator, DataModelLocator>().AsSingleton();
            container.Register<ISubmissionPackageBuilder, SubmissionPackageBuilder>();

            container.Register<ICalculationRuleEvaluator, CalculationRuleEvaluator>().AsSingleton();
            container.Register<IRuleEvaluator, GenericRuleEvaluator>().AsSingleton();
            container.Register<IJavaScriptExecutor, JSExecutor>().AsSingleton();
            container.Register<IConditionEvaluator, ConditionEvaluator>();
            container.Register<IConditionFormBuilder, ConditionFormBuilder>().AsSingleton();
            container.Register<ICondtionDependencyProcessor, ConditionDependencyProcessor>().AsSingleton();
            container.Register<IDrillDownProcessor, DrillDownProcessor>().AsSingleton();
            container.Register<IDisclosureDependencyProcessor, DisclosureDependencyProcessor>().AsSingleton();

            container.Register<IDuplicateAnswerProcessor, DuplicateAnswerProcessor>();
            container.Register<IDrillDownAnswerProcessor, DrillDownAnswerProcessor>().AsSingleton();
            container.Register<ICaseAnswerBuilderService, CaseAnswerBuilderService>();
            // Registered under their own concrete types rather than an interface, so they are
            // resolved by class.
            container.Register<CaseAnswerBuilderSingleLang>();
            container.Register<CaseAnswerBuilderMultilang>();

            container.Register<IFormModelProcessor, FormModelProcessor>();
            container.Register<IBootstrapFormBuilder, BootstrapFormBuilder>().AsSingleton();
            container.Register<IBootstrapFormProcessor, BootstrapFormProcessor>().AsSingleton();
            container.Register<IRulebasePreprocessor, RulebasePreprocessorBuilder>();

            container.Register<IDataModelPackageBuilder, DataModelPackageBuilder>().AsSingleton();

            container.Register<ITranslationService, TranslationService>().AsSingleton();
            container.Register<IDynamicTextInvalidator, DynamicTextInvalidator>().AsSingleton();
            container.Register<IConditionProcessor, ConditionProcessor>().AsSingleton();

			container.Register<ICaseChangesTracker, CaseChangesTracker>().AsSingleton();
            container.Register<IDataModelChangesTracker, DataModelChangesTracker>().AsSingleton();
			container.Register<IDataReuseProcessor, DataReuseProcessor>().AsSingleton();
			container.Register<ICopyAnswersService, CopyAnswersService>().AsSingleton();

		    // The logging repositories and services are all shared singletons.
		    container.Register<ILogDeviceRepository, LogDeviceRepository>().AsSingleton();
		    container.Register<ILogErrorRepository, LogErrorRepository>().AsSingleton();
		    container.Register<ILogMagnumInfoRepository, LogMagnumInfoRepository>().AsSingleton();

            container.Register<IDeviceSessionRepository, DeviceSessionRepository>().AsSingleton();

            container.Register<ILoggingPersistedService, LoggingPersistedSerivce>().AsSingleton();
            container.Register<ILoggingManagementService, LoggingManagementService>().AsSingleton();
            
		    container.Register<IApiErrorFactory, ApiErrorFactory>().AsSingleton();

            // The Android crypto implementation is bound here.
            container.Register<ICryptoService, AndroidCryptoService>().AsSingleton();
		}
        
        /// <summary>
        /// Forwards generic resolves to the wrapped TinyIoC container. T is limited to reference
        /// types.
        /// </summary>
        internal class TinyServiceLocatorProvider : IServiceLocator
        {
            readonly TinyIoCContainer container;

            public TinyServiceLocatorProvider(TinyIoCContainer container)
            {
                this.container = container;
            }

            public T Resolve<T>()
                where T : class
            {
                return container.Resolve<T>();
            }
        }
	}
}
