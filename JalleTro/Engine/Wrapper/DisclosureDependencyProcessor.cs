using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Eninge.Evaluator;
using JalleTro.Engine;
using JalleTro.Engine.Form;
using JalleTro.Engine.Interface;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// DDL structure
    /// </summary>
    public class DisclosureDependencyProcessor : IDisclosureDependencyProcessor
    {
        private static readonly ILogger Logger = LogManager.GetLogger<DisclosureDependencyProcessor>();

        public class ActivationResult
        {
            public IList<DataEntity> ActivatedEntites { get; set; }
            public IList<DataEntity> DeactivatedEntities { get; set; }
            public IList<DataEntity> RemovedDDLSourceEntities { get; set; }

            public ActivationResult()
            {
                ActivatedEntites = new List<DataEntity>();
                DeactivatedEntities = new List<DataEntity>();
                RemovedDDLSourceEntities = new List<DataEntity>();
            }
        }

        public class DDLActivationQueueModel
        {
            public bool IsActive { get; set; }
            public string ContainerUuid { get; set; }
            public string DestinationAttributeUuid { get; set; }
            public string DestinationAttributeValue { get; set; }
            public string ActivationAttributeUuid { get; set; }
            public string QuestionUuid { get; set; }
        }

        internal class DDLActivationQueueMultiple : DDLActivationQueueModel
        {
            public IList<bool> IsActiveList { get; set; }
        }

        internal class DDLAttributeQueueItem
        {
            public string AttributeDefinitionUuid { get; set; }
            public object OldValue { get; set; }
            public string QuestionUuid { get; set; }
        }

        internal class DDLRemovalQueueItem
        {
            public string ContainerUuid { get; set; }
            public IList<DataEntity> RemovedItems { get; set; }
        }

        private IList<DDLActivationQueueModel> activationQueue;
        private IList<DDLAttributeQueueItem> changedAttributeQueue;
        private IList<DDLRemovalQueueItem> removedEntityQueue;

        private readonly ICalculationRuleEvaluator ruleEvaluator;

        private readonly IDataModelLocator dataModelLocator;

        public DisclosureDependencyProcessor(ICalculationRuleEvaluator ruleEvaluator, IDataModelLocator dataModelLocator)
        {
            this.dataModelLocator = dataModelLocator;
            this.ruleEvaluator = ruleEvaluator;
            changedAttributeQueue = new List<DDLAttributeQueueItem>();
            activationQueue = new List<DDLActivationQueueModel>();
            removedEntityQueue = new List<DDLRemovalQueueItem>();
        }

        /// <summary>
        /// Adds the changed attribute to ddl queue.
        /// </summary>
        /// <param name="attribute">Attribute.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="ddlQuestionUuid">DDL question Uuid.</param>
        public void AddChangedAttributeToDDLQueue(AttributeDefinitionModel attribute, object oldValue, string ddlQuestionUuid)
        {
            // The queue is recreated when null so an attribute change can always be recorded.
            if (changedAttributeQueue == null)
            {
                // if the queue empty example only after setting the selected phrases to hide by refresh then 
                // simply we need again make sure a queue is empty
                changedAttributeQueue = new List<DDLAttributeQueueItem>();
            }
            changedAttributeQueue.Add(new DDLAttributeQueueItem
                {
                    AttributeDefinitionUuid = attribute?.Uuid,
                    OldValue = oldValue,
                    QuestionUuid = ddlQuestionUuid
                });
    
        }

        /// <summary>
        /// Adds the removed container entities to queue.
        /// </summary>
        /// <param name="removedEntities">Removed entities.</param>
        /// <param name="containerUuid">Container uuid.</param>
        public void AddRemovedContainerEntitiesToQueue(IList<DataEntity> removedEntities, string containerUuid)
        {
            removedEntityQueue.Add(new DDLRemovalQueueItem
                {
                    ContainerUuid = containerUuid,
                    RemovedItems = removedEntities
                });
        }

        /// <summary>
        /// Clears the attribute queue.
        /// </summary>
        public void ClearAttributeQueue()
        {
            changedAttributeQueue.Clear();
            removedEntityQueue.Clear();
        }
        /// <summary>
        /// Gets the removed entities for container with uuid.
        /// </summary>
        /// <returns>The removed entities for container with uuid.</returns>
        /// <param name="containerUuid">Container uuid.</param>
        public IList<DataEntity> GetRemovedEntitiesForContainerWithUuid(string containerUuid)
        {
            // Only the first matching removal batch for the container is returned; null when there
            // is none.
            return removedEntityQueue.FirstOrDefault(r => r.ContainerUuid.EqualsInsensitive(containerUuid))?.RemovedItems;
        }
    

        /// <summary>
        /// Processes the DDLs for attribute with uuid.
        /// </summary>
        /// <returns>The DD ls for attribute with uuid.</returns>
        /// <param name="answerUuid">Attribute uuid.</param>
        /// <param name="answerLocator">Attribute locator.</param>
        /// <param name="attributeDefinition">Attribute definition.</param>
        /// <param name="conditionEvaluator">Condition evaluator.</param>
        /// <param name="rulebaseSyncResult">Rulebase sync result.</param>
        /// <param name="caseModel">Case model.</param>
        /// <param name="lifeIndex">Life index.</param>
        /// <param name="navigationUuid">Navigation uuid.</param>
        /// <param name="navigationIndex">Navigation index.</param>
        /// <param name="visibility">If set to <c>true</c> visibility.</param>
        public DisclosureDependencyProcessor.ActivationResult ProcessAnswer(string answerUuid, string answerLocator, AttributeDefinitionModel attributeDefinition, IConditionEvaluator conditionEvaluator, IRulebaseSyncResult rulebaseSyncResult, CaseModel caseModel, int lifeIndex, string navigationUuid, int? navigationIndex, bool? visibility = null)
        {
            // The most recent queued change for this attribute supplies the old value; non-string
            // old values become null through the cast.
            string oldValue = changedAttributeQueue.LastOrDefault(a => a.AttributeDefinitionUuid.EqualsInsensitive(attributeDefinition.Uuid))?.OldValue as string;
            if (removedEntityQueue != null)
            {
                var index = LocatorUtils.TryToGetRepeatingIndex(answerLocator);
                // When the answer sits inside a repeater, only removed entities at the same
                // repeating index are considered; the old value from a removed entity wins over
                // the one recorded in the attribute queue. SingleOrDefault throws if more than one
                // removed entity carries this attribute for that index.
                oldValue = (removedEntityQueue?
                            .SelectMany(i => i.RemovedItems.Where(ri => !index.HasValue || ri.RepeatableIndex == index))
                            .SelectMany(r => r.Attributes.Where(a => a.DefinitionUuid.EqualsInsensitive(attributeDefinition.Uuid))).ToList().SingleOrDefault()?.Value as string) ?? oldValue;

            }
            // A visibility-driven call with no old value and an empty current answer has nothing
            // to switch on or off, so an empty result is returned without evaluating any link.
            if (visibility.HasValue && string.IsNullOrEmpty(oldValue))
            {
                if (IsDDLAnswerByLocatorEmpty(answerLocator, caseModel, lifeIndex, (SyncResult)rulebaseSyncResult,navigationUuid,navigationIndex))
                {
                    return new ActivationResult();
                }
            }
            ActivationResult result = ProcessItem(attributeDefinition, caseModel, lifeIndex, answerUuid, answerLocator, oldValue, (SyncResult)rulebaseSyncResult, conditionEvaluator);

            // The activation queue must be resolved before it is cleared, because ProcessItem only
            // collects per-link outcomes and the add or remove decisions for existing entities are
            // made from the whole queue.
            ProcessDDLActivationQueue(caseModel, lifeIndex, answerLocator, answerUuid,attributeDefinition, result);
            // Clearing here keeps outcomes of one answer from leaking into the grouping done for
            // the next answer.
            activationQueue.Clear();

            Logger.Debug($"DDL: activated: {result.ActivatedEntites.Count} || deactivated: {result.DeactivatedEntities.Count} || removed sources: {result.RemovedDDLSourceEntities.Count}");
           
            return result;
        }

        /// <summary>
        /// Tries to get ddl instances by web from element.
        /// </summary>
        /// <param name="sectionElement">Section element.</param>
        /// <param name="containerEntity">Container repeating INSTANCE entity.</param>
        /// <param name="dataModel">Data model.</param>
        /// <param name="formDefinition">Form definition.</param>
        public IList<DataEntity> TryToGetDDLInstancesByFormElement(FormElementSection sectionElement, DataEntityContainer containerEntity, DataModel dataModel, FormDefinitionModel formDefinition)
        {
            //get the type attribute of a container with uuid from web form's eleemnt 
            string typeAttributeUuid = GetTypeAttributeUuidForEntityUuid(dataModel, containerEntity.DefinitionUuid);
            //get the attribute definition with uuid from the form in the web where ever the the container entity was added
            var typeAttributeDefinition = formDefinition.MainSection.GetDefinitionByAttributeUuid(typeAttributeUuid) as QuestionDefinitionModel;
            //get the question form element with the uuid that we just get from attribute definition
            var question = typeAttributeDefinition == null ? null : sectionElement.ChildElements.GetFormElementWithUuidForList(typeAttributeDefinition.Uuid) as FormElementQuestion;

            //get  the ddl instance entities that go with the give question
            return (question == null ? null : GetDDLInstances(question.Answer, typeAttributeUuid, containerEntity, typeAttributeDefinition.IsMultiValue()));
        }

        /// <summary>
        /// Tries to get ddl instances by answer.
        /// </summary>
        /// <returns>The DDL instances by answer.</returns>
        /// <param name="answer">Answer.</param>
        /// <param name="life">Life.</param>
        /// <param name="rulebase">Rulebase.</param>
        /// <param name="formDefinition">Form definition.</param>
        public IList<DataEntity> TryToGetDDLInstancesByAnswer(ProcessQuestionModel answer, DataEntity life, SyncResult rulebase, FormDefinitionModel formDefinition)
        {
            // Answers with an inline locator are not resolved here and yield null.
            if (string.IsNullOrEmpty(answer.InlineLocator))
            {
                //find the entity definition from the repeating container form where ever the question was added
                var entityDefinition = GetEntityDefinitionFromAnswer(answer,rulebase, formDefinition);
                // Only repeating dictionary entities present under the given life are searched.
                if (entityDefinition.Repeating && entityDefinition.Dictionary &&
                    life?.GetEntityWithUuid(entityDefinition.Uuid) is DataEntityContainer containerEntity)
                {
                    string typeAttributeUuid = GetTypeAttributeUuidForEntityUuid(rulebase.GetRootDataModel(), entityDefinition.Uuid);

                    return GetDDLInstances(answer.Answer, typeAttributeUuid, containerEntity, answer.IsMultiEntityAnswer);
                }
            }
            return null;
        }

        private bool IsDDLAnswerByLocatorEmpty(string locator, CaseModel caseModel, int lifeIndex, SyncResult rulebase,string navigationUuid,int? navigationIndex)
        {
            string inlineFormLocator = null;
            if (LocatorUtils.IsWithRepeater(locator))
            {
                inlineFormLocator = DefinitionModelLocatorResolver.GetInlineFormLocatorPart(rulebase.GetFormDefinitionByUuid(navigationUuid), locator);
            }
            return string.IsNullOrEmpty((FormModelLocatorResolver.GetFormElementForLocator(caseModel, lifeIndex, locator,inlineFormLocator, navigationUuid, navigationIndex) as FormElementQuestion)?.Answer);
        }

        /// <summary>
        /// RuleBase
        /// </summary>
        /// <returns>The entity definition from answer.</returns>
        /// <param name="answer">Answer.</param>
        /// <param name="rulebase">Rulebase.</param>
        private EntityDefinitionModel GetEntityDefinitionFromAnswer(ProcessQuestionModel answer, SyncResult rulebase, FormDefinitionModel formDefinition)
        {
            if (!string.IsNullOrEmpty(answer.EntityDefinitionUuid))
            {
                return rulebase.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => e.Uuid.EqualsInsensitive(answer.EntityDefinitionUuid));
            }
            
            return formDefinition.GetEntityDefinitionByQuestionUuid(rulebase,answer.Uuid, out var parentUuid);
        }

        /// <summary>
        /// Checks for active DD ls.
        /// </summary>
        /// <returns><c>true</c>, if for active DD ls was checked, <c>false</c> otherwise.</returns>
        /// <param name="conditionEvaluator">Condition evaluator.</param>
        /// <param name="rulebaseSyncResult">Rulebase sync result.</param>
        /// <param name="repeatingInstance">Repeating instance.</param>
        public bool CheckForActiveDDLs(IConditionEvaluator conditionEvaluator, IRulebaseSyncResult rulebaseSyncResult, DataEntity repeatingInstance)
        {
            SyncResult rulebase = (SyncResult)rulebaseSyncResult;
            var typeAttributeUuid = GetTypeAttributeUuidForEntityUuid(rulebase.GetRootDataModel(), repeatingInstance.DefinitionUuid);
            // An instance without its type attribute has nothing a link could target.
            var typeAttribute = repeatingInstance.Attributes.SingleOrDefault(a => a.DefinitionUuid.EqualsInsensitive(typeAttributeUuid));
            if (typeAttribute == null)
            {
                return false;
            }
            var typeAttributeValue = (string)typeAttribute.Value;
            return GetDDLsWithSameDestination(rulebase, typeAttributeUuid, typeAttributeValue)
                .Any(d => conditionEvaluator.EvaluateDDLActivationRuleWithCondition(d, out string _));
        }

           
        private ActivationResult ProcessItem(AttributeDefinitionModel attributeDefinition,
                                    CaseModel caseModel,
                                    int lifeIndex,
                                    string ddlQuestionUuid,
                                    string questionLocator,
                                    string oldValue,
                                    SyncResult rulebase,
                                    IConditionEvaluator conditionEvaluator)
        {

            List<DisclosureDependencyLinkModel> ddlModels = new List<DisclosureDependencyLinkModel>();

            if (attributeDefinition.DisclosureDependencyLinks != null)
            {
                ddlModels.AddRange(attributeDefinition.DisclosureDependencyLinks);
            }

            var ddlModelsForStatements = new List<DisclosureDependencyLinkModel>();
            foreach (var ddl in ddlModels)
            {
                var sameDestinationDDL = GetDDLsWithSameDestination(rulebase, ddl.DestinationAttributeUuid, GetValueFromDDL(ddl.DestinationValue));
                ddlModelsForStatements.AddRange(sameDestinationDDL);
            }
            // Links of the changed attribute are followed by every link, anywhere in the data
            // model, that targets the same destination attribute and value, so that all competing
            // sources are re-evaluated together.
            ddlModels.AddRange(ddlModelsForStatements);

            // For a "type" attribute, links pointing at each previously selected value are added
            // too, so entries whose value was just deselected are re-evaluated. The old value is a
            // ';'-separated list, e.g. "a;b;" yields "a" and "b".
            if (attributeDefinition.Name.EqualsInsensitive("type") && !string.IsNullOrEmpty(oldValue))
            {
                var oldValuesUuid = oldValue.Split(';').Where(a => !string.IsNullOrEmpty(a));
                foreach (var oldEntityUuid in oldValuesUuid)
                {
                    var changedValueDDLs = GetDDLsWithSameDestination(rulebase, attributeDefinition.Uuid, oldEntityUuid);
                    ddlModels.AddRange(changedValueDDLs);
                }
            }

            ActivationResult result = new ActivationResult();

            // Distinct removes links gathered twice through the different lookups, so each link
            // adds at most one queue item.
            foreach (var ddl in ddlModels.Distinct())
            {
                var queueItem = ProcessDDL(ddl, caseModel, lifeIndex, rulebase, conditionEvaluator, ddlQuestionUuid, questionLocator, result);
                // The container entity might not be found, in which case the queue item is null.
                if (queueItem != null)
                {
                    activationQueue.Add(queueItem);
                }
            }

            return result;
        }

        private IList<DataEntity> GetDDLInstances(string answer, string typeAttributeUuid,
                                                  DataEntityContainer containerEntity,
                                                  bool isForMultiEntity = false)
        {
            // Empty answers, and answers that match no entry, both give null rather than an empty
            // list.
            if (string.IsNullOrEmpty(answer))
            {
                return null;
            }
            List<DataEntity> repeatingEntities = new List<DataEntity>();

            if (isForMultiEntity)
            {
                // here split for ;
                foreach (var answerValue in answer.Split(';').Where(a => !string.IsNullOrEmpty(a)))
                {
                    repeatingEntities.AddRange(GetDDLInstancesForAnswer(answerValue, null, typeAttributeUuid, containerEntity));
                }
            }
            else
            {
                // A single-value answer is read as "value;phrase": the first part is matched
                // against the attribute value and the last against the disclosed value. Without a
                // ';' both parts are the whole answer.
                string answerValue = answer.Split(';').First();
                string answerPhrase = answer.Split(';').Last();
                repeatingEntities = GetDDLInstancesForAnswer(answerValue, answerPhrase, typeAttributeUuid, containerEntity).ToList();
            }

            if (!repeatingEntities.Any())
            {
                return null;
            }

            return repeatingEntities.ToList();
        }

        private IList<DataEntity> GetDDLInstancesForAnswer(string answerVaule, string answerPhrase, string typeAttributeUuid,DataEntityContainer containerEntity)
        {

            //find the repeating entity with a given attribute value
            // and only if their a active ddl source
            return containerEntity.RepeatingInstances.Where(r => r.Attributes.Any(a => (a.Sources.All(s => s.SourceType == AttributeSourceType.DDL) &&
                                                                                        a.DefinitionUuid.EqualsInsensitive(typeAttributeUuid) &&
                                                                                        ((string.IsNullOrEmpty(a.DisclosedValue) &&
                                                                                          ((string)a.Value).EqualsInsensitive(answerVaule)
                                                                                         ) ||
                                                                                         (!string.IsNullOrEmpty(a.DisclosedValue) &&
                                                                                          ((string)a.Value).EqualsInsensitive(answerVaule) &&
                                                                                          a.DisclosedValue.EqualsInsensitive(answerPhrase))
                                                                                         ))))
                                       .ToList();
        }

        private IList<DisclosureDependencyLinkModel> GetDDLsWithSameDestination(SyncResult rulebase, string typeAttributeUuid, string typeAttributeValue)
        {
            //find ddl with sames destination value
            return rulebase.GetRootDataModel().EntityDefinitions
                          .SelectMany(arg => arg.AttributeDefinitions.Where(ad => ad.DisclosureDependencyLinks != null)
                                              .SelectMany(a => a.DisclosureDependencyLinks.Where(d => d.DestinationAttributeUuid.EqualsInsensitive(typeAttributeUuid) &&
                                                                                                     GetValueFromDDL(d.DestinationValue).EqualsInsensitive(typeAttributeValue))))
                          .ToList();
                                                                                                                            
        }

        /// <summary>
        ///  find the Uuid of the  attributeDefinition in the ruleBase
        /// </summary>
        /// <returns>The type attribute uuid for entity uuid.</returns>
        /// <param name="dataModel">ruleBase.</param>
        /// <param name="entityDefinitionUuid">Uuid</param>
        private string GetTypeAttributeUuidForEntityUuid(DataModel dataModel, string entityDefinitionUuid)
        {
            // Single throws when the entity definition is not in the data model, so the
            // null-conditional after it only covers a missing type attribute definition.
            return dataModel.EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(entityDefinitionUuid))?.GetTypeAttributeDefinition()?.Uuid;
        }

        // THis method gets and activationResult which is basically the containt of
        // all  entities that are activeted deactivated and removed
        public DDLActivationQueueModel ProcessDDL(DisclosureDependencyLinkModel ddlModel,
                                   CaseModel caseModel, int lifeIndex,
                                   SyncResult rulebase,
                                   IConditionEvaluator conditionEvaluator,
                                   string ddlQuestionUuid,
                                   string questionLocator,
                                   ActivationResult activationResult)
        {
            EntityDefinitionModel repeatingEntityDefinition = rulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(ddlModel.DestinationAttributeUuid);
            //find the instance that has a Uuid from the rulebase in the case model
            if (!(caseModel.DataModel.GetLife(lifeIndex).GetEntityWithUuid(repeatingEntityDefinition.Uuid, questionLocator) is DataEntityContainer repeatingEntityForUuid))
            {
                Logger.Error($"Cannot find entity from locator {questionLocator} and uuid {repeatingEntityDefinition.Uuid}");
                return null;
            }
            EntityDefinitionModel activationEntityDefinition = rulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(ddlModel.ActivationAttributeUuid);
            // The condition is evaluated in the context of the answer's locator only when the
            // destination entity lies under the activation entity; otherwise it is evaluated
            // without a locator context.
            bool isChildOfRepeatingEntity = repeatingEntityDefinition.DoesEntityDefinitionHasParentWithUuid(activationEntityDefinition.Uuid, rulebase);
            conditionEvaluator.SetContextByLocator(isChildOfRepeatingEntity ? questionLocator : null);
            //Evaluate Condition inside question_condition 
            var isActived = conditionEvaluator.EvaluateDDLActivationRuleWithCondition(ddlModel, out string sourceOfActivationQuestionUuid);
            if (isActived)
            {
                string ddlDestinationValue = GetValueFromDDL(ddlModel.DestinationValue);
                // the repeating entity to be activated that also has the atttribute where we have the atrribute uuid
                var destinationRepeatingEntity = repeatingEntityForUuid.RepeatingInstances.FirstOrDefault(r => r.GetAttributeByUuid(ddlModel.DestinationAttributeUuid) != null && ddlDestinationValue.Equals(r.GetAttributeByUuid(ddlModel.DestinationAttributeUuid).Value));
                // When the evaluator names no source question, the answered question becomes the
                // source recorded on the entry.
                sourceOfActivationQuestionUuid = sourceOfActivationQuestionUuid ?? ddlQuestionUuid;
                // only add the repeating entity if it done exist with where using the given attriute uuid
                if (destinationRepeatingEntity == null)
                {
                    // A new entry is created only if none with this destination value exists; an
                    // existing one just gains one more DDL source, so each entry is removed only
                    // when its last source is gone.
                    AddEntityForDDL(repeatingEntityDefinition, repeatingEntityForUuid, caseModel, lifeIndex, ddlModel, sourceOfActivationQuestionUuid, activationResult, rulebase);
                }
                else
                {
                    destinationRepeatingEntity.GetTypeAttribute().AddSource(AttributeSourceType.DDL, sourceOfActivationQuestionUuid);
                }

            }

            // Inactive links are queued too, since the queue decides deactivation; the queue item
            // is returned whether or not activation happened.
            return new DDLActivationQueueModel
            {
                IsActive = isActived,
                ContainerUuid = repeatingEntityForUuid.DefinitionUuid,
                DestinationAttributeUuid = ddlModel.DestinationAttributeUuid,
                ActivationAttributeUuid = ddlModel.ActivationAttributeUuid,
                DestinationAttributeValue = GetValueFromDDL(ddlModel.DestinationValue),
                QuestionUuid = sourceOfActivationQuestionUuid
            };


        }

        // at the end of every DDL Activation if a destination Attributes get activated by more than one  source
        // then true value has more significance value than a false value
        //If any of the activation result is true repeating entity is activated-- logic core
        private void ProcessDDLActivationQueue(CaseModel caseModel, int lifeIndex, string locator, string questionUuid, AttributeDefinitionModel attributeDefinition, ActivationResult activationResult)
        {
            // group by to set the right result for the queued active items and extract active definitions
            var groupedQueue = activationQueue
                .GroupBy(a => new { a.DestinationAttributeUuid, a.DestinationAttributeValue, a.ContainerUuid })
                .Select(q => new DDLActivationQueueMultiple
                {
                    DestinationAttributeUuid = q.Key.DestinationAttributeUuid,
                    DestinationAttributeValue = q.Key.DestinationAttributeValue,
                    ContainerUuid = q.Key.ContainerUuid,
                    IsActive = q.Any(l => l.IsActive)
                }).ToList();
            var life = caseModel.DataModel.GetLife(lifeIndex);
            foreach (var groupedItem in groupedQueue)
            {
                // get the repeating entity container
                var repeatingEntity = life.GetEntityWithUuid(groupedItem.ContainerUuid, locator) as DataEntityContainer;
                string attributeValue = GetValueFromDDL(groupedItem.DestinationAttributeValue);
                // The destination attribute may hold a ';'-separated list, so a candidate matches
                // when any listed value equals the link's value exactly.
                var ddlEntityCandidates = repeatingEntity.RepeatingInstances.Where(r => r.GetAttributeByUuid(groupedItem.DestinationAttributeUuid) != null &&
                                                                                        CompareAttributes(attributeValue, r.GetAttributeByUuid(groupedItem.DestinationAttributeUuid).Value)).ToList();
                //if that the repeating entity has true analogue of values from the queue stick with that
                var isActive = groupedItem.IsActive;
                // Iterating backwards keeps the candidate list consistent while entries are
                // removed from the container.
                for (int i = ddlEntityCandidates.Count - 1; i >= 0; i--)
                {
                    var ddlEntityCandidate = ddlEntityCandidates[i];
                    //from the queue these are the repeating entities 
                    var attr = ddlEntityCandidate.GetAttributeByUuid(groupedItem.DestinationAttributeUuid);
                    // True when no queued link driven by the answered attribute activates this
                    // value, meaning this answer no longer supports the entry.
                    var isActivationQue = !activationQueue
                        .Where(a => a.ActivationAttributeUuid.EqualsInsensitive(attributeDefinition.Uuid) && string.Equals(a.DestinationAttributeValue, attributeValue))
                        .Any(a => a.IsActive);
                    // if the activation queue item is false  and it only has one source
                    // if they have one DDL source then it is the last DDL question being deselected
                    if (!isActive && attr.Sources.All(s => s.SourceType == AttributeSourceType.DDL))
                    {
                        // removing the repeating entity from the database behind
                        repeatingEntity.RepeatingInstances.Remove(ddlEntityCandidate);
                        // add the entity to the result list that we that its deactived 
                        activationResult.DeactivatedEntities.Add(ddlEntityCandidate);
                        //if there are multiple sources then Remove source for question
                    }
                    else if (isActivationQue)
                    {
                        // Otherwise only the answered question's DDL source is removed; the entry
                        // stays while other sources remain.
                        int removed = attr.RemoveSourcesForTypeAndQuestionUuid(AttributeSourceType.DDL, questionUuid);
                        // this could possible happen when a DDF also has a DDL attribute and question
                        //A DDF source also needs to be removed if there exits a related DDF 
                        if (removed == 0)
                        {
                            // in the related DDFs check the fored question where attribute value is true
                            // if you do not find any remove by a question we have to removed wiith all source

                            // take only ddl question uuids 
                            var questionUuids = attr.Sources.Where(st => st.SourceType == AttributeSourceType.DDL).Select(sq => sq.QuestionUuid).ToList();
                            //Searching a ddl question uuid and which related ddf (as activator) is inactive but still available in FormData
                            // FormData could have a old instances of DDFs with some attributes sources of DDL. It is possible if DDFs were deactived by a activation question
                            // But also if the activation question was answered again with same value.
                            string ddlQuestionUuidForDeletion = FindQuestionUuidInRemovedDDFs(caseModel, lifeIndex, questionUuids);
                            if (!String.IsNullOrEmpty(ddlQuestionUuidForDeletion))
                            {
                                // Remove the DDL Source from the attributes if any found in old instance of DDFs
                                removed = attr.RemoveSourcesForQuestionUuid(ddlQuestionUuidForDeletion);
                            }

                        }

                        // only put it to the activation result if it was removed as last source
                        if (removed > 0)
                        {
                            // Only entries that actually lost a source are reported.
                            activationResult.RemovedDDLSourceEntities.Add(ddlEntityCandidate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the question uuid which belongs to DDF and it is activated by a ddl activation question uuid is inactive (defrived to false).
        /// In this situation DDF is not shown and hiden, but belongs to formData and has a attribute with ddl question uuid as source, which should be removed
        /// </summary>
        /// <returns>The question under removed DD fs.</returns>
        /// <param name="caseModel">Case model.</param>
        /// <param name="lifeIndex">Life index.</param>
        /// <param name="questionUuids">Question uuids.</param>
        private string FindQuestionUuidInRemovedDDFs(CaseModel caseModel, int lifeIndex, IList<string> questionUuids)
        {
            
            // The first drilldown form containing any of the DDL source questions decides which
            // source is removed; null when none match or either list is empty.
            IList<FormNavigationElementDrilldownModel> ddfs = caseModel.GetFormModelDDFsByIndex(lifeIndex, EnvironmentConstants.UNUSED_DRILLDOWN_INDEX);
            if(ddfs.Any() && questionUuids.Any()){
                foreach (var ddf in ddfs)
                {
                    string ddlQuestionUuid = ddf.FormElements.GetElementFromUuidList(questionUuids);
                    if(!string.IsNullOrEmpty(ddlQuestionUuid))
                    {
                        return ddlQuestionUuid;
                    }
                }
            }
            return null;
        }

        private bool CompareAttributes(string ddlValue, object attributeValue)
        {
            // Throws if the stored value is not a string; a null value throws as well.
            return ((string)attributeValue).Split(';')
                                           .ToList().Contains(ddlValue);
        }

        private void AddEntityForDDL(EntityDefinitionModel entityDefinition, DataEntityContainer entityContainer, CaseModel caseModel, int lifeIndex, DisclosureDependencyLinkModel ddl, string ddlQuestionUuid, ActivationResult activationResult, SyncResult rulebase)
        {
            // Single with case-sensitive Equals: the destination attribute must appear exactly
            // once in the entity definition with the same casing.
            AttributeDefinitionModel attributeDefinitionModelForUuid = entityDefinition.AttributeDefinitions.Single(a => a.Uuid.Equals(ddl.DestinationAttributeUuid));
            // The changed-entity callback is handed over so the rule evaluator is told about the
            // new entry.
            DataEntity newEntity = entityContainer.CreateNewEntityForContainer(caseModel, lifeIndex, rulebase, ruleEvaluator.AddChangedEntityToQueue);
            //Add the attributes of the destination as they need to get activated, set the result an add the new activeated entity
            newEntity.Attributes.Add(new DataAttribute
            {
                DefinitionUuid = attributeDefinitionModelForUuid.Uuid,
                Name = attributeDefinitionModelForUuid.Name,
                Value = GetValueFromDDL(ddl.DestinationValue),
                DataType = attributeDefinitionModelForUuid.GetHostAttributeType(),
                Sources = new List<DataAttributeSource> { new DataAttributeSource { SourceType = AttributeSourceType.DDL, QuestionUuid = ddlQuestionUuid } }
            });

            activationResult.ActivatedEntites.Add(newEntity);
        }

        private string GetValueFromDDL(object value)
        {
            if (value is JObject jValue)
            {
                // A destination value stored as a JSON object is reduced to its "uuid" field, read
                // case-insensitively; any other value is used through ToString, and a null value
                // throws.
                return jValue.ValueIgnoreCase<string>("uuid");
            }
            return value.ToString();
        }
    }
}
