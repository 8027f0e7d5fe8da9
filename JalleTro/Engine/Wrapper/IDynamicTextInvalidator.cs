using JalleTro.Engine;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Contract for rebuilding dynamic text dependencies for one life of a case, and for processing
    /// changed answers against them.
    /// </summary>
    public interface IDynamicTextInvalidator
    {
        void RebuildDependencies(CaseModel caseModel, int lifeIndex, Interface.IRulebaseSyncResult rulebaseSyncResult);
        void ProcessAnswers(IList<ProcessQuestionModel> answers, CaseModel caseModel, int lifeIndex, Interface.IRulebaseSyncResult rulebaseSyncResult);
    }
}
