/*
 * Upper size limits for case inputs; each of the three rulebase limits equals 104857600, which is
 * 100 × 1024 × 1024.
 */
namespace JalleTro.Engine.Interface
{
    public static class InputLimitationCostants
    {
        public const int CASE_ID_LENGTH_MAX = 100;

        public const int CASE_STATUS_LENGTH_MAX = 100;

        public const int USER_DATA_LENGTH_MAX = 102400;

        public const long RULEBASE_STREAM_LENGTH_MAX = 104857600L;

        public const long RULEBASE_STRING_INPUT_LENGTH_MAX = 104857600L;

        public const long RULEBASE_FILE_LENGTH_BYTES_MAX = 104857600L;
    }
}
