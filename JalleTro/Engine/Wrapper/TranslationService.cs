/*
 * Resolves text resources to a language and fills in their attribute placeholders. The static
 * GetTranslation picks the requested language, then the default. GetDynamicTranslation then
 * replaces each {uuid} placeholder with that attribute's value as read through the locator, and
 * the multilang variant repeats this for each rulebase language. The setters hand the rulebase,
 * case, life index and context entity to the same locator that the placeholder lookups use, so
 * they are called before dynamic translation.
 */
using Common.Core;
using System.Collections.Generic;
using System.Linq;
using JalleTro.Engine;
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;

namespace JalleTro.Engine.Wrapper
{
    public class TranslationService : ITranslationService
    {
        private readonly IDataModelLocator locator;

        public TranslationService(IDataModelLocator locator)
        {
            this.locator = locator;
        }

        public void SetCurrentRulebaseAndCase(IRulebaseSyncResult syncResult, CaseModel caseModel, int lifeIndex)
        {
            locator.SetCurrentRulebaseAndCase(syncResult, caseModel, lifeIndex);
        }

        public void SetContext(DataEntity contextEntity)
        {
            locator.SetCurrentContextEntity(contextEntity);
        }

        public static string GetTranslation(TextResourceModel textResource, string languageCode, string defaultLanguage = null)
        {
            // A missing resource gives null, while a resource without the requested or the default
            // language gives an empty string.
            if (textResource == null || textResource.Translations == null)
            {
                return null;
            }

            // Language codes compare case-insensitively; SingleOrDefault throws if a resource has
            // two translations for the same code.
            var translation = textResource.Translations.SingleOrDefault(t => t.LanguageCode.EqualsInsensitive(languageCode))
                             ?? textResource.Translations.SingleOrDefault(t => t.LanguageCode.EqualsInsensitive(defaultLanguage));

            return translation?.Text ?? "";
        }

        public string GetDynamicTranslation(TextResourceModel textResource, IRulebaseSyncResult syncResult, string languageCode, string defaultLanguage = null)
        {
            var text = GetTranslation(textResource, languageCode, defaultLanguage);
            // Resources without dependencies skip the locator and return the plain translation.
            if (textResource?.TextAttributeDependencies != null && 
                textResource.TextAttributeDependencies.Any())
            {
                return GetTranslationWithDependencies(textResource.TextAttributeDependencies,
                    text, (SyncResult)syncResult, languageCode, defaultLanguage);
            }
            return text;
        }

        public IList<TranslatedText> GetDynamicTranslationsMultilang(TextResourceModel textResource, IRulebaseSyncResult syncResult, string defaultLanguage)
        {
            return ((SyncResult)syncResult).Languages.Select(l => new TranslatedText
            {
                Lang = l.Code,
                Text = GetDynamicTranslation(textResource, syncResult, l.Code, defaultLanguage)
            }).ToList();
        }

        /// <summary>
        /// Each dependency UUID must resolve to an attribute, or else a MalformedRulebaseException
        /// with code "050" is thrown. The attribute's value replaces "{uuid}" in the text, matched
        /// without regard to case.
        /// </summary>
        private string GetTranslationWithDependencies(IList<string> attributeDependencies, string text,
            SyncResult rulebase, string languageCode, string defaultLanguage)
        {
            var result = text;
            foreach (var attrUUID in attributeDependencies)
            {
                var attribute = locator.ReadAttributesByUuid(attrUUID).FirstOrDefault();
                if (attribute == null)
                {
                    var exc = new MalformedRulebaseException("050",
                        $"Translation dependency attribute not found, uuid: {attrUUID}");

                    exc.Parameters = new string[] { attrUUID };
                    throw exc;
                }

                var attributeValue = NormalizeAttributeAnswer(attribute, rulebase, languageCode, defaultLanguage);
                result = result.ReplaceInsensitive($"{{{attrUUID}}}", attributeValue);
            }

            return result;
        }

        /// <summary>
        /// A non-empty disclosed value wins. Otherwise reference attributes are turned into their
        /// translated labels, and other types use the ToString of their Value.
        /// </summary>
        private string NormalizeAttributeAnswer(IDataAttribute attribute, SyncResult rulebase, string languageCode, string defaultLanguage)
        {
            var myAttribute = (DataAttribute)attribute;
            if (!string.IsNullOrEmpty(myAttribute.DisclosedValue))
            {
                return myAttribute.DisclosedValue;
            }
            if (myAttribute.DataType == AttributeDataType.Reference)
            {
                var attrDef = rulebase.GetAttributeByUuid(myAttribute.DefinitionUuid);
                return CaseAnswerNormalizer.GetNormalizedReferenceAnswer(attribute.Value.ToString(), attrDef, 
                    rulebase, languageCode, defaultLanguage);
            }
            else
            {
                return attribute.Value.ToString();
            }
        }
    }
}
