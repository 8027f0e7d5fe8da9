/*
 * Json.NET converter for data entities that chooses the concrete class from the JSON's "type"
 * value among the base converter's known types.
 */
namespace JalleTro.Engine.Wrapper
{
    using System;
    using System.Linq;

    using Common.Core;

    using Newtonsoft.Json.Linq;    
    
    public class JsonDataEntityConverter : JsonBaseConverter
    {
        public JsonDataEntityConverter(Type baseType) : base(baseType)
        {
        }

        protected override string GetTypeName(JObject json)
        {
            throw new NotImplementedException();
        }

        protected override Type TryToGetTypeFromRegisteredOnes(JObject json)
        {
            var type = json.ValueIgnoreCase<string>("type");
            // Any type containing "Container" (case-sensitive) maps to DataEntityContainer and
            // anything else to DataEntity, so "Entity" gives DataEntity; the result is null if
            // that class is not registered.
            type = type.Contains("Container") ? typeof(DataEntityContainer).Name : typeof(DataEntity).Name;

            return knownTypes.SingleOrDefault(x => x.Name.EqualsInsensitive(type));
        }
    }
}
