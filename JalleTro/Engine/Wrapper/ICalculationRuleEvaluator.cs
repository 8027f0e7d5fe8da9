/*
 * Contract for queuing changed attributes and entities, then processing the queues against a case
 * model, either for one life index or for all lives.
 */
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public interface ICalculationRuleEvaluator
    {
        /// <summary>
        /// Takes the concrete SyncResult, while the processing methods below take the
        /// Interface.IRulebaseSyncResult abstraction.
        /// </summary>
        void SetCurrentRulebase(SyncResult rulebase);
        void AddChangedAttributeToCalculationQueue(int lifeIndex, string attributeUuid, DataEntity dataEntity);
        void AddChangedEntityToQueue(DataEntity entity);
        void ProcessLifeQueueWithCaseModel(CaseModel caseModel, int lifeIndex, Interface.IRulebaseSyncResult rulebaseSyncResult);
        void ProcessAllLivesQueueWithCaseModel(CaseModel caseModel, Interface.IRulebaseSyncResult rulebaseSyncResult);
        void ProcessStaticAttributesForNewDataEntitiesQueue(Interface.IRulebaseSyncResult rulebaseSyncResult, int lifeIndex);
    }
}
