using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Exceptions;
using Newtonsoft.Json;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Extension methods for several project related classes which can be found in another project.
    /// </summary>
    /// <exclude/>
    public static class RulebaseExtensions
    {
        #region Repository

        /// <summary>
        /// <para>Checks the rulebase for compatibility.</para>
        /// <para>The rulebase is compatible if any application form, application form element or base form uses the new condition structure.</para>
        /// </summary>
        /// <param name="syncResult">Sync result wrapper containing versions for incompatibility check</param>
        /// <returns><c>false</c> if the rulebase is incompatible</returns>
        public static bool IsRulebaseCompatible(this Interface.IRulebaseSyncResult syncResult)
        {
            // The cast throws InvalidCastException for any other implementation of the interface,
            // so only SyncResult instances may be passed here.
            SyncResult sync = (SyncResult)syncResult;

            if (!sync.ApplicationForms.Any(HasNewConditions))
            {
                if (!sync.ApplicationForms.Any(a => a.Elements.Any(HasNewConditions)))
                {
                    // Checked only when no application form or application form element has new
                    // conditions; base forms count if the form itself or any element at any depth
                    // of its main section has them.
                    return sync.BaseForms.Any(f => HasNewConditions(f) || CheckIfSectionElementsHaveNewConditionRecursive(f.MainSection));
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the Uuid of the EntityDefinition for a valid ClassifierType Uuid.
        /// </summary>
        /// <param name="rulebase">Rulebase SyncResult which is loaded up in our app</param>
        /// <param name="classifierUuid">ClassifierType Uuid of the EntityDefinition that should be found</param>
        /// <returns>The Uuid of the found EntityDefinition. If nohting was found it returns null</returns>
        public static string GetEntityDefinitionForClassifier(this SyncResult rulebase, string classifierUuid)
        {
            // SingleOrDefault throws if more than one entity definition carries the same
            // classifier; comparison is case-sensitive, unlike most lookups here.
            return rulebase.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => string.Equals(classifierUuid, e.ClassifierTypeUuid))?.Uuid;
        }

        /// <summary>
        /// Gets the attribute definition model for Type
        /// </summary>
        /// <param name="entityDefinition">Entity definition model</param>
        /// <returns>The type attribute</returns>
        public static AttributeDefinitionModel GetTypeAttributeDefinition(this EntityDefinitionModel entityDefinition)
        {
            // Null-safe on both the definition and its attribute list; throws only if two
            // attributes are named "type" in any casing.
            return entityDefinition?.AttributeDefinitions?.SingleOrDefault(a => StringExtensions.EqualsInsensitive(a.Name, "type"));
        }

        /// <summary>
        /// Determines whether the specified question is filling in the Type attribute.
        /// </summary>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="navigationUuid">The navigation uuid.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <returns>
        ///   <c>true</c> if the specified question is filling in the Type attribute; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsQuestionFillingInTypeAttribute(this SyncResult rulebase, string navigationUuid, string questionUuid)
        {
            QuestionDefinitionModel question = rulebase.GetFormDefinitionByUuid(navigationUuid).MainSection.GetDefinitionByUuid(questionUuid)as QuestionDefinitionModel;
            // Throws if the element is missing, is not a question, or its attribute is not found,
            // since every step dereferences its result.
            return GetAttributeByUuid(rulebase, question.AttributeDefinitionUuid).Name.EqualsInsensitive("type");
        }

        private static bool CheckIfSectionElementsHaveNewConditionRecursive(SectionDefinitionModel sectionDefinition)
        {
            if (HasNewConditions(sectionDefinition))
            {
                return true;
            }

            foreach (FormElementDefinitionModel element in sectionDefinition.ChildDefinitions)
            {
                if ((element is HasConditionalObject) && HasNewConditions((HasConditionalObject)element))
                {
                    return true;
                }

                if ((element is SectionDefinitionModel) && CheckIfSectionElementsHaveNewConditionRecursive((SectionDefinitionModel)element))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A condition counts as new only when the first condition group carries a non-null
        /// Conditions list; later groups are never looked at, and a missing ConditionalObject or
        /// ConditionGroups gives false.
        /// </summary>
        private static bool HasNewConditions(HasConditionalObject form)
        {
            return form.ConditionalObject?.ConditionGroups?.FirstOrDefault()?.Conditions != null;
        }

        /// <summary>
        /// Converts HostApplicationFormElement to AttributeType.
        /// </summary>
        /// <param name="attributeDefinition">Attribute definition from a HostApplicationFormElement</param>
        /// <returns>Attribute data type for an attribute definition</returns>
        public static AttributeDataType GetHostAttributeType(this AttributeDefinitionModel attributeDefinition)
        {
            switch (attributeDefinition.AttributeType)
            {
                case AttributeType.Date:
                    return AttributeDataType.Date;
                case AttributeType.PartialDate:
                    return AttributeDataType.PartialDate;
                case AttributeType.Number:
                    return AttributeDataType.Decimal;
                case AttributeType.Whole:
                    return AttributeDataType.Integer;
                case AttributeType.Reference:
                    return AttributeDataType.Reference;
                default:
                    // Every attribute type not listed, including booleans or text, is reported to
                    // the host as a string.
                    return AttributeDataType.String;
            }
        }

        /// <summary>
        /// Determines whether an entity definition has an ancestor with a specific uuid.
        /// </summary>
        /// <param name="entityDefinition">Entity definition.</param>
        /// <param name="parentUuid">Uuid of the containing entity.</param>
        /// <param name="rulebase">Rule base.</param>
        /// <returns><c>true</c> if the entity is contained by the entity with the given uuid; otherwise, <c>false</c>.</returns>
        public static bool DoesEntityDefinitionHasParentWithUuid(this EntityDefinitionModel entityDefinition, string parentUuid, SyncResult rulebase)
        {
            if (string.Equals(entityDefinition.ParentUuid, parentUuid))
            {
                return true;
            }

            // Walks up the parent chain one level at a time; the first comparison above covers the
            // direct parent, each loop step covers the next ancestor. A parent uuid that does not
            // resolve makes GetEntityDefinitionByUuid return null and the next ParentUuid access
            // throws.
            while (!string.IsNullOrEmpty(entityDefinition.ParentUuid))
            {
                entityDefinition = rulebase.GetEntityDefinitionByUuid(entityDefinition.ParentUuid);

                if (string.Equals(entityDefinition.ParentUuid, parentUuid))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the uuid for the unrecognozed value of a reference data type from given entity uuid
        /// </summary>
        /// <param name="rulebase">The rule base that is loaded into our app</param>
        /// <param name="entityUuid">Entity uuid from which the unrecognized value should be taken. The entity has to be a Dictionary entity.</param>
        /// <returns>Returns the uuid of a reference data type item which identifies itself as unrecognised</returns>
        public static string GetUnrecognizedReferenceForEntityUuid(this SyncResult rulebase, string entityUuid)
        {
            var typeAttributeDefinition = rulebase.GetEntityDefinitionByUuid(entityUuid)?.GetTypeAttributeDefinition();
            return GetUnrecognizedReferenceUuidForAttribute(rulebase, typeAttributeDefinition);
        }

        /// <summary>
        /// Gets the uuid for the unrecognozed value of a reference data type from the given attribute uuid.
        /// </summary>
        /// <param name="rulebase">The rule base that is loaded into our app</param>
        /// <param name="attributeDefinition">Attribute from which the unrecognized value should be taken. The attribute must have a reference data type.</param>
        /// <returns>Returns the uuid of a reference data type item which identifies itself as unrecognised</returns>
        public static string GetUnrecognizedReferenceUuidForAttribute(this SyncResult rulebase, AttributeDefinitionModel attributeDefinition)
        {
           if (attributeDefinition == null)
            {
                return null;
            }
            // SingleOrDefault throws if two reference data types share the uuid, and the following
            // .ReferenceData throws when none matches; only the lookup of the "unrecognised" code
            // is allowed to come back empty as null.
            return rulebase.ReferenceData
                .SingleOrDefault(r => StringExtensions.EqualsInsensitive(r.Uuid, attributeDefinition.ReferenceDataType.Uuid))
                .ReferenceData.FirstOrDefault(
                    r => StringExtensions.EqualsInsensitive(r.Code, "unrecognised"))?.Uuid;
        }

        /// <summary>
        /// Gets the Classifier defined for entity.
        /// </summary>
        /// <param name="rulebase"> Rule base.</param>
        /// <param name="entityDefinitionUuid">The entity definition uuid.</param>
        /// <returns>The classifier type uuid.</returns>
        public static string GetClassifierForEntityUuid(this SyncResult rulebase, string entityDefinitionUuid)
        {
            // Unlike the other lookups, Single throws when the uuid matches no entity definition.
            return rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(entityDefinitionUuid)).ClassifierTypeUuid;
        }

        /// <summary>
        /// Gets the classifier type uuid for the specific drilldown navigation form uuid.
        /// </summary>
        /// <param name="rulebase">Rulebase synh result object.</param>
        /// <param name="navigationUuid">Drilldown form navigation uuid.</param>
        /// <returns>Classifier type uuid.</returns>
        public static string GetClassifierTypeForDrilldownFormUuid(this SyncResult rulebase, string navigationUuid)
        {
            // SingleOrDefault throws if the form appears under more than one drilldown form.
            return rulebase.DrilldownForms.SingleOrDefault(d => d.FormActivationLinks.Any(fa => fa.Forms.Any(f => f.Uuid.EqualsInsensitive(navigationUuid))))?.ClassifierType?.Uuid;
        }

        /// <summary>
        /// Gets the root data container from the given rule base.
        /// </summary>
        /// <param name="rulebase">Rulebase synch result from which the root data model should be loaded.</param>
        /// <returns>Data root data container</returns>
        public static DataModel GetRootDataModel(this SyncResult rulebase)
        {
            // The first data model is treated as the root; an empty list throws.
            return rulebase.DataModels.First();
        }

        /// <summary>
        /// Gets the default integer property value for name.
        /// </summary>
        /// <param name="rulebaseSync">The rulebase synchronize.</param>
        /// <param name="name">The name.</param>
        /// <returns>The default integer property value for name.</returns>
        public static int? GetDefaultIntPropertyValueForName(this Interface.IRulebaseSyncResult rulebaseSync, RulebasePropertyTypeName name)
        {
            // FirstOrDefault here tolerates duplicate property names, unlike the string and bool
            // getters, which throw on duplicates through SingleOrDefault.
            object result = ((SyncResult)rulebaseSync).Properties?.FirstOrDefault(p => p.Name == name)?.Value;

            // A boxed int is taken directly; anything else, such as a long from JSON or a string,
            // goes through its ToString text, so "42" and 42L both give 42 while "4.5" gives null.
            int? intAsResult = result as int?;

            if (!intAsResult.HasValue && result != null && int.TryParse(result.ToString(), out var intResult))
            {
                intAsResult = intResult;
            }

            
            return intAsResult;
        }

        /// <summary>
        /// Gets the default string property value for name.
        /// </summary>
        /// <param name="rulebaseSync">The rulebase synchronize.</param>
        /// <param name="name">The name.</param>
        /// <returns>The default string property value for name</returns>
        public static string GetDefaultStringPropertyValueForName(this Interface.IRulebaseSyncResult rulebaseSync, RulebasePropertyTypeName name)
        {
            // Only values already stored as strings are returned; any other type gives null rather
            // than its text.
            return ((SyncResult)rulebaseSync).Properties?.SingleOrDefault(p => p.Name == name)?.Value as string;
        }

        /// <summary>
        /// Gets the default boolean property value for name.
        /// </summary>
        /// <param name="rulebaseSync">The rulebase synchronize.</param>
        /// <param name="name">The name.</param>
        /// <returns>The default boolean property value for name</returns>
        public static bool? GetDefaultBoolPropertyValueForName(this Interface.IRulebaseSyncResult rulebaseSync, RulebasePropertyTypeName name)
        {
            object result = ((SyncResult)rulebaseSync).Properties?.SingleOrDefault(p => p.Name == name)?.Value;

            var stringAsResult = result as string;
            var stringValue = stringAsResult;

            // A string is parsed case-insensitively, so "True" and "false" work; a string that
            // does not parse falls through to the cast below and yields null.
            if (stringAsResult != null && bool.TryParse(stringValue, out var stringResult))
            {
                return stringResult;
            }
            return result as bool?;
        }

        /// <summary>
        /// Gets the language list common.
        /// </summary>
        /// <param name="languagesJson">The languages json.</param>
        /// <returns><see cref="IList{String}"/>.</returns>
        public static IList<string> GetLanguageListCommon(string languagesJson)
        {
            // Only enabled languages are kept, and the stable sort puts the default language first
            // while keeping file order for the rest, e.g. [en, de(default), fr] becomes [de, en,
            // fr].
            return JsonConvert.DeserializeObject<IList<LanguageModel>>(languagesJson)
                .Where(l => l.Enabled)
                .OrderByDescending(lan => lan.IsDefault)
                .Select(la => la.Code).ToList();
        }

        /// <summary>
        /// Gets the processed rulebase rule base form for specified uuid.
        /// </summary>
        /// <param name="rulebase">Rulebase wrapper object with the active rulebase.</param>
        /// <param name="navigationUuid">Uuid of the navigation entry.</param>
        /// <returns>Form definition object for the entry uuid.</returns>
        public static FormDefinitionModel GetFormDefinitionByUuid(this SyncResult rulebase, string navigationUuid)
        {
            // Form kinds are searched in order base, drilldown, bootstrap and the first hit wins;
            // within one kind a uuid appearing twice makes SingleOrDefault throw.
            return rulebase.BaseForms.SingleOrDefault(f => f.Uuid.EqualsInsensitive(navigationUuid)) ??
                   rulebase.DrilldownForms.SelectMany(d => d.FormActivationLinks.SelectMany(fa => fa.Forms.Where(f => f.Uuid.EqualsInsensitive(navigationUuid)))).SingleOrDefault() ??
                   rulebase.BootstrapForms.SingleOrDefault(f => f.Uuid.EqualsInsensitive(navigationUuid));
        }

        /// <summary>
        /// Gets the processed rulebase element definition for form uuid and element uuid.
        /// </summary>
        /// <param name="rulebase">Rulebase wrapper object with the active rulebase.</param>
        /// <param name="navigationUuid">Uuid of the navigation entry.</param>
        /// <param name="elementUuid">Uuid of the element.</param>
        /// <returns>Form element definition object for the form and element uuid.</returns>
        public static FormElementDefinitionModel GetElementDefinitionByFormAndElementUuid(this SyncResult rulebase, string navigationUuid, string elementUuid)
        {
           FormDefinitionModel form = rulebase.GetFormDefinitionByUuid(navigationUuid);
            // Only the form is null-checked; a form without a main section throws.
            return form?.MainSection.GetDefinitionByUuid(elementUuid);
        }

        /// <summary>
        /// Gets the processed rulebase element definition for question uuid and form definition.
        /// </summary>
        /// <param name="formDefinition">The form definition object.</param>
        /// <param name="rulebase">Rulebase wrapper object with the active rulebase.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <param name="attributeUuid">Uuid of the attribute connected with the question uuid.</param>
        /// <returns>
        /// Form element definition object for the form and element uuid.
        /// </returns>
        /// <exception cref="MissingRuleBaseItemException">
        /// Thrown if the question was not found in the rulebase
        /// </exception>
        public static EntityDefinitionModel GetEntityDefinitionByQuestionUuid(this FormDefinitionModel formDefinition, SyncResult rulebase, string questionUuid, out string attributeUuid)
        {
            // A non-question element with this uuid is treated the same as a missing one.
            QuestionDefinitionModel questionDefinition = formDefinition.MainSection.GetDefinitionByUuid(questionUuid) as QuestionDefinitionModel;
            if (questionDefinition == null)
            {
                throw new MissingRuleBaseItemException($"Uuid:{questionUuid}", $"Provided question not found in rulebase!");
            }

            attributeUuid = questionDefinition.AttributeDefinitionUuid;
            return rulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(questionDefinition.AttributeDefinitionUuid);
        }

        /// <summary>
        /// Determines whether a question has a dictionary data type or not.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns><c>true</c> if the specified question is dictionary; otherwise, <c>false</c>.</returns>
        public static bool IsDictionary(this QuestionDefinitionModel question)
        {
            return question.DataType == FormElementDataType.Dictionary;
        }

        /// <summary>
        /// Determines whether a question has a date data type or not.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns><c>true</c> if the specified question is date; otherwise, <c>false</c>.</returns>
        public static bool IsDate(this QuestionDefinitionModel question)
        {
            return question.DataType == FormElementDataType.Date || question.DataType == FormElementDataType.PartialDate;
        }

        /// <summary>
        /// Determines whether a question has a multi value type or not.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns><c>true</c> if the specified question is multi value; otherwise, <c>false</c>.</returns>
        public static bool IsMultiValue(this QuestionDefinitionModel question)
        {
            switch (question.DataType)
            {
                case FormElementDataType.Radio:
                case FormElementDataType.MultiSelect:
                case FormElementDataType.Checkboxes:
                case FormElementDataType.Dropdown:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the dictionary entity classifier for drilldown form uuid.
        /// </summary>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="classifierType">The classifier type.</param>
        /// <param name="formUuid">The form uuid.</param>
        /// <returns>The classifier Uuid.</returns>
        public static string GetDictionaryEntityClassifierByDrilldownFormUuid(this SyncResult rulebase, string classifierType, string formUuid)
        {
            // Assumes every drilldown form has a classifier type; a null ClassifierType throws.
            var drilldownForm = rulebase.DrilldownForms.FirstOrDefault(f => StringExtensions.EqualsInsensitive(f.ClassifierType.Uuid, classifierType));
            return drilldownForm?.FormActivationLinks.FirstOrDefault(f => f.Forms.Any(form => StringExtensions.EqualsInsensitive(form.Uuid, formUuid)))?.Classifier.Uuid;
        }

        /// <summary>
        /// Gets the processed rulebase form definition for question with specified life index.
        /// </summary>
        /// <param name="rulebase">Rulebase wrapper object with the active rulebase.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <returns>Form definition object for the entry uuid.</returns>
        public static FormDefinitionModel GetFormDefinitionForQuestionUuid(this SyncResult rulebase, string questionUuid, CaseModel caseModel, int lifeIndex)
        {
            // Single throws unless exactly one navigation model exists for the life index.
            FormNavigationModel navigationEntryModel = caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex);
            var orderedEntries = navigationEntryModel.FormElementNavigation
                .Where(el => el.Type == NavigationElementModelType.Base || el.Type == NavigationElementModelType.Drilldown)
                .OrderBy(n => n.Type == NavigationElementModelType.Base);
            foreach (var navigation in orderedEntries)
            {
                // A navigation uuid that no form matches yields null here and the next call
                // throws.
                FormDefinitionModel formDefinition = rulebase.GetFormDefinitionByUuid(navigation.Uuid);
                if (formDefinition.HasQuestionWithUuid(questionUuid))
                {
                    return formDefinition;
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the question definition is from repeating section
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <returns>
        /// 	<c>true</c> if the element definition is from repeating section; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMultiEntityInitializingQuestion(this FormDefinitionModel formDefinition, SyncResult rulebase, string questionUuid)
        {
            string attributeDefinitionUuid;
            EntityDefinitionModel entityDefinition = null;
            try
            {
                // Only a missing question maps to false; other failures, such as a question whose
                // attribute belongs to no entity, still throw further down.
                entityDefinition = formDefinition.GetEntityDefinitionByQuestionUuid(rulebase, questionUuid, out attributeDefinitionUuid);
            }
            catch (MissingRuleBaseItemException)
            {
                return false;
            }

            // Attribute uuid is matched case-sensitively here although it was found
            // case-insensitively, so a casing difference makes Single throw.
            AttributeDefinitionModel attributeDefinition = entityDefinition.AttributeDefinitions.Single(a => a.Uuid.Equals(attributeDefinitionUuid));
            // A repeating entity's reference attribute named "type" (any casing) marks the
            // question as the one that creates new entries, but only when the question itself is a
            // choice type.
            bool result = entityDefinition.Repeating && attributeDefinition.AttributeType == AttributeType.Reference &&
                   attributeDefinition.Name.EqualsInsensitive("type");
            if (result)
            {
                QuestionDefinitionModel questionDefinition = formDefinition.MainSection.GetDefinitionByUuid(questionUuid) as QuestionDefinitionModel;
                // Rechecked against the form because only multi-value question types can start new
                // entries.
                result = questionDefinition != null && questionDefinition.IsMultiValue();
            }
            return result;
        }

        /// <summary>
        /// Gets the language list for a rule base
        /// </summary>
        /// <param name="rulebase">Rule base</param>
        /// <returns>The list of languages</returns>
        public static IList<string> GetLanguageList(this SyncResult rulebase)
        {
            return rulebase.Languages.Select(l => l.Code).ToList();
        }

        /// <summary>
        /// Returns the default language from rulebase
        /// </summary>
        /// <param name="rulebase">Rule base</param>
        /// <returns>The default</returns>
        public static string GetDefaultLanguageCode(this SyncResult rulebase)
        {
            // Null when no language is default; throws if several are.
            return rulebase.Languages.SingleOrDefault(l => l.IsDefault)?.Code;
        }

        /// <summary>
        /// Gets the data model attribute by UUID.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        /// <param name="attributeUuid">The attribute uuid.</param>
        /// <returns>The attribute definition.</returns>
        public static AttributeDefinitionModel GetDataModelAttributeByUuid(this DataModel dataModel, string attributeUuid)
        {
            // Entities are first narrowed to those holding the attribute so SingleOrDefault only
            // throws when the same attribute uuid really occurs more than once.
            return dataModel.EntityDefinitions.Where(e => e.AttributeDefinitions.Any(a => a.Uuid.EqualsInsensitive(attributeUuid)))
                .SelectMany(e => e.AttributeDefinitions).SingleOrDefault(a => a.Uuid.EqualsInsensitive(attributeUuid));
        }

        /// <summary>
        /// Gets the uuid, title pair reference data list for reference data model
        /// </summary>
        /// <param name="referenceModel">The reference data type model.</param>
        /// <param name="languageCode">The language code.</param>
        /// <param name="defaultLanguage">The default language.</param>
        /// <param name="filterSubset">Contains a list of Uuids that the globalId for a reference data should be taken.</param>
        /// <param name="withGlobalIds">Whether the icon code global ids should be filled in.</param>
        /// <returns>The list of reference data definitions.</returns>
        public static IList<HostReferenceDataDefinition> GetReferenceListForUuid(
            this ReferenceDataTypeModel referenceModel, string languageCode, string defaultLanguage, IList<ReferenceDataSubsetModel> filterSubset, bool withGlobalIds)
        {
            List<HostReferenceDataDefinition> references = new List<HostReferenceDataDefinition>();
            foreach (ReferenceDataModel reference in referenceModel.ReferenceData)
            {
                // Entries absent from a non-null subset filter are left out entirely.
                if (ShouldSkipReferenceDataForFilter(reference.Uuid, filterSubset)) continue;
                var referenceDefinition = new HostReferenceDataDefinition
                {
                    Uuid = reference.Uuid,
                    Title = TranslationService.GetTranslation(reference.Label, languageCode, defaultLanguage)
                };
                if (withGlobalIds && reference.GlobalIds != null)
                {
                    var globalId = reference.GlobalIds.SingleOrDefault(g => g.TypeName.EqualsInsensitive("Icon Code"));
                    // The literal "default" is used when GlobalIds exist but none is of type "Icon
                    // Code"; when GlobalIds is null the GlobalId stays unset.
                    referenceDefinition.GlobalId = globalId == null ? "default" : globalId.GlobalId;
                }
                references.Add(referenceDefinition);
            }
            return references;
        }

        private static bool ShouldSkipReferenceDataForFilter(string uuid, IList<ReferenceDataSubsetModel> filterSubset)
        {
            // A null filter keeps everything; a non-null but empty filter skips every entry.
            return filterSubset != null
                   && !filterSubset.Any(s => s.Uuids.Any(u => u.EqualsInsensitive(uuid)));
        }

        /// <summary>
        /// Gets the language uuid for language code.
        /// </summary>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="languageCode">The language code.</param>
        /// <returns>The language uuid.</returns>
        public static string GetLanguageUuidForCode(this SyncResult rulebase, string languageCode)
        {
            return rulebase.Languages
                .SingleOrDefault(l => StringExtensions.EqualsInsensitive(l.Code, languageCode))?
                .Uuid;
        }

        /// <summary>
        /// Gets the uuid, title pair reference data list for dictionary phrase model
        /// </summary>
        /// <param name="dictionaryModel">The dictionary model.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="languageCode">The language code.</param>
        /// <param name="defaultLanguage">The default language.</param>
        /// <param name="filterSubset">Contains a list of Uuids that the globalId for a reference data should be taken.</param>
        /// <returns>The list of reference data definitions.</returns>
        public static IList<HostReferenceDataDefinition> GetPhraseListForAttribute(
            this DictionaryModel dictionaryModel, SyncResult rulebase, string languageCode, string defaultLanguage, IList<string> filterSubset)
        {
            List<HostReferenceDataDefinition> references = new List<HostReferenceDataDefinition>();
            var languageUuid = GetLanguageUuidForCode(rulebase, languageCode);
            var defaultLanguageUuid = GetLanguageUuidForCode(rulebase, defaultLanguage);
            // Falls back to the default language when the requested one has no collection or no
            // phrases; if the default also has none, phraseCollection is null and the Phrases
            // check below throws.
            var phraseCollection = dictionaryModel.PhraseCollection.SingleOrDefault(p => p.LanguageUuid.EqualsInsensitive(languageUuid));
            if (phraseCollection == null || phraseCollection.Phrases == null)
            {
                phraseCollection = dictionaryModel.PhraseCollection.SingleOrDefault(p => p.LanguageUuid.EqualsInsensitive(defaultLanguageUuid));
            }

            if (phraseCollection.Phrases != null)
            {
                foreach (var phrase in phraseCollection.Phrases)
                {
                    if (filterSubset != null && !filterSubset.Any(u => u.EqualsInsensitive(phrase.ClassifierUuid))) continue;
                    HostReferenceDataDefinition referenceDefinition = new HostReferenceDataDefinition
                    {
                        Uuid = phrase.ClassifierUuid,
                        Title = phrase.Text
                    };
                    references.Add(referenceDefinition);
                }
            }
            return references;
        }

        /// <summary>
        /// Determines whether the form definition contains question with specified UUID.
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="questionUuid">The question uuid.</param>
        /// <returns>
        ///   <c>true</c> if the specified form definition contains question uuid; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasQuestionWithUuid(this FormDefinitionModel formDefinition, string questionUuid)
        {
            // Depth-first search; the first match in document order is returned, so an element
            // found at an outer level wins over a deeper one.
            return GetDefitnitonByComparisonFunc(formDefinition.MainSection, arg => arg is QuestionDefinitionModel && StringExtensions.EqualsInsensitive(arg.Uuid, questionUuid)) != null;
        }

        /// <summary>
        /// Gets the definition definition by attribute uuid.
        /// </summary>
        /// <param name="section">The section definition.</param>
        /// <param name="attributeUuid">The attribute uuid.</param>
        /// <returns>The form element definition model.</returns>
        public static FormElementDefinitionModel GetDefinitionByAttributeUuid(this SectionDefinitionModel section, string attributeUuid)
        {
            return GetDefitnitonByComparisonFunc(section, arg => arg is QuestionDefinitionModel && StringExtensions.EqualsInsensitive(((QuestionDefinitionModel)arg).AttributeDefinitionUuid, attributeUuid));
        }

        /// <summary>
        /// Gets the definition definition by uuid.
        /// </summary>
        /// <param name="section">The section definition.</param>
        /// <param name="uuid">The uuid.</param>
        /// <returns>The form element definition model.</returns>
        public static FormElementDefinitionModel GetDefinitionByUuid(this SectionDefinitionModel section, string uuid)
        {
            return GetDefitnitonByComparisonFunc(section, arg => StringExtensions.EqualsInsensitive(arg.Uuid, uuid));
        }

        /// <summary>
        /// Gets the definiton definition by comparison function.
        /// </summary>
        /// <param name="section">The section definition.</param>
        /// <param name="comparisonFunc">Comparison function for the definition.</param>
        /// <returns>The form element definition model.</returns>
        private static FormElementDefinitionModel GetDefitnitonByComparisonFunc(SectionDefinitionModel section, Func<FormElementDefinitionModel, bool> comparisonFunc)
        {
            // Each element is tested before its children are searched, so a section matching the
            // predicate is returned itself rather than any child inside it.
            foreach (FormElementDefinitionModel definition in section.ChildDefinitions)
            {
                if (comparisonFunc(definition))
                {
                    return definition;
                }

                if (definition is SectionDefinitionModel sectionDef)
                {
                    FormElementDefinitionModel result = GetDefitnitonByComparisonFunc(sectionDef, comparisonFunc);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the repeater flag accumulated on the path to the element, but once any repeating
        /// section has been entered the flag stays set for later siblings too, and a miss still
        /// returns a non-null value, so the caller cannot tell "not found" from "found".
        /// </summary>
        public static bool? IsDefinitonInsideRepeater(this SectionDefinitionModel section, string uuid, bool isRepeaterFound = false)
        {
            foreach (FormElementDefinitionModel definition in section.ChildDefinitions)
            {
                if (string.Equals(definition.Uuid, uuid, StringComparison.OrdinalIgnoreCase))
                {
                    return isRepeaterFound;
                }

                if (definition is SectionDefinitionModel sectionDef)
                {
                    isRepeaterFound |= sectionDef.Repeating;
                    bool? result = IsDefinitonInsideRepeater(sectionDef, uuid, isRepeaterFound);
                    if (result != null) return result;
                }
            }

            return isRepeaterFound;
        }

        /// <summary>
        /// Gets the processed rulebase attribute definition for a specified attribute uuid.
        /// </summary>
        /// <param name="rulebase">Rulebase wrapper object with the active rulebase.</param>
        /// <param name="uuid">Uuid of the attribute</param>
        /// <returns>Attribute definition object for the entry uuid.</returns>
        public static AttributeDefinitionModel GetAttributeByUuid(this SyncResult rulebase, string uuid)
        {
            return rulebase.GetRootDataModel().EntityDefinitions.Where(e => e.AttributeDefinitions.Any(a => a.Uuid.EqualsInsensitive(uuid)))
                .SelectMany(e => e.AttributeDefinitions).SingleOrDefault(a => a.Uuid.EqualsInsensitive(uuid));
        }

        /// <summary>
        /// Gets the entity definition for attribute uuid.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        /// <param name="attributeUuid">The attribute uuid.</param>
        /// <returns>The entity definition.</returns>
        public static EntityDefinitionModel GetEntityDefinitionByAttributeUuid(this DataModel dataModel, string attributeUuid)
        {
            // An attribute uuid shared by two entities makes SingleOrDefault throw.
            return dataModel.EntityDefinitions.SingleOrDefault(e => e.AttributeDefinitions.Any(a => a.Uuid.EqualsInsensitive(attributeUuid)));
        }

        /// <summary>
        /// Gets the processed rulebase entity definition for a specified entity uuid.
        /// </summary>
        /// <param name="rulebase">Rulebase wrapper object with the active rulebase.</param>
        /// <param name="uuid">Uuid of the entity</param>
        /// <returns>Entity definition object for the specified uuid.</returns>
        public static EntityDefinitionModel GetEntityDefinitionByUuid(this SyncResult rulebase, string uuid)
        {
            return rulebase.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => e.Uuid.EqualsInsensitive(uuid));
        }

        /// <summary>
        /// For dictionary based entities, gets the child entity for specific type.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="entity">The entity.</param>
        /// <returns>The  entity.</returns>
        public static EntityDefinitionModel GetEntityChildByClassifier(this EntityDefinitionModel entityDefinition, SyncResult rulebase, DataEntity entity)
        {
            if (entityDefinition.Dictionary)
            {
                var typeAttribute = entity.GetTypeAttribute();
                if (typeAttribute != null)
                {
                    // The value of the entity's type attribute is compared with each entity
                    // definition's ClassifierUuid, and the cast throws if that value is not a
                    // string.
                    return rulebase.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => StringExtensions.EqualsInsensitive(e.ClassifierUuid, (string)typeAttribute.Value));
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the benefit definitions by products.
        /// </summary>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="productContainer">The product container.</param>
        /// <returns>List of relevant benefit definitions.</returns>
        public static IList<BenefitDefinitionModel> GetBenefitDefinitionsByProducts(this SyncResult rulebase, DataEntityContainer productContainer)
        {
            var benefitDefinitions = new List<BenefitDefinitionModel>();

            foreach (DataEntity product in productContainer.RepeatingInstances)
            {
                // Single throws when a product lacks exactly one LifeRole attribute, and
                // Products.Single below throws when the product type matches no product or
                // several.
                var lifeRole = (string)product.Attributes.Single(a => StringExtensions.EqualsInsensitive(a.Name, "LifeRole")).Value;
                var productType = product.GetTypeAttribute()?.Value as string;
                // A product with no definition for this life role contributes no benefits.
                var productLifeDefinition = rulebase.Products.Single(p => StringExtensions.EqualsInsensitive(p.ReferenceDataUuid, productType))
                                                     .Life.SingleOrDefault(l => StringExtensions.EqualsInsensitive(l.ReferenceDataUuid, lifeRole));

                if (productLifeDefinition != null)
                {
                    // The "benefit" child is assumed to be a container; if it is missing or of
                    // another type the cast gives null and the loop throws.
                    foreach (DataEntity benefit in (product.GetEntityWithName("benefit") as DataEntityContainer).RepeatingInstances)
                    {
                        var benefitType = benefit.GetTypeAttribute()?.Value as string;
                        var benefitDefinition = productLifeDefinition.Benefits.SingleOrDefault(b => StringExtensions.EqualsInsensitive(b.ReferenceDataUuid, benefitType));

                        if (benefitDefinition != null)
                        {
                            benefitDefinitions.Add(benefitDefinition);
                        }
                    }
                }
            }

            return benefitDefinitions;
        }

        /// <summary>
        /// Gets the reference model for code and uuid.
        /// </summary>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="code">The code.</param>
        /// <param name="referenceUuid">The reference uuid.</param>
        /// <returns>Reference data model for  code and uuid.</returns>
        public static ReferenceDataModel GetReferenceModelForCodeAndUuid(this SyncResult rulebase, string code, string referenceUuid)
        {
            // Null when the type is unknown, unlike GetUnrecognizedReferenceUuidForAttribute,
            // which throws in that case.
            var model = rulebase.ReferenceData.SingleOrDefault(r => StringExtensions.EqualsInsensitive(r.Uuid, referenceUuid));
            if (model == null)
            {
                return null;
            }
            return model.ReferenceData.SingleOrDefault(r => StringExtensions.EqualsInsensitive(r.Code, code));
        }

        /// <summary>
        /// Gets the reference model for code.
        /// </summary>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="code">The code.</param>
        /// <returns>Reference data model for code.</returns>
        public static ReferenceDataModel GetReferenceModelForCode(this SyncResult rulebase, string code)
        {
            // Searches across all reference data types; SingleOrDefault throws if the same code
            // occurs in more than one item anywhere.
            return rulebase.ReferenceData.Where(a => a.ReferenceData.Any(b => StringExtensions.EqualsInsensitive(b.Code, code))).SelectMany(c => c.ReferenceData).SingleOrDefault(d => StringExtensions.EqualsInsensitive(d.Code, code));
        }

        /// <summary>
        /// Gets the reference model for uuid.
        /// </summary>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="uuid">The uuid.</param>
        /// <returns>Reference data model for uuid.</returns>
        public static ReferenceDataModel GetReferenceModelForUuid(this SyncResult rulebase, string uuid)
        {
            return rulebase.ReferenceData.Where(a => a.ReferenceData.Any(b => StringExtensions.EqualsInsensitive(b.Uuid, uuid))).SelectMany(c => c.ReferenceData).SingleOrDefault(d => StringExtensions.EqualsInsensitive(d.Uuid, uuid));
        }

        /// <summary>
        /// Gets the reference model for a attribute.
        /// </summary>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="attributeDefinition">The attribute definition.</param>
        /// <returns>The reference type model.</returns>
        public static ReferenceDataTypeModel GetReferenceModelForAttribute(this SyncResult rulebase, AttributeDefinitionModel attributeDefinition)
        {
            // Throws if the attribute has no reference data type.
            return rulebase.ReferenceData.SingleOrDefault(r => StringExtensions.EqualsInsensitive(r.Uuid, attributeDefinition.ReferenceDataType.Uuid));
        }

        /// <summary>
        /// Gets the form definition containing the specified element.
        /// </summary>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="elementUuid">The element uuid.</param>
        /// <returns>The form definition.</returns>
        public static FormDefinitionModel GetFormForElementDefinitionUuid(this SyncResult rulebase, string elementUuid)
        {
            // First pass only looks at direct children of each main section, so an element nested
            // in a subsection is found in the second pass, which searches base forms only;
            // drilldown forms are never searched recursively.
            FormDefinitionModel form = rulebase.BaseForms.SingleOrDefault(f => f.MainSection.ChildDefinitions.Any(c => StringExtensions.EqualsInsensitive(c.Uuid, elementUuid))) ??
                rulebase.DrilldownForms.SelectMany(d => d.FormActivationLinks.SelectMany(fa => fa.Forms.Where(f => f.MainSection.ChildDefinitions.Any(c => StringExtensions.EqualsInsensitive(c.Uuid, elementUuid)))))
                    .SingleOrDefault();
            if (form == null)
            {
                foreach (FormDefinitionModel definition in rulebase.BaseForms)
                {
                    if (DoesSectionContainElementWithUuid(definition.MainSection, elementUuid))
                    {
                        form = definition;
                        break;
                    }
                }
            }

            return form;
        }

        /// <summary>
        /// Gets a random question for the repeating section to be diplayed when adding new entries.
        /// </summary>
        /// <param name="sectionDefinition">The section definition.</param>
        /// <returns>Question definition.</returns>
        public static QuestionDefinitionModel GetRandomQuestionForRepeatingSection(this SectionDefinitionModel sectionDefinition)
        {
            QuestionDefinitionModel result = sectionDefinition.ChildDefinitions.FirstOrDefault(c => c.ElementType == FormElementDefinitionType.Question) as QuestionDefinitionModel;

            if (result != null)
            {
                return result;
            }

            // Only looks one section level deep; the first subsection decides, so if it has no
            // question the result is null even when a later subsection has one.
            result = sectionDefinition.ChildDefinitions.Where(c => c is SectionDefinitionModel).OfType<SectionDefinitionModel>().Select(s =>
                s.ChildDefinitions.FirstOrDefault(c => c.ElementType == FormElementDefinitionType.Question)).FirstOrDefault() as QuestionDefinitionModel;

            return result;
        }

        /// <summary>
        /// Resolves the classifier for repeating section.
        /// </summary>
        /// <param name="sectionDefinition">The section definition.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <returns>Returns the repeating section definition classifier.</returns>
        public static string ResolveClassifierForRepeatingSection(this SectionDefinitionModel sectionDefinition, SyncResult rulebase)
        {
            // An explicit classifier on the section wins over the one derived from its entity.
            if (!string.IsNullOrEmpty(sectionDefinition.ClassifierTypeUuid))
            {
                return sectionDefinition.ClassifierTypeUuid;
            }
            return sectionDefinition.GetEntityDefinitionBySectionDefinition(rulebase)?.ClassifierTypeUuid;
        }

        /// <summary>
        /// Gets the entity definition for a specific section.
        /// </summary>
        /// <param name="sectionDefinition">The section definition.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <returns>The entity definition model.</returns>
        public static EntityDefinitionModel GetEntityDefinitionBySectionDefinition(this SectionDefinitionModel sectionDefinition, SyncResult rulebase)
        {
            if (!string.IsNullOrEmpty(sectionDefinition.EntityDefinitionUuid))
            {
                return rulebase.GetEntityDefinitionByUuid(sectionDefinition.EntityDefinitionUuid);
            }
            // Without an explicit entity uuid the entity is inferred from the first question found
            // at any depth; a section with no question gives a null uuid and therefore no entity.
            string attributeUuid = GetAttributeDefinitionForSection(sectionDefinition);
            return rulebase.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => e.AttributeDefinitions.Any(a => a.Uuid.EqualsInsensitive(attributeUuid)));
        }

        private static bool DoesSectionContainElementWithUuid(SectionDefinitionModel sectionDefinition, string elementUuid)
        {
            foreach (FormElementDefinitionModel formElement in sectionDefinition.ChildDefinitions)
            {
                if (StringExtensions.EqualsInsensitive(formElement.Uuid, elementUuid))
                {
                    return true;
                }

                if (formElement is SectionDefinitionModel section)
                {
                    if (DoesSectionContainElementWithUuid(section, elementUuid))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static string GetAttributeDefinitionForSection(SectionDefinitionModel sectionDefnition)
        {
            // Direct questions take priority over questions nested in subsections, and subsections
            // are then tried in order until one yields an attribute.
            QuestionDefinitionModel question = sectionDefnition.ChildDefinitions.FirstOrDefault(f => f is QuestionDefinitionModel) as QuestionDefinitionModel;

            if (question != null)
            {
                return question.AttributeDefinitionUuid;
            }

            foreach (var child in sectionDefnition.ChildDefinitions)
            {
                if (child is SectionDefinitionModel childSection)
                {
                    var attributeUuid = GetAttributeDefinitionForSection(childSection);
                    if (attributeUuid != null)
                    {
                        return attributeUuid;
                    }
                }
            }

            return null;
        }
        #endregion
    }
}
