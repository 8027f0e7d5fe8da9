/*
 * Makes Json.NET emit camel-case property names by lowering only the first character; for example,
 * "FirstName" becomes "firstName".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public class JsonCamelCaseResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var properties = base.CreateProperties(type, memberSerialization);
            foreach (var property in properties)
            {
                // An empty property name would make the index throw.
                property.PropertyName = string.Format("{0}{1}", char.ToLower(property.PropertyName[0]), property.PropertyName.Substring(1));
            }

            return properties;
        }
    }
}
