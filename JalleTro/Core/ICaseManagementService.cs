/*
 * Declares the case operations the rest of the program calls, all keyed by a case uuid string.
 * They cover starting a case with or without bootstrap JSON, reading navigation, forms and
 * reference data per life index, and processing answers. They also cover saving, status, user
 * data, submission packages, export, import, copying answers, updating the bootstrap, translations
 * and clearing a cache. Only signatures are declared here, so any required call order lives in the
 * implementation.
 */
using Common.Core.Repositories;
using JalleTro.Engine;
using JalleTro.Engine.Interface;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace JalleTro.Core
{
    public interface ICaseManagementService
    {
        /// <summary>
        /// The rulebase parameter defaults to null, so callers may omit it. The start method
        /// without bootstrap takes neither JSON nor a rulebase.
        /// </summary>
        HostApplicationFormModel StartCaseWithBootstrap(string bootstrapJson, string caseUuid, string language, IRulebaseSyncResult rulebase = null);

        HostApplicationFormModel StartCaseWithoutBootstrap(string caseUuid, string language);

        HostApplicationFormModel GetNavigationFormForCase(string caseUuid);

        NavigationModel GetFormDefinitionForLife(string caseUuid, int lifeIndex, string navigationUuid, int? navigationIndex);

        NavigationModel GetNavigationForLife(string caseUuid, int lifeIndex);

        HostReferenceDataModel GetReferenceData(string questionLocator, string navigationUuid, string caseUuid, int lifeIndex);

        /// <summary>
        /// Answers arrive as a raw JSON string and are scoped by case uuid, life index and
        /// navigation uuid together.
        /// </summary>
        IList<ProcessQuestionModel> ProcessAnswers(string requestJson, string caseUuid, int lifeIndex, string navigationUuid);

        CaseModel GetCase(string caseUuid);

        void DeleteCase(string caseUuid);

        void SaveCaseForm(string caseUuid, int lifeIndex, string navigationJson);

        void SaveClosedCase(string caseUuid, int lifeIndex);

        void ValidateBootstrapCaseAndCreateModels(string caseUuid);

        CaseAnswerModel GetCaseStatus(string caseUuid);

        void SetCaseStatus(string caseUuid, string caseStatus, string userData);

        string GetUserData(string caseUuid);

        void SetUserData(string caseUuid, string userData);

        string GetSubmissionPackageForCase(string caseUuid, bool shouldIncludeUuid);

        string GetCompositeSubmissionPackageForCase(string caseUuid, bool shouldIncludeUuid);

        string GetDataModelForCase(string caseUuid);

        CaseAnswerModel GetCaseAnswers(string caseUuid);

        CaseAnswerMultilangModel GetCaseAnswersMultilang(string caseUuid);

        CaseExportObject ExportCase(string caseUuid);

        void ImportCase(string importJson, bool overwrite);

        CopyAnswersModel CopyAnswers(string sourceCaseId, string targetCaseId, string lifeExternalId);

        UpdateBootstrapModel UpdateCaseBootstrap(string caseId, string bootstrapJson);

        IList<TranslationsObject> GetTranslations(string caseId);

        void ClearCache();
    }
}
