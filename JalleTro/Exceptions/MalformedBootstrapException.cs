/*
 * Reports unusable bootstrap data through MagnumBootstrapException, which prepends M03 to the
 * suffix given here.
 */
namespace JalleTro.Exceptions
{
    public class MalformedBootstrapException : MagnumBootstrapException
    {
        /// <summary>
        /// Suffixes only: INCORRECT_JSON becomes "M03004". The suffix "003" is absent from this
        /// list and is the one that MissingBootstrapItemException uses.
        /// </summary>
        public const string INCORRECT_JSON = "004";
        public const string INCORRECT_ROOT = "005";
        public const string INCORRECT_CONTAINER = "006";
        public const string INCORRECT_CONTAINER_NAME = "007";
        public const string NO_REFERENCE_VALUE = "008";
        public const string INCORRECT_ATTRIBUTE_TYPE = "009";
        public const string NO_INDEX_FOR_REPEATING = "010";
        public const string MULTIPLE_VALUE_ATTRIBUTES = "011";
        public const string DUPLICATE_ATTRIBUTE = "012";
        public const string NO_ENTITY = "013";
        public const string NO_ATTRIBITE = "014";
        public const string NO_EXTERNAL_ATTRIBUTE = "015";
        public const string NO_EXTERNAL_ID_FOR_ENTITY = "016";
        public const string INCORRECT_EXTERNAL_ID_FOR_ENTITY = "017";
        public const string INCORRECT_VALUE_FOR_ENTITY_WITH_EXTERNAL_ID = "018";
        public const string VALIDATION_INCORRECT_BENEFIT_TYPE = "019";
        public const string VALIDATION_INCORRECT_ROLE = "020";
        public const string COMMON = "002";

        public MalformedBootstrapException(string code, string message): base(code, message)
        { }

        /// <summary>
        /// Uses COMMON, which gives the code "M03002".
        /// </summary>
        public MalformedBootstrapException(string message) : base(COMMON, message) { }

        /// <summary>
        /// Copies the inner exception's message, so innerException must not be null: its Message is
        /// read before the base constructor runs.
        /// </summary>
        public MalformedBootstrapException(System.Exception innerException) : base(COMMON, innerException.Message, innerException) { }

    }
}
