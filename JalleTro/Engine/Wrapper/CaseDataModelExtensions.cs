using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Extensions for case data model.
    /// </summary>
    public static class CaseDataModelExtensions
    {
        /// <summary>
        /// Gets the next index for section.
        /// </summary>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="sectionDefinition">The section definition.</param>
        /// <returns></returns>
        public static int GetNextIndexForSection(this CaseModel caseModel, int lifeIndex, SyncResult rulebase, SectionDefinitionModel sectionDefinition)
        {
            return GetNextRepeatingIndex(sectionDefinition.GetEntityDefinitionBySectionDefinition(rulebase).Uuid, caseModel, lifeIndex);
        }

        /// <summary>
        /// Creates the new entity for container.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="addToQueueAction">The add to queue action.</param>
        /// <param name="formRepeatingInstance">The form repeating instance.</param>
        /// <returns></returns>
        public static DataEntity CreateNewEntityForContainer(this DataEntityContainer container, CaseModel caseModel, int lifeIndex, SyncResult rulebase, Action<DataEntity> addToQueueAction, FormElementSection formRepeatingInstance = null)
        {
            var dataEntity = new DataEntity
            {
                DefinitionUuid = container.DefinitionUuid,
                Name = container.Name,
                RepeatableIndex = container.GetNextRepeatingIndex(caseModel, lifeIndex, formRepeatingInstance),
                ChildEntities = GetSubEntitiesForNewEntity(container.DefinitionUuid, rulebase, addToQueueAction),
                Attributes = new List<DataAttribute>()
            };

            // The entity is added to its container before it is queued, so whatever handles the
            // queue already finds it in place. Any child entities were queued earlier, by
            // GetSubEntitiesForNewEntity.
            container.RepeatingInstances.Add(dataEntity);

            addToQueueAction?.Invoke(dataEntity);

            return dataEntity;
        }

        /// <summary>
        /// Gets the type attribute.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public static DataAttribute GetTypeAttribute(this DataEntity entity)
        {
            // Throws if the entity has more than one attribute named "type", compared
            // case-insensitively.
            return entity == null ? null : entity.Attributes?.SingleOrDefault(a => a.Name.EqualsInsensitive("type"));
        }

        /// <summary>
        /// Gets the question source uuid.
        /// </summary>
        /// <param name="dataAttribute">The data attribute.</param>
        /// <returns></returns>
        public static string GetQuestionSourceUuid(this DataAttribute dataAttribute)
        {
            // OrderBy puts false before true and keeps the original order among equals, so any
            // source that is not a DDL source is preferred. A DDL source's question is used only
            // when no other source exists.
            return dataAttribute?.Sources?.OrderBy(s => s.SourceType == AttributeSourceType.DDL).FirstOrDefault()?.QuestionUuid;
        }

        /// <summary>
        /// Gets the classifier uuid for entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public static string GetClassifierUuidForEntity(this DataEntity entity)
        {
            var attribute = entity.GetTypeAttribute();
            return attribute?.Value as string;
        }

        /// <summary>
        /// Gets the lives.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public static IList<DataEntity> GetLives(this DataEntity entity)
        {
            return entity.GetContainerEntities("life");
        }

        /// <summary>
        /// Gets the life.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <returns></returns>
        public static DataEntity GetLife(this DataEntity entity, int lifeIndex)
        {
            // Throws if a life has no repeatable index or if two lives share one. Returns null
            // when the case has no life container.
            return entity.GetLives()?.SingleOrDefault(c => c.RepeatableIndex.Value == lifeIndex);
        }

        /// <summary>
        /// Gets the instances with question uuid source.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <returns></returns>
        public static IList<DataEntity> GetInstancesWithQuestionUuidSource(this DataEntityContainer container, string questionUuid)
        {
            return GetInstancesWithQuestionUuidSource(container.RepeatingInstances, questionUuid);
        }

        /// <summary>
        /// Gets the instances with question uuid source.
        /// </summary>
        /// <param name="entityList">The entity list.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <returns></returns>
        public static IList<DataEntity> GetInstancesWithQuestionUuidSource(this IList<DataEntity> entityList, string questionUuid)
        {
            return entityList.Where(r => r.Attributes.Any(a =>
                                                                       a.Name.EqualsInsensitive("type")
                                                                       && (a.Sources.Any(s => s.QuestionUuid.EqualsInsensitive(questionUuid)))
                                                         )).ToList();
        }

        /// <summary>
        /// Gets the container for form container.
        /// </summary>
        /// <param name="updatedContainer">The updated container.</param>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="bootstrapFormProcessor">The bootstrap form processor.</param>
        /// <param name="rootEntity">The root entity.</param>
        /// <param name="randomQuestionUuid">The random question uuid.</param>
        /// <returns></returns>
        public static DataEntityContainer GetDataContainerForFormContainer(this FormElementRepeatingContainer updatedContainer, FormDefinitionModel formDefinition, CaseModel caseModel, int lifeIndex, SyncResult rulebase, IBootstrapFormProcessor bootstrapFormProcessor = null, DataEntity rootEntity = null, string randomQuestionUuid = null)
        {
            if (string.IsNullOrEmpty(randomQuestionUuid))
            {
                // use first available question on container as random question uuid.
                randomQuestionUuid = (updatedContainer.RepeatingInstances.FirstOrDefault() ?? updatedContainer.SectionTemplate).ChildElements.FirstOrDefault(q => q.Type == FormElementType.Question).Uuid;
            }

            //step one - find the repeating section root uuid of the answer, either via the bootstrap form, or traditional form process.
            string locator;
            var entityDefinition = formDefinition.GetEntityDefinitionByQuestionUuid(rulebase, randomQuestionUuid, out locator);

            // if there is no root entity we need the life.
            var life = rootEntity ?? caseModel.DataModel.GetLife(lifeIndex);

            switch (formDefinition.Type)
            {
                case FormDefinitionType.Bootstrap:
                    // For a bootstrap form, a processor must be supplied. The definition is passed
                    // by ref, so the processor may replace it.
                    return bootstrapFormProcessor.GetRootRepeaterForBootstrapForm(caseModel, life, rulebase, updatedContainer, ref entityDefinition);
                default:
                    // Other forms are searched without a locator, so the container must lie
                    // outside any repeating instance under the life or root.
                    return life?.GetEntityWithUuid(entityDefinition.Uuid) as DataEntityContainer;
            }
        }

        /// <summary>
        /// Adds the source.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <param name="isEmptyOptional">if set to <c>true</c> [is empty optional].</param>
        /// <param name="phrase">The phrase.</param>
        public static void AddSource(this DataAttribute attribute, AttributeSourceType sourceType, string questionUuid, bool isEmptyOptional = false, string phrase = null)
        {
            // Sources are unique per pair of question uuid (compared case-insensitively) and
            // source type. Calling again updates the flags of the existing source in place instead
            // of adding a duplicate.
            var existingSource = attribute.Sources.FirstOrDefault(s => s.QuestionUuid.EqualsInsensitive(questionUuid) && s.SourceType == sourceType);

            if (existingSource == null)
            {
                existingSource = new DataAttributeSource
                {
                    QuestionUuid = questionUuid,
                    SourceType = sourceType
                };

                attribute.Sources.Add(existingSource);
            }

            // Both fields are overwritten on every call, so leaving out the phrase clears any
            // disclosed value set before.
            existingSource.EmptyValue = isEmptyOptional;
            existingSource.DisclosedValue = phrase;
        }

        /// <summary>
        /// Removes the sources for type and question uuid.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <returns></returns>
        public static int RemoveSourcesForTypeAndQuestionUuid(this DataAttribute attribute, AttributeSourceType sourceType, string questionUuid)
        {
            // Assumes that Sources is backed by a List. Any other IList implementation makes the
            // cast throw. Returns the number of sources removed.
            return ((List<DataAttributeSource>)attribute.Sources).RemoveAll(s => s.SourceType == sourceType && s.QuestionUuid.EqualsInsensitive(questionUuid));
        }

        /// <summary>
        /// Removes the sources for question uuid.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <returns></returns>
        public static int RemoveSourcesForQuestionUuid(this DataAttribute attribute, string questionUuid)
        {
            return ((List<DataAttributeSource>)attribute.Sources).RemoveAll(s => s.QuestionUuid.EqualsInsensitive(questionUuid));
        }


        /// <summary>
        /// Removes the sources except question uuid.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <returns></returns>
        public static int RemoveSourcesExceptQuestionUuid(this DataAttribute attribute, string questionUuid)
        {
            return ((List<DataAttributeSource>)attribute.Sources).RemoveAll(s => !s.QuestionUuid.EqualsInsensitive(questionUuid));
        }

        /// <summary>
        /// Gets the classifier type for entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="dataModel">The data model.</param>
        /// <returns></returns>
        public static string GetClassifierTypeForEntity(this DataEntityBase entity, DataModel dataModel)
        {
            // Throws unless exactly one entity definition matches the uuid.
            return dataModel.EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(entity.DefinitionUuid)).ClassifierTypeUuid;
        }

        /// <summary>
        /// Gets the container entities.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static IList<DataEntity> GetContainerEntities(this DataEntity entity, string name)
        {
            return (entity.GetEntityWithComparison(arg => arg.Name.EqualsInsensitive(name) && arg.Type == DataEntityType.Container) as DataEntityContainer)?.RepeatingInstances;
        }

        /// <summary>
        /// Gets the child elements.
        /// </summary>
        /// <param name="baseEntity">The base entity.</param>
        /// <returns></returns>
        public static IList<DataEntityBase> GetChildElements(this DataEntityBase baseEntity)
        {
            var container = baseEntity as DataEntityContainer;
            var entity = baseEntity as DataEntity;
            // An entity yields its child entities and a container yields its instances, upcast in
            // a new list. Any other type, or null, yields null.
            return entity?.ChildEntities ?? container?.RepeatingInstances?.OfType<DataEntityBase>().ToList();
        }

        /// <summary>
        /// Gets the attribute by uuid.
        /// </summary>
        /// <param name="dataEntity">The data entity.</param>
        /// <param name="attributeUuid">The attribute uuid.</param>
        /// <returns></returns>
        public static DataAttribute GetAttributeByUuid(this DataEntity dataEntity, string attributeUuid)
        {
            return GetParentForAttribute(dataEntity, attributeUuid)?.Attributes?.SingleOrDefault(a => a.DefinitionUuid.EqualsInsensitive(attributeUuid));
        }

        /// <summary>
        /// Gets the attribute by name.
        /// </summary>
        /// <param name="dataEntity">The data entity.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static DataAttribute GetAttributeByName(this DataEntity dataEntity, string name)
        {
            return dataEntity?.Attributes?.FirstOrDefault(a => a.Name.EqualsInsensitive(name));
        }

        /// <summary>
        /// Processes the phrase for attribute.
        /// </summary>
        /// <param name="dataAttribute">The data attribute.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <param name="disclosedValue">The disclosed value.</param>
        public static void ProcessPhraseForAttribute(this DataAttribute dataAttribute, SyncResult rulebase, string questionUuid, string disclosedValue = null)
        {
            // Exactly one disclosed source must exist for this question. Single throws if there is
            // none or more than one, so the caller has to have added it beforehand, for example
            // through AddSource.
            var phraseSource = dataAttribute.Sources.Single(s => s.SourceType == AttributeSourceType.Discolsed && s.QuestionUuid.EqualsInsensitive(questionUuid));
            // The stored attribute value is preferred to disclosedValue. Only when the value is
            // not a string, or is null, does disclosedValue get used.
            phraseSource.DisclosedValue = GetDictionaryPhrase(dataAttribute.Value as string ?? disclosedValue, dataAttribute, rulebase);
        }

        /// <summary>
        /// Gets the dictionary phrase.
        /// </summary>
        /// <param name="answer">The answer.</param>
        /// <param name="dataAttribute">The data attribute.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <returns></returns>
        public static string GetDictionaryPhrase(this string answer, DataAttribute dataAttribute, SyncResult rulebase)
        {
            var attributeDefinition = RulebaseExtensions.GetRootDataModel(rulebase).GetDataModelAttributeByUuid(dataAttribute.DefinitionUuid);

            // The answer is split only for a classifier attribute whose reference type has
            // dictionary entries. For example, "X;some phrase" sets the attribute value to "X" and
            // returns "some phrase". A bare "X" sets the value but returns null.
            if (!string.IsNullOrEmpty(answer) && attributeDefinition.AttributeType == AttributeType.Classifier && rulebase.Dictionary?.Any(d => d.ClassifierTypeUuid.EqualsInsensitive(attributeDefinition.ReferenceDataType.Uuid)) == true)
            {
                var answers = answer.Split(';');
                // This writes the attribute value as a side effect of looking up the phrase, so a
                // combined answer is never left stored as the value.
                dataAttribute.Value = answers.First();

                if (answers.Count() > 1 && !string.IsNullOrEmpty(answers.Last()))
                {
                    return answers.Last();
                }
            }
            else if (dataAttribute.DataType == AttributeDataType.PartialDate)
            {
                return answer;
            }

            return null;
        }

        /// <summary>
        /// Gets the attributes by uuid.
        /// </summary>
        /// <param name="dataEntity">The data entity.</param>
        /// <param name="attributeUuid">The attribute uuid.</param>
        /// <returns></returns>
        public static IList<DataAttribute> GetAttributesByUuid(this DataEntity dataEntity, string attributeUuid)
        {
            var attributes = new List<DataAttribute>();

            foreach (var parent in GetParentsForAttribute(dataEntity, attributeUuid))
            {
                // One entry is added for each matching attribute, so an entity that holds the same
                // attribute definition twice is listed twice. Each lookup searches from that
                // parent again, and SingleOrDefault then throws on the duplicate.
                attributes.Add(parent.GetAttributeByUuid(attributeUuid));
            }

            return attributes;
        }

        /// <summary>
        /// Gets the entity with uuid.
        /// </summary>
        /// <param name="rootEntity">The root entity.</param>
        /// <param name="entityUuid">The entity uuid.</param>
        /// <param name="locator">The locator.</param>
        /// <returns></returns>
        public static DataEntityBase GetEntityWithUuid(this DataEntity rootEntity, string entityUuid, string locator = null)
        {
            var indexes = LocatorUtils.GetListOfRepeatingIndexesFromLocator(locator);

            return rootEntity.GetEntityWithComparison(arg => string.Equals(arg?.DefinitionUuid, entityUuid, StringComparison.OrdinalIgnoreCase), indexes);
        }


        /// <summary>
        /// Gets the entity with name.
        /// </summary>
        /// <param name="rootEntity">The root entity.</param>
        /// <param name="entityName">Name of the entity.</param>
        /// <returns></returns>
        public static DataEntityBase GetEntityWithName(this DataEntity rootEntity, string entityName)
        {
            return rootEntity.GetEntityWithComparison(arg => string.Equals(arg?.Name, entityName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the entity container with classifier type uuid.
        /// </summary>
        /// <param name="rootEntity">The root entity.</param>
        /// <param name="dataModel">The data model.</param>
        /// <param name="classifierUuid">The classifier UUID.</param>
        /// <param name="locator">The locator.</param>
        /// <returns></returns>
        public static DataEntityContainer GetEntityContainerWithClassifierTypeUuid(this DataEntity rootEntity, DataModel dataModel, string classifierUuid, string locator = null)
        {
            // Throws unless exactly one entity definition carries this classifier type.
            var entity = dataModel.EntityDefinitions.Single(e => e.ClassifierTypeUuid.EqualsInsensitive(classifierUuid));
            return rootEntity.GetEntityWithUuid(entity.Uuid, locator) as DataEntityContainer;
        }

        /// <summary>
        /// Gets the container for entity.
        /// </summary>
        /// <param name="rootEntity">The root entity.</param>
        /// <param name="repeatingEntity">The repeating entity.</param>
        /// <returns></returns>
        public static DataEntityContainer GetContainerForEntity(this DataEntityBase rootEntity, DataEntity repeatingEntity)
        {
            var childelements = rootEntity?.GetChildElements();

            if (childelements != null)
            {
                foreach (var child in childelements)
                {
                    if (child == repeatingEntity)
                    {
                        // Returns the direct parent only when that parent is a container. If a
                        // plain entity holds the match, this returns null, and the search does not
                        // look further into the siblings that follow.
                        return rootEntity as DataEntityContainer;
                    }

                    var container = child.GetContainerForEntity(repeatingEntity);

                    if (container != null)
                    {
                        return container;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the entity whose children hold the container. As in GetEntityWithUuid, the
        /// locator's repeating indexes lead the search into repeating instances; null when no
        /// entity on that path holds it.
        /// </summary>
        public static DataEntity GetParentEntityForEntity(DataEntityContainer container, DataEntity rootEntity, string locator)
        {
            var indexes = LocatorUtils.GetListOfRepeatingIndexesFromLocator(locator);

            return rootEntity.GetEntityWithComparison(arg => (arg as DataEntity)?.ChildEntities?.Contains(container) == true, indexes) as DataEntity;
        }

        /// <summary>
        /// Gets the entity matching the comparison.
        /// </summary>
        /// <param name="rootEntity">The root entity.</param>
        /// <param name="compareFunc">The compare func.</param>
        /// <param name="indexes">The indexes.</param>
        /// <param name="deepness">The deepness.</param>
        /// <returns></returns>
        private static DataEntityBase GetEntityWithComparison(this DataEntity rootEntity, Func<DataEntityBase, bool> compareFunc, IList<int> indexes = null, int deepness = 0)
        {

            // The root itself is tested first, so a root that matches is returned ahead of any
            // child. rootEntity may be null at this point, and compareFunc is expected to cope
            // with that.
            if (compareFunc(rootEntity))
            {
                return rootEntity;
            }

            if (rootEntity?.ChildEntities == null)
            {
                return null;
            }

            foreach (var childEntity in rootEntity.ChildEntities)
            {
                if (compareFunc(childEntity))
                {
                    return childEntity;
                }

                var childDataEntity = childEntity as DataEntity;

                if (childDataEntity != null && childDataEntity.ChildEntities != null && childDataEntity.ChildEntities.Any())
                {
                    // The search passes through plain nested entities without using up a level of
                    // the locator, so the subtree keeps the current deepness.
                    var subEntity = GetEntityWithComparison(childDataEntity, compareFunc, indexes, deepness);
                    if (subEntity != null)
                    {
                        return subEntity;
                    }
                }

                var container = childEntity as DataEntityContainer;

                // The search enters a repeating container only when a locator index exists for the
                // current depth, and then only the instance with that index. For example, indexes
                // [2, 0] choose instance 2 of the first container reached, then instance 0 of the
                // next one inside it. With no indexes, repeating instances are never searched, so
                // the search stays within the entity's non-repeating structure.
                if (container != null && indexes != null && deepness < indexes.Count())
                {
                    // SingleOrDefault throws if two instances in one container share a repeatable
                    // index.
                    var repeat = container.RepeatingInstances.SingleOrDefault(r => r.RepeatableIndex == indexes[deepness]);

                    if (repeat != null)
                    {
                        var subEntity = repeat.GetEntityWithComparison(compareFunc, indexes, deepness + 1);
                        if (subEntity != null)
                        {
                            return subEntity;
                        }
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Gets the parent entities by attribute uuid.
        /// </summary>
        /// <param name="caseEntity">The case entity.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="attributeUuid">The attribute uuid.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <returns></returns>
        public static IList<DataEntity> GetParentEntitiesByAttributeUuid(this DataEntity caseEntity, int lifeIndex, string attributeUuid, SyncResult rulebase = null)
        {
            var rootModel = RulebaseExtensions.GetRootDataModel(rulebase);
            var rootEntity = rootModel.GetEntityDefinitionByAttributeUuid(attributeUuid);

            // Attributes owned by the case entity, or calls made with lifeIndex -1, are resolved
            // from the case root. All other calls are resolved from the given life, which must
            // exist because its DefinitionUuid is read on the next line.
            var entity = rootEntity.Name.EqualsInsensitive("case") || lifeIndex == -1
                ? caseEntity
                : caseEntity.GetLife(lifeIndex);

            // If the entity picked is itself of the definition that owns the attribute, it is the
            // only parent. Otherwise every matching descendant is collected. The result can be
            // null when none exist, because FindAllEntitiesWithUuid returns null on an empty
            // result.
            return entity.DefinitionUuid.EqualsInsensitive(rootEntity.Uuid) ? new List<DataEntity> { entity } : FindAllEntitiesWithUuid(entity.ChildEntities, rootEntity.Uuid);
        }

        /// <summary>
        /// Finds the entity with uuid and index.
        /// </summary>
        /// <param name="childElements">The child elements.</param>
        /// <param name="definitionUuid">The definition UUID.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public static DataEntity FindEntityWithUuidAndIndex(IList<DataEntityBase> childElements, string definitionUuid, int? index)
        {
            var entities = FindAllEntitiesWithUuid(childElements, definitionUuid);

            return entities?.SingleOrDefault(e => e.RepeatableIndex == index);
        }

        /// <summary>
        /// Finds all entities with uuid.
        /// </summary>
        /// <param name="childElements">The child elements.</param>
        /// <param name="definitionUuid">The definition UUID.</param>
        /// <returns></returns>
        public static IList<DataEntity> FindAllEntitiesWithUuid(this IList<DataEntityBase> childElements, string definitionUuid)
        {
            if (childElements == null)
            {
                return null;
            }

            var entities = new List<DataEntityBase>();

            foreach (var childEntity in childElements)
            {
                if (childEntity.DefinitionUuid.EqualsInsensitive(definitionUuid))
                {
                    entities.Add(childEntity);
                }

                var childsEntities = childEntity.GetChildElements();

                if (childsEntities != null && childsEntities.Any())
                {
                    var subEntities = FindAllEntitiesWithUuid(childsEntities, definitionUuid);

                    if (subEntities != null)
                    {
                        entities.AddRange(subEntities);
                    }
                }
            }

            // Returns null instead of an empty list when nothing matches, and callers test for
            // that. Containers that match the uuid are dropped here by OfType, but their instances
            // are still searched through GetChildElements.
            return !entities.Any() ? null : entities.OfType<DataEntity>().ToList();
        }

        /// <summary>
        /// Gets the parent for question uuid and repeater.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <param name="repeatingIndex">Index of the repeating.</param>
        /// <returns></returns>
        public static DataEntity GetParentForQuestionUuidAndRepeater(DataEntityBase entity, string questionUuid, int repeatingIndex)
        {
            var dataEntity = entity as DataEntity;

            if (dataEntity != null && dataEntity.Attributes != null)
            {
                foreach (var attribute in dataEntity.Attributes)
                {
                    if (attribute.Sources.Any(s => s.QuestionUuid.EqualsInsensitive(questionUuid)) && dataEntity.RepeatableIndex == repeatingIndex)
                    {
                        return dataEntity;
                    }
                }
            }

            var childElements = entity.GetChildElements();

            if (childElements != null)
            {
                foreach (var element in childElements)
                {
                    var result = GetParentForQuestionUuidAndRepeater(element, questionUuid, repeatingIndex);

                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the container instances from ddfs.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="forVisibility">if set to <c>true</c> [for visibility].</param>
        /// <param name="entityIndexesToProcess">The entity indexes to process.</param>
        public static void ClearContainerInstancesFromDDFs(this DataEntityContainer container, CaseModel caseModel, int lifeIndex, SyncResult rulebase, bool forVisibility, IList<int> entityIndexesToProcess = null)
        {
            var classifier = container.GetClassifierTypeForEntity(RulebaseExtensions.GetRootDataModel(rulebase));

            foreach (var entity in container.RepeatingInstances)
            {
                if (entityIndexesToProcess != null)
                {
                    // When a filter list is given, only instances whose index is in it are
                    // processed. The filter applies at this level alone: nested containers are
                    // always cleared in full, because the recursive call below passes no filter.
                    // RepeatableIndex is assumed to be set here, since .Value throws on null.
                    if (!entityIndexesToProcess.Contains(entity.RepeatableIndex.Value))
                    {
                        continue;
                    }
                }

                // A container with no classifier type has no drill-down form to hide, but its
                // nested containers are still visited below.
                if (!string.IsNullOrEmpty(classifier))
                {
                    var visitedDDF = caseModel.GetFormModelDDFByClassifier(lifeIndex, entity.RepeatableIndex, classifier, false);

                    if (visitedDDF != null)
                    {
                        visitedDDF.IsVisible = false;

                        if (!forVisibility)
                        {
                            // this number torches the ddf for any future processing in the lifetime of the case.
                            visitedDDF.DrilldownIndex = EnvironmentConstants.UNUSED_DRILLDOWN_INDEX;
                        }
                    }
                }

                var subContainers = entity.ChildEntities?.Where(e => e.Type == DataEntityType.Container).OfType<DataEntityContainer>().ToList();

                if (subContainers != null && subContainers.Any())
                {
                    foreach (var subContainer in subContainers)
                    {
                        // Recurses into every child container of this instance, using the same
                        // life index and mode, so drill-down forms for all descendants of a
                        // cleared instance are hidden as well.
                        subContainer.ClearContainerInstancesFromDDFs(caseModel, lifeIndex, rulebase, forVisibility);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the parents for attribute.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="attributeUuid">The attribute uuid.</param>
        /// <returns></returns>
        private static IList<DataEntity> GetParentsForAttribute(DataEntityBase entity, string attributeUuid)
        {
            var parents = new List<DataEntity>();
            var dataEntity = entity as DataEntity;

            if (dataEntity != null && dataEntity.Attributes != null)
            {
                foreach (var attribute in dataEntity.Attributes)
                {
                    if (attribute.DefinitionUuid.EqualsInsensitive(attributeUuid))
                    {
                        parents.Add(dataEntity);
                    }
                }
            }

            var childElements = entity.GetChildElements();

            if (childElements != null)
            {
                foreach (var element in childElements)
                {
                    var result = GetParentsForAttribute(element, attributeUuid);

                    if (result != null)
                    {
                        parents.AddRange(result);
                    }
                }
            }

            return parents;
        }

        /// <summary>
        /// Gets the parent for attribute.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="attributeUuid">The attribute uuid.</param>
        /// <returns></returns>
        private static DataEntity GetParentForAttribute(DataEntityBase entity, string attributeUuid)
        {
            var dataEntity = entity as DataEntity;

            if (dataEntity != null && dataEntity.Attributes != null)
            {
                foreach (var attribute in dataEntity.Attributes)
                {
                    if (attribute.DefinitionUuid.EqualsInsensitive(attributeUuid))
                    {
                        return dataEntity;
                    }
                }
            }

            var childElements = entity.GetChildElements();

            if (childElements != null)
            {
                foreach (var element in childElements)
                {
                    var result = GetParentForAttribute(element, attributeUuid);

                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the sub entities for new entity.
        /// </summary>
        /// <param name="parentUuid">The parent UUID.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="addToQueueAction">The add to queue action.</param>
        /// <returns></returns>
        public static IList<DataEntityBase> GetSubEntitiesForNewEntity(this string parentUuid, SyncResult rulebase, Action<DataEntity> addToQueueAction)
        {
            var rootModel = RulebaseExtensions.GetRootDataModel(rulebase);

            var childElements = new List<DataEntityBase>();

            // Only children with no parent classifier type are built up front. Children that
            // depend on a classifier are left out of a new entity.
            foreach (var childEntity in rootModel.EntityDefinitions.Where(e => e.ParentUuid.EqualsInsensitive(parentUuid) && string.IsNullOrEmpty(e.ParentClassifierTypeUuid)))
            {
                DataEntityBase dataEntity;

                if (childEntity.Repeating)
                {
                    // A repeating child becomes an empty container and is not queued. Its
                    // instances are added later through CreateNewEntityForContainer.
                    dataEntity = new DataEntityContainer
                    {
                        RepeatingInstances = new List<DataEntity>(),
                        IsSingleDuplicateDecision = childEntity.DuplicatesDecisionType == DuplicatesDecisionType.SelectOnlyOne
                    };
                }
                else
                {
                    dataEntity = new DataEntity
                    {
                        Attributes = new List<DataAttribute>(),
                        ChildEntities = GetSubEntitiesForNewEntity(childEntity.Uuid, rulebase, addToQueueAction)
                    };

                    addToQueueAction?.Invoke(dataEntity as DataEntity);
                }

                dataEntity.Name = childEntity.Name;
                dataEntity.DefinitionUuid = childEntity.Uuid;

                childElements.Add(dataEntity);
            }

            // Returns null, not an empty list, when a definition has no children.
            return !childElements.Any() ? null : childElements;
        }

        /// <summary>
        /// Gets the index for repeating.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="sectionElement">The section element.</param>
        /// <returns></returns>
        public static int GetNextRepeatingIndex(this DataEntityContainer container, CaseModel caseModel, int lifeIndex, FormElementSection sectionElement = null)
        {
            return GetNextRepeatingIndex(container.DefinitionUuid, caseModel, lifeIndex, sectionElement);
        }

        /// <summary>
        /// Gets the next repeating index.
        /// </summary>
        /// <param name="containerDefinitionUuid">The container definition uuid.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="sectionElement">The section element.</param>
        /// <returns></returns>
        public static int GetNextRepeatingIndex(string containerDefinitionUuid, CaseModel caseModel, int lifeIndex, FormElementSection sectionElement = null)
        {
            if (sectionElement != null)
            {
                // A section that already carries an index keeps it, and the counter is not
                // touched. Only sections with no index draw a fresh number from the case counter.
                if (sectionElement.RepeatingIndex.HasValue)
                {
                    return sectionElement.RepeatingIndex.Value;
                }
            }

            var indexModel = caseModel.GetIndexModelForContainer(lifeIndex, containerDefinitionUuid);

            // Returns the current counter value and then increments it, so the first call for a
            // new life/container pair yields 0, the next 1, and so on. The increment is stored on
            // the shared index model, so each call uses up an index even when the caller never
            // adds the entity.
            return indexModel.NextRepeatingIndex++;
        }

        /// <summary>
        /// Updates the index model for repeater.
        /// </summary>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="containerDefinitionUuid">The container definition uuid.</param>
        /// <param name="index">The index.</param>
        public static void UpdateIndexModelForRepeater(this CaseModel caseModel, int lifeIndex, string containerDefinitionUuid, int index)
        {
            var indexModel = caseModel.GetIndexModelForContainer(lifeIndex, containerDefinitionUuid);
            // Only ever moves the counter forward. With NextRepeatingIndex at 3 and an incoming
            // index of 5 it becomes 6; with an incoming index of 1 it stays at 3, so an index that
            // has already been handed out is not given out again.
            indexModel.NextRepeatingIndex = Math.Max(indexModel.NextRepeatingIndex, index + 1);
        }

        /// <summary>
        /// Gets the index model for container.
        /// </summary>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="containerDefinitionUuid">The container definition uuid.</param>
        /// <returns></returns>
        private static RepeatingIndexSequenceModel GetIndexModelForContainer(this CaseModel caseModel, int lifeIndex, string containerDefinitionUuid)
        {
            // The counters are keyed by the pair of life index and container definition uuid, with
            // the uuid compared case-insensitively. SingleOrDefault throws if two counters share
            // the same pair, so this method must stay the only place that creates them.
            var indexModel = caseModel.IndexModels.SingleOrDefault(i => i.LifeIndex == lifeIndex && i.DefinitionUuid.EqualsInsensitive(containerDefinitionUuid));

            if (indexModel == null)
            {
                // A missing counter is created on first use, starting at 0, and is stored on the
                // case so that later calls continue from where this one leaves off.
                indexModel = new RepeatingIndexSequenceModel
                {
                    LifeIndex = lifeIndex,
                    DefinitionUuid = containerDefinitionUuid,
                    NextRepeatingIndex = 0
                };

                caseModel.IndexModels.Add(indexModel);
            }

            return indexModel;
        }
    }
}
