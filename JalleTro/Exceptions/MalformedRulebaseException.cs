/*
 * Reports rulebase format or content errors, coded as M04 plus a suffix.
 */
namespace JalleTro.Exceptions
{
    public class MalformedRulebaseException : MagnumRuleBaseException
    {
        /// <summary>
        /// These suffixes differ from those of MissingRuleBaseItemException, which shares the M04
        /// group; SERIALIZATION_ERROR, for example, gives "M04020".
        /// </summary>
        public const string INCORRECT_ATTRIBUTE_TYPE = "003";
        public const string DUPLICATE_ATTRIBUTE = "004";
        public const string VALIDATION_NO_PRODUCT_DEFINITION = "008";
        public const string SERIALIZATION_ERROR = "020";
        public const string INCOMPATIBLE_RULEBASE_FORMAT = "030";
        public const string TRANSLATION_MISSING_DEPENDENCY = "050";

        public MalformedRulebaseException(string code, string message) : base(code, message) { }

    }

}
