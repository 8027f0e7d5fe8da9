/*
 * Finds the DataEntity in a case's data model that an answer or attribute belongs to, starting
 * from a life or from a given repeating root. GetRootDataEntity first tries a drill-down lookup
 * that uses the repeating index in the navigation locator and the form's theme. If that finds
 * nothing, it parses the answer locator: bracketed repeater segments are walked level by level,
 * and otherwise the question's attribute entity decides. When creation is allowed, a missing
 * repeating instance is built with its sub-entities, passed to the queue callback and added to its
 * container. GetEntityForAttribute separately picks an existing entity for an attribute or creates
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public static class CaseDataModelRootExtensions
    {
        /// <summary>
        /// Returns null when neither lookup finds an entity. Creation is off by default here, even
        /// though GetRootElementForAnswerCommon defaults it to true, so callers only get new
        /// instances when they pass true.
        /// </summary>
        public static DataEntity GetRootDataEntity(string locator, string navigationLocator, CaseModel caseModel, int lifeIndex,
            SyncResult rulebase, FormDefinitionModel formDefinition, bool shouldRecreateIfMissing = false, Action<DataEntity> addToQueueAction = null,
            DataEntity repeatingRoot = null)
        {
            // A supplied repeatingRoot replaces the life completely, and lifeIndex is then used
            // only when creating entities.
            var life = repeatingRoot ?? caseModel.DataModel.GetLife(lifeIndex);

            // The locator is parsed only when the drill-down lookup returns null.
            return TryGetRootElementForAnswerInDDF(navigationLocator, life, rulebase, formDefinition) ??
                GetRootElementForAnswerCommon(locator, life, caseModel, lifeIndex, rulebase, formDefinition, addToQueueAction, shouldRecreateIfMissing);
        }

        /// <summary>
        /// A drill-down form's root is its own entity; any other form is rooted at the life.
        /// </summary>
        public static DataEntity GetRootEntityForFormModel(this FormNavigationElementModel formModel, DataEntity life, SyncResult rulebase)
        {
            // The form definition is looked up by the form model's uuid and paired with the
            // locator built from that model.
            return TryGetRootElementForAnswerInDDF(formModel.BuildNavigationLocator(), life, rulebase,
                rulebase.GetFormDefinitionByUuid(formModel.Uuid)) ?? life;
        }

        /// <summary>
        /// Returns rootEntity when it matches the definition, then a descendant with the definition
        /// uuid, then an existing repeating instance of the container, and finally a newly created
        /// instance.
        /// </summary>
        public static DataEntity GetEntityForAttribute(EntityDefinitionModel entityDefinition, AttributeDefinitionModel attributeDefinition, CaseModel caseModel,
            DataEntity rootEntity, int lifeIndex, SyncResult rulebase, FormDefinitionModel formDefinition, string answerUuid, Action<DataEntity> addToQueueAction)
        {
            // Attributes of the "case" entity always resolve against the case data model, whatever
            // root was passed.
            if (entityDefinition.Name.EqualsInsensitive("case"))
                rootEntity = caseModel.DataModel;

            // A root matches when its name equals the definition name, ignoring case.
            bool isCurrentElementTheRightElement = rootEntity != null && entityDefinition.Name.EqualsInsensitive(rootEntity.Name);
            if (rootEntity != null && !isCurrentElementTheRightElement)
            {
                // Single throws unless exactly one entity definition has the root's definition
                // uuid.
                var entity = rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(rootEntity.DefinitionUuid));
                // because of attributes are not repeating entities, attribute entity can be in a theme which belongs to identifier or dictionary child entities for example
                isCurrentElementTheRightElement = entity.Dictionary && string.Equals(entity.ClassifierTypeUuid, entityDefinition.ParentClassifierTypeUuid, StringComparison.OrdinalIgnoreCase);

                if (!isCurrentElementTheRightElement)
                {
                    // Only a DataEntity found beneath the root is accepted here. A container with
                    // that uuid falls through to the search below.
                    var entityWithUuid = rootEntity.GetEntityWithUuid(entityDefinition.Uuid) as DataEntity;
                    if (entityWithUuid != null)
                    {
                        isCurrentElementTheRightElement = true;
                        rootEntity = entityWithUuid;
                    }
                }
            }

            DataEntity entityForAttribute = isCurrentElementTheRightElement ? rootEntity : null;
            if (entityForAttribute != null)
                return entityForAttribute;

            // A lifeIndex of -1 makes the search start from rootEntity instead of a life.
            var life = (lifeIndex == -1) ? rootEntity : caseModel.DataModel.GetLife(lifeIndex);
            var entityWithEntityUuid = life.GetEntityWithUuid(entityDefinition.Uuid);
            entityForAttribute = entityWithEntityUuid as DataEntity;

            if (entityForAttribute == null)
            {
				// When the uuid lookup returned a container instead of an entity, that container's
				// instances are used; otherwise the container is looked up by the definition's
				// parent uuid.
				var container = entityWithEntityUuid as DataEntityContainer ??
					(life.GetEntityWithUuid(entityDefinition.ParentUuid) as DataEntityContainer);
                // An instance is reused only when the answer is not inside a repeating section.
                // The first choice is an instance with an attribute sourced from this question,
                // and the second is the first instance that lacks this attribute. Inside a
                // repeating section a new instance is always created.
                if (!DefinitionModelLocatorResolver.GetListWithParentDefinitions(formDefinition.MainSection, answerUuid).Any(e => (e is SectionDefinitionModel) && ((SectionDefinitionModel)e).Repeating))
                {
                    entityForAttribute = container.RepeatingInstances.FirstOrDefault(e => e.Attributes.Any(a => a.Sources.Any(s => s.QuestionUuid.EqualsInsensitive(answerUuid))))
                        ?? container.RepeatingInstances.FirstOrDefault(i => !i.Attributes.Any(a => a.DefinitionUuid.EqualsInsensitive(attributeDefinition.Uuid)));
                }

                if (entityForAttribute == null)
                    entityForAttribute = container.CreateNewEntityForContainer(caseModel, lifeIndex, rulebase, addToQueueAction);
            }

            return entityForAttribute;
        }

        private static DataEntity TryGetRootElementForAnswerInDDF(string navigationLocator, DataEntity repeatingRoot, SyncResult rulebase,
            FormDefinitionModel formDefinition)
        {
            // A result needs both a repeating index in the navigation locator and a theme on the
            // form; without either, the method returns null.
            var navigationIndex = LocatorUtils.TryToGetRepeatingIndex(navigationLocator);

            if (navigationIndex != null && formDefinition.Theme != null)
            {
                // Single throws unless exactly one entity definition has the theme's uuid as its
                // classifier type.
                var classifierType = rulebase.GetRootDataModel().EntityDefinitions.Single(e => formDefinition.Theme.Uuid.EqualsInsensitive(e.ClassifierTypeUuid)).Uuid;
                var repeatingEntities = (repeatingRoot?.ChildEntities).FindAllEntitiesWithUuid(classifierType);
                // SingleOrDefault throws if two instances share the navigation index.
                return repeatingEntities?.SingleOrDefault(i => (i.RepeatableIndex == navigationIndex));
            }

            return null;
        }

        private static DataEntity GetRootElementForAnswerCommon(string locator, DataEntity life, CaseModel caseModel, int lifeIndex, SyncResult rulebase,
            FormDefinitionModel formDefinition, Action<DataEntity> addToQueueAction, bool shouldCreateMissing = true)
        {
            // Locators that contain repeater brackets are walked section by section. Any other
            // locator is resolved through the question's attribute.
            if (locator.IsWithRepeater())
            {
                return GetRootElementForAnswerWithRepeater(locator, life, rulebase, formDefinition, addToQueueAction, shouldCreateMissing);
            }

            return GetRootElementForAnswerNonRepeater(locator, life, caseModel, lifeIndex, rulebase, formDefinition, addToQueueAction, shouldCreateMissing);
        }

        private static DataEntity GetRootElementForAnswerWithRepeater(string locator, DataEntity life, SyncResult rulebase, FormDefinitionModel formDefinition,
            Action<DataEntity> addToQueueAction, bool shouldCreateMissing)
        {
            DataEntity repeatingRoot = null;
            // Splitting on both brackets turns "x/S1[2]/S2[0]/Q" into "x/S1", "2", "/S2", "0",
            // "/Q". Even positions end with a section uuid and odd positions hold that section's
            // index.
            var ids = locator.Split('[', ']');
            int count = ids.Count();

            for (int i = 0; i < count; i++)
            {
                // The last piece is the text after the final bracket, so it has no index to pair
                // with.
                if (i == count - 1) // skip last element
                    break;

                if (i % 2 == 0) // even
                {
                    // second element is uuid
                    var repeatingSectionUuid = ids[i].GetLastElement();
                    var section = (formDefinition?.MainSection.GetDefinitionByUuid(repeatingSectionUuid)) as SectionDefinitionModel;
                    var entity = section?.GetEntityDefinitionBySectionDefinition(rulebase);
                    // A uuid that is not a section of this form is treated as an inline subform.
                    // The entity used is then the parent of the subform's entity definition, and
                    // null is returned if no such form exists.
                    if (section == null && entity == null)
                    {
                        //try to find in subforms. If not found, return null
                        var inlineDefinition =
                            rulebase.GetFormDefinitionByUuid(repeatingSectionUuid);

                        if (inlineDefinition != null)
                        {
                            var inlineEntityDefinitionParentUuid = rulebase.GetRootDataModel().EntityDefinitions.Single(
                                e => e.Uuid.EqualsInsensitive(inlineDefinition.EntityUuid)).ParentUuid;
                            entity = rulebase.GetRootDataModel().EntityDefinitions.Single(
                                    e => e.Uuid.EqualsInsensitive(inlineEntityDefinitionParentUuid));
                        }
                        if (entity == null)
                            return null;
                    }

                    // third element is index
                    var rIndex = int.Parse(ids[i + 1]);

                    // Each level is looked up under the previous level's instance. The first
                    // level, or any level after a null result, is looked up under the life.
                    repeatingRoot = GetRepeatingInstanceRoot(repeatingRoot ?? life, rulebase, entity.Uuid, rIndex, shouldCreateMissing, addToQueueAction);
                }
            }

            return repeatingRoot;
        }

        private static DataEntity GetRootElementForAnswerNonRepeater(string locator, DataEntity life, CaseModel caseModel, int lifeIndex, SyncResult rulebase,
            FormDefinitionModel formDefinition, Action<DataEntity> addToQueueAction, bool shouldCreateMissing = true)
        {
            // The last uuid of the locator identifies the question. SingleOrDefault throws if more
            // than one entity definition owns the question's attribute.
            var answerUuid = locator.GetLastUuid();
            var questionDefinition = formDefinition.MainSection.GetDefinitionByUuid(answerUuid) as QuestionDefinitionModel;
            var entityDefinition = (questionDefinition == null)
                ? null
                : rulebase.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => e.AttributeDefinitions.Any(a => a.Uuid.EqualsInsensitive(questionDefinition.AttributeDefinitionUuid)));

            // Only repeating entity definitions produce an instance. Anything else returns null to
            // the caller.
            if (entityDefinition != null && entityDefinition.Repeating)
            {
                var repeatingIndex = GetRepeatingIndexForNonRepeatingEntity(entityDefinition, caseModel, lifeIndex,
                        life, questionDefinition.Uuid, shouldCreateMissing);
                return GetRepeatingInstanceRoot(life, rulebase, entityDefinition.Uuid, repeatingIndex, shouldCreateMissing, addToQueueAction);
            }

            return null;
        }

        /// <summary>
        /// Repeating index of non repeating entity must be asked by index of its container!
        /// </summary>
        private static int? GetRepeatingIndexForNonRepeatingEntity(EntityDefinitionModel entityDefinition, CaseModel caseModel, int lifeIndex,
            DataEntity currentEntity, string questionUuid, bool shouldCreateMissing)
        {
            // For a dictionary, the instance already sourced from this question keeps its index,
            // and a new index is requested only when creation is allowed. For a non-dictionary,
            // the first instance's index is used, or the next free index.
            var entity = currentEntity.GetEntityWithUuid(entityDefinition.Uuid) as DataEntityContainer;
            if (entityDefinition.Dictionary)
            {
                var result = entity?.RepeatingInstances.FirstOrDefault(i => i.Attributes.Any(a => a.Sources.Any(s => s.QuestionUuid.EqualsInsensitive(questionUuid))));
                if (result == null && shouldCreateMissing)
                    return entity.GetNextRepeatingIndex(caseModel, lifeIndex, (FormElementSection)null);

                // A null index means GetRepeatingInstanceRoot matches no instance.
                return result?.RepeatableIndex.Value;
            }

            return entity?.RepeatingInstances?.FirstOrDefault()?.RepeatableIndex ?? entity.GetNextRepeatingIndex(caseModel, lifeIndex, (FormElementSection)null);
        }

        private static DataEntity GetRepeatingInstanceRoot(DataEntity repeatingParent, SyncResult rulebase, string entityDefinitionUuid, int? index,
            bool shouldCreateMissing, Action<DataEntity> addToQueueAction)
        {
            if (repeatingParent == null)
                return null;

            var repeatingEntity = repeatingParent.GetEntityWithUuid(entityDefinitionUuid) as DataEntityContainer;
            // SingleOrDefault throws on duplicate indices, and Value throws for any instance that
            // has no index.
            var currentEntity = repeatingEntity.RepeatingInstances.SingleOrDefault(c => c.RepeatableIndex.Value == index);
            if(currentEntity ==null && shouldCreateMissing)
            {
                // The new instance takes its name and definition uuid from the container and
                // starts with an empty attribute list.
                currentEntity = new DataEntity
                {
                    Name = repeatingEntity.Name,
                    DefinitionUuid = repeatingEntity.DefinitionUuid,
                    RepeatableIndex = index,
                    ChildEntities = entityDefinitionUuid.GetSubEntitiesForNewEntity(rulebase, addToQueueAction),
                    Attributes = new List<DataAttribute>()
                };

                // The callback receives the instance before it is added to the container.
                if (addToQueueAction != null)
                    addToQueueAction(currentEntity);

                repeatingEntity.RepeatingInstances.Add(currentEntity);
            }
            return currentEntity;
        }
    }
}
