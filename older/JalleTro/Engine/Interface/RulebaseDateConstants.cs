/*
 * Default day and month numbers, the reference data name for term units, and unit and mode names.
 */
namespace JalleTro.Engine.Interface
{
    public static class RulebaseDateConstants
    {
        public const int DEFAULT_MONTH_DAY = 15;
        public const int DEFAULT_YEAR_DAY = 30;
        public const int DEFAULT_YEAR_MONTH = 6;
        public const int DEFAULT_PREVIOUS_YEAR_DAY = 31;
        public const int DEFAULT_PREVIOUS_YEAR_MONTH = 12;
        public const string UNITS_REF_DATA_NAME = "TermUnits";
        /// <summary>
        /// DateUtils.GetDateForUnitsAndOffset compares uppercased input against YEARS, MONTHS and
        /// DAYS.
        /// </summary>
        public const string YEARS = "YEARS";
        public const string MONTHS = "MONTHS";
        public const string DAYS = "DAYS";
        public const string ABSOLUTE_UNITS = "ABSOLUTE";
        public const string RELATIVE_UNITS = "RELATIVE";
    }
}
