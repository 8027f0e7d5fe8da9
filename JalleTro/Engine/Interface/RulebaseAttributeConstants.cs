/*
 * Values use mixed casing, such as "ID", "LifeRole" and "sessionDate", and some differ from their
 * constant names, as AGE holds "AgeAttained".
 */
namespace JalleTro.Engine.Interface
{
    /// <summary>Contains the system rulebase attribute names predefined.</summary>
    public static class RulebaseAttributeConstants
    {
        public const string TYPE = "type";

        public const string PRODUCT_LIFE_ROLE = "LifeRole";

        public const string SESSION_DATE = "sessionDate";

        public const string PRODUCT_ID = "ID";

        public const string DISPLAY_NAME = "displayName";

        public const string AGE = "AgeAttained";

        public const string GENDER = "Gender";

        public const string AGENCY = "Agency";
    }
}
