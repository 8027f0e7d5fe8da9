/*
 * Upper size bounds for case fields, user data and rulebase input.
 */
namespace JalleTro.Engine.Interface
{
    public static class InputLimitationCostants
    {
        public const int CASE_ID_LENGTH_MAX = 100;
        public const int CASE_STATUS_LENGTH_MAX = 100;
        /// <summary>
        /// 1024 times 100 is 102,400.
        /// </summary>
        public const int USER_DATA_LENGTH_MAX = 1024 * 100; //100kB

        public const long RULEBASE_STREAM_LENGTH_MAX = 1024 * 1024 * 100; //100MB

        /// <summary>
        /// Same 104,857,600 limit as the stream and file bounds.
        /// </summary>
        public const long RULEBASE_STRING_INPUT_LENGTH_MAX = 1024 * 1024 * 100;

        public const long RULEBASE_FILE_LENGTH_BYTES_MAX = 1024 * 1024 * 100; //100MB
    }
}
