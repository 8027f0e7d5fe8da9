namespace JalleTro.Engine.Interface
{
    /// <summary>
    /// Custom format strings that must stay in line with the host's Java patterns. MM is month and
    /// mm would be minutes.
    /// </summary>
    public static class RulebaseFormatConstants
    {
        ///<summary>Fixed host date format (Java)</summary>
        public const string HOST_DATE_FORMAT = "dd/MM/yyyy";

        ///<summary>Fixed default engine date format (Java)</summary>
        public const string DATE_FORMAT = "yyyy-MM-dd";

        ///<summary>Fixed 'year-month' engine date format (Java)</summary>
        public const string DATE_FORMAT_MONTH = "yyyy-MM";

        ///<summary>Fixed 'year-only' engine date format (Java)</summary>
        public const string DATE_FORMAT_YEAR = "yyyy";
    }
}
