namespace JalleTro.Engine.Interface
{
    /// <summary>Contains the system rulebase attribute names predefined or fixed</summary>
    public static class RulebaseConstants
    {
        /// <summary>
        /// Lowercase entity kind names used as fixed identifiers.
        /// </summary>
        public const string LIFE = "life";

        public const string PRODUCT = "product";

        public const string BENEFIT = "benefit";

        public const string CASE = "case";

        public const string UUID = "uuid";

        public const string CODE = "code";
    }
}
