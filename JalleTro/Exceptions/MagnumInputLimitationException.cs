/*
 * Reports input that is longer than allowed under the code "M01030", which shares the M01 group
 * with MagnumInternalException; Parameters holds the input type and the limit.
 */
namespace JalleTro.Exceptions
{
    public class MagnumInputLimitationException : MagnumException
    {
        /// <summary>
        /// Labels meant for inputType, although any other string is accepted too.
        /// </summary>
        public const string CASE_ID = "Case Id";
        public const string CASE_STATUS = "Case status";
        public const string USER_DATA = "User data";
        public const string RULEBASE = "Rulebase";

        public const string INPUT_LIMITATION_CODE = "030";

        public MagnumInputLimitationException(string inputType, string maxAllowed) : base(ExceptionGroup.M01 + INPUT_LIMITATION_CODE, $"Maximum allowed length exceeded for {inputType} : {maxAllowed}")
        {
            Parameters = new[]{ inputType, maxAllowed };
        }

    }

}
