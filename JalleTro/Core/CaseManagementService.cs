/*
 * Manages a case from creation to export: it starts cases from a bootstrap JSON or empty, serves
 * their forms, answers and packages, runs submitted answers through a fixed chain of processors,
 * saves forms, copies answers between cases, rebuilds a case under a new bootstrap, and exports
 * and imports cases. Almost every public method loads the case with caseContext.GetCase, loads its
 * rulebase with that case's RulebaseVersion and RulebaseUuid, and passes both to one injected
 * builder or processor. Writes go through SaveCaseModel, which persists the case and then caches
 * it in caseContext. ProcessAnswers and SaveCaseForm first fill the shared answersContext and then
 * let the processors work on it. Copying answers and bootstrap updates hand this service's own
 * ProcessAnswers, GetFormDefinitionForLife, SaveCaseForm and SaveCaseModel to the copy service as
 * callbacks.
 */
using Common.Core;
using Common.Core.Extensions;
using Common.Core.Logging;
using Common.Core.Repositories;
using JalleTro.Engine;
using JalleTro.Engine.Interface;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace JalleTro.Core
{
    /// <summary>
    /// Holds no case data in fields of its own; the current case and rulebase sit in caseContext,
    /// and the answers being processed sit in answersContext.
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
        private readonly ICaseAnswerBuilderService answerBuilder;
        private readonly IDrillDownAnswerProcessor drilldownAnswerProcessor;
        private readonly IFormModelProcessor formModelProcessor;
        private readonly IBootstrapFormBuilder bootstrapFormBuilder;
        private readonly IDataModelPackageBuilder dataModelPackageBuilder;
        private readonly IDuplicateAnswerProcessor duplicateAnswerProcessor;
        private readonly IConditionProcessor conditionProcessor;
        private readonly ICaseChangesTracker caseChangesTracker;
        /// <summary>
        /// Source of cases and rulebases for most methods; SaveCaseModel, DeleteCase, ImportCase
        /// and ClearCache each set or clear its cached case to match what they did in storage.
        /// </summary>
        private readonly ICaseContext caseContext;
        /// <summary>
        /// Filled by SetAnswersContext or SaveCaseForm before the processors run; ProcessAnswers
        /// returns the Answers list it holds at the end.
        /// </summary>
        private readonly IAnswersContext answersContext;
        private readonly ILoggingPersistedService loggingPersistedService;
        private readonly IDataReuseProcessor dataReuseProcessor;
        private readonly ICopyAnswersService copyAnswersService;

        private static readonly ILogger Logger = LogManager.GetLogger<CaseManagementService>();

        private readonly IDataAccess dataAccess;

        /// <summary>
        /// Lock for ProcessAnswers
        /// </summary>
        private static readonly object processAnswersLock = new object();

        /// <summary>
        /// Only stores the dependencies; nothing is called or checked here.
        /// </summary>
        public CaseManagementService(
            IBootstrapProcessor bootstrapService,
            IRulebasePersistedService rulebaseService,
            IEngineSerializationService serializer,
            ICasePersistedService caseService,
            IApplicationFormBuilder formBuilder,
            IWidgetValidationService validationService,
            IDataModelProcessor dataModelProcessor,
            ISubmissionPackageBuilder submissionBuilder,
            ICaseAnswerBuilderService answerBuilder,
            IDrillDownAnswerProcessor drilldownAnswerProcessor,
            IFormModelProcessor formModelProcessor,
            IBootstrapFormBuilder bootstrapFormBuilder,
            IDataModelPackageBuilder dataModelPackageBuilder,
            IDuplicateAnswerProcessor duplicateAnswerProcessor,
            IConditionProcessor conditionProcessor,
            ICaseChangesTracker caseChangesTracker,
            ICaseContext caseContext,
            IAnswersContext answersContext,
            ILoggingPersistedService loggingPersistedService,
            IDataReuseProcessor dataReuseProcessor,
            ICopyAnswersService copyAnswersService,
            IDataAccess dataAccess)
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
            this.dataReuseProcessor = dataReuseProcessor;
            this.copyAnswersService = copyAnswersService;
            this.dataAccess = dataAccess;
        }

        /// <summary>
        /// The id is checked first, so an empty, too long or existing id throws before any rulebase
        /// is read. When rulebase is null, the latest rulebase is loaded and must pass
        /// CheckRulebaseCompatibility; UpdateCaseBootstrap passes the original case's rulebase
        /// instead, and that one is used as given.
        /// </summary>
        public HostApplicationFormModel StartCaseWithBootstrap(string bootstrapJson, string caseUuid, string language, IRulebaseSyncResult rulebase = null)
        {
            CheckNewCaseId(caseUuid);

            var rulebaseModel = rulebase ?? this.GetLatestRulebase();
            // Only the model building and the save are timed; the id check and the rulebase lookup
            // run before the tracker starts.
            using (this.CreateTimeTracker())
            {
                var caseModel = bootstrapService.CreateCaseModelFromBootstrap(bootstrapJson, caseUuid, language, rulebaseModel);

                // The form is built before the save, so if building it throws, the new case is
                // never persisted.
                var navigationForm = formBuilder.CreateFormNavigationForCase(caseModel, rulebaseModel);

                SaveCaseModel(caseModel);

                return navigationForm;
            }
        }

        /// <summary>
        /// Unlike StartCaseWithBootstrap, the id check runs inside the timed block, and the case
        /// always uses the latest compatible rulebase.
        /// </summary>
        public HostApplicationFormModel StartCaseWithoutBootstrap(string caseUuid, string language)
        {
            using (this.CreateTimeTracker())
            {
                CheckNewCaseId(caseUuid);

                var rulebaseModel = this.GetLatestRulebase();

                // Status "NEW" marks a case that still needs its bootstrap;
                // GetNavigationFormForCase and ValidateBootstrapCaseAndCreateModels compare
                // against it ignoring case, so "new" matches as well.
                var caseModel = bootstrapService.CreateEmptyCaseModel(caseUuid, "NEW", language, rulebaseModel);

                SaveCaseModel(caseModel);

                // A new empty case gets the bootstrap form, not the normal navigation form.
                return this.bootstrapFormBuilder.CreateBootstrapFormForCase(caseModel, rulebaseModel, formBuilder);
            }
        }

        /// <summary>
        /// Does nothing for a case whose status is not "NEW"; it returns without validating or
        /// saving.
        /// </summary>
        public void ValidateBootstrapCaseAndCreateModels(string caseUuid)
        {
            var caseModel = caseContext.GetCase(caseUuid);

            if (caseModel.CaseStatus.EqualsInsensitive("NEW"))
            {
                var rulebaseModel = this.caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

                bootstrapService.ValidateBootstrapModels(caseModel, rulebaseModel);
                // The returned form is not used here; the call comes before LastLifeIndex is reset
                // to the first life and the case is saved.
                formBuilder.CreateFormNavigationForCase(caseModel, rulebaseModel);
                caseModel.LastLifeIndex = 0;

                SaveCaseModel(caseModel);
            }
        }


        /// <summary>
        /// Read-only: loads the case and its rulebase and returns the builder's string;
        /// shouldIncludeUuid is passed through unchanged.
        /// </summary>
        public string GetSubmissionPackageForCase(string caseUuid, bool shouldIncludeUuid)
        {
            var caseModel = this.caseContext.GetCase(caseUuid);
            var rulebaseModel = this.caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            return submissionBuilder.GetSubmissionForCaseModel(caseModel, rulebaseModel, shouldIncludeUuid);
        }

        public string GetCompositeSubmissionPackageForCase(string caseUuid, bool shouldIncludeUuid)
        {
            var caseModel = this.caseContext.GetCase(caseUuid);
            var rulebaseModel = this.caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            return submissionBuilder.GetCompositeSubmissionForCaseModel(caseModel, rulebaseModel, shouldIncludeUuid);
        }

        /// <summary>
        /// Read-only, like the submission package methods above.
        /// </summary>
        public string GetDataModelForCase(string caseUuid)
        {
            var caseModel = this.caseContext.GetCase(caseUuid);
            var rulebaseModel = this.caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            return dataModelPackageBuilder.GetDataModelPackageForCase(caseModel, rulebaseModel);
        }


        public CaseAnswerModel GetCaseAnswers(string caseUuid)
        {
            var caseModel = this.caseContext.GetCase(caseUuid);
            var rulebaseModel = this.caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            return answerBuilder.GetAnswersForCaseModel(caseModel, rulebaseModel);
        }

        public CaseAnswerMultilangModel GetCaseAnswersMultilang(string caseUuid)
        {
            var caseModel = this.caseContext.GetCase(caseUuid);
            var rulebaseModel = this.caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            return answerBuilder.GetAnswersMultilangForCaseModel(caseModel, rulebaseModel);
        }

        /// <summary>
        /// Needs only the case model, so no rulebase is loaded here.
        /// </summary>
        public CaseAnswerModel GetCaseStatus(string caseUuid)
        {
            var caseModel = this.caseContext.GetCase(caseUuid);
            return answerBuilder.GetStatusForCaseModel(caseModel);
        }

        /// <summary>
        /// Both lengths are checked before the case is loaded, so input that is too long throws
        /// without touching the case.
        /// </summary>
        public void SetCaseStatus(string caseUuid, string caseStatus, string userData)
        {
            InputLimitValidator.CheckInputLength(caseStatus, InputLimitationCostants.CASE_STATUS_LENGTH_MAX, "Case status");
            InputLimitValidator.CheckInputLength(userData, InputLimitationCostants.USER_DATA_LENGTH_MAX, "User data");

            var caseModel = this.caseContext.GetCase(caseUuid);

            caseModel.CaseStatus = caseStatus;

            // A null userData keeps the stored value, while caseStatus is always overwritten.
            if (userData != null)
            {
                caseModel.UserData = userData;
            }

            SaveCaseModel(caseModel);
        }

        public string GetUserData(string caseUuid)
        {
            return this.caseContext.GetCase(caseUuid).UserData;
        }

        /// <summary>
        /// Unlike SetCaseStatus, this assigns userData even when it is null, which clears the
        /// stored value.
        /// </summary>
        public void SetUserData(string caseUuid, string userData)
        {
            InputLimitValidator.CheckInputLength(userData, InputLimitationCostants.USER_DATA_LENGTH_MAX, "User data");

            var caseModel = this.caseContext.GetCase(caseUuid);

            caseModel.UserData = userData;

            SaveCaseModel(caseModel);
        }

        public HostApplicationFormModel GetNavigationFormForCase(string caseUuid)
        {
            var caseModel = this.caseContext.GetCase(caseUuid);
            var rulebaseModel = this.caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            // An incompatible rulebase throws MalformedRulebaseException with code "030" before
            // any form is built.
            this.CheckRulebaseCompatibility(rulebaseModel);

            // A case still in "NEW" status gets the bootstrap form; any other status gets the
            // per-life navigation list built from the stored navigation models.
            if (caseModel.CaseStatus.EqualsInsensitive("NEW"))
            {
                return this.bootstrapFormBuilder.CreateBootstrapFormForCase(caseModel, rulebaseModel, formBuilder);
            }

            return new HostApplicationFormModel
            {
                LastLifeIndex = caseModel.LastLifeIndex,
                Language = caseModel.Language,
                CaseId = caseModel.Uuid,
                LifeList = NavigationFormNormalizer.EnhanceLifeNavigationModels(caseModel.NavigationModels, rulebaseModel, caseModel.Language, this.serializer)
            };
        }

        public NavigationModel GetNavigationForLife(string caseUuid, int lifeIndex)
        {
            var caseModel = caseContext.GetCase(caseUuid);
            var rulebaseModel = caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            // Single throws InvalidOperationException unless exactly one navigation model has this
            // life index; for example, asking for life 3 on a case with lives 0 and 1 throws.
            var navigationModel = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex);

            return NavigationFormNormalizer.EnhanceHostNavigationModels(navigationModel.NavigationModel, rulebaseModel,
                caseModel.Language, this.serializer, true);
        }


        public NavigationModel GetFormDefinitionForLife(string caseUuid, int lifeIndex, string navigationUuid, int? navigationIndex)
        {
            var caseModel = caseContext.GetCase(caseUuid);
            var rulebaseModel = caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            var navigation = formBuilder.GetFormDefinitionForLife(navigationUuid, navigationIndex, caseModel, rulebaseModel, lifeIndex);

            // Only the bootstrap form gets extra filters; every other navigation is returned as
            // the form builder produced it.
            if (navigation.ApplicationFormUuid.Equals("Bootstrap_Form"))
            {
                this.bootstrapFormBuilder.ApplyFormFilters(navigation, caseModel, rulebaseModel);
            }

            return navigation;
        }

        public HostReferenceDataModel GetReferenceData(string questionLocator, string navigationUuid, string caseUuid, int lifeIndex)
        {
            var caseModel = caseContext.GetCase(caseUuid);
            var rulebaseModel = caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            return formBuilder.GetReferenceDataForLocator(questionLocator, navigationUuid, caseModel, lifeIndex, rulebaseModel);
        }

        /// <summary>
        /// Drops both cached values in caseContext, so the next GetCase or GetRulebase call cannot
        /// reuse them.
        /// </summary>
        public void ClearCache()
        {
            caseContext.SetCachedRulebase(null);
            caseContext.SetCachedCase(null);
        }

        /// <summary>
        /// Deletes from storage first; the cached case is cleared only when its uuid matches
        /// caseUuid ignoring case, so a different cached case stays.
        /// </summary>
        public void DeleteCase(string caseUuid)
        {
            caseService.DeleteCase(caseUuid);

            if (caseContext.CurrentCaseModel != null
                && caseContext.CurrentCaseModel.Uuid.EqualsInsensitive(caseUuid))
            {
                caseContext.SetCachedCase(null);
            }
        }

        /// <summary>
        /// Reruns the data model for one form, then clears answers that should no longer hold and
        /// saves the case. The answers list in the context is set to null because only data model
        /// processing runs here, not the answer chain of ProcessAnswers.
        /// </summary>
        public void SaveCaseForm(string caseUuid, int lifeIndex, string navigationJson)
        {
            var caseModel = caseContext.GetCase(caseUuid);
            // Set before any processing, so the saved case records this life as the last one used.
            caseModel.LastLifeIndex = lifeIndex;

            var rulebaseModel = caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            var navigation = serializer.DeserializeFormModel<FormNavigationElementModel>(navigationJson);

            var navigationUuid = navigation.Uuid;
            // navigationIndex is the DrilldownIndex only when the JSON deserializes to the
            // drilldown subtype; for a plain navigation element it stays null.
            var navigationIndex = (navigation as FormNavigationElementDrilldownModel)?.DrilldownIndex;

            this.answersContext.SetContextData(null, lifeIndex, navigationUuid, caseModel, rulebaseModel);
            this.dataModelProcessor.ProcessCase(navigationUuid, navigationIndex);

            // Single throws when there is not exactly one form model for this life index, so the
            // life must exist in the case.
            answersContext.CaseModel.FormModels.Single(f => f.LifeIndex == lifeIndex).ClearDDFs();
            caseModel.GetFormModelByUuidAndIndex(lifeIndex, navigationUuid, navigationIndex)
                .ClearAnswers(answersContext, serializer);
            // Answers are cleared on every navigation element of the life that is not visible, not
            // just on the one being saved.
            caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex)
                .FormElementNavigation.Where(n => !n.IsVisible)
                .ToList().ForEach(n => n.ClearAnswers(answersContext, serializer));
            // Saves the case model as answersContext holds it after processing.
            SaveCaseModel(answersContext.CaseModel);
        }

        /// <summary>
        /// Sets the life index on the case from caseContext and persists only that index through
        /// UpdateCaseLifeIndex; the rest of the case model is not saved.
        /// </summary>
        public void SaveClosedCase(string caseUuid, int lifeIndex)
        {
            caseContext.GetCase(caseUuid).LastLifeIndex = lifeIndex;
            this.caseService.UpdateCaseLifeIndex(caseUuid, lifeIndex);
        }

        public IList<ProcessQuestionModel> ProcessAnswers(string requestJson, string caseUuid, int lifeIndex, string navigationUuid)
        {
            // The lock object is static, so only one ProcessAnswers call runs at a time in the
            // process, whatever the instance; every step below reads and writes the shared
            // answersContext.
            lock (processAnswersLock)
            {
                this.SetAnswersContext(caseUuid, requestJson, lifeIndex, navigationUuid);
                // The snapshot is taken after the context is filled but before any processor
                // changes it, so WriteChangesForEndState at the end has a starting state to
                // compare against.
                this.caseChangesTracker.SaveInitialState();

                this.validationService.ValidateQuestions();

                // The sections found to be duplicated go straight to duplicateAnswerProcessor,
                // which also gets the data model processor.
                var duplicatedSections = this.validationService.ValidateSections();

                this.duplicateAnswerProcessor.ProcessAnswers(duplicatedSections, this.dataModelProcessor);

                this.dataReuseProcessor.ProcessAnswers();

                // Answers are applied to the data model first, then the calculation queue is
                // worked off.
                this.dataModelProcessor.ProcessAnswers();
                this.dataModelProcessor.ProcessCalculationQueue();

                // The single | does not short-circuit, so conditions are evaluated and drilldowns
                // are processed every time. If either returns true, the calculation queue runs
                // again; for example, conditions false and drilldowns true still reprocess the
                // queue.
                if (this.conditionProcessor.EvaluateConditionsForQuestions(this.dataModelProcessor, this.formBuilder)
                    | this.drilldownAnswerProcessor.ProcessAnswers(this.formBuilder))
                {
                    this.dataModelProcessor.ProcessCalculationQueue();
                }

                // Runs after all data model and condition work, so it sees the final calculated
                // state.
                this.formModelProcessor.ProcessAnswers();

                this.caseChangesTracker.WriteChangesForEndState();

                // The result is the answers list held by answersContext once every step has run.
                return this.answersContext.Answers;
            }
        }

        /// <summary>
        /// The callback gives the copy service, for each life index, access to this service's own
        /// methods aimed at the target case; the migrated and failed counts are then logged at
        /// debug level.
        /// </summary>
        public JalleTro.Engine.Wrapper.CopyAnswersModel CopyAnswers(string sourceCaseId, string targetCaseId, string lifeExternalId)
        {
            var result = this.copyAnswersService.CopyAnswers(this.caseContext, sourceCaseId, targetCaseId, lifeExternalId,
                (lifeIndex, copyModel) => this.RegisterCallbacksForCopyAnswers(copyModel, targetCaseId, lifeIndex));

            Logger.Debug($"Copy answers results: '{result.TransferredQuestionCount}' migrated, '{result.InvalidQuestionCount}' failed");

            return result;
        }

        /// <summary>
        /// ProcessQuestionFunc runs the full ProcessAnswers chain and keeps only the first answer,
        /// or null when none comes back. RegisterValidatorsAction calls GetFormDefinitionForLife
        /// and ignores the form it returns. SaveFormAction serializes the navigation to JSON
        /// because SaveCaseForm takes JSON and deserializes it again.
        /// </summary>
        private void RegisterCallbacksForCopyAnswers(JalleTro.Engine.Wrapper.CopyAnswersContextModel copyModel, string caseUuid, int lifeIndex)
        {
            copyModel.ProcessQuestionFunc = (request, navigationUuid) =>
                this.ProcessAnswers(request, caseUuid, lifeIndex, navigationUuid).FirstOrDefault();
            copyModel.RegisterValidatorsAction = (navigationUuid, navigationIndex) => this.GetFormDefinitionForLife(caseUuid, lifeIndex, navigationUuid, navigationIndex);
            copyModel.SaveFormAction = navigation => this.SaveCaseForm(caseUuid, lifeIndex, JsonConvert.SerializeObject(navigation));
            copyModel.SaveCaseAction = caseModel => this.SaveCaseModel(caseModel);
        }

        /// <summary>
        /// Rebuilds a case under a new bootstrap by creating a temporary case, copying every life's
        /// answers into it, and saving it under the original id. The original case is loaded before
        /// the transaction starts; everything else runs inside it.
        /// </summary>
        public JalleTro.Engine.Wrapper.UpdateBootstrapModel UpdateCaseBootstrap(string caseId, string bootstrapJson)
        {
            var originalCase = this.GetCase(caseId);

            return this.dataAccess.RunInTransaсtionWithError(() =>
            {
                // The temporary id is caseId plus "-" plus a 36-character Guid string, 37
                // characters longer than caseId; a caseId within 37 characters of
                // CASE_ID_LENGTH_MAX makes CheckNewCaseId throw inside StartCaseWithBootstrap.
                var tempCaseId = caseId + "-" + Guid.NewGuid().ToString();

                // The original case's rulebase version is used rather than the latest, so the
                // rebuilt case keeps the rulebase it was made with.
                var rulebase = this.rulebaseService.GetRulebaseSyncByVersion(originalCase.RulebaseVersion, originalCase.RulebaseUuid);
                this.StartCaseWithBootstrap(bootstrapJson, tempCaseId, originalCase.Language, rulebase);

                // The callbacks target tempCaseId, so answers are processed and saved into the
                // temporary case while they are read from caseId.
                var result = this.copyAnswersService.CopyAnswersForAllLives(this.caseContext, caseId, tempCaseId,
                    (lifeIndex, copyModel) => this.RegisterCallbacksForCopyAnswers(copyModel, tempCaseId, lifeIndex));

                var tempCaseModel = this.GetCase(tempCaseId);

                // Both stored cases are deleted before the temporary model takes the original id,
                // so the save below cannot clash with an existing case.
                this.DeleteCase(tempCaseModel.Uuid);
                this.DeleteCase(caseId);

                tempCaseModel.Uuid = caseId;

                // Saving also caches the model under the original id, replacing the cached
                // temporary case.
                this.SaveCaseModel(tempCaseModel);
                return result;
            });
        }

        /// <summary>
        /// Deserializes the request into the answers list and hands it to answersContext with the
        /// case, its rulebase and the navigation being answered.
        /// </summary>
        private void SetAnswersContext(string caseUuid, string requestJson, int lifeIndex, string navigationUuid)
        {
            var caseModel = caseContext.GetCase(caseUuid);
            var rulebaseModel = caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);
            var answers = JsonConvert.DeserializeObject<IList<ProcessQuestionModel>>(requestJson);

            this.answersContext.SetContextData(answers, lifeIndex, navigationUuid, caseModel, rulebaseModel);
        }

        /// <summary>
        /// Runs three checks in order: an empty or null id throws EmptyCaseIdException, one longer
        /// than CASE_ID_LENGTH_MAX fails the length check, and one already in storage throws
        /// DuplicateCaseIdException.
        /// </summary>
        private void CheckNewCaseId(string caseUuid)
        {
            if (string.IsNullOrEmpty(caseUuid))
            {
                throw new EmptyCaseIdException();
            }

            InputLimitValidator.CheckInputLength(caseUuid, InputLimitationCostants.CASE_ID_LENGTH_MAX, "Case Id");

            if (caseService.CaseWithUuidExists(caseUuid))
            {
                throw new DuplicateCaseIdException(caseUuid);
            }
        }

        private IRulebaseSyncResult GetLatestRulebase()
        {
            var latestRulebaseVersion = rulebaseService.GetVersion();
            // When GetVersion returns null, both arguments become null and it is left to
            // caseContext what that yields.
            var rulebase = this.caseContext.GetRulebase(latestRulebaseVersion?.RulebaseVersion, latestRulebaseVersion?.RulebaseUuid);

            this.CheckRulebaseCompatibility(rulebase);

            return rulebase;
        }

        /// <summary>
        /// Throws with code "030" and passes the rulebase name and version as Parameters, so they
        /// are available apart from the message text.
        /// </summary>
        private void CheckRulebaseCompatibility(IRulebaseSyncResult syncResult)
        {
            if (!syncResult.IsRulebaseCompatible())
            {
                throw new MalformedRulebaseException("030", $"Incompatible rulebase! Please resync the latest rulebase with the same name ('{syncResult.RulebaseName}') and version ('{syncResult.RulebaseVersion}') before trying again.")
                {
                    Parameters = new string[] { syncResult.RulebaseName, syncResult.RulebaseVersion },
                };
            }
        }

        /// <summary>
        /// Persists first and caches second, so if SaveCase throws, the case cached before stays in
        /// place.
        /// </summary>
        private void SaveCaseModel(CaseModel caseModel)
        {
            caseService.SaveCase(caseModel);
            caseContext.SetCachedCase(caseModel);
        }

        /// <summary>
        /// Create a timetracker, using the caller name of the function using the timetracker
        /// </summary>
        private IDisposable CreateTimeTracker([CallerMemberName] string caller = null)
        {
            // CallerMemberName fills in the calling method, so a tracker made inside
            // StartCaseWithoutBootstrap is named "StartCaseWithoutBootstrap"; callers wrap work in
            // a using block so the tracker spans exactly that block.
            return new TimeTracker(Logger, caller);
        }

        /// <summary>
        /// Public pass-through to caseContext, also used by UpdateCaseBootstrap to read the
        /// original and temporary cases.
        /// </summary>
        public CaseModel GetCase(string caseUuid)
        {
            return this.caseContext.GetCase(caseUuid);
        }

        /// <summary>
        /// Reads the case and its header through caseService, not caseContext. The model is
        /// serialized with Json.NET and Base64 encoded, and the engine version comes from the
        /// latest software info record.
        /// </summary>
        public CaseExportObject ExportCase(string caseUuid)
        {
            if (string.IsNullOrEmpty(caseUuid))
            {
                throw new EmptyCaseIdException();
            }

            var caseModel = this.caseService.GetCaseByUuid(caseUuid);
            // A missing case throws CaseNotFoundException; an empty id has already thrown
            // EmptyCaseIdException.
            if (caseModel == null)
            {
                throw new CaseNotFoundException(caseUuid);
            }

            var caseHeader = this.caseService.GetCaseHeader(caseUuid);

            return new CaseExportObject()
            {
                CaseId = caseHeader.Uuid,
                Status = caseHeader.CaseStatus,
                CreationDate = caseHeader.CreateDate,
                UpdateDate = caseHeader.UpdateDate,
                EngineVersion = this.loggingPersistedService.GetLatestSoftwareInfo().ApiVersion,
                CaseModel = JsonConvert.SerializeObject(caseModel).ConvertToBase64()
            };
        }

        /// <summary>
        /// Reverses ExportCase: decodes the Base64 model, deserializes it with the engine
        /// serializer, and imports it after three checks.
        /// </summary>
        public void ImportCase(string importJson, bool overwrite)
        {
            var caseExportObject = JsonConvert.DeserializeObject<CaseExportObject>(importJson);

            var caseModelJson = caseExportObject.CaseModel.ConvertFromBase64();

            var caseModel = this.serializer.DeserializeCaseModel<CaseModel>(caseModelJson);

            // The compare is an ordinal, case-sensitive one, unlike the EqualsInsensitive checks
            // elsewhere in this class; "c1" against "C1" throws CaseImportIdMismatchException.
            if (caseExportObject.CaseId != caseModel.Uuid)
            {
                throw new CaseImportIdMismatchException(caseModel.Uuid, caseExportObject.CaseId);
            }

            // An existing id is accepted only when overwrite is true, and overwrite is passed on
            // to caseService.ImportCase.
            if (this.caseService.CaseWithUuidExists(caseExportObject.CaseId) && !overwrite)
            {
                throw new DuplicateCaseIdException(caseExportObject.CaseId);
            }

            // Only the rulebase uuid is checked here, not the rulebase version stored in the case.
            if (!this.rulebaseService.CheckRulebaseExists(caseModel.RulebaseUuid))
            {
                throw new RulebaseNotFoundException(caseModel.RulebaseUuid);
            }

            // Only the creation and update dates from the export go into the header.
            var caseHeader = new CaseHeader
            {
                CreateDate = caseExportObject.CreationDate,
                UpdateDate = caseExportObject.UpdateDate
            };

            this.caseService.ImportCase(caseHeader, caseModel, overwrite);
            // The cached case is cleared whatever case it was, so a stale copy of the overwritten
            // case cannot be served.
            this.caseContext.SetCachedCase(null);
        }

        /// <summary>
        /// Maps fixed UI text codes to rulebase labels in the case's language. Each value is a
        /// Func, so the lookups run only when Select invokes them while building the list.
        /// </summary>
        public IList<TranslationsObject> GetTranslations(string caseId)
        {
            var caseModel = this.caseContext.GetCase(caseId);
            var rulebase = this.caseContext.GetRulebase(caseModel.RulebaseVersion, caseModel.RulebaseUuid);

            return new Dictionary<string, Func<string>>()
            {
                { "OPTIONAL_QUESTION", () => getLabel("LABEL_OPTIONAL") },
                { "REPEATING_SECTION_ADD", () => getLabel("BTN_LABEL_ADD") },
                { "REPEATING_SECTION_REMOVAL_TITLE", () => getLabel("PLEASE_CONFIRM_TITLE") },
                { "REPEATING_SECTION_REMOVAL_WARN", () => getLabel("REMOVE_SECTION_WARNING") },
                { "REPEATING_SECTION_REMOVAL_ACCEPT", () => getLabel("BTN_LABEL_REMOVE") },
                { "REPEATING_SECTION_REMOVAL_CANCEL", () => getLabel("BTN_LABEL_CANCEL") },
                { "DICTIONARY_UNRECOGNISED_DISCLOSURE_TITLE", () => getLabel("PLEASE_CONFIRM_TITLE") },
                { "DICTIONARY_UNRECOGNISED_DISCLOSURE_WARN", () => getDUEError("2006") },
                { "DICTIONARY_UNRECOGNISED_DISCLOSURE_ACCEPT", () => getLabel("BTN_LABEL_CONTINUE") },
                { "DICTIONARY_UNRECOGNISED_DISCLOSURE_CANCEL", () => getLabel("BTN_LABEL_CANCEL") },
                { "DATA_SELECTOR_TEXT", () => getLabel("DATA_SELECTOR_PROMPT") },
                { "DATA_SELECTOR_EMPTY_TEXT", () => getLabel("NO_AVALABLE_DATA_TO_SELECT") },
                { "SPINNER_DONE", () => getLabel("BTN_LABEL_DONE") },
                { "REVIEW_HEADER_TITLE", () => getLabel("APPLICATION_COMPLETE_LABEL") },
                { "REVIEW_HEADER_PREAMBLE", () => getLabel("PLEASE_REVIEW_CONFIRM_LABEL") },
                { "REVIEW_NOT_ANSWERED", () => getLabel("NO_ANSWER_VALUE") },
                { "HINT_FULL_DATE", () => getLabel("HINT_FULL_DATE") },
                { "HINT_PARTIAL_DATE", () => getLabel("HINT_FULL_DATE") },
            }
            .Select(s => new TranslationsObject() { Code = s.Key, Translation = s.Value.Invoke() }).ToList();

            // Casts the rulebase to SyncResult; with any other implementation the cast gives null
            // and the call below throws NullReferenceException. A code with no reference model
            // passes a null label to TranslationService.
            string getLabel(string code)
            {
                var syncResult = rulebase as SyncResult;
                return TranslationService.GetTranslation(syncResult.GetReferenceModelForCode(code)?.Label, caseModel.Language, syncResult.GetDefaultLanguageCode());
            }

            // Looks the code up in the rulebase's user messages rather than its reference models;
            // SingleOrDefault gives null when nothing matches and throws when two entries share
            // the code.
            string getDUEError(string code)
            {
                var syncResult = rulebase as SyncResult;
                return TranslationService.GetTranslation(syncResult.UserMessages.ReferenceData.SingleOrDefault(s => s.Code.Equals(code))?.Label, caseModel.Language, syncResult.GetDefaultLanguageCode());
            }
        }
    }
}
