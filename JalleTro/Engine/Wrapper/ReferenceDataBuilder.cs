using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Provides utility methods for fetching reference data for form questions
    /// </summary>
    public static class ReferenceDataBuilder
    {

        /// <summary>
        /// Gets number of reference data elements 
        /// </summary>
        /// <param name="questionDefinition">The question definition</param>
        /// <param name="rulebaseSyncResult">The rulebase</param>
        /// <returns>The number of reference data elements</returns>
        public static int GetReferenceCount(QuestionDefinitionModel questionDefinition,
            IRulebaseSyncResult rulebaseSyncResult)
        {
            var rulebase = (SyncResult) rulebaseSyncResult;
            var attributeDefinition = rulebase.GetRootDataModel().GetDataModelAttributeByUuid(questionDefinition.AttributeDefinitionUuid);

            if (questionDefinition.DataType == FormElementDataType.Select)
            {
                // This has to match the dictionary lookup in GatherReferenceData, so that the
                // count agrees with the list.
                var dictionary = rulebase.Dictionary?.FirstOrDefault(d =>
                    d.ClassifierTypeUuid.EqualsInsensitive(attributeDefinition.ReferenceDataType.Uuid));

                // Returns 0 when there is no dictionary or no phrases.
                return dictionary?.PhraseCollection?.Count() ?? 0;
            }

            var reference = rulebase.GetReferenceModelForAttribute(attributeDefinition);
            return reference.ReferenceData.Count();
        }

        /// <summary>
        /// Gathers reference data for the given entity definition and attribute definition.
        /// </summary>
        public static IList<HostReferenceDataDefinition> GatherReferenceData(QuestionDefinitionModel questionDefinition,
            IRulebaseSyncResult rulebaseSyncResult, CaseModel caseModel, int lifeIndex, IDataModelLocator dataModelLocator = null,
            string locator = null, string navigationUuid = null)
        {
            var rulebase = (SyncResult) rulebaseSyncResult;
            var defaultLanguage = rulebase.GetDefaultLanguageCode();
            var attributeDefinition = rulebase.GetRootDataModel().GetDataModelAttributeByUuid(questionDefinition.AttributeDefinitionUuid);
            
            // This check has to come before anything dereferences attributeDefinition. The life
            // selection question has no attribute in the data model and gets its options from the
            // case's lives.
            if (attributeDefinition == null
                && questionDefinition.AttributeDefinitionUuid.EqualsInsensitive("LIFE_SELECTION_ATTRIBUTE"))
                return GatherReferenceDataForLifeBootstrapForm(caseModel);

            if (questionDefinition.DataType == FormElementDataType.Select)
            {
                // SingleOrDefault throws if more than one dictionary matches. GetReferenceCount
                // uses FirstOrDefault for the same lookup.
                var dictionary = rulebase.Dictionary?.SingleOrDefault(d =>
                    d.ClassifierTypeUuid.EqualsInsensitive(attributeDefinition.ReferenceDataType.Uuid));

                if (dictionary == null)
                    return null;

                return dictionary.GetPhraseListForAttribute(rulebase, caseModel.Language, defaultLanguage,
                    questionDefinition.GetUuidListFromSubset());
            }

            // Single-use options are filtered against answers already given, but only when a
            // locator is supplied. Otherwise the plain subset is used.
            var uuidList = attributeDefinition.IsForSingleUse() && dataModelLocator != null
                    ? GetReferenceUuidsForSingleUse(locator, navigationUuid, caseModel, lifeIndex,
                        questionDefinition, attributeDefinition, rulebase, dataModelLocator)
                    : questionDefinition.GetUuidListFromSubset();

            var reference = rulebase.GetReferenceModelForAttribute(attributeDefinition);

            var usePhraseTitle = questionDefinition.DataType == FormElementDataType.SelectMultiple ||
                                 questionDefinition.DataType == FormElementDataType.SelectMultipleDelete;
            var isPicklist = !attributeDefinition.IsForSingleUse();

            return reference.GetReferenceListForUuid(caseModel.Language, defaultLanguage,
                uuidList == null ? null : new List<ReferenceDataSubsetModel> { new ReferenceDataSubsetModel { Uuids = uuidList } }, false);
        }

        private static IList<string> GetReferenceUuidsForSingleUse(string questionLocator, string navigationUuid, CaseModel caseModel,
            int lifeIndex, QuestionDefinitionModel questionDefinition, AttributeDefinitionModel attributeDefinition, 
            SyncResult rulebase, IDataModelLocator dataModelLocator)
        {
            var reference = rulebase.GetReferenceModelForAttribute(attributeDefinition);
            var subsetUuidList = questionDefinition.GetUuidListFromSubset();
            // A null subset means the whole reference list is checked.
            var referenceList = subsetUuidList ?? reference.ReferenceData.Select(r => r.Uuid);

            var validUuids = referenceList.Where(
                uuid => SingleUseValidator.IsValidForSingleUse(uuid, attributeDefinition, questionLocator,
                    navigationUuid, caseModel, lifeIndex, rulebase, dataModelLocator));

            // Materialised so that the validator runs once per uuid, rather than each time the
            // result is enumerated.
            return validUuids.ToList();
        }

        public static IList<HostReferenceDataDefinition> GatherReferenceDataFromHolders(ReusableDataSelectorModel reuseDefinition,
            IList<ReuseEntityHolder> holders)
        {
            var referenceDataDefinitions = new List<HostReferenceDataDefinition>();
            // Only selector attributes flagged PresentValue add to the option title, and they are
            // added in the selector's order.
            var reuseAttributeUuids = reuseDefinition.Attributes.Where(a => a.PresentValue);

            foreach (var holder in holders)
            {
                var title = "";
                // A fresh Guid is added each time this runs, so the uuid changes on every call. It
                // is stored on the holder so that the chosen option can be traced back to its
                // entity.
                holder.GeneratedReferenceUuid = holder.EntityUuid + "-" + Guid.NewGuid();

                foreach (var attribute in reuseAttributeUuids)
                {
                    // A holder can have two attributes with the same uuid after relabelling in
                    // GetAllReusableDataEntities; the first one is used.
                    var matchingHolder = holder.AttributeList.FirstOrDefault(a => a.AttributeUuid.Equals(attribute.AttributeDefinitionUuid));
                    if (matchingHolder != null)
                        title += "; " + matchingHolder.DisplayValue;
                }

                referenceDataDefinitions.Add(new HostReferenceDataDefinition
                {
                    Uuid = holder.GeneratedReferenceUuid,
                    Title = title.Trim(';', ' '),
                });
            }

            return referenceDataDefinitions;
        }

        /// <summary>
        /// Collects every entity that holds earlier-entered data for the reuse selector, either
        /// directly or through reusable data mappings. The result is one holder per distinct set of
        /// non-empty attribute values.
        /// </summary>
        public static IList<ReuseEntityHolder> GetAllReusableDataEntities(ReusableDataSelectorModel reuseDefinition, CaseModel caseModel,
            SyncResult rulebase, IDataModelLocator dataLocator, ICaseAnswerBuilderService caseAnswerBuilder)
        {
            var reuseEntityDefinition = rulebase.GetEntityDefinitionByUuid(reuseDefinition.EntityDefinitionUuid);

            var entityLocator = DefinitionModelLocatorResolver.BuildLocatorForEntity(rulebase, reuseDefinition.EntityDefinitionUuid);
            // The locator's context entity is reset before the search, so the entity locator
            // starts from the root and not from a leftover context.
            dataLocator.ResetCurrentContextEntity();
            var entityList = dataLocator.FindEntitiesByLocator(entityLocator, _ => true).OfType<DataEntity>().ToList();

            // Get affected/mapped entities, an entity can have more mappings and attributes
            var dataEntities = GetDataEntitiesFromMappings(reuseDefinition, rulebase, dataLocator);
            entityList.AddRange(dataEntities);
            // One entity can be found both by the entity locator and through a mapping, so the
            // list is de-duplicated before it is used.
            entityList = entityList.Distinct().ToList();

            var mappingList = GetAffectedMappings(reuseDefinition, rulebase);

            var relevantAttributes = mappingList.SelectMany(m => m.AttributeDefinitions.Select(d => d.AttributeDefinitionUuid)).Distinct().ToList();
            foreach (var attr in relevantAttributes)
            {
                var attrLocator = DefinitionModelLocatorResolver.BuildLocatorForAttribute(rulebase, attr);
                var entities = dataLocator.FindEntitiesByLocator(attrLocator, _ => true).OfType<DataEntity>();
                if (entities != null && entities.Any())
                {
                    entityList.AddRange(entities);
                }
            }
            // De-duplicating again is needed because the attribute locators can return entities
            // that are already in the list.
            entityList = entityList.Distinct().ToList();

            IList<ReuseEntityHolder> entityHolders = new List<ReuseEntityHolder>();

            var reuseAttributeUuids = reuseDefinition.Attributes.Select(a => a.AttributeDefinitionUuid).ToList();
            // The selector attributes and every attribute reachable through the mappings are both
            // read from each entity.
            reuseAttributeUuids.AddRange(relevantAttributes);


            foreach (var entity in entityList)
            {
                var holder = new ReuseEntityHolder(entity);
                foreach (var dataAttribute in entity.Attributes.Where(a => reuseAttributeUuids.Contains(a.DefinitionUuid)))
                {
                    var displayValue = caseAnswerBuilder.GetDisplayValueForAttribute(dataAttribute, caseModel, rulebase);
                    if (dataAttribute.DataType == AttributeDataType.Reference)
                        displayValue = displayValue?.Replace(';', ',');

                    var attributeHolder = new ReuseAttributeHolder(dataAttribute, displayValue);

                    // Only the first mapping that contains this attribute is used to relabel it.
                    var affectedMapping =
                        mappingList.FirstOrDefault(
                            m => m.AttributeDefinitions.Any(a => a.AttributeDefinitionUuid.Equals(dataAttribute.DefinitionUuid)));
                    if (affectedMapping?.AttributeDefinitions != null)
                    {
                        // A mapped attribute is relabelled with the selector's own attribute uuid.
                        // Its display value then shows up in the title built from the selector's
                        // attributes. If no selector attribute matches, the entity's own uuid is
                        // kept.
                        attributeHolder.AttributeUuid =
                            reuseDefinition.Attributes?.FirstOrDefault(a =>
                                affectedMapping.AttributeDefinitions.Any(m => string.Equals(m.AttributeDefinitionUuid, a.AttributeDefinitionUuid)))?.AttributeDefinitionUuid ?? attributeHolder.AttributeUuid;
                    }

                    if (!attributeHolder.IsEmpty())
                        holder.AttributeList.Add(attributeHolder);
                }

                // A holder is added only if it has at least one non-empty attribute and no holder
                // already in the list has the same attribute set. When two entities carry the same
                // data, only the first one found is offered.
                if (entityHolders.Any(h => h.IsDuplicate(holder)) == false && holder.AttributeList.Any())
                    entityHolders.Add(holder);
            }

            return entityHolders;
        }


        private static List<ReusableDataMappingModel> GetAffectedMappings(ReusableDataSelectorModel reuseDefinition, SyncResult rulebase)
        {
            var mappingList = new List<ReusableDataMappingModel>();
            foreach (var mapping in rulebase.ReusableDataMappingSets)
            {
                if (mapping.AttributeMappings != null)
                {
                    foreach (var attributeMapping in mapping.AttributeMappings)
                    {
                        // A mapping is affected when it shares at least one attribute uuid with
                        // the selector. The comparison is case-sensitive.
                        if (attributeMapping.AttributeDefinitions.Any(a =>
                            reuseDefinition.Attributes.Any(ra => ra.AttributeDefinitionUuid.Equals(a.AttributeDefinitionUuid))))
                        {
                            mappingList.Add(attributeMapping);
                        }
                    }
                }
            }

            return mappingList;
        }

        private static IList<HostReferenceDataDefinition> GatherReferenceDataForLifeBootstrapForm(CaseModel caseModel)
        {
            var referenceDataDefinitions = new List<HostReferenceDataDefinition>();
            // Returns an empty list if the case has no "life" container.
            var lifeContainer = caseModel.DataModel.GetEntityWithName("life") as DataEntityContainer;

            if (lifeContainer != null)
            {
                foreach (var life in lifeContainer.RepeatingInstances)
                {
                    // The life's repeat index serves as the option uuid. Value throws if a life
                    // instance has no index.
                    var definition = new HostReferenceDataDefinition
                    {
                        Uuid = life.RepeatableIndex.Value.ToString(),
                        Title = FormPropertyExtractor.GetFullnameForLife(life),
                    };
                    referenceDataDefinitions.Add(definition);
                }
            }

            return referenceDataDefinitions;
        }

        /// <summary>
        /// Get all data entities affected by a particular reuse selector.  Dependand attributes may span more entities ie.
        /// Father Street may be installed on the Large Address Enity, however the question could also affect father city, which is
        /// on the Address Entity, therefore 2 entities need to be collated.
        /// </summary>
        private static IList<DataEntity> GetDataEntitiesFromMappings(ReusableDataSelectorModel reuseDefinition, SyncResult rulebase,
            IDataModelLocator dataLocator)
        {

            var mappingList = new List<ReusableDataMappingModel>();
            foreach (var mapping in rulebase.ReusableDataMappingSets)
            {
                if (mapping.AttributeMappings != null)
                {
                    foreach (var attributeMapping in mapping.AttributeMappings)
                    {
                        if (attributeMapping.AttributeDefinitions.Any(a =>
                            reuseDefinition.Attributes.Any(ra => ra.AttributeDefinitionUuid.Equals(a.AttributeDefinitionUuid))))
                        {
                            mappingList.Add(attributeMapping);
                        }
                    }
                }
            }

            var entitiesList = new List<DataEntity>();

            var relevantAttributes = mappingList.SelectMany(m => m.AttributeDefinitions.Select(d => d.AttributeDefinitionUuid)).Distinct().ToList();
            foreach (var attr in relevantAttributes)
            {
                var attrLocator = DefinitionModelLocatorResolver.BuildLocatorForAttribute(rulebase, attr);
                var entities = dataLocator.FindEntitiesByLocator(attrLocator, _ => true).OfType<DataEntity>();
                if (entities != null && entities.Any())
                {
                    entitiesList.AddRange(entities);
                }
            }

            // An entity can hold several mapped attributes, so duplicates are removed.
            return entitiesList.Distinct().ToList();
        }


        /// <summary>
        /// Generic holder for data entities, covers life, child, contract, contract beneficiary etc.
        /// </summary>
        public class ReuseEntityHolder
        {
            /// <summary>
            /// Gets or sets the reuse value as set by the service.  This is held locally in order to find coresponding data entity
            /// should the value be selected
            /// </summary>
            public string GeneratedReferenceUuid { get; set; }

            /// <summary>
            /// Gets or sets the data entity definition id
            /// </summary>
            public string EntityUuid { get; set; }

            /// <summary>
            /// Gets or sets the number of the current repeatable instance, if null, this is a single instance container
            /// in these contexts.
            /// </summary>
            public int? EntityIndex { get; set; }

            /// <summary>
            /// Gets the attribute display values and underlying data used to display the attributes of an instance selction
            /// when building a file for use on later screens
            /// </summary>
            public IList<ReuseAttributeHolder> AttributeList { get; set; }

            /// <summary>
            /// Instantiate the reuse entity holder
            /// </summary>
            public ReuseEntityHolder(DataEntity entity)
            {
                this.EntityUuid = entity.DefinitionUuid;
                this.EntityIndex = entity.RepeatableIndex;
                this.AttributeList = new List<ReuseAttributeHolder>();
            }
            /// <summary>
            /// Holders are duplicates when both have the same number of attributes and each of this
            /// holder's attributes has a duplicate in the other. The entity uuid and index are not
            /// compared.
            /// </summary>
            public bool IsDuplicate(ReuseEntityHolder holder)
            {
                return this.AttributeList.Count == holder.AttributeList.Count &&
                       this.AttributeList.All(a => holder.AttributeList.Any(ha => ha.IsDuplicate(a)));
            }
        }
        public class ReuseAttributeHolder
        {
            /// <summary>
            /// The declared attribute uuid as declared as the questions attribute uuid
            /// </summary>
            public string AttributeUuid { get; set; }
            /// <summary>
            /// The underlying value of the attribute
            /// </summary>
            public Object Value { get; private set; }
            /// <summary>
            /// The display string of the attriubute
            /// </summary>
            public string DisplayValue { get; private set; }

            /// <summary>
            /// Disclosed value of the attribute, if any
            /// </summary>
            public string DisclosedValue { get; private set; }

            public AttributeDataType AttributeType { get; private set; }
            /// <summary>
            /// Instantiate the attribute value holder
            /// </summary>
            public ReuseAttributeHolder(DataAttribute attribute, string displayValue)
            {
                AttributeType = attribute.DataType;
                this.AttributeUuid = attribute.DefinitionUuid;
                this.Value = attribute.Value;
                this.DisclosedValue = attribute.DisclosedValue;
                this.DisplayValue = displayValue;
            }

            public bool IsDuplicate(ReuseAttributeHolder holder)
            {
                if (string.Equals(AttributeUuid, holder.AttributeUuid))
                {
                    var result = Equals(Value, holder.Value);
                    // Only the argument's type is checked for Reference. Both values are non-null
                    // at this point when the holders come from GetAllReusableDataEntities, because
                    // IsEmpty filters out null values first.
                    if (!result && holder.AttributeType == AttributeDataType.Reference)
                    {
                        // Reference values are stored as one ';'-separated string, so "a;b" and
                        // "b;a" count as equal here. The check is on counts plus membership, which
                        // means "a;a" and "a;b" also match.
                        var inputParsed = Value.ToString().Split(';');
                        var comparingToParsed = holder.Value.ToString().Split(';');

                        //Same number of items and all equal
                        result = inputParsed.Count() == comparingToParsed.Count() && inputParsed.All(c => comparingToParsed.Contains(c));
                    }


                    // Two attributes count as duplicates only when their uuid, their value and
                    // their disclosed value all match.
                    return result && Equals(DisclosedValue, holder.DisclosedValue);
                }
                return false;
            }

            public bool IsEmpty()
            {
                // An attribute with no value, or with nothing to display, is left out of reuse.
                return Value == null || string.IsNullOrEmpty(DisplayValue);
            }
        }
    }

    public class UpdateBootstrapContextModel : UpdateBootstrapModel
    {
        /// <summary>
        /// We may have different status of cases here - i.e. a policy case and an applicaiton case
        /// </summary>
        public CaseModel SourceCaseModel { get; set; }

        /// <summary>
        /// We may have different status of cases here - i.e. a policy case and an applicaiton case
        /// </summary>
        public CaseModel TargetCaseModel { get; set; }
    }

    public class CopyAnswersContextModel : CopyAnswersModel
    {
        public IRulebaseSyncResult SourceRulebase { get; set; }

        public CaseModel SourceCaseModel { get; set; }

        /// <summary>
        /// The source life. Is just used in QR when we copy answers from
        /// life 1 to all other lifes.
        /// </summary>
        public int SourceLifeIndex { get; set; }

        /// <summary>
        /// We may have different versions of the rulebase here
        /// </summary>
        public IRulebaseSyncResult TargetRulebase { get; set; }

        public CaseModel TargetCaseModel { get; set; }

        /// <summary>
        /// The target life. Might not be really used in copy answers, but is used in QR when we copy
        /// answers from life 1 to all other lifes/lives.
        /// </summary>
        public int TargetLifeIndex { get; set; }

        public string LifeExternalId { get; set; }

        public Func<string, string, ProcessQuestionModel> ProcessQuestionFunc { get; set; }
        public Action<string, int?> RegisterValidatorsAction { get; set; }
        public Action<FormNavigationElementModel> SaveFormAction { get; set; }
        public Action<CaseModel> SaveCaseAction { get; set; }


        private bool? isRulebaseVersionDifferent;
        /// <summary>
        /// The result is cached on first use. Later changes to either rulebase's version are not
        /// seen. Version strings are compared ignoring case.
        /// </summary>
        public bool HasRulebaseChanges()
        {
            return (bool)(isRulebaseVersionDifferent ??
                          (isRulebaseVersionDifferent = !string.Equals(SourceRulebase.RulebaseVersion,
                              TargetRulebase.RulebaseVersion, StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class CopyAnswersContextBaseModel : CopyAnswersModel
    {

        public CaseModel SourceCaseModel { get; set; }

        public CaseModel TargetCaseModel { get; set; }


        public Func<string, string, ProcessQuestionModel> ProcessQuestionFunc { get; set; }
        public Action<string, int?> RegisterValidatorsAction { get; set; }
        public Action<FormNavigationElementModel> SaveFormAction { get; set; }
    }

    public class UpdateBootstrapModel : CopyAnswersModel
    {
        /// <summary>
        /// The total number of lifes in a bootstrap case
        /// </summary>
        public int TotalLifeCount { get; set; }

        /// <summary>
        /// The actual number of lifes that have had the answers copied across
        /// </summary>
        public int TransferredLifeCount { get; set; }


    }

    public class CopyAnswersModel
    {
        /// <summary>
        /// The total number of questions handled
        /// </summary>
        public int TotalQuestionCount { get; set; }

        /// <summary>
        /// The actual number of questions that have had the answers copied across
        /// </summary>
        public int TransferredQuestionCount { get; set; }

        /// <summary>
        /// Represent the number of invalid questions
        /// </summary>
        public int InvalidQuestionCount { get; set; }

        public IList<CopyAnswerError> Errors { get; set; } = new List<CopyAnswerError>();
    }

    public class CopyAnswerError
    {
        /// <summary>
        /// External id of the life
        /// </summary>
        public string ExternalLifeId { get; set; }

        /// <summary>
        /// Locator to location in Pega, this could represent a question, reusable, mining or other navigation set
        /// </summary>
        public string NavigationLocator { get; set; }

        /// <summary>
        /// Locator to the attribute to be set in Pega
        /// </summary>
        public string QuestionLocator { get; set; }

        /// <summary>
        /// Answer about to be sent to Pega for this question
        /// </summary>
        public string Answer { get; set; }

        /// <summary>
        /// A category of reason why the question encountered an error
        /// </summary>
        public CopyAnswerErrorType Reason { get; set; }
    }
}
