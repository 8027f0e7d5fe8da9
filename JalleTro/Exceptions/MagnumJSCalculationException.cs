/*
 * Reports calculation failures, coded as M05 followed by a suffix that the caller supplies.
 */
namespace JalleTro.Exceptions
{
    public class MagnumJSCalculationException : MagnumException
    {
        /// <summary>
        /// Suffixes only: the constructor prepends M05, so TOO_MANY_ROWS gives "M05001". Because
        /// the constructor takes any string, codes outside this list are not rejected.
        /// </summary>
        public const string TOO_MANY_ROWS = "001";
        public const string SHOULD_BE_REFERENCE_TYPE = "002";
        public const string NO_LOOKUP_FOR_TABLE = "003";
        public const string TABLE_ROW_NOT_FOUND = "004";
        public const string TABLE_HEADER_NOT_FOUND = "005";
        public const string NO_ATTRIBUTE_FOR_LOCATOR = "006";
        public const string INCORRECT_MEASUREMENT_FOR_TIMEBETWEEN = "007";
        public const string INCORRECT_ATTRIBUTE_SET_FOR_TIMEBETWEEN = "008";
        public const string INCORRECT_PARAMETER_PASSED = "009";
        public const string UNITS_WERE_NOT_FOUND = "010";
        public const string VALUE_IS_NOT_REPRESENTING_DATE = "011";
        public const string REFERENCE_DATA_IS_EXPECTED_IN_TOPERIOD = "012";
        public const string INCORRECT_TYPE_CAST = "013";

        /// <summary>
        /// No inner exception can be passed, and Parameters is never set here, so it stays null.
        /// </summary>
        public MagnumJSCalculationException(string code, string error) : base(ExceptionGroup.M05 + code, error)
        {
        }

    }

}
