/*
 * Entity type names for life, product, benefit and case, plus uuid and code keys.
 */
namespace JalleTro.Engine.Interface
{
    public static class RulebaseConstants
    {
        public const string LIFE = "life";
        public const string PRODUCT = "product";
        public const string BENEFIT = "benefit";
        public const string CASE = "case";

        public const string UUID = "uuid";
        public const string CODE = "code";
    }
}
