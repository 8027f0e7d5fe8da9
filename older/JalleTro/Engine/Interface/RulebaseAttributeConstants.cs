/*
 * Attribute name keys for rulebase data: type, life role, session date, product id, display name,
 * age, gender and agency.
 */
namespace JalleTro.Engine.Interface
{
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
