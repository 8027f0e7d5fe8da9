/*
 * Holds the per-request data that answer processing shares: the answers, the case, the rulebase,
 * the life index and the navigation uuid. All five are set together in one call and are read-only
 * to other code.
 */
using System.Collections.Generic;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    public class AnswersContext : IAnswersContext
    {
        public IList<ProcessQuestionModel> Answers { get; private set; }

        public CaseModel CaseModel { get; private set; }

        public IRulebaseSyncResult Rulebase { get; private set; }

        public int LifeIndex { get; private set; }

        public string NavigationUuid { get; private set; }

        public void SetContextData(IList<ProcessQuestionModel> answers, int lifeIndex, string navigationUuid, CaseModel caseModel, IRulebaseSyncResult rulebase)
        {
            Answers = answers;
            LifeIndex = lifeIndex;
            NavigationUuid = navigationUuid;
            CaseModel = caseModel;
            Rulebase = rulebase;
        }

    }
}
