using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Common.Core
{
    public static class JsonExtensions
    {
        /// <summary>
        /// The JSON property names of T in serialization order (JsonProperty Order), joined with
        /// commas, e.g. "Model,Manufacturer,Platform".
        /// </summary>
        public static string GetOrderedPropertyNamesOf<T>()
        {
            var contract = (JsonObjectContract)new DefaultContractResolver().ResolveContract(typeof(T));
            var names = contract.Properties
                .Where(p => !p.Ignored)
                .OrderBy(p => p.Order ?? -1)
                .Select(p => p.PropertyName);
            return string.Join(",", names);
        }

        /// <summary>
        /// The value of the property whose name matches ignoring case, converted to T; default(T)
        /// when there is no such property.
        /// </summary>
        public static T ValueIgnoreCase<T>(this JObject json, string propertyName)
        {
            var token = json.GetValue(propertyName, StringComparison.OrdinalIgnoreCase);
            return token == null ? default(T) : token.Value<T>();
        }

        /// <summary>
        /// The value of the child property whose name matches ignoring case, or null.
        /// </summary>
        public static JToken GetValueIgnoreCase(this JContainer container, string propertyName)
        {
            return container.Children<JProperty>()
                .FirstOrDefault(p => p.Name.EqualsInsensitive(propertyName))
                ?.Value;
        }
    }
}
