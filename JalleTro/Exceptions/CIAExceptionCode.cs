namespace JalleTro.Exceptions
{
    /// <summary>
    /// Code suffixes named after the exception group, the code and the cause.
    /// </summary>
    public static class CIAExceptionCode
    {
        public const string RULEBASE_MISSING_ITEM_002_NO_UNRECOGNIZED_VALUE_FOR_REFERENCE = MissingRuleBaseItemException.NO_REFERENCE_MODEL;
    }
}
