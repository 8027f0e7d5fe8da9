/*
 * Validation error codes as numeric strings, covering format, calculation, bound and range checks.
 * It also holds double-brace tokens for the input format and the minimum and maximum values, and
 * one literal message for duplicate disclosures.
 */
namespace JalleTro.Engine.Interface
{
    /// <summary>
    /// Constants for validation errors
    /// </summary>
    public static class RulebaseErrorConstants
    {

        /// <summary>
        /// Same code as ERROR_CODE_RANGE_DATE, so the two cannot be told apart by value.
        /// </summary>
        public const string ERROR_CODE_DATE_RANGE = "3038";
        /// <summary>
        /// This is token text rather than a code, in the same double-brace shape as the min and max
        /// tokens.
        /// </summary>
        public const string ERROR_REPLACE_DATE_FORMAT = "{{inputFormat}}";
        public const string ERROR_CODE_FORMAT_INTEGER = "4018";
        public const string ERROR_CODE_FORMAT_DECIMAL = "4017";
        public const string ERROR_CODE_FORMAT_DATE = "4024";
        public const string ERROR_CODE_FORMAT_DATE_PARTIAL = "4044";
        public const string ERROR_CODE_FORMAT_REFERENCE = "4021";

        public const string ERROR_CODE_FORMAT_SINGLE_REFERENCE = "4037";

        public const string ERROR_CODE_FORMAT_DICTIONARY_REFERENCE = "4046";

        public const string ERROR_CODE_CALCULATABLE_ATTRIBUTE = "4036";

        public const string ERROR_CODE_MIN = "4023";
        public const string ERROR_CODE_MAX = "4027";
        public const string ERROR_CODE_MAX_LENGTH = "4029";

        public const string ERROR_CODE_RANGE = "4025";
        public const string ERROR_CODE_RANGE_DATE = "3038";

        public const string ERROR_REPLACE_MIN = "{{minValue}}";
        public const string ERROR_REPLACE_MAX = "{{maxValue}}";

        public const string ERROR_DUPLICATE_DISCLOSURES = "Duplicate disclosures!";
    }
}
