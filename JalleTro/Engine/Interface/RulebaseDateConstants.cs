namespace JalleTro.Engine.Interface
{
    /// <summary>
    /// Default day and month values used when a date is missing parts. The unit names are compared
    /// case-insensitively by DateUtils.
    /// </summary>
    public static class RulebaseDateConstants
    {
        ///<summary>The date that is used as default for form dates when no other date is provided (15)</summary>
        public const int DEFAULT_MONTH_DAY = 15;

        ///<summary>The date that is used as default for year based date termType or step value (30)</summary>
        public const int DEFAULT_YEAR_DAY = 30;

        ///<summary>The date that is used as default for year based date termType or step value (6)</summary>
        public const int DEFAULT_YEAR_MONTH = 6;

        ///<summary>The date that is used as default date for year based date termType or step value (31)</summary>
        public const int DEFAULT_PREVIOUS_YEAR_DAY = 31;

        ///<summary>The date that is used as default date for year based date termType or step value (12)</summary>
        public const int DEFAULT_PREVIOUS_YEAR_MONTH = 12;

        ///<summary>The date that is used as default for year based date termType or step value (Reference Data Name)</summary>
        public const string UNITS_REF_DATA_NAME = "TermUnits";

        ///<summary>Unit/Type for a YEARS date type</summary>
        public const string YEARS = "YEARS";

        ///<summary>Unit/Type for a MONTHS date type</summary>
        public const string MONTHS = "MONTHS";

        ///<summary>Unit/Type for a DAYS date type</summary>
        public const string DAYS = "DAYS";

        ///<summary>Unit/TYPE for a Absolute date</summary>
        public const string ABSOLUTE_UNITS = "ABSOLUTE";

        ///<summary>Unit/TYPE for a Rellative date</summary>
        public const string RELATIVE_UNITS = "RELATIVE";
    }
}
