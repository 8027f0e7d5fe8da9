/*
 * Shared constants and enums for rulebase validation: error codes held as strings, placeholder
 * tokens to replace inside message texts, a reference-data load mode and the reasons a copied
 * answer can fail.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace JalleTro.Engine.Wrapper
{
    public static class RulebaseErrorConstants
    {
        
        /// <summary>
        /// Token in a message that is replaced by the expected date input format.
        /// </summary>
        public const string ERROR_REPLACE_DATE_FORMAT = "{{inputFormat}}";

        public const string ERROR_CODE_START_INDEX = "4103";

        public const string ERROR_CODE_FORMAT_BOOTSTRAP = "4000";
        public const string ERROR_CODE_FORMAT_INTEGER = "4018";
        public const string ERROR_CODE_FORMAT_DECIMAL = "4017";
        public const string ERROR_CODE_FORMAT_DATE = "4024";
        public const string ERROR_CODE_FORMAT_DATE_PARTIAL = "4044";
        public const string ERROR_CODE_FORMAT_REFERENCE = "4021";
        public const string ERROR_CODE_FORMAT_SINGLE_REFERENCE = "4037";
        public const string ERROR_CODE_FORMAT_DICTIONARY_REFERENCE = "4046";

        public const string ERROR_CODE_CALCULATABLE_ATTRIBUTE = "4036";
        
        public const string ERROR_CODE_MAX_LENGTH = "4029";

        public const string ERROR_CODE_MIN = "4023";
        public const string ERROR_CODE_MAX = "4027";
        public const string ERROR_CODE_RANGE = "4025";
        /// <summary>
        /// Tokens replaced by the configured minimum and maximum in range messages.
        /// </summary>
        public const string ERROR_REPLACE_MIN = "{{minValue}}";
        public const string ERROR_REPLACE_MAX = "{{maxValue}}";
        public const string ERROR_CODE_DUPLICATES = "4026";
        public const string ERROR_CODE_SINGLE_USE = "4109";
    }

    /// <summary>
    /// StringEnumConverter makes Json.NET write these as their names rather than as numbers.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HostReferenceDataLoadType
    {
        [EnumMember(Value = "None")] None = 0,
        [EnumMember(Value = "Once")] Once = 1,
        [EnumMember(Value = "Always")] Always = 2
    }

    /// <summary>
    /// None is 0, and each later member follows in declaration order.
    /// </summary>
    public enum CopyAnswerErrorType : int
    {
        None,
        NotFoundInSource,
        QuestionTextChanged,
        WidgetTypeChanged,
        AttributeDataTypeChanged,
        ReferenceChanged,
        ValidationFailed,
    }
}
