/*
 * Manages the lifecycle of a rule-driven application case. A case can be created from a bootstrap
 * payload or empty; after that the class validates bootstrap answers, serves navigation and form
 * definitions per life, runs posted answers through validation, data-model calculation and
 * conditions, and builds submission, data-model and export packages. Most public methods follow
 * one pattern: load the case through caseContext, resolve the rulebase matching the case's stored
 * RulebaseVersion, and delegate to a collaborator. Methods that change a case persist it through
 * SaveCaseModel, which writes to storage and then refreshes the cached case. Within
 * ProcessAnswers, SetAnswersContext must run first, because the later validation and processing
 * calls get no answers as arguments.
 */
using Common.Core;
using Common.Core.Extensions;
using Common.Core.Logging;
using JalleTro.Engine.Interface;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace JalleTro.Core
{
    /// <summary>
    /// Holds no mutable fields of its own; per-call state lives in caseContext and answersContext,
    /// which its public methods fill and read.
    /// </summary>
    public class CaseManagementService : ICaseManagementService
    {
        private readonly IBootstrapProcessor bootstrapService;
        private readonly IRulebasePersistedService rulebaseService;
        private readonly ICasePersistedService caseService;
        private readonly IApplicationFormBuilder formBuilder;
        private readonly IWidgetValidationService validationService;
        private readonly IEngineSerializationService serializer;
        private readonly IDataModelProcessor dataModelProcessor;
        private readonly ISubmissionPackageBuilder submissionBuilder;
        private readonly ICaseAnswerBuilder answerBuilder;
        private readonly IDrillDownAnswerProcessor drilldownAnswerProcessor;
        private readonly IFormModelProcessor formModelProcessor;
        private readonly IBootstrapFormBuilder bootstrapFormBuilder;
        private readonly IDataModelPackageBuilder dataModelPackageBuilder;
        private readonly IDuplicateAnswerProcessor duplicateAnswerProcessor;
        private readonly IConditionProcessor conditionProcessor;
        private readonly ICaseChangesTracker caseChangesTracker;
        /// <summary>
        /// Loads cases and rulebases and holds the cached current case and rulebase, which
        /// SaveCaseModel, ClearCache and DeleteCase update.
        /// </summary>
        private readonly ICaseContext caseContext;
        /// <summary>
        /// Shared holder for the posted answers, life index, navigation uuid, case and rulebase,
        /// filled by SetContextData before the processors run and read back in SaveCaseForm and
        /// ProcessAnswers.
        /// </summary>
        private readonly IAnswersContext answersContext;
        private readonly ILoggingPersistedService loggingPersistedService;
        /// <summary>
        /// Static, so every instance writes its timing lines through the same logger via
        /// CreateTimeTracker.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger<CaseManagementService>();

        public CaseManagementService(
            IBootstrapProcessor bootstrapService,
            IRulebasePersistedService rulebaseService,
            IEngineSerializationService serializer,
            ICasePersistedService caseService,
            IApplicationFormBuilder formBuilder,
            IWidgetValidationService validationService,
            IDataModelProcessor dataModelProcessor,
            ISubmissionPackageBuilder submissionBuilder,
            ICaseAnswerBuilder answerBuilder,
            IDrillDownAnswerProcessor drilldownAnswerProcessor,
            IFormModelProcessor formModelProcessor,
            IBootstrapFormBuilder bootstrapFormBuilder,
            IDataModelPackageBuilder dataModelPackageBuilder,
            IDuplicateAnswerProcessor duplicateAnswerProcessor,
            IConditionProcessor conditionProcessor,
            ICaseChangesTracker caseChangesTracker,
            ICaseContext caseContext,
            IAnswersContext answersContext,
            ILoggingPersistedService loggingPersistedService)
        {
            this.caseChangesTracker = caseChangesTracker;
            this.conditionProcessor = conditionProcessor;
            this.duplicateAnswerProcessor = duplicateAnswerProcessor;
            this.dataModelPackageBuilder = dataModelPackageBuilder;
            this.bootstrapFormBuilder = bootstrapFormBuilder;
            this.formModelProcessor = formModelProcessor;
            this.drilldownAnswerProcessor = drilldownAnswerProcessor;
            this.answerBuilder = answerBuilder;
            this.submissionBuilder = submissionBuilder;
            this.dataModelProcessor = dataModelProcessor;
            this.serializer = serializer;
            this.validationService = validationService;
            this.formBuilder = formBuilder;
            this.caseService = caseService;
            this.rulebaseService = rulebaseService;
            this.bootstrapService = bootstrapService;
            this.caseContext = caseContext;
            this.answersContext = answersContext;
            this.loggingPersistedService = loggingPersistedService;
        }

        /// <summary>
        /// The id check and rulebase lookup run before the time tracker starts, so an empty, too
        /// long or duplicate id throws without a timing log line. The navigation form is built
        /// before the case is saved, and it is returned only if the save succeeds.
        /// </summary>
        public HostApplicationFormModel StartCaseWithBootstrap(string bootstrapJson, string caseUuid, string language)
        {
            IRulebaseSyncResult syncResult = CheckNewCaseIdAndGetRulebase(caseUuid);

            using (CreateTimeTracker())
            {
                CaseModel caseModel = bootstrapService.CreateCaseModelFromBootstrap(bootstrapJson, caseUuid, language, syncResult);
                HostApplicationFormModel form = formBuilder.CreateFormNavigationForCase(caseModel, syncResult);

                SaveCaseModel(caseModel);

                return form;
            }
        }
        
        /// <summary>
        /// Unlike StartCaseWithBootstrap, the id check runs inside the using block, so failed calls
        /// are also timed, since Dispose runs when an exception leaves the block. The status "NEW"
        /// marks bootstrap mode, which GetNavigationFormForCase and
        /// ValidateBootstrapCaseAndCreateModels test for.
        /// </summary>
        public HostApplicationFormModel StartCaseWithoutBootstrap(string caseUuid, string language)
        {
            using (CreateTimeTracker())
            {
                IRulebaseSyncResult syncResult = CheckNewCaseIdAndGetRulebase(caseUuid);

                CaseModel caseModel = bootstrapService.CreateEmptyCaseModel(caseUuid, "NEW", language, syncResult);

                SaveCaseModel(caseModel);

                return bootstrapFormBuilder.CreateBootstrapFormForCase(caseModel, syncResult, formBuilder);
            }
        }

        /// <summary>
        /// Does nothing for a case whose status is anything but "NEW" (compared
        /// case-insensitively). The status itself is not changed here, so repeated calls on a case
        /// still marked "NEW" repeat the validation and save.
        /// </summary>
        public void ValidateBootstrapCaseAndCreateModels(string caseUuid)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);

            // Case only needs to be processed if it's a new bootstrap case!
            if (caseModel.CaseStatus.EqualsInsensitive("NEW"))
            {
                IRulebaseSyncResult syncResult = caseContext.GetRulebase(caseModel.RulebaseVersion);

                bootstrapService.ValidateBootstrapModels(caseModel, syncResult);

                // The returned form is discarded here; only the case model is saved afterwards.
                formBuilder.CreateFormNavigationForCase(caseModel, syncResult);

                // Points the case at the first life (index 0) once bootstrap validation has
                // passed.
                caseModel.LastLifeIndex = 0;

                SaveCaseModel(caseModel);
            }
        }

        /// <summary>
        /// shouldIncludeUuid is passed straight to the builder;
        /// GetCompositeSubmissionPackageForCase below differs only in the builder method it calls.
        /// </summary>
        public string GetSubmissionPackageForCase(string caseUuid, bool shouldIncludeUuid)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            IRulebaseSyncResult syncResult = caseContext.GetRulebase(caseModel.RulebaseVersion);
            return submissionBuilder.GetSubmissionForCaseModel(caseModel, syncResult, shouldIncludeUuid);
        }

        public string GetCompositeSubmissionPackageForCase(string caseUuid, bool shouldIncludeUuid)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            IRulebaseSyncResult syncResult = caseContext.GetRulebase(caseModel.RulebaseVersion);
            return submissionBuilder.GetCompositeSubmissionForCaseModel(caseModel, syncResult, shouldIncludeUuid);
        }

        /// <summary>
        /// Read-only: the case is loaded but never saved.
        /// </summary>
        public string GetDataModelForCase(string caseUuid)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            IRulebaseSyncResult syncResult = caseContext.GetRulebase(caseModel.RulebaseVersion);
            return dataModelPackageBuilder.GetDataModelPackageForCase(caseModel, syncResult);
        }

        public CaseAnswerModel GetCaseAnswers(string caseUuid)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            IRulebaseSyncResult syncResult = caseContext.GetRulebase(caseModel.RulebaseVersion);
            return answerBuilder.GetAnswersForCaseModel(caseModel, syncResult);
        }

        /// <summary>
        /// Needs no rulebase, unlike GetCaseAnswers, so the rulebase is not resolved.
        /// </summary>
        public CaseAnswerModel GetCaseStatus(string caseUuid)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            return answerBuilder.GetStatusForCaseModel(caseModel);
        }

        /// <summary>
        /// Limits are 100 for the status and 102400 for the user data. A null userData leaves the
        /// stored user data as it was, whereas SetUserData assigns whatever it receives.
        /// </summary>
        public void SetCaseStatus(string caseUuid, string caseStatus, string userData)
        {
            InputLimitValidator.CheckInputLength(caseStatus, 100L, "Case status");
            InputLimitValidator.CheckInputLength(userData, 102400L, "User data");
            CaseModel caseModel = caseContext.GetCase(caseUuid);

            caseModel.CaseStatus = caseStatus;

            if (userData != null)
            {
                caseModel.UserData = userData;
            }

            SaveCaseModel(caseModel);
        }

        public string GetUserData(string caseUuid)
        {
            return caseContext.GetCase(caseUuid).UserData;
        }

        /// <summary>
        /// Assigns userData even when it is null, replacing any stored value.
        /// </summary>
        public void SetUserData(string caseUuid, string userData)
        {
            InputLimitValidator.CheckInputLength(userData, 102400L, "User data");
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            caseModel.UserData = userData;

            SaveCaseModel(caseModel);
        }

        /// <summary>
        /// The compatibility check runs before the bootstrap branch, so an incompatible rulebase
        /// blocks both kinds of form. For other statuses the stored navigation models are enhanced
        /// per life against the rulebase and language rather than rebuilt.
        /// </summary>
        public HostApplicationFormModel GetNavigationFormForCase(string caseUuid)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            IRulebaseSyncResult syncResult = caseContext.GetRulebase(caseModel.RulebaseVersion);

            // If a different rulebase version with a different digest becomes active
            // an error is thrown:
            CheckRulebaseCompatibility(syncResult);

            // When in bootstrap mode (status is NEW) only the bootstrap questions must be shown
            if (caseModel.CaseStatus.EqualsInsensitive("NEW"))
            {
                return bootstrapFormBuilder.CreateBootstrapFormForCase(caseModel, syncResult, formBuilder);
            }

            return new HostApplicationFormModel
            {
                LastLifeIndex = caseModel.LastLifeIndex,
                Language = caseModel.Language,
                CaseId = caseModel.Uuid,
                LifeList = NavigationFormNormalizer.EnhanceLifeNavigationModels(caseModel.NavigationModels, syncResult, caseModel.Language, serializer),
            };
        }

        public NavigationModel GetNavigationForLife(string caseUuid, int lifeIndex)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            IRulebaseSyncResult syncResult = caseContext.GetRulebase(caseModel.RulebaseVersion);

            // Single throws InvalidOperationException when no navigation model, or more than one,
            // has the requested lifeIndex.
            NavigationModel navigationModel = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel;

            return NavigationFormNormalizer.EnhanceHostNavigationModels(
                navigationModel,
                syncResult,
                caseModel.Language,
                serializer,
                isRootNavigation: true);
        }


        /// <summary>
        /// navigationIndex is nullable and passed through unchanged to the form builder.
        /// </summary>
        public NavigationModel GetFormDefinitionForLife(string caseUuid, int lifeIndex, string navigationUuid, int? navigationIndex)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            IRulebaseSyncResult syncResult = caseContext.GetRulebase(caseModel.RulebaseVersion);

            NavigationModel form = formBuilder.GetFormDefinitionForLife(
                navigationUuid,
                navigationIndex,
                caseModel,
                syncResult,
                lifeIndex);

            // Ordinal, case-sensitive comparison; only the form with uuid "Bootstrap_Form" gets
            // the bootstrap filters applied.
            if (form.ApplicationFormUuid.Equals("Bootstrap_Form"))
            {
                bootstrapFormBuilder.ApplyFormFilters(form, caseModel, syncResult);
            }

            return form;
        }

        /// <summary>
        /// Drops both the cached rulebase and the cached case held by caseContext.
        /// </summary>
        public void ClearCache()
        {
            caseContext.SetCachedRulebase(null);
            caseContext.SetCachedCase(null);
        }


        /// <summary>
        /// Storage deletion happens first. The cache is cleared only when the cached case has the
        /// same uuid (case-insensitively), so a different cached case stays in place.
        /// </summary>
        public void DeleteCase(string caseUuid)
        {
            this.caseService.DeleteCase(caseUuid);

            // If the deleted case was cached it must be cleared from the cache as well
            if (caseContext.CurrentCaseModel != null &&
                caseContext.CurrentCaseModel.Uuid.EqualsInsensitive(caseUuid))
            {
                caseContext.SetCachedCase(null);
            }
        }

        /// <summary>
        /// Records the life being edited, runs the data model for the single navigation element
        /// described by navigationJson, then clears derived data before saving.
        /// </summary>
        public void SaveCaseForm(string caseUuid, int lifeIndex, string navigationJson)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);

            // When querying life forms we must store where we are because of incomplete case forms
            caseModel.LastLifeIndex = lifeIndex;

            IRulebaseSyncResult syncResult = caseContext.GetRulebase(caseModel.RulebaseVersion);

            FormNavigationElementModel parsedNavigationModel = serializer.DeserializeFormModel<FormNavigationElementModel>(navigationJson);
            var navigationUuid = parsedNavigationModel.Uuid;
            // Only a FormNavigationElementDrilldownModel carries a drilldown index; for any other
            // element type this is null, and null is what gets passed to ProcessCase and the form
            // lookup.
            var drilldownIndex = (parsedNavigationModel as FormNavigationElementDrilldownModel)?.DrilldownIndex;

            // Null is passed for the answers because this path saves a form rather than applying
            // posted answers.
            answersContext.SetContextData(null, lifeIndex, navigationUuid, caseModel, syncResult);

            dataModelProcessor.ProcessCase(navigationUuid, drilldownIndex);

            // Drilldown data is cleared for every form of the life, while answers are cleared only
            // on the form matching the navigation uuid and drilldown index.
            caseModel.FormModels[lifeIndex].ClearDDFs();
            caseModel.GetFormModelByUuidAndIndex(lifeIndex, navigationUuid, drilldownIndex)
                .ClearAnswers(answersContext, serializer);

            // Saves the case model held by answersContext, which is the one placed there by
            // SetContextData above.
            SaveCaseModel(answersContext.CaseModel);
        }

        /// <summary>
        /// Persists only the life index through UpdateCaseLifeIndex rather than a full
        /// SaveCaseModel, and also sets it on the loaded case model.
        /// </summary>
        public void SaveClosedCase(string caseUuid, int lifeIndex)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            caseModel.LastLifeIndex = lifeIndex;
            caseService.UpdateCaseLifeIndex(caseUuid, lifeIndex);
        }

        /// <summary>
        /// The order matters. First the answers are validated, then duplicates are handled, then
        /// the data model and calculation queue run. Conditions and drilldowns are evaluated on the
        /// result, the form models are updated, and finally the changes are recorded against the
        /// snapshot taken at the start.
        /// </summary>
        public IList<ProcessQuestionModel> ProcessAnswers(string requestJson, string caseUuid, int lifeIndex, string navigationUuid)
        {
            this.SetAnswersContext(caseUuid, requestJson, lifeIndex, navigationUuid);

            // Taken before any processor runs, so WriteChangesForEndState below has the untouched
            // starting state to pair with.
            caseChangesTracker.SaveInitialState();

            validationService.ValidateQuestions();
            // The duplicate ids found by section validation are the input for
            // duplicateAnswerProcessor.
            IList<DuplicateValidationModel> duplicateIds = validationService.ValidateSections();

            duplicateAnswerProcessor.ProcessAnswers(duplicateIds, dataModelProcessor);

            dataModelProcessor.ProcessAnswers();
            dataModelProcessor.ProcessCalculationQueue();

            // If conditions execute actions the calc queue must be run again
            bool queryDataModelAgain = conditionProcessor.EvaluateConditionsForQuestions(dataModelProcessor, formBuilder);
            // This is a separate statement, so drilldown processing runs even when the conditions
            // already returned true; the calculation queue is then run again at most once.
            queryDataModelAgain |= drilldownAnswerProcessor.ProcessAnswers(formBuilder);
            if (queryDataModelAgain)
            {
                dataModelProcessor.ProcessCalculationQueue();
            }

            formModelProcessor.ProcessAnswers();

            caseChangesTracker.WriteChangesForEndState();

            // Returns the answer list read back from answersContext, not the local variable from
            // SetAnswersContext.
            return answersContext.Answers;
        }

        private void SetAnswersContext(string caseUuid, string requestJson, int lifeIndex, string navigationUuid)
        {
            CaseModel caseModel = caseContext.GetCase(caseUuid);
            IRulebaseSyncResult syncResult = caseContext.GetRulebase(caseModel.RulebaseVersion);
            // Uses JsonConvert with default settings, whereas navigation JSON and case models go
            // through the engine serializer.
            IList<ProcessQuestionModel> answers = JsonConvert.DeserializeObject<IList<ProcessQuestionModel>>(requestJson);

            answersContext.SetContextData(answers, lifeIndex, navigationUuid, caseModel, syncResult);
        }

        /// <summary>
        /// Checks run in a fixed order. An empty or null id throws EmptyCaseIdException before any
        /// storage lookup. Next the length limit of 100 is checked, then DuplicateCaseIdException
        /// is thrown for an existing id. Only after that is the current rulebase resolved and
        /// checked for compatibility.
        /// </summary>
        private IRulebaseSyncResult CheckNewCaseIdAndGetRulebase(string caseUuid)
        {
            if (string.IsNullOrEmpty(caseUuid))
            {
                throw new EmptyCaseIdException();
            }

            InputLimitValidator.CheckInputLength(caseUuid, 100L, "Case Id");

            if (caseService.CaseWithUuidExists(caseUuid))
            {
                throw new DuplicateCaseIdException(caseUuid);
            }

            // If GetVersion returns null, a null version is passed to GetRulebase.
            IRulebaseSyncResult syncResult = caseContext.GetRulebase(rulebaseService.GetVersion()?.RulebaseVersion);
            CheckRulebaseCompatibility(syncResult);
            return syncResult;
        }

        private void CheckRulebaseCompatibility(IRulebaseSyncResult syncResult)
        {
            if (!syncResult.IsRulebaseCompatible())
            {
                // Error code "030", with the rulebase name and version also supplied as Parameters
                // alongside the message text.
                throw new MalformedRulebaseException("030", $"Incompatible rulebase! Please resync the latest rulebase with the same name ('{syncResult.RulebaseName}') and version ('{syncResult.RulebaseVersion}') before trying again.")
                {
                    Parameters = new [] { syncResult.RulebaseName, syncResult.RulebaseVersion }
                };
            }
        }

        /// <summary>
        /// Storage is written first; if SaveCase throws, the cached case is not replaced.
        /// </summary>
        private void SaveCaseModel(CaseModel caseModel)
        {
            caseService.SaveCase(caseModel);
            caseContext.SetCachedCase(caseModel);
        }

        /// <summary>
        /// CallerMemberName supplies the calling method's name, so a call from
        /// StartCaseWithoutBootstrap logs "StartCaseWithoutBootstrap takes: 42 ms".
        /// </summary>
        private IDisposable CreateTimeTracker([CallerMemberName] string caller = null)
        {
            return new TimeTracker(Logger, caller);
        }

        public CaseModel GetCase(string caseUuid)
        {
            return caseContext.GetCase(caseUuid);
        }

        #region Case Import/Export

        /// <summary>
        /// Reads the case and its header directly from caseService, bypassing the cached case in
        /// caseContext. The case model is serialized with default JsonConvert settings and
        /// Base64-encoded, and the engine version comes from the latest logged software info.
        /// </summary>
        public CaseExportObject ExportCase(string caseUuid)
        {
            if (string.IsNullOrEmpty(caseUuid))
            {
                throw new EmptyCaseIdException();
            }

            CaseModel caseModel = this.caseService.GetCaseByUuid(caseUuid);
            if (caseModel == null)
            {
                throw new CaseNotFoundException(caseUuid);
            }

            CaseHeader header = this.caseService.GetCaseHeader(caseUuid);

            string apiVersion = this.loggingPersistedService.GetLatestSoftwareInfo().ApiVersion;

            return new CaseExportObject
            {
                CaseId = header.Uuid,
                Status = header.CaseStatus,
                CreationDate = header.CreateDate,
                UpdateDate = header.UpdateDate,
                EngineVersion = apiVersion,
                CaseModel = JsonConvert.SerializeObject(caseModel).ConvertToBase64()
            };
        }

        /// <summary>
        /// The payload is decoded with the steps of ExportCase reversed. Checks then run in order:
        /// the uuid inside the case model must equal CaseId, an existing case blocks the import
        /// unless overwrite is true, and the referenced rulebase uuid must exist.
        /// </summary>
        public void ImportCase(string importJson, bool overwrite)
        {
            CaseExportObject exportObject = JsonConvert.DeserializeObject<CaseExportObject>(importJson);
            string caseModelJsonString = exportObject.CaseModel.ConvertFromBase64();
            // The decoded case JSON is read back through the engine serializer, although
            // ExportCase wrote it with JsonConvert.
            CaseModel caseModel = this.serializer.DeserializeCaseModel<CaseModel>(caseModelJsonString);

            if (exportObject.CaseId != caseModel.Uuid)
            {
                throw new CaseImportIdMismatchException(caseModel.Uuid, exportObject.CaseId);
            }
            if (this.caseService.CaseWithUuidExists(exportObject.CaseId) && !overwrite)
            {
                throw new DuplicateCaseIdException(exportObject.CaseId);
            }
            if (!this.rulebaseService.CheckRulebaseExists(caseModel.RulebaseUuid))
            {
                throw new RulebaseNotFoundException(caseModel.RulebaseUuid);
            }

            // Only the two dates are copied onto the new header; CaseId and Status from the export
            // object are not set here.
            CaseHeader header = new CaseHeader
            {
                CreateDate = exportObject.CreationDate,
                UpdateDate = exportObject.UpdateDate,
            };

            this.caseService.ImportCase(header, caseModel, overwrite);
        }

        #endregion
    }

    /// <summary>
    /// Times the span between construction and Dispose; meant to be used in a using block, as
    /// CreateTimeTracker does.
    /// </summary>
    public class TimeTracker : IDisposable
    {
        private readonly ILogger logger;
        private readonly string caller;
        private readonly Stopwatch sw = new Stopwatch();

        public TimeTracker(ILogger logger, [CallerMemberName] string caller = null)
        {
            this.logger = logger;
            this.caller = caller;
            // The stopwatch starts in the constructor, so the measured time includes everything up
            // to Dispose.
            sw.Start();
        }

        public void Dispose()
        {
            sw.Stop();
            // Logged at Warn level for every call, whatever the duration; disposing twice writes a
            // second line.
            logger.Warn($"{caller} takes: {sw.ElapsedMilliseconds} ms");
        }
    }
}
