/*
 * Reports missing or unexpected rulebase items, coded as M04 plus a suffix.
 */
namespace JalleTro.Exceptions
{
    public class MissingRuleBaseItemException : MagnumRuleBaseException
    {
        public const string NO_REFERENCE_MODEL = "002";
        public const string UNEXPECTED_ELEMENT_DEFINITION_TYPE = "005";
        public const string INCORRECT_ATTRIBUTE_FORMAT = "006";
        public const string MISSING_BOOTSTRAP_FORM= "007";

        /// <summary>
        /// Null when the two-argument constructor is used; unlike several other exceptions here,
        /// this class never sets Parameters.
        /// </summary>
        public string ItemName { get; private set; }

        public MissingRuleBaseItemException(string code, string message) : base(code, message)
        {

        }

        public MissingRuleBaseItemException(string code, string itemName, string message) : base(code, message)
        {
            ItemName = itemName;
        }
    }
}
