/*
 * Picks the concrete form element class for a JSON object from its "type" field, which is read
 * without regard to case. The field value is matched by substring against three markers to choose
 * one of four element classes. That class name is then searched for among the base converter's
 * known types.
 */
namespace JalleTro.Engine.Wrapper
{
    using System;
    using System.Linq;

    using Common.Core;

    using Newtonsoft.Json.Linq;

    public class JsonFormModelConverter : JsonBaseConverter
    {
        static string TYPE_QUESTION = "Question";

        static string TYPE_SECTION = "Section";

        static string TYPE_INLINE = "Inline";

        public JsonFormModelConverter(Type baseType)
            : base(baseType)
        {
            
        }

        protected override string GetTypeName(JObject json)
        {
            return json.ValueIgnoreCase<string>("type");
        }

        protected override Type TryToGetTypeFromRegisteredOnes(JObject json)
        {
            string type = json.ValueIgnoreCase<string>("type");

            if (type == null)
            {
                return null;
            }

            // The checks run in order, so a type containing both "Question" and "Section" maps to
            // the question class. Any non-null type that matches none of the three markers falls
            // through to the repeating container.
            type = type.Contains(TYPE_QUESTION) ? typeof(FormElementQuestion).Name :
                        type.Contains(TYPE_SECTION) ? typeof(FormElementSection).Name :
                            type.Contains(TYPE_INLINE) ? typeof(FormElementInlineContainer).Name :
                                typeof(FormElementRepeatingContainer).Name;

            // SingleOrDefault returns null when no known type name contains the chosen name, and
            // throws if more than one does.
            return this.knownTypes.SingleOrDefault(x => x.Name.Contains(type));
        }
    }
}
