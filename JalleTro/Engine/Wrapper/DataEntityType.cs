/*
 * Tells a container from an entity; JSON carries each value as its EnumMember text, not a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JalleTro.Engine.Wrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DataEntityType
    {
        [EnumMember(Value = "Container")]
        Container = 0,

        [EnumMember(Value = "Entity")]
        Entity = 1
    }
}
