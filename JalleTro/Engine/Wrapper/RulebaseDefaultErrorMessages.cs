/*
 * Default English texts for validation errors. These are const fields, so the compiler copies
 * their values into every assembly that uses them, and changing one means rebuilding those
 * assemblies.
 */
namespace JalleTro.Engine.Wrapper
{
    public static class RulebaseDefaultErrorMessages
    {
        public const string UNKNOWN = "Unknown validation error has occured";
        /// <summary>
        /// Ends at "than" with no placeholder, so any precision limit must be appended after the
        /// text.
        /// </summary>
        public const string PRECISION_EXCEEDED = "The value precision must be less than";
        public const string LENGTH_EXCEEDED = "The value exceeds maximum allowed length";

        #region Type check
        public const string TYPE_CHECK_CALCULATABLE_ATTRIBUTE = "This value cannot be submitted from this Form. It is calculated automatically based on other disclosures.";
        public const string TYPE_CHECK_SINGLE_REFERENCE = "Multiple values are not allowed in this question.";
        public const string TYPE_CHECK_NOT_ALLOWED_REFERENCE = "The value entered is not in the list of allowed values. Please select a value from the list.";
        public const string TYPE_CHECK_DICTIONARY = "The value is not in the dictionary.";
        public const string TYPE_CHECK_PARTIAL_DATE = "Incorrect data type - only the following combinations are allowed: <year only>, <month and year>, <day, month and year>.";
        /// <summary>
        /// Uses the doubled-brace token {{inputFormat}}, the same style as the range messages
        /// below.
        /// </summary>
        public const string TYPE_CHECK_DATE = "Please enter a valid date in the following format: {{inputFormat}}";
        public const string TYPE_CHECK_INTEGER = "Incorrect data type - only integer numbers are allowed, e.g. 123";
        public const string TYPE_CHECK_DECIMAL = "Incorrect data type - only decimal numbers are allowed, e.g. 1.23";
        #endregion

        #region Range check
        /// <summary>
        /// Uses positional {0} and {1} placeholders, unlike the {{minValue}} and {{maxValue}}
        /// tokens in the other range messages, so it needs a different substitution. Passing a
        /// doubled-brace text through string.Format would turn each pair of braces into one literal
        /// brace instead of substituting a value.
        /// </summary>
        public const string RANGE_CHECK = "The value for the answer exceeds the allowed date range. The entered date cannot be earlier than {0} or later than {1}";
        /// <summary>
        /// Needs both tokens replaced, for example min 1 and max 10 gives "The value must be within
        /// the range 1 - 10."
        /// </summary>
        public const string RANGE_CHECK_FULL = "The value must be within the range {{minValue}} - {{maxValue}}.";
        public const string RANGE_CHECK_MIN = "The value must not be less than {{minValue}}.";
        public const string RANGE_CHECK_MAX = "The value must not be greater than {{maxValue}}.";
        #endregion
    }
}
