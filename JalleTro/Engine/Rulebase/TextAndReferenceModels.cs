using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine
{
    /// <summary>
    /// A text in every language of the rulebase. A text can show attribute values: each uuid in
    /// TextAttributeDependencies stands in the text as "{uuid}".
    /// </summary>
    public class TextResourceModel
    {
        public IList<TranslationModel> Translations { get; set; }
        public IList<string> TextAttributeDependencies { get; set; }
    }

    public class TranslationModel
    {
        public string LanguageCode { get; set; }
        public string Text { get; set; }
    }

    public class LanguageModel
    {
        public string Uuid { get; set; }
        public string Code { get; set; }
        public bool Enabled { get; set; }
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// A list of reference data (a pick list such as genders, products or term units).
    /// </summary>
    public class ReferenceDataTypeModel : IdentifiableModel
    {
        public IList<ReferenceDataModel> ReferenceData { get; set; }
    }

    /// <summary>
    /// One item of a reference data list. A reference answer holds the item's uuid.
    /// </summary>
    public class ReferenceDataModel
    {
        public string Uuid { get; set; }
        public string Code { get; set; }
        public TextResourceModel Label { get; set; }

        /// <summary>
        /// The position of the item in its list.
        /// </summary>
        public int? Index { get; set; }

        /// <summary>
        /// Identifiers of the item in other systems, for example its "Icon Code".
        /// </summary>
        public IList<GlobalIdModel> GlobalIds { get; set; }
    }

    public class GlobalIdModel
    {
        public string TypeName { get; set; }
        public string GlobalId { get; set; }
    }

    /// <summary>
    /// A part of a reference data list, given as the uuids of its items.
    /// </summary>
    public class ReferenceDataSubsetModel
    {
        public IList<string> Uuids { get; set; }
    }

    /// <summary>
    /// The phrases of a dictionary classifier type, one collection per language.
    /// </summary>
    public class DictionaryModel
    {
        public string ClassifierTypeUuid { get; set; }
        public IList<PhraseCollectionModel> PhraseCollection { get; set; }

        /// <summary>
        /// The collection of the language, or of the default language when the language has no
        /// phrases. Both languages are given by their codes.
        /// </summary>
        public PhraseCollectionModel GetPhraseCollectionForLanguage(SyncResult rulebase, string languageCode, string defaultLanguageCode)
        {
            var collection = GetCollection(rulebase, languageCode);
            return collection?.Phrases != null ? collection : GetCollection(rulebase, defaultLanguageCode);
        }

        private PhraseCollectionModel GetCollection(SyncResult rulebase, string languageCode)
        {
            var languageUuid = rulebase.Languages.SingleOrDefault(l => string.Equals(l.Code, languageCode, System.StringComparison.OrdinalIgnoreCase))?.Uuid;
            return PhraseCollection.SingleOrDefault(p => string.Equals(p.LanguageUuid, languageUuid, System.StringComparison.OrdinalIgnoreCase));
        }
    }

    public class PhraseCollectionModel
    {
        public string LanguageUuid { get; set; }
        public IList<PhraseModel> Phrases { get; set; }
    }

    /// <summary>
    /// A dictionary phrase; a dictionary answer holds the classifier uuid and the phrase text.
    /// </summary>
    public class PhraseModel
    {
        public string ClassifierUuid { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A default setting of the rulebase, such as the date input format. Value is an integer, a
    /// string or a boolean as the JSON gives it.
    /// </summary>
    public class RulebasePropertyModel
    {
        public RulebasePropertyTypeName Name { get; set; }
        public object Value { get; set; }
    }
}
