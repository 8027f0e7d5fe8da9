/*
 * Date format strings; the host and ISO day formats appear in the default parse list in DateUtils.
 */
namespace JalleTro.Engine.Interface
{
    public static class RulebaseFormatConstants
    {
        public const string HOST_DATE_FORMAT = "dd/MM/yyyy";

        public const string DATE_FORMAT= "yyyy-MM-dd";

        public const string DATE_FORMAT_MONTH = "yyyy-MM";

        public const string DATE_FORMAT_YEAR = "yyyy";
    }
}
