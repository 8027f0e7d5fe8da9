/*
 * Defines three converters that differ only in how they find the subtype name: the elementType
 * property, the type property mapped through the AttributeRangeType enum, or the type property
 * with everything up to its first underscore removed. Each returns null when its property is
 * absent, which makes the base converter fall back to the declared type.
 */
using System.Linq;
using Common.Core;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
    public class JsonRulebaseSectionQuestionConverter : JsonBaseConverter
    {
        public JsonRulebaseSectionQuestionConverter(System.Type baseType)
            : base(baseType)
        {
        }

        protected override string GetTypeName(JObject json)
        {
            return json.ValueIgnoreCase<string>("elementType");
        }
    }

    public class JsonRulebaseRangeConverter : JsonBaseConverter
    {
        public JsonRulebaseRangeConverter(System.Type baseType)
            : base(baseType)
        {
        }

        protected override string GetTypeName(JObject json)
        {
            return json.ValueIgnoreCase<string>("type");
        }

        protected override System.Type TryToGetTypeFromRegisteredOnes(JObject json)
        {
            var typeName = this.GetTypeName(json);
            if (typeName == null)
            {
                return null;
            }

            AttributeRangeType attributeRangeType;
            // This Enum.TryParse overload is case-sensitive and also accepts numeric strings; any
            // value that does not parse throws here, and the base ReadJson logs that and returns
            // null.
            if (!System.Enum.TryParse(typeName, out attributeRangeType))
            {
                throw new System.Exception("Unrecognized IAttributeRange type: " + typeName);
            }

            string className = null;
            // Integer and Decimal both map to AttributeValueRangeModel; an enum member not listed
            // here leaves className null.
            switch (attributeRangeType)
            {
                case AttributeRangeType.Date:
                    className = typeof(AttributeDateRangeModel).Name;
                    break;
                case AttributeRangeType.DateRelative:
                    className = typeof(AttributeDateRelativeRangeModel).Name;
                    break;
                case AttributeRangeType.Integer:
                case AttributeRangeType.Decimal:
                    className = typeof(AttributeValueRangeModel).Name;
                    break;
            }

            // Uses the same case-insensitive substring match as the base, but on the mapped class
            // name instead of the raw JSON value.
            return this.knownTypes.SingleOrDefault(x => x.Name.Contains(className, System.StringComparison.OrdinalIgnoreCase));
        }
    }
    public class FormElementPropertyInterfaceConverter : JsonBaseConverter
    {
        public FormElementPropertyInterfaceConverter(System.Type baseType)
            :base(baseType)
        {
        }
        protected override string GetTypeName(JObject json)
        {
            string typeName = json.ValueIgnoreCase<string>("type");
            // Only the first underscore is cut: "abc_Absolute" becomes "Absolute", which matches
            // FormElementAbsolutePropertyModel, while "a_b_Translation" becomes "b_Translation"
            // and matches nothing.
            if (typeName != null && typeName.Contains("_"))
            {
                int index = typeName.IndexOf('_') + 1;
                typeName = typeName.Substring(index);
            }

            return typeName;
        }
    }

}
