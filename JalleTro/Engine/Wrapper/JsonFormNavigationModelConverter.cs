/*
 * Json.NET converter that picks the concrete navigation element type from the JSON "type" field,
 * which is read case-insensitively.
 */
using System;
using System.Linq;

using Newtonsoft.Json.Linq;

using Common.Core;

namespace JalleTro.Engine.Wrapper
{
    public class JsonFormNavigationModelConverter : JsonBaseConverter
    {
        public JsonFormNavigationModelConverter(Type baseType) : base(baseType)
        {
        }

        protected override string GetTypeName(JObject json)
        {
            return json.ValueIgnoreCase<string>("type");
        }

        /// <summary>
        /// Any type containing "Drilldown" (case-sensitive) maps to
        /// FormNavigationElementDrilldownModel, and anything else, including a missing type, maps
        /// to FormNavigationElementModel. The result is null if that class is not among the known
        /// types.
        /// </summary>
        protected override Type TryToGetTypeFromRegisteredOnes(JObject json)
        {
            var type = json.ValueIgnoreCase<string>("type");
            type = (!string.IsNullOrEmpty(type) && type.Contains("Drilldown")) ? typeof(FormNavigationElementDrilldownModel).Name : typeof(FormNavigationElementModel).Name;
            return knownTypes.SingleOrDefault(x => x.Name.EqualsInsensitive(type));
        }
    }
}
