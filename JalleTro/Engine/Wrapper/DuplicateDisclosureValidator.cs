/*
 * Detects when two instances of a repeating entity hold the same set of attribute values. Each
 * entry point finds the entity container for a life, then ProcessDuplicateValidation rebuilds the
 * valid tracking list from stored instances and applies the current answer by adding, updating,
 * hiding or removing it. It then finds holders whose attribute sets match another index, and moves
 * the current answer into the invalid list when its own index collides. Both tracking lists live
 * on the instance and persist across calls, so a validator built for one entity definition
 * accumulates state over a series of answers.
 */
using Common.Core;
using JalleTro.Engine;
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine.Wrapper
{
    public class DuplicateDisclosureValidator : ISectionValidator
    {
        /// <summary>
        /// Definition whose repeating instances are compared; its Uuid locates the container and
        /// its UniquenessCheckType decides how type attributes compare.
        /// </summary>
        private readonly EntityDefinitionModel entityDefinition;
        /// <summary>
        /// One holder per repeat index, built from stored data plus current answers; kept between
        /// calls and refreshed on each validation.
        /// </summary>
        private readonly List<EntityDuplicateHolderModel> validEntityTrackingList;
        /// <summary>
        /// Holders for answers that caused a duplicate; those answers are taken out of the valid
        /// list, so later comparisons ignore them until the answer changes.
        /// </summary>
        private readonly List<EntityDuplicateHolderModel> invalidEntityTrackingList;

        public DuplicateDisclosureValidator(EntityDefinitionModel definition)
        {
            entityDefinition = definition;
            validEntityTrackingList = new List<EntityDuplicateHolderModel>();
            invalidEntityTrackingList = new List<EntityDuplicateHolderModel>();
        }

        /// <summary>
        /// Returns every holder that matches at least one other holder, so both members of a pair
        /// appear: indexes 0 and 2 with equal attributes are both returned.
        /// </summary>
        public static List<EntityDuplicateHolderModel> GetDuplicatesForListAndDefinition(List<EntityDuplicateHolderModel> list, EntityDefinitionModel entityDefinitionModel)
        {
            return list.Where(e => IsDuplicate(e, list, entityDefinitionModel)).ToList();
        }

        /// <summary>
        /// Checks a single form element answer against the other instances; returns null when the
        /// life has no container for this definition.
        /// </summary>
        public DuplicateValidationModel ValidateFormElement(ProcessQuestionModel processQuestion, string questionLocator, FormElementQuestion formElement, DataEntity rootEntity, FormDefinitionModel formDefinition, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult syncResult)
        {
            if (!(caseModel.DataModel.GetLife(lifeIndex).GetEntityWithUuid(entityDefinition.Uuid) is DataEntityContainer entity))
            {
                return null;
            }
            // A missing form element counts as an empty answer, and the error is written to
            // formElement only when the element exists.
            var result = ProcessDuplicateValidation(questionLocator, formElement?.Answer ?? "", rootEntity.RepeatableIndex, entity, (SyncResult)syncResult, formDefinition, false);
            if (result.IsDuplicate)
            {
                if (formElement != null)
                {
                    formElement.HasError = true;
                    formElement.ErrorText = "Duplicate disclosures!";
                }
                // Recorded on the process question even when there is no form element to flag.
                processQuestion.AddDuplicateValidationError(questionLocator, "Duplicate disclosures!");
            }
            return result;
        }

        /// <summary>
        /// Re-runs the check when a question's visibility changes; for a hidden question its
        /// attribute is dropped from the holder instead of being compared.
        /// </summary>
        public DuplicateValidationModel ValidateVisibility(ProcessQuestionModel questionModel, ProcessQuestionModelVisibility visibilityModel, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult syncResult, string navigationUuid)
        {
            SyncResult rulebase = (SyncResult)syncResult;
            FormDefinitionModel formDefinition = rulebase.GetFormDefinitionByUuid(questionModel.NavigationUuid);
            // Returns null when there is no container at this locator, or when the question named
            // by the last uuid of the locator is a multi-entity initializing question.
            if (!(caseModel.DataModel.GetLife(lifeIndex).GetEntityWithUuid(entityDefinition.Uuid, visibilityModel.Locator) is DataEntityContainer entity) || formDefinition.IsMultiEntityInitializingQuestion(rulebase, LocatorUtils.GetLastUuid(visibilityModel.Locator)))
            {
                return null;
            }

            FormElementQuestion formElement = caseModel.GetFormModelElementForNavigationLocator(lifeIndex, questionModel.NavigationLocator).GetElementForLocator(visibilityModel.Locator, false) as FormElementQuestion;
            // A hidden question is treated as an empty answer, whatever its stored answer is.
            string answer = visibilityModel.Visibility ? (formElement?.Answer ?? "") : "";
            // When the locator carries no repeating index, the index comes from a tracked holder
            // that already has an attribute answered by this question.
            int? modelIndex = GetRepeatingIndexForQuestionIncludingStatics(visibilityModel.Locator, LocatorUtils.TryToGetRepeatingIndex(visibilityModel.Locator));
            var result = ProcessDuplicateValidation(visibilityModel.Locator, answer, modelIndex, entity, rulebase, formDefinition, false, visibilityModel.Visibility);
            if (result.IsDuplicate)
            {
                formElement.HasError = true;
                formElement.ErrorText = "Duplicate disclosures!";
                questionModel.AddDuplicateValidationError(visibilityModel.Locator, "Duplicate disclosures!");
            }
            return result;
        }

        /// <summary>
        /// Full validation of a process question: it records the definition uuid, normalizes the
        /// answer against the attribute's dictionary, runs the shared check and flags the model.
        /// </summary>
        public DuplicateValidationModel ValidateWithLifeAndRulebase(ProcessQuestionModel model, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult syncResult, string navigationUuid)
        {
            model.EntityDefinitionUuid = entityDefinition.Uuid;
            SyncResult rulebase = (SyncResult)syncResult;
            FormDefinitionModel formDefinition = rulebase.GetFormDefinitionByUuid(model.NavigationUuid);
            if (!(caseModel.DataModel.GetLife(lifeIndex).GetEntityWithUuid(entityDefinition.Uuid, model.Locator) is DataEntityContainer entity) || formDefinition.IsMultiEntityInitializingQuestion(rulebase, model.Uuid))
            {
                return null;
            }

            model.InlineLocator = formDefinition.GetInlineFormLocatorPart(model.Locator);
            string attributeUuid = GetAttributeUuidForQuestion(model.Locator, formDefinition, rulebase);
            AttributeDefinitionModel attribute = rulebase.GetRootDataModel().GetDataModelAttributeByUuid(attributeUuid);
            // Runs before ProcessDuplicateValidation reads model.Answer, so the comparison sees
            // the normalized answer.
            FormAnswerNormalizer.NormalizeUnrecognizedDictionary(model, attribute, rulebase);
            // The entity repeating index takes precedence over the navigation index; when both are
            // null, the tracked holders are searched.
            int? modelIndex = GetRepeatingIndexForQuestionIncludingStatics(model);
            var result = ProcessDuplicateValidation(model.Locator, model.Answer, modelIndex, entity, rulebase, formDefinition, model.IsForSectionRemove());
            // HasSectionValidationError takes the duplicate result, while HasError is only ever
            // raised here and never cleared, so an earlier error survives a result with no
            // duplicate.
            model.HasError |= (model.HasSectionValidationError = result.IsDuplicate);
            if (model.HasSectionValidationError)
            {
                model.ErrorText = "Duplicate disclosures!";
            }
            return result;
        }

        /// <summary>
        /// Shared pipeline: update the valid holders, find duplicates among them, check whether the
        /// current index is one of them, then update the invalid list. Example: indexes 0 and 1
        /// both hold attribute A with value X; answering for index 1 puts both in
        /// duplicateEntityList, index 1 equals repeatingIndex, so IsDuplicate is true.
        /// </summary>
        private DuplicateValidationModel ProcessDuplicateValidation(string modelLocator, string modelAnswer, int? repeatingIndex, DataEntityContainer containerEntity, SyncResult rulebase, FormDefinitionModel formDefinition, bool modelIsForRemove, bool? visibility = null)
        {
            List<EntityDuplicateHolderModel> processedValidEntityTrackingList = UpdateEntityTrackingList(containerEntity, repeatingIndex, modelLocator, modelAnswer, modelIsForRemove, formDefinition, rulebase, visibility);
            List<EntityDuplicateHolderModel> duplicateEntityList = GetDuplicatesForListAndDefinition(processedValidEntityTrackingList, entityDefinition);
            // Recomputed after the tracking update, because a holder for this question may only
            // now exist and so lets a null index resolve.
            repeatingIndex = GetRepeatingIndexForQuestionIncludingStatics(modelLocator, repeatingIndex);
            bool hasError = duplicateEntityList.Any(e => e.RepeatableIndex == repeatingIndex);
            List<EntityDuplicateHolderModel> processedInvalidEntityTrackingList = UpdateEntityHolderInvalidState(modelLocator, modelAnswer, repeatingIndex, hasError, modelIsForRemove, rulebase, formDefinition);

            return new DuplicateValidationModel
            {
                InvalidEntityTrackingList = processedInvalidEntityTrackingList,
                ValidEntityTrackingList = processedValidEntityTrackingList,
                EntityDefinition = entityDefinition,
                IsDuplicate = hasError
            };
        }

        private static bool IsDuplicate(EntityDuplicateHolderModel entity, List<EntityDuplicateHolderModel> list, EntityDefinitionModel entityDefinitionModel)
        {
            return list.Any(e => IsDuplicateWithEntity(entity, e, entityDefinitionModel));
        }

        /// <summary>
        /// Two holders match when they have different indexes, the first is not empty, both have
        /// the same number of attributes, and each attribute of the first has one in the second
        /// with the same uuid (ignoring case), an equal value and a passing type rule. Example:
        /// {A=1,B=2} at index 0 and {B=2,A=1} at index 1 match, but {A=1} and {A=1,B=2} do not,
        /// because the counts differ.
        /// </summary>
        private static bool IsDuplicateWithEntity(EntityDuplicateHolderModel first, EntityDuplicateHolderModel second, EntityDefinitionModel entityDefinitionModel)
        {
            return first.RepeatableIndex != second.RepeatableIndex
                && first.AttributeList.Any()
                && first.AttributeList.Count == second.AttributeList.Count
                && first.AttributeList.All(a => second.AttributeList
                                                      .Any(pa => string.Equals(pa.Uuid, a.Uuid, StringComparison.OrdinalIgnoreCase)
                                                                 && object.Equals(pa.Value, a.Value)
                                                                 && IsDuplicateForUniqueCheckType(pa, a.DisclosedValue, entityDefinitionModel)
                                                                 ));
        }

        /// <summary>
        /// Under MatchAll every attribute passes. Otherwise only the type attribute must also agree
        /// on its disclosed value, so two instances with the same type value but different
        /// disclosed phrases are not duplicates.
        /// </summary>
        private static bool IsDuplicateForUniqueCheckType(AttributeDuplicateHolderModel sourceAttribute, string targetAttributeDisclosedValue, EntityDefinitionModel entityDefinitionModel)
        {
            return entityDefinitionModel.UniquenessCheckType == UniquenessCheckType.MatchAll ||
                   !sourceAttribute.IsTypeAttribute ||
                   string.Equals(sourceAttribute.DisclosedValue, targetAttributeDisclosedValue);
        }

        private List<EntityDuplicateHolderModel> UpdateEntityTrackingList(DataEntityContainer containerEntity, int? processQuestionIndex, string questionLocator, string questionAnswer, bool isForRemoval, FormDefinitionModel formDefinition, SyncResult rulebase, bool? visibility)
        { 
            // Rebuilds the holders from the stored instances first, so the current answer is
            // applied on top of persisted data.
            foreach (var entity in containerEntity.RepeatingInstances)
            {
                AttributeDefinitionModel typeAttribute = entityDefinition.GetTypeAttributeDefinition();
                // Skips instances that have the type attribute with every source of DDL type; when
                // the definition has no type attribute, every instance is tracked.
                if (!(typeAttribute != null && entity.Attributes.Any(a => a.DefinitionUuid.EqualsInsensitive(typeAttribute.Uuid) && a.Sources.All(s => s.SourceType == AttributeSourceType.DDL))))
                {
                    SetupEntityHolderForCurrentEntity(entity, containerEntity, questionLocator, processQuestionIndex);
                }
            }

            // Visibility is null from entry points other than ValidateVisibility, so only an
            // explicit false counts as hidden.
            bool isInvisible = visibility.HasValue && !visibility.Value;
            if (isForRemoval)
            {
                // Removing a section drops the holder for its index entirely.
                validEntityTrackingList.RemoveAll(e => isForRemoval && processQuestionIndex == e.RepeatableIndex);
            }
            else if (isInvisible)
            {
                EntityDuplicateHolderModel holder = validEntityTrackingList.SingleOrDefault(e => e.RepeatableIndex == processQuestionIndex);
                string questionUuidInLocator = LocatorUtils.GetLastUuid(questionLocator);
                // Finds the hidden question's attribute by its exact form locator or by the
                // question uuid at the end of the locator.
                var attribute = holder?.AttributeList?.SingleOrDefault(a => string.Equals(a.LocatorInForm, questionLocator) || string.Equals(a.QuestionUuid, questionUuidInLocator));
                if (attribute != null)
                {
                    holder.AttributeList.Remove(attribute);
                }
            }
            else
            {
                ProcessCurrentAnswerForEntityTracking(questionLocator, questionAnswer, processQuestionIndex, formDefinition, rulebase, validEntityTrackingList);
            }

            // The result keeps the current index plus the indexes still present in the container,
            // so holders for deleted instances stay tracked but are not compared.
            return validEntityTrackingList.Where(e => e.RepeatableIndex == processQuestionIndex || containerEntity.RepeatingInstances.Any(r => r.RepeatableIndex == e.RepeatableIndex)).ToList();
        }

        /// <summary>
        /// Copies an instance's non-calculated attributes into a holder. The holder is found by
        /// index, or else it is a holder with a null index whose attributes all appear in the copy
        /// with equal uuid, value, question uuid and disclosed value; this adopts answers tracked
        /// before the instance had an index.
        /// </summary>
        private void SetupEntityHolderForCurrentEntity(DataEntity entity, DataEntityContainer containerEntity, string questionLocator, int? processQuestionIndex)
        {
            List<AttributeDuplicateHolderModel> currentEntityAttributes = entity.Attributes.Where(attr => !attr.Sources.Any(s => s.SourceType == AttributeSourceType.Calculated))
                                                                                            .Select(parentAttr => new AttributeDuplicateHolderModel(parentAttr)).ToList();
            EntityDuplicateHolderModel entityHolder = validEntityTrackingList.SingleOrDefault(e => e.RepeatableIndex == entity.RepeatableIndex) ??
                                          validEntityTrackingList.FirstOrDefault(e => e.RepeatableIndex == null
                                                                                    && e.AttributeList.All(pa => currentEntityAttributes.Any(p => string.Equals(pa.Uuid, p.Uuid)
                                                                                                                                             && object.Equals(pa.Value, p.Value)
                                                                                                                                             && string.Equals(pa.QuestionUuid, p.QuestionUuid)
                                                                                                                                             && string.Equals(pa.DisclosedValue, p.DisclosedValue))));
            if (entityHolder == null)
            {
                entityHolder = new EntityDuplicateHolderModel(entity.RepeatableIndex);
                validEntityTrackingList.Add(entityHolder);
            }

            // Replaces the attribute list as a whole, discarding answers applied earlier; the
            // current answer is applied again afterwards unless the question is removed or hidden.
            entityHolder.AttributeList = currentEntityAttributes;
            entityHolder.RepeatableIndex = entity.RepeatableIndex;

            // Only the holder for the index under validation gets the question locator, which
            // DoesLocatorBelongToSameRepeaterParent later reads.
            if (entityHolder.RepeatableIndex == processQuestionIndex)
            {
                entityHolder.EntityLocatorInForm = questionLocator;
            }
        }

        /// <summary>
        /// Finds the attribute a question writes to. When the locator has an inline form part, the
        /// question is looked up in that inline form, named by the last uuid of that part;
        /// otherwise it is looked up in the given form.
        /// </summary>
        private string GetAttributeUuidForQuestion(string questionLocator, FormDefinitionModel formDefinition, SyncResult rulebase)
        {
            string innerLocator = formDefinition.GetInlineFormLocatorPart(questionLocator);
            if (!string.IsNullOrEmpty(innerLocator))
            {
                string formUuid = LocatorUtils.GetLastUuid(innerLocator);
                formDefinition = rulebase.GetFormDefinitionByUuid(formUuid);
            }

            string questionUuid = LocatorUtils.GetLastUuid(questionLocator);
            // Null when the uuid does not name a question definition.
            return (formDefinition.MainSection.GetDefinitionByUuid(questionUuid) as QuestionDefinitionModel)?.AttributeDefinitionUuid;
        }

        private int? GetRepeatingIndexForQuestionIncludingStatics(ProcessQuestionModel processQuestion)
        {
            int? index = processQuestion.GetEntityRepeatingIndex() ?? processQuestion.GetNavigationIndex();
            return GetRepeatingIndexForQuestionIncludingStatics(processQuestion.Locator, index);
        }

        /// <summary>
        /// A non-null index is returned unchanged; otherwise the first valid holder with an
        /// attribute from this question supplies its index, which may itself be null.
        /// </summary>
        private int? GetRepeatingIndexForQuestionIncludingStatics(string locator, int? intitialIndex)
        {
            var index = intitialIndex;
            if (index == null)
            {
                return validEntityTrackingList.Where(e => e.AttributeList.Any(a => a.QuestionUuid.EqualsInsensitive(LocatorUtils.GetLastUuid(locator)))).FirstOrDefault()?.RepeatableIndex;
            }
            return index;
        }

        /// <summary>
        /// Inserts or updates the current answer in the given list, valid or invalid, under the
        /// resolved index, creating a holder with this locator when none exists. An existing
        /// attribute with the same definition uuid keeps its identity but takes the new value,
        /// disclosed value and locator; its QuestionUuid is not overwritten.
        /// </summary>
        private AttributeDuplicateHolderModel ProcessCurrentAnswerForEntityTracking(string locator, string answer, int? index, FormDefinitionModel formDefinition, SyncResult rulebase, List<EntityDuplicateHolderModel> list)
        {
            index = GetRepeatingIndexForQuestionIncludingStatics(locator, index);
            EntityDuplicateHolderModel entityHolder = list.SingleOrDefault(e => e.RepeatableIndex == index);
            if (entityHolder == null)
            {
                entityHolder = new EntityDuplicateHolderModel(index, locator);
                list.Add(entityHolder);
            }

            string attributeUuid = GetAttributeUuidForQuestion(locator, formDefinition, rulebase);
            AttributeDuplicateHolderModel responseAttributeHolderModel = GetDuplicateAttributeModelForAnswer(locator, answer, rulebase, attributeUuid);

            var tempAttribute = entityHolder.AttributeList.SingleOrDefault(a => a.Uuid.EqualsInsensitive(attributeUuid));
            if (tempAttribute == null)
            {
                entityHolder.AttributeList.Add(responseAttributeHolderModel);
            }
            else
            {
                tempAttribute.Value = responseAttributeHolderModel.Value;
                tempAttribute.DisclosedValue = responseAttributeHolderModel.DisclosedValue;
                tempAttribute.LocatorInForm = responseAttributeHolderModel.LocatorInForm;
            }

            return responseAttributeHolderModel;
        }

        /// <summary>
        /// Builds a temporary DataAttribute from the raw answer, normalized to the host attribute's
        /// data type and given one Discolsed source, so the resulting copy compares like attributes
        /// loaded from stored instances.
        /// </summary>
        private AttributeDuplicateHolderModel GetDuplicateAttributeModelForAnswer(string locator, string answer, SyncResult rulebase, string attributeUuid)
        {
            AttributeDefinitionModel attrDef = rulebase.GetRootDataModel().GetDataModelAttributeByUuid(attributeUuid);
            AttributeDataType dataType = attrDef.GetHostAttributeType();
            var responseAttribute = new DataAttribute
            {
                DefinitionUuid = attributeUuid,
                Name = attrDef.Name,
                DataType = dataType,
                Value = CaseAnswerNormalizer.GetNormalizedDisclosureAnswer(answer, dataType)
            };

            responseAttribute.Sources = new List<DataAttributeSource>
                                      {
                                         new DataAttributeSource
                                         {
                                            QuestionUuid = LocatorUtils.GetLastUuid(locator),
                                            DisclosedValue = answer.GetDictionaryPhrase(responseAttribute, rulebase),
                                            SourceType = AttributeSourceType.Discolsed
                                         }
                                      };

            return new AttributeDuplicateHolderModel(responseAttribute) { LocatorInForm = locator };
        }

        /// <summary>
        /// On a duplicate, the answer is copied into the invalid list and removed from the valid
        /// holder at the same index, so it stops counting in later comparisons. Otherwise, a
        /// section removal drops the invalid holder for that index, and any other answer drops the
        /// invalid attributes recorded at this exact locator.
        /// </summary>
        private List<EntityDuplicateHolderModel> UpdateEntityHolderInvalidState(string locator, string answer, int? repeatingIndex, bool hasError, bool isForRemove, SyncResult rulebase, FormDefinitionModel formDefinition) 
        {
            if (hasError)
            {
                AttributeDuplicateHolderModel holderModel = ProcessCurrentAnswerForEntityTracking(locator, answer, repeatingIndex, formDefinition, rulebase, invalidEntityTrackingList);

                // A duplicate at repeatingIndex means a valid holder with that index was in the
                // compared list, so one exists here; the cast relies on AttributeList being
                // assigned a List, as everywhere in this code.
                var entity = validEntityTrackingList.Single(e => e.RepeatableIndex == repeatingIndex);
                ((List<AttributeDuplicateHolderModel>)entity.AttributeList).RemoveAll(i => i.Uuid.EqualsInsensitive(holderModel.Uuid));
            }
            else
            {
                EntityDuplicateHolderModel entityHolder = invalidEntityTrackingList.SingleOrDefault(e => e.RepeatableIndex == repeatingIndex);
                if (entityHolder != null)
                {
                    if(isForRemove)
                    {
                        invalidEntityTrackingList.Remove(entityHolder);
                    }
                    else
                    {
                        ((List<AttributeDuplicateHolderModel>)entityHolder.AttributeList).RemoveAll(a => string.Equals(a.LocatorInForm, locator));
                    }
                }
            }
            // When the entity sits under another repeating entity, only the invalid holders under
            // the same outer repeat instance are returned.
            if(IsDefinitionInsideAnotherRepeater(rulebase))
            {
               return invalidEntityTrackingList.Where(e => DoesLocatorBelongToSameRepeaterParent(e, locator)).ToList();
            }
            return invalidEntityTrackingList;
        }

        /// <summary>
        /// Walks up the parent definitions to the one named life, ignoring case; any repeating
        /// ancestor below it returns true.
        /// </summary>
        private bool IsDefinitionInsideAnotherRepeater(SyncResult rulebase)
        {
            var parentDefinitionModel = rulebase.GetEntityDefinitionByUuid(entityDefinition.ParentUuid);
            while (!string.Equals("life", parentDefinitionModel.Name, StringComparison.OrdinalIgnoreCase))
            {
               if(parentDefinitionModel.Repeating)
                {
                    return true;
                }
                parentDefinitionModel = rulebase.GetEntityDefinitionByUuid(parentDefinitionModel.ParentUuid);
            }
            return false;
        }

        /// <summary>
        /// Compares every repeating index of the two locators except the last; they share a parent
        /// when all these outer indexes agree. Example: [1,0] and [1,2] return true, while [0,2]
        /// and [1,2] return false. Locators with different index counts, or with at most one index,
        /// count as the same parent.
        /// </summary>
        private bool DoesLocatorBelongToSameRepeaterParent(EntityDuplicateHolderModel entityDuplicateHolder, string locator)
        {
            var repeatingIndexList = LocatorUtils.GetListOfRepeatingIndexesFromLocator(locator);
            var entityHolderList = LocatorUtils.GetListOfRepeatingIndexesFromLocator(entityDuplicateHolder.EntityLocatorInForm);
            if (repeatingIndexList.Count() == entityHolderList.Count() && entityHolderList.Count() > 1)
            {
                for (int i = 0; i < repeatingIndexList.Count() - 1; i++)
                {
                    if (repeatingIndexList[i] != entityHolderList[i])
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
