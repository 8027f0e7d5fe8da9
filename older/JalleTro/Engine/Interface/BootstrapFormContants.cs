/*
 * Holds the fixed names that tie code to the bootstrap form: its form id, the form and repeater
 * section names for products and lives, question names, product-details prefixes and a
 * life-selection attribute key.
 */
namespace JalleTro.Engine.Interface

{
    public static class BootstrapFormContants
    {
        public const string BOOTSTRAP_APP_FORM_ID = "Bootstrap_Form";
        public const string FORM_DETAILS_DDF_NAME = "product_for_life";
        public const string FORM_PRODUCT_NAME = "products_and_lives";

        /// <summary>
        /// Same text as FORM_PRODUCT_NAME, so the product repeater section and the product form
        /// share one name.
        /// </summary>
        public const string SECTION_PRODUCT_REPETATER_NAME = "products_and_lives";
        public const string SECTION_LIFE_REPETATER_NAME = "lives";

        public const string QUESTION_LIFE_SELECTION_NAME = "lifeSelection";
        
        public const string QUESTION_LIFE_ROLE_NAME = "lifeRole";
        public const string QUESTION_BENEFIT_TYPE_NAME = "benefitType";
        public const string QUESTION_PRODUCT_TYPE_NAME = "productType";

        public const string PRODUCT_DETAILS_DDF_PREFIX = "product-details";
        public const string PRODUCT_DETAILS_DDF_CLASSIFIER = "product-details-classifier";

        public const string ATTRIBUTE_LIFE_SELECTION = "LIFE_SELECTION_ATTRIBUTE";
    }
}
