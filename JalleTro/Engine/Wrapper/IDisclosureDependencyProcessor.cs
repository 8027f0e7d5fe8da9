/*
 * Contract for disclosure dependency links: it queues changed attributes and removed container
 * entities, processes answers into activation results, and processes individual links.
 * ProcessAnswer returns a DisclosureDependencyProcessor.ActivationResult, and ProcessDDL accepts
 * one as its last argument, so the result of the first can be passed to the second. The condition
 * evaluator and rulebase are passed into each call, not stored by the interface.
 */
using JalleTro.Engine;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public interface IDisclosureDependencyProcessor
    {
        /// <summary>
        /// oldValue is typed object, so a value of any attribute type can be queued.
        /// </summary>
        void AddChangedAttributeToDDLQueue(AttributeDefinitionModel attribute, object oldValue, string ddlQuestionUuid);
        /// <summary>
        /// Removed entities are recorded by containerUuid, the same key that
        /// GetRemovedEntitiesForContainerWithUuid takes.
        /// </summary>
        void AddRemovedContainerEntitiesToQueue(IList<DataEntity> removedEntities, string containerUuid);
        IList<DataEntity> GetRemovedEntitiesForContainerWithUuid(string containerUuid);
        /// <summary>
        /// visibility is a nullable bool that defaults to null, so callers can pass true, false or
        /// nothing; navigationIndex is also nullable.
        /// </summary>
        DisclosureDependencyProcessor.ActivationResult ProcessAnswer(string answerUuid, string answerLocator, AttributeDefinitionModel attributeDefinition,
            IConditionEvaluator conditionEvaluator, Interface.IRulebaseSyncResult rulebaseSyncResult, CaseModel caseModel,
            int lifeIndex, string navigationUuid, int? navigationIndex, bool? visibility = null);
        /// <summary>
        /// Despite the TryTo prefix, this returns a list and has no bool result or out parameter.
        /// </summary>
        IList<DataEntity> TryToGetDDLInstancesByFormElement(FormElementSection sectionElement, DataEntityContainer containerEntity,
            DataModel dataModel, FormDefinitionModel formDefinition);
        IList<DataEntity> TryToGetDDLInstancesByAnswer(ProcessQuestionModel answer, DataEntity life,
            SyncResult rulebase, FormDefinitionModel formDefinition);
        bool CheckForActiveDDLs(IConditionEvaluator conditionEvaluator, Interface.IRulebaseSyncResult rulebaseSyncResult, DataEntity repeatingInstance);
        void ClearAttributeQueue();
        /// <summary>
        /// Returns a nested DDLActivationQueueModel and takes both the question uuid and its
        /// locator as strings.
        /// </summary>
        DisclosureDependencyProcessor.DDLActivationQueueModel ProcessDDL(DisclosureDependencyLinkModel ddlModel, CaseModel caseModel,
            int lifeIndex, SyncResult rulebase, IConditionEvaluator conditionEvaluator, string ddlQuestionUuid, string questionLocator, DisclosureDependencyProcessor.ActivationResult activationResult);
    }
}
