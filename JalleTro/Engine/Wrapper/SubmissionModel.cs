/*
 * Shapes a bulk submission: a package with language, case and rulebase identifiers holds data
 * packages, each a list of attribute objects whose Value is untyped. The extension maps an
 * AttributeType to a camel-case value field name and throws MissingRuleBaseItemException for any
 * type it does not list.
 */
using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public class SubmissionDataPackage
    {
        public string LanguageCode { get; set; }
        public string ExternalCaseUuid { get; set; }
        public string RulebaseUuid { get; set; }
        public string RulebaseName { get; set; }
        public IList<BulkSubmitObject> DataPackages { get; set; }
    }

    public class BulkSubmitObject
    {
        public IList<BulkSubmitAttributeObject> Attributes { get; set; }
    }

    public class BulkSubmitAttributeObject
    {
        public string Id { get; set; }
        public string Attribute { get; set; }
        public string AttributeDefinitionUuid { get; set; }
        public string QuestionDefinitionUuid { get; set; }
        //its type is different in every attribute type
        public object Value { get; set; }
        public bool Ddl { get; set; }
        public string ValueAsString { get; set; }
    }
    /// <summary>
    /// Holds a list of reference data UUIDs; its property name pairs with the "referenceDataValues"
    /// string returned for AttributeType.ReferenceId.
    /// </summary>
    public class BulkSubmitValueReferenceDataValues
    {
        public IList<BulkSubmitValueReferenceDataValue> ReferenceDataValues { get; set; }
    }
    public class BulkSubmitValueReferenceDataValue
    {
        public string Uuid { get; set; }
    }


    public static class BulkSubmitExtnsions
    {
        /// <summary>
        /// Gets the corresponsding attribute type string from a JalleTro.Engine.AttributeType enum
        /// </summary>
        public static string GetContainerNameForAttributeType(this AttributeType type)
        {
            // Each listed type maps to one name, e.g. AttributeType.Decimal gives "decimalValue"
            // and both Date and DatePartial get distinct names.
            switch (type)
            {
                case AttributeType.Integer:
                    return "intValue";
                case AttributeType.String:
                    return "stringValue";
                case AttributeType.Decimal:
                    return "decimalValue";
                case AttributeType.DatePartial:
                    return "datePartialValue";
                case AttributeType.Date:
                    return "dateValue";
                case AttributeType.ReferenceId:
                    return "referenceDataValues";
                default:
                    // Any unlisted enum member, or an integer cast to the enum outside its
                    // members, throws with code "006" and the type's text in Parameters.
                    throw new JalleTro.Exceptions.MissingRuleBaseItemException("006", "Incorrect attribute format in rulebase: " + type)
                    {
                        Parameters = new string[] { type.ToString() }
                    };
            }
        }
    }
}
