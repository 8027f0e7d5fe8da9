/*
 * Recalculates attribute values that are defined by JavaScript calculation rules when attributes
 * or entities of a case change. Callers set the rulebase with SetCurrentRulebase, queue changed
 * attributes per life index (and new entities), then call one of the Process methods. Each
 * processing round asks CalculationDependencyBuilder which rules depend on the queued attributes.
 * It runs each rule's script through the executor for every matching parent entity, converts the
 * result to the attribute's type and writes it into the entity. Written results are queued again,
 * so rounds repeat while the queue is non-empty, up to a depth limit. The queues and dependency
 * maps are instance state shared by all these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;

namespace JalleTro.Engine.Wrapper
{
    public class CalculationRuleEvaluator : ICalculationRuleEvaluator
    {
        private readonly IJavaScriptExecutor jsExecutor;
        private readonly IDataModelLocator dataModelLocator;
        /// <summary>
        /// UUID of the rulebase whose dependencies are held in attributeDependencyMap. It is
        /// compared on the next SetCurrentRulebase call to decide whether those dependencies can be
        /// kept.
        /// </summary>
        private string currentRulebaseUuid;

        /// <summary>
        /// Dependency index filled by CalculationDependencyBuilder for the current rulebase. It is
        /// reset only when the rulebase UUID changes.
        /// </summary>
        private IDictionary<string, IList<string>> attributeDependencyMap;

        /// <summary>
        /// Pending changed attributes keyed by life index. Each round consumes the list for a life,
        /// and writing results refills it for the next round.
        /// </summary>
        private IDictionary<int, IList<CalculationQueueItem>> attributesByLifeQueue;
        private IList<DataEntity> entityQueue;

        private IList<string> dictionaryEntityDefinitionList;
        /// <summary>
        /// Dependency UUIDs already checked for missing values in the current round. The list is
        /// cleared at the start of each round, so a dependency is recalculated at most once per
        /// round through ReCalculateCalculatableDependenciesWithMissingValues.
        /// </summary>
        private IList<string> calculatableDependenciesTriedList;

        private static readonly ILogger Logger = LogManager.GetLogger<CalculationRuleEvaluator>();

        public CalculationRuleEvaluator(IJavaScriptExecutor jsExecutor, IDataModelLocator dataModelLocator)
        {
            this.dataModelLocator = dataModelLocator;
            this.jsExecutor = jsExecutor;
            // Passing true creates every collection, so all fields are non-null before any public
            // method runs.
            RecreateLists(true);
        }

        public void SetCurrentRulebase(SyncResult rulebase)
        {
            // The queues are always reset. The dependency map and dictionary list are kept when
            // the same rulebase is set again, and the builder call below then adds into them.
            var includeRBDepenedencies = !string.Equals(currentRulebaseUuid, rulebase.RulebaseUuid);
            RecreateLists(includeRBDepenedencies);

            CalculationDependencyBuilder.CalculateDependenciesForRulebase(rulebase, attributeDependencyMap, dictionaryEntityDefinitionList);

            currentRulebaseUuid = rulebase.RulebaseUuid;
        }

        public void AddChangedEntityToQueue(DataEntity entity)
        {
            if (!entityQueue.Contains(entity))
            {
                entityQueue.Add(entity);
            }
        }

        public void AddChangedAttributeToCalculationQueue(int lifeIndex, string attributeUuid, DataEntity dataEntity)
        {
            var queueItem = new CalculationQueueItem(attributeUuid, dataEntity);

            if (!attributesByLifeQueue.ContainsKey(lifeIndex))
            {
                attributesByLifeQueue.Add(lifeIndex, new List<CalculationQueueItem> { queueItem });
            }
            else
            {
                // Duplicates are detected with IsEqualToItem, so a second change to the same
                // attribute on an entity with the same name and repeatable index is not queued
                // twice, even if it is a different instance.
                if (!attributesByLifeQueue[lifeIndex].Any(a => a.IsEqualToItem(queueItem)))
                {
                    attributesByLifeQueue[lifeIndex].Add(queueItem);
                }
            }
        }

        public void ProcessAllLivesQueueWithCaseModel(CaseModel caseModel, IRulebaseSyncResult rulebaseSyncResult)
        {
            foreach (var lifeIndex in attributesByLifeQueue.Keys)
            {
                ProcessLifeQueueWithCaseModel(caseModel, lifeIndex, rulebaseSyncResult);
            }
        }

        public void ProcessLifeQueueWithCaseModel(CaseModel caseModel, int lifeIndex, IRulebaseSyncResult rulebaseSyncResult)
        {
            // The cast throws InvalidCastException for any IRulebaseSyncResult that is not a
            // SyncResult.
            var rulebase = (SyncResult)rulebaseSyncResult;

            if (!attributesByLifeQueue.ContainsKey(lifeIndex))
            {
                return;
            }

            // The locator is pointed at this rulebase, case and life before any script runs,
            // because the calculations below read values through it.
            this.dataModelLocator.SetCurrentRulebaseAndCase(rulebaseSyncResult, caseModel, lifeIndex);

            ProcessLifeQueue(caseModel, lifeIndex, rulebase);
        }

        private void RecreateLists(bool includeRBDependencies)
        {
            attributesByLifeQueue = new Dictionary<int, IList<CalculationQueueItem>>();
            entityQueue = new List<DataEntity>();
            calculatableDependenciesTriedList = new List<string>();

            if (includeRBDependencies)
            {
                attributeDependencyMap = new Dictionary<string, IList<string>>();
                dictionaryEntityDefinitionList = new List<string>();
            }
        }
        
        /// <summary>
        /// One calculation round for a life; it recurses once per round. It stops when
        /// iterationCount exceeds CALCULATION_DEEPNESS, so with a limit of 2 the rounds numbered 0,
        /// 1 and 2 run, and any items still queued after that stay in the queue.
        /// </summary>
        private void ProcessLifeQueue(CaseModel caseModel, int lifeIndex, SyncResult rulebase, int iterationCount = 0)
        {
            if (iterationCount > EnvironmentConstants.CALCULATION_DEEPNESS)
            {
                return;
            }

            // This is the stored list itself, not a copy. Clearing it after the dependents are
            // taken means that only items queued by the calculations below remain for the next
            // round.
            var queueCopy = attributesByLifeQueue[lifeIndex];
            var dependentAttributesQueue = CalculationDependencyBuilder.GetDependenciesForAttributeList(queueCopy, attributeDependencyMap, dictionaryEntityDefinitionList, rulebase);

            queueCopy.Clear();

            calculatableDependenciesTriedList.Clear();

            Logger.Info(string.Format("ProcessLifeQueue: dependable attribute count: {0} after combining duplicates for life {1}", dependentAttributesQueue.Count, lifeIndex));
            
            foreach (var queueItem in dependentAttributesQueue)
            {
                var calculatableAttribute = rulebase.GetAttributeByUuid(queueItem.AttributeUuid);

                CalculateAttributeRule(calculatableAttribute, queueItem.ContextEntity, caseModel, lifeIndex, rulebase);
            }

            // Every calculation with addToQueue set re-queues its attribute, even when the result
            // is null. The recursion therefore continues until a round finds no dependents or the
            // depth limit is hit.
            if (attributesByLifeQueue[lifeIndex].Any())
            {
                ProcessLifeQueue(caseModel, lifeIndex, rulebase, iterationCount + 1);
            }
        }

        /// <summary>
        /// Runs the static attribute rules of every queued new entity and writes the results with
        /// addToQueue false, so dependents of these values are not queued. The entity queue is
        /// emptied afterwards.
        /// </summary>
        public void ProcessStaticAttributesForNewDataEntitiesQueue(IRulebaseSyncResult rulebaseSyncResult, int lifeIndex)
        {
            var rulebase = (SyncResult)rulebaseSyncResult;
            foreach (var dataEntity in entityQueue)
            {
                var attributes = CalculationDependencyBuilder.GetStaticAttributesForEntity(rulebase, dataEntity);
                foreach (var attribute in attributes)
                {
                    var calculationResult = CalculateAttributeValueForEntity(dataEntity, attribute, rulebase);

                    UpdateContextEntityWithResult(attribute, calculationResult, dataEntity, lifeIndex, false);
                }
            }

            entityQueue.Clear();
        }

        /// <summary>
        /// Fills in missing calculated dependencies first, then runs the rule for each parent
        /// entity that holds the attribute. With a context entity that is among the parents, only
        /// that entity is calculated. A null context entity means all parents are calculated.
        /// </summary>
        private void CalculateAttributeRule(AttributeDefinitionModel calculatableAttribute, DataEntity contextEntity, CaseModel caseModel, int lifeIndex, SyncResult rulebase, bool addToQueue = true)
        {
            ReCalculateCalculatableDependenciesWithMissingValues(calculatableAttribute, caseModel, lifeIndex, rulebase);
            var parentEntities = caseModel.DataModel.GetParentEntitiesByAttributeUuid(lifeIndex,
                calculatableAttribute.Uuid, rulebase);

            if (parentEntities != null)
            {
                if (contextEntity != null && parentEntities.Contains(contextEntity))
                {
                    // if contextEntity was set, it is guaranteed to be part of the group, so process only that
                    // but parent entities was retrieved via dictionary entity, so contextEntity may be differrent instance
                    ((List<DataEntity>)parentEntities).RemoveAll(p => !Equals(p, contextEntity));
                }
                foreach (var parentEntity in parentEntities)
                {
                    var calculationResult = CalculateAttributeValueForEntity(parentEntity, calculatableAttribute, rulebase);

                    UpdateContextEntityWithResult(calculatableAttribute, calculationResult, parentEntity, lifeIndex, addToQueue);
                }
            }
        }

        /// <summary>
        /// Sets the locator's context entity, executes the rule script and converts the value. Any
        /// exception is logged and gives a null result, including MagnumJSCalculationException from
        /// NormalizeCalculationResultType for a value that cannot be converted.
        /// UpdateContextEntityWithResult then removes the attribute.
        /// </summary>
        private object CalculateAttributeValueForEntity(DataEntity contextEntity, AttributeDefinitionModel calculatableAttribute, SyncResult rulebase)
        {
            this.dataModelLocator.SetCurrentContextEntity(contextEntity);
            object calculationResult = null;
            try
            {
                var value = this.jsExecutor.ExecuteAndGetResult(calculatableAttribute.CalculationRule.Script);

                calculationResult = NormalizeCalculationResultType(value, calculatableAttribute, rulebase);
            }
            catch (MagnumJSCalculationException e)
            {
                Logger.Warn(string.Format("Javascript calculation HANDLED exception: {0}", e.Message));
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Javascript calculation UNHANDLED exception: {0}", e.Message));
            }
            return calculationResult;
        }

        /// <summary>
        /// Before a rule runs, each of its dependencies that has its own calculation rule and no
        /// current value is calculated without queuing (addToQueue false). Dependencies without a
        /// rule are only marked as tried.
        /// </summary>
        private void ReCalculateCalculatableDependenciesWithMissingValues(AttributeDefinitionModel attributeDefinition, CaseModel caseModel, int lifeIndex, SyncResult rulebase)
        {
            if (attributeDefinition.CalculationRule == null || attributeDefinition.CalculationRule.AttributeDependencies == null || !attributeDefinition.CalculationRule.AttributeDependencies.Any())
            {
                return;
            }

            foreach (var attributeDependencyUuid in attributeDefinition.CalculationRule.AttributeDependencies)
            {
                if (!this.calculatableDependenciesTriedList.Contains(attributeDependencyUuid))
                {
                    var dependentAttribute = rulebase.GetAttributeByUuid(attributeDependencyUuid);
                    if (dependentAttribute.CalculationRule != null)
                    {
                        var dependencyValue = this.dataModelLocator.ReadAttributeValueListByUuid(dependentAttribute.Uuid);
                        if (dependencyValue == null || !dependencyValue.Any())
                        {
                            this.CalculateAttributeRule(dependentAttribute, null, caseModel, lifeIndex, rulebase, addToQueue: false);
                        }
                    }

                    // The UUID is marked after the check, whether or not a calculation was needed,
                    // so it is skipped for the rest of this round.
                    this.calculatableDependenciesTriedList.Add(attributeDependencyUuid);
                }
            }
        }

        /// <summary>
        /// Writes a result into the entity's attribute list. A non-null result creates a
        /// Calculated-source attribute if none exists, or overwrites the value. A null result
        /// removes the existing attribute. SingleOrDefault throws if the entity holds two
        /// attributes with the same definition UUID.
        /// </summary>
        private void UpdateContextEntityWithResult(AttributeDefinitionModel attribute, object calculationResult, DataEntity contextEntity, int lifeIndex, bool addToQueue)
        {
            if (contextEntity.Attributes == null)
            {
                contextEntity.Attributes = new List<DataAttribute>();
            }

            var existingAttribute = contextEntity.Attributes.SingleOrDefault(a => a.DefinitionUuid.Equals(attribute.Uuid));
            if (existingAttribute == null && calculationResult != null)
            {
                existingAttribute = new DataAttribute()
                {
                    DefinitionUuid = attribute.Uuid,
                    Name = attribute.Name,
                    DataType = attribute.GetHostAttributeType(),
                    Sources = new List<DataAttributeSource>
                        {
                            new DataAttributeSource
                            {
                                SourceType = AttributeSourceType.Calculated
                            }
                        }
                };

                contextEntity.Attributes.Add(existingAttribute);
            }

            if (calculationResult == null)
            {
                contextEntity.Attributes.Remove(existingAttribute);
            }
            else
            {
                existingAttribute.Value = calculationResult;
            }

            // The attribute is queued for both a new value and a removal, so its dependents are
            // recalculated in the next round.
            if (addToQueue)
            {
                this.AddChangedAttributeToCalculationQueue(lifeIndex, attribute.Uuid, contextEntity);
            }
        }

        /// <summary>
        /// Converts a script result to the stored form for the attribute type. A value that does
        /// not fit its type reaches the exception at the end, and the caller logs it as a handled
        /// failure.
        /// </summary>
        private object NormalizeCalculationResultType(object calculationResult, AttributeDefinitionModel attribute, SyncResult rulebase)
        {
            if (calculationResult == null)
                return null;
            switch (attribute.AttributeType)
            {
                case AttributeType.Reference:
                    var refModel = calculationResult as ReferenceDataModel;
                    if (refModel != null)
                        return refModel.Uuid;
                    // A non-string result becomes null here. The lookup is by code within the
                    // attribute's reference data type, and the match's UUID is stored.
                    var calculationCode = calculationResult as string;
                    var refModelFromCode = rulebase.GetReferenceModelForCodeAndUuid(calculationCode, attribute.ReferenceDataType.Uuid);
                    if (refModelFromCode != null)
                        return refModelFromCode.Uuid;
                    break;
                case AttributeType.Numeric:
                    var decimalResult = calculationResult.GetDecimal();
                    if (decimalResult.HasValue)
                        return decimalResult.Value;
                    break;
                case AttributeType.Integer:
                    var intResult = calculationResult.GetDecimal();
                    // The explicit decimal-to-long conversion truncates toward zero: 3.7 becomes 3
                    // and -3.7 becomes -3.
                    if (intResult.HasValue)
                        return (long)intResult.Value;
                    break;
                case AttributeType.Date:
                case AttributeType.PartialDate:
                    var dateResult = calculationResult as DateTime? ?? default(DateTime);
                    if (calculationResult is DateTime)
                        return dateResult;
                    // For partial dates the text is normalized by FormAnswerNormalizer before
                    // parsing; other dates are parsed from their text as is.
                    var normalizedCalculationResult=(attribute.AttributeType==AttributeType.PartialDate)?FormAnswerNormalizer.NormalizePartialDate(calculationResult.ToString()):calculationResult.ToString();
                    var dateTimeValue = DateUtils.ParseDateWithDefaultFormats(normalizedCalculationResult);
                    if (dateTimeValue != null)
                        return dateTimeValue.Value;
                    break;
                case AttributeType.Text:
                    return calculationResult.ToString();
                default:
                    // Types not listed keep the script's value unchanged.
                    return calculationResult;
            }

            throw new MagnumJSCalculationException("013", string.Format("Not expected value {0} for attribute name '{1}' with type {2}", calculationResult, attribute.Name, attribute.AttributeType.ToString()));
        }

        /// <summary>
        /// A queued attribute change and the entity it happened on; the entity can be null.
        /// </summary>
        public class CalculationQueueItem
        {
            public string AttributeUuid { get; private set; }
            public DataEntity ContextEntity { get; private set; }

            public CalculationQueueItem(string attributeUuid, DataEntity entity)
            {
                this.AttributeUuid = attributeUuid;
                this.ContextEntity = entity;
            }

            /// <summary>
            /// Compares the attribute UUID and entity name case-insensitively, together with the
            /// repeatable index, rather than comparing entity references.
            /// </summary>
            public bool IsEqualToItem(CalculationQueueItem item)
            {
                return item.AttributeUuid.EqualsInsensitive(this.AttributeUuid) 
                    && item.ContextEntity.RepeatableIndex == this.ContextEntity.RepeatableIndex 
                    && item.ContextEntity.Name.EqualsInsensitive(this.ContextEntity.Name);
            }
        }
    }
}
