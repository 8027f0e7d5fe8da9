/*
 * Sets out the case operations, each keyed by a case uuid string. A case can be started with or
 * without bootstrap JSON. Navigation and form definitions are read per life index, and answers are
 * processed against a navigation uuid. Cases can be saved, closed and deleted, and have status and
 * user data. Submission packages and data models are built as strings, with a flag to include the
 * uuid. Cases can also be exported and imported, and a cache can be cleared.
 */
using System.Collections.Generic;
using static JalleTro.Core.CommunicationProtocol;
using Common.Core.Extensions;
using JalleTro.Domain;
using JalleTro.Exceptions;
using JalleTro.Exceptions.Exceptions;
using JalleTro.Engine.Wrapper;

namespace JalleTro.Core
{
    public interface ICaseManagementService
    {
        HostApplicationFormModel StartCaseWithBootstrap(string bootstrapJson, string caseUuid, string language);

        HostApplicationFormModel StartCaseWithoutBootstrap(string caseUuid, string language);

        HostApplicationFormModel GetNavigationFormForCase(string caseUuid);

        /// <summary>
        /// navigationIndex is nullable, so a caller can leave it unset and pass only the navigation
        /// uuid.
        /// </summary>
        NavigationModel GetFormDefinitionForLife(string caseUuid, int lifeIndex, string navigationUuid, int? navigationIndex);

        NavigationModel GetNavigationForLife(string caseUuid, int lifeIndex);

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

        CaseExportObject ExportCase(string caseUuid);

        void ImportCase(string importJson, bool overwrite);

        void ClearCache();
    }
}
