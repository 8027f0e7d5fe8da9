using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Storage contract for case models and their CaseHeader records, each addressed by a string
    /// uuid.
    /// </summary>
    public interface ICasePersistedService
    {
        CaseModel GetCaseByUuid(string uuid);
        void SaveCase(CaseModel caseModel);
        /// <summary>
        /// Receives the header and the model together, with a flag that tells the implementation
        /// whether an existing case may be replaced.
        /// </summary>
        void ImportCase(CaseHeader caseHeader, CaseModel caseModel, bool overwrite);
        bool CaseWithUuidExists(string uuid);
        void DeleteCase(string uuid);
        IList<CaseHeader> GetCaseHeaders();
        CaseHeader GetCaseHeader(string uuid);
        /// <summary>
        /// Updates only the stored life index of the case with this uuid, without passing a case
        /// model.
        /// </summary>
        void UpdateCaseLifeIndex(string uuid, int index);
        int GetCaseCount();
    }
}
